/*
 * Runs the boss's head lightning attack: a charge tell on the head with rising dust that marks
 * where the strike will land, a short strike that damages the player, then a pause before the
 * pattern reports done. On entering Phase1, EnterPhase picks one of four strike animations from
 * the player's X. That choice sets both the dust band shown during the tell and the strike that is
 * drawn and hit-tested in Phase2. Phase changes depend only on elapsed phase time.
 */
using System;
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakLightning : BossPattern
	{
		private Ulak ulak;

		private Animation2D lightningTellFront;
		private Animation2D lightningTellSide;
		private Animation2D lightningTellFrontOpen;
		private Animation2D lightningTellSideOpen;
		private Animation2D lightning1;
		private Animation2D lightning2;
		private Animation2D lightning3;
		private Animation2D lightning4;
		private Animation2D currentAnimation;
		/// <summary>
		/// Strike anchor, reset on each Phase1 entry: X comes from the pattern's Position and Y is
		/// fixed at 999.
		/// </summary>
		private Vector2 lightningPos;

		private bool warning;

		/// <summary>
		/// Tell dust pixels, moved by hand on each update rather than through the particle manager.
		/// The list is cleared on each Phase1 entry and capped at 10.
		/// </summary>
		private List<Vector2> dustTellParticles;
		private bool PatternFinished;
		private float nextDustParticle;

		#region Init
		public UlakLightning(Ulak boss)
			: base(boss)
		{
			this.ulak = boss;
		}
		#endregion

		#region Load
		public override void LoadAnimation()
		{
			this.dustTellParticles = new List<Vector2>();

			this.lightningTellFront = Database.GetAnimationPooled("ulak_head_lightning_tellfront", true);
			this.lightningTellSide = Database.GetAnimationPooled("ulak_head_lightning_tellside", true);
			this.lightningTellFrontOpen = Database.GetAnimationPooled("ulak_head_lightning_tellfront_open", true);
			this.lightningTellSideOpen = Database.GetAnimationPooled("ulak_head_lightning_tellside_open", true);
			this.lightning1 = Database.GetAnimationPooled("ulak_head_lightning1", false);
			this.lightning2 = Database.GetAnimationPooled("ulak_head_lightning2", false);
			this.lightning3 = Database.GetAnimationPooled("ulak_head_lightning3", false);
			this.lightning4 = Database.GetAnimationPooled("ulak_head_lightning4", false);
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
					lightningTellFront.Update(elapsed);
					lightningTellSide.Update(elapsed);
					lightningTellFrontOpen.Update(elapsed);
					lightningTellSideOpen.Update(elapsed);
					// The tell lasts 0.85 s whatever ulak.Phase is. Returning Phase2 skips
					// base.UpdatePhase for this update.
					if (this.ElapsedPhaseTime > 0.85f)
					{
						return PatternPhase.Phase2;
					}

					// Adds one dust pixel every 0.05 s until there are 10, so the cap is reached
					// about 0.5 s into the 0.85 s tell.
					if (this.dustTellParticles.Count < 10)
					{
						nextDustParticle -= elapsed;
						if (nextDustParticle <= 0)
						{
							nextDustParticle = 0.05f;
							int randomX = 0;

							// The dust band matches the chosen strike: lightning1 uses X 112 to
							// 144, lightning2 144 to 192, lightning3 192 to 240 and anything else
							// 240 to 272, all at Y 999.
							if (currentAnimation == lightning1)
							{
								randomX = welsalor.common.Utility.RandomBetween(112, 144);
							}
							else if (currentAnimation == lightning2)
							{
								randomX = welsalor.common.Utility.RandomBetween(144, 192);
							}
							else if (currentAnimation == lightning3)
							{
								randomX = welsalor.common.Utility.RandomBetween(192, 240);
							}
							else
							{
								randomX = welsalor.common.Utility.RandomBetween(240, 272);
							}
							dustTellParticles.Add(new Vector2(randomX, 999));
						}
					}

					// Even-index pixels rise 0.3 and odd ones 0.4 on each update. The step is
					// fixed per update and not scaled by elapsed, so neighbouring pixels drift
					// apart.
					for (int i = 0; i < this.dustTellParticles.Count; i++)
					{
						this.dustTellParticles[i] = new Vector2(this.dustTellParticles[i].X, this.dustTellParticles[i].Y - (i % 2 == 0 ? 0.3f : 0.4f));
					}
					break;

				case PatternPhase.Phase2:
					this.currentAnimation.Update(elapsed);

					// Tested on every update of the 0.35 s strike; each hit deals 60 Lightning
					// damage.
					HitResult hit = this.currentAnimation.HitTest(lightningPos, GlobalShare.LocalPlayer.HitBox);
					if (hit.IsHit)
					{
						GlobalShare.LocalPlayer.Hit(ulak, DamageType.Lightning, 60, hit.Overlap.Center, true, false, false);
					}

					if (this.ElapsedPhaseTime > 0.35f)
					{
						this.ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					// Waits 2 s after the strike before the pattern reports done.
					if (this.ElapsedPhaseTime > 2f)
					{
						this.PatternFinished = true;
					}
					break;

				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			return base.UpdatePhase(elapsed);
		}
		#endregion

		#region Phases
		public override void EnterPhase()
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					SoundHelper.PlayPositional(SoundNames.ULAK_LIGHTNING_STRIKE_CHARGE, this.Position, 1f, 0f, 400);
					// Clearing here restarts the 10-pixel dust cap for each attack.
					dustTellParticles.Clear();
					lightningPos.X = this.Position.X;
					lightningPos.Y = 999f;
					// The player's X picks the strike: below 144 gives lightning1, above 240 gives
					// lightning4, below 192 gives lightning2, and anything else gives lightning3.
					// So X 144 gives lightning2 and X 240 gives lightning3.
					if (GlobalShare.LocalPlayer.Position.X < 144)
					{
						currentAnimation = lightning1;
					}
					else if (GlobalShare.LocalPlayer.Position.X > 240)
					{
						currentAnimation = lightning4;
					}
					else
					{
						if (GlobalShare.LocalPlayer.Position.X < 192)
						{
							currentAnimation = lightning2;
						}
						else
						{
							currentAnimation = lightning3;
						}
					}
					// Started here but updated only in Phase2, so the strike begins to advance
					// when the tell ends.
					currentAnimation.Play();
					break;

				case PatternPhase.Phase2:
					SoundHelper.PlayPositional(SoundNames.ULAK_LIGHTNING_STRIKE_RELEASE, this.Position, 1f, 0f, 400);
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
			// Returns the boss to Idle only while it is still alive.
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
				case PatternPhase.Phase1:

					for (int i = 0; i < this.dustTellParticles.Count; i++)
					{
						// Each dust pixel is drawn as one white pixel at its stored position.
						sb.Draw(GlobalShare.WhitePixel, dustTellParticles[i], Color.White);
					}

					// Tell sprites sit at fixed offsets from the boss's ground position plus scene
					// offset: one front sprite and two side sprites, the second side passing true.
					// The open-eye set uses different offsets, and any other Eyestate draws no
					// tell sprite.
					if (ulak.Eyestate == Ulak.EyeState.Closed)
					{
						this.lightningTellFront.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(-22, -48).Truncate());
						this.lightningTellSide.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(-58, -33).Truncate());
						this.lightningTellSide.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(14, -33).Truncate(), true, 0, Color.White);
					}
					else if (ulak.Eyestate == Ulak.EyeState.Open)
					{
						this.lightningTellFrontOpen.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(-22, -58).Truncate());
						this.lightningTellSideOpen.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(-59, -36).Truncate());
						this.lightningTellSideOpen.Draw(sb, (ulak.GroundPosition + ulak.SceneOffset).Add(15, -36).Truncate(), true, 0, Color.White);
					}
					break;

				case PatternPhase.Phase2:
					// Drawn at the same lightningPos used for the hit test.
					this.currentAnimation.Draw(sb, this.lightningPos);
					break;

				case PatternPhase.Phase3:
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
