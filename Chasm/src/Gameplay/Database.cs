using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.CSVProcessor;
using welsalor.common.Graphics;

namespace Chasm.Gameplay
{
	/// <summary>
	/// The game's static data: texture atlas, animations, strings and string stores, items, enemy
	/// and projectile tables. Every table is a CSVData binary ("*.ser") under
	/// Content/databases, read with CSVUtility.LoadCSVBinary; columns are looked up by name.
	/// </summary>
	public static class Database
	{
		#region Tables

		public static Dictionary<string, AtlasTexture> TextureAtlas = new Dictionary<string, AtlasTexture>();
		/// <summary>
		/// Colour data of each atlas image, [x, y]; filled by BuildTextureSlices.
		/// </summary>
		public static Dictionary<string, Color[,]> ColorData = new Dictionary<string, Color[,]>();
		public static Dictionary<string, Animation2DInfo> Animations = new Dictionary<string, Animation2DInfo>();
		/// <summary>
		/// Animations handed back with EnqueueAnimation, reused by GetAnimationPooled.
		/// </summary>
		public static Queue<Animation2D> QuedAnimations = new Queue<Animation2D>();
		/// <summary>
		/// The strings of the current language, by id.
		/// </summary>
		public static Dictionary<string, string> Strings = new Dictionary<string, string>();
		public static Dictionary<string, StringStore> StringStores = new Dictionary<string, StringStore>();
		public static List<Item> Items = new List<Item>();
		/// <summary>
		/// Ids of the food items.
		/// </summary>
		public static List<string> FoodItems = new List<string>();
		public static Dictionary<Type, EnemySpawnData> EnemySpawnInfo = new Dictionary<Type, EnemySpawnData>();
		public static List<Type> EnemyTypeList = new List<Type>();
		public static Dictionary<string, ProjectileDescription> ProjectileDescriptions = new Dictionary<string, ProjectileDescription>();

		static readonly Dictionary<string, Item> m_itemsById = new Dictionary<string, Item>();
		static readonly Dictionary<string, string> m_atlasAreas = new Dictionary<string, string>();
		static CSVData m_strings;
		static Dictionary<string, Tier> m_backers;

		#endregion

		static string DatabasePath(string name)
		{
			return Utility.GetDirectory() + "/Content/databases/" + name + ".ser";
		}

		/// <summary>
		/// Reads a table; a missing file gives an empty table.
		/// </summary>
		static CSVData LoadTable(string name)
		{
			var data = CSVUtility.LoadCSVBinary(DatabasePath(name));
			if (data == null) {
				Console.WriteLine("Database: missing table " + name);
				data = new CSVData { headers = new List<string>(), values = new List<List<string>>() };
			}
			return data;
		}

		/// <summary>
		/// Loads every table. The fonts must be loaded first (string stores are laid out with
		/// them).
		/// </summary>
		public static void Load()
		{
			LoadAtlas();
			LoadAnimations();
			LoadItemAndStrings();
			LoadEnemies();
			LoadProjectiles();
		}

		#region Atlas and colour data

		/// <summary>
		/// atlas.ser: key, texture (content name of the page), x, y, width, height, area (pages of
		/// an area may also be loaded on their own with LoadTextureKeyNoUnload).
		/// </summary>
		static void LoadAtlas()
		{
			TextureAtlas.Clear();
			m_atlasAreas.Clear();
			var pages = new Dictionary<string, TextureWrap>();
			var data = LoadTable("atlas");
			for (int row = 0; row < data.values.Count; row++) {
				var texture = data.GetData(row, "texture");
				TextureWrap wrap;
				if (!pages.TryGetValue(texture, out wrap)) {
					wrap = new TextureWrap(GlobalShare.SharedContent.Load<Texture2D>(texture));
					pages.Add(texture, wrap);
				}
				var key = data.GetData(row, "key");
				var rect = new Rectangle(ReadInt(data, row, "x"), ReadInt(data, row, "y"), ReadInt(data, row, "width"), ReadInt(data, row, "height"));
				TextureAtlas[key] = new AtlasTexture(wrap, rect);
				var area = data.GetData(row, "area");
				if (!string.IsNullOrEmpty(area)) {
					m_atlasAreas[key] = area;
				}
			}
		}

		public static AtlasTexture GetAtlasTexture(string key)
		{
			return TextureAtlas[key];
		}

