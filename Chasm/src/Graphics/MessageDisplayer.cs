/*
 * Queues and animates in-game feedback text: floating damage numbers taken from a fixed pool, a
 * stack of up to 15 status lines, achievement banners, a rising elixir notice and a fading floor
 * title. The Add methods only set state. Update must run once per frame to age, recycle and
 * re-stack entries and to clear the per-frame damage stagger. Draw renders the world-space numbers
 * and the elixir text, and DrawUI renders the screen-space status lines, banners and floor title.
 * Status lines live in a fixed array, and their slot indices move between an active list and an
 * available queue. Cleanup returns all of it to the idle state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Tween;
using Chasm.Gameplay;
using welsalor.common.Lists;
using welsalor.common;
using System.Text;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Graphics
{
    /// <summary>
    /// The ScriptEntity attribute and the ScriptMethod attributes on AddFloorMessage and
    /// AddStatusMessageKey come from the scripting attribute namespace, which exposes this object
    /// and those two methods to scripts.
    /// </summary>
    [ScriptEntity(true)]
    public class MessageDisplayer
    {
        /// <summary>
        /// Fixed pool of damage numbers, filled with MaxItems entries in the constructor; when all
        /// are active, AddDamageMessage drops the new number instead of growing the pool.
        /// </summary>
        public PoolList<DamageDisplayText> damagePool;

        const int MaxStatusMessages = 15;

        /// <summary>
        /// Status line storage indexed by slot; a slot is in use when its index is in
        /// statusIndicesActive, and otherwise it waits in statusIndicesAvailable.
        /// </summary>
        StatusMessage[] statusMessages;
        List<int> statusIndicesActive;
        Queue<int> statusIndicesAvailable;
        /// <summary>
        /// criticalHitY is the vertical offset of the elixir text from criticalHitPos, and
        /// criticalHitRemaining is its remaining display time in seconds; AddElixirMessage sets
        /// both.
        /// </summary>
        float criticalHitY;
        float criticalHitRemaining;

        /// <summary>
        /// Read only in the constructor, so changing it after construction does not resize the
        /// pool.
        /// </summary>
        public int MaxItems = 20;
        /// <summary>
        /// Two end colors that the elixir text pulses between, chosen per call as a red pair for
        /// health or a blue pair for mana.
        /// </summary>
        Color playerInfoColor1;
        Color playerInfoColor2;
        /// <summary>
        /// Reused buffer for the elixir text, so Draw can pass the same StringBuilder every frame.
        /// </summary>
        StringBuilder playerInfoBuilder;
        Vector2 criticalHitPos;

        bool ShowFloorName;
        string floorName;
        float floorDisplayRemaining;
        float floorDisplayAlpha;
        /// <summary>
        /// Seconds the floor title stays fully visible between its fade-in and its fade-out.
        /// </summary>
        const float floorDisplayMax = 0.75f;
        bool floorFadeIn;

        List<AcheivementMessage> AcheivementMessages = new List<AcheivementMessage>();
        /// <summary>
        /// Stagger delay given to the next damage number. Each AddDamageMessage raises it by 0.25
        /// and Update resets it to zero, so three hits added between two updates get waits of 0,
        /// 0.25 and 0.5.
        /// </summary>
        public float waitTime;
        public MessageDisplayer()
        {
            damagePool = new PoolList<DamageDisplayText>();
            for (int i = 0; i < MaxItems; i++)
            {
                damagePool.AddToPool(new DamageDisplayText());
            }
            statusMessages = new StatusMessage[MaxStatusMessages];
            statusIndicesActive = new List<int>(MaxStatusMessages);
            statusIndicesAvailable = new Queue<int>(MaxStatusMessages);
            playerInfoBuilder = new StringBuilder();
            // Every slot starts out available, queued in index order 0 to 14.
            for (int i = 0; i < MaxStatusMessages; i++)
            {
                statusIndicesAvailable.Enqueue(i);
            }
        }	

        public void AddDamageMessage(int damage, Vector2 position, DamageType type, bool isPlayer = false)
		{
			// A null result means every pooled number is in use, and the hit is not shown.
			DamageDisplayText ddt = damagePool.GetNextAvailable();
			if (ddt == null) return;

			ddt.WaitTime = waitTime;
			ddt.ElapsedTime = 0.0f;
			// The shown value drops the sign, but the sign still picks the player color below:
			// negative player values are red, and zero or positive ones are green.
			ddt.Value = Math.Abs(damage);		
			waitTime += 0.25f;
			ddt.IsPlayer = isPlayer;
			// Non-player numbers start wide and flat at 4 by 0.2, and player numbers start at a
			// uniform 2.
			if (!isPlayer)
			{
				ddt.Scale = new Vector2(4.0f, 0.2f);
			}
			else
			{
				ddt.Scale = new Vector2(2.0f, 2.0f);
			}

			if (isPlayer)
			{
                if (damage < 0)
                { 
                    ddt.Color = ColorPalette.UIRed2;
                }
                else
                {
                    ddt.Color = ColorPalette.UIGreen;
                }
			}
			else
			{
				ddt.Color = ColorPalette.UIGold;
			}

			ddt.Alpha = 1.0f;
			ddt.Position = position;
		}

        public void AddLevelUpMessageFamiliar()
        {
            // Runs only when the head equipment slot holds a FamiliarItem; the particle group is
            // placed 20 pixels above the familiar.
            if (GlobalShare.LocalPlayer.EQHead is FamiliarItem)
            {
                FamiliarItem f = GlobalShare.LocalPlayer.EQHead as FamiliarItem;
                GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("levelup_familiar", f.Familiar.Position + new Vector2(0, -20), 0);
                GlobalShare.World.ParticleManager.Engine.ActiveKeyFrames.Add(new ParticleKeyFrame()
                {
                    Time = 1.0f,
                    Method = delegate () { return; },
                    UIElement = true
                });
                GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_levelup"), f.Familiar.Position);   
                SoundHelper.Play(SoundNames.LEVELUP, 0.4f);             
            }
        }

        public void AddElixirMessage(bool health, int points)
        {
            SoundHelper.Play(SoundNames.PICKUP_ELIXIR, 0.4f);
            // The text starts 25 pixels above criticalHitPos and is shown for one second, rising
            // further in Update.
            criticalHitY = -25;
            criticalHitRemaining = 1.0f;
            // The builder is emptied before appending, so earlier elixir text does not stay in
            // front of the new one.
            if (playerInfoBuilder.Length > 0) playerInfoBuilder.Remove(0, playerInfoBuilder.Length);
            if (health)
            {
                playerInfoColor1 = new Color(255, 105, 122);
                playerInfoColor2 = new Color(229, 35, 62);
            }
            else
            {
                playerInfoColor1 = new Color(123, 213, 243);
                playerInfoColor2 = new Color(100, 64, 216);
            }
            playerInfoBuilder.Append((health ? Database.GetString("item_hpmaxup"): Database.GetString("item_mpmaxup")) + points);
            // Anchored to the player position plus 11 and 4 pixels at the time of the call; it
            // does not follow the player afterwards.
            criticalHitPos = new Vector2(GlobalShare.LocalPlayer.Position.X + 11, GlobalShare.LocalPlayer.Position.Y + 4);
        }

        [ScriptMethod]
        public void AddFloorMessage(string floor)
        {
            // Restarts the sequence even if a title is already showing: alpha goes back to zero,
            // fades in, then holds for floorDisplayMax seconds.
            floorName = floor;
            floorDisplayRemaining = floorDisplayMax;
            floorDisplayAlpha = 0.0f;
            floorFadeIn = true;
            ShowFloorName = true;      
        }

        [ScriptMethod]
        public void AddStatusMessageKey(string stringkey)
        {
            // Looks up the localized text by key; duplicates are allowed and the color is white.
            AddStatusMessage(Database.GetString(stringkey), true, Color.White);
        }

        public void AddStatusMessage(string message)
        {
            AddStatusMessage(message, true, Color.White);
        }

        static Action ga;

        /// <summary>
        /// At most one gold line is kept. If an active line is already gold, its amount grows by
        /// val, so picking up 10 and then 15 shows 25 on the same line.
        /// </summary>
        public void AddGoldMessage(int val)
        {
            bool exists = false;
            for (int i = 0; i < statusIndicesActive.Count; i++)
            {
                if (statusMessages[statusIndicesActive[i]].IsGold )
                {
                    exists = true;
                    statusMessages[statusIndicesActive[i]].SetGold(val + statusMessages[statusIndicesActive[i]].Value);
                    break;
                }
            }

            if (!exists)
            {
                int index = GetNextMessageStatusIndex();
                // A new gold line starts with empty text in white at the next stack position, and
                // then SetGold stores the amount.
                statusMessages[index].Initialize("", GetCurrentstatusY(), Color.White);
                statusMessages[index].SetGold(val);
            }
        }

        public void AddStatusMessage(string message, bool allowDupe, Color color)
        {
            // With allowDupe false, an exact text match against any active line cancels the new
            // one.
            if (!allowDupe)
            {
                for (int i = 0; i < statusIndicesActive.Count; i++)
                {
                    if (statusMessages[statusIndicesActive[i]].Message == message) return;
                }
            }
            int index = GetNextMessageStatusIndex();
            statusMessages[index].Initialize(message, GetCurrentstatusY(), color);
        }

        float GetCurrentstatusY()
        {
            // Stack offset below the existing entries: 14 per status line plus 32 per achievement
            // banner, so two lines and one banner give 2*14 + 32 = 60.
            float y = (statusIndicesActive.Count * 14) + (AcheivementMessages.Count*32);
            return y;
        }
        
        public void AddAcheivementMessage(Achievement a)
        {
            // The banner is added to the list before Intialize, so GetCurrentstatusY already
            // counts it and places it 32 lower than the other entries alone would.
            AcheivementMessage message = new AcheivementMessage();
            AcheivementMessages.Add(message);
            message.Intialize(a, GetCurrentstatusY());
            // Stores the initialized local back into the list, so the list entry holds the
            // initialized state even if AcheivementMessage is copied by value.
            AcheivementMessages[AcheivementMessages.Count - 1] = message;
        }

        int GetNextMessageStatusIndex()
        { 
            // When all 15 slots are busy, slot 0 is returned without touching either list, so the
            // caller re-initializes that active line in place.
            if(statusIndicesAvailable.Count == 0) return 0;
            int index = statusIndicesAvailable.Dequeue();
            statusIndicesActive.Add(index);
            return index;
        }

        public void Cleanup()
        {
            // Status slots go back to the available queue; their StatusMessage contents stay as
            // they are until the slot is next initialized.
            ShowFloorName = false;
            criticalHitRemaining = 0.0f;
            damagePool.Reset();
            for (int i = 0; i < statusIndicesActive.Count; i++)
            {
                statusIndicesAvailable.Enqueue(statusIndicesActive[i]);
            }
            statusIndicesActive.Clear();
            AcheivementMessages.Clear();
        }

        public void Update(float elapsedTime)
        {
            // Resetting the stagger here means it only spaces out numbers added between two
            // updates.
            waitTime = 0.0f;
            for (int i = 0; i < AcheivementMessages.Count; i++) {
                AcheivementMessage message = AcheivementMessages[i];
				// An expired banner is removed in place and i steps back so that the next banner
				// is not skipped; a live banner is written back after its update.
				if (message.Update(elapsedTime) == false) {
					AcheivementMessages.RemoveAt(i);
					i--;
				}
				else 
				{
					AcheivementMessages[i] = message;
				}
			}

            // Iterates from the end, so entries released by MakeUnusedAt do not shift the ones
            // still to be visited.
            for (int i = damagePool.Actives.Count - 1;  i >= 0; i--)
            {
                DamageDisplayText ddt = damagePool.Actives[i];
				if(!ddt.Update(elapsedTime))
				{
					damagePool.MakeUnusedAt(ddt);
				}
			}

            for (int i = 0; i < statusIndicesActive.Count; i++)
            {
				// A finished line returns its slot to the queue and is removed by moving the last
				// active index into position i and dropping the tail, which avoids shifting the
				// list.
				if (!statusMessages[statusIndicesActive[i]].Update(elapsedTime))
				{
					statusIndicesAvailable.Enqueue(statusIndicesActive[i]);
                    if(statusIndicesActive.Count > 1) statusIndicesActive[i] = statusIndicesActive[statusIndicesActive.Count - 1];
                    statusIndicesActive.RemoveAt(statusIndicesActive.Count - 1);
                    // Every remaining line then gets 14 added to its TargetY, the same row height
                    // that GetCurrentstatusY uses.
                    for (int j = 0; j < statusIndicesActive.Count; j++)
                   {
                        statusMessages[statusIndicesActive[j]].TargetY += 14;
                    }
				}
			}

            // The elixir text lasts criticalHitRemaining seconds but rises a fixed 0.13 pixels per
            // call, so how far it climbs depends on the frame count rather than on time.
            if (criticalHitRemaining > 0)
            {
                criticalHitRemaining -= elapsedTime;
                criticalHitY -= 0.13f;
            }

            if (ShowFloorName)
            {
                // Fade-in and fade-out step alpha by 0.04 per call, about 25 calls each way; only
                // the hold in between counts elapsed seconds.
                if (floorFadeIn)
                {
                    floorDisplayAlpha += 0.04f;
                    if (floorDisplayAlpha >= 1.0f)
                    {
                        floorFadeIn = false;
                    }
                }
                else
                {
                    if (floorDisplayRemaining > 0)
                    {
                        floorDisplayRemaining -= elapsedTime;
                    }
                    else
                    {
                        floorDisplayAlpha -= 0.04f;
                        // The title hides once alpha drops below zero.
                        if (floorDisplayAlpha < 0)
                        {
                            ShowFloorName = false;
                        }
                    }
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            // tt = |sin(6t)| repeats about every 0.52 seconds; while it is below 0.5, the number
            // is drawn light goldenrod yellow instead of its own color.
            float tt = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 6));
            for (int i = damagePool.Actives.Count - 1; i >= 0; i--)
			{
				DamageDisplayText ddt = damagePool.Actives[i];

                // Numbers still waiting out their stagger are not drawn.
                if (ddt.WaitTime <= 0.0f)
                {
                    // Four copies offset by one pixel in black form an outline before the main
                    // number is drawn on top.
                    DrawHitNumber(sb, ddt, new Vector2(-1, 0), ColorPalette.UIBlack);
                    DrawHitNumber(sb, ddt, new Vector2(1, 0), ColorPalette.UIBlack);
                    DrawHitNumber(sb, ddt, new Vector2(0, -1), ColorPalette.UIBlack);
                    DrawHitNumber(sb, ddt, new Vector2(0, 1), ColorPalette.UIBlack);

                  

                    Color c = ddt.Color;
                    if (tt < 0.5f)
                    {
                        c = Color.LightGoldenrodYellow;
                    }
                    // Player numbers stop flashing after 0.2 elapsed seconds and keep their own
                    // red or green color.
                    if (ddt.IsPlayer && ddt.ElapsedTime > 0.2f)
                    {
                        c = ddt.Color;
                    }
                    DrawHitNumber(sb, ddt, Vector2.Zero, c);
                    
                }
			}

            if (criticalHitRemaining > 0)
            {
                // The elixir text blends between its two colors on a faster pulse and sits over a
                // black copy one pixel lower that acts as a shadow.
                float tt2 = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 9));
                Color c = Color.Lerp(playerInfoColor1, playerInfoColor2, tt2);
                sb.DrawString(GlobalShare.Font_Regular, playerInfoBuilder, new Vector2(criticalHitPos.X, criticalHitPos.Y + criticalHitY + 1), Color.Black);
                sb.DrawString(GlobalShare.Font_Regular, playerInfoBuilder, new Vector2(criticalHitPos.X, criticalHitPos.Y + criticalHitY), c);
            }
        }


        void DrawHitNumber(SpriteBatch sb,  DamageDisplayText text, Vector2 offset, Color color)
		{			
			// Formats into the shared Utility.Stringbuilder, which is cleared on each call, so its
			// contents hold only until the next DrawHitNumber.
			Utility.ClearStringbuilder();
			Utility.Stringbuilder.AppendWithoutGarbage(text.Value);
			Vector2 size = GlobalShare.Font_Small.MeasureString(Utility.Stringbuilder);

            // The position is cut to whole pixels before the offset is added, and the origin is
            // half the measured size. The number is therefore centered on its position and scaled
            // about that center, with alpha fading the color.
            sb.DrawString(GlobalShare.Font_Small, Utility.Stringbuilder, Extensions.Truncate(new Vector2((int)text.Position.X + offset.X, (int)text.Position.Y + offset.Y)), color * text.Alpha, 0.0f,
							Extensions.Truncate(new Vector2(size.X / 2.0f, size.Y / 2.0f)), text.Scale, SpriteEffects.None, 1.0f);
		}

        public void DrawUI(SpriteBatch sb)
        {
            for (int i = 0; i < statusIndicesActive.Count; i++)
            {
                statusMessages[statusIndicesActive[i]].Draw(sb);
            }
            for (int i = 0; i < AcheivementMessages.Count; i++)
            {
                AcheivementMessages[i].Draw(sb);
            }

            if (ShowFloorName)
            {
                // widthHalf is the measured width times the draw scale of 2, and it is halved on
                // the next line to center the title on x 160. A name 50 pixels wide gives
                // widthHalf 100 and x 110, so the title spans 110 to 210.
                int widthHalf = (int)GlobalShare.Font_Large_Bold.MeasureString(floorName).X*2;
                sb.DrawString(GlobalShare.Font_Large_Bold, floorName, Extensions.Truncate(new Vector2(160 - widthHalf/ 2,40)), ColorPalette.UIWhite * floorDisplayAlpha, 0, Vector2.Zero, 2.0f, SpriteEffects.None, 1);
            }
        }           
    }
}
