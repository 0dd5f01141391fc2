/*
 * A prop that moves by an editor-set offset (DistanceX, DistanceY) between a closed and an open
 * position. It can be tweened over Duration seconds, snapped by script, or nudged each frame by a
 * floor switch. Open and Close only arm the animation state (start, end, elapsed time and the
 * opening/closing flags); Update advances the tween and flips IsOpen when it finishes, then raises
 * DoorFinished. Loaded resolves the control switch from the current room and, when IntialState
 * names a world save value, moves the door to match that saved state. SetOpen and SetClosed skip
 * the animation and jump straight to the final position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;
using Chasm.Graphics;
using System.IO;
using System.Linq;


namespace Chasm.Gameplay
{
    /// <summary>
    /// 
    /// A 'door' that opens up and down
    /// 
    /// </summary>
    public class VerticalDoor : GenericProp
    {
        #region AllowEdit Members

        /// <summary>
        /// Name of a world save-state value; Loaded treats a value above 0 as open and anything
        /// else as closed.
        /// </summary>
        [AllowEdit(ParameterType.DialogTag)]
        public string IntialState { get; set; }

        /// <summary>
        /// Offset from the closed to the open position; Open and Close use it as the tween's travel
        /// and SetOpen/SetClosed add or subtract it directly.
        /// </summary>
        [AllowEdit]
        public int DistanceX { get; set; }

        [AllowEdit]
        public int DistanceY { get; set; }

        /// <summary>
        /// Length of the Open/Close tween in seconds, compared against the accumulated
        /// _elapsedTime.
        /// </summary>
        [AllowEdit(2)]
        public float Duration { get; set; }

        /// <summary>
        /// True once the door has finished opening. It stays false during an opening tween and only
        /// flips when Update completes the tween or a Set method snaps the door.
        /// </summary>
        [AllowEdit(false)]
        public bool IsOpen { get; set; }

        [AllowEdit(false)]
        public bool Shake { get; set; }

        /// <summary>
        /// Prevent the user from moving while the doors are open/closing?
        /// </summary>
        [AllowEdit(false)]
        public bool IgnorePlayerInput { get; set; }

        [AllowEdit(ParameterType.SoundEffect)]
        public string SoundOpen { get; set; }

        [AllowEdit(ParameterType.SoundEffect)]
        public string SoundClose { get; set; }

        [AllowEdit(true)]
        public override bool IsCollidable { get; set; }

        [AllowEdit]
        public string ControlSwitchId { get; set; }

        [AllowEdit]
        public bool DisableTween { get; set; }

        #endregion
        #region Saving Members

        /// <summary>
        /// Field order here must match Load exactly; subclasses write their own fields before
        /// calling this method.
        /// </summary>
        public override void Save(System.IO.BinaryWriter writer)
        {
            // The string fields go through NullCheck before they are written.
            writer.Write(IntialState.NullCheck());
            writer.Write(DistanceX);
            writer.Write(DistanceY);
            writer.Write(Duration);
            writer.Write(IsOpen);
            writer.Write(Shake);
            writer.Write(IgnorePlayerInput);
            writer.Write(SoundOpen.NullCheck());
            writer.Write(SoundClose.NullCheck());
            writer.Write(ControlSwitchId.NullCheck());
            writer.Write(DisableTween);

            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            IntialState = reader.ReadString();
            DistanceX = reader.ReadInt32();
            DistanceY = reader.ReadInt32();
            Duration = reader.ReadSingle();
            IsOpen = reader.ReadBoolean();
            Shake = reader.ReadBoolean();
            IgnorePlayerInput = reader.ReadBoolean();
            SoundOpen = reader.ReadString();
            SoundClose = reader.ReadString();
            ControlSwitchId = reader.ReadString();
            DisableTween = reader.ReadBoolean();
            base.Load(reader);
        }

        #endregion

        [AllowEdit]
        public override bool IsOneWay { get; set; }

        public bool CameraFocus { get; set; }

        /// <summary>
        /// _original is the position when the current animation began and is used by
        /// SetOpen/SetClosed to snap from. In Loaded, _startPosition and _endPosition are absolute
        /// switch-travel bounds; Open and Close reuse them as tween start and offset.
        /// </summary>
        private bool _IsOpening, _IsClosing;
        private Vector2 _startPosition, _original, _endPosition;
        private float _elapsedTime;
        [NonSerialized()] private Floorswitch controlSwitch;
        /// <summary>
        /// Invoked once each time an Open or Close tween completes.
        /// </summary>
        public Action DoorFinished;

        public override void Loaded()
        {
            base.Loaded();

            // grab the switch that controls the opening
            if (!String.IsNullOrEmpty(ControlSwitchId))
            {
                // Any failure parsing the id, finding the prop or casting it is swallowed; a null
                // controlSwitch makes Update skip switch-driven movement.
                try
                {
                    controlSwitch = (Floorswitch)GlobalShare.World.CurrentRoom.GetPropById(int.Parse(ControlSwitchId));
                }
                catch { }
                // These bounds are taken before the saved-state shift below, so they come from the
                // position as loaded.
                _startPosition = Position;
                _endPosition = Position + new Vector2(DistanceX, DistanceY);
            }

            // open, close as necessary
            if (!String.IsNullOrEmpty(IntialState))
            {
                bool nextState = IsOpen;

                // wave a magic wand at the state
                if (!String.IsNullOrEmpty(IntialState))
                {
                    // For example, with IsOpen false, a saved value of 1, Y = 100 and DistanceY =
                    // −46, the door moves to Y = 54 and becomes open.
                    int state = GlobalShare.WorldSaveState.GetValue(IntialState);
                    if (state > 0)
                        nextState = true;
                    else
                        nextState = false;
                }

                // if it's different from it's direction, flip it
                if (IsOpen != nextState)
                {
                    if (nextState)
                        Position = new Vector2(Position.X + DistanceX, Position.Y + DistanceY);
                    else
                        Position = new Vector2(Position.X - DistanceX, Position.Y - DistanceY);
                    IsOpen = nextState;
                }
            }
        }

        #region ScriptMethods

        [ScriptMethod]
        public void SetOpen()
        {
            if (IsOpen)
                return;

            // If no ControlSwitchId is set, the door snaps to the offset from where the current
            // opening began, or from its current position if none is running. Halfway up from Y =
            // 100 with DistanceY = −46, it lands at Y = 54, not 31.
            if (String.IsNullOrEmpty(ControlSwitchId))
                Position = (_IsOpening ? _original : Position) + new Vector2(DistanceX, DistanceY);
            // Gives input back if it was blocked for an opening that this call cuts short.
            if (IgnorePlayerInput && _IsOpening) GlobalShare.LocalPlayer.IgnoreUserInput(false);
            IsOpen = true;
            _IsOpening = false;
        }

        [ScriptMethod]
        public void SetClosed()
        {
            if (!IsOpen)
                return;

            if (IgnorePlayerInput && (_IsOpening || _IsClosing)) GlobalShare.LocalPlayer.IgnoreUserInput(false);
            // Snaps back by the offset, measured from where a running close began.
            Position = (_IsClosing ? _original : Position) - new Vector2(DistanceX, DistanceY);
            IsOpen = false;
            _IsOpening = false;
            _IsClosing = false;
        }

        [ScriptMethod]
        public void Open()
        {
            //check to see if the gate is open
            if (IsOpen || _IsOpening)
                return;

            //prepare the animation for the gate
            _original = Position;
            _startPosition = Position;
            // Holds the offset, not an absolute point; Update passes it as the third argument of
            // the ease functions alongside _startPosition.
            _endPosition = new Vector2(DistanceX, DistanceY);
            _IsOpening = true;
            _elapsedTime = 0;

            // Input stays blocked until Update finishes the tween, or until SetOpen/SetClosed
            // releases it.
            if (IgnorePlayerInput) GlobalShare.LocalPlayer.IgnoreUserInput(true);

            // opening up
            if (DistanceY != 0)
            {
                // Dust is placed on the edge opposite the direction of travel: the bottom corners
                // when moving up, the top when moving down, and the right or left edge for
                // horizontal moves.
                if (DistanceY < 0)
                {
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Right, Bounds.Bottom));
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Left, Bounds.Bottom));
                }
                else
                {
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Right, Bounds.Top));
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Left, Bounds.Top));

                }
            }

            //moving left/right
            if (DistanceX != 0)
            {
                if (DistanceX < 0)
                {
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Right, Bounds.Top));
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Right, Bounds.Bottom));
                }
                else
                {
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Left, Bounds.Top));
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Bounds.Left, Bounds.Bottom));
                }
            }

            if (!string.IsNullOrEmpty(SoundOpen))
                SoundHelper.PlayPositional(SoundOpen, Position, 0.5f, 0f, 400f);
        }

        [ScriptMethod]
        public void Close()
        {
            //check to see if the gate is open
            if ((!IsOpen) || _IsClosing)
                return;

            if (IgnorePlayerInput) GlobalShare.LocalPlayer.IgnoreUserInput(true);


            _IsClosing = true;

            //check to see if the gate is closing, and start closing from there
            if (_IsOpening)
            {
                _original = Position;
                _startPosition = _endPosition;
                _endPosition = new Vector2(-DistanceX, -DistanceY);
            }
            else //prepare the close animation
            {
                _original = Position;
                _startPosition = Position;
                _endPosition = new Vector2(-DistanceX, -DistanceY);
                _elapsedTime = 0;
            }

            if (!string.IsNullOrEmpty(SoundClose))
                SoundHelper.PlayPositional(SoundClose, Position, 0.5f, 0f, 400f);

        }

        #endregion

        public override void Update(float elapsedTime)
        {
            // if we're supposed to be 'closed', but the switch is told us otherwise
            if (!IsOpen && controlSwitch != null)
            {
                // Switch pressed: Y drops by 1 per Update until it reaches _endPosition.Y.
                // Released: Y rises by 2 per Update back toward _startPosition.Y. For example,
                // with 48 pixels of travel, that is 48 calls down and 24 back. This only runs
                // while IsOpen is false.
                if(controlSwitch.IsPressed)
                {
                    // close the door when the switch is pressed
                    if( Position.Y > _endPosition.Y)
                    {
                        Position = new Vector2(Position.X, Position.Y - 1);
                    }
                }
                else //open it when it isn't pressed
                {
                    if (Position.Y < _startPosition.Y)
                    {
                        Position = new Vector2(Position.X, Position.Y + 2);
                    }
                }
            }

            if (_IsOpening || _IsClosing)
            {
                float x, y = 0;
                // DisableTween picks a constant-speed ease; otherwise quadratic ease-in-out is
                // used.
                if (DisableTween)
                {
                    x = welsalor.common.Tween.Linear.EaseNone(_elapsedTime, _startPosition.X, _endPosition.X, Duration);
                    y = welsalor.common.Tween.Linear.EaseNone(_elapsedTime, _startPosition.Y, _endPosition.Y, Duration);
                }
                else
                {
                    x = welsalor.common.Tween.Quadratic.EaseInOut(_elapsedTime, _startPosition.X, _endPosition.X, Duration);
                    y = welsalor.common.Tween.Quadratic.EaseInOut(_elapsedTime, _startPosition.Y, _endPosition.Y, Duration);
                }

                // Position is computed from the elapsed time before this frame's time is added.
                Position = new Vector2(x, y);

                //update the elapsed time
                _elapsedTime += elapsedTime;

                //if the animation is complete, stop
                if (_elapsedTime >= Duration)
                {
                    //run the animation the completed state
                    IsOpen = !IsOpen;
                    _IsOpening = false;
                    _IsClosing = false;
                    Position = new Vector2(x, y);

                    // tell everybody we're done
                    if (DoorFinished != null)
                    {
                        DoorFinished();
                    }

                    // Releases the input block set in Open or Close.
                    if (IgnorePlayerInput) GlobalShare.LocalPlayer.IgnoreUserInput(false);
                }
            }

        }

    }
}
