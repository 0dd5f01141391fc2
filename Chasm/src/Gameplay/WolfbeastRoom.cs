/*
 * On entry, spawns the Wolfbeast only when the gardens_wolfbeast flag is unset and
 * gardens_wolfbeast_activated is set. The spawn uses gardens_wolfbeast as its save key, and every
 * other member of the room does nothing.
 */
using System.IO;
using Chasm.Graphics;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Gameplay
{
    public class WolfbeastRoom : IRoomBehavior, IBinarySaveLoad
    {
        #region Properties, Indexers

        public int Id { get; set; }

        #endregion

        #region IRoomBehavior Members
        
        public void PreLoad(RoomInstance instance)
        {
        }

        public void Intialize(RoomInstance instance)
        {
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        public void Load(System.IO.BinaryReader reader)
        {
        }

        public void Activate()
        {
            // This key both gates the spawn and becomes the enemy's SaveKey, so the check and the
            // saved result use the same flag.
            string key = "gardens_wolfbeast";
            if (!GlobalShare.WorldSaveState.GetBoolValue(key))
            {

                bool activated = GlobalShare.WorldSaveState.GetBoolValue("gardens_wolfbeast_activated");
                if (activated)
                {
                    EnemyInfo einfo = new EnemyInfo();
                    einfo.EnemyType = typeof(Wolfbeast);
                    einfo.SaveKey = key;
                    einfo.RandomPlaced = false;

                    einfo.SpawnPosition = new Vector2(120, 142);

                    // The beast spawns at x 120 by default, but at x 630 when the player is left
                    // of x 64. For example, a player at x 30 gets the beast at 630.
                    if (GlobalShare.LocalPlayer.Position.X < 64)
                        einfo.SpawnPosition = new Vector2(630, 142);

                    GlobalShare.World.SpawnManager.Spawn(einfo);
                }
            }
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
