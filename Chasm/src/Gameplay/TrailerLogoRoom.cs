/*
 * Holds the camera at the top of the room, with the HUD and player hidden and a prompt on screen.
 * Pressing the X menu button moves the camera down to the player's height, after which Update and
 * Draw do nothing more.
 */
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Gameplay
{
    public class TrailerLogoRoom : IRoomBehavior, IBinarySaveLoad
    {
        #region Fields

        private bool scrolling = false;

        #endregion

        #region IRoomBehavior Members

        public void Intialize(RoomInstance instance)
        {
        }

        /// <summary>
        /// Resets scrolling so the prompt comes back on every entry.
        /// </summary>
        public void Activate()
        {
            GlobalShare.ShowHUD = false;
            GlobalShare.LocalPlayer.IsVisible = false;
            scrolling = false;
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

        /// <summary>
        /// Before scrolling, each update undoes any camera position below y 0: it turns tracking
        /// off, snaps the camera to the origin and puts the player in EndingLay. The X press then
        /// moves the camera to x 0 at the player's y over 2.5, with no callback.
        /// </summary>
        public void Update(float elapsed)
        {
            if (!scrolling)
            {
                if (GlobalShare.Camera.Position.Y > 0)
                {
                    GlobalShare.Camera.UseTracking = false;
                    GlobalShare.Camera.SetPosition(Vector2.Zero);
                    GlobalShare.LocalPlayer.ChangeState(MovementState.EndingLay);
                }

                if (GlobalShare.InputState.MenuXButton)
                {
                    scrolling = true;
                    GlobalShare.Camera.MoveToPosition(new Vector2(0, GlobalShare.LocalPlayer.Position.Y), 2.5f, null);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!scrolling)
                spriteBatch.DrawString(GlobalShare.Font_Regular,"PRESS X TO START SCROLLING",new Vector2(100,100),Color.White);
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
