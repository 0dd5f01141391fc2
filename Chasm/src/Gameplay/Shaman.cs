/*
 * Drives a floating boss that plays a scripted intro, then runs one of two fixed attack combos
 * built from six pattern objects that each receive this instance, and plays a multi-step death.
 * Movement between spawn points works through GotoSpawn, FadeOut and FadeIn. These set
 * FinishedMoving false and start a state or transition, and UpdateState and Update finish the move
 * each frame. Initialize builds the pattern list before base.Initialize runs, and LoadAnimations
 * walks that list. Initialize also requires a ShamanRoom behaviour, because GetSpawn reads that
 * room's bounds.
 */
namespace Chasm.Gameplay
{
	using System;
	using System.Collections.Generic;
	using welsalor.common;
	using welsalor.common.Debug;
	using welsalor.common.Scripting.Attributes;
	using Graphics;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using System.Linq;
	using BossPatterns;

	/// <summary>
	/// The Shaman is a floating boss enemy
	/// </summary>
	[Category("Temple")]
	[ScriptEntity(true)]
    public class Shaman : Boss
    {
	    /// <summary>
	    /// Built only on the first Initialize call and reused afterwards, so later
	    /// re-initializations keep the same pattern instances and their internal state.
	    /// </summary>
	    private List<PatternCombo> _phase1Patterns;

	    /// <summary>
	    /// Animation references assigned in LoadAnimations, each fetched from the pooled animation
	    /// database under a key matching its field name.
	    /// </summary>
	    public Chasm.Graphics.Animation2D boss_olyt_crowsconduction;
	    public Chasm.Graphics.Animation2D boss_olyt_crowfiresummon;
        public Chasm.Graphics.Animation2D boss_olyt_crowfiresummon_loop;
        public Chasm.Graphics.Animation2D boss_olyt_crowfiresummon_recover;
        public Chasm.Graphics.Animation2D boss_olyt_crowfiresummon_tell;
        public Chasm.Graphics.Animation2D boss_olyt_crowfiresummon_tell_loop;

        public Chasm.Graphics.Animation2D boss_olyt_crowsconduction_loop;
	    public Chasm.Graphics.Animation2D boss_olyt_crowsconduction_tell;
	    public Chasm.Graphics.Animation2D boss_olyt_crowsconduction_tell_loop;
	    public Chasm.Graphics.Animation2D boss_olyt_shoot;
	    public Chasm.Graphics.Animation2D boss_olyt_shoot_loop;
	    public Chasm.Graphics.Animation2D boss_olyt_shoot_tell;
	    public Chasm.Graphics.Animation2D boss_olyt_shoot_recover;
	    public Chasm.Graphics.Animation2D boss_olyt_staffcatch;
	    public Chasm.Graphics.Animation2D boss_olyt_staffprojectile;
	    public Chasm.Graphics.Animation2D boss_olyt_staffthrow;
	    public Chasm.Graphics.Animation2D boss_olyt_staffthrow_loop;
	    public Chasm.Graphics.Animation2D boss_olyt_staffthrow_tell;
	    public Chasm.Graphics.Animation2D boss_olyt_staffthrow_tell_loop;

		public Chasm.Graphics.Animation2D boss_olyt_move_tell;
	    public Chasm.Graphics.Animation2D boss_olyt_move;
	    /// <summary>
	    /// The teleport pair serves both the end of the intro and the FadeIn and FadeOut
	    /// transitions used during the fight.
	    /// </summary>
	    public Chasm.Graphics.Animation2D BossOlytTeleportIn;
	    public Chasm.Graphics.Animation2D BossOlytTeleportOut;

	    /// <summary>
	    /// Intro layers are drawn only while the intro is unfinished, at introPosition with a
	    /// parallax offset applied in Draw.
	    /// </summary>
	    public Chasm.Graphics.Animation2D boss_olyt_intro_teleport;
	    public Chasm.Graphics.Animation2D boss_olyt_intro_body;
	    public Chasm.Graphics.Animation2D boss_olyt_intro_head;
	    public Chasm.Graphics.Animation2D boss_olyt_intro_head_lookup;
	    public Chasm.Graphics.Animation2D boss_olyt_intro_head_eyesglow;

	    public Chasm.Graphics.Animation2D boss_olyt_death_loop;
	    public Chasm.Graphics.Animation2D boss_olyt_death_skullcrack;

