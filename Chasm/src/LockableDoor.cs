using System.Collections.Generic;
using System.IO;
using System.Linq;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    /// <summary>
    /// A locked door that you can't access without items or triggering an event somewhere.
    /// Triggering methods for locking/unlocking door built in.
    /// </summary>
    [Category("Interactive")]
    public class LockableDoor : GenericDoor
    {
        public override bool CanActivate { get { return base.CanActivate; } }
        
        /// <summary>
        /// The door counts as barred when there are no item or state requirements. A locked barred
        /// door can then only be opened by script or by arriving through it.
        /// </summary>
        public bool IsBarred { get { return (RequiredItemsToUnlock == null || RequiredItemsToUnlock.Count == 0) && (RequiredStatesToUnlock == null || RequiredStatesToUnlock.Count == 0); } }

        /// <summary>
        /// Whether the door starts in a locked state 
        /// </summary>
        [AllowEdit]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Message to display on the HUD if the player tries to open a locked door. Nothing will be displayed if this is blank.
        /// </summary>
        [AllowEdit]
        public string MessageKeyWhenLocked { get; set; }
        /// <summary>
        /// These items will be removed from the players inventory after opening this door.
        /// </summary>
        [AllowEdit]
        public List<string> RequiredItemsToUnlock { get; set; }
        /// <summary>
        /// These states must have been previously aquired for the player to be able to open this door.
        /// </summary>
        [AllowEdit]
        public List<string> RequiredStatesToUnlock { get; set; }

        /// <summary>
        /// The state of the door will be permanently saved to the world save state. Unlocking this door will then be permanent.
        /// </summary>
        [AllowEdit]
        public bool SaveLockState { get; set; }
        private string _saveKey;


        public LockableDoor()
        {
            RequiredItemsToUnlock = new List<string>();
            RequiredStatesToUnlock = new List<string>();
        }

        internal override void GenericDoor_OnActivate()
        {
            if(IsLocked)
            {
                // Are we barred?
                if (IsBarred)
                {
                    Locked();
                    return;
                }

                // Do we meet the requirements to unlock?
                foreach (string item in RequiredItemsToUnlock)
                {
                    // We don't have the items to unlock the door
                    if (!GlobalShare.LocalPlayer.IsItemOwned(item))
                    {
                        Locked();
                        return;
                    }
                }

                // Check required states.
                foreach (string state in RequiredStatesToUnlock)
                {
                    // A required state is not satisfied so it should show a message and remain locked.
                    if (!GlobalShare.WorldSaveState.GetBoolValue(state))
                    {
                        Locked();
                        return;
                    }
                }

                SoundHelper.Play(SoundNames.DOOR_UNLOCK, 0.7f, 0.2f);
                
                // Remove any items that need removing.
                foreach (string item in RequiredItemsToUnlock)
                {
                    // Removes one of each listed key. A key listed twice is removed twice, but the
                    // ownership check above passes with a single copy.
                    GlobalShare.LocalPlayer.RemoveItem(item, 1);
                }

                // Then unlock.
                Unlock();
            }

            // The base activation runs after the lock checks pass or when the door was unlocked;
            // the returns above skip it.
            base.GenericDoor_OnActivate();
        }

        public override void Load(BinaryReader reader)
        {
            // The read order must mirror Save: IsLocked, item count and items, state count and
            // states, message key, SaveLockState, then the base data. A null list is written as
            // count 0 and reads back empty.
            IsLocked = reader.ReadBoolean();
            int count = reader.ReadInt32();
            RequiredItemsToUnlock = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string itemKey = reader.ReadString();
                RequiredItemsToUnlock.Add(itemKey);
            }

            count = reader.ReadInt32();
            RequiredStatesToUnlock = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string itemKey = reader.ReadString();
                RequiredStatesToUnlock.Add(itemKey);
            }

            MessageKeyWhenLocked = reader.ReadString();
            SaveLockState = reader.ReadBoolean();

            base.Load(reader);
        }

        public override void Loaded()
        {
            base.Loaded();

            // With SaveLockState the world save overrides the editor IsLocked value. An absent key
            // leaves the door locked.
            if (SaveLockState)
            {
                if(GlobalShare.WorldSaveState.GetBoolValue(_saveKey))
                    IsLocked = false;
                else
                    IsLocked = true;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // _saveKey is only set when SaveLockState is on. Unlock and Loaded only use it under
            // the same flag.
            if (SaveLockState)
                _saveKey = string.Format("DoorOpen_{0}_{1}", ParentInstanceId, Id);
        }


        public override void Save(BinaryWriter writer)
        {
            writer.Write(IsLocked);
            
            if (RequiredItemsToUnlock != null)
            {
                writer.Write(RequiredItemsToUnlock.Count);
                foreach (string item in RequiredItemsToUnlock)
                {
                    writer.Write(item);
                }
            }
            else
            {
                writer.Write(0);
            }

            if (RequiredStatesToUnlock != null)
            {
                writer.Write(RequiredStatesToUnlock.Count);
                foreach (string item in RequiredStatesToUnlock)
                {
                    writer.Write(item);
                }
            }
            else
            {
                writer.Write(0);
            }

            // NullCheck keeps the writer from being handed a null message key.
            writer.Write(MessageKeyWhenLocked.NullCheck());
            writer.Write(SaveLockState);
            base.Save(writer);
        }

        public override void SpawnedTo()
        {
            base.SpawnedTo();

            // Arriving through this door unlocks it
            Unlock();
        }

        [ScriptMethod]
        public void Lock()
        {
            IsLocked = true;
        }

        [ScriptMethod]
        public void Unlock()
        {
            UnlockThisSide();

            // ... but we always need to unlock the door on the other side.
            var customDoor = GlobalShare.World.CurrentRoom.GetCustomDoor(Id);
            if (GlobalShare.World.OverWorldManager.RoomInstances.ContainsKey(customDoor.DestinationRoomId))
            {
                RoomInstance room = GlobalShare.World.OverWorldManager.RoomInstances[customDoor.DestinationRoomId];
                if (room.CustomDoors.ContainsKey(customDoor.DestinationDoorId))
                {
                    LockableDoor door = room.GetPropById(customDoor.DestinationDoorId) as LockableDoor;
                    if(door != null)
                        door.UnlockThisSide();
                }
            }
        }

        private void UnlockThisSide()
        {
            IsLocked = false;

            // Save to world state if we are supposed to,
            if (SaveLockState)
            {
                GlobalShare.WorldSaveState.SetVarible(_saveKey, true);
            }
        }

        private void Locked()
        {
            // An empty key still passes this check, so only null suppresses the message.
            if (MessageKeyWhenLocked != null)
                GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString(MessageKeyWhenLocked), false, Microsoft.Xna.Framework.Color.White);

            SoundHelper.Play(SoundNames.DOOR_LOCKED, 0.3f, -1f);
        }

        public override void Draw(SpriteBatch sb)
        {
            if (!IsLocked)
            {
                if(DrawFrame)
                {
                    // Visualise collision boundaries outside of Debug
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Y, 1, Bounds.Height), Microsoft.Xna.Framework.Color.Fuchsia);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, 1), Microsoft.Xna.Framework.Color.Fuchsia);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.Right - 1, Bounds.Y, 1, Bounds.Height), Microsoft.Xna.Framework.Color.Fuchsia);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Bottom - 1, Bounds.Width, 1), Microsoft.Xna.Framework.Color.Fuchsia);
                }

                // An unlocked door with no animation draws nothing; a locked one always calls the
                // base Draw.
                if(AnimationKey.IsNullOrEmpty())
                    return;
            }

            base.Draw(sb);
        }
    }
}
