/*
 * Runs one short pooled sprite effect, optionally paired with a light sprite, from setup through
 * per-frame update and drawing. Initialize by type picks a pooled animation and hands it to the
 * general Initialize, which resets most per-use state and starts playback. Update then counts down
 * the delay, moves the effect and reports whether it is still alive, while Draw wraps the sprite
 * in PreDraw and PostDraw to switch blending. Deactivate hands the animations back to the pool,
 * and because fields are reassigned on each Initialize one instance can serve successive effects.
 */
using System;
using welsalor.common;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Graphics
{
	public class AnimatedEffect
	{
		public Animation2D Animation;
		public Animation2D LightAnimation;
		public BlendType Blending;
		public IRideController Controller;
		public bool DisposeAnimation;
		/// <summary>
		/// Sum of elapsedTime since Initialize, reset when the critical-hit loop starts; drives the
		/// timed endings in Update.
		/// </summary>
		private float ElapsedPlaytime;
		/// <summary>
		/// Mirror flag passed to Animation.Draw; only Cold_Breath changes it, from the player's
		/// facing.
		/// </summary>
		private bool flip;
		public bool PlayWhenFrozen; //for elixir effects
		public Vector2 Position;
		public float Rotation;
		/// <summary>
		/// When set, Update snaps Position to the local player each frame instead of applying
		/// Controller.
		/// </summary>
		private bool trackPlayer;
		public AnimatedEffectType Type;
		/// <summary>
		/// Countdown in elapsedTime units; while positive, Update holds the effect still and Draw
		/// skips it.
		/// </summary>
		public float Delay;
		public bool IsBG;
		public bool IsLightsource;
		float LightScale;
		/// <summary>
		/// Returns the animations to the pool only when this effect owns them, then clears both
		/// references, so Update or Draw afterwards needs a fresh Initialize.
		/// </summary>
		public void Deactivate()
		{
			if( DisposeAnimation )
			{
				Database.EnqueueAnimation( Animation );
				if( IsLightsource )
					Database.EnqueueAnimation( LightAnimation );
			}
			Animation = null;
			LightAnimation = null;
		}

		/// <summary>
		/// Controller is assigned after the call because the general Initialize clears it.
		/// </summary>
		public void Initialize( AnimatedEffectType type, Vector2 position, IRideController controller)
		{
			Initialize(type, position);
			Controller = controller;
		}

		Action<SpriteBatch, AnimatedEffect> _drawOverride;
		/// <summary>
		/// Resets the per-use state and starts the given animation with callback passed to Play.
		/// SoundKey is cleared here, so a caller wanting a sound sets it afterwards together with a
		/// positive delay, since Update plays it only when that delay runs out.
		/// </summary>
		public void Initialize(Animation2D animation, Vector2 position, AnimatedEffectType type = AnimatedEffectType.None
			, bool disposeAnimation = true, float delay = 0.0f, Action callback = null, bool isBG = false, Action<SpriteBatch, AnimatedEffect> drawOverride = null)
		{
			
			Delay = delay;
			Blending = BlendType.Normal;
			DisposeAnimation = disposeAnimation;

			Controller = null;
			Type = type;
			Position = position;
			trackPlayer = false;
			flip = false;
			ElapsedPlaytime = 0.0f;

			Animation = animation;
			Animation.Play( false, callback);
				
			Rotation = 0;

			IsBG = isBG;

			IsLightsource = false;
			_drawOverride = drawOverride;
			SoundKey = null;
            // Hit effects get a light sprite at half scale.
            switch (Type)
            {
                case AnimatedEffectType.Hit:
                    InitiliazeLightsource(0.5f);
                    break;
            }
			// trackPlayer is set here for these types because it was just cleared above.
			switch( Type )
			{
				case AnimatedEffectType.Levelup_Effect:
				case AnimatedEffectType.Healing_Effect:

				case AnimatedEffectType.Restore_HP:
				case AnimatedEffectType.Restore_MP:
				case AnimatedEffectType.Restore_ALL:
				case AnimatedEffectType.Cold_Breath:
				case AnimatedEffectType.Shrine_buff:
					trackPlayer = true;
					break;
			}
		}

		/// <summary>
		/// Maps the type to a pooled animation name and forwards to the general Initialize; a type
		/// with no case leaves Animation as the field already holds it.
		/// </summary>
		public void Initialize( AnimatedEffectType type, Vector2 position )
		{
			DisposeAnimation = true;
			switch( type )
			{
				case AnimatedEffectType.Dust_Large:
                    Animation = Database.GetAnimationPooled("fx_dust_large", false);
					break;

				case AnimatedEffectType.Hit:
					Animation = Database.GetAnimationPooled("fx_hit", false);
                    break;
				case AnimatedEffectType.Gold_Pickup:
					Animation = Database.GetAnimationPooled("fx_goldget", false);
					break;
				case AnimatedEffectType.XP_Pickup:
					Animation = Database.GetAnimationPooled("fx_xp2_get", false);
					break;
				case AnimatedEffectType.Mana_Pickup:
					Animation = Database.GetAnimationPooled("fx_mana_get", false);
					break;
				case AnimatedEffectType.Item_Pickup:
					Animation = Database.GetAnimationPooled("fx_itemget", false);
					break;
				case AnimatedEffectType.KeyItem_Pickup:
					Animation = Database.GetAnimationPooled("fx_keyitemget", false);
					break;
				case AnimatedEffectType.Levelup_Effect:
					Animation = Database.GetAnimationPooled("fx_levelup", false);
					trackPlayer = true;
					break;
				case AnimatedEffectType.Healing_Effect:
                    Animation = Database.GetAnimationPooled("fx_healing", false);
					break;
				case AnimatedEffectType.Restore_ALL:
                    Animation = Database.GetAnimationPooled("fx_restore_all", false);
					break;
				case AnimatedEffectType.Restore_HP:
                    Animation = Database.GetAnimationPooled("fx_restore_hp", false);
					break;
				case AnimatedEffectType.Restore_MP:
                    Animation = Database.GetAnimationPooled("fx_restore_mp", false);
					break;
				case AnimatedEffectType.Shrine_buff:
					Animation = Database.GetAnimationPooled("fx_shrinebuff", false);
					break;
				case AnimatedEffectType.EnemyDeath_Effect:
                    Animation = Database.GetAnimationPooled("fx_enemydeath_flame", false);
					break;
                case AnimatedEffectType.EnemyLargeDeath_Effect:
                    Animation = Database.GetAnimationPooled("fx_bigflame", false);
                    break;

				case AnimatedEffectType.Cold_Breath:
                    Animation = Database.GetAnimationPooled("fx_coldbreath", false);
					break;
				case AnimatedEffectType.Wallslide:
                    Animation = Database.GetAnimationPooled("fx_wallslide", false);
					break;
				case AnimatedEffectType.Land:
                    Animation = Database.GetAnimationPooled("fx_land", false);
					break;
				case AnimatedEffectType.Jump:
                    Animation = Database.GetAnimationPooled("fx_jump", false);
					break;
				case AnimatedEffectType.Watersplash:
                    Animation = Database.GetAnimationPooled("fx_watersplash", false);
					break;
				case AnimatedEffectType.WatersplashOut:
                    Animation = Database.GetAnimationPooled("fx_watersplashout", false);
					break;
				case AnimatedEffectType.WendigoImpact:
                    Animation = Database.GetAnimationPooled("fx_wendigo_impact", false);
					break;
				case AnimatedEffectType.WendigoLand:
                    Animation = Database.GetAnimationPooled("fx_wendigo_land", false);
					break;
				case AnimatedEffectType.Water_Bubble:
                    Animation = Database.GetAnimationPooled("fx_waterbubble", false);
					break;
				case AnimatedEffectType.Elixir_hp:
					// Elixir effects keep animating while the world is frozen; the general
					// Initialize does not reset this flag.
					PlayWhenFrozen = true;
                    Animation = Database.GetAnimationPooled("fx_elixir_hp", false);
					break;
				case AnimatedEffectType.Elixir_mp:
					PlayWhenFrozen = true;
                    Animation = Database.GetAnimationPooled("fx_elixir_mp", false);
					break;
				// Enemies
				case AnimatedEffectType.EnemyAshes:
                    Animation = Database.GetAnimationPooled("fx_dustpile", false);

					break;

                // Spells/abilities //

                case AnimatedEffectType.Spell_groundfire:
                    Animation = Database.GetAnimationPooled("spell_molotov_flame_start", false);
                    break;
				case AnimatedEffectType.CriticalHit:
					Animation = Database.GetAnimationPooled( "fx_critical_in", false );
                    break;
			}

			// The general Initialize resets Rotation and Blending, so the Hit adjustments below
			// must come after this call.
			Initialize(Animation, position, type);

			switch( type )
			{
				case AnimatedEffectType.Hit:
					Blending = BlendType.Normal;
					// Results 0 to 3 pick a quarter turn; any other value leaves Rotation at 0
					// from the reset.
					int random = welsalor.common.Utility.RandomBetween( 0, 4 );
					switch( random )
					{
						case 0:
							Rotation = 0f;
							break;
						case 1:
							Rotation = MathHelper.PiOver2;
							break;
						case 2:
							Rotation = MathHelper.Pi;
							break;
						case 3:
							Rotation = MathHelper.Pi + MathHelper.PiOver2;
							break;
					}
					break;
			}
		}

		public string SoundKey;
		public float SoundVolume, SoundPitch;

		/// <summary>
		/// Takes a pooled light animation, halves its playback speed and starts it; Update advances
		/// it only while IsLightsource is set.
		/// </summary>
		public void InitiliazeLightsource(float scale)
		{
			IsLightsource = true;
			LightScale = scale;
			LightAnimation = Database.GetAnimationPooled("fx_lightSource", false);
			LightAnimation.PlaybackSpeed = 0.5f;
			LightAnimation.Play();
		}

		/// <summary>
		/// Returns true while the effect should stay alive. While Delay is positive it returns true
		/// without animating; on the update it reaches zero it plays SoundKey at Position and
		/// carries on. A frozen world returns false unless PlayWhenFrozen is set.
		/// </summary>
		public bool Update( float elapsedTime )
		{
            if (Delay > 0.0f)
			{
				Delay -= elapsedTime;
				if( Delay <= 0.0f )
				{
					if( !string.IsNullOrEmpty( SoundKey ) )
					{
						SoundHelper.PlayPositional( SoundKey, Position, SoundVolume, SoundPitch, 400f );
					}
				}
				else
				{
					return true;
				}
			}
			if( !PlayWhenFrozen && GlobalShare.FreezeWorld )
			{
				return false;
			}
			ElapsedPlaytime += elapsedTime;
			Animation.Update( elapsedTime );
			if (IsLightsource)
				LightAnimation.Update(elapsedTime);

			// Tracking takes priority, so a tracked effect ignores Controller.Velocity.
			if( trackPlayer )
			{
				Position = GlobalShare.LocalPlayer.Position;
				switch( Type )
				{
					case AnimatedEffectType.Cold_Breath:
						if( trackPlayer )
						{
							// The offset uses flip from the previous update before refreshing it;
							// facing right with flip false gives X + 3 and Y - 17, and crouching
							// adds 4 or sliding adds 10 to Y.
							Position.Y -= 17;
							Position.X += flip ? -14 : 3;
							flip = GlobalShare.LocalPlayer.Facing == Direction.Left;
							if( GlobalShare.LocalPlayer.Movement == MovementState.Crouch )
							{
								Position.Y += 4;
							}
							else if( GlobalShare.LocalPlayer.Movement == MovementState.Sliding )
							{
								Position.Y += 10;
							}
							else if( GlobalShare.LocalPlayer.Movement == MovementState.Walking )
							{
								Position.X += flip ? 0 : -1;
								Position.Y -= 1;
							}
							// After frame 3 the breath stops following and stays where it last
							// was.
							if( Animation.CurrentFrame > 3 )
							{
								trackPlayer = false;
							}
						}
						break;
				}
			}

			else if( Controller != null )
			{
				Position += Controller.Velocity;
			}

			switch(Type)
			{
				case AnimatedEffectType.CriticalHit:
					// The intro plays once and is then replaced by a pooled loop with the timer
					// reset; the loop ends the effect once ElapsedPlaytime passes 0.4.
					if (Animation.Info.Name == "fx_critical_in") 
					{
						if (Animation.IsFinished) 
						{
							Animation = Database.GetAnimationPooled ("fx_critical_loop", false);
							Animation.Play ();
							ElapsedPlaytime = 0;
						}
					} 
					else
					{
						if (ElapsedPlaytime > 0.4f)
							return false;
					}
					break;

                case AnimatedEffectType.EnemyLargeDeath_Effect:
                    // The name check makes the swap to the dying flame happen once, on the first
                    // update after 0.2 has elapsed.
                    if (ElapsedPlaytime > 0.2f && Animation.Info.Name == "fx_bigflame")
                    {
                        Animation = Database.GetAnimationPooled("fx_bigflamedie", false);
                        Animation.Play();
                    }
                    break;

                case AnimatedEffectType.EnemyDeath_Effect:
                    // Rises a fixed 0.4 per update, independent of elapsedTime.
                    Position.Y -= 0.4f;
                    break;

                case AnimatedEffectType.Water_Bubble:
                    // Rises 0.5 per update and ends as soon as its position leaves a water tile.
                    Position.Y -= 0.5f;
                    if (GlobalShare.World.GetTileType(Position) != TileType.Water)
                        return false;
                    break;
			}
			// Otherwise the effect lives until the current animation finishes.
			return !Animation.IsFinished;
		}

		/// <summary>
		/// For any non-Normal blend, ends the caller's batch and restarts it in Immediate mode with
		/// the matching blend state and the current camera matrix; Normal leaves the batch
		/// untouched.
		/// </summary>
		public void PreDraw( SpriteBatch spriteBatch )
		{
			Matrix mat = GlobalShare.CurrentMatrix;
			switch( Blending )
			{
				case BlendType.Additive:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, null, mat);
					break;
				case BlendType.Screen:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, Layer.Screen, SamplerState.PointClamp, null, null, null, mat );
					break;
				case BlendType.Lighten:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, Layer.Lighten, SamplerState.PointClamp, null, null, null, mat );
					break;
				case BlendType.Darken:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, Layer.Darken, SamplerState.PointClamp, null, null, null, mat );
					break;
				case BlendType.Multiply:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, Layer.Multiply, SamplerState.PointClamp, null, null, null, mat );
					break;
				case BlendType.Multiply2x:
					spriteBatch.End();
					spriteBatch.Begin( SpriteSortMode.Immediate, Layer.Multiply2x, SamplerState.PointClamp, null, null, null, mat );
					break;
			}
		}

		/// <summary>
		/// Needs a begun sprite batch and draws nothing while delayed; Wallslide draws at 0.8 alpha
		/// and the fx_hit2 Hit variant at 0.5 by scaling white.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch )
		{
			if (Delay > 0.0f) 
				return;
			
			float falpha = 1f;
			if( Type == AnimatedEffectType.Wallslide )
			{
				falpha = 0.8f;
			}
			if( Type == AnimatedEffectType.Hit && Animation.Info.Name == "fx_hit2" )
			{
				falpha = 0.5f;
			}
			PreDraw( spriteBatch );
			// An override replaces only the animation draw and still runs inside the blend switch.
			if( _drawOverride != null )
			{
				_drawOverride( spriteBatch, this );
			}
			else
			{
				Animation.Draw( spriteBatch, Position.Truncate( ), flip, Rotation, Color.White * falpha );
			}
			PostDraw( spriteBatch );
		}

		/// <summary>
		/// Assumes LightAnimation is set, which holds only when IsLightsource was set since the
		/// last Initialize; flip and rotation are ignored.
		/// </summary>
		public void DrawLightsource( SpriteBatch spriteBatch )
		{
			LightAnimation.Draw(spriteBatch, Position.Truncate(), false, 0f, Color.White, LightScale);
		}

		/// <summary>
		/// After any non-Normal blend the batch is restarted as Deferred alpha blending with the
		/// current matrix, so the caller's batch is expected to use those settings.
		/// </summary>
		public void PostDraw( SpriteBatch spriteBatch )
		{
			Matrix mat = GlobalShare.CurrentMatrix;
			if( Blending != BlendType.Normal )
			{
				spriteBatch.End();
				spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, mat);
			}
		}
	}
}
