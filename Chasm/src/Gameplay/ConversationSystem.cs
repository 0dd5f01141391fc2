/*
 * Keeps each NPC's conversations in a dictionary keyed by NPC name, reads them from a binary file,
 * then fills each conversation's Message list from the "npc" string stores in Database. The static
 * Load opens the .bin file for Filename, or a fallback path when that file is missing, and hands
 * the stream to the instance Load. It then groups the string stores by the NPC and conversation
 * parts of their keys and copies each matching group into the conversation with that name. Lookups
 * scan one NPC's list in order and return the first match. Save writes the layout that the
 * instance Load reads back.
 */
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm.Gameplay
{
    public class ConversationSystem
    {
        public static string Filename = "conversations.json";

        public Dictionary<string, List<Conversation>> ConversationsByNPC =
           new Dictionary<string, List<Conversation>>();

        public bool HasIntializationDialog(string npc)
        {
            // Indexing the dictionary throws KeyNotFoundException when npc has no entry, so
            // callers must pass a loaded NPC name.
            foreach (Conversation conversation in ConversationsByNPC[npc])
            {
                if (conversation.ConversationType != ConversationType.Intialization)
                    continue;
                if (conversation.IsAvailable())
                    return true;
            }
            return false;
        }

        public Conversation GetConversation(string npc, bool isIntialize)
        {
            foreach (Conversation conversation in ConversationsByNPC[npc])
            {
                // When isIntialize is true only Intialization conversations qualify, and when it
                // is false every other type does. The first available one in list order wins, and
                // null means none qualified.
                if (isIntialize != (conversation.ConversationType == ConversationType.Intialization))
                    continue;
                if (conversation.IsAvailable())
                    return conversation;
            }
            return null;
        }

        public Conversation GetConversation(string npc, string name)
        {
            // Matches on name alone and ignores IsAvailable, so it can return a conversation that
            // GetConversation(npc, bool) would skip.
            foreach (Conversation conversation in ConversationsByNPC[npc])
            {
                if (conversation.Name == name)
                    return conversation;
            }
            return null;
        }

        public static ConversationSystem Load()
        {
            ConversationSystem cs = null;
            string dbpath = string.Format("{0}/Content/databases/{1}", Utility.GetDirectory(), Filename);
            string binPath = dbpath + ".bin";
            if (binPath == string.Empty || !File.Exists(binPath))
            {
                binPath = string.Format("{0}/Content/Databases/OverWorld/OverWorld.json.bin", Utility.GetDirectory());
            }

            // Whichever path was chosen must exist, because File.Open in FileMode.Open throws on a
            // missing file.
            using (var reader = new BinaryReader(File.Open(binPath, FileMode.Open, FileAccess.Read)))
            {
                cs = new ConversationSystem();
                cs.Load(reader);
            }

            if (cs == null)
                cs = new ConversationSystem();
            ////Begin Loadtime database format mapping.
            Dictionary<string, Dictionary<string, List<StringStore>>> npc = new Dictionary<string, Dictionary<string, List<StringStore>>>();
            foreach (KeyValuePair<string, StringStore> storeKvp in Database.StringStores)
            {
                var key = storeKvp.Key;
                var store = storeKvp.Value;
                if (store.Category != "npc") continue;
                // A key needs at least two underscores or Substring gets a negative length and
                // throws. Example: "guard_hello_01" gives first=5 and last=11, so npcName is
                // "guard" and convName is Substring(6, 5), "hello". The text after the last
                // underscore is dropped.
                var first = key.IndexOf("_");
                var last = key.LastIndexOf("_");
                var npcName = key.Substring(0, first);
                var convName = key.Substring(first + 1, last - (first + 1));
                if (!npc.ContainsKey(npcName))
                    npc.Add(npcName, new Dictionary<string, List<StringStore>>());
                if (!npc[npcName].ContainsKey(convName))
                    npc[npcName].Add(convName, new List<StringStore>());
                // Stores are appended in the order Database.StringStores enumerates them, and that
                // order becomes the line order of Message.
                npc[npcName][convName].Add(store);
            }

            foreach (var npcName in cs.ConversationsByNPC.Keys)
            {
                if (!npc.ContainsKey(npcName)) continue;
                foreach (Conversation conversation in cs.ConversationsByNPC[npcName])
                {
                    if (!npc[npcName].ContainsKey(conversation.Name)) continue;
                    // Message is replaced only when stores exist for this NPC and conversation
                    // name. Otherwise the value read from the binary data stays.
                    conversation.Message = new List<StringStore>();
                    foreach (StringStore store in npc[npcName][conversation.Name])
                        conversation.Message.Add(store);
                }
            }
            return cs;
        }

      public void Save(System.IO.BinaryWriter writer)
        {
            // Layout: NPC count, then for each NPC its name, its conversation count and each
            // conversation's own record.
            writer.Write(ConversationsByNPC.Count);
            foreach (string name in ConversationsByNPC.Keys)
            {
                writer.Write(name);
                List<Conversation> list = ConversationsByNPC[name];
                writer.Write(list.Count);
                foreach (Conversation convo in list)
                {
                    convo.Save(writer);
                }
            }
        }

        public void Load(System.IO.BinaryReader reader)
        {
            // Clearing first makes a reload replace the contents instead of merging. A duplicate
            // NPC name in the stream would make Add throw.
            ConversationsByNPC.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                int subCount = reader.ReadInt32();
                List<Conversation> list = new List<Conversation>();
                ConversationsByNPC.Add(name, list);
                for (int j = 0; j < subCount; j++)
                {
                    Conversation convo = new Conversation();
                    convo.Load(reader);
                    list.Add(convo);
                }
            }
        }
    }
}
