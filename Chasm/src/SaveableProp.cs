/*
 * Exposes the prop's own Save and Load through ISaveGame, so save games store the same fields as
 * level data.
 */
using Chasm.Gameplay.OverWorld;

namespace Chasm
{
    public class SaveableProp : GenericProp , ISaveGame
    {
        public bool IsSavable => true;

        public void SaveGame(System.IO.BinaryWriter writer)
        {
            Save(writer);
        }

        public void LoadGame(System.IO.BinaryReader reader)
        {
            Load(reader);
        }
    }
}
