using System.Collections.Generic;
using System.IO;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    // Particles draw on Utility's shared random, and the tile tables are static.
    [Collection("static state")]
    public class GraphicsTests
    {
        #region Tile layers

        /// <summary>
        /// A 3x2 tile layer as a room's .map.tiles.bin holds it, after its type name.
        /// </summary>
        private static byte[] TileLayerBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Size, then the highest x and y index.
                writer.Write(3);
                writer.Write(2);
                writer.Write(2);
                writer.Write(1);
                // Texture names: "" needs no texture loaded.
                writer.Write((short)1);
                writer.Write("");
                // Tiles, x outer: texture index (-1 empty), SrcX, SrcY, SpriteEffects, TileRotation.
                for (int x = 0; x <= 2; x++)
                {
                    for (int y = 0; y <= 1; y++)
                    {
                        if (x == 1 && y == 0)
                        {
                            writer.Write((short)-1);
                            continue;
                        }
                        writer.Write((short)0);
                        writer.Write((ushort)(x * 16));
                        writer.Write((ushort)(y * 16));
                        writer.Write((byte)(x == 2 ? SpriteEffects.FlipHorizontally : SpriteEffects.None));
                        writer.Write((byte)(y == 1 ? TileRotation.OneEighty : TileRotation.Zero));
                    }
                }
                // No animated tiles; TileSize 16 at offset (32, 48).
                writer.Write(0);
                writer.Write(16);
                writer.Write(32);
                writer.Write(48);
                // Base layer: name, visible, parallax flag and factor, colour, blending.
                writer.Write("BG Mid Dark");
                writer.Write(false);
                writer.Write(true);
                writer.Write(0.5f);
                writer.Write(1f);
                writer.Write(new Color(10, 20, 30, 255).PackedValue);
                writer.Write((int)BlendType.Multiply);
                writer.Flush();
                return stream.ToArray();
            }
        }

        [Fact]
        public void TileLayerLoadsTilesAndLayerData()
        {
            var bytes = TileLayerBytes();
            var layer = new TileLayer();
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                layer.Load(reader);
                Assert.Equal(bytes.Length, reader.BaseStream.Position);
            }

            Assert.Equal(new Point(3, 2), layer.Size);
            Assert.Equal(3, layer.Tiles.GetLength(0));
            Assert.Equal(2, layer.Tiles.GetLength(1));
            Assert.Equal(16, layer.TileSize);
            Assert.Equal(new Point(32, 48), layer.Offset);

            var tile = layer.Tiles[2, 1];
            Assert.Equal(32, tile.SrcX);
            Assert.Equal(16, tile.SrcY);
            Assert.Equal(SpriteEffects.FlipHorizontally, tile.SpriteEffect);
            Assert.Equal(TileRotation.OneEighty, tile.Rotation);
            Assert.Equal(Tile.Empty, layer.Tiles[1, 0]);

            Assert.Equal("BG Mid Dark", layer.Name);
            Assert.False(layer.IsVisible);
            Assert.True(layer.IsParallax);
            Assert.Equal(new Vector2(0.5f, 1f), layer.Parallax);
            Assert.Equal(new Color(10, 20, 30, 255), layer.Color);
            Assert.Equal(BlendType.Multiply, layer.Blending);
        }

        #endregion

        #region Particles

        private static void WriteRange(BinaryWriter writer, float min, float max)
        {
            writer.Write(min);
            writer.Write(max);
        }

        /// <summary>
        /// particles.json.bin with one group, "sparks": three white pixels released 0.1 s apart,
        /// each flying right at 20 px/s for 1 s, and a marker key frame at 0.15 s.
        /// </summary>
        private static string WriteParticleFile()
        {
            var path = Path.GetTempFileName();
            using (var writer = new BinaryWriter(File.Create(path + ".bin")))
            {
                writer.Write(1);
                writer.Write("sparks");
                // Loop, UIElement, IsForeground.
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);
                writer.Write(1);
                writer.Write("");
                writer.Write((int)ParticlePresets.ParticleTypes.Pixel);
                writer.Write((int)ParticlePresets.EmitterTypes.Point);
                writer.Write((int)ParticlePresets.DirectionTypes.Direction);
                writer.Write((int)ParticlePresets.ShardTypes.None);
                writer.Write((int)ParticlePresets.LoopTypes.None);
                writer.Write((int)ParticlePresets.SubSystemBehaviour.None);
                writer.Write("");
                writer.Write((int)ParticlePresets.ColorModes.Fixed);
                // Offset, Box, HasSubRect, SubRect.
                writer.Write(0f);
                writer.Write(0f);
                for (int i = 0; i < 4; i++)
                    writer.Write(0);
                writer.Write(false);
                for (int i = 0; i < 4; i++)
                    writer.Write(0);
                // Delay, ReleaseRate, count, life, direction, custom direction, spread, release
                // distance, velocity X and Y.
                writer.Write(0f);
                writer.Write(10f);
                WriteRange(writer, 3, 3);
                WriteRange(writer, 1f, 1f);
                WriteRange(writer, 0f, 0f);
                writer.Write(false);
                writer.Write(0f);
                WriteRange(writer, 1f, 1f);
                WriteRange(writer, 20f, 20f);
                WriteRange(writer, 20f, 20f);
                // Gravity, AirResistance, IsCollidable, Resitution.
                writer.Write(0f);
                writer.Write(0f);
                writer.Write(false);
                writer.Write(-0.3f);
                // Rotation, RotationSpeed, Scale, Opacity.
                WriteRange(writer, 0f, 0f);
                WriteRange(writer, 0f, 0f);
                WriteRange(writer, 1f, 1f);
                WriteRange(writer, 1f, 1f);
                writer.Write(Color.White.PackedValue);
                writer.Write(Color.White.PackedValue);
                writer.Write(0f);
                // Size, opacity and colour curves: no keys.
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                // One key frame: a time marker.
                writer.Write(1);
                writer.Write(0.15f);
                writer.Write((int)KeyFrameType.Refrence);
                writer.Write("");
            }
            return path;
        }

        [Fact]
        public void ParticleEmitterReleasesMovesAndExpires()
        {
            var path = WriteParticleFile();
            var engine = new ParticleEngine();
            try
            {
                engine.Load(path);
            }
            finally
            {
                File.Delete(path);
                File.Delete(path + ".bin");
            }
            // Shard textures need a graphics device; the emitter here breaks no sprite.
            engine.Shards = new Queue<Texture2D>();
            engine.Intialize();

            engine.IntializeParticleGroup("sparks", new Vector2(100, 50), 0f);
            Assert.Single(engine.ActiveKeyFrames);

            // One particle every 0.1 s: the emitter stays active until the third is out.
            Assert.True(engine.Update(0.1f, false));
            Assert.Equal(1, engine.ActiveParticlesBackground.Count);
            var first = engine.ActiveParticlesBackground[0];
            // Released 1 px from the spawn point, then moved 0.1 s at 20 px/s.
            Assert.Equal(103f, first.Position.X, 3);
            Assert.Equal(50f, first.Position.Y, 3);

            Assert.True(engine.Update(0.1f, false));
            Assert.Equal(2, engine.ActiveParticlesBackground.Count);
            Assert.Empty(engine.ActiveKeyFrames);
            Assert.False(engine.Update(0.1f, false));
            Assert.Equal(3, engine.ActiveParticlesBackground.Count);
            Assert.Equal(107f, first.Position.X, 3);

            // A frozen world holds the particles where they are.
            Assert.False(engine.Update(0.5f, true));
            Assert.Equal(107f, first.Position.X, 3);

            // The first lives 1 s and goes back to the pool; the last two follow.
            engine.Update(0.75f, false);
            Assert.Equal(2, engine.ActiveParticlesBackground.Count);
            engine.Update(0.25f, false);
            Assert.Equal(0, engine.ActiveParticlesBackground.Count);
        }

        #endregion
    }
}
