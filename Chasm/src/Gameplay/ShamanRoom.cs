/*
 * Holds editor data for a boss room. PathList is a named list of points, saved as a count followed
 * by the points. ShamanRoom extends BossRoom with editable paths, three spawn points and camera
 * bounds, and writes them after the base class data in the same order in Save and Load. When the
 * room activates, it shows the "BG Mid Dark" background layer only if the "key_shadowgem" save
 * flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using System.IO;
using welsalor.common;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    public class PathList
    {
        public string Name { get; set; }
        public List<Vector2> Path { get; set; }
        /// <summary>
        /// OffsetIndex appears only in Title. Save and Load do not write it, so it resets after a
        /// reload.
        /// </summary>
        public int OffsetIndex { get; set; }

        public string Title
        {
            get
            {
                return Name + " oi:" + OffsetIndex;
            }
        }

        public PathList()
        {
            Path = new List<Vector2>();
        }

        public void Save(BinaryWriter writer)
        {
            // A null Name is written as an empty string, so it is no longer null after a reload.
            writer.Write(Name ?? string.Empty);
            // The count tells Load how many vectors follow. For example, three points write the
            // int 3 and then three vectors.
            writer.Write(Path.Count);
            foreach (var vector in Path)
                writer.Write(vector);
        }

        public void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            // Clearing first keeps a reused instance from appending to its old points.
            Path.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Vector2 vector = reader.ReadVector2();
                Path.Add(vector);
            }
        }
    }

    public class ShamanRoom : BossRoom, ICameraBounds
    {
        /// <summary>
        /// Set in Intialize and used by Activate, so Intialize must run before Activate.
        /// </summary>
        private RoomInstance instance;

        [AllowEdit]
        public Rectangle CameraBounds { get; set; }

        [AllowEdit]
        public bool OffsetCamera { get; set; }

        [AllowEdit]
        public List<PathList> PathList { get; set; }
        [AllowEdit]
        public Vector2 SpawnLeft { get; set; }
        [AllowEdit]
        public Vector2 SpawnCenter { get; set; }
        [AllowEdit]
        public Vector2 SpawnRight { get; set; }

        public ShamanRoom()
            :base()
        {
            PathList = new List<PathList>();  
        }

        public override void Intialize(RoomInstance instance)
        {
            this.instance = instance;
            base.Intialize(instance);
        }

        public override void Activate()
        {
            for (int i = 0; i < instance.TileLayersBackground.Count; i++)
            {
                var layer = instance.TileLayersBackground[i] as TextureLayer;
                // Only the first layer with this name is changed, because break ends the search.
                if (layer != null && layer.Name == "BG Mid Dark")
                {
                    bool show = GlobalShare.WorldSaveState.GetBoolValue("key_shadowgem");
                    layer.IsVisible = show;
                    break;
                }
            }

            base.Activate();
        }

        public override void Save(BinaryWriter writer)
        {
            // Base class data comes first, and Load reads the fields back in exactly this
            // sequence.
            base.Save(writer);
            writer.Write(PathList.Count);
            foreach (var p in PathList)
                p.Save(writer);
            writer.Write(SpawnLeft);
            writer.Write(SpawnCenter);
            writer.Write(SpawnRight);
            writer.Write(CameraBounds);
            writer.Write(OffsetCamera);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // Loaded entries are appended to the list the constructor created, without clearing
            // it.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var pl = new PathList();
                pl.Load(reader);
                PathList.Add(pl);
            }
            SpawnLeft = reader.ReadVector2();
            SpawnCenter = reader.ReadVector2();
            SpawnRight = reader.ReadVector2();
            CameraBounds = reader.ReadRectangle();
            OffsetCamera = reader.ReadBoolean();
        }
    }
}
