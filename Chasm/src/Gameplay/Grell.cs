/*
 * A floating enemy that attacks in bursts of three aimed lightning projectiles. In Seek it keeps a
 * random target point near the player until the player moves away from it or it is reached, and
 * switches to Attack once CanAttack holds. Attack alternates a tell with the attack animation,
 * whose action frame calls Fire. Fire counts shots and zeroes ElapsedStateTime, and after the
 * third shot the enemy idles with an extra StayIdled pause. UpdateState lets the base class run
 * first and returns its result unless a case here picks another state.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	using welsalor.common;
	/// <summary>
	/// Magma enemy. Projectile attack.
	/// </summary>
	
	[welsalor.common.Debug.Category("Magma")]
	public class Grell: FloatyEnemy
	{
		Animation2D _idleAnimation,
					_attackTellAnimation,
					_attackAnimation;
		
		/// <summary>
		/// Shots fired in the current Attack; reset on entering Attack and read by UpdateState to
		/// end the burst.
		/// </summary>
		int shotCounter;

		/// <summary>
		/// Default construtor
		/// </summary>
		public Grell()
		{
			InitializeBody(12, 12);
			
			DefaultState = EnemyState.Idle;
		}

		#region Write Methods

		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.GRELL_DIE, 0.3f, 0f); }
		}


		#endregion

		#region Enemy Methods

		protected override void LoadAnimations()
		{
			_idleAnimation = Database.GetAnimationPooled("grell_idle");
			//Trail
			_idleAnimation.AnimationEffect = AnimationEffect.Trail;
			_idleAnimation.TrailConfig = new TrailConfig{ElapsedTime = 0f, FadeTime=0.1f, SpawnRate = 0.03f };

			_attackTellAnimation = Database.GetAnimationPooled("grell_attack_tell");
			_attackAnimation = Database.GetAnimationPooled("grell_attack");
			_attackAnimation.ActionFrame += Fire;
			DeathAnimation = Database.GetAnimationPooled("grell_die");
			
			base.LoadAnimations();
		}

		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);
			ChangeState(EnemyState.Idle);
			ChangeSpeed = 0.01f;
			UseChangeSpeed = true;
			// Starts hovering 40 units off the floor found from its placed position.
			PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 40);
		}

		protected override void EnterState()
		{
			base.EnterState();
			
			switch (State)
			{
					case EnemyState.Idle:
						if (LastState == EnemyState.Attack)
						{
							// Coming out of an attack, the enemy stays idle an extra 0.5 s via
							// StayIdled.
							StayIdled = 0.5f;
						}
						
						PlayAnimation(_idleAnimation);

						_hoverOffset = 0;
						_rotattime = 0f;

						return;
					case EnemyState.Seek:
						CurrentSpeed = Utility.RandomBetween(0.7f, 0.9f);
						// Seek target: X within ±16 of the player, and Y from 32 below to 20 above
						// the player's Y value.
						TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16, (int)GlobalShare.LocalPlayer.Position.X + 16),
							Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32, (int)GlobalShare.LocalPlayer.Position.Y + 20));

						break;
					case EnemyState.Attack:
						SoundHelper.PlayPositional(SoundNames.GRELL_PROJECTILE_CHARGE, Position, 0.4f, 0f, 400f);
						FacePlayer();
						PlayAnimation(_attackTellAnimation);

						shotCounter = 0;

						break;
					case EnemyState.Dead:
						PlayAnimation(DeathAnimation);
						break;
			}
		}

		public void Fire()
		{
			SoundHelper.PlayPositional(SoundNames.GRELL_PROJECTILE_FIRE, Position, 0.7f, 0f, 400f);
			FacePlayer();

			var temp = GlobalShare.World.ProjectileManager.GetProjectile();

			Vector2 anchor = CurrentAnimation.GetReference(Position, "Fire", Facing == Direction.Right);
			// Aims 16 units above the player's position. The zero check skips normalizing when
			// anchor and target coincide, since normalizing a zero vector gives a non-finite
			// direction.
			Vector2 targetPos = new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y - 16);

			var temp1 = targetPos - anchor;
			if (temp1 != Vector2.Zero)
			{
				temp1.Normalize();
			}

			temp.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("grell_projectile"),
			                  temp1, anchor,
			                  SpawnData.ProjectileDamage1, false, 30f, null, 2f);

			temp.DmgType = DamageType.Lightning;
			temp.ProjectileType = ProjectileType.None;
			temp.DisposeAnimation = true;
			temp.FadeTime = 3f;
			temp.IgnorePlatforms = true;
			temp.Scale = 1f;
			temp.KillOnCollision = true;

			shotCounter++;
			
			// Zeroing state time makes the next tell's wait in UpdateState count from this shot.
			ElapsedStateTime = 0f;
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			EnemyState base_ = base.UpdateState(elapsed);
			
			switch (State)
			{
					case EnemyState.Seek:
						if (CanAttack)
						{
							return EnemyState.Attack;
						}
						else if (DistanceToPlayer < SightDistance * 2)
						{
							// The target is re-picked (±24 in X, -40..+20 in Y around the player)
							// when it lies over 48 units from the player or the enemy is within 4
							// units of it. Beyond twice the sight distance, the enemy gives up and
							// idles.
							if ((Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48) ||
							    (Vector2.Distance(TargetPosition, Position) < 4))
							{
								TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24, (int)GlobalShare.LocalPlayer.Position.X + 24),
								                              Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40, (int)GlobalShare.LocalPlayer.Position.Y + 20));
							}
						}
						else
						{
							return EnemyState.Idle;
						}



						break;
					case EnemyState.Attack:

						if (CurrentAnimation == _attackTellAnimation)
						{
							// The first tell waits 0.9 s and later ones 0.5 s. After shots 1 and
							// 2, shotCounter is 1 and 2 and the tell restarts; after shot 3 it is
							// 3, which is over 2, so the burst ends.
							if (ElapsedStateTime > (shotCounter == 0 ? 0.9f : 0.5f))
							{
								PlayAnimation(_attackAnimation);
							}
						}
						//End Attack
						else if (CurrentAnimation == _attackAnimation && CurrentAnimation.IsFinished)
						{
							if (shotCounter > 2)
							{
								return EnemyState.Idle;
							}
							
							ElapsedStateTime = 0f;
							PlayAnimation(_attackTellAnimation);
						}
						break;

			}
			return base_;
		}

		public override void PickNewAttackPosition()
		{
			LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
			// Attack position: X within ±30 of the player and Y from 80 below to 10 above, so the
			// range reaches much further in negative Y. The player's position is also stored in
			// LastPlayerPos.
			TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30, (int)GlobalShare.LocalPlayer.Position.X + 30),
				                              Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80, (int)GlobalShare.LocalPlayer.Position.Y + 10));
		}
		#endregion

		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
		}
	}
}
