/*
 * Room behavior that only holds an editable camera rectangle and an offset flag, and reads and
 * writes them as binary data. Every lifecycle, update and draw hook is empty, and the behavior
 * reports that it does not spawn enemies.
 */
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using welsalor.common;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class CameraBounded : IRoomBehavior, IBinarySaveLoad, ICameraBounds
    {
        [AllowEdit]
        public Rectangle CameraBounds { get; set; }
        [AllowEdit]
        public bool OffsetCamera { get; set; }

        public void PreLoad(RoomInstance instance)
        {
        }

        public void Intialize(RoomInstance instance)
        {
        }

        public void Save(System.IO.BinaryWriter writer)
        {
            // The write order here must match Load: rectangle first, then the flag. Swapping
            // either side would misread the stream.
            writer.Write(CameraBounds);
            writer.Write(OffsetCamera);
        }

        public void Load(System.IO.BinaryReader reader)
        {
            CameraBounds = reader.ReadRectangle();
            OffsetCamera = reader.ReadBoolean();
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void Update(float elapsed)
        {
        }

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
        }

        public void DrawLightSources(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
        }

        public void DrawUI(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
        }

        public bool SpawnEnemies
        {
            // This is a constant false, unlike RaisingRoom, which returns true.
            get { return false; }
        }
    }
}
