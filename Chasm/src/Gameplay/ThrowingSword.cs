/*
 * A sword attack that throws a projectile 100 units ahead and then brings it back to the wielder.
 * SetAnimation resets the projectile state, loads its animation with a trail, and sets the start
 * point, target and rotation from the facing. UpdatePreMove keeps the projectile alive and steps
 * the player's windup, strike and cooldown animations in turn. UpdateSword moves the projectile
 * out to its target, then switches to the return leg, re-aiming at the wielder each tick until it
 * arrives. While the projectile is alive IsReady is false, and Update keeps moving it after the
 * action exits.
 */
using welsalor.common;
using welsalor.common.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    public class ThrowingSword : Sword
    {
        /// <summary>
        /// Catch point relative to GroundPosition. Its X sign is flipped when facing right, the
        /// same way as the launch point.
        /// </summary>
        private readonly Point Offset = new Point(18, 17);
        private Vector2 _position;
        private Animation2D _swordAnimation;
        private float _swordRotation;
        private Vector2 _target;

        private bool comeback;
        private bool flip;
        /// <summary>
        /// True while the projectile is in flight. It gates IsReady, Forcedraw and the extra
        /// UpdateSword call in Update.
        /// </summary>
        private bool SwordAlive;

        public override bool CanShortcircuitMove
        {
            get { return false; }
        }

        public override bool IsReady
        {
            get { return !SwordAlive; }
        }

        public override bool Forcedraw
        {
            get { return SwordAlive; }
        }

        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;
            WeaponWindupAnimation = null;
            _swordAnimation = Database.GetAnimation("boss_trell_swordprojectile_hori", false);
            _swordAnimation.AnimationEffect = AnimationEffect.Trail;
            _swordAnimation.TrailConfig = new TrailConfig{ElapsedTime = 0, FadeTime = 0.12f, SpawnRate = 0.01f};
            _swordAnimation.Play();
            base.SetAnimation();
            SwordAlive = false;
            comeback = false;
            var fakeOffset = new Point(-8, 33);
            // Facing right gives Subtract an X of 8 for the launch point and 18 for the catch
            // point. Facing left gives -8 and -18. This mirrors both points around the wielder.
            flip = Facing == Direction.Right;
            _position = GroundPosition.Subtract(flip ? -fakeOffset.X : fakeOffset.X, fakeOffset.Y);
            Vector2 realTarget = GroundPosition.Subtract(flip ? -Offset.X : Offset.X, Offset.Y);
            if (flip)
            {
                _swordRotation = -welsalor.common.Utility.Radians90 ;
            }
            else
            {
                _swordRotation = welsalor.common.Utility.Radians90 ;
            }
            // The outbound target is the catch point pushed 100 units in the facing direction.
            if (Facing == Direction.Left)
            {
                _target = realTarget.Subtract(100, 0);
            }
            else
            {
                _target = realTarget.Add(100, 0);
            }
        }

        public override ActionState UpdatePreMove(float elapsed)
        {
            SwordAlive = true;
            UpdateSword(elapsed);
            if (PlayerWindupAnimation.IsPlaying)
            {
                PlayerWindupAnimation.Update(elapsed);
                if (PlayerWindupAnimation.IsFinished)
                    PlayerStrikeAnimation.Play();
            }
            else if (PlayerStrikeAnimation.IsPlaying)
            {
                PlayerStrikeAnimation.Update(elapsed);
                if (PlayerStrikeAnimation.IsFinished)
                    PlayerCooldownAnimation.Play();
            }
            else
            {
                PlayerCooldownAnimation.Update(elapsed);
                if (PlayerCooldownAnimation.IsFinished)
                {
                    // The action ends after cooldown even if the projectile is still flying.
                    // Update then carries it home.
                    Exit();
                    return ActionState.None;
                }
            }

            return ActionMachine;
        }

        private void UpdateSword(float elapsed)
        {
            if (_swordAnimation != null)
            {
                _swordAnimation.Update(elapsed);
                CheckAnimationPlayerHit(_swordAnimation, _position);
            }

            // On the return leg the target is recomputed every tick, so the projectile follows a
            // wielder who has moved.
            if (comeback)
                _target = GroundPosition.Subtract(flip ? -Offset.X : Offset.X, Offset.Y);
            // Arrival is detected only by exact equality with _target in the check below, so
            // HeadToPosition must be able to land exactly on it.
            _position = _position.HeadToPosition(_target, 4);
            // Rotation eases from the ±Radians90 set in SetAnimation toward 0.
            _swordRotation = _swordRotation.HeadToFloat(0, 0.2f);

            // The first arrival starts the return leg. The second arrival clears SwordAlive, which
            // makes IsReady true again.
            if (_position == _target)
            {
                if (comeback)
                    SwordAlive = false;
                else
                    comeback = true;
            }
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            if (SwordAlive)
                UpdateSword(elapsed);
        }

        public override void UpdatePostMove(float elapsed)
        {
        }

        public override void Draw(SpriteBatch sb, Color finalColor)
        {
            // _swordAnimation is drawn unconditionally, so Draw requires SetAnimation to have run
            // first.
            if (PlayerWindupAnimation != null) 
                base.Draw(sb, finalColor);
            _swordAnimation.Draw(sb, _position, flip, _swordRotation, Color.White);
        }
    }
}
