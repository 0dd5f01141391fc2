using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Chasm.Graphics;
using Chasm.Menus.UI;
using Chasm.Gameplay;

using welsalor.common;
using welsalor.common.Linq;
using welsalor.common.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Chasm.Menus
{
	/// <summary>
	/// Matching cards minigame.
	/// </summary>
	public class MatchingGameMenu : UIPanel
	{
		/// <summary>
		/// Card has been initialized
		/// </summary>
		private bool intialized = false;

		/// <summary>
		/// Cards
		/// </summary>
		private List<MatchingCard> cards;

		/// <summary>
		/// Card selector
		/// </summary>
		private AtlasTexture cardSelectorTexture;

		/// <summary>
		/// Selection index
		/// </summary>
		private Point selectedPosition;

		private float matchSFXdelay;

		/// <summary>
		/// Time left in this game
		/// </summary>
		private float timeLeft;

		/// <summary>
		/// Game is over.
		/// </summary>
		private bool gameOver;

		/// <summary>
		/// Lockout to keep the player pressing A to end
		/// the game and then selecting an option in the main menu.
		/// </summary>
		private float gameOverLockout;

		/// <summary>
		/// Lockout timeout
		/// </summary>
		private float lockedOut;

		/// <summary>
		/// Cached index to comepare the cards to. If the same
		/// their is a match, one will be removed.
		/// </summary>
		private int firstCardIndex;
		/// <summary>
		/// Cached index to comepare the cards to. If the same
		/// their is a match, one will be removed.
		/// </summary>
		private int secondCardIndex;

		/// <summary>
		/// First index picked
		/// </summary>
		private bool pickedFirstCardIndex;
		/// <summary>
		/// Second index picked
		/// </summary>
		private bool pickedSecondCardIndex;

		/// <summary>
		/// The matching game pauses the world.
		/// </summary>
		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Index in the card array of the selected card.
		/// </summary>
		private int CardIndex
		{
			get
			{
				// Row-major index: column 2 on row 1 gives 2 + 1*6 = 8.
				return selectedPosition.X + selectedPosition.Y * Layout.X;
			}
		}

		/// <summary>
		/// Row and Column of cards
		/// </summary>
		private Point Layout = new Point(6, 3);

		public void Show()
		{
			this.Active = true;
			if (intialized == false)
			{
				intialized = true;

				cards = new List<MatchingCard>();

				// Nine pairs make 18 cards, which fill the 6x3 layout exactly.
				for (int i = 0; i < 9; i++)
				{
					// Create a pair
					cards.Add(new MatchingCard(i));
					cards.Add(new MatchingCard(i));
				}
				cardSelectorTexture = Database.TextureAtlas["UI/ui_matchgame_card_selector"];
			}
			ResetGame();
		}

		private void ResetGame()
		{
			gameOver = false;
			// After a round ends, the select button is ignored for 1 s so the press that ended the
			// round does not close the panel.
			gameOverLockout = 1f;
			selectedPosition = new Point(0, 0);
			timeLeft = 45f;

			pickedFirstCardIndex = false;
			pickedSecondCardIndex = false;
			lockedOut = 0;

			for (int i = 0; i < cards.Count; i++)
			{
				// Load resets each card to its back face with no timer, so a replay starts clean.
				cards[i].Load();
			}

			// Positions are assigned after shuffling, so the draw position follows list order and
			// not pair identity.
			cards.Shuffle();

			cards.Shuffle();

			int row = 0;
			int column = 0;
			// Setup the positions
			for (int i = 0; i < cards.Count; i++)
			{
				// Here "row" counts columns: x steps 40 px per card and y steps 50 px each time 6
				// cards are placed.
				int x = 75 + row * 40;
				int y = 43 + column * 50;

				cards[i].DrawPosition = new Vector2(x, y);
				row++;
				if (row >= Layout.X)
				{
					row = 0;
					column++;
				}
			}
		}

		private void Cancel()
		{
			this.Active = false;
		}

		private void GameOver()
		{
			gameOver = true;
			if (AllMatched)
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.MinigameWin);
				GlobalShare.LocalPlayer.AddItem(Database.GetItem("token", true));
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.MinigameLose);
			}
		}

		/// <summary>
		/// Check if all cards are matched.
		/// </summary>
		private bool AllMatched
		{
			get
			{
				int totalCardsMatched = 0;
				for (int i = 0; i < cards.Count; i++)
				{
					if (cards[i].State == MatchingCard.CardState.Matched)
					{
						totalCardsMatched++;
					}
				}
				return totalCardsMatched == cards.Count;
			}
		}

		public override void Update(float elapsedTime, bool focused)
		{
			// The match sound runs outside the game-over check, so it still plays when the last
			// pair ends the round.
			if (matchSFXdelay > 0)
			{
				matchSFXdelay -= elapsedTime;
				if(matchSFXdelay <= 0f)
                {
					SoundHelper.Play(SoundNames.MINIGAME_MATCHCARD, 0.7f);
				}
			}

			if (gameOver)
			{
				gameOverLockout -= elapsedTime;
				// Clear screen
				if (gameOverLockout <= 0f && GlobalShare.InputState.MenuSelect)
				{
					Cancel();
				}
			}
			else
			{
				// Update all the cards to smoothly animate
				for (int i = 0; i < cards.Count; i++)
				{
					cards[i].Update(elapsedTime);
				}

				timeLeft -= elapsedTime;
				// Running out of time does not return, so card comparison below can still run in
				// that frame.
				if (timeLeft <= 0)
				{
					// Out of time, show that the round is over
					GameOver();
				}

				if (pickedSecondCardIndex)
				{
					// Wait for card to finish animating
					// before comparing them.
					if (cards[secondCardIndex].State == MatchingCard.CardState.Front)
					{
						// Reset the cards and the selector
						// to an intial state
						pickedFirstCardIndex = false;
						pickedSecondCardIndex = false;

						// Cards match by their pair Index, not by position.
						if (cards[firstCardIndex].Index == cards[secondCardIndex].Index)
						{
							// Cards are a match, send it to the other side
							cards[firstCardIndex].SetMatched();
							cards[secondCardIndex].SetMatched();

							if (AllMatched)
							{
								// This was the last pair
								GameOver();
							}
							// The 0.4 s delay roughly matches the 0.5 s a matched card stays face
							// up before its effect.
							matchSFXdelay = 0.4f;
						}
						else
						{
							// Lock the input and play error noise.
							// This is so the player can see the two mistakes
							// and then they are automatically flipped back.
							lockedOut = 0.7f;
						}
						return;
					}
					else
					{
						return;
					}
				}

				// While locked out, input is ignored. When the lockout expires, both wrong cards
				// flip back together.
				if (lockedOut > 0f)
				{

					lockedOut -= elapsedTime;
					if (lockedOut <= 0f)
					{
						// Flip back over
						cards[firstCardIndex].Unflip();
						cards[secondCardIndex].Unflip();
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
					}
					return;
				}

				if (GlobalShare.InputState.MenuSelect)
				{
					// Pick cards if selected
					if (pickedFirstCardIndex == false)
					{
						if (cards[CardIndex].State != MatchingCard.CardState.Matched)
						{
							SoundHelper.Play(SoundNames.MINIGAME_FLIPCARD, 1f);
							firstCardIndex = CardIndex;
							pickedFirstCardIndex = true;
							cards[CardIndex].Flip();
						}
						else
						{
							SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
						}
					}
					else if (CardIndex != firstCardIndex && cards[CardIndex].State != MatchingCard.CardState.Matched)
					{
						SoundHelper.Play(SoundNames.MINIGAME_FLIPCARD, 1f);
						secondCardIndex = CardIndex;
						pickedSecondCardIndex = true;
						cards[CardIndex].Flip();
					}
					else
					{
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
					}
				}

				// Change the current selected item
				if (GlobalShare.InputState.MenuRight)
				{
					// move to next position on row
					selectedPosition.X++;

					// if the index is at the end of the x of the cardlayout
					// or if the index is not within the cards array,
					// it might happen on the last row of the cards
					if (selectedPosition.X > Layout.X - 1 || CardIndex > cards.Count - 1)
					{
						selectedPosition.X = 0;
					}
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
				}
				else if (GlobalShare.InputState.MenuLeft)
				{
					selectedPosition.X--;

					if (selectedPosition.X < 0)
					{
						// On a partly filled last row, wrap to its last card
						if (Layout.Y - 1 == selectedPosition.Y && cards.Count % Layout.X != 0)
						{
							selectedPosition.X = cards.Count % Layout.X - 1;
						}
						else
						{
							selectedPosition.X = Layout.X - 1;
						}
					}
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
				}
				else if (GlobalShare.InputState.MenuUp)
				{
					// Go back a row
					selectedPosition.Y--;

					if (selectedPosition.Y < 0)
					{
						selectedPosition.Y = Layout.Y - 1;
                        int CardIndexedPosition = CardIndex;

                        // if the index is at the end of the x of the cardlayout
                        // or if the index is not within the cards array,
                        // it might happen on the last row of the cards
                        if (CardIndexedPosition > cards.Count - 1)
						{
							// go back up one row
							selectedPosition.Y--;
						}
					}
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
				}
				else if (GlobalShare.InputState.MenuDown)
				{
					selectedPosition.Y++;

                    int CardIndexedPosition = CardIndex;					
					
					// if the index is at the end of the x of the cardlayout
					// or if the index is not within the cards array,
					// it might happen on the last row of the cards
					if (selectedPosition.Y > Layout.Y - 1 || CardIndexedPosition > cards.Count - 1)
					{
						selectedPosition.Y = 0;
					}
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
				}

			}
		}

		public override void Draw(SpriteBatch sb, float WorldOpacity)
		{
			Vector2 borderPos = new Vector2(192, 108);
			var atlasTex = Database.GetAtlasTexture("UI/ui_matchgame_backdrop");
            // Cards
            sb.Draw(atlasTex.Wrap.Texture, new Vector2(59, 38), atlasTex.SrcRect, Color.White);

            for (int i = 0; i < cards.Count; i++)
			{
				if (CardIndex == i)
				{
					float blink = 1f;

					// The selector alpha pulses between 0.6 and 1.1.
					blink = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.
						TotalGameTime.TotalSeconds * 6)) * 0.5f;
					sb.Draw(cardSelectorTexture.Wrap.Texture,
						cards[i].DrawPosition,
						cardSelectorTexture.SrcRect,
						Color.White * (blink + 0.6f));
				}

				cards[i].Draw(sb);
			}

			// Time left bar
			MessageBox.DrawModel(sb, new Point((int)borderPos.X - 30, 18),
				new Point(60, 16));
			// Boarder
			Rectangle barArea = new Rectangle((int)borderPos.X - 25, 22, 50, 8);
			Extensions.DrawRectangleFill(sb, barArea, ColorPalette.UIBlack);

			// Calculate bar widtgh
			int barWidth = (int)Math.Round((float)(barArea.Width * (timeLeft / 45f)));

			// bar itself
			Rectangle bar = new Rectangle(barArea.X, barArea.Y, barWidth, 8);
			Extensions.DrawRectangleFill(sb, bar, ColorPalette.UIRed);

			if (gameOver)
			{
				if (AllMatched)
				{
					MessageBox.DrawModelLarge(sb, new Point(117,
						75), new Point(150, 45), false, 1f, false);

					DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Large_Bold,
						Database.GetString("minigame_wintoken"),
						new Vector2(borderPos.X, 83),
						Color.White, ColorPalette.TextShadowColor);

					Item tokenItem = Database.GetItem("token", false);
					tokenItem.DrawIcon(sb, new Vector2(186, 96), Color.White,
						true, true);
				}
				else
				{
					MessageBox.DrawModelLarge(sb,
						new Point(120, 80), new Point(150, 35),
						false, 1f, false);
					DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Large_Bold,
						Database.GetString("minigame_lose"),
						new Vector2(borderPos.X, 90),
						Color.White, ColorPalette.TextShadowColor);
				}
			}
		}
	}
}
