/*
 * Draws the player's HUD each frame: an interact prompt above the player, the HP and MP bars with
 * numeric labels, the two hand item icons, and the gold and XP popups, status effects and spell
 * charges. DrawHealth drives it. It moves the shared _hudOpacity toward 1 or 0 and passes that
 * value to every helper, so the whole HUD fades together. Flashing or low bars are drawn by ending
 * the SpriteBatch, setting up the colorize shader, drawing in a batch with that effect, then
 * restarting a plain alpha-blend, point-clamp batch. DrawXP and DrawGold each fade on their own
 * countdown timers, showXPTime and showGoldTime.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;
using welsalor.common;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
	public partial class Player:Body
	{
		#region Graphics

		/// <summary>
		/// Expects sb to be between Begin and End, because it may end and restart the batch partway
		/// through.
		/// </summary>
		public void DrawHealth(SpriteBatch sb)
		{
			// While a menu dialog is shown or input is ignored, the HUD is not visible, but it
			// keeps drawing until _hudOpacity has faded to zero.
			bool isHUDVisible=!GlobalShare.Menus.IsDialogVisible && !GlobalShare.IgnoreInput && !GlobalShare.Menus.IsDialogVisible;

			if(isHUDVisible || _hudOpacity>0)
			{
				// HeadToFloat is called once per draw with a step of 0.09 when fading in and 0.03
				// when fading out, so the HUD appears about three times faster than it disappears.
				if(isHUDVisible)
				{
					if(_hudOpacity<1)
						_hudOpacity=Utility.HeadToFloat(_hudOpacity,1,0.09f);
				}
				else
					_hudOpacity=Utility.HeadToFloat(_hudOpacity,0,0.03f);

				if(IsAlive && InteractDisplayRemaining>0)
				{
					// The prompt sits 31 world units above Position and is converted to screen
					// space through the camera.
					int interactOffset=31;
					float opacity=1;

					// Stays fully opaque until the remaining time drops below the maximum, then
					// fades with the ratio: half the maximum left gives 0.5, which is then scaled
					// by _hudOpacity.
					if(InteractDisplayRemaining<InteractDisplayMax)
						opacity=InteractDisplayRemaining/InteractDisplayMax;
					
					opacity*=_hudOpacity;

					#region Use the correct controls image
					// Any style other than Microsoft or Nintendo falls back to the Sony prompt.
					if(ButtonHelper.Style==ButtonHelper.ButtonStyle.Microsoft)
						hudInteractMicrosoftAnimation.Draw(sb,GlobalShare.Camera.WorldToScreen(new Vector2(Position.X,Position.Y-interactOffset)),false,0,Color.White*opacity);
					else if(ButtonHelper.Style==ButtonHelper.ButtonStyle.Nintendo)
						hudInteractSwitchAnimation.Draw(sb,GlobalShare.Camera.WorldToScreen(new Vector2(Position.X,Position.Y-interactOffset)),false,0,Color.White*opacity);
					else
						hudInteractSonyAnimation.Draw(sb,GlobalShare.Camera.WorldToScreen(new Vector2(Position.X,Position.Y-interactOffset)),false,0,Color.White*opacity);
					#endregion
				}
				// ShowHUD hides the bars and icons but not the interact prompt drawn above.
				if(GlobalShare.ShowHUD)
				{
					int healthStartX=GlobalShare.Safezone.X,
						healthStartY=GlobalShare.Safezone.Y;

					Color hudColor=Color.White*_hudOpacity;

					#region Player HP Bar And spells
						// Only the top 26 rows of the backing sprite are drawn here; DrawXP uses
						// the rows below that as its own backing.
						sb.Draw(hudhpmpbacking.Wrap.Texture,new Vector2(healthStartX,healthStartY),
					        	new Rectangle(hudhpmpbacking.SrcRect.X,hudhpmpbacking.SrcRect.Y,hudhpmpbacking.SrcRect.Width,26),hudColor);

					#region HP&MP Bars
					// Frame 9 is treated as empty and higher ratios give lower frames: HP 50/100
					// gives ceil(4.5)=5 and frame 4, and HP 1/100 gives ceil(0.09)=1 and frame 8.
					// Any HP above zero therefore still shows a sliver.
					int health=9-(int)Math.Ceiling(9*(float)HPCurrent/(float)HPMax),
						magic=9-(int)Math.Ceiling(9*(float)MPCurrent/(float)MPMax);

					// HP or MP above its maximum would give a negative frame, so it is clamped to
					// 0.
					hudHealth.SetFrame(health>-1?health:0);
					hudMagic.SetFrame(magic>-1?magic:0);

					if(hudHealth.CurrentFrame<9)
					{
						// The pulse starts once the HP ratio is at or below 0.3,
						// that is at 30% of HPMax or less.
						bool isLowHealth=((float)HPCurrent/(float)HPMax)<=0.3f;

						// While the flash timer runs, blue stays 1. Otherwise a low-health pulse
						// uses |sin(7t)|, which repeats about every 0.45 s (pi/7).
						if(isLowHealth || statBarHealthFlashTime>0)
						{
							var color=hudColor;
							float blue=1;
							if(statBarHealthFlashTime<=0)
								blue=(float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds*7));

							// The effect cannot change inside one batch, so the batch is ended and
							// begun again with ColorizeEffect. The restart below drops the effect
							// so later HUD draws are not tinted.
							sb.End();
							GlobalShare.World.SetupColorizeShader(color,0.5f,0,blue,false);
							sb.Begin(SpriteSortMode.Deferred,BlendState.AlphaBlend,SamplerState.PointClamp,null,null,GlobalShare.ColorizeEffect);
						}
						hudHealth.Draw(sb,new Vector2(healthStartX+1,healthStartY+1),false,0,hudColor);
						if(isLowHealth || statBarHealthFlashTime>0)
						{
							sb.End();
							sb.Begin(SpriteSortMode.Deferred,BlendState.AlphaBlend,SamplerState.PointClamp,null,null);
						}
					}
					// Mana has no low-value pulse, only the flash, and always uses a blue value of
					// 1.
					if(hudMagic.CurrentFrame<9)
					{
						if(StatBarManaFlashTime>0)
						{
							sb.End();
							GlobalShare.World.SetupColorizeShader(hudColor,0.5f,0,1,false);
							sb.Begin(SpriteSortMode.Deferred,BlendState.AlphaBlend,SamplerState.PointClamp,null,null,GlobalShare.ColorizeEffect);
						}
						hudMagic.Draw(sb,new Vector2(healthStartX+1,healthStartY+14),false,0,hudColor);
						if(StatBarManaFlashTime>0)
						{
							sb.End();
							sb.Begin(SpriteSortMode.Deferred,BlendState.AlphaBlend,SamplerState.PointClamp,null,null);
						}
					}
					#endregion

					// Each label is centred on healthStartX+22 by subtracting half its measured
					// width: a 14-px label starts at +15.
					int healthTextWidth=(int)GlobalShare.Font_Small.MeasureString(uiHealthBuilder).X,
						manaTextWidth=(int)GlobalShare.Font_Small.MeasureString(uiManaBuilder).X;
					
					Color textShadow=Color.Black*_hudOpacity;
					// A label turns white while its flash timer runs; otherwise HP text is pinkish
					// red and MP text is blue, both scaled by _hudOpacity.
					sb.DrawString(GlobalShare.Font_Small,uiHealthBuilder,new Vector2(healthStartX+22-healthTextWidth/2,healthStartY),
					              (statBarHealthFlashTime>0?Color.White:new Color(206,79,105))*_hudOpacity,textShadow);
					sb.DrawString(GlobalShare.Font_Small,uiManaBuilder,new Vector2(healthStartX+22-manaTextWidth/2,healthStartY+13),
					              (StatBarManaFlashTime>0?Color.White:new Color(72,182,225))*_hudOpacity,textShadow);


					// isLeftHand chooses which input button glyph is drawn over each icon.
					DrawWeaponIcon(sb,312,WeaponHand,true,_hudOpacity);
					DrawWeaponIcon(sb,335,ItemHand,false,_hudOpacity);

					#endregion

					#region Gold and XP Bars
					// Each of these helpers checks its own timer and draws nothing when that timer
					// is not positive.
					DrawGold(sb,_hudOpacity);
					DrawXP(sb,_hudOpacity);
					#endregion

					#region Render the Status Effects
					StatusEffects.DrawUI(sb,_hudOpacity);
					#endregion

					#region Spell Charges
					WeaponHand.DrawUI(sb,_hudOpacity);
					ItemHand.DrawUI(sb,_hudOpacity);
					#endregion
				}
			}
		}
		/// <summary>
		/// Skips empty placeholder items. Otherwise it draws the icon at the top of the safe zone
		/// and the hand's button glyph offset by (9,8).
		/// </summary>
		void DrawWeaponIcon(SpriteBatch sb,int baseX,Item item,bool isLeftHand,float opacity)
		{
			if(item.IsEmptyPlaceholder)
				return;

			int rightSafeZoneYStart=GlobalShare.Safezone.Y;

			item.DrawIcon(sb,new Vector2(baseX+1,rightSafeZoneYStart),Color.White*opacity,false,true);

			if(isLeftHand)
				ButtonHelper.DrawButton(sb,new Vector2(baseX+9,rightSafeZoneYStart+8),InputAction.LeftHand,GlobalShare.Font_Regular,Color.White,String.Empty,opacity,true);
			else
				ButtonHelper.DrawButton(sb,new Vector2(baseX+9,rightSafeZoneYStart+8),InputAction.RightHand,GlobalShare.Font_Regular,Color.White,String.Empty,opacity,true);
		}

		public void DrawXP(SpriteBatch sb,float opacity)
		{
			// Elapsed time is taken as showXPShowTime (3) minus showXPTime, which assumes the
			// timer starts at 3. The last second fades out linearly (0.5 left gives 0.5). The
			// first 0.2 s fades in while showXPdoFadeIn is set (0.1 s gives 0.5), and the flag is
			// cleared afterwards so the fade-in does not repeat.
			if(showXPTime>0)
			{
				const float showXPShowTime=3,showXPFadeTime=0.2f;
				var xpBarPoint=new Point(40,44);
				var xpBarSize=new Point(17,2);
				float opacityMultip=1;
				if(showXPTime<=1)
					opacityMultip=showXPTime/1;
				else if(showXPdoFadeIn && showXPShowTime-showXPTime<=showXPFadeTime)
					opacityMultip=(showXPShowTime-showXPTime)/showXPFadeTime;
				else
					showXPdoFadeIn=false;

				opacityMultip*=opacity;
				
				// The backing x follows Safezone.Left, but its y and the bar position are fixed
				// screen values.
				sb.Draw(hudhpmpbacking.Wrap.Texture,new Vector2(GlobalShare.Safezone.Left,42),
				        new Rectangle(hudhpmpbacking.SrcRect.X,hudhpmpbacking.SrcRect.Y+26,32,9),Color.White*opacityMultip);

				// Progress through the current level for the previous and current XP. For
				// thresholds 100 and 200, a last XP of 120 and a current XP of 170 give 0.2 and
				// 0.7. After a level-up the old XP is below the new floor, and the clamp turns
				// that into 0.
				float prevLevelCalc=(float)(showXPLastXP-PlayerStats.GetXpForLevel(Stats.Level))/(float)(PlayerStats.GetXpForLevel(Stats.Level+1)-PlayerStats.GetXpForLevel(Stats.Level)),
					realLevelCalc=(float)(Stats.Experience-PlayerStats.GetXpForLevel(Stats.Level))/(float)(PlayerStats.GetXpForLevel(Stats.Level+1)-PlayerStats.GetXpForLevel(Stats.Level));

				prevLevelCalc=MathHelper.Clamp(prevLevelCalc,0,1);
				realLevelCalc=MathHelper.Clamp(realLevelCalc,0,1);
				// Draw a solid bar for the current experience
				int solidXPBarWidth=(int)Math.Ceiling(((float)(xpBarSize.X-2))*realLevelCalc);
				Color solidXPBarColor=new Color(206,175,71);
				sb.Draw(GlobalShare.WhitePixel,new Rectangle(xpBarPoint.X+1,xpBarPoint.Y+1,solidXPBarWidth,xpBarSize.Y),
				        solidXPBarColor*opacityMultip);
				// Then draw the animated filler when it is animating, and the yellow fade out animation after it draws in
				int animXPBarWidth=solidXPBarWidth-(int)((xpBarSize.X-2)*prevLevelCalc);
				if(animXPBarWidth>0)
				{
					// For the first 0.5 s the gain is pure highlight yellow. Between 0.5 s and 1 s
					// the factor jumps to 0.5 and rises toward the bar colour. From 1 s on it is 1
					// and the highlight is no longer drawn.
					float yellowFadeIn=1,yellowFadeAnimTime=1;
					float yellowFadeOutCurTime=showXPShowTime-showXPTime;
					if(yellowFadeOutCurTime<yellowFadeAnimTime)
					{
						yellowFadeIn=0;
						if(yellowFadeOutCurTime>(yellowFadeAnimTime/2))
							yellowFadeIn=yellowFadeOutCurTime/yellowFadeAnimTime;
					}
					if(yellowFadeIn<1)
						sb.Draw(GlobalShare.WhitePixel,new Rectangle(xpBarPoint.X+1+solidXPBarWidth-animXPBarWidth,xpBarPoint.Y+1,animXPBarWidth,xpBarSize.Y),Color.Lerp(new Color(255,255,101),solidXPBarColor,yellowFadeIn)*opacityMultip);
					
				}
			}
		}

		public void DrawGold(SpriteBatch sb,float opacity)
		{
			if(showGoldTime>0)
			{
				float opacityMultip=1;
				float showGoldTimeFadeTime=0.75f;
				// The popup fades linearly over the last 0.75 s of showGoldTime.
				if(showGoldTime<showGoldTimeFadeTime)
					opacityMultip=showGoldTime/showGoldTimeFadeTime;
				opacityMultip*=opacity;

				int hudGoldXPos=32;
				int hudGoldYPos=185;
				// The panel is built from slices of ui_buttonpanel: a 4-px left cap, a 1-px column
				// stretched across the text width plus 12 px of padding, and the left cap mirrored
				// as the right cap.
				var backingRect=Database.TextureAtlas["UI/ui_buttonpanel"].SrcRect;

				int goldTextSize=(int)GlobalShare.Font_Large.MeasureString(uiGoldBuilder).X;
				int backingEndSize=goldTextSize+3+3+6;

				sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				        new Rectangle(hudGoldXPos-5,hudGoldYPos-2,4,17),new Rectangle(backingRect.X,backingRect.Y,4,17),
				        Color.White*opacityMultip,0,Vector2.Zero,SpriteEffects.None,1);
				sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				        new Rectangle(hudGoldXPos-1,hudGoldYPos-2,backingEndSize+1,17),new Rectangle(backingRect.X+5,backingRect.Y,1,17),Color.White*opacityMultip);

				sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				        new Rectangle(hudGoldXPos+backingEndSize,hudGoldYPos-2,4,17),new Rectangle(backingRect.X,backingRect.Y,4,17),
				        Color.White*opacityMultip,0,Vector2.Zero,SpriteEffects.FlipHorizontally,1);

				sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture,new Vector2(hudGoldXPos,hudGoldYPos+2),
				        Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect,Color.White*opacityMultip);

				Color textColor=Color.White;
				float animationMaxColorChange=0.20f;
				// In the first 0.2 s after showGoldTime is set to showGoldTimeMax, the factor goes
				// from 1 to 0. The text therefore starts gold and blends back to near white, then
				// stays white.
				if(showGoldTime>=showGoldTimeMax-animationMaxColorChange)
					textColor=Color.Lerp(new Color(252,252,252),new Color(235,183,10),(showGoldTime-(showGoldTimeMax-animationMaxColorChange))/animationMaxColorChange);
				

				sb.DrawString(GlobalShare.Font_Large,uiGoldBuilder,new Vector2(hudGoldXPos+11,hudGoldYPos),textColor*opacityMultip);
			}
		}

		public void DrawLightSource(SpriteBatch sb, bool force=false)
		{
			// force draws the lantern even when the stats say the player has none.
			if(Stats.HasLantern || force)
				lanternAnimation.Draw(sb,PositionF,false,0,Color.White);
			else									// Fake lantern so the player is always visible in dark levels
				Draw(sb);
		}
		#endregion

		// Player Input
		static InputAction[] Inputactions=Utility.GetValues<InputAction>(typeof(InputAction));

		/// <summary>
		/// Clamps sl to 1..3 (5 becomes 3). It removes the spell items of all three tiers from this
		/// player, then adds the chosen tier's set to GlobalShare.LocalPlayer. The tier is the bare
		/// name for 1 and the suffix 1 or 2 for tiers 2 and 3. Blades of that tier is put in
		/// ItemHand.
		/// </summary>
		internal void SetSpellsDebug(int sl)
		{
			if(sl<1)
				sl=1;
			if(sl>3)
				sl=3;
			
			RemoveItem("spell_Blades");
			RemoveItem("spell_Axes");
			RemoveItem("spell_Boomerang");
			RemoveItem("spell_Blades");
			RemoveItem("spell_Shuriken");
			RemoveItem("spell_ProjectileShield");

			RemoveItem("spell_Blades1");
			RemoveItem("spell_Axes1");
			RemoveItem("spell_Boomerang1");
			RemoveItem("spell_Blades1");
			RemoveItem("spell_Shuriken1");
			RemoveItem("spell_ProjectileShield1");

			RemoveItem("spell_Blades2");
			RemoveItem("spell_Axes2");
			RemoveItem("spell_Boomerang2");
			RemoveItem("spell_Blades2");
			RemoveItem("spell_Shuriken2");
			RemoveItem("spell_ProjectileShield2");

			switch (sl)
			{
				case 1:
					var slot=Database.GetItem("spell_Blades");
					GlobalShare.LocalPlayer.AddItem(slot);
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Axes"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Molotov"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Boomerang"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Shuriken"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_ProjectileShield"));
					GlobalShare.LocalPlayer.ItemHand=slot;
				break;
				case 2:
					var slot2=Database.GetItem("spell_Blades1");
					GlobalShare.LocalPlayer.AddItem(slot2);
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Axes1"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Molotov1"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Boomerang1"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Shuriken1"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_ProjectileShield1"));
					GlobalShare.LocalPlayer.ItemHand=slot2;
				break;
				case 3:
					var slot3=Database.GetItem("spell_Blades2");
					GlobalShare.LocalPlayer.AddItem(slot3);
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Axes2"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Molotov2"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Boomerang2"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_Shuriken2"));
					GlobalShare.LocalPlayer.AddItem(Database.GetItem("spell_ProjectileShield2"));
					GlobalShare.LocalPlayer.ItemHand=slot3;
				break;
			}
		}
	}
}
