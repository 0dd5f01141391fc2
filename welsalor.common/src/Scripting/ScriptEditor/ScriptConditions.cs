/*
 * One condition group: every entry in Conditions must hold, and then Actions run, otherwise
 * ElseActions run. ScriptEngine.Load turns these lists into validators and script series. Save
 * writes the actions, then the else actions, then the conditions, each as a count followed by its
 * items, and Load reads them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using welsalor.common.Scripting.Interfaces;

namespace welsalor.common.Scripting.ScriptEditor
{
    [Serializable]
    public class ScriptConditions : IBinarySaveLoad
    {
        /// <summary>
        /// Shared by every read of Name and cleared before each build, so text from an earlier read
        /// never carries over.
        /// </summary>
        [JsonIgnore] private readonly StringBuilder builder = new StringBuilder();
        private string _name;


        public ScriptConditions()
        {
            ElseActions = new List<ScriptAction>();
            Actions = new List<ScriptAction>();
            Conditions = new List<ConditionDefinition>();
        }

        /// <summary>
        /// A name set explicitly wins. Otherwise the condition names are joined, for example "A.x
        /// == 1 AND B[2].y &gt; 0". With no conditions the result is "None". _name is not saved, so
        /// after a binary round trip the joined form comes back.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(_name))
                {
                    if (Conditions.Count == 0)
                    {
                        return "None";
                    }

                    builder.Clear();
                    for (int i = 0; i < Conditions.Count; i++)
                    {
                        builder.Append(Conditions[i].Name);
                        if (i != Conditions.Count - 1)
                        {
                            builder.Append(" AND ");
                        }
                    }
                    return builder.ToString();
                }
                return _name;
            }
            set { _name = value; }
        }

        public List<ScriptAction> Actions { get; set; }

        public List<ConditionDefinition> Conditions { get; set; }

        public List<ScriptAction> ElseActions { get; set; }

        /// <summary>
        /// A null list is written as a count of 0, so Load rebuilds it as an empty list rather than
        /// null.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            if (Actions != null)
            {
                writer.Write(Actions.Count);
                foreach (var action in Actions)
                {
                    action.Save(writer);
                }
            }
            else
            {
                writer.Write(0);
            }

            if (ElseActions != null)
            {
                writer.Write(ElseActions.Count);
                foreach (var action in ElseActions)
                {
                    action.Save(writer);
                }
            }
            else
            {
                writer.Write(0);
            }

            if (Conditions != null)
            {
                writer.Write(Conditions.Count);
                foreach (var condition in Conditions)
                {
                    condition.Save(writer);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// All three lists are replaced, so any content held before the load is discarded and not
        /// merged.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Actions = new List<ScriptAction>();
            ElseActions = new List<ScriptAction>();
            Conditions = new List<ConditionDefinition>();

            int actionCount = reader.ReadInt32();
            for (int i = 0; i < actionCount; i++)
            {
                var action = new ScriptAction();
                action.Load(reader);
                Actions.Add(action);
            }

            actionCount = reader.ReadInt32();
            for (int i = 0; i < actionCount; i++)
            {
                var ea = new ScriptAction();
                ea.Load(reader);
                ElseActions.Add(ea);
            }

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var condition = new ConditionDefinition();
                condition.Load(reader);
                Conditions.Add(condition);
            }
        }
    }
}
