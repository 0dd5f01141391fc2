/*
 * Enemy that periodically spawns children of SpawnerType through the world's SpawnManager, passing
 * itself as their parent. While alive, Update counts time and keeps at most SpawnMax children out
 * via SpawnCount, which ChildKilled lowers, and it stops for good after 16 spawns. Each spawn
 * calls StartSpawnEnemy and then SpawnEnemy, either directly or as the callback passed with
 * SpawnAnimation.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Gameplay
{
	[welsalor.common.Debug.Category("ignore")]
	public class Spawner : Enemy, IEnemyParent
	{
		
		public float SpawnFrequencyMax;
		public float SpawnFrequencyMin;
		public int SpawnMax;
		public float SpawnNext;
		protected Animation2D SpawnAnimation;
		protected int SpawnCount;
		protected Type SpawnerType;
		protected EnemyInfo SpawnInfo;
		protected bool SpawnTimerDisabled;
		
		/// <summary>
		/// Cap on total spawns over the spawner's life; unlike SpawnCount, the counter for it never
		/// goes down.
		/// </summary>
		const int LifetimeSpawnAllowed = 16;

		float _spawnElapsed;
		int _lifetimeSpawned;

		protected override bool CanBeBlocked {
			get { return false; }
		}
		
		public void ChildKilled(Enemy child) {
			SpawnCount--;
		}

		public override void Initialize(EnemyInfo info, IEnemyParent parent) {
			_spawnElapsed = 0;
			SpawnCount = 0;
			// SpawnNext 0 makes the first spawn happen on the first update with a positive elapsed
			// time.
			SpawnNext = 0;			
			_lifetimeSpawned = 0;
			base.Initialize(info,parent);
		}
		
		public void ResetSpawnFrequency() {
			_spawnElapsed = 0;
			SpawnNext = Utility.RandomBetween(SpawnFrequencyMin, SpawnFrequencyMax);
		}

		public virtual void SpawnEnemy() {
			GlobalShare.World.SpawnManager.Spawn(SpawnInfo,this);
		}
		
		public virtual void StartSpawnEnemy() {	}

		public override bool Update(float elapsed) {
			var alive = base.Update(elapsed);
			if (!IsAlive) return alive;

			//Timer logic
			if (SpawnTimerDisabled || _lifetimeSpawned >= LifetimeSpawnAllowed || SpawnCount >= SpawnMax) return alive;
			_spawnElapsed += elapsed;
			if (_spawnElapsed > SpawnNext && SpawnCount < SpawnMax) {
				ResetSpawnFrequency();
				SpawnCount++;
				_lifetimeSpawned++;
				SpawnInfo = new EnemyInfo() {
					SpawnPosition = this.Position,
					EnemyType = SpawnerType,	
				};
				this.StartSpawnEnemy();
				if (GlobalShare.Debug)
					Console.WriteLine("Spawner spawned IsAlive:"+alive);
				if (SpawnAnimation != null) {
					PlayAnimation(SpawnAnimation, SpawnEnemy, false);
				} else {
					SpawnEnemy();
				}
				
			}

			return alive;
		}
	}
}
