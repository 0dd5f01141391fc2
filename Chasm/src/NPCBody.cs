/*
 * Moves a scripted NPC along named waypoint paths by walking, jumping and falling, using an
 * input-driven state machine. Scripts pick a path with PlayPathList. Each Update, UpdateMovement
 * reads the current Input and ground contact to set velocity and choose a MovementState,
 * ChangeState runs the entry actions, and UpdateMoveLogic then builds the next frame's Input from
 * the current waypoint. body.MoveBody moves the Gameplay.Body, whose position is copied back to
 * Position. When the last waypoint is passed with a handler attached, FinishedPath fires and the
 * path name is kept for CompletedPathName. Loaded uses the body that Initialize creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
using Chasm.Graphics;

namespace Chasm
{
    /// <summary>
    /// A basic NPC class for people, creatures, etc. Has walking, jumping, and falling support.
    /// </summary>
    [Category("NPC")]
    public class NPCBody : NPC
    {
        #region FIELDS
        // Predetermined constant acceleration
        private const float acceleration = .18f;
        /// <summary>
        /// Physics body that holds the real position and velocity; Update copies its position to
        /// Position at the end.
        /// </summary>
        private Gameplay.Body body;
        private Vector2 _targetPosition;
        /// <summary>
        /// Set when the NPC walks off an edge, and cleared by Update 0.15 seconds later.
        /// </summary>
        private bool allowFallJump;
        private Animation2D animation_fall;
        private string animation_fall_key;
        private Animation2D animation_jump;
        private string animation_jump_key;
        /// <summary>
        /// Active path, or null when none is selected; PathIndex is the waypoint currently sought.
        /// </summary>
        private Chasm.Gameplay.PathList CurrentPath;
        private float ElapsedStateTime;
        /// <summary>
        /// These two values ramp the fall speed up over the first frames of a fall; see the Falling
        /// case.
        /// </summary>
        private float fallIncrementalChange;
        private float fallJumpTime;
        /// <summary>
        /// Y at which the fall began, used to detect a hard landing.
        /// </summary>
        private float fallStartY;
        private float fallVelocityModifier;
        /// <summary>
        /// Whether the jump has horizontal intent; without it, horizontal jump speed is scaled by
        /// 0.8.
        /// </summary>
        private bool horzJump;
        private bool IgnoreJumpInput;
        /// <summary>
        /// Synthetic input built by UpdateMoveLogic. LastInput holds the previous frame's input,
        /// and CanJump compares the two.
        /// </summary>
        private PlayerInput Input;
        /// <summary>
        /// Amount added each frame to JumpVelocityY while rising; it shrinks by 0.01 per frame down
        /// to about 0.12.
        /// </summary>
        private float JumpDecrementY;
        private float jumpTime;
        /// <summary>
        /// Vertical jump speed, negative while rising; the rise ends once it reaches 0.
        /// </summary>
        private float JumpVelocityY;
        private PlayerInput LastInput;
        private MovementState LastMovement;
        private MovementState MovementState;
        private int PathIndex;
        private Vector2 startPos;
        private string lastCompletedPathName;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets a value indicating whether this instance can jump.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can jump; otherwise, <c>false</c>.
        /// </value>
        public bool CanJump
        {
            // True only on the frame the jump flag turns on, so a held jump starts a single jump.
            get { return !LastInput.IsJumping && Input.IsJumping; }
        }

        [AllowEdit]
        public List<Chasm.Gameplay.PathList> PathList { get; set; }
        #endregion

        #region USER INPUT
        /// <summary>
        /// Loads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Load(BinaryReader reader)
        {
            // Reuses the existing list or creates one, then reads the path count and each path
            // before the base data, in Save's write order.
            if (this.PathList != null)
            {
                this.PathList.Clear();
            }
            else
            {
                this.PathList = new List<Chasm.Gameplay.PathList>();
            }

            // Load paths
            int numPaths = reader.ReadInt32();
            for (int i = 0; i < numPaths; i++)
            {
                Chasm.Gameplay.PathList pl = new Chasm.Gameplay.PathList();
                pl.Load(reader);
                this.PathList.Add(pl);
            }
            base.Load(reader);
        }

        /// <summary>
        /// Saves the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Save(BinaryWriter writer)
        {
            // Save paths
            writer.Write(PathList.Count);
            // Writes the count, then each path, then the base data; PathList must not be null
            // here.
            foreach (Chasm.Gameplay.PathList pl in this.PathList)
            {
                pl.Save(writer);
            }
            base.Save(writer);
        }


        #endregion

        #region SCRIPT
        /// <summary>
        /// Raised when PathIndex passes the last waypoint, and only when a handler is attached.
        /// </summary>
        [ScriptTrigger("When Path Finished")]
        public event Action FinishedPath;
        #endregion

        #region METHODS
        internal override void CustomParse(int index)
        {
            // Reads the fall and jump animation keys from the NPC data row; InitializeAnimations
            // turns them into animations later.
            this.animation_fall_key = NPC._data.GetData(index, "fall_animation");
            this.animation_jump_key = NPC._data.GetData(index, "jump_animation");
            base.CustomParse(index);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // An existing body is kept, so calling Initialize again does not replace it.
            if (this.body == null)
                this.body = new Gameplay.Body();
            base.Initialize();

            this.MovementState = MovementState.Standing;
            this.body.PositionF = this.Position;
            // Stored so that Loaded can put the body back where the NPC started.
            this.startPos = this.Position;
        }

        /// <summary>
        /// Loadeds this instance.
        /// </summary>
        public override void Loaded()
        {
            // Clears any active path, returns the body to its start position and resets both
            // inputs to one fresh PlayerInput.
            this.CurrentPath = null;
            this.PathIndex = 0;
            this.body.PositionF = this.startPos;
            this.LastInput = new PlayerInput();
            this.Input = this.LastInput;
            base.Loaded();
        }

        public override void InitializeAnimations()
        {
            // Uses the keys set in CustomParse, which must have run first for them to be filled.
            animation_fall = Gameplay.Database.GetAnimationPooled(animation_fall_key, false);
            animation_jump = Gameplay.Database.GetAnimationPooled(animation_jump_key, false);
            base.InitializeAnimations();
        }

        /// <summary>
        /// Once a waypoint is reached horizontally, this stays set so the NPC counts as arrived
        /// until the index advances, even if it drifts.
        /// </summary>
        private bool skipPosCheck = false;
        /// <summary>
        /// Returns whether a waypoint remains; Update ignores the result.
        /// </summary>
        bool UpdateMoveLogic()
        {
            // Saves the old input before building the new one, which gives CanJump its edge.
            LastInput = Input;
            if (this.CurrentPath != null && PathIndex < this.CurrentPath.Path.Count)
            {
                Vector2 vect = this.CurrentPath.Path[PathIndex];
                // Arrival is judged on X only, within 4 pixels.
                if (skipPosCheck || vect.DistanceX(Position) < 4)
                {
                    // Input is emptied while waiting at the waypoint, so the NPC stops steering.
                    Input = new PlayerInput();
                    skipPosCheck = true;
                    // Advances when on the ground, or when the next waypoint is within 10 pixels
                    // vertically, so level waypoints can be passed in mid-air. For a waypoint at Y
                    // 200, a next one at Y 205 advances at once, while one at Y 150 waits for
                    // landing.
                    if (body.IsOnGround || (PathIndex + 1 < this.CurrentPath.Path.Count 
                        && vect.DistanceY(this.CurrentPath.Path[PathIndex+1]) < 10))
                    {
                        lockjump = false;
                        skipPosCheck = false;
                        PathIndex++;
                        if (PathIndex >= this.CurrentPath.Path.Count)
                            if (FinishedPath != null)
                            {
                                lastCompletedPathName = this.CurrentPath.Name;
                                FinishedPath();
                            }
                    }
                }
                else
                {
                    Input = new PlayerInput();
                    // Steers toward the waypoint's X; an equal X gives no stick input.
                    if (vect.X > this.Position.X)
                        Input.LeftStick.X = 1;
                    else if (vect.X < this.Position.X)
                        Input.LeftStick.X = -1;
                    // A jump starts only when the waypoint is more than 20 pixels higher. lockjump
                    // then keeps jump held on later frames even after the gap shrinks, so the
                    // Jumping state does not cut the rise short after 0.15 seconds.
                    if (vect.Y < this.Position.Y)
                    {
                        if (lockjump || vect.DistanceY(this.Position) > 20)
                        {
                            lockjump = true;
                            Input.IsJumping = true;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public override void Update(float elapsedTime)
        {
            if (!this.IsAlive)
                return;
            // Velocity is rebuilt from zero every frame; the states start from LastVelocity, which
            // is stored at the end of Update.
            this.body.Velocity = Vector2.Zero;
            double totalGameSeconds = ChasmGame.GameTime.TotalGameTime.TotalSeconds;
            this.ElapsedStateTime += elapsedTime;
            bool nearWorldBorder = false;
            if (IsAlive)
            {
                // Within 1 pixel of the left edge or 3 pixels of the room's right edge,
                // UpdateMovement is skipped, leaving velocity at zero before MoveBody.
                if (this.Position.X < 1)
                    nearWorldBorder = true;
                else
                    if (this.Position.X > (GlobalShare.World.CurrentRoom.Template.CollisionMapWidth * World.TileSize) - 3)
                        nearWorldBorder = true;
            }
            if (allowFallJump)
            {
                fallJumpTime += elapsedTime;
                if (fallJumpTime > 0.15f)
                {
                    allowFallJump = false;
                    fallJumpTime = 0f;
                }
            }
            if (!nearWorldBorder)
            {
                // UpdateMovement reads the Input built by UpdateMoveLogic on the previous frame,
                // because UpdateMoveLogic runs after it.
                var state = this.UpdateMovement(elapsedTime);
                if (state != this.MovementState)
                    this.ChangeState(state);
            }
            UpdateMoveLogic();
            // The flag is true for Jumping, Flipping, Swimming and Dead, and for Climbing with a
            // vertical speed of zero or less.
            this.body.MoveBody(elapsedTime, this.MovementState == MovementState.Jumping
                    || this.MovementState == MovementState.Flipping 
                    || this.MovementState == MovementState.Swimming
                    || (this.MovementState == MovementState.Climbing && body.Velocity.Y <= 0
                    || this.MovementState == MovementState.Dead));
            this.ShowShadow = this.body.IsOnGround;
            // Outside Walking, the facing follows input: moving right sets FlipTexture and moving
            // left clears it.
            if (this.MovementState != MovementState.Walking)
            {
                if (Input.IsAttemptingMoveRight)
                    this.FlipTexture = true;
                else if (Input.IsAttemptingMoveLeft)
                    this.FlipTexture = false;
            }

            this.CurrentAnimation.Update(elapsedTime);
            this.Position = this.body.Position;
            // Kept as the starting point for the next frame's states, since velocity is zeroed at
            // the top of Update.
            this.body.LastVelocity = this.body.Velocity;
        }

        /// <summary>
        /// Set while a jump toward a higher waypoint is held, and cleared when the waypoint
        /// advances.
        /// </summary>
        private bool lockjump = false;
        /// <summary>
        /// Sets this frame's body velocity and returns the next state, which is the current state
        /// unless a transition applies.
        /// </summary>
        private MovementState UpdateMovement(float elapsedTime)
        {
            switch (this.MovementState)
            {
                case MovementState.Falling:
                    if (body.IsOnGround)
                    {
                        // The tile one pixel below the bounding box decides the landing. Dust and
                        // the hard-landing check apply only on Normal or Ladder tiles, and a fall
                        // of 208 pixels or more returns HardLanding before the landing sound
                        // plays.
                        TileType tileType = GlobalShare.World.GetTileType(new Vector2(Position.X, BoundingBox.Bottom + 1));
                        {
                            if (tileType == TileType.Normal || tileType == TileType.Ladder)
                            {
                                this.AddGroundDust();

                                float fallDistance = Position.Y - fallStartY;
                                if (fallDistance >= 208f)
                                    return MovementState.HardLanding;
                            }
                        }
                        SoundHelper.PlayPositional(SoundNames.LAND, this.Position, 0.8f, 0.2f, 400f);
                        if (Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight)
                            return MovementState.Walking;

                        return MovementState.Standing;
                    }

                    // Because velocity is zeroed each frame, the modifier is the fall speed
                    // itself. Starting from 0, it runs 0.034, 0.102, 0.204 and so on until it is
                    // clamped at Gravity. A fall that starts from Walking begins at 1.0 instead.
                    if (fallIncrementalChange < 1)
                        fallIncrementalChange += 0.034f;
                    if (fallVelocityModifier < GameSettings.Gravity)
                        fallVelocityModifier += fallIncrementalChange;
                    else
                        fallVelocityModifier = GameSettings.Gravity;
                    body.Velocity.Y += fallVelocityModifier;

                    // Auto snap back to sprite direction
                    const float moveAccelerator = 0.090f;
                    // With input, X is set to walk speed; without it, the previous X speed moves
                    // toward zero by 0.09 per frame.
                    float tmpVelX = 0f;
                    body.Velocity.X = body.LastVelocity.X;
                    if (Input.IsAttemptingMoveLeft)
                        tmpVelX = -GameSettings.WalkSpeed;
                    else if (Input.IsAttemptingMoveRight)
                        tmpVelX = GameSettings.WalkSpeed;
                    else if (body.Velocity.X < 0)
                        tmpVelX = body.Velocity.X + moveAccelerator;
                    else if (body.Velocity.X > 0)
                        tmpVelX = body.Velocity.X - moveAccelerator;
                    body.Velocity.X = tmpVelX;

                    // Auto normalize horz speed back to walk speed											
                    if (this.LastMovement == MovementState.Walking)
                        body.Velocity.X = body.Velocity.X * 0.65f;
                    break;

                case MovementState.Flipping:
                    jumpTime += elapsedTime;
                    // After 0.2 seconds, releasing jump zeroes the upward speed, which ends the
                    // rise on this frame.
                    if (!Input.IsJumping && jumpTime > 0.2f)
                        JumpVelocityY = 0;

                    body.Velocity.X = body.LastVelocity.X;

                    // Do some verlet integration to slow the rising.
                    if (JumpDecrementY > .12f) this.JumpDecrementY -= 0.010f;
                    JumpVelocityY += JumpDecrementY;
                    if (this.JumpVelocityY >= 0)
                    {
                        return MovementState.Falling;
                    }
                    else
                    {
                        body.Velocity.X = GetAttemptedHorizontalSpeed();
                        if (!horzJump)
                            body.Velocity.X *= 0.8f;
                        body.Velocity.Y += JumpVelocityY;
                    }
                    break;

                case MovementState.Jumping:
                    jumpTime += elapsedTime;
                    if (!horzJump && jumpTime < 0.1f)
                        if (Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight)
                            horzJump = true;
                    // After 0.15 seconds, releasing jump ends the rise unless the previous state
                    // was Swimming. While IgnoreJumpInput is set, release is ignored until the
                    // rise slows past -2.
                    if (jumpTime > 0.15f)
                    {
                        if (IgnoreJumpInput == false)
                        {
                            if (!Input.IsJumping && LastMovement != MovementState.Swimming)
                                JumpVelocityY = 0;
                        }
                        else
                        {
                            if (JumpVelocityY > -2)
                                IgnoreJumpInput = false;
                        }
                    }

                    body.Velocity.X = body.LastVelocity.X;

                    // Do some verlet integration to slow the rising.
                    if (JumpDecrementY > .12f) this.JumpDecrementY -= 0.010f;
                    // Starting from -4.5 with a step of 0.26, the steps shrink from 0.25 to 0.12
                    // over 14 frames, covering about 2.59. The remaining speed is closed at 0.12
                    // per frame, so the rise lasts about 30 frames.
                    JumpVelocityY += JumpDecrementY;
                    if (this.JumpVelocityY >= 0)
                    {
                        return MovementState.Falling;
                    }
                    else
                    {
                        // Air control: input sets walk speed, scaled by 1.15 for a horizontal jump
                        // or 0.8 otherwise; without input, X moves toward zero by 0.1 per frame.
                        float airAccelerator = 0.100f;
                        float newVel = 0f;
                        if (Input.IsAttemptingMoveLeft)
                            newVel = -GameSettings.WalkSpeed;
                        else if (Input.IsAttemptingMoveRight)
                            newVel = GameSettings.WalkSpeed;
                        else if (body.Velocity.X < 0)
                            newVel = body.Velocity.X + airAccelerator;
                        else if (body.Velocity.X > 0)
                            newVel = body.Velocity.X - airAccelerator;
                        if (Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight)
                        {
                            if (!horzJump)
                                newVel *= 0.8f;
                            else
                                newVel *= 1.15f;
                        }

                        body.Velocity.X = newVel;
                        body.Velocity.Y += JumpVelocityY;
                    }
                    break;

                // Checked in priority order: losing the ground, then a new jump press, then
                // walking.
                case MovementState.Standing:
                    if (!body.IsOnGround)
                        return MovementState.Falling;
                    else if (CanJump)
                        return MovementState.Jumping;
                    else if (Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight)
                        return MovementState.Walking;
                    break;

                case MovementState.Walking:
                    if (!body.IsOnGround)
                    {
                        this.allowFallJump = true;
                        return MovementState.Falling;
                    }
                    else if (CanJump)
                        return MovementState.Jumping;

                    // Speed moves toward the target by 0.18 per frame and is clamped there; with a
                    // walk speed of 2, it takes 12 frames from rest. A direction reversal zeroes
                    // the speed first.
                    float newXVelocity = GetAttemptedHorizontalSpeed();
                    body.Velocity.X = body.LastVelocity.X;
                    // Switches to Standing only when there is neither input nor carried speed.
                    if (newXVelocity == 0 && body.Velocity.X == 0)
                        return MovementState.Standing;

                    // Easily switch directions without stopping
                    if (newXVelocity < 0 && body.Velocity.X > 0 
                        || (newXVelocity > 0 && body.Velocity.X < 0))
                        body.Velocity.X = 0; // Reset to zero speed, to stop movement first.

                    if (newXVelocity > body.Velocity.X)
                    {
                        body.Velocity.X += acceleration;
                        if (body.Velocity.X > newXVelocity)
                            body.Velocity.X = newXVelocity;
                    }
                    else if (newXVelocity < body.Velocity.X)
                    {
                        body.Velocity.X -= acceleration;
                        if (body.Velocity.X < newXVelocity)
                            body.Velocity.X = newXVelocity;
                    }
                    break;
            }

            return this.MovementState;
        }

        [ScriptMethod]
        public void PlayPathList(string name)
        {
            // Also revives the NPC. The last path with a matching name wins; an unknown name
            // leaves the current path and index unchanged.
            this.IsAlive = true;
            for (int i = 0; i < this.PathList.Count; i++)
                if (this.PathList[i].Name == name)
                {
                    this.CurrentPath = this.PathList[i];
                    this.PathIndex = 0;
                }
        }

        [ScriptMethod]
        public bool CompletedPathName(string name)
        {
            // Matches only the most recent path finished while a FinishedPath handler was
            // attached.
            if (lastCompletedPathName == name)
                return true;
            return false;
        }

        [ScriptMethod]
        public bool MoveToPosition(Vector2 targetPosition)
        {
            _targetPosition = targetPosition;
            float distX = this.Position.X - targetPosition.X;
            // True when X is strictly within 2 pixels of the target; a distance of 1.5 returns
            // true and 2 returns false.
            if (distX < 2 && distX > -2)
                return true;
            return false;
        }

        #region MOVE STATE LOGIC

        /// <summary>
        /// Changes the state.
        /// </summary>
        /// <param name="newState">The new state.</param>
        public void ChangeState(MovementState newState)
        {
            // Reset the elapsed state time, because we changed states
            this.ElapsedStateTime = 0f;

            // Store last movement state			
            LastMovement = this.MovementState;

            // LastMovement is recorded before EnterState, which reads it, for example to start a
            // fall from walking at speed 1.0.
            ExitState(newState);
            EnterState(newState);
        }

        /// <summary>
        /// Gets the attempted horizontal speed.
        /// </summary>
        /// <returns>Horizontal attempted speed from user input.</returns>
        private float GetAttemptedHorizontalSpeed()
        {
            // Left wins when both directions are pressed.
            float walkSpeed = GameSettings.WalkSpeed;
            if (Input.IsAttemptingMoveLeft)
                return -walkSpeed;
            else if (Input.IsAttemptingMoveRight)
                return walkSpeed;
            return 0f;
        }

        /// <summary>
        /// Adds the ground dust.
        /// </summary>
        private void AddGroundDust()
        {
            // The dust is placed one pixel below Position.Y plus half the body height.
            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X, Position.Y + body.HalfHeight + 1));
        }

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <param name="newState">The new state.</param>
        private void EnterState(MovementState newState)
        {
            this.MovementState = newState;
            switch (this.MovementState)
            {
                case MovementState.Falling:
                    fallIncrementalChange = 0f;
                    fallVelocityModifier = 0f;
                    fallStartY = this.Position.Y;

                    if (this.LastMovement == MovementState.Walking)
                        fallVelocityModifier = 1.0f;
                    if (this.animation_fall != null)
                        this.PlayAnimation(this.animation_fall, false);
                    break;

                case MovementState.Jumping:
                case MovementState.Flipping:
                    IgnoreJumpInput = false;
                    // Horizontal intent is taken from the input on the frame the jump starts.
                    if (GetAttemptedHorizontalSpeed() != 0)
                        horzJump = true;
                    else
                        horzJump = false;

                    // Initial rise speed and step; the Jumping and Flipping cases consume them
                    // frame by frame.
                    JumpVelocityY = -4.5f;
                    JumpDecrementY = 0.26f;
                    jumpTime = 0;

                    // Apply some fall speed residual
                    body.Velocity = body.LastVelocity;

                    // Normalize the speed to new addOn
                    if (body.Velocity.X < 0 && body.Velocity.X > -GameSettings.WalkSpeed)
                        body.Velocity.X = -GameSettings.WalkSpeed;
                    else if (body.Velocity.X > 0 && body.Velocity.X < GameSettings.WalkSpeed)
                        body.Velocity.X = GameSettings.WalkSpeed;
                    else
                        body.Velocity.X = body.LastVelocity.X;

                    // Any nonzero X speed below walk speed is first raised to walk speed in its
                    // own direction; the 0.8 reduction then applies to jumps without horizontal
                    // intent.
                    if (!horzJump)
                        body.Velocity.X *= 0.8f;

                    // Only Jumping plays the animation and sound and adds dust; Flipping skips all
                    // three.
                    if (newState == MovementState.Jumping)
                    {
                        this.PlayAnimation(this.animation_jump, false);
                        SoundHelper.PlayPositional(SoundNames.JUMP, this.Position, 0.3f, Utility.RandomBetween(0.3f, 0.5f), 400f);

                        // Add dust if we started from the ground
                        if (this.body.IsOnGround)
                        {
                            this.AddGroundDust();
                            // The jump effect needs a ground hit point from the body; a zero point
                            // skips it.
                            if (this.body.GroundHitPoint != Vector2.Zero)
                                GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Jump,
                                new Vector2(this.body.GroundHitPoint.X, this.Position.Y + body.HalfHeight + 1));
                        }
                    }
                    break;

                case MovementState.Standing:
                    this.PlayAnimation(this.IdleAnimation, false);
                    break;

                case MovementState.Walking:
                    this.PlayAnimation(this.WalkAnimation, false);
                    // Walking keeps the carried horizontal speed so acceleration continues from
                    // it.
                    body.Velocity.X = body.LastVelocity.X;
                    break;

            }

        }

        /// <summary>
        /// Exits the state.
        /// </summary>
        /// <param name="newState">The new state.</param>
        private void ExitState(MovementState newState)
        {
        }

        #endregion
        #endregion
    }
}