		public ShamanRoom OlytRoom 
		{ get; set; }

        /// <summary>
        /// Tracks a teleport fade in progress. Update clears it to None once the current animation
        /// finishes, and the Spawning and Defend states wait on it.
        /// </summary>
        public enum Transition
	    {
		    None,
			FadeOut,
			FadeIn
	    }

        /// <summary>
        /// Hover Settings
        /// </summary>
        private bool _floatUp;
        /// <summary>
        /// Vertical hover offset currently added to the position. HoverLogic subtracts the old
        /// value before stepping it and adds the new one, so only the change in offset moves the
        /// boss.
        /// </summary>
        private float _hoverOffset = 6f;
        /// <summary>
        /// Hover amplitude used by HoverLogic. The target flips between -HoverOffset and
        /// +HoverOffset (-5 and +5 by default) each time HeadToFloat reports true. The intro uses a
        /// fixed ±3 instead.
        /// </summary>
        public float HoverOffset = 5f;
        public float HoverSpeed = 0.1f;
        public bool UseChangeSpeed = true;
        public float ChangeSpeed = 0;
        /// <summary>
        /// Cleared by GotoSpawn and FadeOut. Set back to true when Seek reaches its target or when
        /// a FadeIn animation completes.
        /// </summary>
        public bool FinishedMoving = true;
        private Vector2 _storedVelocity;

        /// <summary>
        /// Follow-up animation that Update starts once the current one finishes. Only one can be
        /// pending, so a second two-argument PlayAnimation call replaces it.
        /// </summary>
        private Animation2D _quedAnimation;

        /// <summary>
        /// Constructor
        /// </summary>
        public Shaman()
        {
            // Airborne setup: gravity and walls are ignored, so the Seek state can move the
            // position straight toward a spawn point.
            IsForeground = false;
            IsGroundEnemy = false;
            IgnoreGravity = true;
            IgnoreWalls = true;
        }

        /// <summary>
        /// Initializes Enemy
        /// </summary>
        /// <param name="info">EnemyInfo with information for enemy</param>
        public override void Initialize(EnemyInfo info)
        {
            // The six patterns are each created once with this shaman. The same objects are shared
            // by both combos.
            if(_phase1Patterns == null)
            {
	            var crowBullets = new ShamanCrowBullets(this);
	            var staffThrow = new ShamanStaffThrow(this);
	            var fireBall = new ShamanFireball(this);
	            var dive = new ShamanDive(this);
	            var crowFlock = new ShamanCrowFlock(this);
	            var hexBalls = new ShamanHexballs(this);

				// The second combo lists the staffThrow instance twice, so both occurrences use
				// one object and its state.
				_phase1Patterns = new List<PatternCombo>() {
					new PatternCombo(new List<BossPattern>() { crowBullets, staffThrow, fireBall, dive, crowFlock, hexBalls }),
					new PatternCombo(new List<BossPattern>() { crowBullets, dive, staffThrow, fireBall, crowFlock, staffThrow, hexBalls }),
				};
            }
			// Patterns must be set before base.Initialize, which runs after this block.
			Patterns = _phase1Patterns;

			// The intro step is reset to Phase1 and placed at a fixed position, and the death step
			// is reset below. A re-initialized boss therefore replays both sequences from the
			// start.
			introPattern = PatternPhase.Phase1;
			introPosition = new Vector2(384, 278);

			deathPhase = PatternPhase.Phase1;
			base.Initialize(info);
			// The main sprite starts invisible. Only the intro layers show until intro Phase4 sets
			// Opacity to 1.
			CurrentAnimation = IdleAnimation;
			Opacity = 0f;

			// The room behaviour must be a ShamanRoom. GetSpawn reads OlytRoom.RoomBounds, so a
			// missing behaviour is rejected here with an exception.
			OlytRoom = RoomBehaviour as ShamanRoom;
			if(OlytRoom == null)
			{
				throw new Exception("Room doesnt have a olytroom behaviour set !");
			}
		}

