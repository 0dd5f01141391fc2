/*
 * Stationary pod that uses the Spawner timer to release BigFly enemies every three to five
 * seconds, with at most four alive at once. The base Update plays the open animation and passes
 * SpawnEnemy as its callback. SpawnEnemy places the fly beside the pod, plays the close sound and
 * replays the spawn animation. UpdateState then returns to the idle animation once any other
 * animation has finished.
 */
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Animation2D = Chasm.Graphics.Animation2D;
using Chasm.Gameplay;
using Color = Microsoft.Xna.Framework.Color;

namespace Chasm.Gameplay
{
	[welsalor.common.Debug.Category("Catacombs")]
	public class BigFlyPod : Spawner
	{
		Animation2D IdleAnimation;

		public BigFlyPod()
			: base()
		{
			SpawnerType = typeof(BigFly);
			SpawnFrequencyMin = 3;
			SpawnFrequencyMax = 5;
			SpawnMax = 4;
			
			this.InitializeBody(20, 13);
			this.DefaultState = EnemyState.Idle;
			BloodColor1 = new Color(165, 101, 97);
			BloodColor2 = new Color( 210, 153, 120 );
						
		}

		protected override void LoadAnimations() {
			base.LoadAnimations();
			IdleAnimation = Database.GetAnimationPooled("flypod_idle",false);
			SpawnAnimation = Database.GetAnimationPooled("flypod_open", false);
		}

		public override void Initialize(EnemyInfo info) {
			base.Initialize(info);
			PlayAnimation(IdleAnimation,null,false);

		}

		public override void SpawnEnemy()
		{
			// The spawn point sits 9 left of and 6 above the pod, and facing right adds 16. With
			// the pod at X=100, the fly appears at 91 when facing left or 107 when facing right.
			var spawnPosition = new Vector2(Position.X - 9, Position.Y - 6);
			if (Facing == Direction.Right) {
				spawnPosition.X += 8 * 2;
			}
			SpawnInfo.SpawnPosition = spawnPosition; 
			GlobalShare.World.SpawnManager.Spawn(SpawnInfo,this);
			SoundHelper.PlayPositional(SoundNames.BIG_FLY_POD_CLOSE,Position,0.5f,0,400);
			PlayAnimation(SpawnAnimation,null, true);
			
		}
		
		public override void StartSpawnEnemy() {
			SoundHelper.PlayPositional(SoundNames.BIG_FLY_POD_OPEN, Position, 0.35f, 0.25f, 400);
		}
		
		protected override Chasm.Gameplay.EnemyState UpdateState(float elapsed) {
			if (CurrentAnimation.IsFinished) {
				if (CurrentAnimation != IdleAnimation) {
					PlayAnimation(IdleAnimation, null, false);
				}				
			}
			return base.UpdateState(elapsed);

		}
	}
}
