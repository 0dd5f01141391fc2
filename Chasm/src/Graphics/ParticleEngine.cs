/*
 * Runs particle effects from named groups read from a binary file. Spawning a group turns each
 * preset into a pooled Emitter and queues the group's timed key frames. Update then releases
 * particles at each emitter's rate, ages and recycles background and foreground particles, and
 * fires due key frames. Presets with a shard type instead cut a sprite into nearest-seed pieces;
 * each piece is copied into a pooled 50 by 50 texture and emitted as a particle. Intialize sets up
 * the groups and builds the shard pool the shard path depends on, and Draw and DrawForeground
 * render the two particle lists in separate passes.
 */
namespace Chasm.Graphics {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using welsalor.common;
    using welsalor.common.Lists;
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ParticleEngine {

        /// <summary>
        /// Size of the shard texture pool that Intialize builds; once the queue is empty, no more
        /// pieces are cut.
        /// </summary>
        [JsonIgnore]
        private const int MaxShards = 100;

        /// <summary>
        /// Edge length of every shard texture and the row stride of _pixelData; a piece's bounding
        /// box is cropped to this size.
        /// </summary>
        [JsonIgnore]
        private const int MaxShardSize = 50;

        /// <summary>
        /// Capacity of Segments, so shard counts above 20 are clamped.
        /// </summary>
        private const int MaxSegments = 20;
        /// <summary>
        /// Created once from Onhit and given to every particle, so no new delegate is allocated per
        /// particle.
        /// </summary>
        private readonly Action<String, Vector2, Vector2> _onhit;
        /// <summary>
        /// Scratch buffer for one shard; its 2500 entries match the shard texture size, which
        /// SetData needs.
        /// </summary>
        private readonly Color[] _pixelData;
        /// <summary>
        /// Per-pixel segment index for the sprite being shattered; a sprite must fit within 512 by
        /// 512 to index into it.
        /// </summary>
        private readonly int[,] segmentMap;
        /// <summary>
        /// Seed points and bounding boxes reused on every shatter; together with the other scratch
        /// fields, only one sprite is shattered at a time.
        /// </summary>
        private readonly SegmentInfo[] Segments;

        [JsonIgnore]
        public SwapListSharedQue<Particle> ActiveParticlesBackground;

        [JsonIgnore]
        public SwapListSharedQue<Particle> ActiveParticlesForeground;

        [JsonIgnore]
        public SwapListQue<Emitter> ActiveEmitters = new SwapListQue<Emitter>();

        [JsonIgnore]
        public List<ParticleKeyFrame> ActiveKeyFrames = new List<ParticleKeyFrame>();
        private readonly string jsonPath = Utility.GetDirectory() + "/Content/databases/particles.json";
        public Queue<Particle> InActiveParticles = new Queue<Particle>();
        /// <summary>
        /// Increases on each spawned group; its value tags the group's emitters and its
        /// LoopedGroups entry.
        /// </summary>
        private int groupId;
        private int hitcounter;
        /// <summary>
        /// Ids of looping groups; a finished looping emitter restarts only while its id is here, so
        /// clearing the set lets loops run out.
        /// </summary>
        public HashSet<int> LoopedGroups = new HashSet<int>();
        public Dictionary<string, ParticleGroup> ParticleGroups = new Dictionary<string, ParticleGroup>();
        private int lastReleased;

        [JsonIgnore]
        public Queue<Texture2D> Shards;

        public ParticleEngine()
        {
            _onhit = Onhit;
            segmentMap = new int[512, 512];
            _pixelData = new Color[MaxShardSize * MaxShardSize];
            Segments = new SegmentInfo[MaxSegments];
            // Both particle lists are built on the same InActiveParticles queue, so background and
            // foreground particles come from one pool and return to it.
            ActiveParticlesBackground = new SwapListSharedQue<Particle>(InActiveParticles);
            ActiveParticlesForeground = new SwapListSharedQue<Particle>(InActiveParticles);
        }

        /// <summary>
        /// Reads path plus ".bin", so the default becomes particles.json.bin. The format is an
        /// Int32 count, then for each group a string key followed by the group's own data. The
        /// dictionary is replaced before reading, so a failed read leaves a partial set, and a
        /// repeated key makes Add throw.
        /// </summary>
        public void Load(string path = null)
        {
            if (path == null)
                path = jsonPath;
            using (var instream = File.Open(path + ".bin", FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(instream))
            {
                ParticleGroups = new Dictionary<string, ParticleGroup>();
                var count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var key = reader.ReadString();
                    var pg = new ParticleGroup();
                    pg.Load(reader);
                    ParticleGroups.Add(key, pg);
                }
            }
        }

        /// <summary>
        /// The shard pool is created only on the first call and kept afterwards; creating it needs
        /// GlobalShare.GraphicsDevice.
        /// </summary>
        public void Intialize()
        {
            ActiveKeyFrames.Clear();
            foreach (var g in ParticleGroups.Values)
            {
                g.Intialize();
            }

            if (Shards == null)
            {
                Shards = new Queue<Texture2D>();
                for (var i = 0; i < MaxShards; i++)
                {
                    Shards.Enqueue(new Texture2D(GlobalShare.GraphicsDevice, MaxShardSize, MaxShardSize));

                }
            }
        }


        /// <summary>
        /// Sends every emitter back to the pool and recycles every particle, then clears both
        /// halves of each swap list so nothing stays current. Clearing LoopedGroups and the key
        /// frames stops loops and pending actions.
        /// </summary>
        public void Reset()
        {
            LoopedGroups.Clear();
            ActiveKeyFrames.Clear();

            for (int i = 0; i < ActiveEmitters.Count; i++)
            {
                var emitter = ActiveEmitters[i];
                ActiveEmitters.AddtoQue(emitter);
            }
            ClearActive(ActiveParticlesBackground);
            ClearActive(ActiveParticlesForeground);
            ActiveEmitters.List1.Clear();
            ActiveEmitters.List2.Clear();
        }

        private void ClearActive(SwapListSharedQue<Particle> particleList)
        {
            for (int i = 0; i < particleList.Count; i++)
            {
                var p = particleList[i];
                // CleanUp receives the engine before the particle returns to the shared pool.
                p.CleanUp(this);
                particleList.AddtoQue(p);
            }
            particleList.List1.Clear();
            particleList.List2.Clear();
        }

        /// <summary>
        /// The offset goes in the position slot, with direction 0 and no color override. An unknown
        /// name makes the dictionary throw KeyNotFoundException.
        /// </summary>
        public int IntializeParticleGroup(string name, IPositionable tracking, Vector2 offset)
        {
            return IntializeParticleGroup(ParticleGroups[name], tracking, offset, 0, ColorParam.Empty);
        }

        public int IntializeParticleGroup(string name, Vector2 position, float direction = 0f)
        {
            return IntializeParticleGroup(ParticleGroups[name], null, position, direction, ColorParam.Empty);
        }

        public int IntializeParticleGroup(string name, Vector2 position, float direction, ColorParam param1) {
            return IntializeParticleGroup(ParticleGroups[name], null, position, direction, param1);
        }

        /// <summary>
        /// Creates one emitter per preset, all tagged with a fresh group id, and queues the group's
        /// key frames. A preset loops only when its LoopType is None and the group loops. The color
        /// override goes to the emitter whose preset index equals param1.Index; with
        /// ColorParam.Empty no emitter gets it. Returns the new id.
        /// </summary>
        public int IntializeParticleGroup(ParticleGroup group, IPositionable tracking, Vector2 position, float direction, ColorParam param1) {
            groupId++;

            for (var i = 0; i < group.Presets.Count; i++)
            {
                var preset = group.Presets[i];
                var emitter = IntializeEmitter(preset, position, direction);
                emitter.GroupId = groupId;
                emitter.TrackingBody = tracking;
                emitter.UIElement = group.UIElement;
                emitter.Loop = preset.LoopType == ParticlePresets.LoopTypes.None && group.Loop;
                emitter.IsForeground = group.IsForeground;
                if (i == param1.Index)
                {
                    emitter.ColorParam = param1;
                }
                else
                {
                    emitter.ColorParam = ColorParam.Empty;
                }
            }
            if (group.Loop)
                LoopedGroups.Add(groupId);

            AddKeyFrames(group);



            return groupId;
        }

        /// <summary>
        /// Each key frame starts with its preset Time as a countdown. Frames carry no group id, so
        /// only firing or Reset removes them.
        /// </summary>
        private void AddKeyFrames(ParticleGroup group)
        {
            for (int i = 0; i < group.KeyFramePresets.Count; i++)
            {
                var f = group.KeyFramePresets[i];
                ActiveKeyFrames.Add(new ParticleKeyFrame {
                    Method = f.Action,
                    Time = f.Time,
                    UIElement = group.UIElement
                });
            }
        }

        /// <summary>
        /// Finds the color-data key of the sprite to shatter. Textures give their atlas key when
        /// the atlas has a Wrap, and known animations give their info's atlas key. Pixels and
        /// anything unresolved give null, meaning no shattering. Unknown particle types throw.
        /// </summary>
        private string GetShardKey(Emitter e)
        {
            string key = null;
            switch (e.Presets.ParticleType)
            {
                case ParticlePresets.ParticleTypes.Texture:
                    var atlas = Database.GetAtlasTexture(e.Presets.AtlasKey);
                    if (atlas.Wrap != null)
                        key = e.Presets.AtlasKey;
                    break;
                case ParticlePresets.ParticleTypes.Animation:

                    if (Database.Animations.ContainsKey(e.Presets.AtlasKey))
                    {
                        var info = Database.Animations[e.Presets.AtlasKey];
                        key = info.AtlasKey;
                    }
                    break;
                case ParticlePresets.ParticleTypes.Pixel:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return key;
        }




        /// <summary>
        /// Takes a pooled emitter and overwrites every per-run field, since a reused emitter keeps
        /// its old values. The spawn rect is the preset box moved by the truncated position,
        /// without the preset Offset that SpawnPosition includes.
        /// </summary>
        public Emitter IntializeEmitter(ParticlePresets presets, Vector2 position, float direction) {
            var emitter = ActiveEmitters.GetItem();
            emitter.Presets = presets;
            emitter.ElapsedTime = 0;
            emitter.SpawnPosition = position + presets.Offset;
            emitter.SpawnRect = presets.Box;
            emitter.SpawnRect.Offset((int)position.X, (int)position.Y);
            emitter.CustomDirection = direction;
            emitter.AmountReleased = 0;
            emitter.ReleaseTimer = 0;
            // Turns a rate into seconds per particle: a preset rate of 20 gives 0.05, and a rate
            // of 0 stays 0 instead of dividing by zero.
            emitter.ReleaseRate = presets.ReleaseRate == 0 ? 0 : 1f / presets.ReleaseRate;
            emitter.ParticleCount = presets.RandParticleCount.Value;
            return emitter;
        }

        /// <summary>
        /// Advances one frame and returns true while any emitter is still active; particles and key
        /// frames do not count. With freeze set, only UI elements advance and everything else is
        /// carried over unchanged.
        /// </summary>
        public virtual bool Update(float elapsedTime, bool freeze) {
            hitcounter = 0;
            for (var i = 0; i < ActiveEmitters.Count; i++) {
                var emitter = ActiveEmitters[i];
                if (freeze && !emitter.UIElement) {
                    ActiveEmitters.AddSwapList(emitter);
                    continue;
                }
                emitter.ElapsedTime += elapsedTime;
                if (emitter.ElapsedTime > emitter.Presets.Delay) {
                    // The release timer starts only after Delay has passed, and the whole frame's
                    // time is added on that first frame.
                    emitter.ReleaseTimer += elapsedTime;
                    // Releases as many particles as the timer covers. For example, ReleaseRate
                    // 0.05 and a 0.12 s frame release two and leave 0.02 for the next frame. With
                    // ReleaseRate 0, all remaining particles come out in this frame.
                    while ((emitter.ReleaseRate == 0 || emitter.ReleaseTimer >= emitter.ReleaseRate) && emitter.AmountReleased < emitter.ParticleCount) {
                        emitter.AmountReleased++;
                        InitializeParticle(emitter);
                        emitter.ReleaseTimer -= emitter.ReleaseRate;
                        lastReleased = emitter.AmountReleased;
                    }
                }
                // Unfinished emitters stay. Finished looping emitters restart from zero while
                // their group is in LoopedGroups, and they keep ElapsedTime, so Delay does not
                // apply again. All others go back to the pool.
                if (emitter.AmountReleased < emitter.ParticleCount) {
                    ActiveEmitters.AddSwapList(emitter);
                }
                else if (emitter.Loop) {
                    if (LoopedGroups.Contains(emitter.GroupId)) {
                        emitter.AmountReleased = 0;
                        ActiveEmitters.AddSwapList(emitter);
                    }
                    else {
                        ActiveEmitters.AddtoQue(emitter);
                    }
                }
                else ActiveEmitters.AddtoQue(emitter);
            }
            // Makes the kept emitters the current list for the next frame.
            ActiveEmitters.Swap();

            ProcessParticles(ActiveParticlesBackground, freeze, elapsedTime);
            ProcessParticles(ActiveParticlesForeground, freeze, elapsedTime);

            // Walked backwards so RemoveAt does not skip the next entry. A due frame's Method runs
            // once and is removed; otherwise the decremented Time is written back into the list.
            for (var i = ActiveKeyFrames.Count - 1; i >= 0; i--) {
                var framePreset = ActiveKeyFrames[i];
                if (freeze && !framePreset.UIElement)
                    continue;
                framePreset.Time -= elapsedTime;
                if (framePreset.Time <= 0) {
                    framePreset.Method.Invoke();
                    ActiveKeyFrames.RemoveAt(i);
                }
                else ActiveKeyFrames[i] = framePreset;
            }
            return ActiveEmitters.Count > 0;
        }

        /// <summary>
        /// Time is taken off before the expiry test, so a particle that reaches zero this frame is
        /// cleaned up and recycled without a final Update. Frozen non-UI particles are kept
        /// untouched.
        /// </summary>
        private void ProcessParticles(SwapListSharedQue<Particle> list, bool freeze, float elapsedTime)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var particle = list[i];
                if (freeze && !particle.UIElement) {
                    list.AddSwapList(particle);
                    continue;
                }
                particle.TimeRemaining -= elapsedTime;

                if (particle.TimeRemaining <= 0) {
                    particle.CleanUp(this);
                    list.AddtoQue(particle);
                }
                else {
                    particle.Update(elapsedTime);
                    list.AddSwapList(particle);
                }
            }
            list.Swap();
        }


