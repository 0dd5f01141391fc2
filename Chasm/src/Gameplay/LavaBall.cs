/*
 * A trap that bobs a fireball up and down above its base position on a sine wave and hurts the
 * player on contact. In exploding mode, it bursts into four arcing mini projectiles at the top of
 * each rise. Loaded snaps the base to the ground beneath the placed position. Update computes the
 * new height, handles the burst, then hit-tests. Draw hides the ball after a burst and plays the
 * explosion where it happened.
 */
using System;
using System.IO;
using Chasm.Graphics;
using Chasm.Scripting;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	[Category("Traps")]
	public class LavaBall : GenericPropParentRef
	{
		private Animation2D fireball;
		private Animation2D fireballExplode;
		/// <summary>
		/// Fireball position from the previous Update, used for the burst point and for yVel.
		/// </summary>
		private Vector2 fireballPos;
		/// <summary>
		/// Previous Y minus new Y: positive while rising, negative while falling.
		/// </summary>
		private float yVel;
		/// <summary>
		/// Set at the peak burst and cleared only when the ball is back down at its base, so there
		/// is one burst per cycle.
		/// </summary>
		private bool hasExploded;
		private Vector2 explodePos;

		public override Rectangle GetBorder { get { return CollisionBox; } }
		public override bool IsCollidable { get { return false; } }
		public override bool IsOneWay { get { return false; } }
		public override bool EnemyActivated { get { return true; } }

		[AllowEdit]
		public bool IsExploding { get; set; }
		[AllowEdit]
		public bool Inverse { get; set; }
		[AllowEdit(5)]
		public int TileDistance { get; set; }

		/// <summary>
		/// The field order here must match Load exactly, with these fields written before the base
		/// data.
		/// </summary>
		public override void Save(BinaryWriter writer)
		{
			writer.Write(IsExploding);
			writer.Write (Inverse);
			writer.Write(TileDistance);
			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			IsExploding = reader.ReadBoolean();
			Inverse = reader.ReadBoolean();
			TileDistance = reader.ReadInt32();
			base.Load(reader);
		}

		public override void Loaded()
		{
			fireballExplode = Database.GetAnimationPooled("prop_magma_lavaball_explode", false);
			fireball = Database.GetAnimationPooled("prop_magma_lavaball");
			fireball.Play();
			var yAdjustment = new Vector2(0, -1f);
			// A 16 by 4 box, matching the fixed pixel offsets used elsewhere in this file.
			CollisionBox = new Rectangle(0, 0, 16, 4);
			var roomInstance = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];
			// Searches downward from one unit above Position; if ground is found, the base sits
			// one unit above the hit point, and otherwise Position is unchanged.
			var pos = GlobalShare.World.FindCollision(roomInstance, Position + yAdjustment, Direction.Down, 0, true, true, false);
			if (pos.HasValue)
			{
				this.Position = new Vector2(pos.Value.X + yAdjustment.X, pos.Value.Y + yAdjustment.Y);
			}
			hasExploded = false;
			base.Loaded();
		}

		private void CreateProjectile(bool leftSide, int dist, Vector2 firepos)
		{
			var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
			// The projectile arcs between the burst point and a point dist units to the left or
			// right at the same height.
			projectile.Initialize(ProjectileCategory.Trap, Database.GetAnimationPooled("prop_magma_lavaball_mini"), ProjectileType.Arch,
				null, new Vector2(firepos.X + (leftSide ? -dist : dist), firepos.Y), firepos, GameDamages.Props.LavaBall, false);
			projectile.MaxBounceCount = 0;
			projectile.FadeTime = 1.5f;
			projectile.FlipAnimation = false;
		}

		public override void Update(float elapsedTime)
		{
			fireball.Update(elapsedTime);
			if (fireballExplode.IsPlaying)
			{
				fireballExplode.Update(elapsedTime);
			}
            // The sine of three times the game seconds gives an offset in [-1, 1] with a period of
            // about 2.09 seconds.
            float offset = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3f);

            if (Inverse)
                offset = -offset;

			// The height is offset times TileDistance times 16, e.g. TileDistance 5 moves the ball
			// up to 80 units above the base.
			Vector2 newPos = new Vector2(Position.X, Position.Y - (offset * (this.TileDistance * 16)));
			if (IsExploding)
			{
				if (!hasExploded)
				{
					// The burst fires within one unit of the peak, e.g. Position.Y minus 79 or
					// higher when TileDistance is 5.
					if (newPos.Y <= this.Position.Y - (this.TileDistance * 16) + 1)
					{
						hasExploded = true;
						// The burst uses the previous frame's position plus 8 on each axis,
						// because fireballPos has not been updated yet.
						var pos = new Vector2(fireballPos.X + 8, fireballPos.Y + 8);
						CreateProjectile(true, Utility.RandomBetween(35, 50), pos);
						CreateProjectile(true, Utility.RandomBetween(20, 30), pos);
						CreateProjectile(false, Utility.RandomBetween(35, 50), pos);
						CreateProjectile(false, Utility.RandomBetween(20, 30), pos);
						explodePos = fireballPos;
						fireballExplode.Play();
					}
				}
			}
            // Negative offsets would go below the base, so the ball rests there for half of each
            // cycle, and that rest re-arms the burst.
            if (newPos.Y > this.Position.Y)
            {
                newPos.Y = Position.Y;
                hasExploded = false;
            }
			
			yVel = fireballPos.Y - newPos.Y;
			fireballPos = newPos;
			if (!IsExploding || !hasExploded)
			{
				var hit = fireball.HitTest(fireballPos, GlobalShare.LocalPlayer.HitBox);
				if (hit.IsHit)
				{
					GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, GameDamages.Props.LavaBall, hit.Overlap.Center);
				}
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			// In exploding mode the ball vanishes after a burst until it returns to its base.
			if (!IsExploding || !hasExploded)
			{
				// The sprite is flipped vertically while falling, that is when yVel is negative.
				fireball.Draw(sb, fireballPos, yVel >= 0 ? SpriteEffects.None : SpriteEffects.FlipVertically);
			}
			if (fireballExplode.IsPlaying)
			{
				fireballExplode.Draw(sb, explodePos);
			}
		}
	}
}
