/*
 * Pools and runs the game's short-lived visual effects: single-pixel particles and sprite shards
 * live in fixed arrays, each tracked by a queue of free indices and a list of live ones, next to a
 * pool of animated sprite particles and a separate ParticleEngine. The Add methods take a free
 * slot, initialize it and leave it live. Update advances each live entry and returns any whose own
 * Update reports false to its free queue, and the Draw methods render whatever is still live.
 * Shard effects split a sprite's pixels into pieces by nearest seed, using the shared Segments
 * array and segmentMap as scratch space for one call at a time. Cleanup hands everything back to
 * the pools at once.
 */
namespace Chasm.Graphics
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using welsalor.common.Lists;
    using welsalor.common;
    using welsalor.common.Scripting.Attributes;
    #endregion

    [ScriptEntity(true)]
    public class ParticleManager
    {
        #region Private Fields

        /// <summary>
        /// Capacity of the pixel pool. Indices 0 to 999 all start in the free queue, so at most
        /// 1000 pixel particles are tracked as live at once.
        /// </summary>
        private const int MaxParticles = 1000;
        private PixelParticle[] particles;
        /// <summary>
        /// Indices of live pixel particles. An index moves here from particleIndicesAvailable when
        /// GetPixelParticle takes it, and goes back when its particle ends or Cleanup runs.
        /// </summary>
        private List<int> particleIndicesActive; 
        private Queue<int> particleIndicesAvailable;

        /// <summary>
        /// Shard capacity and buffer side. Each of the 100 shards gets a 50 by 50 buffer and
        /// texture in the constructor, and CreateSegments cuts any piece longer than 50 on a side
        /// down to fit.
        /// </summary>
        private const int MaxShards = 100;
        private const int MaxShardSize = 50;
        private SpriteShard[] shards;
        private List<int> shardIndicesActive;
        private Queue<int> shardIndicesAvailable;

        private const int MaxSegments = 20;
        /// <summary>
        /// Seeds and bounding boxes for the split in progress. Only the first numberOfSegments
        /// entries matter, and each BisectSprite or RandomShardSprite call overwrites them.
        /// </summary>
        private SegmentInfo[] Segments;
        /// <summary>
        /// For each sprite pixel (x, y), the index of the segment that claimed it in the latest
        /// CreateSegments run. Its 512 by 512 size is the largest sprite that can be split.
        /// </summary>
        int[,] segmentMap;

        List<Vector2> VectorList = new List<Vector2>();

        /// <summary>
        /// Animated particles are handed out by GetNextAvailable, and Update and Cleanup put them
        /// back.
        /// </summary>
        private PoolList<AnimatedParticle> _animatedPartiles;

        #endregion

        #region Public Fields
        public ParticleEngine Engine;
        #endregion

        #region Public Constructor
        /// <summary>
        /// Creates 100 textures through GlobalShare.GraphicsDevice, so the graphics device must
        /// already exist when this runs.
        /// </summary>
        public ParticleManager()
        {
            //alloc pixel particles
            this.particles = new PixelParticle[MaxParticles];
            this.particleIndicesActive = new List<int>(MaxParticles);
            this.particleIndicesAvailable = new Queue<int>(MaxParticles);

            for (int i = 0; i < MaxParticles; i++)
                this.particleIndicesAvailable.Enqueue(i);

            //setup sprite shards
            this.shards = new SpriteShard[MaxShards];
            this.shardIndicesActive = new List<int>(MaxShards);
            this.shardIndicesAvailable = new Queue<int>(MaxShards);

            for (int i = 0; i < MaxShards; i++)
            {
                // Buffer of 2500 colors, row-major with a stride of MaxShardSize. CreateSegments
                // fills only its top-left attachedWidth by attachedHeight block.
                this.shards[i].PixelData = new Color[MaxShardSize * MaxShardSize];
                this.shards[i].Texture = new Texture2D(GlobalShare.GraphicsDevice, MaxShardSize, MaxShardSize);
                this.shardIndicesAvailable.Enqueue(i);
            }

            this.segmentMap = new int[512, 512];
            this.Segments = new SegmentInfo[MaxSegments];

            _animatedPartiles = new PoolList<AnimatedParticle>();
            _animatedPartiles.LazyLoad = true;

            // Fills the pool up to its Max with fresh instances before any effect runs.
            for (int i = 0; i < _animatedPartiles.Max; i++)
                _animatedPartiles.AddToPool(new AnimatedParticle());

            // This engine is replaced when Intialize runs, which builds a new one and calls Load
            // and Intialize on it.
            this.Engine = new ParticleEngine();
        }

        public void Intialize()
        {
            this.Engine = new ParticleEngine();
            this.Engine.Load(null);
            this.Engine.Intialize();
        }
        #endregion

        #region Public Methods

        [ScriptMethod]
        public void AddBloodEffect(Rectangle bounds, int count)
        {
            // Script-callable overload that uses the palette's two blood colors and a settle time
            // of 1.
            AddBloodEffect(bounds, count, ColorPalette.Blood_1, ColorPalette.Blood_2, 1.0f);
        }

        public void AddBloodEffect(Rectangle bounds, int count, Color color1, Color color2, float settleTime = 1f)
        {
            for (int i = 0; i < count; i++)
            {
                // Each effect loop stops as soon as the pixel pool is empty, so a large count on a
                // busy screen spawns only what is left.
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                // A random point inside bounds; one point is drawn per iteration.
                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                var p1 = new Vector2(x, y);

                // Points for which PointCheckSimple reports true are skipped without using a
                // particle, so fewer than count particles may appear.
                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    int next = GetPixelParticle();
                    // Each particle picks color1 or color2 at random.
                    particles[next].Initialize(p1, 0f, 0f, Utility.RandomBetween(0, 2) == 0 ? color1 : color2);
                    particles[next].SettleTime = settleTime;
                }
            }
        }

        public void AddBloodEffect(Point position, Direction splatterDirection, int count, Color color1, Color color2, Body body = null)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                // Particles start within 3 pixels of position on each axis.
                int range = 3;

                int x = Utility.RandomBetween(position.X - range, position.X + range);
                int y = Utility.RandomBetween(position.Y - range, position.Y + range);

                var p1 = new Vector2(x, y);

                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    // The horizontal speed's sign follows splatterDirection: Left gives -0.5 to
                    // -1.8, and any other direction gives 0.5 to 1.8. The vertical speed is always
                    // negative, from -1.1 to -2.2.
                    var vel = new Vector2(splatterDirection == Direction.Left ? Utility.RandomBetween(-0.5f, -1.8f) : Utility.RandomBetween(0.5f, 1.8f), Utility.RandomBetween(-1.1f, -2.2f));

                    int next = GetPixelParticle();

                    // GameSettings.Gravity and the optional body go to the particle. Body is null
                    // when the caller leaves it out.
                    particles[next].Initialize(p1, 0f, 0.23f, vel, (Utility.RandomBetween(0, 2) == 0 ? color1 : color2), GameSettings.Gravity, 0f, body);
                }
            }
        }

        public void AddEffect(Point position, float minVel, float maxVel, int count, Color color1, Color color2, float minY = -2.2f, float maxY = -0.6f)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                int range = 3;
                int x = Utility.RandomBetween(position.X - range, position.X + range);

                int y = Utility.RandomBetween(position.Y - range, position.Y + range);
                var p1 = new Vector2(x, y);

                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    // Horizontal speed comes from minVel to maxVel, and vertical speed from minY
                    // to maxY, which default to -2.2 and -0.6.
                    var vel = new Vector2(Utility.RandomBetween(minVel, maxVel), Utility.RandomBetween(minY, maxY));
                    int next = GetPixelParticle();
                    particles[next].Initialize(p1, 0f, 0f, vel, (Utility.RandomBetween(0, 2) == 0 ? color1 : color2));
                }
            }
        }

        public void AddSparkleEffect(Point position, int radius, Color color1, Color color2)
        {
            // Spawns at most one particle per call. If the pool is empty or the point is blocked,
            // nothing appears.
            if (this.particleIndicesAvailable.Count == 0)
                return;

            int x = Utility.RandomBetween(position.X - radius, position.X + radius);
            // The vertical range lies above position, from radius + 2 above it to 3 above it. For
            // example, radius 5 at Y 100 gives 93 to 97.
            int y = Utility.RandomBetween(position.Y - (radius + 2), position.Y - 3);

            var p1 = new Vector2(x, y);

            if (GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                return;

            var vel = new Vector2(0, Utility.RandomBetween(-0.5f, -0.3f));
            int next = GetPixelParticle();
            particles[next].Initialize(p1, 0f, 0f, vel, (Utility.RandomBetween(0, 2) == 0 ? color1 : color2));
            // Gravity is turned off after Initialize, so the particle keeps its slow vertical
            // drift for a lifetime of 0.4 to 1.2.
            particles[next].Gravity = 0f;
            particles[next].HasLifetime = true;
            particles[next].LifetimeMax = Utility.RandomBetween(0.4f, 1.2f);
            particles[next].LifetimeAlphaTrasnsition = true;
        }

        public void AddAnimatedParticle(string animationKey, Vector2 position, int count, RandMinMax xRange, RandMinMax yRange, List<AnimatedParticle> particles = null, float gravity = 0f, float airResistance = 0f)
        {
            // startPos and height hold the velocity for the next particle. They step across xRange
            // and move through yRange as particles spawn.
            var startPos = xRange.Min;
            var height = yRange.Min;

            // Spreads the horizontal speeds evenly. With the default range -2.6 to 2.6 and count
            // 4, increment is 1.3, giving -2.6, -1.3, 0 and 1.3.
            var increment = (xRange.Max - xRange.Min) / count;
            var yInc = (yRange.Min - yRange.Max) / count;

            for (int i = 0; i < count; i++)
            {
                // The gate checks the pixel-particle pool, not the animated pool that supplies
                // these particles.
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var x = Utility.RandomBetween((int)position.X - 5, (int)position.X + 5);
                var p1 = new Vector2(x, position.Y);

                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    var part = _animatedPartiles.GetNextAvailable();

                    part.Initialize(Database.GetAnimationPooled(animationKey, false),
                                      p1, 0f, 0f, new Vector2(startPos, height), Color.White, true, gravity, 0f, 0f);

                    part.DisposeAnimation = true;
                    part.AirResitance = airResistance;

                    if (particles != null)
                        particles.Add(part);

                    // The steps advance only when a particle actually spawned, so blocked points
                    // do not consume a slot in the spread.
                    startPos += increment;

                    // Height moves by yInc for the first half and back for the second. With the
                    // default y range and count 4, yInc is -0.5, so heights go -4.6, -5.1, -5.6,
                    // -5.1.
                    if (i < count / 2)
                        height += yInc;
                    else
                        height -= yInc;
                }
            }
        }

        public void AddAnimatedParticleSplash(string animationKey, Vector2 position, int count, List<AnimatedParticle> particles = null, float sincrement = 0.2f, float waitincrement = 0.08f, float verticalSpeed = -3.6f,
            float settleTime = 6f, float gravity = 0f)
        {
            // The caller's list is emptied, and its old particles are marked dead, so afterwards
            // it holds only this burst.
            if (particles != null)
            {
                foreach (var part in particles)
                    part.IsAlive = false;
                particles.Clear();
            }
            float sinxSpeed = sincrement;
            float waitCounter = 0.0f;

            bool up = false;

            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var part = _animatedPartiles.GetNextAvailable();

                int toIncIdx = i;

                // Rounds odd indices down so particles are made in pairs that share a speed. With
                // sincrement 0.2, pairs 0-1, 2-3 and 4-5 get about 0.2, 0.6 and 1.0, plus jitter
                // of up to 0.07.
                if (toIncIdx % 2 != 0)
                    toIncIdx--;

                sinxSpeed = (float)sincrement + ((float)toIncIdx * (float)sincrement) + Utility.RandomBetween(-0.07f, 0.07f);

                // The sign alternates, so the two members of each pair head in opposite horizontal
                // directions, the first one negative.
                var vel = new Vector2(up ? sinxSpeed : -sinxSpeed, verticalSpeed);
                up = !up;

                part.Initialize(Database.GetAnimationPooled(animationKey, false),
                    position, 0f, 0f, vel, Color.White, true, gravity, waitCounter, settleTime);

                part.DisposeAnimation = true;

                if (particles != null)
                    particles.Add(part);

                // Each particle starts later than the one before by waitincrement, give or take
                // 0.05, so the splash fans out over time.
                waitCounter += Utility.RandomBetween(waitincrement - 0.05f, waitincrement + 0.05f);
            }
        }

        public void AddAnimatedParticle(string animationKey, Vector2 position, int count, List<AnimatedParticle> particles = null, float gravity = 0f)
        {
            // Default spread is -2.6 to 2.6 horizontally and -4.6 to -2.6 vertically, with no air
            // resistance.
            AddAnimatedParticle(animationKey, position, count, new RandMinMax(-2.6f, 2.6f), new RandMinMax(-4.6f, -2.6f), particles, gravity, 0f);
        }

        public AnimatedParticle AddAnimatedParticle(string animationKey, Vector2 position, Vector2 velocity, float gravity, float lifetime = 0f)
        {
            var part = _animatedPartiles.GetNextAvailable();

            // Gravity only decides the boolean flag passed here. Lifetime is forwarded, and 0 is
            // its default.
            part.Initialize(Database.GetAnimationPooled(animationKey, false),
                              position, 0f, lifetime, velocity, Color.White, gravity != 0f ? true : false, 0f, 0f, 0f);

            part.DisposeAnimation = true;

            return part;
        }

        public AnimatedParticle AddAnimatedParticle(string animationKey, Vector2 position, Vector2 velocity)
        {
            // Uses GameSettings.Gravity, so the particle's gravity flag is set whenever that
            // setting is nonzero.
            return this.AddAnimatedParticle(animationKey, position, velocity, GameSettings.Gravity);
        }

        public void AddSplashEffect(Vector2 position, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var x = Utility.RandomBetween((int)position.X - 5, (int)position.X + 5);
                var p1 = new Vector2(x, position.Y);

                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    int next = GetPixelParticle();
                    // Water-colored particles at 70% strength, thrown upward at -2.6 with a small
                    // random sideways speed.
                    particles[next].Initialize(p1, 0f, 0.55f, new Vector2(Utility.RandomBetween(-0.6f, 0.6f), -2.6f), new Color(45, 111, 130) * 0.7f);
                }
            }
        }

        public void AddSprayEffect(Vector2 position, bool left, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var x = Utility.RandomBetween((int)position.X - 2, (int)position.X + 2);
                var p1 = new Vector2(x, position.Y);

                if (!GlobalShare.World.PointCheckSimple(p1, false, false, false, TileType.Normal))
                {
                    int next = GetPixelParticle();
                    // The horizontal speed is negative when left is true and positive otherwise,
                    // from 0.6 to 1.6 in either direction.
                    particles[next].Initialize(p1, 0f, 0.75f, new Vector2((!left ? Utility.RandomBetween(0.6f, 1.6f) : Utility.RandomBetween(-1.6f, -0.6f)), Utility.RandomBetween(-1f, -2f)), new Color(65, 101, 190) * 0.7f);
                }
            }
        }

        public void AddDirtEffect(Vector2 p1)
        {
            // The blue part of the first color is MaxShards, which is 100.
            AddDirtEffect(p1, new Color(110, 90, MaxShards), new Color(133, 120, 130));
        }

        public void AddDirtEffect(Vector2 p1, Color c1, Color c2)
        {
            // Always tries 8 particles, whatever the size of the hit.
            for (int i = 0; i < 8; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                int x = (int)Utility.RandomBetween(p1.X - 2, p1.X + 2);
                // Particles start from 5 pixels above p1 down to p1.Y, within 2 pixels of it
                // horizontally.
                int y = (int)Utility.RandomBetween(p1.Y - 5, p1.Y);

                var p2 = new Vector2(x, y);

                if (!GlobalShare.World.PointCheckSimple(p2, false, false, false, TileType.Normal))
                {
                    int next = GetPixelParticle();
                    // Downward velocity of 2.2 with a gravity argument of 0, a random float from 0
                    // to 0.6 and no body.
                    particles[next].Initialize(p2, 0f, Utility.RandomBetween(0.3f, 1.0f), new Vector2(0, 2.2f), (Utility.RandomBetween(0, 2) == 0 ? c1 : c2), 0.0f, Utility.RandomBetween(0f, 0.6f), null);
                }
            }
        }

        [ScriptMethod]
        public void AddToastyEffect(Rectangle bounds, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                // No world check here, so every iteration spawns a particle while the pool lasts.
                var next = GetPixelParticle();

                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                particles[next].Initialize(new Vector2(x, y), 0f, 0f, new Color(10, 10, 10));
            }
        }

        public void AddSlimeHit(Rectangle bounds, bool death)
        {
            // A death gives 150 particles, and a plain hit gives 25.
            var count = death ? 150 : 25;
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var next = GetPixelParticle();

                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                particles[next].Initialize(new Vector2(x, y), 0f, 0f, new Color(132, 208, 244) * 0.8f);
            }
        }

        public void AddAnimatedDustEffect(Vector2 position)
        {
            bool toggle = false;
            for (int i = 0; i < 5; i++)
            {
                toggle = !toggle;

                // Goes through GlobalShare.World.ParticleManager, not this instance directly.
                // Particles alternate left and right with a gravity of 0.
                var part = GlobalShare.World.ParticleManager.AddAnimatedParticle("fx_dust_player", position, new Vector2((toggle ? Utility.RandomBetween(-0.6f, -0.3f) : Utility.RandomBetween(0.3f, 0.6f)), Utility.RandomBetween(-0.15f, -0.3f)), 0f, 0f);

                part.UseCollisions = false;
                // Playback speed varies per puff, and each puff is removed when its animation
                // finishes.
                part.Animation.PlaybackSpeed = Utility.RandomBetween(0.6f, 1.2f);
                part.RemoveOnAnimationFinish = true;
            }
        }

        public void AddHitColor(Rectangle bounds, Color color, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var next = GetPixelParticle();

                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                // This overload fades the color to 80% and passes no velocity. The overload below
                // keeps the full color and takes a velocity.
                particles[next].Initialize(new Vector2(x, y), 0f, 0f, color * 0.8f);
            }
        }

        public void AddHitColor(Rectangle bounds, Color color, int count, Vector2 vel)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var next = GetPixelParticle();

                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                particles[next].Initialize(new Vector2(x, y), 0f, 0f, vel, color);
            }
        }

        /// <summary>
        /// Unlike the effect loops, this does not check the pool first. delay goes into WaitTime,
        /// and DrawParticles hides the pixel while it is positive.
        /// </summary>
        public void AddPixel(Vector2 pos, Color c, Vector2 vel, float delay, float lifeTime = 0f, bool ignoreCollisions = false)
        {
            int next = GetPixelParticle();
            particles[next].Initialize(pos, 0f, lifeTime, vel, c);
            particles[next].WaitTime = delay;
            particles[next].IgnoreCollisions = ignoreCollisions;
        }

        public void AddPinkParticles(Vector2 position, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var next = GetPixelParticle();

                var x = (int)Utility.RandomBetween(position.X - 2, position.X + 2);
                var y = (int)Utility.RandomBetween(position.Y - 2, position.Y + 2);

                var p1 = new Vector2(x, y);

                particles[next].Initialize(p1, 0f, 1.5f, Color.Pink * 0.8f);
                // Half of the normal gravity, collisions ignored, and a lifetime of 1.5 with the
                // alpha transition turned on.
                particles[next].Gravity = GameSettings.Gravity / 2;
                particles[next].LifetimeAlphaTrasnsition = true;
                particles[next].IgnoreCollisions = true;
            }
        }

        public void AddMagicParticle(Vector2 position, bool isLarge)
        {
            // One mana orb, or three for a large one. Each orb carries PickupType.Mana and a Value
            // of 1.
            int count = isLarge ? 3 : 1;

            for (int i = 0; i < count; i++)
            {
                var part = _animatedPartiles.GetNextAvailable();

                var x = (int)Utility.RandomBetween(position.X - 8, position.X + 8);
                var y = (int)Utility.RandomBetween(position.Y - 8, position.Y + 8);

                part.Initialize(Database.GetAnimationPooled("fx_manaorb", false), new Vector2(x, y), 0f, 0f, Vector2.Zero, Color.White, true, 0f, 0f, 2f);

                part.DisposeAnimation = true;
                part.PickupType = PickupType.Mana;
                part.Value = 1;

                // The velocity is overwritten right after Initialize, which was given
                // Vector2.Zero, so each orb moves off at a random speed of up to 2 on each axis.
                part.Velocity.X = Utility.RandomBetween(-2f, 2f);
                part.Velocity.Y = Utility.RandomBetween(-2f, 2f);
            }
        }

        public void AddDeathEffect(Rectangle bounds, ref Color[,] colors, int count, float restitution, float lifetime)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.particleIndicesAvailable.Count == 0)
                    return;

                var next = GetPixelParticle();

                int x = Utility.RandomBetween(bounds.X, bounds.Right);
                int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

                // Each particle takes a random color from the sprite's color grid, not from the
                // pixel at its own position.
                var c = colors[Utility.RandomBetween(0, colors.GetLength(0)), Utility.RandomBetween(0, colors.GetLength(1))];

                particles[next].Initialize(new Vector2(x, y), restitution, lifetime, c);
            }
        }
        #endregion

        #region World Space Effects
        public void DestroyPortalBlockage(Vector2 position, ref Color[,] data)
        {
            // 50 brownish particles, MaxShardSize used as the count, in a 15 by 34 area at
            // position.
            AddBloodEffect(new Rectangle((int)position.X, (int)position.Y, 15, 34), MaxShardSize, new Color(92, 64, 64), new Color(81, 54, 58));

            // Asks for 25 pieces, which RandomShardSprite clamps to 20.
            RandomShardSprite(position, 25, data, new Color(255, 255, 255), MassType.Floating, false);
        }

        /// <summary>
        /// Id equals the entry's array index. The Min values start at int.MaxValue and the Max
        /// values at int.MinValue, so the first pixel a segment wins sets its box.
        /// </summary>
        private struct SegmentInfo
        {
            public int Id;
            public Point Position;
            public int MinX;
            public int MaxX;
            public int MinY;
            public int MaxY;
        }

        public void BisectSprite(Vector2 topLeft, Color[,] texture_data, Color colorModifier, MassType mass)
        {
            int width = texture_data.GetLength(0);
            int height = texture_data.GetLength(1);

            int halfWay = height / 2;

            for (int i = 0; i < 2; i++)
            {
                this.Segments[i].Id = i;
                // One seed in the upper half and one in the lower half, kept 4 pixels from the
                // sides, so the sprite splits roughly top from bottom.
                this.Segments[i].Position = new Point(Utility.RandomBetween(4, width - 4), i == 0 ? Utility.RandomBetween(4, halfWay) : Utility.RandomBetween(halfWay, height - 4));
                this.Segments[i].MinX = int.MaxValue;
                this.Segments[i].MaxX = int.MinValue;
                this.Segments[i].MinY = int.MaxValue;
                this.Segments[i].MaxY = int.MinValue;
            }

            // Always passes fromPlayer as true, so both halves fly away from the local player.
            this.CreateSegments(topLeft, 2, ref texture_data, colorModifier, mass, true);
        }

        public void RandomShardSprite(Vector2 topLeft, int numberOfSegments, Color[,] texture_data, Color colorModifier, MassType mass, bool fromPlayer = false)
        {
            // Requests above 20 are clamped, because Segments has only MaxSegments entries.
            if (numberOfSegments > MaxSegments)
                numberOfSegments = MaxSegments;

            int width = texture_data.GetLength(0);
            int height = texture_data.GetLength(1);

            for (int i = 0; i < numberOfSegments; i++)
            {
                this.Segments[i].Id = i;
                // Seeds may land anywhere in the sprite, including on the same pixel. When two
                // seeds are equally close, the lower index wins.
                this.Segments[i].Position = new Point(Utility.RandomBetween(0, width - 1), Utility.RandomBetween(0, height - 1));
                this.Segments[i].MinX = int.MaxValue;
                this.Segments[i].MaxX = int.MinValue;
                this.Segments[i].MinY = int.MaxValue;
                this.Segments[i].MaxY = int.MinValue;
            }

            this.CreateSegments(topLeft, numberOfSegments, ref texture_data, colorModifier, mass, fromPlayer);
        }

        /// <summary>
        /// Splits the sprite into pieces by nearest seed: each pixel joins the segment whose seed
        /// is closest by squared distance, and each segment records the bounding box of the pixels
        /// it won. The sprite must fit the 512 by 512 segment map; a segment's box is cut to one
        /// MaxShardSize square shard buffer.
        /// </summary>
        private void CreateSegments(Vector2 topLeft, int numberOfSegments, ref Color[,] texture_data, Color colorModifier, MassType massType, bool fromPlayer)
        {
            int width = texture_data.GetLength(0);
            int height = texture_data.GetLength(1);

            // Tests every pixel against every seed, so the cost is width times height times
            // numberOfSegments. Fully transparent pixels are assigned like any other.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    int minIndex = int.MaxValue;
                    int minDist = int.MaxValue;

                    for (int k = 0; k < numberOfSegments; k++)
                    {
                        var diffX = this.Segments[k].Position.X - i;
                        var diffY = this.Segments[k].Position.Y - j;

                        var checkDist = diffX * diffX + diffY * diffY;
                        // Strict less-than means an equal distance keeps the earlier segment.
                        if (checkDist < minDist)
                        {
                            minIndex = k;
                            minDist = checkDist;
                        }
                    }

                    // Any sprite wider or taller than 512 goes past the bounds of segmentMap.
                    this.segmentMap[i, j] = minIndex;
                    if (i < this.Segments[minIndex].MinX)
                        this.Segments[minIndex].MinX = i;
                    if (i > this.Segments[minIndex].MaxX)
                        this.Segments[minIndex].MaxX = i;
                    if (j < this.Segments[minIndex].MinY)
                        this.Segments[minIndex].MinY = j;
                    if (j > this.Segments[minIndex].MaxY)
                        this.Segments[minIndex].MaxY = j;
                }
            }

            for (int i = 0; i < numberOfSegments; i++)
            {
                // One shard per segment. When the free queue is empty, GetShard returns 0, and
                // that shard's buffer is written over.
                int nextShardIndex = this.GetShard();
                // Clamps each side to 50 pixels. A box from MinX 10 to MaxX 70 becomes 10 to 59,
                // and pixels past that are dropped.
                if (this.Segments[i].MaxX - this.Segments[i].MinX >= MaxShardSize)
                    this.Segments[i].MaxX = this.Segments[i].MinX + MaxShardSize - 1;
                if (this.Segments[i].MaxY - this.Segments[i].MinY >= MaxShardSize)
                    this.Segments[i].MaxY = this.Segments[i].MinY + MaxShardSize - 1;
                
                for (int x = this.Segments[i].MinX; x <= this.Segments[i].MaxX; x++)
                {
                    for (int y = this.Segments[i].MinY; y <= this.Segments[i].MaxY; y++)
                    {
                        int subWidth = x - this.Segments[i].MinX;
                        int subHeight = y - this.Segments[i].MinY;

                        // Position in the row-major shard buffer. The pixel at box offset (3, 2)
                        // lands at 3 + 2 * 50 = 103.
                        int shardIndex = subWidth + subHeight * MaxShardSize;

                        // Pixels inside the box that belong to other segments become fully
                        // transparent, so each shard shows only its own piece.
                        if (this.segmentMap[x, y] == this.Segments[i].Id)
                            this.shards[nextShardIndex].PixelData[shardIndex] = texture_data[x, y];
                        else
                            this.shards[nextShardIndex].PixelData[shardIndex] = new Color(0, 0, 0, 0);
                    }
                }

                var attachedWidth = this.Segments[i].MaxX - this.Segments[i].MinX + 1;
                var attachedHeight = this.Segments[i].MaxY - this.Segments[i].MinY + 1;

                var newHeight = attachedHeight;

                // Scans rows from the bottom of the box upward; here x counts rows and y counts
                // columns.
                for (int x = attachedHeight - 1; x > -1; x--)
                {
                    int rowSum = 0;

                    for (int y = 0; y < attachedWidth; y++)
                    {
                        int shardIndex = y + x * MaxShardSize;

                        if (this.shards[nextShardIndex].PixelData[shardIndex].A > 0)
                            rowSum ++;
                    }

                    // The first row, from the bottom, that is at least half opaque sets newHeight.
                    // For a width of 30 that takes 15 opaque pixels. If no row qualifies,
                    // newHeight stays attachedHeight.
                    if (rowSum >= attachedWidth * 0.5f)
                    {
                        newHeight = x;
                        break;
                    }
                }

                // Uploads the whole 2500-color buffer. Areas outside the current box keep whatever
                // a previous use left there.
                this.shards[nextShardIndex].Texture.SetData(this.shards[nextShardIndex].PixelData);

                Vector2 velocity = Vector2.Zero;

                // With fromPlayer, the horizontal speed points away from the local player:
                // positive when the player is left of topLeft. Otherwise it is random in both
                // directions.
                if (fromPlayer)
                { velocity = new Vector2(Utility.RandomBetween(0.4f, 2.4f) * (GlobalShare.LocalPlayer.Position.X < topLeft.X ? 1 : -1), Utility.RandomBetween(-2.5f, -0.2f)); }
                else
                { velocity = new Vector2(Utility.RandomBetween(-2.4f, 2.4f), Utility.RandomBetween(-1.5f, -0.2f)); }

                // The piece starts at its box's place in the world, one pixel higher, with
                // whole-pixel coordinates.
                this.shards[nextShardIndex].Initialize(new Vector2((int)topLeft.X + this.Segments[i].MinX, (float)(int)topLeft.Y + this.Segments[i].MinY - 1), velocity, attachedWidth, attachedHeight, -0.4f, newHeight, colorModifier, massType);
            }
        }

        private int GetShard()
        {
            // Returns 0 when nothing is free, without dequeuing and without adding it to the
            // active list.
            if (this.shardIndicesAvailable.Count == 0)
                return 0;

            int shardIndex = this.shardIndicesAvailable.Dequeue();
            this.shardIndicesActive.Add(shardIndex);

            return shardIndex;
        }

        private int GetPixelParticle()
        {
            // Same fallback as GetShard: index 0 is returned untracked when the queue is empty.
            if (this.particleIndicesAvailable.Count == 0)
                return 0;

            int shardIndex = this.particleIndicesAvailable.Dequeue();
            this.particleIndicesActive.Add(shardIndex);

            return shardIndex;
        }
        #endregion

        #region weather
        [ScriptMethod]
        public void AddSweatParticle(Rectangle bounds)
        {
            int x = Utility.RandomBetween(bounds.X, bounds.Right);
            int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

            int next1 = GetPixelParticle();
            var vel = new Vector2(-1.2f, -1f);
            // One particle at the left edge moving left and one at the right edge moving right,
            // both at the same random height.
            particles[next1].Initialize(new Vector2(bounds.X, y), -0.4f, 0.2f, vel, Color.White);

            int next2 = GetPixelParticle();
            var vel2 = new Vector2(1.2f, -1f);
            particles[next2].Initialize(new Vector2(bounds.Right, y), -0.4f, 0.2f, vel2, Color.White);
        }

        [ScriptMethod]
        public void AddSparkParticle(Rectangle bounds)
        {
            Color c1 = new Color(255, 176, 125);
            Color c2 = new Color(235, 117, 88);

            int x = Utility.RandomBetween(bounds.X, bounds.Right);
            int y = Utility.RandomBetween(bounds.Y, bounds.Bottom);

            int next1 = GetPixelParticle();
            var vel = new Vector2(-1f, -1.3f);
            // Spark colors are picked separately for the two mirrored particles.
            particles[next1].Initialize(new Vector2(bounds.X, y), -0.4f, 0.4f, vel, (Utility.RandomBetween(0, 2) == 0 ? c1 : c2));

            int next2 = GetPixelParticle();
            var vel2 = new Vector2(1f, -1.3f);
            particles[next2].Initialize(new Vector2(bounds.Right, y), -0.4f, 0.4f, vel2, (Utility.RandomBetween(0, 2) == 0 ? c1 : c2));
        }

        public void Cleanup()
        {
            // Hands every live pixel index back to the free queue at once, so stopped particles
            // are not individually reset.
            for (int i = particleIndicesActive.Count - 1; i > -1; i--)
                particleIndicesAvailable.Enqueue(particleIndicesActive[i]);
            particleIndicesActive.Clear();

            // Animated particles are disposed with true before the pool is reset. Update, by
            // contrast, disposes finished ones with false.
            for (int i = 0; i < _animatedPartiles.Actives.Count; i++)
            {
                var part = _animatedPartiles.Actives[i];
                part.Dispose(true);
            }
            _animatedPartiles.Reset();

            // Walks backwards so that RemoveAt(i) leaves the indices still to visit where they
            // are.
            for (int i = shardIndicesActive.Count - 1; i > -1; i--)
            {
                shardIndicesAvailable.Enqueue(shardIndicesActive[i]);
                shardIndicesActive.RemoveAt(i);
            }

            this.Engine.Reset();
        }

        #endregion

        public void Update(float elapsedTime, bool freeze)
        {
            // Freeze halts the three local pools, but the engine is still updated and given the
            // same flag.
            if (!freeze)
            {
                for (int i = 0; i < particleIndicesActive.Count; i++)
                {
                    if (!particles[particleIndicesActive[i]].Update(elapsedTime))
                    {
                        particleIndicesAvailable.Enqueue(particleIndicesActive[i]);

                        // Removal swaps the last live index into slot i and drops the last, so the
                        // list's order is not kept.
                        if (particleIndicesActive.Count > 1)
                            particleIndicesActive[i] = particleIndicesActive[particleIndicesActive.Count - 1];

                        particleIndicesActive.RemoveAt(particleIndicesActive.Count - 1);
                    }
                }
                for (int i = 0; i < shardIndicesActive.Count; i++)
                {
                    if (!shards[shardIndicesActive[i]].Update(elapsedTime))
                    {
                        shardIndicesAvailable.Enqueue(shardIndicesActive[i]);

                        if (shardIndicesActive.Count > 1)
                            shardIndicesActive[i] = shardIndicesActive[shardIndicesActive.Count - 1];

                        shardIndicesActive.RemoveAt(shardIndicesActive.Count - 1);
                    }
                }

                // Runs backwards because finished particles are removed from Actives during the
                // loop.
                for (int i = this._animatedPartiles.Actives.Count - 1; i >= 0; i--)
                {
                    var part = this._animatedPartiles.Actives[i];
                    if (!part.Update(elapsedTime))
                    {
                        // A finished particle leaves Actives, returns to the pool, and is then
                        // disposed with false.
                        this._animatedPartiles.Actives.Remove(part);
                        this._animatedPartiles.AddToPool(part);
                        part.Dispose(false);
                    }
                }
            }

            this.Engine.Update(elapsedTime, freeze);
        }

        public void DrawShards(SpriteBatch sb)
        {
            int max = shardIndicesActive.Count;
            for (int i = 0; i < max; i++)
                shards[shardIndicesActive[i]].Draw(sb);
        }

        public void DrawParticles(SpriteBatch sb)
        {
            for (int i = 0; i < particleIndicesActive.Count; i++)
            {
                var p = particles[particleIndicesActive[i]];

                // Particles still waiting are hidden unless ShowWaiting is set.
                if (p.WaitTime > 0.0f && !p.ShowWaiting)
                    continue;

                Color c = p.Color;
                if(p.TweenColor)
                    c = Color.Lerp(c, p.Color2, p.ElapsedTime / p.TweenColorTime);

                // Drawn as the white pixel texture at a whole-pixel position, scaled by Size and
                // faded by Alpha.
                sb.Draw(GlobalShare.WhitePixel, new Vector2((int)p.Position.X, (int)p.Position.Y), null, c * p.Alpha, 0.0f, Vector2.Zero, p.Size, SpriteEffects.None, 0.0f);
            }

            for (int i = 0; i < this._animatedPartiles.Actives.Count; i++)
            {
                var p = this._animatedPartiles.Actives[i];

                // Animated particles are never drawn while WaitTime is positive.
                if (p.WaitTime > 0.0f)
                    continue;

                p.Draw(sb);
            }
            

            // The engine draws after the local particles in the same batch. Its foreground layer
            // is drawn separately by DrawForegroundParticles.
            this.Engine.Draw(sb);
        }

        public void DrawForegroundParticles(SpriteBatch sb)
        {
            this.Engine.DrawForeground(sb);
        }

        public void DisintegrateEffect(PixelEffectList pixelInfo, Vector2 position, bool flip, bool darken)
        {
            // The flipped offset is used when the sprite is mirrored, and the world position is
            // added to it.
            Vector2 offset = flip ? pixelInfo.FlipOffset : pixelInfo.Offset;
            offset += position;

            for (int i = 0; i < pixelInfo.Count; i++)
            {
                PixelEffectInfo info = pixelInfo[i];

                int next = GetPixelParticle();
                Vector2 pos = new Vector2();

                var x = info.X;
                var y = info.Y;

                // Mirrors x across the sprite's width, so with Width 32 a pixel at x 5 lands at 27
                // plus the offset.
                if (flip) pos = new Vector2(pixelInfo.Width - x + offset.X, y + offset.Y);
                else pos = new Vector2(x + offset.X, y + offset.Y);

                float roll = 0.0f;
                particles[next].Initialize(pos, 0f, 0f, new Vector2(roll, 3f), info.Color);
                // Lower pixels start later. At y 16, the delay is 0.02 to 0.04 times 10, or 0.2 to
                // 0.4 seconds.
                particles[next].WaitTime = Utility.RandomBetween(0.02f, 0.04f) * ((float)y / 1.6f);
                particles[next].ShowWaiting = true;
                // Color tweening is off, so Color2 and TweenColorTime have no effect on drawing
                // unless TweenColor is turned on later.
                particles[next].TweenColor = false;
                particles[next].Color2 = Color.LightGray;
                // With Height 48 and y 16, this gives 32 / 3 / 30 ≈ 0.36, plus the wait time and
                // 0.1.
                particles[next].TweenColorTime = ((pixelInfo.Height - y) / 3f) / 30 + particles[next].WaitTime + 0.1f;
            }
        }
    }
}
