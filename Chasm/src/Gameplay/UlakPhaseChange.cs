/*
 * Plays the boss's phase-change move: dust rises at a fixed ground spot, a tell arm pokes up and
 * can cut the player, a room prop chosen by the boss phase is switched off, and the arm sinks back
 * before the pattern reports done. EnterPhase sets the spot and the starting height, and
 * UpdatePhase times the phases. Hitcheck and Draw share armPos and armHeight, so damage follows
 * what is drawn.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakPhaseChange : BossPattern
	{
		private Ulak ulak;
		private bool warning;

		private Animation2D armAnimation;
		private float armHeight;

		private bool PatternFinished;
		private float nextDustParticle;
		private Vector2 armPos;

		public UlakPhaseChange(Ulak boss)
			: base(boss)
		{
			this.ulak = boss;
		}

		#region Load
		public override void LoadAnimation()
		{
			// Only the tell arm animation is used, and it is drawn cropped to armHeight.
			this.armAnimation = Database.GetAnimationPooled("ulak_arm_grab_tell", true);
			base.LoadAnimation();
		}
		#endregion

		public override void Initialize()
		{

		}

		#region Update
		public override bool PatternReady()
		{
			return true;
		}

		public override bool UpdatePattern(float elapsed)
		{
			return this.PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					// 0.5 s of dust before the arm appears. Returning Phase2 skips
					// base.UpdatePhase for this update.
					if (this.ElapsedPhaseTime > 0.5f)
					{
						return PatternPhase.Phase2;
					}

					this.nextDustParticle -= elapsed;
					if (nextDustParticle < 0)
					{
						// Emits one yellow pixel every 0.05 s straight from armPos, thrown upward
						// at -1.5 with a random sideways speed.
						GlobalShare.World.ParticleManager.AddPixel(armPos, new Color(228, 195, 19), new Vector2(welsalor.common.Utility.RandomBetween(-1f, 1f), -1.5f), 0, 0.4f, true);
						nextDustParticle = 0.05f;
					}
					break;

				case PatternPhase.Phase2:
					// Rises from 20 toward 32 with HeadToFloat at 3.5 and is hit-tested throughout
					// Phase2, which lasts 1 s.
					armHeight = welsalor.common.Utility.HeadToFloat(armHeight, 32, 3.5f);

					Hitcheck();
					if (this.ElapsedPhaseTime > 1f)
					{
						// Disable defence
						GenericProp defender = GlobalShare.World.CurrentRoom.GetPropById(ulak.Phase == PatternPhase.Phase1 ? 106343 : 106344);
						// The prop id depends on whether ulak.Phase is Phase1. The prop is
						// switched off once, on the update where Phase2 ends.
						defender.IsAlive = false;

						this.ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					// Sinks toward 0 at 2.5 and can still hit the player. Phase4 then waits 0.5 s
					// before the pattern finishes.
					armHeight = welsalor.common.Utility.HeadToFloat(armHeight, 0, 2.5f);
					Hitcheck();
					if (armHeight <= 0)
					{
						this.ChangePhase(PatternPhase.Phase4);
					}
					break;

				case PatternPhase.Phase4:
					if(this.ElapsedPhaseTime > 0.5f)
					{
						this.PatternFinished = true;
					}
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			return base.UpdatePhase(elapsed);
		}

		/// <summary>
		/// Places the test point the same way as the grab arm, at the arm top plus the frame
		/// height. For example, armPos.Y 1014 and armHeight 32 give y 982. A hit deals 30 Cut
		/// damage.
		/// </summary>
		private void Hitcheck()
		{
			int y = (int)(armPos.Y - armHeight);

			HitResult hit = armAnimation.HitTest(new Vector2(armPos.X, y + armAnimation.Info.FrameSize.Y), GlobalShare.LocalPlayer.HitBox);
			if (hit.IsHit)
			{
				GlobalShare.LocalPlayer.Hit(ulak, DamageType.Cut, 30, hit.Overlap.Center, true, false, false);
			}
		}
		#endregion

		#region Phases
		public override void EnterPhase()
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					// X is 150 while the boss is in its Phase1 and 215 otherwise; Y is 1014.
					this.armPos = new Vector2(ulak.Phase == PatternPhase.Phase1 ? 150 : 215, 1014);
					break;

				case PatternPhase.Phase2:
					this.armHeight = 20;
					break;
			}
		}
		#endregion

		#region Enter Exit
		public override void Enter()
		{
			this.PatternFinished = false;
			this.IntializePhase1();
		}

		public override void Exit()
		{
			if (ulak.IsAlive)
			{
				this.ulak.ChangeState(EnemyState.Idle);
			}
		}
		#endregion

		public override void Draw(SpriteBatch sb)
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase2:
				case PatternPhase.Phase3:
					// Draws the top armHeight pixels of the atlas source region with their bottom
					// edge on armPos.Y, so the arm appears to grow from the ground. Phase1 and
					// Phase4 draw nothing here.
					Rectangle drawRectangle = new Rectangle(armAnimation.Info.AtlasTexture.SrcRect.X, armAnimation.Info.AtlasTexture.SrcRect.Y, armAnimation.Info.FrameSize.X, (int)armHeight);
					sb.Draw(armAnimation.Info.AtlasTexture.Wrap.Texture, new Vector2(armPos.X - armAnimation.Info.Origin.X, armPos.Y - (int)armHeight), drawRectangle, Color.White);
					break;

				case PatternPhase.Phase1:
				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			base.Draw(sb);
			if (warning)
			{
				sb.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(this.Position.X - 3, this.Position.Y - 44), Color.Red, 0, Vector2.Zero, 2, SpriteEffects.None, 1);
			}
		}
	}
}
