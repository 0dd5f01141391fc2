/*
 * Bird prop that loops a main idle clip and, each time that clip ends, sometimes swaps in one of
 * two rarer idle clips before going back to it. Loaded fetches the three pooled clips and starts
 * the first. Update advances the current clip and picks the next one when it finishes. Draw
 * renders it at the whole-pixel position without flipping. The isVisible flag gates both Update
 * and Draw, and the border overrides repeat Animal's logic against the same currentAnimation
 * field.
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
    public class Bird : Animal
    {
        /// <summary>
        /// Extra idle clip kept here because Animal stores only two.
        /// </summary>
        private Animation2D idleAnimation3;
        private bool isVisible;

        public override bool IsCollidable
        {
            get {
                return false;
            }
        }

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get {
                // Loads on demand so the border is sized even if it is requested before Loaded has
                // run.
                if(currentAnimation == null)
                    Loaded();

                if(currentAnimation != null)
                {
                    return new Rectangle(-(int)currentAnimation.Info.Origin.X,
                                         -(int)currentAnimation.Info.Origin.Y,
                                         currentAnimation.Info.FrameSize.X,
                                         currentAnimation.Info.FrameSize.Y);
                }
                else
                    return base.GetBorder;
            }
        }

        public override Microsoft.Xna.Framework.Vector2 BorderOffset
        {
            get {
                if(currentAnimation != null)
                {
                    return new Vector2((int)currentAnimation.Info.Origin.X,
                                        (int)currentAnimation.Info.Origin.Y);
                }
                return Vector2.Zero;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            this.isVisible = true;
        }

        public override void Loaded()
        {
            // Update and Draw use currentAnimation without a null check, so Loaded must run before
            // either.
            isVisible = true;

            idleAnimation1 = Database.GetAnimationPooled("npc_bird_idle1");
            idleAnimation2 = Database.GetAnimationPooled("npc_bird_idle2");
            idleAnimation3 = Database.GetAnimationPooled("npc_bird_idle3");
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
                    // The default is the first idle, so after either rare clip finishes the bird
                    // always returns to it.
                    Animation2D nextAnimation = idleAnimation1;

                    if(currentAnimation == idleAnimation1)
                    {
                        // A 0 picks the second idle and a 1 the third; any other value repeats the
                        // first. The rare clips can only follow the first idle.
                        int randomAnimationChance = Utility.RandomBetween(0, 25);

                        if(randomAnimationChance == 0)
                            nextAnimation = idleAnimation2;
                        else if(randomAnimationChance == 1)
                            nextAnimation = idleAnimation3;
                    }

                    currentAnimation = nextAnimation;
                    currentAnimation.Play();
                }

                // base.Update runs only while visible, so a hidden bird skips the base logic as
                // well.
                base.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // The int casts snap the draw position to whole pixels.
            if(isVisible)
                currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), false, 0, Color.White);
        }
    }
}
