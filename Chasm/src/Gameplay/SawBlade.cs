/*
 * Drives an editor-placed hazard that moves in one of several patterns and hurts the local player
 * on contact. Initialize turns the edited properties into starting motion state (velocity, angle,
 * mount point, pendulum length, facing rotation) and an optional looping sound. Update then
 * advances that state each frame while IsActive is set, moving _currentPosition while Position
 * stays the anchor. Contact checks run on every update against the animation's per-frame hitboxes
 * and polygons, whether or not IsActive is set. Draw renders the blade at _currentPosition, plus a
 * chain in swing and orbit modes, and Save and Load must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Graphics;

using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class SawBlade : AnimatedProp
    {
        /// <summary>
        /// Selects which branch of Update moves the blade; Stationary has no branch, so
        /// _currentPosition stays where Initialize put it.
        /// </summary>
        public enum MovementType
        {
            Stationary,
            Horizontal,
            Vertical,
            Swing,
            Rotate,
            Orbit
        }

        /// <summary>
        /// Read only by Initialize: for Horizontal and Vertical it picks which end of the track the
        /// blade starts at, and every other mode starts at Position.
        /// </summary>
        public enum StartDireciton
        {
            TopLeft,
            Center,
            BottomRight
        }

        /// <summary>
        /// Pivot of the pendulum, placed Distance pixels above Position by Initialize.
        /// </summary>
        private Point _swingMountPoint;
        /// <summary>
        /// Angular velocity of the pendulum in radians per second, changed by Update from the
        /// current angle.
        /// </summary>
        private float _omega;
        /// <summary>
        /// Per-update step for Horizontal and Vertical modes; in Swing mode it only records the
        /// displacement of the last frame.
        /// </summary>
        private Vector2 _velocity;
        /// <summary>
        /// Angle in radians shared by Orbit (direction from Position) and Swing (offset from
        /// straight down below the mount point).
        /// </summary>
        private float _angle;
        /// <summary>
        /// Chain sprite, loaded only for Swing and Orbit, the only modes in which DrawChain is
        /// called.
        /// </summary>
        private AtlasTexture _chainTexture;

        /// <summary>
        /// Created in Initialize only when SoundKey is set, so every use checks for null.
        /// </summary>
        private SoundEmitter loopedSound;
        
        #region Inherited Properties
        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsOneWay
        {
            get { return false; }
        }

        public override string AtlasKey
        {
            get { return null; }
        }

        public override bool EnemyActivated
        {
            get
            {
                return true;
            }
        }
        #endregion
        #region Exposed Properties
        [AllowEdit(true)]
        public bool IsActive { get; set; }

        [AllowEdit(MovementType.Stationary)]
        public MovementType MovementType1 { get; set; }
        [AllowEdit(0.5f)]
        public float MoveSpeed { get; set; }
        [AllowEdit]
        public float SwingAngle { get; set; }

        [AllowEdit(Direction.Up)]
        public Direction Facing { get; set; }
        [AllowEdit(ParameterType.Int)]
        public int Distance { get; set; }
        [AllowEdit(10)]
        public int Damage { get; set; }
        [AllowEdit(ParameterType.Cutscene)]
        public string SoundKey { get; set; }
        [AllowEdit(StartDireciton.Center)]
        public StartDireciton StartPosition { get; set; }
        #endregion
        
        #region Save / Load
        /// <summary>
        /// Field order here must match Load exactly, and the base data follows these fields. Enums
        /// are written by name, so reordering their members keeps old data readable, but renaming
        /// one makes Enum.Parse throw on load.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(IsActive);
            writer.Write(MovementType1.ToString());
            writer.Write(MoveSpeed);
            writer.Write(SwingAngle);
            writer.Write(Facing.ToString());
            writer.Write(Distance);
            writer.Write(Damage);
            writer.Write(StartPosition.ToString());
            writer.Write(SoundKey.NullCheck());

            base.Save(writer);
        }
        public override void Load(BinaryReader reader)
        {
            IsActive = reader.ReadBoolean();
            MovementType1 = (MovementType)Enum.Parse(typeof(MovementType), reader.ReadString());
            MoveSpeed = reader.ReadSingle();
            SwingAngle = reader.ReadSingle();
            Facing = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            Distance = reader.ReadInt32();
            Damage = reader.ReadInt32();
            StartPosition = (StartDireciton)Enum.Parse(typeof(StartDireciton), reader.ReadString());
            SoundKey = reader.ReadString();

            base.Load(reader);
        }
        #endregion

        //temp for pendulum
        private Vector2 _currentPosition;
        /// <summary>
        /// Pendulum length, set in Initialize as the vertical gap from the mount point to Position:
        /// Distance plus the fraction of Position.Y lost when the mount point was truncated to
        /// integers.
        /// </summary>
        private float _distance;

        /// <summary>
        /// Movement advances only while IsActive is set, but the contact checks below run on every
        /// call, so an inactive blade still hurts the player where it stands.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            if (IsActive)
            {
                base.Update(elapsedTime);

                // The looped sound is placed at the moving blade rather than at the anchor
                // Position.
                if (loopedSound != null)
                {
                    loopedSound.Update(elapsedTime, _currentPosition);
                }

                #region Update Movement
                // Rotate spins in place by MoveSpeed radians per update, not scaled by
                // elapsedTime, so its speed follows the frame rate. WrapAngle keeps Rotation
                // within -π..π.
                if (MovementType1 == MovementType.Rotate)
                {
                    Rotation += MoveSpeed;
                    Rotation = MathHelper.WrapAngle(Rotation);

                    // The collision polygons are moved and rotated only here in Rotate mode, so in
                    // other modes they keep whatever transform they already had.
                    if (Animation.Info.Polygones != null && Animation.Info.Polygones.ContainsKey(Animation.CurrentFrame))
                    {
                        foreach (Polygon p in (List<Polygon>)Animation.Info.Polygones[Animation.CurrentFrame])
                        {
                            p.Transform.Position = Position;
                            p.Transform.Rotation = Rotation;
                        }
                    }
                }
                else if (MovementType1 == MovementType.Orbit)
                {
                    // Orbit advances by MoveSpeed radians per update and places the blade Distance
                    // pixels from Position in the direction of _angle. For example, MoveSpeed 0.05
                    // gives roughly one full circle every 126 updates.
                    _angle += MoveSpeed;
                    _angle = MathHelper.WrapAngle(_angle);

                    _currentPosition = Position + Utility.RadiansToVector2(_angle) * Distance;
                }
                else if (MovementType1 == MovementType.Swing)
                {
                    // Pendulum step with MoveSpeed acting as gravity: angular velocity is updated
                    // from the current angle first, then used to move the angle. Angle 0 hangs
                    // straight below the mount, because X uses the sine and Y the cosine with Y
                    // growing downward. With SwingAngle 0 and no initial _omega, the sine term
                    // stays zero and the blade hangs still.
                    _omega -= elapsedTime * MoveSpeed * (float)Math.Sin(_angle) / _distance;
                    _angle += _omega * elapsedTime;

                    Vector2 newPosition = new Vector2(_swingMountPoint.X + (float)Math.Sin(_angle) * _distance, _swingMountPoint.Y + (float)Math.Cos(_angle) * _distance);
                    // Initialize starts _currentPosition at Position, not at the point for
                    // SwingAngle, so the first update can move the blade further than a normal
                    // step.
                    _velocity = newPosition - _currentPosition;
                    _currentPosition = newPosition;
                }
                else if (MovementType1 == MovementType.Horizontal)
                {
                    // Horizontal steps by _velocity each update and reverses at Position.X ±
                    // Distance; since the check follows the step, the blade can pass a bound by up
                    // to one step. For example, with Position.X 100, Distance 50 and MoveSpeed
                    // 0.5, a blade starting at the center reaches 150 after 100 updates and then
                    // heads back toward 50. FlipTexture follows the direction and is inverted when
                    // Rotation is not exactly 0.
                    _currentPosition += _velocity;

                    if (_currentPosition.X >= Position.X + Distance)
                    {
                        FlipTexture = Rotation == 0 ? true : false;
                        _velocity = new Vector2(-MoveSpeed, 0);
                    }
                    else if (_currentPosition.X <= Position.X - Distance)
                    {
                        FlipTexture = Rotation == 0 ? false : true;
                        _velocity = new Vector2(MoveSpeed, 0);
                    }
                }
                else if (MovementType1 == MovementType.Vertical)
                {
                    // Same as Horizontal along Y, with flipping keyed to a Rotation of exactly
                    // π/2, the value Initialize sets for facing Right.
                    _currentPosition += _velocity;

                    if (_currentPosition.Y >= Position.Y + Distance)
                    {
                        FlipTexture = Rotation == MathHelper.PiOver2 ? true : false;
                        _velocity = new Vector2(0, -MoveSpeed);
                    }
                    else if (_currentPosition.Y <= Position.Y - Distance)
                    {
                        FlipTexture = Rotation == MathHelper.PiOver2 ? false : true;
                        _velocity = new Vector2(0, MoveSpeed);
                    }
                }
                #endregion
            }

            #region Update Hit detection

            // The current frame's hitboxes are moved to _currentPosition and rotated before being
            // tested against the player's rectangle. The first overlap deals damage and ends the
            // loop, so this test hits at most once per update.
            if (Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
            {
                foreach (Hitbox ch in Animation.Info.Hitboxes[Animation.CurrentFrame])
                {
                    if (Utility.RectangleIntersect(ch.GetTranslated(_currentPosition, false, Rotation, Animation.Info.FlipOffset.X, 1.0f), GlobalShare.LocalPlayer.HitBox, out Rectangle crossover))
                    {
                        // The mace animation key takes priority, then a dark room, otherwise the
                        // default saw damage applies.
                        int damage = GameDamages.Props.SawBlade;

                        if (!string.IsNullOrEmpty(AnimationKey) && AnimationKey == "prop_mace")
                        {
                            damage = GameDamages.Props.KeepMaceBall;
                        }
                        else if (GlobalShare.World.CurrentRoom != null && GlobalShare.World.CurrentRoom.Template.IsDarkRoom)
                        {
                            damage = GameDamages.Props.DarkCataSawblade;
                        }

                        // The top-left corner of the overlap rectangle is passed as the hit point.
                        GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, damage, crossover.Location, true);
                        break;
                    }
                }
            }

            #region Polygon Check
            // A second contact test uses the frame's polygons. It can hit in the same update as
            // the hitbox test and always uses the default saw damage.
            if (Animation.Info.Polygones != null && Animation.Info.Polygones.ContainsKey(Animation.CurrentFrame))
            {
                foreach (Polygon p in (List<Polygon>)Animation.Info.Polygones[Animation.CurrentFrame])
                {
                    p.IsColliding = false;

                    Polygon playerCollider = GlobalShare.LocalPlayer.HitPoly;

                    var crossover = Collisions.PolygonCollision(p, playerCollider);

                    if (crossover.WillIntersect)
                    {
                        p.IsColliding = true;

                        // The hit point is the player's position moved back by the minimum
                        // translation vector.
                        Vector2 point = GlobalShare.LocalPlayer.Position - crossover.MinimumTranslationVector;

                        GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, GameDamages.Props.SawBlade, point.ToPoint(), true);
                        break;
                    }
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// The looped sound follows the prop's lifecycle, being loaded, deactivated and paused
        /// alongside it.
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();

            if (loopedSound != null)
            {
                loopedSound.Loaded(true);
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            if (loopedSound != null)
            {
                loopedSound.Deactivate();
            }
        }

        public override void Pause(bool paused)
        {
            if (loopedSound != null)
            {
                loopedSound.TogglePause(paused);
            }

            base.Pause(paused);
        }

        /// <summary>
        /// Must run before Update and Draw, because it sets _currentPosition, the velocity, the
        /// swing mount and length, and Rotation, none of which Update sets by itself. Bounds is the
        /// CollisionBox offset from the anchor Position.
        /// </summary>
        public override void Initialize()
        {
            Bounds = new Rectangle((int)Position.X + CollisionBox.X, (int)Position.Y + CollisionBox.Y, CollisionBox.Width, CollisionBox.Height);

            if (MovementType1 == MovementType.Stationary)
            {
                // A stationary blade always starts at Position, overriding the edited
                // StartPosition.
                StartPosition = StartDireciton.Center;
            }
            else if (MovementType1 == MovementType.Horizontal)
            {
                // For a positive MoveSpeed the first step goes toward +X or +Y, and Update
                // reverses it at the bounds.
                _velocity = new Vector2(MoveSpeed, 0);
            }
            else if (MovementType1 == MovementType.Vertical)
            {
                _velocity = new Vector2(0, MoveSpeed);
            }
            else if (MovementType1 == MovementType.Swing)
            {
                _chainTexture = Database.TextureAtlas["Prop/prop_mace_chain"];

                _angle = SwingAngle;
                // The mount point is Distance pixels above Position, truncated to integers, so the
                // blade rests about Distance below it.
                _swingMountPoint = new Point((int)Position.X, (int)Position.Y - Distance);
            }
            else if (MovementType1 == MovementType.Orbit)
            {
                _chainTexture = Database.TextureAtlas["Prop/prop_mace_chain"];
            }

            // Swing ignores StartPosition. For the other modes only Horizontal and Vertical are
            // offset from Position by Distance; for example, Horizontal with TopLeft at X 100 and
            // Distance 50 starts at X 50.
            if (MovementType1 == MovementType.Swing)
            {
                _currentPosition = Position;
                _distance = _currentPosition.Y - _swingMountPoint.Y;
            }
            else if (StartPosition == StartDireciton.Center)
            {
                _currentPosition = Position;
            }
            else if (StartPosition == StartDireciton.TopLeft)
            {
                if (MovementType1 == MovementType.Horizontal)
                {
                    _currentPosition = new Vector2(Position.X - Distance, Position.Y);
                }
                else if (MovementType1 == MovementType.Vertical)
                {
                    _currentPosition = new Vector2(Position.X, Position.Y - Distance);
                }
                else
                {
                    _currentPosition = Position;
                }
            }
            else
            {
                if (MovementType1 == MovementType.Horizontal)
                {
                    _currentPosition = new Vector2(Position.X + Distance, Position.Y);
                }
                else if (MovementType1 == MovementType.Vertical)
                {
                    _currentPosition = new Vector2(Position.X, Position.Y + Distance);
                }
                else
                {
                    _currentPosition = Position;
                }
            }

            // Facing maps to Rotation: Up 0, Right π/2, Left −π/2, anything else π. The flip
            // checks in Update compare against these exact values.
            if (Facing == Direction.Up) { Rotation = 0.0f; }
            else if (Facing == Direction.Right) { Rotation = MathHelper.PiOver2; }
            else if (Facing == Direction.Left) { Rotation = -MathHelper.PiOver2; }
            else { Rotation = MathHelper.Pi; }

            if (!string.IsNullOrEmpty(SoundKey))
            {
                loopedSound = new SoundEmitter(SoundKey, 0.22f, 0.0f, true, true, 250.0f);
            }

            base.Initialize();
        }

        public override void Draw(SpriteBatch sb)
        {
            // The blade sprite is drawn at whole pixels, while Update tests hits at the unrounded
            // _currentPosition, so the debug rectangles can differ from the tested ones by less
            // than a pixel.
            Vector2 pos = new Vector2((int)_currentPosition.X, (int)_currentPosition.Y);

            if (MovementType1 == MovementType.Swing)
            {
                if (GlobalShare.Debug)
                {
                    if (float.IsNaN(_currentPosition.X) == false && float.IsNaN(_currentPosition.Y) == false)
                    {
                        sb.DrawPixelLine(_swingMountPoint, new Point((int)_currentPosition.X, (int)_currentPosition.Y), new Color(100, 60, 150), 0);
                    }
                }
                // The chain runs from the mount point, Distance above Position, to the blade, and
                // is drawn before the blade sprite.
                DrawChain(sb, new Vector2(Position.X, Position.Y - Distance), _currentPosition);
            }
            else if (MovementType1 == MovementType.Orbit)
            {
                // The orbit chain runs from the center Position to the blade.
                DrawChain(sb, Position, _currentPosition);
            }

            if (Animation != null)
            {
                Animation.Draw(sb
                    , pos
                    , FlipTexture
                    , Rotation
                    , Color.White
                    );

                if (GlobalShare.Debug)
                {
                    if (Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
                    {
                        foreach (Hitbox h in Animation.Info.Hitboxes[Animation.CurrentFrame])
                        {
                            Rectangle r = h.GetTranslated(pos, false, Rotation, Animation.Info.FlipOffset.X, 1.0f);
                            sb.DrawRectangle(r, Color.Fuchsia, false);
                        }
                    }
                }
            }

            if (GlobalShare.Debug)
            {
                if (Animation != null)
                {
                    if (Animation.Info.Polygones != null && Animation.Info.Polygones.ContainsKey(Animation.CurrentFrame))
                    {
                        foreach (Polygon p in (List<Polygon>)Animation.Info.Polygones[Animation.CurrentFrame])
                        {
                            p.Draw(GlobalShare.WhitePixel, sb, Color.LimeGreen);
                        }

                        GlobalShare.LocalPlayer.HitPoly.Draw(GlobalShare.WhitePixel, sb, Color.LimeGreen);
                    }
                }
            }
        }

        /// <summary>
        /// Lays copies of the chain sprite along the line from start, one sprite height apart, each
        /// rotated by the line's angle plus π/2 and anchored at its top center. The do-while draws
        /// at least one piece and stops once the next offset exceeds Distance, not the actual
        /// start-to-end length. For example, a piece height of 8 with Distance 30 draws pieces at
        /// 8, 16 and 24 from start.
        /// </summary>
        private void DrawChain(SpriteBatch sb, Vector2 start, Vector2 end)
        {
            // Nothing is drawn when the chain's atlas entry has no backing texture.
            if (_chainTexture.Wrap == null)
            {
                return;
            }
            
            float height = _chainTexture.SrcRect.Height;

            float angle = Utility.AngleBetweenVectors(start, end);

            Vector2 direction = end - start;
            direction.Normalize();

            do
            {
                Vector2 pos = start + (direction * height);

                sb.Draw(_chainTexture.Wrap.Texture
                        , Vector2.Round(pos)
                        , _chainTexture.SrcRect
                        , Color.White
                        , (angle + MathHelper.PiOver2)
                        , new Vector2(_chainTexture.SrcRect.Width / 2.0f, 0)
                        , 1.0f
                        , SpriteEffects.None
                        , 1.0f);

                height += _chainTexture.SrcRect.Height;

            } while (height <= Distance);
        }

    }
}
