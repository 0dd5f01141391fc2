using System;
using System.Collections.Generic;
using System.IO;
using Chasm.Gameplay.OverWorld;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using Chasm.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Scripting;

namespace Chasm.Gameplay
{
    /// <summary>
    /// One placed room of the world: a template at a grid position with its own doors, props,
    /// enemies and saved state. The template is shared by every instance made from it, so anything
    /// that changes per room (props, triggers, behaviour, enemies) is copied here by Intialize.
    /// </summary>
    public class RoomInstance
    {
        #region Static

        /// <summary>
        /// Enemies placed by SpawnEnemies in the current build, per type. Cleared when a build
        /// starts.
        /// </summary>
        public static Dictionary<Type, int> EnemyCountGlobal = new Dictionary<Type, int>();

        /// <summary>
        /// Number of spawn zones in the world that list each type.
        /// </summary>
        public static Dictionary<Type, int> SpawnPointCount = new Dictionary<Type, int>();

        /// <summary>
        /// Ids of the rooms that have a spawn zone listing each type.
        /// </summary>
        public static Dictionary<Type, HashSet<int>> SpawnPointRooms = new Dictionary<Type, HashSet<int>>();

        /// <summary>
        /// Enemies placed by SpawnEnemies, grouped by area and then by room difficulty in percent.
        /// </summary>
        public static Dictionary<string, Dictionary<int, List<EnemyInfo>>> EnemyWhitelist =
            new Dictionary<string, Dictionary<int, List<EnemyInfo>>>();

        /// <summary>
        /// The same counts as EnemyCountGlobal; a type placed nowhere is absent or 0.
        /// </summary>
        public static Dictionary<Type, int> EnemyCount
        {
            get { return EnemyCountGlobal; }
        }

        /// <summary>
        /// The area whose tiles and sounds are loaded, so they are swapped only when it changes.
        /// </summary>
        private static string _loadedArea;

        #endregion

        #region Fields

        public int Id;
        public RoomTemplate Template { get; set; }
        public string Area;

        /// <summary>
        /// -1 until the room is given to a dungeon.
        /// </summary>
        public int DungeonId = -1;

        /// <summary>
        /// Grid cell of the top left screen; one cell is one screen.
        /// </summary>
        public int X;
        public int Y;

        public bool IsHub;
        public bool IsRoomTransition;
        public bool IsBacktrack;
        public bool IsDark;
        public bool IsSecretSource;
        public bool PlayerEntersLeft;

        /// <summary>
        /// Set before Intialize to leave the template's scripts out.
        /// </summary>
        public bool IgnoreScripts;

        public float DifficultyModifier = 1f;
        public int CrateCount;
        public RoomFlags RoomFlags;

        /// <summary>
        /// Side doors keyed by screen row, custom doors keyed by the template id of their door prop.
        /// </summary>
        public Dictionary<int, LinkDefinition> LeftDoors = new Dictionary<int, LinkDefinition>();
        public Dictionary<int, LinkDefinition> RightDoors = new Dictionary<int, LinkDefinition>();
        public Dictionary<int, LinkDefinition> CustomDoors = new Dictionary<int, LinkDefinition>();

        public List<AreaConnectionDef> AreaConnections = new List<AreaConnectionDef>();

        /// <summary>
        /// Room state kept in the save, such as found secrets and special drops.
        /// </summary>
        public Dictionary<string, string> LocalVaribles = new Dictionary<string, string>();

        /// <summary>
        /// Template prop id to the id the prop got here because the template id was already taken.
        /// </summary>
        public Dictionary<int, int> IdTranslations = new Dictionary<int, int>();

        /// <summary>
        /// Props copied from the template.
        /// </summary>
        public List<GenericProp> GenericProps = new List<GenericProp>();

        /// <summary>
        /// Props made for this room by generation or by its behaviour.
        /// </summary>
        public List<GenericProp> RandomProps = new List<GenericProp>();

        public List<ICollidable> Collidables = new List<ICollidable>();
        public List<GenericProp> DestructableProps = new List<GenericProp>();
        public List<Trigger> Triggers = new List<Trigger>();
        public List<SpawnPoint> ItemSpawnPoints = new List<SpawnPoint>();

        public IRoomBehavior RoomBehavior { get; set; }

        /// <summary>
        /// Index of the template's spawn template used by this room, -1 for none, -2 until chosen.
        /// </summary>
        private int _spawnTemplateIndex = -2;

        private readonly List<EnemyInfo> _enemies = new List<EnemyInfo>();
        private readonly List<GenericProp> _drawItems = new List<GenericProp>();
        private readonly List<GenericProp> _foregroundItems = new List<GenericProp>();
        private readonly PropHitInfo _hitInfo = new PropHitInfo();

        #endregion

        #region Constructors

        public RoomInstance()
        {
        }

        public RoomInstance(RoomTemplate template)
        {
            Template = template;
        }

        #endregion

        #region Properties

        public Point Position
        {
            get { return new Point(X, Y); }
        }

        public int TotalDoors
        {
            get { return LeftDoors.Count + RightDoors.Count + CustomDoors.Count; }
        }

