/*
 * Outpost horse prop that loops an idle clip and sometimes plays an eating clip between loops.
 * Loaded runs the base first, then fetches and starts both clips. Update advances the clip and
 * picks the next one when it finishes, and Draw renders at the whole-pixel position honouring
 * FlipTexture.
 */
#region Using Statements

using welsalor.common.Debug;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common;

#endregion
namespace Chasm.Gameplay
{
    [Category("Animal")]
    public class OutpostHorse : Animal
    {
        public override void Loaded()
        {
            base.Loaded();
            idleAnimation1 = Database.GetAnimationPooled("npc_outpost_horse_idle");
            idleAnimation2 = Database.GetAnimationPooled("npc_outpost_horse_eat");
            currentAnimation = idleAnimation1;
            currentAnimation.Play();
        }

        public override void Update(float elapsedTime)
        {
            currentAnimation.Update(elapsedTime);

            if(currentAnimation.IsFinished)
            {
                Animation2D nextAnimation = idleAnimation1;

                // After each idle loop a 0 from RandomBetween(0, 5) queues the eating clip; when
                // eating ends, the default sends it back to idle.
                if(currentAnimation == idleAnimation1 && Utility.RandomBetween(0, 5) == 0)
                    nextAnimation = idleAnimation2;

                currentAnimation = nextAnimation;
                currentAnimation.Play();
            }

            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), FlipTexture, 0, Color.White);
        }
    }
}
