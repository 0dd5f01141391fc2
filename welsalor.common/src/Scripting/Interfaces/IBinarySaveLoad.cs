/*
 * Contract for objects that write themselves to a BinaryWriter and read themselves back from a
 * BinaryReader; Utility's clone and binary file helpers rely on it.
 */
using System.IO;

namespace welsalor.common.Scripting.Interfaces
{
    public interface IBinarySaveLoad
    {
        void Save(BinaryWriter writer);
        void Load(BinaryReader read);
    }
}
