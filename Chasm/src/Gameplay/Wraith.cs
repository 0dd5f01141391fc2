/*
 * A flying boss that hovers, fades in and out, teleports to random points inside a fixed room
 * rectangle, and alternates between two flame attacks. UpdateState runs the cycle: an intro
 * fade-in, then Idle, which fades out and picks Attack (two aimed fireballs) or Attack2 (a ring of
 * eight orbiting flames), with Attack2 followed by Seek, where the boss wanders while the ring
 * spreads, then back to Idle. Update drives the opacity fade through fadeState, which UpdateState
 * sets and polls, and HitTest and HitPlayer check that opacity. Death runs a two-second explosion
 * sequence while removal is held off.
 */
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Scripting;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using System;

namespace Chasm.Gameplay
{
	[Category("Keep")]
	public class Wraith : Enemy
	{
		private const float XScale = 10f;
		private const float YScale = 10f;
		/// <summary>
		/// Seconds the released flame ring lives, and also how long Seek lasts, so the ring expires
		/// as Seek hands back to Idle.
		/// </summary>
		private const float flameCircleTime = 5f;

		/// <summary>
		/// Reset to Speed in Initialize and on entering Idle; scales the desired velocity in
		/// HeadToPosition.
		/// </summary>
		protected float CurrentSpeed;
		/// <summary>
		/// Started once in LoadAnimations and only advanced in Update; drawn at the projectile
		/// offsets while a shot is pending.
		/// </summary>
		private Animation2D _fireAnimation;
		private Animation2D _idleAnimation;
		private Animation2D _summonAnimation;
		private Animation2D _transitionAnimation;
		/// <summary>
		/// Wander target inside RoomBounds, chosen on entering Seek and again whenever the boss
		/// comes within 3 units of it.
		/// </summary>
		public Vector2 TargetPosition;

		float deathSoundElapsed;
		FadeState fadeState;
		/// <summary>
		/// Pending-shot flags: both are set on entering Attack and each is cleared when its
		/// fireball is fired.
		/// </summary>
		bool leftProjectile;
		bool rightProjectile;
		/// <summary>
		/// Accumulator for spreading the ring in Seek; reset to zero on each step and on entering
		/// Attack2.
		/// </summary>
		float flameElapsed;
		/// <summary>
		/// Counts Attack entries since the last Attack2; at 4 or more, Idle forces Attack2, which
		/// resets it to zero.
		/// </summary>
		int shootpatternCount;
		/// <summary>
		/// Angle for the next ring flame; it steps by PiOver4, so eight flames cover the full
		/// circle.
		/// </summary>
		float flameRadians;
		int flameCount;
		float flameWait;
		/// <summary>
		/// Built only in demo mode and run once the death sequence ends.
		/// </summary>
		private ScriptSeries _demoSeries;

		/// <summary>
		/// Spawn points of the two fireballs relative to Position, also where the pending fireballs
		/// are drawn.
		/// </summary>
		Vector2 leftProjectileOffset
		{
			get { return new Vector2(-38, -18); }
		}
		Vector2 rightProjectileOffset
		{
			get { return new Vector2(36, -18); }
		}

		/// <summary>
		/// Rate handed to Utility.HeadToPosition when easing the velocity toward the desired one.
		/// </summary>
		protected float ChangeSpeed = .03f;

		/// <summary>
		/// Hover offsets currently added to PositionF; CustomHoverLogic removes them, eases them
		/// and adds them back each call.
		/// </summary>
		private float _hoverOffsetX;
		private bool _floatLeft;
		protected bool _floatUp;
		protected float _hoverOffset;

		/// <summary>
		/// Room area for teleports and wandering: X from 290 to 640, Y from 52 to 111.
		/// </summary>
		Rectangle RoomBounds = new Rectangle(290, 52, 350, 59);
		/// <summary>
		/// Seconds spent in IdleTransition before the first Idle.
		/// </summary>
		float introLength = 3f;

		public Wraith()
		{
			//Big collision box
			InitializeBody(40, 20);

			//States
			DefaultState = EnemyState.IdleTransition;

			//Flags
			IsGroundEnemy = false;
			IgnoreGravity = true;
			IgnoreWalls = true;
			IsForeground = true;

			//Flames trigger a special death later
			DeathFlamesDisabled = true;

			if (GlobalShare.DemoMode)
			{
				BuildDemoSeries();
			}
		}

