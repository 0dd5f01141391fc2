/*
 * Drives a melee enemy through Idle, Seek and Attack. Idle loops its idle animation and switches
 * to Attack when the player is horizontally within AttackRange and a new attack is allowed. It
 * switches to Seek when it can path and either the player has damaged it or it sees the player
 * more than 16 px away. Seek walks toward the player at Speed until it is close enough to attack,
 * too close, or out of range. Attack plays a half-second tell, then a decaying dash that leaves a
 * slide trail, then a recovery animation that returns it to Idle.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.CategoryAttribute("Catacombs")]
    public class Zombie : Enemy
    {
        Animation2D newPatrolAnimation;
        Animation2D newHitAnimation;
        Animation2D idleAnimation;
        Animation2D attackTellAnimation;
        Animation2D attackAnimation;
        Animation2D attackRecoverAnimation;

        /// <summary>
        /// Horizontal gap in pixels below which Seek falls back to Idle and Idle does not start a
        /// new Seek.
        /// </summary>
        int minSeekDist = 16;
        /// <summary>
        /// X of the last dash trail puff; a new one is only added after moving more than 4 px from
        /// it.
        /// </summary>
        int lastSlideFXpos;

        /// <summary>
        /// Set to 6 when the dash starts and reduced by 0.55 each frame down to zero.
        /// </summary>
        float dashForce;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.ZOMBIE_DIE, 0.4f, 0.2f); }
        }

        public Zombie()
        {
            InitializeBody(16, 30);
            DefaultState = EnemyState.Idle;
            PatrolDistance = 64;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            newPatrolAnimation = Database.GetAnimationPooled("zombie_walk");
            DeathAnimation = Database.GetAnimationPooled("zombie_die");
            newHitAnimation = Database.GetAnimationPooled("zombie_hit");

            idleAnimation = Database.GetAnimationPooled("zombie_idle");
            attackTellAnimation = Database.GetAnimationPooled("zombie_attack_tell");
            attackAnimation = Database.GetAnimationPooled("zombie_attack");
            attackRecoverAnimation = Database.GetAnimationPooled("zombie_attack_recover");
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();

            // The hit animation is skipped while dead or attacking. The Attack branch of
            // UpdateState keys off CurrentAnimation, so a hit animation there would match none of
            // its cases and the zombie would never leave Attack.
            if (!IsAlive)
                return;
            //don't overwrite attack animation
            if (State == EnemyState.Attack)
                return;

            PlayAnimation(newHitAnimation);
        }

        public override bool Hit(DamageInfo info)
        {
            bool hit = base.Hit(info);

            if (!IsAlive)
                return hit;
            if (hit)
            {
                //enable combat
                if (State != EnemyState.Attack && !IsFacingPlayer)
                    FacePlayer();
            }
            return hit;
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                // Checks run in priority order: attack first, then seek after damage, then seek on
                // sight.
                case EnemyState.Idle:
                    //looping idle animation
                    if (CurrentAnimation != idleAnimation && CurrentAnimation.IsFinished)
                        PlayAnimation(idleAnimation);

                    //attack check
                    if (DistanceToPlayerXY.X < AttackRange && CanAttackNew)
                        return EnemyState.Attack;

                    //if player out of sight but has been damaged, sprint to them!
                    if (CanPath && HasPlayerDamaged)
                        return EnemyState.Seek;

                    //sight and distance check
                    if (IsPlayerInRangeNew && DistanceToPlayerXY.X > minSeekDist && CanPath)
                            return EnemyState.Seek;
                    break;
                // Seek falls back to Idle if it cannot path, or if the player is beyond twice
                // SightDistance without having damaged it.
                case EnemyState.Seek:
                    //double distance check
                    if (!CanPath || (DistanceToPlayerXY.X > SightDistance * 2 && !HasPlayerDamaged))
                        return EnemyState.Idle;
                    
                    //attack check
                    if (DistanceToPlayerXY.X < AttackRange && CanAttackNew)
                        return EnemyState.Attack;
                    //shrink distance check
                    if (DistanceToPlayerXY.X < minSeekDist)
                        return EnemyState.Idle;
                    //face player
                    FacePlayer();
                    // Constant-speed walk toward the player's side, set fresh each frame.
                    Velocity.X = (PlayerSide == Side.Left ? -1 : 1) * Speed;

                    //end "hit" animation
                    if (CurrentAnimation == newHitAnimation && CurrentAnimation.IsFinished)
                        PlayAnimation(newPatrolAnimation);
                    break;
                case EnemyState.Attack:
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        // The tell lasts half a second; resetting ElapsedStateTime lets the dash
                        // measure its own half second from here.
                        if (ElapsedStateTime > 0.5f)
                        {
                            ElapsedStateTime = 0f;
                            SoundHelper.PlayPositional(SoundNames.ZOMBIE_ATTACK, Position, 0.45f, -0.1f);
                            SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.8f, 0.2f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.2f, 0.2f);
                            PlayAnimation(attackAnimation);
                            dashForce = 6f;
                        }
                    }
                    else if (CurrentAnimation == attackAnimation)
                    {
                        // The force runs 6, 5.45, 4.9 and so on, and is clamped to zero on the
                        // 11th frame. Each frame's force is added to Velocity.X unless
                        // IsNextBlockFalloff is true.
                        dashForce -= 0.55f;
                        if (dashForce < 0f)
                            dashForce = 0f;

                        //dash
                        if (!IsNextBlockFalloff)
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

                        //leave a dash trail effect for a bit
                        if (dashForce > 0 && (Math.Abs(Position.X - (float)lastSlideFXpos) > 4) && IsOnGround)
                        {
                            // Trail puffs sit 3 px ahead of centre in the facing direction, at
                            // foot level with up to 2 px of random drop.
                            lastSlideFXpos = (int)Position.X;
                            int x = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2((float)x, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        // Half a second of dash, counted from the reset at the end of the tell.
                        if (ElapsedStateTime > 0.5f)
                            PlayAnimation(attackRecoverAnimation);
                    }
                    else
                    {
                        // Attack ends only once the recovery animation has finished.
                        if (CurrentAnimation == attackRecoverAnimation && CurrentAnimation.IsFinished)
                            return EnemyState.Idle;
                    }
                    break;
            }
            // When no transition fired, the zombie stays in its current state.
            return State;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(newPatrolAnimation);
                    break;
                case EnemyState.Attack:
                    PlayAnimation(attackTellAnimation);
                    // Facing is fixed at the start of the attack; neither UpdateState nor Hit
                    // turns it again during Attack, so the dash keeps this direction.
                    FacePlayer();
                    break;
            }
        }

        protected override void ExitState()
        {
            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // Debug overlay shows the current state name at the zombie's position.
            spriteBatch.DrawString(GlobalShare.Font_Regular, State.ToString(), Position, Color.Red);
        }
    }
}
