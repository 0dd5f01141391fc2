/*
 * Unlocks two doors from bell melodies. Each rung value goes into a buffer of the last 15 rings.
 * The buffer is searched for the main gate melody, read from world save variables, and for a fixed
 * melody that reveals a secret door. A match sets that door's save flag, locks input and tweens
 * the camera to the door, where arrival opens or reveals it. The door's DoorFinished event tweens
 * the camera back, and reaching the player restores input and camera tracking.
 */
using System;
using System.Collections.Generic;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class KeepBelltowerRoom : IRoomBehavior, IBinarySaveLoad
    {
        #region Fields

        /// <summary>
        /// Static and rebuilt on each Intialize: keep_bell_rings gives the length, and keep_bell_0,
        /// keep_bell_1 and so on give the notes.
        /// </summary>
        static int[] _mainGateMelody;
        static int[] _backerRoomMelody = { 1, 4, 3, 2, 4, 1, 3, 1, 2, 1, 3, 4, 1, 3, 4 }; 
        /// <summary>
        /// Buffer capacity. It equals the fixed melody's length, so that melody matches only when
        /// it fills the whole buffer.
        /// </summary>
        const int _maxInputs = 15;
        List<int> _inputBuffer;

        /// <summary>
        /// Callbacks handed to camera tweens; Intialize wires them once.
        /// </summary>
        private Action _cameraReachedMainGate;
        private Action _cameraReachedBackerRoom;
        private Action _cameraReachedPlayer;

        private VerticalDoor _mainGate;
        private SecretDoor _backerDoor;
        private SoundProp soundProp;
        #endregion
        
        #region IRoomBehavior Members
        
        public void Intialize(RoomInstance instance)
        {
            _inputBuffer = new List<int>();

            int numRingAmount = GlobalShare.WorldSaveState.GetVarible("keep_bell_rings");

            _mainGateMelody = new int[numRingAmount];
            for (int i = 0; i < numRingAmount; i++)
            {
                _mainGateMelody[i] = GlobalShare.WorldSaveState.GetVarible("keep_bell_" + i);
            }

            this._mainGate = instance.GetFirstProp<VerticalDoor>();
            this._mainGate.DoorFinished += ReturnToPlayer;

            this._backerDoor = instance.GetFirstProp<SecretDoor>();
            this._backerDoor.DoorFinished += ReturnToPlayer;

            this.soundProp = instance.GetFirstProp<SoundProp>();

            this._cameraReachedMainGate += CameraReachedMainGate;
            this._cameraReachedBackerRoom += CameraReachedBackerRoom;
            this._cameraReachedPlayer += CameraReachedPlayer;
        }
        private void CameraReachedMainGate()
        {
            this._mainGate.Open();
            GlobalShare.Camera.CameraShake(3, 40, 1);
            this.soundProp.Play();

        }

        private void CameraReachedBackerRoom()
        {
            this._backerDoor.Reveal();
        }

        /// <summary>
        /// Shared by both doors' DoorFinished events; it also stops the sound prop that the main
        /// gate started.
        /// </summary>
        private void ReturnToPlayer()
        {
            GlobalShare.Camera.TweenToPosition(GlobalShare.LocalPlayer.Position, 2, this._cameraReachedPlayer);
            this.soundProp.Stop();
        }

        private void CameraReachedPlayer()
        {
            GlobalShare.IgnoreInput = false;
            GlobalShare.Camera.UseTracking = true;
        }

        /// <summary>
        /// Keeps at most 15 values by dropping the oldest before adding. Each door is checked only
        /// while its save flag is unset. A main gate match clears the buffer, so the second check
        /// in the same call sees fewer than 15 values and fails.
        /// </summary>
        public void BellRung(int value)
        {
            if (this._inputBuffer.Count == _maxInputs)
                this._inputBuffer.RemoveAt(0);

            this._inputBuffer.Add(value);

            if (!GlobalShare.WorldSaveState.GetBoolValue("keep_maingate"))
            {
                bool openDoor = this.FindMatch(_mainGateMelody);
                if (openDoor)
                {
                    this._inputBuffer.Clear();
                    GlobalShare.WorldSaveState.SetVarible("keep_maingate", true);
                    GlobalShare.IgnoreInput = true;
                    GlobalShare.Camera.TweenToPosition(new Vector2(186, 930), 3, this._cameraReachedMainGate);
                }
            }

            if (!GlobalShare.WorldSaveState.GetBoolValue("keep_backersroom"))
            {
                bool revealDoor = this.FindMatch(_backerRoomMelody);
                if (revealDoor)
                {
                    this._inputBuffer.Clear();
                    GlobalShare.WorldSaveState.SetVarible("keep_backersroom", true);
                    GlobalShare.IgnoreInput = true;
                    GlobalShare.Camera.TweenToPosition(new Vector2(190, 415), 3, this._cameraReachedBackerRoom);
                }
            }
        }

        /// <summary>
        /// Looks for the pattern as a contiguous run anywhere in the buffer. Example: with buffer
        /// 2,1,4,3 and pattern 1,4,3, start 0 fails on 2 versus 1 and start 1 matches.
        /// </summary>
        private bool FindMatch(int[] pattern)
        {
            if (this._inputBuffer.Count < pattern.Length)
                return false;

            for (int startIndex = 0; startIndex < this._inputBuffer.Count; startIndex++)
            {
                if (startIndex + pattern.Length > this._inputBuffer.Count)
                    return false; // pattern cannot fit

                bool isMatch = true;
                for (int patternIndex = 0; patternIndex < pattern.Length; patternIndex++)
                {
                    if (this._inputBuffer[startIndex + patternIndex] != pattern[patternIndex])
                    {
                        isMatch = false;
                        break;
                    }
                }

                if (isMatch)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the buffer on every entry, so rings from an earlier visit never count toward a
        /// melody.
        /// </summary>
        public void Activate()
        {
            this._inputBuffer.Clear();
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        public void Load(System.IO.BinaryReader reader)
        {
        }

        #endregion

        #region IRoomBehavior Members

        public int Id {get;set;}

        public void PreLoad(RoomInstance instance)
        {
        }

        public void Deactivate()
        {
        }

        public void Update(float elapsed)
        {
        }

        public void Draw(SpriteBatch spriteBatch)
        {
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {
        }

        public void DrawUI(SpriteBatch spriteBatch)
        {
        }

        public bool SpawnEnemies { get { return false; } }

        #endregion
    }
}
