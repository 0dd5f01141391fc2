/*
 * Defines a hovering enemy with two attacks: it tosses seeds that grow into ThornPlant children,
 * and it fires a homing energy ball while a ring of shrinking orbs spirals in. Movement and the
 * choice of attack happen in SeekTargetLogic. UpdateState runs the base logic first, then steps
 * the current attack's animation sequence, turns settled seeds into spawned enemies, and advances
 * the orbs that Draw renders. As IEnemyParent it tracks its live children through _childCount,
 * which CanAttack1 caps at maxChildren and ChildKilled lowers.
 */
using System;
using System.Collections.Generic;
using Chasm.Graphics;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common.Debug;
using EnergyCircle = Chasm.Gameplay.BossPatterns.LazerBlast.EnergyCircle;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
	public class Nymph : FloatyEnemy, IEnemyParent
	{
        private Animation2D _nymph_hit;
        private Animation2D _nymph_idle;
        private Animation2D _nymph_fly;
        private Animation2D _nymph_attack;
        private Animation2D _nymph_attack_tell;
        private Animation2D _nymph_attack_recover;
        private Animation2D _nymph_throw_tell;
        private Animation2D _nymph_throw;
        private float _attackCooldown2;
        /// <summary>
        /// Holds the most recent energy-ball projectile; it is overwritten on each cast.
        /// </summary>
        private Projectile particle;
        /// <summary>
        /// Upper limit on ThornPlant children alive at once; CanAttack1 refuses the seed toss at
        /// this count.
        /// </summary>
        private int maxChildren = 6;
        /// <summary>
        /// Reused orbs for the Attack2 wind-up. Initialize creates eight of them,
        /// EnterState(Attack2) resets each one, and UpdateState moves them inward until they die.
        /// </summary>
        private List<EnergyCircle> circles = new List<EnergyCircle>();

        /// <summary>
        /// Number of circles that were not alive during the last UpdateState pass. Draw reads it.
        /// </summary>
        private float currentcircleSize; 
        private Vector2 attackTarget;
        private int _childCount;

        /// <summary>
        /// Seed particles from the toss. UpdateState turns each settled one into a ThornPlant and
        /// clears the list once none are alive.
        /// </summary>
        private List<AnimatedParticle> _particles = new List<AnimatedParticle>();
        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.NYMPH_DIE, .45f); }
        }

        public override void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            base.Initialize(info, parent);
            
            // The list is rebuilt here so pooled reuse of this enemy starts with exactly eight
            // fresh circles.
            circles.Clear();
            for (int i = 0; i < 8; i++)
                circles.Add(new EnergyCircle());

            _childCount = 0;
            IdleTimeMin = 1f;
            IdleTimeMax = 3f;
            ChangeSpeed = .05f;
            UseChangeSpeed = true;
            InitializeBody(5, 12);
            // Starts the enemy hovering 52 units above the floor found below its spawn position.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 52);
        }
        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            _nymph_hit = Database.GetAnimationPooled("nymph_hit");
            _nymph_idle = Database.GetAnimationPooled("nymph_idle");
            _nymph_fly = Database.GetAnimationPooled("nymph_fly");
            DeathAnimation = Database.GetAnimationPooled("nymph_die");
            _nymph_attack = Database.GetAnimationPooled("nymph_attack");
            _nymph_attack_recover = Database.GetAnimationPooled("nymph_attack_recover");
            _nymph_attack_tell = Database.GetAnimationPooled("nymph_attack_tell");
            _nymph_throw_tell = Database.GetAnimationPooled("nymph_throw_tell");
            _nymph_throw = Database.GetAnimationPooled("nymph_throw");
        }

        protected override void ExitState()
        {
            // State still holds the old value during ExitState, so this resets _rotattime only
            // when leaving Seek.
            if (State == EnemyState.Seek)
                _rotattime = 0;
            base.ExitState();
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The base state logic runs first. The switch below may change its result, and in
            // Attack2 may return directly.
            var nextState = base.UpdateState(elapsed);
            switch (State)
            {
                case EnemyState.Idle:
                    HoverLogic(6f, 3f);
                    break;
                case EnemyState.Attack:

                    if (CurrentAnimation == _nymph_throw_tell)
                    {
                        // ElapsedStateTime keeps counting from entering Attack, so the throw
                        // starts 0.4 s into the state. After that CurrentAnimation is no longer
                        // the tell, so the seed splash happens once per attack.
                        if (ElapsedStateTime > .4f)
                        {
                            PlayAnimation(_nymph_throw);

                            SoundHelper.PlayPositional(SoundNames.NYMPH_LEAF_TOSS, Position, .85f, .2f);

                            GlobalShare.World.ParticleManager.AddAnimatedParticleSplash(
                                "nymph_seed",
                                new Vector2(Position.X, Position.Y - 5),
                                2, //this is hackey, but whatever
                                _particles,
                                Utility.RandomBetween(.75f, 1.75f),
                                .08f,
                                -3.6f,
                                6f,
                                0);
                        }
                    }
                    else
                    {
                        // This branch runs while the throw plays and afterwards. The finished
                        // throw falls back to idle, and the state ends 2.5 s after entering
                        // Attack.
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_nymph_idle);
                        }

                        if (ElapsedStateTime > 2.5)
                        {
                            nextState = EnemyState.Idle;
                        }
                    }

                    HoverLogic(3f, 3f);
                    break;
                case EnemyState.Attack2:

                    if (CurrentAnimation == _nymph_attack_tell)
                    {
                        if (ElapsedStateTime > .5)
                        {
                            PlayAnimation(_nymph_attack);
                            // Resetting the state timer makes the 0.7 s limit below count from the
                            // start of the attack animation rather than from the tell.
                            ElapsedStateTime = 0;
                        }
                    }
                    else if (CurrentAnimation == _nymph_attack)
                    {
                        // IsNewFrame limits the cast to the single update in which frame 1 begins,
                        // so one projectile fires per attack.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 1)
                        {
                            // The target is locked when the cast starts, 5 units above the
                            // player's position, and the energy ball flies toward that point.
                            attackTarget = new Vector2(GlobalShare.LocalPlayer.PositionF.X, GlobalShare.LocalPlayer.PositionF.Y - 5);
                            FacePlayer();

                            SoundHelper.PlayPositional(SoundNames.NYMPH_ENERGYBALL_RELEASE, Position, .6f);
                            
                            particle = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy,
                            Database.GetAnimationPooled("nymph_attack_projectile"), attackTarget,
                            new Vector2(Position.X + (Facing == Direction.Left ? -5 : 5), Position.Y - 3),
                           this.SpawnData.ProjectileDamage1, 40f, 0f, false, null);
                            // The energy ball passes through terrain on its way to the target.
                            particle.IgnoreCollisions = true;
                        }
                        if (ElapsedStateTime > .7)
                        {
                            PlayAnimation(_nymph_attack_recover);
                        }
                    }
                    else
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            // Once the recover animation ends, control returns to Seek so the
                            // enemy can reposition.
                            return EnemyState.Seek;
                        }
                    }
                    HoverLogic(3f, 3f);
                    break;
            }

            bool anyAlive = false;
            for (int i=0; i<_particles.Count; i++)
            {
                var particle = _particles[i];
                if (particle.IsAlive)
                    anyAlive = true;

                // A seed counts only after it has settled. It is then consumed whether or not a
                // plant grew, so each seed is checked once.
                if (particle.IsAlive && particle.IsSettled)
                {
                    // The 10 by 10 box centred on the seed is tested against existing spawns, so
                    // plants don't stack on the same spot.
                    if (!GlobalShare.World.SpawnManager.Collide(
                        new Rectangle((int)particle.Position.X - 5, (int)particle.Position.Y - 5, 10, 10)))
                    {
                        Enemy enemy = GlobalShare.World.SpawnManager.Spawn(new EnemyInfo()
                        {
                            EnemyType = typeof(ThornPlant),
                            SpawnPosition = new Vector2(particle.Position.X, particle.Position.Y + 1)
                        }, this);

                        // Each plant spawned with this enemy as its parent raises the child count.
                        // ChildKilled lowers it again when the plant dies, which keeps CanAttack1
                        // under maxChildren.
                        _childCount++;
                        enemy.ChangeState(EnemyState.Attack2);
                    }

                    particle.IsAlive = false;
                }
            }

            // The list is cleared only when every seed is dead, so indexes stay stable while any
            // seed is still in flight.
            if (!anyAlive)
            {
                _particles.Clear();
            }

            currentcircleSize = circles.Count;
            foreach (var circle in circles)
            {
                if (!circle.Alive)
                    continue;
                // Counts down once per alive circle, so after the loop the value equals the number
                // of circles that were not alive.
                currentcircleSize--; //will make for a smoother transition if needed
                // per is the circle's distance as a fraction of 200. Example: at distance 80, per
                // is 0.4, the approach rate is 1.4 + 1.2 = 2.6, the spin is 0.4 times the
                // original, and the size is 5 × 0.4 = 2.
                float per = (circle.CurrentDistance / 200f);
                circle.CurrentDistance = Utility.HeadToFloat(circle.CurrentDistance, 0f, 1.4f + per * 3);
                circle.RotationSpeed = circle.OriginalRotationSpeed * per;
                circle.Rotation += circle.RotationSpeed;
                // Rotation wraps from past π back to −π, which keeps the angle in the same range
                // it was first drawn from.
                if (circle.Rotation > MathHelper.Pi)
                    circle.Rotation = -MathHelper.Pi;
                circle.Position = Utility.GetVectorFromDistanceAndAngle(Position, circle.CurrentDistance, circle.Rotation);
                circle.Alpha = Utility.HeadToFloat(circle.Alpha, .5f, .01f);
                circle.Size = circle.OriginalSize * per;

                // A circle dies once it is within 6 units of the enemy, which ends its part in the
                // wind-up.
                if (circle.CurrentDistance < 6)
                    circle.Alive = false;
            }

            return nextState;
        }
        public bool CanAttack1
        {
            // The seed toss needs a live player, fewer than six children, and the shared attack
            // cooldown finished.
            get { return GlobalShare.LocalPlayer.IsAlive && _childCount < maxChildren && this.AttackCooldown <= 0; }
        }
        public bool CanAttack2
        {
            // The energy ball has its own cooldown, set by EnterState(Attack2) and counted down in
            // SeekTargetLogic. StrikeZoneTimeout must also be positive.
            get { return GlobalShare.LocalPlayer.IsAlive && _attackCooldown2 <= 0 && this.StrikeZoneTimeout > 0; }
        }

        protected override EnemyState SeekTargetLogic(float elapsed)
        {
            // When it reaches its chosen spot, it records the player's movement and picks a new
            // spot around the player. If it ended up within 32 units of the player, it idles
            // instead.
            if (Vector2.Distance(Position, TargetPosition) < 10)
            {
                PlayerState = GlobalShare.LocalPlayer.Movement;
                PickNewAttackPosition();
                if (Vector2.Distance(Position, GlobalShare.LocalPlayer.PositionF) < 32)
                    return EnemyState.Idle;
            }

            if (IsPlayerInStrikeZone)
            {
                //i dont think i can move this to the top, as it'll be ran too often while waiting to attack
                if (!GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y - 5), false, false, false, TileType.Normal))
                {
                    // A roll of 0 tries the seed toss first. Any other roll, or a failed toss
                    // check, falls to the energy ball, and if neither is allowed it picks a new
                    // position.
                    int next = Utility.RandomBetween(0, 3);
                    if (CanAttack1 && next == 0)
                        return EnemyState.Attack;
                    else if (CanAttack2)
                        return EnemyState.Attack2;
                    
                    LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
                    PickNewAttackPosition();
                }
            }

            // The energy-ball cooldown only counts down while this seek logic runs.
            _attackCooldown2 -= elapsed;

            return State;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    // StayIdled is drawn from the 1 to 3 second range set in Initialize.
                    StayIdled = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    PlayAnimation(_nymph_idle);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(_nymph_fly);
                    break;
                case EnemyState.Attack:
                    PlayAnimation(_nymph_throw_tell);
                    break;
			    case EnemyState.Dead:
                    PlayAnimation(DeathAnimation);
                    break;
                case EnemyState.Attack2:
                    FacePlayer();
                    // Starts the energy-ball cooldown with a random value from RandomBetween(2,
                    // 5).
                    _attackCooldown2 = Utility.RandomBetween(2, 5);
                    PlayAnimation(_nymph_attack_tell);

                    SoundHelper.PlayPositional(SoundNames.NYMPH_ENERGYBALL_CHARGE, Position, .6f, .2f);

                    for (int i = 0; i < circles.Count; i++)
                    {
                        var circle = circles[i];
                        circle.Alive = true;
                        circle.Alpha = .9f;
                        circle.Size = 1;
                        circle.OriginalSize = 5f;
                        // Each orb starts at a random distance from 16 to 80 and a random angle,
                        // so the ring looks different on each cast.
                        circle.CurrentDistance = Utility.RandomBetween(16, 80);
                        circle.Rotation = Utility.RandomBetween(-MathHelper.Pi, MathHelper.Pi);
                        circle.RotationSpeed = Utility.RandomBetween(0, .13f);
                        // UpdateState scales rotation speed from this value by the remaining
                        // distance, so orbs spin slower as they close in.
                        circle.OriginalRotationSpeed = circle.RotationSpeed;
                        circle.Position = Utility.GetVectorFromDistanceAndAngle(Position, circle.CurrentDistance, circle.Rotation);
                        circle.OriginalDistance = Vector2.Distance(circle.Position, Position);
                    }

                    break;
            }
        }

        public override void PickNewAttackPosition()
        {
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            // free is π/6. Excluding it at both ends keeps the new target away from the ends of
            // the half-turn from π to 2π, at a distance of 40 to 80 from the player.
            float free = MathHelper.Pi / 6;
            TargetPosition = Utility.RandomPointAroundPoint(GlobalShare.LocalPlayer.Position, 40, 80,
                                                            MathHelper.Pi + free, MathHelper.TwoPi - free);
        }

        #region IEnemyParent Members

        public void ChildKilled(Enemy child)
        {
            // Called when a child dies. This reopens a slot so CanAttack1 can allow another seed
            // toss.
            _childCount--;
        }

        #endregion

        //For the energycircle
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            float size;
            size = currentcircleSize * 4;
            size += (Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5))) * 10; //this looks nice 
            foreach (var circle in circles)
            {
                if (!circle.Alive)
                    continue;

                // Each orb's drawn radius is its current size plus a pulse of up to 2 from a sine
                // of game time, so all orbs pulse together.
                size = circle.Size + Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5)) * 2;  //this looks better for some reason. go with this
                // Draws the shared circle texture as a square of side twice the radius, centred on
                // the orb and faded by its alpha.
                spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)(circle.Position.X - size), (int)(circle.Position.Y - size), (int)(size * 2), (int)(size * 2)), Database.TextureAtlas["misc/circle"].SrcRect, Color.White * circle.Alpha);
            }
        }
        }
}