	    private PatternPhase introPattern;
	    private Vector2 introPosition;
		/// <summary>
		/// Returns true once the intro is done. First it waits for the player to pass X 280. Then
		/// the head looks up, the eyes glow for 2 seconds, and the intro teleport plays for 1.5
		/// seconds. The boss then becomes visible and returns true when BossOlytTeleportIn
		/// finishes. ElapsedStateTime is reset on entering Phase3 and Phase4, so each timer
		/// measures only its own step.
		/// </summary>
		protected override bool IntroSequence(float elapsed)
		{
			ElapsedStateTime += elapsed;

			if (boss_olyt_intro_body.IsPlaying)
			{
				boss_olyt_intro_body.Update(elapsed);
			}

            // Same remove-then-add hover scheme as HoverLogic, applied to introPosition with a
            // fixed ±3 range. _hoverOffset starts at 6 with _floatUp false, so it first heads down
            // to 3.
            introPosition = new Vector2(introPosition.X, introPosition.Y - _hoverOffset);

            if (_floatUp)
            {
                if (Utility.HeadToFloat(ref _hoverOffset, -3f, HoverSpeed))
                {
                    _floatUp = false;
                }
            }
            else
            {
                if (Utility.HeadToFloat(ref _hoverOffset, 3f, HoverSpeed))
                {
                    _floatUp = true;
                }
            }

            introPosition = new Vector2(introPosition.X, introPosition.Y + _hoverOffset);


			switch(introPattern)
			{
				case PatternPhase.Phase1:
					// The intro stays frozen in Phase1 until the local player's X exceeds 280.
					if(GlobalShare.LocalPlayer.Position.X > 280) // Boss reacts
					{
						boss_olyt_intro_head.Stop();
						boss_olyt_intro_head_lookup.Play();
						introPattern = PatternPhase.Phase2;
					}
					break; 
					
				case PatternPhase.Phase2:
					boss_olyt_intro_head_lookup.Update(elapsed);
					// The timer is reset here so that Phase3's 2-second eye glow counts from this
					// moment.
					if (boss_olyt_intro_head_lookup.IsFinished)
					{
						ElapsedStateTime = 0;
						introPattern = PatternPhase.Phase3;
						boss_olyt_intro_head_eyesglow.Play();
					}
					break;

				case PatternPhase.Phase3:
					boss_olyt_intro_head_eyesglow.Update(elapsed);

					if(ElapsedStateTime > 2)
					{
						ElapsedStateTime = 0;
						boss_olyt_intro_body.Stop();
						boss_olyt_intro_head_eyesglow.Stop();
						boss_olyt_intro_teleport.Play();
						introPattern = PatternPhase.Phase4;

						SoundHelper.PlayPositional(SoundNames.SHAMAN_DISAPPEAR, Position, 0.5f);
					}
					break;

				case PatternPhase.Phase4:
				    // The 1.5-second wait counts from the reset made on leaving Phase3. The
				    // teleport animation is only updated while it is still playing.
				    if (boss_olyt_intro_teleport.IsPlaying)
				    {
                        boss_olyt_intro_teleport.Update(elapsed);
				    }
					if(ElapsedStateTime > 1.5f)
					{
						// Making the main sprite visible also enables the outline pass in Draw,
						// which requires Opacity above zero.
						Opacity = 1;
						PlayAnimation(BossOlytTeleportIn);
						introPattern = PatternPhase.Phase5;

						SoundHelper.PlayPositional(SoundNames.SHAMAN_APPEAR, Position, 0.45f, 0.15f);
					}
					break;

				case PatternPhase.Phase5:
					if(BossOlytTeleportIn.IsFinished)
					{
						return true;
					}
					break;
			}

			return false;
		}

