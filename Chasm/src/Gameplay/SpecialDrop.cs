using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Gameplay
{
       /// <summary>
    /// 
    /// A prop that is used to drop a special item in a room. The scriptable command for the special drop
    /// MUST have the exact same spawn location as the prop in the tiled map as well as match up with the 
    /// IDs properly.
    /// 
    /// </summary>
    public class SpecialDrop : GenericPropParentRef
    {
        private RoomInstance _instance;

        public override string AtlasKey { get; set; }

        public override void Initialize(RoomInstance instance)
        {
            _instance = instance;

            // Unknown areas fall back to the mines pedestal sprite.
            switch (instance.Area)
            {
                case "Mines":
                    AtlasKey = "Prop/prop_pedestal_mines";
                    break;
                case "Catacombs":
                    AtlasKey = "Prop/prop_pedestal_catacombs";
                    break;
                case "Gardens":
                    AtlasKey = "Prop/prop_pedestal_gardens";
                    break;
                default:
                    AtlasKey = "Prop/prop_pedestal_mines";
                    break;
            }

            // base.Initialize runs after AtlasKey is chosen so the base sees the area-specific
            // sprite.
            base.Initialize(instance);

            // add the loot to spawn
            string localVarStr = "special_drop_" + Id;
            if (_instance.LocalVaribles.ContainsKey(localVarStr))
            {
                string lootDrop = _instance.LocalVaribles[localVarStr];
                _instance.ItemSpawnPoints.Add(
                    new SpawnPoint(lootDrop, Position.Add(12, -16), SpawnType.Item, localVarStr)
                );
            }
        }

        public bool SpawnItem(string s)
        {
            string localVarStr = "special_drop_" + Id;
            // Only one item per pedestal: a second call returns false and spawns nothing.
            if (_instance.LocalVaribles.ContainsKey(localVarStr))
                return false;


            _instance.LocalVaribles.Add(localVarStr, s);
            _instance.ItemSpawnPoints.Add(
                new SpawnPoint(s, Position.Add(12, -16), SpawnType.Item, localVarStr)
            );

            return true;
        }


        public bool IsSavable { get { return true; } }

    }
}
