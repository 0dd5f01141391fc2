/*
 * Drives a floating enemy that hovers around the local player. Each time it enters Seek it picks a
 * random point near the player, and during Seek it picks a new point whenever the player has moved
 * away from that point or the ghost has reached it. UpdateState runs the base update first and
 * then either turns Idle straight into Seek or keeps the base result. PickNewAttackPosition
 * supplies a wider box whose Y range is mostly below the player's Y.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class Ghost : FloatyEnemy
    {
        Animation2D _idleAnimation;
        Animation2D _deathAnimation;

        /// <summary>
        /// The body is 12 by 12, and the ghost starts in Seek rather than Idle. It uses no blood
        /// effect.
        /// </summary>
        public Ghost()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Seek;
            BloodType = BloodType.None;
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("miniboss_spectralsix_idle1", false);
            _deathAnimation = Database.GetAnimationPooled("miniboss_spectralsix_death1", false);
            base.LoadAnimations();
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(_idleAnimation);
                    FacePlayer();
                    // The first target box spans 16 either side of the player in X and 32 in Y.
                    // With the player at (100, 200), X falls between 84 and 116 and Y between 168
                    // and 232.
                    TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16,
                                                                       (int)GlobalShare.LocalPlayer.Position.X + 16),
                                                 Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32,
                                                                       (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    break;
                case EnemyState.Dead:
                    PlayAnimation(_deathAnimation);
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The base update runs every frame for its side effects. Its returned state is used
            // only when the switch below does not return first.
            var basestate = base.UpdateState(elapsed);
            switch (State)
            {
                case EnemyState.Idle:
                    return EnemyState.Seek;
                case EnemyState.Seek:
                    // A new target is picked when the point is more than 48 from the player or the
                    // ghost is within 4 of it. The new box is 24 either side in X and runs from
                    // Y−40 to Y+32.
                    if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48 || Vector2.Distance(TargetPosition, Position) < 4)
                    {
                        TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24,
                                                                       (int)GlobalShare.LocalPlayer.Position.X + 24),
                                                 Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40,
                                                                       (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    }
                    break;
            }
            return basestate;
        }

        public override void PickNewAttackPosition()
        {
            // The player's position is recorded in LastPlayerPos along with the new target. The
            // box spans 30 either side in X and runs from Y−80 to Y+10, so most candidates have a
            // smaller Y than the player.
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30,
                                                               (int)GlobalShare.LocalPlayer.Position.X + 30),
                                         Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80,
                                                               (int)GlobalShare.LocalPlayer.Position.Y + 10));
        }
    }
}
