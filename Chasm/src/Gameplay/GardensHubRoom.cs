/*
 * Floods part of the garden hub room to one of three depths, set by how many of the two garden
 * spouts are switched on in the world save state, and draws a falling column of water for each
 * active spout. Activate does all the setup: it counts the spouts, fills the collision map to the
 * matching water height, shows the matching set of water tile layers, fetches the three water
 * animations and starts or stops the spout sounds. Update and Draw only use what Activate
 * prepared, so Activate must run before either of them. The room saves no state of its own.
 */
using System.IO;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class GardensHubRoom : IRoomBehavior, welsalor.common.Scripting.Interfaces.IBinarySaveLoad
    {
        /// <summary>
        /// Set in Intialize; Activate and SetLayer reach the room template through it.
        /// </summary>
        RoomInstance instance;
        int activeSpouts;
        /// <summary>
        /// Tile row of the top of the water: 21 with no spouts, 17 with one, 12 with two. Draw uses
        /// it to size each waterfall.
        /// </summary>
        int waterSurface;
        Animation2D pipeWaterAnimation;
        Animation2D waterFallAnimation;
        Animation2D waterFoamAnimation;



        #region IRoomBehavior Interface

        public int Id { get; set; }

        public void PreLoad(RoomInstance instance)
        {

        }

        public void Intialize(RoomInstance instance)
        {
            this.instance = instance;
        }

        public void Save(BinaryWriter writer)
        {
            
        }

        public void Load(BinaryReader reader)
        {
            
        }

        public void Activate()
        {
            // Recounted from the save flags on every activation, so changes made elsewhere show up
            // the next time the room is entered.
            activeSpouts = 0;
            if (GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_1"))
                activeSpouts++;
            if (GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_2"))
                activeSpouts++;

            // How many rows the water rises above row 21. With one spout, a = 4 and the surface is
            // row 17. With two, a = 9 and the surface is row 12.
            int a = 0;
            if (activeSpouts == 1)
                a = 4;
            if (activeSpouts == 2)
                a = 9;

            waterSurface = 21 - a;

            CollisionTile empty = new CollisionTile(TileShape.None, TileType.Normal);
            CollisionTile water = new CollisionTile(TileShape.Solid, TileType.Water);

            // Rewrites columns 16 to 36 of rows 12 to 20. Rows at or below the surface become
            // solid water and rows above it become empty. With the surface at 21 every row is
            // empty; with 17, rows 17 to 20 are water.
            for (int y = 12; y < 21; y++)
            {
                for (int x = 16; x < 37; x++)
                {
                    instance.Template.CollisionTileMap[x, y] = y >= waterSurface ? water : empty;
                }

            }

            // Only the Water, WaterRear and WaterFront layers whose suffix matches the spout count
            // stay visible, so the drawn water matches the collision set above.
            switch (activeSpouts)
            {
                case 0:
                    SetLayer("Water0", true);
                    SetLayer("Water1", false);
                    SetLayer("Water2", false);
                    SetLayer("WaterRear0", true);
                    SetLayer("WaterRear1", false);
                    SetLayer("WaterRear2", false);
                    SetLayer("WaterFront0", true);
                    SetLayer("WaterFront1", false);
                    SetLayer("WaterFront2", false);
                    break;

                case 1:
                    SetLayer("Water0", false);
                    SetLayer("Water1", true);
                    SetLayer("Water2", false);
                    SetLayer("WaterRear0", false);
                    SetLayer("WaterRear1", true);
                    SetLayer("WaterRear2", false);
                    SetLayer("WaterFront0", false);
                    SetLayer("WaterFront1", true);
                    SetLayer("WaterFront2", false);
                    break;

                case 2:
                    SetLayer("Water0", false);
                    SetLayer("Water1", false);
                    SetLayer("Water2", true);
                    SetLayer("WaterRear0", false);
                    SetLayer("WaterRear1", false);
                    SetLayer("WaterRear2", true);
                    SetLayer("WaterFront0", false);
                    SetLayer("WaterFront1", false);
                    SetLayer("WaterFront2", true);
                    break;
            }


            // The animations are fetched here rather than in Intialize, so Update and Draw can
            // only run after Activate.
            pipeWaterAnimation = Database.GetAnimationPooled("bg_gardens_waterroom_pipewater", true);
            waterFallAnimation = Database.GetAnimationPooled("bg_gardens_waterfall", true);
            waterFoamAnimation = Database.GetAnimationPooled("bg_gardens_waterfall_foam", true);

            //Spout sounds
            var s1 = (SoundProp)this.instance.GetPropById(107002);
            // Each spout's sound prop plays or stops according to the same save flag that set the
            // water level.
            var s2 = (SoundProp)this.instance.GetPropById(107003);

            //spout 1
            if (GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_1"))
                s1.Play();
            else
                s1.Stop();

            //spout 2
            if (GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_2"))
                s2.Play();
            else
                s2.Stop();
        }

        /// <summary>
        /// Looks through the foreground layers first, then the background ones, and changes only
        /// the first layer with that name. If no layer has the name, nothing happens.
        /// </summary>
        private void SetLayer(string layername, bool active)
        {
            for (int i = 0; i < instance.Template.TileLayersForeground.Count; i++)
            {
                if (instance.Template.TileLayersForeground[i].Name == layername)
                {
                    instance.Template.TileLayersForeground[i].IsVisible = active;
                    return;
                }
            }

            for (int i = 0; i < instance.Template.TileLayersBackground.Count; i++)
            {
                if (instance.Template.TileLayersBackground[i].Name == layername)
                {
                    instance.Template.TileLayersBackground[i].IsVisible = active;
                    return;
                }
            }
        }

        public void Deactivate()
        {
            
        }

        public void Update(float elapsed)
        {
            pipeWaterAnimation.Update(elapsed);
            waterFallAnimation.Update(elapsed);
            waterFoamAnimation.Update(elapsed);
        }

        public void Draw(SpriteBatch sb)
        {
            // The numbers are the pixel x positions of the spout 1 and spout 2 waterfalls.
            if(GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_1"))
                DrawWaterfall(sb, 471);
            if(GlobalShare.WorldSaveState.GetBoolValue("gardens_spout_2"))
                DrawWaterfall(sb, 358);

        }

        void DrawWaterfall(SpriteBatch sb, int x)
        {
            // y is the pixel row where the column starts. top is the first tile row that gets a
            // falling-water segment.
            int y = 125;
            int top = 8;

            //rectangle
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 4, y - 1, 12, 1), new Color(29, 93, 98));
            // The column runs from y down to the water surface. With the surface at row 17, its
            // height is 17 * 16 - 125 = 147 pixels.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 5, y, 10, waterSurface * 16 - y), new Color(29, 93, 98));
            // The pipe water, waterfall and foam are drawn additively, between StartAdditive and
            // EndAdditive.
            sb.StartAdditive(null);
            //pipewater
            pipeWaterAnimation.Draw(sb, new Vector2(x + 1, 111), false, 0, Color.White);

            // One 16-pixel segment per tile row, from row 8 down to the row just above the
            // surface, each drawn 4 pixels higher than its row.
            for (int i = top; i < waterSurface; i++)
            {
                waterFallAnimation.Draw(sb, new Vector2(x + 2, i * 16 - 4));
            }

            // The foam sits 9 pixels above the surface line, where the falling water meets the
            // pool.
            waterFoamAnimation.Draw(sb, new Vector2(x, waterSurface * 16 - 9));
            sb.EndAdditive();
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {
            
        }

        public void DrawUI(SpriteBatch spriteBatch)
        {
            
        }

        /// <summary>
        /// Enemies are never spawned in this room.
        /// </summary>
        public bool SpawnEnemies { get { return false; } }

        #endregion
    }
}
