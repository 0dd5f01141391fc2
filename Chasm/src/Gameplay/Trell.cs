/*
 * Drives a boss that opens with a scripted intro, fights by cycling attack patterns, blocks
 * projectiles while idle, and plays a timed death sequence. Initialize builds two PatternCombo
 * orderings of the same seven pattern objects, so any state a pattern keeps carries over between
 * the combos. IntroSequence and DeathSequence each advance a PatternPhase field once per update,
 * using ElapsedStateTime or animation completion, and return true only at their last step.
 * ChildCount ties the boss to TrellSummon: the summon adds one per archer it spawns, ChildKilled
 * removes one, and the summon is ready only while the count is zero. Hit and Update share the
 * block animation: Hit starts it, and Update returns to idle when it ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [ScriptEntity(true)]
    [Category("Keep")]
    public class Trell : Boss, IEnemyParent
    {
        /// <summary>
        /// These private intro and death animations are filled by LoadAnimations, and the sequences
        /// below compare CurrentAnimation to them by reference to tell which sub-step is running.
        /// </summary>
        Animation2D introStandAnimation;
        Animation2D introFlipcapeAnimation;
        Animation2D introPullswordStartAnimation;
        Animation2D introPullswordLoopAnimation;
        Animation2D introPullswordAnimation;
        Animation2D introHopStartAnimation;
        Animation2D introHopUpAnimation;
        Animation2D introHopDownAnimation;
        Animation2D introHopLandAnimation;
        Animation2D deathDropswordAnimation;
        Animation2D deathPainAnimation;
        Animation2D deathEnergyStartAnimation;
        Animation2D deathEnergyLoopAnimation;
        Animation2D deathEnergyEndAnimation;
        Animation2D deathCollapseAnimation;
        /// <summary>
        /// The intro reuses the taunt animations. Hit and Update compare against boss_trell_block
        /// to tell whether a block is in progress.
        /// </summary>
        public Animation2D boss_trell_taunt_enter;
        public Animation2D boss_trell_taunt_exit;
        public Animation2D boss_trell_taunt_loop;
        public Animation2D boss_trell_block;

        /// <summary>
        /// Kill sets this to Phase1, and DeathSequence moves it forward.
        /// </summary>
        private PatternPhase deathPhase;
        /// <summary>
        /// Initialize sets this to Phase1. IntroSequence moves it through Phase1 to Phase8.
        /// </summary>
        private PatternPhase introPhase;
        /// <summary>
        /// During Phase6 this is the rising speed in pixels per update, and Y is reduced by it.
        /// Phase7 then reuses it as the falling speed, starting from the non-positive value Phase6
        /// left.
        /// </summary>
        private float hopVelocity;
        /// <summary>
        /// Initialize sets this to true. It is cleared once the player comes within 100 pixels
        /// horizontally, and until then the intro timer does not run.
        /// </summary>
        private bool DoWaitForPlayerDistance;
        /// <summary>
        /// Counts the summoned children still alive. TrellSummon adds to it and ChildKilled
        /// subtracts. Nothing here clamps it at zero.
        /// </summary>
        public int ChildCount;


        public Trell()
        {
            InitializeBody(20, 47);
        }

        public override void Initialize(EnemyInfo info)
        {
            Console.WriteLine("SpawnPoint : x:{0} Y:{1}", Position.X, Position.Y);
            // The guard keeps a second Initialize from appending two more combos. The same seven
            // pattern instances appear in both lists, in different orders.
            if (Patterns.Count == 0)
            {
                var combo = new TrellAttackCombo(this);
                var spin = new TrellSpinAttack(this);
                var summon = new TrellSummon(this);
                var throws = new TrellAxeThrow(this);
                var taunt = new TrellTaunt(this);
                var lung = new TrellStabDash(this);
                var stab = new TrellGroundStab(this);
                Patterns.Add(new PatternCombo(new List<BossPattern>() { combo, throws, lung, taunt, stab, spin, summon }));
                Patterns.Add(new PatternCombo(new List<BossPattern>() { lung, throws, combo, taunt, summon, stab, spin }));
            }
            // The base call runs before the assignments below, so the facing, height and animation
            // set here are the ones the intro starts from.
            base.Initialize(info);
            Facing = Direction.Left;
            // The intro starts with the boss at Y 136. Phase7 later drops it onto a floor at Y
            // 176.
            PositionF = new Vector2(Position.X, 136);
            CurrentAnimation = introStandAnimation;
            introPhase = PatternPhase.Phase1;
            DoWaitForPlayerDistance = true;
        }

        public void ChildKilled(Enemy child)
        {
            // Called for each child that dies. A lower count lets TrellSummon.PatternReady return
            // true again.
            ChildCount--;
        }

        public override void Kill(DamageInfo info)
        {
            // The base kill runs first. Then the death sequence is armed with Phase1 and the
            // sword-drop animation, and the spawn manager's KillAll is called.
            base.Kill(info);
            deathPhase = PatternPhase.Phase1;
            PlayAnimation(deathDropswordAnimation);
            GlobalShare.World.SpawnManager.KillAll();
        }

        protected override void LoadAnimations()
        {
            // Each animation is fetched by name from the pooled database before
            // base.LoadAnimations runs.
            IdleAnimation = Database.GetAnimationPooled("boss_trell_idle");
            introStandAnimation = Database.GetAnimationPooled("boss_trell_intro_stand");
            introFlipcapeAnimation = Database.GetAnimationPooled("boss_trell_intro_flipcape");
            introPullswordStartAnimation = Database.GetAnimationPooled("boss_trell_intro_pullsword_start");
            introPullswordLoopAnimation = Database.GetAnimationPooled("boss_trell_intro_pullsword_loop");
            introPullswordAnimation = Database.GetAnimationPooled("boss_trell_intro_pullsword");
            introHopStartAnimation = Database.GetAnimationPooled("boss_trell_intro_hop_start");
            introHopUpAnimation = Database.GetAnimationPooled("boss_trell_intro_hop_up");
            introHopDownAnimation = Database.GetAnimationPooled("boss_trell_intro_hop_down");
            introHopLandAnimation = Database.GetAnimationPooled("boss_trell_intro_hop_land");
            deathDropswordAnimation = Database.GetAnimationPooled("boss_trell_death_dropsword");
            deathPainAnimation = Database.GetAnimationPooled("boss_trell_death_painloop");
            deathEnergyStartAnimation = Database.GetAnimationPooled("boss_trell_death_spillenergy_start");
            deathEnergyLoopAnimation = Database.GetAnimationPooled("boss_trell_death_spillenergy_loop");
            deathEnergyEndAnimation = Database.GetAnimationPooled("boss_trell_death_spillenergy_end");
            deathCollapseAnimation = Database.GetAnimationPooled("boss_trell_death_collapse");

            boss_trell_taunt_enter = Database.GetAnimationPooled("boss_trell_taunt_enter");
            boss_trell_taunt_exit = Database.GetAnimationPooled("boss_trell_taunt_exit");
            boss_trell_taunt_loop = Database.GetAnimationPooled("boss_trell_taunt_loop");
            boss_trell_block = Database.GetAnimationPooled("boss_trell_block");
            
            base.LoadAnimations();
        }

        public override void PlayAnimation(Animation2D animation, Action callback = null, bool reverse = false)
        {
            // CurrentAnimation is assigned before Play, so reference checks such as
            // CurrentAnimation == boss_trell_block see the new animation right away.
            CurrentAnimation = animation;
            CurrentAnimation.Play(reverse, callback);
        }

        public override bool Hit(DamageInfo info)
        {
            // Only projectile hits on a living boss are intercepted. Melee hits, and projectiles
            // that land during any animation other than idle or block, go on to base.Hit.
            if (IsAlive && info.Sender is Projectile)
            {
                // While the block plays, every projectile is deflected. The boss turns to the
                // player, two block sounds play, and false is returned without calling base.Hit.
                if (CurrentAnimation == boss_trell_block)
                {
                    FacePlayer();
                    SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0.3f, 400);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.4f, 0.1f, 400);
                    return false;
                }
                else if (CurrentAnimation == IdleAnimation)
                {
                    FacePlayer();
                    PlayAnimation(boss_trell_block);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0.3f, 400);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.4f, 0.1f, 400);
                    return false;
                }
            }
            return base.Hit(info);
        }

        public override bool Update(float elapsed)
        {
            // The block is one-shot. Once it finishes, Update swaps back to idle before
            // base.Update runs, which lets the next projectile during idle start a fresh block.
            if (CurrentAnimation == boss_trell_block)
            {
                if (CurrentAnimation.IsFinished)
                {
                    PlayAnimation(IdleAnimation);
                }
            }
            return base.Update(elapsed);
        }

        /// <summary>
        /// Returns true only when the landing animation of Phase8 finishes. Every other update
        /// returns false.
        /// </summary>
        protected override bool IntroSequence(float elapsed)
        {
            if (DoWaitForPlayerDistance)
            {
                // Only horizontal distance counts, so the player's height does not matter for the
                // trigger.
                if (GlobalShare.LocalPlayer.PositionF.DistanceX(PositionF) < 100)
                {
                    DoWaitForPlayerDistance = false;

                    // close the door, fade out the music
                    GlobalShare.World.CurrentRoom.CloseVeticalDoors();
                    GlobalShare.MusicPlayer.FadeOut(1);
                }
                // Returning here also skips the ElapsedStateTime increment, so Phase1's one-second
                // delay counts from the moment the player comes close.
                return false;
            }

            ElapsedStateTime += elapsed;
            switch (introPhase)
            {
                case PatternPhase.Phase1:
                    // Phase1 is a one-second pause before the stand-up animation.
                    if (ElapsedStateTime > 1f)
                    {
                        introPhase = PatternPhase.Phase2;
                        PlayAnimation(introStandAnimation);
                    }
                    break;
                case PatternPhase.Phase2:
                    // IsNewFrame makes the stand sound play once, on the update that enters frame
                    // 3, rather than on every update spent in that frame.
                    if (CurrentAnimation == introStandAnimation && CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 3)
                    {
                        SoundHelper.PlayPositional(SoundNames.TRELL_STAND, Position, 1.0f, 0f, 400);
                    }
                    if (CurrentAnimation.IsFinished)
                    {
                        // The timer is reset here so that Phase3's 0.65-second cape flip is
                        // measured from this point.
                        ElapsedStateTime = 0;
                        introPhase = PatternPhase.Phase3;
                        PlayAnimation(introFlipcapeAnimation);
                        SoundHelper.PlayPositional(SoundNames.TRELL_CAPE_FLIP, Position, 0.8f, 0f, 400);
                    }
                    break;
                case PatternPhase.Phase3:
                    // Phase3 has sub-steps picked by the current animation. The cape flip lasts
                    // 0.65 seconds, the pull-sword start runs to its end, and its loop holds for
                    // 0.3 seconds before the full pull plays and Phase4 begins.
                    if (CurrentAnimation == introFlipcapeAnimation)
                    {
                        if (ElapsedStateTime > 0.65f)
                        {
                            PlayAnimation(introPullswordStartAnimation);
                        }
                    }
                    else if (CurrentAnimation == introPullswordStartAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            ElapsedStateTime = 0;
                            PlayAnimation(introPullswordLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == introPullswordLoopAnimation)
                    {
                        if (ElapsedStateTime > 0.3f)
                        {
                            SoundHelper.PlayPositional(SoundNames.TRELL_PULL_SWORD, Position, 0.7f, 0f, 400);
                            PlayAnimation(introPullswordAnimation);
                            introPhase = PatternPhase.Phase4;
                        }
                    }
                    break;
                case PatternPhase.Phase4:
                    // Both checks run in the same update. The first moves from the sword pull to
                    // the hop start, and the second fires once the hop start has finished.
                    if (CurrentAnimation == introPullswordAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(introHopStartAnimation);
                    }
                    if (CurrentAnimation == introHopStartAnimation && CurrentAnimation.IsFinished)
                    {
                        introPhase = PatternPhase.Phase5;
                        PlayAnimation(boss_trell_taunt_enter);
                    }
                    break;
                case PatternPhase.Phase5:
                    // Phase5 runs the taunt: enter to the end, a loop held for 2 seconds, then
                    // exit. The last branch catches the finished exit and launches the hop.
                    if (CurrentAnimation == boss_trell_taunt_enter)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            ElapsedStateTime = 0;
                            PlayAnimation(boss_trell_taunt_loop);
                            SoundHelper.PlayPositional(SoundNames.TRELL_TAUNT_LAUGH, Position, 0.65f, 0.15f, 400);
                        }
                    }
                    else if (CurrentAnimation == boss_trell_taunt_loop)
                    {
                        if (ElapsedStateTime > 2)
                        {
                            PlayAnimation(boss_trell_taunt_exit);
                        }
                    }
                    else if (CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(introHopUpAnimation);
                        SoundHelper.PlayPositional(SoundNames.JUMP, Position, 1.0f, 0f, 400);
                        // The jump effect is placed one pixel below the body's bottom edge, found
                        // as the centre Y plus HalfHeight plus 1.
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Jump, new Vector2(Position.X, Position.Y + HalfHeight + 1));
                        // Setting hopVelocity to 3 and moving to Phase6 starts the rise.
                        hopVelocity = 3;
                        introPhase = PatternPhase.Phase6;
                    }
                    break;
                case PatternPhase.Phase6:
                    // Rising continues only while hopVelocity stays positive. Each update moves it
                    // toward 0 with Utility.HeadToFloat, and the first update that finds it at or
                    // below 0 switches to the falling animation.
                    if (hopVelocity > 0)
                    {
                        PositionF.Y -= hopVelocity;
                        hopVelocity = Utility.HeadToFloat(hopVelocity, 0, 0.3f);
                    }
                    else
                    {
                        PlayAnimation(introHopDownAnimation);
                        introPhase = PatternPhase.Phase7;
                    }
                    break;
                case PatternPhase.Phase7:
                    // The falling speed is moved toward GameSettings.Gravity and added to Y, since
                    // a larger Y is lower on screen.
                    hopVelocity = Utility.HeadToFloat(hopVelocity, GameSettings.Gravity, 0.25f);
                    PositionF.Y += hopVelocity;

                    // The intro uses a fixed floor height. On contact, PositionF is snapped so the
                    // body rests at groundY - HalfHeight - 1, which keeps the landing spot the
                    // same whatever the last step overshot.
                    float groundY = 176;

                    if (GroundPosition.Y >= groundY)
                    {
                        SoundHelper.PlayPositional(SoundNames.LAND, Position, 1f, 0, 400);
                        PositionF = new Vector2(Position.X, groundY - HalfHeight - 1);
                        // Three dust puffs spread across the landing point, at -6, 0 and +6 pixels
                        // horizontally.
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X, GroundPosition.Y));
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X - 6, GroundPosition.Y));
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X + 6, GroundPosition.Y));
                        introPhase = PatternPhase.Phase8;
                        PlayAnimation(introHopLandAnimation);
                    }

                    break;
                case PatternPhase.Phase8:
                    if (CurrentAnimation.IsFinished)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// This accumulates time between explosion bursts in death Phase2 and is set back to 0 at
        /// each burst. It is never reset outside that phase.
        /// </summary>
        float deathSoundElapsed;
        protected override bool DeathSequence(float elapsed)
        {
            // The timer is reset at most phase changes below. The Phase3 to Phase4 change is the
            // exception, where it is reset only once the energy-end animation finishes.
            ElapsedStateTime += elapsed;
            switch (deathPhase)
            {
                case PatternPhase.Phase1:
                    if (ElapsedStateTime > 0.75f)
                    {
                        PlayAnimation(deathPainAnimation);
                        deathPhase = PatternPhase.Phase2;
                        ElapsedStateTime = 0;
                    }
                    break;
                case PatternPhase.Phase2:
                    // Every 0.15 seconds, over 3 seconds (about 20 bursts), a death sound plays,
                    // the camera shakes, and a big explosion appears at a random offset of up to
                    // 20 pixels on each axis.
                    deathSoundElapsed += elapsed;
                    if (deathSoundElapsed > 0.15f)
                    {
                        deathSoundElapsed = 0;
                        SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400);
                        GlobalShare.Camera.CameraShake(0.1f, 100, 2);
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Position.X + welsalor.common.Utility.RandomBetween(-20, 20), Position.Y + welsalor.common.Utility.RandomBetween(-20, 20)));
                    }
                    if (ElapsedStateTime > 3)
                    {
                        PlayAnimation(deathEnergyStartAnimation);
                        deathPhase = PatternPhase.Phase3;
                        ElapsedStateTime = 0;
                        SoundHelper.PlayPositional(SoundNames.TRELL_DEATH, Position, 0.6f, 0, 400);
                    }
                    break;
                case PatternPhase.Phase3:
                    // The loop replaces the start animation once it ends. After 2 seconds the end
                    // animation plays either way, even if the loop never started.
                    if (CurrentAnimation == deathEnergyStartAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(deathEnergyLoopAnimation);
                    }
                    if (ElapsedStateTime > 2)
                    {
                        PlayAnimation(deathEnergyEndAnimation);
                        deathPhase = PatternPhase.Phase4;
                    }
                    break;
                case PatternPhase.Phase4:
                    if (CurrentAnimation.IsFinished)
                    {
                        deathPhase = PatternPhase.Phase5;
                        ElapsedStateTime = 0;
                        PlayAnimation(deathCollapseAnimation);
                    }
                    break;
                case PatternPhase.Phase5:
                    // The flames fire once, on the update where the timer passes 1.45 seconds
                    // (1.75 minus 0.3). ElapsedStateTime already includes this update's elapsed.
                    // For example, with elapsed at 0.016 and the timer at 1.44, the test sees 1.44
                    // < 1.45 and 1.456 >= 1.45, so it fires. At 1.75 seconds the sequence reports
                    // done.
                    float explodeTime = 1.75f;
                    float flameSoundTime = 0.3f;
                    if (ElapsedStateTime < explodeTime - flameSoundTime && (ElapsedStateTime + elapsed) >= explodeTime - flameSoundTime)
                    {
                        PlayDeathFlames();
                    }
                    if (ElapsedStateTime >= explodeTime)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            if (CurrentCombo != null && CurrentCombo.CurrentPattern != null)
            {
                // The pattern's ToString output is split on '.' and only its last segment is
                // drawn. The current phase is drawn 10 pixels below that.
                string[] type1 = this.CurrentCombo.CurrentPattern.ToString().Split(new char[] { '.' });
                spriteBatch.DrawString(GlobalShare.Font_Small, type1[type1.Length - 1], this.GroundPosition + new Vector2(0, 10), Color.White);
                spriteBatch.DrawString(GlobalShare.Font_Small, this.CurrentCombo.CurrentPattern.CurrentPhase.ToString(), this.GroundPosition + new Vector2(0, 20), Color.White);
            }
        }
    }
}
