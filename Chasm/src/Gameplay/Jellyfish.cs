/*
 * A floating enemy that hovers until the player is seen or hurts it, then drifts toward the player
 * in flaps. In Idle it hovers. In Seek a countdown gives an upward, sideways kick whenever the
 * player is higher up. Each frame then eases that kick back toward a slow downward drift. The
 * horizontal sign of the drift follows the player's side. EnterState sets the first animation for
 * each state, and UpdateState swaps between flap, glide and glide-loop animations as the kick
 * fades.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class Jellyfish : FloatyEnemy
	{
		protected override void LoadAnimations()
		{
			idleAnimation = Database.GetAnimationPooled("jellyfish_idle");
			flapAnimation = Database.GetAnimationPooled("jellyfish_flap");
			fallAnimation = Database.GetAnimationPooled("jellyfish_glide");
			fallLoopAnimation = Database.GetAnimationPooled("jellyfish_glide_loop");
			base.LoadAnimations();
		}

		protected Chasm.Graphics.Animation2D idleAnimation;
		protected Chasm.Graphics.Animation2D flapAnimation;
		protected Chasm.Graphics.Animation2D fallAnimation;
		protected Chasm.Graphics.Animation2D fallLoopAnimation;
		/// <summary>
		/// Seconds between flaps in Seek; it is also loaded on entering Seek, so the first flap
		/// waits 0.8 s.
		/// </summary>
		float MaxFlapTime = 0.8f;

		float nextFlap;
		/// <summary>
		/// X holds an unsigned horizontal speed whose sign is chosen each frame toward the player;
		/// Y is the vertical speed, negative right after a flap.
		/// </summary>
		Vector2 flapVelocity;
		public Jellyfish()
		{
			InitializeBody(12, 12);
			this.DefaultState = EnemyState.Idle;
			this.UseChangeSpeed = true;
			this.ChangeSpeed = 0.06f;
			this.BloodType = BloodType.None;
		}

		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);

			// Starts from the point FindFloor returns for the spawn position, offset by
			// Subtract(0, 32).
			this.PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 32);
		}

		protected override void EnterState()
		{
			base.EnterState();
			switch (State)
			{
				case EnemyState.Idle:
					PlayAnimation(idleAnimation);
					break;
				case EnemyState.Seek:
					nextFlap = MaxFlapTime;
					PlayAnimation(fallAnimation);
					break;
				default:
					break;
			}
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:
					HoverLogic(4f, 3f);
					if (IsPlayerInSightDistance || HasPlayerDamaged)
					{
						return EnemyState.Seek;
					}
					break;
				case EnemyState.Seek:
				{
					nextFlap -= elapsed;
					// A flap needs both an expired timer and the player higher up (smaller Y).
					// Otherwise the timer keeps running negative and the flap fires on the first
					// frame the player rises above.
					if (nextFlap < 0 && GlobalShare.LocalPlayer.Position.Y < this.Position.Y)
					{
						nextFlap = MaxFlapTime;
						PlayAnimation(flapAnimation);
						SoundHelper.PlayPositional(SoundNames.JELLYFISH_MOVE, this.Position, 0.6f, 0.3f, 400f);
						// A kick has X between 1 and 1.4 and Y between -1.2 and -0.8, so it always
						// lifts.
						flapVelocity = new Vector2(welsalor.common.Utility.RandomBetween(1f, 1.4f), welsalor.common.Utility.RandomBetween(-1.2f, -0.8f));
					}
					// The flap animation is held until the eased Y has stopped lifting (Y >= 0),
					// then the glide starts.
					if (CurrentAnimation == flapAnimation && CurrentAnimation.IsFinished && flapVelocity.Y >= 0f)
					{
						PlayAnimation(fallAnimation);
					}
					else if (CurrentAnimation == fallAnimation && CurrentAnimation.IsFinished)
					{
						PlayAnimation(fallLoopAnimation);
					}
					// Pulls X toward 0.3 at rate 0.08 and Y toward 0.25 at rate 0.04, so a kick
					// fades into a slow sideways sink.
					flapVelocity = new Vector2(welsalor.common.Utility.HeadToFloat(flapVelocity.X, 0.3f, 0.08f), welsalor.common.Utility.HeadToFloat(flapVelocity.Y, 0.25f, 0.04f));
					Velocity = new Vector2((GlobalShare.LocalPlayer.Position.X > this.Position.X) ? flapVelocity.X : (-flapVelocity.X), flapVelocity.Y);
					// Movement is applied per frame, not scaled by elapsed.
					PositionF += Velocity;
					break;
				}
			}
			return State;
		}
	}
}
