/*
 * Implements a 2D camera whose center follows a target point or a tracking object inside clamped
 * world bounds, with a matrix that maps world coordinates to screen coordinates centered on the
 * screen. Callers choose what to follow with SmoothSet, SetPosition and the Move methods, or start
 * an effect (tween, timed move, shake) that sets CameraEffectMode. Each Update then writes a
 * desired center into _comparer. Only when that center, the zoom or the size has changed does it
 * round the center and rebuild the camera matrix and viewport. Min and Max bound the center and
 * must be recomputed whenever zoom, size or bounds change.
 */
using System;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;
using Microsoft.Xna.Framework;

namespace welsalor.common.Graphics
{
    [ScriptEntity(true)]
    public class Camera2D
    {
        /// <summary>
        /// Lerp factor used on each Update while following a target: 0 keeps the camera still, 1
        /// snaps to the target, and values in between close that fraction of the remaining gap each
        /// frame.
        /// </summary>
        protected readonly float SmoothingSpeed;
        /// <summary>
        /// Built once in the constructor from the initial rotation; assigning Rotation later
        /// changes _rotation but not this matrix, so the view keeps its starting rotation.
        /// </summary>
        protected readonly Matrix _rotationMatrix;
        public float InvZoom;
        /// <summary>
        /// Largest allowed camera center: the right and bottom world edges inset by half the
        /// visible size, so clamping the center keeps the view edge inside the bounds.
        /// </summary>
        public Vector2 Max;
        /// <summary>
        /// Smallest allowed camera center: the left and top world edges inset by half the visible
        /// size.
        /// </summary>
        public Vector2 Min;
        public CameraEffectMode CameraMode;
        protected Matrix _cameraMatrix;
        /// <summary>
        /// Desired camera center computed by this frame's Update before rounding; it is what gets
        /// applied to Position.
        /// </summary>
        protected Vector2 _comparer;
        /// <summary>
        /// World-space size visible on screen, Size divided by zoom, e.g. 800x600 at zoom 2 gives
        /// 400x300.
        /// </summary>
        protected Vector2 _curSize;
        protected float _halfCameraSizeX;
        protected float _halfCameraSizeY;
        /// <summary>
        /// The _comparer value last applied, compared each Update to skip rebuilding the matrix
        /// when nothing moved.
        /// </summary>
        protected Vector2 _lastCompare;
        protected Vector2 _position;
        protected float _rotation;
        protected Vector2 _size;
        /// <summary>
        /// Set by AdjustSize so the next Update rebuilds the matrix even if the center did not
        /// move.
        /// </summary>
        protected bool _sizeChanged;
        /// <summary>
        /// Point the camera eases toward; while tracking is active, Update overwrites it with the
        /// tracking object's position every frame.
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
        /// Set by SetPosition so the next tracking Update keeps the snapped position for one frame
        /// instead of easing back toward the tracked object.
        /// </summary>
        protected bool immediateSet;
        private float _tweenDuration;
        /// <summary>
        /// _tweenChange is the offset from start to destination for TweenToPosition;
        /// TweenToTracking recomputes its change every frame instead.
        /// </summary>
        private Vector2 _tweenPosStart, _tweenChange;
        private float _tweenElapsed;
        private Action _scriptCallback;
        private Vector2 _moveDest;
        private float _moveSpeed;
        private float _shakeIntensity;
        private float _shakeDuration;
        private float _shakeTime;
        private float _shakeSpeed;
        /// <summary>
        /// Vertical center the shake oscillates around; it is recomputed from the clamped target on
        /// each shake frame.
        /// </summary>
        private float _shakeBaseY;
        /// <summary>
        /// While set, a shake runs until StopCameraShake, and CameraShake calls are ignored.
        /// </summary>
        private bool _infiniteShake;
        /// <summary>
        /// Set true for timed shakes shorter than 1.0 and by StartCameraShake when rumble is
        /// requested.
        /// </summary>
        public bool DoRumble;
        /// <summary>
        /// Time accumulated during the Unlocked release; divided by 20 it gives the lerp fraction.
        /// </summary>
        private float elapsedUnLockTime;
        /// <summary>
        /// Target seen at the last Unlocked step; the release only advances on frames where the
        /// target moved.
        /// </summary>
        private Vector2 _lastTarget;