        /// <summary>
        /// Presets without a shard type, and Pixel particles, create one particle per call in the
        /// list chosen by IsForeground. Shard presets with a resolvable sprite instead shatter it
        /// once.
        /// </summary>
        private void InitializeParticle(Emitter emitter)
        {
            if (emitter.Presets.ShardType != ParticlePresets.ShardTypes.None && emitter.Presets.ParticleType != ParticlePresets.ParticleTypes.Pixel)
            {
                var key = GetShardKey(emitter);
                if (key != null)
                {
                    if (emitter.Presets.ShardType == ParticlePresets.ShardTypes.Bisect)
                    {
                        BisectSprite(emitter, emitter.SpawnPosition, key);
                    }
                    else if (emitter.Presets.ShardType == ParticlePresets.ShardTypes.Random)
                    {
                        RandomShardSprite(emitter, emitter.SpawnPosition, key);
                    }
                    // A single shatter stands for the whole count, so marking every particle
                    // released ends the release loop in Update and stops further releases.
                    emitter.AmountReleased = (int)emitter.ParticleCount;
                    return;
                }
            }
            else if (emitter.IsForeground)
            {
                var particle = ActiveParticlesForeground.GetItem();
                particle.Intialize(emitter);
                particle.OnHit = _onhit;
            }
            else
            {
                var particle = ActiveParticlesBackground.GetItem();
                particle.Intialize(emitter);
                particle.OnHit = _onhit;
            }
        }

