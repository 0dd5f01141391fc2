/*
 * Keeps a list of texture tiles for one layer, saves and loads them as binary, and draws them each
 * frame, optionally scrolling them sideways with wrap-around. Save and Load use the same order:
 * the scroll flag, the speed, the tile count, then (only when there are tiles) a table of sheet
 * names and each tile's data, then the base layer's data. Load rebuilds that sheet table in the
 * shared TileLayer.Textures list, which tiles use to resolve their sheet indices. When scrolling,
 * Draw moves one offset per frame and splits each tile into two pieces so the part pushed off the
 * right edge shows up again on the left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;

namespace Chasm.Graphics {
   public class TextureLayer : Layer {
      public TextureLayer() {
         IsVisible = true;
         } // TextureLayer

      [AllowEdit]
      public bool IsScrolling { get; set; }

      [AllowEdit]
      public float ScrollSpeed { get; set; }

      public List<TextureTile> TextureTiles { get; set; }

      /// <summary>
      /// Scroll offset in pixels, shared by all tiles and kept across frames; it is runtime state,
      /// so it is left out of the JSON form.
      /// </summary>
      [JsonIgnore]
      float currentX;

      public override void Initialize() {
         base.Initialize();
         if (TextureTiles != null) {
            for (int i = 0; i < TextureTiles.Count; i++) {
               // The value returned by Initialize replaces the list entry, so later draws use the
               // returned tile rather than the one that was loaded.
               TextureTiles[i] = TextureTiles[i].Initialize();
               } // for i
            } // if
         } // Initialize()

      public override void Save(BinaryWriter writer) {
         writer.Write(IsScrolling);
         writer.Write(ScrollSpeed);
         // An empty or null tile list writes only an Int32 zero, so Load reads a count of 0 and
         // never looks for a sheet table.
         if (TextureTiles != null && TextureTiles.Count > 0) {
            writer.Write(TextureTiles.Count);
            // Sheets get indices in order of first appearance, and tiles with a null Sheet add
            // nothing; for sheets A, B, A the table is A=0, B=1 and sheetCount is 2.
            short sheetCount = 0;
            Dictionary<string, short> sheetList = new Dictionary<string, short>();
            foreach (TextureTile tt in TextureTiles) {
               if (tt.Sheet != null && sheetList.ContainsKey(tt.Sheet) == false) {
                  sheetList.Add(tt.Sheet, sheetCount);
                  sheetCount++;
                  } // if
               } // foreach
            writer.Write(sheetCount);
            foreach (string key in sheetList.Keys) {
               writer.Write(key);
               } // foreach
            foreach (TextureTile tt in TextureTiles) {
               tt.Save(writer, sheetList);
               } // foreach
            }
         else writer.Write(0);
         // Base layer data is written after this layer's own fields, so Load must read it last as
         // well.
         base.Save(writer);
         } // Save()

      public override void Load(BinaryReader reader) {
         IsScrolling = reader.ReadBoolean();
         ScrollSpeed = reader.ReadSingle();
         int tileCount = reader.ReadInt32();
         TextureTiles = new List<TextureTile>();
         if (tileCount > 0) {
            short sheetCount = reader.ReadInt16();
            // The shared list is cleared before it is refilled, so any sheet names from an earlier
            // load are replaced by this layer's table.
            TileLayer.Textures.Clear();
            for (int i = 0; i < sheetCount; i++) { TileLayer.Textures.Add(reader.ReadString()); }
            for (int i = 0; i < tileCount; i++) { TextureTiles.Add(TextureTile.Load(reader, TileLayer.Textures)); }
            } // if
         base.Load(reader);
         } // Load()

      public override void Draw(SpriteBatch spriteBatch) {
         if (!IsVisible) return;
         if (TextureTiles != null) {
            PreDraw(spriteBatch);
            Vector2 parallax = ParallaxOffset;
            int parallaxOffsetX = (int)parallax.X;
            int parallaxOffsetY = (int)parallax.Y;
            // Makes sure the offset moves only once per Draw call, at the first tile with a sheet,
            // so every tile scrolls by the same amount.
            bool madeScrollingAdjustment = false;
            for (int i = 0; i < TextureTiles.Count; i++) {
               TextureTile t = TextureTiles[i];
               if (t.Sheet != null) {
                  Rectangle dest = new Rectangle((int)t.DstX, (int)t.DstY, t.SrcRect.Width, t.SrcRect.Height);
                  Rectangle src = t.SrcRect;
                  if (IsScrolling == false) {
                     DrawTexture(spriteBatch, i, dest, src, parallaxOffsetX, parallaxOffsetY);
                     }
                  else {
                     if (madeScrollingAdjustment == false) {
                        madeScrollingAdjustment = true;
                        currentX += ScrollSpeed;
                        // Wraps the offset within the tile width; for a width of 64 and a speed of
                        // 1.5, an offset of 63.5 becomes 65, which is past 64, so it resets to 0.
                        // With a negative speed, a value below 0 jumps to 64.
                        if (currentX > dest.Width) currentX = 0;
                        if (currentX < 0) currentX = dest.Width;
                        }
                     int intCurrentX = (int)Math.Floor(currentX);
                     // At an offset of 0 the tile is not split, and it is drawn whole in one call.
                     if (intCurrentX == 0) {
                        DrawTexture(spriteBatch, i, dest, src, parallaxOffsetX, parallaxOffsetY);
                        }
                     else {
                        // For a width of 64 and an offset of 10, dest1 starts 10 pixels right and
                        // is 54 wide, showing the left 54 source pixels, while dest2 fills the
                        // first 10 pixels with the rightmost 10 source pixels, so the image
                        // appears shifted right with its end wrapped around.
                        Rectangle dest1 = new Rectangle(dest.X + intCurrentX, dest.Y, dest.Width - intCurrentX, dest.Height);
                        Rectangle dest2 = new Rectangle(dest.X, dest.Y, intCurrentX, dest.Height);
                        Rectangle src1 = new Rectangle(src.X, src.Y, src.Width - intCurrentX, src.Height);
                        Rectangle src2 = new Rectangle(src.X + (src.Width - intCurrentX), src.Y, intCurrentX, src.Height);                        
                        DrawTexture(spriteBatch, i, dest1, src1, parallaxOffsetX, parallaxOffsetY);
                        DrawTexture(spriteBatch, i, dest2, src2, parallaxOffsetX, parallaxOffsetY);
                        }
                     }                 
                  } // if
               } // for i
            PostDraw(spriteBatch);
            } // if
         } // Draw()

      /// <summary>
      /// The parallax offset is added only when the layer is parallax; the layer's Color is used as
      /// the tint, with no rotation, the tile's own flip effect and a layer depth of 1.
      /// </summary>
      void DrawTexture(SpriteBatch spriteBatch, int index, Rectangle dest, Rectangle source, int parallaxOffsetX, int parallaxOffsetY) {
         Color color = Color;
         spriteBatch.Draw(TextureTiles[index].Texture,
            IsParallax ? new Rectangle(dest.X + parallaxOffsetX, dest.Y + parallaxOffsetY, dest.Width, dest.Height)
               : new Rectangle(dest.X, dest.Y, dest.Width, dest.Height),
            source,
            color,
            0f,
            Vector2.Zero,
            TextureTiles[index].SpriteEffect,
            1f);
         } // DrawTexture()
      } // TextureLayer
   } // Chasm.Graphics
