/*
 * Handles a usable save station. Activated locks player input, switches the player to the Saving
 * state and starts a lockout countdown of 1 second, or 2 seconds when the HUD is hidden. Once less
 * than 0.7 seconds remain, Update heals the player once: it plays a sound, spawns two floor
 * effects, restores full HP except on Nightmare, shows the amount healed and cures the player if
 * poisoned. When the countdown reaches zero, a confirmation prompt either saves and then releases
 * the player, or just releases them. With the HUD hidden or in demo mode, the player is released
 * with no prompt.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class Savepoint : GenericProp, IMapDrawable
    {
        /// <summary>
        /// Seconds left in the lockout. The save sequence in Update runs only while this is
        /// positive.
        /// </summary>
        private float lockoutTimer;

        /// <summary>
        /// Makes the heal happen once per activation.
        /// </summary>
        private bool healed;

        private Animation2D hintAnimation;

        public override string AtlasKey
        {
            get { return null; }
        }

        public override bool CanActivate
        {
            get { return true; }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsUsable
        {
            get { return true; }
        }

        public override void Loaded()
        {
            hintAnimation = Database.GetAnimationPooled("fx_saveroomhint", true);
            base.Loaded();
        }

        public override void Activated()
        {
            base.Activated();
            // With the 1 second lockout the heal comes about 0.3 seconds after use; with 2 seconds
            // it comes about 1.3 seconds after.
            lockoutTimer = 1f;
            if (!GlobalShare.ShowHUD)
            {
                lockoutTimer = 2f;
            }

            GlobalShare.LocalPlayer.IgnoreUserInput(true);
            GlobalShare.LocalPlayer.ChangeState(MovementState.Saving);
            healed = false;
        }

        public override void Update(float elapsedTime)
        {
            hintAnimation.Update(elapsedTime);
            if (lockoutTimer > 0f)
            {
                lockoutTimer -= elapsedTime;
                if (!healed && lockoutTimer < 0.7f)
                {
                    healed = true;

                    SoundHelper.Play(SoundNames.HEAL, 0.3f, 0.6f);
                    GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_saveroom_floorlight"),
                        new Vector2(GlobalShare.LocalPlayer.Position.X,
                            GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight));

                    GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_saveroom_swoosh"),
                        new Vector2(GlobalShare.LocalPlayer.Position.X,
                            GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight + 1), true, 0f, null, false, null);
                    if (GlobalShare.WorldSaveState.Difficulty != Difficulty.Nightmare)
                    {
                        // The amount requested is the missing HP, and AddHP's return value is
                        // treated as the amount healed; a number is shown only when it is above
                        // zero.
                        var heal = GlobalShare.LocalPlayer.AddHP(GlobalShare.LocalPlayer.HPMax - GlobalShare.LocalPlayer.HPCurrent, false);
                        if (heal > 0)
                        {
                            GlobalShare.World.MessageDisplay.AddDamageMessage(heal,
                                new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y - 22),
                                DamageType.None, true);
                        }
                    }

                    // Cure runs only when poison is among the status effects, and the call itself
                    // takes no effect type.
                    if (GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Poison))
                    {
                        GlobalShare.LocalPlayer.StatusEffects.Cure();
                    }
                }

                // This is reached in the frame the countdown crosses zero. The timer is then no
                // longer positive, so the prompt or release happens only once.
                if (lockoutTimer <= 0f)
                {
                    if (!GlobalShare.DemoMode && GlobalShare.ShowHUD)
                    {
                        GlobalShare.Menus.ShowConfirmation(Database.GetString("saveload_overwritedata"), Database.GetString("label_yes"), Database.GetString("label_no"),
                            delegate
                            {
                                try
                                {
                                    // These fields are set before SaveThread so the written save
                                    // includes them. The save position is the player's last ground
                                    // position, not the current one.
                                    GlobalShare.WorldSaveState.OverworldFileName = "overworld";
                                    GlobalShare.WorldSaveState.IsNewGame = false;
                                    GlobalShare.LocalPlayer.SavePosition = GlobalShare.LocalPlayer.LastGroundPosition;
                                    GlobalShare.LocalPlayer.SaveRoomId = GlobalShare.World.CurrentRoom.Id;
                                    GlobalShare.UserInfo.IncrementStat("TimesSaved");

                                    GlobalShare.WorldSaveState.SaveThread(null);
                                    ExitSave();
                                }
                                catch (Exception e)
                                {
                                    // The exception is logged and rethrown, so ExitSave is skipped
                                    // when saving fails.
                                    Console.WriteLine(e);
                                    throw;
                                }
                            },
                            delegate { ExitSave(); }, false);
                    }
                    else
                    {
                        ExitSave();    
                    }
                }
            }

            base.Update(elapsedTime);
        }

        /// <summary>
        /// Both prompt answers and the no-prompt path end here to restore player input and clear
        /// the global input lock.
        /// </summary>
        private void ExitSave()
        {
            GlobalShare.LocalPlayer.ResetInput();
            GlobalShare.LocalPlayer.ExitSave();
            GlobalShare.IgnoreInput = false;
        }

        public void DrawMap(SpriteBatch sb, Vector2 pos)
        {
            // Marks the savepoint on the map as a 2x2 fuchsia square at the given map position.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X, (int)pos.Y, 2, 2), Color.Fuchsia);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // The hint animation is drawn with additive blending, 3 units left of and 5 units
            // below the prop, between a paired start and end call.
            sb.StartAdditive();
            hintAnimation.Draw(sb, Position.Add(-3, 5));
            sb.EndAdditive();
        }
    }
}