		private PatternPhase deathPhase;
        private float deathSoundElapsed = 0;
	    /// <summary>
	    /// Returns true when the death is done. For 3 seconds, explosions fire in bursts. Then the
	    /// death animation plays, and after 1.5 seconds the skull crack plays. When it finishes,
	    /// two skull pieces fly apart and the boss is hidden. One second later the sequence ends.
	    /// </summary>
	    protected override bool DeathSequence(float elapsed)
	    {
            ElapsedStateTime += elapsed;

			switch (deathPhase)
			{
				case PatternPhase.Phase1:
                    // A separate accumulator gives a burst roughly every 0.15 seconds, about
                    // twenty over the 3-second phase. Meanwhile ElapsedStateTime times the whole
                    // phase.
                    deathSoundElapsed += elapsed;
                    if (deathSoundElapsed > 0.15f)
					{
						deathSoundElapsed = 0;
						SoundHelper.PlayPositional(SoundNames.DIE, this.Position, 0.5f);
						GlobalShare.Camera.CameraShake(0.1f, 100, 2);
						GlobalShare.World.AnimatedEffectManager.Add(
                            Database.GetAnimationPooled("fx_bigexplosion"),
							new Vector2(Utility.RandomBetween(-20, 20) + Position.X, Utility.RandomBetween(-40, 0) + Position.Y), true
								);
					}

					if(ElapsedStateTime > 3)
					{
						PlayAnimation(DeathAnimation);
						deathPhase = PatternPhase.Phase2;
						ElapsedStateTime = 0;
						SoundHelper.PlayPositional(SoundNames.SHAMAN_DIE, this.Position, 0.65f);
					}
					break;

				case PatternPhase.Phase2:
					// Measured from the reset at the end of Phase1, so the death animation runs
					// about 1.5 seconds before the skull crack replaces it.
					if (ElapsedStateTime > 1.5f)
					{
						PlayAnimation(boss_olyt_death_skullcrack);
						deathPhase = PatternPhase.Phase3;
					}
					break;

				case PatternPhase.Phase3:
					// Waits for the current animation, which Phase2 started as the skull crack, to
					// finish.
					if(CurrentAnimation.IsFinished)
					{
						// The two pieces mirror each other by Facing. When facing left, part 0
						// starts 6 units left and 41 up from the ground position and moves left at
						// 1.25, while part 1 starts 6 right and 40 up and moves right. Each gets a
						// random upward speed between -2 and -1.
						ap1 = GlobalShare.World.ParticleManager.AddAnimatedParticle("boss_olyt_skullparts0", GroundPosition.Add(new Vector2(Facing == Direction.Left ? -6 : 6, -41)), new Vector2(Facing == Direction.Left ? -1.25f : 1.25f, Utility.RandomBetween(-2f, -1f)));
						ap1.Flip = Facing == Direction.Right;
						ap2 = GlobalShare.World.ParticleManager.AddAnimatedParticle("boss_olyt_skullparts1", GroundPosition.Add(new Vector2(Facing == Direction.Left ? 6 : -6, -40)), new Vector2(Facing == Direction.Left ? 1.25f : -1.25f, Utility.RandomBetween(-2f, -1f)));
						ap2.Flip = Facing == Direction.Right;

						// Flags are reset so each piece's landing sound can play exactly once in
						// Phase4.
						skullParticle1OnGround = false;
						skullParticle2OnGround = false;

						Opacity = 0;
						ElapsedStateTime = 0;
						deathPhase = PatternPhase.Phase4;
					}
					break;

				case PatternPhase.Phase4:
					// The sound plays on the first frame HitGround is true for a piece, and the
					// flag prevents repeats.
					if (!skullParticle1OnGround && ap1 != null && ap1.HitGround)
					{
						skullParticle1OnGround = true;
						SoundHelper.PlayPositional(SoundNames.SHAMAN_SKULL_HIT, ap1.Position, 0.6f, Utility.RandomBetween(.2f, .4f));
					}
					if (!skullParticle2OnGround && ap2 != null && ap2.HitGround)
					{
						skullParticle2OnGround = true;
						SoundHelper.PlayPositional(SoundNames.SHAMAN_SKULL_HIT, ap2.Position, 0.6f, Utility.RandomBetween(.2f, .4f));
					}

					// Ends 1 second after the pieces spawn, whether or not they have landed.
					if(ElapsedStateTime > 1f)
					{
						return true;
					}
					break;
			}

		    return false;
	    }