        /// <summary>
        /// A null optional argument falls back to a default: origin, no rotation, rates of 0.01,
        /// zoom 1, a zoom range of 0.25 to 4 and empty world bounds. Size is truncated to whole
        /// pixels.
        /// </summary>
        public Camera2D(Vector2 size, Vector2? position, float? rotation, float? rotationRate, float? zoom, float? zoomRate, float? minZoom, float? maxZoom, Rectangle? worldBounds, float smoothingSpeed)
        {

            _position = position.HasValue ? position.Value : Vector2.Zero;
            _targetPosition = position.HasValue ? position.Value : Vector2.Zero;
            _rotation = rotation.HasValue ? rotation.Value : 0f;
            RotationRate = rotationRate.HasValue ? rotationRate.Value : 0.01f;
            _zoom = zoom.HasValue ? zoom.Value : 1f;
            _targetZoom = zoom.HasValue ? zoom.Value : 1f;
            ZoomRate = zoomRate.HasValue ? zoomRate.Value : 0.01f;
            MinZoom = minZoom.HasValue ? minZoom.Value : 0.25f;
            MaxZoom = maxZoom.HasValue ? maxZoom.Value : 4f;
            _size = new Vector2((int)size.X, (int)size.Y);
            // Moves the origin to the screen center so the camera position appears in the middle;
            // this uses the untruncated half size, unlike AdjustSize.
            _translationMatrix = Matrix.CreateTranslation(new Vector3(size / 2f, 0));
            _worldBounds = worldBounds.HasValue ? worldBounds.Value : Rectangle.Empty;
            _curSize = Vector2.Multiply(_size, 1f / _zoom);
            _halfCameraSizeX = CurSize.X / 2f;
            _halfCameraSizeY = CurSize.Y / 2f;

            // With bounds (0,0,2000,1000) and an 800x600 view at zoom 1, Min is (400,300) and Max
            // is (1600,700).
            Min = new Vector2(_worldBounds.X + _halfCameraSizeX, _worldBounds.Y + _halfCameraSizeY);
            Max = new Vector2(
                _worldBounds.Right - _halfCameraSizeX,
                _worldBounds.Bottom - _halfCameraSizeY
            );
            _rotationMatrix = Matrix.CreateRotationZ(_rotation);
            _zoomMatrix = Matrix.CreateScale(_zoom, _zoom, 1f);
            _transitioning = true;
            // Order matters: move the camera center to the origin, then scale, then rotate, and
            // finally shift the origin to the screen center.
            _cameraMatrix =
                Matrix.Identity *
                Matrix.CreateTranslation(new Vector3(-_position, 0)) *
                _zoomMatrix *
                _rotationMatrix *
                _translationMatrix;
            InvZoom = 1f;

            // Clamps the starting position into Min..Max and sets immediateSet, so the first
            // Update does not ease away from it.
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

        public float MoveSpeed = 1f;
        public bool UseTracking = true;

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

        public Rectangle ViewPort
        {
            get
            {
                return _viewPort;
            }
        }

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
            get
            {
                return _cameraMatrix;
            }
        }

