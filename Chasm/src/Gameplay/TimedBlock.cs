/*
 * Runs a one-way platform that switches between extended, when it is solid, and retracted, when it
 * is not, on fixed timers after an optional start delay. Loaded sets the starting state from
 * InitiallyExtended and shows the last animation frame when extended. Update counts InitialDelay
 * once. After that it swaps state whenever ExtendedTime or ContractedTime has passed, playing the
 * animation and a positional sound on each swap.
 */
using System.Diagnostics;
using System.IO;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Gameplay
{
    [Category("Platforming")]
    public class TimedBlock : AnimatedProp
    {
        private bool IsExtended;
        private float _elapsedTime;
        private bool isPostDelay;

        public override bool PlayOnStart
        {
            get { return false; }
        }

        public override string AnimationKey
        {
            // Blocks wider than 32 px use one animation key and narrower ones the other, so Bounds
            // must be set before the animation is initialized.
            get { return this.Bounds.Width > 32 ? "prop_gardens_retractfloor3" : "prop_gardens_retractfloor2"; }
        }

        public override bool IsCollidable { get; set; }

        public override bool IgnoreBody
        {
            get { return false; }
        }

        public override bool IsOneWay
        {
            get { return true; }
        }

        [AllowEdit(0)]
        public float InitialDelay { get; set; }

        [AllowEdit(false)]
        public bool InitiallyExtended { get; set; }

        [AllowEdit(1)]
        public float ExtendedTime { get; set; }

        [AllowEdit(1)]
        public float ContractedTime { get; set; }

        public override void Save(BinaryWriter writer)
        {
            // This field order must match Load exactly.
            writer.Write(InitialDelay);
            writer.Write(InitiallyExtended);
            writer.Write(ExtendedTime);
            writer.Write(ContractedTime);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            InitialDelay = reader.ReadSingle();
            InitiallyExtended = reader.ReadBoolean();
            ExtendedTime = reader.ReadSingle();
            ContractedTime = reader.ReadSingle();
            base.Load(reader);
        }

        public override void Initialize()
        {
            // The block is collidable during Initialize; Loaded then replaces this with
            // InitiallyExtended.
            IsCollidable = true;
            base.Initialize();
        }

        public override void Loaded()
        {
            base.Loaded();
            IsCollidable = InitiallyExtended;
            IsExtended = InitiallyExtended;
            _elapsedTime = 0f;
            // A zero delay skips the delay phase entirely.
            this.isPostDelay = this.InitialDelay == 0f;
            this.SetAnimaation();
        }

        private void SetAnimaation()
        {
            this.InitializeAnimation(this.AnimationKey, false);
            if (this.IsExtended)
            {
                // An extended block starts on its last frame, so it looks extended without playing
                // the animation.
                this.Animation.SetFrame(this.Animation.Info.TotalFrames - 1);
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            this._elapsedTime += elapsedTime;
            if (!this.isPostDelay)
            {
                if (this._elapsedTime >= this.InitialDelay)
                {
                    // Time past the delay is dropped when the phase ends. Example: InitialDelay
                    // 0.5, both durations 1 and InitiallyExtended true give a solid block until
                    // about 1.5 s, open until 2.5 s, then solid again.
                    this._elapsedTime = 0f;
                    this.isPostDelay = true;
                    return;
                }
            }
            else
            {
                if (this.IsExtended)
                {
                    if (this._elapsedTime >= this.ExtendedTime)
                    {
                        IsExtended = false;
                        this._elapsedTime = 0f;
                        // Collision turns off as soon as retracting starts, and the branch below
                        // turns it back on as soon as extending starts.
                        this.IsCollidable = false;
                        this.Animation.Play(true, null);
                        SoundHelper.PlayPositional(SoundNames.PLATFORM_LEDGE_MOVE, Position, 0.3f, 0f, 200f);
                        return;
                    }
                }
                else
                    if (this._elapsedTime >= this.ContractedTime)
                    {
                        IsExtended = true;
                        this._elapsedTime = 0.0f;
                        this.IsCollidable = true;
                        this.Animation.Play(false, null);
                        SoundHelper.PlayPositional(SoundNames.PLATFORM_LEDGE_MOVE_OUT, Position, 0.4f, 0f, 200f);
                        return;
                    }
            }
        }
        

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
            // When GlobalShare.Debug is on, the bounding box is filled fuchsia while extended and
            // gray while retracted.
            if (GlobalShare.Debug)
                sb.DrawRectangleFill2(this.BoundingBox, this.IsExtended ? Color.Fuchsia : Color.Gray);
        }
    }
}
