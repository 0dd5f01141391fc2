/*
 * Defines an undead archer that fights on the player's side, built on the strafing behaviour of
 * StrafingAllie. EnterState chooses the animation for each state and UpdateState drives idle,
 * spawning, patrol, attack and flee. Unhandled states and the strafe logic fall through to the
 * base class. An attack plays a tell, a shot and a recovery animation. The shot's action frame
 * calls Fire, which launches an arrow projectile. When spawned as a minion, Draw reveals the
 * sprite row by row, so the archer seems to rise out of the ground before it turns idle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	[SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
	public class AlliedArcher : StrafingAllie
	{
		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.UNDEAD_ARMY_DIE, 0.6f,0f); }
		}
		public AlliedArcher(Type spawnDataType)
			: base(spawnDataType)
		{
			// The archer patrols by default. The pivot sits 96 px from its target, and a pivot
			// counts as valid only when it lies strictly between 64 and 128 px from the target
			// horizontally. The pivot distance therefore starts inside that window.
			InitializeBody(12, 28);

			DefaultState = EnemyState.Patrol;
			PatrolDistance = 32;
			pivotDistance = 4 * 24; // 4 tiles
			MinStrafeDistance = 64;
			MaxStrafeDistance = 128;
		}

		protected Animation2D AttackAnimation;
		protected Animation2D AttackTellAnimation;
		protected Animation2D AttackRecoverAnimation;
		protected Animation2D ArrowAnimation;

		protected Animation2D IdleAnimation;
		protected Animation2D WalkAnimation;
		protected Animation2D StrafeAnimation;

		protected override void LoadAnimations()
		{
			IdleAnimation = Database.GetAnimationPooled("undeadarcher_idle");
			DeathAnimation = Database.GetAnimationPooled("undeadarcher_die");
			AttackAnimation = Database.GetAnimationPooled("undeadarcher_attack");
			AttackTellAnimation = Database.GetAnimationPooled("undeadarcher_attack_tell");
			AttackRecoverAnimation = Database.GetAnimationPooled("undeadarcher_attack_recover");
			StrafeAnimation = Database.GetAnimationPooled("undeadarcher_strafe");
			WalkAnimation = Database.GetAnimationPooled("undeadarcher_walk");
			ArrowAnimation = Database.GetAnimationPooled("undeadarcher_arrow");

			// Fire runs on the attack animation's action frame, so the arrow leaves on that frame
			// and not when the attack state begins.
			AttackAnimation.ActionFrame += Fire;
			
			minionMode = false;

			_idleSrcRect = IdleAnimation.SourceRect;
		}

		private bool minionMode;
		private Rectangle _idleSrcRect;
		protected override void EnterState()
		{
			base.EnterState();
			switch (State)
			{
				case EnemyState.Idle:
					_growMode = false;
					PlayAnimation(IdleAnimation);
					IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);

					break;
				case EnemyState.Patrol:
					PlayAnimation(WalkAnimation);
					break;
				case EnemyState.Strafing:
					PlayAnimation(StrafeAnimation);
					break;
				case EnemyState.Spawning:

					PlayAnimation(IdleAnimation);
					// Minion mode lasts for the rest of this instance's life and gives it the
					// fixed 4-second attack cooldown. Growth restarts from zero height, so Draw
					// first shows nothing.
					minionMode = true;
					_growMode = true;
					_currentGrowHeight = 0;
					FaceTarget();
					break;
				case EnemyState.Flee:
					PlayAnimation(StrafeAnimation);
					break;
				case EnemyState.Attack:
					FaceTarget();
					float dist = Vector2.Distance(TargetPosition, Position);
					int safeDist = (int) MathHelper.Clamp(dist, 20, 96);
					_targetPosition = new Vector2(Position.X + (TargetPosition.X < Position.X ? -safeDist : safeDist), TargetPosition.Y);
					PlayAnimation(AttackTellAnimation);
					break;
			}
			base.EnterState();
		}

		protected override void ExitState()
		{
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:

					// If a target is in range, the archer strafes; otherwise it patrols again
					// after one second of idling.
					if (IsTargetInRangeNew)
						return EnemyState.Strafing;

					if (ElapsedStateTime > 1)
					{
						Facing = (Direction)(Facing == Direction.Left ? 0 : 1);
						return EnemyState.Patrol;
					}
					
					break;
				case EnemyState.Spawning:
					// The grow height eases toward the full idle frame height. Dust effects spawn
					// at a random offset between -12 and 8 px along the ground only while the
					// height is still changing, and the switch to Idle ends grow mode.
					var growAmt = Utility.HeadToFloat(_currentGrowHeight, _idleSrcRect.Height, 0.3f);
					if (growAmt != _currentGrowHeight)
					{
						GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide,
							new Vector2(Position.X + Utility.RandomBetween(-12, 8), GroundPosition.Y));
					}

					_currentGrowHeight = growAmt;

					if (_currentGrowHeight >= _idleSrcRect.Height)
						return EnemyState.Idle;

					break;
				case EnemyState.Patrol:
					if (IsTargetInRangeNew)
						return EnemyState.Strafing;

					Vector2 di = new Vector2();

					// The patrol limit is measured from the local player's X and not from the
					// archer's own spawn point. Facing right with PatrolDistance 32 and the player
					// at X 500, the archer walks until X passes 532. A wall, map edge or drop
					// ahead sends it to Idle first, and a PatrolDistance of zero or less removes
					// the limit.
					var edge = new Vector2(Facing == Direction.Right
							? GlobalShare.LocalPlayer.PositionF.X + PatrolDistance
							: GlobalShare.LocalPlayer.PositionF.X - PatrolDistance, Position.Y);

					if (Facing == Direction.Right)
					{
						// We can patrol until -1 to simply get to the path next to us
						if((PatrolDistance <= 0 || Position.X < edge.X) && !IsWallInPath && !IsOnEdgeOfMap && !IsNextBlockFalloff)
							di.X = 1;
						else
							return EnemyState.Idle;
					}
					else if (Facing == Direction.Left)
					{

						// We can patrol until -1 to simply get to the path next to us
						if ((PatrolDistance <= 0 || Position.X > edge.X) && !IsWallInPath && !IsOnEdgeOfMap && !IsNextBlockFalloff)
							di.X = -1;
						else
							return EnemyState.Idle;
					}

					Velocity.X = di.X*Speed;

					break;
				case EnemyState.Attack:

					if (CurrentAnimation == AttackTellAnimation)
					{

						// IsNewFrame makes the draw sound play once on frame 5, not on every tick
						// that frame stays shown.
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 5)
						{
							SoundHelper.PlayPositional(SoundNames.UNDEAD_ARCHER_DRAW, Position, 0.8f, 0.1f, 400);
						}
						// Resetting ElapsedStateTime here means the 0.35 s check below counts from
						// the start of the shot, not from entering the attack state.
						if (ElapsedStateTime > 0.7f)
						{
							ElapsedStateTime = 0;
							PlayAnimation(AttackAnimation);
						}
					}
					// Idle for a  bit
					else if (CurrentAnimation == AttackAnimation)
					{

						if (ElapsedStateTime > 0.35f)
						{
							PlayAnimation(AttackRecoverAnimation);

						}

					}

					// Only a finished recovery ends the attack: the cooldown is set and the archer
					// goes back to strafing.
					if (CurrentAnimation == AttackRecoverAnimation && CurrentAnimation.IsFinished)
					{
						AttackCooldown = minionMode ? 4 : AttackCooldownMax;
						ChangeState(EnemyState.Strafing);
					}


					break;
				case EnemyState.Flee:

					// Flee moves away from the target, so the drop is checked on the side opposite
					// the facing. The archer stops if the ground behind it falls away, and strafes
					// again after one second.
					if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left))
						return EnemyState.Idle;

					if (ElapsedStateTime < 1)
					{
						Velocity.X = TargetSide == Side.Left ? Speed : -Speed;
					}
					else
					{
						return EnemyState.Strafing;
					}

					break;

			}

			return base.UpdateState(elapsed);
		}

		/// <summary>
		/// The arrow starts at a facing-dependent offset from the archer's hand. Its aim point is
		/// 200 px ahead horizontally, lifted to 20 px above the target's Y. Any facing other than
		/// left or right throws.
		/// </summary>
		public void Fire()
		{
			SoundHelper.PlayPositional(SoundNames.UNDEAD_ARCHER_ARROW, Position, 0.8f, 0.1f, 400);
			Vector2 dir = new Vector2();
			Vector2 pos = new Vector2();

			switch (Facing)
			{
				case Direction.Right:
					pos = new Vector2(Position.X + 11, Position.Y - 6);
					dir = new Vector2(Position.X + 200, Position.Y - 20);
					break;
				case Direction.Left:
					pos = new Vector2(Position.X - 12, Position.Y - 5);
					dir = new Vector2(Position.X - 200, Position.Y - 20);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Aim slightly up
			dir.Y = TargetPosition.Y - 20;


			// Damage is the Attack1 hitbox's MAT value times Scaling, truncated to an int: a MAT
			// of 10 at scaling 1.5 gives 15.
			var proj = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Player,
				Database.GetAnimationPooled("undeadarcher_arrow"), dir, pos,
				(int)( Scaling * HitInfo[HitboxType.Attack1].MAT), 60, 3,
				false,null, Rotation,true);

			// Each shot gets its own pooled arrow animation, which the projectile disposes of
			// itself. A bounce count of zero makes the arrow stop at its first hit.
			proj.DisposeAnimation = true;
			proj.MaxBounceCount = 0;

		}

		private float _currentGrowHeight;
		private Vector2 _targetPosition;
		private bool _growMode;

		public override void Draw(SpriteBatch spriteBatch)
		{

			if (_growMode)
			{
				FlashEffectStart(spriteBatch);
				// The source rectangle keeps only the top _currentGrowHeight rows of the current
				// frame. Its X is moved to the current frame's column of the sheet.
				var src = new Rectangle(_idleSrcRect.X, _idleSrcRect.Y, _idleSrcRect.Width, (int) _currentGrowHeight);
				src.X += CurrentAnimation.CurrentFrame*CurrentAnimation.Info.FrameSize.X;
				// With the origin Y at 0 and the draw point _currentGrowHeight above the ground,
				// the visible slice always rests on the ground and grows upward. The sprite is
				// mirrored when facing right.
				CurrentAnimation.Draw(spriteBatch, 
					new Vector2(GroundPosition.X, GroundPosition.Y - _currentGrowHeight), 
					src,
					new Vector2(CurrentAnimation.Info.Origin.X,0),
					0,
					Color.White,
					1,
					Facing == Direction.Right  ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
				FlashEffectEnd(spriteBatch);
				return;
			}
			base.Draw(spriteBatch);

		}
	}
}
