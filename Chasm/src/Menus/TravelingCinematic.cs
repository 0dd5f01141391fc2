/*
 * Plays a five-scene travel cutscene and then hands the player to the surface world. Show resets
 * the state and has to be called to start it. Update first runs a short black delay that starts
 * the music, then moves each scene through FadeIn, Wait, FadeOut and FadedWait on the countdown
 * sceneTime. After scene 5, a second black delay ends in Exit, which clears the menus, switches
 * the world, sets the spawn point and saves. Draw reads currentScene, sceneState and fadeAlpha, as
 * set by Update, to pick the scene's layers and the strength of the black overlay.
 */
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Graphics;
namespace Chasm.Menus
{
	public class TravelingCinematic : UIComponentList
	{
		private enum SceneState
		{
			FadeIn,
			Wait,
			FadeOut,
			FadedWait
		}

		/// <summary>
		/// Durations use the same units as elapsedTime, which Update subtracts from sceneTime.
		/// </summary>
		private const float FadeInMax = 2.25f;
		private const float FadeOutMax = 2.25f;

		/// <summary>
		/// The final scene uses these two values in place of WaitMax and FadeOutMax.
		/// </summary>
		private const float FadeOutMaxFinal = 2.75f;

		private const float WaitMax = 1.7f;

		private const float WaitMaxFinal = 1.5f;

		private const float FadedWaitMax = 0.15f;

		private readonly Animation2D playerWalkAnimation;
		private readonly Animation2D playerSleepAnimation;
		private readonly Animation2D playerWindWalkAnimation;
		private readonly Animation2D campfireAnimation;
		private readonly Animation2D shootingStarAniamtion;
		private readonly Animation2D starryskyAnimation;

		private readonly Chasm.Graphics.SnowEffect scene4SnowEffect;
		private readonly Chasm.Graphics.SnowEffect loadingSnowEffect;
		private readonly Chasm.Graphics.SnowEffect loadingSnowEffectBG;

		private RoomTemplate travel1;
		private RoomTemplate travel2;
		private RoomTemplate travel3;
		private RoomTemplate travel4;
		private RoomTemplate travel5;

		/// <summary>
		/// While either delay is positive, the scene timer is paused and Draw only fills the screen
		/// black.
		/// </summary>
		private float initialWait;
		private float postWait;
		private float sceneTime;
		/// <summary>
		/// Opacity of the black overlay: 1 is fully black and 0 is clear.
		/// </summary>
		private float fadeAlpha;

		/// <summary>
		/// Scene number, 1 to 5, which selects both the update branch and the draw case.
		/// </summary>
		private int currentScene;
		private SceneState sceneState;

		/// <summary>
		/// Vector2.Zero means no star has been placed yet.
		/// </summary>
		private Vector2 shootingStarPos;
		/// <summary>
		/// Countdown to the next shooting star; it starts at 0, so the first star fires on the
		/// first scene-3 update.
		/// </summary>
		private float shootStarNext;

