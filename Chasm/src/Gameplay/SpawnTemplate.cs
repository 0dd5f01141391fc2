/*
 * Groups a room's props, triggers, spawn points and spawn zones, and stores them in a binary
 * stream after the name, in that order, with each list preceded by its count. Props are written
 * with their full type name, so Load can recreate the right subclass through Loader.GetGenericProp
 * before the prop reads its own data. The two lookup methods return the first prop of a type,
 * either by exact type or including subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Chasm.Scripting;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Holds the props, triggers, spawn points and spawn zones of a room
    /// </summary>
    public class SpawnTemplate
    {
        public List<GenericProp> GenericProps { get; set; }
        public string Name { get; set; }
        public List<SpawnPoint> SpawnPoints { get; set; }
        public List<SpawnZone> SpawnZones { get; set; }
        public List<Trigger> Triggers { get; set; }

        /// <summary>
        /// Creates fresh lists before reading, so earlier contents are replaced and every list ends
        /// up non-null even when its count is 0.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            this.Name = reader.ReadString();
            this.GenericProps = new List<GenericProp>();
            this.Triggers = new List<Chasm.Scripting.Trigger>();
            this.SpawnPoints = new List<Chasm.Gameplay.SpawnPoint>();
            this.SpawnZones = new List<Chasm.Gameplay.SpawnZone>();

            int propCount = reader.ReadInt32();
            for (int i = 0; i < propCount; i++)
            {
                var prop = Loader.GetGenericProp(reader.ReadString());
                prop.Load(reader);
                this.GenericProps.Add(prop);
            }


            int triggerCount = reader.ReadInt32();
            for (int i = 0; i < triggerCount; i++)
            {
                Trigger trigger = new Trigger();
                trigger.Load(reader);
                Triggers.Add(trigger);
            }


            int spawnPointCount = reader.ReadInt32();
            for (int i = 0; i < spawnPointCount; i++)
            {
                var sp = new SpawnPoint();
                sp.Load(reader);
                this.SpawnPoints.Add(sp);
            }

            int spawnZoneCount = reader.ReadInt32();
            for (int i = 0; i < spawnZoneCount; i++)
            {
                SpawnZone sz = new SpawnZone();
                sz.Load(reader);
                this.SpawnZones.Add(sz);
            }
        }

        /// <summary>
        /// Mirrors the order Load reads. A null list is written as 0, so it loads back as an empty
        /// list. A null Name is replaced by an empty string on this object before writing.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            if (Name == null) { Name = string.Empty; }
            writer.Write(Name);

            if (GenericProps != null)
            {
                writer.Write(this.GenericProps.Count);
                foreach (var prop in this.GenericProps)
                {
                    writer.Write(prop.GetType().ToString());
                    prop.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }

            if (Triggers != null)
            {
                writer.Write(Triggers.Count);
                foreach (var trigger in Triggers)
                {
                    trigger.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }
            if (SpawnPoints != null)
            {
                writer.Write(this.SpawnPoints.Count);
                foreach (var sp in this.SpawnPoints)
                {
                    sp.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }

            if (SpawnZones != null)
            {
                writer.Write(this.SpawnZones.Count);
                foreach (var sz in this.SpawnZones)
                {
                    sz.Save(writer);
                }
            }else
            {
                writer.Write(0);
            }

        }

        /// <summary>
        /// Matches only props whose runtime type is exactly T, so a subclass of T is skipped;
        /// returns null when none match or the list is null.
        /// </summary>
        public T GetFirstProp<T>() where T : GenericProp
        {
            Type t = typeof (T);

            if (GenericProps != null)
            {
                for (int i = 0; i < GenericProps.Count; i++)
                {
                    if(GenericProps[i].GetType() == t)
                    {
                        return GenericProps[i] as T;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Also matches subclasses of T. For example, asking for GenericProp returns the first prop
        /// of any kind, while GetFirstProp&lt;GenericProp&gt; returns only a prop whose type is
        /// exactly GenericProp.
        /// </summary>
        public T GetFirstDerivedProp<T>() where T : GenericProp
        {
            Type t = typeof(T);

            if (GenericProps != null)
            {
                for (int i = 0; i < GenericProps.Count; i++)
                {
                    if (t.IsInstanceOfType(GenericProps[i]))
                    {
                        return GenericProps[i] as T;
                    }
                }
            }
            return default(T);
        }
    }
}
