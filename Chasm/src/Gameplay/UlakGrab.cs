/*
 * Runs the boss's ground grab: a lava-bubble tell under a spot chosen near the player, an arm
 * rising out of the ground, then the arm sinking back and a short pause before the pattern reports
 * done. EnterPhase picks the spot and plays the sounds, and UpdatePhase drives each phase from
 * timers and arm height. Hitcheck and Draw both read armPos, armHeight and currentAnimation, so
 * the drawn arm and the area that deals damage stay in the same place. Enter must run before any
 * update, because it sets currentAnimation, which UpdatePhase uses at once.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakGrab : BossPattern
	{
		private Ulak ulak;
		private bool warning;
		/// <summary>
		/// Visible height in pixels of the arm above armPos.Y. It rises from 32 toward 70 in Phase2
		/// and falls back to 0 in Phase3, and both drawing and hit testing read it.
		/// </summary>
		private float armHeight;
		private Animation2D _armGrab;
		private Animation2D _armGrabTell;
		private Animation2D _armGrabRecover;
		/// <summary>
		/// Whichever of the three arm animations is active. It is set only through
		/// PlayArmAnimation, so switching and restarting always happen together.
		/// </summary>
		private Animation2D currentAnimation;
		private Animation2D bubbleAnimation;
		private bool PatternFinished;
		private float nextDustParticle;
		/// <summary>
		/// Ground point the arm rises from, chosen once per attack when Phase1 is entered.
		/// </summary>
		private Vector2 armPos;

		public UlakGrab(Ulak boss)
			: base(boss)
		{
			this.ulak = boss;
		}

		#region Load
		public override void LoadAnimation()
		{
			this._armGrab = Database.GetAnimationPooled("ulak_arm_grab", false);
			this._armGrabTell = Database.GetAnimationPooled("ulak_arm_grab_tell", false);
			this._armGrabRecover = Database.GetAnimationPooled("ulak_arm_grab_recover", false);
			this.bubbleAnimation = Database.GetAnimationPooled("bg_magma_lavabubble", false);

			base.LoadAnimation();
		}
		#endregion

		#region Controls
		/// <summary>
		/// Swaps the active arm animation and starts it playing; used for the tell, the grab and
		/// the recover.
		/// </summary>
		private void PlayArmAnimation(Animation2D anim)
		{
			this.currentAnimation = anim;
			currentAnimation.Play();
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
			return PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			// Updated before the phase switch, so the active arm animation advances in every
			// phase, including the tell in Phase1.
			currentAnimation.Update(elapsed);

			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					bubbleAnimation.Update(elapsed);

					// The tell gets shorter as ulak.Phase advances: 0.85 s in its Phase1, 0.65 s
					// in Phase2 and 0.45 s in Phase3. Returning Phase2 here skips base.UpdatePhase
					// for this update.
					var bubbleTime = 0.85f;
					switch (ulak.Phase)
					{
						case PatternPhase.Phase1:
							if (this.ElapsedPhaseTime > bubbleTime)
							{
								return PatternPhase.Phase2;
							}
						break;
						case PatternPhase.Phase2:
							if (this.ElapsedPhaseTime > bubbleTime - 0.2f)
							{
								return PatternPhase.Phase2;
							}
						break;
						case PatternPhase.Phase3:
							if (this.ElapsedPhaseTime > bubbleTime - 0.4f)
							{
								return PatternPhase.Phase2;
							}
						break;
					}

					// Lava on playing field
					this.nextDustParticle -= elapsed;
					// Emits one yellow pixel every 0.05 s, scattered up to 6 px either side of the
					// arm spot and thrown upward.
					if (nextDustParticle < 0)
					{
						Vector2 pos = new Vector2(welsalor.common.Utility.RandomBetween(armPos.X - 6, armPos.X + 6), armPos.Y);
						GlobalShare.World.ParticleManager.AddPixel(pos, new Color(228, 195, 19), new Vector2(welsalor.common.Utility.RandomBetween(-1f, 1f), welsalor.common.Utility.RandomBetween(-1.4f, -1.75f)), 0, 0.4f, true);
						nextDustParticle = 0.05f;
					}
					break;

				case PatternPhase.Phase2:
					// Lerp period
					int targetHeight = 70;
					// Rises from 32, the value set on entering Phase2, toward 70 with HeadToFloat.
					// The grab animation starts on the update where the height reaches 70, and the
					// outer check stops any further rise after that.
					if(armHeight < targetHeight)
					{
						armHeight = welsalor.common.Utility.HeadToFloat(armHeight, targetHeight, 3.5f);
						if(armHeight >= targetHeight)
						{
							// Animation is complete
							PlayArmAnimation(this._armGrab);
						}
					}

					Hitcheck();
					// After 0.9 s in Phase2 the arm switches to the recover animation and starts
					// sinking, whether or not it reached full height.
					if(this.ElapsedPhaseTime > 0.9f)
					{
						PlayArmAnimation(this._armGrabRecover);
						this.ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					// Sinks toward 0 with HeadToFloat at 2.6 and can still hit the player. Phase4
					// starts once the height is 0 or less, then waits 1 s before the pattern
					// reports done.
					armHeight = welsalor.common.Utility.HeadToFloat(armHeight, 0, 2.6f);
					Hitcheck();
					if (armHeight <= 0)
					{
						this.ChangePhase(PatternPhase.Phase4);
					}
					break;

				case PatternPhase.Phase4:
					if (this.ElapsedPhaseTime > 1)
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
		/// Hit-tests the active arm frame against the player's hitbox and deals 50 Cut damage on
		/// overlap. The test point is the arm top plus the frame height: with armPos.Y 1014 and
		/// armHeight 70, y is 944 and the point is 944 + FrameSize.Y.
		/// </summary>
		private void Hitcheck()
		{
			int y = (int)(armPos.Y - armHeight);

			HitResult hit = currentAnimation.HitTest(new Vector2(armPos.X, y + currentAnimation.Info.FrameSize.Y), GlobalShare.LocalPlayer.HitBox);
			if (hit.IsHit)
			{
				GlobalShare.LocalPlayer.Hit(ulak, DamageType.Cut, 50, hit.Overlap.Center, true, false, false);
			}
		}
		#endregion

		#region Phases
		public override void EnterPhase()
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					// IMPORTANT NOTE: Meteor Boss GRAB pattern has to always fall in one of the three safe zones as defined by the boss sprites!
					int safeZoneMin = 112;
					int safeZoneMax = 272;

					SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_MELEE_TELL, armPos, 0.8f, 0, 400f);

					// if localplayer in safezone then target him, if not random around
					if (GlobalShare.LocalPlayer.Position.X > safeZoneMin && GlobalShare.LocalPlayer.Position.X < safeZoneMax)
					{
						this.armPos = new Vector2(welsalor.common.Utility.RandomBetween(GlobalShare.LocalPlayer.Position.X - 8, GlobalShare.LocalPlayer.Position.X + 8), 1014);
					}
					else
					{
						this.armPos = new Vector2(welsalor.common.Utility.RandomBetween(safeZoneMin, safeZoneMax), 1014);
					}
					break;

				case PatternPhase.Phase2:
					SoundHelper.PlayPositional(SoundNames.ULAK_TENTACLE_MELEE_STRIKE, armPos, 0.7f, 0.1f, 400f);
					// Starting height for the rise toward 70 in UpdatePhase.
					this.armHeight = 32;
					break;
			}
		}
		#endregion

		#region Enter Exit
		public override void Enter()
		{
			bubbleAnimation.Play();
			PlayArmAnimation(this._armGrabTell);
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
					if(bubbleAnimation.IsPlaying)
					{
						bubbleAnimation.Draw(sb, armPos);
					}
					break;

				case PatternPhase.Phase2:
				case PatternPhase.Phase3:
					// Draws only the top armHeight pixels of the atlas source region, with their
					// bottom edge on armPos.Y. As armHeight grows, the arm appears to come up out
					// of the ground.
					Rectangle drawRectangle = new Rectangle(currentAnimation.Info.AtlasTexture.SrcRect.X, currentAnimation.Info.AtlasTexture.SrcRect.Y, currentAnimation.Info.FrameSize.X, (int)armHeight);
					sb.Draw(currentAnimation.Info.AtlasTexture.Wrap.Texture, new Vector2(armPos.X - currentAnimation.Info.Origin.X, armPos.Y - (int)armHeight).Truncate(), drawRectangle, Color.White);
					break;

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