        /// <summary>
        /// Loads the animations that the Shaman will use
        /// </summary>
        protected override void LoadAnimations()
        {
            // The base loads first, then this class replaces IdleAnimation and DeathAnimation with
            // the boss-specific ones below.
            base.LoadAnimations();

		    boss_olyt_crowfiresummon = Database.GetAnimationPooled("boss_olyt_crowfiresummon");
		    boss_olyt_crowfiresummon_loop = Database.GetAnimationPooled("boss_olyt_crowfiresummon_loop");
		    boss_olyt_crowfiresummon_recover = Database.GetAnimationPooled("boss_olyt_crowfiresummon_recover");
		    boss_olyt_crowfiresummon_tell = Database.GetAnimationPooled("boss_olyt_crowfiresummon_tell");
            boss_olyt_crowfiresummon_tell_loop = Database.GetAnimationPooled("boss_olyt_crowfiresummon_tell_loop");
		    boss_olyt_crowsconduction = Database.GetAnimationPooled("boss_olyt_crowsconduction");
            boss_olyt_crowsconduction_loop = Database.GetAnimationPooled("boss_olyt_crowsconduction_loop");
		    boss_olyt_crowsconduction_tell = Database.GetAnimationPooled("boss_olyt_crowsconduction_tell");
		    boss_olyt_crowsconduction_tell_loop = Database.GetAnimationPooled("boss_olyt_crowsconduction_tell_loop");

		    IdleAnimation = Database.GetAnimationPooled("boss_olyt_idle");
		    boss_olyt_move_tell = Database.GetAnimationPooled("boss_olyt_move_tell");
		    boss_olyt_move = Database.GetAnimationPooled("boss_olyt_move");
		    // Only the move animation draws a trail, with spawn rate 0.01 and fade time 0.075.
		    boss_olyt_move.AnimationEffect = AnimationEffect.Trail;
		    boss_olyt_move.TrailConfig = new TrailConfig
		    {
			    ElapsedTime = 0,
			    SpawnRate = 0.01f,
			    FadeTime = 0.075f
		    };

		    boss_olyt_shoot = Database.GetAnimationPooled("boss_olyt_shoot");
		    boss_olyt_shoot_loop = Database.GetAnimationPooled("boss_olyt_shoot_loop");
		    boss_olyt_shoot_tell = Database.GetAnimationPooled("boss_olyt_shoot_tell");
		    boss_olyt_shoot_recover = Database.GetAnimationPooled("boss_olyt_shoot_recover");

		    boss_olyt_staffcatch = Database.GetAnimationPooled("boss_olyt_staffcatch");
		    boss_olyt_staffprojectile = Database.GetAnimationPooled("boss_olyt_staffprojectile");
		    boss_olyt_staffthrow = Database.GetAnimationPooled("boss_olyt_staffthrow");
		    boss_olyt_staffthrow_loop = Database.GetAnimationPooled("boss_olyt_staffthrow_loop");
		    boss_olyt_staffthrow_tell = Database.GetAnimationPooled("boss_olyt_staffthrow_tell");
		    boss_olyt_staffthrow_tell_loop = Database.GetAnimationPooled("boss_olyt_staffthrow_tell_loop");

		    BossOlytTeleportIn = Database.GetAnimationPooled("boss_olyt_teleport_in");
		    BossOlytTeleportOut = Database.GetAnimationPooled("boss_olyt_teleport_out");

		    boss_olyt_intro_body = Database.GetAnimationPooled("boss_olyt_intro_body", true);
		    boss_olyt_intro_teleport = Database.GetAnimationPooled("boss_olyt_intro_teleport");
		    boss_olyt_intro_head = Database.GetAnimationPooled("boss_olyt_intro_head", true);
		    boss_olyt_intro_head_lookup = Database.GetAnimationPooled("boss_olyt_intro_head_lookup");
		    boss_olyt_intro_head_eyesglow = Database.GetAnimationPooled("boss_olyt_intro_head_eyesglow");

		    DeathAnimation = Database.GetAnimationPooled("boss_olyt_death");
		    boss_olyt_death_loop = Database.GetAnimationPooled("boss_olyt_death_loop");
		    boss_olyt_death_skullcrack = Database.GetAnimationPooled("boss_olyt_death_skullcrack");

			// Requires _phase1Patterns to exist already. Iterating a null list here would throw.
			foreach(var combo in _phase1Patterns)
			{
				foreach(var pattern in combo.Patterns)
				{
					pattern.LoadAnimation();
				}
			}
        }

        public Vector2 TargetPosition { get; set; }

        /// <summary>
        /// Zeroes current, last and stored velocity together, so no leftover motion carries into
        /// the next move.
        /// </summary>
        public void ResetVelocity()
        {
            LastVelocity = Vector2.Zero;
            Velocity = Vector2.Zero;
            _storedVelocity = Vector2.Zero;
        }

