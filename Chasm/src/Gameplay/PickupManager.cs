using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Chasm.Gameplay
{
    /// <summary>
    /// A fixed pool of pickups addressed by index; each index is either queued as available or
    /// listed as active, never both.
    /// </summary>
    [ScriptEntity(true)]
    public class PickupManager
    {
        /// <summary>
        /// The max pickup capacity.
        /// </summary>
        private const int MaxPickups = 20;

        /// <summary>
        /// Pickups.
        /// </summary>
        private List<Pickup> pickups;

        /// <summary>
        /// The pickup indices general active.
        /// </summary>
        private List<int> pickupIndicesGeneralActive;

        /// <summary>
        /// The pickup indices available.
        /// </summary>
        private Queue<int> pickupIndicesAvailable;

        /// <summary>
        /// Initializes a new instance of the <see cref="PickupManager" /> class.
        /// </summary>
        public PickupManager()
        {
            pickups = new List<Pickup>(MaxPickups);

            for (int i = 0; i < MaxPickups; ++i)
            {
                pickups.Add(new Pickup());
            }

            pickupIndicesGeneralActive = new List<int>(MaxPickups);
            pickupIndicesAvailable = new Queue<int>(MaxPickups);

            for (int i = 0; i < MaxPickups; ++i)
            {
                pickupIndicesAvailable.Enqueue(i);
            }
        }

        /// <summary>
        /// Gets the next index.
        /// </summary>
        private int GetNextPickupIndex()
        {
            // When the pool is exhausted a new Pickup is appended and its index taken; it joins
            // the pool permanently once released.
            int index = 0;

            if (pickupIndicesAvailable.Count == 0)
            {
                this.pickups.Add(new Pickup());
                index = pickups.Count - 1;
            }
            else
            {
                index = pickupIndicesAvailable.Dequeue();
            }
            
            pickupIndicesGeneralActive.Add(index);

            return index;
        }

        /// <summary>
        /// Checks the pickup manager to see if an item exists within the manager.
        /// </summary>
        public bool Contains(Item item)
        {
            // Compares references, so only this exact Item instance matches, not another copy with
            // the same ID.
            for (int i = 0; i < pickupIndicesGeneralActive.Count; i++)
            {
                if (this.pickups[pickupIndicesGeneralActive[i]].item == item)
                {
                    return true;
                }
            }

            return false;
        }

        [ScriptMethod]
        public void Drop(string item, Vector2 position, Vector2 velocity, string saveStateKey = "")
        {
            // The index is taken before initializing, so if initialization throws the slot stays
            // listed as active.
            Item itm = Database.GetItem(item, true);
            var index = GetNextPickupIndex();
            pickups[index].Initialize(itm, position, velocity, false, saveStateKey);
        }

        /// <summary>
        /// Drops the specified item.
        /// </summary>
        public Pickup Drop(Item item, Vector2 position, Vector2 velocity)
        {
            int pickupIndex = GetNextPickupIndex();
            pickups[pickupIndex].Initialize(item, position, velocity, false);
            return pickups[pickupIndex];
        }

        /// <summary>
        /// Drops the specified pickup of a pickuptype for an item.
        /// Item is set to null unless pickup type is "Item"
        /// </summary>
        public void Drop(PickupType tp, Item item, Vector2 position, Vector2 velocity,
             bool droppedByPlayer, string saveStateKey)
        {
            var index = GetNextPickupIndex();
            pickups[index].Initialize(tp, item, position, velocity, droppedByPlayer, saveStateKey);
        }

        /// <summary>
        /// Drops the specified pickup of a pickuptype for an item.
        /// Item is set to null unless pickup type is "Item"
        /// </summary>
        public Pickup Drop(PickupType tp, Animation2D animation, Vector2 position, Vector2 velocity, string saveStateKey)
        {
            var index = GetNextPickupIndex();
            pickups[index].Initialize(tp, animation, position, velocity, saveStateKey);
            return pickups[index];
        }

        /// <summary>
        /// Drops the specified pickup of a pick up type.
        /// Item is set to the original item from the index provided
        /// </summary>
        public void UpdateDrop(int index, Vector2 position, Vector2 velocity, bool droppedByPlayer)
        {
            // Reuses the slot's current item; if it was already picked up the item is null and
            // Initialize would fail on it.
            pickups[index].Initialize(pickups[index].item, position, velocity, droppedByPlayer);
        }

        /// <summary>
        /// Drops the specified pickup of a pickuptype.
        /// Item is set to null.
        /// </summary>
        public Pickup Drop(PickupType type, Vector2 position, Vector2 velocity, int value = 0)
        {
            int pickupIndex = GetNextPickupIndex();
            pickups[pickupIndex].Initialize(type, position, velocity);

            pickups[pickupIndex].Value = value;

            return pickups[pickupIndex];
        }

        public void EnumerateActives(Func<Pickup, bool> pick)
        {
            // Walks newest-first; returning false from the callback stops the walk.
            for (int i = pickupIndicesGeneralActive.Count - 1; i > -1; i--)
            {
                Pickup pk = pickups[pickupIndicesGeneralActive[i]];
                if (!pick(pk))
                {
                    return; // Outer break
                }
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Iterates backwards so RemoveAt does not skip the next active index.
            for (int i = pickupIndicesGeneralActive.Count - 1; i > -1; i--)
            {
                Pickup pk = pickups[pickupIndicesGeneralActive[i]];
                
                // A pickup returning false has been collected; its index goes back to the queue
                // for reuse.
                if (!pk.Update(elapsedTime))
                {
                    pk.Active = false;
                    pickupIndicesAvailable.Enqueue(pickupIndicesGeneralActive[i]);
                    pickupIndicesGeneralActive.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has active pickups.
        /// </summary>
        public bool IsActivePickups
        {
            get { return pickupIndicesGeneralActive.Count > 0; }
        }

        public bool ContainsPickup(string id)
        {
            bool retVal = false;
            for (int i = 0; i < pickupIndicesGeneralActive.Count; i++)
            {
                Item activeItem = pickups[pickupIndicesGeneralActive[i]].item;
                if (activeItem != null && activeItem.ID == id)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Deactivates all pickups.
        /// </summary>
        public void Cleanup()
        {
            // Releases every slot without running pickup effects or removing glow particle groups.
            for (int i = pickupIndicesGeneralActive.Count - 1; i > -1; i--)
            {
                Pickup pickup = pickups[pickupIndicesGeneralActive[i]];
                pickup.Active = false;
                pickupIndicesAvailable.Enqueue(pickupIndicesGeneralActive[i]);
                pickupIndicesGeneralActive.RemoveAt(i);
            }
        }

        /// <summary>
        /// Draws all active pickups.
        /// </summary>
        /// <param name="sb">Sprite render.</param>
        public void Draw(SpriteBatch sb)
        {
            for (int i = 0; i < pickupIndicesGeneralActive.Count; ++i)
            {
                pickups[pickupIndicesGeneralActive[i]].Draw(sb);
            }
        }
    }
}
