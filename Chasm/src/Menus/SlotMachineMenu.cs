/*
 * Runs a three-reel slot minigame that the player pays for with token items. Show builds the icon
 * strip and the button handlers once, then on every call resets the reels and reads the count of
 * the first Token item in the inventory. Action1 starts a spin and then freezes one reel per
 * press. Update advances the reels that are still moving, and Stop pays gold when all three reels
 * match. Spent tokens are tracked only in CoinCount during play and are taken from the inventory
 * when the menu is cancelled.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus {
    public class SlotMachineMenu : UIPanel {
        List<Rectangle> Icons;
        Texture2D Texture;
        int slot1 = 0;
        int slot2 = 0;
        int slot3 = 0;
        /// <summary>
        /// 0 means idle. Values 1 to 3 give the next reel to freeze, and reels whose number is at
        /// or above it keep rolling; reaching 4 ends the spin.
        /// </summary>
        int SelectedSlot = 0;
        AtlasTexture coinIcon;
        AtlasTexture machineTexture;
        int CoinCount = 0;
        Item Tokens;
        SoundEmitter spinLoop;
        /// <summary>
        /// Seconds left of the pause after a token goes in; button presses are ignored until it
        /// runs out.
        /// </summary>
        float initialWait = 0;
        float _elapsedTime = 0;

        public SlotMachineMenu() {
            spinLoop = new SoundEmitter(SoundNames.SLOTMACHINE_SPINNING, 0.7f, 0.2f, true, false, 400);
        }

        public void Show() {
            spinLoop.Loaded(false);
            // Icons doubles as an init flag, so the icon rectangles and the cancel and action
            // handlers are built only on the first Show.
            if(Icons == null) {
                Icons = new List<Rectangle>();
                var tex = Database.GetAtlasTexture("Items/ui_icons");
                Texture = tex.Wrap.Texture;
                Rectangle r = tex.SrcRect;
                // Seven 16x16 icons are taken side by side from the row 368 px below the atlas
                // entry's top-left corner; their indices 0 to 6 are the reel values.
                for(int i = 0; i < 7; i++) {
                    Rectangle newRect = new Rectangle(16 * i + r.X, r.Y + 368, 16, 16);
                    Icons.Add(newRect);
                }
                this.CancelAction = () => {
                    // Leaving is refused while a spin is running.
                    if(SelectedSlot != 0) {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                        return;
                    }
                    spinLoop.Deactivate();
                    this.Active = false;
                    if(Tokens != null) {
                        // Tokens.Count still holds the count read in Show, so the difference is
                        // the number spent: 5 tokens and 2 spins leave CoinCount at 3, and 2 are
                        // removed.
                        int diff = Tokens.Count - CoinCount;
                        GlobalShare.LocalPlayer.RemoveItem(Tokens.ID, diff);
                    }
                };
                CancelText = Database.GetString("label_back");
                coinIcon = Database.GetIcon("Items/ui_icons", new Point(6, 4));
                machineTexture = Database.GetAtlasTexture("UI/ui_slotmachine");
                showCancel = true;
                PlayAction1Sound = false;
                this.Action1Action = () => {
                    if(SelectedSlot == 0) {
                        if(CoinCount <= 0) {
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                            return;
                        }
                        Start();
                        return;
                    }
                    // Presses during the start delay are swallowed, so no reel can be frozen
                    // before the roll begins.
                    if(initialWait > 0) {
                        return;
                    }
                    SoundHelper.Play(SoundNames.SLOTMACHINE_BUTTON, 0.4f, 0.2f);
                    this.SelectedSlot += 1;
                    // Presses take SelectedSlot from 1 to 2, 3 and 4, freezing reels one, two and
                    // three in turn; the press that freezes the third reel also calls Stop.
                    if(this.SelectedSlot > 3) {
                        Stop();
                    }
                };
            }
            this.Active = true;
            SetRandomConfiguration();
            SelectedSlot = 0;
            CoinCount = 0;
            Tokens = null;
            // Only the first Token item found is used. With none, Tokens stays null and CoinCount
            // stays 0, so Action1 refuses to start.
            for(int i = 0; i < GlobalShare.LocalPlayer.ItemsInventory.Count; i++) {
                Item item = GlobalShare.LocalPlayer.ItemsInventory[i];
                if(item.Type == ItemType.Token) {
                    Tokens = item;
                    CoinCount = item.Count;
                    break;
                }
            }
            _elapsedTime = 0;
        }

        private void SetRandomConfiguration() {
            slot1 = Utility.RandomBetween(0, 6);
            slot2 = Utility.RandomBetween(0, 6);
            slot3 = Utility.RandomBetween(0, 6);

            // Rerolls until neighbouring reels differ, so a fresh board never matches reel one
            // with two or reel two with three; reels one and three may still be equal.
            while(slot1 == slot2) {
                slot2 = Utility.RandomBetween(0, 6);
            }
            while(slot2 == slot3) {
                slot3 = Utility.RandomBetween(0, 6);
            }
        }

        private void Start() {
            initialWait = 0.8f;
            SoundHelper.Play(SoundNames.SLOTMACHINE_TOKEN, 1, 0);
            CoinCount--;
            SelectedSlot += 1;
            // Hiding the cancel label and sound while spinning goes with CancelAction refusing to
            // leave; Stop restores both.
            CancelText = null;
            PlayCancelSound = false;
        }

        private void Stop() {
            spinLoop.Stop();
            SelectedSlot = 0;
            _elapsedTime = 0;
            // All the same
            if(slot1 == slot2 && slot2 == slot3) {
                SoundHelper.Play(SoundHelper.SoundEffectType.MinigameWin);
                int reward = 0;
                switch(slot1) {
                    case 0: reward = 0; break;
                    case 1: reward = 10; break;
                    case 2: reward = 25; break;
                    case 3: reward = 50; break;
                    case 4: reward = 100; break;
                    case 5: reward = 250; break;
                    case 6: reward = 500; break;
                }
                // JACKPOT
                GlobalShare.LocalPlayer.Stats.Gold += reward;
                GlobalShare.World.MessageDisplay.AddGoldMessage(reward);
                SoundHelper.Play(SoundNames.PICKUP_GOLD, 1, 0);
            } else {
                SoundHelper.Play(SoundHelper.SoundEffectType.MinigameLose);
            }

            CancelText = Database.GetString("label_back");
            PlayCancelSound = true;
        }

        public override void Update(float elapsedTime, bool focused) {
            base.Update(elapsedTime, focused);
            if(initialWait > 0) {
                initialWait -= elapsedTime;
                if(initialWait <= 0) {
                    // The reels are reshuffled when the delay ends, and only then does the looping
                    // spin sound start.
                    SetRandomConfiguration();
                    spinLoop.Play();
                }
                return;
            }
            if(SelectedSlot > 0) {
                // Once more than 0.1 s has built up, every reel still rolling steps to the next
                // icon, wrapping from the last index back to 0.
                if(_elapsedTime > 0.1) {
                    if(SelectedSlot < 2) {
                        slot1 += 1;
                    }
                    if(SelectedSlot < 3) {
                        slot2 += 1;
                    }
                    if(SelectedSlot < 4) {
                        slot3 += 1;
                    }
                    if(slot1 >= Icons.Count) {
                        slot1 = 0;
                    }
                    if(slot2 >= Icons.Count) {
                        slot2 = 0;
                    }
                    if(slot3 >= Icons.Count) {
                        slot3 = 0;
                    }
                    _elapsedTime = 0;
                }
                _elapsedTime += elapsedTime;

            }
        }

        public override void Draw(SpriteBatch sb, float opacity) {
            base.Draw(sb, opacity);
            int centerX = GlobalShare.NativeResolution.X / 2;
            int sectionWidth = 92;
            int xPos = centerX - sectionWidth / 2;
            int yPos = 65;
            sb.Draw(machineTexture.Wrap.Texture, new Vector2(xPos - 33, yPos - 21), machineTexture.SrcRect, Color.White);

            // Reels sit 36 px apart, starting 46 px left of screen center, over the machine frame
            // drawn 33 px to the left of and 21 px above the first reel.
            sb.Draw(Texture, new Vector2(xPos + 2, yPos), Icons[slot1], Color.White);
            xPos += 36;
            sb.Draw(Texture, new Vector2(xPos + 2, yPos), Icons[slot2], Color.White);
            xPos += 36;
            sb.Draw(Texture, new Vector2(xPos + 2, yPos), Icons[slot3], Color.White);

            int yInfo = 100;
            sb.DrawString(GlobalShare.Font_Large, "x " + this.CoinCount, new Vector2(centerX, yInfo), Color.White, ColorPalette.TextShadowColor);
            coinIcon.Draw(sb, new Vector2(centerX - 18, yInfo - 1), Color.White);

            yInfo += 18;

            // Drawn off-screen at (-100, -100) only for its returned width, so the press text and
            // the button can be centered together on the second draw.
            int run = ButtonHelper.DrawButton(sb, new Vector2(-100, -100), InputAction.Jump, GlobalShare.Font_Large, Color.White, " " + (SelectedSlot == 0 ? Database.GetString("minigame_slot_toplay") : Database.GetString("minigame_slot_tostop")));
            int z = (int)GlobalShare.Font_Large.MeasureString(Database.GetString("minigame_slot_press")).X + 5;
            int xInfo = (z+run)/2;
            sb.DrawString(GlobalShare.Font_Large, Database.GetString("minigame_slot_press"), new Vector2(centerX - xInfo , yInfo), Color.White, ColorPalette.TextShadowColor);
            ButtonHelper.DrawButton(sb, new Vector2(centerX - xInfo + z, yInfo + 2), InputAction.Jump, GlobalShare.Font_Large, Color.White, " " + (SelectedSlot == 0 ? Database.GetString("minigame_slot_toplay") : Database.GetString("minigame_slot_tostop")));
        }
    }
}
