/*
 * A wall that blocks movement while alive and is destroyed by a single hit from the player or a
 * weapon. Update arms it once 0.2 s have accumulated, but only while MaxHealth is above 0, so a
 * wall with MaxHealth 0 can never be broken. The world-save path stores SortIndex ahead of
 * MaxHealth and the base fields.
 */
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Gameplay.Weapons;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using System.IO;


namespace Chasm.Gameplay.Props
{
	public class DestructibleWall : GenericProp, ISaveGame
	{
		bool canHit;
		float currentElapsed;

		public override bool IsCollidable { get { return IsAlive; } }

		public override bool IsDestructible { get { return true; } }

		[AllowEdit]
		public int MaxHealth { get; set; }
		public int CurrentHealth { get; set; }
		public bool RequiresSpecialAttack { get; set; }

		public override void Initialize()
		{
			base.Initialize();
			CurrentHealth = MaxHealth;
		}

		#region ISaveGame Members

		public bool IsSavable
		{
			get { return true; }
		}
		public override void Save(BinaryWriter writer)
		{
			writer.Write(MaxHealth);
			base.Save(writer);
		}
		public override void Load(BinaryReader reader)
		{
			MaxHealth = reader.ReadInt32();
			base.Load(reader);
		}
		#endregion
		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// Time accumulates only until it first passes 0.2 s; canHit is never cleared
			// afterwards.
			if (!canHit && MaxHealth > 0)
			{
				currentElapsed += elapsedTime;

				if (currentElapsed > 0.2f)
				{
					currentElapsed = 0.0f;
					canHit = true;
				}
			}
		}

		/// <summary>
		/// Returns true only when this call destroys the wall. The damage type and MAT are ignored,
		/// as are senders other than Player or Weapon.
		/// </summary>
		public override bool Hit(object sender, DamageType type, int MAT)
		{
			if (IsAlive && canHit)
			{
				if (sender is Player || sender is Weapon)
				{ 
					SoundHelper.Play(SoundNames.UNLOCK_SECRET, 0.6f, 0f);
					IsAlive = false;
					return true;
				}
			}
			
			return false;
		}
		public void SaveGame(BinaryWriter writer)
		{
			// SortIndex goes first so LoadGame can read it back before the editor data.
			writer.Write(SortIndex);
			Save(writer);
		}

		public void LoadGame(BinaryReader reader)
		{
			SortIndex = reader.ReadInt32();
			Load(reader);
		}
	}
}
