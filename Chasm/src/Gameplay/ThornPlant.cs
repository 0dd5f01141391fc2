/*
 * An enemy with two modes: normally it idles facing the player and whips when it can attack, and
 * in Attack2 it grows up out of the ground. In grow mode, hit testing, player hits, debug drawing
 * and drawing all ignore the current animation. Instead they build one rectangle from the ground
 * position, the idle frame's origin and width, and the current grow height, so all four stay in
 * step as it rises. LoadAnimations must run first, since it caches the idle frame's source
 * rectangle, atlas and origin. Growth ends by returning to Idle, whose entry clears grow mode.
 */
using System;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
    public class ThornPlant : Enemy
    {
        /// <summary>
        /// True only during the Attack2 growth; set on entering Attack2 and cleared on entering
        /// Idle.
        /// </summary>
        bool _growMode;
        Animation2D _idleAnimation;
        Animation2D _hitAnimation;
        Animation2D _whipAnimation;
        Animation2D _whipTellAnimation;
        Animation2D _whipTellLoopAnimation;
        AtlasTexture _idleAtlasTexture;
        Vector2 _idleOrigin;
        Rectangle _idleSrcRect;
        /// <summary>
        /// Visible height in pixels of the emerging body, reset to 0 on entering Attack2 and raised
        /// each update toward the idle frame's height.
        /// </summary>
        float _currentGrowHeight;

        SoundEmitter spawnSound;

        /// <summary>
        /// Guards body sizing so InitializeBody runs only on the first LoadAnimations call.
        /// </summary>
        bool _bodyIntialized;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.THORN_PLANT_DIE, 0.4f, -0.15f);
            }
        }

        public ThornPlant()
        {
            IgnoreGravity = true;
            IgnorePlatforms = true;
            IsGroundEnemy = false;

            DefaultState = EnemyState.Idle;

            spawnSound = new SoundEmitter(SoundNames.GROUNDENEMY_SPAWNING, 0.3f, 0.1f, false, true, 250);
        }
        
        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            
            _idleAnimation = Database.GetAnimationPooled("thornplant_idle");
            _hitAnimation = Database.GetAnimationPooled("thornplant_hit");
            DeathAnimation = Database.GetAnimationPooled("thornplant_die");
            _whipAnimation = Database.GetAnimationPooled("thornplant_whip");
            _whipTellAnimation = Database.GetAnimationPooled("thornplant_whip_tell");
            _whipTellLoopAnimation = Database.GetAnimationPooled("thornplant_whip_loop");

            // Cached so grow mode can draw and hit-test without depending on whichever animation
            // is current.
            _idleSrcRect = _idleAnimation.SourceRect;
            _idleAtlasTexture = _idleAnimation.Info.AtlasTexture;
            _idleOrigin = _idleAnimation.Info.Origin;

            if (_bodyIntialized == false)
            {
                _bodyIntialized = true;
                
                // The body takes the size of the first hitbox on the idle animation's current
                // frame.
                var hitboxes = _idleAnimation.Info.Hitboxes[_idleAnimation.CurrentFrame];
                InitializeBody(hitboxes[0].Rectangle.Width, hitboxes[0].Rectangle.Height);
            }

            spawnSound.Loaded();
        }

        protected override void EnterState()
        {
            switch(State)
            {
                case EnemyState.Idle:
                    _growMode = false;
                    PlayAnimation(_idleAnimation);
                    break;

                // Attack begins with the whip tell; UpdateState then moves through the tell loop
                // and the whip.
                case EnemyState.Attack:
                    PlayAnimation(_whipTellAnimation);
                    break;

                case EnemyState.Dead:
                    spawnSound.Stop();
                    break;
                
                // Grow height starts at zero, so nothing is drawn or hittable until the first
                // update raises it.
                case EnemyState.Attack2:
                    _growMode = true;
                    _currentGrowHeight = 0;
                    spawnSound.Play();
                    break;
            }

            base.EnterState();
        }

        public override void Deactivate()
        {
            spawnSound.Deactivate();
            
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            spawnSound.TogglePause(paused);
            
            base.Pause(paused);
        }
        
        protected override void PostHitFX()
        {
            base.PostHitFX();
            
            // The flinch plays only while alive and outside both attacks, so it never replaces the
            // whip sequence or the growth.
            if (IsAlive)
            {
                if (State != EnemyState.Attack &&
                    State != EnemyState.Attack2)
                {
                    PlayAnimation(_hitAnimation);
                }
            }
        }

        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            if (_growMode)
            {
                // Grow-mode hit region: for GroundPosition (100, 200), origin X 16, width 32 and
                // grow height 10, the box is (84, 190, 32, 10), with its bottom edge on the
                // ground.
                HitResult result = new HitResult();

                var hitbox = new Rectangle((int)(GroundPosition.X - _idleOrigin.X), (int)(GroundPosition.Y - _currentGrowHeight),
                    _idleSrcRect.Width, (int)_currentGrowHeight);

                Rectangle.Intersect(ref hitbox, ref r, out result.Overlap);

                // Any overlap counts as a hit, using the stats for the type of the first hitbox on
                // the idle animation's first frame.
                if (result.Overlap != Rectangle.Empty)
                {
                    result.Stat = HitInfo[_idleAnimation.Info.Hitboxes[0][0].Type];
                    result.IsHit = true;
                }

                return result;
            }

            return base.HitTest(r, includeAttackHitboxes);
        }

        protected override bool CheckForPlayerHits()
        {
            if (_growMode)
            {
                Rectangle overlapResult = Rectangle.Empty;
                Rectangle hurtbox = new Rectangle((int)(GroundPosition.X - _idleOrigin.X),
                    (int)(GroundPosition.Y - _currentGrowHeight),
                    _idleSrcRect.Width, (int)_currentGrowHeight);
                
                if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, hurtbox, out overlapResult))
                {
                    // Checked before indexing HitInfo; with no entries the overlap is ignored and
                    // no hit is reported.
                    if (HitInfo.Count > 0)
                    {
                        var stats = HitInfo[_idleAnimation.Info.Hitboxes[0][0].Type];
                        HitPlayer(stats, overlapResult.Center);

                        return true;
                    }
                }

                return false;
            }
            else
            {
                // Outside grow mode, hits come from the current animation's hitboxes at Position,
                // because the constructor sets IsGroundEnemy false.
                return CheckAnimationPlayerHit(CurrentAnimation, IsGroundEnemy ? GroundPosition : Position, Rotation);
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch(State)
            {
                case EnemyState.Idle:

                    // A flinch started by PostHitFX returns to idle once it finishes.
                    if (CurrentAnimation == _hitAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_idleAnimation);
                        }
                    }

                    FacePlayer();

                    if (CanAttack)
                        return EnemyState.Attack;

                    break;

                case EnemyState.Attack:

                    if (_whipTellAnimation == CurrentAnimation)
                    {
                        if (_whipTellAnimation.IsFinished)
                        {
                            PlayAnimation(_whipTellLoopAnimation);
                        }
                    }
                    else if (_whipTellLoopAnimation == CurrentAnimation)
                    {
                        // ElapsedStateTime counts from entering Attack, so these 0.7 seconds
                        // include the tell animation played before the loop.
                        if (ElapsedStateTime > 0.7f)
                        {
                            SoundHelper.PlayPositional(SoundNames.THORN_PLANT_WHIP, Position, 0.7f, -0.3f, 400);
                            PlayAnimation(_whipAnimation);
                        }
                    }
                    else
                    {
                        // Only the whip itself reaches here; when it ends the plant goes back to
                        // Idle.
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }

                    break;

                case EnemyState.Attack2:

                    spawnSound.Update(elapsed, Position);
                    
                    // The next height moves toward the full idle frame height with a factor of
                    // 0.2.
                    float target = Utility.HeadToFloat(_currentGrowHeight, _idleSrcRect.Height, 0.2f);
                    // Dust spawns at the base, jittered up to 8 px sideways, only on updates where
                    // the height actually changed.
                    if (target != _currentGrowHeight)
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide,
                            new Vector2(Position.X + Utility.RandomBetween(-8, 8), GroundPosition.Y));
                    }
                    
                    _currentGrowHeight = target;

                    // Once fully grown, the sound stops and Idle takes over, clearing grow mode so
                    // the normal animation and hitboxes apply again.
                    if (_currentGrowHeight >= _idleSrcRect.Height)
                    {
                         spawnSound.Stop();                       
                        return EnemyState.Idle;                        
                    }
                    break;
            }

            return State;
        }

        protected override void DrawHitboxes(SpriteBatch spriteBatch)
        {
            if (_growMode)
            {
                var hitbox = new Rectangle((int)(GroundPosition.X - _idleOrigin.X), (int)(GroundPosition.Y - _currentGrowHeight),
                    _idleSrcRect.Width, (int)_currentGrowHeight);

                spriteBatch.DrawRectangleFill(hitbox, Color.Green  * 0.3f);
            }
            else
            {
                base.DrawHitboxes(spriteBatch);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (_growMode)
            {
                FlashEffectStart(spriteBatch);
                
                // Only the top rows of the idle frame are drawn, as many as the grow height,
                // placed so their bottom sits on the ground. With a 48 px frame and grow height
                // 12, the top 12 rows draw from GroundPosition.Y - 12 down to the ground.
                var sourceRect = new Rectangle(_idleSrcRect.X, _idleSrcRect.Y, _idleSrcRect.Width, (int)_currentGrowHeight);

                spriteBatch.Draw(_idleAtlasTexture.Wrap.Texture, new Vector2(GroundPosition.X - _idleOrigin.X, GroundPosition.Y - _currentGrowHeight),
                    sourceRect, DrawColor);

                FlashEffectEnd(spriteBatch);
            }
            else
            {
                base.Draw(spriteBatch);
            }
        }
    }
}
