/*
 * Runs a boss statue's death sequence as a four-phase pattern. Phase 1 moves the statue to the
 * room's horizontal centre at its original height and advances when Seek reports Hover. Phase 2
 * waits a tenth of a second and plays a cracking sound. Phase 3 plays three crumble animations in
 * order, then hides the statue and scatters dust, rocks and head pieces. Phase 4 waits two seconds
 * and sets PatternFinished, which UpdatePattern returns to signal completion.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    class StatueDeath : BossPattern
    {
        /// <summary>
        /// The same object passed to the base constructor, kept typed as BossStatue for its
        /// statue-specific members.
        /// </summary>
        private BossStatue statue;

        private bool warning;

        private Animation2D _boss_statue_death1;
        private Animation2D _boss_statue_death2;
        private Animation2D _boss_statue_death3;



        /// <summary>
        /// Cleared in Enter and set two seconds into Phase 4; UpdatePattern returns it to the
        /// caller.
        /// </summary>
        public bool PatternFinished;
        private Vector2 playerPosition;

        public StatueDeath(BossStatue boss)
            : base(boss)
        {
            statue = boss;
        }

        public override void LoadAnimation()
        {
            // The three crumble stages, played one after another in Phase 3.
            _boss_statue_death1 = Database.GetAnimationPooled("boss_statue_head_crumble1");
            _boss_statue_death2 = Database.GetAnimationPooled("boss_statue_head_crumble2");
            _boss_statue_death3 = Database.GetAnimationPooled("boss_statue_head_crumble3");


            base.LoadAnimation();
        }

        public override void Initialize()
        {

        }

        public override bool PatternReady()
        {
            // The death pattern has no precondition and can always start.
            return true;
        }

        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:

                    // Seek steps the statue toward the target set in EnterPhase; the state it
                    // returns shows when the statue has arrived.
                    var state = statue.Seek(elapsed);

                    // Applies this pattern's Velocity to the statue's float position each frame.
                    statue.PositionF += Velocity;

                    if (state == EnemyState.Hover)
                    {
                        return PatternPhase.Phase2;
                    }

                    break;

                case PatternPhase.Phase2:

                    // Short pause after arriving, before cracking starts.
                    if (ElapsedPhaseTime > .1f)
                    {
                        SoundHelper.PlayPositional(SoundNames.CRACKS_FORMING_LOWEND, Position, .9f);
                        return PatternPhase.Phase3;

                    }
                    break;

                case PatternPhase.Phase3:
                    
                    // On the first Phase 3 frame the statue is still on its idle animation, so
                    // crumble stage 1 starts and the timer that gates the next stage is reset.
                    if (CurrentAnimation == statue.IdleAnimation)
                    {
                        ElapsedPatternTime = 0f;
                        PlayAnimation(_boss_statue_death1);
                    }
                    else if(CurrentAnimation == _boss_statue_death1 && CurrentAnimation.IsFinished && ElapsedPatternTime > 1f)
                    {
                        ElapsedPatternTime = 0f;
                        // Each stage waits both for its animation to finish and for more than one
                        // second since it started, so a short animation holds its last frame until
                        // that second has passed.
                        PlayAnimation(_boss_statue_death2);
                    }

                    else if (CurrentAnimation == _boss_statue_death2 && CurrentAnimation.IsFinished && ElapsedPatternTime > 1f)
                    {
                        ElapsedPatternTime = 0f;
                        PlayAnimation(_boss_statue_death3);
                    }
                    else if(CurrentAnimation == _boss_statue_death3 && CurrentAnimation.IsFinished  && ElapsedPatternTime > 1f)
                    {
                        ElapsedPatternTime = 0;
                        // The final stage is done: switch to Phase 4 and hide the intact statue so
                        // the debris spawned below stands in for it. The timer reset just above
                        // makes Phase 4's two seconds count from here.
                        ChangePhase(PatternPhase.Phase4);
                        statue.Opacity = 0f;
                        // Offsets from GroundPosition, with negative Y upward. Entry i spawns the
                        // particle boss_statue_headpiece_(i+1), so the 24 entries pair with
                        // sprites numbered 1 to 24.
                        var statueHeadVectors = new[]
                        {
                            new Vector2(-47, -1),
                            new Vector2(-20, 0),
                            new Vector2(5, 0),

                            new Vector2(-47, -20),
                            new Vector2(-28, -23),
                            new Vector2(-9, -19),
                            new Vector2(3, -22),
                            new Vector2(25, -16),

                            new Vector2(-3, -53),
                            new Vector2(-36, -53),
                            new Vector2(-47, -49),
                            new Vector2(16, -43),
                            new Vector2(30, -58),

                            new Vector2(-20, -61),
                            new Vector2(1, -65),

                            new Vector2(-47, -71),
                            new Vector2(-29, -81),
                            new Vector2(0, -74),

                            new Vector2(-46, -90),
                            new Vector2(24, -90),
                            new Vector2(-41, -101),
                            new Vector2(9, -109),
                            new Vector2(-18, -95),

                            new Vector2(-8, -120)
                        };

                        SoundHelper.PlayPositional(SoundNames.GOLUM_GROUND_POUND, statue.Position, 1f);
                        // Ground-pound sound and camera shake mark the collapse.
                        GlobalShare.Camera.CameraShake(0.3f, 60, 2);

                        // Nine large dust puffs at fixed offsets spread over the statue's height,
                        // up to 110 px above the ground point.
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                        statue.GroundPosition + new Vector2(0, -110), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(-33, -90), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(0, -80), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(33, -90), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(-33, -54), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(0, -42), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(33, -54), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(-24, -18), true);

                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_dust_large_statue"),
                         statue.GroundPosition + new Vector2(24, -18), true);


                        // Spawns 24 rock particles, each at a random offset of up to 48 px
                        // sideways and up to 120 px vertically from GroundPosition. Each is
                        // launched with a vertical speed between -3 and -2 and a sideways speed of
                        // up to 2.5 either way.
                        for (int i = 0; i < 24; i++)
                        {
                            GlobalShare.World.ParticleManager.AddAnimatedParticle("prop_gardens_rock4", statue.GroundPosition.Subtract(Utility.RandomBetween(-48, 48), Utility.RandomBetween(0, 120)), new Vector2(Utility.RandomBetween(-2.5f, 2.5f), Utility.RandomBetween(-3f,-2f)));
                        }

                        for (int i = 0; i < statueHeadVectors.Length; i++)
                        {
                            // Each head piece starts at its listed offset and gets the same random
                            // launch range as the rocks.
                            GlobalShare.World.ParticleManager.AddAnimatedParticle("boss_statue_headpiece_" + (i +1), statue.GroundPosition.Add(statueHeadVectors[i]),  new Vector2(Utility.RandomBetween(-2.5f, 2.5f), Utility.RandomBetween(-3f, -2f)));
                        }
                    }

                    

                    break;

                case PatternPhase.Phase4:


                    // Two seconds after the collapse, the pattern reports itself finished.
                    if (ElapsedPatternTime > 2f)
                    {
                        PatternFinished = true;
                    }

                    break;

                default:
                    // Only Phase1 to Phase4 are handled; any other phase throws.
                    throw new ArgumentOutOfRangeException();
            }
            return base.UpdatePhase(elapsed);
        }


        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:

                    // Horizontal centre of the room, at the statue's original height.
                    Vector2 target = new Vector2(statue.RoomBounds.Center.X, statue.OriginalY);
                    statue.GotoPosition(target, .3f, 2.5f, 0.5f, 5f, true, false, true);
                    // Clears leftover motion so the approach starts from rest.
                    statue.Velocity = Vector2.Zero;
                    statue.LastVelocity = Vector2.Zero;
                    break;

                case PatternPhase.Phase2:
                // Later phases need no setup on entry; their work happens in UpdatePhase.
                case PatternPhase.Phase3:
                case PatternPhase.Phase4:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Enter()
        {
            PatternFinished = false;
            // Resets completion so the pattern can run again.
            playerPosition = GlobalShare.LocalPlayer.Position;

            IntializePhase1();
            
        }

        public override void Exit()
        {

        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            if (warning)
            {
                sb.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(Position.X - 3, Position.Y -44), Color.Red, 0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
            }

        }
    }
}
