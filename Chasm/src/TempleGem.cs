/*
 * A gem pickup drawn at fixed room coordinates. Until it is taken, it shows a light column,
 * glowing ground effects, rising light streaks and a humming loop. When the local player's hit box
 * touches the 16 by 16 area at gemPos, it stores "key_shadowgem" in the save state, gives that
 * item, stops the hum and fires shake, sound and dust effects. pickedUp, read from the save in
 * Loaded, switches Update and Draw between the active and spent looks, and the column then fades
 * out. Loaded creates the animations and the streak list, so it must run before Update or Draw.
 */
using welsalor.common.Debug;
using Chasm.Graphics;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Chasm
{
	[Category("Quest")]
	public class TempleGem : GenericProp
	{
		/// <summary>
		/// LightStreak is a struct, so the update loop copies each element, changes it and writes
		/// it back into the list.
		/// </summary>
		private struct LightStreak
		{
			public int Variation;
			public Vector2 Position;
			public float Speed;
		}

		const int MaxStreaks = 10;
		/// <summary>
		/// Streaks spawn at Y 143 and are removed once they rise above Y 63, an 80-pixel climb.
		/// </summary>
		const int streakMinY = 63;
		const int streakSpawnY = 143;
		/// <summary>
		/// The same coordinates are used for the pickup hit test and for drawing the gem.
		/// </summary>
		Vector2 gemPos = new Vector2( 176, 104 );
		/// <summary>
		/// This one string serves both as the save variable and as the item id given to the player.
		/// </summary>
		private string saveKey = "key_shadowgem";

		bool pickedUp;
		List<LightStreak> streaks;
		float nextStreak;
		float columnAlpha;
		Animation2D gemAnimation, columnAnimation, particle1Animation, particle2Animation, particle3Animation;
		Animation2D groundFxOffAnimation, groundFxOnAnimation;
		SoundEmitter humLoop;
		public override bool IsCollidable { get { return false; } }
		public TempleGem()
			: base()
		{
			humLoop = new SoundEmitter( SoundNames.REACTOR_LOOP_3, 1f, 0.6f, true, true, 400f );
		}

		public override void Loaded()
		{
			base.Loaded();

			pickedUp = GlobalShare.WorldSaveState.GetBoolValue( saveKey );
			// The column starts at 0.85 alpha while the gem is present and is hidden once it has
			// been taken.
			if ( !pickedUp )
				columnAlpha = 0.85f;
			else
				columnAlpha = 0f;
			gemAnimation = Database.GetAnimationPooled( "prop_shadowgem" );
			columnAnimation = Database.GetAnimationPooled( "prop_shadowgem_column" );
			particle1Animation = Database.GetAnimationPooled( "prop_shadowgem_particle1", false );
			particle2Animation = Database.GetAnimationPooled( "prop_shadowgem_particle2", false );
			particle3Animation = Database.GetAnimationPooled( "prop_shadowgem_particle3", false );
			groundFxOffAnimation = Database.GetAnimationPooled( "prop_shadowgem_groundfx_off", false );
			groundFxOnAnimation = Database.GetAnimationPooled( "prop_shadowgem_groundfx" );
			humLoop.Loaded();
			// The hum plays only while the gem is still there.
			if ( !pickedUp )
				humLoop.Play();

			// The list is rebuilt on every load. nextStreak starts at its default 0, so the first
			// streak appears on the first update.
			streaks = new List<LightStreak>();
		}

		public override void Deactivate()
		{
			humLoop.Deactivate();
			base.Deactivate();
		}

		public override void Pause( bool paused )
		{
			humLoop.TogglePause( paused );

			base.Pause( paused );
		}

		public override void Update( float elapsedTime )
		{
			base.Update( elapsedTime );

			humLoop.Update( elapsedTime, Position );

			columnAnimation.Update( elapsedTime );
			if ( pickedUp && columnAlpha > 0f )
			{
				// The column fades at 2.75 per second, so from 0.85 it is gone in about 0.31 s,
				// then clamps at 0.
				columnAlpha -= elapsedTime * 2.75f;
				if ( columnAlpha <= 0f )
					columnAlpha = 0f;
			}
			if ( !pickedUp )
			{
				groundFxOnAnimation.Update( elapsedTime );
				gemAnimation.Update( elapsedTime );
				nextStreak -= elapsedTime;
				if ( nextStreak <= 0f )
				{
					// Create a new streak
					LightStreak l = new LightStreak();
					l.Speed = Utility.RandomBetween( 0.5f, 1.5f );
					l.Variation = Utility.RandomBetween( 1, 3 );
					// Streaks start at a random X from 167 to 200, around the gem.
					l.Position = new Vector2( Utility.RandomBetween( 167, 200 ), streakSpawnY );
					streaks.Add( l );

					// Reset the next streak timer
					nextStreak = Utility.RandomBetween( 0.18f, 0.4f );
				}
				// The loop runs backwards, so RemoveAt doesn't shift the elements it still has to
				// visit.
				for ( int i = streaks.Count - 1; i > -1; i-- )
				{
					LightStreak s = streaks[i];
					// Speed is pixels per frame, not scaled by elapsedTime. At speed 1, a streak
					// takes 80 frames to climb from 143 to 63.
					s.Position = new Vector2( streaks[i].Position.X, streaks[i].Position.Y - streaks[i].Speed );
					if ( s.Position.Y < streakMinY )
						streaks.RemoveAt( i );
					else
						streaks[i] = s;
				}
				// The hit test runs only while the gem hasn't been taken, so the pickup happens
				// once per load.
				if ( Utility.CollideRectangles( GlobalShare.LocalPlayer.HitBox, new Rectangle( ( int )gemPos.X, ( int )gemPos.Y, 16, 16 ) ) )
				{
					GlobalShare.WorldSaveState.SetVarible( saveKey, true );
					GlobalShare.LocalPlayer.AddItem( saveKey, 1 );
					GlobalShare.World.AnimatedEffectManager.Add( AnimatedEffectType.KeyItem_Pickup, gemPos.Add( 8, 14 ) );
					SoundHelper.Play( SoundHelper.SoundEffectType.PickupItem );
					SoundHelper.Play( SoundNames.REACTOR_POWER_SWITCHOFF, 0.5f, -0.1f );
					humLoop.Stop();
					pickedUp = true;
					GlobalShare.Camera.CameraShake( 1.5f, 80f, 2 );
					// Dust falls at three fixed room points together with the camera shake.
					GlobalShare.World.ParticleManager.AddDirtEffect( new Vector2( 88, 33 ) );
					GlobalShare.World.ParticleManager.AddDirtEffect( new Vector2( 268, 33 ) );
					GlobalShare.World.ParticleManager.AddDirtEffect( new Vector2( 171, 68 ) );
				}
			}
		}

		public override void Draw( SpriteBatch sb )
		{
			if ( columnAlpha > 0f )
			{
				sb.StartAdditive( null );
				columnAnimation.Draw( sb, new Vector2( 163, 60 ), false, 0f, Color.White * columnAlpha );
				sb.EndAdditive();
			}
			if ( !pickedUp )
			{
				// The top ground effect is rotated by Pi, upside down. The bottom one is drawn
				// upright.
				groundFxOnAnimation.Draw( sb, new Vector2( 191, 55 ), false, MathHelper.Pi, Color.White );
				groundFxOnAnimation.Draw( sb, new Vector2( 177, 152 ) );
				for ( int i = 0; i < streaks.Count; i++ )
				{
					// The value of Variation picks the particle sprite. Any value other than 1, 2
					// or 3 is not drawn.
					switch ( streaks[i].Variation )
					{
						case 1:
							particle1Animation.Draw( sb, streaks[i].Position );
							break;
						case 2:
							particle2Animation.Draw( sb, streaks[i].Position );
							break;
						case 3:
							particle3Animation.Draw( sb, streaks[i].Position );
							break;
					}
				}
				gemAnimation.Draw( sb, gemPos );
			}
			else
			{
				// After pickup, the same two positions and rotation show the unlit ground effect.
				groundFxOffAnimation.Draw( sb, new Vector2( 191, 55 ), false, MathHelper.Pi, Color.White );
				groundFxOffAnimation.Draw( sb, new Vector2( 177, 152 ) );
			}

			base.Draw( sb );
		}
	}
}
