/*
 * Lists music asset names and loads room templates from binary map files under the game's Content
 * folder, caching each template by map name in the shared Templates dictionary. LoadRoomTemplate
 * reads the main map file through DeserializeRoomTemplate, fills in empty layer lists and sets
 * side-collision flags on tiles before caching it. Tile layer data comes from a separate file and
 * is read only when LoadTileLayers is later called on that template. GetEffect, GetLayer and
 * GetGenericProp turn type name strings into new instances.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Chasm.Util;
using Chasm.Graphics;
using Chasm.Gameplay;
using welsalor.common;

namespace Chasm
{
   
   
   // used to organize and load all content
	public static class Loader
    {
        /// <summary>
        /// Filled by LoadRoomTemplate; a later request for the same name returns the stored
        /// instance, so changes made to it, such as by LoadTileLayers, are seen by every caller.
        /// </summary>
        public static Dictionary<string, RoomTemplate> Templates = new Dictionary<string, RoomTemplate>();

		// ~~~~~~~~~~~~~~~~~~ Music
        public static List<string> LoadMusicNames()
        {
            List<string> test = new List<string>();
            
            // GetFiles with only a pattern searches just this folder and not its subfolders, so
            // only .xnb files directly in Content/music are listed.
            DirectoryInfo directoryCharacter = new DirectoryInfo(string.Format("{0}/Content/music", Utility.GetDirectory()));         

            foreach (FileInfo file in directoryCharacter.GetFiles("*.xnb").Unique()) {

                // get the subfolder, if any, then add filename without extension
                string itemname = string.Format("{0}{1}", file.DirectoryName.Replace(directoryCharacter.FullName, ""), Path.GetFileNameWithoutExtension(file.FullName));
                
                test.Add(itemname);
            }

            return test;
        }
		// ~~~~~~~~~~~~~~~~~~ Rooms
		
        /// <summary>
        /// LoadTileLayers is used to load tiles and explicin tile textures if it
        ///  doesn't happed in the constructor.  Doing it this way allows us to have
        ///  more rooms in the pool.
        /// </summary>
        public static void LoadTileLayers(RoomTemplate room)
        {
            // don't double load stuff
            if (room.TilesInitialized)
            {
                return;
            }

            // Tile data sits next to the map as '<name>.map.tiles.bin'; if that file is absent,
            // nothing is read, but the existing layers are still initialized and the room is still
            // marked as loaded.
            string path = string.Format("{0}/Content/maps/{1}.map.tiles.bin", Utility.GetDirectory(), room.Name);
            if (File.Exists(path))
            {
                try
                {
                    // The whole file is read into memory, and RoomTemplate.LoadLayers then parses
                    // it from the in-memory stream.
                    byte[] data = File.ReadAllBytes(path);
                    var ms = new MemoryStream(data);
                    var br = new BinaryReader(ms);
                    room.LoadLayers(br);
                    br.Dispose();
                    ms.Dispose();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    // The error is printed and rethrown, so TilesInitialized stays false and a
                    // later call reads the file again.
                    throw;
                }
            }



            foreach (Layer layer in room.TileLayersBackground)
            {
                layer.Initialize();
            }

            foreach (Layer layer in room.TileLayersForeground)
            {
                layer.Initialize();
            }

            // Set only after Initialize has run on every background and foreground layer; the
            // early return at the top depends on it.
            room.TilesInitialized = true;
        }

        public static RoomTemplate LoadRoomTemplate(string levelName, bool initialize = true)
        {
            // The bare map name is kept as the cache key and later as rt.Name, because levelName
            // is replaced by the full path below.
            string templateKey = levelName;

            // check if we the template has already been loaded
            if (Templates.ContainsKey (templateKey)) {
                return Templates [templateKey];
            }

            // DeserializeRoomTemplate appends '.bin', so the file read is
            // '<directory>/Content/maps/<name>.map.bin'.
            levelName = string.Format("{0}/Content/maps/{1}.map", Utility.GetDirectory(), levelName);
            RoomTemplate rt = DeserializeRoomTemplate(levelName);
            if (rt == null)
            {
                string s = "Map corrupted or missing: " + (string.IsNullOrEmpty(levelName) ? "null" : levelName);
                Console.WriteLine(s);
                // A missing map file is fatal here; nothing is cached, so a later call for the
                // same name tries again.
                throw new Exception(s);
            }

            //right now this means they were missing from the template and won't be listed
            if (rt.TileLayersBackground == null)
            {
                rt.TileLayersBackground = new List<Layer>();
            }

            if (rt.TileLayersForeground == null)
            {
                rt.TileLayersForeground = new List<Layer>();
            }

            rt.Name = templateKey;

            // fix missing cases
            for (int x = 0; x < rt.CollisionMapWidth; x++)
            {
                for (int y = 0; y < rt.CollisionMapHeight; y++)
                {
                    // All nine one-way shapes get both IgnoreFromLeft and IgnoreFromRight set,
                    // whatever their neighbours are.
                    if (rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway45Left ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway45Right ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway22TopLeft ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway22BottomLeft ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway22TopRight ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.Oneway22BottomRight ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.OnewayLeftCorner ||
                        rt.CollisionTileMap[x, y].CollisionShape == TileShape.OnewayRightCorner)
                    {
                        rt.CollisionTileMap[x, y].IgnoreFromLeft = true;
                        rt.CollisionTileMap[x, y].IgnoreFromRight = true;
                    }

                    // if we have a flat solid surface, make sure that the 45 degree surfaces don't
                    // intersect with the flat surface
                    if (rt.CollisionTileMap[x, y].CollisionShape == TileShape.Solid)
                    {
                        //check left
                        if (x > 0)
                        {
                            // Example: a Solid tile at (3,5) with Ground45Left at (2,5) gets
                            // IgnoreFromLeft; the x > 0 check stops column 0 from reading index
                            // -1, and the width check below does the same on the right edge.
                            if (rt.CollisionTileMap[x - 1, y].CollisionShape == TileShape.Ground45Left ||
                                rt.CollisionTileMap[x - 1, y].CollisionShape == TileShape.Ground22BottomLeft)
                            {
                                rt.CollisionTileMap[x, y].IgnoreFromLeft = true;
                            }
                        }
                        // check right
                        if (x < rt.CollisionMapWidth - 1)
                        {
                            if (rt.CollisionTileMap[x + 1, y].CollisionShape == TileShape.Ground45Right ||
                                rt.CollisionTileMap[x + 1, y].CollisionShape == TileShape.Ground22BottomRight)
                            {
                                rt.CollisionTileMap[x, y].IgnoreFromRight = true;
                            }
                        }
                    } else if (rt.CollisionTileMap [x, y].CollisionShape == TileShape.GroundHalfSolid) {
						// Half-solid tiles get the same treatment, but only when they sit next to
						// the 22-degree top slope pieces.
						if (x > 0) {
							if (rt.CollisionTileMap [x - 1, y].CollisionShape == TileShape.Ground22TopLeft) {
								rt.CollisionTileMap [x, y].IgnoreFromLeft = true;
							}			
						}
						if (x < rt.CollisionMapWidth - 1) {
							if (rt.CollisionTileMap [x + 1, y].CollisionShape == TileShape.Ground22TopRight) {
								rt.CollisionTileMap [x, y].IgnoreFromRight = true;
							}
						}
					}
                }
            }

            // This line is reached only after the cache miss above, so Add never meets an existing
            // key here.
            Templates.Add(templateKey, rt);

            return rt;
        }

        public static RoomTemplate DeserializeRoomTemplate(string levelName)
        {
            RoomTemplate rt = null;

            // Returns null rather than throwing when the file does not exist; LoadRoomTemplate
            // turns that null into an exception.
            string filename = Path.GetFullPath(levelName + ".bin");
            if (File.Exists(filename) == false)
            {
                Console.WriteLine("path={0} does not exist", filename);
            } else
            {
                //reading in the binary file
                FileStream fs = File.OpenRead(filename);
                BinaryReader br = new BinaryReader(fs);
                // RoomTemplate.Load reads its data from the stream, and the reader and file stream
                // are disposed right after.
                rt = new RoomTemplate();
                rt.Load(br);
                br.Dispose();
                fs.Dispose();
            }

            return rt;
        }

        public static ILayerEffect GetEffect(string type)
        {
            // The string must be a name Type.GetType can resolve, such as a namespace-qualified
            // name of a type in this assembly; otherwise it returns null and CreateInstance
            // throws.
            Type layerEffectType = Type.GetType(type);

            ILayerEffect obj = (ILayerEffect)Activator.CreateInstance(layerEffectType);

            return obj;
        }

		public static Layer GetLayer(string type)
        {
            // Only the four layer classes compared below are accepted; any other name, or one that
            // does not resolve, ends in the exception at the bottom.
            Type layType = Type.GetType(type);
            if (layType == typeof(TextureLayer))
            {
                return new TextureLayer();
            }
            else if (layType == typeof(TileLayer))
            {
                return new TileLayer();
            }	else if (layType == typeof(EffectLayer))
			{
				return new EffectLayer ();
			}
			else if (layType == typeof(ShaderLayer))
			{
				return new ShaderLayer ();
			}
            

            throw new Exception("Unkown layer type");
        }
        public static GenericProp GetGenericProp(string type)
        {
            Type t = Type.GetType(type);
            // A name that does not resolve is logged here, and CreateInstance then throws on the
            // null type.
            if (t == null) Console.WriteLine("*****GetGenericProp Missing:" + type);
            GenericProp p = (GenericProp)Activator.CreateInstance(t);

            return p;
        }

        

        
    }
}
