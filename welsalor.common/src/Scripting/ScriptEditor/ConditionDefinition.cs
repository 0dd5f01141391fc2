/*
 * Holds one script-editor condition: the target object's type and id, the member to test, the
 * operator, the expected value and any call arguments. Name renders it as readable text, and Save
 * and Load move the same fields through a binary stream in one fixed order.
 */
using System;
using System.IO;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;

namespace welsalor.common.Scripting.ScriptEditor
{
    [Serializable]
    public class ConditionDefinition
    {
        public int ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string TypeName { get; set; }

        public string Property { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }

        public object[] Parameters { get; set; }

        public ConditionType ConditionType { get; set; }

        /// <summary>
        /// ObjectId -1 marks an unnumbered target, shown as Type.Member; any other id is shown in
        /// brackets, for example "Door[5].IsOpen == True". Arguments are shown only in the -1 form:
        /// with Parameters {3, "a"} you get "Player.HasItem(3,a) == True".
        /// </summary>
        public string Name
        {
            get
            {
                // A null ObjectType gives "None", whatever TypeName holds.
                if (ObjectType != null)
                {
                    if (ObjectId == -1)
                    {
                        if (Parameters != null && Parameters.Length > 0)
                        {
                            string param = String.Format("{0}.{1}(", TypeName, Property);
                            for (int i = 0; i < Parameters.Length; i++)
                            {
                                param += Parameters[i];
                                if ((i + 1) < Parameters.Length)
                                {
                                    param += ",";
                                }
                            }
                            return String.Format("{0}) {1} {2}", param, Operator, Value);
                        }
                        return String.Format("{0}.{1} {2} {3}", TypeName, Property, Operator, Value);
                    }
                    return String.Format("{0}[{4}].{1} {2} {3}", TypeName, Property, Operator, Value, ObjectId);
                }
                return "None";
            }
        }

        /// <summary>
        /// BinaryWriter.Write(string) throws on null, so ObjectType, TypeName, Property and
        /// Operator must all be set before saving. Load reads the fields back in exactly this
        /// order.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(ObjectId);
            writer.Write(ObjectType);
            writer.Write(TypeName);
            writer.Write(Property);
            writer.Write(Operator);
            Extentions.WriteObject(writer, Value);
            Extentions.WriteObjects(writer, Parameters);
            // ConditionType is stored by its enum member name, so renaming a member stops older
            // data from loading through Enum.Parse below.
            writer.Write(ConditionType.ToString());    
        }

        public void Load(BinaryReader reader)
        {
            ObjectId = reader.ReadInt32();
            ObjectType = reader.ReadString();
            TypeName = reader.ReadString();
            Property = reader.ReadString();
            Operator = reader.ReadString();
            Value = Extentions.ReadObject(reader);
            Parameters = Extentions.ReadObjects(reader);
            ConditionType = (ConditionType) Enum.Parse(typeof (ConditionType), reader.ReadString());
        }
    }
}
