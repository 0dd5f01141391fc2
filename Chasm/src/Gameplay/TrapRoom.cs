/*
 * Makes a room into a trap: gates close behind the player, and stepping on a floor switch opens
 * them again for good. Intialize finds the room's first floor switch and places gates and closing
 * triggers at the door rows on one side of the room, chosen by the side the player enters from.
 * When a trigger is touched, every gate closes. Pressing the switch then locks input and pans the
 * camera to a door. When that pan ends, the gates open and a world save flag is set. Once a gate
 * finishes moving, the camera pans back to the player and control returns. Activate reads the save
 * flag, so a cleared room stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chasm.Scripting;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;





namespace Chasm.Gameplay
{
    public class TrapRoom : IRoomBehavior, welsalor.common.Scripting.Interfaces.IBinarySaveLoad
    {
        #region Fields

        /// <summary>
        /// True while the trap is unsolved. It is set from the save flag in Activate and cleared
        /// when the switch is pressed.
        /// </summary>
        bool IsActive;
        Floorswitch switch1;
        /// <summary>
        /// Key of the world save flag that marks the room as solved. It is built from the room
        /// instance id.
        /// </summary>
        string key;

        /// <summary>
        /// Each delegate is built once in Intialize and passed to a camera tween as its completion
        /// callback: the first opens the gates, the second returns control.
        /// </summary>
        Action _cameraCallback;
        Action _cameraCallback2;
        /// <summary>
        /// Where the switch tween points the camera. It is worked out in Activate.
        /// </summary>
        Vector2 _cameraPosition;

        List<VerticalDoor> Doors;
        RoomInstance _parent;
        /// <summary>
        /// Makes the gates close only once per activation. Activate sets it to true when the room
        /// is already solved, so the triggers do nothing then.
        /// </summary>
        bool DoorsClosed;

        #endregion

        #region IRoomBehavior Interface


        public void Save(System.IO.BinaryWriter writer)
        {

        }

        public void Load(System.IO.BinaryReader reader)
        {

        }


        public int Id { get; set; }

        public void PreLoad(RoomInstance instance)
        {
            
        }

        public void Intialize(RoomInstance instance)
        {
            // For example, a room with id 12 uses the flag "12_trapRoom".
            key = instance.Id + "_trapRoom";
            Doors = new List<VerticalDoor>();

            //Gets the first floorswitch.
            foreach (var item in instance.GenericProps)
            {
                // Only the first Floorswitch among the generic props is used. The event
                // subscription below needs one to exist.
                if (item is Floorswitch)
                {
                    switch1 = item as Floorswitch;
                    break;
                }
            }

            //now place the proper doors at the door points! 
            PlaceDoors(instance);

            //Subscribe to events
            switch1.OnEnter += new Action(FloorswitchPressed);
            // The camera callbacks are hooked up here, so the same delegates are reused by every
            // tween.
            _cameraCallback += new Action(CameraCallback);
            _cameraCallback2 += new Action(CameraCallback2);

        }

        private void CameraCallback2()
        {
            // Runs once the camera is back on the player. It gives input back and lets the camera
            // follow the player again.
            GlobalShare.IgnoreInput = false;
            GlobalShare.Camera.UseTracking = true;
        }

        private void CameraCallback()
        {
            // Runs when the pan to the switch target ends. It raises every gate and records the
            // room as solved, so Activate will leave the trap off later.
            foreach (var item in Doors)
            {
                item.Open();
            }

            GlobalShare.WorldSaveState.SetVarible(key, true);

        }

        private void FloorswitchPressed()
        {
            // Acts only while the trap is active. Clearing IsActive first means later presses do
            // nothing. It also stops the triggers from closing the gates, and it lets DoorFinished
            // return the camera.
            if (IsActive)
            {
                IsActive = false;
                GlobalShare.IgnoreInput = true;
                GlobalShare.Camera.TweenToPosition(_cameraPosition, 3.0f, _cameraCallback);
            }
        }

        public void Activate()
        {
            // Solved rooms start inactive with the switch shown pressed. Unsolved rooms start
            // active with the gates not yet closed.
            IsActive = !GlobalShare.WorldSaveState.GetBoolValue(key);
            DoorsClosed = !IsActive;

            switch1.SetPressed(!IsActive);
            

            //Setup for the cameratween to the switch
            int cameraX = _parent.Template.CollisionMapWidth * 16;
            bool playerIsOnLeft = false;
            // Compares the player's x position to half the room's pixel width to decide which side
            // the player is on.
            if (GlobalShare.LocalPlayer.Position.X < (cameraX /2 ))
                playerIsOnLeft = true;

            //select the door colleciton - locked to doors using the correct side of the room
            if (playerIsOnLeft && _parent.RightDoors.Count > 0)
            {
                // Takes the first door-row key from the dictionary, or 0 if it has none. Row 1
                // gives y = 1 * 208 + 80 = 288, 32 pixels in from the right edge.
                int lowestY = _parent.RightDoors.Keys.FirstOrDefault();
                _cameraPosition = new Vector2(cameraX - 32, (lowestY * 208) + 80);
            }
            else
            {
                // Used when the player is on the right, or when the room has no right doors. It
                // aims 32 pixels in from the left edge.
                int lowestY = _parent.LeftDoors.Keys.FirstOrDefault();
                _cameraPosition = new Vector2(32, (lowestY * 208) + 80);
            }
        }

        public void Deactivate()
        {
            // If the player leaves before solving the trap, every gate is set open again. Activate
            // resets DoorsClosed on the next entry.
            if (IsActive)
            {
                //Open all
                foreach (var item in Doors)
                {
                    item.SetOpen();
                }
            }
        }


        public void Update(float elapsed)
        {
            // While the trap is active and global input is ignored, local player input is turned
            // back on once no gate reports being open.
            if (IsActive)
            {
                if (GlobalShare.IgnoreInput)
                {
                    bool OpenTrigger = true;
                    foreach (var item in Doors)
                    {
                        if (item.IsOpen)
                        {
                            OpenTrigger = false;
                            break;
                        }
                    }


                    if (OpenTrigger)
                        GlobalShare.LocalPlayer.IgnoreUserInput(false);
                }
            }
        }

      




        void PlaceDoors(RoomInstance instance)
        {
            _parent = instance;
            // Looks at each row of the template. If the player does not enter from the left, a
            // gate goes at every left door row; otherwise a gate goes at every right door row.
            for (int i = 0; i < instance.Template.Height; i++)
            {
                if (!instance.PlayerEntersLeft)
                {
                    if (instance.LeftDoors.ContainsKey(i))
                    {
                        VerticalDoor door = new VerticalDoor();
                        door.IsCollidable = true;
                        door.CollisionBox = new Rectangle(0, 0, 16, 64);
                        // Left gates stand at x = 31. Their top is 64 pixels above the door line
                        // at i * 208 + 80, so row 2 gives y = 432.
                        door.Position = new Vector2(31, (i * 208) + 80 - 64);
                        door.IsOpen = true;
                        door.DistanceY = -48;
                        door.Duration = 1.0f;
                        if (instance.Area == "Catacombs")
                            door.AtlasKey = "Prop/prop_gate_catacombs";
                        else
                            door.AtlasKey = "Prop/prop_gate";
                        door.SoundOpen = SoundNames.GATE_UP;
                        door.SoundClose = SoundNames.GATE_DOWN;
                        door.DoorFinished += new Action(DoorFinished);
                        // Only the first gate placed gets Shake and CameraFocus.
                        if (Doors.Count == 0)
                        {
                            door.Shake = true;
                            door.CameraFocus = true;
                        }
                        door.IsAlive = true;

                        //Add to instance.
                        instance.Collidables.Add(door);
                        instance.RandomProps.Add(door);

                        Doors.Add(door);

                        //Add a trigger behind it for player only.
                        Trigger target = new Trigger();
                        target.TriggerEnabled = true;
                        // The closing trigger on this side sits near the right edge, at roomWidth
                        // - 100. It is 64 by 124 pixels and starts 30 pixels above the door line.
                        int roomWidth = instance.Template.CollisionMapWidth * 16;
                        target.Bounds = new Rectangle(roomWidth - 100, (i * 208) + 80 - 30, 64, 124);
                        // While the trap is active, the first touch closes every gate. After that,
                        // DoorsClosed stops it from running again.
                        target.OnEnter += new Action(() =>
                            {
                                if (IsActive)
                                {
                                    if (DoorsClosed == false)
                                    {
                                        DoorsClosed = true;
                                        foreach (var item in Doors)
                                        {
                                            item.Close();
                                        }
                                    }
                                }
                            });
                        instance.Triggers.Add(target);
                    }

                }
                else
                {
                    // Right gates sit at roomWidth - 48. Their closing trigger sits on the left,
                    // at x = 32.
                    if (instance.RightDoors.ContainsKey(i))
                    {
                        VerticalDoor door = new VerticalDoor();
                        door.IsCollidable = true;
                        door.CollisionBox = new Rectangle(0, 0, 16, 64);
                        int roomWidth = instance.Template.CollisionMapWidth * 16;
                        door.Position = new Vector2(roomWidth - 48, (i * 208) + 80 - 64);
                        door.IsOpen = true;
                        door.DistanceY = -48;
                        door.Duration = 1.0f;
                        if (instance.Area == "Catacombs")
                            door.AtlasKey = "Prop/prop_gate_catacombs";
                        else
                            door.AtlasKey = "Prop/prop_gate";
                        door.SoundOpen = SoundNames.GATE_UP;
                        door.SoundClose = SoundNames.GATE_DOWN;
                        door.DoorFinished += new Action(DoorFinished);

                        door.IsAlive = true;

                        // The first right gate shakes, but unlike the left side it gets no
                        // CameraFocus.
                        if (Doors.Count == 0)
                            door.Shake = true;

                        Doors.Add(door);

                        //Add to instance.
                        instance.Collidables.Add(door);
                        instance.RandomProps.Add(door);

                        //Add a trigger behind it for player only.
                        Trigger target = new Trigger();
                        target.Bounds = new Rectangle(32, (i * 208) + 80 - 30, 60, 124);
                        target.TriggerEnabled = true;
                        // Same close-once rule as the left trigger, with IsActive checked again
                        // for each gate.
                        target.OnEnter += new Action(() =>
                            {
                                if (IsActive)
                                {
                                    if (DoorsClosed == false)
                                    {
                                        DoorsClosed = true;
                                        foreach (var item in Doors)
                                        {
                                            if (IsActive)
                                                item.Close();
                                        }
                                    }
                                }
                            });
                        instance.Triggers.Add(target);
                    }
                }
            }
        }

        /// <summary>
        /// Called whenever a gate raises DoorFinished. The camera returns to the player only once
        /// the switch has made the room inactive.
        /// </summary>
        private void DoorFinished()
        {
            if (IsActive == false)
            {
                //Snap back to player
                GlobalShare.Camera.TweenToPosition(GlobalShare.LocalPlayer.Position, 2.0f, _cameraCallback2);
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


        /// <summary>
        /// Enemies are never spawned in this room.
        /// </summary>
        public bool SpawnEnemies { get { return false; } }
        #endregion
    }

    
}
