/*
 * Models one floating hand of the statue boss as a small state machine that the boss patterns
 * steer. Each Update saves the last velocity, clears Velocity and advances the hand animation.
 * UpdateState then either moves Position directly (arc, hover, snap) or sets Velocity (seek), and
 * a returned state is applied through ChangeState so that ExitState and EnterState run. Finally
 * Velocity is added and BoundingBox is rebuilt from the first hitbox. LoadAnimations must run
 * before Update, Draw or CheckPlayerHit, which all use HandAnimation; Spawn leads to Idle,
 * GotoPosition or RotateTo lead through Hover back to Idle, and Destroy leads to Dead.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class StatueHand
    {
        private BossStatue _statue;

        public Vector2 Velocity { get; set; }

        /// <summary>
        /// Bounding box that represents the world of the actor.
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// ChangeState switches this with enter and exit handling; Initialize assigns it directly
        /// instead.
        /// </summary>
        public EnemyState State;

        // Animations
        private Animation2D _boss_statue_fist_appear;

        // Tracks how long the actor is stunned for.
        public double HitTime { get; set; }

        /// <summary>
        /// Gets or sets the animation that represents the hand of the statue
        /// </summary>
        public Animation2D HandAnimation;

        public StatueHand(bool left, BossStatue statue)
        {
            // Defaults for easing and speed; Initialize copies Speed into CurrentSpeed.
            IsLeftHand = left;
            ChangeSpeed = .07f;
            Speed = 2;
            this._statue = statue;
        }

        /// <summary>
        /// Load animation
        /// </summary>
        public void LoadAnimations()
        {
            // The appear animation is drawn while Spawning, and HandAnimation in every other live
            // state.
            _boss_statue_fist_appear = Database.GetAnimationPooled("boss_statue_fist_appear", false);
            HandAnimation = Database.GetAnimationPooled("boss_statue_fist", false);
            HandAnimation.AnimationEffect = AnimationEffect.Trail;
            HandAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0.0f,
                SpawnRate = 0.03f,
                FadeTime = 0.1f,
            };
            // The first hitbox of the first frame sizes the box. HalfWidth is half its width with
            // integer division (width 45 gives 22); it spreads the dust bursts, and the patterns
            // use it to offset hand targets.
            BoundingBox = HandAnimation.Info.Hitboxes[0][0].Rectangle;
            HalfWidth = BoundingBox.Width / 2;
            HandAnimation.Play();
        }

        public bool IsCollidable
        {
            // Spawning and Dead hands cannot hit the player.
            get { return State != EnemyState.Spawning && State != EnemyState.Dead; }
        }

        public HitResult CheckPlayerHit()
        {
            // A hand that cannot collide returns the default HitResult without testing.
            if (!IsCollidable)
                return default(HitResult);
            return HandAnimation.HitTest(Position, GlobalShare.LocalPlayer.HitBox, IsLeftHand);
        }

        public void Update(float elapsed)
        {
            // Dead hands do not move, animate or change state.
            if (State == EnemyState.Dead)
                return;

            // Counts down by elapsed while positive, so it can end slightly below zero.
            if (HitTime > 0)
                this.HitTime -= elapsed;

            // The previous velocity is kept so HeadToPosition can ease from it. Velocity is
            // cleared so that states which set Position directly add no extra motion.
            LastVelocity = Velocity;
            Velocity = Vector2.Zero;
            HandAnimation.Update(elapsed);

            EnemyState newstate = UpdateState(elapsed);
            if (newstate != State)
            {
                // The new state is entered in the same frame, before movement is applied.
                ChangeState(newstate);
            }

            // Velocity is added once per Update and is not scaled by elapsed, so seek speeds are
            // distances per frame.
            Position += Velocity;
            // The box follows the first hitbox translated to the moved Position.
            BoundingBox = 
                HandAnimation.Info.Hitboxes[0][0].GetTranslated(Position, false, 0f, 0);
        }

        public void ChangeState(EnemyState s)
        {
            // ExitState runs under the old state and EnterState under the new one. This also
            // happens when s equals State, as GotoPosition can cause.
            ExitState();
            State = s;
            EnterState();
        }

        /// <summary>
        /// Draws the animation on screen
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (State == EnemyState.Dead)
                return;
            // While Spawning, only the appear animation is drawn, and only while it plays; after
            // it finishes, nothing is drawn until the next Update switches to Idle.
            if (State == EnemyState.Spawning)
            {
                if (_boss_statue_fist_appear.IsPlaying)
                {
                    _boss_statue_fist_appear.Draw(spriteBatch, Position, IsLeftHand, 0, Color.White);
                    return;
                }
            }
            else
            {
                HandAnimation.Draw(spriteBatch, Position, IsLeftHand, 0, Color.White);
            }
        }
        public int HalfWidth;

        public Vector2 Position;
        public Vector2 TargetPosition;
        public Vector2 LastVelocity;

        /// <summary>
        /// speed at which the change in speed is interpolated.
        /// </summary>
        protected float ChangeSpeed = 0.07f;

        /// <summary>
        /// Sometimes we want to wait for a bit before returning to idle state
        /// </summary>
        protected float StayIdled = 0;

        /// <summary>
        /// Optionally set the state to finish at a certain position.
        /// </summary>
        bool SetTarget;
        /// <summary>
        /// When true, Velocity eases toward the target velocity at ChangeSpeed; when false, it
        /// jumps straight to full speed. GotoPosition always sets it.
        /// </summary>
        protected bool UseChangeSpeed;
        /// <summary>
        /// Seconds spent in Hover after reaching a target before going Idle; 0 means Idle on the
        /// first Hover frame.
        /// </summary>
        float WaitDestination;

        /// <summary>
        /// Seek speed per frame; GotoPosition sets it, and a slow stop lowers it by 0.2 each frame.
        /// </summary>
        protected float CurrentSpeed;
        public float Speed;
        /// <summary>
        /// FloatUp picks whether HoverOffset, the bob currently added to Y, heads for -3 or 3.
        /// </summary>
        bool FloatUp;
        float HoverOffset;
        public bool IsLeftHand;

        /// <summary>
        /// Assigns Dead directly rather than through ChangeState, so the Dead dust effect in
        /// EnterState is not spawned.
        /// </summary>
        public void Initialize()
        {
            CurrentSpeed = Speed;
            State = EnemyState.Dead;
        }


        /// <summary>
        /// Starts a straight-line Seek toward pos. Seek's EnterState does nothing, so setting
        /// CurrentSpeed and ChangeSpeed after ChangeState does not affect entry.
        /// </summary>
        public void GotoPosition(Vector2 pos, float waitDestination, float speed, float changeSpeed = 0.07f, bool setTarget = true, bool slowStop = false)
        {
            SlowStop = slowStop;
            SetTarget = setTarget;
            WaitDestination = waitDestination;
            TargetPosition = pos;
            ChangeState(EnemyState.Seek);
            CurrentSpeed = speed;
            ChangeSpeed = changeSpeed;
            UseChangeSpeed = true;
        }

        /// <summary>
        /// Starts an Attack that swings the hand along a circle about _midPoint instead of a
        /// straight line. xDis is the full distance to the target, and the midpoint sits halfway
        /// along X from the lower-X point, at the hand's current Y. For example, a hand at (100,
        /// 200) with target (40, 200) gives xDis 60, midpoint (70, 200) and -3 degrees per frame: a
        /// half circle of radius 30 that ends within 5 units after just under 60 frames.
        /// </summary>
        public void RotateTo(Vector2 pos, float waitDestination, float speed = 3)
        {
            WaitDestination = waitDestination;
            TargetPosition = pos;

            var xDis = Vector2.Distance(TargetPosition, Position);


            ChangeState(EnemyState.Attack);
            _rotationDegree = 0;

            _midPoint = new Vector2();
            if(Position.X > TargetPosition.X)
            {
                // on the right
                _midPoint = new Vector2(TargetPosition.X + xDis / 2, Position.Y);
                _rotationDegree = -speed;
            }
            else
            {
                _midPoint = new Vector2(Position.X + xDis / 2, Position.Y);
                _rotationDegree = speed;
            }
            // The arrival dust burst and camera shake are always requested for this move.
            ShowSmokeOnTarget = true;
        }
        float _rotationDegree;
        /// <summary>
        /// Rotates a point about centerPoint by an angle in degrees; rotating (1, 0) about the
        /// origin by 90 gives about (0, 1).
        /// </summary>
        static Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, double angleInDegrees)
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            return new Vector2
            {
                X =
                    (float)
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y =
                    (float)
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }
        Vector2 _midPoint;

        /// <summary>
        /// Update the state of the hand
        /// </summary>
        /// <param name="elapsed"></param>
        public EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    {
                        // Idle waits out StayIdled before resuming the hover bob.
                        if (StayIdled > 0)
                        {
                            StayIdled -= elapsed;
                        }
                        else
                        {
                            HoverLogic();
                        }
                    }
                    break;
                case EnemyState.Attack:
                    // Attack sets Position directly each frame while Velocity stays zero; once
                    // within 5 units, the hand snaps onto the target.
                    if(Vector2.Distance(Position, TargetPosition) > 5)
                    {
                        Position = RotatePoint(Position, _midPoint, _rotationDegree);
                    }
                    else
                    {
                        Position = TargetPosition;
                        ShowSmokeMoving = false;
                        if (ShowSmokeOnTarget)
                        {
                            // Dust puffs every 7 units across the hand's width, one unit below it:
                            // X 100 with HalfWidth 20 gives puffs at 80, 87, 94, 101, 108 and 115.
                            for (var i = (int) Position.X - HalfWidth; i < Position.X + HalfWidth; i += 7)
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(
                                    new Vector2(i, Position.Y + 1));
                            GlobalShare.Camera.CameraShake(0.3f, 60, 0x02);
                            // Cleared so the burst and shake happen once per request.
                            ShowSmokeOnTarget = false;
                        }
                        return EnemyState.Hover;
                    }
                    break;
                case EnemyState.Seek:
                    {
                        // Seek only sets Velocity; Update then adds it to Position.
                        if (Vector2.Distance(Position, TargetPosition) > 5)
                        {
                            HeadToPosition(elapsed);
                            // The moving smoke appears at the leading edge: the right edge when
                            // Velocity.X is positive, otherwise the left edge.
                            if(ShowSmokeMoving)
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Velocity.X > 0 ? Position.X + HalfWidth : Position.X - HalfWidth, Position.Y));
                        }
                        else
                        {
                            // The same one-time burst and shake as Attack, fired on the first
                            // frame within 5 units.
                            if (ShowSmokeOnTarget)
                            {
                                for (var i = (int) Position.X - HalfWidth; i < Position.X + HalfWidth; i += 7)
                                    GlobalShare.World.ParticleManager.AddAnimatedDustEffect(
                                        new Vector2(i, Position.Y + 1));
                                GlobalShare.Camera.CameraShake(0.3f, 60, 0x02);
                                ShowSmokeOnTarget = false;
                            }
                            // With SlowStop, the hand keeps drifting inside the 5-unit radius:
                            // LastVelocity shrinks by 0.8 and CurrentSpeed drops by 0.2 each frame
                            // until it is 1 or less, about 20 frames from a speed of 5.
                            if(SlowStop && CurrentSpeed > 1)
                            {
                                LastVelocity = LastVelocity * .8f;
                                HeadToPosition(elapsed);
                                CurrentSpeed -= .2f;
                            }
                            else
                            {
                                // Snapping closes the remaining gap so the hand ends exactly on
                                // the target.
                                Position = TargetPosition;
                                ShowSmokeMoving = false;
                                if (SetTarget)
                                {
                                    Position = TargetPosition;
                                }
                                return EnemyState.Hover;
                            }
                        }
                        break;
                    }
                case EnemyState.Hover:
                    {
                        // The hand bobs while WaitDestination counts down; at zero or below it
                        // goes Idle, which the patterns wait for.
                        HoverLogic();

                        WaitDestination -= elapsed;
                        if (WaitDestination <= 0f)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Patrol:
                    break;
                case EnemyState.Spawning:
                    {
                        // The appear animation is advanced here, and Spawning ends when it
                        // finishes.
                        _boss_statue_fist_appear.Update(elapsed);
                        if (_boss_statue_fist_appear.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    } 
                    break;
            }
            // Returning the current state means no change.
            return State;
        }

        public bool ShowSmokeOnTarget;

        /// <summary>
        /// Slow the speed of the hand down when we get near the final position
        /// </summary>
        private bool SlowStop;

        public bool ShowSmokeMoving;
        /// <summary>
        /// The desired velocity is CurrentSpeed along the unit direction to the target; the zero
        /// check avoids normalizing a zero vector when the hand is already on target. Starting from
        /// LastVelocity lets Utility.HeadToPosition ease toward the desired velocity at
        /// ChangeSpeed.
        /// </summary>
        protected void HeadToPosition(float elapsed)
        {
            Vector2 heading = TargetPosition - Position;
            if (heading != Vector2.Zero)
            {
                heading.Normalize();
            }
            Vector2 newVelocity = CurrentSpeed * heading;

            Velocity = LastVelocity;
            if (UseChangeSpeed)
                Velocity = Utility.HeadToPosition(Velocity, newVelocity, ChangeSpeed);
            else
                Velocity = newVelocity;
        }


        public void EnterState()
        {
            switch (State)
            {
                case EnemyState.Spawning:
                    {
                        // The appear animation restarts on every entry to Spawning.
                        _boss_statue_fist_appear.Play();
                        break;
                    }
                case EnemyState.Dead:
                    {
                        // Dying leaves a large dust effect 20 units above the hand.
                        Animation2D anim = Database.GetAnimationPooled("fx_dust_large_statue", false);
                        GlobalShare.World.AnimatedEffectManager.Add(anim, Position - new Vector2(0, 20));
                        break;
                    }
                case EnemyState.Seek:
                    {
                        break;
                    }

            }
        }

        public void ExitState()
        {
        }
        /// <summary>
        /// Removes last frame's offset, steps HoverOffset toward -3 or 3 by 0.08 through
        /// Utility.HeadToFloat, and flips direction when that call returns true. It then re-adds
        /// the offset, so the hand bobs about its base Y without drifting.
        /// </summary>
        protected void HoverLogic()
        {
            Position = new Vector2(Position.X, Position.Y - HoverOffset);
            // Hover logic!
            if (FloatUp)
            {
                if (Utility.HeadToFloat(ref HoverOffset, -3f, 0.08f))
                    FloatUp = false;
            }
            else
            {
                if (Utility.HeadToFloat(ref HoverOffset, 3f, .08f))
                    FloatUp = true;
            }
            Position = new Vector2(Position.X, Position.Y + HoverOffset);
        }


        private float spawntime;
        /// <summary>
        /// Places the hand and enters Spawning; UpdateState moves it to Idle when the appear
        /// animation finishes.
        /// </summary>
        public void Spawn(Vector2 position, float spawnTime = .8f)
        {
            spawntime = spawnTime;
            this.Position = position;
            ChangeState(EnemyState.Spawning);
        }
        private void Kill()
        {
            State = EnemyState.Spawning;
        }

        /// <summary>
        /// Goes through ChangeState so the Dead dust effect plays; after that, Update and Draw do
        /// nothing.
        /// </summary>
        public void Destroy()
        {
            ChangeState(EnemyState.Dead);
        }
    }
}