		public TravelingCinematic()
		{
			// All five templates and their layers are loaded here, so changing scenes needs no
			// loading.
			travel1 = Loader.LoadRoomTemplate("travelscene_1", true);
			Loader.LoadTileLayers(travel1);

			travel2 = Loader.LoadRoomTemplate("travelscene_2", true);
			Loader.LoadTileLayers(travel2);

			travel3 = Loader.LoadRoomTemplate("travelscene_3", true);
			Loader.LoadTileLayers(travel3);

			travel4 = Loader.LoadRoomTemplate("travelscene_4", true);
			Loader.LoadTileLayers(travel4);

			travel5 = Loader.LoadRoomTemplate("travelscene_5", true);
			Loader.LoadTileLayers(travel5);

			playerWalkAnimation = Database.GetAnimationPooled("player_run", false);
			playerWalkAnimation.Play();

			playerWindWalkAnimation = Database.GetAnimationPooled("player_windwalk", false);
			playerWindWalkAnimation.Play();

			playerSleepAnimation = Database.GetAnimationPooled("player_sitting_sleeping", false);
			playerSleepAnimation.Play();

			campfireAnimation = Database.GetAnimationPooled("prop_campfire_fire", false);
			campfireAnimation.Play();

			// The shooting star is not started here; Update plays it each time it picks a new
			// position.
			shootingStarAniamtion = Database.GetAnimationPooled("bg_travel_shootingstar", false);
			starryskyAnimation = Database.GetAnimationPooled("bg_travel_starrysky", false);
			starryskyAnimation.Play();

			scene4SnowEffect = new Chasm.Graphics.SnowEffect();
			// The scene-4 snow follows the global wind. The two loading-scene effects ignore it,
			// and the background one gets a random opacity between 0.2 and 0.6, chosen once.
			scene4SnowEffect.Bounds = new Rectangle(0, 32, GlobalShare.NativeResolution.X, 130);
			scene4SnowEffect.Position = new Vector2(GlobalShare.NativeResolution.X / 2, GlobalShare.NativeResolution.Y / 2);
			scene4SnowEffect.MaxSnowflakes = 80;
            scene4SnowEffect.FallVelocityMin = 0.65f;
            scene4SnowEffect.FallVelocityMax = 0.85f;
			scene4SnowEffect.WindDampening = 1.0f;
			scene4SnowEffect.MaxRandomSpeed = 0.4f;
			scene4SnowEffect.Opacity = 1.0f;
			scene4SnowEffect.Initialize(null);
			scene4SnowEffect.IgnoreGlobalWind = false;

			loadingSnowEffect = new Chasm.Graphics.SnowEffect();
			loadingSnowEffect.Bounds = new Rectangle(0, 32, GlobalShare.NativeResolution.X, 130);
			loadingSnowEffect.Position = new Vector2(GlobalShare.NativeResolution.X / 2, GlobalShare.NativeResolution.Y / 2);
			loadingSnowEffect.MaxSnowflakes = 180;
			loadingSnowEffect.FallVelocityMin = 0.65f;
			loadingSnowEffect.FallVelocityMax = 0.85f;
			loadingSnowEffect.WindDampening = 1.0f;
			loadingSnowEffect.MaxRandomSpeed = 0.4f;
			loadingSnowEffect.Opacity = 1.0f;
			loadingSnowEffect.Initialize(null);
			loadingSnowEffect.IgnoreGlobalWind = true;

			loadingSnowEffectBG = new Chasm.Graphics.SnowEffect();
			loadingSnowEffectBG.Bounds = new Rectangle(0, 32, GlobalShare.NativeResolution.X, 130);
			loadingSnowEffectBG.Position = new Vector2(GlobalShare.NativeResolution.X / 2, GlobalShare.NativeResolution.Y / 2);
			loadingSnowEffectBG.MaxSnowflakes = 130;
			loadingSnowEffectBG.FallVelocityMin = 0.55f;
			loadingSnowEffectBG.FallVelocityMax = 0.65f;
			loadingSnowEffectBG.WindDampening = 1.0f;
			loadingSnowEffectBG.MaxRandomSpeed = 0.4f;
			loadingSnowEffectBG.Opacity = Utility.RandomBetween(0.2f, 0.6f);
			loadingSnowEffectBG.Initialize(null);
			loadingSnowEffectBG.IgnoreGlobalWind = true;
		}

		public void Show()
		{
			// Starts fully black (fadeAlpha 1) at the beginning of scene 1's fade-in, behind a
			// 0.25 black delay.
			Active = true;

			sceneState = SceneState.FadeIn;
			sceneTime = FadeInMax;

			currentScene = 1;
			fadeAlpha = 1.0f;
			initialWait = 0.25f;
			postWait = 0.0f;
		}

		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);

			// The walk animations advance every frame in every scene, so they keep running between
			// scenes.
			playerWalkAnimation.Update(elapsedTime);
			playerWindWalkAnimation.Update(elapsedTime);

