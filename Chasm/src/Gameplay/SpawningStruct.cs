/*
 * Plain data holders. DelayedSpawnInfo groups an EnemyInfo, an optional parent, a time value and
 * an optional callback that takes the Enemy. SliceInfo groups a texture, source and offset
 * rectangles, animation offsets, a key, an enemy type and a SliceInfoType.
 */
using System;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Helper;
using Chasm.Graphics;
using Chasm.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Chasm.Gameplay {
	public class DelayedSpawnInfo {
		#region Fields (4) 

		public EnemyInfo EnemyInfo;

		public IEnemyParent Parent;

		public Action<Enemy> SpawnCallback;

		public float TimeRemaining;

		#endregion Fields 

		#region Constructors (2) 

		/// <summary>
		/// EnemyInfo is left at its default value here.
		/// </summary>
		public DelayedSpawnInfo() {
			SpawnCallback = null;
			TimeRemaining = 0f;
			Parent = null;
		}

		/// <summary>
		/// Parent is not assigned here, so it stays null.
		/// </summary>
		public DelayedSpawnInfo(float time, EnemyInfo info, Action<Enemy> spawnCallback = null) {
			EnemyInfo = info;
			TimeRemaining = time;
			SpawnCallback = spawnCallback;
		}

		#endregion Constructors 
	}

	public class SliceInfo {
		#region Properties (8) 

		public Vector2 AnimationFlipOffset { get; set; }

		public Vector2 AnimationOffset { get; set; }

		public Rectangle SliceOffset { get; set; }

		public Rectangle SrcRect { get; set; }

		public Texture2D Texture { get; set; }

		public string Key { get; set; }

		public SliceInfoType InfoType { get; set; }

		public Type EnemyType { get; set; }

		#endregion Properties 

		#region Constructors (1) 

		/// <summary>
		/// Only InfoType is set; the other properties keep their defaults until they are assigned.
		/// </summary>
		public SliceInfo(SliceInfoType infoType) {
			InfoType = infoType;
		}

		#endregion Constructors 
	}
}
