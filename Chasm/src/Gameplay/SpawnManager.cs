/*
 * Keeps one pool of enemies for each Enemy type found by reflection, spawns enemies from those
 * pools, and runs every active enemy through update, drawing, damage and hit tests. LoadEnemies
 * has to run first, because Spawn throws for a type that has no pool. TypeEntries is the list that
 * every loop walks; Cleanup empties it, and Spawn adds a type back when it spawns one. Enemies
 * spawned with SaveDeath record a death time under their spawn id, and Spawn refuses that id until
 * its respawn time has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Scripting;
using Chasm.Scripting.Attributes;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Helper;
using welsalor.common.Lists;

namespace Chasm.Gameplay {
	[ScriptEntity(true)]
	public class SpawnManager {
		#region Fields (7) 

		/// <summary>
		/// This is the pool size for a type that has no MaxPool attribute, and it is also the cap
		/// on active enemies per type in both Spawn overloads, even when MaxPool makes the pool
		/// larger.
		/// </summary>
		private const int MaxEnemies = 10;
		/// <summary>
		/// Keyed by spawn id; an entry blocks Spawn(EnemyInfo) for that id until its RespawnTime in
		/// game minutes has elapsed.
		/// </summary>
		private readonly Dictionary<int, DeathTime> _deadEnemies = new Dictionary<int, DeathTime>();


		/// <summary>
		/// Only Update checks this flag; the draw, damage and hit-test loops run regardless of it.
		/// </summary>
		private bool Enabled = true;

		/// <summary>
		/// Both HitTest overloads reset and return this single instance, so each call overwrites
		/// the previous result.
		/// </summary>
		private EnemyHitInfo enemiesHit = new EnemyHitInfo();
		/// <summary>
		/// Static, so the counter is shared by all instances; GetEnemyId increments before
		/// returning, so the first id is 1.
		/// </summary>
		public static int EnemyId;

		public Dictionary<Type, PoolList<Enemy>> Enemies;
		public List<Type> TypeEntries;
		#endregion Fields 

		#region Constructors (1) 

		public SpawnManager() {
			TypeEntries = new List<Type>();
			Enemies = new Dictionary<Type, PoolList<Enemy>>();
		}

		#endregion Constructors 

		#region Methods (23) 

		// Public Methods 

		public void Cleanup() {
			// Iterating from the last index keeps the remaining indices valid if an entry leaves
			// Actives during the loop.
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				Type t = TypeEntries[z];
				for (int j = Enemies[t].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[t].Actives[j];

					enemy.Deactivate();
					// Only enemies already in the Dead state get a death time recorded, so the
					// spawn ids of living enemies stay unblocked.
					if (enemy.State == EnemyState.Dead)
						DeactivateEnemy(enemy);
				}
				Enemies[TypeEntries[z]].Reset();
			}
			// The pools in Enemies survive this; a later Spawn puts the type back into
			// TypeEntries.
			TypeEntries.Clear();
		}


		public static int GetEnemyId() {
			EnemyId++;
			return EnemyId;
		}

		[ScriptMethod]
		public void ScriptedSpawn(string type, Vector2 position) {
			// An unresolved name returns null and the spawn is skipped, while a type that resolves
			// but has no pool makes Spawn throw.
			Type t = Type.GetType(type);
			if (t != null)
			{
				EnemyInfo info = new EnemyInfo { EnemyType = t, SpawnPosition = position };
				Spawn(info);
			}
		}


		public void LoadEnemies() {
			Console.WriteLine("Loading Enemies");

			// Every non-ignored Enemy type in the assembly gets a pool. A second call throws from
			// Enemies.Add, because the type keys already exist.
			Assembly assembly = Assembly.GetAssembly(typeof(Enemy));
			foreach (Type foundType in ReflectionHelper.GetEnumerableOfType(typeof(Enemy), assembly))
			{
				var ignoreAttribute = (IgnoreEnemy)Attribute.GetCustomAttribute(foundType, typeof(IgnoreEnemy));
				if (ignoreAttribute == null)
					TypeEntries.Add(foundType);
			}

			foreach (Type enemyType in TypeEntries)
			{
				var firstEntry = false;
				Enemies.Add(enemyType, new PoolList<Enemy>());
				var poolMaxSize = MaxEnemies;

				var maxPoolAttribute = (MaxPool)Attribute.GetCustomAttribute(enemyType, typeof(MaxPool));
				if (maxPoolAttribute != null)
					poolMaxSize = maxPoolAttribute.MaxSize;


				var scriptAttribute = (ScriptEntity)Attribute.GetCustomAttribute(enemyType, typeof(ScriptEntity));
				// True only for types marked ScriptEntity with Static set.
				firstEntry = scriptAttribute != null && scriptAttribute.Static;

				// For a static script entity the loop stops after the first instance, so its pool
				// holds one enemy, which is also registered with ScriptEngine. Other types get
				// poolMaxSize instances, for example 3 under MaxPool(3).
				for (int i = 0; i < poolMaxSize; i++)
				{
					var obj = Activator.CreateInstance(enemyType);
					var enemy = obj as Enemy;
					Enemies[enemyType].AddToPool(enemy);

					if (!firstEntry)
						continue;

					ScriptEngine.AddObject(obj);

					break;
				}
			}
			Console.WriteLine("Complete");
		}

		public void ResetEnemies() {
			_deadEnemies.Clear();
		}

		#region Spawing Extensions

		/// <summary>
		/// Unlike Spawn(EnemyInfo), this overload skips the respawn check and does not set
		/// SaveSpawnInfo.
		/// </summary>
		public Enemy Spawn(EnemyInfo info, IEnemyParent parent) {
			if (!Enemies.ContainsKey(info.EnemyType))
				throw new Exception();

			// When the pool has fewer than ten free enemies, GetNextAvailable can still return
			// null, and the method returns null too.
			if (Enemies[info.EnemyType].Actives.Count < MaxEnemies)
			{
				if (!TypeEntries.Contains(info.EnemyType))
					TypeEntries.Add(info.EnemyType);

				var newEnemy = Enemies[info.EnemyType].GetNextAvailable();
				if (newEnemy == null)
					return null;
				newEnemy.Initialize(info, parent);
				return newEnemy;
			}
			return null;
		}


		public Enemy Spawn(Type type, Vector2 position) {
			Enemy enemy = null;

			EnemyInfo info = new EnemyInfo { EnemyType = type, SpawnPosition = position };
			enemy = Spawn(info);

			return enemy;
		}

		private void CheckSpawn(EnemyInfo info) {
		}

		public Enemy Spawn(EnemyInfo info) {
			CheckSpawn(info);
			if (!Enemies.ContainsKey(info.EnemyType))
				throw new Exception();

			if (Enemies[info.EnemyType].Actives.Count < MaxEnemies)
			{
				// For example, an enemy that died at 30.0 minutes with a RespawnTime of 1.5 is
				// refused at 31.0, because 1.0 < 1.5. At 31.6 its entry is removed and the spawn
				// goes ahead.
				if (info.SaveDeath && _deadEnemies.ContainsKey(info.Id))
				{
					var deadTime = _deadEnemies[info.Id];
					if (
						ChasmGame.GameTime.TotalGameTime.TotalMinutes - deadTime.ElapsedGameMinutes <
						deadTime.RespawnTime)
						return null;
					else
						_deadEnemies.Remove(info.Id);
				}

				// Re-adding the type here lets the loops see it again after Cleanup.
				if (!TypeEntries.Contains(info.EnemyType))
					TypeEntries.Add(info.EnemyType);

				var newEnemy = Enemies[info.EnemyType].GetNextAvailable();
				if (newEnemy == null)
					return null;

				// The flags are set before Initialize, and DeactivateEnemy reads them later.
				if (info.SaveDeath)
				{
					newEnemy.SaveSpawnId = info.Id;
					newEnemy.SaveSpawnInfo = true;
				}
				else
					newEnemy.SaveSpawnInfo = false;

				if (newEnemy != null)
					newEnemy.Initialize(info);
				return newEnemy;
			}
			return null;
		}

		#endregion Spawing Extensions

		// Private Methods 

		private void DeactivateEnemy(Enemy e) {
			// Records only the first death for an id. Clearing the flags afterwards means a second
			// call for the same enemy records nothing.
			if (!e.SaveSpawnInfo || _deadEnemies.ContainsKey(e.SaveSpawnId))
				return;

			// ElapsedGameMinutes stores the total game time at death, cast to float, and Spawn
			// subtracts it from the current total.
			_deadEnemies.Add(e.SaveSpawnId,
							 new DeathTime {
								 ElapsedGameMinutes = (float)ChasmGame.GameTime.TotalGameTime.TotalMinutes,
								 RespawnTime = Utility.RandomBetween(.2f, 2f)
							 });
			e.SaveSpawnInfo = false;
			e.SaveSpawnId = 0;
		}

		// Public Methods 

		public void EnumerateEnemies(Func<Enemy, bool> checkEnemy) {
			// Returning false from checkEnemy stops the whole walk, not just the current type;
			// dead enemies are visited too.
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (!checkEnemy(enemy))
						return;
				}
			}
		}

		public void Update(float elapsedTime) {
			if (!Enabled)
				return;
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					// An enemy whose Update returns false is deactivated, returned to its pool
					// through MakeUnusedAt, and then its death is recorded.
					if (!enemy.Update(elapsedTime))
					{
						enemy.Deactivate();
						Enemies[TypeEntries[z]].MakeUnusedAt(enemy);
						DeactivateEnemy(enemy);
					}
				}
			}
		}

		/// <summary>
		/// Enemies already in the Dead state are skipped, so they take no further hits.
		/// </summary>
		public void DamageAll(DamageInfo damage) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				Type t = TypeEntries[z];
				for (int j = Enemies[t].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[t].Actives[j];
					if (enemy.State == EnemyState.Dead)
						continue;

					enemy.Hit(damage);
				}
			}
		}

		public void DrawLightSources(SpriteBatch sb) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				var t = TypeEntries[z];
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					enemy.DrawLightSource(sb);
				}
			}
		}

		/// <summary>
		/// Draws only the enemies that are not foreground; DrawForeground draws the rest, so the
		/// pair draws each active enemy once.
		/// </summary>
		public void Draw(SpriteBatch sb) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				var t = TypeEntries[z];
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (enemy.IsForeground)
						continue;

					enemy.Draw(sb);
					if (GlobalShare.Debug)
						enemy.DrawDebug(sb);
				}
			}
		}

		public void DrawForeground(SpriteBatch sb) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (!enemy.IsForeground)
						continue;

					enemy.Draw(sb);
					if (GlobalShare.Debug)
						enemy.DrawDebug(sb);
				}
			}
		}

		/// <summary>
		/// Kills every enemy not already Dead, passing DamageInfo.Empty.
		/// </summary>
		public void KillAll() {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				Type t = TypeEntries[z];
				for (int j = Enemies[t].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[t].Actives[j];
					if (enemy.State == EnemyState.Dead)
						continue;

					enemy.Kill(DamageInfo.Empty);
				}
			}
		}

		public Enemy Peek(Type t) {
			// A type that has no pool throws KeyNotFoundException from the dictionary indexer.
			return Enemies[t].Peek();
		}

		public void Pause(bool paused) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					enemy.Pause(paused);
				}
			}
		}


		public EnemyHitInfo HitTest(Polygon p) {
			enemiesHit.Reset();
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					// This filters on IsAlive, while DamageAll and KillAll check State == Dead.
					if (!enemy.IsAlive)
						continue;
					var hitResult = enemy.IsPolyTouchingRect(p);
					if (hitResult.IsHit)
					{
						enemiesHit.Overlap.Add(hitResult.Overlap);
						enemiesHit.Touching.Add(enemy);
					}
				}
			}
			return enemiesHit;
		}

		public EnemyHitInfo HitTest(Rectangle r) {
			enemiesHit.Reset();
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (enemy.IsAlive == false)
						continue;
					// Differs from Collide only in passing false here and in gathering every hit
					// instead of returning at the first one.
					var hitResult = enemy.HitTest(r, false);
					if (hitResult.IsHit)
					{
						enemiesHit.Overlap.Add(hitResult.Overlap);
						enemiesHit.Touching.Add(enemy);
					}
				}
			}
			return enemiesHit;
		}

		public bool Collide(Rectangle r) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (enemy.IsAlive == false)
						continue;
					var hitResult = enemy.HitTest(r, true);
					if (hitResult.IsHit)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each live enemy that r overlaps is hit, with damage placed at the overlap center. For
		/// example, an overlap at (10,20) sized 4x6 gives the center (12,23).
		/// </summary>
		public void Hit(object sender, int MAT, DamageType type, Rectangle r) {
			for (int z = 0; z < TypeEntries.Count; z++)
			{
				for (int j = Enemies[TypeEntries[z]].Actives.Count - 1; j >= 0; j--)
				{
					var enemy = Enemies[TypeEntries[z]].Actives[j];
					if (!enemy.IsAlive)
						continue;
					var hitInfoTest = enemy.HitTest(r, false);
					if (hitInfoTest.IsHit)
						enemy.Hit(new DamageInfo(sender, MAT, type, hitInfoTest.Overlap.Center.ToVector2()));
				}
			}
		}

		#endregion Methods 

		/// <summary>
		/// RespawnTime is measured in game minutes from ElapsedGameMinutes.
		/// </summary>
		private struct DeathTime {
			public float ElapsedGameMinutes;
			public float RespawnTime;
		}

	}
}
