/*
 * Runs one splash attack of the Ulak boss as a sequence of pattern phases. Arms are spawned on
 * entry, then an arm is set splashing, and the pattern waits before deciding whether the other arm
 * splashes too. The number of splashes follows the boss's own phase, alternating arms: one in its
 * first phase, two in its second and three in its third. UpdatePhase sequences the steps,
 * EnterPhase starts each splash, and UpdatePattern reports completion through PatternFinished.
 */
namespace Chasm.Gameplay
{
    using System;

    using Microsoft.Xna.Framework.Graphics;

    using welsalor.common;

    public class UlakSplash : BossPattern
    {
        private Ulak ulak;

        /// <summary>
        /// Arm that splashes next; picked at random in Enter and swapped to the other arm whenever
        /// another splash follows.
        /// </summary>
        private UlakArm chosenArm;

        /// <summary>
        /// Number of times the pattern has handed over to the other arm; reset in Enter.
        /// </summary>
        private int splashCount;

        /// <summary>
        /// Set at the end of Phase3 and returned by UpdatePattern; cleared in Enter.
        /// </summary>
        private bool PatternFinished;

        public UlakSplash(Ulak boss) 
            : base(boss)
        {
            this.ulak = boss;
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
            return this.PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch(this.CurrentPhase)
            {
                case PatternPhase.Phase1: 
                        // Phase1 waits for the chosen arm to reach Idle before it can splash.
                        if(this.chosenArm.State != UlakArm.ArmState.Idle)
                        {
                            return base.UpdatePhase(elapsed);
                        }

                        return PatternPhase.Phase2;
                case PatternPhase.Phase2:
                        // Phase2 lets the splash run just over 1 s before deciding what follows.
                        if (this.ElapsedPhaseTime <= 1.0f)
                        {
                            return base.UpdatePhase(elapsed);
                        }

                        // With the boss in its third phase, splashCount 0 spawns the current arm
                        // and swaps, 1 swaps, and 2 ends, giving three splashes; in its second
                        // phase, 0 swaps and 1 ends, giving two.
                        switch(this.ulak.Phase)
                        {
                            case PatternPhase.Phase1: return PatternPhase.Phase3;
                            case PatternPhase.Phase2:
                                    if(this.splashCount <= 0)
                                    {
                                        break;
                                    }

                                    return PatternPhase.Phase3;
                            case PatternPhase.Phase3:
                                    if(this.splashCount == 0)
                                    {
                                        this.chosenArm.Spawn();                                       
                                    }
                                    else
                                    {
                                        if(this.splashCount > 1)
                                        {
                                            return PatternPhase.Phase3;
                                        }
                                    }
                                    break;
                        }

                        this.splashCount++;
                        this.chosenArm = this.chosenArm == this.ulak.LeftArm ? this.ulak.RightArm : this.ulak.LeftArm;
                        return PatternPhase.Phase1;
                case PatternPhase.Phase3:
                        if (this.ElapsedPhaseTime <= 1.0f)
                        {
                            return base.UpdatePhase(elapsed);
                        }

                        // The pattern finishes 1 s after Phase3 begins.
                        this.PatternFinished = true;
                        return base.UpdatePhase(elapsed);

                case PatternPhase.Phase4:
                        return base.UpdatePhase(elapsed);

                default: throw new ArgumentOutOfRangeException();
            }
        }

        public override void EnterPhase()
        {
            switch (this.CurrentPhase)
            {
                case PatternPhase.Phase2:
                        // Each entry into Phase2 starts exactly one splash on the chosen arm.
                        this.chosenArm.StartState(UlakArm.ArmState.Splashing);
                        break;
                case PatternPhase.Phase1:
                case PatternPhase.Phase3:
                case PatternPhase.Phase4: break;

                default: throw new ArgumentOutOfRangeException();
            }
        }

        public override void Enter()
        {
            this.splashCount = 0;
            // Random draw choosing which arm splashes first.
            if (Utility.RandomBetween(0, 2) == 0)
            {
                this.chosenArm = this.ulak.LeftArm;    
            }
            else
            {
                this.chosenArm = this.ulak.RightArm;
            }

            // Only the chosen arm appears in the boss's first phase; later phases spawn both,
            // since the splashes alternate between them.
            if(this.ulak.Phase == PatternPhase.Phase1)
            {
                this.chosenArm.Spawn();
            }
            else
            {
                this.ulak.LeftArm.Spawn();
                this.ulak.RightArm.Spawn();
            }

            this.PatternFinished = false;
            this.IntializePhase1();
        }

        public override void Exit()
        {
            // Hands the boss back to Idle only if it survived the pattern.
            if (this.ulak.IsAlive)
            {
                this.ulak.ChangeState(EnemyState.Idle);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            switch(this.CurrentPhase)
            {
                case PatternPhase.Phase1:
                case PatternPhase.Phase2:
                case PatternPhase.Phase3:
                case PatternPhase.Phase4:
                        base.Draw(sb);
                        break;

                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