		/// <summary>
		/// One 16x16 cell of an icon sheet; cell is counted in cells from the sheet's corner.
		/// </summary>
		public static AtlasTexture GetIcon(string key, Point cell)
		{
			var sheet = TextureAtlas[key];
			return new AtlasTexture(sheet.Wrap, new Rectangle(sheet.SrcRect.X + cell.X * 16, sheet.SrcRect.Y + cell.Y * 16, 16, 16));
		}

		/// <summary>
		/// Makes sure the atlas pages of an area are in memory, leaving every other page loaded.
		/// </summary>
		public static void LoadTextureKeyNoUnload(string area)
		{
			foreach (var entry in m_atlasAreas) {
				if (entry.Value == area) {
					var atlas = TextureAtlas[entry.Key];
					if (atlas.Wrap.Texture == null || atlas.Wrap.Texture.IsDisposed) {
						var data = LoadTable("atlas");
						for (int row = 0; row < data.values.Count; row++) {
							if (data.GetData(row, "key") == entry.Key) {
								atlas.Wrap.Texture = GlobalShare.SharedContent.Load<Texture2D>(data.GetData(row, "texture"));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the pixels of every atlas image into ColorData (used to break sprites into
		/// shards). Each page is read once; images already sliced are kept.
		/// </summary>
		public static void BuildTextureSlices()
		{
			var pixelsByPage = new Dictionary<Texture2D, Color[]>();
			foreach (var entry in TextureAtlas) {
				if (ColorData.ContainsKey(entry.Key)) {
					continue;
				}
				var texture = entry.Value.Wrap.Texture;
				if (texture == null) {
					continue;
				}
				Color[] pixels;
				if (!pixelsByPage.TryGetValue(texture, out pixels)) {
					pixels = new Color[texture.Width * texture.Height];
					texture.GetData(pixels);
					pixelsByPage.Add(texture, pixels);
				}
				var src = Rectangle.Intersect(entry.Value.SrcRect, texture.Bounds);
				var colors = new Color[src.Width, src.Height];
				for (int x = 0; x < src.Width; x++) {
					for (int y = 0; y < src.Height; y++) {
						colors[x, y] = pixels[(src.Y + y) * texture.Width + src.X + x];
					}
				}
				ColorData[entry.Key] = colors;
			}
		}

		#endregion

		#region Animations

		/// <summary>
		/// animations.ser: name, atlas (TextureAtlas key of the strip), frame_width, frame_height,
		/// frames, frames_per_row, time_per_frame, loop, origin_x, origin_y, flip_x, flip_y,
		/// action_frame, delayed_start, random_start, loop_max.
		/// animation_hitboxes.ser: animation, frame, type (HitboxType), x, y, width, height.
		/// animation_sounds.ser: animation, frame, sound, pitch_min, pitch_max, volume.
		/// animation_points.ser: animation, name, x, y.
		/// animation_polygons.ser: animation, frame, points ("x,y x,y ..."), one collision polygon
		/// a row.
		/// </summary>
		static void LoadAnimations()
		{
			Animations.Clear();
			var data = LoadTable("animations");
			for (int row = 0; row < data.values.Count; row++) {
				var info = new Animation2DInfo();
				info.Name = data.GetData(row, "name");
				info.AtlasKey = data.GetData(row, "atlas");
				info.AtlasTexture = TextureAtlas[data.GetData(row, "atlas")];
				info.FrameSize = new Point(ReadInt(data, row, "frame_width"), ReadInt(data, row, "frame_height"));
				info.TotalFrames = ReadInt(data, row, "frames");
				info.FramesPerRow = ReadInt(data, row, "frames_per_row");
				info.TimePerFrame = ReadFloat(data, row, "time_per_frame");
				info.IsLoop = ReadBool(data, row, "loop");
				info.Origin = new Vector2(ReadFloat(data, row, "origin_x"), ReadFloat(data, row, "origin_y"));
				info.FlipOffset = new Point(ReadInt(data, row, "flip_x"), ReadInt(data, row, "flip_y"));
				info.ActionFrame = string.IsNullOrEmpty(data.GetData(row, "action_frame")) ? -1 : ReadInt(data, row, "action_frame");
				info.DelayedStart = ReadFloat(data, row, "delayed_start");
				info.RandomFrameStart = ReadBool(data, row, "random_start");
				info.LoopMaxElapsed = ReadFloat(data, row, "loop_max");
				info.Hitboxes = new Dictionary<int, List<Hitbox>>();
				info.Sounds = new Dictionary<int, SoundEvent>();
				info.ReferencePoints = new Dictionary<string, Vector2>();
				info.Polygones = new Dictionary<int, List<Polygon>>();
				Animations[info.Name] = info;
			}

			var hitboxes = LoadTable("animation_hitboxes");
			for (int row = 0; row < hitboxes.values.Count; row++) {
				var info = Animations[hitboxes.GetData(row, "animation")];
				var frame = ReadInt(hitboxes, row, "frame");
				List<Hitbox> list;
				if (!info.Hitboxes.TryGetValue(frame, out list)) {
					list = new List<Hitbox>();
					info.Hitboxes.Add(frame, list);
				}
				list.Add(new Hitbox((HitboxType)Enum.Parse(typeof(HitboxType), hitboxes.GetData(row, "type")),
					new Rectangle(ReadInt(hitboxes, row, "x"), ReadInt(hitboxes, row, "y"), ReadInt(hitboxes, row, "width"), ReadInt(hitboxes, row, "height"))));
			}

			var sounds = LoadTable("animation_sounds");
			for (int row = 0; row < sounds.values.Count; row++) {
				var info = Animations[sounds.GetData(row, "animation")];
				var sound = new SoundEvent(ReadFloat(sounds, row, "pitch_max"), ReadFloat(sounds, row, "pitch_min"), ReadFloat(sounds, row, "volume"));
				sound.Name = sounds.GetData(row, "sound");
				info.Sounds[ReadInt(sounds, row, "frame")] = sound;
			}

			var points = LoadTable("animation_points");
			for (int row = 0; row < points.values.Count; row++) {
				var info = Animations[points.GetData(row, "animation")];
				info.ReferencePoints[points.GetData(row, "name")] = new Vector2(ReadFloat(points, row, "x"), ReadFloat(points, row, "y"));
			}

			var polygons = LoadTable("animation_polygons");
			for (int row = 0; row < polygons.values.Count; row++) {
				var info = Animations[polygons.GetData(row, "animation")];
				var frame = ReadInt(polygons, row, "frame");
				if (!info.Polygones.ContainsKey(frame)) {
					info.Polygones.Add(frame, new List<Polygon>());
				}
				var polygon = new Polygon();
				foreach (var point in polygons.GetData(row, "points").Split(' ')) {
					var xy = point.Split(',');
					polygon.Points.Add(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
				}
				polygon.SetCenter();
				polygon.Intialize();
				info.Polygones[frame].Add(polygon);
			}
		}

		/// <summary>
		/// A new animation of the named kind; with play it starts at once.
		/// </summary>
		public static Animation2D GetAnimation(string key, bool play = false)
		{
			var animation = new Animation2D(Animations[key]);
			if (play) {
				animation.Play();
			}
			return animation;
		}

		/// <summary>
		/// Like GetAnimation, but reuses an animation handed back with EnqueueAnimation when there
		/// is one.
		/// </summary>
		public static Animation2D GetAnimationPooled(string key, bool play = false)
		{
			var info = Animations[key];
			Animation2D animation = null;
			lock (QuedAnimations) {
				if (QuedAnimations.Count > 0) {
					animation = QuedAnimations.Dequeue();
				}
			}
			if (animation == null) {
				animation = new Animation2D(info);
			} else {
				animation.Intialize(info);
				animation.Disposed = false;
			}
			if (play) {
				animation.Play();
			}
			return animation;
		}

		/// <summary>
		/// Hands an animation back for reuse. Its owner must not use it afterwards.
		/// </summary>
		public static void EnqueueAnimation(Animation2D animation)
		{
			if (animation == null || animation.Disposed || animation == Animation2D.Empty) {
				return;
			}
			animation.Disposed = true;
			lock (QuedAnimations) {
				QuedAnimations.Enqueue(animation);
			}
		}

		#endregion

		#region Strings, string stores and items

		/// <summary>
		/// Loads the strings and string stores of the configured language, then the items, whose
		/// names and descriptions are string ids.
		/// strings.ser: id, then one column per language (English, ...).
		/// stringstores.ser: id, category, style (NoteStyle), then one column per language holding
		/// the store's markup.
		/// </summary>
		public static void LoadItemAndStrings()
		{
			var language = CurrentLanguage;
			m_strings = LoadTable("strings");
			Strings = new Dictionary<string, string>();
			for (int row = 0; row < m_strings.values.Count; row++) {
				Strings[m_strings.GetData(row, "id")] = m_strings.GetData(row, language) ?? string.Empty;
			}

			StringStores = new Dictionary<string, StringStore>();
			var stores = LoadTable("stringstores");
			for (int row = 0; row < stores.values.Count; row++) {
				var store = StringStore.Load(GlobalShare.Font_Regular, GlobalShare.Font_Regular_Bold,
					stores.GetData(row, language) ?? string.Empty, GlobalShare.SharedContent);
				store.Category = stores.GetData(row, "category");
				NoteStyle style;
				if (Enum.TryParse(stores.GetData(row, "style"), out style)) {
					store.Style = style;
				}
				StringStores[stores.GetData(row, "id")] = store;
			}

			LoadItems();
		}

		static string CurrentLanguage
		{
			get
			{
				var language = ConfigReader.ReadString("Language");
				return string.IsNullOrEmpty(language) ? "English" : language;
			}
		}

		/// <summary>
		/// The string with the id in the given language (the configured one when null); the id
		/// itself when there is no such string.
		/// </summary>
		public static string GetString(string key, string language = null)
		{
			string value;
			if (language == null || language == CurrentLanguage) {
				if (key != null && Strings.TryGetValue(key, out value)) {
					return value;
				}
				return key;
			}
			for (int row = 0; m_strings != null && row < m_strings.values.Count; row++) {
				if (m_strings.GetData(row, "id") == key) {
					return m_strings.GetData(row, language) ?? key;
				}
			}
			return key;
		}

		/// <summary>
		/// items.ser: class (the Item class to create: a name in Chasm.Gameplay or
		/// Chasm.Gameplay.Weapons, or a full name), arg (the one constructor argument of the
		/// classes that take one: Spell, Ingredient, FamiliarItem, and for Recipe the id of the
		/// item it crafts), then any public field of the class by its name (ID, Name, Description,
		/// Type, TextureName, IconOffset as "x,y", MAT, DEF, Value, ...). Name and Description hold
		/// string ids.
		/// recipes.ser: item (crafted item id), ingredient (IngredientType), count.
		/// </summary>
		static void LoadItems()
		{
			var requirements = new Dictionary<string, List<RecipeRequirements>>();
			var recipes = LoadTable("recipes");
			for (int row = 0; row < recipes.values.Count; row++) {
				var crafted = recipes.GetData(row, "item");
				if (!requirements.ContainsKey(crafted)) {
					requirements.Add(crafted, new List<RecipeRequirements>());
				}
				requirements[crafted].Add(new RecipeRequirements((IngredientType)Enum.Parse(typeof(IngredientType), recipes.GetData(row, "ingredient")),
					ReadInt(recipes, row, "count")));
			}

			Items = new List<Item>();
			m_itemsById.Clear();
			FoodItems = new List<string>();
			var data = LoadTable("items");
			for (int row = 0; row < data.values.Count; row++) {
				var item = CreateItem(data.GetData(row, "class"), data.GetData(row, "arg"), requirements);
				foreach (var header in data.headers) {
					var text = data.GetData(row, header);
					if (header == "class" || header == "arg" || text == null) {
						continue;
					}
					SetMember(item, header, text);
				}
				item.Name = GetString(item.Name);
				item.Description = GetString(item.Description);
				if (item.TextureName != null) {
					item.Intialize();
				}
				Items.Add(item);
				m_itemsById[item.ID] = item;
				if (item.Type == ItemType.Food) {
					FoodItems.Add(item.ID);
				}
			}
		}

		static Item CreateItem(string className, string arg, Dictionary<string, List<RecipeRequirements>> requirements)
		{
			var type = string.IsNullOrEmpty(className) ? typeof(Item) : FindType(className);
			if (type == typeof(Recipe)) {
				List<RecipeRequirements> list;
				if (!requirements.TryGetValue(arg, out list)) {
					list = new List<RecipeRequirements>();
				}
				return new Recipe(arg, list);
			}
			var constructor = type.GetConstructor(Type.EmptyTypes);
			if (constructor != null) {
				return (Item)constructor.Invoke(null);
			}
			foreach (var candidate in type.GetConstructors()) {
				var parameters = candidate.GetParameters();
				if (parameters.Length == 1) {
					return (Item)candidate.Invoke(new[] { ConvertValue(arg, parameters[0].ParameterType) });
				}
			}
			throw new InvalidOperationException("Database: no usable constructor for item class " + className);
		}

		/// <summary>
		/// The shared definition of an item; not to be changed.
		/// </summary>
		public static Item GetItemDefinition(string id)
		{
			Item item;
			if (!m_itemsById.TryGetValue(id, out item)) {
				throw new KeyNotFoundException("Database: no item " + id);
			}
			return item;
		}

		/// <summary>
		/// An item by id: a new copy, or with newInstance false the shared definition.
		/// </summary>
		public static Item GetItem(string id, bool newInstance = true)
		{
			var item = GetItemDefinition(id);
			return newInstance ? item.Clone() : item;
		}

		public static List<T> GetItemByType<T>(ItemType type, bool newInstance = false) where T : Item
		{
			var list = new List<T>();
			foreach (var item in Items) {
				if (item.Type == type && item is T) {
					list.Add((T)(newInstance ? item.Clone() : item));
				}
			}
			return list;
		}

		/// <summary>
		/// A random item of the treasure class whose type is one of the types (OneHanded stands
		/// for every one-handed weapon); null when there is none.
		/// </summary>
		public static Item GetRandomEQ(int treasureClass, List<ItemType> types)
		{
			var candidates = Items.Where(i => i.TC == treasureClass && types != null &&
				(types.Contains(i.Type) || types.Contains(ItemType.OneHanded) && IsOneHanded(i.Type))).ToList();
			if (candidates.Count == 0) {
				return null;
			}
			return candidates[Utility.RandomBetweenSeq(0, candidates.Count)].Clone();
		}

		static bool IsOneHanded(ItemType type)
		{
			return type == ItemType.Sword || type == ItemType.Knife || type == ItemType.Whip ||
				type == ItemType.Pole || type == ItemType.Rod || type == ItemType.Shovel;
		}

		/// <summary>
		/// Console cheat: one of every item to the player.
		/// </summary>
		public static void GiveAllItems()
		{
			foreach (var item in Items) {
				GlobalShare.LocalPlayer.AddItem(item.ID, 1);
			}
		}

		#endregion

		#region Enemies and projectiles

		/// <summary>
		/// enemies.ser: type (the enemy class: a name in Chasm.Gameplay or a full name), then the
		/// columns EnemySpawnData.LoadCSV reads.
		/// </summary>
		static void LoadEnemies()
		{
			EnemySpawnInfo = new Dictionary<Type, EnemySpawnData>();
			EnemyTypeList = new List<Type>();
			var data = LoadTable("enemies");
			for (int row = 0; row < data.values.Count; row++) {
				var spawnData = new EnemySpawnData();
				spawnData.EnemyType = FindType(data.GetData(row, "type"));
				spawnData.LoadCSV(data, row);
				EnemySpawnInfo[spawnData.EnemyType] = spawnData;
				EnemyTypeList.Add(spawnData.EnemyType);
			}
		}

		public static EnemySpawnData GetEnemyData(Type enemyType)
		{
			return EnemySpawnInfo[enemyType];
		}

		/// <summary>
		/// "DamageType,MAT,DEF" as EnemySpawnData writes it; empty gives no stats.
		/// </summary>
		public static HitboxStats ParseHitboxInfo(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) {
				return new HitboxStats();
			}
			var parts = text.Split(',');
			return new HitboxStats((DamageType)Enum.Parse(typeof(DamageType), parts[0].Trim()),
				parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0,
				parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 0);
		}

		/// <summary>
		/// "X,Y,Width,Height"; empty gives an empty rectangle.
		/// </summary>
		public static Rectangle ParseRectangle(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) {
				return Rectangle.Empty;
			}
			var parts = text.Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
			return new Rectangle(parts[0], parts[1], parts[2], parts[3]);
		}

		/// <summary>
		/// A Resistance by name; empty is Normal.
		/// </summary>
		public static Resistance StringToResistance(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) {
				return Resistance.Normal;
			}
			return (Resistance)Enum.Parse(typeof(Resistance), text.Trim(), true);
		}

		public static string ResistanceToString(Resistance resistance)
		{
			return resistance.ToString();
		}

		/// <summary>
		/// projectiles.ser: name, animation, collide_sound, damage_type, width, height, speed.
		/// </summary>
		static void LoadProjectiles()
		{
			ProjectileDescriptions = new Dictionary<string, ProjectileDescription>();
			var data = LoadTable("projectiles");
			for (int row = 0; row < data.values.Count; row++) {
				var description = new ProjectileDescription();
				description.Name = data.GetData(row, "name");
				description.AnimationKey = data.GetData(row, "animation");
				description.CollideSound = data.GetData(row, "collide_sound");
				description.DmgType = (DamageType)Enum.Parse(typeof(DamageType), data.GetData(row, "damage_type"));
				description.Size = new Point(ReadInt(data, row, "width"), ReadInt(data, row, "height"));
				description.Speed = ReadFloat(data, row, "speed");
				ProjectileDescriptions[description.Name] = description;
			}
		}

		#endregion

		#region Backers

		/// <summary>
		/// The backer tier of an e-mail address, looked up in backers.ser (email, tier); None when
		/// the address is not on the list or no list is shipped.
		/// </summary>
		public static Tier ValidateEmail(string email)
		{
			if (string.IsNullOrWhiteSpace(email)) {
				return Tier.None;
			}
			if (m_backers == null) {
				var backers = new Dictionary<string, Tier>(StringComparer.OrdinalIgnoreCase);
				var data = LoadTable("backers");
				for (int row = 0; row < data.values.Count; row++) {
					Tier tier;
					if (Enum.TryParse(data.GetData(row, "tier"), out tier)) {
						backers[data.GetData(row, "email").Trim()] = tier;
					}
				}
				m_backers = backers;
			}
			Tier result;
			return m_backers.TryGetValue(email.Trim(), out result) ? result : Tier.None;
		}

		#endregion

		#region Cell conversion

		static int ReadInt(CSVData data, int row, string column)
		{
			var text = data.GetData(row, column);
			return string.IsNullOrWhiteSpace(text) ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
		}

		static float ReadFloat(CSVData data, int row, string column)
		{
			var text = data.GetData(row, column);
			return string.IsNullOrWhiteSpace(text) ? 0f : float.Parse(text, CultureInfo.InvariantCulture);
		}

		static bool ReadBool(CSVData data, int row, string column)
		{
			var text = data.GetData(row, column);
			return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A type of this game by name: tried in Chasm.Gameplay, Chasm.Gameplay.Weapons and Chasm,
		/// then as a full name.
		/// </summary>
		static Type FindType(string name)
		{
			var assembly = typeof(Database).Assembly;
			var type = assembly.GetType("Chasm.Gameplay." + name) ?? assembly.GetType("Chasm.Gameplay.Weapons." + name) ??
				assembly.GetType("Chasm." + name) ?? assembly.GetType(name);
			if (type == null) {
				throw new TypeLoadException("Database: unknown type " + name);
			}
			return type;
		}

		static void SetMember(object target, string name, string text)
		{
			var type = target.GetType();
			var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
			if (field != null) {
				field.SetValue(target, ConvertValue(text, field.FieldType));
				return;
			}
			var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (property != null && property.CanWrite) {
				property.SetValue(target, ConvertValue(text, property.PropertyType));
			}
		}

		static object ConvertValue(string text, Type type)
		{
			if (type == typeof(string)) {
				return text;
			}
			if (type.IsEnum) {
				return string.IsNullOrWhiteSpace(text) ? Activator.CreateInstance(type) : Enum.Parse(type, text.Trim(), true);
			}
			if (type == typeof(bool)) {
				return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
			}
			if (type == typeof(Point) || type == typeof(Vector2)) {
				var parts = string.IsNullOrWhiteSpace(text) ? new[] { "0", "0" } : text.Split(',');
				var x = float.Parse(parts[0], CultureInfo.InvariantCulture);
				var y = float.Parse(parts[1], CultureInfo.InvariantCulture);
				return type == typeof(Point) ? (object)new Point((int)x, (int)y) : new Vector2(x, y);
			}
			if (string.IsNullOrWhiteSpace(text)) {
				return Activator.CreateInstance(type);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
