using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// One NPC conversation: its lines, the actions run before and after it, the conversations a
    /// yes, a no or the last line lead to, and the world variables that decide when it is offered.
    /// <para>File format (conversations.json.bin, read by Load in this order, written by Save):
    /// string Name, int32 ConversationType, int32 PreAction, int32 PostAction (SpecialAction),
    /// string YesCommand, string NoCommand, string ForwardCommand, string RequiredVariable,
    /// string ExcludedVariable, string FinishVariable, int32 line count, then each line's string
    /// key in Database.StringStores. Empty strings mean "none".</para>
    /// </summary>
    public class Conversation
    {
        public string Name = string.Empty;
        public ConversationType ConversationType;
        public List<StringStore> Message = new List<StringStore>();

        /// <summary>
        /// Run on the NPC when the conversation opens and when it ends.
        /// </summary>
        public SpecialAction PreAction;
        public SpecialAction PostAction;

        /// <summary>
        /// Names of the conversations a yes or a no answer to the last line leads to; with either
        /// set, the last line asks the question.
        /// </summary>
        public string YesCommand = string.Empty;
        public string NoCommand = string.Empty;

        /// <summary>
        /// The conversation that follows on from the last line without a question.
        /// </summary>
        public string ForwardCommand = string.Empty;

        /// <summary>
        /// The conversation is offered only once this world variable is true.
        /// </summary>
        public string RequiredVariable = string.Empty;

        /// <summary>
        /// The conversation is no longer offered once this world variable is true.
        /// </summary>
        public string ExcludedVariable = string.Empty;

        /// <summary>
        /// Set true in the world save when the conversation is finished.
        /// </summary>
        public string FinishVariable = string.Empty;

        private List<string> _messageKeys = new List<string>();

        public bool IsAvailable()
        {
            if (!string.IsNullOrEmpty(RequiredVariable) && !GlobalShare.WorldSaveState.GetBoolValue(RequiredVariable))
                return false;
            if (!string.IsNullOrEmpty(ExcludedVariable) && GlobalShare.WorldSaveState.GetBoolValue(ExcludedVariable))
                return false;
            return true;
        }

        /// <summary>
        /// Called as the talk leaves this conversation. complete is false when it only runs on into
        /// its ForwardCommand; the conversation then counts as finished once the chain ends.
        /// </summary>
        public void Finish(NPC npc, bool complete)
        {
            if (complete && !string.IsNullOrEmpty(FinishVariable))
                GlobalShare.WorldSaveState.SetVarible(FinishVariable, true);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write((int)ConversationType);
            writer.Write((int)PreAction);
            writer.Write((int)PostAction);
            writer.Write(YesCommand ?? string.Empty);
            writer.Write(NoCommand ?? string.Empty);
            writer.Write(ForwardCommand ?? string.Empty);
            writer.Write(RequiredVariable ?? string.Empty);
            writer.Write(ExcludedVariable ?? string.Empty);
            writer.Write(FinishVariable ?? string.Empty);
            writer.Write(_messageKeys.Count);
            foreach (string key in _messageKeys)
                writer.Write(key);
        }

        /// <summary>
        /// Lines whose key is not in Database.StringStores are left out.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            ConversationType = (ConversationType)reader.ReadInt32();
            PreAction = (SpecialAction)reader.ReadInt32();
            PostAction = (SpecialAction)reader.ReadInt32();
            YesCommand = reader.ReadString();
            NoCommand = reader.ReadString();
            ForwardCommand = reader.ReadString();
            RequiredVariable = reader.ReadString();
            ExcludedVariable = reader.ReadString();
            FinishVariable = reader.ReadString();
            int count = reader.ReadInt32();
            _messageKeys = new List<string>(count);
            Message = new List<StringStore>(count);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                _messageKeys.Add(key);
                if (Database.StringStores.ContainsKey(key))
                    Message.Add(Database.StringStores[key]);
            }
        }
    }
}
