/*
 * Defines an enemy that chooses between two attacks from Idle: a bite when the melee cooldown has
 * run out and the player is within 145, and a squirt that sprays ten projectiles. UpdateState
 * drives each attack through its animations and back to Idle. ExitState starts the 2 s melee
 * cooldown after the bite, and EnterState sets each state's opening animation and resets the
 * projectile count. Its death plays two seconds of explosions and camera shakes, then records a
 * save flag and opens a door in the current room.
 */
namespace Chasm.Gameplay
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Chasm.Graphics;

    using welsalor.common.Debug;

    using Utility = welsalor.common.Utility;

    /// <summary>
    /// Dhole enemy class.
    /// </summary>
    [Category("Magma")]
    public class Dhole : Enemy
    {
        private Animation2D idleAnimation;
        private Animation2D attackAnimation;
        private Animation2D attackTellAnimation;
        private Animation2D attackTellLoopAnimation;
        private Animation2D attackRecoverAnimation;
        private Animation2D squirtTellAnimation;
        private Animation2D squirtAnimation;
        private Animation2D squirtLoopAnimation;
        /// <summary>
        /// Seconds until the bite may be used again; set to 2 on leaving Attack2 and counted down
        /// at the top of UpdateState.
        /// </summary>
        private float meleeCooldown;
        /// <summary>
        /// Projectiles fired in the current squirt; reset on entering Attack, and the squirt ends
        /// when it reaches 10.
        /// </summary>
        private int projectileCounter;
        /// <summary>
        /// Countdown to the next squirt projectile; it is left at or below zero after the tenth
        /// shot, so the next squirt fires its first shot on its first loop frame.
        /// </summary>
        private float nextProjectile;
        /// <summary>
        /// Time since the last explosion in the death sequence; reset on entering Dead and after
        /// each explosion.
        /// </summary>
        private float deathSoundElapsed;
        
        public Dhole()
        {
            // Body is 38 by 48, the default state is Idle, and the standard death flames are
            // turned off alongside the custom explosion sequence in Dead.
            this.InitializeBody(38, 48);
            this.DefaultState = EnemyState.Idle;
            this.DeathFlamesDisabled = true;
            this.SightRange = new Vector2(192, 64);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            this.idleAnimation = Database.GetAnimationPooled("dhole_idle");
            this.attackAnimation = Database.GetAnimationPooled("dhole_attack");
            this.attackTellAnimation = Database.GetAnimationPooled("dhole_attack_tell");
            this.attackTellLoopAnimation = Database.GetAnimationPooled("dhole_attack_tell_loop");
            this.attackRecoverAnimation = Database.GetAnimationPooled("dhole_attack_recover");
            this.squirtTellAnimation = Database.GetAnimationPooled("dhole_squirt_tell");
            this.squirtAnimation = Database.GetAnimationPooled("dhole_squirt");
            this.squirtLoopAnimation = Database.GetAnimationPooled("dhole_squirt_loop");
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Turned toward the player once after base set-up; nothing in this class turns it
            // again.
            this.FacePlayer();
        }
        
        protected override EnemyState UpdateState(float elapsed)
        {
            if (this.meleeCooldown > 0.0f)
            {
                this.meleeCooldown -= elapsed;
            }

            switch (this.State)
            {
                case EnemyState.Idle: 
                        if(this.IsPlayerInRangeNew || this.HasPlayerDamaged)
                        {
                            // The bite takes priority over squirting whenever its cooldown is over
                            // and the player is within 145 units.
                            if (this.meleeCooldown <= 0.0f && this.DistanceToPlayer <= 145)
                            {
                                return EnemyState.Attack2;
                            }

                            if (this.CanAttackNew)
                            {
                                return EnemyState.Attack;
                            }
                        }
                    break;

                case EnemyState.Attack:
                        if(this.CurrentAnimation == this.squirtTellAnimation)
                        {
                            // The tell is held for 0.7 s from entering Attack before the squirt
                            // begins.
                            if(this.ElapsedStateTime > 0.7f)
                            {
                                this.PlayAnimation(this.squirtAnimation);
                            }
                        }
                        else if(this.CurrentAnimation == this.squirtAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                SoundHelper.PlayPositional(SoundNames.DHOLE_SQUIRT, this.Position, 0.7f, 0.4f, 400);
                                this.PlayAnimation(this.squirtLoopAnimation);
                            }
                        }
                        else if(this.CurrentAnimation == this.squirtLoopAnimation)
                        {
                            this.nextProjectile -= elapsed;
                            // Shots come out at random gaps of 0.01 to 0.08 s, so the nine gaps
                            // after the first shot take roughly 0.09 to 0.72 s.
                            if (this.nextProjectile <= 0)
                            {
                               
                                Projectile proj = GlobalShare.World.ProjectileManager.GetProjectile();
                                // The spawn point is the Fire reference of the current frame,
                                // mirrored when facing right.
                                Vector2 firePos = this.CurrentAnimation.GetReference(this.GroundPosition, "Fire", this.Facing == Direction.Right);
                                float rot = Utility.RandomBetween(10, 20);
                                // Direction (1, -1) or (-1, -1) points up and out on the player's
                                // side; the random 10 to 20 value is passed as the projectile's
                                // rot argument.
                                proj.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("dhole_projectile"), new Vector2(this.PlayerSide == Side.Right ? 1 : -1, -1), firePos, this.SpawnData.ProjectileDamage1, false, rot, null, 7.0f, 0, false);
                                proj.DeathSound = new SoundDescription(SoundNames.DHOLE_PROJECTILE_IMPACT, 0.4f, Utility.RandomBetween(-0.1f, 0.1f));
                                
                                this.projectileCounter += 1;

                                if (this.projectileCounter >= 10)
                                {
                                    return EnemyState.Idle;
                                }

                                this.nextProjectile = Utility.RandomBetween(0.01f, 0.08f); 
                            }
                        }
                    break;

                case EnemyState.Attack2:
                        if (this.CurrentAnimation == this.attackTellAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                this.PlayAnimation(this.attackTellLoopAnimation);
                            }
                        }

                        // This is a plain if rather than else-if, so when the tell ends, the loop
                        // check runs in the same frame.
                        if (this.CurrentAnimation == this.attackTellLoopAnimation)
                        {
                            // Timers use ElapsedStateTime from entering Attack2: the bite starts
                            // after 0.8 s and recovery after 1.0 s, leaving the bite animation
                            // about 0.2 s.
                            if (this.ElapsedStateTime > 0.8f)
                            {
                                SoundHelper.PlayPositional(SoundNames.DHOLE_BITE, this.Position, 1.0f, -0.4f, 400);
                                this.PlayAnimation(this.attackAnimation);
                            }
                        }
                        else if (this.CurrentAnimation == this.attackAnimation)
                        {
                            if (this.ElapsedStateTime > 1.0f)
                            {
                                this.PlayAnimation(this.attackRecoverAnimation);
                            }
                        }
                        else if (this.CurrentAnimation == this.attackRecoverAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }

                    break;

                case EnemyState.Dead:
                        // For the first 2 s of Dead, an explosion, sound and camera shake fire
                        // once the accumulator passes 0.15 s, about every 10 frames at 60 fps,
                        // placed at a random offset of up to 50 across and 20 up or down.
                        if(this.ElapsedStateTime < 2.0f)
                        {
                            this.deathSoundElapsed += elapsed;
                            if (this.deathSoundElapsed > 0.15f)
                            {
                                this.deathSoundElapsed = 0;
                                SoundHelper.PlayPositional(SoundNames.DIE, this.Position, 0.5f, 0, 400);
                                GlobalShare.Camera.CameraShake(0.1f, 100, 2);
                                GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(-50, 50) + this.Position.X, Utility.RandomBetween(-20, 20) + this.Position.Y), true);
                                
                            }
                        }
                        else
                        {
                            GlobalShare.World.StrobeManager.Add(Microsoft.Xna.Framework.Color.White);
                            // Clears the OverrideRemoval flag that was set on entering Dead.
                            this.OverrideRemoval = false;
                            // The save flag and door opening run in this branch on every update
                            // past 2 s for as long as UpdateState keeps running in Dead.
                            GlobalShare.WorldSaveState.SetBoolean("magma_dhole", true);
                            VerticalDoor door = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropById(105814);
                            if (door != null)
                            {
                                door.Open();
                            }
                        }
                    
                    break;
            }

            // base.UpdateState is not called; only the transitions in the switch above change the
            // state.
            return this.State; 
        }


        protected override void EnterState()
        {
            switch (this.State)
            {
                case EnemyState.Idle:
                        this.PlayAnimation(this.idleAnimation);
                    break;

                case EnemyState.Attack:
                        this.projectileCounter = 0;
                        this.PlayAnimation(this.squirtTellAnimation);
                    break;

                case EnemyState.Attack2:
                        this.PlayAnimation(this.attackTellAnimation);
                    break;

                case EnemyState.Dead:
                        this.OverrideRemoval = true;
                        this.deathSoundElapsed = 0.0f;
                    break;
            }
        }


        protected override void ExitState()
        {
            // AttackCooldown is saved before base.ExitState and, when leaving the bite, put back
            // afterwards, so any change the base makes on exit does not apply; meleeCooldown paces
            // the bite instead.
            float attackCooldown = this.AttackCooldown;
            base.ExitState();

            switch (this.State)
            {
                case EnemyState.Attack2:
                        this.AttackCooldown = attackCooldown;
                        this.meleeCooldown = 2.0f;
                        break;
            }
        }


        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