        /// <summary>
        /// Starts the tell directly and queues nextAnimation. Update switches to the queued one on
        /// the first frame the tell reports finished.
        /// </summary>
        public void PlayAnimation(Animation2D tell, Animation2D nextAnimation)
        {
	        CurrentAnimation = tell;
	        CurrentAnimation.Play();
	        _quedAnimation = nextAnimation;
        }

        private float spawnMovetime = 0;
	    private ShamanSpawns _currentSpawn;
	    private float _YOffset;
	    /// <summary>
	    /// The X position is placed relative to the player and clamped inside RoomBounds. For
	    /// example, with RoomBounds.X at 0, a player at 100 gives Left = max(36, 64) = 64. Mid uses
	    /// the player's X unclamped, and any other value leaves X at 0. Y is 32 above the bottom of
	    /// OlytRoom.RoomBounds plus offsetY.
	    /// </summary>
	    private Vector2 GetSpawn(ShamanSpawns spawn, float offsetY)
	    {
		    var roomBounds = OlytRoom.RoomBounds;
		    float x = 0;
		    var y = roomBounds.Bottom - 32 + offsetY;

		    switch (spawn)
		    {
				    case ShamanSpawns.Left:
					    x = MathHelper.Max(GlobalShare.LocalPlayer.PositionF.X - 64, RoomBounds.X + 64);
				    break;
				    case ShamanSpawns.Right:
					    x = MathHelper.Min(GlobalShare.LocalPlayer.PositionF.X + 64, RoomBounds.Right - 64);
				    break;
				    case ShamanSpawns.Mid:
					    x = GlobalShare.LocalPlayer.PositionF.X;
				    break;
		    }

		    return new Vector2(x, y);
	    }

		private Vector2 targetSpawn;
		private float moveSpeed = 0;

		/// <summary>
		/// Computes the target once, so player movement after this call does not move it. The spawn
		/// and offset are stored so the Spawning state can recompute a position later. moveSpeed is
		/// reset so each move accelerates from zero.
		/// </summary>
		public void GotoSpawn(ShamanSpawns spawns, float spawnWait = 1.5f, float fadetime = 1f, float Yoffset = 0)
		{
			FinishedMoving = false;

			PlayAnimation(boss_olyt_move_tell);
		    SoundHelper.PlayPositional(SoundNames.SHAMAN_MOVE_TELL, Position, 0.6f);

		    moveSpeed = 0;

			targetSpawn = GetSpawn(spawns, Yoffset);
		    _currentSpawn = spawns;
		    _YOffset = Yoffset;
		    ChangeState(EnemyState.Seek);
		}

		/// <summary>
		/// Oscillates PositionF vertically by removing the previous offset, stepping it toward
		/// ±HoverOffset, then adding it back. Each call shifts the position only by the change in
		/// offset.
		/// </summary>
		protected void HoverLogic()
		{
			PositionF = new Vector2(PositionF.X, PositionF.Y - _hoverOffset);

			if (_floatUp)
			{
				if (Utility.HeadToFloat(ref _hoverOffset, 0 - HoverOffset, HoverSpeed))
				{
					_floatUp = false;
				}
			}
			else
			{
				if (Utility.HeadToFloat(ref _hoverOffset, 0 + HoverOffset, HoverSpeed))
				{
					_floatUp = true;
				}
			}

			PositionF = new Vector2(PositionF.X, PositionF.Y + _hoverOffset);
		}

		/// <summary>
		/// Dropping the pending animation after base.Kill keeps a queued follow-up from replacing
		/// the death animations.
		/// </summary>
		public override void Kill(DamageInfo info)
		{
			base.Kill(info);
			_quedAnimation = null;
		}

	    private bool skullParticle1OnGround = false;
	    private bool skullParticle2OnGround = false;
	    private AnimatedParticle ap1;
	    private AnimatedParticle ap2;
	    public Transition CurrentTransition;

	    /// <summary>
	    /// Starts the teleport-out. Update sets Opacity to 0 only when that animation finishes.
	    /// FinishedMoving stays false until a later FadeIn completes.
	    /// </summary>
	    public void FadeOut(float time = 1)
	    {
		    CurrentTransition = Transition.FadeOut;
		    PlayAnimation(BossOlytTeleportOut);
		    SoundHelper.PlayPositional(SoundNames.SHAMAN_DISAPPEAR, Position, 0.8f);
		    FinishedMoving = false;
	    }

