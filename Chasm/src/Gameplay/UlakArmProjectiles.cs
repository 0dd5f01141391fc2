/*
 * Boss pattern in which Ulak's arms fire projectiles. Enter picks an arm and spawns it alone when
 * the boss is in Phase1, or spawns both arms otherwise. UpdatePhase waits for the spawned arms to
 * idle, and EnterPhase then starts the four-shot volley on the single arm or the three-shot spread
 * on both. The pattern then waits for both arms to be Dead plus 1.5 s. UpdatePattern reports the
 * finished flag, and Exit returns a living boss to Idle.
 */
using System;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
	public class UlakArmProjectiles : BossPattern
	{
		#region Propreties
		private Ulak ulak;
		/// <summary>
		/// Chosen on every Enter, but used only when the boss is in Phase1.
		/// </summary>
		private UlakArm chosenArm;
		private bool PatternFinished = false;

		#endregion

		public UlakArmProjectiles(Ulak boss) : base(boss)
		{
			ulak = boss;
		}

		public override void LoadAnimation()
		{
			base.LoadAnimation();
		}

		public override void Initialize()
		{
		}

		public override bool PatternReady()
		{
			return true;
		}

		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1: //wait for arms to be out
					if (ulak.Phase == PatternPhase.Phase1)
					{
						if (chosenArm.State == UlakArm.ArmState.Idle)
						{
							return PatternPhase.Phase2;
						}
					}
					else
					{
						if (ulak.LeftArm.State == UlakArm.ArmState.Idle && ulak.RightArm.State == UlakArm.ArmState.Idle)
						{
							return PatternPhase.Phase2;
						}
					}
					break;
				case PatternPhase.Phase2: //wait for projectiles to finish
					// Both arms must be Dead even in single-arm mode, so the arm that was not
					// spawned has to still be in the Dead state that Intialize gives it.
					if (ulak.LeftArm.State == UlakArm.ArmState.Dead && ulak.RightArm.State == UlakArm.ArmState.Dead)
					{
						return PatternPhase.Phase3;
					}
					break;
				case PatternPhase.Phase3:
					// A 1.5 s pause after the arms are gone, before UpdatePattern reports the
					// pattern as finished.
					if (ElapsedPhaseTime > 1.5f)
					{
						PatternFinished = true;
					}
					break;
				case PatternPhase.Phase4:
					return base.UpdatePhase(elapsed);
				default:
					throw new ArgumentOutOfRangeException();
			}
			return base.UpdatePhase(elapsed);
		}

		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase2:
					if (ulak.Phase == PatternPhase.Phase1)
					{
						chosenArm.StartState(UlakArm.ArmState.Projectile1);
					}
					else
					{
						ulak.LeftArm.StartState(UlakArm.ArmState.Projectile);
						ulak.RightArm.StartState(UlakArm.ArmState.Projectile);
					}
					break;
				case PatternPhase.Phase1:
					break;
				case PatternPhase.Phase3:
					break;
				case PatternPhase.Phase4:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

		}

		/// <summary>
		/// The ulak.Phase test here has to agree with the tests in UpdatePhase and EnterPhase,
		/// because all three choose between one arm and two.
		/// </summary>
		public override void Enter()
		{
			//choose arm
			if (Utility.RandomBetween(0, 2) == 0)
			{
				chosenArm = ulak.LeftArm;
			}
			else
			{
				chosenArm = ulak.RightArm;
			}

			//spawn arms
			if (ulak.Phase == PatternPhase.Phase1)
			{
				chosenArm.Spawn();
			}
			else
			{
				ulak.LeftArm.Spawn();
				ulak.RightArm.Spawn();
			}

			PatternFinished = false;
			IntializePhase1();
		}

		public override void Exit()
		{
			if (ulak.IsAlive)
			{
				ulak.ChangeState(EnemyState.Idle);
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
				case PatternPhase.Phase2:
				case PatternPhase.Phase3:
				case PatternPhase.Phase4:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			base.Draw(sb);
		}
	}
}
