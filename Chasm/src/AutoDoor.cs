/*
 * Moves the player between rooms through a ladder door by steering the player, rather than through
 * a continuous screen edge. A four-value state machine in Update drives it. Entered, called
 * directly or from the Monitoring state, starts the SpawnOut phase: it fades the world out and
 * steers the player toward TargetSpawnOutPosition. After FadeTime the room changes, and the
 * callback calls SpawnedTo on the linked door in the new room. That door steers the player toward
 * its TargetSpawnInPosition until the player is close or time runs out, then either watches for a
 * return trip or goes idle.
 */
using System;
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;

namespace Chasm
{
    /// <summary>
    /// Custom door that automatically shifts player to spawn points breaking the screen continuity.
    /// Also hides the Player when the user model is not present on the new background.
    /// </summary>
    [Category("Interactive")]
    public class AutoDoor : GenericDoor
    {
        /// <summary>
        /// Seconds used both as the fade-out length and as the time limit for each steered phase;
        /// Update compares _elapsedMoveTime against it.
        /// </summary>
        private const float FadeTime = 1f;
        /// <summary>
        /// Seconds spent in the current SpawnOut or SpawnedTo phase; reset to zero whenever one of
        /// them starts.
        /// </summary>
        private float _elapsedMoveTime;
        private State CurrentState;
        private enum State
        {
            None,
            /// <summary>
            /// Monitoring is only reached when an arrival finishes while the player still touches
            /// the door, letting the player go straight back.
            /// </summary>
            Monitoring,
            SpawnOut,
            SpawnedTo
        }
        [AllowEdit]
        public Vector2 TargetSpawnOutPosition { get; set; }
        [AllowEdit]
        public Vector2 TargetSpawnInPosition { get; set; }

        /// <summary>
        /// Reads the two positions before the base data, so this field order must stay identical to
        /// Save.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            TargetSpawnOutPosition = reader.ReadVector2();
            TargetSpawnInPosition = reader.ReadVector2();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(TargetSpawnOutPosition);
            writer.Write(TargetSpawnInPosition);
            base.Save(writer);
        }

        public override void Initialize()
        {
            base.Initialize();
            CurrentState = State.None;
        }

        /// <summary>
        /// Starts a transition only from the None state and only when the player stands on a ladder
        /// tile; otherwise nothing changes.
        /// </summary>
        public override void Entered()
        {
            if (CurrentState != State.None)
                return;

            if (GlobalShare.World.GetTileType(GlobalShare.LocalPlayer.Position) == TileType.Ladder)
            {
                GlobalShare.LocalPlayer.Movement = MovementState.Climbing;
                GlobalShare.World.FadeOut(FadeTime);

                _elapsedMoveTime = 0f;
                // Ignores input and locks the movement state for the fade, while
                // MovePlayerToTarget writes the player's Input directly.
                GlobalShare.IgnoreInput = true;
                GlobalShare.LocalPlayer.LockMoveState = true;
                MovePlayerToTarget(TargetSpawnOutPosition);

                CurrentState = State.SpawnOut;
                
                // The base entry behaviour runs only when a transition actually starts.
                base.Entered();
            }
        }

        public override void Exited()
        {
            // Only Monitoring falls back to None when the player leaves; a SpawnOut or SpawnedTo
            // phase already under way keeps running.
            if (CurrentState == State.Monitoring)
                CurrentState = State.None;

            base.Exited();
        }

        /// <summary>
        /// Called on the destination door after the room change; it restarts the phase timer and
        /// keeps input ignored until Update finishes the arrival move.
        /// </summary>
        public override void SpawnedTo()
        {
            GlobalShare.LocalPlayer.IsOnGround = true;
            GlobalShare.LocalPlayer.Movement = MovementState.Climbing;
            _elapsedMoveTime = 0f;
            MovePlayerToTarget(TargetSpawnInPosition);
            GlobalShare.World.FadeInTime = FadeTime;
            CurrentState = State.SpawnedTo;
            GlobalShare.IgnoreInput = true;
        }

