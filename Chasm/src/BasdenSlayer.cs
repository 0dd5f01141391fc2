/*
 * Walks a figure leftwards across the room once one saved flag is set and until a second one is,
 * then stores the second flag so the walk never replays. Loaded reads both flags, Update moves it,
 * and Draw hides it outside that window.
 */
using welsalor.common.Debug;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm
{
    [Category("Quest")]
    public class BasdenSlayer : AnimatedProp
    {
        string donekey = "basdenslayer";
        string readykey = "trell";

        bool done;
        bool ready;

        public override string AnimationKey
        {
            get
            {
                return "cultist_walk";
            }
        }

        public override bool PlayOnStart
        {
            get
            {
                return true;
            }
        }

        public override void Loaded()
        {
            done = GlobalShare.WorldSaveState.GetBoolValue(donekey);
            ready = GlobalShare.WorldSaveState.GetBoolValue(readykey);

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if(ready && !done)
            {
                Point altitude = Point.Zero;
                // Probes 16 pixels straight down from the current position; the Y written into
                // altitude becomes the feet line below.
                GlobalShare.World.Raycast(Position.ToPoint(), Position.Add(0,16).ToPoint(), ref altitude, 0, false, true, true, true);

                // Moves a fixed 1.1 per update, not scaled by elapsedTime: starting from X = 100,
                // it takes 106 updates to pass -16.
                this.Position = new Vector2(Position.X - 1.1f, altitude.Y - 1);

                if (Position.X < -16)
                {
                    GlobalShare.WorldSaveState.SetBoolean(donekey, true);
                    done = true;
                }
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if(ready && !done)
                base.Draw(sb);
        }
    }
}
