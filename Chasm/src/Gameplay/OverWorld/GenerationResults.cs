/*
 * Holds a room definition that failed and the generation settings involved.
 */
namespace Chasm.Gameplay.OverWorld
{
    using Microsoft.Xna.Framework;

    public class GenerationResults
    {
        
        public RoomDefinition FailedDefinition;
        public DungeonGenSettings Settings;
    }
}
