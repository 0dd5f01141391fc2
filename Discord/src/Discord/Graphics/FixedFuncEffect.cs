/*
 * Runs a 2D camera and converts between world and screen coordinates. Each Update first applies
 * any pending zoom. The current CameraMode then computes a candidate position in _comparer:
 * following a tracking target, tweening, moving at a fixed step or shaking. When that candidate,
 * the zoom or the size has changed, Update snaps the position to whole units and rebuilds the
 * camera matrix and the visible world rectangle. Positions are clamped to Min and Max, which are
 * the world bounds shrunk by half the visible area, so the view stays inside the world. Scripts
 * start effects through the ScriptMethod entry points, and a finished tween or move calls the
 * supplied callback.
 */
using System;
using System.Linq;
using Discord.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Discord.Graphics
{
    [ScriptEntity(true)]
    public class Camera2D
    {
        #region Fields

        /// <summary>
        /// Fraction of the remaining distance covered per Update while following. It is assigned
        /// last in the constructor, so it is still 0 during the constructor's own lerp.
        /// </summary>
        protected readonly float SmoothingSpeed;
        /// <summary>
        /// Built once from the constructor's rotation. Setting Rotation later does not rebuild it.
        /// </summary>
        protected readonly Matrix _rotationMatrix;
        public float InvZoom;
        /// <summary>
        /// Largest allowed camera centre: the world bounds' right and bottom edges minus half the
        /// visible size.
        /// </summary>
        public Vector2 Max;
        /// <summary>
        /// Smallest allowed camera centre: the world bounds' left and top edges plus half the
        /// visible size.
        /// </summary>
        public Vector2 Min;
        public CameraEffectMode CameraMode;
        /// <summary>
        /// Translates by the negated position, then applies zoom, rotation and a shift to the
        /// screen centre. The result is that the world point at Position is drawn at the middle of
        /// the screen.
        /// </summary>
        protected Matrix _cameraMatrix;

        /// <summary>
        /// Candidate position that the current mode computes each Update before the final step
        /// commits it.
        /// </summary>
        protected Vector2 _comparer;

        /// <summary>
        /// Visible area in world units: the screen size divided by the zoom.
        /// </summary>
        protected Vector2 _curSize;
        protected float _halfCameraSizeX;
        protected float _halfCameraSizeY;
        /// <summary>
        /// Last candidate that was committed. The final step of Update compares against it to skip
        /// rebuilding when nothing moved.
        /// </summary>
        protected Vector2 _lastCompare;

        protected Vector2 _position;
        protected float _rotation;
        protected Vector2 _size;
        /// <summary>
        /// Set by AdjustSize and cleared by Update, which forces one matrix rebuild after a size
        /// change.
        /// </summary>
        protected bool _sizeChanged;
        /// <summary>
        /// Where the follow lerp heads when no effect is running.
        /// </summary>
        protected Vector2 _targetPosition;
        protected float _targetZoom;
        protected CameraPosition _trackingPoly;
        protected bool _transitioning;
        protected Matrix _translationMatrix;
        protected Rectangle _viewPort;
        protected Rectangle _worldBounds;
        protected float _zoom;
        protected bool _zoomChanged;
        protected Matrix _zoomMatrix;
        /// <summary>
        /// Set by SetPosition. The next tracking Update uses _targetPosition once instead of
        /// lerping toward the tracked object.
        /// </summary>
        protected bool immediateSet;

        /// <summary>
        /// Step per call of MoveLeft, MoveRight, MoveUp and MoveDown.
        /// </summary>
        public float MoveSpeed = 1f;
        /// <summary>
        /// When true and TrackingPoly is set, the default mode and Shake follow
        /// TrackingPoly.Position.
        /// </summary>
        public bool UseTracking = true;

        #endregion

        /// <summary>
        /// Each null argument falls back to a default: position zero, rotation 0, zoom 1, zoom
        /// range 0.25 to 4, and empty world bounds. Example: size 800x600 at zoom 2 gives a visible
        /// area of 400x300 and half sizes of 200 and 150, so Min is the bounds' top-left plus (200,
        /// 150).
        /// </summary>
        public Camera2D(Vector2 size, Vector2? position, float? rotation, float? rotationRate,
            float? zoom, float? zoomRate, float? minZoom, float? maxZoom, Rectangle? worldBounds, float smoothingSpeed)
        {
            _position = position.HasValue ? position.Value : Vector2.Zero;
            _targetPosition = position.HasValue ? position.Value : Vector2.Zero;
            _rotation = rotation.HasValue ? rotation.Value : 0f;
            RotationRate = rotationRate.HasValue ? rotationRate.Value : 0.01f;
            _zoom = zoom.HasValue ? zoom.Value : 1.0f;
            _targetZoom = zoom.HasValue ? zoom.Value : 1.0f;
            ZoomRate = zoomRate.HasValue ? zoomRate.Value : 0.01f;
            MinZoom = minZoom.HasValue ? minZoom.Value : .25f;
            MaxZoom = maxZoom.HasValue ? maxZoom.Value : 4.0f;
            // Drops the fractional part of the size so the centre translation uses whole pixels.
            _size = new Vector2((float) (int) size.X, (float) (int) size.Y);
            _translationMatrix = Matrix.CreateTranslation(new Vector3(size/2f, 0));
            _worldBounds = worldBounds.HasValue ? worldBounds.Value : Rectangle.Empty;
            _curSize = Vector2.Multiply(_size, 1/_zoom);
            _halfCameraSizeX = CurSize.X/2f;
            _halfCameraSizeY = CurSize.Y/2f;

            Min = new Vector2(_worldBounds.X + _halfCameraSizeX, _worldBounds.Y + _halfCameraSizeY);
            Max = new Vector2((_worldBounds.Right - _halfCameraSizeX), (_worldBounds.Bottom - _halfCameraSizeY));

            _rotationMatrix = Matrix.CreateRotationZ(_rotation);
            _zoomMatrix = Matrix.CreateScale(_zoom, _zoom, 1.0f);
            _transitioning = true;
            _cameraMatrix = Matrix.Identity*Matrix.CreateTranslation(new Vector3(-_position, 0f))*_zoomMatrix*
                            _rotationMatrix*_translationMatrix;
            InvZoom = 1.0f;
            // Clamps the start position into Min and Max and marks it as an immediate set, so the
            // first tracking Update does not lerp away from it.
            SetPosition(new Vector2(_position.X, _position.Y));
            _comparer = Vector2.Lerp(_position, _targetPosition, SmoothingSpeed);
            SmoothingSpeed = smoothingSpeed;
        }

        public float HalfCameraSizeY
        {
            get { return _halfCameraSizeY; }
            set { _halfCameraSizeY = value; }
        }

        public float HalfCameraSizeX
        {
            get { return _halfCameraSizeX; }
            set { _halfCameraSizeX = value; }
        }

        /// <summary>
        /// Update applies this on the next frame through ComputeZoom. The change is a direct jump,
        /// not a gradual one.
        /// </summary>
        public float TargetZoom
        {
            get { return _targetZoom; }
            set { _targetZoom = value; }
        }

        public bool ZoomChanged
        {
            get { return _zoomChanged; }
        }

        public bool Transitioning
        {
            get { return _transitioning; }
        }

        /// <summary>
        /// Visible world rectangle as of the last rebuild in Update.
        /// </summary>
        public Rectangle ViewPort
        {
            get { return _viewPort; }
        }

        #region Properties

        public float ZoomRate { get; set; }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public float Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }

        public float MaxZoom { get; set; }

        public float MinZoom { get; set; }

        public float RotationRate { get; set; }

        public Vector2 Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public Vector2 CurSize
        {
            get { return _curSize; }
        }

        public Matrix CameraMatrix
        {
            get { return _cameraMatrix; }
        }

        /// <summary>
        /// The camera matrix without zoom: the world position moved to the screen centre and
        /// rotated.
        /// </summary>
        public Matrix PositionMatrix
        {
            get
            {
                return Matrix.Identity*Matrix.CreateTranslation(new Vector3(-_position, 0f))*_rotationMatrix*
                       _translationMatrix;
            }
        }

        public Rectangle WorldBounds
        {
            get { return _worldBounds; }
            set { _worldBounds = value; }
        }

        public CameraPosition TrackingPoly
        {
            get { return _trackingPoly; }
            set { _trackingPoly = value; }
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Min and Max depend on the current half sizes, so set bounds through this method rather
        /// than the WorldBounds property when clamping should follow.
        /// </summary>
        public void UpdateWorldbounds(Rectangle bounds)
        {
            WorldBounds = bounds;
            Min = new Vector2(_worldBounds.X + _halfCameraSizeX, _worldBounds.Y + _halfCameraSizeY);
            Max = new Vector2((_worldBounds.Right - _halfCameraSizeX), (_worldBounds.Bottom - _halfCameraSizeY));
        }

        /// <summary>
        /// Tests a world point against the last computed viewport. The coordinates are truncated,
        /// and points on the right or bottom edge count as outside.
        /// </summary>
        public bool Visible(Vector2 a)
        {
            return ViewPort.Contains((int) a.X, (int) a.Y);
        }

        /// <summary>
        /// Inverts the camera matrix on each call, which turns a screen point back into world
        /// coordinates.
        /// </summary>
        public Vector2 MouseCoordToWorldCoord(Vector2 position)
        {
            return Vector2.Transform(position, Matrix.Invert(CameraMatrix));
        }

        /// <summary>
        /// Call after changing Size. It truncates the size, recentres the screen-centre translation
        /// and flags a rebuild. Example: width 801 gives a half of 400.5, which truncates to 400.
        /// </summary>
        public void AdjustSize()
        {
            _size = new Vector2((float) (int) _size.X, (float) (int) _size.Y);
            _sizeChanged = true;
            var newSize = _size/2;
            newSize = new Vector2((float) (int) newSize.X, (float) (int) newSize.Y);
            _translationMatrix = Matrix.CreateTranslation(new Vector3(newSize, 0));
        }

        /// <summary>
        /// The order matters. The visible size and half sizes must be updated before
        /// UpdateWorldbounds, because Min and Max are computed from them.
        /// </summary>
        public void ComputeZoom()
        {
            _zoom = _targetZoom;
            _zoomMatrix = Matrix.CreateScale(_zoom, _zoom, 1.0f);
            AdjustSize();
            _curSize = Vector2.Multiply(_size, 1/_zoom);
            _halfCameraSizeX = _curSize.X/2f;
            _halfCameraSizeY = _curSize.Y/2f;
            UpdateWorldbounds(_worldBounds);
        }

        private float _tweenDuration;
        private Vector2 _tweenPosStart;
        private Vector2 _tweenChange;
        private float _tweenElapsed;
        private Action _scriptCallback;
        private Vector2 _moveDest;
        private float _moveSpeed;

        /// <summary>
        /// Eases from the current position toward TrackingPoly, which has to be set before the next
        /// Update because that Update reads its position.
        /// </summary>
        [ScriptMethod]
        public void TweenToTrackingPoly(float duration)
        {
            _tweenDuration = duration;
            CameraMode = CameraEffectMode.TweenToTracking;
            _tweenPosStart = Position;
            _tweenElapsed = 0;
        }

        /// <summary>
        /// Ends any effect and resumes tracking. An interrupted TweenToPosition still calls its
        /// callback here; the other modes do not.
        /// </summary>
        public void Reset()
        {
            switch (CameraMode)
            {
                case CameraEffectMode.TweenToPosition:
                    if (_scriptCallback != null)
                    {
                        _scriptCallback();
                    }

                    break;
            }
            CameraMode = CameraEffectMode.None;
            UseTracking = true;
        }

        [ScriptMethod]
        public void TweenToPosition(Vector2 position, float duration, Action callback)
        {
            // The destination is clamped first, so _tweenChange is the offset to a reachable
            // point.
            position = Vector2.Clamp(position, Min, Max);
            _tweenDuration = duration;
            _tweenChange = position - Position;
            CameraMode = CameraEffectMode.TweenToPosition;
            _tweenPosStart = Position;
            _tweenElapsed = 0f;
            _scriptCallback = callback;
            // Tracking is turned off so the follow logic does not fight the tween.
            UseTracking = false;
        }

        [ScriptMethod]
        public void MoveToPosition(Vector2 position, float speed, Action callback)
        {
            position = Vector2.Clamp(position, Min, Max);
            _moveSpeed = speed;
            _moveDest = Vector2.Clamp(new Vector2(position.X, position.Y), Min, Max);
            CameraMode = CameraEffectMode.MoveToPosition;
            _scriptCallback = callback;
            UseTracking = false;
        }

        #endregion

        #region Shake

        private float _shakeIntensity;
        private float _shakeDuration;
        private float _shakeTime;
        private float _shakeSpeed;
        private float _shakeBaseY;

        /// <summary>
        /// Defaults to speed 40 and intensity 1: a sine wobble of up to one unit vertically.
        /// </summary>
        public void CameraShake(float duration)
        {
            CameraShake(duration, 40f, 1f);
        }

        [ScriptMethod]
        public void CameraShake(float duration, float speed, float intensity)
        {
            // Only the vertical position oscillates. The base position is re-read every frame from
            // the tracked object or the target.
            CameraMode = CameraEffectMode.Shake;
            _shakeDuration = duration;
            _shakeIntensity = intensity;
            _shakeSpeed = speed;
            _shakeTime = 0f;
            _shakeBaseY = Position.Y;
        }

        #endregion

        public virtual void Update(GameTime gameTime, float elapsed)
        {
            // Zooms are compared at two decimals, so a difference below about 0.005 counts as no
            // change. Example: 1.004 against 1.0 rounds to the same value.
            if (Math.Round(_zoom, 2) != Math.Round(_targetZoom, 2))
            {
                _zoomChanged = true;
                ComputeZoom();
            }
            else
                _zoomChanged = false;

            switch (CameraMode)
            {
                case CameraEffectMode.Shake:
                {
                    _shakeTime += elapsed;
                    Vector2 targetPosition = _targetPosition;
                    if (UseTracking && _trackingPoly != null)
                    {
                        targetPosition = _trackingPoly.Position;
                    }
                    _shakeBaseY = Vector2.Clamp(targetPosition, Min, Max).Y;
                    float xBase = Vector2.Clamp(targetPosition, Min, Max).X;
                    // Vertical offset is sin(time × speed) × intensity. Example: at 0.05 s with
                    // speed 40, sin(2) is about 0.91, giving a 0.91-unit offset.
                    _comparer = new Vector2(xBase,
                        _shakeBaseY + (float) Math.Sin(_shakeTime*_shakeSpeed)*_shakeIntensity);
                    if (_shakeTime >= _shakeDuration)
                    {
                        CameraMode = CameraEffectMode.None;
                    }
                }
                    break;
                case CameraEffectMode.TweenToPosition:
                {
                    _tweenElapsed += elapsed;
                    // Quadratic ease-in-out from the start position by the stored change over the
                    // duration, each axis separately.
                    float resultX = Tween.Quadratic.EaseInOut(_tweenElapsed,
                        _tweenPosStart.X, _tweenChange.X, _tweenDuration);
                    float resultY = Tween.Quadratic.EaseInOut(_tweenElapsed,
                        _tweenPosStart.Y, _tweenChange.Y, _tweenDuration);

                    _comparer = Vector2.Clamp(new Vector2(resultX, resultY), Min, Max);

                    // On completion, the target and current position are both set to the end
                    // point, so the follow lerp does not pull the camera back.
                    if (_tweenElapsed >= _tweenDuration)
                    {
                        _targetPosition = _comparer;
                        _position = _comparer;
                        UseTracking = false;
                        CameraMode = CameraEffectMode.None;

                        if (_scriptCallback != null)
                        {
                            _scriptCallback();
                        }
                    }
                }
                    break;
                case CameraEffectMode.MoveToPosition:
                {
                    // Compares the committed Position, which is truncated to whole units, against
                    // the destination, but steps from _comparer. The move ends within 2 units.
                    if (Vector2.Distance(_moveDest, Position) > 2f)
                    {
                        // The direction is recomputed every frame, so the clamping at Min and Max
                        // cannot make the path drift off course.
                        Vector2 direction = _moveDest - _comparer;
                        direction.Normalize();
                        Vector2 resutl = (_comparer + (direction*_moveSpeed));
                        _comparer = Vector2.Clamp(new Vector2(resutl.X, resutl.Y), Min, Max);
                    }
                    else
                    {
                        _targetPosition = _comparer;
                        _position = _comparer;
                        CameraMode = CameraEffectMode.None;
                        UseTracking = false;
                        // This callback runs after the mode is set to None, so a mode
                        // started inside the callback survives.
                        if (_scriptCallback != null)
                        {
                            _scriptCallback();
                        }
                    }
                }
                    break;
                // The destination is re-read every frame, so the ease chases a moving tracked
                // object and lands on it when the duration ends.
                case CameraEffectMode.TweenToTracking:
                {
                    _tweenElapsed += elapsed;
                    Vector2 dest = _trackingPoly.Position;
                    float resultX = Tween.Quadratic.EaseOut(_tweenElapsed,_tweenPosStart.X, dest.X - _tweenPosStart.X, _tweenDuration);
                    float resultY = Tween.Quadratic.EaseOut(_tweenElapsed, _tweenPosStart.Y, dest.Y - _tweenPosStart.Y, _tweenDuration);

                    _comparer = Vector2.Clamp(new Vector2(resultX, resultY), Min, Max);

                    if (_tweenElapsed >= _tweenDuration)
                    {
                        // Tracking resumes only after the tween, so the handover to following
                        // starts from where the ease ended.
                        UseTracking = true;
                        CameraMode = CameraEffectMode.None;
                    }
                }
                    break;


                default:

                    if (UseTracking && _trackingPoly != null)
                    {
                        // Consumes the flag from SetPosition for one frame so the jump is
                        // committed before following resumes.
                        if (immediateSet)
                        {
                            immediateSet = false;
                            _comparer = _targetPosition;
                        }
                        else
                        {
                            _targetPosition = _trackingPoly.Position;
                            // Covers a fixed fraction of the remaining gap. Example: position 0,
                            // target 100, smoothing 0.1 gives 10 after one frame, and with
                            // positions truncated to whole units, 19 after the next.
                            _comparer = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min,
                                Max);
                        }
                    }
                    else
                    {
                        _comparer = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min, Max);
                    }
                    break;
            }

            _transitioning = false;
            // The matrix and viewport are rebuilt only when the candidate, zoom or size changed,
            // which saves the work on still frames.
            if (_lastCompare != _comparer || _zoomChanged || _sizeChanged)
            {
                _transitioning = true;
                _lastCompare = _comparer;
                _sizeChanged = false;
                // Positions are truncated to whole units so sprites land on whole pixels.
                Position = new Vector2((int) _comparer.X, (int) _comparer.Y);
                _cameraMatrix = Matrix.Identity*Matrix.CreateTranslation(new Vector3(-_position, 0f))*_zoomMatrix*
                                _rotationMatrix*_translationMatrix;

                // The viewport is in world units, centred on Position, with the zoom-adjusted
                // visible size.
                _viewPort.X = (int) (Position.X - HalfCameraSizeX);
                _viewPort.Y = (int) (Position.Y - HalfCameraSizeY);

                _viewPort.Width = (int) (_curSize.X);
                _viewPort.Height = (int) (_curSize.Y);
                _zoomChanged = false;
            }
        }

        /// <summary>
        /// Moves the viewport to the world origin but keeps its current visible size.
        /// </summary>
        public void ResetVeiwPort()
        {
            _viewPort.X = 0;
            _viewPort.Y = 0;

            _viewPort.Width = (int) _curSize.X;
            _viewPort.Height = (int) _curSize.Y;
        }

        /// <summary>
        /// Shifts the target rather than the position, so the default mode glides there through the
        /// smoothing lerp.
        /// </summary>
        public void MoveLeft()
        {
            SmoothSet(_targetPosition + new Vector2(-MoveSpeed, 0));
        }

        public void MoveRight()
        {
            SmoothSet(_targetPosition + new Vector2(MoveSpeed, 0));
        }

        public void MoveUp()
        {
            SmoothSet(_targetPosition + new Vector2(0, -MoveSpeed));
        }

        public void MoveDown()
        {
            SmoothSet(_targetPosition + new Vector2(0, MoveSpeed));
        }

        /// <summary>
        /// Clamps the goal and lets the default mode lerp toward it. Compare SetPosition, which
        /// jumps.
        /// </summary>
        public void SmoothSet(Vector2 pos)
        {
            _targetPosition = Vector2.Clamp(pos, Min, Max);
        }

        [ScriptMethod]
        public void SetPosition(Vector2 pos)
        {
            _targetPosition = Vector2.Clamp(pos, Min, Max);
            _position = _targetPosition;
            _comparer = _targetPosition;
            immediateSet = true;
        }

        public Vector2 WorldToScreen(Vector2 position)
        {
            return Vector2.Transform(position, CameraMatrix);
        }

        /// <summary>
        /// Applies only the zoom scale, with no translation or rotation.
        /// </summary>
        public Vector2 PositionToZoom(Vector2 position)
        {
            return Vector2.Transform(position, _zoomMatrix);
        }

        public Vector2 ScreenToWorld(Vector2 position)
        {
            return Vector2.Transform(position, Matrix.Invert(CameraMatrix));
        }

        #endregion
    }

    /// <summary>
    /// A float rectangle defined by its top-left corner, with Right and Bottom derived from the
    /// width and height.
    /// </summary>
    public struct RectangleF
    {
        public float Height;
        public float Width;
        private float _x;
        private float _y;

        public RectangleF(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            Width = width;
            Height = height;
        }

        public RectangleF(Vector2 position, Vector2 widthHieght)
        {
            _x = position.X;
            _y = position.Y;
            Width = widthHieght.X;
            Height = widthHieght.Y;
        }

        public float Right
        {
            get { return Width + _x; }
        }

        public float Bottom
        {
            get { return Height + _y; }
        }

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// Uses strict comparisons, so rectangles that only touch count as intersecting. Example: X
        /// 0, width 10 against X 10: 10 &lt; 10 is false, so they intersect.
        /// </summary>
        public static bool RectangleIntersects(RectangleF rect1, RectangleF rect2)
        {
            return !(rect1.Y > rect2.Bottom ||
                     rect1.Bottom < rect2.Y ||
                     rect1.X > rect2.Right ||
                     rect1.Right < rect2.X);
        }

        /// <summary>
        /// Each value is truncated toward zero, so 2.9 becomes 2 and -0.5 becomes 0.
        /// </summary>
        public Rectangle ToRectangle()
        {
            return new Rectangle((int) X,
                (int) Y,
                (int) Width,
                (int) Height);
        }
    }
}
