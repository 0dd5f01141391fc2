/*
 * Describes one script step, a method named by MethodName on the object found by type and id,
 * together with its stored arguments. Name gives display text, and Save and Load stream the fields
 * in matching order.
 */
using System;
using System.IO;
using welsalor.common.Scripting.Interfaces;

namespace welsalor.common.Scripting.ScriptEditor
{
    [Serializable]
    public class ScriptAction
    {
        public int ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string TypeName { get; set; }

        public string MethodName { get; set; }

        public object[] Parameters { get; set; }

        public bool IsAsync { get; set; }

        [JsonIgnore]
        public string Name
        {
            // ObjectId -1 gives "Type.Method", and any other id gives "Type[id].Method". A null
            // ObjectType gives "Unknown".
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

        /// <summary>
        /// IsAsync is not part of the binary form, so it keeps its default of false after Load.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(ObjectId);
            writer.Write(ObjectType);
            writer.Write(TypeName);
            writer.Write(MethodName);
            Extentions.WriteObjects(writer, Parameters);
        }

        public void Load(BinaryReader reader)
        {
            ObjectId = reader.ReadInt32();
            ObjectType = reader.ReadString();
            TypeName = reader.ReadString();
            MethodName = reader.ReadString();
            Parameters = Extentions.ReadObjects(reader);
        }
    }
}
