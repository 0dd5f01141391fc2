using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Chasm;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.ScriptEditor;

namespace WorldGen
{
	/// <summary>
	/// One map: "map &lt;name&gt; &lt;id&gt; &lt;area&gt; [tags=a,b] [layers=-,#,...] [front=-,...] [fx=type] [like=map]", then its legend lines ("&lt;letter&gt; &lt;type&gt; [Field=value ...] [dx=]
	/// [dy=]", or "&lt;letter&gt; enemy &lt;type&gt;") and its rows, one character a 16 px tile:
	/// '#' solid, '-' one-way, '.' empty, '@' the player's spawn, a legend letter an empty tile
	/// with that prop standing on the tile's floor (its bottom centre, moved by dx, dy). A screen
	/// is 24 x 13 tiles (rows past whole screens only draw, as the main menu's shaft does); an
	/// open tile in a side column makes a door at that screen row. A legend line "! &lt;type&gt;
	/// [Field=value ...]" is the room's behaviour; "&lt;letter&gt; trigger Id= size=w,h" a script trigger
	/// of w x h pixels up from the tile's floor; a tile prop (a secret wall) covers size=w,h tiles
	/// down and right of its letter; "fx=&lt;effect type&gt;" a foreground effect layer over the map.
	/// "on &lt;type&gt; &lt;id&gt; &lt;event&gt; [if &lt;variable&gt;] : &lt;type&gt; &lt;id&gt; &lt;method&gt; [; ...]" is a room script:
	/// on that object's event (while the world variable is set) the objects' methods run.
	/// </summary>
	public class MapText
	{
		const int ScreenColumns = RoomTemplate.CollisionMapBaseWidth;
		const int ScreenRows = RoomTemplate.CollisionMapBaseHeight;

		public readonly string Name;
		readonly int m_id;
		readonly string m_area;
		readonly List<string> m_tags = new List<string>();
		const string Sheet = "placeholder";
		readonly string[] m_layers = { "#" };
		readonly string[] m_front = { };
		readonly Dictionary<char, string[]> m_legend = new Dictionary<char, string[]>();
		readonly List<string> m_rows = new List<string>();
		readonly List<string> m_scripts = new List<string>();
		readonly List<Rectangle> m_tileProps = new List<Rectangle>();
		string m_effect;

		public MapText(string[] words)
		{
			Name = words[0];
			m_id = int.Parse(words[1]);
			m_area = words[2];
			foreach (var pair in Values.Pairs(words)) {
				switch (pair.Key) {
					case "tags":
						m_tags.AddRange(pair.Value.Split(','));
						break;
					case "layers":
						m_layers = pair.Value.Split(',');
						break;
					case "front":
						m_front = pair.Value.Split(',');
						break;
					case "fx":
						m_effect = pair.Value;
						break;
				}
			}
		}

