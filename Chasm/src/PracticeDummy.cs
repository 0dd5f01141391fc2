/*
 * Training dummy that is never killed. Every hit plays the hit sound, spawns an effect above the
 * dummy and switches to the hit animation. Update restores the idle animation whenever the current
 * one finishes, so each hit shows once before the dummy returns to idle.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Special")]
    public class PracticeDummy : AnimatedProp
    {

        public override string AnimationKey { 
            get {
                return "prop_outpost_dummy_idle";
            } 
        }

        public override bool IsCollidable 
        {
            get {
                return false;
            }
        }

        public override bool IsDestructible 
        {
            get { 
                return true; 
            }
        }

        public override bool IsScripted 
        {
            get { 
                return false; 
            }
        }

        public override bool IsUsable
        {
            get { 
                return false; 
            }
        }

        
        

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            // This restarts idle after either the idle animation or a hit animation finishes.
            if (this.Animation.IsFinished) InitializeAnimation(AnimationKey, true);
        }


        public override bool Hit(object sender, DamageType type, int MAT)
        {
            SoundHelper.PlayPositional(SoundNames.HIT, Position, 0.4f, -0.2f, 400);
            // The effect is placed 1 pixel left of and 21 pixels above Position.
            GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("prop_outpost_dummy_fx"), 
                new Vector2(Position.X - 1, Position.Y - 21), true);
            InitializeAnimation("prop_outpost_dummy_hit", true);
            return true;
        }
    }
}
