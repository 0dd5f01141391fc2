/*
 * Runs a horn-summon attack that spawns one UndeadArcher. Phase1 winds up, Phase2 plays the
 * transition, and when it ends the horn sounds and Phase3 spawns the archer with the boss as its
 * parent. After 2 seconds Phase4 plays the exit, and its end sets finished, which UpdatePattern
 * reports. Phase changes are made with ChangePhase inside UpdatePhase, and EnterPhase plays each
 * phase's animation. PatternReady refuses to run while ChildCount is above zero.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	public class TrellSummon : BossPattern
	{
		Trell _trell;
		Animation2D windTellAnimation;
		Animation2D blowhornTellTransitionAnimation;
		Animation2D blowhornLoopAnimation;
		Animation2D blowhornExitAnimation;

		public TrellSummon(Trell boss)
			: base(boss)
		{
			_trell = boss;
		}

		public override void Initialize()
		{

		}

		/// <summary>
		/// Cleared by Enter and set when the exit animation ends.
		/// </summary>
		bool finished;
		public override bool PatternReady()
		{
			return _trell.ChildCount < 1;
		}

		public override void LoadAnimation()
		{
			windTellAnimation = Database.GetAnimationPooled("boss_trell_horn_tell");
			blowhornTellTransitionAnimation = Database.GetAnimationPooled("boss_trell_horn_tell_transition");
			blowhornLoopAnimation = Database.GetAnimationPooled("boss_trell_horn_loop");
			blowhornExitAnimation = Database.GetAnimationPooled("boss_trell_horn_exit");
			base.LoadAnimation();
		}

		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					PlayAnimation(windTellAnimation);
					break;
				case PatternPhase.Phase2:
					PlayAnimation(blowhornTellTransitionAnimation);
					break;
				case PatternPhase.Phase3:
					PlayAnimation(blowhornLoopAnimation);
					// The count goes up before the spawn. Trell.ChildKilled brings it back down
					// when the archer dies, and the pattern cannot become ready again until then.
					_trell.ChildCount += 1;
					EnemyInfo info = new EnemyInfo();
					info.EnemyType = typeof(UndeadArcher);
					// The archer appears 32 pixels on the side opposite the boss's facing, so a
					// boss facing left gets it at +32, and 15 pixels below the boss's centre.
					info.SpawnPosition = new Vector2(Position.X + (Facing == Direction.Left ? 32 : -32), Position.Y + 15);
					var child = GlobalShare.World.SpawnManager.Spawn(info, _trell);
					child.ChangeState(EnemyState.Spawning);
					break;
				case PatternPhase.Phase4:
					PlayAnimation(blowhornExitAnimation);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			base.EnterPhase();
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					if (CurrentAnimation.IsFinished)
					{
						ChangePhase(PatternPhase.Phase2);
					}
					break;
				case PatternPhase.Phase2:
					if (CurrentAnimation.IsFinished)
					{
						SoundHelper.PlayPositional(SoundNames.TRELL_HORN_BLOW, Position, 1, 0f, 400);
						ChangePhase(PatternPhase.Phase3);
					}
					break;
				case PatternPhase.Phase3:
					// The horn loop holds for 2 seconds before the exit animation.
					if (ElapsedPhaseTime > 2)
					{
						ChangePhase(PatternPhase.Phase4);
					}
					break;
				case PatternPhase.Phase4:
					if (CurrentAnimation.IsFinished)
					{
						finished = true;
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			return base.UpdatePhase(elapsed);
		}

		public override void Enter()
		{
			IntializePhase1();
			_trell.FacePlayer();
			finished = false;
		}

		public override void Exit()
		{
			// Leaving the pattern returns the boss to idle.
			PlayAnimation(_trell.IdleAnimation);
		}

		public override bool UpdatePattern(float elapsed)
		{
			return finished;
		}
	}
}
