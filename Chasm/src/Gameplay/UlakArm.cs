/*
 * Drives one tentacle arm of the Ulak boss as a state machine. Intialize loads the pooled
 * animations and leaves the arm Dead. Spawn plays the rise, and Update moves the arm to Idle when
 * the rise finishes, after which a boss pattern calls StartState to choose an attack. Lazer,
 * Projectile1 and Projectile end by calling Exit, whose animation ends in Dead, while Splashing
 * turns Dead directly. StartState aims the beam through CastPoint, rayAngle and rayEnd,
 * UpdateLazer sweeps it and Draw renders it from the same values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakArm
	{
		#region Enums

		public enum ArmState
		{
			Spawning,
			Idle,
			Exiting,
			Dead,
			Splashing,
			Lazer,
			Projectile1,
			Projectile
		}

		#endregion
		#region Properties

		/// <summary>
		/// Collision quad for the beam; BeamHitcheck overwrites its four corners by index on every
		/// beam update.
		/// </summary>
		private readonly Polygon _beamPoly = new Polygon();

		private Animation2D CurrentAnimation;
		private Animation2D _armIdle;
		private Animation2D _armRise;
		private Animation2D _armExit;
		private Animation2D _armShoot;
		private Animation2D _armShootTell;
		private Animation2D _armShootTellLoop;
		private Animation2D _armBeamLoop;
		private Animation2D _armBeamRecover;
		private Animation2D beamAnimation;
		private Animation2D beamMuzzleAnimation;
		private Animation2D _armSplash;
		private Animation2D _armSplashFX;
		private Ulak _ulak;

		public Vector2 Position;
		/// <summary>
		/// True when the arm spawned left of the player, so it faces right; it mirrors the sprites
		/// and sets the sweep direction and the sign of projectile and splash velocities.
		/// </summary>
		private bool flip;
		private Vector2 CastPoint;
		private float rayAngle;
		/// <summary>
		/// Seconds of beam left: set to 1.2 in StartState and counted down by UpdateLazer.
		/// </summary>
		private float _blastTime;
		private Vector2 rayEnd;
		/// <summary>
		/// Cooldown in seconds between beam impact effects.
		/// </summary>
		private float rayLastFXtime;
		/// <summary>
		/// Projectile1 timer and shot counter; StartState resets both.
		/// </summary>
		private float nextAction;

		private int actionCount;
		/// <summary>
		/// Sweep step in radians per UpdateLazer call, not scaled by elapsed time.
		/// </summary>
		private float speed;
		/// <summary>
		/// Seconds since StartState; Update advances it after its state logic runs.
		/// </summary>
		private float elapsedState;

		private string[] geyserParticles = new[] { "prop_magma_lavageyser_particle0", "prop_magma_lavageyser_particle1", "prop_magma_lavageyser_particle2" };
		#endregion

		public ArmState State { get; set; }
		/// <summary>
		/// Gives the beam quad four points so BeamHitcheck can assign them by index.
		/// </summary>
		public UlakArm()
		{
			_beamPoly.Points.Add(default(Vector2));
			_beamPoly.Points.Add(default(Vector2));
			_beamPoly.Points.Add(default(Vector2));
			_beamPoly.Points.Add(default(Vector2));
		}

		/// <summary>
		/// Must run before Update or Draw, because both use the animations and _ulak. The arm
		/// starts Dead, so it neither updates nor draws until Spawn.
		/// </summary>
		public void Intialize(Vector2 position, Ulak ulak)
		{
			_ulak = ulak;

			_armIdle = Database.GetAnimationPooled("ulak_arm_idle", false);
			_armRise = Database.GetAnimationPooled("ulak_arm_rise", false);
			_armExit = Database.GetAnimationPooled("ulak_arm_exit", false);

			_armShoot = Database.GetAnimationPooled("ulak_arm_shoot", false);
			_armShootTell = Database.GetAnimationPooled("ulak_arm_shoot_tell", false);
			_armShootTellLoop = Database.GetAnimationPooled("ulak_arm_shoot_tell_loop", false);

			_armBeamLoop = Database.GetAnimationPooled("ulak_arm_beam_loop", false);
			_armBeamRecover = Database.GetAnimationPooled("ulak_arm_beam_recover", false);
			beamAnimation = Database.GetAnimationPooled("ulak_arm_beamfx", true);
			beamMuzzleAnimation = Database.GetAnimationPooled("ulak_arm_beam_muzzlefx", true);

			_armSplash = Database.GetAnimationPooled("ulak_arm_splash", false);
			_armSplashFX = Database.GetAnimationPooled("ulak_arm_splashfx", false);

			State = ArmState.Dead;

			Position = position;
		}

		private void PlayAnimation(Animation2D next)
		{
			CurrentAnimation = next;
			CurrentAnimation.Play();
		}

		/// <summary>
		/// Faces the arm toward the local player. It sets State directly rather than through
		/// StartState, so elapsedState and the counters keep their old values.
		/// </summary>
		public void Spawn()
		{
			flip = false;

			if (Position.X < GlobalShare.LocalPlayer.PositionF.X)
			{
				flip = true;
			}

			State = ArmState.Spawning;

			PlayAnimation(_armRise);

			SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_EMERGE, Position, Utility.RandomBetween(0.65f, 0.8f), Utility.RandomBetween(0.1f, 0.2f), 400f);
		}

		/// <summary>
		/// Update turns Exiting into Dead once the exit animation finishes.
		/// </summary>
		public void Exit()
		{
			State = ArmState.Exiting;
			PlayAnimation(_armExit);
			SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_DESCEND, Position, Utility.RandomBetween(0.8f, 0.9f), Utility.RandomBetween(0.1f, 0.2f), 400f);
		}

		/// <summary>
		/// Removes the arm at once, with no exit animation; a splash effect that is already playing
		/// keeps updating.
		/// </summary>
		public void Kill()
		{
			State = ArmState.Dead;
		}

		/// <summary>
		/// Advances the beam by one step: it sweeps rayAngle, clips the ray against tiles, tests
		/// the player hit and spawns impact effects, and returns true once the blast time has run
		/// out.
		/// </summary>
		private bool UpdateLazer(float elapsed)
		{
			// Speed runs 0, 0.004, 0.008, 0.012, 0.016, 0.020 and then stops, because 0.016 is
			// still below 0.017.
			if (speed < 0.017f)
			{
				speed += 0.004f;
			}

			// Facing right, the angle falls toward -6.1 rad; facing left, it rises toward -3.32
			// rad, and it is clamped at that limit. Example: facing left it starts at -230°, about
			// -4.01 rad. The first four calls cover 0.04 rad, and the remaining 0.65 rad at 0.02
			// per call take about 33 more.
			if (flip)
			{
				const float min = -6.1f;
				if (rayAngle > min)
				{
					rayAngle -= speed;
					if (rayAngle <= min)
					{
						rayAngle = min;
					}
				}
			}
			else
			{
				const float max = -3.32f;
				if (rayAngle < max)
				{
					rayAngle += speed;
					if (rayAngle >= max)
					{
						rayAngle = max;
					}
				}
			}


			rayEnd = CastPoint + (Utility.RadiansToVector2(rayAngle) * 900);

			var tEnd = CastPoint + (900 * Utility.RadiansToVector2(rayAngle));
			var hitPoint = Point.Zero;
			// Casts a 900-unit ray from the hand. On a tile hit the beam is cut at the hit point;
			// otherwise it runs the full 900.
			var hit = GlobalShare.World.Raycast(new Point((int)CastPoint.X, (int)CastPoint.Y), new Point((int)tEnd.X, (int)tEnd.Y), ref hitPoint, 0, false, false, true, false, TileType.Normal);
			if (hit)
			{
				rayEnd = new Vector2(hitPoint.X, hitPoint.Y);
			}
			else
			{
				rayEnd = tEnd;
			}

			// Must come after rayEnd is set, so the collision quad matches the beam drawn this
			// frame.
			BeamHitcheck();

			//start make fx
			if (rayLastFXtime <= 0f)
			{
				// Impact effects play only while the ray hits a tile, at most once per 0.08 s (0.2
				// × 0.4). While nothing is hit the timer stays at or below zero, so effects start
				// on the first hit.
				if (hit)
				{
					GlobalShare.World.ParticleManager.AddDirtEffect(rayEnd);
					GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, rayEnd);
					GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, rayEnd);
					rayLastFXtime = 0.200f * 0.4f;
				}
			}
			else
			{
				rayLastFXtime -= elapsed;
			}

			//End charge up
			if (_blastTime <= 0f)
			{
				return true;
			}
			// The time is checked before it is reduced, so true comes one call after it runs out.
			// Example: 1.2 s with 0.5 s steps goes to 0.7, 0.2 and -0.3, and the fourth call
			// returns true.
			_blastTime -= elapsed;

			return false;
		}

		/// <summary>
		/// Builds a quad 4 units wide along the beam. If it overlaps the player's hit polygon, it
		/// deals 55 Cut damage at the player's position minus the minimum translation vector. It
		/// runs on every beam update, so a hit is sent on each call while the overlap lasts. The
		/// beam animations advance by ChasmGame.ElapsedTime, not by the elapsed value passed to
		/// Update.
		/// </summary>
		private void BeamHitcheck()
		{
			beamAnimation.Update(ChasmGame.ElapsedTime);
			beamMuzzleAnimation.Update(ChasmGame.ElapsedTime);

			var v = CastPoint - rayEnd;
			// The perpendicular is normalised and scaled to 2, so the corners sit 2 units either
			// side of the ray.
			var perp = new Vector2(-v.Y, v.X);
			perp.Normalize();

			const int LSize = 2;
			var scaled = perp * LSize;
			_beamPoly.Points[0] = CastPoint - scaled;
			_beamPoly.Points[1] = CastPoint + scaled;
			_beamPoly.Points[2] = rayEnd + scaled;
			_beamPoly.Points[3] = rayEnd - scaled;

			_beamPoly.Intialize();
			_beamPoly.IsColliding = false;
			var playerPoly = GlobalShare.LocalPlayer.HitPoly;
			var collide = Collisions.PolygonCollision(_beamPoly, playerPoly);
			if (collide.WillIntersect)
			{
				_beamPoly.IsColliding = true;
				var hitPos = GlobalShare.LocalPlayer.Position - collide.MinimumTranslationVector;
				GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, 55, hitPos.ToPoint());
			}
		}

		/// <summary>
		/// Plays the splash effect and spawns 50 enemy geyser particles in a 48-unit strip on the
		/// side the arm faces. Each is thrown outward at 18–40 units and upward at 30–50 units,
		/// with gravity 15 and ProjectileDamage2.
		/// </summary>
		private void MakeSplash()
		{
			_armSplashFX.Play();
			for (int i = 0; i < 50; i++)
			{
				var pPos = new Vector2(Position.X, Position.Y + 1);
				if (flip)
				{
					pPos.X = Utility.RandomBetween(Position.X, Position.X + 48);
				}
				else
				{
					pPos.X = Utility.RandomBetween(Position.X - 48, Position.X);
				}

				var xspeed = !flip ? Utility.RandomBetween(-40, -18) : Utility.RandomBetween(18, 40);
				var pVel = new Vector2(xspeed, Utility.RandomBetween(-50, -30));

				var p = GlobalShare.World.ProjectileManager.GetProjectile();
				var indx = Utility.RandomBetween(0, 3);
				p.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled(geyserParticles[indx], false), pPos, pVel);
				p.Damage = _ulak.SpawnData.ProjectileDamage2;
				p.DeathAnimationKey = string.Empty;
				p.Gravity = 15f;
				p.IgnoreCollisions = false;
				p.FadeTime = 1.5f;
			}
		}

		/// <summary>
		/// Sets State and resets the per-state timers. For Spawning, Idle and Exiting it only
		/// changes State, so Spawn and Exit are the calls that also play those animations.
		/// </summary>
		public void StartState(ArmState state)
		{
			State = state;
			elapsedState = 0f;
			actionCount = 0;
			nextAction = 0f;
			switch (state)
			{
				case ArmState.Spawning:
					break;
				case ArmState.Idle:
					break;
				case ArmState.Exiting:
					break;
				case ArmState.Splashing:
					PlayAnimation(_armSplash);
					break;
				case ArmState.Lazer:
					PlayAnimation(_armShootTell);
					speed = 0f;
					_blastTime = 1.2f;
					// The hand point comes from the beam loop animation, not the tell that is
					// playing, so the beam starts where the loop draws the hand.
					CastPoint = _armBeamLoop.GetReference(Position, "hand", flip);

					rayLastFXtime = 0f;
					// Start angles are 310° facing right and 230° facing left, both negated, which
					// puts each about 0.69 rad from its sweep limit.
					rayAngle = -Utility.ConvertDegreesToRadians((flip) ? 310 : 230);
					rayEnd = CastPoint + (Utility.RadiansToVector2(rayAngle) * 900);

					var hitPoint = Point.Zero;
					var hit = GlobalShare.World.Raycast(new Point((int)CastPoint.X, (int)CastPoint.Y), new Point((int)rayEnd.X, (int)rayEnd.Y), ref hitPoint, 0, false, false, true, false, TileType.Normal);
					if (hit)
					{
						rayEnd = new Vector2(hitPoint.X, hitPoint.Y);
					}
					break;
				case ArmState.Projectile1:
					PlayAnimation(_armShootTell);
					break;
				case ArmState.Projectile:
					// Fires all three shots at once from the idle animation's hand point. No
					// animation is started, so the arm keeps the one it has.
					CastPoint = _armIdle.GetReference(Position, "hand", flip);
					SoundHelper.PlayPositional(SoundNames.ULAK_BALLLIGHT_SPIT, Position, 1f, 0f, 400f);
					// i runs -1, 0, 1, so the shots get vertical speeds -2, 0 and 2 and a
					// horizontal speed of 13 toward the facing side. Only the first shot carries
					// the hit sound.
					var i = -1;
					for (var p = 0; p < 3; p++)
					{
						var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
						projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("ulak_arm_projectile", false), CastPoint, new Vector2(flip ? 13 : -13, i * 2));
						projectile.Damage = _ulak.SpawnData.ProjectileDamage1;
						projectile.KillOnCollision = true;
						if (p == 0)
						{
							projectile.DeathSound = new SoundDescription(SoundNames.ULAK_BALLLIGHT_HIT, 1f, 0f);
						}
						i++;
					}
					break;
				default:
					throw new ArgumentOutOfRangeException("state", state, null);
			}
		}

		/// <summary>
		/// The splash effect advances before the Dead check, so it keeps playing after a Splashing
		/// arm has turned Dead.
		/// </summary>
		public void Update(float elapsed)
		{
			if (_armSplashFX.IsPlaying)
			{
				_armSplashFX.Update(elapsed);
			}

			if (State == ArmState.Dead)
			{
				return;
			}

			if (CurrentAnimation != null)
			{
				CurrentAnimation.Update(elapsed);
			}

			switch (State)
			{
				case ArmState.Spawning:
					if (CurrentAnimation.IsFinished)
					{
						PlayAnimation(_armIdle);
						State = ArmState.Idle;
					}
					break;
				case ArmState.Idle:
					break;
				case ArmState.Exiting:
					if (CurrentAnimation.IsFinished)
					{
						State = ArmState.Dead;
					}
					break;
				case ArmState.Lazer:
					// Beam sequence: the tell plays, then the tell loop runs until 0.5 s have
					// passed since StartState (tell time included). The beam loop then runs
					// UpdateLazer until it returns true, and the recover animation is followed by
					// Exit.
					if (CurrentAnimation == _armShootTell)
					{
						if (CurrentAnimation.IsFinished)
						{
							PlayAnimation(_armShootTellLoop);
						}
					}
					else if (CurrentAnimation == _armShootTellLoop)
					{
						if (elapsedState > 0.5f)
						{
							SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_BEAM, Position, 1f, 0f, 400f);
							PlayAnimation(_armBeamLoop);
						}
					}
					else if (CurrentAnimation == _armBeamLoop)
					{
						var result = UpdateLazer(elapsed);
						if (result == true)
						{
							PlayAnimation(_armBeamRecover);
						}
					}
					else if (CurrentAnimation == _armBeamRecover && CurrentAnimation.IsFinished)
					{
						Exit();
					}
					break;
				case ArmState.Splashing:
					// IsNewFrame confines the splash to the one update that enters frame 8, so it
					// fires once per play.
					if (CurrentAnimation.IsNewFrame)
					{
						if (CurrentAnimation.CurrentFrame == 8)
						{
							MakeSplash();
							SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_SPLASH, Position);
						}
					}

					if (CurrentAnimation.IsFinished)
					{
						State = ArmState.Dead;
					}
					break;
				case ArmState.Projectile1:
					// Four-shot volley, with each cycle running tell, tell loop, shoot. In the
					// tell loop a shot fires after a delay chosen by actionCount (0.13, 0.15, 0.05
					// or 0.09 s), and once four shots are out the arm exits.
					if (CurrentAnimation == _armShootTell)
					{
						if (CurrentAnimation.IsFinished)
						{
							PlayAnimation(_armShootTellLoop);
						}
					}
					else if (CurrentAnimation == _armShootTellLoop)
					{
						nextAction += elapsed;
						float nextTime = 0f;
						switch (actionCount)
						{
							case 0:
								nextTime = 0.13f;
								break;
							case 1:
								nextTime = 0.15f;
								break;
							case 2:
								nextTime = 0.05f;
								break;
							case 3:
								nextTime = 0.09f;
								break;
						}
						if (nextAction >= nextTime)
						{
							PlayAnimation(_armShoot);
							SoundHelper.PlayPositional(SoundNames.ULAK_BALLLIGHT_SPIT, Position, 1f, 0f, 400f);
							var p = GlobalShare.World.ProjectileManager.GetProjectile();
							CastPoint = _armShoot.GetReference(Position, "hand", flip);
							// Vertical speed alternates: shots 0 and 2 get 3.2 and shots 1 and 3
							// get -2. The horizontal speed is 35 toward the facing side.
							p.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("ulak_arm_projectile", false), CastPoint, new Vector2(flip ? 35 : -35, actionCount % 2 == 1 ? -2f : 3.2f));
							p.KillOnCollision = true;
							p.Damage = _ulak.SpawnData.ProjectileDamage1;
							p.DeathSound = new SoundDescription(SoundNames.ULAK_BALLLIGHT_HIT, 1f, 0f);
							nextAction = 0;
							actionCount++;
						}
					}
					else if (CurrentAnimation == _armShoot)
					{
						if (CurrentAnimation.IsFinished)
						{
							if (actionCount < 4)
							{
								PlayAnimation(_armShootTell);
							}
							else
							{
								Exit();
							}
						}
					}
					break;
				case ArmState.Projectile:
					// Projectile fires everything in StartState, so this state only waits 2 s and
					// then exits.
					if (elapsedState >= 2f)
					{
						Exit();
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// The contact hit check runs in every live state, and it is always given _armIdle,
			// whatever animation is showing.
			_ulak.CheckAnimationPlayerHit(_armIdle, new Vector2(Position.X, Position.Y), 0f, flip);
			// Because this comes after the switch, the first Update after StartState still sees
			// elapsedState as 0.
			elapsedState += elapsed;
		}

		/// <summary>
		/// The splash effect draws before the Dead check and only while the boss is alive. The arm
		/// is drawn offset by the boss's SceneOffset, but the beam and the muzzle are not.
		/// </summary>
		public void Draw(SpriteBatch sb)
		{
			if (_ulak.IsAlive)
			{
				if (_armSplashFX.IsPlaying)
				{
					_armSplashFX.Draw(sb, Position, flip);
				}
			}

			if (State == ArmState.Dead)
			{
				return;
			}

			var drawPoint = Position.Add(_ulak.SceneOffset);
			CurrentAnimation.Draw(sb, new Vector2(drawPoint.X, drawPoint.Y), flip);

			if (_ulak.IsAlive)
			{
				if (State == ArmState.Lazer)
				{
					if (CurrentAnimation == _armBeamLoop)
					{
						var distance = Vector2.Distance(CastPoint, rayEnd);
						// Tiles the beam sprite along the ray, one frame height at a time,
						// starting one frame height from the hand. The loop draws at least once
						// and stops after the first tile at or past rayEnd. Example: a 100-unit
						// ray with 32-unit frames draws tiles at 32, 64, 96 and 128.
						float Dist = beamAnimation.Info.FrameSize.Y;
						var angle = Utility.AngleBetweenVectors(CastPoint, rayEnd);

						var Dir = rayEnd - CastPoint;
						Dir.Normalize();
						while (true)
						{
							var pos = CastPoint + (Dir * Dist);

							// The sprite is rotated a quarter turn beyond the ray angle.
							beamAnimation.Draw(sb, pos, false, angle + ((float)Math.PI / 2));

							if (Dist >= distance)
							{
								break;
							}
							Dist += beamAnimation.Info.FrameSize.Y;
						}

						beamMuzzleAnimation.Draw(sb, CastPoint, flip);

						if (GlobalShare.Debug)
						{
							_beamPoly.Draw(GlobalShare.WhitePixel, sb, Color.Blue);
						}
					}
				}
			}
		}
	}
}
