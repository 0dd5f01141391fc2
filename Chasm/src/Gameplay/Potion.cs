/*
 * Drinkable item. Use applies the effect for its PotionType, and a crystal brooch accessory boosts
 * restores and durations. Then it plays the drink sound. PerformAction marks the hand as
 * attacking. It stops with an error sound and resets the state for an empty potion before ignore
 * lists are cleared.
 */
namespace Chasm.Gameplay
{
    using System;
    using Chasm.Gameplay.Weapons;
    using global::welsalor.common.Scripting.Attributes;

    public class Potion : ActiveItem
    {
        public int MP_Restore = 0;
        public PotionType PotionType;
        public int Duration;

        /// <summary>
        /// Adds a truncated share of value when bonus is set. For example, 50 at 0.3 gives
        /// 50+15=65, and 600 at 0.2 gives 720.
        /// </summary>
        private int BroachBonus(int value, bool bonus, float p = 0.3f)
        {
            if(bonus)
                value += (int)(value * p);
            return value;
        }


        public override void Use(bool leftHand)
        {
            var playerHasBroach = Player.HasACC("accessory_crystalbrooch");
            switch(PotionType)
            {
                // The three restore types share one path. Only positive HP_Restore or MP_Restore
                // values are applied, each boosted by 30% with the brooch.
                case PotionType.Health:
                case PotionType.Mana:
                case PotionType.Elixir:
                    if(HP_Restore > 0)
                    {
                        GlobalShare.LocalPlayer.AddHP(BroachBonus(HP_Restore, playerHasBroach), false, false);
                    }

                    if(MP_Restore > 0)
                    {
                        GlobalShare.LocalPlayer.AddMP(BroachBonus(MP_Restore, playerHasBroach));
                    }

                    break;
                case PotionType.PoisonAntidote:
                    GlobalShare.LocalPlayer.StatusEffects.Cure(StatusEffectType.Poison);
                    break;
                case PotionType.Sight:
                    GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Sight, BroachBonus(Duration, playerHasBroach, 0.2f));
                    break;
                case PotionType.CurseAntidote:
                    GlobalShare.LocalPlayer.StatusEffects.Cure(StatusEffectType.Cursed);
                    break;
                case PotionType.Shield:
                case PotionType.Fury:
                    // Shield and Fury differ only in the stat modifiers the item carries, passed
                    // through with the boosted duration.
                    GlobalShare.LocalPlayer.StatusEffects.AddBuff(BroachBonus(Duration, playerHasBroach, 0.2f), Mod_STR, Mod_INT, Mod_CON, Mod_LCK);
                    break;
                case PotionType.SlowTime:
                    GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.SlowTime, BroachBonus(Duration, playerHasBroach, 0.2f));
                    break;
                case PotionType.Speed:
                    GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Speed, BroachBonus(Duration, playerHasBroach, 0.2f));
                    break;
                // Any type not listed, including Empty, throws before the drink sound plays.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SoundHelper.Play(SoundNames.DRINK);
        }


        internal override Item Clone()
        {
            var vrb = new Potion()
            {
                HP_Restore = HP_Restore,
                MP_Restore = MP_Restore,
                PotionType = PotionType,
                Duration = Duration
            };

            return Clone(vrb);
        }

        public override void PerformAction(bool isLeftHand)
        {
            ActionMachine = ActionState.Attacking;
            AttackHandLeft = isLeftHand;
            PerformAction();
            // When the inner call marked an empty potion by resetting the state to None, the
            // method returns early and the ignore lists are left untouched.
            if(ActionMachine == ActionState.None)
            {
                return;
            }
            ClearIgnoreLists();
        }

        internal override void PerformAction()
        {
            wasOnGround = IsOnGround;
            if(PotionType == PotionType.Empty)
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                this.ActionMachine = ActionState.None;
            }
        }
    }
}