        public List<Layer> TileLayersBackground
        {
            get { return Template.TileLayersBackground; }
        }

        public List<Layer> TileLayersForeground
        {
            get { return Template.TileLayersForeground; }
        }

        #endregion

        #region Flags

        public void AddFlag(RoomFlags flag)
        {
            RoomFlags |= flag;
        }

        public bool ContainsFlag(RoomFlags flag)
        {
            return (RoomFlags & flag) == flag;
        }

        /// <summary>
        /// Marks what the map shows for this room: door connections, portals and save points.
        /// </summary>
        public void ProcessFlags()
        {
            if (CustomDoors.Count > 0 && GetFirstProp<GenericDoor>() != null)
            {
                AddFlag(RoomFlags.NormalDoors);
            }
            if (GetFirstProp<Portal>() != null)
            {
                AddFlag(RoomFlags.Portal);
            }
            if (GetFirstProp<Savepoint>() != null)
            {
                AddFlag(RoomFlags.CampFire);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Builds the room's own copies of the template's props, triggers and behaviour, registers
        /// them with the script engine and fills the collision, hit and item lists. A template id
        /// that is already registered gets a new id, kept in IdTranslations so the room keeps it
        /// after a reload.
        /// </summary>
        public void Intialize()
        {
            GenericProps = new List<GenericProp>();
            Triggers = new List<Trigger>();
            Collidables = new List<ICollidable>();
            DestructableProps = new List<GenericProp>();
            ItemSpawnPoints = new List<SpawnPoint>();

            if (_spawnTemplateIndex == -2)
            {
                _spawnTemplateIndex = Template.SpawnTemplates != null && Template.SpawnTemplates.Count > 0
                    ? Utility.RandomBetweenSeq(0, Template.SpawnTemplates.Count)
                    : -1;
            }

            foreach (var spawnTemplate in GetSpawnTemplates())
            {
                if (spawnTemplate.GenericProps != null)
                {
                    foreach (var prop in spawnTemplate.GenericProps)
                    {
                        GenericProps.Add(prop.NeverClone ? prop : ClonePropFrom(prop));
                    }
                }
                if (spawnTemplate.Triggers != null)
                {
                    foreach (var trigger in spawnTemplate.Triggers)
                    {
                        var copy = new Trigger();
                        CopyData(trigger, copy);
                        Triggers.Add(copy);
                    }
                }
                if (spawnTemplate.SpawnPoints != null)
                {
                    foreach (var point in spawnTemplate.SpawnPoints)
                    {
                        if (point.SpawnType == SpawnType.Item)
                        {
                            ItemSpawnPoints.Add(point);
                        }
                    }
                }
            }

            RoomBehavior = null;
            if (Template.RoomBehavior != null)
            {
                RoomBehavior = (IRoomBehavior)Activator.CreateInstance(Template.RoomBehavior.GetType());
                CopyData(Template.RoomBehavior, RoomBehavior);
                RoomBehavior.PreLoad(this);
            }

            foreach (var prop in GenericProps)
            {
                Register(prop);
            }
            foreach (var trigger in Triggers)
            {
                Register(trigger);
            }
            if (RoomBehavior is IScriptable)
            {
                Register(RoomBehavior as IScriptable);
            }
            if (!IgnoreScripts && IdTranslations.Count == 0 && Template.ScriptObjects != null)
            {
                ScriptEngine.ScriptObjects.AddRange(Template.ScriptObjects);
            }

            foreach (var prop in GenericProps)
            {
                InitializeProp(prop);
            }
            foreach (var prop in RandomProps)
            {
                InitializeProp(prop);
            }
            foreach (var prop in GenericProps)
            {
                AddToLists(prop);
            }
            foreach (var prop in RandomProps)
            {
                AddToLists(prop);
            }

            if (RoomBehavior != null)
            {
                // Props the behaviour places (boss and trap room gates, reward chests) are set up
                // like the others.
                var placed = RandomProps.Count;
                RoomBehavior.Intialize(this);
                for (var i = placed; i < RandomProps.Count; i++)
                {
                    InitializeProp(RandomProps[i]);
                    AddToLists(RandomProps[i]);
                }
            }
        }

        /// <summary>
        /// The constant template first, then the chosen spawn template.
        /// </summary>
        private IEnumerable<SpawnTemplate> GetSpawnTemplates()
        {
            if (Template.ConstantTemplate != null)
            {
                yield return Template.ConstantTemplate;
            }
            if (_spawnTemplateIndex >= 0 && _spawnTemplateIndex < Template.SpawnTemplates.Count)
            {
                yield return Template.SpawnTemplates[_spawnTemplateIndex];
            }
        }

        private void InitializeProp(GenericProp prop)
        {
            var parentRef = prop as GenericPropParentRef;
            if (parentRef != null)
            {
                parentRef.Initialize(this);
            }
            else
            {
                prop.Initialize();
            }
        }

        private void AddToLists(GenericProp prop)
        {
            if (prop.IsCollidable && !Collidables.Contains(prop))
            {
                Collidables.Add(prop);
            }
            if (prop.IsDestructible && !DestructableProps.Contains(prop))
            {
                DestructableProps.Add(prop);
            }
        }

        /// <summary>
        /// Registers a template object under its id, giving it a free id first when the template id
        /// is taken by another object.
        /// </summary>
        private void Register(IScriptable scriptable)
        {
            RegisterId(scriptable, scriptable.Id, id => scriptable.Id = id);
        }

        private void Register(Trigger trigger)
        {
            RegisterId(trigger, trigger.Id, id => trigger.Id = id);
        }

        private void RegisterId(object item, int templateId, Action<int> setId)
        {
            int id;
            if (!IdTranslations.TryGetValue(templateId, out id))
            {
                id = templateId;
            }
            object registered;
            if (IsRegistered(item, id, out registered))
            {
                if (registered == item)
                {
                    return;
                }
                do
                {
                    id = DungeonGenerator.GetId();
                } while (IsRegistered(item, id, out registered));
                IdTranslations[templateId] = id;
            }
            setId(id);
            ScriptEngine.AddObject(item, id);
        }

        /// <summary>
        /// An id is taken when any registered object of the same type or of a base type holds it.
        /// </summary>
        private static bool IsRegistered(object item, int id, out object registered)
        {
            for (var type = item.GetType(); type != null; type = type.BaseType)
            {
                Dictionary<int, object> byId;
                if (ScriptEngine.ScriptObjectsById.TryGetValue(type, out byId) && byId.TryGetValue(id, out registered))
                {
                    return true;
                }
            }
            registered = null;
            return false;
        }

        /// <summary>
        /// A new prop of the same type with the same saved data.
        /// </summary>
        private static GenericProp ClonePropFrom(GenericProp prop)
        {
            var copy = Loader.GetGenericProp(prop.GetType().ToString());
            CopyData(prop, copy);
            return copy;
        }

        private static void CopyData(welsalor.common.Scripting.Interfaces.IBinarySaveLoad from,
                                     welsalor.common.Scripting.Interfaces.IBinarySaveLoad to)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                from.Save(writer);
                writer.Flush();
                stream.Position = 0;
                to.Load(new BinaryReader(stream));
            }
        }

