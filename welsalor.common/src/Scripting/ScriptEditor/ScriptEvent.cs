/*
 * A trigger: the event named by MethodName on the object found by ObjectType and ObjectId, with
 * the condition groups that run when it fires. ScriptEngine.Load reads these to attach handlers.
 * Binary Save and Load cover only the groups, the id and the three names. Parameters, IsAsync,
 * ReturnType and OperatorName are not streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common.Scripting.Interfaces;

namespace welsalor.common.Scripting.ScriptEditor
{
    [Serializable]
    public class ScriptEvent
    {
        /// <summary>
        /// Serialized first by Save and read first by Load, ahead of the identifying fields.
        /// </summary>
        public List<ScriptConditions> Conditions;

        public ScriptEvent()
        {
            Conditions = new List<ScriptConditions>();
        }

        public int ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string TypeName { get; set; }

        public string MethodName { get; set; }

        public object[] Parameters { get; set; }

        public bool IsAsync { get; set; }

        public string ReturnType { get; set; }

        public string OperatorName { get; set; }

        /// <summary>
        /// An unset ObjectType comes back from Load as an empty string, not null, so after a round
        /// trip this shows "." or "Type." instead of "Unknown".
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get
            {
                if (ObjectType != null)
                {
                    if (ObjectId == -1)
                    {
                        return String.Format("{0}.{1}", TypeName, MethodName);
                    }
                    return String.Format("{0}[{2}].{1}", TypeName, MethodName, ObjectId);
                }
                return "Unknown";
            }
        }

        [JsonIgnore]
        public string ShortName
        {
            get
            {
                if (ObjectType != null)
                {
                    return MethodName;
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// A null Conditions list is written as a count of 0.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            if (Conditions != null)
            {
                writer.Write(Conditions.Count);
                foreach (var scriptConditions in Conditions)
                {
                    scriptConditions.Save(writer);
                }
            }
            else
            {
                writer.Write(0);
            }
            writer.Write(ObjectId);
            // BinaryWriter.Write(string) throws on null, so unset fields are written as empty
            // strings.
            writer.Write(ObjectType ?? string.Empty);
            writer.Write(TypeName ?? string.Empty);
            writer.Write(MethodName ?? string.Empty);
        }

        /// <summary>
        /// Conditions is replaced with a fresh list before reading, so earlier groups are
        /// discarded.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Conditions = new List<ScriptConditions>();
            for (int i = 0; i < count; i++)
            {
                var sc = new ScriptConditions();
                sc.Load(reader);
                Conditions.Add(sc);
            }
            ObjectId = reader.ReadInt32();
            ObjectType = reader.ReadString();
            TypeName = reader.ReadString();
            MethodName = reader.ReadString();
        }
    }
}
