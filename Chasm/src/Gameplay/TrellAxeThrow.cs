/*
 * Runs Trell's axe-throw attack as a four-phase boss pattern: a tell animation, a throw that
 * launches three axe projectiles with throw sounds, and an exit animation that gives way to idle.
 * Enter faces the player and starts Phase1. UpdatePhase returns the next phase when one is due,
 * and EnterPhase starts that phase's animation and sounds. The finished flag, reported by
 * UpdatePattern, is set once Phase3 has run for two seconds. PatternReady offers the attack only
 * while the player is within 200 units of the boss.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class TrellAxeThrow : BossPattern
    {
        /// <summary>
        /// Typed reference to the boss, kept so Phase3 can reach Trell's IdleAnimation.
        /// </summary>
        private Trell _trell;
        private Animation2D boss_trell_throwaxe_tell;
        private Animation2D boss_trell_throwaxe_exit;
        private Animation2D boss_trell_throwax;

        private bool finished;

        public TrellAxeThrow(Trell boss) : base(boss)
        {
            _trell = boss;
        }

        public override void Initialize()
        {
            
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
            // Animations are taken from the pool once here, and UpdatePhase compares
            // CurrentAnimation against these same instances.
            boss_trell_throwaxe_tell = Database.GetAnimationPooled("boss_trell_throwaxe_tell");
            boss_trell_throwax = Database.GetAnimationPooled("boss_trell_throwaxe");
            boss_trell_throwaxe_exit = Database.GetAnimationPooled("boss_trell_throwaxe_exit");
        }

        public override bool PatternReady()
        {
            return LocalPlayer.PositionF.Distance(Boss.Position) <= 200;
        }

        public override bool UpdatePattern(float elapsed)
        {
            // Only the flag is reported here; all timing lives in UpdatePhase.
            return finished;
        }

        public override void EnterPhase()
        {
            base.EnterPhase();

            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    PlayAnimation(boss_trell_throwaxe_tell);
                    break;
                case PatternPhase.Phase2:
                    PlayAnimation(boss_trell_throwax);
                    SoundHelper.PlayPositional(SoundNames.TRELL_THROW_AX, Position, 0.9f, 0.1f, 400f);
                    SoundHelper.PlayPositional(SoundNames.TRELL_GRUNT_6, Position, 0.6f, 0.1f, 400f);
                    break;
                case PatternPhase.Phase3:
                    PlayAnimation(boss_trell_throwaxe_exit);
                    break;
                // Any phase outside Phase1–Phase4 throws; Phase4 is listed after default and does
                // nothing.
                default:
                    throw new ArgumentOutOfRangeException();
                case PatternPhase.Phase4:
                    break;
            }
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Leaving the tell needs both the animation to have ended and more than 0.4 s
                    // in the phase, so a short tell still holds for 0.4 s.
                    if (CurrentAnimation.IsFinished && ElapsedPhaseTime > .4f) return PatternPhase.Phase2;
                    break;
                case PatternPhase.Phase2:
                        // Fires only on the update where the throw animation enters frame 1, so
                        // the axes are launched once and not on every update spent on that frame.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 1)
                        {
                            for (var i = 0; i < 3; i++)
                            {
                                var speed = 16;
                                // Axes spawn on the facing side at 40, 100 and 160 units from
                                // Trell (40 + i*60), 15 units above Position.
                                var off = (40 + (i*60));
                                var pos = new Vector2(Position.X + (Facing == Direction.Right ? off : -off), Position.Y - 15);
                                var p = GlobalShare.World.ProjectileManager.GetProjectile();
                                p.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_trell_axe"), ProjectileType.Arch,
                                        Boss, pos, new Vector2(speed, 10), Boss.SpawnData.ProjectileDamage1, false);
                                p.IgnoreCollisions = true;
                                p.FadeTime = 1.5f;
                                p.DisposeAnimation = true;
                                // Initialize receives a velocity of (16, 10); this line then
                                // scales the resulting X component by 0.8 and keeps Y unchanged.
                                p.Velocity = new Vector2(p.Velocity.X*.8f, p.Velocity.Y);
                            }
                        }

                        if (CurrentAnimation.IsFinished && ElapsedPhaseTime > 1.3f) return PatternPhase.Phase3;
                    break;
                case PatternPhase.Phase3:
                        // Once the exit animation ends, Trell switches to idle while the phase
                        // keeps running; the comparison stops this from firing again once idle is
                        // playing.
                        if (CurrentAnimation == boss_trell_throwaxe_exit && CurrentAnimation.IsFinished)
                            PlayAnimation(_trell.IdleAnimation);

                        // The pattern reports done after 2 s in Phase3, whether or not the exit
                        // animation has finished.
                        if (ElapsedPhaseTime > 2) finished = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case PatternPhase.Phase4:
                    break;
            }

            return base.UpdatePhase(elapsed);
        }

        public override void Enter()
        {
            Boss.FacePlayer();
            IntializePhase1();
            finished = false;

        }

        public override void Exit()
        {

        }
    }
}
