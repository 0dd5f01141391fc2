/*
 * A boss pattern that stomps where the player stood when the pattern began. Enter snapshots the
 * player's position. Phase1 moves the statue over that X at its original height. Once the statue
 * is idle, Phase2 pauses 0.1 s. Phase3 then sends the statue down to the room's bottom edge at the
 * same X. The first frame the statue is no longer in Seek triggers the landing effects once. When
 * the statue is idle again, entering Phase4 sets the finished flag.
 */
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Gameplay
{
    class StatueStomp : BossPattern
    {
		private BossStatue statue;

		public StatueStomp(BossStatue boss) : base(boss)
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

        private bool hitGround;
		private bool warning;
		bool PatternFinished;
		/// <summary>
		/// Captured only in Enter, so the slam targets the old position even if the player moves
		/// away.
		/// </summary>
		Vector2 playerPosition;
		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					if (statue.State == EnemyState.Idle && statue.State == EnemyState.Idle)
						return PatternPhase.Phase2;
					break;

				case PatternPhase.Phase2:
					if (ElapsedPhaseTime > 0.1f)
						return PatternPhase.Phase3;
					break;

				case PatternPhase.Phase3:	// slam downwards
					// Leaving Seek is taken as landing; hitGround makes the shake, sound and dust
					// fire once per slam.
					if (!hitGround && statue.State != EnemyState.Seek)
					{
						hitGround = true;
						GlobalShare.Camera.CameraShake(0.3f, 60f, 2);
						SoundHelper.PlayPositional(SoundNames.GOLUM_HEAD_IMPACT, this.Position, 0.9f, 0f, 400f);

						// Dust puffs every 7 units across the statue's width, e.g. X 100 and
						// HalfWidth 20 give puffs at 80, 87, 94, 101, 108 and 115.
						for (int i = (int)Position.X - statue.HalfWidth; i < Position.X + statue.HalfWidth; i += 7)
						{
							GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(i, Position.Y + 1));
						}
					}
					if (statue.State == EnemyState.Idle && statue.State == EnemyState.Idle)
						return PatternPhase.Phase4;
					break;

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
					var aboveTarget = new Vector2(this.playerPosition.X, statue.OriginalY);
					statue.GotoPosition(aboveTarget, 0.3f, 2.5f, 0.4f, 5f, true, false, true);
					break;

				case PatternPhase.Phase2:
					break;

				case PatternPhase.Phase3:	// slam downwards
					SoundHelper.PlayPositional(SoundNames.GOLUM_HEAD_GROUND_POUND, this.Position, 1f, 0.1f, 400f);
					// The slam's target Y is the bottom edge of the room bounds.
					var ground = Boss.RoomBounds.BottomLeftV();
					var target = new Vector2(this.playerPosition.X, ground.Y);
					// Reset here so the landing effects can fire again on each slam.
					hitGround = false;
					statue.GotoPosition(target, 1f, 5.0f, 0.3f, 5f);
					break;

				case PatternPhase.Phase4:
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
				sb.DrawString(GlobalShare.Font_Large_Bold, "!", this.Position + new Vector2(-3, -44), Color.Red , 0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
        }
	}
}