        /// <summary>
        /// Seeds segment 0 in the upper half and every other segment in the lower half, with a
        /// 4-pixel margin. For example, a sprite 32 pixels high gives cellH 16, so segment 0's seed
        /// y lies between 4 and 16 and the rest between 16 and 28.
        /// </summary>
        public void BisectSprite(Emitter e, Vector2 topLeft, string key)
        {
            var textureData = Database.ColorData[key];
            var w = textureData.GetLength(0);
            var h = textureData.GetLength(1);
            var cellH = h / 2;

            var numberOfSegments = e.Presets.ParticleCount;
            // Clamped to the 20 entries of Segments.
            if (numberOfSegments > MaxSegments) numberOfSegments = MaxSegments;
            for (var i = 0; i < numberOfSegments; i++)
            {
                Segments[i].Id = i;
                Segments[i].Position = new Point((int)Utility.RandomBetween(4, w - 4), i == 0 ? Utility.RandomBetween(4, cellH) : Utility.RandomBetween(cellH, h - 4));
                // Starting Min at int.MaxValue and Max at int.MinValue lets the first pixel given
                // to the segment set its bounds.
                Segments[i].MinX = int.MaxValue;
                Segments[i].MaxX = int.MinValue;
                Segments[i].MinY = int.MaxValue;
                Segments[i].MaxY = int.MinValue;
            }

            CreateSegments(e, topLeft, numberOfSegments, textureData);

        }

