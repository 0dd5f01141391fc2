/*
 * Sets up a world that always starts from a new save state. Each room check finds the player's
 * screen-height band and, past the left or right edge, either starts a fade through that band's
 * door or pins the player inside the room.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Chasm;

namespace Chasm.Gameplay
{
    public class ArcadeWorld : World
    {
        public ArcadeWorld()
        {
            WorldSaveState saveState = new WorldSaveState();
            saveState.IsNewGame = true;
            LoadCore(saveState);
        }

        #region Room Transition
        protected override void CheckChangeRoom()
        {
            // While a transition is running, skip the check so the change isn't started again each
            // frame.
            if (CurrentTransition != TransitionAction.None)
                return;

            // The door key is the screen-height band, e.g. Y 400 with a 180-pixel native height
            // gives band 2.
            int playerRoomDoorHeight = (int)player.Position.Y / GlobalShare.NativeResolution.Y;
            if (player.IsAlive)
            {
                if (player.Position.X < 28.8f)
                {
                    if (CurrentRoom.LeftDoors.ContainsKey(playerRoomDoorHeight))
                    {
                        var link = CurrentRoom.LeftDoors[playerRoomDoorHeight];
                        roomChangeSpawnPoint = link.SpawnPoint;
                        roomChangeNextRoom = CurrentRoom;

                        // Clears velocity before the fade begins.
                        GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
                        ChangeRoom(link, FadeType.Normal, 0f, 0.4f, null);
                    }
                    else
                    {
                        // With no door at this height, push the player back to just inside the
                        // 28.8 threshold.
                        player.PositionF.X = 28f;
                    }
                }
                else if (player.Position.X > (CurrentRoom.Template.CollisionMapWidth - 2) * 16)
                {
                    if (CurrentRoom.RightDoors.ContainsKey(playerRoomDoorHeight))
                    {
                        var link = CurrentRoom.RightDoors[playerRoomDoorHeight];
                        roomChangeSpawnPoint = link.SpawnPoint;
                        roomChangeNextRoom = CurrentRoom;

                        GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
                        ChangeRoom(link, FadeType.Normal, 0f, 0.4f, null);
                    }
                    else
                    {
                        // The right limit is two 16-pixel tiles short of the map width, e.g. width
                        // 40 gives 608.
                        player.PositionF.X = (CurrentRoom.Template.CollisionMapWidth - 2) * 16;
                    }
                }
            }
        }
        #endregion
    }
}