			if (currentScene == 3)
			{
				playerSleepAnimation.Update(elapsedTime);
				campfireAnimation.Update(elapsedTime);

				starryskyAnimation.Update(elapsedTime);

				if (shootingStarAniamtion.IsPlaying)
				{
					shootingStarAniamtion.Update(elapsedTime);
				}

				// The countdown only runs in scene 3, and it places a new star every 1.75.
				shootStarNext -= elapsedTime;

				if (shootStarNext <= 0)
				{
					shootStarNext = 1.75f;

					if (shootingStarPos == Vector2.Zero)
					{
						shootingStarPos = new Vector2(Utility.RandomBetween(33, 342), Utility.RandomBetween(13, 39));
					} else
					{
						Vector2 newShootingStarPos;

						// The position is re-rolled inside x 33 to 342 and y 13 to 39 until it is
						// at least 40 pixels from the last star, so consecutive stars don't appear
						// in the same spot.
						do
                        {
							newShootingStarPos = new Vector2(Utility.RandomBetween(33, 342), Utility.RandomBetween(13, 39));
						} while (Vector2.Distance(newShootingStarPos, shootingStarPos) < 40);

						shootingStarPos = newShootingStarPos;
                    }

					shootingStarAniamtion.Play();
				}
			} else if (currentScene == 4)
			{
				scene4SnowEffect.Update(elapsedTime);
            } else if (currentScene == 5)
            {
				loadingSnowEffect.Update(elapsedTime);
				loadingSnowEffectBG.Update(elapsedTime);
			}

