/*
 * Stages the boss's death as a phased pattern, starting when Enter puts the head below the room's
 * bottom centre, aims it 50 pixels above that bottom edge and fills BodyInfos. UpdatePattern then
 * steps through phases 1 to 5, and through phases 1 to 3 UpdateExplosions sets off explosions
 * along the body. Phase 2 raises the head and bursts rocks once it clears the ground, and phase 3
 * uses UpdateDeathFlames to mark the head and then each segment dead while the body coasts to a
 * stop. Phase 4 waits while Draw fades the flesh layer, and phase 5 sinks every segment, returning
 * true once all are below ground. Draw reads the DrawShell flags in BodyInfos (index 0 for the
 * head, i + 1 for body part i) to swap live sprites for dead armor and flesh.
 */
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Gameplay.BossPatterns
{
    public class DeathSequence : BossPattern
    {
        /// <summary>
        /// Per-part death flag; once DrawShell is set, Draw shows the dead armor (and, before phase
        /// 5, the flesh) sprite instead of the live animation.
        /// </summary>
        private class bodyInfo
        {
            public bool DrawShell;
        }

        /// <summary>
        /// Must be a BossMaggot: the as-cast yields null for any other Boss, and every update and
        /// draw path dereferences this field.
        /// </summary>
        private readonly BossMaggot maggot;
        public Animation2D boss_catakiller_bodyparts_dead_armor1;
        public Animation2D boss_catakiller_bodyparts_dead_armor2;
        public Animation2D boss_catakiller_bodyparts_dead_armor3;
        public Animation2D boss_catakiller_bodyparts_dead_flesh;
        public Animation2D boss_catakiller_head_dead_armor;
        public Animation2D boss_catakiller_head_dead_flesh;
        private AtlasTexture crackTexture;
        private float deathAlpha;
        public int damage = 16;
        /// <summary>
        /// Next BodyInfos entry to mark dead; 0 is the head and k marks body part k - 1.
        /// </summary>
        private int deathIndex;
        private bool inDirt;
        /// <summary>
        /// Countdown in seconds to the next death mark; it starts at zero, so the first mark in
        /// phase 3 fires on the first update.
        /// </summary>
        private float nextFlame;
        /// <summary>
        /// Seconds accumulated since the last explosion burst.
        /// </summary>
        private float nextFlame2;
        private Vector2 offset;
        private Vector2 originalPosition;
        /// <summary>
        /// Keeps the rock burst in phase 2 to a single time.
        /// </summary>
        private bool projectilesLaunched;
        /// <summary>
        /// Delay in seconds that phase 1 counts down before the body starts moving.
        /// </summary>
        private float startime;

        /// <summary>
        /// Enter adds nine entries, so Draw can index the head plus eight body parts.
        /// </summary>
        private readonly List<bodyInfo> BodyInfos = new List<bodyInfo>();
        /// <summary>
        /// Length in seconds of phase 4, over which the flesh layer fades from opaque to invisible.
        /// </summary>
        private float fleshAlphaMaxElapsed = 1.5f;
        /// <summary>
        /// Noise texture bound to texture slot 1 for the dissolve shader.
        /// </summary>
        private Texture2D _cloud;

        public DeathSequence(Boss boss) : base(boss)
        {
            maggot = boss as BossMaggot;
        }

        public override void Initialize()
        {
            // Cached atlas entry for cracks; nothing else here reads it.
            crackTexture = Database.TextureAtlas["Entity/cracks"];
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();

            boss_catakiller_bodyparts_dead_armor1 = Database.GetAnimationPooled("boss_catakiller_bodyparts_dead_armor1");
            boss_catakiller_bodyparts_dead_armor2 = Database.GetAnimationPooled("boss_catakiller_bodyparts_dead_armor2");
            boss_catakiller_bodyparts_dead_armor3 = Database.GetAnimationPooled("boss_catakiller_bodyparts_dead_armor3");
            boss_catakiller_bodyparts_dead_flesh = Database.GetAnimationPooled("boss_catakiller_bodyparts_dead_flesh");
            boss_catakiller_head_dead_armor = Database.GetAnimationPooled("boss_catakiller_head_dead_armor");
            boss_catakiller_head_dead_flesh = Database.GetAnimationPooled("boss_catakiller_head_dead_flesh");
            // Loaded through the shared content manager rather than the pooled animation database
            // because it is a plain texture.
            _cloud = GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/cloud-bump");
        }

        public override bool PatternReady()
        {
            // The death pattern has no precondition and can start at any time.
            return true;
        }

        /// <summary>
        /// Returns true only on the update in which phase 5 finds every body segment below ground;
        /// every other path returns false.
        /// </summary>
        public override bool UpdatePattern(float elapsed)
        {
            // Explosions keep going through the rise and the marking and stop once the fade
            // begins.
            if (CurrentPhase < PatternPhase.Phase4)
            {
                UpdateExplosions(elapsed);
            }
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    {
                        // With startime set to 0.5 by Enter, the head stays still for about half a
                        // second before position updates are switched on.
                        if (startime <= 0)
                        {
                            ChangePhase(PatternPhase.Phase2);

                            maggot.updatePosition = true;
                        }
                        else
                        {
                            startime -= elapsed;
                        }
                    }
                    break;
                case PatternPhase.Phase2:
                    {
                        // Within 120 pixels of the target the speed is pulled toward 2 with a step
                        // of 0.1, slowing the rise near its end.
                        if (Vector2.Distance(Position, maggot.TargetPosition) < 120)
                        {
                            maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 2f, 0.1f);
                        }
                        if (!inDirt)
                        {
                            // Example: with GroundY 150, a head at Y 160 gives 144 < 150, so it
                            // counts as in the dirt.
                            if (Position.Y - 16 < maggot.GroundY)
                            {
                                inDirt = true;
                            }
                        }
                        else if (!projectilesLaunched)
                        {
                            // The burst waits until the world point check 10 pixels above the head
                            // returns false.
                            if (!GlobalShare.World.PointCheckSimple(Position + new Vector2(0f, -10f), false, false, false))
                            {
                                SoundHelper.Play(SoundNames.CATAKILLER_GROUNDBUST, 0.9f);
                                SoundHelper.Play(SoundNames.CATAKILLER_GROWL, 0.65f, Utility.RandomBetween(0.2f, 0.4f));
                                projectilesLaunched = true;

                                Vector2 vector = new Vector2(maggot.GroundPosition.X, 159);
                                // Fifteen rocks, each randomly one of two props, spread up to 16
                                // pixels either side and thrown upward with vertical speed between
                                // -7 and -3.
                                for (int i = 0; i < 15; i++)
                                {
                                    GlobalShare.World.ParticleManager.AddAnimatedParticle(Utility.RandomBetween(0, 2) == 0 ? "prop_cata_rock6" : "prop_cata_rock4", vector.Add(Utility.RandomBetween(-16f, 16f), 0), new Vector2(Utility.RandomBetween(-2.5f, 2.5f), Utility.RandomBetween(-7f, -3f)));
                                }
                            }
                        }
                        // Returning early skips the chomp-finished check at the end, so the chomp
                        // just started here keeps playing.
                        if (maggot.TargetReached)
                        {
                            PlayAnimation(maggot.ChompAnimation);
                            ChangePhase(PatternPhase.Phase3);
                            inDirt = false;
                            return false;
                        }
                    }
                    break;
                case PatternPhase.Phase3:
                    {
                        // Marking runs first so flag reflects whether the last part was marked
                        // this frame.
                        bool flag = UpdateDeathFlames(elapsed);
                        maggot.updatePosition = false;
                        // The heading eases toward zero by 0.01 a step, and the head and every
                        // segment move by the same heading, so the whole body drifts as one and
                        // slowly stops.
                        maggot.heading = Utility.HeadToPosition(maggot.heading, new Vector2(0f, 0f), 0.01f);
                        maggot.HeadPoint.x += maggot.heading.X;
                        maggot.HeadPoint.y += maggot.heading.Y;
                        maggot.PositionF = new Vector2(maggot.HeadPoint.x, maggot.HeadPoint.y);
                        foreach (WormPart item in maggot.BodyParts)
                        {
                            Vector2 position = item.Position;
                            item.Position = new Vector2(position.X + maggot.heading.X, position.Y + maggot.heading.Y);
                        }
                        // Phase 4 needs both all parts marked and the vertical heading exactly
                        // zero.
                        if (flag && maggot.heading.Y == 0)
                        {
                            ChangePhase(PatternPhase.Phase4);
                        }
                    }
                    break;
                case PatternPhase.Phase4:
                    if (ElapsedPhaseTime >= fleshAlphaMaxElapsed)
                    {
                        {
                            // Rotation updates are turned off so the manual rotation added in
                            // phase 5 is not overridden.
                            maggot.UpdateRotation = false;
                            ChangePhase(PatternPhase.Phase5);
                        }
                    }
                    break;
                case PatternPhase.Phase5:
                    {
                        bool flag = true;

                        // j = -1 is the head and 0 to Count - 1 are body parts; num is the
                        // sideways drift target and num2 the rotation added each update, with the
                        // sign of num2 following num.
                        for (int j = -1; j < maggot.BodyParts.Count; j++)
                        {
                            float num = 0.1f;
                            float num2 = 0.01f;
                            // Example: part 1 gets num -0.7, so num2 becomes -0.01 and it drifts
                            // left while its rotation falls by 0.01 each update; the head and
                            // parts 6 and above use 0.1.
                            if (j == 0)
                            {
                                num = 0.1f;
                            }
                            else if (j == 1)
                            {
                                num = -0.7f;
                            }
                            else if (j == 2)
                            {
                                num = 0.6f;
                            }
                            else if (j == 3)
                            {
                                num = -0.1f;
                            }
                            else if (j == 4)
                            {
                                num = -0.4f;
                            }
                            else if (j == 5)
                            {
                                num = 0.1f;
                            }

                            if (num < 0f)
                            {
                                num2 *= -1f;
                            }

                            // Vertical drift target; positive Y moves the parts down into the
                            // ground.
                            float num3 = 0.9f;
                            if (j == -1) // Head
                            {

                                maggot.heading = Utility.HeadToPosition(maggot.heading, new Vector2(num, num3), 0.03f);
                                maggot.HeadPoint.x += maggot.heading.X;
                                maggot.HeadPoint.y += maggot.heading.Y;
                                maggot.PositionF = new Vector2(maggot.HeadPoint.x, maggot.HeadPoint.y);
                                maggot.Rotation += num2;
                            }
                            else
                            {
                                WormPart wormPart = maggot.BodyParts[j];
                                // Segments start sinking one after another, part j after (j + 1) *
                                // 0.35 seconds, so part 2 starts after 1.05 seconds.
                                if (ElapsedPhaseTime > (j + 1) * 0.35)
                                {
                                    wormPart.heading = Utility.HeadToPosition(wormPart.heading, new Vector2(num, num3), 0.03f);
                                    Vector2 position2 = wormPart.Position;
                                    wormPart.Position = new Vector2(position2.X + wormPart.heading.X, position2.Y + wormPart.heading.Y);
                                    wormPart.SetRotation(wormPart.Rotation + num2);
                                }

                                // Any segment still above GroundY + 15 keeps the pattern running;
                                // the head's position is not checked.
                                if (wormPart.Position.Y < maggot.GroundY + 15)
                                {
                                    flag = false;
                                }
                            }
                        }

                        maggot.UpdateFX(elapsed);

                        if (flag)
                        {
                            return true;
                        }

                    }
                    break;
                case PatternPhase.Phase6:
                case PatternPhase.Phase7:
                case PatternPhase.Phase8:
                case PatternPhase.Phase9:
                case PatternPhase.Phase10:
                case PatternPhase.Phase11:
                case PatternPhase.Phase12:
                case PatternPhase.Phase13:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // After a one-shot chomp ends, the normal head animation takes over.
            if (CurrentAnimation == maggot.ChompAnimation && CurrentAnimation.IsFinished)
            {
                PlayAnimation(maggot.Head);
            }
            return false;
        }

        public override void Enter()
        {
            deathAlpha = 1f;
            // Example: with a room bottom of 300 the head starts at Y 350 and targets Y 250,
            // centred horizontally.
            Position = new Vector2(maggot.RoomBounds.Center.X, maggot.RoomBounds.Bottom + 50);
            originalPosition = Position;
            inDirt = false;
            maggot.TargetPosition = new Vector2(Position.X, maggot.RoomBounds.Bottom - 50);
            maggot.ResetBody();
            maggot.ForceFlip = ForceFlip.None;
            maggot.CurrentSpeed = 2f;
            maggot.Turnspeed = 0.1f;
            maggot.updatePosition = false;
            projectilesLaunched = false;
            // Sets the phase 1 delay that UpdatePattern counts down.
            startime = 0.5f;
            PlayAnimation(maggot.ChompAnimationLoop);

            // A coin flip picks the flip mode and the matching sign of offset.
            if (Utility.Random5050())
            {
                offset = new Vector2(-90, 100);
                maggot.ForceFlip = ForceFlip.Vert;
            }
            else
            {
                offset = new Vector2(90, 100);
                maggot.ForceFlip = ForceFlip.NotVert;
            }

            for (int i = 0; i < 9; i++)
            {
                BodyInfos.Add(new bodyInfo());
            }

            // Starts the pattern in phase 1.
            IntializePhase1();
        }

        public void UpdateExplosions(float elapsed)
        {
            List<WormPart> bodyParts = maggot.BodyParts;
            nextFlame2 += elapsed;
            // Example: at 60 updates a second, 0.22 seconds is passed about every 14 updates; the
            // counter resets to zero, so any overshoot is dropped.
            if (nextFlame2 > 0.22f)
            {
                nextFlame2 = 0f;
                SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);
                GlobalShare.Camera.CameraShake(0.1f, 100f, 2);
                foreach (WormPart current in bodyParts)
                {
                    Vector2 position = current.Position;
                    // Only parts at or above ground level (Y no greater than GroundY) get an
                    // explosion, placed within 30 pixels of the part.
                    if (position.Y <= maggot.GroundY)
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(position.X + Utility.RandomBetween(-30, 30), position.Y + Utility.RandomBetween(-30, 30)), true, 0f, null, false, null);
                    }
                }
            }

        }

        /// <summary>
        /// Marks one part dead every 0.3 seconds, the head first and then each body part in order,
        /// and returns true once deathIndex has passed the body count. With 8 body parts that is 9
        /// marks, with the last at about 2.4 seconds.
        /// </summary>
        public bool UpdateDeathFlames(float elapsed)
        {
            List<WormPart> bodyParts = maggot.BodyParts;
            if (deathIndex <= bodyParts.Count)
            {
                nextFlame -= elapsed;
                if (nextFlame <= 0)
                {
                    SoundHelper.PlayPositional(SoundNames.DIE_SMALL, Position, 0.2f, 0f, 400f);
                    SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);
                    // Setting the flag here is what makes Draw switch this part to its dead
                    // sprites.
                    BodyInfos[deathIndex].DrawShell = true;
                    Vector2 vector = new Vector2();
                    if (deathIndex == 0)
                    {
                        vector = Position;
                    }
                    else
                    {
                        vector = bodyParts[deathIndex - 1].Position;
                    }

                    // The 20 death effects appear only when the part is at or above ground, while
                    // the camera shake and blood burst happen every time.
                    if (vector.Y <= maggot.GroundY)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.EnemyDeath_Effect, new Vector2(vector.X + Utility.RandomBetween(-20, 20), vector.Y + Utility.RandomBetween(-20, 20)));
                        }
                    }
                    maggot.CameraShake(0.1f);
                    // The blood burst covers a 32 by 32 box centred on the part, with 64 particles
                    // shading from black to red.
                    GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)vector.X - 16, (int)vector.Y - 16, 32, 32), 64, Color.Black, ColorPalette.UIRed, 1f);
                    nextFlame = 0.3f;
                    deathIndex++;
                }
            }
            else
            {
                return true;
            }
            return false;

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn until Enter has filled BodyInfos.
            if (BodyInfos.Count == 0)
            {
                return;
            }
            base.Draw(spriteBatch);
            Color color = Color.White;
            float rotation = maggot.Rotation;
            List<WormPart> bodyParts = maggot.BodyParts;
            // Draw always handles exactly eight body parts plus the head.
            int num = 8;
            SpriteEffects effects = maggot.effects;

            Color color2 = color;
            // The flesh layer is drawn under the armor only through phase 4; in phase 4 its alpha
            // falls linearly, so 0.75 seconds in gives 1 - 0.75 / 1.5 = 0.5.
            if (CurrentPhase <= PatternPhase.Phase4)
            {
                float num2 = 1f;
                if (CurrentPhase == PatternPhase.Phase4)
                {
                    num2 = 1f - ElapsedPhaseTime / fleshAlphaMaxElapsed;
                }

                // Drawn from the last part back to the first, so parts nearer the head overlap
                // those behind them.
                for (int i = num - 1; i >= 0; i--)
                {
                    Vector2 position = bodyParts[i].Position;
                    if (BodyInfos[i + 1].DrawShell)
                    {
                        // Positions are truncated to whole pixels to keep the sprites
                        // pixel-aligned.
                        boss_catakiller_bodyparts_dead_flesh.Draw(spriteBatch, new Vector2((int)position.X, (int)(position.Y)), effects, Vector2.Zero, bodyParts[i].Rotation, color2 * num2, bodyParts[i].Scale);
                    }
                }

                if (BodyInfos[0].DrawShell)
                {
                    boss_catakiller_head_dead_flesh.Draw(spriteBatch, Position, effects, Vector2.Zero, rotation, color2 * num2, 1f);
                }
            }

            // The armor pass uses the dead armor sprite for marked parts and the live animation
            // for the rest.
            for (int i = num - 1; i >= 0; i--)
            {
                Vector2 position = bodyParts[i].Position;
                if (BodyInfos[i + 1].DrawShell)
                {
                    boss_catakiller_bodyparts_dead_armor1.Draw(spriteBatch, new Vector2((int)position.X, (int)(position.Y)), effects, Vector2.Zero, bodyParts[i].Rotation, color2, bodyParts[i].Scale);
                }
                else
                {
                    bodyParts[i].Animation.Draw(spriteBatch, new Vector2((int)position.X, (int)(position.Y)), effects, Vector2.Zero, bodyParts[i].Rotation, color, bodyParts[i].Scale);
                    if (GlobalShare.Debug)
                    {
                        // Debug builds draw a marker at each live part's position.
                        bodyParts[i].Position.DrawPosition(spriteBatch, Color.Red);
                    }
                }
            }

            if (BodyInfos[0].DrawShell)
            {
                // The head shows its dead armor once marked, or else whatever animation is
                // current.
                boss_catakiller_head_dead_armor.Draw(spriteBatch, Position, effects, Vector2.Zero, rotation, color2, 1f);
            }
            else
            {
                if (CurrentAnimation != null)
                {
                    CurrentAnimation.Draw(spriteBatch, Position, effects, Vector2.Zero, rotation, color, 1f);
                }
            }
        }

        /// <summary>
        /// Restarts the sprite batch in Immediate mode with the dissolve effect, so the parameters
        /// and the texture in slot 1 apply to the draw that follows. It has to be paired with
        /// DisolveEffectEnd to get the normal batch back.
        /// </summary>
        internal void DisolveEffectStart(SpriteBatch spriteBatch, float value)
        {
            if (GlobalShare.DissolveEffect != null)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, GlobalShare.DissolveEffect, GlobalShare.CurrentMatrix);


                // Sets the shader's edge width, dissolve level and the two edge colours.
                GlobalShare.DissolveEffect.Parameters["_Edges"].SetValue(0.01f);
                GlobalShare.DissolveEffect.Parameters["_Level"].SetValue(0.3f);
                GlobalShare.DissolveEffect.Parameters["_EdgeColour1"].SetValue(Color.Black.ToVector4());
                GlobalShare.DissolveEffect.Parameters["_EdgeColour2"].SetValue(Color.OrangeRed.ToVector4());

                GlobalShare.DissolveEffect.GraphicsDevice.Textures[1] = _cloud;

                spriteBatch.Draw(boss_catakiller_bodyparts_dead_flesh.Info.AtlasTexture.Wrap.Texture, new Vector2(-100, -600), Color.White);
            }
        }

        /// <summary>
        /// Ends the dissolve batch and reopens a Deferred batch with no effect under the same
        /// transform matrix.
        /// </summary>
        internal void DisolveEffectEnd(SpriteBatch spriteBatch)
        {
            if (GlobalShare.DissolveEffect != null)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
            }
        }
        public override void Exit()
        {
            // Restores the default flip, the boss's base speed and position updates.
            maggot.ForceFlip = ForceFlip.None;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.updatePosition = true;
        }
    }
}
