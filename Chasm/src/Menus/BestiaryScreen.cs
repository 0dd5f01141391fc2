/*
 * Lists every named enemy type from the database with its kill record, lets the player page
 * through them with menu input, and draws a journal page for the selected one. A locked entry
 * shows a lock and the kills still needed; an unlocked entry shows its animation, kills, level,
 * HP, XP and drops. Show builds the list and loads the arrows and textures. Update moves the index
 * with key-repeat timing and calls SelectionChanged, which swaps the pooled portrait animation.
 * Draw reads the index and the locked flag. Cancelling disposes the animations, and Show has to
 * run again before the screen is updated or drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Chasm.Menus.UI;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;



namespace Chasm.Menus {
   public class BestiaryScreen : UIPanel {
      /// <summary>
      /// One entry per enemy type that has a name; index is a position in this list, not in
      /// Database.EnemyTypeList.
      /// </summary>
      List<BestiaryItem> _enemies;

      int index;

      Animation2D mapArrowLeft;
      Animation2D mapArrowRight;
      Animation2D enemyAnimation;

      /// <summary>
      /// Set by SelectionChanged; true while the selected entry's counter is not unlocked, and Draw
      /// then shows the locked layout.
      /// </summary>
      bool SelectedEnemyUnknown = true;
      bool _isMainMenu;
      /// <summary>
      /// Seconds between repeated moves while a direction is held down.
      /// </summary>
      const float keypressHoldTimeoutMax = 0.12f;

      /// <summary>
      /// Types whose portrait is centred vertically instead of standing on the bottom of the
      /// portrait box.
      /// </summary>
      List<Type> flyingEnemies;
      /// <summary>
      /// Types whose portrait is drawn from the top-left corner of the portrait box, ignoring the
      /// other placement rules.
      /// </summary>
      List<Type> customPortraitEnemies;

      /// <summary>
      /// Counts down in Update; a held direction moves again only once this reaches zero or below.
      /// </summary>
      float keypressHoldTimeout;

      public void Show(bool isMainMenu) {
         Active = true;
         index = 0;
         keypressHoldTimeout = 0f;
         _isMainMenu = isMainMenu;

         // One-time setup, guarded by _enemies being null. The cancel lambda reads _isMainMenu
         // each time it runs, so a later Show with a different flag still sends the player to the
         // right place.
         if (_enemies == null) {
            showCancel = true;
            // From the main menu, cancelling returns to the main menu; otherwise it closes this
            // panel and resets input.
            CancelAction = () => {
               if (_isMainMenu) {
                  GlobalShare.Menus.ShowMainMenu();
                  }
               else {
                  Close();
                  GlobalShare.InputState.Reset();
                  }
               };

            _enemies = new List<BestiaryItem>();

            flyingEnemies =
               new List<Type>() {
                  typeof(Bat),
                  typeof(VampireBat),
                  typeof(GlowWorm),
                  typeof(Spectre),
                  typeof(BigFly),
                  typeof(GhostWorker),
                  typeof(VineCrawler),
                  typeof(Jellyfish),
                  typeof(Wasp),
                  typeof(DireWasp),
                  typeof(Nymph),
                  typeof(Imp),
                  typeof(HangingSpider),
                  typeof(Phantom),
                  typeof(Ghost),
                  typeof(Witch),
                  typeof(Wraith),
                  typeof(Eyebat),
                  typeof(EyebatMini),
                  typeof(Priest),
                  typeof(Priestess),
                  typeof(FlyingFungus),
                  typeof(Grell)
                  };

            customPortraitEnemies =
               new List<Type>() {
                  typeof(BossMaggot),
                  typeof(BossStatue),
                  typeof(Ulak),
                  typeof(Worm),
                  typeof(Dhole)
                  };
            }
         // The list is rebuilt on every Show, so unlocks and kill counts match the current save
         // state.
         _enemies.Clear();
         foreach (Type t in Database.EnemyTypeList) {
            bool isBoss = t.IsSubclassOf(typeof(Boss));
            EnemySpawnData sd = Database.GetEnemyData(t);
            // Types whose spawn data has no name are left out. IsBoss is written into the spawn
            // data that GetEnemyData returns.
            if (sd.Name != null) {
               sd.IsBoss = isBoss;
               EnemyCounter killCounter = GlobalShare.WorldSaveState.EnemiesKilled[t];
               BestiaryItem bi = new BestiaryItem() {
                  EnemyCounter = killCounter,
                  SpawnData = Database.GetEnemyData(t)
                  };
               _enemies.Add(bi);
               // Index is 0 during this loop, so each call selects the first entry. After the
               // loop, the selection state and animation belong to entry 0. If no type has a name,
               // this is never called.
               SelectionChanged();
               }
            }
         mapArrowLeft = Database.GetAnimationPooled("ui_map_arrowleft", true);
         mapArrowRight = Database.GetAnimationPooled("ui_map_arrowright", true);

         paperTexture = Database.GetAtlasTexture("UI/ui_bestiary_window");
         lockTexture = Database.GetAtlasTexture("UI/ui_bestiary_lock");
         }

      AtlasTexture paperTexture;
      AtlasTexture lockTexture;

      /// <summary>
      /// Always marks the selection as unknown first. Only an unlocked entry disposes the old
      /// animation and fetches its own from the pool. A locked entry leaves the previous animation
      /// in place, and Draw hides it through SelectedEnemyUnknown. An empty animation key leaves no
      /// portrait.
      /// </summary>
      void SelectionChanged() {
         BestiaryItem bi = _enemies[index];
         SelectedEnemyUnknown = true;
         if (bi.EnemyCounter.Unlocked) {
            SelectedEnemyUnknown = false;
            if (enemyAnimation != null && !enemyAnimation.Disposed) {
               enemyAnimation.Dispose();
               }
            enemyAnimation = null;
            if (!string.IsNullOrEmpty(bi.SpawnData.BestiaryAnimationKey))
               enemyAnimation = Database.GetAnimationPooled(bi.SpawnData.BestiaryAnimationKey, true);
            }
         }

      public override void Update(float elapsedTime, bool focused) {
         base.Update(elapsedTime, focused);
         if (Active) {
            if (keypressHoldTimeout > 0) keypressHoldTimeout -= elapsedTime;
            if (enemyAnimation != null && !enemyAnimation.Disposed) 
               enemyAnimation.Update(elapsedTime);
            mapArrowLeft.Update(elapsedTime);
            mapArrowRight.Update(elapsedTime);
            // A fresh press moves at once and then waits about 0.3 s before repeating; while the
            // button is held it repeats every 0.12 s. For example, a press at t=0 moves, then
            // moves again at 0.3 and at 0.42.
            if (GlobalShare.InputState.MenuRight || (GlobalShare.InputState.MenuRightHold && keypressHoldTimeout <= 0)) {
               keypressHoldTimeout = (GlobalShare.InputState.MenuRight) ? 0.29999998f : keypressHoldTimeoutMax;
               index++;
               if (index >= _enemies.Count)
                  index = 0;
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
               SelectionChanged();
               }
            else if (GlobalShare.InputState.MenuLeft || (GlobalShare.InputState.MenuLeftHold && keypressHoldTimeout <= 0)) {
               keypressHoldTimeout = (GlobalShare.InputState.MenuLeft) ? 0.29999998f : keypressHoldTimeoutMax;
               index--;
               if (index < 0)
                  index = _enemies.Count - 1;
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
               SelectionChanged();
               }
            else if (GlobalShare.InputState.MenuUp) {
               // Up jumps ten entries forward and wraps once; with 25 entries, index 20 becomes 30
               // and then 5.
               index = index + 10;
               if (index >= _enemies.Count)
                  index = index - _enemies.Count;
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
               SelectionChanged();
               }
            else if (GlobalShare.InputState.MenuDown) {
               // Down jumps ten entries back; with 25 entries, index 3 becomes -7 and then 25 + -7
               // = 18.
               index = index - 10;
               if (index < 0)
                  index = _enemies.Count + index;
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
               SelectionChanged();
               }
            }
         }

      /// <summary>
      /// Disposes and clears the portrait and both arrows before the base class plays the sound and
      /// runs CancelAction.
      /// </summary>
      internal override void CancelAcivated() {
         if (enemyAnimation != null && !enemyAnimation.Disposed) enemyAnimation.Dispose();
         if (mapArrowLeft != null && !mapArrowLeft.Disposed) mapArrowLeft.Dispose();
         if (mapArrowRight != null && !mapArrowRight.Disposed) mapArrowRight.Dispose();
         
         enemyAnimation = null;
         mapArrowLeft = null;
         mapArrowRight = null;
         base.CancelAcivated();
         }


      private bool IsFlying(Type t) {
         if (flyingEnemies.Contains(t)) return true;
         return false;
         }


      private bool IsCustomPortrait(Type t) {
         if (customPortraitEnemies.Contains(t)) return true;
         return false;
         }

      /// <summary>
      /// Nothing is drawn while the list is empty. Every position below is measured from the page
      /// origin at (65, 36).
      /// </summary>
      public override void Draw(SpriteBatch sb, float opacity) {
         if (_enemies.Count > 0) {
            Vector2 pos = new Vector2(65, 36);
            sb.Draw(paperTexture.Wrap.Texture, pos, paperTexture.SrcRect, Color.White);

            // Each arrow is fully opaque only while its direction is held; otherwise it is drawn
            // at 20%.
            mapArrowLeft.Draw(sb, new Vector2(56, 110), false, 0, Color.White * (GlobalShare.InputState.MenuLeftHold ? 1.0f : 0.2f));
            mapArrowRight.Draw(sb, new Vector2(327, 110), false, 0, Color.White * (GlobalShare.InputState.MenuRightHold ? 1.0f : 0.2f));

            sb.DrawString(GlobalShare.Font_Large_Bold, SelectedEnemyUnknown ? Database.GetString("bestiary_unknown") : _enemies[index].SpawnData.Name, pos.Add(25, 18), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
            DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large_Bold, Database.GetString("bestiary_number"), pos.Add(216, 18), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
            // Numbers are shown starting from 1 and padded to two digits: index 8 shows "09" and
            // index 9 shows "10".
            string index_string = ((index < 9) ? "0" : "") + (index + 1);
            sb.DrawString(GlobalShare.Font_Large_Bold, index_string, pos.Add(220, 18), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);

            Color uiBlack = ColorPalette.TextColor;

            int margin = 8;
            // x1 = 65 + 236 - 8 = 293 is the right edge for the value column, and x2 = 65 + 132 +
            // 8 = 205 is the left edge for the label column.
            int x1 = (int)pos.X + 236 - margin;
            int x2 = (int)pos.X + 132 + margin;
            int y = (int)pos.Y + 5;


            EnemySpawnData esd = _enemies[index].SpawnData;
            int currentKills = 0;
            int killsNeeded = 0;
            // Kill figures stay at zero unless the save state has an entry for this enemy type.
            if (esd != null && GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(esd.EnemyType)) {
               currentKills = _enemies[index].EnemyCounter.Current;
               killsNeeded = _enemies[index].EnemyCounter.Needed;
               }


            // The portrait box is 105 by 85 pixels at (90, 74).
            Rectangle portraitRect = new Rectangle((int)pos.X + 25, (int)pos.Y + 38, 105, 85);

            if (SelectedEnemyUnknown) {
               sb.Draw(lockTexture.Wrap.Texture, new Vector2(portraitRect.Center.X - 19, portraitRect.Center.Y - 21), lockTexture.SrcRect, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
               // The text area starts 108 pixels right of the portrait box, at x = 198, and is 103
               // pixels wide; only its horizontal centre is used.
               Rectangle textRect = new Rectangle(portraitRect.X + 108, portraitRect.Y + 1, portraitRect.Width - 2, portraitRect.Height);

               string unknown_desc = Database.GetString("bestiary_locked");
               int center = (int)(GlobalShare.Font_Large_Bold.MeasureString(unknown_desc).X / 2);
               sb.DrawString(GlobalShare.Font_Large_Bold, unknown_desc, new Vector2(textRect.Center.X - center, 95), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
               // The kills still needed, Needed minus Current, replace "%number" in the first
               // direction line.
               int left = killsNeeded - currentKills;
               unknown_desc = Database.GetString("bestiary_directions1").Replace("%number", left.ToString());
               center = (int)(GlobalShare.Font_Large_Bold.MeasureString(unknown_desc).X / 2);
               sb.DrawString(GlobalShare.Font_Regular_Bold, unknown_desc, new Vector2(textRect.Center.X - center, 115), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor); ;

               // line 2
               unknown_desc = Database.GetString("bestiary_directions2");
               center = (int)(GlobalShare.Font_Large_Bold.MeasureString(unknown_desc).X / 2);
               sb.DrawString(GlobalShare.Font_Regular_Bold, unknown_desc, new Vector2(textRect.Center.X - center, 126), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
               }
            else {
               if (enemyAnimation != null) {
                  // The default anchor is bottom-centre, 3 pixels up. Flying types move to the
                  // vertical centre, and custom-portrait types override both. The Gargoyle and
                  // DireWasp nudges apply only when the portrait is not custom.
                  Vector2 anim_pos = new Vector2(portraitRect.Center.X, portraitRect.Bottom - 3);
                  if (IsFlying(_enemies[index].SpawnData.EnemyType))
                     anim_pos = new Vector2(anim_pos.X, portraitRect.Center.Y);
                  if (IsCustomPortrait(_enemies[index].SpawnData.EnemyType))
                     anim_pos = new Vector2(portraitRect.X + 1, portraitRect.Y + 4);
                  else {
                     if (_enemies[index].SpawnData.EnemyType == typeof(Gargoyle)) {
                        anim_pos.Y = anim_pos.Y - 16;
                        }

                     if (_enemies[index].SpawnData.EnemyType == typeof(DireWasp)) {
                        anim_pos.Y = anim_pos.Y + 4;
                        }
                     }
                  enemyAnimation.Draw(sb, anim_pos, false, 0, Color.White);
                  }
               // The stat rows start at y = 78, and each DrawRightString call moves y down 11
               // pixels to the next row.
               y = (int)pos.Y + 42;
               DrawLeftString(sb, Database.GetString("pausemenu_kills"), x2, y, uiBlack);
               DrawRightString(sb, currentKills.ToStringBuilder(), x1, ref y);

               DrawLeftString(sb, Database.GetString("stat_level"), x2, y, uiBlack);
               DrawRightString(sb, esd.Level.ToStringBuilder(), x1, ref y);

               DrawLeftString(sb, Database.GetString("stat_hp"), x2, y, uiBlack);
               int hp = esd.MaxHP;
               // HP is passed through the save state's multiplier before it is shown, so the
               // figure can differ from the raw MaxHP.
               GlobalShare.WorldSaveState.GetEnemyHPMultiplyer(ref hp);
               DrawRightString(sb, hp.ToStringBuilder(), x1, ref y);
               DrawLeftString(sb, Database.GetString("stat_exp"), x2, y, uiBlack);
               DrawRightString(sb, esd.XP.ToStringBuilder(), x1, ref y);

               DrawLeftString(sb, Database.GetString("bestiary_drops"), x2, y, uiBlack);
               // The two drop lines sit 12 pixels below the label, each with a dash, and are 11
               // pixels apart.
               y += 12;
               sb.DrawString(GlobalShare.Font_Regular, "-", new Vector2(x2 + 6, y), uiBlack);
               sb.DrawString(GlobalShare.Font_Regular, "-", new Vector2(x2 + 6, y + 11), uiBlack);
               int xOffset = 12;
               // An empty or "None" drop shows the none label. A real drop shows its item name
               // only after the counter records that it has dropped, and shows the unknown label
               // before that.
               if (!String.IsNullOrEmpty(esd.UncommonDrop) && esd.UncommonDrop != "None") {
                  Item itm = Database.GetItem(esd.UncommonDrop, false);
                  string itemName = itm.Name;
                  if (!_enemies[index].EnemyCounter.DroppedUncommon)
                     itemName = Database.GetString("bestiary_unknown");
                  sb.DrawString(GlobalShare.Font_Regular, itemName, new Vector2(x2 + xOffset, y), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
                  }
               else {
                  sb.DrawString(GlobalShare.Font_Regular, Database.GetString("bestiary_none"), new Vector2(x2 + xOffset, y), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
                  }
               y += 11;
               if (!String.IsNullOrEmpty(esd.RareDrop) && esd.RareDrop != "None") {
                  Item itm = Database.GetItem(esd.RareDrop, false);
                  string itemName = itm.Name;
                  if (!_enemies[index].EnemyCounter.DroppedRare)
                     itemName = Database.GetString("bestiary_unknown");
                  sb.DrawString(GlobalShare.Font_Regular, itemName, new Vector2(x2 + xOffset, y), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
                  }
               else {
                  sb.DrawString(GlobalShare.Font_Regular, Database.GetString("bestiary_none"), new Vector2(x2 + xOffset, y), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
                  }
               }
            y += 10;
            }
         }

      /// <summary>
      /// Draws a label without moving y, so it must come before the matching DrawRightString on the
      /// same row.
      /// </summary>
      void DrawLeftString(SpriteBatch sb, string s, int x, int y, Color c, bool bold = true) {
         SpriteFont sf = GlobalShare.Font_Large_Bold;
         if (!bold) sf = GlobalShare.Font_Large;
         sb.DrawString(sf, s, new Vector2(x, y), c, ColorPalette.TextJournalShadowColor);
         }

      /// <summary>
      /// Draws a value right-aligned at x with the regular large font, then moves the shared row
      /// position down by 11.
      /// </summary>
      void DrawRightString(SpriteBatch sb, System.Text.StringBuilder s, int x, ref int y) {
         DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, s, new Vector2(x, y), ColorPalette.TextColor, ColorPalette.TextJournalShadowColor);
         y += 11;
         }

      /// <summary>
      /// Only clears Active; the animations stay loaded until the cancel path disposes them.
      /// </summary>
      public void Close() {
         if (Active) {
            Active = false;
            }
         }

      }

   }
