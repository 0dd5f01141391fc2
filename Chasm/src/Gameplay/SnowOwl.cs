/*
 * Owl prop that appears in only a fraction of loads and, when shown, loops a first idle clip with
 * a rare second idle clip in between. Loaded rolls visibility, then fetches and starts both clips
 * whether or not the owl is shown. Update and Draw do nothing while it is hidden.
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
    public class SnowOwl : Animal
    {
        private bool isVisible;

        public override void Initialize()
        {
            base.Initialize();
            this.isVisible = true;
        }

        public override void Loaded()
        {
            isVisible = true;

            // This roll overrides the line above: only a 0 from RandomBetween(0, 8) shows the owl,
            // and every call to Loaded rolls again.
            isVisible = Utility.RandomBetween(0, 8) == 0;

            idleAnimation1 = Database.GetAnimationPooled("npc_owl_idle1");
            idleAnimation2 = Database.GetAnimationPooled("npc_owl_idle2");
            currentAnimation = idleAnimation1;
            currentAnimation.Play();

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if(isVisible)
            {
                currentAnimation.Update(elapsedTime);
                if(currentAnimation.IsFinished)
                {
                    Animation2D nextAnimation = idleAnimation1;

                    // A 0 from RandomBetween(0, 10) after a first-idle loop plays the second clip
                    // once before returning to the first.
                    if(currentAnimation == idleAnimation1 && Utility.RandomBetween(0, 10) == 0)
                        nextAnimation = idleAnimation2;

                    currentAnimation = nextAnimation;
                    currentAnimation.Play();
                }

                // A hidden owl skips base.Update as well.
                base.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if(isVisible)
                currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), false, 0, Color.White);
        }
    }
}
