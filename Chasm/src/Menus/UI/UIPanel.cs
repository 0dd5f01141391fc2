/*
 * Maps menu input to up to five optional callbacks (confirm, cancel, X, interact and right bumper)
 * and writes their button labels to the shared button display on each update. Show sets the
 * callbacks and turns on the matching display flags. Update runs at most one action per frame, in
 * a fixed order, and only while the panel is active, enabled and focused. Each handler plays a
 * sound if allowed, resets input, and then runs its callback.
 */
using System;
using System.Text;
using Chasm.Menus.UI;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;



namespace Chasm.Menus.UI {
   public class UIPanel : UIComponent {

      /// <summary>
      /// Default labels are loaded from the string database, and the panel starts enabled.
      /// </summary>
      public UIPanel() {
         CancelText = Database.GetString("label_back");
         Action1Text = Database.GetString("label_confirm");
         Enabled = true;
         }

      public bool PlayCancelSound = true;
      public bool PlayAction1Sound = true;
      public bool PlayAction2Sound = true;
      public bool PlayAction3Sound = true;
      public bool PlayRightBumperSound = true;

      public bool ShowButtons = true;
      public bool ActionsEnabled = true;

      /// <summary>
      /// Only the confirm and cancel handlers check this; the X, interact and bumper handlers
      /// always reset input.
      /// </summary>
      public bool ResetInputs = true;

      public string Action1Text;
      public string Action2Text;
      public string Action3Text;
      public string RightBumperText;
      public string CancelText;

      internal Action Action1Action;
      internal Action Action2Action;
      internal Action Action3Action;
      internal Action RightBumperAction;
      internal Action CancelAction;

      /// <summary>
      /// The two-argument Show clears Action2Action, so the second action must be set after that
      /// call and not before it.
      /// </summary>
      public virtual void Show(Action accept, Action action2, Action cancel) {
         Show(accept, cancel);
         Action2Action = action2;
         if (Action2Action != null) { 
            showActivate2 = true;
            }
         }

      public string Title;

      public virtual void Show(Action accept, Action cancel) {
         // Labels go back to their defaults on every Show, so custom text must be set after Show
         // is called.
         CancelText = Database.GetString("label_back");
         Action1Text = Database.GetString("label_confirm");
         Active = true;
         Action1Action = accept;
         Action2Action = null;
         CancelAction = cancel;
         Enabled = true;
         // Only the cancel, confirm and X flags are recomputed here; showActivate3 and
         // showRightBumper keep whatever value they had before.
         showCancel = false;
         showActivate1 = false;
         showActivate2 = false;
         if (CancelAction != null) { 
            showCancel = true;
            }
         if (Action1Action != null) { 
            showActivate1 = true;
            }
         }

      internal bool showActivate1;
      internal bool showActivate2;
      internal bool showActivate3;
      internal bool showRightBumper;
      internal bool showCancel;

      /// <summary>
      /// Input is reset before the callback runs, so the callback sees a cleared input state.
      /// </summary>
      internal virtual void ActionAcivated() {
         if (Action1Action != null) {
            if (PlayAction1Sound)
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
            if (ResetInputs)
               GlobalShare.InputState.Reset();
            Action1Action.Invoke();
            }
         }

      internal virtual void CancelAcivated() {
         if (CancelAction != null) {
            if (PlayCancelSound)
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
            if (ResetInputs)
               GlobalShare.InputState.Reset();
            CancelAction.Invoke();
            }
         }

      /// <summary>
      /// The base update always runs, even when this panel ignores input.
      /// </summary>
      public override void Update(float elapsedTime, bool focused) {
         base.Update(elapsedTime, focused);

         if (Active == false || Enabled == false || focused == false)
            return;

         if (ActionsEnabled) {
            // Handled as an else-if chain, so only one action runs per frame, in the order select,
            // cancel, X, interact, bumper.
            if (GlobalShare.InputState.MenuSelect)
               ActionAcivated();
            else if (GlobalShare.InputState.MenuCancel)
               CancelAcivated();
            else if (GlobalShare.InputState.MenuXButton)
               MenuXButton();
            else if (GlobalShare.InputState.MenuInteract)
               MenuInteract();
            else if (GlobalShare.InputState.MenuBumperRight)
               RightBumperButton();
            }

         // Labels are written again on every update while the panel is active, enabled and
         // focused, and only for the buttons whose show flag is set.
         if (Enabled && ShowButtons && ActionsEnabled) {

            if (showCancel)
               GlobalShare.Menus.ButtonDisplay.CancelText = CancelText;

            if (showActivate1)
               GlobalShare.Menus.ButtonDisplay.Activate1Text = Action1Text;

            if (showActivate2)
               GlobalShare.Menus.ButtonDisplay.Activate2Text = Action2Text;

            if (showActivate3)
               GlobalShare.Menus.ButtonDisplay.Activate3Text = Action3Text;

            if (showRightBumper)
               GlobalShare.Menus.ButtonDisplay.RightBumperText = RightBumperText;
            }

         }

      private void RightBumperButton() {
         if (RightBumperAction != null) {
            if (PlayRightBumperSound)
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
            GlobalShare.InputState.Reset();
            RightBumperAction.Invoke();
            }
         }

      private void MenuInteract() {
         if (Action3Action != null) {
            if (PlayAction3Sound)
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
            GlobalShare.InputState.Reset();
            Action3Action.Invoke();
            }
         }

      private void MenuXButton() {
         if (Action2Action != null) {
            if (PlayAction2Sound)
               SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
            GlobalShare.InputState.Reset();
            Action2Action.Invoke();
            }
         }

      /// <summary>
      /// The title is drawn 14 pixels above RelativePosition and faded by opacity before the base
      /// draw runs.
      /// </summary>
      public override void Draw(SpriteBatch spriteBatch, float opacity) {
         if (!string.IsNullOrEmpty(Title)) {
            Vector2 pos = RelativePosition;
            spriteBatch.DrawString(GlobalShare.Font_Large, Title, new Vector2(pos.X, pos.Y - 14), ColorPalette.UIWhite * opacity);
            }
         base.Draw(spriteBatch, opacity);
         }
      }
   }
