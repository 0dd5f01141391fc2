/*
 * A boss pattern that lifts the statue to the ceiling. Enter puts the statue in Idle, snapshots
 * the player, shakes the camera and sends the statue to the room's horizontal centre at its
 * original height. Phase1 waits until the statue is idle and 1.5 s have passed. Phase2 then sends
 * it up to the room's top edge at the pattern's X. Once the statue is idle again, entering Phase3
 * sets the flag that UpdatePattern reports.
 */
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Gameplay
{
	class StatueCeilingStomp : BossPattern
	{
		private BossStatue statue;

		public StatueCeilingStomp(BossStatue boss) : base(boss)
		{
			statue = boss;
		}
		#region Initialization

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

		#endregion

		private bool warning;
		bool PatternFinished;
		Vector2 playerPosition;
		/// <summary>
		/// Only reports the flag set when Phase3 is entered; all movement is driven from
		/// UpdatePhase and EnterPhase.
		/// </summary>
		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					if (statue.State == EnemyState.Idle && ElapsedPhaseTime > 1.5f)
						return PatternPhase.Phase2;
					break;

				case PatternPhase.Phase2:   // head up
					if (statue.State == EnemyState.Idle && statue.State == EnemyState.Idle)
						return PatternPhase.Phase3;
					break;

				case PatternPhase.Phase3:
				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
			return base.UpdatePhase(elapsed);
		}

		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
				case PatternPhase.Phase4:
					break;

				case PatternPhase.Phase2:   // head up
					// The target keeps the current X and uses the room's top edge as Y.
					int roofTop = Boss.RoomBounds.Top;
					var overY = new Vector2(Position.X, roofTop);
					statue.GotoPosition(overY, 1f, 3f, 0.06f, 5f);
					break;

				case PatternPhase.Phase3:
					PatternFinished = true;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override void Enter()
		{
			statue.ChangeState(EnemyState.Idle);
			PatternFinished = false;
			playerPosition = GlobalShare.LocalPlayer.Position;

			// Width / 2 is integer division, e.g. X 100 and Width 301 give a centre of 250.
			var overcentre = new Vector2(Boss.RoomBounds.X + Boss.RoomBounds.Width / 2, statue.OriginalY);
			GlobalShare.Camera.CameraShake(3.0f);
			statue.GotoPosition(overcentre, 0.5f, 4f, 0.06f, 5f);

			IntializePhase1();
		}

		public override void Exit()
		{
			statue.ChangeState(EnemyState.Idle);
		}

		public override void Draw(SpriteBatch sb)
		{
			base.Draw(sb);

			if (warning)
				sb.DrawString(GlobalShare.Font_Large_Bold, "!", this.Position + new Vector2(-3, -44), Color.Red, 0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
		}
	}
}