        /// <summary>
        /// Seeds each segment anywhere in the sprite, which gives irregular pieces.
        /// </summary>
        public void RandomShardSprite(Emitter e, Vector2 topLeft, string key)
        {
            var numberOfSegments = e.Presets.ParticleCount;
            if (numberOfSegments > MaxSegments)
                numberOfSegments = MaxSegments;
            var textureData = Database.ColorData[key];
            var w = textureData.GetLength(0);
            var h = textureData.GetLength(1);

            for (var i = 0; i < numberOfSegments; i++)
            {
                Segments[i].Id = i;
                Segments[i].Position = new Point((int)Utility.RandomBetween(0, w - 1), (int)Utility.RandomBetween(0, h - 1));
                Segments[i].MinX = int.MaxValue;
                Segments[i].MaxX = int.MinValue;
                Segments[i].MinY = int.MaxValue;
                Segments[i].MaxY = int.MinValue;
            }

            CreateSegments(e, topLeft, numberOfSegments, textureData);
        }

        /// <summary>
        /// Gives every pixel to its nearest seed and records each segment's bounding box. It then
        /// copies each segment into a pooled shard texture and spawns it as a background particle.
        /// It returns at once when the shard pool is empty.
        /// </summary>
        private void CreateSegments(Emitter e, Vector2 topLeft, int numberOfSegments, Color[,] textureData) {
            if (Shards.Count == 0)
                return;
            var w = textureData.GetLength(0);
            var h = textureData.GetLength(1);

            //segment mapping 
            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {

                    var segmentId = int.MaxValue;
                    var distanceSquared = int.MaxValue;

                    // Squared distances avoid a square root, and the strict less-than gives ties
                    // to the lower index.
                    for (int i = 0; i < numberOfSegments; i++)
                    {
                        var dx = Segments[i].Position.X - x;
                        var dy = Segments[i].Position.Y - y;
                        var currentDitanceSq = dx * dx + dy * dy;
                        if (currentDitanceSq < distanceSquared)
                        {
                            segmentId = i;
                            distanceSquared = currentDitanceSq;
                        }
                    }
                    segmentMap[x, y] = segmentId;

                    // Grows the owning segment's bounding box so the shard pass only scans that
                    // box.
                    if (x < Segments[segmentId].MinX)
                        Segments[segmentId].MinX = x;
                    if (x > Segments[segmentId].MaxX)
                        Segments[segmentId].MaxX = x;
                    if (y < Segments[segmentId].MinY)
                        Segments[segmentId].MinY = y;
                    if (y > Segments[segmentId].MaxY)
                        Segments[segmentId].MaxY = y;
                }
            }