        /// <summary>
        /// Builds a fresh input whose stick points one unit per axis toward position, or zero on an
        /// axis that already matches exactly. Example: player at (100, 50) and target (100, 80)
        /// gives stick (0, 1), a downward push.
        /// </summary>
        private void MovePlayerToTarget(Vector2 position)
        {
            PlayerInput playerInput = new PlayerInput();

            if (position.X > GlobalShare.LocalPlayer.PositionF.X)
                playerInput.LeftStick.X = 1;

            if (position.X < GlobalShare.LocalPlayer.PositionF.X)
                playerInput.LeftStick.X = -1;

            if (position.Y > GlobalShare.LocalPlayer.PositionF.Y)
                playerInput.LeftStick.Y = 1;

            if (position.Y < GlobalShare.LocalPlayer.PositionF.Y)
                playerInput.LeftStick.Y = -1;


            GlobalShare.LocalPlayer.Input = playerInput;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            switch (CurrentState)
            {
                case State.None:
                    
                break;

                case State.Monitoring:
                    if(IsTouchingPlayer)
                    {
                        // Start transition if direction key in the right direction is being pressed (stops it triggering at a weird time).
                        if (GlobalShare.LocalPlayer.Input.IsAttemptingMoveDown && TargetSpawnOutPosition.Y > GlobalShare.LocalPlayer.Position.Y)
                        {
                            // State is reset to None first because Entered ignores every other
                            // state; if the player is not on a ladder tile it simply stays None.
                            CurrentState = State.None;
                            Entered();
                        }
                        else if (TargetSpawnOutPosition.Y < GlobalShare.LocalPlayer.Position.Y)
                        {
                            // A jump into a door whose target lies above is turned into climbing
                            // with the stick pushed up.
                            if (GlobalShare.LocalPlayer.Movement == MovementState.Jumping)
                            {
                                GlobalShare.LocalPlayer.ChangeState(MovementState.Climbing);
                                GlobalShare.LocalPlayer.Input.LeftStick.Y = -1;
                            }

                            if (GlobalShare.LocalPlayer.Input.IsAttemptingMoveUp)
                            {
                                CurrentState = State.None;
                                Entered();
                            }
                        }
                    }
                    break;


                case State.SpawnOut:
                    _elapsedMoveTime += elapsedTime;

                    if(_elapsedMoveTime > FadeTime)
                    {
                        GlobalShare.IgnoreInput = false;
                        // The linkage for this door's Id gives the destination; the callback runs
                        // in the new room and calls SpawnedTo only if that door id exists there
                        // and the prop is a GenericDoor.
                        var linkage = GlobalShare.World.CurrentRoom.GetCustomDoor(this.Id);
                        GlobalShare.World.ChangeRoom(linkage, FadeType.Normal, 0f, 0.2f, () =>
                        {
                            if (GlobalShare.World.CurrentRoom.CustomDoors.ContainsKey(linkage.DestinationDoorId))
                            {
                                GenericDoor door = GlobalShare.World.CurrentRoom.GetPropById(linkage.DestinationDoorId) as GenericDoor;
                                if(door != null)
                                    door.SpawnedTo();
                            }
                        });
                        GlobalShare.World.FadeState = FadeState.Faded;
                    }

                break;
                case State.SpawnedTo:
                    _elapsedMoveTime += elapsedTime;
        
                    // Steering is recomputed every frame, so the stick flips sign if the player
                    // passes the target.
                    MovePlayerToTarget(TargetSpawnInPosition);

                    // Player has reached it's destination. (finish this state)
                    if(Extensions.DistanceY(GlobalShare.LocalPlayer.PositionF, TargetSpawnInPosition) < 5f || _elapsedMoveTime > FadeTime)
                    {
                        // The arrival ends when Extensions.DistanceY reports under 5 or the phase
                        // exceeds FadeTime; X is not checked, so a sideways offset does not delay
                        // the finish.
                        GlobalShare.IgnoreInput = false;

                        // If the player is still touching the door, Monitoring lets a return trip
                        // start; otherwise the door idles.
                        if (IsTouchingPlayer)
                            CurrentState = State.Monitoring;
                        else
                            CurrentState = State.None;
                    }

                    break;
                // Every State value is handled above, so this only fires for a value outside the
                // enum.
                default:throw new ArgumentOutOfRangeException();
            }
        }
    }
}
