/*
 * Runs a floating statue boss whose two hands, eyes, gem and mouth are animated and drawn around
 * its head. The constructor builds the attack patterns, each holding a reference back to the boss,
 * and puts them in one combo. Patterns move the boss by calling GotoPosition, which enters Seek.
 * UpdateState then steers toward TargetPosition, switches to Hover on arrival, counts down the
 * wait and returns to Idle, and patterns such as StatueFireDrop wait for Idle before they advance.
 * Update applies Velocity to PositionF and ticks the hands and face, while IntroSequence and
 * DrawDistant play birds and a small head in the distance until the boss drops into the room.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting;

namespace Chasm.Gameplay
{
    [ScriptEntity(true)]
    [Category("Gardens")]
    public class BossStatue : Boss, ICollidable
    {
        /// <summary>
        /// Spawn offsets for the twelve fist-fragment particles in AddDebris, indexed in step with
        /// the "boss_statue_fistpart" + index animation names; X is negated when the hand is not
        /// flipped.
        /// </summary>
        private static Vector2[] handpartoffsets = new Vector2[]
        {
            new Vector2(-7f, -33f),
            new Vector2(17f, -31f),
            new Vector2(3f, -33f),
            new Vector2(5f, -43f),
            new Vector2(14f, -40f),
            new Vector2(7f, -19f),
            new Vector2(-5f, -19f),
            new Vector2(7f, -8f),
            new Vector2(-6f, -8f),
            new Vector2(10f, -1f),
            new Vector2(-7f, 0f),
            new Vector2(2f, 0f)
        };

        /// <summary>
        /// Eye offsets are multiplied by Scale so both the eye and tell sprites stay on the scaled
        /// head; MouthPosition below uses an unscaled offset.
        /// </summary>
        public Vector2 LeftEye { get { return this.GroundPosition + new Vector2(-19f, -57f) * this.Scale; } }

        /// <summary>
        /// Both hands are built in the constructor and initialized in LoadAnimations and again in
        /// Initialize; their hit checks run before the head's in CheckForPlayerHits.
        /// </summary>
        public readonly StatueHand LeftHand;
        public Vector2 MouthPosition { get { return this.GroundPosition + new Vector2(0f, -5f); } }

        public readonly StatueHand RightHand;

        public Vector2 RightEye { get { return this.GroundPosition + new Vector2(18f, -57f) * this.Scale; } }

        /// <summary>
        /// Destination read by HeadToPosition and Seek; GotoPosition sets it.
        /// </summary>
        public Vector2 TargetPosition { get; set; }

        /// <summary>
        /// Blend factor handed to Utility.HeadToPosition while UseChangeSpeed is true; GotoPosition
        /// defaults it to 0.03.
        /// </summary>
        public float ChangeSpeed;

        private readonly StatueHandClap _handClap;

        /// <summary>
        /// Holds a single PatternCombo, assigned to Patterns both in the constructor and again in
        /// Initialize.
        /// </summary>
        private readonly List<PatternCombo> _phase1Patterns;

        /// <summary>
        /// Spawn Y taken from EnemyInfo; StatueFireDrop uses it as the height of every sweep
        /// target.
        /// </summary>
        public int OriginalY;

        /// <summary>
        /// While alive and true, Draw overlays the projectile tell animation on both eyes.
        /// </summary>
        public bool ShowGlowingEyes;

        public bool UseChangeSpeed;

        private readonly HashSet<Body> _riders = new HashSet<Body>();

        private readonly List<Body> _ridersToRemove = new List<Body>();

        /// <summary>
        /// Elapsed time gathered since the gem animation finished; once it passes 4 the gem replays
        /// and this resets to 0.
        /// </summary>
        private float _crystalShine;

        /// <summary>
        /// Speed magnitude for HeadToPosition; during a slow stop Seek lowers it by 0.2 per frame.
        /// </summary>
        private float _currentSpeed;

        private bool _floatUp;

        /// <summary>
        /// Vertical bob currently added to PositionF. HoverLogic removes it, steps it toward -4 or
        /// +4 and adds it back, which keeps the bob apart from real movement. It starts at 6,
        /// outside that range, so the first hover frames bring it back toward +4.
        /// </summary>
        private float _hoverOffset = 6f;

        /// <summary>
        /// Set by OpenMouth and cleared by Update once the closing animation ends; it gates both
        /// mouth updates and mouth drawing.
        /// </summary>
        private bool _showMouth;

        private bool _slowStop;

        /// <summary>
        /// LastVelocity saved when Seek arrives; a later GotoPosition with useLastVelocity restores
        /// it, so the next move keeps the previous momentum.
        /// </summary>
        private Vector2 _storedVelocity;

        /// <summary>
        /// Arrival radius for Seek.
        /// </summary>
        private float _seekDistance = 5f;

        /// <summary>
        /// When true, Seek snaps PositionF onto TargetPosition on arrival.
        /// </summary>
        private bool _setTarget = true;

        /// <summary>
        /// Time to stay in Hover after arrival before UpdateState returns Idle.
        /// </summary>
        private float _waitDestination;

        private Animation2D _boss_statue_gem;

        private Animation2D _boss_statue_eye;

        private Animation2D _boss_statue_mouth_loop;

        private Animation2D _boss_statue_mouthclose;

        private Animation2D _boss_statue_mouthopen;

        private Animation2D _boss_statue_projectile_tell;

        private Animation2D _boss_intro_bird;

        private StatueDeath _deathSequence;

        /// <summary>
        /// The flags let the boss float free of gravity and walls. StatueHandStomp and StatueStomp
        /// each appear twice in the combo, so the same instances run twice per cycle.
        /// </summary>
        public BossStatue()
        {
            this.IsForeground = false;
            this.IsGroundEnemy = false;
            this.IgnoreGravity = true;
            this.IgnoreWalls = true;
            this.IsCollidable = true;
            this.BloodType = BloodType.None;
            this._phase1Patterns = new List<PatternCombo>();
            this._handClap = new StatueHandClap(this);
            StatueHandStomp statueHandStomp = new StatueHandStomp(this);
            StatueFireDrop statueFireDrop = new StatueFireDrop(this);
            StatueStomp statueStomp = new StatueStomp(this);
            StatueFireAttack statueFireAttack = new StatueFireAttack(this);
            StatueStarEyes statueStarEyes = new StatueStarEyes(this);
            // Not part of the combo: Kill enters it and DeathSequence drives it.
            this._deathSequence = new StatueDeath(this);
            this._phase1Patterns.Add(new PatternCombo(new List<BossPattern>
            {
                _handClap,
                statueFireAttack,
                statueHandStomp,
                statueFireDrop,
                statueStomp,
                statueStarEyes,
                statueHandStomp,
                statueStomp
            }));
            this.Patterns = this._phase1Patterns;
            this.LeftHand = new StatueHand(true, this);
            this.RightHand = new StatueHand(false, this);
        }

        // Properties
        public Vector2 Velocity { get { return base.Velocity; } set { base.Velocity = value; } }

        public bool IsCollidable { get; set; }

        public bool IsOneWay { get { return false; } }

        public bool IgnoreBody { get { return false; } }

        protected override bool PreHitCheck { get { return base.PreHitCheck; } }

        protected override bool UseStates { get { return true; } }

        // Methods
        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Fixed start above the room. IntroSequence Phase3 adds 2 per frame until Y passes
            // 285: from 15 that takes 136 frames, ending at 287.
            this.PositionF = new Vector2(400f, 15f);
            this.OriginalY = (int)info.SpawnPosition.Y;
            // Registered as a room collidable, but IsCollidable is set false further down, so it
            // starts switched off.
            GlobalShare.World.CurrentRoom.Collidables.Add(this);
            // Bounds comes from the first hitbox of the idle animation's first frame. It is
            // assigned again after ChangeBodySize so that it ends up equal to that rectangle
            // whatever the resize did.
            this.Bounds = this.IdleAnimation.Info.Hitboxes[0][0].Rectangle;
            this.ChangeBodySize(this.Bounds.Height, this.Bounds.Width);
            this.Bounds = this.IdleAnimation.Info.Hitboxes[0][0].Rectangle;
            this.UseChangeSpeed = true;
            this.CurrentAnimation = this.IdleAnimation;
            this.LeftHand.Initialize();
            this.RightHand.Initialize();
            this.Patterns = this._phase1Patterns;
            this.Opacity = 1f;
            this.IsCollidable = false;
            // The three intro birds start within a few units of the small head, which DrawDistant
            // draws while Phase1 or Phase2 runs.
            this.introHeadPos = new Vector2(445f, 330f);
            this.introBirdPos = new Vector2[]
            {
                new Vector2(443f, 328f),
                new Vector2(445f, 330f),
                new Vector2(446f, 331f)
            };
            this.introPhase = PatternPhase.Phase1;
            ((TitanLayerProp)GlobalShare.World.CurrentRoom.GetPropById(106346)).SetBoss(this);
        }

        /// <summary>
        /// A dead statue never hits. The right hand is checked first, then the left. A hand hit
        /// applies Attack1 hit info at the overlap centre and returns true, so base head checks run
        /// only when neither hand connects.
        /// </summary>
        protected override bool CheckForPlayerHits()
        {
            if (this.State != EnemyState.Dead)
            {
                HitResult worldCollision = this.RightHand.CheckPlayerHit();
                if (worldCollision.IsHit)
                {
                    this.HitPlayer(this.HitInfo[HitboxType.Attack1], worldCollision.Overlap.Center);
                    return true;
                }
                HitResult leftHand = this.LeftHand.CheckPlayerHit();
                if (leftHand.IsHit)
                {
                    this.HitPlayer(this.HitInfo[HitboxType.Attack1], leftHand.Overlap.Center);
                    return true;
                }
                return base.CheckForPlayerHits();
            }
            return false;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            // The head's idle animation leaves a trail: a new copy every 0.03, each fading over
            // 0.12.
            this.IdleAnimation = Database.GetAnimationPooled("boss_statue_head", false);
            this.IdleAnimation.AnimationEffect = AnimationEffect.Trail;
            this.IdleAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = 0.12f,
                SpawnRate = 0.03f
            };
            this._boss_statue_mouthopen = Database.GetAnimationPooled("boss_statue_mouthopen", false);
            this._boss_statue_mouthclose = Database.GetAnimationPooled("boss_statue_mouthclose", false);
            this._boss_statue_mouth_loop = Database.GetAnimationPooled("boss_statue_mouth_loop", false);
            this._boss_statue_projectile_tell = Database.GetAnimationPooled("boss_statue_projectile_tell", true);
            this._boss_statue_eye = Database.GetAnimationPooled("boss_statue_holoweye", true);
            this._boss_statue_gem = Database.GetAnimationPooled("boss_statue_gem", true);
            this._boss_intro_bird = Database.GetAnimationPooled("boss_statue_intro_bird", true);
            this._deathSequence.LoadAnimation();
            this.PlayAnimation(this.IdleAnimation, null, false);
            this.LeftHand.LoadAnimations();
            this.RightHand.LoadAnimations();
            // Hands are initialized only after their animations load; Initialize repeats this
            // later.
            this.LeftHand.Initialize();
            this.RightHand.Initialize();
        }

        /// <summary>
        /// Makes the animation current and starts it with the given completion callback.
        /// </summary>
        public override void PlayAnimation(Animation2D animation, Action callback = null, bool reverse = false)
        {
            this.CurrentAnimation = animation;
            this.CurrentAnimation.Play(false, callback);
        }

        /// <summary>
        /// Plays the closing animation and stops the other two. _showMouth stays true so Update can
        /// see the close finish and hide the mouth.
        /// </summary>
        public void CloseMouth()
        {
            this._boss_statue_mouthclose.Play();
            this._boss_statue_mouthopen.Stop();
            this._boss_statue_mouth_loop.Stop();
        }

        /// <summary>
        /// Stores the arrival settings that Seek and HeadToPosition read each frame, then enters
        /// Seek, but only while alive; the speed settings are stored either way. With
        /// useLastVelocity, the velocity saved at the previous arrival is restored; otherwise
        /// LastVelocity is left as it is.
        /// </summary>
        public void GotoPosition(Vector2 pos, float waitDestination, float speed, float changeSpeed = 0.03f, float distance = 5f, bool setTarget = true, bool useLastVelocity = false, bool slowStop = false)
        {
            this._slowStop = slowStop;
            if (useLastVelocity)
            {
                this.LastVelocity = this._storedVelocity;
                this.Velocity = this._storedVelocity;
            }
            this._setTarget = setTarget;
            this._seekDistance = distance;
            this._waitDestination = waitDestination;
            this.TargetPosition = pos;
            if (IsAlive)
                this.ChangeState(EnemyState.Seek);
            this._currentSpeed = speed;
            this.ChangeSpeed = changeSpeed;
            this.UseChangeSpeed = true;
        }

        /// <summary>
        /// Spawns 10 rock particles within 17 left or right of position and 1 to 38 above it, then
        /// the 12 fist fragments at their fixed offsets. All of them get a random X speed of -2.5
        /// to 2.5 and an upward Y speed of -3 to -2.
        /// </summary>
        public void AddDebris(Vector2 position, bool flip)
        {
            for (int i = 0; i < 10; i++)
            {
                GlobalShare.World.ParticleManager.AddAnimatedParticle("prop_gardens_rock4",
                    position.Add(welsalor.common.Utility.RandomBetween(-17f, 17f), welsalor.common.Utility.RandomBetween(-38f, -1f)),
                    new Vector2(welsalor.common.Utility.RandomBetween(-2.5f, 2.5f), welsalor.common.Utility.RandomBetween(-3f, -2f)));
            }
            for (int j = 0; j < 12; j++)
            {
                // With flip true the offset X is used as is: fragment 1 at (17, -31) spawns at
                // position + (17, -31), or at position + (-17, -31) when flip is false.
                var press = GlobalShare.World.ParticleManager.AddAnimatedParticle("boss_statue_fistpart" + j, 
                    position.Add(flip ? handpartoffsets[j].X : -handpartoffsets[j].X, handpartoffsets[j].Y),
                    new Vector2(welsalor.common.Utility.RandomBetween(-2.5f, 2.5f), welsalor.common.Utility.RandomBetween(-3f, -2f)));
                press.Flip = !flip;
            }
        }

        /// <summary>
        /// Update switches to the mouth loop once this opening animation stops playing.
        /// </summary>
        public void OpenMouth()
        {
            this._showMouth = true;
            this._boss_statue_mouthopen.Play();
            this._boss_statue_mouthclose.Stop();
            this._boss_statue_mouth_loop.Stop();
        }

        /// <summary>
        /// The direction is normalized only when it is non-zero, since normalizing a zero vector
        /// yields NaN. For example, a target 30 right and 40 down at speed 4 gives a desired
        /// velocity of (2.4, 3.2). Starting from LastVelocity, Utility.HeadToPosition blends toward
        /// it by ChangeSpeed; without UseChangeSpeed the velocity jumps straight to it.
        /// </summary>
        protected void HeadToPosition(float elapsed)
        {
            Vector2 distance = this.TargetPosition - this.Position;
            if (distance != Vector2.Zero)
            {
                distance.Normalize();
            }
            Vector2 vector = this._currentSpeed * distance;
            this.Velocity = this.LastVelocity;
            if (this.UseChangeSpeed)
            {
                this.Velocity = welsalor.common.Utility.HeadToPosition(this.Velocity, vector, this.ChangeSpeed);
                return;
            }
            this.Velocity = vector;
        }

        /// <summary>
        /// Because the old offset is subtracted before the new one is added, PositionF moves only
        /// by the change in the bob. When HeadToFloat reports the current limit reached, the
        /// direction flips between -4 and +4.
        /// </summary>
        protected void HoverLogic()
        {
            this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y - this._hoverOffset);
            float speed = 0.09f;
            float hoverDistance = 4f;
            if (this._floatUp)
            {
                if (welsalor.common.Utility.HeadToFloat(ref this._hoverOffset, -hoverDistance, speed))
                {
                    this._floatUp = false;
                }
            }
            else if (welsalor.common.Utility.HeadToFloat(ref this._hoverOffset, hoverDistance, speed))
            {
                this._floatUp = true;
            }
            this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y + this._hoverOffset);
        }

        // introduction
        private Vector2[] introBirdPos;
        private Vector2 introHeadPos;
        private PatternPhase introPhase;
        /// <summary>
        /// Returns true when the intro is done. Phase1 waits until state time passes 1.25. Phase2
        /// raises the distant head 1.25 per frame: from Y 330 it drops below 111 after 176 frames.
        /// Phase3 lowers the real boss into the room.
        /// </summary>
        protected override bool IntroSequence(float elapsed)
        {
            this.ElapsedStateTime += elapsed;
            if (this.introPhase == PatternPhase.Phase1 || this.introPhase == PatternPhase.Phase2)
            {
                this._boss_intro_bird.Update(elapsed);
                for (int i = this.introBirdPos.Length - 1; i > -1; i--)
                {
                    Vector2 v = this.introBirdPos[i];
                    float sidewaysForce = 0.35f;
                    float upwardsForce = 0.9f;
                    // Bird 0 drifts left by 0.4 and up by 0.7 per frame, bird 1 right by 0.35 and
                    // up by 0.9, and bird 2 right by 0.5 and up by 0.75.
                    if (i == 0)
                    {
                        sidewaysForce = -0.4f;
                        upwardsForce = 0.7f;
                    }
                    else if (i == 2)
                    {
                        sidewaysForce = 0.5f;
                        upwardsForce = 0.75f;
                    }
                    v.X += sidewaysForce;
                    v.Y -= upwardsForce;
                    this.introBirdPos[i] = v;
                }
            }
            switch (this.introPhase)
            {
            // bird idles there briefly
                case PatternPhase.Phase1:
                    if (ElapsedStateTime > 1.25f)
                    {
                        introPhase = PatternPhase.Phase2;
                    }
                    break;
            // head slowly raises up
                case PatternPhase.Phase2:
                    this.introHeadPos.Y -= 1.25f;
                    if (this.introHeadPos.Y < 111f)
                    {
                        introPhase = PatternPhase.Phase3;
                    }
                    break;
            // full boss drops into room
                case PatternPhase.Phase3:
                    this.PositionF.Y += 2f;
                    if (this.PositionF.Y > 285f)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns StatueDeath's finished flag; the sequence is entered from Kill.
        /// </summary>
        protected override bool DeathSequence(float elapsed)
        {
            this._deathSequence.Update(elapsed);
            return this._deathSequence.PatternFinished;
        }

        /// <summary>
        /// The base update runs first. Face animations, hands and movement advance only while
        /// alive, and the position moves by Velocity once per call without scaling by elapsed.
        /// </summary>
        public override bool Update(float elapsed)
        {
            bool b = base.Update(elapsed);
            if (this.IsAlive)
            {
                this._boss_statue_eye.Update(elapsed);
                this._boss_statue_gem.Update(elapsed);
                this._boss_statue_projectile_tell.Update(elapsed);
                if (this._showMouth)
                {
                    // The playing flags are read before updating so the frame an animation ends
                    // can be caught: when opening ends the loop starts, and when closing ends the
                    // mouth is hidden.
                    bool wasOpeningPlaying = this._boss_statue_mouthopen.IsPlaying;
                    bool wasClosingPlaying = this._boss_statue_mouthclose.IsPlaying;
                    this._boss_statue_mouth_loop.Update(elapsed);
                    this._boss_statue_mouthclose.Update(elapsed);
                    this._boss_statue_mouthopen.Update(elapsed);
                    if (!this._boss_statue_mouthopen.IsPlaying && wasOpeningPlaying != false)
                        _boss_statue_mouth_loop.Play();
                    else if (wasClosingPlaying && !this._boss_statue_mouthclose.IsPlaying)
                        _showMouth = false;
                }
                this.LeftHand.Update(elapsed);
                this.RightHand.Update(elapsed);
                this.PositionF += this.Velocity;
                // The shine timer only grows while the gem animation is finished, so shines are
                // separated by a pause of just over 4 elapsed time.
                if (this._boss_statue_gem.IsFinished)
                {
                    if (this._crystalShine > 4f)
                    {
                        this._boss_statue_gem.Play();
                        this._crystalShine = 0f;
                    }
                    else
                    {
                        this._crystalShine += elapsed;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Idle bobs in place and Seek returns Hover on arrival. Hover bobs and counts the wait
        /// down, returning Idle at zero or below: with the wait of 0 that StatueFireDrop passes,
        /// Hover lasts one update. Attack and Dead do nothing here, any other state throws, and a
        /// state change returns before base.UpdateState.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (this.State)
            {
                case EnemyState.Idle:
                    this.HoverLogic();
                    break;
                case EnemyState.Seek:
                    EnemyState result = this.Seek(elapsed);
                    if (result != this.State)
                    {
                        return result;
                    }
                    break;
                case EnemyState.Hover:
                    this.HoverLogic();
                    this._waitDestination -= elapsed;
                    if (this._waitDestination <= 0f)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Attack:
                case EnemyState.Dead:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return base.UpdateState(elapsed);
        }

        /// <summary>
        /// Beyond _seekDistance it steers at full speed. Inside it, with slowStop and speed above
        /// 1, it damps LastVelocity by 0.8 and lowers speed by 0.2 each frame, so a speed of 4
        /// takes about 15 frames. Otherwise it saves LastVelocity for a later useLastVelocity move,
        /// snaps to the target if _setTarget is set, and returns Hover.
        /// </summary>
        public EnemyState Seek(float elapsed)
        {
            EnemyState state = this.State;
            if (Vector2.Distance(this.Position, this.TargetPosition) > this._seekDistance)
            {
                this.HeadToPosition(elapsed);
            }
            else if (this._slowStop && this._currentSpeed > 1f)
            {
                this.LastVelocity *= 0.8f;
                this.HeadToPosition(elapsed);
                this._currentSpeed -= 0.2f;
            }
            else
            {
                this._storedVelocity = this.LastVelocity;
                if (this._setTarget)
                {
                    this.PositionF = this.TargetPosition;
                }
                return EnemyState.Hover;
            }
            // The bob keeps running while moving, so it continues smoothly after arrival.
            this.HoverLogic();
            return state;
        }

        public override void Kill(DamageInfo info)
        {
            base.Kill(info);
            this._deathSequence.Enter();
        }

        /// <summary>
        /// Before the intro finishes, and only in Phase1 or Phase2, this draws the birds and small
        /// head shifted by 0.7 times the camera's offset from the world-bounds centre. A camera 100
        /// right of centre shifts them 70 right; rounding keeps them on whole pixels.
        /// </summary>
        public void DrawDistant(SpriteBatch spriteBatch)
        {
            if (!this.IntroFinished)
            {
                if (this.introPhase == PatternPhase.Phase1 || this.introPhase == PatternPhase.Phase2)
                {
                    Vector2 b = new Vector2(0.7f, 0.7f);
                    Vector2 v = new Vector2(GlobalShare.Camera.WorldBounds.X + GlobalShare.Camera.WorldBounds.Width / 2f, GlobalShare.Camera.WorldBounds.Y + GlobalShare.Camera.WorldBounds.Height / 2f);
                    float offsetNormal = (GlobalShare.Camera.Position.X - v.X) * b.X;
                    float offsetNormal2 = (GlobalShare.Camera.Position.Y - v.Y) * b.Y;
                    for (int i = 0; i < this.introBirdPos.Length; i++)
                    {
                        // Bird 0 is drawn flipped, matching its leftward drift.
                        this._boss_intro_bird.Draw(spriteBatch, Vector2.Round(this.introBirdPos[i].Add(offsetNormal, offsetNormal2)), i == 0, 0f, Color.White);
                    }
                    spriteBatch.Draw(Database.TextureAtlas["Entity/Gardens/boss_statue_smaller"].Wrap.Texture, Vector2.Round(this.introHeadPos.Add(offsetNormal, offsetNormal2)), new Rectangle?(Database.TextureAtlas["Entity/Gardens/boss_statue_smaller"].SrcRect), Color.White);
                }
            }
        }

        /// <summary>
        /// Nothing is drawn while inactive. A living boss first gets an additive outline pass, then
        /// the head inside the flash effect, the eyes and gem, and finally the eye tell and mouth.
        /// The tint turns Blood_2 while HitTime is positive, unless dead.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            Color drawColor = Color.White;
            if (!this.Active)
            {
                return;
            }
            bool flip = this.Facing == Direction.Right;
            if (this.IsVisible)
            {
                Color color = drawColor;
                if (this.State != EnemyState.Dead && this.HitTime > 0f)
                {
                    color = ColorPalette.Blood_2;
                }
                if (this.IsAlive)
                {
                    // The outline alpha pulses as |sin(3t)| clamped to 0.4–0.7, so it never fully
                    // fades or fully lights.
                    float alphaa = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3.0));
                    alphaa = MathHelper.Clamp(alphaa, 0.4f, 0.7f);
                    GlobalShare.World.SetupOutlineShader(new Color(40, 40, 244) * alphaa, new Vector2(CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Width, CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Height), CurrentAnimation.SourceRect);
                    spriteBatch.StartAdditive(GlobalShare.OutlineEffect);
                    this.CurrentAnimation.Draw(spriteBatch, new Vector2(this.Position.X, this.Position.Y), this.Facing == Direction.Right, 0f, Color.White);
                    if (this.IsAlive && this._showMouth)
                    {
                        if (this._boss_statue_mouth_loop.IsPlaying)
                        {
                            this._boss_statue_mouth_loop.Draw(spriteBatch, this.MouthPosition, true, 0f, color);
                        }
                        if (this._boss_statue_mouthclose.IsPlaying)
                        {
                            this._boss_statue_mouthclose.Draw(spriteBatch, this.MouthPosition, true, 0f, color);
                        }
                    }
                    spriteBatch.EndAdditive();
                }
                this.FlashEffectStart(spriteBatch);
                if (this.CurrentAnimation != null)
                {
                    this.CurrentAnimation.Draw(spriteBatch, this.GroundPosition, flip, this.Rotation, color * this.Opacity, this.Scale);
                }
                this.FlashEffectEnd(spriteBatch);
                this._boss_statue_eye.Draw(spriteBatch, this.LeftEye, true, 0f, color * this.Opacity, this.Scale);
                this._boss_statue_eye.Draw(spriteBatch, this.RightEye, false, 0f, color * this.Opacity, this.Scale);
                // The gem offset is scaled and then truncated to whole pixels, but the gem itself
                // is drawn at scale 1.
                Vector2 vector = (this.GroundPosition + new Vector2(0f, -91f) * this.Scale).Truncate();
                this._boss_statue_gem.Draw(spriteBatch, vector, false, 0f, color * this.Opacity, 1f);
                if (this.IsAlive)
                {
                    if (this.ShowGlowingEyes)
                    {
                        this._boss_statue_projectile_tell.Draw(spriteBatch, this.LeftEye, true, 0f, color);
                        this._boss_statue_projectile_tell.Draw(spriteBatch, this.RightEye, false, 0f, color);
                    }
                    if (this._showMouth)
                    {
                        if (this._boss_statue_mouth_loop.IsPlaying)
                        {
                            this._boss_statue_mouth_loop.Draw(spriteBatch, this.MouthPosition, true, 0f, color);
                        }
                        if (this._boss_statue_mouthclose.IsPlaying)
                        {
                            this._boss_statue_mouthclose.Draw(spriteBatch, this.MouthPosition, true, 0f, color);
                        }
                        if (this._boss_statue_mouthopen.IsPlaying)
                        {
                            this._boss_statue_mouthopen.Draw(spriteBatch, this.MouthPosition, true, 0f, color);
                        }
                    }
                }
            }
            // The active combo draws even when the boss is invisible.
            if (this.CurrentCombo != null)
            {
                this.CurrentCombo.Draw(spriteBatch);
            }
            if (this.IsAlive)
            {
                this.LeftHand.Draw(spriteBatch);
                this.RightHand.Draw(spriteBatch);
            }
            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(this.BoundingBox, Color.Red, false);
            }
        }
    }
}
