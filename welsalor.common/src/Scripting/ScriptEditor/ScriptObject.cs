/*
 * Holds a named list of ScriptEvent triggers and saves or loads it in binary as the name string,
 * then a trigger count, then each trigger in turn. Save and Load must keep this same order or the
 * reader falls out of step.
 */
using System.Collections.Generic;
using System.IO;
using welsalor.common.Scripting.Interfaces;

namespace welsalor.common.Scripting.ScriptEditor
{
    [System.Serializable]
    public class ScriptObject : IBinarySaveLoad
    {
        public ScriptObject()
        {
            Name = "Script1";
            Triggers = new List<ScriptEvent>();
        }

        public string Name { get; set; }
        public List<ScriptEvent> Triggers { get; set; }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Name);

            if (Triggers != null)
            {
                writer.Write(Triggers.Count);
                foreach (var trigger in Triggers)
                {
                    trigger.Save(writer);
                }
            }
            else
            {
                // A null list is written as count zero, so a later Load gives back an empty list,
                // never null.
                writer.Write(0);
            }
        }

        public void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            int trigCount = reader.ReadInt32();
            Triggers = new List<ScriptEvent>();

            for (int i = 0; i < trigCount; i++)
            {
                var scrEve = new ScriptEvent();
                scrEve.Load(reader);
                Triggers.Add(scrEve);
            }
        }

        public ScriptObject Clone()
        {
            // Shallow copy: the clone shares the same Triggers list and the same ScriptEvent
            // objects with the original.
            return (ScriptObject) MemberwiseClone();
        }
    }
}
