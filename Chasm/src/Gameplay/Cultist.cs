/*
 * A temple enemy that patrols around its spawn point, chases the player once it sees them or is
 * hurt, and attacks with a timed lightning bolt. UpdateState runs every update: it acts on the
 * current state and returns the next one, and returning State keeps it unchanged. EnterState
 * starts the Idle, Patrol and Attack animations, and ExitState stops the lightning. The attack is
 * a chain of animations: tell, tell loop, transition, attack loop, recover. During the attack loop
 * a separate lightning animation is advanced, hit-tested against the local player and drawn at the
 * attack animation's "Lightning" reference point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Temple")]
    public class Cultist : Enemy
    {
        /// <summary>
        /// Seconds of lightning. It is passed as the third argument of the charge sound, and it is
        /// also compared with ElapsedStateTime to end the attack loop.
        /// </summary>
        const float ElectricityLength = 0.7f;

        private Animation2D newPatrolAnimation;
        private Animation2D idleAnimation;
        /// <summary>
        /// Never played through PlayAnimation. EnterState(Attack) starts it, the attack-loop branch
        /// advances it by hand, and ExitState stops it.
        /// </summary>
        private Animation2D lightningAnimation;
        private Animation2D attackTellAnimation;
        private Animation2D attackTellLoopAnimation;
        private Animation2D attackAnimation;
        private Animation2D attackRecoverAnimation;
        private Animation2D attackTransitionAnimation;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.CULTIST_DIE, 0.5f, 0.2f); }
        }

        public Cultist()
        {
            InitializeBody(16, 30);
            // The Cultist starts on patrol, and PatrolDistance 48 limits how far from
            // SpawnPosition.X each patrol leg goes before it idles.
            this.DefaultState = EnemyState.Patrol;
            this.PatrolDistance = 48;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            newPatrolAnimation = Database.GetAnimationPooled("cultist_walk");
            idleAnimation = Database.GetAnimationPooled("cultist_idle");
            attackTellAnimation = Database.GetAnimationPooled("cultist_attack_tell");
            attackTellLoopAnimation = Database.GetAnimationPooled("cultist_attack_tell_loop");
            attackTransitionAnimation = Database.GetAnimationPooled("cultist_attack_transition");
            attackAnimation = Database.GetAnimationPooled("cultist_attack_loop");
            attackRecoverAnimation = Database.GetAnimationPooled("cultist_attack_recover");
            lightningAnimation = Database.GetAnimationPooled("cultist_attack_lightning");
            this.DeathAnimation = Database.GetAnimationPooled("cultist_die");
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // EnterState already plays the idle animation, so this only restores it after
                    // some other animation played during Idle has finished.
                    if (CurrentAnimation != idleAnimation && CurrentAnimation.IsFinished)
                        PlayAnimation(idleAnimation);

                    // Seeking needs a path and the player outside the strike zone; being hurt
                    // triggers it even when the player is unseen or behind.
                    if (!IsPlayerInStrikeZone && this.CanPath)
                    {
                        if ((IsPlayerInSight && IsFacingPlayer) || (HasPlayerDamaged))
                            return EnemyState.Seek;
                    }

                    if (CanAttack)
                    {
                        if (IsFacingPlayer || HasPlayerDamaged)
                            return EnemyState.Attack;
                    }

                    // After 2 s of idling it turns around, so patrol legs alternate direction
                    // around the spawn point.
                    if (ElapsedStateTime > 2f)
                    {
                        Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                        return EnemyState.Patrol;
                    }

                    break;
                case EnemyState.Patrol:
                    if (!IsPlayerInStrikeZone && this.CanPath)
                    {
                        if ((IsPlayerInSight && IsFacingPlayer) || (HasPlayerDamaged))
                            return EnemyState.Seek;
                    }
                    
                    if (CanAttack)
                    {
                        if (IsFacingPlayer || HasPlayerDamaged)
                            return EnemyState.Attack;
                    }

                    Vector2 dir = new Vector2();
                    // Facing Left targets SpawnPosition.X + PatrolDistance and moves in +X (dir.X
                    // = 1 below). With spawn X 100 the target is 148 when facing Left and 52 when
                    // facing Right.
                    Vector2 destination = new Vector2(this.Facing == Direction.Left ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, this.Position.Y);

                    if (Facing == Direction.Left)
                    {
                        // With PatrolDistance 0 the distance check is skipped, and only walls, map
                        // edges or drops end the leg.
                        if (PatrolDistance > 0 && Position.X >= destination.X)
                            return EnemyState.Idle;

                        if (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = 1f;
                    }
                    else
                    {
                        if (PatrolDistance > 0 && Position.X <= destination.X)
                            return EnemyState.Idle;

                        if (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = -1f;
                    }

                    // Velocity.X is set again on every Patrol update rather than accumulated.
                    Velocity.X = dir.X * Speed;

                    if (CurrentAnimation != newPatrolAnimation && !IsStunned)
                        PlayAnimation(newPatrolAnimation);

                    break;
                case EnemyState.Seek:
                    // It gives up when it cannot path, or when the player is more than twice
                    // SightDistance away horizontally, unless the player has hurt it.
                    if (!CanPath || (DistanceToPlayerXY.X > SightDistance * 2 && !HasPlayerDamaged))
                        return EnemyState.Patrol;

                    if (DistanceToPlayerXY.X < AttackRange && this.CanAttackNew)
                        return EnemyState.Attack;

                    // This comes after the attack check, so a Cultist that is close but cannot
                    // attack yet stops at 40 units instead of crowding the player.
                    if (DistanceToPlayerXY.X < 40.0f)
                        return EnemyState.Idle;

                    FacePlayer();
                    // It chases at 1.4 times its patrol speed toward the player's side.
                    Velocity.X = (PlayerSide == Side.Left ? -1 : 1) * (Speed * 1.4f);

                    if (CurrentAnimation != newPatrolAnimation && !IsStunned)
                        PlayAnimation(newPatrolAnimation);

                    break;

                case EnemyState.Attack:
                    if(CurrentAnimation == attackTellAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(attackTellLoopAnimation);

                        //0.7 - approx animation length of lightning tell
                        SoundHelper.PlayPositional(SoundNames.CULTIST_CHARGE, Position, ElectricityLength);
                    }
                    else if (CurrentAnimation == attackTellLoopAnimation)
                    {
                        // Nothing earlier in the attack resets ElapsedStateTime, so the tell loop
                        // ends once 0.5 s have passed since entering Attack.
                        if (ElapsedStateTime > 0.5f)
                        {
                            SoundHelper.PlayPositional(SoundNames.CULTIST_BLAST, Position, 0.8f);
                            PlayAnimation(attackTransitionAnimation);
                            // Resetting the timer here makes the ElectricityLength check below
                            // measure from the blast, including the transition.
                            ElapsedStateTime = 0f;
                        }
                    }
                    else if (CurrentAnimation == attackTransitionAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(attackAnimation);
                    }
                    else if(CurrentAnimation == attackAnimation)
                    {
                        // The recover animation starts here, but the hit test below still runs on
                        // this update.
                        if(this.ElapsedStateTime > ElectricityLength)
                        {
                           PlayAnimation(attackRecoverAnimation);
                        }

                        // The lightning is not CurrentAnimation, so it is only advanced here,
                        // while the attack loop plays.
                        lightningAnimation.Update(elapsed);
                        // The reference point comes from the attack animation and is mirrored when
                        // facing right; Draw uses the same call, so the drawn bolt and the hit
                        // area match.
                        var reference = attackAnimation.GetReference(GroundHitPoint, "Lightning", Facing == Direction.Right);
                        HitResult result = lightningAnimation.HitTest(reference, GlobalShare.LocalPlayer.HitBox, Facing == Direction.Right);
                        if (result.IsHit)
                        {
                            // Hit is called on every update on which the bolt overlaps the
                            // player's hit box. It receives the Attack1 hit info's MAT value and
                            // the centre of the overlap.
                            GlobalShare.LocalPlayer.Hit(this, DamageType.Lightning, HitInfo[HitboxType.Attack1].MAT, result.Overlap.Center, true);
                        }

                    }
                    else if(CurrentAnimation == attackRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        // After recovering it goes straight back to Patrol, not Idle.
                        return EnemyState.Patrol;
                    }

                    break;
            }

            return this.State;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
                    break;

                case EnemyState.Patrol:
                    PlayAnimation(newPatrolAnimation);
                    break;

                case EnemyState.Attack:
                    // It faces the player only once, on entry, so the bolt keeps that direction
                    // for the whole attack.
                    FacePlayer();
                    PlayAnimation(attackTellAnimation);
                    // The lightning restarts from its first frame on each attack.
                    lightningAnimation.Play();
                    break;
            }
        }

        protected override void ExitState()
        {
            // State still holds the state being left, so the lightning is stopped only when
            // leaving Attack, before the base class runs.
            switch (State)
            {
                case EnemyState.Attack:
                    lightningAnimation.Stop();
                    break;
            }

            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            // It is drawn after the body so it appears on top, and only during the attack loop,
            // which matches when it can hit.
            if(State == EnemyState.Attack && CurrentAnimation == attackAnimation)
            lightningAnimation.Draw(spriteBatch, attackAnimation.GetReference(GroundHitPoint, "Lightning", Facing == Direction.Right), Facing == Direction.Right);
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // Prints the current state name in red at the enemy's position.
            spriteBatch.DrawString(GlobalShare.Font_Regular, State.ToString(), Position, Color.Red);
        }
    }
}