            //shardify segments
            for (int s = 0; s < numberOfSegments; s++)
            {
                var minx = Segments[s].MinX;
                var maxx = Segments[s].MaxX;
                var miny = Segments[s].MinY;
                var maxy = Segments[s].MaxY;
                // Boxes larger than MaxShardSize are cropped to their first 50 columns or rows:
                // minx 10 and maxx 70 become maxx 59, a width of 50.
                if (maxx - minx >= MaxShardSize)
                    maxx = minx + MaxShardSize - 1;
                if (maxy - miny >= MaxShardSize)
                    maxy = miny + MaxShardSize - 1;

                for (var x = minx; x <= maxx; x++)
                {
                    for (var y = miny; y <= maxy; y++)
                    {
                        var globalX = x - minx;
                        var globalY = y - miny;
                        // Row-major with a stride of MaxShardSize, so the piece sits at the top
                        // left of the buffer; entries outside cw by ch keep whatever an earlier
                        // shard left there.
                        var localIndex = globalX + (globalY * MaxShardSize);
                        if (segmentMap[x, y] == Segments[s].Id)
                        {
                            // Pixels inside the box that belong to another segment become
                            // transparent, so each shard keeps its own piece's shape.
                            _pixelData[localIndex] = textureData[x, y];
                        }
                        else _pixelData[localIndex] = new Color(0, 0, 0, 0);
                    }
                }

                var cw = maxx - minx + 1;
                var ch = maxy - miny + 1;

                // If no row is at least half opaque, the origin Y stays at ch, the bottom edge.
                var offsety = ch;

                //find bisect offset
                // Scans up from the bottom; the first row that is at least half opaque becomes the
                // origin's Y. For example, a box 10 pixels wide needs 5 opaque pixels in that row.
                for (var y = ch - 1; y > -1; y--)
                {
                    var count = 0;
                    for (var x = 0; x < cw; x++)
                    {
                        var index = x + (y * MaxShardSize);
                        if (_pixelData[index].A > 0)
                            count++;
                    }
                    if (count >= cw * .5f)
                    {
                        offsety = y;
                        break;
                    }
                }

                //convert to texture
                try
                {
                    // Dequeue throws once the pool runs out partway through this loop, and the
                    // catch then skips the remaining segments. The dequeued texture passes to the
                    // particle.
                    var shard = Shards.Dequeue();
                    shard.SetData(_pixelData);
                    var particle = ActiveParticlesBackground.GetItem();
                    // Places the shard where its box lay on the sprite, measured from the
                    // truncated top-left.
                    var offset = new Vector2((int)topLeft.X + minx, (int)topLeft.Y + miny-1);
                    // The source rectangle covers only the cw by ch region written in this pass.
                    // The origin is the horizontal centre, using integer division, at the row
                    // found above.
                    particle.Intialize(e, shard, new Rectangle(0, 0, cw, ch), offset, new Vector2(cw / 2, offsety));
                    particle.OnHit = _onhit;
                }
                catch {
                    //that's okay
                    //sometimes the emitters want more than we give them. 
                }
            }

        }

        /// <summary>
        /// Seed point and pixel bounding box of one segment; Id equals its index in Segments, which
        /// is the value segmentMap stores.
        /// </summary>
        public struct SegmentInfo
        {
            public int Id;
            public Point Position;
            public int MinX;
            public int MaxX;
            public int MinY;
            public int MaxY;
        }

        /// <summary>
        /// Assigned to each particle's OnHit. When horizontal speed exceeds 50 either way, it
        /// spawns the group named e at the hit point, aimed along the velocity. For example, (80,
        /// -10) spawns and (30, 200) does not, since vertical speed is ignored. An unknown name
        /// throws.
        /// </summary>
        private void Onhit(string e, Vector2 pos, Vector2 velocity)
        {
            hitcounter++;
            if (velocity.X > 50 || velocity.X < -50)
            {
                var normalized = velocity;
                normalized.Normalize();
                var group = ParticleGroups[e];
                IntializeParticleGroup(group, null, pos, normalized.ToRadians(), ColorParam.Empty);
            }
        }

        /// <summary>
        /// Draws background particles in list order; it neither begins nor ends the batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            for (var i = 0; i < ActiveParticlesBackground.Count; i++)
            {
                ActiveParticlesBackground[i].Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Draws the foreground list in its own pass, so the caller can put it on a separate layer.
        /// </summary>
        public void DrawForeground(SpriteBatch spriteBatch)
        {
            for (var i = 0; i < ActiveParticlesForeground.Count; i++)
            {
                ActiveParticlesForeground[i].Draw(spriteBatch);
            }
        }
    }





}
