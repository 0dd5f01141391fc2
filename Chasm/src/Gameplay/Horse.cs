/*
 * Horse prop that loops its first idle clip and, each time that clip finishes, may play the second
 * idle once before returning. Loaded runs the base first, then fetches and starts the pooled
 * clips. Update advances the clip and switches clips when one finishes. Draw renders at the
 * whole-pixel position and honours FlipTexture.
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
    public class Horse : Animal
    {
        public override void Loaded()
        {
            base.Loaded();
            idleAnimation1 = Database.GetAnimationPooled("npc_horse_idle1");
            idleAnimation2 = Database.GetAnimationPooled("npc_horse_idle2");
            currentAnimation = idleAnimation1;
            currentAnimation.Play();
        }

        public override void Update(float elapsedTime)
        {
            currentAnimation.Update(elapsedTime);

            if(currentAnimation.IsFinished)
            {
                Animation2D nextAnimation = idleAnimation1;

                // nextAnimation defaults to the first idle and changes only after the first idle,
                // so the second clip never plays twice in a row.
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