        /// <summary>
        /// Same chain as CameraMatrix without the zoom scale, built fresh from the current
        /// _position on each read.
        /// </summary>
        public Matrix PositionMatrix
        {
            get
            {
                return Matrix.Identity *
                    Matrix.CreateTranslation(new Vector3(-_position, 0)) *
                    _rotationMatrix *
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

        /// <summary>
        /// Uses the current half sizes, so after a zoom change ComputeZoom must already have run
        /// for Min and Max to match. The lock is cleared first so the camera follows normally
        /// within the new bounds.
        /// </summary>
        public void UpdateWorldbounds(Rectangle bounds)
        {
            LockCamera(CameraLock.None);
            WorldBounds = bounds;
            Min = new Vector2(_worldBounds.X + _halfCameraSizeX, _worldBounds.Y + _halfCameraSizeY);
            Max = new Vector2(
                _worldBounds.Right - _halfCameraSizeX,
                _worldBounds.Bottom - _halfCameraSizeY
            );
        }

        /// <summary>
        /// Tests against the axis-aligned viewport from the last Update that moved the camera,
        /// truncating the point to integers; rotation is not considered.
        /// </summary>
        public bool Visible(Vector2 a)
        {
            return ViewPort.Contains((int)a.X, (int)a.Y);
        }

        /// <summary>
        /// Inverts the full camera matrix, so the result accounts for zoom, rotation and screen
        /// centering; it gives the same result as ScreenToWorld.
        /// </summary>
        public Vector2 MouseCoordToWorldCoord(Vector2 position)
        {
            return Vector2.Transform(
                    position,
                    Matrix.Invert(CameraMatrix)
                );
        }

        /// <summary>
        /// Reapplies whole-pixel Size and recenters the translation on a truncated half size, e.g.
        /// 801x601 gives an offset of (400,300). It does not update _curSize, Min or Max;
        /// ComputeZoom does that after calling it.
        /// </summary>
        public void AdjustSize()
        {
            _size = new Vector2((int)_size.X, (int)_size.Y);
            _sizeChanged = true;
            Vector2 hsize = _size / 2f;
            hsize = new Vector2((int)hsize.X, (int)hsize.Y);
            _translationMatrix = Matrix.CreateTranslation(new Vector3(hsize, 0));
        }

        /// <summary>
        /// Snaps _zoom straight to _targetZoom rather than stepping by ZoomRate, then recomputes
        /// the visible size and the clamp range; the zoom is not limited to MinZoom..MaxZoom here.
        /// </summary>
        public void ComputeZoom()
        {
            _zoom = _targetZoom;
            _zoomMatrix = Matrix.CreateScale(_zoom, _zoom, 1f);
            AdjustSize();
            _curSize = Vector2.Multiply(_size, 1f / _zoom);
            _halfCameraSizeX = _curSize.X / 2f;
            _halfCameraSizeY = _curSize.Y / 2f;
            Min = new Vector2(_worldBounds.X + _halfCameraSizeX, _worldBounds.Y + _halfCameraSizeY);
            Max = new Vector2(_worldBounds.Right - _halfCameraSizeX, _worldBounds.Bottom - _halfCameraSizeY);
        }

        /// <summary>
        /// Eases from the current position to the tracking object over the duration with EaseOut,
        /// following the object as it moves; TrackingPoly must be set before the next Update.
        /// Tracking is switched back on when the tween completes.
        /// </summary>
        [ScriptMethod]
        public void TweenToTrackingPoly(float duration, Action callback)
        {
            _tweenDuration = duration;
            CameraMode = CameraEffectMode.TweenToTracking;
            _scriptCallback = callback;
            _tweenPosStart = Position;
            _tweenElapsed = 0;
            LockCamera(CameraLock.None);
        }

        /// <summary>
        /// Cancels any effect. An interrupted tween still runs its callback so a waiting script can
        /// continue, while a pending MoveToPosition callback is not run.
        /// </summary>
        public void Reset()
        {
            switch (CameraMode)
            {
                case CameraEffectMode.TweenToPosition:
                case CameraEffectMode.TweenToTracking:
                    if (_scriptCallback != null)
                        _scriptCallback();
                    break;
            }
            CameraMode = CameraEffectMode.None;
            UseTracking = true;
            LockCamera(CameraLock.None);
        }

        /// <summary>
        /// The destination is clamped first, so _tweenChange is the reachable offset. Tracking is
        /// turned off and stays off afterward, leaving the camera at the destination.
        /// </summary>
        [ScriptMethod]
        public void TweenToPosition(Vector2 position, float duration, Action callback)
        {
            position = Vector2.Clamp(position, Min, Max);
            _tweenDuration = duration;
            _tweenChange = position - Position;
            CameraMode = CameraEffectMode.TweenToPosition;
            _tweenPosStart = Position;
            _tweenElapsed = 0;
            _scriptCallback = callback;
            UseTracking = false;
            LockCamera(CameraLock.None);
        }

        /// <summary>
        /// Moves a fixed distance per Update, not scaled by elapsed time, until within 2 units of
        /// the destination; then the callback runs.
        /// </summary>
        [ScriptMethod]
        public void MoveToPosition(Vector2 position, float speed, Action callback)
        {
            position = Vector2.Clamp(position, Min, Max);
            _moveSpeed = speed;
            _moveDest = Vector2.Clamp(new Vector2(position.X, position.Y), Min, Max);
            CameraMode = CameraEffectMode.MoveToPosition;
            _scriptCallback = callback;
            UseTracking = false;
            LockCamera(CameraLock.None);
        }

        /// <summary>
        /// Uses speed 40 and intensity 1, the one-sided bounce.
        /// </summary>
        public void CameraShake(float duration)
        {
            CameraShake(duration, 40.0f, 1);
        }

        /// <summary>
        /// Ignored while an infinite shake runs. Intensity selects the pattern in Update, and the
        /// shake keeps following the target while it lasts.
        /// </summary>
        [ScriptMethod]
        public void CameraShake(float duration, float speed, int intensity = 1)
        {
            if (_infiniteShake) return;
            DoRumble = duration < 1.0f;
            _infiniteShake = false;
            CameraMode = CameraEffectMode.Shake;
            _shakeDuration = duration;
            _shakeIntensity = intensity;
            _shakeSpeed = speed;
            _shakeTime = 0;
            _shakeBaseY = Position.Y;
        }

        /// <summary>
        /// Starts a shake with no end. _shakeTime starts at 1 rather than 0, which offsets the sine
        /// phase by the speed; only StopCameraShake ends it.
        /// </summary>
        public void StartCameraShake(float speed, int intensity, bool rumble = true)
        {
            CameraMode = CameraEffectMode.Shake;
            _infiniteShake = true;
            _shakeIntensity = intensity;
            _shakeSpeed = speed;
            _shakeTime = 1;
            _shakeBaseY = Position.Y;
            DoRumble = rumble;
        }

        /// <summary>
        /// Sets the mode to None directly, so any effect running at that moment also ends, without
        /// its callback.
        /// </summary>
        public void StopCameraShake()
        {
            CameraMode = CameraEffectMode.None;
            _infiniteShake = false;
            DoRumble = false;
        }

        /// <summary>
        /// A request for Unlocked while in None or Unlocked is ignored, so an ongoing release is
        /// not restarted; any accepted change resets the release timer.
        /// </summary>
        [ScriptMethod]
        public void LockCamera(CameraLock state)
        {
            if (state == CameraLock.Unlocked && CameraLock == CameraLock.None)
                return;

            if (state == CameraLock.Unlocked && CameraLock == CameraLock.Unlocked)
                return;

            elapsedUnLockTime = 0;
            CameraLock = state;
        }

        public CameraLock CameraLock { get; set; }

        /// <summary>
        /// Runs once per frame: zoom first, then the active effect or the tracking logic writes
        /// _comparer, then the result is applied.
        /// </summary>
        public virtual void Update(GameTime gameTime, float elapsed)
        {
            // Comparing at two decimals treats tiny differences as equal, e.g. 1.001 and 1.004
            // both round to 1.00.
            if (Math.Round(_zoom, 2) != Math.Round(_targetZoom, 2))
            {
                _zoomChanged = true;
                ComputeZoom();
            }
            else
            {
                _zoomChanged = false;
            }

            switch (CameraMode)
            {
                case CameraEffectMode.Shake:
                    _shakeTime += elapsed;
                    // Shaking still follows the tracked object or target, so the oscillation is
                    // around a moving, clamped center.
                    Vector2 temp = _targetPosition;
                    if (UseTracking && _trackingPoly != null)
                    {
                        temp = _trackingPoly.Position;
                    }
                    _shakeBaseY = Vector2.Clamp(temp, Min, Max).Y;
                    float tempX = Vector2.Clamp(temp, Min, Max).X;

                    // Intensity comes from an int, so exact comparison with 1 and 2 is reliable; 1
                    // adds a bounce on one side of the base Y only.
                    if (_shakeIntensity == 1.0f)
                    {
                        _comparer = new Vector2(tempX, _shakeBaseY + (float)Math.Abs(Math.Sin(_shakeTime * _shakeSpeed)) * _shakeIntensity);
                    }
                    else if (_shakeIntensity == 2.0f)
                    {
                        // Intensity 2 swings one unit both ways.
                        _comparer = new Vector2(tempX, _shakeBaseY + (float)Math.Sin(_shakeTime * _shakeSpeed));
                    }
                    else
                    {
                        // Other intensities use half the value, truncated: 5 gives amplitude 2, 3
                        // gives 1, and 0 gives no motion.
                        float intensity = (int)(_shakeIntensity / 2.0f);
                        _comparer = new Vector2(tempX, _shakeBaseY + (float)Math.Sin(_shakeTime * _shakeSpeed) * intensity);
                    }

                    // Infinite shakes keep running past the duration until StopCameraShake.
                    if (_shakeTime >= _shakeDuration)
                    {
                        if (!_infiniteShake)
                        {
                            CameraMode = CameraEffectMode.None;
                        }
                    }

                    break;
                case CameraEffectMode.TweenToPosition:
                    _tweenElapsed += elapsed;
                    // Each axis is eased separately with the same timing, and the result is
                    // clamped to Min..Max.
                    float xPos = Quadratic.EaseInOut(_tweenElapsed, _tweenPosStart.X, _tweenChange.X, _tweenDuration);
                    float yPos = Quadratic.EaseInOut(_tweenElapsed, _tweenPosStart.Y, _tweenChange.Y, _tweenDuration);
                    _comparer = Vector2.Clamp(new Vector2(xPos, yPos), Min, Max);

                    // Target and position are both pinned to the final point, so the default
                    // branch does not ease away afterward.
                    if (_tweenElapsed >= _tweenDuration)
                    {
                        _targetPosition = _comparer;
                        _position = _comparer;
                        UseTracking = false;
                        CameraMode = CameraEffectMode.None;
                        if (_scriptCallback != null)
                            _scriptCallback();
                    }
                    break;
                case CameraEffectMode.MoveToPosition:
                    // Example: speed 5 from x=0 toward x=12 steps to 5, then 10; at 10 the
                    // distance is 2, not more than 2, so the move ends at 10.
                    if (Vector2.Distance(_moveDest, Position) > 2)
                    {
                        Vector2 direction = _moveDest - Position;
                        direction.Normalize();

                        Vector2 destination = Position + direction * _moveSpeed;
                        _comparer = Vector2.Clamp(new Vector2(destination.X, destination.Y), Min, Max);
                    }
                    else
                    {
                        // Uses the last step rather than _moveDest, so the camera can stop short
                        // of the destination, as in the example above.
                        _targetPosition = _comparer;
                        _position = _comparer;
                        CameraMode = CameraEffectMode.None;
                        UseTracking = false;
                        // The mode is already None here, so the callback may start a new effect.
                        if (_scriptCallback != null)
                            _scriptCallback();
                    }
                    break;
                case CameraEffectMode.TweenToTracking:
                    _tweenElapsed += elapsed;
                    // Read every frame so the tween lands where the object is now; _trackingPoly
                    // must not be null here.
                    var targetPoint = _trackingPoly.Position;

                    // The change is recomputed from the fixed start to the current target every
                    // frame.
                    float xPosT = Quadratic.EaseOut(_tweenElapsed, _tweenPosStart.X, (targetPoint.X - _tweenPosStart.X), _tweenDuration);
                    float yPosT = Quadratic.EaseOut(_tweenElapsed, _tweenPosStart.Y, (targetPoint.Y - _tweenPosStart.Y), _tweenDuration);
                    _comparer = Vector2.Clamp(new Vector2(xPosT, yPosT), Min, Max);

                    if (_tweenElapsed >= _tweenDuration)
                    {
                        UseTracking = true;
                        CameraMode = CameraEffectMode.None;
                        if (_scriptCallback != null)
                            _scriptCallback();
                    }
                    break;
                default:
                    if (UseTracking && _trackingPoly != null)
                    {
                        if (immediateSet)
                        {
                            immediateSet = false;
                            // Holds the snapped position for this one frame.
                            _comparer = _targetPosition;
                            break;
                        }
                        _targetPosition = _trackingPoly.Position;
                        switch (CameraLock)
                        {
                            // Locked leaves _comparer unchanged, so the camera holds still while
                            // the target moves.
                            case CameraLock.Locked:
                                break;
                            case CameraLock.None:
                                _comparer = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min, Max);
                                break;
                            // LockedVert lets only X follow the target; LockedHorz lets only Y
                            // follow.
                            case CameraLock.LockedVert:
                                _comparer.X = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min, Max).X;
                                break;
                            case CameraLock.LockedHorz:
                                _comparer.Y = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min, Max).Y;
                                break;
                            case CameraLock.Unlocked:
                                // Example: with an elapsed of 1 per frame the lerp fraction goes
                                // 0.05, 0.10 and so on. The catch-up speeds up until the timer
                                // passes 20, then normal smoothing resumes; frames where the
                                // target stayed put add no time.
                                if (_targetPosition != _lastTarget)
                                {
                                    _lastTarget = _targetPosition;
                                    this.elapsedUnLockTime += elapsed;

                                    _comparer = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, this.elapsedUnLockTime / 20.0f), Min, Max);

                                    if (this.elapsedUnLockTime > 20)
                                        CameraLock = CameraLock.None;
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        // Without tracking, eases toward _targetPosition as set by SmoothSet, the
                        // Move methods or a finished effect.
                        _comparer = Vector2.Clamp(Vector2.Lerp(_position, _targetPosition, SmoothingSpeed), Min, Max);
                    }
                    break;
            }

