/*
 * Runs a ground enemy that patrols around its spawn point, seeks the player when it sees them or
 * is hurt, and attacks by leaping. UpdateState handles each state and, when it picks no state
 * itself, returns what base.UpdateState gives. EnterState picks the animation and timers for each
 * new state. The attack advances by which animation is playing: tell, looped tell, leap, then
 * recover. After recovering it flees, then Idle chooses again. During the leap it uses its own
 * growing gravity in place of the engine's until it starts to fall.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class StoneWorker : Enemy
	{
		protected Animation2D idleAnimation;

		protected Animation2D walkAnimation;

		protected Animation2D strafeAnimation;

		protected Animation2D attackTellAnimation;

		protected Animation2D attackTellLoopAnimation;

		protected Animation2D attackAnimation;

		protected Animation2D attackRecoverAnimation;

		/// <summary>
		/// Extra downward speed added during the leap; reset to 0 on each Attack entry.
		/// </summary>
		private float gravity;

		protected override SoundDescription DeathSound
		{
			get
			{
				// A new description is built on each read.
				return new SoundDescription(SoundNames.FLESH_SPAWN_DIE, 0.4f, 0.3f);
			}
		}

		public StoneWorker()
		{
			this.InitializeBody(10, 20);
			this.DefaultState = EnemyState.Patrol;
			this.IdleTimeMin = 1f;
			this.IdleTimeMax = 2f;
			// Patrol turns around 32 px either side of SpawnPosition.
			this.PatrolDistance = 32;
			this.SightRange = new Vector2(150f, 60f);
		}

		public override void Initialize(EnemyInfo info)
		{
			// Clears any IgnoreGravity left on by an unfinished leap before base.Initialize runs.
			this.IgnoreGravity = false;
			base.Initialize(info);
		}

		protected override void LoadAnimations()
		{
			this.idleAnimation = Database.GetAnimationPooled("stoneworker_idle");
			this.walkAnimation = Database.GetAnimationPooled("stoneworker_walk");
			this.strafeAnimation = Database.GetAnimationPooled("stoneworker_strafe");
			this.DeathAnimation = Database.GetAnimationPooled("stoneworker_death");
			this.attackAnimation = Database.GetAnimationPooled("stoneworker_attack");
			this.attackRecoverAnimation = Database.GetAnimationPooled("stoneworker_attack_recover");
			this.attackTellAnimation = Database.GetAnimationPooled("stoneworker_attack_tell");
			this.attackTellLoopAnimation = Database.GetAnimationPooled("stoneworker_attack_tell_loop");
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (this.State)
			{
			case EnemyState.Idle:
				// After patrolling, idle is a pause at the end of a patrol leg. A player in range
				// or who has hurt it triggers attack or seek; otherwise, once IdleTimeNext passes,
				// it turns and walks the other way.
				if (this.LastState == EnemyState.Patrol)
				{
					if (base.IsPlayerInRangeNew || this.HasPlayerDamaged)
					{
						if (this.CanAttack)
						{
							return EnemyState.Attack;
						}
						return EnemyState.Seek;
					}
					if (this.ElapsedStateTime >= this.IdleTimeNext)
					{
						this.Facing = (this.Facing == Direction.Left) ? Direction.Right : Direction.Left;
						return EnemyState.Patrol;
					}
				}
				else
				{
					// From any other state, idle re-evaluates every frame. If the player is out of
					// range it patrols; if an attack is ready it attacks. A player within 40 px
					// with clear ground on the far side makes it flee. Otherwise it seeks if
					// CanAttackNew or the player is over 64 px away, and else keeps standing.
					if (!this.IsPlayerInRangeNew)
					{
						return EnemyState.Patrol;
					}
					if (this.CanAttack)
					{
						return EnemyState.Attack;
					}
					if (this.DistanceToPlayerXY.X < 40f)
					{
						if (!this.CheckForWallInPath((this.PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
						{
							if (!this.IsBlockFalloff((this.PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
							{
								return EnemyState.Flee;
							}
						}
					}
					if (this.CanAttackNew || this.DistanceToPlayerXY.X > 64f)
					{
						return EnemyState.Seek;
					}
				}
				break;
			case EnemyState.Patrol:
				if (base.IsPlayerInRangeNew || this.HasPlayerDamaged)
				{
					return EnemyState.Seek;
				}
				Vector2 v = default(Vector2);
				// The patrol end point is PatrolDistance from SpawnPosition in the facing
				// direction. Example: spawn X 200, distance 32, facing Right stops at X >= 232;
				// Idle then flips it to Left and it walks to X <= 168.
				Vector2 vector = new Vector2((this.Facing == Direction.Right) ? (this.SpawnPosition.X + (float)this.PatrolDistance) : (this.SpawnPosition.X - (float)this.PatrolDistance), this.Position.Y);
				if (this.Facing == Direction.Right)
				{
					// A PatrolDistance of 0 or less turns off the distance limit, leaving walls,
					// the map edge and drops as the only stops.
					if ((this.PatrolDistance > 0 && this.Position.X >= vector.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
					{
						return EnemyState.Idle;
					}
					v.X = 1f;
				}
				else
				{
					if ((this.PatrolDistance > 0 && this.Position.X <= vector.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
					{
						return EnemyState.Idle;
					}
					v.X = -1f;
				}
				// Patrols at 80% of Speed.
				this.Velocity.X = v.X * (this.Speed * 0.8f);
				break;
			case EnemyState.Flee:
				this.FacePlayer();
				if (this.CanAttack)
				{
					return EnemyState.Attack;
				}
				// Flee ends early if a drop or wall lies behind. Otherwise it backs away from the
				// player at Speed, still facing them, for up to 1 second.
				if (this.IsBlockFalloff((this.Facing == Direction.Left) ? Direction.Right : Direction.Left) || this.CheckForWallInPath((this.PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
				{
					return EnemyState.Idle;
				}
				if (this.ElapsedStateTime < 1f)
				{
					this.Velocity.X = ((this.PlayerSide == Side.Left) ? this.Speed : (-this.Speed));
				}
				else
				{
					return EnemyState.Idle;
				}
				break;
			case EnemyState.Seek:
				if (!this.IsPlayerInRangeNew && !this.HasPlayerDamaged)
				{
					return EnemyState.Patrol;
				}
				this.FacePlayer();
				// Beyond 60 px it walks toward the player at 1.2 times Speed. If a wall or drop
				// blocks the way it attacks from where it stands, and within 60 px it attacks.
				if ((double)this.DistanceToPlayerXY.X > 60.0)
				{
					if (this.IsWallInPath || this.IsNextBlockFalloff)
					{
						return EnemyState.Attack;
					}
					this.Velocity.X = ((GlobalShare.LocalPlayer.Position.X < this.Position.X) ? (-this.Speed * 1.2f) : (this.Speed * 1.2f));
					break;
				}
				return EnemyState.Attack;
			case EnemyState.Attack:
				if (this.CurrentAnimation == this.attackTellAnimation && this.CurrentAnimation.IsFinished)
				{
					this.PlayAnimation(this.attackTellLoopAnimation, null, false);
				}
				else if (this.CurrentAnimation == this.attackTellLoopAnimation)
				{
					float num = 0.4f;
					// ElapsedStateTime counts from entering Attack, so the first tell animation's
					// length is included in the 0.4 s.
					if ((double)this.ElapsedStateTime > (double)num)
					{
						SoundHelper.PlayPositional(SoundNames.FLESH_SLASHER_ATTACK, this.Position, 0.8f, Utility.RandomBetween(0.1f, 0.2f), 400f);
						SoundHelper.PlayPositional(SoundNames.SLIDE_02, this.Position, 0.2f, 0.2f, 400f);
						GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.GroundPosition);
						this.PlayAnimation(this.attackAnimation, null, false);
						// The leap velocity is a fixed vector from 13 degrees scaled by 4.2, with
						// X mirrored when the player is to the right. LastVelocity is set too,
						// because the leap branch reloads Velocity from it every frame.
						float radians = MathHelper.ToRadians(13f);
						this.LastVelocity = -Utility.RadiansToVector2(radians) * 4.2f;
						this.Velocity = -Utility.RadiansToVector2(radians) * 4.2f;
						if (this.PlayerDirection == Direction.Right)
						{
							this.LastVelocity.X = -this.LastVelocity.X;
							this.Velocity.X = -this.Velocity.X;
						}
					}
				}
				else if (this.CurrentAnimation == this.attackAnimation)
				{
					// Restores the previous frame's velocity so the leap keeps its momentum. While
					// custom gravity is active, that gravity is added, then eased toward 15 in
					// steps of 0.02.
					this.Velocity = this.LastVelocity;
					if (this.IgnoreGravity)
					{
						this.Velocity.Y = this.Velocity.Y + this.gravity;
						this.gravity = Utility.HeadToFloat(this.gravity, 15f, 0.02f);
					}
					// Horizontal motion stops when the next block is a falloff.
					if (this.IsNextBlockFalloff)
					{
						this.Velocity.X = 0f;
					}
					// Once vertical speed turns positive, custom gravity is switched off and
					// engine gravity resumes, with Y velocity zeroed for that frame.
					if ((double)this.Velocity.Y > 0.0)
					{
						this.IgnoreGravity = false;
						this.Velocity.Y = 0f;
					}
					// Recovery starts only when it has landed and the leap animation has finished.
					if (this.IsOnGround && this.CurrentAnimation.IsFinished)
					{
						GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.GroundPosition);
						this.PlayAnimation(this.attackRecoverAnimation, null, false);
					}
				}
				else if (this.CurrentAnimation == this.attackRecoverAnimation && this.CurrentAnimation.IsFinished)
				{
					// After the recover animation, it always moves to Flee.
					return EnemyState.Flee;
				}
				break;
			default:
				return base.UpdateState(elapsed);
			}
			// Frames that pick no state here still run base.UpdateState, and its result is the
			// state returned.
			return base.UpdateState(elapsed);
		}

		protected override void EnterState()
		{
			// base.EnterState runs first, so the animation and timer choices below override it.
			base.EnterState();
			EnemyState state = this.State;
			switch (state)
			{
			case EnemyState.Idle:
				this.PlayAnimation(this.idleAnimation, null, false);
				// The idle wait uses AttackCooldownMax, not IdleTimeMin or IdleTimeMax.
				this.IdleTimeNext = this.AttackCooldownMax;
				return;
			case EnemyState.Patrol:
				this.PlayAnimation(this.walkAnimation, null, false);
				return;
			case EnemyState.Flee:
				this.PlayAnimation(this.strafeAnimation, null, false);
				return;
			case EnemyState.Seek:
				this.PlayAnimation(this.walkAnimation, null, false);
				this.AlertTime = 5f;
				return;
			case EnemyState.Attack:
				this.FacePlayer();
				this.AlertTime = 5f;
				this.PlayAnimation(this.attackTellAnimation, null, false);
				// Engine gravity is off for the leap, and the custom gravity restarts at 0.
				this.IgnoreGravity = true;
				this.gravity = 0f;
				break;
			default:
				return;
			}
		}
	}
}
