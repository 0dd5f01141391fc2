/*
 * Drives a floating ghost enemy that fades between hidden and visible while idle, drifts around
 * the player while seeking, and lunges in a fixed direction when attacking. Initialize seeds a
 * random hidden flag and the hide/show timers, EnterState sets up each state's animation and
 * targets, UpdateState picks transitions, and Update runs the fading every frame. Opacity is the
 * shared state that matters most: at 0.2 or below, HitTest, PreHitCheck and HitPlayer all make the
 * ghost harmless and untouchable, and the debug box is not drawn. The trail list is filled during
 * the lunge, faded in Update and drawn in Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    /// <summary>
    /// The gameplay logic object that controls the GhostWorker type of enemy.
    /// </summary>
    [welsalor.common.Debug.Category("Keep")]
    public class GhostWorker : FloatyEnemy
    {
        /// <summary>
        /// Hide and show durations, in the same units as the elapsed value Update adds to
        /// _elapsedTranTime; hiding draws from 3–5 and showing from 5–8.
        /// </summary>
        private const int MinHideTime = 3;
        private const int MaxHideTime = 5;
        private const int MinShowTime = 5;
        private const int MaxShowTime = 8;
        /// <summary>
        /// _currentWaitTime is the length of the current hidden or shown phase; _elapsedTranTime
        /// counts up toward it and is reset to zero when the phase flips.
        /// </summary>
        private float _currentWaitTime;
        private float _elapsedTranTime;
        private Animation2D _idleAnimation;
        private Animation2D _deathAnimation;
        private Animation2D _flyAnimation;
        private Animation2D _attackTellAnimation;
        private Animation2D _attackAnimation;
        private bool _isHidden;
        /// <summary>
        /// Snapshot of position and facing used to draw one fading afterimage; because it is a
        /// struct, entries in trail must be copied out, changed and written back.
        /// </summary>
        private struct TrailEffect
        {
            public Vector2 Position { get; set; }
            public float Alpha { get; set; }
            public bool Flip { get; set; }
        }
        private List<TrailEffect> trail = new List<TrailEffect>();
        /// <summary>
        /// attackVector is the unit direction of the lunge, fixed when Attack is entered;
        /// attackVelocity is its speed, which falls each update until the lunge ends.
        /// </summary>
        private Vector2 attackVector;
        private float attackVelocity;

        public GhostWorker()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
            BloodType = BloodType.None;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            _idleAnimation = Database.GetAnimationPooled("ghostworker_idle");
            _deathAnimation = Database.GetAnimationPooled("ghostworker_die");
            _flyAnimation = Database.GetAnimationPooled("ghostworker_fly");
            _attackTellAnimation = Database.GetAnimationPooled("ghostworker_attack_tell");
            _attackAnimation = Database.GetAnimationPooled("ghostworker_attack");
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            ChangeState(EnemyState.Idle);
            ChangeSpeed = Utility.RandomBetween(0.03f, 0.07f);
            if (Utility.RandomBetween(0, 2) == 0)
                _isHidden = false;
            else
                _isHidden = true;
            // The elapsed counter starts at 3–5 while the first wait is 5–8, so the first flip
            // comes early and ghosts are staggered: starting at 4 with a wait of 6, the flip
            // happens once elapsed has added up past 2.
            _elapsedTranTime = Utility.RandomBetween(MinHideTime, MaxHideTime);
            _currentWaitTime = Utility.RandomBetween(MinShowTime, MaxShowTime);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(_flyAnimation);
                    // Seeking forces the ghost visible at full opacity, so it can be hit while it
                    // closes in.
                    _isHidden = false;
                    Opacity = 1f;
                    CurrentSpeed = Utility.RandomBetween(0.25f, 0.5f);
                    // The target is within 16 units left or right and 32 up or down of the
                    // player's integer position.
                    TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16, (int)GlobalShare.LocalPlayer.Position.X + 16), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32, (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    break;
                case EnemyState.Attack:
                    PlayAnimation(_attackTellAnimation);
                    // Aims at a point with Y 6 less than the player's. The zero check skips
                    // normalizing a zero vector, which would give NaN components.
                    attackVector = new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y - 6) - Position;
                    FacePlayer();
                    if (attackVector != Vector2.Zero)
                        attackVector.Normalize();
                    break;
                case EnemyState.Dead:
                    PlayAnimation(_deathAnimation);
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Attack:
                    // Leaving Attack sets AlertTime to 3. Update only runs the hide cycle while
                    // AlertTime is at or below zero, so opacity is left alone right after a lunge.
                    AlertTime = 3f;
                    break;
            }

            base.ExitState();
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The base result is returned unless one of the cases below returns its own state.
            EnemyState state = base.UpdateState(elapsed);

            switch (State)
            {
                case EnemyState.Idle:
                    HoverLogic();
                    break;
                case EnemyState.Seek:
                    // Within 55 units of the player and with the cooldown spent, seeking turns
                    // into an attack.
                    if (DistanceToPlayer < 55 && AttackCooldown <= 0f)
                        return EnemyState.Attack;
                    // A new target is picked once the old one lies more than 48 units from the
                    // player (the player moved away) or the ghost is within 4 units of it.
                    // Follow-up moves use a fixed speed of 0.7 instead of the random entry speed.
                    if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48f || Vector2.Distance(TargetPosition, Position) < 4f)
                    {
                        CurrentSpeed = 0.7f;
                        TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24, (int)GlobalShare.LocalPlayer.Position.X + 24), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40, (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    }
                    break;
                case EnemyState.Attack:
                    // The tell animation runs until 0.65 of state time has passed, then the lunge
                    // starts at speed 7 with a swing sound.
                    if (CurrentAnimation == _attackTellAnimation)
                    {
                        if (ElapsedStateTime >= 0.65f)
                        {
                            PlayAnimation(_attackAnimation);
                            attackVelocity = 7f;
                            SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.9f, 0.1f);
                        }
                    }
                    else
                    {
                        // Speed drops by 18 per unit of elapsed time, so a lunge that starts at 7
                        // ends after about 7 / 18 ≈ 0.39.
                        attackVelocity -= 18f * elapsed;
                        Velocity = attackVector * attackVelocity;

                        // create trail effect
                        if (trail.Count <= 0 || Vector2.Distance(Position, trail[trail.Count - 1].Position) >= 8f)
                        {
                            // An afterimage is added at the first point and then each time the
                            // ghost is at least 8 units from the newest one, so the spacing
                            // follows distance rather than frame rate.
                            TrailEffect effect = new TrailEffect();
                            effect.Position = Position;
                            effect.Alpha = 1f;
                            effect.Flip = Facing == Direction.Right;
                            trail.Add(effect);
                        }

                        // When the lunge speed reaches zero, the ghost returns to Idle with
                        // StayIdled set to 1.
                        if (attackVelocity <= 0f)
                        {
                            StayIdled = 1f;
                            return EnemyState.Idle;
                        }
                    }
                    break;
            }

            return state;
        }

        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            // At opacity 0.2 or below an empty HitResult is returned, so a faded ghost can't be
            // struck. PreHitCheck and HitPlayer use the same threshold.
            if (Opacity <= 0.2f)
                return new HitResult();
            else
                return base.HitTest(r, includeAttackHitboxes);
        }
        protected override bool PreHitCheck
        {
            get
            {
                return (Opacity > 0.2f && base.PreHitCheck);
            }
        }
        protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            if (Opacity <= 0.2f)
                return false;
            else
                return base.HitPlayer(box, collisionPoint);
        }

        public override bool Update(float elapsed)
        {
            bool result = base.Update(elapsed);

            // trail logic
            for (int i = trail.Count - 1; i > -1; i--)
            {
                // Alpha falls by 0.05 per Update call, not scaled by elapsed, so an afterimage
                // vanishes after 20 calls. The loop walks backward so that RemoveAt doesn't skip
                // the next entry.
                TrailEffect effect = trail[i];
                effect.Alpha -= 0.05f;
                trail[i] = effect;

                if (trail[i].Alpha <= 0f)
                    trail.RemoveAt(i);
            }

            // hide logic
            if (State == EnemyState.Idle && AlertTime <= 0f)
            {
                // The hide cycle runs only while the ghost is idle and not alerted. A hidden ghost
                // passes Opacity to HeadToFloat with target 0, a visible one with target 1, each
                // with step 0.02. Each flip draws the next wait from the other phase's range.
                if (_isHidden)
                {
                    if (Opacity > 0f)
                        Utility.HeadToFloat(ref Opacity, 0f, 0.02f);
                    if (_elapsedTranTime > _currentWaitTime)
                    {
                        _elapsedTranTime = 0f;
                        _currentWaitTime = Utility.RandomBetween(MinShowTime, MaxShowTime);
                        _isHidden = false;
                    }
                }
                else
                {
                    if (Opacity < 1f)
                        Utility.HeadToFloat(ref Opacity, 1f, 0.02f);
                    if (_elapsedTranTime > _currentWaitTime)
                    {
                        _elapsedTranTime = 0f;
                        _currentWaitTime = Utility.RandomBetween(MinHideTime, MaxHideTime);
                        _isHidden = true;
                    }
                }
            }

            // The phase timer advances in every state, so time spent seeking or attacking still
            // counts, and a phase may flip as soon as the ghost is idle again.
            _elapsedTranTime += elapsed;

            return result;
        }

        public override void PickNewAttackPosition()
        {
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;

            // get position
            if (_isHidden)
            {
                // A hidden ghost picks X 10–50 units to one side of the player, and Y either 50–60
                // less or 20–60 more than the player's, which keeps it off to one side.
                float randX;
                if (Utility.RandomBetween(0, 2) == 0)
                    randX = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 50, (int)GlobalShare.LocalPlayer.Position.X - 10);
                else
                    randX = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X + 10, (int)GlobalShare.LocalPlayer.Position.X + 50);
                float randY;
                if (Utility.RandomBetween(0, 2) == 0)
                    randY = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 60, (int)GlobalShare.LocalPlayer.Position.Y - 50);
                else
                    randY = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y + 20, (int)GlobalShare.LocalPlayer.Position.Y + 60);
                TargetPosition = new Vector2(randX, randY);
            }
            else
            {
                // A visible ghost picks X within 30 units of the player and Y from 80 less to 10
                // more than the player's.
                TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30, (int)GlobalShare.LocalPlayer.Position.X + 30), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80, (int)GlobalShare.LocalPlayer.Position.Y + 10));
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (GlobalShare.Debug)
            {
                // The debug box appears only while the ghost is hittable, matching the 0.2
                // threshold of the hit checks.
                if (Opacity > 0.2f)
                    spriteBatch.DrawRectangle(BoundingBox, Color.Fuchsia);
            }

            // draw trail
            for (int i = trail.Count - 1; i > -1; i--)
            {
                // Afterimages reuse the fly animation at 60 percent of their faded alpha. They are
                // submitted before base.Draw, so the body is submitted after them.
                _flyAnimation.Draw(spriteBatch, trail[i].Position, trail[i].Flip, 0f, Color.White * trail[i].Alpha * 0.6f);
            }

            base.Draw(spriteBatch);
        }
    }
}
