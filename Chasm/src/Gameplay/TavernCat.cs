/*
 * Cat prop that alternates between idling in place and walking to a random x within a fixed range.
 * Initialize sets a two-second first wait, and Loaded fetches the clips and starts on the second
 * idle clip. Update runs an Idle/Seek state machine. Idle counts the wait down while cycling idle
 * clips, then picks a target and switches to the walk clip. Seek moves half a pixel per update
 * toward the target and, within 3 pixels, goes back to Idle with a new random wait. Draw faces the
 * sprite with the flip chosen when the target was picked.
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
    public class TavernCat : Animal
    {
        private CatState state;
        private float stateElapsedTime;
        /// <summary>
        /// Counts down during Idle; at zero or below the cat starts walking.
        /// </summary>
        private float randomWaitTime;
        /// <summary>
        /// Only X is random; Y keeps the cat's height at the moment the target was picked.
        /// </summary>
        private Vector2 seekPos;
        private Animation2D walkAnimation;
        private bool flip;

        public override void Initialize()
        {
            base.Initialize();

            state = CatState.Idle;
            randomWaitTime = 2.0f;
            stateElapsedTime = 0;
        }

        public override void Loaded()
        {
            base.Loaded();

            bool shouldActivate = true;

            if(shouldActivate)
            {
                IsAlive = true;
                idleAnimation1 = Database.GetAnimationPooled("npc_cat_idle1");
                idleAnimation2 = Database.GetAnimationPooled("npc_cat_idle2");
                walkAnimation = Database.GetAnimationPooled("npc_cat_walk");
                state = CatState.Idle;
                currentAnimation = idleAnimation2;
                currentAnimation.Play();
            }
            else
                IsAlive = false;
        }

        public override void Update(float elapsedTime)
        {
            if(!IsAlive)
                return;

            stateElapsedTime += elapsedTime;
            currentAnimation.Update(elapsedTime);

            if(state == CatState.Idle)
            {
                randomWaitTime -= elapsedTime;

                if(currentAnimation.IsFinished)
                {
                    // After the second idle clip the cat always goes back to the first. After the
                    // first, a 0 from RandomBetween(0, 8) plays the second clip along with the cat
                    // sound.
                    if(currentAnimation.Info.Name == "npc_cat_idle2")
                    {
                        currentAnimation = Database.GetAnimationPooled("npc_cat_idle1");
                    }
                    else
                    {
                        string animationId = "npc_cat_idle1";

                        if(Utility.RandomBetween(0, 8) == 0)
                        {
                            SoundHelper.PlayPositional(SoundNames.CAT, Position, .1f, 0f, 400);
                            animationId = "npc_cat_idle2";
                        }

                        currentAnimation = Database.GetAnimationPooled(animationId);
                    }

                    currentAnimation.Play();
                }

                // The wait can run out in the middle of an idle clip, and the walk clip then
                // replaces it at once.
                if(randomWaitTime <= 0)
                {
                    state = CatState.Seek;
                    PickNewSeekPos();
                    currentAnimation = walkAnimation;
                    currentAnimation.Play();
                }
            }
            else if(state == CatState.Seek)
            {
                float distance = Vector2.Distance(Position, seekPos);

                // The distance is checked before the move, so on the arriving update the cat still
                // takes its half-pixel step.
                if(distance < 3)
                {
                    state = CatState.Idle;
                    // The next idle wait is drawn from RandomBetween(2, 10).
                    randomWaitTime = Utility.RandomBetween(2, 10);
                    currentAnimation = idleAnimation1;
                    currentAnimation.Play();
                }

                // The step is a fixed .5 in x per update, not scaled by time; from 40 pixels away
                // it takes 75 steps to get within 3.
                Position = new Vector2(Position.X + .5f * (seekPos.X > Position.X ? 1 : -1), Position.Y);
            }

            base.Update(elapsedTime);
        }

        private void PickNewSeekPos()
        {
            do {
                // The draw repeats until the target is more than 32 pixels away, so each walk
                // covers at least that distance, with x drawn between 55 and 341.
                seekPos = new Vector2(Utility.RandomBetween(55, 341), Position.Y);
            } while(Vector2.Distance(Position, seekPos) <= 32);
            
            // flip is true when walking right and is not reset while idling, so the cat keeps
            // facing its last walking direction.
            flip = seekPos.X > Position.X;
        }

        public override void Draw(SpriteBatch sb)
        {
            if(!IsAlive)
                return;

            currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), flip, 0, Color.White);
        }

        private enum CatState
        {
            None,
            Idle,
            Seek
        }
    }
}
