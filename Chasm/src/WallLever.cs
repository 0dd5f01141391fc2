/*
 * Runs a wall lever through the states Ready, Pulling and Pulled. Activation starts the pull
 * animation, plays a sound and stops the local player taking input. Update then waits for that
 * animation to finish before calling the base activation and, if SaveActiveKey is set, storing the
 * pulled state in the world save. Loaded reads that key back, so a lever pulled earlier reappears
 * on its last pull frame. AnimationKey links state to sprite: the flash animation while Ready and
 * the pull animation afterwards, each taken from a custom override or chosen by the room's area.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class WallLever : AnimatedProp
    {
        public enum WallLeverState { Ready, Pulling, Pulled }

        /// <summary>
        /// AnimationKey and CanActivate both read this field, so it must be set before
        /// InitializeAnimation is called.
        /// </summary>
        public WallLeverState State = WallLeverState.Ready;

        #region Properties
        public override bool PlayOnStart
        {
            get { return false; }
        }
        /// <summary>
        /// Only a Ready lever can be used, so activation is refused while Pulling and after Pulled.
        /// </summary>
        public override bool CanActivate
        {
            get { return State == WallLeverState.Ready; }
        }
        public override bool EnemyActivated
        {
            get { return false; }
        }
        public override bool FlipTexture
        {
            get { return false; }
        }
        public override bool FlipTextureVertically
        {
            get { return false; }
        }
        [AllowEdit(ParameterType.Bool)]
        public string SaveActiveKey { get; set; }
        [AllowEdit(ParameterType.Animation)]
        public string CustomFlashAnimation { get; set; }
        [AllowEdit(ParameterType.Animation)]
        public string CustomPullAnimation { get; set; }

        public override bool IsCollidable
        {
            get
            {
                return false;
            }
            set
            {
                base.IsCollidable = value;
            }
        }
        public override bool IsOneWay
        {
            get { return false; }
        }
        public override bool IsScripted
        {
            get
            {
                return true;
            }
            set
            {
                base.IsScripted = value;
            }
        }
        public override bool AlwaysClone
        {
            get { return true; }
        }

        /// <summary>
        /// Worked case: a Ready lever in area "Gardens" with no custom flash gives
        /// "prop_walllever_gardens_flash". A non-empty custom name always wins, and a null room or
        /// any area other than Catacombs, Gardens or Keep falls back to the mines animation.
        /// </summary>
        public override string AnimationKey
        {
            get
            {
                if (State == WallLeverState.Ready)
                {
                    if (!String.IsNullOrEmpty(CustomFlashAnimation))
                        return CustomFlashAnimation;

                    if (GlobalShare.World.CurrentRoom == null)
                        return "prop_walllever_mines_flash";
                    if (GlobalShare.World.CurrentRoom.Area == "Catacombs")
                        return "prop_walllever_cata_flash";
                    if (GlobalShare.World.CurrentRoom.Area == "Gardens")
                        return "prop_walllever_gardens_flash";
                    if (GlobalShare.World.CurrentRoom.Area == "Keep")
                        return "prop_walllever_keep_flash";

                    return "prop_walllever_mines_flash";
                }
                else
                {
                    if (!String.IsNullOrEmpty(CustomPullAnimation))
                        return CustomPullAnimation;

                    if (GlobalShare.World.CurrentRoom == null)
                        return "prop_walllever_mines_pull";
                    if (GlobalShare.World.CurrentRoom.Area == "Catacombs")
                        return "prop_walllever_cata_pull";
                    if (GlobalShare.World.CurrentRoom.Area == "Gardens")
                        return "prop_walllever_gardens_pull";
                    if (GlobalShare.World.CurrentRoom.Area == "Keep")
                        return "prop_walllever_keep_pull";

                    return "prop_walllever_mines_pull";
                }
            }
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // Sets bounds and flags directly without calling base.Initialize; Bounds is the
            // CollisionBox offset by Position and truncated to whole pixels.
            this.Bounds = new Rectangle((int)(CollisionBox.X + Position.X),
                                        (int)(CollisionBox.Y + Position.Y),
                                        CollisionBox.Width,
                                        CollisionBox.Height);
            this.Intialized = true;
            this.TriggerEnabled = true;
        }

        public override void Activated()
        {
            // State changes before InitializeAnimation so that AnimationKey returns the pull
            // animation instead of the flash.
            State = WallLeverState.Pulling;
            InitializeAnimation(AnimationKey, true);

            SoundHelper.PlayPositional(SoundNames.WALL_LEVER_PULL, Position, 0.35f, 0.0f, 400f);

            GlobalShare.LocalPlayer.IgnoreUserInput(true);
        }

        public override void Loaded()
        {
            bool active = false;

            // Without a SaveActiveKey nothing is read, and the lever starts Ready.
            if (!String.IsNullOrEmpty(SaveActiveKey))
                active = GlobalShare.WorldSaveState.GetBoolValue(SaveActiveKey);

            if (active)
                State = WallLeverState.Pulled;
            else
                State = WallLeverState.Ready;

            InitializeAnimation(AnimationKey, true);
            // A lever that is already pulled shows the last frame of its pull animation instead of
            // replaying it.
            if (active)
                SetFrame(this.Animation.Info.TotalFrames - 1);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            // The read order must match Save: the three strings first, then the base data.
            SaveActiveKey = reader.ReadString();
            CustomFlashAnimation = reader.ReadString();
            CustomPullAnimation = reader.ReadString();

            base.Load(reader);
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            // NullCheck is applied to each string before writing, in the same order that Load
            // reads them.
            writer.Write(SaveActiveKey.NullCheck());
            writer.Write(CustomFlashAnimation.NullCheck());
            writer.Write(CustomPullAnimation.NullCheck());

            base.Save(writer);
        }

        public override void Update(float elapsedTime)
        {
            // base.Update runs first, so the animation has advanced before IsFinished is checked.
            base.Update(elapsedTime);
            switch (State)
            {
                case WallLeverState.Pulling :
                    if (this.Animation.IsFinished)
                    {
                        // The base activation, held back by the override of Activated, runs only
                        // once the pull animation ends.
                        base.Activated();
                        State = WallLeverState.Pulled;
                        // The key is stored as the value 1 through SetVarible, and Loaded later
                        // reads it with GetBoolValue.
                        if (!String.IsNullOrEmpty(SaveActiveKey))
                            GlobalShare.WorldSaveState.SetVarible(SaveActiveKey, 1);
                    }
                    break;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // In debug mode the lever's bounds are outlined in fuchsia.
            if (GlobalShare.Debug)
                sb.DrawRectangle(this.Bounds, Color.Fuchsia, false);
        }

        #endregion
    }
}
