/*
 * A stationary enemy with Speed 0 that spawns Rat enemies, up to three, at random intervals of 1.5
 * to 3.5. The spawning settings are read by the Spawner base class, and this class only keeps the
 * nest's animation returning to idle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
	public class RatsNest : Spawner
	{
		public RatsNest()
			: base()
		{
			Type = EnemyType.RatsNest;
			MaxHP = 15;
			ATT = 3;
			DEF = 0;
			Speed = 0f;
			XP = 15;
			MaxGoldDrop = 4;

			SpawnerType = typeof(Rat);
			SpawnFrequencyMin = 1.5f;
			SpawnFrequencyMax = 3.5f;
			SpawnMax = 3;

			SpawnAnimation = Database.GetAnimation("ratsnest_rattle");

			InitializeBody(20, 13);
			DefaultState = EnemyState.Idle;
			IdleAnimation = Database.GetAnimation("ratsnest_idle");

			PixelEffectHitCount = 30;
			BloodColor1 = new Color(165, 101, 97);
			BloodColor2 = new Color(210, 153, 120);
			// The slice texture is cut from the top-left 26x18 region of the idle animation's
			// texture, which breaks into 10 shards.
			CreateSliceTexture(IdleAnimation.Texture, new Rectangle(0, 0, 26, 18), SliceType.Shard);
			SliceShards = 10;
		}

		public override void Initialize(EnemyInfo info)
		{
			// The idle animation is started before base initialization, so CurrentAnimation is set
			// before UpdateState reads it.
			PlayAnimation(IdleAnimation);
			base.Initialize(info);
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			// Once an animation such as the rattle has finished, idle is started again, and then
			// the base class decides the state.
			if (CurrentAnimation.IsFinished)
				PlayAnimation(IdleAnimation);

			return base.UpdateState(elapsed);
		}
	}
}