		protected override void LoadAnimations()
		{
			// The fire animation is played here because Update only advances it and never starts
			// it.
			_fireAnimation = Database.GetAnimationPooled("wraith_flame");
			_fireAnimation.Play();
			_idleAnimation = Database.GetAnimationPooled("wraith_idle");
			_summonAnimation = Database.GetAnimationPooled("wraith_summon");
			_transitionAnimation = Database.GetAnimationPooled("wraith_transition");
			base.LoadAnimations();
		}

		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);
			// Forces the intro state and starts fully transparent, so the IdleTransition fade-in
			// runs from zero.
			ChangeState(EnemyState.IdleTransition);
			Opacity = 0;

			//First throw is fast, and then it resets
			CurrentSpeed = Speed;

			IgnoreGravity = true;
			IgnoreWalls = true;
		}

		protected override void EnterState()
		{
			switch (State)
			{
				case EnemyState.IdleTransition:
					PlayAnimation(_idleAnimation);
					fadeState = FadeState.FadingIn;
					SoundHelper.PlayPositional(SoundNames.WRAITH_APPEAR, Position, .40f, Utility.RandomBetween(-.10f, .10f), 400f);
					break;
				case EnemyState.Idle:
					CurrentSpeed = Speed;
					// The transition animation plays first and its PlayIdle callback switches to
					// the idle loop.
					if (CurrentAnimation != _idleAnimation)
					{
						PlayAnimation(_transitionAnimation, PlayIdle, true);
					}
					// Idle wait before fading out: random, but a fixed 1 after Attack and 0.5
					// after Attack2.
					IdleTimeNext = Utility.RandomBetween(.5f, 1.5f);

					if (LastState == EnemyState.Attack)
					{
						IdleTimeNext = 1f;
					}
					if (LastState == EnemyState.Attack2)
					{
						IdleTimeNext = .5f;
					}
					break;
				case EnemyState.Attack:
					// Arms both shots and teleports; they wait until the fade-in reaches Visible.
					shootpatternCount++;
					leftProjectile = true;
					rightProjectile = true;
					PlayAnimation(_idleAnimation);
					SetNextRandomPosition();
					fadeState = FadeState.FadingIn;
					SoundHelper.PlayPositional(SoundNames.WRAITH_APPEAR, Position, .40f, Utility.RandomBetween(-.10f, .10f), 400f);
					break;
				case EnemyState.Attack2:
					// Resets the ring: the list, angle and count start fresh and the boss
					// teleports before the summon.
					shootpatternCount = 0;
					flames.Clear();
					flameRadians = 0;
					flameCount = 0;
					PlayAnimation(_summonAnimation);
					SetNextRandomPosition();
					fadeState = FadeState.FadingIn;
					SoundHelper.PlayPositional(SoundNames.WRAITH_APPEAR, Position, .40f, Utility.RandomBetween(-.10f, .10f), 400f);
					flameElapsed = 0f;
					break;
				case EnemyState.Seek:
					TargetPosition = new Vector2(Utility.RandomBetween(RoomBounds.Left, RoomBounds.Right), Utility.RandomBetween(RoomBounds.Top, RoomBounds.Bottom));
					break;
				// Ring flames carry Id 1; iterating from the end keeps indices valid if killing a
				// flame removes it from flames through its removal callback.
				case EnemyState.Dead:
					//Remove all existing flames and interrupt this current state
					for (int i = flames.Count - 1; i > -1; i--)
					{
						if (flames[i].Id == 1)
						{
							// Only the flame at index 0 keeps its death sound, so many flames
							// dying at once give one sound.
							if (i > 0)
							{
								//Use one sound for all of them
								flames[i].DeathSound = SoundDescription.Empty;
							}
							flames[i].Kill(false);
						}
					}
					Opacity = 1;
					//Control death manually
					OverrideRemoval = true;
					deathSoundElapsed = 0f;

					//Demo mode
					if (GlobalShare.DemoMode)
					{
						GlobalShare.LocalPlayer.LockControls();
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Samples room points until one is at least 16 from the current position and more than 48
		/// from the player, then moves there directly through PositionF.
		/// </summary>
		private void SetNextRandomPosition()
		{
			//In range checking
			var newPosition = default(Vector2);
			do {
				newPosition = new Vector2(Utility.RandomBetween(RoomBounds.Left, RoomBounds.Right), Utility.RandomBetween(RoomBounds.Top, RoomBounds.Bottom));
			} while (Vector2.Distance(newPosition, PositionF) < 16 || Vector2.Distance(newPosition, GlobalShare.LocalPlayer.Position) <= 48);

			PositionF = newPosition;
		}

		protected override void ExitState()
		{
			var state = State;
			switch (state)
			{
				case EnemyState.IdleTransition:
					// Leaving the intro starts the arena music.
					GlobalShare.MusicPlayer.PlaySong("arena");
					break;
			}
			base.ExitState();
		}

		/// <summary>
		/// The boss goes so fast he can't be hit
		/// </summary>
		/// <param name="r"></param>
		/// <param name="includeAttackHitboxes"></param>
		/// <returns></returns>
		public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
		{
			// While Opacity is 0.2 or less an empty HitResult is returned, so the faded boss can't
			// be struck.
			return Opacity > .2f ? base.HitTest(r, includeAttackHitboxes) : new HitResult();
		}

		/// <summary>
		/// Cant hit once he stops blinking
		/// </summary>
		/// <param name="box"></param>
		/// <param name="collisionPoint"></param>
		/// <returns></returns>
		protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
		{
			// The threshold is higher than in HitTest: at Opacity 0.25 the boss can be hit but
			// can't hurt the player.
			return Opacity > .3f ? base.HitPlayer(box, collisionPoint) : false;
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.IdleTransition:
					CustomHoverLogic();
					if (ElapsedStateTime > introLength)
					{
						return EnemyState.Idle;
					}
					break;
				case EnemyState.Idle:
					CustomHoverLogic();
					// After the wait, the first pass starts FadingOut; Update then lowers Opacity
					// and sets Invisible, and only then is the next attack chosen.
					if (ElapsedStateTime >= IdleTimeNext)
					{

						//If visible, fade out
						if (fadeState == FadeState.Visible)
						{
							fadeState = FadeState.FadingOut;
						}
						else if (fadeState == FadeState.Invisible)
						{
							// Seek is entered only from Attack2, so Attack2 is always followed by
							// Attack; otherwise Attack is picked whenever the random draw is
							// nonzero.
							if (LastState == EnemyState.Seek)
							{
								return EnemyState.Attack;
							}
							else if (shootpatternCount >= 4)
							{
								return EnemyState.Attack2;
							}
							else
							{
								//Randomly choose a shooting pattern
								if (Utility.RandomBetween(0, 3) != 0)
								{
									return EnemyState.Attack;
								}
								else
								{
									return EnemyState.Attack2;
								}
							}
						}
					}
					break;
				case EnemyState.Attack:
					CustomHoverLogic();
					// Nothing happens until fully visible; the first visible frame plays the
					// transition, whose PlaySummon callback brings in the summon animation.
					if (fadeState == FadeState.Visible)
					{
						if (CurrentAnimation == _idleAnimation)
						{
							PlayAnimation(_transitionAnimation, PlaySummon);
						}
						else
						{
							//Projectiles
							if (leftProjectile && ElapsedStateTime > 1.4f)
							{
								leftProjectile = false;
								var proj = GlobalShare.World.ProjectileManager.GetProjectile();
								// Aims at the player's X on the fixed height 175; the zero check
								// avoids normalizing a zero vector, which would give NaN.
								var targetPosition = new Vector2(GlobalShare.LocalPlayer.Position.X, 175);
								var direction = targetPosition - (this.Position + leftProjectileOffset);
								if (direction != Vector2.Zero)
								{
									direction.Normalize();
								}
								// ProjectileKilled runs when this fireball dies and spawns the
								// small flames.
								proj.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("wraith_flame"), Position + leftProjectileOffset, direction * 50f, ProjectileKilled);
								// Id 0 keeps these fireballs out of the ring cleanup on death,
								// which only kills Id 1.
								proj.Id = 0;
								proj.Damage = SpawnData.ProjectileDamage2;
								proj.KillOnCollision = true;
								proj.DeathAnimationKey = "fx_hit_nonsharp";
								proj.DeathSound = new SoundDescription(SoundNames.WRAITH_HIT, 1f);
								proj.DisposeAnimation = true;
								SoundHelper.PlayPositional(SoundNames.WRAITH_FLAME, Position, .50f, 0, 400f);
							}
							if (rightProjectile && ElapsedStateTime > 2.3f)
							{
								rightProjectile = false;
								var projEase = GlobalShare.World.ProjectileManager.GetProjectile();
								var targetPositionEase = new Vector2(GlobalShare.LocalPlayer.Position.X, 175);
								var directionEase = targetPositionEase - (this.Position + rightProjectileOffset);
								if (directionEase != Vector2.Zero)
								{
									directionEase.Normalize();
								}
								projEase.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("wraith_flame"), Position + rightProjectileOffset, directionEase * 50f, ProjectileKilled);
								projEase.Id = 0;
								projEase.Damage = SpawnData.ProjectileDamage2;
								projEase.KillOnCollision = true;
								projEase.DeathAnimationKey = "fx_hit_nonsharp";
								projEase.DeathSound = new SoundDescription(SoundNames.WRAITH_HIT, 1f);
								projEase.DisposeAnimation = true;
								SoundHelper.PlayPositional(SoundNames.WRAITH_FLAME, Position, .50f, 0, 400f);
							}

							//Transition out
							if (ElapsedStateTime > 3f)
							{
								return EnemyState.Idle;
							}
						}

					}
					break;
				case EnemyState.Attack2:
					CustomHoverLogic();
					if (fadeState == FadeState.Visible)
					{
						if (CurrentAnimation == _summonAnimation)
						{
							if (flameCount < 8)
							{
								// One ring flame every 0.2 until eight exist, each orbiting 55
								// units around a point 16 below the boss.
								flameWait -= elapsed;
								if (flameWait <= 0)
								{
									//The flames orbit until they're killed off
									//Note: The rotating projectiles are stored in the 'Flames' list once shot out.
									//They are removed when they die from elapsed time or timeout.
									var proj = GlobalShare.World.ProjectileManager.GetProjectile();
									proj.IntializeRotating(ProjectileCategory.Enemy,
										Database.GetAnimationPooled("wraith_flame"),
										new Vector2(Position.X, Position.Y + 16),
										55f,
										flameRadians,
										SpawnData.ProjectileDamage3,
										0, //Damage falloff. 0 = no falloff until death
										p2 => flames.Remove(p2));
									proj.Id = 1;
									proj.DisposeAnimation = true;
									proj.KillOnCollision = true;
									proj.IgnoreCollisions = true;
									// A long timer keeps the flames orbiting until the release
									// below sets flameCircleTime.
									proj.DeathTimer = 100f;
									proj.DmgType = DamageType.Fire;
									proj.FlashColor = Color.White * .30f;
									proj.FlashSpeed = 8f;
									proj.FlashDeathTime = 1f;
									proj.Parent = this;
									proj.DeathSound = new SoundDescription(SoundNames.WRAITH_EXTINGUISH, 1f);
									proj.DeathEffectsOnTimeUp = false;
									flames.Add(proj);
									flameCount++;
									flameWait = .2f;
									flameRadians += MathHelper.PiOver4;
									SoundHelper.Play(SoundNames.WRAITH_POP, .75f, .12f);
								}
							}
							else
							{
								//Slow and send forward
								for (int i = 0; i < flames.Count; i++)
								{
									if (flames[i].IsAlive)
									{
										flames[i].Speed = .032f;
										flames[i].DeathTimer = flameCircleTime;
									}
								}
								//Transition out
								PlayAnimation(_transitionAnimation, PlayIdle, true);
								return EnemyState.Seek;
							}
						}
					}
					break;
				case EnemyState.Seek:
					if (ElapsedStateTime >= flameCircleTime)
					{
						//Return to idle to fade back in
						return EnemyState.Idle;
					}

					flameElapsed += elapsed;
					// Spreads the ring by one unit per step, at most one step per update; at 60
					// updates per second, for example, a step comes every second frame, about 30
					// units a second.
					if (flameElapsed > .028f)
					{
						flameElapsed = 0f;
						for (int i = 0; i < flames.Count; i++)
						{
							flames[i].Distance += 1;
						}
					}

					HeadToPosition(elapsed, false);

					// Picks a new wander point once within 3 units of the current one.
					if (Vector2.Distance(Position, TargetPosition) < 3)
					{
						//Wander around
						TargetPosition = new Vector2(Utility.RandomBetween(RoomBounds.Left, RoomBounds.Right), Utility.RandomBetween(RoomBounds.Top, RoomBounds.Bottom));
					}
					break;
				case EnemyState.Dead:
					// For the first 2 seconds, every 0.15 brings a sound, a camera shake and an
					// explosion within 20 units of the boss.
					if (ElapsedStateTime < 2f)
					{
						deathSoundElapsed += elapsed;
						if (deathSoundElapsed > .15f)
						{
							deathSoundElapsed = 0f;
							SoundHelper.PlayPositional(SoundNames.DIE, Position, .5f, 0, 400f);
							GlobalShare.Camera.CameraShake(.1f, 100, 2);
							//Play explosions
							GlobalShare.World.AnimatedEffectManager.Add(
								Database.GetAnimationPooled("fx_bigexplosion"),
								new Vector2(Utility.RandomBetween(-20, 20) + Position.X, Utility.RandomBetween(-20, 20) + Position.Y),
								true);

							//Fade out slowly, invisible after 1 second
							if (ElapsedStateTime >= 1f)
							{
								//Fade out and flash quickly prior to actual deaxth
								Opacity = ((2f - ElapsedStateTime) / (2f - 1f));
							}

							//Flash
							if (ElapsedStateTime > 1.75f && !triggeredFlash)
							{
								// triggeredFlash makes the strobe fire once.
								triggeredFlash = true;
								GlobalShare.World.StrobeManager.Add(Color.White, 3, 6);
							}
						}
					}
					else
					{
						//Kill final
						OverrideRemoval = false;
						if (GlobalShare.DemoMode)
						{
							//Start countdown
							ScriptEngine.RunScriptSeries(_demoSeries);
						}
					}
					break;
				default:
					break;
			}
			return State;
		}

		private void BuildDemoSeries()
		{
			// Waits 1.25, then shows the demo screen.
			var milliseconds = new ScriptTimeout(1.25f);
			var startLevel = new ScriptActionTask(() => { GlobalShare.Menus.ShowDemoScreen(false); });

			_demoSeries = new ScriptSeries();
			_demoSeries.Scripts.Add(milliseconds);
			_demoSeries.Scripts.Add(startLevel);
		}

		/// <summary>
		/// Callback for the end of the transition animation when returning to idle.
		/// </summary>
		public void PlayIdle()
		{
			PlayAnimation(_idleAnimation);
		}
		/// <summary>
		/// Callback for the end of the transition animation in Attack; the summon animation is what
		/// lets the shots fire and the pending fireballs draw.
		/// </summary>
		public void PlaySummon()
		{
			PlayAnimation(_summonAnimation);
			SoundHelper.Play(SoundNames.WRAITH_POP, .95f, .12f);
		}

		//Called from each flame
		private void ProjectileKilled(Projectile projectile)
		{
			//Spawn 3 new projectiles at random
			for (int i = 0; i < 3; i++)
			{
				// Three small flames start 24 above the dead fireball: one to the left, one to the
				// right, and the third on a randomly chosen side.
				var source = Vector2.Zero;
				if (i == 0)
				{
					source = projectile.Position + new Vector2(Utility.RandomBetween(-14, -4), -24);
				}
				else if (i == 1)
				{
					source = projectile.Position + new Vector2(Utility.RandomBetween(4, 14), -24);
				}
				else
				{
					//One of the two on top is offset randomly
					var sourceBool = Utility.RandomBetween(0, 2) == 0;
					source = projectile.Position + new Vector2(sourceBool ? Utility.RandomBetween(-14, -4) : Utility.RandomBetween(4, 14), -24);
				}
				var proj = GlobalShare.World.ProjectileManager.GetProjectile(
					ProjectileCategory.Enemy,
					Database.GetAnimationPooled("wraith_flame_small"),
					source,
					projectile.Position - new Vector2(0, 4),
					SpawnData.ProjectileDamage1,
					32, 15, true, null, 0, false);
				// These flames are short-lived, flashing for their last 0.25.
				proj.DeathTimer = .6f;
				proj.FlashDeathTime = .25f;
				proj.FlashColor = Color.White * .30f;
				proj.FlashSpeed = 15;
				proj.Speed = .01f;
			}
		}

		/// <summary>
		/// Head towards a position using smooth easing
		/// Note: Velocity and Position are separate as one does not affect the other. Both are seperate factors
		/// </summary>
		protected void HeadToPosition(float elapsed, bool ignoreTurning = false)
		{
			//Normalize the direction to the target position
			Vector2 shootDirection = (TargetPosition - Position);
			// Skips normalizing when already at the target, which would give NaN.
			if (shootDirection != Vector2.Zero)
			{
				shootDirection.Normalize();
			}

			//Set the destination
			Vector2 desiredVelocity = CurrentSpeed * shootDirection;

			//Set the velocity while turning
			Velocity = LastVelocity;
			Velocity = Utility.HeadToPosition(Velocity, desiredVelocity, ChangeSpeed);
		}

		//'Flame' projectiles orbit us when we attack
		List<Projectile> flames = new List<Projectile>();
		bool triggeredFlash;

		/// <summary>
		/// Update turns FadingIn into Visible and FadingOut into Invisible; UpdateState only starts
		/// fades and reads the result.
		/// </summary>
		enum FadeState { FadingOut, FadingIn, Visible, Invisible }

		/// <summary>
		/// The offsets are removed, each eased toward +4 or -4 at a random rate, reversing when
		/// HeadToFloat reports the target reached, then added back, so the boss bobs within 4 units
		/// of its base point.
		/// </summary>
		protected void CustomHoverLogic()
		{
			//Add all the offsets to get the current position
			PositionF = new Vector2(PositionF.X - _hoverOffsetX, PositionF.Y - _hoverOffset);

			//Vert
			if (_floatUp)
			{
				if (Utility.HeadToFloat(ref _hoverOffset, -4, Utility.RandomBetween(.12f, .20f)))
				{
					_floatUp = false;
				}
			}
			else
			{
				if (Utility.HeadToFloat(ref _hoverOffset, 4f, Utility.RandomBetween(.12f, .20f)))
				{
					_floatUp = true;
				}
			}

			//Horz
			if (_floatLeft)
			{
				if (Utility.HeadToFloat(ref _hoverOffsetX, -4, Utility.RandomBetween(.05f, .10f)))
				{
					_floatLeft = false;
				}
			}
			else
			{
				if (Utility.HeadToFloat(ref _hoverOffsetX, 4, Utility.RandomBetween(.05f, .10f)))
				{
					_floatLeft = true;
				}
			}

			//Note: Entity upates velocity immediate speed based on overall position change
			PositionF = new Vector2(PositionF.X + _hoverOffsetX, PositionF.Y + _hoverOffset);
		}

		public override bool Update(float elapsed)
		{
			var result = base.Update(elapsed);

			//Manage
			_fireAnimation.Update(elapsed);
			// Fading is frozen while Dead so the death sequence sets Opacity alone; the rates are
			// fixed per update, not scaled by elapsed.
			if (State != EnemyState.Dead)
			{
				switch (fadeState)
				{
					//Handles the blinking or cloaking effect the wraith does
					case FadeState.FadingIn:
						if (Opacity < 1)
						{
							Utility.HeadToFloat(ref Opacity, 1, .025f);
						}
						else
						{
							// Visible is set on the update after Opacity reaches 1, and Invisible
							// likewise after it reaches 0.
							fadeState = FadeState.Visible;
						}
						break;
					case FadeState.FadingOut:
						if (Opacity > 0)
						{
							Utility.HeadToFloat(ref Opacity, 0f, .035f);
						}
						else
						{
							fadeState = FadeState.Invisible;
						}
						break;
				}
			}

			return result;
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);

			//Seek pos
			spriteBatch.DrawPosition(TargetPosition, Color.Red);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			//Projectiles
			if (State == EnemyState.Attack && CurrentAnimation == _summonAnimation)
			{
				if (leftProjectile)
				{
					_fireAnimation.Draw(spriteBatch, Position + leftProjectileOffset);
				}
				if (rightProjectile)
				{
					_fireAnimation.Draw(spriteBatch, Position + rightProjectileOffset);
				}
			}

			//Sprite
			base.Draw(spriteBatch);
		}
	}
}