            _transitioning = false;

            // Skips the rebuild when nothing changed, leaving Transitioning false for this frame.
            if ((_lastCompare != _comparer) || _zoomChanged || _sizeChanged)
            {
                _transitioning = true;
                _lastCompare = _comparer;
                _sizeChanged = false;

                // Rounds half away from zero to whole units, e.g. 10.5 becomes 11 and -10.5
                // becomes -11.
                Position = new Vector2((float)Math.Round(_comparer.X, MidpointRounding.AwayFromZero), (float)Math.Round(_comparer.Y, MidpointRounding.AwayFromZero));
				
                _cameraMatrix =
                    Matrix.Identity *
                    Matrix.CreateTranslation(new Vector3(-_position, 0)) *
                    _zoomMatrix*
                    _rotationMatrix *
                    _translationMatrix;

                // The viewport is the world-space rectangle centered on Position with the zoomed
                // size; it ignores rotation.
                _viewPort.X = (int)(Position.X - HalfCameraSizeX);
                _viewPort.Y = (int)(Position.Y - HalfCameraSizeY);
                _viewPort.Width = (int)_curSize.X;
                _viewPort.Height = (int)_curSize.Y;

                _zoomChanged = false;

            }
        }

        /// <summary>
        /// Puts the viewport at the world origin with the current visible size; the next Update
        /// that moves the camera replaces it.
        /// </summary>
        public void ResetVeiwPort()
        {
            _viewPort.X = 0;
            _viewPort.Y = 0;
            _viewPort.Width = (int)_curSize.X;
            _viewPort.Height = (int)_curSize.Y;
        }

