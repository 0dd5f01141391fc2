/*
 * A boss room that adds three editor-set values, two arm positions and a floor rectangle, to the
 * inherited boss-room behaviour, and saves them after the base data. It also changes the camera
 * bounds once per activation, when the player first lands low in the room.
 */
using System.IO;
using Chasm.Scripting;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class UlakBossRoom : BossRoom
    {

        /// <summary>
        /// These values can be set in the editor, and they are saved and loaded by the overrides
        /// below.
        /// </summary>
        [AllowEdit]
        public Vector2 ArmLeft { get; set; }
        [AllowEdit]
        public Vector2 ArmRight { get; set; }
        [AllowEdit]
        public Rectangle Floor { get; set; }


        /// <summary>
        /// They are read in the same order Save writes them, after the base data. Changing one
        /// order without the other would misread the stream.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            ArmLeft = reader.ReadVector2();
            ArmRight = reader.ReadVector2();
            Floor = reader.ReadRectangle();


        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(ArmLeft);
            writer.Write(ArmRight);
            writer.Write(Floor);

        }

      


        public override void Intialize(RoomInstance instance)
        {
            base.Intialize(instance);
        }

        public override void Activate()
        {

            // OffsetCamera is cleared before the base activation, so the camera bounds switch can
            // happen again on every entry.
            OffsetCamera = false;
            base.Activate();

        }



        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            if(!OffsetCamera)
            {
                // The switch happens only when the player is at y 950 or lower and standing on the
                // ground. OffsetCamera then blocks any repeat until the next Activate.
                if(GlobalShare.LocalPlayer.Position.Y >= 950)
                {
                    if(GlobalShare.LocalPlayer.IsOnGround)
                    {
                        GlobalShare.Camera.UpdateWorldbounds(CameraBounds);
                        OffsetCamera = true;
                    }
                }
            }

        }


        public override void Draw(SpriteBatch spriteBatch)
        {

            base.Draw(spriteBatch);

        }
    }
}
