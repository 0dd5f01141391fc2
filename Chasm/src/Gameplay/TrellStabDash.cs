/*
 * Runs Trell's dash-stab: a tell, a forward dash that pushes the boss's horizontal velocity with a
 * decaying force and leaves dust at ground level, and a recovery animation. The pattern is offered
 * when the player is within 144 units. Enter resets the force, the dust timer and the finish flag,
 * then starts Phase1 with the boss facing the player. Entering Phase4 sets _finished, which
 * UpdatePattern reports; Exit returns the boss to idle.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class TrellStabDash : BossPattern
    {
        private Trell trell;
        private Animation2D boss_trell_dash_enter;
        private Animation2D boss_trell_dash_exit;
        private Animation2D boss_trell_dash;
        /// <summary>
        /// Push added to the boss's X velocity on each Phase2 update; starts at 8 and decays to 0.
        /// </summary>
        private float dashForce;
        /// <summary>
        /// Seconds until the next dust effect; it is 0 at Enter, so the first dash update spawns
        /// one.
        /// </summary>
        private float nextDust;
        private bool _finished;

        public TrellStabDash(Trell boss) : base(boss)
        {
            trell = boss;
        }

        public override void Initialize()
        {
            boss_trell_dash_enter = Database.GetAnimationPooled("boss_trell_dashstab_tell");
            boss_trell_dash_exit = Database.GetAnimationPooled("boss_trell_dashstab_recover");
            boss_trell_dash = Database.GetAnimationPooled("boss_trell_dashstab");
        }

        public override bool PatternReady()
        {
            return LocalPlayer.PositionF.Distance(Boss.Position) <= 144;
        }

        public override void Enter()
        {
            _finished = false;
            dashForce = 8;
            nextDust = 0;
            IntializePhase1();
            Boss.FacePlayer();
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    PlayAnimation(boss_trell_dash_enter);
                    break;
                case PatternPhase.Phase2:
                    PlayAnimation(boss_trell_dash);
                    SoundHelper.PlayPositional(SoundNames.TRELL_STAB_DASH, Position, 1f, 0f, 400f);
                    SoundHelper.PlayPositional(SoundNames.TRELL_GRUNT_13, Position, 0.7f, -0.15f, 400f);
                    break;
                case PatternPhase.Phase3:
                    PlayAnimation(boss_trell_dash_exit);
                    break;
                case PatternPhase.Phase4:
                    _finished = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Needs the tell to have ended and more than 0.75 s in the phase.
                    if (CurrentAnimation.IsFinished && ElapsedPhaseTime > .75f) return PatternPhase.Phase2;
                    break;
                case PatternPhase.Phase2:
                    // The dash lasts just over 0.8 s whatever force remains; this check comes
                    // first, so the update that ends the dash adds no push.
                    if (ElapsedPhaseTime > .8f) return PatternPhase.Phase3;
                    // Decays by a fixed 0.4 per update rather than per second: from 8 it reaches 0
                    // after 20 updates, and from then on the break skips both dust and push.
                    dashForce -= .4f;
                    if (dashForce <= 0)
                    {
                        dashForce = 0;
                        break;
                    }
                    nextDust -= elapsed;
                    if (nextDust <= 0)
                    {
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X, trell.GroundPosition.Y));
                        nextDust = .1f;
                    }
                    // The push adds to the existing velocity, signed by facing: +dashForce when
                    // facing right, -dashForce when facing left.
                    trell.Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);
                    break;
                case PatternPhase.Phase3:
                    if (CurrentAnimation.IsFinished) return PatternPhase.Phase4;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case PatternPhase.Phase4:
                    break;
            }

            return base.UpdatePhase(elapsed);
        }

        public override void Exit()
        {
            PlayAnimation(Boss.IdleAnimation);
        }

        public override bool UpdatePattern(float elapsed)
        {
            return _finished;
        }
    }
}
