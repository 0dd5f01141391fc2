/*
 * Drives a flying enemy that is placed 52 units above the floor under its spawn point and keeps
 * that height as its home. It drifts toward or away from the player in short bursts that slow
 * down, spits a spread of three fireballs, and drops as stone when the player is nearly beneath
 * it. EnterState sets up animations, physics flags and movement forces for each state, and
 * UpdateState advances the current state each update and returns the next one. ExitState starts a
 * movement cooldown that Update counts down. The Attack3 stone drop runs its own sub-sequence in
 * dropState and ends when the gargoyle has climbed back to startY.
 */
using welsalor.common.Debug;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class Gargoyle : FloatyEnemy
    {
        /// <summary>
        /// Each animation is fetched from the pool in LoadAnimations. The fireball animation's
        /// action frame is what actually launches the projectiles, through Fire.
        /// </summary>
        private Animation2D idleAnimation;
        private Animation2D turnStoneAnimation;
        private Animation2D turnFleshAnimation;
        private Animation2D turnFleshLoopAnimation;
        private Animation2D fireballAnimation;
        private Animation2D fireballTellAnimation;
        private Animation2D fireballTellLoopAnimation;
        private Animation2D fireballRecoverAnimation;

        /// <summary>
        /// Seconds left before Seek or Flee may start again. ExitState sets it to MovementDelay
        /// when either move ends, and Update counts it down.
        /// </summary>
        private float moveDelay;
        private const float MovementDelay = 1.5f;

        /// <summary>
        /// Sub-state of Attack3, advanced in the order Dropping, Waiting, BreakingOut, Returning by
        /// UpdateState.
        /// </summary>
        private Dropstate dropState;
        /// <summary>
        /// Home height, recorded in Initialize after the gargoyle is placed above the floor. Seek
        /// and Flee keep their vertical drift within 8 units of it, and Returning climbs until it
        /// is back at or above it.
        /// </summary>
        private int startY;

        private SoundEmitter flapSound = null;
        /// <summary>
        /// Set to the player's position when Attack starts, then overwritten in Fire with each
        /// projectile's aim point.
        /// </summary>
        private Vector2 target;
        /// <summary>
        /// X is the burst speed: it starts at 1.2 and loses 0.017 each update until it reaches
        /// zero. Y is a random vertical drift that steps back toward zero.
        /// </summary>
        private Vector2 moveForce;

        /// <summary>
        /// Keeps the death burst from being spawned again on later updates while the finished death
        /// animation stays current.
        /// </summary>
        private bool doneexplode;
        /// <summary>
        /// One offset for each "gargoyle_parts" particle, matched by index. Each is applied
        /// relative to GroundPosition, with X negated unless the gargoyle faces left.
        /// </summary>
        private static Vector2[] offsets = 
        {
            new Vector2(-4, -17),
            new Vector2(-9, -20),
            new Vector2(10, -11),
            new Vector2(4, -20),
            new Vector2(-14, -12),
            new Vector2(1, 2),
            new Vector2(-8, 1),
            new Vector2(8, -26),
            new Vector2(-13, -29),
            new Vector2(8, -4)
        };

        /// <summary>
        /// Elapsed time can push moveDelay slightly below zero, and that still counts as ready.
        /// </summary>
        private bool CanMove { get { return moveDelay <= 0; } }
        /// <summary>
        /// True from the start of the drop until the break-out animation finishes. Returning is
        /// excluded, so the gargoyle can be hit again while it flies back up.
        /// </summary>
        private bool IsStone { get { return State == EnemyState.Attack3 && (dropState == Dropstate.Dropping || dropState == Dropstate.Waiting || dropState == Dropstate.BreakingOut); } }

        enum Dropstate
        {
            Dropping,
            Waiting,
            BreakingOut,
            Returning
        }

        public Gargoyle()
        {

            this.InitializeBody(12, 12);
            this.SightRange = new Vector2(160, 80);
            this.DefaultState = EnemyState.Idle;
            this.DeathFlamesDisabled = true;
            // Created once and reused. LoadAnimations loads it and Deactivate shuts it down.
            this.flapSound = new SoundEmitter(SoundNames.FLAP, 0.3f, 0.1f, false, true, 300);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            this.idleAnimation = Database.GetAnimationPooled("gargoyle_idle", false);
            this.DeathAnimation = Database.GetAnimationPooled("gargoyle_die", false);
            this.fireballAnimation = Database.GetAnimationPooled("gargoyle_fireball", false);
            this.fireballTellAnimation = Database.GetAnimationPooled("gargoyle_fireball_tell", false);
            this.fireballTellLoopAnimation = Database.GetAnimationPooled("gargoyle_fireball_tell_loop", false);
            this.fireballRecoverAnimation = Database.GetAnimationPooled("gargoyle_fireball_recover", false);
            this.turnStoneAnimation = Database.GetAnimationPooled("gargoyle_turnstone", false);
            this.turnFleshAnimation = Database.GetAnimationPooled("gargoyle_turnflesh", false);
            this.turnFleshLoopAnimation = Database.GetAnimationPooled("gargoyle_turnflesh_loop", false);
            // Fire checks State itself, so this action frame spits fireballs only while in Attack.
            this.fireballAnimation.ActionFrame += (Fire);
            this.flapSound.Loaded(false);
        }

        public override void Deactivate()
        {
            flapSound.Deactivate();
            base.Deactivate();
        }

        private void Fire()
        {
            if (State == EnemyState.Attack)
            {
                SoundHelper.PlayPositional(SoundNames.GARGOYLE_FIREBALL_SPIT, Position, 0.8f, 0.1f, 400);
                float angleToPlayer = Utility.AngleBetweenVectors(Position, GlobalShare.LocalPlayer.Position);

                // Spread in radians between the side shots and the centre shot. Projectile 0 aims
                // 0.55 left of the player, projectile 1 straight at the player and projectile 2
                // 0.55 right.
                float sideAngle = .55f;

                // Create 3 projectiles
                for (int i = 0; i < 3; i++)
                {
                    // Spawn point comes from the animation's "Fireball" reference, mirrored when
                    // facing right.
                    Vector2 pos = fireballAnimation.GetReference(Position, "Fireball", Facing == Direction.Right);
                    float angle = angleToPlayer;
                    if (i == 0) angle -= sideAngle;
                    if (i == 2) angle += sideAngle;
                    // The aim point lies 100 units from the gargoyle's own Position along the shot
                    // angle, not from the spawn point.
                    target = Position + Utility.RadiansToVector2(angle) * 100;
                    // A separate projectile animation is fetched for every shot. The scaled damage
                    // is truncated toward zero by the int cast, for example 1.5 × 7 = 10.5 becomes
                    // 10.
                    Projectile fb = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("gargoyle_fireball_projectile", false), target, pos, (int)(Scaling * this.SpawnData.ProjectileDamage1), 30f, 0f, false, null, 0);
                    // Each fireball gets rid of its own animation, never bounces and is removed on
                    // its first collision.
                    fb.DisposeAnimation = true;
                    fb.MaxBounceCount = 0;
                    fb.KillOnCollision = true;
                }
            }
        }

        protected override bool PreHitCheck
        {
            get
            {
                // Stone form turns every hit aside before the base check runs.
                if (IsStone) return false;
                return base.PreHitCheck;
            }
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            ChangeState(EnemyState.Idle);
            ChangeSpeed = 0.05f;
            UseChangeSpeed = true;

            doneexplode = false;
            // Moves the gargoyle to 52 units above the floor found at its position. startY is read
            // afterwards, so the home height is set relative to the floor.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 52);
            startY = (int)Position.Y;
        }

        public override bool Update(float elapsed)
        {
            // Counts down the Seek/Flee cooldown before the base update runs each frame.
            if (moveDelay > 0) moveDelay -= elapsed;
            bool result = base.Update(elapsed);
            return result;
        }

        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    // Turning toward the player here also sets the direction that the following
                    // Seek or Flee burst uses.
                    this.FacePlayer();
                    if (this.CurrentAnimation != idleAnimation)
                        PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Attack:
                    this.FacePlayer();
                    target = GlobalShare.LocalPlayer.Position;
                    this.PlayAnimation(fireballTellAnimation);
                    SoundHelper.PlayPositional(SoundNames.GARGOYLE_DEEP_BREATH, Position, 0.8f, 0, 400);
                    break;
                // Stone form turns gravity and wall collision on so the gargoyle falls and lands,
                // and sets IgnorePlayer and IsGroundEnemy. BreakingOut reverses all four flags
                // once the turn-flesh animation ends.
                case EnemyState.Attack3:
                    SoundHelper.PlayPositional(SoundNames.GARGOYLE_TURN_TO_STONE, Position, 0.5f, 0, 400);
                    this.PlayAnimation(turnStoneAnimation);
                    dropState = Dropstate.Dropping;
                    IgnoreGravity = false;
                    IgnorePlayer = true;
                    IsGroundEnemy = true;
                    IgnoreWalls = false;
                    break;
                case EnemyState.Seek:
                case EnemyState.Flee:
                    // Limits vertical drift to within 8 units of startY; screen Y grows downward.
                    // For example, with startY 100 and the gargoyle at Y 90 (above 92), yMin is 0,
                    // so only downward drift from 0 to 0.6 can be rolled.
                    int margin = 8;
                    int maxY = (int)startY + margin;
                    int minY = (int)startY - margin;
                    float yMin = ((Position.Y < minY)) ? 0 : -.6f;
                    float yMax = ((Position.Y > maxY)) ? 0 : .6f;

                    // X is only a speed. UpdateState applies the sign from Facing, which differs
                    // between Seek and Flee.
                    this.moveForce = new Vector2(1.2f, Utility.RandomBetween(yMin, yMax));
                    break;
                case EnemyState.Dead:
                    this.PlayAnimation(DeathAnimation);
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Flee:
                case EnemyState.Seek:
                    // Starts the 1.5 second cooldown whenever a move ends, so Idle cannot chain
                    // straight into another Seek or Flee.
                    moveDelay = MovementDelay;
                    break;
            }
            base.ExitState();
        }
        protected override EnemyState UpdateState( float elapsed)
        {
            // Plays a flap with random pitch and volume on frame 4 of the idle or tell animation.
            // IsNewFrame limits it to once each time that frame is reached.
            if (CurrentAnimation == idleAnimation ||
                CurrentAnimation == fireballTellAnimation)
            {
                if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 4)
                {
                    flapSound.Pitch = Utility.RandomBetween(0.3f, 0.5f);
                    flapSound.MaxVolume = Utility.RandomBetween(0.1f, 0.2f);
                    flapSound.Play();
                    flapSound.Update(elapsed, Position);
                }
            }
            switch (State)
            {
                case EnemyState.Idle:
                    // Checks are made in priority order on horizontal distance. Under 20 starts
                    // the stone drop, under 40 flees if the cooldown is over, over 136 seeks if it
                    // is over, and otherwise a fireball is started on animation frame 2 when an
                    // attack is allowed. At distance 30 during cooldown, the fireball check is
                    // reached.
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        if (DistanceToPlayerXY.X < 20)
                        {
                            return EnemyState.Attack3;
                        }
                        if (DistanceToPlayerXY.X < 40 && this.CanMove)
                            return EnemyState.Flee;

                        if (DistanceToPlayerXY.X > 136 && this.CanMove)
                        {
                            return EnemyState.Seek;
                        }

                        if (CanAttackNew && CurrentAnimation.CurrentFrame == 2) return EnemyState.Attack;
                    }
                    break;

                case EnemyState.Seek:
                    // Starting from 1.2, X reaches zero after 71 updates, which ends the burst. Y
                    // steps 0.01 toward zero and then stays within one step of it.
                    moveForce.X -= 0.017f;
                    moveForce.Y += moveForce.Y > 0 ? -0.01f : 0.01f;
                    // Facing was last pointed at the player when Idle began, so Seek moves toward
                    // the player and Flee, which uses the opposite sign, moves away.
                    Velocity.X = Facing == Direction.Left ? -moveForce.X : moveForce.X;
                    Velocity.Y = moveForce.Y;

                    if (moveForce.X <= 0)
                        return EnemyState.Idle;
                    break;

                case EnemyState.Flee:
                    moveForce.X -= 0.017f;
                    moveForce.Y += moveForce.Y > 0 ? -0.01f : 0.01f;
                    Velocity.X = Facing == Direction.Left ? moveForce.X : -moveForce.X;
                    Velocity.Y = moveForce.Y;

                    if (moveForce.X <= 0)
                        return EnemyState.Idle;
                    break;

                // Runs tell, then tell loop, then fireball (whose action frame fires), then
                // recover, then Idle. The 0.7 second tell-loop limit is timed from entering
                // Attack, not from the start of the loop.
                case EnemyState.Attack:
                    if (CurrentAnimation == fireballTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            this.PlayAnimation(fireballTellLoopAnimation);
                    }
                    else if (CurrentAnimation == fireballTellLoopAnimation)
                    {
                        if (ElapsedStateTime > 0.7f)
                            this.PlayAnimation(fireballAnimation);
                    }
                    else if (CurrentAnimation == fireballAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            this.PlayAnimation(fireballRecoverAnimation);
                    }
                    else if (CurrentAnimation == fireballRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            return EnemyState.Idle;
                    }
                    break;

                case EnemyState.Attack3:
                    switch (dropState)
                    {
                        case Dropstate.Dropping:
                            // The timer is reset on landing so Waiting's one second starts from
                            // touchdown.
                            if (IsOnGround)
                            {
                                SoundHelper.PlayPositional(SoundNames.GARGOYLE_STONE_DROP, Position, 0.8f, 0, 400);
                                dropState = Dropstate.Waiting;
                                ElapsedStateTime = 0;
                            }
                            break;

                        case Dropstate.Waiting:

                            if (ElapsedStateTime > 1)
                            {
                                dropState = Dropstate.BreakingOut;
                                // Reset again so the 0.7 second break-out loop is timed from its
                                // own start.
                                ElapsedStateTime = 0;
                                this.PlayAnimation(turnFleshLoopAnimation);
                            }
                            break;

                        case Dropstate.BreakingOut:
                            if (CurrentAnimation == turnFleshLoopAnimation)
                            {
                                if (ElapsedStateTime > 0.7f)
                                {
                                    this.PlayAnimation(turnFleshAnimation);
                                }
                            }
                            else if (CurrentAnimation == turnFleshAnimation)
                            {
                                if (CurrentAnimation.IsFinished)
                                {
                                    // Puts back the flying flags set in the constructor path and
                                    // clears what the drop turned on, so Returning can climb
                                    // through walls.
                                    this.PlayAnimation(idleAnimation);
                                    dropState = Dropstate.Returning;
                                    IgnoreGravity = true;
                                    IgnorePlayer = false;
                                    IsGroundEnemy = false;
                                    IgnoreWalls = true;
                                }
                            }
                            break;

                        case Dropstate.Returning:
                            // Y falls as the gargoyle rises. Each update sets an upward velocity
                            // of 1.75 until it is at or above its home height, and then it goes
                            // back to Idle.
                            if (Position.Y <= startY)
                            {
                                return EnemyState.Idle;
                            }
                            Velocity.Y = -1.75f;
                            break;
                    }
                    break;

                case EnemyState.Dead:
                    if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 14)
                    {
                        SoundHelper.PlayPositional(SoundNames.GARGOYLE_TURN_TO_STONE, Position, 0.5f, 0, 400);
                    }
                    // Once the death animation has finished, the sprite is hidden and replaced by
                    // ten part particles with random velocities. X is in [-1.5, 1.5] and Y in [-2,
                    // -1], which is upward, and a grey dust burst is spawned in a 20 by 20 area
                    // above Position.
                    if (DeathAnimation.IsFinished && !doneexplode)
                    {
                        SoundHelper.PlayPositional(SoundNames.GARGOYLE_DIE, Position, 0.4f, 0.1f, 400);
                        doneexplode = true;
                        Opacity = 0;
                        for (int i = 0; i < offsets.Length; i++)
                        {
                            AnimatedParticle part = GlobalShare.World.ParticleManager.AddAnimatedParticle("gargoyle_parts" + i, GroundPosition.Add(new Vector2(Facing == Direction.Left ? offsets[i].X : -offsets[i].X, offsets[i].Y))
                                , new Vector2(Utility.RandomBetween(-1.5f, 1.5f), Utility.RandomBetween(-2f, -1f)));
                            part.Flip = Facing == Direction.Right;
                        }
                        GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)Position.X - 10, (int)Position.Y - 20, 20, 20), 30, new Color(130, 130, 130), new Color(160, 160, 160), 1);
                    }
                    break;

            }
            return State;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            var color = DrawColor;
            base.Draw(spriteBatch);
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // Marks TargetPosition in red on top of the base debug drawing.
            this.TargetPosition.DrawPosition(spriteBatch, Color.Red);
        }
    }
}
