/*
 * Holds one enemy's tuning values and moves them between a row of CSV data and typed fields.
 * LoadCSV reads a row by index and column name, converting numbers with Convert and passing
 * hitbox, resistance and rectangle text to Database parsers. SaveCSV does the reverse: it builds a
 * fresh row sized to the table's headers and appends it. EnemyType is read by SaveCSV and ToString
 * but is not assigned by LoadCSV. SpawnRadiusMod scales the loaded SpawnRadius by a difficulty
 * value.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	public class EnemySpawnData
	{
		public float AttackCooldown;
		public int AttackRange;
		public int Difficulty;
		public Type EnemyType;
		/// <summary>
		/// LoadCSV fills this with exactly six keys, Body1–Body3 and Attack1–Attack3. SaveCSV looks
		/// up each of those six, so a dictionary missing any of them makes saving throw
		/// KeyNotFoundException.
		/// </summary>
		public Dictionary<HitboxType, HitboxStats> Hitinfo;
		public string UncommonDrop;
		public int UncommonDropRate;
		public string RareDrop;
		public int RareDropRate;
		public string BestiaryAnimationKey;
		public int Level;
		public int MaxHP;
		public string Name;
		public int SightDistance;
		public int SpawnRadius;
		public float Speed;
		public float StunTime;
		public int XP;

		public int BestiaryUnlockMax;

		public Resistance HitRes;
		public Resistance CutRes;
		public Resistance FireRes;
		public Resistance HolyRes;
		public Resistance LightRes;
		public Resistance IceRes;
		public Resistance PoisonRes;

		public string Description;

		public bool IsBoss;

		public Rectangle DeathFXRectangle;

		public int DeathFXFlameCount;

		public int ProjectileDamage1;
		public int ProjectileDamage2;
		public int ProjectileDamage3;

		/// <summary>
		/// Remaps difficulty from the 0–1 range onto -0.4–0, then grows SpawnRadius by the negated
		/// result, truncated to an int. With SpawnRadius 100, a remapped -0.4 gives 100 + (int)(100
		/// * 0.4) = 140. With SpawnRadius 50, a remapped -0.25 gives 50 + (int)12.5 = 62. A
		/// remapped 0 returns SpawnRadius unchanged.
		/// </summary>
		public int SpawnRadiusMod(float difficulty)
		{
			var maxReductionPercent = Utility.RemapValue(difficulty, 0f, 1f, -.4f, 0f);

			return SpawnRadius + (int)(SpawnRadius * -maxReductionPercent);
		}


		public override string ToString()
		{
			if (EnemyType != null)
				return EnemyType.Name;

			return "Unknown";
		}

		/// <summary>
		/// Overwrites the fields it reads from row index, looking each value up by column name.
		/// Convert.ToInt32 and Convert.ToSingle return 0 for a null string but throw
		/// FormatException on empty or non-numeric text. Every numeric column except death_fx_count
		/// must therefore hold a number. Float columns are parsed with the invariant culture, so
		/// they need a dot as the decimal separator on any locale.
		/// </summary>
		public void LoadCSV(welsalor.common.CSVProcessor.CSVData enemyData, int index)
		{
			Name = enemyData.GetData(index, "name");

			Difficulty = Convert.ToInt32(enemyData.GetData(index, "difficulty"));

			SpawnRadius = Convert.ToInt32(enemyData.GetData(index, "spawn_radius"));
			Level = Convert.ToInt32(enemyData.GetData(index, "level"));

			XP = Convert.ToInt32(enemyData.GetData(index, "xp"));
			MaxHP = Convert.ToInt32(enemyData.GetData(index, "hp"));

			Speed = Convert.ToSingle(enemyData.GetData(index, "speed"), CultureInfo.InvariantCulture);
			AttackCooldown = Convert.ToSingle(enemyData.GetData(index, "attack_cooldown"), CultureInfo.InvariantCulture);


			AttackRange = Convert.ToInt32(enemyData.GetData(index, "attack_range"));
			SightDistance = Convert.ToInt32(enemyData.GetData(index, "sight_distance"));

			UncommonDrop = enemyData.GetData(index, "uncommon_drop");
			UncommonDropRate = Convert.ToInt32(enemyData.GetData(index, "uncommon_drop_rate"));

			RareDrop = enemyData.GetData(index, "rare_drop");
			RareDropRate = Convert.ToInt32(enemyData.GetData(index, "rare_drop_rate"));

			BestiaryAnimationKey = enemyData.GetData(index, "bestiary_animation");

			StunTime = Convert.ToSingle(enemyData.GetData(index, "stun_time"), CultureInfo.InvariantCulture);

			// A new dictionary replaces any earlier one, so loading into the same object twice
			// does not trip Add's duplicate-key exception.
			Hitinfo = new Dictionary<HitboxType, HitboxStats>();

			Hitinfo.Add(HitboxType.Body1, Database.ParseHitboxInfo(enemyData.GetData(index, "Body1")));
			Hitinfo.Add(HitboxType.Body2, Database.ParseHitboxInfo(enemyData.GetData(index, "Body2")));
			Hitinfo.Add(HitboxType.Body3, Database.ParseHitboxInfo(enemyData.GetData(index, "Body3")));

			Hitinfo.Add(HitboxType.Attack1, Database.ParseHitboxInfo(enemyData.GetData(index, "Attack1")));
			Hitinfo.Add(HitboxType.Attack2, Database.ParseHitboxInfo(enemyData.GetData(index, "Attack2")));
			Hitinfo.Add(HitboxType.Attack3, Database.ParseHitboxInfo(enemyData.GetData(index, "Attack3")));

			HitRes = Database.StringToResistance(enemyData.GetData(index, "hit_res"));
			CutRes = Database.StringToResistance(enemyData.GetData(index, "cut_res"));
			FireRes = Database.StringToResistance(enemyData.GetData(index, "fire_res"));
			IceRes = Database.StringToResistance(enemyData.GetData(index, "ice_res"));
			LightRes = Database.StringToResistance(enemyData.GetData(index, "light_res"));
			PoisonRes = Database.StringToResistance(enemyData.GetData(index, "poison_res"));
			HolyRes = Database.StringToResistance(enemyData.GetData(index, "holy_res"));

			ProjectileDamage1 = Convert.ToInt32(enemyData.GetData(index, "projectile1_dmg"));
			ProjectileDamage2 = Convert.ToInt32(enemyData.GetData(index, "projectile2_dmg"));
			ProjectileDamage3 = Convert.ToInt32(enemyData.GetData(index, "projectile3_dmg"));


			DeathFXRectangle = Database.ParseRectangle(enemyData.GetData(index, "death_fx_rect"));

			var tempFC = enemyData.GetData(index, "death_fx_count");

			// A blank or whitespace death_fx_count keeps DeathFXFlameCount at its current value (0
			// on a fresh object) instead of failing the conversion.
			if (!String.IsNullOrWhiteSpace(tempFC))
				DeathFXFlameCount = Convert.ToInt32(tempFC);

			BestiaryUnlockMax = Convert.ToInt32(enemyData.GetData(index, "unlock_maxkills"));
		}

		/// <summary>
		/// Appends one row built from the current fields. Requires a non-null EnemyType and all six
		/// Hitinfo keys. Any header not filled here stays an empty string.
		/// </summary>
		public void SaveCSV(welsalor.common.CSVProcessor.CSVData enemyData)
		{
			// One empty slot per header, so every later write by column index lands in an existing
			// slot and the row width matches the header count.
			List<string> values = new List<string>(enemyData.headers.Count);

			foreach (var header in enemyData.headers)
				values.Add("");

			values[enemyData.GetIndex("name")] = Name;

			// A type in Chasm.Gameplay itself is stored by short name; a type in any other
			// namespace, including one below Chasm.Gameplay, is stored with its full namespace.
			if (EnemyType.Namespace != "Chasm.Gameplay")
				values[enemyData.GetIndex("type")] = EnemyType.FullName;
			else
				values[enemyData.GetIndex("type")] = EnemyType.Name;

			values[enemyData.GetIndex("difficulty")] = Difficulty.ToString();

			values[enemyData.GetIndex("spawn_radius")] = SpawnRadius.ToString();
			values[enemyData.GetIndex("level")] = Level.ToString();

			values[enemyData.GetIndex("xp")] = XP.ToString();
			values[enemyData.GetIndex("hp")] = MaxHP.ToString();

			// Floats are written with the invariant culture to match the invariant parsing in
			// LoadCSV.
			values[enemyData.GetIndex("speed")] = Speed.ToString(CultureInfo.InvariantCulture);
			values[enemyData.GetIndex("attack_cooldown")] = AttackCooldown.ToString(CultureInfo.InvariantCulture);

			values[enemyData.GetIndex("attack_range")] = AttackRange.ToString();
			values[enemyData.GetIndex("sight_distance")] = SightDistance.ToString();

			values[enemyData.GetIndex("stun_time")] = StunTime.ToString(CultureInfo.InvariantCulture);

			values[enemyData.GetIndex("Body1")] = HitInfo(HitboxType.Body1);
			values[enemyData.GetIndex("Body2")] = HitInfo(HitboxType.Body2);
			values[enemyData.GetIndex("Body3")] = HitInfo(HitboxType.Body3);
			values[enemyData.GetIndex("Attack1")] = HitInfo(HitboxType.Attack1);
			values[enemyData.GetIndex("Attack2")] = HitInfo(HitboxType.Attack2);
			values[enemyData.GetIndex("Attack3")] = HitInfo(HitboxType.Attack3);

			values[enemyData.GetIndex("hit_res")] = Database.ResistanceToString(HitRes);
			values[enemyData.GetIndex("cut_res")] = Database.ResistanceToString(CutRes);
			values[enemyData.GetIndex("fire_res")] = Database.ResistanceToString(FireRes);
			values[enemyData.GetIndex("ice_res")] = Database.ResistanceToString(IceRes);
			values[enemyData.GetIndex("light_res")] = Database.ResistanceToString(LightRes);
			values[enemyData.GetIndex("poison_res")] = Database.ResistanceToString(PoisonRes);
			values[enemyData.GetIndex("holy_res")] = Database.ResistanceToString(HolyRes);

			values[enemyData.GetIndex("death_fx_rect")] = string.Format("{0},{1},{2},{3}", DeathFXRectangle.X, DeathFXRectangle.Y,
																		DeathFXRectangle.Width, DeathFXRectangle.Height);
			values[enemyData.GetIndex("death_fx_count")] = DeathFXFlameCount.ToString();

			values[enemyData.GetIndex("projectile1_dmg")] = ProjectileDamage1.ToString();
			values[enemyData.GetIndex("projectile2_dmg")] = ProjectileDamage2.ToString();
			values[enemyData.GetIndex("projectile3_dmg")] = ProjectileDamage3.ToString();

			values[enemyData.GetIndex("unlock_maxkills")] = BestiaryUnlockMax.ToString();

			values[enemyData.GetIndex("uncommon_drop")] = UncommonDrop;
			values[enemyData.GetIndex("uncommon_drop_rate")] = UncommonDropRate.ToString();

			values[enemyData.GetIndex("rare_drop")] = RareDrop;
			values[enemyData.GetIndex("rare_drop_rate")] = RareDropRate.ToString();

			values[enemyData.GetIndex("bestiary_animation")] = BestiaryAnimationKey;

			// Rows already in enemyData.values are left untouched, so saving the same enemy twice
			// adds two rows.
			enemyData.values.Add(values);
		}

		/// <summary>
		/// Formats one hitbox entry as DamageType, MAT and DEF joined by commas.
		/// </summary>
		private string HitInfo(HitboxType t)
		{
			var i = Hitinfo[t];
			string ret = string.Format("{0},{1},{2}", i.DamageType, i.MAT, i.DEF);

			return ret;
		}
	}
}
