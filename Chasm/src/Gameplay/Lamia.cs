/*
 * Drives a temple archer enemy through an idle state and three attacks: an arcing volley, a dash
 * toward the player, and a straight three-arrow spread. EnterState plays each attack's tell
 * animation and sound, then UpdateState moves that attack through its later animations using
 * ElapsedStateTime and IsFinished, and returns Idle when it ends. ExitState sets dashTimeout when
 * a dash ends, and UpdateState counts it down and blocks the next dash until it reaches zero. The
 * dash keeps its own state in targetX, vel and lastX, which are set when the dash loop starts and
 * read on each later update.
 */
using System;
using Chasm.Graphics;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Temple")]
    public class Lamia : Enemy
    {
        #region Fields

        /// <summary>
        /// Played on entering Idle, and also assigned directly as CurrentAnimation at the end of
        /// Initialize.
        /// </summary>
        private Animation2D _boss_lamia_idle;
        private Animation2D boss_lamia_arrow_arch_tell;
        private Animation2D boss_lamia_arrow_arch;
        private Animation2D boss_lamia_arrow_arch_recover;

        private Animation2D _dashAnimation;
        private Animation2D _dashAnimationTransition;
        private Animation2D _dashTellAnimation;

        private Animation2D boss_lamia_arrow_tell;
        private Animation2D boss_lamia_arrow;
        private Animation2D boss_lamia_arrow_rec;

        /// <summary>
        /// Time left before another dash may start. It is set to 3 when the dash state exits and
        /// reduced by elapsed on every UpdateState. It starts at 0, so the first close approach can
        /// trigger a dash at once.
        /// </summary>
        private float dashTimeout;
        /// <summary>
        /// Player X captured at the moment the dash loop starts; the dash ends once the archer
        /// passes it.
        /// </summary>
        private float targetX;
        /// <summary>
        /// Horizontal dash speed, +4 or -4 depending on which side targetX lies, written into
        /// Velocity.X on every dash update.
        /// </summary>
        private float vel;
        /// <summary>
        /// Archer X from the previous dash update, used to detect that she stopped moving. It is
        /// set to NaN at dash start so the first comparison never matches.
        /// </summary>
        private float lastX;

        #endregion Fields

        #region Properties

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.LAMIA_DIE, 0.5f, 0.1f); }
        }

        #endregion

        public Lamia()
        {
            InitializeBody(20, 47);
        }

        public override void Initialize(EnemyInfo info)
        {
            System.Console.WriteLine("SpawnPoint : x:{0} Y:{1}", Position.X, Position.Y);
            base.Initialize(info);
            CurrentAnimation = _boss_lamia_idle;
        }

        protected override void LoadAnimations()
        {
            DeathAnimation = Database.GetAnimationPooled("miniboss_lamia_death", false);
            _boss_lamia_idle = Database.GetAnimationPooled("miniboss_lamia_idle", false);

            boss_lamia_arrow_arch_tell = Database.GetAnimationPooled("miniboss_lamia_shootarc_tell", false);
            boss_lamia_arrow_arch = Database.GetAnimationPooled("miniboss_lamia_shootarc", false);
            boss_lamia_arrow_arch_recover = Database.GetAnimationPooled("miniboss_lamia_shootarc_recover", false);

            _dashAnimation = Database.GetAnimation("miniboss_lamia_dash_loop", false);
            _dashAnimationTransition = Database.GetAnimation("miniboss_lamia_dash_transition", false);
            _dashTellAnimation = Database.GetAnimation("miniboss_lamia_dash_tell", false);

            boss_lamia_arrow_tell = Database.GetAnimationPooled("miniboss_lamia_shoot_tell", false);
            boss_lamia_arrow = Database.GetAnimationPooled("miniboss_lamia_shoot", false);
            boss_lamia_arrow_rec = Database.GetAnimationPooled("miniboss_lamia_shoot_recover", false);

            base.LoadAnimations();
        }

        protected override void EnterState()
        {
            base.EnterState();

            // Each attack begins with its tell clip. UpdateState compares CurrentAnimation against
            // these fields to know which step of the attack is running.
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(_boss_lamia_idle);
                    break;

                case EnemyState.Attack://Arch shoot
                    SoundHelper.PlayPositional(SoundNames.LAMIA_BOW_DRAW, Position, 1f, 0f, 400f);
                    PlayAnimation(boss_lamia_arrow_arch_tell);
                    break;

                case EnemyState.Attack2:
                    SoundHelper.PlayPositional(SoundNames.LAMIA_DASH_ARROW_TELL, Position, 1f, 0.2f, 400f);
                    PlayAnimation(_dashTellAnimation);
                    break;

                case EnemyState.Attack3://direct shoot
                    SoundHelper.PlayPositional(SoundNames.LAMIA_BOW_DRAW, Position, 1f, 0f, 400f);
                    PlayAnimation(boss_lamia_arrow_tell);
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // Counted down in every state, so the dash cooldown also runs out while the archer is
            // shooting.
            if (dashTimeout > 0)
                dashTimeout -= elapsed;

            switch (State)
            {
                case EnemyState.Idle:
                    FacePlayer();
                    // The dash test comes before any shot. So when the cooldown is over and
                    // DistanceToPlayerXY.X is under 80, the archer dashes even if CanAttackNew is
                    // false and the player is not in range.
                    if (dashTimeout <= 0 && DistanceToPlayerXY.X < 80)
                        return EnemyState.Attack2;

                    if (IsPlayerInRange || HasPlayerDamaged)
                    {
                        if (CanAttackNew)
                        {
                            // Under 64 forces the straight shot; otherwise the straight shot is
                            // chosen when the random pick returns 0, and the arcing volley in
                            // every other case. Because the dash test above catches anything under
                            // 80 once the cooldown is over, the under-64 branch only decides while
                            // dashTimeout is still positive.
                            if (DistanceToPlayerXY.X < 64 || Utility.RandomBetween(0, 3) == 0)
                            {
                                return EnemyState.Attack3;
                            }
                            return EnemyState.Attack;
                        }
                    }
                    break;

                case EnemyState.Attack://Arch shoot

                    // The tell lasts just over 0.5 of ElapsedStateTime before the volley is
                    // released.
                    if (CurrentAnimation == boss_lamia_arrow_arch_tell && ElapsedStateTime > 0.5f)
                    {
                        PlayAnimation(boss_lamia_arrow_arch);
                        SoundHelper.PlayPositional(SoundNames.LAMIA_BOW_RELEASE, Position, 0.7f, 0.1f, 400f);
                        for (int i = 0; i < 3; i++)
                        {
                            var speed = 16f;

                            // Arrows spawn 90, 160 and 230 units ahead of the archer on her facing
                            // side and 15 above her position, so the three arcs are spread out in
                            // front of her.
                            var dist = 90 + (i * 70);
                            var pos = new Vector2(Position.X + ((Facing == Direction.Right) ? dist : -dist), Position.Y - 15f);
                            var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                            projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("miniboss_lamia_arrow", false), ProjectileType.Arch, this, pos, new Vector2(speed, 10), SpawnData.ProjectileDamage1, true);
                            projectile.IgnoreCollisions = true;
                            projectile.FadeTime = 1.5f;
                            projectile.DisposeAnimation = true;
                            projectile.RotateToAngle = true;
                            projectile.FlipAnimation = false;
                            projectile.CanHit = false;
                            // Scales whatever X velocity Initialize stored by 0.8 and leaves Y as
                            // it is; if Initialize kept the 16 passed in, X becomes 12.8.
                            projectile.Velocity = new Vector2(projectile.Velocity.X * 0.8f, projectile.Velocity.Y);
                        }

                        // Reset so the 0.5 wait before the recover clip is measured from the
                        // release, not from entering the state.
                        ElapsedStateTime = 0;
                    }
                    else if (CurrentAnimation == boss_lamia_arrow_arch && ElapsedStateTime > 0.5f)
                    {
                        PlayAnimation(boss_lamia_arrow_arch_recover);
                    }
                    else if (CurrentAnimation == boss_lamia_arrow_arch_recover)
                    {
                        // Only the finished recover clip ends the state; the archer stays in
                        // Attack until then.
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;

                case EnemyState.Attack2:
                    // The tell lasts just over 0.7, then the transition clip runs to completion
                    // before the dash itself begins.
                    if (CurrentAnimation == _dashTellAnimation && ElapsedStateTime > 0.7f)
                    {
                        PlayAnimation(_dashAnimationTransition);
                    }
                    else if (CurrentAnimation == _dashAnimationTransition && CurrentAnimation.IsFinished)
                    {

                        SoundHelper.PlayPositional(SoundNames.LAMIA_DASH, Position, 0.9f, 0.1f, 400f);
                        // Reset at dash start, although the dash loop ends on position rather than
                        // on time.
                        ElapsedStateTime = 0;
                        PlayAnimation(_dashAnimation);

                        // The target is fixed here, so later player movement does not steer the
                        // dash.
                        targetX = GlobalShare.LocalPlayer.Position.X;
                        FacePlayer();
                        var force = 4f;
                        vel = (targetX > Position.X) ? force : -force;
                        lastX = float.NaN;
                    }
                    else if (CurrentAnimation == _dashAnimation)
                    {
                        // Rewritten on every update so the dash keeps a constant horizontal speed
                        // of 4, while Y keeps its current value.
                        Velocity = new Vector2(vel, Velocity.Y);
                        // If the archer is blocked before reaching targetX, her X stops changing
                        // between frames and the dash ends there.
                        if (Position.X == lastX)
                        {
                            return EnemyState.Idle;
                        }
                        lastX = Position.X;
                        // Ends once the archer is past the captured X in the direction of travel.
                        // Example: starting at X 100 with targetX 160 gives vel 4, and the dash
                        // ends on the first update where X exceeds 160.
                        if ((vel > 0 && Position.X > targetX) || (vel < 0 && Position.X < targetX))
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Attack3: //direct shoot
                    // The tell lasts just over 0.6 before the three arrows are released together.
                    if (CurrentAnimation == boss_lamia_arrow_tell && ElapsedStateTime > 0.6f)
                    {
                        PlayAnimation(boss_lamia_arrow);
                        SoundHelper.PlayPositional(SoundNames.LAMIA_BOW_RELEASE, Position, 0.7f, 0.1f, 400f);
                        for (int i = 0; i < 3; i++)
                        {
                            // dir is -1 when facing left and 1 otherwise; every arrow spawns 2
                            // units ahead of the archer.
                            float dir = (Facing == Direction.Left ? -1 : 1);
                            var pos = new Vector2(Position.X + (2f * dir), Position.Y);

                            // Arrow 0 starts 3 above centre, arrow 1 at centre and arrow 2 3
                            // below, so the arrows leave from stacked points.
                            if (i == 0)
                            {
                                pos.Y -= 3f;
                            }
                            else if (i == 2)
                            {
                                pos.Y += 3f;
                            }

                            var projectile = GlobalShare.World.ProjectileManager.GetProjectile();

                            Vector2 dest = new Vector2(); ;

                            // Each destination is 5 units ahead with a vertical offset of -0.5, 0
                            // or +0.5, so after subtracting pos and normalizing the three
                            // directions fan out slightly. Example facing right: arrow 0 gets (5,
                            // -0.5), which normalizes to about (0.995, -0.0995).
                            switch (i)
                            {
                                case 0:
                                    dest = new Vector2(pos.X + (5 * dir), pos.Y - 0.5f);
                                    break;
                                case 1:
                                    dest = new Vector2(pos.X + (5 * dir), pos.Y);
                                    break;
                                case 2:
                                    dest = new Vector2(pos.X + (5 * dir), pos.Y + 0.5f);
                                    break;
                            }

                            dest -= pos;
                            dest.Normalize();

                            // Uses the direction overload. The type is then set to None and
                            // collisions stay on, unlike the arcing volley, whose arrows ignore
                            // collisions.
                            projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("miniboss_lamia_arrow", false), dest, pos, SpawnData.ProjectileDamage1, false, 60f);
                            projectile.ProjectileType = ProjectileType.None;
                            projectile.IgnoreCollisions = false;
                            projectile.FadeTime = 1.5f;
                            projectile.CanHit = false;
                            projectile.DisposeAnimation = true;
                            projectile.RotateToAngle = true;
                            projectile.FlipAnimation = false;
                        }

                        // Reset so the 0.5 wait before recovery counts from the release.
                        ElapsedStateTime = 0;
                    }
                    else if (CurrentAnimation == boss_lamia_arrow && ElapsedStateTime > 0.5f)
                    {
                        PlayAnimation(boss_lamia_arrow_rec);
                    }
                    else if (CurrentAnimation == boss_lamia_arrow_rec)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
            }

            return State;
        }

        protected override void ExitState()
        {
            base.ExitState();

            switch (State)
            {
                case EnemyState.Attack2:
                    // Any exit from the dash, whether by passing targetX or by stalling, starts a
                    // cooldown of 3 units of elapsed time before Idle may choose the dash again.
                    dashTimeout = 3;
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