			// The branches are exclusive: the initial delay goes first, then the post delay, and
			// the scene machine only runs when both are zero. The music starts as the initial
			// delay ends.
			if (initialWait > 0.0f)
			{
				initialWait -= elapsedTime;

				if (initialWait <= 0.0f)
				{
					initialWait = 0.0f;
					GlobalShare.MusicPlayer.PlaySong("traveling");
				}
			} else if (postWait > 0.0f)
			{
				postWait -= elapsedTime;

				if (postWait <= 0.0f)
				{
					postWait = 0.0f;
					Exit();
				}
			} else
			{
				sceneTime -= elapsedTime;

				if (sceneState == SceneState.FadeIn)
				{
					// The alpha falls linearly from 1 to 0; for example, with 1.125 of 2.25 left,
					// it is 0.5. In the last frame sceneTime can be slightly negative, which gives
					// a small negative alpha.
					fadeAlpha = sceneTime / FadeInMax;

					if (sceneTime <= 0.0f)
					{
						sceneTime = currentScene == 5 ? WaitMaxFinal : WaitMax;
						sceneState = SceneState.Wait;
					}
				}
				else if (sceneState == SceneState.Wait)
				{
					if (sceneTime <= 0.0f)
					{
						sceneTime = currentScene == 5 ? FadeOutMaxFinal : FadeOutMax;
						sceneState = SceneState.FadeOut;
					}
				}
				else if (sceneState == SceneState.FadeOut)
				{
					// This always divides by FadeOutMax. In scene 5, sceneTime starts at 2.75, so
					// the alpha is 1 - 2.75/2.25 ≈ -0.22, and the overlay stays invisible for the
					// first 0.5 before it darkens.
					fadeAlpha = 1.0f - (sceneTime / FadeOutMax);

					if (sceneTime <= 0.0f)
					{
						sceneTime = FadedWaitMax;
						sceneState = SceneState.FadedWait;
					}
				}
				else if (sceneState == SceneState.FadedWait)
				{
					if (sceneTime <= 0.0f)
					{
						if (currentScene == 5)
						{
							// The state stays FadedWait, and the 0.25 black hold then leads to
							// Exit.
							postWait = 0.25f;
						}
						else
						{
							currentScene++;
							sceneState = SceneState.FadeIn;
							sceneTime = FadeInMax;

							if (currentScene == 5)
							{
								// WindSpeed is set on the SnowEffect class, not on an instance, so
								// the value lasts beyond this cinematic.
								Chasm.Graphics.SnowEffect.WindSpeed = 4.5f;
							}
						}
					}
				}
			}
		}

		private void Exit()
		{
			// Menus are removed and the world is switched before the save data is set and written.
			GlobalShare.Menus.RemoveAll();
			GlobalShare.World.ChangeToSurface();

			Active = false;

			GlobalShare.WorldSaveState.IsNewGame = false;

			GlobalShare.LocalPlayer.SavePosition = new Vector2(878, 168);
			// The save room is taken from RoomInstances index 24, so the overworld must hold at
			// least 25 rooms.
			GlobalShare.LocalPlayer.SaveRoomId = GlobalShare.World.OverWorldManager.RoomInstances[24].Id;
			GlobalShare.WorldSaveState.SaveThread(null);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			// Covers the screen black during both delays and skips all scene drawing.
			if (initialWait > 0.0f || postWait > 0.0f)
			{
				spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack);
				return;
			}

			// Shared player position for the walking scenes.
			Vector2 playerPos = new Vector2(185, 169);

			switch (currentScene)
			{
				case 1:
					{
						// Layers are drawn from the last index down to 0, so layer 0 ends on top.
						for (int a = travel1.TileLayersBackground.Count - 1; a > -1; a--)
						{
							travel1.TileLayersBackground[a].Draw(spriteBatch);
						}
						playerWalkAnimation.Draw(spriteBatch, playerPos);
						break;
					}
				case 2:
					{
						for (int a = travel2.TileLayersBackground.Count - 1; a > -1; a--)
						{
							travel2.TileLayersBackground[a].Draw(spriteBatch);
						}
						playerWalkAnimation.Draw(spriteBatch, playerPos);
						break;
					}
				case 3:
					{
						for (int a = travel3.TileLayersBackground.Count - 1; a > -1; a--)
						{
							// The sky and the star are inserted after the backmost layer and
							// before all the others; with fewer than two layers, they are never
							// drawn. The sky is drawn at x 0 and 320 to span the width.
							if (a == (travel3.TileLayersBackground.Count - 2))
							{
								starryskyAnimation.Draw(spriteBatch, Vector2.Zero);
								starryskyAnimation.Draw(spriteBatch, new Vector2(320f, 0f));

								if (shootingStarAniamtion.IsPlaying)
								{
									shootingStarAniamtion.Draw(spriteBatch, shootingStarPos);
								}
							}

							travel3.TileLayersBackground[a].Draw(spriteBatch);
						}

						playerSleepAnimation.Draw(spriteBatch, new Vector2(151, 168));
						campfireAnimation.Draw(spriteBatch, new Vector2(185, 168));
						break;
					}
				case 4:
					{
						for (int a = travel4.TileLayersBackground.Count - 1; a > -1; a--)
						{
							travel4.TileLayersBackground[a].Draw(spriteBatch);
						}

						playerWalkAnimation.Draw(spriteBatch, playerPos);
						scene4SnowEffect.Draw(spriteBatch);
						break;
					}
				case 5:
					{
						for (int a = travel5.TileLayersBackground.Count - 1; a > -1; a--)
						{
							travel5.TileLayersBackground[a].Draw(spriteBatch);
						}

						loadingSnowEffectBG.Draw(spriteBatch);
						playerWindWalkAnimation.Draw(spriteBatch, playerPos);
						loadingSnowEffect.Draw(spriteBatch);
                        // A 30% white wash over the area between y 24 and 24 pixels from the
                        // bottom lightens the loading scene.
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 24, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y - 48), Color.White * 0.3f);
                        break;
					}
			}

	        // The 28-pixel black bars are drawn over every scene and cover the edges of the
	        // scene-5 wash.
	        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, 28), Color.Black);
	        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, GlobalShare.NativeResolution.Y - 28, GlobalShare.NativeResolution.X, 28), Color.Black);

            // No overlay is drawn in Wait, so the scene is fully visible. In FadedWait, fadeAlpha
            // keeps its last FadeOut value, which is about 1.
            if (sceneState == SceneState.FadeIn || sceneState == SceneState.FadeOut || sceneState == SceneState.FadedWait)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * fadeAlpha);
            }
        }
	}
}
