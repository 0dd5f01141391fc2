/*
 * Quest prop that draws three gear animations from the same pooled source at fixed positions, the
 * bottom and top ones rotated a quarter turn in opposite directions. A scripted Start call plays
 * the gears, shakes the camera and plays a gate sound for a 4-unit timer. Update advances the
 * gears only while that timer runs and stops the shake when it crosses zero. Start, Update and
 * Draw need Loaded to have run first, because Loaded fetches the animations.
 */
using System;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Quest")]
    public class CataGearController : GenericProp
    {
        private Animation2D gearBottomAnimation, gearMidAnimation, gearTopAnimation;

        /// <summary>
        /// Remaining run time. Once it is at 0 or below, the gears stay frozen on their current
        /// frame.
        /// </summary>
        private float playTime;

        public override void Loaded()
        {
            gearBottomAnimation = Database.GetAnimationPooled("bg_cata_giantgear");
            gearMidAnimation = Database.GetAnimationPooled("bg_cata_giantgear");
            gearTopAnimation = Database.GetAnimationPooled("bg_cata_giantgear");
            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if (playTime > 0)
            {
                playTime -= elapsedTime;

                gearBottomAnimation.Update(elapsedTime);
                gearMidAnimation.Update(elapsedTime);
                gearTopAnimation.Update(elapsedTime);

                if (playTime <= 0)
                {
                    // This runs only on the frame where the timer crosses zero, so the shake
                    // started in Start ends with the gears.
                    GlobalShare.Camera.StopCameraShake();
                }
            }
        }

        [ScriptMethod]
        public void Start()
        {
            playTime = 4;
            gearBottomAnimation.Play(true);
            gearMidAnimation.Play();
            gearTopAnimation.Play(true);
            GlobalShare.Camera.StartCameraShake(40, 1, true);
            SoundHelper.Play(SoundNames.LOCKGATE_OPEN, 0.4f);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            gearBottomAnimation.Draw(sb, new Vector2(666, 316), false, (float)Math.PI * 0.5f, Color.White);
            gearMidAnimation.Draw(sb, new Vector2(569, 236));
            gearTopAnimation.Draw(sb, new Vector2(619, 119), false, -(float)Math.PI * 0.5f, Color.White);
        }
    }
}
