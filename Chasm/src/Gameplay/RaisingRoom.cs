/*
 * Runs a scripted lift sequence in a room. Intialize gathers the room's raising floor, its
 * vertical doors and its first trigger, and hooks their events. Entering the trigger blocks input,
 * closes the doors and fades out the music. Update then walks the player to PlayerPosition, shakes
 * the camera for shakeTime seconds and starts the floor. When the floor raises Deactivated, the
 * doors open and a per-room save flag is set. On later visits Activate reads that flag to restore
 * the finished state: the trigger is disabled, the floor is set completed, two props become solid
 * and the raising platforms are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using Chasm.Scripting;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Chasm.Gameplay
{
    public class RaisingRoom : IRoomBehavior, IBinarySaveLoad
    {
        /// <summary>
        /// The same value sets both the camera shake length and the wait before the floor starts,
        /// so changing it changes both.
        /// </summary>
        private const float shakeTime = 1.3f;

        private List<VerticalDoor> Doors;
        private bool IsActive;
        /// <summary>
        /// This is the save-state variable name built in Intialize, for example room id 12 gives
        /// "12_raisingRoom".
        /// </summary>
        private string key;

        private Trigger trigger;
        private RaisingFloor floor;
        private bool playerInPos;
        /// <summary>
        /// Counts down from shakeTime once the player has reached PlayerPosition.
        /// </summary>
        private float waitTimeout;
        [AllowEdit]
        public Vector2 PlayerPosition { get; set; }

        #region SAVE/LOAD
        
        public void Save(BinaryWriter writer)
        {
            // Only PlayerPosition is persisted. IsActive, playerInPos and the timer are runtime
            // state that Activate and TriggerOnActivate reset.
            writer.Write(PlayerPosition);
        }

        public void Load(BinaryReader reader)
        {
            PlayerPosition = reader.ReadVector2();
        }

        #endregion
        public int Id { get; set; }

        public void PreLoad(RoomInstance instance)
        {
        }

        public void Intialize(RoomInstance instance)
        {
            key = instance.Id + "_raisingRoom";
            Doors = new List<VerticalDoor>();

            foreach (var prop in instance.GenericProps)
            {
                // If the room holds more than one RaisingFloor, the last one in GenericProps is
                // kept. Every VerticalDoor is collected.
                if (prop is RaisingFloor)
                    floor = prop as RaisingFloor;
                else if (prop is VerticalDoor)
                    Doors.Add(prop as VerticalDoor);
            }

            // The room needs at least one trigger and a RaisingFloor prop, because both are
            // dereferenced immediately when the event handlers are attached.
            trigger = instance.Triggers.FirstOrDefault();
            trigger.OnEnter += TriggerOnActivate;
            floor.Deactivated += FloorOnDeactivated;
            floor.ReachedTop += FloorReachedTop;
        }

        private void FloorOnDeactivated()
        {
            foreach (var vDoor in Doors)
                vDoor.Open();

            // Recording completion here lets Activate skip the sequence on later visits.
            GlobalShare.WorldSaveState.SetVarible(key, true);
        }

        /// <summary>
        /// queue music on reaching the top of the screen (progress!)
        /// </summary>
        private void FloorReachedTop()
        {
            GlobalShare.MusicPlayer.QueueSong("mines", 1f);
        }

        public void Activate()
        {
            // Clears any sequence that was half run when the room was left.
            IsActive = false;

            var complete = GlobalShare.WorldSaveState.GetBoolValue(key);
            // A completed room keeps its trigger off, so the sequence can't replay.
            trigger.TriggerEnabled = !complete;

            if (complete)
                floor.SetCompleted();

            for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
            {
                var prop = GlobalShare.World.CurrentRoom.GenericProps[i];
                // The two props with these ids collide only after completion. The Contains check
                // stops them being added to Collidables twice across repeated activations. Every
                // other RaisingRoomPlatform exists only before completion.
                if (prop.Id == 103745 || prop.Id == 103746)
                {
                    prop.IsCollidable = complete;
                    if (complete && !GlobalShare.World.CurrentRoom.Collidables.Contains(prop))
                        GlobalShare.World.CurrentRoom.Collidables.Add(prop);
                }
                else
                {
                    var platform = prop as RaisingRoomPlatform;
                    if (platform != null)
                        platform.IsAlive = !complete;
                }
            }
        }

        public void Deactivate()
        {
            // Leaving the room puts every door in the open state through SetOpen, not Open, which
            // is what completion uses.
            foreach (var vDoor in Doors)
                vDoor.SetOpen();
        }

        public void Update(float elapsed)
        {
            if (!IsActive)
                return;

            if (!playerInPos)
            {
                // MoveToPosition is polled once per frame until it returns true. The first true
                // starts the shake, the rumble sound and closes the doors again.
                if (GlobalShare.LocalPlayer.MoveToPosition(PlayerPosition))
                {
                    playerInPos = true;
                    waitTimeout = shakeTime;

                    GlobalShare.Camera.CameraShake(shakeTime, 80f, 1);
                    SoundHelper.Play(SoundNames.CATAKILLER_RUMBLE_TELL, 0.8f, 0.2f);
                    foreach (var door in Doors)
                        door.Close();
                }
            }
            else
            {
                // With frames of 0.016 seconds, the 1.3 second wait ends after about 82 frames.
                // Then the music starts, input is restored and the floor is activated. IsActive is
                // cleared, so Update does nothing after that.
                waitTimeout -= elapsed;
                if (waitTimeout <= 0f)
                {
                    GlobalShare.MusicPlayer.PlaySong("intense");
                    GlobalShare.IgnoreInput = false;
                    floor.Activate();
                    IsActive = false;
                }
            }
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

        public bool SpawnEnemies
        {
            get { return true; }
        }

        private void TriggerOnActivate()
        {
            IsActive = true;
            playerInPos = false;
            // Disabling the trigger keeps a second entry from restarting the sequence while it
            // runs.
            trigger.TriggerEnabled = false;
            waitTimeout = 0f;

            // Input stays blocked until the wait in Update runs out.
            GlobalShare.IgnoreInput = true;
            foreach (var door in Doors)
                door.Close();

            GlobalShare.MusicPlayer.FadeOut(1f);
        }
    }
}
