/*
 * Holds a grid of tiles plus a set of animated tiles, loads them from a binary stream, advances
 * the animations and draws only the tiles that fall inside the camera viewport, shifted by the
 * layer Offset and parallax. Load fills static tables that map the stream's texture indices into
 * Tile.TEXTURES before each tile reads itself, and because those tables are cleared on each Load,
 * one layer's load has to finish before the next begins. After loading, an animated tile holds
 * only its key; Initialize resolves and plays the animation, and drawing skips any tile whose
 * animation is still null. TextureTile is a separate serializable tile record whose texture is
 * loaded on request through its Initialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Chasm.Gameplay;
using System.IO;
using welsalor.common;

namespace Chasm.Graphics
{
    public class TileLayer : Layer
    {
        /// <summary>
        /// Grid size in tiles; the visible ranges in drawing are clamped to this and not to the
        /// Tiles array bounds.
        /// </summary>
        public Point Size { get; set; }

        public Tile[,] Tiles { get; set; }
        public Dictionary<int, AnimatedTile> AnimatedTiles { get; set; }

        public int TileSize { get; set; }
        public Point Offset { get; set; }

        [JsonIgnore]
        public Point SizeSetter
        {
            get => Size;
            // Tiles is passed to Utility.ResizeArray with the new width and height, and the result
            // is stored before Size changes.
            set { Tiles = Utility.ResizeArray(Tiles, value.X, value.Y); Size = value; }
        }
        [JsonIgnore]
        public Vector2 OffsetVector
        {
            get { return new Vector2((float)Offset.X, (float)Offset.Y); }
            // Setting truncates each component toward zero.
            set { Offset = new Point((int)value.X, (int)value.Y); }
        }

        public Vector2 TransformPosition(Vector2 p)
        {
            // The cast below truncates toward zero, so negative coordinates are first moved one
            // tile lower. With TileSize 16, X = 37 snaps to 32, while X = -5 becomes -21,
            // truncates to -1 tile and snaps to -16; without the shift it would snap to 0. The
            // layer Offset is then subtracted.
            if (p.X < 0)
            {
                p.X -= TileSize;
            }
            if (p.Y < 0)
            {
                p.Y -= TileSize;
            }

            // transform to layer position;
            p = new Vector2((float)(((int)(p.X / TileSize)) * TileSize), (float)(((int)(p.Y / TileSize)) * TileSize)) - OffsetVector;
            return p;
        }

        /// <summary>
        /// Static and shared by every layer: Load clears and refills both tables, so they only
        /// describe the layer loaded most recently.
        /// </summary>
        public static List<string> Textures = new List<string>();
        public static Dictionary<int, byte> tileLookUp = new Dictionary<int, byte>();
     
        public TileLayer()
        {
            IsVisible = true;
        }

        /// <summary>
        /// Draw order given by the creator; a tile prop uses 5.
        /// </summary>
        public int ZOrder { get; set; }

        /// <summary>
        /// An empty layer of world-sized tiles that scrolls at the given parallax factor, ready
        /// to be resized through SizeSetter.
        /// </summary>
        public TileLayer(int zOrder, float scroll)
            : this(0, 0, GlobalShare.WorldTileSize, Point.Zero, new Vector2(scroll, scroll))
        {
            ZOrder = zOrder;
        }

        public override string ToString()
        {
            // A null Name falls back to the default text from object.ToString.
            if (Name != null)
                return Name;
            else
                return base.ToString();
        }

        public TileLayer(int width, int height, int tileSize, Point offset, Vector2 parallax)
        {
            Tiles = new Tile[width, height];
            this.Size = new Point(width, height);
            this.TileSize = tileSize;
            this.Offset = offset;
            this.Parallax = parallax;
            this.IsVisible = true;
            this.Color = Color.White;

            // Any nonzero parallax factor marks the layer as parallax, and Draw then adds
            // ParallaxOffset to tile positions.
            if (Parallax != Vector2.Zero)
                IsParallax = true;
        }

        public override void Save(BinaryWriter writer)
        {
        }

        public override void Load(BinaryReader reader)
        {
            // Size is read from the stream apart from the array dimensions that follow.
            Size = reader.ReadPoint();
            int xSize = reader.ReadInt32();
            int ySize = reader.ReadInt32();
            // xSize and ySize are the largest indices, so the array and the loops are inclusive:
            // xSize 9 gives 10 columns. If either is zero or less, no texture table or tiles are
            // read and Tiles keeps its current array.
            if (xSize > 0 && ySize > 0)
            {
                Tiles = new Tile[xSize + 1, ySize + 1];
                // The number of texture names is stored as a 16-bit value.
                int count = reader.ReadInt16();
                Textures.Clear();
                tileLookUp.Clear();
                for (int i = 0; i < count; i++)
                {
                    Textures.Add(reader.ReadString());
                }

                for (int i = 0; i < Textures.Count; i++)
                {
                    string texture = Textures[i];
                    if (!string.IsNullOrEmpty(texture))
                    {
                        // Each named texture is loaded and added to the global Tile.TEXTURES list
                        // only if not already there; tileLookUp maps its position in this stream
                        // to that list's index, stored as a byte.
                        Texture2D tex = GlobalShare.TileTextures.Load<Texture2D>(string.Format(@"textures/tiles/{0}", texture));
                        byte lookup = 0;
                        int index = Tile.TEXTURES.IndexOf(tex);
                        if (index == -1)
                        {
                            Tile.TEXTURES.Add(tex);
                            lookup = (byte)(Tile.TEXTURES.Count - 1);
                        }
                        else
                        {
                            lookup = (byte)index;
                        }
                        tileLookUp.Add(i, lookup);
                    }
                    else
                    {
                        // Empty names map to index 0.
                        tileLookUp.Add(i, 0);
                    }
                }

                for (int x = 0; x <= xSize; x++)
                {
                    for (int y = 0; y <= ySize; y++)
                    {
                        // Each tile reads its own data, translating texture indices through
                        // tileLookUp.
                        Tiles[x, y].Load(reader, tileLookUp, Textures);
                    }
                }
            }

            // Animated tiles are stored under int keys read from the stream, and a repeated key
            // makes Dictionary.Add throw. AnimationKey is only resolved later, in Initialize.
            int animCount = reader.ReadInt32();
            AnimatedTiles = new Dictionary<int, AnimatedTile>();
            for (int i = 0; i < animCount; i++)
            {
                int x = reader.ReadInt32();
                AnimatedTiles.Add(x, AnimatedTile.Load(reader));
            }

            // TileSize and Offset follow the tile data, and the base layer fields come last.
            TileSize = reader.ReadInt32();
            Offset = reader.ReadPoint();
            base.Load(reader);
        }

        public void RefreshTileTextures()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Ensures AnimatedTiles is non-null afterwards, and resolves and starts each loaded
            // animated tile.
            if (AnimatedTiles == null)
            {
                AnimatedTiles = new Dictionary<int, AnimatedTile>();
            }
            else
            {
                foreach (var animTile in AnimatedTiles.Values)
                {
                    animTile.Initialize();
                }
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            if (AnimatedTiles != null)
            {
                foreach (var tile in AnimatedTiles.Values)
                {
                    tile.Update(elapsedTime);
                }
            }
        }

        /// <summary>
        /// Row-major index: (3, 2) in a layer 10 tiles wide gives 23.
        /// </summary>
        public int GetAnimationIndex(int x, int y) => x + y * Size.X;

        /// <summary>
        /// Draws every tile that has a texture, ignoring the camera and the layer Offset, at
        /// position plus its grid place, in white. Animated tiles are then culled against the
        /// camera-visible tile range and drawn with the layer Color at Offset plus position.
        /// </summary>
        public void DrawHacked(SpriteBatch sb, Vector2 position)
        {
            for (int x = 0; x < Tiles.GetLength(0); x++)
            {
                for (int y = 0; y < Tiles.GetLength(1); y++)
                {
                    var t = Tiles[x, y];
                    if (t.Texture != null)
                    {
                        var destRect = new Rectangle(x * TileSize, y * TileSize, TileSize, TileSize);
                        destRect.X += (int)position.X;
                        destRect.Y += (int)position.Y;
                        var offset = Tile.GetOffset(t.Rotation, 16, 16);
                        destRect.X += (int)offset.X;
                        destRect.Y += (int)offset.Y;
                        var srcRect = new Rectangle((int)t.SrcX, (int)t.SrcY, TileSize, TileSize);
                        sb.Draw(t.Texture, destRect, srcRect, Microsoft.Xna.Framework.Color.White, Tile.GetRotation(t.Rotation), Vector2.Zero, t.SpriteEffect, 1);
                    }
                }
            }

            int startX = (int)MathHelper.Clamp((GlobalShare.Camera.ViewPort.Left - Offset.X) / TileSize, 0, Size.X);
            int endX = (int)MathHelper.Clamp((int)Math.Ceiling((float)(GlobalShare.Camera.ViewPort.Right - Offset.X) / (float)TileSize), 0, Size.X);
            int startY = (int)MathHelper.Clamp((GlobalShare.Camera.ViewPort.Top - Offset.Y) / TileSize, 0, Size.Y);
            int endY = (int)MathHelper.Clamp((int)Math.Ceiling((float)(GlobalShare.Camera.ViewPort.Bottom - Offset.Y) / (float)TileSize), 0, Size.Y);

            Microsoft.Xna.Framework.Color color = Color;


            if (AnimatedTiles != null)
            {
                var camRect = new Rectangle(startX * TileSize + Offset.X, startY * TileSize + Offset.Y, (endX - startX) * TileSize, (endY - startY) * TileSize);

                foreach (var tileIndex in AnimatedTiles.Values)
                {
                    if (tileIndex.Animation == null)
                        continue;
                    var draw = new Vector2(Offset.X + position.X, Offset.Y + position.Y);
                    var dest = tileIndex.Dest + draw;
                    var r = new Rectangle((int)dest.X, (int)dest.Y, tileIndex.Animation.Info.FrameSize.X, tileIndex.Animation.Info.FrameSize.Y);

                    if (r.Collides(camRect))
                        tileIndex.Draw(sb, draw, color);
                }
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (!IsVisible)
                return;
            // Parallax shift from the base layer, truncated to whole pixels.
            var parallax = ParallaxOffset;
            int parallaxX = (int)parallax.X;
            int parallaxY = (int)parallax.Y;
            if (Tiles != null)
            {
                PreDraw(sb);
                // Visible tile range: the viewport is moved into layer tile space by removing
                // Offset and parallax, the start rounds down and the end up, and both are clamped
                // to 0..Size. With TileSize 16, no Offset, parallaxX 160 and a viewport from 320
                // to 640, columns 10 up to but not including 30 are drawn.
                int startX = (int)MathHelper.Clamp(((GlobalShare.Camera.ViewPort.Left - Offset.X) - parallaxX) / TileSize, 0, Size.X);
                int endX = (int)MathHelper.Clamp((int)Math.Ceiling((float)((GlobalShare.Camera.ViewPort.Right - Offset.X) - parallaxX) / (float)TileSize), 0, Size.X);
                int startY = (int)MathHelper.Clamp(((GlobalShare.Camera.ViewPort.Top - Offset.Y) - parallaxY) / TileSize, 0, Size.Y);
                int endY = (int)MathHelper.Clamp((int)Math.Ceiling((float)((GlobalShare.Camera.ViewPort.Bottom - Offset.Y) - parallaxY) / (float)TileSize), 0, Size.Y);

                Color c = Color;
                for (int x = startX; x < endX; x++)
                {
                    int px = x * TileSize;
                    for (int y = startY; y < endY; y++)
                    {
                        var t = Tiles[x, y];
                        // Index 0 marks an empty cell, which is skipped.
                        if (t.Index != 0)
                        {
                            int py = y * TileSize;

                            // Tile.GetOffset gives a shift chosen by the tile's rotation, which is
                            // applied around the top-left origin passed below.
                            var offset = Tile.GetOffset(t.Rotation, TileSize, TileSize);

                            var destRect = new Rectangle(px, py, TileSize, TileSize);
                            var srcRect = new Rectangle((int)t.SrcX, (int)t.SrcY, TileSize, TileSize);
                            // The destination is the grid position plus Offset and the rotation
                            // shift, plus the parallax shift on parallax layers, and the layer
                            // Color tints every tile.
                            sb.Draw(t.Texture, IsParallax ? new Rectangle((destRect.X + parallaxX) + Offset.X + (int)offset.X, (destRect.Y + parallaxY) + Offset.Y + (int)offset.Y, destRect.Width, destRect.Height) :
                            new Rectangle(destRect.X + Offset.X + (int)offset.X, destRect.Y + Offset.Y + (int)offset.Y, destRect.Width, destRect.Height), srcRect, c, Tile.GetRotation(t.Rotation), Vector2.Zero, t.SpriteEffect, 1);
                        }
                    }
                }

                if (AnimatedTiles != null)
                {
                    // Animated tiles are culled against the pixel rectangle of the visible tile
                    // range, using each animation's frame size placed at Dest plus Offset and
                    // parallax.
                    var camRect = new Rectangle(startX * TileSize + parallaxX + Offset.X, startY * TileSize + parallaxY + Offset.Y, (endX - startX) * TileSize, (endY - startY) * TileSize);

                    foreach (var tileIndex in AnimatedTiles.Values)
                    {
                        if (tileIndex.Animation == null)
                            continue;
                        var draw = new Vector2(Offset.X + parallaxX, Offset.Y + parallaxY);
                        var dest = tileIndex.Dest + draw;
                        var r = new Rectangle((int)dest.X, (int)dest.Y, tileIndex.Animation.Info.FrameSize.X, tileIndex.Animation.Info.FrameSize.Y);
                        if (r.Collides(camRect))
                            tileIndex.Draw(sb, draw, c);
                    }
                }
                // PreDraw and PostDraw enclose all drawing, and neither runs when Tiles is null.
                PostDraw(sb);
            }
        }
    }

    public class AnimatedTile
    {
        /// <summary>
        /// Position relative to the layer; Draw adds the offset passed in by the layer.
        /// </summary>
        public Vector2 Dest;
        public SpriteEffects Effect;

        [JsonIgnore]
        public Animation2D Animation
        {
            get { return _animation; }
            set { _animation = value; }
        }

        [JsonIgnore]
        private Animation2D _animation;

        public string AnimationKey { get; set; }
        public float Rotation { get; set; }

        public void Initialize()
        {
            // Unknown or null keys leave _animation as it was, and Play is called only when it
            // is set.
            if (AnimationKey != null && Database.Animations.ContainsKey(AnimationKey))
                _animation = Database.GetAnimation(AnimationKey);

            if (_animation != null)
                _animation.Play();
        }

        public void Update(float elapsedTime)
        {
            if (_animation != null)
                _animation.Update(elapsedTime);
        }

        public void Draw(SpriteBatch sb, Vector2 offset, Color color)
        {
            // There is no null check here, so callers must skip tiles whose Animation is null, as
            // TileLayer's draw loops do.
            _animation.Draw(sb, Dest, Effect, offset, Rotation, color, 1f);
        }

        /// <summary>
        /// Field order must match Load, and AnimationKey must not be null because
        /// BinaryWriter.Write(string) rejects null.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write((int)Effect);
            writer.Write(Dest);
            writer.Write(AnimationKey);
            writer.Write(Rotation);
        }

        /// <summary>
        /// Returns a tile with only its key set, and Initialize must run before it can update or
        /// draw.
        /// </summary>
        public static AnimatedTile Load(BinaryReader reader)
        {
            SpriteEffects effect = (SpriteEffects)reader.ReadInt32();
            Vector2 dest = reader.ReadVector2();
            string key = reader.ReadString();
            float r = reader.ReadSingle();
            AnimatedTile tile = new AnimatedTile()
            {
                Effect = effect,
                Dest = dest,
                AnimationKey = key,
                Rotation = r,
            };

            return tile;
        }
    }

    public struct TextureTile
    {
        /// <summary>
        /// Value that Load returns for the -1 marker: no sheet and no texture.
        /// </summary>
        [JsonIgnore]
        public static TextureTile Empty = new TextureTile();

        public TileRotation Rotation;

        public string Sheet;
        public SpriteEffects SpriteEffect;
        public Rectangle SrcRect;
        public short DstX, DstY;
        [JsonIgnore]
        public Texture2D Texture;
        /// <summary>
        /// The size always comes from SrcRect. Setting stores only X and Y, truncated to short, so
        /// 40000 wraps to -25536, and Width and Height are ignored.
        /// </summary>
        public Rectangle DstRect
        {
            get => new Rectangle((int)DstX, (int)DstY, SrcRect.Width, SrcRect.Height); 
            set { DstX = (short)value.X; DstY = (short)value.Y; }
        }

        public TextureTile(string sheet, Rectangle srcRect, short dstx, short dsty, SpriteEffects effects, TileRotation rotation)
        {
            Texture = null;

            Sheet = sheet;
            SrcRect = srcRect;
            SpriteEffect = effects;
            Rotation = rotation;
            DstX = dstx;
            DstY = dsty;
        }

        /// <summary>
        /// Loads the sheet texture when a content source and a sheet name exist, and otherwise
        /// leaves Texture unchanged. It changes the instance it runs on and returns a copy, so a
        /// tile read from a list or property has to be stored back from the result.
        /// </summary>
        public TextureTile Initialize()
        {
            if (GlobalShare.TileTextures != null && !string.IsNullOrEmpty(Sheet))
                Texture = GlobalShare.TileTextures.Load<Texture2D>("textures/tiles/" + Sheet);
            return this;
        }

        /// <summary>
        /// textures maps sheet names to their short index, and a sheet missing from it makes the
        /// indexer throw. A null Sheet writes only the -1 marker, which Load turns into Empty.
        /// </summary>
        public void Save(BinaryWriter writer, Dictionary<string, short> textures)
        {
            if (Sheet != null)
            {
                writer.Write(textures[Sheet]);
                writer.Write(SrcRect);
                writer.Write(DstX);
                writer.Write(DstY);

                // Both enums are written by name and parsed back by name in Load.
                writer.Write(SpriteEffect.ToString());
                writer.Write(Rotation.ToString());
            }
            else
                writer.Write((short)-1);
        }

        /// <summary>
        /// Reads fields in Save's order, and Texture stays null until Initialize runs.
        /// </summary>
        public static TextureTile Load(BinaryReader reader, List<string> textures)
        {
            short texLookup = reader.ReadInt16();
            if (texLookup == -1)
                return Empty;
            string texName = textures[texLookup];
            Rectangle r = reader.ReadRectangle();
            short dstx = reader.ReadInt16();
            short dsty = reader.ReadInt16();
            SpriteEffects effect = (SpriteEffects)Enum.Parse(typeof(SpriteEffects), reader.ReadString());
            // An empty name becomes null, so Initialize won't load a texture for it.
            if (texName == string.Empty) texName = null;
            TileRotation rot = (TileRotation)Enum.Parse(typeof(TileRotation), reader.ReadString());
            return new TextureTile(texName, r, dstx, dsty, effect, rot);
        }
    }
}