		/// <summary>
		/// Opacity is set to 1 at once so the teleport-in itself is visible. Update then plays idle
		/// and sets FinishedMoving when it ends.
		/// </summary>
		public void FadeIn(float time = 1)
		{
			PlayAnimation(BossOlytTeleportIn);
            SoundHelper.PlayPositional(SoundNames.SHAMAN_APPEAR, Position, 0.45f, 0.15f);
			Opacity = 1;
			CurrentTransition = Transition.FadeIn;
		}

        /// <summary>
        /// Updates the shaman with a little bullet hell plan
        /// </summary>
        /// <param name="elapsed">Time elapsed since last update</param>
        /// <returns>True if health is 0</returns>
        public override bool Update(float elapsed)
        {
	        // Order matters: the queued animation is promoted before the transition check, so a
	        // transition waits on whatever animation is current after the promotion.
	        var dead = base.Update(elapsed);

			if (_quedAnimation != null && CurrentAnimation.IsFinished)
	        {
		        PlayAnimation(_quedAnimation);
		        _quedAnimation = null;
	        }

			switch(CurrentTransition)
			{
				case Transition.FadeOut:
					// The fade ends when the current animation finishes, whichever animation that
					// is at the time.
					if (!CurrentAnimation.IsFinished)
						break;

					Opacity = 0;
					CurrentTransition = Transition.None;
                    break;

				case Transition.FadeIn:

					if(!CurrentAnimation.IsFinished)
						break;
					
					PlayAnimation(IdleAnimation);
					CurrentTransition = Transition.None;
					FinishedMoving = true;
					break;

				case Transition.None:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}


			return dead;
        }

        /// <summary>
        /// Entering Dead starts the death loop. The listed states need no setup, and any unlisted
        /// state throws.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Dead:
                    PlayAnimation(boss_olyt_death_loop);
                    break;

                case EnemyState.Idle:
                case EnemyState.Patrol:
                case EnemyState.Seek:
                case EnemyState.Attack:
                case EnemyState.Attack2:
                case EnemyState.Defend:
                case EnemyState.Hover:
                case EnemyState.KnockedBack:
                case EnemyState.IdleTransition:
                case EnemyState.Vulnerable:
                case EnemyState.Strafing:
                case EnemyState.Spawning:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override bool UseStates { get { return true; } }

        /// <summary>
        /// Idle, Hover, Spawning and Defend hover and then fall through to the base. Seek holds the
        /// move tell for 0.3 seconds, then raises moveSpeed toward 6 in steps of 0.1 while heading
        /// to targetSpawn, and switches to Defend on arrival. Spawning waits out a transition, then
        /// fades in at a freshly computed spawn. Defend holds until the transition ends, then
        /// becomes Hover.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    HoverLogic();
                    goto case EnemyState.Patrol;

                case EnemyState.Seek:
					if(CurrentAnimation == boss_olyt_move_tell)
					{
						if (ElapsedStateTime > 0.3f)
						{
							SoundHelper.PlayPositional(SoundNames.SHAMAN_MOVE_SOUND, Position, 0.66f, 0.2f);
							PlayAnimation(boss_olyt_move);
						}
						else
						{
							// Returning early during the tell keeps the boss in place and skips
							// the base update until the move starts.
							return State;
						}
					}

					moveSpeed = Utility.HeadToFloat(moveSpeed, 6, 0.1f);
					var pos = Utility.HeadToPosition(PositionF, targetSpawn, moveSpeed);
					// moved is old minus new position, so Facing is chosen from the sign of that
					// difference.
					var moved = PositionF - pos;

	                PositionF = pos;
                    Facing = moved.X < 0 ? Direction.Left : Direction.Right;

                    // Arrival needs the position to equal targetSpawn exactly. The Defend state
                    // then hands off to Hover once no transition is running.
                    if(PositionF == targetSpawn)
                    {
						FinishedMoving = true;
	                    return EnemyState.Defend;
                    }
					goto case EnemyState.Patrol;

                case EnemyState.Spawning:
					if (CurrentTransition != Transition.None)
						goto case EnemyState.Patrol;

					// When the countdown is at or below zero, the boss fades in at a position
					// recomputed from the player's current X.
					if(spawnMovetime <= 0)
                    {
						FadeIn();
						PositionF = GetSpawn(_currentSpawn, _YOffset);
						return EnemyState.Defend;
                    }

