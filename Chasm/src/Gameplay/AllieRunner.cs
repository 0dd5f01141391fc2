/*
 * Runs one allie as a long-running world event. Spawn initializes the allie at a position, marks
 * the runner active, registers it with the world and plays a spawn effect. After that, each Update
 * advances the allie and DrawForeground draws it. The run ends when the allie's update reports it
 * dead or when a room change clears IsActive.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class AllieRunner<T> : LongRunningEvent where T : Allie
	{
		private T _allie;
		float _timer = 100;

		public AllieRunner(T familiar)
		{
			_allie = familiar;
		}

		public void Spawn(Vector2 pos)
		{
			// The IsActive guard keeps a second Spawn call from initializing the allie again or
			// registering this runner twice while it is still running.
			if (!IsActive)
			{
				EnemyInfo inf = new EnemyInfo();
				inf.SpawnPosition = pos;

				// Spawn family enemy
				_allie.Initialize(inf);			
				IsActive = true;
				GlobalShare.World.AddLongRunningEvent(this);

				// Spawn FX
				GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_shrinebuff"), _allie.Position);
			}
		}

		public override void RoomChanged()
		{
			IsActive = false;
		}

		public override void Update(float elapsed)
		{

			// Update familiar, if any
			bool alive = _allie.Update(elapsed);

			// A false return from the allie's update, or IsActive already cleared by RoomChanged,
			// ends the run. The smoke effect is placed at the allie's last position.
			if (alive == false || _timer < 0 || IsActive == false)
			{
				IsActive = false;
				// Spawn despawn FX
				GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_mediumsmokeparticle"), _allie.Position);

			}
		}

		public override void DrawBackground(SpriteBatch sb)
		{

		}

		public override void DrawForeground(SpriteBatch sb)
		{
			_allie.Draw(sb);
		}
	}
}
