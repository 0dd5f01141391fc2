/*
 * Pops up a small list of named commands for a save slot, each bound to an action. Callers fill it
 * with AddAction after Clear; names and actions go into parallel lists, so the selected index
 * picks the action, and names marked disabled are drawn faded and answer with an error sound
 * instead of running. Choosing an enabled item or cancelling clears Visible, while Update and Draw
 * do not check Visible themselves.
 */
using System;
using System.Collections.Generic;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Menus
{
	public class SaveSlotManageOverlay
	{
        public string Name;
        public readonly UIListView<string> Options;
        public bool Visible;
        /// <summary>
        /// Keyed by item name, so two items with the same name share one enabled state.
        /// </summary>
        private readonly HashSet<string> DisabledItems = new HashSet<string>();
        /// <summary>
        /// Parallel to the list's items: entry i runs when item i is chosen.
        /// </summary>
        private List<Action> _actions = new List<Action>();

        public SaveSlotManageOverlay()
        {
            Options = new UIListView<string>();
            Options.DrawItem += DrawItem;
            Options.Width = 70;
            Options.Height = 70;
            Options.ItemHeight = 10;
            Options.BackgroundColor = ColorPalette.MapMinesBackground;
            Options.Padding = new Point(1, 1);
            Options.RelativePosition = new Vector2(133, 145);
            Options.Active = true;
            Options.ShowColumns = false;
            Options.ShowBackGround = false;
            Options.ShowBorder = false;
            Name = Database.GetString("pausemenu_journal");
            Options.CategoryHeight = 14;
            Options.ActionsEnabled = true;
            Options.ShowButtons = false;
            // The list's own accept and cancel sounds are turned off because the handlers below
            // play their own, including the error sound for disabled items.
            Options.PlayAction1Sound = false;
            Options.PlayCancelSound = false;
            Options.Action1Action = () =>
            {
                if (DisabledItems.Contains(Options.Items[Options.SelectedIndex]))
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                    return;
                }

                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                // Hidden before the action runs, so an action that reopens the overlay leaves it
                // visible.
                Visible = false;
                _actions[Options.SelectedIndex]();
            };
            Options.CancelAction = () =>
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                Visible = false;
            };
        }

        public void AddAction(string name, Action a, string category, bool enabled)
        {
            if (!enabled)
            {
                DisabledItems.Add(name);
            }
            if (!string.IsNullOrWhiteSpace(category))
            {
                Options.AddCategory(category);
            }
            Options.AddItem(name);
            _actions.Add(a);
        }

        /// <summary>
        /// Clears all three collections together so names, disabled marks and actions stay aligned.
        /// </summary>
        public void Clear()
        {
            DisabledItems.Clear();
            Options.Clear();
            _actions.Clear();
        }

        private void DrawItem(UIListView<string> listview, int index, SpriteBatch sb, string value, Vector2 position, int column, bool isselected, float alpha)
        {
            var state = DisabledItems.Contains(value);
            float itemalpha = 1;
            // Disabled items draw at half opacity.
            if (state) { itemalpha = .5f; }
            switch (column)
            {
                case 0:
                    var c = Color.White * itemalpha;
                    // Column 0 uses the small font, nudged 10 px right and 1 px up.
                    sb.DrawString(GlobalShare.Font_Small, value, new Vector2(position.X + 10, position.Y - 1f), c, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    break;
                case 1:
                    sb.DrawString(GlobalShare.Font_Regular, value, position, Color.White * itemalpha);
                    break;
            }
        }

        public void Update(float elapsed)
        {
            Options.Update(elapsed, true);
        }

        public void Draw(SpriteBatch sb)
        {
            // The frame extends 3 px past the list on the left and top, 4 px on the right and 5 px
            // at the bottom.
            MessageBox.DrawModel(sb, new Point((int)Options.RelativePosition.X - 3, (int)Options.RelativePosition.Y - 3), new Point(Options.Width + 7, Options.Height + 8), false, 1f, true, false);

            Options.Draw(sb, 1f);

            var p = 10;
            // Builds a left-pointing tab on the list's edge: two border-coloured arrows one pixel
            // apart, a background-coloured arrow drawn between them to leave an outline, then a
            // border-coloured strip.
            GraphicUtil.DrawArrow(sb, Options.RelativePosition.Subtract(0, -(p - 1)), Options.BorderColor, Direction.Left);
            GraphicUtil.DrawArrow(sb, Options.RelativePosition.Subtract(0, -(p + 1)), Options.BorderColor, Direction.Left);
            GraphicUtil.DrawArrow(sb, Options.RelativePosition.Subtract(0, -p), Options.BackgroundColor, Direction.Left);
            sb.Draw(GlobalShare.WhitePixel, Options.RelativePosition.Subtract(5, -(p + 4)).ToRectangle(), Options.BorderColor);
        }
    }
}