                    spawnMovetime -= elapsed;
                    HoverLogic();
					goto case EnemyState.Patrol;

				case EnemyState.Hover:
					HoverLogic();
					goto case EnemyState.Patrol;

				case EnemyState.Defend:
					// Defend lasts only while a fade is in progress, then hands over to Hover.
					if(CurrentTransition == Transition.None)
						return EnemyState.Hover;

					HoverLogic();
					goto case EnemyState.Patrol;

                case EnemyState.Patrol:
                case EnemyState.Attack:
                case EnemyState.Attack2:
                case EnemyState.Flee:
                case EnemyState.Jump:
                case EnemyState.KnockedBack:
                case EnemyState.Dead:
                case EnemyState.IdleTransition:
                case EnemyState.Vulnerable:
                    return base.UpdateState(elapsed);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

		/// <summary>
		/// During the intro the layers are drawn with horizontal parallax: offset = (camera X −
		/// world bounds center X) × 0.17. For example, with a center of 400 and the camera at 500,
		/// the offset is 17. The result is truncated to whole units, and later layers draw over
		/// earlier ones.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
        {
            if (!IntroFinished)
            {
                #region Parallax intro in background
                var amount = new Vector2(0.17f, 0);
                var ortoGraphicOriginOffset = new Vector2(GlobalShare.Camera.WorldBounds.X + GlobalShare.Camera.WorldBounds.Width / 2f, GlobalShare.Camera.WorldBounds.Y + GlobalShare.Camera.WorldBounds.Height / 2f);
                var offsetX = (GlobalShare.Camera.Position.X - ortoGraphicOriginOffset.X) * amount.X;
                var offsetY = (GlobalShare.Camera.Position.Y - ortoGraphicOriginOffset.Y) * amount.Y;

                var drawPos = introPosition.Add(offsetX, offsetY).Truncate();
                #endregion

                if (boss_olyt_intro_body.IsPlaying)
                {
	                boss_olyt_intro_body.Draw(spriteBatch, drawPos);
                }

                if(boss_olyt_intro_head.IsPlaying)
				{
					boss_olyt_intro_head.Draw(spriteBatch, drawPos);
				}

				if(boss_olyt_intro_head_lookup.IsPlaying)
				{
					boss_olyt_intro_head_lookup.Draw(spriteBatch, drawPos);
				}

				if(boss_olyt_intro_head_eyesglow.IsPlaying)
				{
					boss_olyt_intro_head_eyesglow.Draw(spriteBatch, drawPos);
				}

				if(boss_olyt_intro_teleport.IsPlaying)
				{
					boss_olyt_intro_teleport.Draw(spriteBatch, drawPos);
				}
            }

			// The outline pulses as |sin(3t)| clamped to 0.4–0.7. At t=0 it gives 0.4, and at
			// t=0.5 seconds sin(1.5)≈0.997 gives 0.7. It is drawn additively in pink-magenta
			// before base.Draw.
			if (IsAlive && Opacity > 0)
			{
				var opacity = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3));
				opacity = MathHelper.Clamp(opacity, .4f, .7f);

				GlobalShare.World.SetupOutlineShader(new Color(244, 0, 141) * opacity, new Vector2(CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Width, CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Height), CurrentAnimation.SourceRect);
				spriteBatch.StartAdditive(GlobalShare.OutlineEffect);
				CurrentAnimation.Draw(spriteBatch, new Vector2(Position.X, Position.Y), Facing == Direction.Right, 0f, Color.White);
				spriteBatch.EndAdditive();
			}

            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Adds the room corners in red, plus the current pattern's class name (last dotted
        /// segment) and its phase, drawn 10 and 20 units below the ground position.
        /// </summary>
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);

            RoomBounds.DrawCorners(spriteBatch, Color.Red, 4);

            if (CurrentCombo != null && CurrentCombo.CurrentPattern != null)
            {
                spriteBatch.DrawString(GlobalShare.Font_Small, CurrentCombo.CurrentPattern.ToString().Split('.').Last(), GroundPosition + new Vector2(0, 10), Color.White);
                spriteBatch.DrawString(GlobalShare.Font_Small, CurrentCombo.CurrentPattern.CurrentPhase.ToString(), GroundPosition + new Vector2(0, 20), Color.White);
            }
        }
    }
}
