/*
 * A door that moves the player between floors or rooms. Update checks the player against
 * CollisionBounds, a narrower strip than Bounds, and acts on a fresh action press while no
 * transition is running. Stairs-up doors load the previous floor. Stairs-down doors and the
 * surface mine entrance load the next floor, after using up a "key_mine" if the door is locked.
 * Any other door finds the first dungeon room whose template type matches ConnectsToRoomType and
 * enters it at that room's spawn point for this door. Draw shows only the locked surface entrance,
 * plus a debug outline.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm
{
    public class Door : Prop
    {
        public RoomType ContainingRoomType;
        public RoomType ConnectsToRoomType;

        public Texture2D texture;
        public Rectangle CollisionBounds;

        public bool Activatable;
        public bool IsLocked;

        public Vector2 SpawnPoint
        {
            get
            {
                // The spawn point is centred horizontally and sits half a player hitbox above the
                // bottom, using integer division. For example, Bounds X 100, width 32, bottom 80
                // and hitbox height 20 give (116, 70).
                return new Vector2((Bounds.X + Bounds.Width / 2), (Bounds.Bottom - GlobalShare.LocalPlayer.HitBox.Height/2));
            }
        }

        public Door(RoomType containingRoomType, RoomType connectsToType, int x, int y)
        {
            IsUsable = true;
            ContainingRoomType = containingRoomType;
            ConnectsToRoomType = connectsToType;
            Position = new Vector2(x, y);

            // Only the surface door that leads to the stairs-up room uses the mine door texture.
            if (containingRoomType == RoomType.Surface && connectsToType == RoomType.DungeonStairsUp)
                texture = GlobalShare.SharedContent.Load<Texture2D>("Textures\\Entities\\Mine_door");
            else
                texture = GlobalShare.SharedContent.Load<Texture2D>("Textures\\Entities\\dungeon_exit");

            // The bounds take their size from the loaded texture, so changing the texture changes
            // the trigger area.
            Bounds = new Rectangle(x, y, texture.Width, texture.Height);

            if (containingRoomType == RoomType.Surface && connectsToType == RoomType.DungeonStairsUp)
            {
                // Only the mine door is shifted, 13 pixels left and 8 pixels down, from the given
                // position.
                Bounds.X -= 13;
                Bounds.Y += 8;
            }

            //Collision should only be triggered by those standing in the center.
            CollisionBounds = Bounds;
            // The strip starts 10 pixels in and is 19 pixels narrower. A door 32 pixels wide gives
            // a 13-pixel band from x+10 to x+23.
            CollisionBounds.X += 10;
            CollisionBounds.Width -= 19;
        }

        public override void Update(float elapsedTime)
        {
            Activatable = false;
            if (GlobalShare.LocalPlayer.CanInteract && Utility.CollideRectangles(GlobalShare.LocalPlayer.HitBox, CollisionBounds))
            {
                GlobalShare.LocalPlayer.IsActionAvailable = true;
                Activatable = true;
            }

            if (Activatable && GlobalShare.LocalPlayer.Input.IsPressingAction && !GlobalShare.LocalPlayer.LastInput.IsPressingAction
                && GlobalShare.World.CurrentTransition == TransitionAction.None)
            {
                //Dungeon entrance or up, needs no transition.
                if (ContainingRoomType == RoomType.DungeonStairsUp)
                    GlobalShare.World.LoadFloor(World.Floor-1);
                else if (ContainingRoomType == RoomType.DungeonStairsDown || (ContainingRoomType == RoomType.Surface && ConnectsToRoomType == RoomType.DungeonStairsUp))
                {
                    // This lock check covers both stairs-down doors and the surface entrance.
                    if (IsLocked)
                    {
                        // Without the key, the press only shows a message and plays a sound, and
                        // the door stays locked.
                        if (!GlobalShare.LocalPlayer.IsItemOwned("key_mine"))
                        {
                            GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Prop_Door_Locked"), false);
                            GlobalShare.SharedContent.Load<SoundEffect>("Audio\\PADLOCKED").Play(0.3f, -1, 0);
                        }
                        else
                        {
                            GlobalShare.SharedContent.Load<SoundEffect>("Audio\\unlockdoor").Play(0.3f,0,0);
                            GlobalShare.LocalPlayer.RemoveItem("key_mine");
                            // Once unlocked, the door stays open, so later uses go straight to the
                            // next floor without a key.
                            IsLocked = false;
                            GlobalShare.World.LoadFloor(World.Floor+1);
                        }
                    }
                    else
                        GlobalShare.World.LoadFloor(World.Floor+1);
                }
                else
                {
                    // The first room that matches wins. If no room matches, the press does
                    // nothing.
                    for (int i = 0; i < GlobalShare.World.DungeonRooms.Count; i++)
                    {
                        if (GlobalShare.World.DungeonRooms[i].Template.Type == ConnectsToRoomType)
                        {
                            Vector2 spawnPoint = GlobalShare.World.DungeonRooms[i].GetDoorSpawnpoint(ContainingRoomType);
                            GlobalShare.World.ChangeRoom(new Point(GlobalShare.World.DungeonRooms[i].X, GlobalShare.World.DungeonRooms[i].Y), spawnPoint);
                            break;
                        }
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            //Draw stairs/trapdoor on the surface
            if (ContainingRoomType == RoomType.Surface && ConnectsToRoomType == RoomType.DungeonStairsUp)
            {
                // The surface entrance is drawn only while locked; once unlocked it draws nothing.
                if(IsLocked)
                    spriteBatch.Draw(texture,
                        Bounds,
                        Color.White);
            }
            
            // The debug overlay shows CollisionBounds, not Bounds.
            if(GlobalShare.Debug)
                spriteBatch.Draw(GlobalShare.WhitePixel, CollisionBounds, Color.Fuchsia);
        }
    }
}
