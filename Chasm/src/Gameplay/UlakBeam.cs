/*
 * Boss pattern for the sweeping beam attack. Enter spawns one arm chosen by a random roll.
 * UpdatePhase moves to Phase2 once that arm is Idle, and EnterPhase then starts its Lazer state.
 * The pattern is finished as soon as the arm has exited and turned Dead, which UpdatePattern
 * reports, and Exit returns a living boss to Idle.
 */
using System;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;


namespace Chasm.Gameplay
{
	public class UlakBeam : BossPattern
	{
		#region Propreties
		private Ulak ulak;
		private UlakArm chosenArm;
		private bool PatternFinished = false;

		#endregion

		public UlakBeam(Ulak boss) : base(boss)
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
				case PatternPhase.Phase1:
					if (chosenArm.State == UlakArm.ArmState.Idle)
					{
						return PatternPhase.Phase2;
					}
					break;
				case PatternPhase.Phase2:
					// The arm's Lazer sequence ends with its own Exit, so Dead here means the
					// beam, recover and exit animations have all finished. Unlike the projectile
					// pattern, there is no pause afterwards.
					if (chosenArm.State == UlakArm.ArmState.Dead)
					{
						PatternFinished = true;
					}
					break;
				case PatternPhase.Phase3:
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
					chosenArm.StartState(UlakArm.ArmState.Lazer);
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

			// Only the chosen arm is spawned; this pattern never touches the other one.
			chosenArm.Spawn();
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
