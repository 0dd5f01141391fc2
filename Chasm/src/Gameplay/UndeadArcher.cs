/*
 * Drives a ground enemy that walks patrol legs around its spawn point and switches to strafing
 * once the player is in range or has hurt it. It shoots one arrow at a set frame of its attack
 * animation. When it enters through Spawning it rises out of the ground: EnterState zeroes a grow
 * height, UpdateState raises it toward the idle frame's height, and both the player hit test and
 * drawing use only the revealed strip until Idle ends grow mode. LoadAnimations must run first,
 * since it caches the idle rectangle these steps measure against and hooks Fire.
 */
#region Using Statements

using System;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class UndeadArcher : StrafingEnemy
    {
        private Vector2 _targetPosition;
        /// <summary>
        /// Pixels of the sprite revealed so far while spawning, counted up from the ground, running
        /// from 0 to the idle source rectangle's height.
        /// </summary>
        private float _currentGrowHeight;
        /// <summary>
        /// True from entering Spawning until entering Idle; while set, hits and drawing are clipped
        /// to the grown height instead of using the current animation.
        /// </summary>
        private bool _growMode;

        protected Animation2D AttackAnimation;
        protected Animation2D AttackTellAnimation;
        protected Animation2D AttackRecoverAnimation;
        protected Animation2D ArrowAnimation;
        protected Animation2D IdleAnimation;
        protected Animation2D WalkAnimation;
        protected Animation2D StrafeAnimation;

        /// <summary>
        /// Set only by the Spawning state, so archers that rose from the ground use a fixed
        /// 4-second attack cooldown instead of AttackCooldownMax.
        /// </summary>
        private bool minionMode;
        /// <summary>
        /// Idle frame rectangle cached at load; its width is the spawning hitbox width and its
        /// height is what growth must reach.
        /// </summary>
        private Rectangle _idleSrcRect;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.UNDEAD_ARMY_DIE, 0.6f, 0f); }
        }

        public UndeadArcher()
        {
            InitializeBody(12, 28);
            DefaultState = EnemyState.Patrol;
            PatrolDistance = 32;
            BloodType = BloodType.None;

            pivotDistance = 96;
            MinStrafeDistance = 64;
            MaxStrafeDistance = 128;
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("undeadarcher_idle");
            DeathAnimation = Database.GetAnimationPooled("undeadarcher_die");
            AttackAnimation = Database.GetAnimationPooled("undeadarcher_attack");
            AttackTellAnimation = Database.GetAnimationPooled("undeadarcher_attack_tell");
            AttackRecoverAnimation = Database.GetAnimationPooled("undeadarcher_attack_recover");
            StrafeAnimation = Database.GetAnimationPooled("undeadarcher_strafe");
            WalkAnimation = Database.GetAnimationPooled("undeadarcher_walk");
            ArrowAnimation = Database.GetAnimationPooled("undeadarcher_arrow");

            // The arrow leaves when the attack animation reaches its action frame, not when the
            // Attack state starts, so the shot lines up with the drawn release.
            AttackAnimation.ActionFrame += Fire;

            minionMode = false;
            _idleSrcRect = IdleAnimation.SourceRect;
        }

        protected override bool CheckForPlayerHits()
        {
            // While rising, the hit area is the revealed strip: bottom on the ground, top at
            // GroundPosition.Y minus the grown height, left edge offset by the idle origin;
            // halfway through a 28-pixel rise it is 14 pixels tall.
            if (_growMode)
            {
                Rectangle r = Rectangle.Empty;
                Rectangle hitArea = new Rectangle((int)(GroundPosition.X - IdleAnimation.Info.Origin.X), (int)(GroundPosition.Y - _currentGrowHeight), _idleSrcRect.Width, (int)_currentGrowHeight);
                // Needs at least one HitInfo entry; the stats come from the type of the idle
                // animation's first hitbox on its first frame.
                if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, hitArea, out r) && HitInfo.Count > 0)
                {
                    HitboxStats hitInfo = HitInfo[IdleAnimation.Info.Hitboxes[0][0].Type];
                    HitPlayer(hitInfo, r.Center);
                    return true;
                }
            }
            else
            {
                return CheckAnimationPlayerHit(CurrentAnimation, IsGroundEnemy ? GroundPosition : Position, Rotation);
            }

            return false;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)  
            {
                case EnemyState.Idle:
                    _growMode = false;
                    PlayAnimation(IdleAnimation);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Patrol:
                    PlayAnimation(WalkAnimation);
                    break;
                case EnemyState.Strafing:
                    PlayAnimation(StrafeAnimation);
                    break;
                case EnemyState.Spawning:
                    PlayAnimation(IdleAnimation);
                    minionMode = true;
                    _growMode = true;
                    _currentGrowHeight = 0;
                    FacePlayer();
                    break;
                case EnemyState.Flee:
                    PlayAnimation(StrafeAnimation);
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    // The distance is Euclidean, so height difference counts, and is clamped to
                    // 20..96 before being used as a horizontal offset toward the player's side: a
                    // player 150 units to the left gives Position.X - 96, one 10 units to the
                    // right gives Position.X + 20.
                    var playerDistance = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                    var playerDistanceFinal = (int) MathHelper.Clamp(playerDistance, 20, 96);
                    _targetPosition = new Vector2
                        {
                            X = Position.X + (GlobalShare.LocalPlayer.Position.X < Position.X ? -playerDistanceFinal : playerDistanceFinal),
                            Y = GlobalShare.LocalPlayer.Position.Y
                        };
                    PlayAnimation(AttackTellAnimation);
                    break;
                case EnemyState.Seek:
                    break;
                case EnemyState.Block:
                    break;
            }

            base.EnterState();
        }

        protected override void ExitState()
        {
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Strafing;

                    // After one second of idling the archer turns round, so each new Patrol leg
                    // heads the other way.
                    if (ElapsedStateTime > 1f)
                    {
                        Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                        return EnemyState.Patrol;
                    }
                    break;

                case EnemyState.Spawning:
                    // While the height still changes, a dust effect spawns at the feet at a random
                    // X offset of -12 to 8; at full idle height the archer goes Idle, which ends
                    // grow mode.
                    float next = Utility.HeadToFloat(_currentGrowHeight, _idleSrcRect.Height, 0.3f);
                    if (next != _currentGrowHeight)
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Position.X + Utility.RandomBetween(-12, 8), GroundPosition.Y));
                    }
                    _currentGrowHeight = next;
                    if (_currentGrowHeight >= _idleSrcRect.Height)
                        return EnemyState.Idle;
                    break;
                case EnemyState.Patrol:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Strafing;

                    Vector2 direction = new Vector2();
                    // A Left-facing leg moves in +X and ends at SpawnPosition.X + PatrolDistance;
                    // a Right-facing leg moves in -X and ends at SpawnPosition.X - PatrolDistance.
                    // With spawn X 100 and distance 32 the legs end at 132 and 68. A
                    // PatrolDistance of zero or less leaves only walls, map edges and drops to end
                    // a leg.
                    Vector2 PatrolPosition = new Vector2(Facing == Direction.Left ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
                    if (Facing == Direction.Left)
                    {
                        if ((PatrolDistance > 0 && Position.X >= PatrolPosition.X) || IsWallInPath || IsOnEdgeOfMap ||
                            IsNextBlockFalloff)
                            return EnemyState.Idle;

                        direction.X = 1;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= PatrolPosition.X) || IsWallInPath || IsOnEdgeOfMap ||
                            IsNextBlockFalloff)
                            return EnemyState.Idle;

                        direction.X = -1;
                    }

                    Velocity.X = direction.X*Speed;
                    break;
                case EnemyState.Attack:
                    if (CurrentAnimation == AttackTellAnimation)
                    {
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 5)
                        {
                            SoundHelper.PlayPositional(SoundNames.UNDEAD_ARCHER_DRAW, Position, 0.8f, 0.1f, 400);
                        }
                        // ElapsedStateTime is zeroed so the 0.35-second check below measures from
                        // the start of the shot animation rather than from entering Attack.
                        if (ElapsedStateTime > 0.7f)
                        {
                            ElapsedStateTime = 0f;
                            PlayAnimation(AttackAnimation);
                        }
                    }
                    else if (CurrentAnimation == AttackAnimation)
                    {
                        if (ElapsedStateTime > 0.35f)
                            PlayAnimation(AttackRecoverAnimation);
                    }

                    // Checked outside the chain above, so the same update that finishes recovery
                    // sets the cooldown and leaves for Strafing.
                    if (CurrentAnimation == AttackRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        AttackCooldown = minionMode ? 4f : AttackCooldownMax;
                        ChangeState(EnemyState.Strafing);
                    }
                    break;
                case EnemyState.Flee:
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Left : Direction.Right))
                        return EnemyState.Idle;

                    // For the first second the archer runs away from the player's side; after that
                    // it returns to strafing.
                    if (ElapsedStateTime < 1)
                        Velocity.X = (PlayerSide == Side.Left ? Speed : -Speed);
                    else
                        return EnemyState.Strafing;
                    break;
            }

            // States with no early return here, Strafing included, are left to the base class to
            // update and choose the next state.
            return base.UpdateState(elapsed);
        }

        public void Fire()
        {
            SoundHelper.PlayPositional(SoundNames.UNDEAD_ARCHER_ARROW, Position, 0.8f, 0.1f, 400);

            Vector2 playerH;
            Vector2 spawnPos = new Vector2();

            switch (Facing)
            {
                case Direction.Right:
                    spawnPos = new Vector2(Position.X + 11f, Position.Y - 6f);
                    playerH = new Vector2(Position.X + 200f, Position.Y - 20f);
                    break;
                case Direction.Left:
                    spawnPos = new Vector2(Position.X - 12f, Position.Y - 5f);
                    playerH = new Vector2(Position.X - 200f, Position.Y - 20f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The aim point stays 200 units ahead on the facing side but takes a height 20 above
            // the player's Y, so the arrow's slope follows the player's height.
            playerH.Y = GlobalShare.LocalPlayer.Position.Y - 20;

            // A fresh pooled arrow animation is fetched for every shot rather than reusing
            // ArrowAnimation; damage is Scaling times ProjectileDamage1, truncated.
            var proj = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("undeadarcher_arrow"), playerH, spawnPos,
                (int)(Scaling * SpawnData.ProjectileDamage1), 60f, 3, false, null, Rotation, true);

            proj.DisposeAnimation = true;
            proj.MaxBounceCount = 0;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (_growMode)
            {
                FlashEffectStart(spriteBatch);
                // Only the top _currentGrowHeight rows of the idle frame are drawn; adding frame
                // index times frame width picks the current frame's column, e.g. frame 2 of
                // 32-wide frames shifts X by 64. With origin Y 0 at ground minus height, the
                // strip's bottom stays on the ground as it grows.
                Rectangle r = new Rectangle(_idleSrcRect.X, _idleSrcRect.Y, _idleSrcRect.Width, (int)_currentGrowHeight);
                r.X += CurrentAnimation.CurrentFrame*CurrentAnimation.Info.FrameSize.X;
                CurrentAnimation.Draw(spriteBatch, new Vector2(GroundPosition.X, GroundPosition.Y - _currentGrowHeight), r, new Vector2(CurrentAnimation.Info.Origin.X, 0), 0, Color.White, 1, Facing == Direction.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
                FlashEffectEnd(spriteBatch);
            }
            else
            {
                base.Draw(spriteBatch);
            }
        }
    }
}
