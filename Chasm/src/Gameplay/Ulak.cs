/*
 * Runs a hovering magma boss whose head can only be hit while its eye is open, and which goes
 * through a scripted intro, three attack phases and a death sequence. The constructor and
 * Initialize build the arms, the attack pattern objects and the per-phase combo lists. Hit watches
 * HP crossing 70% and 30% of MaxHP and queues a phase-change combo; that combo's finish callback
 * then starts the next phase. Update drives the eye open/close timer, the inner-head animations,
 * the hover bob, ambient dust and the animated backdrop frame. DrawBackground and DrawForeground
 * draw the room layers behind and in front of the boss, many of them keyed to the death sequence's
 * current phase.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;

using Chasm.Gameplay.Magma.Boss;
using Chasm.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Chasm.Gameplay
{
    [ScriptEntity(true)]
    [Category("Magma")]
    public class Ulak : Boss
    {
        /// <summary>
        /// Whether the head can take damage: HitTest reports no hit at all while Closed.
        /// </summary>
        public enum EyeState
        {
            Closed,
            Open
        };

        public Ulak()
            : base()
        {
            this.InitializeBody(20, 47);
            this.IgnoreGravity = true;
            this.IsGroundEnemy = false;
            this.Scale = 1f;
            this.Rotation = 0f;
            LeftArm = new UlakArm();
            RightArm = new UlakArm();

            // The five combo lists are created once here and refilled in Initialize; they are
            // readonly, so ChangePhase swaps which list Patterns points at rather than replacing
            // lists.
            this._phase1Patterns = new List<PatternCombo>();
            this._phase1EndPatterns = new List<PatternCombo>();
            this._phase2Patterns = new List<PatternCombo>();
            this._phase2EndPatterns = new List<PatternCombo>();
            this._phase3Patterns = new List<PatternCombo>();

            introSFX = new SoundEmitter(SoundNames.ULAK_EYE_APPEAR_STEREO, 1f, 0f, false, false, 400f);
        }

        /// <summary>
        /// Added to Position when the head, inner head and lava splashes are drawn in
        /// DrawBackground, so the whole head art can be shifted without moving the hit position.
        /// </summary>
        public Vector2 SceneOffset = new Vector2();

        /// <summary>
        /// Counted down every living frame in Update.
        /// </summary>
        private float _elapsedArmSpawn;
        public Ulak.EyeState Eyestate;

        /// <summary>
        /// The sine offset currently added to PositionF.Y; HoverLogic subtracts it before adding
        /// the new one, so the base height never drifts.
        /// </summary>
        protected float _hoverOffset;
        private Animation2D innerHeadBackgroundAnimation;
        public Animation2D innerHeadIdleAnimation;
        private Animation2D innerHeadOpenMouthAnimation;
        public Animation2D CurrentInnerHeadAnimation;
        private Animation2D innerHeadDeathloop;
        public Animation2D LavaSplash;

        /// <summary>
        /// Re-rolled in Update to a random value in [-1, 1] on each axis every 0.5 to 1 seconds.
        /// </summary>
        private Vector2 _pupilOffset;
        private Rectangle _pupilSrcRect = new Rectangle(13, 43, 88, 42);

        /// <summary>
        /// Hover clock; only advances once the intro has finished, so the head stays still during
        /// the intro.
        /// </summary>
        protected float _rotattime;

        private float introAlpha;
        private float introEyeAlpha;
        /// <summary>
        /// Step of the intro sequence; it reuses PatternPhase values as plain step labels, Phase1
        /// through Phase4.
        /// </summary>
        private Chasm.Gameplay.PatternPhase introPhase;

        private bool introEyeFadeIn;
        /// <summary>
        /// Number of completed fade-outs of the intro eye symbol; the intro moves on after the
        /// second.
        /// </summary>
        private int introEyeFadeCount;


        /// <summary>
        /// Combat phase, read by Update to choose the dust rate; Phase2Start and Phase3Start set
        /// it.
        /// </summary>
        public PatternPhase Phase;

        private readonly List<PatternCombo> _phase1Patterns;
        private readonly List<PatternCombo> _phase1EndPatterns;
        private readonly List<PatternCombo> _phase2Patterns;
        private readonly List<PatternCombo> _phase2EndPatterns;
        private readonly List<PatternCombo> _phase3Patterns;

        private float elapsedMove;

        public UlakArm LeftArm;

        public UlakArm RightArm;

        public UlakBossRoom UlakBossRoom;

        /// <summary>
        /// Seconds left before the eye toggles: OpenEye sets 6, CloseEye sets 8, and Initialize
        /// starts it at 10.
        /// </summary>
        private float _eyeTime;

        /// <summary>
        /// Rebuilt on each HitTest made while the eye is open and drawn in debug mode.
        /// </summary>
        private Rectangle headCollision;

        /// <summary>
        /// Seconds the idle inner-head animation plays before the open-mouth animation replaces it.
        /// </summary>
        private float innerHeadNextIdleLong;

        private UlakLightning lightningAttack;

        private UlakFlame flameAttack;
        private UlakGrab grabAttack;
        private UlakPhaseChange phaseChangeAttack;

        private Chasm.Gameplay.Magma.Boss.UlakDeath _deathSequence;

        /// <summary>
        /// Accumulated time towards the next backdrop frame; the remainder is kept after each step.
        /// </summary>
        private float nextBGAnimationFrame;
        /// <summary>
        /// Backdrop frame index, 0 to 7, used as the row of the 216-pixel-tall source strip.
        /// </summary>
        private int currentBGAnimationFrame;
        /// <summary>
        /// Seconds left of the faster backdrop animation started by a successful hit.
        /// </summary>
        private float animationSpeedupTime;
        /// <summary>
        /// Countdown timers for the left and right dust effects, used only in Phase2 and Phase3.
        /// </summary>
        private float nextDustFallLeft, nextDustFallRight;

        public Rectangle originalCameraBounds;

        private TileLayer lavaBackTileLayer;
        private TileLayer lavaFrontTileLayer;

        private Texture2D tileSheet;
        private SoundEmitter introSFX;

        private Animation2D eye_open,
                            eye_closed,
                            eye_opening,
                            eye_intro;
        public List<RockFallingEffect> RockFallingEffect;

        /// <summary>
        /// While the eye is closed nothing is hit, not even the base hitboxes. While it is open, a
        /// 30x25 head box is placed from X-15 and Y-12 around Position. An overlap with it is a hit
        /// with default stats; otherwise the base hit test decides.
        /// </summary>
        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            if (Eyestate == EyeState.Closed)
                return default(HitResult);

            var result = default(HitResult);
            this.headCollision = new Rectangle((int)Position.X - 15, (int)Position.Y - 12, 30, 25);
            Rectangle.Intersect(ref this.headCollision, ref r, out result.Overlap);
            // For example, with Position (200, 900) the box spans x 185 to 215 and y 888 to 913; a
            // rectangle touching none of it gives Rectangle.Empty and falls through to the base
            // test.
            if (result.Overlap != Rectangle.Empty)
            {
                result.Stat = default(HitboxStats);
                result.IsHit = true;
                return result;
            }

            return base.HitTest(r, includeAttackHitboxes);
        }

        /// <summary>
        /// Allow to load animation and content in order of layers, to have a setted of animation in sync.
        /// </summary>
        protected override void LoadAnimations()
        {
            // Also loads the tile sheet that DrawBackground takes the backdrop, death backdrop and
            // intro overlay from.
            base.LoadAnimations();
            this.tileSheet = GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/magma_01");

            this.eye_open = Database.GetAnimationPooled("ulak_head_open", true);
            this.eye_closed = Database.GetAnimationPooled("ulak_head_closed", true);
            this.eye_opening = Database.GetAnimationPooled("ulak_head_opening");
            this.eye_intro = Database.GetAnimationPooled("ulak_head_symbol");

            this.innerHeadBackgroundAnimation = Database.GetAnimationPooled("ulak_head_inner", true);
            this.innerHeadIdleAnimation = Database.GetAnimationPooled("ulak_innerhead_idle");
            this.innerHeadOpenMouthAnimation = Database.GetAnimationPooled("ulak_innerhead_idle_openmouth");
            this.innerHeadDeathloop = Database.GetAnimationPooled("ulak_innerhead_deathloop");

            this.DeathAnimation = Database.GetAnimationPooled("ulak_head_open", false);

            this.LavaSplash = Database.GetAnimationPooled("ulak_arm_splashfx");

            // These dereference attack objects made in Initialize, so it must have created them
            // before this method runs.
            this.lightningAttack.LoadAnimation();
            this.grabAttack.LoadAnimation();
            this.flameAttack.LoadAnimation();
            this._deathSequence.LoadAnimation();
            this.phaseChangeAttack.LoadAnimation();

            // The boss starts with the closed eye, matching the default Eyestate of Closed.
            this.PlayAnimation(this.eye_closed);

            introSFX.Loaded(false);
        }

        /// <summary>  
        /// Initializes the instance.
        /// </summary> 
        public override void Initialize(EnemyInfo info)
        {

            // The pattern objects are built before base.Initialize because LoadAnimations uses
            // several of them. Some instances, such as splash, grabAttack and armProjectiles, are
            // shared by more than one phase's combo.
            this._deathSequence = new UlakDeath(this);
            this.lightningAttack = new UlakLightning(this);
            this.flameAttack = new UlakFlame(this);
            var beams = new UlakBeam(this);
            var splash = new UlakSplash(this);
            var spiral = new UlakSpiral(this);
            var armProjectiles = new UlakArmProjectiles(this);
            this.grabAttack = new UlakGrab(this);
            var projectiles = new UlakProjectiles(this);
            this.phaseChangeAttack = new UlakPhaseChange(this);

            base.Initialize(info);

            // The cast yields null if the room behaviour is another type, and the arm
            // initialisation below reads ArmLeft and ArmRight from it.
            this.UlakBossRoom = this.RoomBehaviour as UlakBossRoom;

            // Both layer props are looked up by fixed id in the current room and handed this boss.
            var tomes = GlobalShare.World.CurrentRoom.GetPropById(105281) as UlakLayerProp;
            tomes.SetUlak(this);

            var tomes2 = GlobalShare.World.CurrentRoom.GetPropById(105280) as UlakLayerProp;
            tomes2.SetUlak(this);

            this.LeftArm.Intialize(this.UlakBossRoom.ArmLeft, this);
            this.RightArm.Intialize(this.UlakBossRoom.ArmRight, this);

            // Clearing first keeps a repeated Initialize from adding a second combo to each list.
            this._phase1Patterns.Clear();
            this._phase1EndPatterns.Clear();
            this._phase2Patterns.Clear();
            this._phase2EndPatterns.Clear();
            this._phase3Patterns.Clear();

            // Each phase list holds a single combo. The two end lists hold only phaseChangeAttack,
            // whose finish callback Phase1End and Phase2End point at the next phase start.
            this._phase1Patterns.Add(new PatternCombo(new List<BossPattern> { armProjectiles, grabAttack, splash, flameAttack }));
            this._phase1EndPatterns.Add(new PatternCombo(new List<BossPattern> { phaseChangeAttack }));

            this._phase2Patterns.Add(new PatternCombo(new List<BossPattern> { beams, spiral, splash, grabAttack }));
            this._phase2EndPatterns.Add(new PatternCombo(new List<BossPattern> { phaseChangeAttack }));

            this._phase3Patterns.Add(new PatternCombo(new List<BossPattern> { lightningAttack, armProjectiles, grabAttack, projectiles, splash }));


            // The fight starts on the phase 1 combos; Hit later moves through the end lists.
            Patterns = this._phase1Patterns;


            Phase = PatternPhase.Phase1;

            // Full-opacity intro overlay and the first intro step, two fade-ins still to come.
            introAlpha = 1f;
            this.introPhase = PatternPhase.Phase1;
            this.introEyeFadeCount = 0;
            this.introEyeFadeIn = true;

            // innerHeadNextIdleLong is still 0 here, so the first living Update switches straight
            // to the open-mouth animation.
            this.PlayInnerHeadAnimation(this.innerHeadIdleAnimation);

            this._eyeTime = 10f;
            this._rotattime = 0;

            // Filled by ProcessLayers from the room's background layers.
            this.RockFallingEffect = new List<RockFallingEffect>();

            ProcessLayers(GlobalShare.World.CurrentRoom.TileLayersBackground);

            // Fixed indices into the room template's layers. These tile layers are drawn offset by
            // the death sequence's LavaOffset in death phases 13 and 14.
            this.lavaBackTileLayer = GlobalShare.World.CurrentRoom.Template.TileLayersBackground[7] as TileLayer;
            this.lavaFrontTileLayer = GlobalShare.World.CurrentRoom.Template.TileLayersForeground[1] as TileLayer;

            // The first foreground layer is hidden for the whole fight.
            GlobalShare.World.CurrentRoom.Template.TileLayersForeground[0].IsVisible = false;
        }

        public override void Deactivate()
        {
            // The intro sound is owned here, so it is deactivated and paused together with the
            // boss.
            this.introSFX.Deactivate();
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            this.introSFX.TogglePause(paused);
            base.Pause(paused);
        }

        /// <summary>
        /// Walks the layer tree depth-first, recursing into NestedLayer children. From each
        /// EffectLayer it takes only the first RockFallingEffect found, then breaks, so an effect
        /// layer adds at most one entry. Items of other types are ignored.
        /// </summary>
        private void ProcessLayers(IEnumerable<IDrawableItem> items)
        {
            foreach (var item in items)
            {
                if (item is EffectLayer)
                {
                    var effect = item as EffectLayer;
                    foreach (var ileffect in effect.Effects)
                    {
                        if (ileffect is RockFallingEffect)
                        {
                            this.RockFallingEffect.Add(ileffect as RockFallingEffect);
                            break;
                        }
                    }
                    continue;
                }
                if (item is NestedLayer)
                {
                    var nested = item as NestedLayer;
                    ProcessLayers(nested.Children);
                    continue;
                }
            }
        }

        /// <summary>
        /// A step machine that returns true once the intro is done. Phase1 waits until the player's
        /// Y passes 980. Phase2 waits 2 seconds and starts the intro sound. Phase3 fades the eye
        /// symbol in and out twice. Phase4 fades the overlay and then reports completion.
        /// </summary>
        protected override bool IntroSequence(float elapsed)
        {
            // ElapsedStateTime is reset on each step change, so Phase2's 2-second wait counts from
            // the moment the player passed the trigger height.
            ElapsedStateTime += elapsed;
            switch (this.introPhase)
            {
                case PatternPhase.Phase1:
                    if (GlobalShare.LocalPlayer.Position.Y > 980)
                    {
                        ElapsedStateTime = 0f;
                        this.introPhase = PatternPhase.Phase2;
                    }
                    break;
                case PatternPhase.Phase2:
                    if (ElapsedStateTime > 2)
                    {
                        ElapsedStateTime = 0;
                        this.introPhase = PatternPhase.Phase3;
                        this.introSFX.Play();
                    }
                    break;
                case PatternPhase.Phase3:
                    if (this.introEyeFadeIn)
                    {
                        introEyeAlpha = Utility.HeadToFloat(introEyeAlpha, 1, 0.0175f);
                        if (introEyeAlpha >= 1)
                        {
                            this.introEyeFadeIn = false;
                        }
                    }
                    else
                    {
                        introEyeAlpha = Utility.HeadToFloat(introEyeAlpha, 0, 0.0175f);

                        // Trace: after the first fade-out the count is 1, so the symbol fades in
                        // again. After the second it is 2, which is greater than 1, so the eye
                        // opens at once and Phase4 starts.
                        if (introEyeAlpha <= 0)
                        {
                            this.introEyeFadeCount++;
                            if (this.introEyeFadeCount > 1)
                            {
                                // Immediate opening skips the transition animation and sound, and
                                // sets _eyeTime to 6 seconds for the first open period.
                                this.OpenEye(true);
                                this.introPhase = PatternPhase.Phase4;
                            }
                            else
                            {
                                this.introEyeFadeIn = true;
                            }
                        }
                    }
                    break;
                case PatternPhase.Phase4:
                    // Once the overlay reaches 0 the method returns true and stays true on later
                    // calls.
                    this.introAlpha = Utility.HeadToFloat(this.introAlpha, 0, 0.01f);
                    if (this.introAlpha <= 0)
                        return true;
                    break;
            }
            return false;
        }

        protected override bool DeathSequence(float elapsed)
        {
            this._deathSequence.Update(elapsed);
            // The death sequence decides when it is over; this just forwards its flag.
            return this._deathSequence.PatternFinished;
        }

        public override void Kill(DamageInfo info)
        {
            // base.Kill runs first, then any shake from the phase starts is stopped, the
            // death-loop inner head starts, the death sequence and both arms are told, and the
            // moan plays.
            base.Kill(info);

            GlobalShare.Camera.StopCameraShake();

            this.PlayInnerHeadAnimation(this.innerHeadDeathloop);
            this._deathSequence.Enter();
            this.LeftArm.Kill();
            this.RightArm.Kill();

            SoundHelper.PlayPositional(SoundNames.ULAK_DIE_MOAN, Position);
        }

        /// <summary>
        /// Also restarts the animation even when it is already current.
        /// </summary>
        public void PlayInnerHeadAnimation(Animation2D animation)
        {
            this.CurrentInnerHeadAnimation = animation;
            this.CurrentInnerHeadAnimation.Play();
        }

        public override bool Update(float elapsed)
        {
            // An inactive boss reports true without updating anything.
            if (!this.Active)
                return true;

            bool status = base.Update(elapsed);

            if (this.animationSpeedupTime > 0)
            {
                this.animationSpeedupTime -= elapsed;
            }

            this.nextBGAnimationFrame += elapsed;
            // The backdrop steps every 1/16 s normally and every 1/26 s during the 0.5 s after a
            // hit. With 0.07 s accumulated and a 1/16 (0.0625) target, the frame advances once and
            // 0.0075 is carried over. At most one frame advances per call.
            var target = this.animationSpeedupTime > 0 ? 1.0f / 26f : 1.0f / 16;
            if (this.nextBGAnimationFrame >= target)
            {
                this.currentBGAnimationFrame++;

                if (this.currentBGAnimationFrame > 7)
                    this.currentBGAnimationFrame = 0;

                this.nextBGAnimationFrame -= target;
            }


            // Skip constant animation on deathsequence
            if (IsAlive)
            {
                // elapsedMove is decremented further down, so a new pupil offset is rolled every
                // 0.5 to 1 seconds.
                if (this.elapsedMove < 0)
                {
                    this.elapsedMove = Utility.RandomBetween(0.5f, 1f);
                    this._pupilOffset = new Vector2(Utility.RandomBetween(-1f, 1), Utility.RandomBetween(-1f, 1));
                }

                // Falling dirt only happens after the first phase change. Each side keeps its own
                // timer, re-rolled to 1.5 to 3.5 s in Phase2 or 0.5 to 2 s in Phase3.
                if (this.Phase == PatternPhase.Phase2 || this.Phase == PatternPhase.Phase3)
                {
                    this.nextDustFallLeft -= elapsed;
                    this.nextDustFallRight -= elapsed;

                    if (this.nextDustFallLeft <= 0)
                    {
                        this.nextDustFallLeft = this.Phase == PatternPhase.Phase2 ? Utility.RandomBetween(1.5f, 3.5f) : Utility.RandomBetween(0.5f, 2f);

                        var point = new Vector2(0, 0);

                        // side picks one of three fixed spawn points on the left; the right-side
                        // block mirrors this.
                        int side = Utility.RandomBetween(0, 3);
                        switch (side)
                        {
                            case 0:
                                point = new Vector2(85, 866);
                                break;
                            case 1:
                                point = new Vector2(47, 883);
                                break;
                            case 2:
                                point = new Vector2(125, 850);
                                break;
                        }

                        GlobalShare.World.ParticleManager.AddDirtEffect(point, new Color(118, 71, 63), new Color(102, 58, 46));
                    }

                    if (this.nextDustFallRight <= 0)
                    {
                        this.nextDustFallRight = this.Phase == PatternPhase.Phase2 ? Utility.RandomBetween(1.5f, 3.5f) : Utility.RandomBetween(0.5f, 2f);

                        var point = new Vector2(0, 0);

                        int side = Utility.RandomBetween(0, 3);
                        switch (side)
                        {
                            case 0:
                                point = new Vector2(294, 866);
                                break;
                            case 1:
                                point = new Vector2(332, 883);
                                break;
                            case 2:
                                point = new Vector2(256, 850);
                                break;
                        }

                        GlobalShare.World.ParticleManager.AddDirtEffect(point, new Color(118, 71, 63), new Color(102, 58, 46));
                    }
                }

                this.elapsedMove -= elapsed;

                this.UpdateHoverLogic(elapsed);

                this.LeftArm.Update(elapsed);
                this.RightArm.Update(elapsed);

                // The eye open/close cycle starts only after the intro. The eye stays open for 6 s
                // and closed for 8 s, as set by OpenEye and CloseEye when they reset _eyeTime.
                if (IntroFinished)
                {
                    if (Eyestate == Ulak.EyeState.Open)
                    {
                        if (this._eyeTime <= 0f)
                            CloseEye();
                    }
                    else
                    {
                        if (this._eyeTime <= 0f)
                            OpenEye();
                    }
                }

                // Inner head cycle: the open-mouth animation plays once, then idle runs for 5 s,
                // then the open-mouth plays again.
                if (this.CurrentInnerHeadAnimation == this.innerHeadOpenMouthAnimation)
                {
                    if (this.CurrentInnerHeadAnimation.IsFinished)
                    {
                        this.PlayInnerHeadAnimation(this.innerHeadIdleAnimation);
                        this.innerHeadNextIdleLong = 5.0f;
                    }
                }
                else if (this.CurrentInnerHeadAnimation == this.innerHeadIdleAnimation)
                {
                    this.innerHeadNextIdleLong -= elapsed;
                    if (this.innerHeadNextIdleLong <= 0)
                    {
                        this.PlayInnerHeadAnimation(this.innerHeadOpenMouthAnimation);
                    }
                }

                // These are updated each frame even when not displayed, so they stay in step
                // whenever they are drawn.
                this.eye_open.Update(elapsed);
                this.eye_closed.Update(elapsed);
                this.CurrentInnerHeadAnimation.Update(elapsed);
                this.innerHeadBackgroundAnimation.Update(elapsed);
                // The same transition animation is played both when opening and when closing. Once
                // it finishes, the resting animation is chosen from Eyestate, which was already
                // updated when the transition started.
                if (this.CurrentAnimation == this.eye_opening)
                {
                    if (this.CurrentAnimation.IsFinished)
                    {
                        if (Eyestate == EyeState.Open)
                            this.PlayAnimation(eye_open);
                        else
                            this.PlayAnimation(eye_closed);
                    }
                }
                this._eyeTime -= elapsed;
                this._elapsedArmSpawn -= elapsed;
            }
            else
            {
                // While dead, only the inner head (the death loop after Kill) keeps animating.
                this.CurrentInnerHeadAnimation.Update(elapsed);
            }

            return status;
        }

        /// <summary>
        /// HP is recorded before the hit so a threshold counts only when this hit crosses it. With
        /// MaxHP 100, going from 72 to 65 crosses 70 and ends phase 1. Going from 31 to 29 crosses
        /// 30 and ends phase 2.
        /// </summary>
        public override bool Hit(DamageInfo info)
        {
            var previousHp = this.HP;

            var isHit = base.Hit(info);

            if (this.IsAlive)
            {
                if (isHit)
                {
                    // Any successful hit speeds up the backdrop animation for half a second.
                    this.animationSpeedupTime = 0.5F;

                    var phase1Target = this.MaxHP * 0.7f;
                    var phase2Target = this.MaxHP * 0.3f;

                    // When a pattern is running, the phase end is deferred to its finish callback
                    // so the attack is not cut off. Because of the else, a single hit that crosses
                    // both thresholds triggers only Phase1End.
                    if (this.HP < phase1Target && previousHp >= phase1Target)
                    {
                        if (this.CurrentCombo != null && this.CurrentCombo.CurrentPattern != null)
                        {
                            this.CurrentCombo.CurrentPattern.FinishedCallBack = Phase1End;
                        }
                        else
                        {
                            Phase1End();
                        }
                    }
                    else
                    {
                        if (this.HP < phase2Target && previousHp >= phase2Target)
                        {
                            if (this.CurrentCombo != null && this.CurrentCombo.CurrentPattern != null)
                            {
                                this.CurrentCombo.CurrentPattern.FinishedCallBack = Phase2End;
                            }
                            else
                            {
                                Phase2End();
                            }
                        }
                    }
                }
            }

            return isHit;
        }

        /// <summary>
        /// Swaps the active combo list and picks a new combo from it through GetNewPattern.
        /// </summary>
        private void ChangePhase(List<PatternCombo> nextPhase)
        {
            // This clears the callback on the pattern that called it, so the same pattern cannot
            // run the phase change again when it finishes later. With no active combo or pattern
            // there is no callback to clear.
            if (this.CurrentCombo != null && this.CurrentCombo.CurrentPattern != null)
                this.CurrentCombo.CurrentPattern.FinishedCallBack = null;
            // CurrentCombo is replaced right away, so the deferred pattern that called this is no
            // longer the current one.
            Patterns = nextPhase;
            CurrentCombo = GetNewPattern();
        }

        public void Phase1End()
        {
            // The callback is set after ChangePhase, because ChangePhase clears the callback of
            // the then-current pattern. phaseChangeAttack is shared with the phase 2 end list, so
            // Phase2End later overwrites this callback with Phase3Start.
            this.ChangePhase(this._phase1EndPatterns);
            this._phase1EndPatterns[0].Patterns[0].FinishedCallBack = Phase2Start;
        }

        public void Phase2Start()
        {
            this.ChangePhase(this._phase2Patterns);
            Phase = PatternPhase.Phase2;
            // Phase 3 uses a stronger shake (28 versus 18); Kill stops it.
            GlobalShare.Camera.StartCameraShake(18.0F, 1);
        }

        public void Phase2End()
        {
            this.ChangePhase(this._phase2EndPatterns);
            this._phase2EndPatterns[0].Patterns[0].FinishedCallBack = Phase3Start;
        }

        public void Phase3Start()
        {
            this.ChangePhase(this._phase3Patterns);
            Phase = PatternPhase.Phase3;
            GlobalShare.Camera.StartCameraShake(28.0F, 1);
        }

        /// <summary>
        /// Gates the hover on the intro being done and advances the hover clock; amplitude 3 and
        /// speed 1.4 give a ±3 unit bob with a period of about 2π/1.4, roughly 4.5 seconds.
        /// </summary>
        protected void UpdateHoverLogic(float elapsed)
        {
            if (!IntroFinished)
                return;

            this._rotattime += elapsed;

            this.HoverLogic(3f, 1.4f);
        }

        protected void HoverLogic(float offset, float speed = 3f)
        {
            // The old offset is removed before the new sine value is added, so the Y set elsewhere
            // stays the centre of the bob.
            this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y - this._hoverOffset);

            this._hoverOffset = (float)(Math.Sin(this._rotattime * speed) * offset);

            this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y + this._hoverOffset);
        }

        public void CloseEye()
        {
            // The timer is reset even if the eye is already closed, which delays the next opening.
            this._eyeTime = 8f;

            if (Eyestate == EyeState.Open)
            {
                SoundHelper.PlayPositional(SoundNames.ULAK_EYE_CLOSE, Position, 0.4f, 0.1f, 400.0f);
                this.PlayAnimation(eye_opening);
                Eyestate = EyeState.Closed;
            }
        }

        public void OpenEye(bool immediate = false)
        {
            this._eyeTime = 6f;

            // The immediate flag is used by the intro to show the open eye at once, with no sound.
            // Either way the inner head restarts its idle animation, and the timer is reset to 6
            // even if the eye was already open.
            if (Eyestate == EyeState.Closed)
            {
                if (immediate)
                    this.PlayAnimation(eye_open);
                else
                {
                    SoundHelper.PlayPositional(SoundNames.ULAK_EYE_OPEN, Position, 0.4f, 0.1f, 400.0f);
                    this.PlayAnimation(eye_opening);
                }

                this.PlayInnerHeadAnimation(this.innerHeadIdleAnimation);


                Eyestate = EyeState.Open;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!this.Active)
                return;

            // Arms are drawn before everything else. The active combo is drawn only while alive,
            // and the death sequence only in the Dead state.
            LeftArm.Draw(spriteBatch);
            RightArm.Draw(spriteBatch);

            if (IsAlive)
            {
                if (this.CurrentCombo != null)
                {
                    this.CurrentCombo.Draw(spriteBatch);
                }
            }

            if (State == EnemyState.Dead)
            {
                this._deathSequence.Draw(spriteBatch);
            }

            if (GlobalShare.Debug)
                spriteBatch.DrawRectangle(this.headCollision, Color.Fuchsia);

        }

        public void DrawBackground(SpriteBatch spriteBatch)
        {
            if (!this.Active)
                return;

            // Alive and dead use different 384x216 columns of the tile sheet, at x 1664 and 1280.
            // The row is chosen by currentBGAnimationFrame times 216, so frames 0 to 7 cover rows
            // 0 to 1512.
            if (this.State != EnemyState.Dead)
            {
                spriteBatch.Draw(this.tileSheet, new Vector2(0, 827), new Rectangle(1664, this.currentBGAnimationFrame * 216, 384, 216), Color.White);
            }
            else if (this.State == EnemyState.Dead)
            {
                spriteBatch.Draw(this.tileSheet, new Vector2(0, 827), new Rectangle(1280, this.currentBGAnimationFrame * 216, 384, 216), Color.White);
                this._deathSequence.DrawTenctacles(spriteBatch);
            }


            // The inner head is visible only through the open eye. Its drawing is wrapped in the
            // flash effect calls so hit flashes apply to it.
            if (this.Eyestate == EyeState.Open)
            {
                var pos = Position.Add(SceneOffset);
                this.innerHeadBackgroundAnimation.Draw(spriteBatch, Vector2.Round(pos + new Vector2(0, 2)));
                this.FlashEffectStart(spriteBatch);
                this.CurrentInnerHeadAnimation.Draw(spriteBatch, Vector2.Round(pos + new Vector2(0, 3)));
                this.FlashEffectEnd(spriteBatch);
            }

            // The eye sprite is mirrored when the boss faces right and drawn at the truncated
            // ground position plus SceneOffset.
            bool horizontalFlip = (Facing == Direction.Right);
            if (IsVisible && this.CurrentAnimation != null)
            {
                this.CurrentAnimation.Draw(spriteBatch, GroundPosition.Add(SceneOffset).Truncate(), horizontalFlip, Rotation, Color.White * Opacity);
            }

            // The intro overlay fades with introAlpha, and the eye symbol is shown only during
            // intro step Phase3, at 35% of its fade value.
            if (!this.IntroFinished)
            {
                spriteBatch.Draw(this.tileSheet, new Vector2(0, 827), new Rectangle(0, 1024, 384, 216), Color.White *  this.introAlpha);

                if (this.introPhase == PatternPhase.Phase3)
                    this.eye_intro.Draw(spriteBatch, Position.Add(0f, 6f), false, 0, Color.White  * this.introEyeAlpha * 0.35f);
            }

            // Death phase 5 draws the splash twice, mirrored and 2 units to either side of centre.
            // Phases 13 and 14 draw the back lava layer raised by the truncated LavaOffset.
            if (this._deathSequence.CurrentPhase == PatternPhase.Phase5)
            {
                this.LavaSplash.Draw(spriteBatch, Position.Add(this.SceneOffset.X - 2, this.SceneOffset.Y - 3f), false, 0, Color.White);
                this.LavaSplash.Draw(spriteBatch, Position.Add(this.SceneOffset.X + 2, this.SceneOffset.Y - 3f), true, 0, Color.White);
            }
            else if (this._deathSequence.CurrentPhase == PatternPhase.Phase13 || this._deathSequence.CurrentPhase == PatternPhase.Phase14)
            {
                this.lavaBackTileLayer.DrawHacked(spriteBatch, new Vector2(0, (float)((int)-this._deathSequence.LavaOffset)));
            }

        }

        /// <summary>
        /// Front counterpart of DrawBackground, keyed to the death sequence phase. Rays appear in
        /// phase 11 only once the watcher opacity reaches 0.8, and the front lava layer moves with
        /// the back one in phases 13 and 14.
        /// </summary>
        internal void DrawForeground(SpriteBatch sb)
        {

            if (this._deathSequence.CurrentPhase == PatternPhase.Phase11)
            {
                if (this._deathSequence.WatcherOpacity >= 0.8f)
                    this._deathSequence.DrawRays(sb);
            }
            else if (this._deathSequence.CurrentPhase == PatternPhase.Phase13 || this._deathSequence.CurrentPhase == PatternPhase.Phase14)
            {
                this.lavaFrontTileLayer.DrawHacked(sb, new Vector2(0, (float)((int)-this._deathSequence.LavaOffset)));
            }

        }
    }
}