        /// <summary>
        /// Each Move method shifts the target by MoveSpeed on one axis, clamped. Update only eases
        /// toward it while no effect runs and tracking is off or no tracking object is set, because
        /// tracking overwrites _targetPosition.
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

        public void SmoothSet(Vector2 pos)
        {
            _targetPosition = Vector2.Clamp(pos, Min, Max);
        }

        /// <summary>
        /// Snaps target, position and _comparer together so no easing happens. The matrix is
        /// rebuilt on the next Update only if _comparer differs from the last applied value.
        /// </summary>
        [ScriptMethod]
        public void SetPosition(Vector2 pos)
        {
            _targetPosition = Vector2.Clamp(pos, Min, Max);
            _position = _targetPosition;
            _comparer = _targetPosition;
            immediateSet = true;
        }

        /// <summary>
        /// Uses the matrix from the last rebuilding Update, so position changes made since then are
        /// not reflected.
        /// </summary>
        public Vector2 WorldToScreen(Vector2 position)
        {
            return Vector2.Transform(position, CameraMatrix);
        }

        /// <summary>
        /// Applies only the zoom scale, with no translation or rotation, e.g. (10,5) at zoom 2
        /// gives (20,10).
        /// </summary>
        public Vector2 PositionToZoom(Vector2 position)
        {
            return Vector2.Transform(position, _zoomMatrix);
        }

        public Vector2 ScreenToWorld(Vector2 position)
        {
            return Vector2.Transform(
                    position,
                    Matrix.Invert(CameraMatrix)
                );
        }
    }

    /// <summary>
    /// Float rectangle with its top-left corner at X,Y; Right and Bottom are derived from the size.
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

        public float Right { get { return Width + _x; } }
        public float Bottom { get { return Height + _y; } }
        public float X { get { return _x; } set { _x = value; } }
        public float Y { get { return _y; } set { _y = value; } }

        /// <summary>
        /// Touching edges count as intersecting: for (0,0,10,10) and (10,0,5,5), rect1.Right is 10,
        /// which is not less than 10, so the test returns true.
        /// </summary>
        public static bool RectangleIntersects(RectangleF rect1, RectangleF rect2)
        {
            return
                !(rect1.Y > rect2.Bottom) &&
                !(rect1.Bottom < rect2.Y) &&
                !(rect1.X > rect2.Right) &&
                !(rect1.Right < rect2.X);
        }

        /// <summary>
        /// The casts truncate toward zero, e.g. 1.9 becomes 1 and -1.9 becomes -1.
        /// </summary>
        public Rectangle ToRectangle()
        {
            return new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
        }
    }
}
