/*
 * Runs a spinning-wheel minigame started by a Showman, with twelve equal sectors that each give
 * something to the local player or take something away. Update drives four stages: Waiting for a
 * spin or cancel, GetPower where a cycling power bar is stopped by a press, Spinning where the
 * wheel slows to rest, and Rewarding where the result is shown. DetermineReward maps the final
 * angle to a WheelReward and applies it to the player at once. Draw renders the wheel, its sector
 * icons, the power bar and the prompt or result for the current stage. A respin goes back to
 * Waiting without resetting the angle; any other result closes the panel and tells the Showman
 * whether it was a win.
 */
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus {
    public class WheelofFateMenu : UIPanel {
        /// <summary>
        /// Guards the one-time lookup of the wheel and pointer textures in Show.
        /// </summary>
        bool intialized = false;

        WheelState state = WheelState.Waiting;
        AtlasTexture texture;
        AtlasTexture marker;
        /// <summary>
        /// Accumulated angle in radians; it is not wrapped while spinning, only when
        /// DetermineReward reads it.
        /// </summary>
        float rotation = 0.0f;
        /// <summary>
        /// Radians added to rotation on each Update call, not scaled by elapsed time, so spin speed
        /// follows the update rate.
        /// </summary>
        float wheelVelocity = 0f;
        float spinPower = 0.0f;
        float wheelDeceleration = 0;
        Showman showman;

        WheelReward reward;
        int rewardValue = 0;
        Item rewardItem = null;
        /// <summary>
        /// Not cleared by ResetWheel; only the stat rewards set it and show it.
        /// </summary>
        string rewardStat = null;

        public void Show(Showman showman) {
            this.Active = true;
            this.showman = showman;
            // rotation is reset only here, so a respin starts from wherever the wheel stopped.
            this.rotation = 0;
            ResetWheel();
            if(!intialized) {
                intialized = true;
                texture = Database.TextureAtlas["UI/ui_jinxwheel"];
                marker = Database.TextureAtlas["UI/ui_jinxwheel_pointer"];
            }
        }

        private void ResetWheel() {
            this.state = WheelState.Waiting;
            this.spinPower = 0.0f;
            this.rewardValue = 0;
            this.rewardItem = null;
        }

        private void Cancel() {
            this.Active = false;
            // Only the Waiting stage clears IgnoreInput here; closing from Rewarding leaves it
            // unchanged.
            switch(state) {
                case WheelState.Waiting:
                    GlobalShare.IgnoreInput = false;
                    break;
            }
        }

        public override void Update(float elapsedTime, bool focused) {
            switch(this.state) {
                case WheelState.Waiting:{
                        if(GlobalShare.InputState.MenuCancel) {
                            Cancel();
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                            return;
                        }

                        if(GlobalShare.InputState.MenuSelect) {
                            state = WheelState.GetPower;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                        }

                    }
                    break;

                case WheelState.GetPower: {
                        // On the press, the 0..1 bar is remapped onto 0.45..0.9, up to ±0.05 of
                        // jitter is added, and the result is scaled by 0.32. A full bar gives 0.9
                        // × 0.32 = 0.288 rad per update before jitter, and an empty one gives
                        // 0.144.
                        if(GlobalShare.InputState.MenuSelect) {
                            // PRESSED!
                            float offset = Utility.RemapValue(spinPower, 0, 1, 0.450f, 0.90f);
                            offset = offset + Utility.RandomBetween(-0.050f, 0.050f);
                            this.wheelVelocity = (offset) * (0.32f);
                            this.wheelDeceleration = 0.001f;
                            state = WheelState.Spinning;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                        } else {
                            // goidng up
                            spinPower = Utility.HeadToFloat(spinPower, 1f, 0.035f); // GO!
                            // At the end?
                            if (spinPower >= 1) {
                                // HeadToFloat is called with target 1 and step 0.035. Once the bar
                                // reaches 1 it drops back to 0, so it keeps cycling until the
                                // press.
                                spinPower = 0;
                            }
                        }
                    }
                    break;

                case WheelState.Spinning: {
                        rotation += this.wheelVelocity;

                        // Deceleration is moved from its starting 0.001 toward 0.0005 with a
                        // 0.0001 step, and is then used as the step that moves velocity toward 0.
                        wheelDeceleration = Utility.HeadToFloat(wheelDeceleration, 0.0005f, 0.0001f);
                        this.wheelVelocity = Utility.HeadToFloat(this.wheelVelocity, 0, wheelDeceleration);

                        // The reward is decided and applied once, on the update where the wheel
                        // comes to rest, before Rewarding starts.
                        if(this.wheelVelocity <= 0) {
                            DetermineReward();
                            state = WheelState.Rewarding;
                        }
                    }
                    break;

                case WheelState.Rewarding: {
                        if(GlobalShare.InputState.MenuSelect) {
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                            if(reward == WheelReward.Respin) {
                                ResetWheel();
                            } else {
                                Cancel();
                                // WheelFinished gets true only for values placed after Respin in
                                // WheelReward, which are the Win outcomes.
                                showman.WheelFinished(reward > WheelReward.Respin);
                            }
                        }
                    }

                    break;
            }
        }

        public void DetermineReward() {
            // WrapAngle gives a value in [-π, π], and adding 2π to negatives brings it into 0..2π.
            // For example, rotation 7.0 wraps to about 0.717, which falls in the WinItem sector.
            float wrappedWheelRot = MathHelper.WrapAngle(rotation);

            if(wrappedWheelRot < 0) {
                wrappedWheelRot = wrappedWheelRot + MathHelper.TwoPi;
            }

            // Twelve sectors, each 0.523599 rad (π/6) wide, are checked in order of angle; the
            // final else catches 5.75959 up to 2π.
            if(wrappedWheelRot >= 0 && wrappedWheelRot < 0.523599f) {
                // Win Gold!
                reward = WheelReward.WinGold;
            } else if(wrappedWheelRot >= 0.523599f && wrappedWheelRot < 1.0472f) {
                // Item
                reward = WheelReward.WinItem;
            } else if(wrappedWheelRot >= 1.0472f && wrappedWheelRot < 1.5708f) {
                // lose HP
                reward = WheelReward.LoseHP;
            } else if(wrappedWheelRot >= 1.5708f && wrappedWheelRot < 2.0944f) {
                // Win Stat
                reward = WheelReward.WinStat;
            } else if(wrappedWheelRot >= 2.0944f && wrappedWheelRot < 2.61799f) {
                // lose MP
                reward = WheelReward.LoseMP;
            } else if(wrappedWheelRot >= 2.61799f && wrappedWheelRot < 3.14159f) {
                // Win Spell
                reward = WheelReward.WinSpell;
            } else if(wrappedWheelRot >= 3.14159f && wrappedWheelRot < 3.66519f) {
                // Poison
                reward = WheelReward.Poison;
            } else if(wrappedWheelRot >= 3.66519f && wrappedWheelRot < 4.18879f) {
                // Respin
                reward = WheelReward.Respin;
            } else if(wrappedWheelRot >= 4.18879f && wrappedWheelRot < 4.71239f) {
                // Win HP
                reward = WheelReward.WinHP;
            } else if(wrappedWheelRot >= 4.71239f && wrappedWheelRot < 5.23599f) {
                reward = WheelReward.LoseGold;
            } else if(wrappedWheelRot >= 5.23599f && wrappedWheelRot < 5.75959f) {
                reward = WheelReward.WinMP;
            } else {
                // Lose Stat
                reward = WheelReward.LoseStat;
            }

            // Depends on the enum order: every value after LoseMP, Respin included, gets the win
            // sound.
            if(reward > WheelReward.LoseMP) {
                SoundHelper.Play(SoundHelper.SoundEffectType.MinigameWin);
            } else {
                SoundHelper.Play(SoundHelper.SoundEffectType.MinigameLose);
            }

            // Effects hit the player's stats and inventory here, when the wheel stops, not when
            // the result is confirmed.
            switch(reward) {
                case WheelReward.LoseGold: {
                        if(GlobalShare.LocalPlayer.Stats.Gold > 0) {
                            // A quarter of the gold, truncated: 10 gold loses 2, and 3 gold loses
                            // 0.
                            rewardValue = (int)(GlobalShare.LocalPlayer.Stats.Gold * 0.25f);
                            GlobalShare.LocalPlayer.Stats.Gold -= rewardValue;
                        } else {
                            // With no gold nothing is taken, and rewardValue keeps the 0 set by
                            // ResetWheel, so the result shows 0.
                            return;
                        }
                    }
                    break;
                case WheelReward.LoseHP: {
                        rewardValue = 2;
                        GlobalShare.LocalPlayer.Stats.HP -= rewardValue;
                    }
                    break;
                case WheelReward.LoseMP: {
                        rewardValue = 2;
                        GlobalShare.LocalPlayer.Stats.MP -= rewardValue;
                    }
                    break;
                case WheelReward.LoseStat: {
                        // Cases 0 to 3 pick STR, INT, LCK or CON; rewardStat keeps the localized
                        // stat name for the result text.
                        int stat = Utility.RandomBetween(0, 4);
                        rewardValue = 1;
                        switch(stat) {
                            case 0:
                                rewardStat = Database.GetString("stat_str");
                                GlobalShare.LocalPlayer.Stats.STR -= (byte)rewardValue;
                                break;

                            case 1:
                                rewardStat = Database.GetString("stat_int");
                                GlobalShare.LocalPlayer.Stats.INT -= (byte)rewardValue;
                                break;

                            case 2:
                                rewardStat = Database.GetString("stat_lck");
                                GlobalShare.LocalPlayer.Stats.LCK -= (byte)rewardValue;
                                break;

                            case 3:
                                rewardStat = Database.GetString("stat_con");
                                GlobalShare.LocalPlayer.Stats.CON -= (byte)rewardValue;
                                break;
                        }
                    }
                    break;
                case WheelReward.Poison: {
                        GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Poison, 120);
                    }
                    break;
                case WheelReward.WinItem: {
                        // The Item object is kept so DrawReward can show its icon and name.
                        this.rewardItem = Database.GetItem("potion_health_high");
                        GlobalShare.LocalPlayer.AddItem(this.rewardItem);
                    }
                    break;
                case WheelReward.WinGold: {
                        // A fixed 250 gold, given through AddGold with the player's position
                        // rather than by changing Stats.Gold directly.
                        rewardValue = 250;
                        GlobalShare.LocalPlayer.AddGold(rewardValue, GlobalShare.LocalPlayer.Position);
                    }
                    break;
                case WheelReward.WinHP: {
                        rewardValue = 2;
                        GlobalShare.LocalPlayer.Stats.HP += rewardValue;
                    }
                    break;
                case WheelReward.WinMP: {
                        rewardValue = 2;
                        GlobalShare.LocalPlayer.Stats.MP += rewardValue;
                    }
                    break;
                case WheelReward.WinSpell: {
                        // Cases 0 to 4 choose one of five gem items, which DrawReward then shows
                        // the same way as WinItem.
                        int kind = Utility.RandomBetween(0, 5);
                        switch(kind) {
                            case 0: this.rewardItem = Database.GetItem("gem_topaz"); break;
                            case 1: this.rewardItem = Database.GetItem("gem_ruby"); break;
                            case 2: this.rewardItem = Database.GetItem("gem_sapphire"); break;
                            case 3: this.rewardItem = Database.GetItem("gem_emerald"); break;
                            case 4: this.rewardItem = Database.GetItem("gem_diamond"); break;
                        }
                        GlobalShare.LocalPlayer.AddItem(this.rewardItem);
                    }
                    break;
                case WheelReward.WinStat: {
                        int stat = Utility.RandomBetween(0, 4);
                        rewardValue = 1;
                        switch(stat) {
                            case 0:
                                rewardStat = Database.GetString("stat_str");
                                GlobalShare.LocalPlayer.Stats.STR += (byte)rewardValue;
                                break;

                            case 1:
                                rewardStat = Database.GetString("stat_int");
                                GlobalShare.LocalPlayer.Stats.INT += (byte)rewardValue;
                                break;

                            case 2:
                                rewardStat = Database.GetString("stat_lck");
                                GlobalShare.LocalPlayer.Stats.LCK += (byte)rewardValue;
                                break;

                            case 3:
                                rewardStat = Database.GetString("stat_con");
                                GlobalShare.LocalPlayer.Stats.CON += (byte)rewardValue;
                                break;
                        }
                    }
                    break;

            }


        }

        public override void Draw(SpriteBatch sb, float WorldOpacity) {
            Vector2 locationWheel = new Vector2(192, 108);
            // Rotated around (87, 87) of the sprite at screen point (192, 108); the same -π/2
            // offset is applied to the sector icons below, so they turn with the wheel.
            sb.Draw(texture.Wrap.Texture, locationWheel, texture.SrcRect, Color.White, rotation - MathHelper.PiOver2, new Vector2(87, 87), 1f, SpriteEffects.None, 1f);
            Vector2 locationMarker = new Vector2(185, 18);
            sb.Draw(marker.Wrap.Texture, locationMarker, marker.SrcRect, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            // Starting half a sector (π/12) back and stepping π/6, each of the 12 icons from row
            // 22 of ui_icons lands in the middle of a sector, 70 px from the wheel center. Each is
            // drawn around (8, 8) at a rounded position.
            float n = -0.261799f + rotation - MathHelper.PiOver2;
            for(int i = 0; i < 12; i++) {
                var icon = Database.GetIcon("Items/ui_icons", new Point(i, 22));

                Vector2 pos = locationWheel + Utility.RadiansToVector2(n) * 70;
                sb.Draw(icon.Wrap.Texture, Vector2.Round(pos), icon.SrcRect, Color.White, 0, new Vector2(8, 8), 1f, SpriteEffects.None, 0);
                n -= 0.523599f;
            }

            Vector2 windowLocation = new Vector2(60, 30);
            int powerBarWidth = 43;
            MessageBox.DrawModelLarge(sb, new Point((int)windowLocation.X, (int)windowLocation.Y), new Point(powerBarWidth + 8, 25), false);
            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("minigame_wheel_power"), new Vector2(windowLocation.X + 10, windowLocation.Y + 2), ColorPalette.UILightBlueText, Color.Black);
            sb.DrawRectangleFill(new Rectangle((int)windowLocation.X + 4, (int)windowLocation.Y + 13, powerBarWidth, 7), Color.Black);
            // The red fill covers spinPower of the 43 px bar; 0.5 fills 21 px after the int cast.
            sb.DrawRectangleFill(new Rectangle((int)windowLocation.X + 4, (int)windowLocation.Y + 13, (int)(powerBarWidth * spinPower), 7), ColorPalette.UIRed);

            // Spinning has no case, so no prompt is drawn while the wheel turns.
            switch(state) {
                case WheelState.Waiting: {
                        int location = ButtonHelper.DrawButton(sb, new Vector2(GlobalShare.Safezone.Left, 188), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"));
                        // The second button is placed after the first, using the first call's
                        // returned width plus 10 px.
                        location += ButtonHelper.DrawButton(sb, new Vector2(GlobalShare.Safezone.Left + location + 10, 188), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_spin"));   
                    }
                    break;
                case WheelState.GetPower: {
                        int location = ButtonHelper.DrawButton(sb, new Vector2(GlobalShare.Safezone.Left, 188), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_confirm"));
                    }
                    break;
                case WheelState.Rewarding: {
                        DrawReward(sb);
                    }
                    break;
            }
        }

        private void DrawReward(SpriteBatch sb) {
            Point windowSize = new Point(120, 40);
            Point windowPos = new Point(GlobalShare.NativeResolution.X / 2 - windowSize.X / 2, 82);
            MessageBox.DrawModelLarge(sb, windowPos, windowSize, false);

            string title = string.Empty;

            // Respin gets the win title here; every line is centered on x = 192 by subtracting
            // half its measured width.
            title = reward >= WheelReward.Respin ? Database.GetString("minigame_win") : Database.GetString("minigame_lose");

            sb.DrawString(GlobalShare.Font_Regular_Bold, title, new Vector2(192 - GlobalShare.Font_Regular_Bold.MeasureString(title).X / 2, 88).Truncate(), ColorPalette.UILightBlueText, Color.Black);

            int yPos = 101;
            switch(reward) {
                case WheelReward.Poison: {
                        title = Database.GetString("minigame_wheel_poisoned");
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(192 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
                case WheelReward.LoseHP:
                case WheelReward.LoseMP:
                case WheelReward.WinHP:
                case WheelReward.WinMP: {
                        // Builds text such as the npc_shop_max string, the HP label and " -2"; the
                        // sign depends on whether the reward is a Lose or a Win value.
                        title = Database.GetString("npc_shop_max") + " " + (reward == WheelReward.LoseHP || reward == WheelReward.WinHP ? Database.GetString("stat_hp") : Database.GetString("stat_mp")) + (reward == WheelReward.LoseHP || reward == WheelReward.LoseMP ? " -" : " +") + rewardValue;
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(192 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
                case WheelReward.LoseStat:
                case WheelReward.WinStat: {
                        title = rewardStat + " " + (reward == WheelReward.WinStat ? "+" : "-") + rewardValue;
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(192 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
                case WheelReward.LoseGold:
                case WheelReward.WinGold: {
                        title = rewardValue.ToString();
                        // The money icon is placed 14 px left of where the centered amount text
                        // starts.
                        sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(182 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos + 2), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, Color.White);
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(196 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
                case WheelReward.Respin: {
                        title = Database.GetString("minigame_wheel_winspin");
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(192 - GlobalShare.Font_Regular.MeasureString(title).X / 2, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
                case WheelReward.WinSpell:
                case WheelReward.WinItem: {
                        title = this.rewardItem.Name;
                        // 20 px is reserved for the item icon before the name, and icon and name
                        // are centered together on x = 192.
                        int fullSize = 20 + (int)GlobalShare.Font_Regular.MeasureString(title).X;
                        this.rewardItem.DrawIcon(sb, new Vector2(192 - fullSize / 2, yPos), Color.White);
                        sb.DrawString(GlobalShare.Font_Regular, title, new Vector2(192 - fullSize / 2 + 20, yPos).Truncate(), Color.White, Color.Black);
                    }
                    break;
            }
        }

        /// <summary>
        /// Order matters: losses come before Respin and wins after it, and the comparisons in
        /// DetermineReward, Update and DrawReward depend on that. This order is not the order of
        /// the sectors on the wheel.
        /// </summary>
        public enum WheelReward {
            Poison,
            LoseGold,
            LoseStat,
            LoseHP,
            LoseMP,
            Respin,
            WinHP,
            WinStat,
            WinMP,
            WinGold,
            WinSpell,
            WinItem
        }

        /// <summary>
        /// Stages of one play, which Update moves through in the listed order; Rewarding goes back
        /// to Waiting on a respin.
        /// </summary>
        enum WheelState {
            Waiting,
            GetPower,
            Spinning,
            Rewarding
        }
    }
}
