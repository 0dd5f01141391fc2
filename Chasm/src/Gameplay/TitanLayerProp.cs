/*
 * Stands in a room layer for a boss statue and does nothing until SetBoss hands it the statue.
 * After that, its Draw delegates to the statue's distant drawing. It has no collision and cannot
 * be activated by enemies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
using Chasm.Graphics;
using Chasm.Gameplay;

namespace Chasm.Gameplay
{
	[Category("Special")]
	public class TitanLayerProp : GenericProp
	{
		private BossStatue statue;
		[AllowEdit]
		public bool IsForeground { get; set; }

		public bool DrawEnabled;

		public override Rectangle GetBorder { get { return CollisionBox; } }
		public override bool IsCollidable { get { return false; } }
		public override bool IsOneWay { get { return false; } }
		public override bool EnemyActivated { get { return false; } }

		/// <summary>
		/// Drawing stays off until this is called, because Draw dereferences statue.
		/// </summary>
		public void SetBoss(BossStatue statue)
		{
			this.statue = statue;
			DrawEnabled = true;
		}

		public override void Draw(SpriteBatch sb)
		{
			if(DrawEnabled)
			{
				// Drawing is delegated, so what appears depends entirely on the statue.
				statue.DrawDistant(sb);
			}
		}
	}
}
