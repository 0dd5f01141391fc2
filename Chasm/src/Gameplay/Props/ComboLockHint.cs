/*
 * Draws a catacombs tile background, then overlays the tile pieces whose slots are listed in
 * SelectedIndicies. Initialize reads a count into displayValue from the world save state under
 * DisplayValueKey and creates an empty SelectedIndicies. Subclasses then fill SourceRects,
 * BGSourceRect and the element offsets, and pick the slots. Loaded loads the tilesheet that Draw
 * uses.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay.Props
{
	[Category("Special")]
	public class ComboLockHint : GenericProp, ISaveGame
	{
		public int displayValue = 0;
		/// <summary>
		/// Indexed by slot; each slot holds one or more sheet rectangles that are drawn together.
		/// </summary>
		public Rectangle[][] SourceRects;
		public Rectangle BGSourceRect;

		public List<int> SelectedIndicies;

		public Texture2D Tilesheet;

		public Vector2 ElementsSourcePos;
		public Vector2 ElementsOffset;

		public override bool EnemyActivated { get { return false; } }

		public override bool IsCollidable
		{
			get { return false; }
		}

		public override bool IsUsable
		{
			get { return false; }
		}

		public override bool IsOneWay
		{
			get { return false; }
		}

		public override bool FlipTextureVertically
		{
			get
			{
				return false;
			}
		}

		[AllowEdit(ParameterType.VariableKey)]
		public virtual string DisplayValueKey { get; set; }


		public bool IsSavable
		{
			get { return true; }
		}

		public override void Initialize()
		{
			base.Initialize();

			SelectedIndicies = new List<int>();

			if (!String.IsNullOrEmpty(DisplayValueKey))
			{
				displayValue = GlobalShare.WorldSaveState.GetValue(DisplayValueKey);
			}
		}

		public override void Loaded()
		{
			Tilesheet = GlobalShare.TileTextures.Load<Texture2D>("textures/tiles/catacombs_01");


			base.Loaded();
		}


		public override void Draw(SpriteBatch sb)
		{
			sb.Draw(Tilesheet, Position, BGSourceRect, Color.White, 0f, Vector2.Zero, 1f,
				FlipTexture ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 1f);

			for (int i = 0; i < SelectedIndicies.Count; i++)
			{
				for (int j = 0; j < SourceRects[SelectedIndicies[i]].Length; j++)
				{
					// Each piece keeps its offset from ElementsSourcePos on the sheet, moved to
					// Position. For example, a piece at (800,928) with ElementsSourcePos (736,928)
					// lands at Position + (64,0).
					Vector2 pos = new Vector2(SourceRects[SelectedIndicies[i]][j].X - ElementsSourcePos.X + Position.X, SourceRects[SelectedIndicies[i]][j].Y - ElementsSourcePos.Y + Position.Y);

					if (FlipTexture)
						pos.X = Position.X + BGSourceRect.Width - (pos.X - Position.X) + 48 - SourceRects[SelectedIndicies[i]][j].Width;

					// Added after the flip, so the offset itself is not mirrored.
					pos += ElementsOffset;

					sb.Draw(Tilesheet, pos, SourceRects[SelectedIndicies[i]][j], Color.White, 0f, Vector2.Zero, 1f,
						FlipTexture ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 1f);
				}
			}

			if (GlobalShare.Debug)
			{
				string s = displayValue.ToString();

				Vector2 labelSize = GlobalShare.Font_Large.MeasureString(s);

				float scale = 2f;

				// The measured size is doubled to match the scale-2 draw, so the count is centred
				// on Position.
				labelSize *= scale;

				Vector2 pos = new Vector2(Position.X - labelSize.X / 2, Position.Y - labelSize.Y / 2);

				sb.DrawString(GlobalShare.Font_Large, s, pos, Color.White,
					0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
			}


		}

		/// <summary>
		/// Writes position, then layer name; LoadGame reads them back in the same order.
		/// </summary>
		public void SaveGame(BinaryWriter writer)
		{
			writer.Write(Position);
			writer.Write(LayerName);
		}

		public void LoadGame(BinaryReader reader)
		{
			Position = reader.ReadVector2();
			LayerName = reader.ReadString();
		}
	}
}
