/*
 * Implements a pushable energy cube that stays powered until it is pushed far enough from its
 * start position, then records that in the world save under SaveActiveKey. Three connection
 * properties compare the horizontal push distance against staggered thresholds. Update switches
 * the power off and saves once all three are false, and Draw uses the same properties to pick
 * which receptacle and cube glows appear. When the key is already set on reload, Loaded moves the
 * cube straight to its pushed-out position. startpos, captured in Initialize, anchors the distance
 * checks, the hum's position and every receptacle drawing offset.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Quest")]
    public class TemplePowerblock : PushableProp
    {
        /// <summary>
        /// Taken after base.Initialize; all connection checks and receptacle drawing are measured
        /// from this point, not from the moving block.
        /// </summary>
        private Vector2 startpos;
        /// <summary>
        /// One-way flag, set either by Update or by Loaded from the save; nothing in this class
        /// clears it, so pushing the cube back does not restart the hum.
        /// </summary>
        private bool isDisconnected;
        private Animation2D receptacleGlowAnimation;
        private Animation2D receptacleNumberAnimation;

        private Animation2D blockCenterPower;
        private Animation2D block1Power;
        private Animation2D block2Power;
        private Animation2D block3Power;
        private SoundEmitter humLoop;

        /// <summary>
        /// Direction the cube must be pushed to disconnect; it also mirrors which connection breaks
        /// first.
        /// </summary>
        [AllowEdit]
        public bool PushLeft { get; set; }

        [AllowEdit]
        public string SaveActiveKey { get; set; }

        #region Properties

        public override string AnimationKey
        {
            get { return "prop_temple_energycube"; }
        }

        /// <summary>
        /// Push distance is taken along the PushLeft direction: left uses startpos.X - Position.X
        /// and right uses Position.X - startpos.X. Pushing the other way gives a negative distance,
        /// which passes every &lt; test, so all three connections stay on.
        /// </summary>
        private bool IsOneConnected
        {
            get
            {
                if (PushLeft)
                {
                    // Worked example with PushLeft: at 0 px all three hold; at 12 px only Three is
                    // lost (at or past 10); at 30 px Two is lost too (at or past 26); at 42 px One
                    // goes and the cube is fully disconnected. Pushing right swaps the limits, so
                    // One breaks first at 10 px and Three last at 42 px.
                    if (startpos.X - Position.X < 42)
                        return true;
                }
                else
                {
                    if (Position.X - startpos.X < 10)
                        return true;
                }

                return false;
            }
        }

        private bool IsTwoConnected
        {
            get
            {
                if (PushLeft)
                {
                    if (startpos.X - Position.X < 26)
                        return true;
                }
                else
                {
                    if (Position.X - startpos.X < 26)
                        return true;
                }

                return false;
            }
        }

        private bool IsThreeConnected
        {
            get
            {
                if (PushLeft)
                {
                    if (startpos.X - Position.X < 10)
                        return true;
                }
                else
                {
                    if (Position.X - startpos.X < 42)
                        return true;
                }

                return false;
            }
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            humLoop = new SoundEmitter(SoundNames.REACTOR_LOOP_3, 1f, 0.6f, true, true, 400f);
            base.Initialize();

            startpos = Position;
        }

        public override void Deactivate()
        {
            humLoop.Deactivate();
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {           
            humLoop.TogglePause(paused);
            base.Pause(paused);
        }

        public override void Loaded()
        {
            base.Loaded();

            receptacleGlowAnimation = Database.GetAnimationPooled("prop_temple_receptacleglow", true);
            receptacleNumberAnimation = Database.GetAnimationPooled("prop_temple_receptaclenumber", true);

            blockCenterPower = Database.GetAnimationPooled("prop_temple_energycube_on_center", true);
            block1Power = Database.GetAnimationPooled("prop_temple_energycube_on_glow1", true);
            block2Power = Database.GetAnimationPooled("prop_temple_energycube_on_glow2", true);
            block3Power = Database.GetAnimationPooled("prop_temple_energycube_on_glow3", true);

            humLoop.Loaded(false);

            // Uses startpos, so Initialize must already have run by this point.
            isDisconnected = GlobalShare.WorldSaveState.GetBoolValue(SaveActiveKey);
            if (isDisconnected)
            {
                // Moves the cube 64 px in its push direction, beyond the 42 px limit of every
                // connection, so all glows stay off; Y is set to a fixed 112 rather than keeping
                // startpos.Y.
                Position = PushLeft ? new Vector2(startpos.X - 64, 112) : new Vector2(startpos.X + 64, 112);
            }
            else
            {
                // The hum starts only when the cube loads still connected.
                humLoop.Play();
            }
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            // These fields are written before base.Save, so Load must read them back in the same
            // order.
            writer.Write(PushLeft);
            writer.Write(SaveActiveKey);

            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            PushLeft = reader.ReadBoolean();
            SaveActiveKey = reader.ReadString();

            base.Load(reader);
        }

        public override void Update(float elapsedTime)
        {
            // Every glow animation advances each frame, including those not currently drawn, so
            // they stay in step when they reappear.
            receptacleGlowAnimation.Update(elapsedTime);
            receptacleNumberAnimation.Update(elapsedTime);

            blockCenterPower.Update(elapsedTime);
            block1Power.Update(elapsedTime);
            block2Power.Update(elapsedTime);
            block3Power.Update(elapsedTime);

            // The hum is placed at the start spot, not at the moving cube.
            humLoop.Update(elapsedTime, startpos);

            if (!isDisconnected)
            {
                // Runs once, because isDisconnected blocks repeats: the save write and the
                // switch-off sound each happen a single time.
                if (IsOneConnected == false && IsTwoConnected == false && IsThreeConnected == false)
                {
                    GlobalShare.WorldSaveState.SetBoolean(SaveActiveKey, true);
                    isDisconnected = true;
                    humLoop.Stop();
                    SoundHelper.Play(SoundNames.REACTOR_POWER_SWITCHOFF, 0.5f, 0.1f);
                }
            }

            base.Update(elapsedTime);
        }
        
        public override void Draw(SpriteBatch sb)
        {
            if (!isDisconnected)
            {
                // Keys other than reactor_1 to reactor_3 draw no markers. Each marker is drawn
                // above at y -11 and mirrored below at y +55, with one, two or three markers
                // spaced 4 px apart around x offset 22.
                switch (SaveActiveKey)
                {
                    case "reactor_1":
                        receptacleNumberAnimation.Draw(sb, startpos.Add(22, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(22, 55), SpriteEffects.FlipVertically);
                        break;
                    case "reactor_2":
                        receptacleNumberAnimation.Draw(sb, startpos.Add(20, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(24, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(20, 55), SpriteEffects.FlipVertically);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(24, 55), SpriteEffects.FlipVertically);
                        break;
                    case "reactor_3":
                        receptacleNumberAnimation.Draw(sb, startpos.Add(18, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(22, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(26, -11), false);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(18, 55), SpriteEffects.FlipVertically);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(22, 55), SpriteEffects.FlipVertically);
                        receptacleNumberAnimation.Draw(sb, startpos.Add(26, 55), SpriteEffects.FlipVertically);
                        break;
                }
            }
            else
            {
                //block off holes
                switch (SaveActiveKey)
                {
                    case "reactor_1":
                        // Each square sits 1 px right of and 1 px below its matching marker; for
                        // example, the marker at (+22, -11) gets a 2x2 square at (+23, -10). Every
                        // square uses the same fixed colour.
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 23, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 23, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        break;
                    case "reactor_2":
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 21, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 25, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 21, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 25, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        break;
                    case "reactor_3":
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 19, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 23, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 27, (int)startpos.Y - 10, 2, 2), new Color(23, 16, 19));

                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 19, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 23, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)startpos.X + 27, (int)startpos.Y + 56, 2, 2), new Color(23, 16, 19));
                        break;
                }
            }

            // Receptacle glows are drawn before base.Draw so the cube covers them. The three
            // sockets sit at x offsets 4, 19 and 34, each paired with a second glow 44 px lower.
            if (IsOneConnected)
            {
                receptacleGlowAnimation.Draw(sb, startpos.Add(4, 0), false);
                receptacleGlowAnimation.Draw(sb, startpos.Add(4, 44), false);
            }

            if (IsTwoConnected)
            {
                receptacleGlowAnimation.Draw(sb, startpos.Add(19, 0), false);
                receptacleGlowAnimation.Draw(sb, startpos.Add(19, 44), false);
            }

            if (IsThreeConnected)
            {
                receptacleGlowAnimation.Draw(sb, startpos.Add(34, 0), false);
                receptacleGlowAnimation.Draw(sb, startpos.Add(34, 44), false);
            }

            base.Draw(sb);

            // Cube glows are drawn after base.Draw so they overlay the cube, shifted 1 px up and
            // left from the truncated position. The mapping is crossed: block1Power follows Three
            // and block3Power follows One.
            if (IsThreeConnected)
            {
                block1Power.Draw(sb, Position.Truncate().Subtract(1, 1), false);
            }

            if (IsTwoConnected)
            {
                block2Power.Draw(sb, Position.Truncate().Subtract(1, 1), false);
            }

            if (IsOneConnected)
            {
                block3Power.Draw(sb, Position.Truncate().Subtract(1, 1), false);
            }

            // The centre glow stays on while any connection holds, which means until the push
            // distance reaches 42 px.
            if (IsOneConnected || IsTwoConnected || IsThreeConnected)
            {
                blockCenterPower.Draw(sb, Position.Truncate().Subtract(1, 1), false);
            }
        }        

        #endregion
    }
}
