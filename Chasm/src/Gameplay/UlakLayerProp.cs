/*
 * Forwards drawing to a linked boss object so the boss can be drawn in a separate room layer.
 * IsForeground, saved with the prop, picks the foreground or background draw call. SetUlak must be
 * called before anything is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
using Chasm.Graphics;
using Chasm.Gameplay;

namespace Chasm.Gameplay
{
	[Category("Special")]
	public class UlakLayerProp : GenericProp
	{
		private Ulak ulak;

		[AllowEdit]
		public bool IsForeground { get; set; }

		public override Rectangle GetBorder { get { return CollisionBox; } }
		public override bool IsCollidable { get { return false; } }
		public override bool IsOneWay { get { return false; } }
		public override bool EnemyActivated { get { return false; } }
		public bool DrawEnabled;

		/// <summary>
		/// Links the boss and enables drawing; Draw dereferences ulak, so it stays disabled until
		/// this is called.
		/// </summary>
		public void SetUlak(Ulak theulak)
		{
			ulak = theulak;
			DrawEnabled = true;
		}

		public override void Save(BinaryWriter writer)
		{
			// IsForeground is written before the base data, and Load reads it in the same order.
			writer.Write(IsForeground);
			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			IsForeground = reader.ReadBoolean();
			base.Load(reader);
		}

		public override void Loaded()
		{
			base.Loaded();
		}

		public override void Draw(SpriteBatch sb)
		{
			if (DrawEnabled)
			{
				// Each prop instance draws one layer, so a foreground instance and a background
				// instance together cover both.
				if (IsForeground)
				{
					ulak.DrawForeground(sb);
				}
				else
				{
					ulak.DrawBackground(sb);
				}
			}
		}
	}
}
