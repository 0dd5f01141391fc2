/*
 * Runs a small room puzzle whose solved state is kept in the world save under "spellspawn_" plus
 * the room instance Id. Intialize wires handlers for one of three kinds of puzzle: floor switches
 * that open doors, switches that activate platforms, or a keyhole that takes a small key and opens
 * a door. Every solving handler sets the save flag. On later entries, Activate reads that flag and
 * puts the props straight into their solved state. Intialize must run before Activate, because
 * Activate walks the props of the instance that Intialize stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using welsalor.common;
using welsalor.common.Linq;

using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// As an ICrateSpawn, a key room adds its small key to the crate item list.
    /// </summary>
    [ScriptEntity(false)]
    public class SpellSpawnRoom : IRoomBehavior, ICrateSpawn
    {

        #region Fields
        private RoomInstance _instance;
        public bool IsComplete;
        /// <summary>
        /// Set by Load and again by Intialize, which builds it from the instance Id.
        /// </summary>
        private string SaveKey;
        #endregion




        #region Properties

        public string Name
        {
            get { return this.Id.ToString(); }
        }

        public int Id { get; set; }

        [AllowEdit]
        public SpellSpawnType SpellSpawnType { get; set; }

        #endregion

        public SpellSpawnRoom () {}

        //use for adding searchable items from room into the searchable pool
        public void PreLoad (RoomInstance instance) {}

        public virtual void Intialize(RoomInstance instance)
        {
            _instance = instance;

            // One flag per room instance, so instance 12 gives "spellspawn_12".
            SaveKey = "spellspawn_" + instance.Id;

    
            if (this.SpellSpawnType == SpellSpawnType.Door)
            {

                List<VerticalDoor> doors = instance.GetProps<VerticalDoor>();
                List<Floorswitch> switches = instance.GetProps<Floorswitch>();
    	        var crates = instance.GetProps<Crate>();
    	        // Shuffling makes each switch land under a random crate.
    	        crates.Shuffle();

                // Switch i pairs with crate i; with 3 switches and 2 crates, the third switch
                // keeps its own position and stays visible.
                for (int i = 0; i < switches.Count; i++)
                {
                    var s = switches[i];
                    s.IsAlive = true; // bring floor siwtch back from the dead                    
                    var c = crates.ElementAtOrDefault(i);
                    if (c != null)
                    {
                        // Places the switch 3 pixels right and 3 pixels down from the crate's
                        // position.
                        s.Position = c.Position.Add(3, 3);
                        // A live crate hides its switch until the crate's Killed event brings the
                        // switch back; a crate that is already dead leaves its switch visible.
                        if (c.IsAlive)
                        {
                            s.IsAlive = false;
                            c.Killed += crate1 => s.IsAlive = true; // if crate is dead,  then dont display it and vice versa
                        }
                    }
                    // Every press rechecks all switches, so the pressing order does not matter;
                    // the doors open only when every switch reads pressed at the same time.
                    s.OnEnter += () =>
                                     {
                                         bool complete = true;
                                         foreach (Floorswitch fs in switches)
                                         {
                                             if(!fs.IsPressed)
                                             {
                                                 complete = false;
                                                 break;
                                             }
                                         }

                                         if(complete)
                                         {
                                             GlobalShare.WorldSaveState.SetBoolean(SaveKey, true);

                                             foreach (VerticalDoor door in doors)
                                             {
                                                 door.Open();
                                             }
                                         }
                                     };
                }
            }
            else if (this.SpellSpawnType == SpellSpawnType.Platform)
            {
                List<Platform> platforms = instance.GetProps<Platform>();
                List<Chasm.Switch> switches = instance.GetProps<Chasm.Switch>();

                // Each switch starts deactivated; the platforms activate once every switch reports
                // IsActivated.
                foreach(Chasm.Switch s in switches)
                {
                    s.Deactivate();
                    s.OnActivate += () =>
                    {
                        bool complete = true;
                        foreach (Chasm.Switch fs in switches)
                        {
                            if (!fs.IsActivated)
                            {
                                complete = false;
                                break;
                            }
                        }

                        if (complete)
                        {
                            GlobalShare.WorldSaveState.SetBoolean(SaveKey, true);

                            foreach (Platform door in platforms)
                            {
                                door.Activate();
                            }
                        }
                    };
                }
            }
            else if (this.SpellSpawnType == SpellSpawnType.key)
            {
                // Only the first door and the first keyhole in the room are used.
                String keyid = "key_small";

                VerticalDoor door = instance.GetFirstProp<VerticalDoor>();
                KeyHole keyhole = instance.GetFirstProp<KeyHole>();


                keyhole.OnActivate += () =>
                                            {
                                                // Without a key_small the activation does nothing;
                                                // with one, the keyhole is hidden, the door opens,
                                                // the flag is saved and one key is removed.
                                                if(GlobalShare.LocalPlayer.IsItemOwned(keyid))
                                                {
                                                    if(keyhole != null)
                                                        keyhole.IsAlive = false;

                                                    door.Open();
                                                    GlobalShare.WorldSaveState.SetBoolean(SaveKey, true);
                                                    GlobalShare.LocalPlayer.RemoveItem(keyid, 1);

                                                }                    
                                            };
            }
        }

        private void ProcessSwitch(Floorswitch s)
        {
        }

        public virtual void Save(BinaryWriter writer)
        {
            // Writes SaveKey, or "null" when it is null, and then the type as an int; Load reads
            // them back in the same order.
            writer.Write(SaveKey ?? "null");
            writer.Write((int)SpellSpawnType);
        }

        public virtual void Load(BinaryReader reader)
        {
            SaveKey = reader.ReadString();
            if (SaveKey == "null") SaveKey = null;
            
            SpellSpawnType = (SpellSpawnType)reader.ReadInt32();
        }

        /// <summary>
        /// Acts only when the save flag is set: switches are set pressed, doors open, switches
        /// activated and platforms active, and keyholes are hidden in key rooms.
        /// </summary>
        public virtual void Activate()
        {
            if (!string.IsNullOrEmpty(this.SaveKey))
            {
                if (GlobalShare.WorldSaveState.GetBoolValue(this.SaveKey))
                {
                    foreach (GenericProp prop in _instance.GenericProps)
                    {
                        if (prop is Floorswitch)
                        {
                            Floorswitch fs = prop as Floorswitch;
                            fs.SetPressed(true);
                        }
                        else if (prop is VerticalDoor)
                        {
                            VerticalDoor tmpDoor = prop as VerticalDoor;
                            tmpDoor.SetOpen();
                        }
                        else if (prop is Chasm.Switch)
                        {
                            Chasm.Switch s = prop as Chasm.Switch;
                            s.SetActivated();
                        }
                        else if (prop is Platform)
                        {
                            Platform p = prop as Platform;
                            p.IsActive = true;
                        }
                        else if (prop is KeyHole && this.SpellSpawnType == SpellSpawnType.key)
                        {
                            prop.IsAlive = false;
                        }
                    }
                }
            }

        }

        public void Deactivate()
        {

        }

        public virtual void Update(float elapsed)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {            
        }

        public void DrawUI(SpriteBatch spriteBatch)
        {
        }


        #region ILevelScript Members

        public bool SpawnEnemies { get { return true; } }
        #endregion

        #region ICrateSpawn Members

        public void GetCrateSpawnsList(List<Item> items)
        {
            // Adds one small key item to the crate spawn list for key rooms only; other types
            // leave the list unchanged.
            if (this.SpellSpawnType == SpellSpawnType.key)
            {
                Item k = Database.GetItem("key_small");
                items.Add(k);
            }
        }

        #endregion
    }
}