		public void Add(string line)
		{
			if (line.StartsWith("on ")) {
				m_scripts.Add(line);
			} else if (line.Length > 1 && line[1] == ' ') {
				m_legend.Add(line[0], line.Substring(2).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			} else {
				m_rows.Add(line);
			}
		}

		public void CopyTo(MapText map)
		{
			map.m_rows.AddRange(m_rows);
			foreach (var entry in m_legend) {
				map.m_legend.Add(entry.Key, entry.Value);
			}
		}

		int Columns { get { return m_rows[0].Length; } }

		/// <summary>
		/// The template as the editor would have saved it: collision grid, doors from its open
		/// side tiles, camera bounds over the whole room, and the props and enemy spawn points of
		/// its constant spawn template. Prop ids follow on from the previous map's.
		/// </summary>
		public RoomTemplate Build(ref int propId)
		{
			if (m_rows.Any(r => r.Length != Columns) || Columns % ScreenColumns != 0 || m_rows.Count < ScreenRows) {
				throw new InvalidDataException(Name + ": rows must be whole screens of 24 x 13 tiles");
			}
			var template = new RoomTemplate(false) {
				Id = m_id,
				Area = m_area,
				Tags = m_tags,
				Width = Columns / ScreenColumns,
				Height = m_rows.Count / ScreenRows,
				// Crates stand where the map places them; no random ones.
				NoCrates = true,
				CollisionMapWidth = Columns,
				CollisionMapHeight = m_rows.Count,
				Bounds = new Rectangle(0, -4, Columns * World.TileSize, m_rows.Count * World.TileSize + 8),
				CollisionTileMap = new CollisionTile[Columns, m_rows.Count],
				ConstantTemplate = new SpawnTemplate {
					Name = string.Empty,
					GenericProps = new List<GenericProp>(),
					Triggers = new List<Chasm.Scripting.Trigger>(),
					SpawnPoints = new List<SpawnPoint>(),
					SpawnZones = new List<SpawnZone>(),
				},
				SpawnTemplates = new List<SpawnTemplate>(),
			};
			for (var y = 0; y < m_rows.Count; y++) {
				for (var x = 0; x < Columns; x++) {
					var c = m_rows[y][x];
					template.CollisionTileMap[x, y] = new CollisionTile(Shape(c), TileType.Normal);
					var floor = new Vector2(x * World.TileSize + World.TileSize / 2, (y + 1) * World.TileSize);
					if (c == '@') {
						template.PlayerSpawnPoint = floor - new Vector2(0, World.TileSize / 2);
					} else if (m_legend.ContainsKey(c)) {
						AddProp(template.ConstantTemplate, m_legend[c], floor, new Point(x, y), ref propId);
					}
				}
			}
			if (m_legend.ContainsKey('!')) {
				template.RoomBehavior = (IRoomBehavior)Activator.CreateInstance(GameType(m_legend['!'][0]));
				foreach (var pair in Values.Pairs(m_legend['!'])) {
					Values.Set(template.RoomBehavior, pair.Key, pair.Value);
				}
			}
			template.ScriptObjects = m_scripts.Select(Script).ToList();
			template.BuildDoors();
			return template;
		}

		static Type GameType(string name)
		{
			var type = typeof(RoomTemplate).Assembly.GetType(name);
			if (type == null) {
				throw new InvalidDataException("no type " + name);
			}
			return type;
		}

		/// <summary>
		/// on &lt;type&gt; &lt;id&gt; &lt;event&gt; [if &lt;variable&gt;] : &lt;type&gt; &lt;id&gt; &lt;method&gt; [; &lt;type&gt; &lt;id&gt; &lt;method&gt; ...]
		/// </summary>
		static ScriptObject Script(string line)
		{
			var halves = line.Split(':');
			var head = halves[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var conditions = new ScriptConditions();
			if (head.Length > 5) {
				conditions.Conditions.Add(new ConditionDefinition {
					ObjectId = -1, ObjectType = typeof(WorldSaveState).FullName, TypeName = typeof(WorldSaveState).Name,
					Property = "GetBoolVarible", Operator = "==", Value = true, Parameters = new object[] { head[5] },
					ConditionType = ConditionType.Method,
				});
			}
			foreach (var action in halves[1].Split(';')) {
				var words = action.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				conditions.Actions.Add(new ScriptAction {
					ObjectType = GameType(words[0]).FullName, TypeName = GameType(words[0]).Name, ObjectId = int.Parse(words[1]), MethodName = words[2],
				});
			}
			var trigger = new ScriptEvent { ObjectType = GameType(head[1]).FullName, TypeName = GameType(head[1]).Name, ObjectId = int.Parse(head[2]), MethodName = head[3] };
			trigger.Conditions.Add(conditions);
			var script = new ScriptObject { Name = line };
			script.Triggers.Add(trigger);
			return script;
		}

		static TileShape Shape(char c)
		{
			return c == '#' ? TileShape.Solid : c == '-' ? TileShape.Oneway : TileShape.None;
		}

		void AddProp(SpawnTemplate spawns, string[] words, Vector2 floor, Point tile, ref int propId)
		{
			var values = Values.Pairs(words).ToDictionary(p => p.Key, p => p.Value);
			var position = floor + new Vector2(values.ContainsKey("dx") ? int.Parse(values["dx"]) : 0, values.ContainsKey("dy") ? int.Parse(values["dy"]) : 0);
			var size = values.ContainsKey("size") ? Values.ParsePoint(values["size"]) : Point.Zero;
			if (words[0] == "enemy") {
				spawns.SpawnPoints.Add(new SpawnPoint(words[1], position, SpawnType.Enemy, null, values.ContainsKey("FlipX")));
				return;
			}
			if (words[0] == "trigger") {
				spawns.Triggers.Add(new Chasm.Scripting.Trigger(int.Parse(values["Id"])) {
					TriggerEnabled = true, Bounds = new Rectangle((int)floor.X - World.TileSize / 2, (int)floor.Y - size.Y, size.X, size.Y),
				});
				return;
			}
			var prop = (GenericProp)Activator.CreateInstance(GameType(words[0]));
			prop.Id = ++propId;
			prop.IsAlive = true;
			foreach (var pair in values.Where(p => p.Key != "dx" && p.Key != "dy" && p.Key != "size")) {
				Values.Set(prop, pair.Key, pair.Value);
			}
			// Last, so that the bounds follow the collision box set above.
			if (prop is TileProp) {
				m_tileProps.Add(new Rectangle(tile.X, tile.Y, size.X, size.Y));
				position = new Vector2(tile.X, tile.Y) * World.TileSize;
			}
			prop.Position = position;
			spawns.GenericProps.Add(prop);
		}

		/// <summary>
		/// The .map.tiles.bin: a foreground effect layer if the map names one and a foreground
		/// TileLayer per entry of front, then one background TileLayer per entry of layers ('#' the
		/// map's solid and one-way tiles from textures/tiles/placeholder, '-' an empty layer of the
		/// same size), then the tile props' layers (filled with that tile), in the order
		/// RoomTemplate.LoadLayers and TileLayer.Load read them.
		/// </summary>
		public void SaveLayers(BinaryWriter writer)
		{
			writer.Write("0.04");
			writer.Write((m_effect != null ? 1 : 0) + m_front.Length);
			if (m_effect != null) {
				var effect = (ILayerEffect)Activator.CreateInstance(GameType(m_effect));
				effect.Bounds = new Rectangle(0, 0, Columns * World.TileSize, m_rows.Count * World.TileSize);
				writer.Write(typeof(EffectLayer).FullName);
				new EffectLayer { Name = "effects", Effects = { effect } }.Save(writer);
			}
			WriteLayers(writer, m_front, "front");
			writer.Write(m_layers.Length);
			WriteLayers(writer, m_layers, "layer");
			writer.Write(m_tileProps.Count);
			foreach (var area in m_tileProps) {
				WriteTiles(writer, area, (x, y) => true, "tileprop", Sheet);
			}
		}

		void WriteLayers(BinaryWriter writer, string[] layers, string name)
		{
			for (var i = 0; i < layers.Length; i++) {
				var tiled = layers[i] == "#";
				writer.Write(typeof(TileLayer).FullName);
				WriteTiles(writer, new Rectangle(0, 0, Columns, m_rows.Count), (x, y) => tiled && Shape(m_rows[y][x]) != TileShape.None, name + i, tiled ? Sheet : string.Empty);
			}
		}

		static void WriteTiles(BinaryWriter writer, Rectangle area, Func<int, int, bool> filled, string name, string sheet)
		{
			writer.Write(new Point(area.Width, area.Height));
			writer.Write(area.Width - 1);
			writer.Write(area.Height - 1);
			writer.Write((short)1);
			writer.Write(sheet);
			for (var x = 0; x < area.Width; x++) {
				for (var y = 0; y < area.Height; y++) {
					if (!filled(x, y)) {
						writer.Write((short)-1);
						continue;
					}
					writer.Write((short)0);
					writer.Write((ushort)0);
					writer.Write((ushort)0);
					writer.Write((byte)0);
					writer.Write((byte)TileRotation.Zero);
				}
			}
			// No animated tiles; tile size, offset, then the base layer: name, visible,
			// parallax, its factor, colour and blending.
			writer.Write(0);
			writer.Write(World.TileSize);
			writer.Write(new Point(area.X, area.Y) * new Point(World.TileSize));
			writer.Write(name);
			writer.Write(true);
			writer.Write(false);
			writer.Write(Vector2.Zero);
			writer.Write(Color.White.PackedValue);
			writer.Write((int)BlendType.Normal);
		}
	}

	/// <summary>
	/// key=value words and the text forms of the values they set.
	/// </summary>
	public static class Values
	{
		public static IEnumerable<KeyValuePair<string, string>> Pairs(IEnumerable<string> words)
		{
			foreach (var word in words) {
				var equals = word.IndexOf('=');
				if (equals > 0) {
					yield return new KeyValuePair<string, string>(word.Substring(0, equals), word.Substring(equals + 1));
				}
			}
		}

		/// <summary>
		/// Sets the public property or field of that name from its text: a number, true/false,
		/// an enum member, "x,y" for a Point or Vector2, "x,y,w,h" for a Rectangle, "a,b" for a
		/// list of strings, "name:x,y;x,y" for an NPC's path, or a string.
		/// </summary>
		public static void Set(object target, string name, string text)
		{
			var type = target.GetType();
			var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
			var valueType = property != null ? property.PropertyType : field != null ? field.FieldType : null;
			if (valueType == null) {
				throw new InvalidDataException(type.Name + " has no " + name);
			}
			var value = Parse(Nullable.GetUnderlyingType(valueType) ?? valueType, text);
			if (property != null) {
				property.SetValue(target, value);
			} else {
				field.SetValue(target, value);
			}
		}

		static object Parse(Type type, string text)
		{
			var numbers = text.Split(',');
			if (type == typeof(string)) {
				return text;
			}
			if (type.IsEnum) {
				return Enum.Parse(type, text);
			}
			if (type == typeof(Rectangle)) {
				return new Rectangle(int.Parse(numbers[0]), int.Parse(numbers[1]), int.Parse(numbers[2]), int.Parse(numbers[3]));
			}
			if (type == typeof(Point)) {
				return ParsePoint(text);
			}
			if (type == typeof(List<string>)) {
				return numbers.ToList();
			}
			if (type == typeof(List<PathList>)) {
				// name:x,y;x,y;...
				var path = new PathList { Name = text.Split(':')[0] };
				path.Path.AddRange(text.Split(':')[1].Split(';').Select(p => (Vector2)Parse(typeof(Vector2), p)));
				return new List<PathList> { path };
			}
			if (type == typeof(Vector2)) {
				return new Vector2(float.Parse(numbers[0], CultureInfo.InvariantCulture), float.Parse(numbers[1], CultureInfo.InvariantCulture));
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		public static Point ParsePoint(string text)
		{
			var numbers = text.Split(',');
			return new Point(int.Parse(numbers[0]), int.Parse(numbers[1]));
		}
	}
}
