/*
 * Flying boss whose UpdateState drives five states. Idle chooses between fleeing, seeking and two
 * attacks, and Seek and Flee glide on a push that decays each tick. Attack opens five portals that
 * each fire a projectile at the player, while Attack2 charges three fireballs that the boss moves
 * and hit-tests itself. Dead plays timed explosions, then records the kill in the world save and
 * opens a door. EnterState resets each state's counters and animations, ExitState starts the
 * movement cooldown, Update ticks the portals, and Draw renders the portals and fireballs.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay {
	[welsalor.common.Debug.Category("Catacombs")]
	public class BoneDevil : FloatyEnemy {
		/// <summary>
		/// Seconds after a Seek or Flee ends before CanMove allows another; ExitState loads it and
		/// Update counts it down.
		/// </summary>
		const float MovementDelay = 1.5f;
		/// <summary>
		/// Number of summon portals per Attack; spawnAnimations and spawnAnimationPositions share
		/// this index.
		/// </summary>
		const int animationCount = 5;
		Animation2D idleAnimation;
		Animation2D summonStartAnimation;
		Animation2D summonLoopAnimation;
		Animation2D summonRecoverAnimation;
		Animation2D chargeTellAnimation;
		Animation2D chargeTellLoopAnimation;
		Animation2D chargeAnimation;
		Animation2D chargeRecoverAnimation;
		List<Animation2D> spawnAnimations;
		/// <summary>
		/// Index of the next portal to open in the current Attack, and seconds until it opens.
		/// </summary>
		int currentSpawn;
		float nextSpawn;
		/// <summary>
		/// Set once the charge animation reaches frame 3; until then fireballs are not moved,
		/// hit-tested or drawn.
		/// </summary>
		bool chargeFired;
		List<Vector2> spawnAnimationPositions;

		float moveDelay;
		/// <summary>
		/// Height at Initialize; Seek and Flee pick a vertical push that keeps the body within 2 of
		/// it.
		/// </summary>
		int startY;
		bool CanMove { get { return moveDelay <= 0; } }
		float deathSoundElapsed;
		/// <summary>
		/// Consecutive charge and summon counts; each attack resets the other counter, and Idle
		/// reads both to pick the next attack.
		/// </summary>
		int chargeShots;
		int summonShots;

		/// <summary>
		/// Three fireballs reused by every charge; indices 0 and 2 are the side shots and 1 flies
		/// straight.
		/// </summary>
		List<Fireball> _fireballs;
		SoundEmitter flapSound;
		SoundEmitter screamSound;

		Vector2 target;
		Vector2 moveForce;

		public BoneDevil()
			: base() {
			InitializeBody(12, 12);
			SightRange = new Vector2(160, 80);
			DefaultState = EnemyState.Idle;
			DeathFlamesDisabled = true;
			spawnAnimations = new List<Animation2D>();
			spawnAnimationPositions = new List<Vector2>();
			BloodType = BloodType.None;
			_fireballs = new List<Fireball> { new Fireball(), new Fireball(), new Fireball() };
			flapSound = new SoundEmitter(SoundNames.FLAP, 0.3f, 0.1f, false, true, 400);
		    screamSound = new SoundEmitter(SoundNames.BONE_DEVIL_DEMONIC_SCREAM, 0.4f, 0.1f, false, true, 400);
		}

		protected override void LoadAnimations() {
			base.LoadAnimations();
			idleAnimation = Database.GetAnimationPooled("bonedevil_idle", false);
			summonStartAnimation = Database.GetAnimationPooled("bonedevil_summon_start", false);
			summonLoopAnimation = Database.GetAnimationPooled("bonedevil_summon_loop", false);
			summonRecoverAnimation = Database.GetAnimationPooled("bonedevil_summon_recover", false);
			chargeTellAnimation = Database.GetAnimationPooled("bonedevil_charge_tell", false);
			chargeTellLoopAnimation = Database.GetAnimationPooled("bonedevil_charge_tell_loop", false);
			chargeAnimation = Database.GetAnimationPooled("bonedevil_charge", false);
			chargeRecoverAnimation = Database.GetAnimationPooled("bonedevil_charge_recover", false);
			for (var i = 0; i < _fireballs.Count; i++) {
				_fireballs[i].Animation = Database.GetAnimationPooled("bonedevil_charge_projectile",false);
				_fireballs[i].Animation.AnimationEffect = AnimationEffect.Trail;
				_fireballs[i].Animation.TrailConfig = new TrailConfig() { ElapsedTime = 0, SpawnRate = 0.01f, FadeTime = 0.07f };
				_fireballs[i].Animation.Play();
			}
			spawnAnimations.Clear();
			for (var i = 0; i < animationCount; i++) {
				spawnAnimations.Add(Database.GetAnimationPooled("fx_enemyspawn_air",false));
			}
			flapSound.Loaded(false);
			screamSound.Loaded(false);
		}

		public override void Deactivate() {
			flapSound.Deactivate();
			screamSound.Deactivate();

			base.Deactivate();
		}

		public override void Pause(bool paused) {
			screamSound.TogglePause(paused);
			base.Pause(paused);
		}

		public override void Initialize(EnemyInfo info) {
			base.Initialize(info);
			ChangeState(EnemyState.Idle);
			ChangeSpeed = 0.05f;
			UseChangeSpeed = true;
			startY = (int)Position.Y;
		}

		public override bool Update(float elapsed) {
			// The cooldown runs in Update, so it also elapses during attacks and idle.
			if (moveDelay > 0) {
				moveDelay -= elapsed;
			}

			// Sound Logic
			if (CurrentAnimation == idleAnimation || CurrentAnimation == summonStartAnimation) {
				// The flap plays once per wing cycle, when frame 4 of the idle or summon start
				// animation begins, with pitch and volume varied each time.
				if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 4) {
					flapSound.Pitch = Utility.RandomBetween(0.1f, 0.3f);
					flapSound.MaxVolume = Utility.RandomBetween(0.25f, 0.35f);
					flapSound.Play();
					flapSound.Update(elapsed, Position);
				}
			}
			screamSound.Update(elapsed, Position);

			// A portal that is still playing keeps animating here and can still fire, whatever the
			// current state.
			for (int i = 0; i < animationCount; i++) {
				if (spawnAnimations[i].IsPlaying) {
					spawnAnimations[i].Update(elapsed);
					// Frame 28 is the launch frame: a projectile leaves the portal toward the
					// player at 60 along the normalized direction. The zero check avoids
					// normalizing a zero vector when the player stands on the portal.
					if (spawnAnimations[i].CurrentFrame == 28 && spawnAnimations[i].IsNewFrame) {

						var direction = GlobalShare.LocalPlayer.Position - spawnAnimationPositions[i];
						if (direction != Vector2.Zero) {
							direction.Normalize();
						}
						var anim = Database.GetAnimationPooled("bonedevil_summon_projectile",false);
						anim.AnimationEffect = AnimationEffect.Trail;
						anim.TrailConfig = new TrailConfig() { ElapsedTime = 0, SpawnRate = 0.01f, FadeTime = 0.07f };
						var result = GlobalShare.World.ProjectileManager.GetProjectile();
						result.Initialize(ProjectileCategory.Enemy, anim, spawnAnimationPositions[i], direction * 60, null);
						result.FlipAnimation = Facing == Direction.Right;
						result.Damage = SpawnData.ProjectileDamage1;
						result.KillOnCollision = true;
						result.CanHit = true;
						SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_FIREBALL_LAUNCH, spawnAnimationPositions[i], 0.5f, 0, 400);

					}
				}
			}

			var b= base.Update(elapsed);
				return b;
		}

		protected override void EnterState() {
			base.EnterState();
			switch (State) {
				case EnemyState.Idle:
					FacePlayer();
					if (CurrentAnimation != idleAnimation) {
						PlayAnimation(idleAnimation,null,false);
					}
					
					break;
				// Each summon raises summonShots and clears chargeShots; the portal list is
				// emptied so portal indices start again at 0.
				case EnemyState.Attack:
					summonShots++;
					chargeShots = 0;
					PlayAnimation(summonStartAnimation,null,false);
					FacePlayer();
					target = GlobalShare.LocalPlayer.Position;
					currentSpawn = 0;
					nextSpawn = 0;
					spawnAnimationPositions.Clear();
					break;
				case EnemyState.Attack2:
					summonShots = 0;
					chargeShots++;
					chargeFired = false;
					PlayAnimation(chargeTellAnimation,null,false);
					for (var i = 0; i < _fireballs.Count; i++) {
						var f = _fireballs[i];
						// Fireballs gather 32 above the body while the tell plays.
						f.Position = Position.Subtract(new Vector2(0, 32));
						_fireballs[i] = f;
					}
					break;
				case EnemyState.Flee:
				case EnemyState.Seek:
					if (CurrentAnimation != idleAnimation) {
						PlayAnimation(idleAnimation,null,false);
					}
					// The vertical push keeps the boss within 2 of startY. With startY 100 and Y
					// 97, Y is below minY 98, so negY is 0 and the push lies between 0 and 0.6.
					var maxY = startY + 2;
					var minY = startY - 2;
					var negY = (Position.Y < minY ? 0 : -0.6f);
					var posY = (Position.Y > maxY ? 0 : 0.6f);
					// The horizontal push starts at 1.2 and UpdateState removes 0.017 per tick, so
					// a move lasts about 71 ticks before returning to Idle.
					moveForce = new Vector2(1.2f, Utility.RandomBetween(negY, posY));
					break;
				case EnemyState.Dead:
					if (CurrentAnimation != idleAnimation) {
						PlayAnimation(idleAnimation,null,false);
					}
					screamSound.Stop();
					CurrentAnimation.Stop();
					// OverrideRemoval keeps the dead boss in the world while the explosions run;
					// UpdateState clears it after two seconds.
					OverrideRemoval = true;
					deathSoundElapsed = 0;
					break;
			}
		}

		protected override void ExitState() {
			switch (State) {
				case EnemyState.Seek:
				case EnemyState.Flee:
					// Leaving a move starts the cooldown, so for 1.5 seconds Idle cannot flee or
					// seek and only the attack check can fire.
					moveDelay = MovementDelay;
					break;

			}
			base.ExitState();
		}

		protected override EnemyState UpdateState(float elapsed) {
			switch (State) {
				case EnemyState.Idle:
					// Once set, HasPlayerDamaged keeps the boss engaged even after the player
					// leaves sight range.
					if (IsPlayerInRangeNew || HasPlayerDamaged) {
						if (!HasPlayerDamaged) {
							HasPlayerDamaged = true;
						}
						if (DistanceToPlayerXY.X < 40 && CanMove) {
							// A close player causes a flee unless the boss faces left with X at
							// 670 or more.
							if (Facing != Direction.Left || Position.X < 670) {
								return EnemyState.Flee;
							}
						}
						if (DistanceToPlayerXY.X > 136 && CanMove) {
							return EnemyState.Seek;
						}
						// Attacks start only on frame 0 of the current animation. For example,
						// after two summons summonShots is 2, so a random draw below 2 picks
						// Attack2 and any other draw picks Attack.
						if (CanAttackNew && CurrentAnimation.CurrentFrame == 0) {
							if (chargeShots > 1) {
								return EnemyState.Attack;
							} else if (summonShots > Utility.RandomBetween(1, 3)) {
								return EnemyState.Attack2;
							} else {
								return EnemyState.Attack;
							}
						}
					}
					break;
				case EnemyState.Seek:
					// The push decays each tick, and the Y step moves the vertical push 0.01
					// toward zero, flipping around it once close. Seek moves in the facing
					// direction; Flee below moves the opposite way.
					moveForce.X -= 0.017f;
					moveForce.Y += (moveForce.Y > 0 ? -0.01f : 0.01f);
					Velocity.X = (Facing == Direction.Left ? -moveForce.X : moveForce.X);
					Velocity.Y = moveForce.Y;
					if (moveForce.X <= 0) {
						return EnemyState.Idle;
					}
					break;
				case EnemyState.Flee:
					moveForce.X -= 0.017f;
					moveForce.Y += (moveForce.Y > 0 ? -0.01f : 0.01f);
					Velocity.X = (Facing == Direction.Left ? moveForce.X : -moveForce.X);
					Velocity.Y = moveForce.Y;
					if (moveForce.X <= 0) {
						return EnemyState.Idle;
					}
					break;
				case EnemyState.Attack:
					// Fireball Summon Rain
					if (CurrentAnimation == summonStartAnimation) {
						if (CurrentAnimation.IsFinished) {
							screamSound.Play();
							SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_FLAP1, Position, 0.5f, 0.2f, 400);
							PlayAnimation(summonLoopAnimation,null,false);
						}
					} else if (CurrentAnimation == summonLoopAnimation) {
						// Portals start 0.8 seconds into the state and open one every 0.5 seconds,
						// so the fifth opens near 2.8 seconds, before the recover animation at
						// 3.5.
						if (ElapsedStateTime > 0.8f) {
							nextSpawn-= elapsed;
							if (currentSpawn < animationCount && nextSpawn <= 0) {
								// Each portal lands within 32 on each axis of a point 32 above the
								// body. Positions are added in currentSpawn order, so Update and
								// Draw can index both lists alike.
								var pos = new Vector2(Utility.RandomBetween(-32, 32) + Position.X, Utility.RandomBetween(-32, 32) + Position.Y - 32);
								spawnAnimationPositions.Add(pos);
								spawnAnimations[currentSpawn].Play();
								spawnAnimations[currentSpawn].PlaybackSpeed = 0.6f;
								currentSpawn++;
								SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_SWIRL_CHARGE, pos, 0.6f, 0.2f, 400);

								if (currentSpawn < animationCount) nextSpawn = 0.5f;
							}
						}
						// Once the recover animation is current, this loop branch is no longer
						// taken.
						if (ElapsedStateTime > 3.5f) {
							PlayAnimation(summonRecoverAnimation,null,false);
						}
					} else if (CurrentAnimation == summonRecoverAnimation) {
						if (CurrentAnimation.IsFinished) {
							return EnemyState.Idle;
						}
					}
					break;
				case EnemyState.Attack2:
					// Straight charging fireball
					foreach (var f in _fireballs) {
						f.Animation.Update(elapsed);
					}
					if (CurrentAnimation == chargeTellAnimation) {
						if (CurrentAnimation.IsFinished) {
							SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_ELECTRICAL, Position, 0.75f, 0.1f, 400);
							PlayAnimation(chargeTellLoopAnimation,null,false);
						}
					} else if (CurrentAnimation == chargeTellLoopAnimation) {
						// The tell loop holds until 1.2 seconds into the state. Resetting
						// ElapsedStateTime makes the 2-second homing window and the 3-second exit
						// count from the start of the charge.
						if (ElapsedStateTime >= 1.2f) {
							SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_FLAP1, Position, 0.5f, 0.1f, 400);
							SoundHelper.PlayPositional(SoundNames.BONE_DEVIL_CHARGE_ATTACK, Position, 0.7f, 0.1f, 400);
							PlayAnimation(chargeAnimation,null,false);
							ElapsedStateTime = 0;
						}
					} else if (CurrentAnimation == chargeAnimation) {
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 3) {
							chargeFired = true;
							for (var i = 0; i < _fireballs.Count; i++) {
								var f = _fireballs[i];
								// Each fireball is aimed at the player from the shared gather
								// point, and the outer two are turned 60 degrees to either side,
								// giving a three-way spread.
								f.Angle = Utility.AngleBetweenVectors(_fireballs[i].Position, GlobalShare.LocalPlayer.Position);
								var fa = Utility.ConvertDegreesToRadians(60);
								if (i == 0) {
									f.Angle -= fa;
								} else if (i == 2) {
									f.Angle += fa;
								}
								_fireballs[i] = f;
							}

						}
						if (CurrentAnimation.IsFinished) {

							PlayAnimation(chargeRecoverAnimation,null,false);
						}
					} else if (CurrentAnimation == chargeRecoverAnimation) {
						if (CurrentAnimation.IsFinished) {
							PlayAnimation(idleAnimation,null,false);
						}
					} else if (CurrentAnimation == idleAnimation && ElapsedStateTime > 3.0f) {
						return EnemyState.Idle;
					}
					if (chargeFired) {

						const float fireballSpeed = 2.75f;
						// fireball homes in on player for the first two seconds
						if (ElapsedStateTime < 2f) {
							for (var i = 0; i < _fireballs.Count; i++) {
								var f = _fireballs[i];
								f.Angle = Utility.TurnToFace(Utility.AngleBetweenVectors(f.Position, GlobalShare.LocalPlayer.Position), f.Angle, 0.02f);
								_fireballs[i] = f;
							}
						}
						// fireball flies at player
						for (var i = 0; i < _fireballs.Count; i++) {
							var f = _fireballs[i];
							// Fireballs move 2.75 per tick, not scaled by elapsed time. Each tick
							// they are tested against the player's hit box, and Hit is called with
							// ProjectileDamage2 whenever they overlap.
							f.Position += Utility.RadiansToVector2(f.Angle) * fireballSpeed;
							_fireballs[i] = f;
							var result = _fireballs[i].Animation.HitTest(f.Position, GlobalShare.LocalPlayer.HitBox);
							if (result.IsHit) {
								GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, SpawnData.ProjectileDamage2, result.Overlap.Center, true, false, false);
							}
						}
					}
					break;
				case EnemyState.Dead:
					// For two seconds, an explosion, the death sound and a camera shake fire every
					// 0.15 seconds at a random point within 20 of a spot 40 above the body.
					if (ElapsedStateTime < 2.0f) {
						deathSoundElapsed += elapsed;
						if (deathSoundElapsed > 0.15f) {
							deathSoundElapsed = 0f;
							SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0, 400);
							GlobalShare.Camera.CameraShake(0.1f, 100.0f, 2);
							GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion",false),
								new Vector2(Utility.RandomBetween(-20, 20) + Position.X, Utility.RandomBetween(-20, 20) + Position.Y - 40), true);
						} 
					} else {
						// After two seconds the strobe plays, removal is allowed again, the kill
						// is written to the world save under cata_bonedevil, and the door prop
						// with that id is opened if present.
						GlobalShare.World.StrobeManager.Add(Color.White);
						OverrideRemoval = false;
						GlobalShare.WorldSaveState.SetBoolean("cata_bonedevil", true);
						var door = GlobalShare.World.CurrentRoom.GetPropById(102316) as VerticalDoor;
						if (door != null) door.Open();
                    }

					break;
			}
			return State;
		}



		public override void Draw(SpriteBatch spriteBatch) {
			base.Draw(spriteBatch);
			// Portals are drawn while playing, at the positions chosen for them during Attack.
			for (int i = 0; i < animationCount; i++) {
				if (spawnAnimations[i].IsPlaying) {
					spawnAnimations[i].Draw(spriteBatch, spawnAnimationPositions[i]);
				}
			}
			// Fireballs are drawn only once chargeFired is set in Attack2.
			if (State == EnemyState.Attack2 && chargeFired) {
				for (var i = 0; i < _fireballs.Count; i++) {
					_fireballs[i].Animation.Draw(spriteBatch, _fireballs[i].Position);
				}
			}

		}

		public override void DrawDebug(SpriteBatch spriteBatch) {
			base.DrawDebug(spriteBatch);
			spriteBatch.DrawPosition(TargetPosition, Color.Red);
		}

		/// <summary>
		/// One charge projectile: its heading in radians, world position and its own trailed
		/// animation.
		/// </summary>
		class Fireball {
			public Animation2D Animation;
			public float Angle { get; set; }
			public Vector2 Position;
		}

	}
}
