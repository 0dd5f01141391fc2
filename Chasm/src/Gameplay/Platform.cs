/*
 * Runs a level prop that the player can stand on. It either stays still, slides back and forth
 * along one axis, swings like a pendulum, or works as a scripted elevator. Initialize records the
 * platform's resting state once, and ResetValues restores that state on Loaded and Deactivate.
 * Each Update computes a per-frame displacement, either from a tween or from the swing motion.
 * UpdateRiders then applies that displacement, carrying registered riders and pushing the local
 * player out of solid platforms. Save and Load must stay in step, because they share one field
 * order in the binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Platforming")]
    public class Platform : GenericProp, IRideController
    {

        /// <summary>
        /// Horizontal and Vertical take the same branch in Update, and currentDirection alone picks
        /// the axis. Any non-Stationary style allocates the rider collections.
        /// </summary>
        public enum MovementType : int
        {
            Stationary,
            Horizontal,
            Vertical,
            Swing,
        }
        [AllowEdit]
        public MovementType MovementStyle { get; set; }
        /// <summary>
        /// Travel length in pixels for sliding platforms, and rope length for Swing. Initialize
        /// flips a negative value to positive.
        /// </summary>
        [AllowEdit]
        public Int32 Distance { get; set; }
        /// <summary>
        /// Used three ways: it sets the travel time (Distance / (Speed * 60)), it is the fixed
        /// per-frame step when UseTween is off, and it scales the pendulum's pull for Swing.
        /// </summary>
        [AllowEdit]
        public Single Speed { get; set; }
        [AllowEdit]
        public Direction MovementDirection { get; set; }
        [AllowEdit]
        public Single SwingAngle { get; set; }
        [AllowEdit(true)]
        public Boolean IsActive { get; set; }
        [AllowEdit(false)]
        public Boolean IsElevator { get; set; }
        [AllowEdit]
        public Boolean WeightEffect { get; set; }
        /// <summary>
        /// When set, a non-elevator platform turns around at the end of a vertical leg and then
        /// deactivates itself.
        /// </summary>
        [AllowEdit]
        public Boolean StopAtDistance { get; set; }
        /// <summary>
        /// Matched against the names in Initialize. An unmatched or empty name keeps the Sinusoidal
        /// ease set by IntializeStates.
        /// </summary>
        [AllowEdit(ParameterType.String)]
        public String TweenFunction { get; set; } 
        /// <summary>
        /// Write order must match Load exactly. Enums go out as their names, so Load parses them
        /// back with Enum.Parse, and a renamed enum member would make Load throw. Base data follows
        /// the platform fields.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(MovementStyle.ToString());
            writer.Write(Distance);
            writer.Write(Speed);
            writer.Write(MovementDirection.ToString());
            writer.Write(SwingAngle);
            writer.Write(IsActive);
            writer.Write(IsElevator);
            writer.Write(WeightEffect);
            writer.Write(StopAtDistance);
            writer.Write(TweenFunction.NullCheck());
            base.Save(writer);
        }

        /// <summary>
        /// Reads the fields in the same order Save wrote them, then lets the base class read its
        /// own data.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            MovementStyle = (MovementType)Enum.Parse(typeof(MovementType), reader.ReadString());
            Distance = reader.ReadInt32();
            Speed = reader.ReadSingle();
            MovementDirection = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            SwingAngle = reader.ReadSingle();
            IsActive = reader.ReadBoolean();
            IsElevator = reader.ReadBoolean();
            WeightEffect = reader.ReadBoolean();
            StopAtDistance = reader.ReadBoolean();
            TweenFunction = reader.ReadString();
            base.Load(reader);
        }

        /// <summary>
        /// The collision box is centred on the given position. For example, size 64x16 gives the
        /// box (-32, -8, 64, 16).
        /// </summary>
        public Platform(Vector2 position, Point size, Platform.MovementType type, Direction startDirection, int dist, float speed)
        {
            this.Position = position;
            this.CollisionBox = new Rectangle(-size.X / 2, -size.Y / 2, size.X, size.Y);
            this.MovementStyle = type;
            this.MovementDirection = startDirection;
            this.Distance = dist;
            this.Speed = speed;
        }
        
        public Platform()
        {
           
        }
        
        /// <summary>
        /// When true, a vertical leg that reaches its end does not reverse. The timer restarts with
        /// the same direction.
        /// </summary>
        internal bool ignoreDirectionReverse;
        internal Direction currentDirection;
        /// <summary>
        /// Always the top or left end of travel. Initialize moves it back by Distance for platforms
        /// that start going Up or Left.
        /// </summary>
        internal Vector2 startPosition;
        /// <summary>
        /// Top end of the swing rope: the bounds centre moved up by Distance.
        /// </summary>
        Point swingMountPoint;
        /// <summary>
        /// Angular velocity of the swing, integrated each Update and zeroed by ResetValues.
        /// </summary>
        float omega;
        /// <summary>
        /// Seconds left before the one-pixel weight dip is undone. AddRider sets it.
        /// </summary>
        float weightEffectTimeOut;
        bool weightEffectTrigger;

        SoundEmitter elevatorClank;
        Animation2D elevatorAnimation;
        /// <summary>
        /// Initialize sets this on first run. When false, vertical legs move by Speed per frame
        /// instead of following the tween.
        /// </summary>
        internal bool UseTween;
        /// <summary>
        /// The IsActive value captured on first Initialize, which ResetValues restores.
        /// </summary>
        bool intialyActive;

        AtlasTexture _ropeTexture;

        /// <summary>
        /// Starts a downward ride. It locks input, puts the player in the Elevator state, and snaps
        /// the player's X to the platform's horizontal centre. Update's Down branch then drives the
        /// motion until ElevatorEnd runs.
        /// </summary>
        [ScriptMethod]
        public void ElevatorMoveDown()
        {
            this.IsActive = true;
            this.currentDirection = Direction.Down;
            RumbleManager.Rumble("get_hit");
            SoundHelper.Play(SoundNames.ELEVATOR_CLICK, 0.4f, -0.2f);
            // elevatorClank exists only if Initialize ran with IsElevator set.
            this.elevatorClank.Play();
            this.elevatorAnimation.Play();
            GlobalShare.IgnoreInput = true;
            GlobalShare.LocalPlayer.ChangeState(MovementState.Elevator);
            GlobalShare.LocalPlayer.PositionF = new Vector2(this.Position.X + (CollisionBox.Width / 2), GlobalShare.LocalPlayer.Position.Y);
        }

        /// <summary>
        /// Same as ElevatorMoveDown, except for the direction and the pitch of the click sound.
        /// </summary>
        [ScriptMethod]
        public void ElevatorMoveUp()
        {
            this.IsActive = true;
            this.currentDirection = Direction.Up;

            RumbleManager.Rumble("get_hit");
            SoundHelper.Play(SoundNames.ELEVATOR_CLICK, 0.4f, 0f);
            this.elevatorClank.Play();
            this.elevatorAnimation.Play();
            GlobalShare.IgnoreInput = true;
            GlobalShare.LocalPlayer.ChangeState(MovementState.Elevator);
            GlobalShare.LocalPlayer.PositionF = new Vector2(this.Position.X + (CollisionBox.Width / 2), GlobalShare.LocalPlayer.Position.Y);

        }

        /// <summary>
        /// Breaks the elevator mid-ride. It disables the prop, stops its loop sound and animation,
        /// and spawns shards, a burst effect and dust at fixed offsets from Position. It then gives
        /// control back with the player falling.
        /// </summary>
        [ScriptMethod]
        public void ElevatorDestroy()
        {
            Disable();
            this.IsActive = false;
            RumbleManager.Rumble("get_hit");
            SoundHelper.Play(SoundNames.ELEVATOR_STOP, 0.2f, 0.3f);
            SoundHelper.PlayPositional(SoundNames.ELEVATOR_BREAK, this.Position, 0.3f, 0f, 400);
            this.elevatorClank.Stop();
            this.elevatorAnimation.Stop();

            GlobalShare.World.ParticleManager.RandomShardSprite(new Vector2(this.Position.X - 2, this.Position.Y - 82), 19, Database.ColorData["Prop/prop_elevator"], Color.White, MassType.Floating, false);
            GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)Position.X + 8, (int)Position.Y - 20, 40, 40), 40, new Color(94, 85, 65),new Color(81, 54, 68),1f);
            
            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 32, this.Position.Y - 16));
            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 21, this.Position.Y - 44));
            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 1, this.Position.Y - 25));

            GlobalShare.IgnoreInput = false;
            GlobalShare.LocalPlayer.ChangeState(MovementState.Falling);
                
        }

        /// <summary>
        /// Only the direction changes. _elapsedTravelTime keeps running, so the new leg continues
        /// from the current point in the tween timing.
        /// </summary>
        [ScriptMethod]
        public void ChangeDirection(Direction direction)
        {
            this.currentDirection = direction;
        }

        /// <summary>
        /// Ends an elevator ride and returns the vertical step that lands the platform exactly on
        /// its end stop. Going Up, the step is startPosition.Y - Position.Y, which is negative.
        /// Going Down, it is the gap to startPosition.Y + Distance + 1, the same bottom position
        /// that Loaded uses.
        /// </summary>
        float ElevatorEnd()
        {
            RumbleManager.Rumble("get_hit");
            this.IsActive = false;
            GlobalShare.IgnoreInput = false;
            GlobalShare.LocalPlayer.ChangeState(MovementState.Standing);
            SoundHelper.Play(SoundNames.ELEVATOR_STOP, 0.5f, 0.3f);
            this.elevatorClank.Stop();
            this.elevatorAnimation.Stop();
            if (GlobalShare.DemoMode)
            {
                GlobalShare.Menus.ShowDemoScreen(false);
            }
            if (this.currentDirection == Direction.Up)
            {
                return startPosition.Y - this.Position.Y;
            }
            else
            {
                return startPosition.Y + this.Distance + 1 - this.Position.Y;
            }
            
        }
        /// <summary>
        /// ResetValues runs first so the elevator's end-stop choice starts from startPosition. An
        /// elevator is then placed at whichever end the local player is on: the bottom stop if the
        /// player is below startPosition, otherwise the top.
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();
            ResetValues();
            
            if (this.IsElevator)
            {
                // Sets up the loop sound that Initialize created. The animation is fetched from
                // the pool on each load.
                this.elevatorClank.Loaded(false);
                this.elevatorAnimation = Database.GetAnimationPooled("prop_elevator", false);
                if (GlobalShare.LocalPlayer.Position.Y > this.startPosition.Y)
                {
                    this.Position = new Vector2(this.startPosition.X, this.startPosition.Y + this.Distance + 1);
                }
                else
                {
                    this.Position = startPosition;
                }
            }
        }

        /// <summary>
        /// Ensures the one-time capture in Initialize happens only once, so re-initializing does
        /// not overwrite the resting state.
        /// </summary>
        bool firstTimeLoad;
        float _saveAngle;
        Point _saveMountPoint;
        /// <summary>
        /// Puts the platform back to its resting state from the values captured on first
        /// Initialize. Riders is null for Stationary platforms, so the clears are guarded.
        /// </summary>
        void ResetValues()
        {
            this.Position = startPosition;
            this.swingMountPoint = this._saveMountPoint;
            this.currentDirection = this.MovementDirection;
            this.IsActive = this.intialyActive;
            this.SwingAngle = _saveAngle;
            if (Riders != null)
            {
                Riders.Clear();
                RidersToRemove.Clear();
                RidersToRemoveCount.Clear();
            }
            omega = 0;
            Velocity = Vector2.Zero;
        }
        /// <summary>
        /// Builds Bounds from Position and the collision box. It resets per-leg state, captures the
        /// resting state on the first call, and picks the tween. IntializeStates must run before
        /// the tween switch, because it sets the Sinusoidal default that the switch then overrides.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.Bounds = new Rectangle((int)this.Position.X + this.CollisionBox.X,
                (int)this.Position.Y + this.CollisionBox.Y,
                this.CollisionBox.Width, this.CollisionBox.Height);
            this.currentDirection = this.MovementDirection;
            if (this.MovementStyle == MovementType.Swing)
            {
                _ropeTexture = Database.TextureAtlas["Prop/prop_gardens_swingrope"];
            }
            // Allocates or clears rider collections and sets the swing mount point from the Bounds
            // computed above.
            IntializeStates();
            if(Distance < 0)
            {
                Distance *= -1;
            }
            if(!this.firstTimeLoad)
            {
                this.firstTimeLoad = true;
                UseTween = true;
                this._saveMountPoint = this.swingMountPoint;
                this.intialyActive = IsActive;
                this._saveAngle = this.SwingAngle;
                // Seconds per leg. For example, Distance 120 and Speed 1 give 120 / 60 = 2
                // seconds. The factor 60 treats Speed as pixels per frame at 60 frames per second.
                this._travelTime = Distance / (Speed * 60);
                startPosition = Position;
                // The tweens measure from the top or left end, so a platform placed to start
                // moving Up or Left has its start shifted back by Distance.
                if (this.MovementDirection == Direction.Up)
                {
                    this.startPosition.Y = this.Position.Y - this.Distance;
                }
                else if (this.MovementDirection == Direction.Left)
                {
                    this.startPosition.X = this.Position.X - this.Distance;
                }
            }
            // Every case uses the EaseInOut form of its curve. Names are case-sensitive.
            switch (this.TweenFunction)
            {
                
                case "Sinusoidal":
                    _tweeningFunction = Sinusoidal.EaseInOut;
                    break;
                case "Cubic":
                    _tweeningFunction = Cubic.EaseInOut;
                    break;
                case "Quartic":
                    _tweeningFunction = Quartic.EaseInOut;
                    break;
                case "Quintic":
                    _tweeningFunction = Quintic.EaseInOut;
                    break;
                case "Exponential":
                    _tweeningFunction = Exponential.EaseInOut;
                    break;
                case "Circular":
                    _tweeningFunction = Circular.EaseInOut;
                    break;
                case "Back":
                    _tweeningFunction = Back.EaseInOut;
                    break;
                case "Elastic":
                    _tweeningFunction = Elastic.EaseInOut;
                    break;
                case "Bounce":
                    _tweeningFunction = Bounce.EaseInOut;
                    break;
                case "Quadratic":
                    _tweeningFunction = Quadratic.EaseInOut;
                    break;
                case "Linear":
                    _tweeningFunction = Linear.EaseInOut;
                    break;
            }

            if (this.IsElevator)
            {
                // The loop sound is created only for elevators. Loaded, Update and Deactivate all
                // rely on it existing when IsElevator is set.
                this.elevatorClank = new SoundEmitter("elevator_loop", 0.7f, 0f,true, true, 400);
            }
           
        }
       
        public override void Deactivate()
        {
            if (this.IsElevator)
            {
                this.elevatorClank.Deactivate();
            }
            ResetValues();
            base.Deactivate();
        }
        /// <summary>
        /// Riders is created only for moving platforms, so Stationary ones keep null collections.
        /// AddRider and RemoveRider return early for them, and ContainsRider checks for null.
        /// </summary>
        void IntializeStates()
        {
            if (this.MovementStyle != MovementType.Stationary)
            {
                if (Riders == null)
                {
                    Riders = new HashSet<Body>();
                    RidersToRemove = new List<Body>();
                    RidersToRemoveCount = new List<int>();
                }
                else
                {
                    Riders.Clear();
                    RidersToRemove.Clear();
                    RidersToRemoveCount.Clear();
                }
            }

            if (MovementStyle == MovementType.Swing)
            {
                // The mount sits Distance above the bounds centre, so the rope length equals
                // Distance.
                this.swingMountPoint = new Point(this.Bounds.Center.X, this.Bounds.Center.Y - this.Distance);
                this.omega = 0;
            }
            _elapsedTravelTime = 0;
            _tweeningFunction = Sinusoidal.EaseInOut;

        }
        [JsonIgnore]
        TweeningFunction _tweeningFunction;
        /// <summary>
        /// Leg duration in seconds, set once in Initialize from Distance and Speed.
        /// </summary>
        internal float _travelTime;
        float _elapsedTravelTime;
        
        /// <summary>
        /// The displacement applied this frame, in pixels per frame rather than per second. It is
        /// zeroed while inactive.
        /// </summary>
        public Vector2 Velocity { get; set; }
        /// <summary>
        /// Inactive platforms report zero velocity and skip everything, including the elevator
        /// sound and animation. Each branch computes a target position and turns it into a
        /// displacement, velocity = target - Position. UpdateRiders then applies that displacement.
        /// </summary>
        public override void Update(float elapsed)
        {
            if(IsActive == false)
            {
                this.Velocity = Vector2.Zero;
                return;
            }                
            if(!this.IsAlive)
            {
                return;
            }
            if (this.MovementStyle != MovementType.Stationary)
            {
                Vector2 velocity = new Vector2();
                if (this.MovementStyle == MovementType.Horizontal || this.MovementStyle == MovementType.Vertical)
                {
                    if (this.currentDirection == Direction.Right)
                    {
                        // Leg finished: no movement this frame, the timer restarts and the
                        // platform heads back Left.
                        _elapsedTravelTime += elapsed;
                        if (_elapsedTravelTime >= _travelTime)
                        {
                            velocity.X = 0;
                            _elapsedTravelTime = 0;
                            this.currentDirection = Direction.Left;
                            
                        }
                        else
                        {
                            // The tween, sampled from startPosition.X over Distance, gives the
                            // absolute X for this moment. Subtracting Position gives the step.
                            float val = _tweeningFunction(_elapsedTravelTime, startPosition.X, Distance, _travelTime);
                            velocity.X = val - Position.X;
                        }
                    }
                    else if (this.currentDirection == Direction.Left)
                    {
                        _elapsedTravelTime += elapsed;
                        if (_elapsedTravelTime >= _travelTime)
                        {
                            velocity.X = 0;
                            _elapsedTravelTime = 0;
                            this.currentDirection = Direction.Right;
                           
                            
                        }
                        else
                        {
                            // Mirrors the Right leg: the eased offset is taken back from the right
                            // end, startPosition.X + Distance.
                            float val1 = _tweeningFunction(_elapsedTravelTime, 1, Distance, _travelTime);
                            float val2 = (startPosition.X + Distance) - val1;
                            velocity.X = val2 - Position.X;
                        }
                    }
                    else if (this.currentDirection == Direction.Up)
                    {
                        // Up legs measure from the bottom end. Elevators finish through
                        // ElevatorEnd. Other platforms reverse unless ignoreDirectionReverse is
                        // set.
                        _elapsedTravelTime += elapsed;
                        if (_elapsedTravelTime >= _travelTime)
                        {
                            velocity.Y = this.Position.Y - this.startPosition.Y;
                            _elapsedTravelTime = 0;
                            if (this.IsElevator)
                            {
                                //this acts as a damper when setting position
                                //at distance
                                //will bring in on smooth transition
                                velocity.Y = ElevatorEnd();
                            }
                            else if (!this.ignoreDirectionReverse)
                            {
                                this.currentDirection = Direction.Down;
                                if(this.StopAtDistance)
                                {
                                    this.IsActive = false;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if(UseTween)
                            {
                                float val1 = _tweeningFunction(_elapsedTravelTime, 0, Distance, _travelTime);
                                // Rounding the eased offset keeps the target on whole pixels. For
                                // example, Distance 100 and val1 49.6 round to 50, so the target Y
                                // is startPosition.Y + 50.
                                float val2 = startPosition.Y + ((Distance - (int)(val1 + .5f)));
                                float val3 = val2 - Position.Y;
                                velocity.Y = val3;
                            }
                            else
                            {
                                // Without tweening, the platform rises a fixed Speed pixels every
                                // frame until the leg time runs out.
                                velocity.Y = -1 * Speed;
                            }
                           
                        }
                    }
                    else
                    {
                        // The Down leg, used for any direction other than Right, Left or Up. It
                        // mirrors the Up leg, with the eased offset added to startPosition.Y.
                        _elapsedTravelTime += elapsed;
                        if (_elapsedTravelTime >= _travelTime)
                        {
                            velocity.Y = 0;
                            _elapsedTravelTime = 0;
                            if (this.IsElevator)
                            {
                                //this acts as a damper when setting position
                                //at distance
                                //will bring in on smooth transition
                                velocity.Y = ElevatorEnd();
                            }
                            else if (!this.ignoreDirectionReverse)
                            {
                                this.currentDirection = Direction.Up;
                                if (this.StopAtDistance)
                                {
                                    this.IsActive = false;
                                    return;
                                }
                            }
                        } 
                        else
                        {
                            if(UseTween)
                            {
                                float val1 = _tweeningFunction(_elapsedTravelTime, 0, Distance, _travelTime);
                                // Same rounding as the Up leg. For example, val1 20.4 gives a
                                // target Y of startPosition.Y + 20.
                                float val2 = startPosition.Y + ((int)(val1 + .5f));
                                float val3 = val2 - Position.Y;
                                velocity.Y = val3;
                            }
                            else
                            {
                                velocity.Y = 1 * Speed;
                            }
                            
                        }
                    }
                }
                else if(this.MovementStyle == MovementType.Swing)
                {
                    // Pendulum step: the angular acceleration is -Speed * sin(angle) / Distance.
                    // omega is updated before the angle, so the new omega moves the angle this
                    // frame.
                    this.omega = this.omega - elapsed * Speed * (float)Math.Sin(SwingAngle) / Distance;
                    SwingAngle = this.SwingAngle + this.omega * elapsed;
                    // An angle of 0 hangs straight below the mount. The half-size offsets turn the
                    // rope end, which is the centre of the platform, into its top-left Position.
                    Vector2 val = new Vector2(
                        (float)(this.swingMountPoint.X + Math.Sin(SwingAngle) * Distance),
                        (float)(this.swingMountPoint.Y + Math.Cos(SwingAngle) * Distance));
                    val.X = val.X - this.Bounds.Width / 2;
                    val.Y = val.Y - this.Bounds.Height / 2;
                    velocity = val - this.Position;
                    
                }
                // A newly added rider dips the platform one pixel down for one frame. When
                // weightEffectTimeOut goes below zero, one pixel is added back upward.
                if(weightEffectTrigger)
                {
                    weightEffectTrigger = false;
                    velocity.Y = velocity.Y + 1;
                }
                if(weightEffectTimeOut > 0)
                {
                    weightEffectTimeOut -= elapsed;
                    if(weightEffectTimeOut < 0)
                    {
                        weightEffectTimeOut = 0;
                        velocity.Y = velocity.Y - 1;
                    }
                }
                this.Velocity = velocity;
                // Riders and Bounds follow this displacement in whole pixels inside UpdateRiders.
                UpdateRiders(elapsed,velocity);
            }
            if(this.IsElevator)
            {
                this.elevatorClank.Update(elapsed, this.Position);
                    this.elevatorAnimation.Update(elapsed);
            }
            
        }
        /// <summary>
        /// Swing platforms draw their rope first. Elevators draw cables and their animation instead
        /// of the base sprite.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            if(!IsAlive)
            {
                return;
            }
            if(this.MovementStyle == MovementType.Swing)
            {
                // Rope segments are stepped from the platform centre toward the mount, one texture
                // height per segment. Each segment is rotated by -SwingAngle about its top-centre.
                // Segments are added until their summed height exceeds Distance. For example, a
                // 16-pixel segment and Distance 40 give heights 16, 32 and 48, so three segments
                // are drawn.
                Vector2 origin = new Vector2(Bounds.Center.X,Bounds.Center.Y);
                var height = _ropeTexture.SrcRect.Height;
                while (true)
                {
                    origin = new Vector2((float)(origin.X - Math.Sin(SwingAngle) * _ropeTexture.SrcRect.Height),
                    (float)(origin.Y - Math.Cos(SwingAngle) * _ropeTexture.SrcRect.Height));
                    sb.Draw(this._ropeTexture.Wrap.Texture,
                        origin,
                        this._ropeTexture.SrcRect,
                        Color.White,
                        -SwingAngle,
                        new Vector2(this._ropeTexture.SrcRect.Width / 2f, 0),
                        1,
                        SpriteEffects.None,
                        1);
                    if (height > this.Distance)
                    {
                        break;
                    }
                    height += _ropeTexture.SrcRect.Height;
                }
            }
            else if(this.IsElevator)
            {
                // Three 2-pixel cables at fixed screen-space X columns, running from the top down
                // to 35 pixels above the car.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(186, 0, 2, (int)Position.Y - 35), new Color(7, 7, 12));
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(192, 0, 2, (int)Position.Y - 35), new Color(7, 7, 12));
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(198, 0, 2, (int)Position.Y - 35), new Color(7, 7, 12));
                if (this.elevatorAnimation != null)
                {
                    this.elevatorAnimation.Draw(sb, new Vector2(Position.X + Bounds.Width / 2, Position.Y));
                }
            }
            if (!IsElevator)
            {
                base.Draw(sb);
            }
        }
        [ScriptMethod]
        public virtual void Activate()
        {
            IsActive = true;
        }

        /// <summary>
        /// Computes in fixed point space
        /// </summary>        
        public void UpdateRiders(float elapsed, Vector2 velocity)
        {
            Vector2 position = Position + velocity;
            Vector2 result = new Vector2((int)position.X, (int)position.Y) - new Vector2((int)Position.X, (int)Position.Y);
            if (result != Vector2.Zero && IsCollidable)
            {
                Vector2 sink;
                foreach (var rider in Riders)
                {
                    sink = result;
                    // Riders waiting for removal count each frame the platform moves a whole
                    // pixel. They are dropped after five such frames, so a rider that just stepped
                    // off is still carried briefly.
                    for (int x = 0; x < RidersToRemove.Count; x++)
                    {
                        if (rider == RidersToRemove[x])
                            RidersToRemoveCount[x]++;
                    }
                    // A rider walking against the platform's horizontal motion is not pushed
                    // sideways, so only the vertical part of the move applies to it.
                    if ((rider.Velocity.X < 0 && result.X > 0) || (rider.Velocity.X > 0 && result.X < 0))
                    {
                        sink.X = 0;
                    }
                    rider.Push(sink, false);
                }
                // Bounds moves by the same integer step as the riders, so it stays on whole pixels
                // while Position keeps the fraction.
                this.Bounds = new Rectangle(this.Bounds.X + (int)result.X, this.Bounds.Y + (int)result.Y, this.Bounds.Width, this.Bounds.Height);

                
            }
            Position = Position + velocity;
            // Solid (not one-way) platforms push the local player out along the smaller overlap. A
            // narrow-and-tall overlap resolves sideways, and otherwise it resolves vertically,
            // away from the platform's side.
            if (!IsOneWay && IsCollidable)
            {
                Rectangle overlap;
                if (Utility.RectangleIntersect(this.Bounds, GlobalShare.LocalPlayer.BoundingBox, out overlap))
                {
                    Vector2 push = new Vector2();

                    // Horizontal
                    if (overlap.Width <= overlap.Height)
                        push.X = Bounds.X > GlobalShare.LocalPlayer.BoundingBox.X ?
                            (0 - overlap.Width) : (0 + overlap.Width);
                    else
                        push.Y = Bounds.Y > GlobalShare.LocalPlayer.BoundingBox.Y ?
                            (0 - overlap.Height) : (0 + overlap.Height);
                    GlobalShare.LocalPlayer.Push(push, false);
                }
            }

            // Walks backward so RemoveAt does not shift entries that have not been checked yet.
            // RidersToRemove and RidersToRemoveCount share indices and are removed together.
            for (int i = RidersToRemove.Count - 1; i > -1; i--)
            {
                if (RidersToRemoveCount[i] == 5)
                {
                    Riders.Remove(RidersToRemove[i]);
                    RidersToRemove.RemoveAt(i);
                    RidersToRemoveCount.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Bodies carried by the platform. Removals go through RidersToRemove and the matching
        /// counts in RidersToRemoveCount.
        /// </summary>
        HashSet<Body> Riders;
        List<Body> RidersToRemove;
        List<int> RidersToRemoveCount;
       
        /// <summary>
        /// Adding a body already present has no effect and does not restart the weight dip.
        /// </summary>
        public void AddRider(Body body)
        {
            if (MovementStyle == MovementType.Stationary)
            {
                return;
            }
            if(!Riders.Contains(body))
            {
                Riders.Add(body);
                if(WeightEffect)
                {
                    weightEffectTimeOut = 0.08f;
                    weightEffectTrigger = true;
                }
            }
        }

        /// <summary>
        /// Removal is deferred. The body is queued with a count of zero and leaves Riders once
        /// UpdateRiders has counted it to five. Queuing the same body twice has no effect.
        /// </summary>
        public void RemoveRider(Body body)
        {
            if (MovementStyle == MovementType.Stationary)
            {
                return;
            }
            if (!RidersToRemove.Contains(body))
            {
                RidersToRemove.Add(body);
                RidersToRemoveCount.Add(0);
            }
        }


        /// <summary>
        /// RemoveRider only adds to RidersToRemove, so Riders is not modified while it is being
        /// enumerated.
        /// </summary>
        internal void ClearRiders()
        {
            foreach(Body body in Riders)
            {
                RemoveRider(body);
            }
        }
        /// <summary>
        /// Safe for Stationary platforms, whose Riders stays null.
        /// </summary>
        public bool ContainsRider(Body body)
        {
            return Riders != null && Riders.Contains(body);
        }
    }
}
