/*
 * A key-binding row for one input action. It shows the action's friendly name and its current key,
 * lets the player rebind it through a confirmation dialog that waits for the next key press, and
 * restores a built-in default key on the interact input. Every change is written straight into
 * GlobalShare.InputState.KeyboardMappings, which is also the table the duplicate check scans. One
 * KeyboardMonitor is shared by all rows, and ActivateButton hands ModelUpdate to the confirmation
 * dialog as its per-frame logic.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Linq;
using Chasm.Gameplay;
using welsalor.common.Debug;
using welsalor.common.Linq;
using welsalor.common;

namespace Chasm.Menus
{
    public class UIKeyBoardMap : UISetting
    {
        public int ValueOffsetPosition = 138;
        public InputAction InputAction;
        public Keys Key = Keys.None;
        /// <summary>
        /// Static, so every row shares the monitor created by the first constructor.
        /// </summary>
        private static KeyboardMonitor keyboardMonitor;
        public string FriendlyName;
        private System.Action modelUpdateAction;
        public UIKeyBoardMap(InputAction action, string friendlyName)
        {
            FriendlyName = friendlyName;
            InputAction = action;
            // Starts from the key currently mapped to the action.
            Key = GlobalShare.InputState.KeyboardMappings[action];

            RefreshName();

            if (keyboardMonitor == null)
                keyboardMonitor = new KeyboardMonitor();

            // The delegate is created once here and reused each time ActivateButton installs it.
            modelUpdateAction = ModelUpdate;
        }

        public override string ActivateName
        {
            get { return Database.GetString("label_change"); }
        }


        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            // Uses the focused argument rather than IsFocused and, unlike the other settings, does
            // not also check Active.
            if (focused)
            {
                if (GlobalShare.InputState.MenuInteract)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                    GlobalShare.InputState.Reset();
                    // Restores a fixed default for the action; for example, Jump goes back to Z.
                    // An action not listed keeps its current Key, which is still written back.
                    // This path skips the containsKey check that ModelUpdate applies.
                    switch (InputAction)
                    {
                        case InputAction.MoveLeft:
                            Key = Keys.Left;
                            break;
                        case InputAction.MoveRight:
                            Key = Keys.Right;
                            break;
                        case InputAction.MoveUp:
                            Key = Keys.Up;
                            break;
                        case InputAction.MoveDown:
                            Key = Keys.Down;
                            break;
                        case InputAction.Jump:
                            Key = Keys.Z;
                            break;
                        case InputAction.LeftHand:
                            Key = Keys.X;
                            break;
                        case InputAction.RightHand:
                            Key = Keys.C;
                            break;
                        case InputAction.Backdash:
                            Key = Keys.V;
                            break;
                        case InputAction.CharacterMenu:
                            Key = Keys.Escape;
                            break;
                        case InputAction.Map:
                            Key = Keys.Tab;
                            break;
                        case InputAction.BumperLeft:
                            Key = Keys.A;
                            break;
                        case InputAction.BumperRight:
                            Key = Keys.D;
                            break;
                        default:
                            break;
                    }

                    GlobalShare.InputState.KeyboardMappings[InputAction] = Key;

                    RefreshName();
                }

                // Set on every frame while the row is focused, so the third button label shows the
                // set-default text for this row.
                GlobalShare.Menus.ButtonDisplay.Activate3Text = Database.GetString("options_controls_setdefault");
            }
        }

        public override void ActivateButton()
        {
            if (IsFocused)
            {

                // The dialog shows the directions with no buttons; from here on, ModelUpdate runs
                // as its per-frame logic.
                MenuManager.Confirmation.Show(Database.GetString("options_controls_directions"), false, null);
                MenuManager.Confirmation.ShowBackGround = true;
                MenuManager.Confirmation.ShowButtons = false;

                GlobalShare.InputState.Reset();

                MenuManager.Confirmation.UpdateLogic = modelUpdateAction;

                // Records the current keyboard state in the shared monitor before ModelUpdate
                // starts polling it.
                keyboardMonitor.Update(GlobalShare.InputState.CurrentKeyboardState, true);
            }
        }

        /// <summary>
        /// Only the first newly pressed key is used. It is accepted when it is not Enter or Escape
        /// and is not already bound to any action, this one included. So if Jump is bound to Z and
        /// the player presses Z while remapping Jump, the error sound plays and the dialog stays
        /// open. Escape closes the dialog without a change.
        /// </summary>
        private void ModelUpdate()
        {
            keyboardMonitor.Update(GlobalShare.InputState.CurrentKeyboardState, true);
            if (keyboardMonitor.NewlyPressedKeys.Count > 0)
            {
                Keys key = keyboardMonitor.NewlyPressedKeys.FirstOrDefault();

                if (!containsKey(key) && key != Keys.Enter && key != Keys.Escape)
                {
                    Key = key;
                    RefreshName();
                    MenuManager.Confirmation.Hide();

                    GlobalShare.InputState.KeyboardMappings[InputAction] = Key;

                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                }
                else if (key == Keys.Escape)
                {
                    MenuManager.Confirmation.Hide();
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                }
                else
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                }
            }
        }

        /// <summary>
        /// Scans every mapped action in turn and returns true if any of them is bound to key.
        /// </summary>
        private bool containsKey(Keys key)
        {
            foreach (InputAction action in GlobalShare.InputState.KeyboardMappings.Keys)
            {
                if (GlobalShare.InputState.KeyboardMappings[action] == key)
                    return true;
            }
            return false;
        }

        void RefreshName()
        {
            Value = Key.ToString();
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);
            Vector2 relativePos = RelativePosition;
            float alpha = opacity;

            Color c = Color.White;
            if (IsFocused)
            {
                float c2 = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                c = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, c2) * alpha;
            }
            else
            {
                c = ColorPalette.UIRed * alpha;
            }

            // Recomputed on every draw, so it replaces the field's initial 138 and any value set
            // from outside.
            ValueOffsetPosition = 125 + ValueOffset;
            spriteBatch.DrawString(GlobalShare.Font_Large, FriendlyName, new Vector2(relativePos.X, relativePos.Y), IsFocused ? c : (ColorPalette.UILightBlueText * alpha), ColorPalette.TextShadowColor * alpha);
            // The key name is right-aligned, so it ends at that x.
            DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Large, Value, new Vector2(relativePos.X + ValueOffsetPosition, relativePos.Y), IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor * alpha);
        }
    }
}
