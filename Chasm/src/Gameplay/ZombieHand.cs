/*
 * Runs a hidden hand trap that has only an Idle state. While hidden, it checks each frame whether
 * the player's hitbox overlaps a 26 by 24 box above its position. On overlap it reveals itself
 * with a pop-out animation, a sound, landing dust and a blood burst, then settles into its idle
 * animation. The hidden flag set in LoadAnimations picks which animation EnterState plays.
 */
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.CategoryAttribute("Catacombs")]
    public class ZombieHand : Enemy
    {
        Animation2D _idleAnimation;
        Animation2D _popoutAnimation;
        Animation2D _hiddenAnimation;

        /// <summary>
        /// Rebuilt on each frame while hidden; Draw outlines it in debug mode.
        /// </summary>
        Rectangle activationRect;
        bool hidden;

        public ZombieHand()
        {
            DefaultState = EnemyState.Idle;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            _idleAnimation = Database.GetAnimationPooled("zombiehand_idle");
            _hiddenAnimation = Database.GetAnimationPooled("zombiehand_hidden");
            _popoutAnimation = Database.GetAnimationPooled("zombiehand_popout");

            // Starts hidden; once revealed, nothing in this class hides it again.
            hidden = true;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    if (hidden)
                        PlayAnimation(_hiddenAnimation);
                    else
                        PlayAnimation(_idleAnimation);
                    break;
            }

            base.EnterState();
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    if (hidden)
                    {
                        //26 x 24 activation zone for player
                        activationRect = new Rectangle((int)Position.X - 13, (int)Position.Y - 24, 26, 24);

                        // The box spans 13 px either side of X and 24 px above Y. For example, a
                        // hand at (100, 200) covers x 87 to 113 and y 176 to 200.
                        if (welsalor.common.Utility.CollideRectangles(activationRect, GlobalShare.LocalPlayer.HitBox))
                        {
                            // Clearing the flag first stops the reveal from firing again on later
                            // frames.
                            hidden = false;
                            PlayAnimation(_popoutAnimation);
                            SoundHelper.PlayPositional(SoundNames.ZOMBIEHAND_BURST, Position, 0.5f, 0.1f);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Land, new Vector2(Position.X, Position.Y));
                            // A small 8 by 8 burst at the hand with 20 particles.
                            GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)Position.X - 4, (int)Position.Y - 6, 8, 8), 20, new Color(110, 90, 100), new Color(133, 120, 130));
                        }
                    }
                    else
                    {
                        // After the pop-out finishes, switch to the idle animation.
                        if (CurrentAnimation == _popoutAnimation && CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_idleAnimation);
                        }
                    }
                    break;
            }
            
            return State;
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            // The outline is drawn only while hidden, since the rectangle stops updating after the
            // reveal.
            if (GlobalShare.Debug && hidden)
            {
                spriteBatch.DrawRectangle(activationRect, Color.White);
            }
        }
    }
}
