/*
 * Describes one room layout: its size in screens, a grid of collision tiles, tile layers, props
 * and spawns held in SpawnTemplate objects, optional script objects and a behavior, and the
 * screens that have openings on the left and right edges. BuildDoors derives those door screens
 * from the collision grid, and LeftDoorSum and RightDoorSum cache sums over them. Save and Load
 * handle the main data in one fixed field order behind a version string. SaveLayers and LoadLayers
 * handle graphics layers in a separate stream with the same version check. LoadLayers fills the
 * layers of TileProp entries already in ConstantTemplate, so Load must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;
using welsalor.common;
using welsalor.common.Linq;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.ScriptEditor;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Templates are persisted through the Save and Load pair; any field added to one must be added
    /// to the other at the same position in the stream.
    /// </summary>
    [ScriptEntity(false)]
    public class RoomTemplate : welsalor.common.Scripting.Interfaces.IBinarySaveLoad
    {
        /// <summary>
        /// All Room Templates have a width equal to the screen
        /// </summary>
        public const int CollisionMapBaseHeight = 13;

        /// <summary>
        /// With 16 pixel tiles, the base grid of 24 by 13 tiles covers 384 by 208 pixels.
        /// </summary>
        public const int CollisionMapBaseWidth = 24;

        /// <summary>
        /// Rooms should have a gutter around them. The padding allows for this and allows for the player to walk off screen
        /// </summary>
        public const int PaddingHorizontal = 0;

        public const int PaddingVertical = 4;

        /// <summary>
        /// Written at the start of both Save and SaveLayers and compared as an exact string by Load
        /// and LoadLayers. Any mismatch throws, so changing the layout of either stream means
        /// changing this value, and data written with the old value can then no longer be read.
        /// </summary>
        private const string version = "0.04";

        /// <summary>
        /// -1 marks the sum as not yet computed.
        /// </summary>
        [JsonIgnore]
        private int _leftDoorSum = -1;

        [JsonIgnore]
        private int _rightDoorSum = -1;

        public int Id { get; set; }

        public string Area {get; set;}

        public Rectangle Bounds { get; set; }

        public int CollisionMapHeight { get; set; }

        public int CollisionMapWidth { get; set; }

        public CollisionTile[,] CollisionTileMap { get; set; }

        public SpawnTemplate ConstantTemplate { get; set; }

        public string DisplayName { get; set; }

        public int Height { get; set; }

        public bool IsDarkRoom { get; set; }

        public bool IsUnique { get; set; }

        public HashSet<int> LeftDoors { get; set; }

        /// <summary>
        /// Sum of the left door screen indices, computed on the first read and then cached. Later
        /// changes to LeftDoors, including a new set from BuildDoors or Load, do not update it.
        /// LeftDoors must be set before the first read. Example: doors on screens 0 and 2 give 2.
        /// </summary>
        [JsonIgnore]
        public int LeftDoorSum
        {
            get
            {
                if (_leftDoorSum == -1)
                {
                    _leftDoorSum = LeftDoors.Sum();
                }
                return _leftDoorSum;
            }
        }

        [JsonIgnore]
        public string Name { get; set; }

        public bool NoCrates { get; set; }

        public Vector2 PlayerSpawnPoint { get; set; }

        public HashSet<int> RightDoors { get; set; }

        /// <summary>
        /// Same caching rule as LeftDoorSum, applied to RightDoors.
        /// </summary>
        [JsonIgnore]
        public int RightDoorSum {
            get
            {
                if (_rightDoorSum == -1)
                {
                    _rightDoorSum = RightDoors.Sum();
                }
                return _rightDoorSum;
            }
        }

        public IRoomBehavior RoomBehavior { get; set; }

        public List<ScriptObject> ScriptObjects { get; set; }

        public List<SpawnTemplate> SpawnTemplates { get; set; }

        public List<string> Tags { get; set; }

        public List<Chasm.Graphics.Layer> TileLayersBackground { get; set; }

        public List<Chasm.Graphics.Layer> TileLayersForeground { get; set; }

        [JsonIgnore]
        public int TotalDoors
        {
            get
            {
                return LeftDoors.Count + RightDoors.Count;
            }
        }

        /// <summary>
        /// Room size in screens; for example, 2 wide and 3 high gives 6.
        /// </summary>
        public int TotalScreens
        {
            get
            {
                return Width*Height;
            }
        }

        public int Width { get; set; }

        [JsonIgnore]
        public bool TilesInitialized {get; set;}

        /// <summary>
        /// Stored as the last value of the Save and Load stream.
        /// </summary>
        public int RoomCountOveride { get; set; }

        /// <summary>
        /// Leaves every property at its default, so lists, door sets and the collision grid stay
        /// null until Load or the setters fill them.
        /// </summary>
        public RoomTemplate(){
        }

        /// <summary>
        /// Builds a one screen room. Bounds becomes (0, -4, 384, 216), since 24 × 16 = 384 and 13 ×
        /// 16 + 8 = 216. The collision grid is 24 by 13 and holds default entries until tiles are
        /// assigned.
        /// </summary>
        public RoomTemplate(bool unique)
        {
            Width = 1;
            Height = 1;
            CollisionMapHeight = CollisionMapBaseHeight;
            CollisionMapWidth = CollisionMapBaseWidth;
            IsUnique = unique;
            TileLayersForeground = new List<Chasm.Graphics.Layer>();
            TileLayersBackground = new List<Chasm.Graphics.Layer>();
            Bounds = new Rectangle(0,-4,(CollisionMapWidth * 16),(CollisionMapHeight * 16)+8);
            CollisionTileMap = new CollisionTile[CollisionMapBaseWidth, CollisionMapBaseHeight];
        }
        public override string ToString()
        {
            if (Name != null)
            {
                return Name;
            }
            return base.ToString();
        }
        /// <summary>
        /// Marks screen s as a left (right) door when any tile in that screen's band of rows in the
        /// first (last) column has no collision shape. Each band is NativeResolution.Y / 16 rows
        /// tall; with 13 rows per screen, for instance, screen 1 checks rows 13 to 25. The grid
        /// must have at least Height times that many rows. Door values are screen indices, not tile
        /// rows. With no collision grid the method returns and the door sets stay as they were.
        /// </summary>
        public void BuildDoors()
        {
            if (CollisionTileMap == null) { return; }
            // Index of the last column, so the right edge check reads the rightmost tiles.
            int right = CollisionTileMap.GetUpperBound(0);
            int heightPerScreen = GlobalShare.NativeResolution.Y / 16;
            LeftDoors = new HashSet<int>();
            RightDoors = new HashSet<int>();
            for (int s = 0; s < Height; s++)
            {
                int midStart = heightPerScreen * s;
                for (int i = midStart; i < midStart+heightPerScreen; i++)
                {
                    if (CollisionTileMap[0, i].CollisionShape == TileShape.None && !LeftDoors.Contains(s))
                    {
                        LeftDoors.Add(s);
                    }
                    if (CollisionTileMap[right, i].CollisionShape == TileShape.None && !RightDoors.Contains(s))
                    {
                        RightDoors.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the behavior and the script objects; Save then writes zero script objects and the
        /// null marker for the behavior.
        /// </summary>
        public void Clean()
        {
            RoomBehavior = null;
            ScriptObjects = null;
        }

        /// <summary>
        /// Returns the first prop in ConstantTemplate that is a T with the given id, or null when
        /// none matches; ConstantTemplate must not be null.
        /// </summary>
        public T GetPropById<T>(int id) where T : GenericProp
        {
            GenericProp prop = null;
            foreach (var p in ConstantTemplate.GenericProps)
            {
                if (p is T)
                {
                    if (p.Id == id)
                    {
                        prop = p;
                        break;
                    }
                }
            }
            return prop as T;
        }

        /// <summary>
        /// Writes the version, then the foreground layers and the background layers. Each group is
        /// a count followed by each layer's full type name and its own data. Then it writes the
        /// number of TileProp entries in ConstantTemplate followed by each one's layer. A null list
        /// is written as a count of 0.
        /// </summary>
        public void SaveLayers(BinaryWriter writer)
        {
            writer.Write(version);
            if(TileLayersForeground != null)
            {
                writer.Write(this.TileLayersForeground.Count);
                foreach (var layer in this.TileLayersForeground)
                {
                    writer.Write(layer.GetType().ToString());
                    layer.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }

            if(TileLayersBackground != null)
            {
                writer.Write(this.TileLayersBackground.Count);
                foreach (var layer in this.TileLayersBackground)
                {
                    writer.Write(layer.GetType().ToString());
                    layer.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }

            // Counted in a first pass so that the number comes before the layer data LoadLayers
            // reads.
            int tileCount = 0;
            if (ConstantTemplate != null && ConstantTemplate.GenericProps != null)
            {
                for (int i = 0; i < ConstantTemplate.GenericProps.Count; i++)
                {
                    GenericProp prop = ConstantTemplate.GenericProps[i];
                    if (prop is TileProp)
                    {
                        tileCount++;
                    }
                }
            }
            writer.Write(tileCount);
            if (ConstantTemplate != null && ConstantTemplate.GenericProps != null)
            {
                for (int i = 0; i < ConstantTemplate.GenericProps.Count; i++)
                {
                    GenericProp prop = ConstantTemplate.GenericProps[i];
                    if (prop is TileProp)
                    {
                        TileProp tile = prop as TileProp;
                        tile.Layer.Save(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Reads what SaveLayers writes, in the same order, and creates each layer from its stored
        /// type name through Loader.GetLayer.
        /// </summary>
        public void LoadLayers(BinaryReader reader)
        {
            if (reader.ReadString() != version) { Console.WriteLine("Invalid TileVersion"); throw new Exception("Invalid Version"); }
            int layerCount = reader.ReadInt32();
            this.TileLayersForeground = new List<Chasm.Graphics.Layer>();
            for (int i = 0; i < layerCount; i++)
            {
                Chasm.Graphics.Layer layer = Loader.GetLayer(reader.ReadString());
                layer.Load(reader);
                this.TileLayersForeground.Add(layer);
            }

            layerCount = reader.ReadInt32();
            TileLayersBackground = new List<Chasm.Graphics.Layer>();
            for (int i = 0; i < layerCount; i++)
            {
                string layerType = reader.ReadString();
                Chasm.Graphics.Layer layer = Loader.GetLayer(layerType);
                layer.Load(reader);
                TileLayersBackground.Add(layer);
            }

            // The stored tile count is only tested for being above zero. The number of layers read
            // follows the TileProp entries in ConstantTemplate, matched by their position in the
            // list, so the props must be the same and in the same order as when saved.
            int tileCount = reader.ReadInt32();
            if (tileCount > 0 && ConstantTemplate != null && ConstantTemplate.GenericProps != null)
            {
                for (int j = 0; j < ConstantTemplate.GenericProps.Count; j++)
                {
                    GenericProp prop = ConstantTemplate.GenericProps[j];
                    if (prop is TileProp)
                    {
                        TileProp tile = prop as TileProp;
                        // Each TileProp gets a fresh TileLayer filled from the stream and is then
                        // initialized against it.
                        tile.Layer = new Chasm.Graphics.TileLayer();
                        tile.Layer.Load(reader);
                        tile.Initialize();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fields in exactly the order Save writes them; any difference in order or count
        /// shifts every later read.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            if(reader.ReadString() != version){ throw new Exception("Invalid Version");}
            int obCount = reader.ReadInt32();
            this.ScriptObjects = new List<ScriptObject>();
            
            for (int i = 0; i < obCount; i++)
            {
                ScriptObject scriptObject = new ScriptObject();
                scriptObject.Load(reader);
                ScriptObjects.Add(scriptObject);
            }

            // The behavior is stored as its type name, or as the literal string null when there is
            // none.
            string type = reader.ReadString();
            if(type != "null")
            {
                // Type.ToString gives a name without an assembly, and Type.GetType resolves such
                // names only in the currently executing assembly or the core library; when that
                // fails the load throws.
                Type beh = Type.GetType(type);
                if(beh != null)
                {
                    object o = Activator.CreateInstance(beh);
                    this.RoomBehavior = (IRoomBehavior)o;
                }else
                {
                    throw new Exception("Unknown Roombehavior");
                }
                RoomBehavior.Load(reader);
            }
            this.Id = reader.ReadInt32();
            int tagCount = reader.ReadInt32();
            Tags = new List<string>();
            for (int i = 0; i < tagCount; i++)
            {
                Tags.Add(reader.ReadString());
            }
            IsUnique = reader.ReadBoolean();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            Area = reader.ReadString();
            
            // A boolean flag tells whether a ConstantTemplate follows.
            if (reader.ReadBoolean())
            {
                this.ConstantTemplate = new SpawnTemplate();
                ConstantTemplate.Load(reader);
            }
            int spawnTemps = reader.ReadInt32();
            SpawnTemplates = new List<SpawnTemplate>();
            for (int i = 0; i < spawnTemps; i++)
            {
                SpawnTemplate spawn = new SpawnTemplate();
                spawn.Load(reader);
                SpawnTemplates.Add(spawn);
            }
            Bounds = reader.ReadRectangle();
            CollisionMapWidth = reader.ReadInt32();
            CollisionMapHeight = reader.ReadInt32();
            NoCrates = reader.ReadBoolean();
            IsDarkRoom = reader.ReadBoolean();

            // Save stores the upper bounds of the grid, so the array is one larger in each
            // direction: stored 23 and 12 give a 24 by 13 grid. A template saved without a grid
            // stores -1 and -1, which gives an empty 0 by 0 array.
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();

            CollisionTileMap = new CollisionTile[width+1,height+1];
            for (int i = 0; i <= width; i++)
            {
                for (int j = 0; j <= height; j++)
                {
                    CollisionTileMap[i, j] = CollisionTile.Load(reader);
                }
            }

            PlayerSpawnPoint = reader.ReadVector2();

            // Right doors come before left doors in the stream, matching Save.
            RightDoors = new HashSet<int>();
            LeftDoors = new HashSet<int>();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                RightDoors.Add(reader.ReadInt32());
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                LeftDoors.Add(reader.ReadInt32());
            }

            RoomCountOveride = reader.ReadInt32();
        }
        
        /// <summary>
        /// Replaces every tile in the rectangle from start to end, both corners inclusive, with a
        /// new default CollisionTile; for example, (2,3) to (3,4) replaces four tiles. Points
        /// outside the grid throw an index exception.
        /// </summary>
        [ScriptMethod]
        public void RemoveCollisions(Point start, Point end)
        {
            for (int i = start.X; i <= end.X; i++)
            {
                for (int j = start.Y; j <= end.Y; j++)
                {
                    var tile = new CollisionTile();
                    CollisionTileMap[i, j] = tile;
                }
            }
        }

        /// <summary>
        /// Resets every background and foreground layer. It returns early only when the background
        /// list is null, so the foreground list must exist whenever the background list does.
        /// </summary>
        public void Reset()
        {
            if(TileLayersBackground == null) { return; }
            for (int i = 0; i < TileLayersBackground.Count; i++)
            {
                Chasm.Graphics.Layer layer = TileLayersBackground[i];
                layer.Reset();
            }
            for (int i = 0; i < TileLayersForeground.Count; i++)
            {
                Chasm.Graphics.Layer layer = TileLayersForeground[i];
                layer.Reset();
            }

            
        }

        /// <summary>
        /// Writes the version first, then the script objects, the behavior and the remaining fields
        /// in the fixed order Load reads. Null lists and door sets are written as a count of 0, and
        /// a null Area as an empty string, so loading such data gives empty collections and an
        /// empty Area instead of null.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(version);
            if(ScriptObjects == null)
            {
                writer.Write(0);
            }else
            {
                writer.Write(ScriptObjects.Count);
                for (int i = 0; i < ScriptObjects.Count; i++)
                {
                    ScriptObjects[i].Save(writer);
                }
            }

            if(RoomBehavior != null)
            {
                writer.Write(RoomBehavior.GetType().ToString());
                RoomBehavior.Save(writer);
            }else
            {
                writer.Write("null");
            }
            

            writer.Write(Id);
            if (Tags != null)
            {
                writer.Write(Tags.Count);
                foreach (var tag in Tags)
                {
                    writer.Write(tag);
                }
            }
            else
            {
                writer.Write(0);
            }
            writer.Write(IsUnique);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(this.Area ?? string.Empty);
            if (ConstantTemplate != null)
            {
                writer.Write(true);
                ConstantTemplate.Save(writer);
            }else
            {
                writer.Write(false);
            }

            if (SpawnTemplates != null)
            {
                writer.Write(SpawnTemplates.Count);
                foreach (var sp in SpawnTemplates)
                {
                    sp.Save(writer);
                }
            }
            else
            {
                writer.Write(0);
            }
            writer.Write(Bounds);
            writer.Write(CollisionMapWidth);
            writer.Write(CollisionMapHeight);
            writer.Write(NoCrates);
            writer.Write(IsDarkRoom);
            // Stores GetUpperBound values, the last valid index in each dimension, rather than the
            // lengths.
            if(CollisionTileMap != null)
            {
                int width = CollisionTileMap.GetUpperBound(0);
                int height = CollisionTileMap.GetUpperBound(1);

                writer.Write(width);
                writer.Write(height);

                for (int i = 0; i <= width; i++)
                {
                    for (int j = 0; j <= height; j++)
                    {
                        CollisionTileMap[i, j].Save(writer);
                    }
                }
            }else
            {
                writer.Write(-1);
                writer.Write(-1);
            }

            writer.Write(PlayerSpawnPoint);

            if (RightDoors != null)
            {
                writer.Write(RightDoors.Count);
                foreach (var door in RightDoors)
                {
                    writer.Write(door);
                }
            }else
            {
                writer.Write(0);
            }

            if (LeftDoors != null)
            {
                writer.Write(LeftDoors.Count);
                foreach (var door in LeftDoors)
                {
                    writer.Write(door);
                }
            }else
            {
                writer.Write(0);
            }
            writer.Write(RoomCountOveride);
        }
    }
}
