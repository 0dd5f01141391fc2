using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;

namespace WorldGen
{
	/// <summary>
	/// Writes the world data a new game reads (Content/maps and Content/databases) from the plain
	/// text description in world.txt:
	/// <code>dotnet run --project tools/WorldGen -- tools/WorldGen/world.txt Chasm/Content</code>
	/// The game's own classes write what they can save (RoomTemplate, RoomDefinition, WorldSettings,
	/// RoomManager); the formats the game only reads (tile layers, conversations) are written here
	/// in the order their Load methods read them.
	/// </summary>
	public static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2) {
				Console.Error.WriteLine("usage: WorldGen <world.txt> <Content folder>");
				return 2;
			}
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var world = new WorldText();
			world.Parse(File.ReadAllLines(args[0]));
			world.Write(args[1]);
			return 0;
		}
	}

	/// <summary>
	/// The parsed description. Each line is a keyword and its words (see world.txt's head);
	/// a map's legend and rows follow its "map" line up to the next blank line.
	/// </summary>
	public class WorldText
	{
		readonly List<MapText> m_maps = new List<MapText>();
		readonly Dictionary<int, RoomDefinition> m_rooms = new Dictionary<int, RoomDefinition>();
		readonly List<string[]> m_links = new List<string[]>();
		readonly RoomManager m_tags = new RoomManager();
		readonly WorldSettings m_settings = new WorldSettings();
		readonly Dictionary<string, List<string[]>> m_talks = new Dictionary<string, List<string[]>>();

		public void Parse(string[] lines)
		{
			MapText map = null;
			foreach (var raw in lines) {
				var line = raw.Trim();
				// A comment is "#" and a blank; map rows hold no blanks.
				if (line == "#" || line.StartsWith("# ")) {
					continue;
				}
				if (line.Length == 0) {
					map = null;
					continue;
				}
				if (map != null) {
					map.Add(line);
					continue;
				}
				var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				var rest = words.Skip(1).ToArray();
				switch (words[0]) {
					case "map":
						map = new MapText(rest);
						// like=<map>: the rows and legend of a map above.
						foreach (var like in Values.Pairs(rest).Where(p => p.Key == "like")) {
							m_maps.Single(m => m.Name == like.Value).CopyTo(map);
						}
						m_maps.Add(map);
						break;
					case "room":
					case "dungeon":
						AddRoom(words[0] == "dungeon", rest);
						break;
					case "link":
						m_links.Add(rest);
						break;
					case "tag":
						m_tags.RoomTags.Add(rest[0], rest.Skip(1).ToList());
						break;
					case "settings":
						foreach (var pair in Values.Pairs(rest)) {
							Values.Set(m_settings, pair.Key, pair.Value);
						}
						break;
					case "variable":
						m_settings.OWVariableSettings.Add(new OWVariable { Variable = rest[0], Value = rest[1] });
						break;
					case "talk":
						if (!m_talks.ContainsKey(rest[0])) {
							m_talks.Add(rest[0], new List<string[]>());
						}
						m_talks[rest[0]].Add(rest.Skip(1).ToArray());
						break;
					default:
						throw new InvalidDataException("unknown line: " + line);
				}
			}
		}

		/// <summary>
		/// room|dungeon &lt;id&gt; &lt;map name, or - for a dungeon&gt; &lt;area&gt; &lt;x,y&gt; [start]
		/// [dungeon=id] [rooms=tag] [caps=tag]
		/// </summary>
		void AddRoom(bool dungeon, string[] words)
		{
			var definition = new RoomDefinition {
				Id = int.Parse(words[0]),
				RoomName = dungeon ? null : words[1],
				Area = words[2],
				EditorLocation = Values.ParsePoint(words[3]),
				RoomDefinitionType = dungeon ? RoomDefinitionType.Dungeon : RoomDefinitionType.Room,
				IsStartingRoom = words.Contains("start"),
			};
			definition.Initilaize();
			foreach (var pair in Values.Pairs(words)) {
				var rules = definition.DungeonDefinition;
				switch (pair.Key) {
					case "dungeon":
						definition.DungeonId = int.Parse(pair.Value);
						break;
					case "rooms":
						rules.Tags.Add(new TagDefinition { Tag = pair.Value, Condition = TagCondition.MustHave });
						break;
					case "caps":
						rules.EndCapTags.Add(new TagDefinition { Tag = pair.Value, Condition = TagCondition.MustHave });
						break;
				}
			}
			m_rooms.Add(definition.Id, definition);
		}

		/// <summary>
		/// link &lt;room A&gt; R&lt;row&gt; &lt;room B&gt; L&lt;row&gt;: A's right door at that screen row leads
		/// to B's left door, and back; link &lt;room A&gt; C&lt;prop id&gt; &lt;room B&gt; C&lt;prop id&gt;: A's door
		/// prop leads to B's, and back.
		/// </summary>
		void AddLink(string[] words)
		{
			var a = m_rooms[int.Parse(words[0])];
			var b = m_rooms[int.Parse(words[2])];
			var doorA = int.Parse(words[1].Substring(1));
			var doorB = int.Parse(words[3].Substring(1));
			if (words[1][0] == 'C') {
				a.CustomLinks.Add(new RoomLink { Id = doorA, DestinationRoomId = b.Id, DestinationLinkId = doorB, LinkDirection = LinkDirection.Custom });
				b.CustomLinks.Add(new RoomLink { Id = doorB, DestinationRoomId = a.Id, DestinationLinkId = doorA, LinkDirection = LinkDirection.Custom });
				return;
			}
			a.RightLinks.Add(new RoomLink { Id = doorA, DestinationRoomId = b.Id, DestinationLinkId = doorB, LinkDirection = LinkDirection.Right });
			b.LeftLinks.Add(new RoomLink { Id = doorB, DestinationRoomId = a.Id, DestinationLinkId = doorA, LinkDirection = LinkDirection.Left });
		}

		public void Write(string content)
		{
			var maps = Path.Combine(content, "maps");
			var databases = Path.Combine(content, "databases");
			Directory.CreateDirectory(maps);
			Directory.CreateDirectory(Path.Combine(databases, "overworld"));

			var templates = new Dictionary<string, RoomTemplate>();
			var propId = 0;
			foreach (var map in m_maps) {
				var template = map.Build(ref propId);
				templates.Add(map.Name, template);
				var bytes = Save(template.Save);
				File.WriteAllBytes(Path.Combine(maps, map.Name + ".map.bin"), bytes);
				File.WriteAllBytes(Path.Combine(maps, map.Name + ".map.tiles.bin"), Save(map.SaveLayers));
				// The game's reader must take back exactly what was written.
				var check = new RoomTemplate();
				check.Load(new BinaryReader(new MemoryStream(bytes)));
				if (!Save(check.Save).SequenceEqual(bytes)) {
					throw new InvalidDataException("map does not read back: " + map.Name);
				}
			}

			foreach (var room in m_rooms.Values.Where(r => r.RoomDefinitionType == RoomDefinitionType.Room)) {
				room.RoomTemplateId = templates[room.RoomName].Id;
			}
			foreach (var link in m_links) {
				AddLink(link);
			}
			File.WriteAllBytes(Path.Combine(databases, "overworld", "overworld.json.bin"), Save(writer => {
				writer.Write(m_rooms.Count);
				foreach (var room in m_rooms.Values) {
					writer.Write(room.Id);
					room.Save(writer);
				}
				// No transition rooms between areas.
				writer.Write(0);
				m_settings.Save(writer);
			}));
			File.WriteAllBytes(Path.Combine(databases, "roommanager.json.bin"), Save(m_tags.Save));
			File.WriteAllBytes(Path.Combine(databases, "conversations.json.bin"), Save(SaveConversations));

			var conversations = new ConversationSystem();
			conversations.Load(new BinaryReader(File.OpenRead(Path.Combine(databases, "conversations.json.bin"))));
			Console.WriteLine("Wrote {0} maps, {1} rooms, {2} tags and {3} talking NPCs under {4}",
				m_maps.Count, m_rooms.Count, m_tags.RoomTags.Count, conversations.ConversationsByNPC.Count, content);
		}

		static byte[] Save(Action<BinaryWriter> save)
		{
			using (var stream = new MemoryStream()) {
				var writer = new BinaryWriter(stream);
				save(writer);
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// talk &lt;dialogue key&gt; &lt;name&gt; [init] [yes=name] [no=name] [next=name] [needs=var]
		/// [not=var] [sets=var] [pre=|post=SpecialActionN] : &lt;string store keys of the lines&gt;, written in the order
		/// Conversation.Load reads.
		/// </summary>
		void SaveConversations(BinaryWriter writer)
		{
			writer.Write(m_talks.Count);
			foreach (var npc in m_talks) {
				writer.Write(npc.Key);
				writer.Write(npc.Value.Count);
				foreach (var words in npc.Value) {
					var colon = Array.IndexOf(words, ":");
					var head = words.Take(colon).ToArray();
					var options = Values.Pairs(head).ToDictionary(p => p.Key, p => p.Value);
					Func<string, string> option = key => options.ContainsKey(key) ? options[key] : string.Empty;
					writer.Write(head[0]);
					writer.Write((int)(head.Contains("init") ? ConversationType.Intialization : ConversationType.None));
					writer.Write((int)(options.ContainsKey("pre") ? Enum.Parse<SpecialAction>(options["pre"]) : SpecialAction.None));
					writer.Write((int)(options.ContainsKey("post") ? Enum.Parse<SpecialAction>(options["post"]) : SpecialAction.None));
					writer.Write(option("yes"));
					writer.Write(option("no"));
					writer.Write(option("next"));
					writer.Write(option("needs"));
					writer.Write(option("not"));
					writer.Write(option("sets"));
					var keys = words.Skip(colon + 1).ToArray();
					writer.Write(keys.Length);
					foreach (var key in keys) {
						writer.Write(key);
					}
				}
			}
		}
	}
}
