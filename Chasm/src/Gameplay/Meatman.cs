/*
 * Drives a melee charger: it idles and patrols near its spawn, and once it sees the player, was
 * hurt, or is still alert, it rams with a dash that builds force each update. EnterState sets up
 * each state, UpdateState returns the next state, and ExitState clears up before the base class
 * switches. A ram brakes after 64 px once it has hit the player, gone past them, or lost them.
 * Hitting a wall instead throws it into a knockback hop that ends in a 2 s vulnerable pause. Three
 * flies are created at Initialize and are updated and drawn with the body.
 */
using System.Collections.Generic;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Meatman : Enemy
    {
        /// <summary>
        /// The three flies created in Initialize; kept out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        private readonly List<Fly> _flies = new List<Fly>();

		public Meatman()
		{
			InitializeBody(16, 30);

            // It starts idle, idles for a random 1 to 3 s between patrol legs, and patrols up to
            // 32 px either side of its spawn X.
            DefaultState = EnemyState.Idle;
            IdleTimeMin = 1.0f;
            IdleTimeMax = 3.0f;
            PatrolDistance = 32;
		}

	    public override void Initialize(EnemyInfo info)
	    {
		    base.Initialize(info);

		    // Clearing first keeps the count at three when Initialize runs again on the same
		    // instance.
		    _flies.Clear();

			// Each fly starts 15 px above the body's position.
			for (var i = 0; i < 3; i++)
				_flies.Add(new Fly(new Vector2(Position.X, Position.Y - 15)));
	    }

	    protected override SoundDescription DeathSound => new SoundDescription(SoundNames.MEATMAN_DIE, 0.5f, 0f);

	    /// <summary>
	    /// Knockback direction and its own vertical speed; the hop is integrated here while
	    /// IgnoreGravity is on.
	    /// </summary>
	    private bool _knockBackRight;
        private float _knockbackVelocityY;

        /// <summary>
        /// _ramSuccess is set by HitPlayer during a ram; _dashStartPos is where the ram began, used
        /// for the 64 px minimum run.
        /// </summary>
        private bool _ramSuccess;
        private Vector2 _dashStartPos;

        /// <summary>
        /// Dash force grows by an increment that itself grows, and falls by 0.3 per update once
        /// _dashDecelerate is set.
        /// </summary>
        private float _dashForce;
        private float _forceIncrement;
        private bool _dashDecelerate;
        /// <summary>
        /// Seconds of idle that must pass before any other transition; set after an attack ends.
        /// </summary>
        private float _forcedIdle;

        private Animation2D _tiredAnimation;
        private Animation2D _idleAnimation;
        private Animation2D _newPatrolAnimation;
        private Animation2D _ramAnimation;
        private Animation2D _ramTellAnimation;
        private Animation2D _ramTellLoopAnimation;
        private Animation2D _ramBrakeAnimation;
        private Animation2D _knockedOver;
        
	    protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    PlayAnimation(_idleAnimation, null, false);

                    // A 0.8 s pause after a ram stops it from charging again at once.
                    if (LastState == EnemyState.Attack)
                        _forcedIdle = 0.8f;
                    break;

                case EnemyState.Attack:                    
                    // A ram always starts facing the player and replays the tell from its first
                    // frame.
                    FacePlayer();
                    SoundHelper.PlayPositional(SoundNames.MEATMAN_CHARGE_TELL, Position, 0.55f, -0.2f,
                        400f);
                    _ramTellAnimation.Reset();
                    PlayAnimation(_ramTellAnimation, null, false);
                    _ramSuccess = false;
                    _dashStartPos = Position;
                    // Force after n updates is 0.05n + 0.01n(n-1): 0.05, 0.12, 0.21, and so on;
                    // the cap check is made before adding, so it stops at 5.25 after 21 updates.
                    _dashForce = 0;
                    _forceIncrement = 0.05f;
                    _dashDecelerate = false;
                    break;

                case EnemyState.Patrol:
                    PlayAnimation(_newPatrolAnimation, null, false);
                    break;

                case EnemyState.KnockedBack:
                    IgnoreGravity = true;
                    // The knockback pushes opposite to the facing, away from the wall it ran into.
                    _knockBackRight = Facing == Direction.Left;
                    PlayAnimation(_knockedOver, null, false);
                    Velocity.X = _knockBackRight ? 2.4f : -2.4f;
                    // Upward start speed; UpdateState adds 0.28 per update, so it reaches zero or
                    // more after 13 updates (-3.6 + 13 × 0.28 = 0.04).
                    _knockbackVelocityY = -3.6f;
                    GlobalShare.Camera.CameraShake(0.3f, 60, 3);
                    break;

                case EnemyState.Vulnerable:
                    PlayAnimation(_tiredAnimation, null, false);
                    break;

                case EnemyState.Seek:
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Attack:
                    // Five seconds of alert lets Idle and Patrol send it straight back into Attack
                    // while it can path.
                    AlertTime = 5.0f;
                    break;

                case EnemyState.KnockedBack:
                    // Gravity is restored here as well, so leaving knockback early never leaves it
                    // floating.
                    IgnoreGravity = false;
                    break;
            }

            base.ExitState();
        }
         
	    protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
	    {
		    // Only contacts during a ram count as a successful ram; that flag lets the dash brake
		    // after 64 px.
		    if (State == EnemyState.Attack)
			    _ramSuccess = true;

		    return base.HitPlayer(box, collisionPoint);
	    }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("zombiebrute_idle", false);
            _newPatrolAnimation = Database.GetAnimationPooled("zombiebrute_walk", false);
            _ramAnimation = Database.GetAnimationPooled("zombiebrute_ram", false);
            _ramTellAnimation = Database.GetAnimationPooled("zombiebrute_ram_tell", false);
            _ramTellLoopAnimation = Database.GetAnimationPooled("zombiebrute_ram_tell_loop", false);
            _ramBrakeAnimation = Database.GetAnimationPooled("zombiebrute_ram_brake", false);
            DeathAnimation = Database.GetAnimationPooled("zombiebrute_death", false);
            _knockedOver = Database.GetAnimationPooled("zombiebrute_wallhit", false);
            _tiredAnimation = Database.GetAnimationPooled("zombiebrute_tired", false);
        }

        private void HitProps()
        {
            // Damages every prop overlapping the bounding box for 30; props for which
            // HitRegister.RegisterHit returns true are skipped.
            var results = GlobalShare.World.CurrentRoom.HitTest(BoundingBox);
            for (var i = 0; i < results.Touching.Count; i++)
            {
                var prop = results.Touching[i];
                if (HitRegister.RegisterHit(this, prop)) continue;

                var area = results.Overlap[i];
                prop.Hit(this, DamageType.Hit, 30);
            }
        }

        public override bool Update(float elapsed)
	    {
		    // Each fly is updated with the body's current position and stored back into the list
		    // before the base update runs.
		    for (var i = 0; i < _flies.Count; i++)
		    {
				var fly = _flies[i];
				fly.Update(Position);
				_flies[i] = fly;
		    }

		    return base.Update(elapsed);
	    }

	    /// <summary>
	    /// Returning State keeps the current state; returning a different value makes the base
	    /// class run ExitState and EnterState.
	    /// </summary>
	    protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // While the forced pause lasts, nothing else is checked, not even sight of the
                    // player.
                    if (_forcedIdle > 0)
                    {
                        _forcedIdle -= elapsed;
                        return EnemyState.Idle;
                    }

                    // Being hurt by the player or seeing them (or still being alert) starts a ram,
                    // but only if CanPath.
                    if (HasPlayerDamaged && CanPath)
                        return EnemyState.Attack;

                    if (IsPlayerInSight || AlertTime > 0)
                    {
                        if (CanPath)
                            return EnemyState.Attack;
                    }

                    if (ElapsedStateTime >= IdleTimeNext)
                    {
                        // Facing flips before each patrol, so patrol legs alternate left and
                        // right.
                        Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                        return EnemyState.Patrol;
                    }
                    break;

                case EnemyState.Patrol:
                    if (HasPlayerDamaged && CanPath)
                        return EnemyState.Attack;

                    if (IsPlayerInSight || AlertTime > 0)
                    {
                        if (CanPath)
                            return EnemyState.Attack;
                    }

                    var dir = new Vector2();
                    // Turning point is PatrolDistance from the spawn X in the facing direction; a
                    // PatrolDistance of 0 removes that limit.
                    var max = new Vector2(Facing == Direction.Right ? (SpawnPosition.X + PatrolDistance) : (SpawnPosition.X - PatrolDistance), Position.Y);

                    if (Facing == Direction.Right)
                    {
                        // Reaching the limit, a wall, the map edge or a drop ahead ends the leg in
                        // Idle.
                        if ((PatrolDistance > 0 && Position.X >= max.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = 1;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= max.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = -1;
                    }

                    Velocity.X = dir.X * Speed;
                    break;

                case EnemyState.Attack:
                    // A ram runs in steps: tell animation until it finishes, tell loop for 0.25 s,
                    // then the ram animation; the brake animation also runs in the last branch.
                    if (CurrentAnimation == _ramTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_ramTellLoopAnimation, null, false);
                            // Restarts the state clock so the 0.25 s loop is timed from the end of
                            // the tell.
                            ElapsedStateTime = 0;
                        }
                    }
                    else if (CurrentAnimation == _ramTellLoopAnimation)
                    {
                        if (ElapsedStateTime > 0.25f)
                            PlayAnimation(_ramAnimation, null, false);
                    }
                    else
                    {
                        if (ElapsedStateTime > 0.15f)
                        {
                            // Footstep sounds fire on the first update of frames 1 and 4 of the
                            // ram animation.
                            if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 1)
                                SoundHelper.PlayPositional(SoundNames.MEATMAN_CHARGE_FOOTSTEPS1, Position, 0.35f,
                                    Utility.RandomBetween(-0.1f, 0.1f), 400f);

                            if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 4)
                                SoundHelper.PlayPositional(SoundNames.MEATMAN_CHARGE_FOOTSTEPS2, Position, 0.35f,
                                    Utility.RandomBetween(-0.1f, 0.1f), 400f);

                            HitProps();

                            // Force builds only while under 5 and not braking, per the series
                            // noted in EnterState.
                            if (_dashForce < 5f && !_dashDecelerate)
                            {
                                _dashForce += _forceIncrement;
                                _forceIncrement += 0.02f;
                            }

                            // Braking takes 0.3 per update; from 5.25 it drops below 0.5 after 16
                            // updates, which ends the ram in Idle.
                            if (_dashDecelerate) _dashForce -= 0.3f;
                            if (_dashForce < 0) _dashForce = 0;

                            // A drop ahead makes it stop pushing and brake instead, so the ram
                            // does not carry it off a ledge.
                            if (!IsNextBlockFalloff)
                                Velocity.X += _dashForce * (Facing == Direction.Right ? 1 : -1);
                            else
                                _dashDecelerate = true;

                            var passed = false;
                            // Counts as passed once its X is more than 12 px past the player's in
                            // the ram direction.
                            if (Facing == Direction.Right && Position.X > GlobalShare.LocalPlayer.PositionF.X + 12)
                            {
                                passed = true;
                            }
                            else if (Facing == Direction.Left && Position.X < GlobalShare.LocalPlayer.PositionF.X - 12)
                            {
                                passed = true;
                            }

                            // Braking is only considered after 64 px from the start, so every ram
                            // covers at least that distance unless a wall or drop stops it.
                            if (Vector2.Distance(Position, _dashStartPos) >= 64 && !_dashDecelerate)
                            {
                                if (_ramSuccess || passed || (!IsPlayerInRange && !HasPlayerDamaged))
                                {
                                    PlayAnimation(_ramBrakeAnimation, null, false);
                                    SoundHelper.PlayPositional(SoundNames.MEATMAN_CHARGE_SKID, Position, 0.25f, 0.1f,
                                        400f);
                                    _dashDecelerate = true;
                                }
                            }

                            // Probes one pixel beyond the leading edge at body centre height; a
                            // normal solid tile there means it rammed a wall.
                            var wallCheck = new Vector2(Position.X + (Facing == Direction.Right ? (HalfWidth + 1) : (-HalfWidth - 1)), Position.Y);
                            if (GlobalShare.World.PointCheckSimple(wallCheck, false, false, false, TileType.Normal))
                            {
                                GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, wallCheck);
                                SoundHelper.PlayPositional(SoundNames.MEATMAN_WALL_HIT, Position, 0.5f, 0, 400f);
                                return EnemyState.KnockedBack;
                            }

                            if (_dashDecelerate)
                            {
                                var smokeX = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                                // Skid smoke just in front of its feet, with 0 to 2 px of random
                                // vertical jitter.
                                GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(smokeX, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                                if (_dashForce < 0.5f)
                                    return EnemyState.Idle;
                            }
                        }
                    }
                    break;

                case EnemyState.KnockedBack:
                    // Vertical speed rises by 0.28 per update and is capped at
                    // GameSettings.Gravity.
                    _knockbackVelocityY += 0.28f;
                    if (_knockbackVelocityY > GameSettings.Gravity)
                        _knockbackVelocityY = GameSettings.Gravity;

                    // Horizontal speed decays to 94% of the previous update's value, so the
                    // initial 2.4 px shrinks each update.
                    Velocity.X = LastVelocity.X * 0.94f;
                    Velocity.Y += _knockbackVelocityY;

                    // Only on the way down is gravity handed back and landing checked; landing
                    // starts the vulnerable pause.
                    if (_knockbackVelocityY >= 0)
                    {
                        IgnoreGravity = false;
                        if (IsOnGround)
                            return EnemyState.Vulnerable;
                    }
                    break;

                case EnemyState.Vulnerable:
                    // After 2 s vulnerable it goes idle but alert, so it can charge again right
                    // away.
                    if (ElapsedStateTime > 2.0f)
                    {
                        AlertTime = 5.0f;
                        return EnemyState.Idle;
                    }
                    break;
            }

			return State;
        }

	    public override void Draw(SpriteBatch spriteBatch)
	    {
		    base.Draw(spriteBatch);

			// Flies are drawn after the body, on top of it.
			foreach (var fly in _flies)
				fly.Draw(spriteBatch);
	    }
	}
}
