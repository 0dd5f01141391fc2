/*
 * Drops a rock trap straight down onto the first solid pixel below it after a script calls
 * Activate. It damages enemies and the local player on the way and can bounce to rest. Initialize
 * records the placement position and takes the collision box from the animation. Loaded puts the
 * rock back there, finds the landing point again and arms it. Update runs a pause of
 * DurationPauseCrush, then a linear fall lasting DurationCrush, then, when Bounce is set,
 * shrinking hops that drift sideways. Hit checks run only while falling or bouncing.
 */
using System;
using System.IO;
using Chasm.Graphics;
using Chasm.Gameplay.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;

namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class FallingRock : AnimatedProp
    {
        /// <summary>
        /// _startPosition is captured in Initialize. _endPosition and _distance come from
        /// FindEndPoint, with _distance = start - end, so the fall moves by -_distance.
        /// </summary>
        private Vector2 _startPosition;
        private Vector2 _endPosition;
        private Vector2 _distance;
        private bool _isCrushing;
        private bool _isBouncing;
        private bool _playerInside;
        private bool _triggered;
        /// <summary>
        /// This is not an angle but the sign, -1 or 1, of the 2 px per frame sideways drift while
        /// bouncing; Loaded picks it at random.
        /// </summary>
        private float _rotation;
        /// <summary>
        /// Set true only by Initialize and Loaded and cleared on the first Activate, so the rock
        /// drops once per load.
        /// </summary>
        private bool _canActivate;
        private float _elapsedTime;
        private Vector2 _velocity;
        private float _bounceTarget;
        private bool _bouncingUp;

        [AllowEdit(10)]
        public int Damage { get; set; }

        public override bool CanActivate
        {
            get { return false; }
        }

        [AllowEdit(1f)]
        public float DurationCrush { get; set; }

        [AllowEdit(2f)]
        public float DurationPauseCrush { get; set; }

        /// <summary>
        /// The key for the animation being played
        /// </summary>
        public override string AnimationKey
        {
            get { return "trap_rock"; }
        }

        [AllowEdit(true)]
        public bool Bounce { get; set; }

        [ScriptMethod]
        public void Activate()
        {
            if (_canActivate)
            {
                _triggered = true;
                _canActivate = false;
            }
        }

        public override void Entered()
        {
            _playerInside = true;
        }

        public override void Exited()
        {
            _playerInside = false;
        }

        /// <summary>
        /// Boolean describing if the prop collides with the player
        /// </summary>
        public override bool IsCollidable
        {
            get { return false; }
        }

        /// <summary>
        /// Finds the point this instance should crush to
        /// </summary>
        private void FindEndPoint()
        {
            if (GlobalShare.World.CurrentRoom == null)
            {
                return;
            }

            // Room height in pixels, at 180 px per template height unit; the downward scan stops
            // there.
            int ch = 180 * GlobalShare.World.CurrentRoom.Template.Height;
            int cw = 320 * GlobalShare.World.CurrentRoom.Template.Width;

            Vector2 appliedPosition, point;
            bool contains;
            // Scans one pixel at a time straight down from just below the rock's bounds, and the
            // first solid pixel becomes the end point. If nothing solid is found before the room
            // bottom, _endPosition and _distance keep their old values. Example: start (100, 40)
            // with the first solid pixel at y 140 gives _distance (0, -100).
            for (int y = Bounds.Bottom + 1; y < ch; y++)
            {
                appliedPosition = new Vector2(_startPosition.X, y);
                contains = GlobalShare.World.PointCheckSimple(appliedPosition, false, true, false);
                if (contains)
                {
                    point = new Vector2(appliedPosition.X, y);
                    _distance = _startPosition - point;
                    _endPosition = point;
                    break;
                }
            }
        }

        public override void Loaded()
        {
            base.Loaded();
            // Returns the rock to the position captured in Initialize before the end point is
            // found again, so a reloaded room shows it back at the top.
            Position = _startPosition;
            FindEndPoint();
            _elapsedTime = 0f;
            _isCrushing = false;
            _isBouncing = false;
            if (Utility.RandomBetween(0, 2) > 0)
            {
                _rotation = -1f;
            }
            else
            {
                _rotation = 1f;
            }
            _triggered = false;
            _canActivate = true;
        }

        public override void Save(BinaryWriter writer)
        {
            // This field order must match Load exactly, and both handle these fields before the
            // base class.
            writer.Write(Damage);
            writer.Write(DurationCrush);
            writer.Write(DurationPauseCrush);
            writer.Write(Bounce);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            Damage = reader.ReadInt32();
            DurationCrush = reader.ReadSingle();
            DurationPauseCrush = reader.ReadSingle();
            Bounce = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Initialize()
        {
            base.Initialize();
            _startPosition = Position;
            FindEndPoint();
            _triggered = false;
            _canActivate = true;
            // The collision box is one animation frame, placed around the frame origin.
            CollisionBox = new Rectangle((int) (-Animation.Info.Origin.X), (int) (-Animation.Info.Origin.Y),
                                         Animation.Info.FrameSize.X, Animation.Info.FrameSize.Y);
        }

        public override void Update(float elapsedTime)
        {
            // Bounds follows the moving Position and is rebuilt before base.Update, so the base
            // trigger logic sees the current location.
            Bounds = new Rectangle((int)(CollisionBox.X + Position.X),
                                    (int)(CollisionBox.Y + Position.Y),
                                    CollisionBox.Width,
                                    CollisionBox.Height);
            TriggerEnabled = true;
            base.Update(elapsedTime);

            #region Logic
            if (_triggered)
            {
                _elapsedTime += elapsedTime;
                if (_elapsedTime >= DurationPauseCrush)
                {
                    // Clearing the hit register as the fall begins lets enemies be hit again by
                    // this drop.
                    HitRegister.ResetCollisions(this);
                    _isCrushing = true;
                    _triggered = false;
                    _elapsedTime = 0f;
                }
            }
            else if (_isCrushing)
            {
                // Eases linearly from the start position by -_distance over DurationCrush; with
                // the example above, y is 90 at half the duration. _velocity keeps half of this
                // frame's step and is later reused as the bounce speed.
                float x = Linear.EaseNone(_elapsedTime, _startPosition.X, -_distance.X, DurationCrush);
                float y = Linear.EaseNone(_elapsedTime, _startPosition.Y, -_distance.Y, DurationCrush);
                _velocity = (new Vector2(x, y) - Position) / 2f;
                Position = new Vector2(x, y);
                _elapsedTime += elapsedTime;
                if (_elapsedTime >= DurationCrush)
                {
                    if (Bounce)
                    {
                        _isBouncing = true;
                        // The first hop rises a third of the collision box height above the
                        // landing point. Each landing divides this by 4, and bouncing stops once
                        // it drops below 0.5. For a 24 px box the heights are 8, 2 and 0.5; the
                        // next value, 0.125, ends it, so there are three hops.
                        _bounceTarget = CollisionBox.Height / 3f;
                        _bouncingUp = true;
                    }
                    _isCrushing = false;
                    _elapsedTime = 0f;
                    // Snaps to the end point, because each eased position is computed before that
                    // frame's time is added and can stop short.
                    Position = _endPosition;
                }
            }
            else if (_isBouncing)
            {
                Position = new Vector2(Position.X + (_rotation * 2f), Position.Y);
                if (_bouncingUp)
                {
                    // Up and down moves both use the last fall speed, which stays unchanged for
                    // the whole bounce.
                    Position = new Vector2(Position.X, Position.Y - _velocity.Y);
                    if (Position.Y <= (_endPosition.Y - _bounceTarget))
                    {
                        _bouncingUp = false;
                    }
                }
                else
                {
                    Position = new Vector2(Position.X, Position.Y + _velocity.Y);
                    if (Position.Y >= _endPosition.Y)
                    {
                        _bounceTarget /= 4f;
                        if (_bounceTarget < 0.5f)
                        {
                            _isBouncing = false;
                            _elapsedTime = 0f;
                        }
                        else
                        {
                            _bouncingUp = true;
                        }
                    }
                }
            }

            if (_isBouncing || _isCrushing)
            {
                if (_playerInside)
                {
                    // Uses the current frame's hitboxes, and runs only while _playerInside is set
                    // by Entered. An enemy is damaged only when RegisterHit returns false for it.
                    foreach (Hitbox hitbox in Animation.Info.Hitboxes[Animation.CurrentFrame])
                    {
                        EnemyHitInfo hitInfo = GlobalShare.World.SpawnManager.HitTest(hitbox.GetTranslated(Position));
                        for (int i = 0; i < hitInfo.Touching.Count; i++)
                        {
                            Enemy hitEnemy = hitInfo.Touching[i];
                            if (!HitRegister.RegisterHit(this, hitEnemy))
                            {
                                Rectangle overlap = hitInfo.Overlap[i];
                                hitEnemy.Hit(new DamageInfo(this, Damage, DamageType.Cut, overlap.Center.ToVector2()));
                                GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, overlap.Center.ToVector2());
                            }
                        }
                    }

                    // The player takes at most one hit per frame, because the loop stops at the
                    // first overlapping hitbox.
                    foreach (Hitbox hitbox in Animation.Info.Hitboxes[Animation.CurrentFrame])
                    {
                        Rectangle overlap;
                        if (Utility.RectangleIntersect(hitbox.GetTranslated(Position), GlobalShare.LocalPlayer.HitBox, out overlap))
                        {
                            GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, Damage, overlap.Center, true);
                            break;
                        }
                    }
                }
            }
            #endregion
        }
    }
}