        public void LoadLayers()
        {
            Loader.LoadTileLayers(Template);
        }

        public void UnloadLayers()
        {
            Template.TileLayersBackground = new List<Layer>();
            Template.TileLayersForeground = new List<Layer>();
            Template.TilesInitialized = false;
        }

        #endregion

        #region Enemies

        /// <summary>
        /// Counts, over all the given rooms, the spawn zones that list each enemy type. Runs before
        /// any room places its enemies.
        /// </summary>
        public static void InitializeSpawnZoneCount(List<RoomInstance> rooms)
        {
            SpawnPointCount.Clear();
            SpawnPointRooms.Clear();
            EnemyWhitelist.Clear();
            foreach (var room in rooms)
            {
                foreach (var spawnTemplate in room.GetSpawnTemplates())
                {
                    if (spawnTemplate.SpawnZones == null)
                    {
                        continue;
                    }
                    foreach (var zone in spawnTemplate.SpawnZones)
                    {
                        foreach (var type in zone.Enemies)
                        {
                            if (type == null)
                            {
                                continue;
                            }
                            int count;
                            SpawnPointCount.TryGetValue(type, out count);
                            SpawnPointCount[type] = count + 1;
                            if (!SpawnPointRooms.ContainsKey(type))
                            {
                                SpawnPointRooms.Add(type, new HashSet<int>());
                            }
                            SpawnPointRooms[type].Add(room.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the room's enemies: one for every enemy spawn point, and one per spawn zone of
        /// the zone's type placed least so far in the world, where that type finds room. Rooms
        /// whose behaviour spawns its own enemies get none.
        /// </summary>
        public void SpawnEnemies()
        {
            _enemies.Clear();
            if (RoomBehavior != null && !RoomBehavior.SpawnEnemies)
            {
                return;
            }

            var candidates = new List<Type>();
            foreach (var spawnTemplate in GetSpawnTemplates())
            {
                if (spawnTemplate.SpawnPoints != null)
                {
                    foreach (var point in spawnTemplate.SpawnPoints)
                    {
                        if (point.SpawnType != SpawnType.Enemy)
                        {
                            continue;
                        }
                        var type = Type.GetType(point.Id);
                        if (type == null)
                        {
                            continue;
                        }
                        AddEnemy(new EnemyInfo
                        {
                            EnemyType = type,
                            SpawnPosition = point.Position,
                            FlipX = point.FlipX,
                            Facing = point.FlipX ? Direction.Right : Direction.Left,
                            SaveKey = point.SaveKey,
                            SaveDeath = string.IsNullOrEmpty(point.SaveKey),
                            Id = SpawnManager.GetEnemyId()
                        });
                    }
                }
                if (spawnTemplate.SpawnZones == null)
                {
                    continue;
                }
                foreach (var zone in spawnTemplate.SpawnZones)
                {
                    candidates.Clear();
                    var least = int.MaxValue;
                    foreach (var type in zone.Enemies)
                    {
                        if (type == null || !Database.EnemySpawnInfo.ContainsKey(type) ||
                            !GlobalShare.World.SpawnManager.Enemies.ContainsKey(type))
                        {
                            continue;
                        }
                        int count;
                        EnemyCountGlobal.TryGetValue(type, out count);
                        if (count < least)
                        {
                            least = count;
                            candidates.Clear();
                        }
                        if (count == least)
                        {
                            candidates.Add(type);
                        }
                    }
                    if (candidates.Count == 0)
                    {
                        continue;
                    }
                    var chosen = candidates[Utility.RandomBetweenSeq(0, candidates.Count)];
                    var probe = GlobalShare.World.SpawnManager.Enemies[chosen].Peek();
                    if (probe == null)
                    {
                        continue;
                    }
                    var data = Database.EnemySpawnInfo[chosen];
                    var spawn = probe.FindSpawnPosition(_enemies, this, data, zone.GetSpawnRect(Template), false);
                    if (!spawn.Found)
                    {
                        continue;
                    }
                    AddEnemy(new EnemyInfo
                    {
                        EnemyType = chosen,
                        SpawnPosition = spawn.Position,
                        Facing = spawn.Facing,
                        FlipX = spawn.RandomFacing ? Utility.Random5050Seq() : spawn.Facing == Direction.Right,
                        RandomPlaced = true,
                        SpawnRadius = data.SpawnRadiusMod(DifficultyModifier),
                        SaveDeath = true,
                        Id = SpawnManager.GetEnemyId()
                    });
                }
            }
        }

        private void AddEnemy(EnemyInfo info)
        {
            _enemies.Add(info);
            int count;
            EnemyCountGlobal.TryGetValue(info.EnemyType, out count);
            EnemyCountGlobal[info.EnemyType] = count + 1;

            var area = Area ?? string.Empty;
            if (!EnemyWhitelist.ContainsKey(area))
            {
                EnemyWhitelist.Add(area, new Dictionary<int, List<EnemyInfo>>());
            }
            var percent = (int)(DifficultyModifier * 100);
            if (!EnemyWhitelist[area].ContainsKey(percent))
            {
                EnemyWhitelist[area].Add(percent, new List<EnemyInfo>());
            }
            EnemyWhitelist[area][percent].Add(info);
        }

        #endregion

        #region Treasure

        /// <summary>
        /// Gives every unopened chest of the room its item: chests of a treasure class draw from
        /// the tier list, the others take one of the area's fixed items when the area has a list.
        /// </summary>
        public void GenerateTreasure(List<TreasureDropDefinition> drops, List<Item> usedItems, ref string nextElixir,
                                     List<string> areaItems)
        {
            foreach (var chest in GetProps<TreasureChest>())
            {
                if (chest.TreasureClass <= 0 && areaItems != null)
                {
                    chest.PickSecretItem(areaItems, true);
                }
                else
                {
                    chest.PickItem(drops, usedItems, ref nextElixir);
                }
            }
        }

        #endregion

        #region Activation

        /// <summary>
        /// Called once this room is the world's current room: loads the area's tiles and sounds
        /// when the area changes, wakes the props and behaviour, spawns the enemies and items not
        /// yet beaten or taken, records the area as explored and starts the music.
        /// </summary>
        public void Activate()
        {
            if (!string.IsNullOrEmpty(Area) && Area != _loadedArea)
            {
                _loadedArea = Area;
                if (GlobalShare.LowMemory)
                {
                    GlobalShare.World.OverWorldManager.LoadAreaTiles(Area);
                }
                SoundHelper.LoadAreaSounds(Area);
            }
            LoadLayers();

            _drawItems.Clear();
            _foregroundItems.Clear();
            foreach (var prop in GenericProps)
            {
                AddDrawItem(prop, false);
            }
            foreach (var prop in RandomProps)
            {
                AddDrawItem(prop, false);
            }
            SortDrawItems();

            foreach (var prop in GenericProps)
            {
                prop.Loaded();
            }
            foreach (var prop in RandomProps)
            {
                prop.Loaded();
            }
            foreach (var trigger in Triggers)
            {
                trigger.Reset();
            }

            if (RoomBehavior != null)
            {
                RoomBehavior.Activate();
            }

            foreach (var info in _enemies)
            {
                if (string.IsNullOrEmpty(info.SaveKey) || !GlobalShare.WorldSaveState.GetBoolValue(info.SaveKey))
                {
                    GlobalShare.World.SpawnManager.Spawn(info);
                }
            }

            foreach (var point in ItemSpawnPoints)
            {
                if (point.SpawnType == SpawnType.Item &&
                    (string.IsNullOrEmpty(point.SaveKey) || !GlobalShare.WorldSaveState.GetBoolValue(point.SaveKey)))
                {
                    GlobalShare.World.Pickups.Drop(point.Id, point.Position, Vector2.Zero, point.SaveKey);
                }
            }

            if (!string.IsNullOrWhiteSpace(Area) && Area != "Unknown")
            {
                var save = GlobalShare.WorldSaveState;
                if (!save.AreasExplored.Contains(Area))
                {
                    save.AreasExplored.Add(Area);
                }
                if (!save.DungeonsExplored.ContainsKey(Area))
                {
                    save.DungeonsExplored.Add(Area, new List<int>());
                }
                if (!save.DungeonsExplored[Area].Contains(DungeonId))
                {
                    save.DungeonsExplored[Area].Add(DungeonId);
                }
                save.LastKnownArea = Area;
            }

            PlayMusic();
        }

        /// <summary>
        /// Called when the player leaves: props and behaviour are told, and the enemies, pickups,
        /// projectiles and effects of this room are cleared away.
        /// </summary>
        public void Deactivate()
        {
            foreach (var prop in GenericProps)
            {
                prop.Deactivate();
            }
            foreach (var prop in RandomProps)
            {
                prop.Deactivate();
            }
            if (RoomBehavior != null)
            {
                RoomBehavior.Deactivate();
            }
            IsSecretSource = false;

            var world = GlobalShare.World;
            if (world != null && world.CurrentRoom == this)
            {
                world.SpawnManager.Cleanup();
                world.Pickups.Cleanup();
                world.ProjectileManager.Cleanup();
                world.ExplosionManager.Cleanup();
                world.ParticleManager.Cleanup();
                world.AnimatedEffectManager.Cleanup();
                world.TrailManager.Reset();
                HitRegister.Cleanup();
            }
        }

        public void PlayMusic()
        {
            GlobalShare.World.MusicManager.Play(this);
        }

        public void Pause(bool paused)
        {
            foreach (var prop in GenericProps)
            {
                prop.Pause(paused);
            }
            foreach (var prop in RandomProps)
            {
                prop.Pause(paused);
            }
        }

        public void Update(float elapsed)
        {
            foreach (var layer in Template.TileLayersBackground)
            {
                layer.Update(elapsed);
            }
            foreach (var layer in Template.TileLayersForeground)
            {
                layer.Update(elapsed);
            }
            // Props may add props while updating, so the counts are read each pass.
            for (var i = 0; i < GenericProps.Count; i++)
            {
                GenericProps[i].Update(elapsed);
            }
            for (var i = 0; i < RandomProps.Count; i++)
            {
                RandomProps[i].Update(elapsed);
            }
            for (var i = 0; i < Triggers.Count; i++)
            {
                Triggers[i].CheckCollisions(elapsed);
            }
            if (RoomBehavior != null)
            {
                RoomBehavior.Update(elapsed);
            }

            var screen = GetScreenId(GlobalShare.LocalPlayer.Position);
            if (GlobalShare.WorldSaveState.ScreensExplored.Add(screen))
            {
                GlobalShare.World.OverWorldManager.RefreshExploreValue();
            }
        }

        #endregion

        #region Props

        public T GetFirstProp<T>() where T : GenericProp
        {
            foreach (var prop in GenericProps)
            {
                var found = prop as T;
                if (found != null)
                {
                    return found;
                }
            }
            foreach (var prop in RandomProps)
            {
                var found = prop as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public List<T> GetProps<T>() where T : GenericProp
        {
            var list = new List<T>();
            GetProps(list);
            return list;
        }

        public void GetProps<T>(List<T> list) where T : GenericProp
        {
            foreach (var prop in GenericProps)
            {
                if (prop is T)
                {
                    list.Add((T)prop);
                }
            }
            foreach (var prop in RandomProps)
            {
                if (prop is T)
                {
                    list.Add((T)prop);
                }
            }
        }

        /// <summary>
        /// Hands every prop to the callback until it returns false.
        /// </summary>
        public void GetProps(Func<GenericProp, bool> callback)
        {
            foreach (var prop in GenericProps)
            {
                if (!callback(prop))
                {
                    return;
                }
            }
            foreach (var prop in RandomProps)
            {
                if (!callback(prop))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Finds a prop by its template id, or by its own id when it has one of its own.
        /// </summary>
        public GenericProp GetPropById(int id)
        {
            int translated;
            if (IdTranslations.TryGetValue(id, out translated))
            {
                id = translated;
            }
            foreach (var prop in GenericProps)
            {
                if (prop.Id == id)
                {
                    return prop;
                }
            }
            foreach (var prop in RandomProps)
            {
                if (prop.Id == id)
                {
                    return prop;
                }
            }
            return null;
        }

        public T GetPropById<T>(int id) where T : GenericProp
        {
            return GetPropById(id) as T;
        }

        /// <summary>
        /// The first prop of the type (or a subclass), with the id unless id is -1.
        /// </summary>
        public GenericProp GetPropByType(Type type, int id = -1)
        {
            foreach (var prop in GenericProps)
            {
                if (type.IsInstanceOfType(prop) && (id == -1 || prop.Id == id))
                {
                    return prop;
                }
            }
            foreach (var prop in RandomProps)
            {
                if (type.IsInstanceOfType(prop) && (id == -1 || prop.Id == id))
                {
                    return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// The custom door of a door prop, looked up by the prop's template id.
        /// </summary>
        public LinkDefinition GetCustomDoor(int id)
        {
            LinkDefinition link;
            if (CustomDoors.TryGetValue(id, out link))
            {
                return link;
            }
            foreach (var pair in IdTranslations)
            {
                if (pair.Value == id && CustomDoors.TryGetValue(pair.Key, out link))
                {
                    return link;
                }
            }
            return new LinkDefinition { DestinationRoomId = -1 };
        }

        /// <summary>
        /// The destructible props overlapping the rectangle, with the overlapping parts.
        /// </summary>
        public PropHitInfo HitTest(Rectangle rectangle)
        {
            _hitInfo.Reset();
            for (var i = 0; i < DestructableProps.Count; i++)
            {
                var prop = DestructableProps[i];
                if (!prop.IsAlive)
                {
                    continue;
                }
                var bounds = prop.Bounds;
                if (bounds.Intersects(rectangle))
                {
                    _hitInfo.Touching.Add(prop);
                    _hitInfo.Overlap.Add(Rectangle.Intersect(bounds, rectangle));
                }
            }
            return _hitInfo;
        }

        /// <summary>
        /// Damages, once per explosion, every destructible prop the rectangle overlaps.
        /// </summary>
        public void HitTest(Explosion explosion, Rectangle rectangle, int damage, DamageType type)
        {
            var info = HitTest(rectangle);
            for (var i = 0; i < info.Touching.Count; i++)
            {
                var prop = info.Touching[i];
                if (!HitRegister.RegisterHit(explosion, prop))
                {
                    prop.Hit(explosion, type, damage);
                }
            }
        }

        public bool RectCollidesWithProp(Rectangle rectangle, int padding)
        {
            rectangle.Inflate(padding, padding);
            foreach (var prop in GenericProps)
            {
                if (prop.Bounds.Intersects(rectangle))
                {
                    return true;
                }
            }
            foreach (var prop in RandomProps)
            {
                if (prop.Bounds.Intersects(rectangle))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stretches of floor at least minWidth tiles wide with two empty normal tiles above each
        /// floor tile, away from the side doors. Each is returned as the tile row above the floor,
        /// in pixels.
        /// </summary>
        public List<Rectangle> FindNooks(int minWidth)
        {
            var nooks = new List<Rectangle>();
            var map = Template.CollisionTileMap;
            const int edge = 4;
            for (var y = 2; y < Template.CollisionMapHeight - 1; y++)
            {
                var start = -1;
                for (var x = edge; x <= Template.CollisionMapWidth - edge; x++)
                {
                    var free = x < Template.CollisionMapWidth - edge &&
                               map[x, y].IsNormalEmpty && map[x, y - 1].IsNormalEmpty && map[x, y + 1].IsNormalSolid;
                    if (free && start == -1)
                    {
                        start = x;
                    }
                    else if (!free && start != -1)
                    {
                        if (x - start >= minWidth)
                        {
                            nooks.Add(new Rectangle(start * World.TileSize, y * World.TileSize,
                                (x - start) * World.TileSize, World.TileSize));
                        }
                        start = -1;
                    }
                }
            }
            return nooks;
        }

        /// <summary>
        /// Digs the diggable blocks under the player's ground hit point.
        /// </summary>
        public void Dig()
        {
            var point = GlobalShare.LocalPlayer.GroundHitPoint;
            foreach (var block in GetProps<DiggableBlock>())
            {
                var bounds = block.Bounds;
                bounds.Inflate(2, 2);
                if (block.CanDig && bounds.Contains(point))
                {
                    block.Dig();
                }
            }
        }

        public void ResetHangingLights()
        {
            foreach (var light in GetProps<HangingLight>())
            {
                light.ResetTimer();
            }
        }

        /// <summary>
        /// Opens every vertical door of the room, at once or with its animation.
        /// </summary>
        public void OpenVerticalDoors(bool immediate)
        {
            foreach (var door in GetProps<VerticalDoor>())
            {
                if (immediate)
                {
                    door.SetOpen();
                }
                else
                {
                    door.Open();
                }
            }
        }

        public void CloseVeticalDoors()
        {
            foreach (var door in GetProps<VerticalDoor>())
            {
                door.Close();
            }
        }

        #endregion

        #region Screens

        /// <summary>
        /// The screen of the room a position lies in, clamped to the room.
        /// </summary>
        public RoomCordinate GetScreenId(Vector2 position)
        {
            var x = MathHelper.Clamp((int)(position.X / GlobalShare.NativeResolution.X), 0, Template.Width - 1);
            var y = MathHelper.Clamp((int)(position.Y / GlobalShare.NativeResolution.Y), 0, Template.Height - 1);
            return new RoomCordinate(Id, x, y);
        }

        public RoomMark GetRoomMark(Vector2 position)
        {
            var screen = GetScreenId(position);
            return new RoomMark((byte)screen.X, (byte)screen.Y);
        }

        /// <summary>
        /// True when an item not yet taken is waiting in screen (x, y).
        /// </summary>
        public bool CheckScreenForPickups(int x, int y)
        {
            foreach (var point in ItemSpawnPoints)
            {
                if (point.SpawnType != SpawnType.Item)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(point.SaveKey) && GlobalShare.WorldSaveState.GetBoolValue(point.SaveKey))
                {
                    continue;
                }
                var screen = GetScreenId(point.Position);
                if (screen.X == x && screen.Y == y)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The room's top left corner in world pixels.
        /// </summary>
        public Vector2 WorldPosition()
        {
            return new Vector2(X * GlobalShare.NativeResolution.X, Y * GlobalShare.NativeResolution.Y);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Adds a prop to the draw order of the room (foreground props to the foreground pass).
        /// </summary>
        public void AddDrawItem(GenericProp prop, bool sort)
        {
            var list = prop.IsForegroundProp ? _foregroundItems : _drawItems;
            if (!list.Contains(prop))
            {
                list.Add(prop);
            }
            if (sort)
            {
                SortDrawItems();
            }
        }

        /// <summary>
        /// By SortIndex, keeping the order of props with equal indices.
        /// </summary>
        private void SortDrawItems()
        {
            StableSort(_drawItems);
            StableSort(_foregroundItems);
        }

        private static void StableSort(List<GenericProp> list)
        {
            for (var i = 1; i < list.Count; i++)
            {
                var item = list[i];
                var j = i - 1;
                while (j >= 0 && list[j].SortIndex > item.SortIndex)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }

        /// <summary>
        /// Back to front: the last layer of the list is the farthest.
        /// </summary>
        public void DrawBackgroundLayers(SpriteBatch spriteBatch)
        {
            for (var i = Template.TileLayersBackground.Count - 1; i >= 0; i--)
            {
                Template.TileLayersBackground[i].Draw(spriteBatch);
            }
        }

        /// <summary>
        /// The collision tiles in view instead of the art.
        /// </summary>
        public void DrawBackgroundLayersDebug(SpriteBatch spriteBatch)
        {
            var view = GlobalShare.Camera.ViewPort;
            GlobalShare.World.DrawDebugGraphics(spriteBatch, view.Left / World.TileSize - 1, view.Right / World.TileSize + 1,
                view.Top / World.TileSize - 1, view.Bottom / World.TileSize + 1, true, true);
        }

        public void DrawProps(SpriteBatch spriteBatch)
        {
            for (var i = 0; i < _drawItems.Count; i++)
            {
                _drawItems[i].Draw(spriteBatch);
            }
            if (RoomBehavior != null)
            {
                RoomBehavior.Draw(spriteBatch);
            }
            if (GlobalShare.Debug)
            {
                foreach (var trigger in Triggers)
                {
                    trigger.DrawDebug(spriteBatch);
                }
            }
        }

        public void DrawForeground(SpriteBatch spriteBatch)
        {
            for (var i = 0; i < _foregroundItems.Count; i++)
            {
                _foregroundItems[i].Draw(spriteBatch);
            }
            for (var i = Template.TileLayersForeground.Count - 1; i >= 0; i--)
            {
                Template.TileLayersForeground[i].Draw(spriteBatch);
            }
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {
            foreach (var light in GetProps<LightSourceProp>())
            {
                if (light.IsAlive)
                {
                    light.DrawLightSource(spriteBatch);
                }
            }
            if (RoomBehavior != null)
            {
                RoomBehavior.DrawLightSources(spriteBatch);
            }
        }

        public void DrawSecretSources(SpriteBatch spriteBatch)
        {
            foreach (var wall in GetProps<SecretWall>())
            {
                wall.DrawShader(spriteBatch);
            }
        }

        public void DrawUI(SpriteBatch spriteBatch)
        {
            if (RoomBehavior != null)
            {
                RoomBehavior.DrawUI(spriteBatch);
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Writes the generated state of the room; Load reads it back in the same order.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(Template.Id);
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Area.NullCheck());
            writer.Write(DungeonId);
            writer.Write(IsHub);
            writer.Write(IsRoomTransition);
            writer.Write(IsBacktrack);
            writer.Write(IsDark);
            writer.Write(PlayerEntersLeft);
            writer.Write((int)RoomFlags);
            writer.Write(DifficultyModifier);
            writer.Write(CrateCount);
            writer.Write(_spawnTemplateIndex);
            SaveDoors(writer, LeftDoors);
            SaveDoors(writer, RightDoors);
            SaveDoors(writer, CustomDoors);
            writer.Write(AreaConnections.Count);
            foreach (var connection in AreaConnections)
            {
                connection.Save(writer);
            }
            writer.Write(LocalVaribles.Count);
            foreach (var pair in LocalVaribles)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.NullCheck());
            }
            writer.Write(IdTranslations.Count);
            foreach (var pair in IdTranslations)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
            writer.Write(_enemies.Count);
            foreach (var info in _enemies)
            {
                writer.Write(info.EnemyType.ToString());
                writer.Write(info.SpawnPosition);
                writer.Write((int)info.Facing);
                writer.Write(info.Scaling);
                writer.Write(info.SpawnRadius);
                writer.Write(info.RandomPlaced);
                writer.Write(info.FlipX);
                writer.Write(info.SaveKey.NullCheck());
                writer.Write(info.SaveDeath);
                writer.Write(info.Id);
            }
        }

        /// <summary>
        /// Reads what Save wrote. The template must be among the given ones. Enemies whose type no
        /// longer exists are dropped.
        /// </summary>
        public void Load(BinaryReader reader, Dictionary<int, RoomTemplate> templates)
        {
            Id = reader.ReadInt32();
            Template = templates[reader.ReadInt32()];
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
            Area = reader.ReadString();
            DungeonId = reader.ReadInt32();
            IsHub = reader.ReadBoolean();
            IsRoomTransition = reader.ReadBoolean();
            IsBacktrack = reader.ReadBoolean();
            IsDark = reader.ReadBoolean();
            PlayerEntersLeft = reader.ReadBoolean();
            RoomFlags = (RoomFlags)reader.ReadInt32();
            DifficultyModifier = reader.ReadSingle();
            CrateCount = reader.ReadInt32();
            _spawnTemplateIndex = reader.ReadInt32();
            LoadDoors(reader, LeftDoors);
            LoadDoors(reader, RightDoors);
            LoadDoors(reader, CustomDoors);
            AreaConnections.Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                AreaConnections.Add(AreaConnectionDef.Load(reader));
            }
            LocalVaribles.Clear();
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                LocalVaribles[key] = reader.ReadString();
            }
            IdTranslations.Clear();
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadInt32();
                IdTranslations[key] = reader.ReadInt32();
            }
            _enemies.Clear();
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var info = new EnemyInfo();
                info.EnemyType = Type.GetType(reader.ReadString());
                info.SpawnPosition = reader.ReadVector2();
                info.Facing = (Direction)reader.ReadInt32();
                info.Scaling = reader.ReadSingle();
                info.SpawnRadius = reader.ReadInt32();
                info.RandomPlaced = reader.ReadBoolean();
                info.FlipX = reader.ReadBoolean();
                info.SaveKey = reader.ReadString();
                info.SaveDeath = reader.ReadBoolean();
                info.Id = reader.ReadInt32();
                if (info.EnemyType != null)
                {
                    _enemies.Add(info);
                }
            }
        }

        private static void SaveDoors(BinaryWriter writer, Dictionary<int, LinkDefinition> doors)
        {
            writer.Write(doors.Count);
            foreach (var pair in doors)
            {
                writer.Write(pair.Key);
                pair.Value.Save(writer);
            }
        }

        private static void LoadDoors(BinaryReader reader, Dictionary<int, LinkDefinition> doors)
        {
            doors.Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadInt32();
                var link = new LinkDefinition();
                link.Load(reader);
                doors[key] = link;
            }
        }

        /// <summary>
        /// Writes the state of the room's saveable props: the template props by id, then the props
        /// made for the room by type name. Each record carries its length, so LoadChests can skip a
        /// prop that is gone.
        /// </summary>
        public void SaveChests(BinaryWriter writer)
        {
            var saved = new List<GenericProp>();
            foreach (var prop in GenericProps)
            {
                if (IsSaved(prop))
                {
                    saved.Add(prop);
                }
            }
            writer.Write(saved.Count);
            foreach (var prop in saved)
            {
                writer.Write(prop.Id);
                WriteRecord(writer, (ISaveGame)prop);
            }

            saved.Clear();
            foreach (var prop in RandomProps)
            {
                if (IsSaved(prop))
                {
                    saved.Add(prop);
                }
            }
            writer.Write(saved.Count);
            foreach (var prop in saved)
            {
                writer.Write(prop.GetType().ToString());
                WriteRecord(writer, (ISaveGame)prop);
            }
        }

        /// <summary>
        /// Reads what SaveChests wrote, after Intialize: template props take their state back, and
        /// the props made for the room are created again.
        /// </summary>
        public void LoadChests(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var id = reader.ReadInt32();
                var data = reader.ReadBytes(reader.ReadInt32());
                foreach (var prop in GenericProps)
                {
                    if (prop.Id == id && prop is ISaveGame)
                    {
                        ReadRecord(data, (ISaveGame)prop);
                        InitializeProp(prop);
                        break;
                    }
                }
            }

            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var prop = Loader.GetGenericProp(reader.ReadString());
                ReadRecord(reader.ReadBytes(reader.ReadInt32()), (ISaveGame)prop);
                RandomProps.Add(prop);
                InitializeProp(prop);
                AddToLists(prop);
            }
        }

        private static bool IsSaved(GenericProp prop)
        {
            var saveable = prop as ISaveGame;
            return saveable != null && saveable.IsSavable;
        }

        private static void WriteRecord(BinaryWriter writer, ISaveGame prop)
        {
            using (var stream = new MemoryStream())
            {
                var recordWriter = new BinaryWriter(stream);
                prop.SaveGame(recordWriter);
                recordWriter.Flush();
                writer.Write((int)stream.Length);
                writer.Write(stream.ToArray());
            }
        }

        private static void ReadRecord(byte[] data, ISaveGame prop)
        {
            using (var stream = new MemoryStream(data))
            {
                prop.LoadGame(new BinaryReader(stream));
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} {1} ({2},{3})", Id, Template != null ? Template.Name : "", X, Y);
        }
    }
}
