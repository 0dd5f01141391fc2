/*
 * A ground enemy that keeps its distance and attacks from range. In Idle it chooses from its
 * horizontal distance to the player: slide toward them, slide away, stomp, or throw a rock. A
 * stomp starts an emitter that steps 16 px along the ground every 0.09 s and starts one pooled
 * shockwave animation per step. It stops when the steps run out or the ground ends. UpdateState
 * first advances the move delay, the stomp cooldown and the emitter, then hit-tests active waves,
 * and only then runs the per-state logic. EnterState sets the animation, sound and slide force,
 * ExitState sets the delays, and Draw renders active waves over the body.
 */
using System.Collections.Generic;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Gardens")]
    public class RockGolem : Enemy
    {
        /// <summary>
        /// One pooled wave. IsActive decides whether it is updated, hit-tested and drawn, and it is
        /// cleared when its animation finishes.
        /// </summary>
        private class Shockwave
        {
            public Vector2 Position;
            public Animation2D Animation;
            public bool IsActive;

            public Shockwave(Animation2D animation)
            {
                this.Animation = animation;
            }
        }

        /// <summary>
        /// This is both the size of the pool and the number of emitter steps per stomp.
        /// </summary>
        private const int MaxShockwaves = 6;
        private const float shockWaveWait = .09f;
        private const float MovementDelay = 2.5f;

        //Shockwave
        List<Shockwave> shockwaves;
        /// <summary>
        /// The emitter's current ground point. It starts 20 px ahead of the golem and moves 16 px
        /// per step in the direction given by shockWaveLeft.
        /// </summary>
        Vector2 shockWavePosition;
        bool shockWaveLeft;
        /// <summary>
        /// Steps the emitter has left. A value of zero means no stomp wave is travelling.
        /// </summary>
        int shockWaveCount;
        /// <summary>
        /// Seconds until the next emitter step. It is set to zero at the stomp, so the first step
        /// happens on the next update.
        /// </summary>
        float shockWaveRemaining;
        /// <summary>
        /// Seconds before another stomp is allowed. It is set to 3 when Attack2 is left.
        /// </summary>
        float shockwaveAttackCooldown;

        //Animations
        private Animation2D idleAnimation;
        private Animation2D hitAnimation;
        private Animation2D stompAnimation;
        private Animation2D strafeAnimation;

        //Rock throw vars
        private Animation2D rockThrowTellAnimation;
        private Animation2D rockThrowAnimation;
        private Animation2D rockAnimation;
        private Projectile particle;

        /// <summary>
        /// moveDelay blocks Seek and Flee while positive. slideForce is the slide speed, which
        /// drops each update until the slide ends.
        /// </summary>
        float moveDelay = 0f;
        float slideForce = 0f;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.ROCK_GOLLUM_DIE, 0.8f, 0.2f);
            }
        }

        public RockGolem()
        {
            this.InitializeBody(38, 48);
            DefaultState = EnemyState.Idle;
            SightRange = new Vector2(160, 64);
            // The capacity matches the pool; LoadAnimations fills it.
            this.shockwaves = new List<Shockwave>(MaxShockwaves);
            BloodType = BloodType.None;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("rockgolem_idle");
            hitAnimation = Database.GetAnimationPooled("rockgolem_hit");
            DeathAnimation = Database.GetAnimationPooled("rockgolem_die");
            stompAnimation = Database.GetAnimationPooled("rockgolem_stomptell");
            strafeAnimation = Database.GetAnimationPooled("rockgolem_sideslide");
            rockThrowTellAnimation = Database.GetAnimationPooled("rockgolem_rockthrow_tell");
            rockThrowAnimation = Database.GetAnimationPooled("rockgolem_rockthrow");
            rockAnimation = Database.GetAnimationPooled("rockgolem_rock");

            // Clearing first keeps the pool at six entries if animations are loaded again.
            shockwaves.Clear();
            for (int i = 0; i < MaxShockwaves; i++)
            {
                shockwaves.Add(new Shockwave(Database.GetAnimationPooled("fx_wendigo_impact")));
            }
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Leftover waves from an earlier life are switched off so they are neither drawn nor
            // hit-tested.
            for (int i = 0; i < shockwaves.Count; i++)
            {
                this.shockwaves[i].IsActive = false;
            }
        }

        bool CanMove
        {
            get
            {
                return moveDelay <= 0;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            if (this.moveDelay > 0f)
            {
                this.moveDelay -= elapsed;
            }
            if (this.shockwaveAttackCooldown > 0f)
            {
                this.shockwaveAttackCooldown -= elapsed;
            }
            // Emitter step. Facing right from X = 100, six steps place waves at 136, 152, 168,
            // 184, 200 and 216, one every 0.09 s. The last step plays the end sound.
            if (this.shockWaveCount > 0)
            {
                this.shockWaveRemaining -= elapsed;
                if (this.shockWaveRemaining <= 0f)
                {
                    this.shockWaveRemaining = .09f;
                    this.shockWaveCount--;
                    this.shockWavePosition.X += (float)(16 * (this.shockWaveLeft ? -1 : 1));

                    if (this.shockWaveCount == 0)
                    {
                        SoundHelper.PlayPositional(SoundNames.SHOCKWAVE_END, this.shockWavePosition, 0.7f, 0.1f, 400);
                    }
                    else
                    {
                        SoundHelper.PlayPositional(SoundNames.SHOCKWAVE_MOVEMENT, this.shockWavePosition, Utility.RandomBetween(0.8f, 0.9f), Utility.RandomBetween(0.1f, 0.25f), 400);

                    }
                    // If the tile check reports a hit one pixel above the wave point, or no hit
                    // one pixel below it, the remaining steps are dropped. This stops the wave at
                    // walls and ledges.
                    if (GlobalShare.World.PointCheckSimple(new Vector2(this.shockWavePosition.X, this.shockWavePosition.Y - 1), false, false, false, TileType.Normal) || !GlobalShare.World.PointCheckSimple(new Vector2(this.shockWavePosition.X, this.shockWavePosition.Y + 1), false, false, false, TileType.Normal))
                    {
                        this.shockWaveCount = 0;
                    }
                    else
                    {
                        // Takes the first free slot. If all six are busy, slot 0 is restarted at
                        // the new point.
                        int num = 0;
                        for (int i = 0; i < this.shockwaves.Count; i++)
                        {
                            if (!this.shockwaves[i].IsActive)
                            {
                                num = i;
                                break;
                            }

                        }
                        this.shockwaves[num].IsActive = true;
                        this.shockwaves[num].Position = this.shockWavePosition;
                        this.shockwaves[num].Animation.Play();
                    }
                }
            }
            // Every active wave is hit-tested unflipped on each update it plays, using the Attack2
            // hitbox damage.
            for (int j = 0; j < this.shockwaves.Count; j++)
            {

                if (this.shockwaves[j].IsActive)
                {
                    this.shockwaves[j].Animation.Update(elapsed);
                    HitResult hitResult = this.shockwaves[j].Animation.HitTest(this.shockwaves[j].Position, GlobalShare.LocalPlayer.HitBox, false, 0f, 1f);
                    if (hitResult.IsHit)
                    {
                        GlobalShare.LocalPlayer.Hit(
                            this,
                            DamageType.Hit,
                            HitInfo[HitboxType.Attack2].MAT,
                            hitResult.Overlap.Center,
                            true, false, false);
                    }
                    if (this.shockwaves[j].Animation.IsFinished)
                    {
                        this.shockwaves[j].IsActive = false;
                    }
                }
            }
            switch (this.State)
            {
                case EnemyState.Idle:
                    // The golem acts only when the player is in range or has hurt it. At 136 px or
                    // more horizontally it slides closer, under 48 px it slides away, and both
                    // need the move delay to be over. Between those, or when moving is blocked, it
                    // stomps if the cooldown is done and the player is within 80 px, and otherwise
                    // throws a rock within 200 px.
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        if (this.DistanceToPlayerXY.X >= 136 && this.CanMove)
                        {
                            return EnemyState.Seek;
                        }
                        if (this.DistanceToPlayerXY.X < 48 && this.CanMove)
                        {
                            return EnemyState.Flee;
                        }
                        else if (this.CanAttackNew)
                        {
                            if (this.shockwaveAttackCooldown <= 0f && this.DistanceToPlayer <= 80)
                            {
                                return EnemyState.Attack2;
                            }
                            if (this.DistanceToPlayer <= 200)
                            {
                                return EnemyState.Attack;
                            }
                        }
                    }
                    break;
                case EnemyState.Flee:
                    // The slide starts at 2.5 and loses 0.14 per update, so the first speed is
                    // 2.36. The slide ends on the 18th update, when the force reaches -0.02.
                    this.slideForce -= .14f;

                    // Flee moves against the facing set by FacePlayer on entering Idle, so the
                    // golem backs away from where the player was.
                    this.Velocity.X = ((this.Facing == Direction.Left) ? this.slideForce : -this.slideForce);
                    if (this.slideForce <= 0f)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Seek:
                    this.slideForce -= .14f;


                    // Seek moves with the facing, toward where the player was when Idle began.
                    this.Velocity.X = ((this.Facing == Direction.Left) ? -this.slideForce : this.slideForce);
                    if (this.slideForce <= 0f)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Attack:
                    if (this.CurrentAnimation == this.rockThrowTellAnimation)
                    {
                        // After 0.75 s of tell, the throw animation takes over and the else branch
                        // handles it from the next update.
                        if (this.ElapsedStateTime > 0.75f)
                        {
                            this.PlayAnimation(this.rockThrowAnimation);
                            SoundHelper.PlayPositional(SoundNames.ROCK_GOLLUM_BOULDER_TOSS, Position, 0.65f, 0, 400);
                            SoundHelper.PlayPositional(SoundNames.NYMPH_LEAF_TOSS, Position, 0.80f, 0f, 400);
                        }
                    }
                    else
                    {
                        // On the update the throw animation reaches frame 1, one arching rock is
                        // launched at the player's current position, raised 15 px. It passes
                        // through terrain and fades after 1.5 s.
                        if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 1)
                        {
                            var yPos = (int) (GlobalShare.LocalPlayer.Position.Y - 15);
                            this.particle = GlobalShare.World.ProjectileManager.GetProjectile();
                            this.particle.Initialize(ProjectileCategory.Enemy, this.rockAnimation, ProjectileType.Arch, this, new Vector2(GlobalShare.LocalPlayer.Position.X, yPos), new Vector2(-2, 57), this.SpawnData.ProjectileDamage1, false, null);
                            this.particle.IgnoreCollisions = true;
                            this.particle.FadeTime = 1.5f;
                            this.particle.FlipAnimation = (Facing == Direction.Right);

                        }
                        if (this.CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Attack2:
                    // Frame 8 is the impact. It starts the emitter, shakes the camera, puts dust
                    // at both feet and throws six debris pixels, reusing MaxShockwaves as the
                    // count.
                    if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 8)
                    {
                        SoundHelper.PlayPositional(SoundNames.ROCK_GOLLUM_STOMP, Position, 0.4f, 0.2f, 400);
                        this.shockWaveCount = MaxShockwaves;
                        this.shockWavePosition = new Vector2(this.Position.X + (Facing == Direction.Left ? -20 : 20), this.GroundPosition.Y);
                        this.shockWaveRemaining = 0f;
                        this.shockWaveLeft = Facing == Direction.Left;
                        GlobalShare.Camera.CameraShake(0.4f, 60f, 2);
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.CurrentAnimation.GetReference(this.GroundPosition.Add(-4f, 0f), "Foot", Facing == Direction.Right, null));
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.CurrentAnimation.GetReference(this.GroundPosition.Add(4f, 0f), "Foot", Facing == Direction.Right, null));
                        for (int i = 0; i < MaxShockwaves; i++)
                        {
                            GlobalShare.World.ParticleManager.AddPixel(this.CurrentAnimation.GetReference(this.GroundPosition.Add(0f, -1f), "Foot", Facing == Direction.Right, null), new Color(115, 130, 115), new Vector2(Utility.RandomBetween(-1f, 1f), Utility.RandomBetween(-1.4f, -1.75f)), 0f, 0.6f, false);
                        }
                    }
                    if (this.CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Dead:
                    // A second death sound plays when the death animation reaches frame 11.
                    if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 11)
                    {
                        SoundHelper.PlayPositional(SoundNames.ROCK_GOLLUM_DIE2, Position, 1.0f, 0.1f, 400);
                    }
                    break;
            }
            return this.State;
        }

        protected override void EnterState()
        {
            base.EnterState();
            switch (this.State)
            {
                case EnemyState.Idle:
                    this.FacePlayer();
                    this.PlayAnimation(idleAnimation, null, false);
                    return;
                case EnemyState.Seek:
                case EnemyState.Flee:
                    // Both slides share one animation, sound and starting force; only the sign in
                    // UpdateState sets the direction.
                    this.CreateDust();
                    this.PlayAnimation(this.strafeAnimation, null, false);
                    this.slideForce = 2.5f;
                    SoundHelper.PlayPositional(SoundNames.ROCK_GOLLUM_STRAFE, Position, 0.30f, 0.1f, 400);
                    return;
                case EnemyState.Attack:
                    this.FacePlayer();
                    this.PlayAnimation(this.rockThrowTellAnimation, null, false);
                    SoundHelper.PlayPositional(SoundNames.ROCK_GOLLUM_BOULDER_FORM, Position, 0.35f, 0.1f, 400);
                    return;
                case EnemyState.Attack2:
                    this.FacePlayer();
                    this.PlayAnimation(this.stompAnimation, null, false);
                    return;
                case EnemyState.KnockedBack:
                    this.PlayAnimation(this.hitAnimation, null, false);
                    return;
            }
        }

        private void CreateDust()
        {
            // Seven dust puffs 6 px apart, from 20 px left of the body to 16 px right of it, at
            // ground height.
            for (int i = 0; i < 7; i++)
            {
                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X - 20f + (float)(i * 6), this.GroundPosition.Y));
            }
        }

        protected override void ExitState()
        {
            // State is still the state being left, so each delay starts when its action ends.
            switch (this.State)
            {
                case EnemyState.Attack2:
                    this.shockwaveAttackCooldown = 3f;
                    break;
                case EnemyState.Flee:
                    this.moveDelay = 2.5f;
                    break;
                case EnemyState.Seek:
                    // A Seek that ends with the player still over 200 px away gets only 0.3 s of
                    // delay, so the golem can slide closer again almost at once. Otherwise it
                    // waits 2.5 s.
                    if (this.DistanceToPlayer > 200)
                    {
                        this.moveDelay = 0.3f;
                    }
                    else
                    {
                        this.moveDelay = 2.5f;
                    }
                    break;

            }
            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // Waves are drawn after the body, without flipping.
            for (int i = 0; i < this.shockwaves.Count; i++)
            {
                if (this.shockwaves[i].IsActive)
                {
                    this.shockwaves[i].Animation.Draw(spriteBatch, this.shockwaves[i].Position);
                }
            }
        }

    }
}
