/*
 * Holds a template-swap switch and the DungeonStats object that records generation failures.
 */
namespace Chasm.Gameplay {
    public class DungeonGenSettings {
        public bool SwapTemplates {
            get;
            set;
        }

        public DungeonStats Stats {
            get;
            set;
        }
    }
}
