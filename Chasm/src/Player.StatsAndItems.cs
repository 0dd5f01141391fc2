/*
 * Computes the player's effective stats from the base Stats, the six equipment slots (WeaponHand,
 * ItemHand, EQHead, EQBody, EQAcc1, EQAcc2) and StatusEffects. Each calculation is repeated with
 * one candidate item swapped into a chosen slot, so equipment can be previewed before it is worn.
 * Those preview values feed attack and defence previews and a -1/0/1 comparison against what is
 * already worn. Experience, gold, HP and MP gains update Stats and the current pools, clamp them
 * to their maxima and trigger on-screen effects. Items enter per-slot lists through AddItem, which
 * stacks consumable types, and lookups search the equipped slots before those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;

namespace Chasm
{
    public partial class Player : Body
    {
        /// <summary>
        /// Adds the CalcDef of all six slots to a starting value chosen by the caller. Unlike the
        /// stat methods below, no status-effect term is added. GetPossibleDEF does the same sum but
        /// starts from the CON bonus.
        /// </summary>
        public int CalcDEF(int def)
        {
            def += WeaponHand.CalcDef;
            def += ItemHand.CalcDef;
            def += EQHead.CalcDef;
            def += EQBody.CalcDef;
            def += EQAcc1.CalcDef;
            def += EQAcc2.CalcDef;
            return def;
        }

        /// <summary>
        /// Effective strength: the base stat run through CalcSTR, so equipment and status effects
        /// are included on every read.
        /// </summary>
        public int STR
        {
            get { return CalcSTR(Stats.STR); }
        }

        /// <summary>
        /// Hands, head and body contribute CalcSTR, while the two accessory slots contribute
        /// Mod_STR. The same split holds in every stat sum in this class except defence, where
        /// accessories also use CalcDef.
        /// </summary>
        public int CalcSTR(int str)
        {
            str += WeaponHand.CalcSTR;
            str += ItemHand.CalcSTR;
            str += EQHead.CalcSTR;
            str += EQBody.CalcSTR;
            str += EQAcc1.Mod_STR;
            str += EQAcc2.Mod_STR;
            str += StatusEffects.STR;
            return str;
        }

        public int INT
        {
            get { return CalcINT(Stats.INT); }
        }

        /// <summary>
        /// Blends one fifth of the base Stats.INT with four fifths of the equipment INT sum; status
        /// effects are left out. Example: base 10, equipment 5 gives 2 + 4 = 6. The cast truncates
        /// toward zero, so 0.2 * 7 + 0.8 * 1 = 2.2 becomes 2.
        /// </summary>
        public int INTBonus(int inte)
        {
            int mod_int = 0;
            mod_int += WeaponHand.CalcINT;
            mod_int += ItemHand.CalcINT;
            mod_int += EQHead.CalcINT;
            mod_int += EQBody.CalcINT;
            mod_int += EQAcc1.Mod_INT;
            mod_int += EQAcc2.Mod_INT;

            int bonus = (int)(.2f * Stats.INT + .8f * mod_int);
            return bonus;
        }

        /// <summary>
        /// Same shape as CalcSTR: the passed-in value, plus the equipment INT of every slot, plus
        /// StatusEffects.INT.
        /// </summary>
        public int CalcINT(int inte)
        {
            int INT = inte;
            INT += WeaponHand.CalcINT;
            INT += ItemHand.CalcINT;
            INT += EQHead.CalcINT;
            INT += EQBody.CalcINT;
            INT += EQAcc1.Mod_INT;
            INT += EQAcc2.Mod_INT;
            INT += StatusEffects.INT;
            return INT;
        }

        public int CON
        {
            get { return CalcCON(Stats.CON); }
        }

        public int CalcCON(int con)
        {
            int CON = con;
            CON += WeaponHand.CalcCON;
            CON += ItemHand.CalcCON;
            CON += EQHead.CalcCON;
            CON += EQBody.CalcCON;
            CON += EQAcc1.Mod_CON;
            CON += EQAcc2.Mod_CON;
            CON += StatusEffects.CON;
            return CON;
        }

        public int LCK
        {
            get { return CalcLCK(Stats.LCK); }
        }

        public int CalcLCK(int lck)
        {
            int LCK = lck;
            LCK += WeaponHand.CalcLCK;
            LCK += ItemHand.CalcLCK;
            LCK += EQHead.CalcLCK;
            LCK += EQBody.CalcLCK;
            LCK += EQAcc1.Mod_LCK;
            LCK += EQAcc2.Mod_LCK;
            LCK += StatusEffects.LCK;
            return LCK;
        }
        
        /// <summary>
        /// Turns CON into a defence bonus that grows with a square root, so each extra point
        /// matters less. Equipment CON is weighted eight times before the root is taken. Example:
        /// con 10 and equipment 3 give 10 + 24 = 34; sqrt(34) - 2 = 3.83, floored to 3. Any sum
        /// below 9 yields 0, because sqrt(9) - 2 = 1 is the first positive result.
        /// </summary>
        public int CalcCONBonus(int con)
        {
            int mod_con = 0;
            mod_con += WeaponHand.CalcCON;
            mod_con += ItemHand.CalcCON;
            mod_con += EQHead.CalcCON;
            mod_con += EQBody.CalcCON;
            mod_con += EQAcc1.Mod_CON;
            mod_con += EQAcc2.Mod_CON;

            int bonus = con + (mod_con * 8);
            // Clamps to zero before Math.Sqrt, because a negative sum would make the square root
            // NaN.
            bonus = bonus < 0 ? 0 : bonus;
            bonus = (int)Math.Floor(Math.Sqrt(bonus) - 2);
            // sqrt - 2 is negative for sums under 4, so a second clamp keeps the bonus at zero or
            // above.
            bonus = bonus < 0 ? 0 : bonus;
            return bonus;
        }

        /// <summary>
        /// Rolls a "1 in baseChance" style check that luck shortens. Each point of LCK removes
        /// 0.75% of baseChance from the range. Example: baseChance 100 and LCK 20 give 100 * 0.0075
        /// * 20 = 15, so the roll succeeds only when Utility.RandomBetween(0, 85) returns 0.
        /// </summary>
        public bool GetChance(int baseChance)
        {
            int luckAffect = (int)(baseChance * 0.0075f * (float)LCK);
            baseChance = baseChance - luckAffect;
            if (Utility.RandomBetween(0, baseChance) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Strength as it would be if possibleEQ sat in the given slot. The slot matching spot uses
        /// the candidate and every other slot keeps its current item. Status effects are still
        /// added, so the result lines up with the STR property for a direct before/after
        /// comparison.
        /// </summary>
        public int GetPossibleSTR(Item possibleEQ, PlayerEQSpot spot)
        {
            int str = Stats.STR;
            if (spot == PlayerEQSpot.WeaponHand)
                str += possibleEQ.CalcSTR;
            else
                str += WeaponHand.CalcSTR;
            if (spot == PlayerEQSpot.ItemHand)
                str += possibleEQ.CalcSTR;
            else
                str += ItemHand.CalcSTR;
            if (spot == PlayerEQSpot.Head)
                str += possibleEQ.CalcSTR;
            else
                str += EQHead.CalcSTR;
            if (spot == PlayerEQSpot.Body)
                str += possibleEQ.CalcSTR;
            else
                str += EQBody.CalcSTR;
            if (spot == PlayerEQSpot.Acc1)
                str += possibleEQ.Mod_STR;
            else
                str += EQAcc1.Mod_STR;
            if (spot == PlayerEQSpot.Acc2)
                str += possibleEQ.Mod_STR;
            else
                str += EQAcc2.Mod_STR;
            str += StatusEffects.STR;
            return str;
        }

        /// <summary>
        /// INT preview with the same slot substitution as GetPossibleSTR; status effects are
        /// included.
        /// </summary>
        public int GetPossibleINT(Item possibleEQ, PlayerEQSpot spot)
        {
            int inte = Stats.INT;
            if (spot == PlayerEQSpot.WeaponHand)
                inte += possibleEQ.CalcINT;
            else
                inte += WeaponHand.CalcINT;
            if (spot == PlayerEQSpot.ItemHand)
                inte += possibleEQ.CalcINT;
            else
                inte += ItemHand.CalcINT;
            if (spot == PlayerEQSpot.Head)
                inte += possibleEQ.CalcINT;
            else
                inte += EQHead.CalcINT;
            if (spot == PlayerEQSpot.Body)
                inte += possibleEQ.CalcINT;
            else
                inte += EQBody.CalcINT;
            if (spot == PlayerEQSpot.Acc1)
                inte += possibleEQ.Mod_INT;
            else
                inte += EQAcc1.Mod_INT;
            if (spot == PlayerEQSpot.Acc2)
                inte += possibleEQ.Mod_INT;
            else
                inte += EQAcc2.Mod_INT;
            inte += StatusEffects.INT;
            return inte;
        }

        /// <summary>
        /// Preview twin of INTBonus. Only the equipment sum changes with the candidate; the 0.2
        /// term still reads the base Stats.INT, and status effects are not included.
        /// </summary>
        public int GetPossibleINTBonus(Item possibleEQ, PlayerEQSpot spot)
        {
            int mod_int = 0;
            if (spot == PlayerEQSpot.WeaponHand)
                mod_int += possibleEQ.CalcINT;
            else
                mod_int += WeaponHand.CalcINT;
            if (spot == PlayerEQSpot.ItemHand)
                mod_int += possibleEQ.CalcINT;
            else
                mod_int += ItemHand.CalcINT;
            if (spot == PlayerEQSpot.Head)
                mod_int += possibleEQ.CalcINT;
            else
                mod_int += EQHead.CalcINT;
            if (spot == PlayerEQSpot.Body)
                mod_int += possibleEQ.CalcINT;
            else
                mod_int += EQBody.CalcINT;
            if (spot == PlayerEQSpot.Acc1)
                mod_int += possibleEQ.Mod_INT;
            else
                mod_int += EQAcc1.Mod_INT;
            if (spot == PlayerEQSpot.Acc2)
                mod_int += possibleEQ.Mod_INT;
            else
                mod_int += EQAcc2.Mod_INT;

            int bonus = (int)(.2f * Stats.INT + .8f * mod_int);
            return bonus;
        }

        /// <summary>
        /// CON preview with slot substitution and status effects included, matching the CON
        /// property.
        /// </summary>
        public int GetPossibleCON(Item possibleEQ, PlayerEQSpot spot)
        {
            int con = Stats.CON;
            if (spot == PlayerEQSpot.WeaponHand)
                con += possibleEQ.CalcCON;
            else
                con += WeaponHand.CalcCON;
            if (spot == PlayerEQSpot.ItemHand)
                con += possibleEQ.CalcCON;
            else
                con += ItemHand.CalcCON;
            if (spot == PlayerEQSpot.Head)
                con += possibleEQ.CalcCON;
            else
                con += EQHead.CalcCON;
            if (spot == PlayerEQSpot.Body)
                con += possibleEQ.CalcCON;
            else
                con += EQBody.CalcCON;
            if (spot == PlayerEQSpot.Acc1)
                con += possibleEQ.Mod_CON;
            else
                con += EQAcc1.Mod_CON;
            if (spot == PlayerEQSpot.Acc2)
                con += possibleEQ.Mod_CON;
            else
                con += EQAcc2.Mod_CON;
            con += StatusEffects.CON;
            return con;
        }

        /// <summary>
        /// LCK preview with slot substitution and status effects included, matching the LCK
        /// property.
        /// </summary>
        public int GetPossibleLCK(Item possibleEQ, PlayerEQSpot spot)
        {
            int lck = Stats.LCK;
            if (spot == PlayerEQSpot.WeaponHand)
                lck += possibleEQ.CalcLCK;
            else
                lck += WeaponHand.CalcLCK;
            if (spot == PlayerEQSpot.ItemHand)
                lck += possibleEQ.CalcLCK;
            else
                lck += ItemHand.CalcLCK;
            if (spot == PlayerEQSpot.Head)
                lck += possibleEQ.CalcLCK;
            else
                lck += EQHead.CalcLCK;
            if (spot == PlayerEQSpot.Body)
                lck += possibleEQ.CalcLCK;
            else
                lck += EQBody.CalcLCK;
            if (spot == PlayerEQSpot.Acc1)
                lck += possibleEQ.Mod_LCK;
            else
                lck += EQAcc1.Mod_LCK;
            if (spot == PlayerEQSpot.Acc2)
                lck += possibleEQ.Mod_LCK;
            else
                lck += EQAcc2.Mod_LCK;
            lck += StatusEffects.LCK;
            return lck;
        }

        /// <summary>
        /// Preview twin of CalcCONBonus that starts from the base Stats.CON. With the candidate
        /// swapped in, equipment CON counts eight-fold, then the result is square-rooted, reduced
        /// by 2 and clamped at zero.
        /// </summary>
        public int GetPossibleCONBonus(Item possibleEQ, PlayerEQSpot spot)
        {
            int con = Stats.CON;
            int mod_con = 0;
            if (spot == PlayerEQSpot.WeaponHand)
                mod_con += possibleEQ.CalcCON;
            else
                mod_con += WeaponHand.CalcCON;
            if (spot == PlayerEQSpot.ItemHand)
                mod_con += possibleEQ.CalcCON;
            else
                mod_con += ItemHand.CalcCON;
            if (spot == PlayerEQSpot.Head)
                mod_con += possibleEQ.CalcCON;
            else
                mod_con += EQHead.CalcCON;
            if (spot == PlayerEQSpot.Body)
                mod_con += possibleEQ.CalcCON;
            else
                mod_con += EQBody.CalcCON;
            if (spot == PlayerEQSpot.Acc1)
                mod_con += possibleEQ.Mod_CON;
            else
                mod_con += EQAcc1.Mod_CON;
            if (spot == PlayerEQSpot.Acc2)
                mod_con += possibleEQ.Mod_CON;
            else
                mod_con += EQAcc2.Mod_CON;

            int bonus = con + (mod_con * 8);
            bonus = bonus < 0 ? 0 : bonus;
            bonus = (int)Math.Floor(Math.Sqrt(bonus) - 2);
            bonus = bonus < 0 ? 0 : bonus;
            return bonus;
        }

        /// <summary>
        /// Only armor, head, accessory and melee-weapon items are rated; any other type reports
        /// "same" so it is never shown as an upgrade.
        /// </summary>
        public int GetCompairItemValue(Item item)
        {
            //-1 = Worse, 0 = Same, 1 = Better
            if (item.Type != ItemType.Armor && item.Type != ItemType.Accessory && item.Type != ItemType.Head && !Item.IsMeleeWeapon(item))
                return 0;

            // The acc values are only assigned inside the accessory branch, which returns before
            // they could be read uninitialised.
            int acc1Value;
            int acc2Value;
            int mhValue = 0;
            int ohValue = 0;
            int itemRating = GetItemRatingValue(item);
            // The first equipped slot whose type matches the candidate is chosen as the comparison
            // target. Head and body ratings both go into mhValue.
            if (EQHead.Type == item.Type)
                mhValue = GetItemRatingValue(EQHead);
            else if (EQBody.Type == item.Type)
                mhValue = GetItemRatingValue(EQBody);
            else if (EQAcc1.Type == item.Type)
            {
                // Accessories are weighed against both accessory slots. Beating either one counts
                // as better, losing to both counts as worse, and anything else is the same.
                // Example: ratings 5 and 9 and a candidate of 7 give 1. This branch is only
                // entered when EQAcc1 already holds the candidate's type; otherwise an accessory
                // falls through to the final return 1.
                acc1Value = GetItemRatingValue(EQAcc1);
                acc2Value = GetItemRatingValue(EQAcc2);
                if (itemRating > acc1Value || itemRating > acc2Value)
                    return 1;
                else if (itemRating < acc1Value && itemRating < acc2Value)
                    return -1;
                else
                    return 0;
            }
            else if (Item.IsMeleeWeapon(item))
            {
                // Melee candidates are rated against whichever hands currently hold melee weapons.
                // A hand holding anything else stays at zero and is ignored.
                if (Item.IsMeleeWeapon(ItemHand))
                    ohValue = GetItemRatingValue(ItemHand);
                if (Item.IsMeleeWeapon(WeaponHand))
                    mhValue = GetItemRatingValue(WeaponHand);
            }

            // A rating of zero means "nothing to compare". An equipped item that rates 0 is
            // therefore treated the same as an empty slot.
            if (mhValue != 0 && ohValue != 0)
            {
                // With both hands rated, the candidate faces the stronger weapon. A tie goes to
                // the off-hand value, which is equal to the main-hand value in that case.
                if (mhValue > ohValue)
                {
                    if (itemRating > mhValue)
                        return 1;
                    else if (itemRating == mhValue)
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    if (itemRating > ohValue)
                        return 1;
                    else if (itemRating == ohValue)
                        return 0;
                    else
                        return -1;
                }
            }
            else if (mhValue != 0)
            {
                if (itemRating > mhValue)
                    return 1;
                else if (itemRating == mhValue)
                    return 0;
                else
                    return -1;
            }
            else if (ohValue != 0)
            {
                if (itemRating > ohValue)
                    return 1;
                else if (itemRating == ohValue)
                    return 0;
                else
                    return -1;
            }
            // Nothing comparable is equipped, so any eligible candidate counts as an upgrade.
            return 1;
        }

        /// <summary>
        /// Gives the single number used by GetCompairItemValue. Weapons, spells and unarmed items
        /// score their MAT. Armor, head and accessory items score the sum of their defence, four
        /// stat bonuses and HP. Every other type scores 0, which the comparison reads as "no item".
        /// </summary>
        private int GetItemRatingValue(Item item)
        {
            if (Item.IsMeleeWeapon(item))
                return item.MAT;
            else if (item.Type == ItemType.Spell)
                return item.MAT;
            else if (item.Type == ItemType.Unarmed)
                return item.MAT;
            else if (item.Type == ItemType.Armor || item.Type == ItemType.Head || item.Type == ItemType.Accessory)
            {
                return item.CalcDef + item.CalcSTR + item.CalcINT + item.CalcLCK + item.CalcCON + item.CalcHP;
            }
            return 0;
        }

        /// <summary>
        /// Previews the attack value for the weapon hand with possibleEQ in the given slot. STR is
        /// taken from GetPossibleSTR, so a stat-changing candidate in any slot also moves this
        /// result.
        /// </summary>
        public int GetPossibleATT_Left(Item possibleEQ, PlayerEQSpot spot)
        {
            int att = 0;
            int wepBonus = 0;
            ItemType weaponType = ItemType.None;
            int str = GetPossibleSTR(possibleEQ, spot);
            // A two-handed candidate drives the weapon-hand attack whatever slot was requested.
            if (spot == PlayerEQSpot.WeaponHand || possibleEQ.Type == ItemType.TwoHanded)
            {
                wepBonus = possibleEQ.TotalAtk;
                weaponType = possibleEQ.Type;
            }
            else
            {
                wepBonus = WeaponHand.TotalAtk;
                weaponType = WeaponHand.Type;
            }

            // When the weapon outweighs strength, half of STR (integer division) is subtracted
            // from the weapon part. Example: STR 10 and attack 30 give 10 + 30 - 5 = 35, while STR
            // 40 and attack 30 give 40 + 30 = 70.
            if (Item.IsMeleeWeapon(weaponType))
            {
                if (str < wepBonus)
                    att = (str + (wepBonus - (str / 2)));
                else
                    att = str + wepBonus;

            }
            else if (weaponType == ItemType.Spell)
            {
                // Spell attacks scale with the INT bonus blend rather than STR.
                att = GetPossibleINTBonus(possibleEQ, spot) + wepBonus;
            }
            else if (weaponType == ItemType.Unarmed)
            {
                // The +10 applies when the candidate itself has this ID; the equipped accessories
                // are not checked here.
                int extraUnaarmedStr = 0;
                if (possibleEQ.ID == "accessory_martialbelt")
                    extraUnaarmedStr = 10;
                att = str + extraUnaarmedStr;
            }
            else
                att = 0;
            return att;
        }

        /// <summary>
        /// Same as GetPossibleATT_Left but for ItemHand. Here the candidate is used only when spot
        /// is ItemHand; there is no two-handed override on this side.
        /// </summary>
        public int GetPossibleATT_Right(Item possibleEQ, PlayerEQSpot spot)
        {
            int att = 0;
            int wepBonus = 0;
            ItemType weaponType = ItemType.None;
            int str = GetPossibleSTR(possibleEQ, spot);
            if (spot == PlayerEQSpot.ItemHand)
            {
                wepBonus = possibleEQ.TotalAtk;
                weaponType = possibleEQ.Type;
            }
            else
            {
                wepBonus = ItemHand.TotalAtk;
                weaponType = ItemHand.Type;
            }

            if (Item.IsMeleeWeapon(weaponType))
            {
                if (str < wepBonus)
                    att = (str + (wepBonus - (str / 2)));
                else
                    att = str + wepBonus;

            }
            else if (weaponType == ItemType.Spell)
            {
                att = GetPossibleINTBonus(possibleEQ, spot) + wepBonus;
            }
            else if (weaponType == ItemType.Unarmed)
            {
                int extraUnaarmedStr = 0;
                if (possibleEQ.ID == "accessory_martialbelt")
                    extraUnaarmedStr = 10;
                att = str + extraUnaarmedStr;
            }
            else
                att = 0;
            return att;
        }

        /// <summary>
        /// Defence preview: starts from the candidate-adjusted CON bonus, then adds CalcDef from
        /// every slot with the candidate substituted. Accessories contribute CalcDef here, unlike
        /// the Mod_ values used in the stat previews.
        /// </summary>
        public int GetPossibleDEF(Item possibleEQ, PlayerEQSpot spot)
        {
            int def = GetPossibleCONBonus(possibleEQ, spot);
            if (spot == PlayerEQSpot.WeaponHand)
                def += possibleEQ.CalcDef;
            else
                def += WeaponHand.CalcDef;
            if (spot == PlayerEQSpot.ItemHand)
                def += possibleEQ.CalcDef;
            else
                def += ItemHand.CalcDef;
            if (spot == PlayerEQSpot.Head)
                def += possibleEQ.CalcDef;
            else
                def += EQHead.CalcDef;
            if (spot == PlayerEQSpot.Body)
                def += possibleEQ.CalcDef;
            else
                def += EQBody.CalcDef;
            if (spot == PlayerEQSpot.Acc1)
                def += possibleEQ.CalcDef;
            else
                def += EQAcc1.CalcDef;
            if (spot == PlayerEQSpot.Acc2)
                def += possibleEQ.CalcDef;
            else
                def += EQAcc2.CalcDef;
            return def;
        }

        /// <summary>
        /// Grants experience, applies at most one level-up per call, and optionally plays the
        /// on-screen feedback.
        /// </summary>
        public void AddExperience(int xp, bool showFx = true)
        {
            if (showFx)
            {
                // The fade-in is only restarted when the XP display had already expired. A gain
                // while it is still showing just extends it to 3 seconds.
                if (showXPTime <= 0)
                    showXPdoFadeIn = true;
                showXPTime = 3f;
                // Holds the pre-gain total so the display can show the change from the old value.
                showXPLastXP = Stats.Experience;
            }

            int newXP = xp;
            // The Experience status effect adds 25%, truncated. Example: 40 becomes 40 + 10 = 50,
            // but 3 stays 3 because 0.75 truncates to 0.
            if (StatusEffects.Contains(StatusEffectType.Experience))
                newXP += (int)(newXP * .25f);
            Stats.Experience += newXP;
            // The level is always recomputed from the running experience total, not added to; the
            // cast stores it in a byte.
            byte toSet = (byte)PlayerStats.GetLevelForXp(Stats.Experience);
            // A gain that crosses several level thresholds at once still runs this block a single
            // time, applying one HP, MP and stat boost and jumping Level straight to the new
            // value.
            if (toSet > Stats.Level)
            {
                if (showFx)
                {
                    //LevelUp Effect
                    GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("levelup", Position + new Vector2(0f, -25f), 0f);
                    GlobalShare.World.ParticleManager.Engine.ActiveKeyFrames.Add(new ParticleKeyFrame() { Method = () => { return; }, Time = 1f, UIElement = true });
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Levelup_Effect, Position.Add(new Vector2(2f, 0f)));
                    SoundHelper.Play(SoundNames.LEVELUP, 0.5f, 0f);
                    GlobalShare.World.StrobeManager.Add();
                }
                // Level is set before the HP tiers below, so they test the level just reached.
                // Example: reaching level 5 adds 3 HP, not 1.
                Stats.Level = toSet;

                //BOOST STATS
                if (Stats.Level < 5)
                    Stats.HP += 1;
                else if (Stats.Level < 10)
                    Stats.HP += 3;
                else if (Stats.Level < 20)
                    Stats.HP += 5;
                else
                    Stats.HP += 5;
                Stats.MP += 2;

                // The generator is re-created from the world seed on every level-up and advanced
                // toSet - 1 times. The stat roll for a given level is therefore the same for a
                // given seed. Example: reaching level 3 draws twice and keeps the second value.
                // When toSet is 1 no draw happens and choice stays 0, so STR is raised.
                var pRND = new welsalor.common.Random(GlobalShare.WorldSaveState.Seed);
                
                var choice = 0;
                for (var i = 1; i < toSet; i++)
                    choice = pRND.Next(0, 19);
                // Single-stat, double-stat, pair, triple and all-four boosts; a choice with no
                // matching case leaves the stats unchanged.
                switch (choice)
                {
                    case 0:
                        Stats.STR++;
                        break;
                    case 1:
                        Stats.INT++;
                        break;
                    case 2:
                        Stats.CON++;
                        break;
                    case 3:
                        Stats.LCK++;
                        break;
                    case 4:
                        Stats.STR += 2;
                        break;
                    case 5:
                        Stats.INT += 2;
                        break;
                    case 6:
                        Stats.CON += 2;
                        break;
                    case 7:
                        Stats.LCK += 2;
                        break;
                    case 8:
                        Stats.STR++;
                        Stats.INT++;
                        break;
                    case 9:
                        Stats.STR++;
                        Stats.CON++;
                        break;
                    case 10:
                        Stats.STR++;
                        Stats.LCK++;
                        break;
                    case 11:
                        Stats.INT++;
                        Stats.CON++;
                        break;
                    case 12:
                        Stats.INT++;
                        Stats.LCK++;
                        break;
                    case 13:
                        Stats.LCK++;
                        Stats.CON++;
                        break;
                    case 14:
                        Stats.STR++;
                        Stats.CON++;
                        Stats.INT++;
                        break;
                    case 15:
                        Stats.STR++;
                        Stats.CON++;
                        Stats.LCK++;
                        break;
                    case 16:
                        Stats.INT++;
                        Stats.CON++;
                        Stats.LCK++;
                        break;
                    case 17:
                        Stats.STR++;
                        Stats.INT++;
                        Stats.LCK++;
                        break;
                    case 18:
                        Stats.STR++;
                        Stats.INT++;
                        Stats.LCK++;
                        Stats.CON++;
                        break;
                }
                // The HP refill comes after every stat change above.
                HPCurrent = HPMax;
            }
        }

        /// <summary>
        /// Adds the amount to Stats.Gold, plays the pickup effect where the gold was, and restarts
        /// the gold display timer at its maximum.
        /// </summary>
        public void AddGold(int amount, Vector2 position)
        {
            Stats.Gold += amount;
            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Gold_Pickup, position);
            showGoldTime = showGoldTimeMax;
        }

        /// <summary>
        /// Heals by hp, capped at HPMax; there is no lower clamp for negative input. Returns the HP
        /// actually gained, and returns 0 whenever the player was already full. Example: 90/100
        /// healed by 25 ends at 100 and returns 10.
        /// </summary>
        internal int AddHP(int hp, bool playEffects = false, bool ignoreEffectOnFullHealth = false)
        {
            bool wasFullHP = HPCurrent == HPMax;
            int before = HPCurrent;
            HPCurrent += hp;
            if (HPCurrent > HPMax) 
                HPCurrent = HPMax;
            int diff = 0;
            if (!wasFullHP)
                diff = HPCurrent - before;
            // The health bar flashes on every call, even when nothing changed.
            statBarHealthFlashTime = .08f;
            if (playEffects)
            {
                // At full health the effects still play unless ignoreEffectOnFullHealth is set. In
                // that case the damage message shows the diff of 0.
                if (!wasFullHP || !ignoreEffectOnFullHealth)
                {
                    itemUseTime = 1f;
                    GlobalShare.World.MessageDisplay.AddDamageMessage(diff, new Vector2(Position.X, Position.Y - 30f), DamageType.None, true);
                    SoundHelper.Play(SoundNames.HEAL, 0.3f, 0.6f);
                    // The restore effect is placed at GlobalShare.LocalPlayer's position, not this
                    // instance's.
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Restore_HP, GlobalShare.LocalPlayer.Position);
                }
            }
            return diff;
        }

        public void Refill(bool health = true, bool mana = true)
        {
            if (health)
                HPCurrent = HPMax;
            if (mana)
                MPCurrent = MPMax;
        }

        /// <summary>
        /// Adds mana capped at MPMax and always flashes the mana bar. Like AddHP, only the upper
        /// bound is clamped.
        /// </summary>
        internal void AddMP(int mp, bool playEffects = false)
        {
            StatBarManaFlashTime = .08f;
            MPCurrent += mp;
            if (MPCurrent > MPMax)
                MPCurrent = MPMax;
            if (playEffects)
            {
                SoundHelper.Play(SoundNames.HEAL, 0.3f, 0.6f);
                GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Restore_MP, GlobalShare.LocalPlayer.Position);
            }
        }

        /// <summary>
        /// Pickup form: adds the mana without the restore effects, then plays the pickup animation
        /// at the given position. The sound gets randomised second and third arguments so repeated
        /// pickups vary.
        /// </summary>
        public void AddMP(int amount, Vector2 position)
        {
            AddMP(amount, false);
            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Mana_Pickup, position);
            SoundHelper.Play(SoundNames.PICKUP_MANA, Utility.RandomBetween(0.05f, 0.09f), Utility.RandomBetween(.8f, 1f));
        }

        [ScriptMethod]
        public bool IsAliveMeth()
        {
            return IsAlive;
        }

        /// <summary>
        /// Maps a PlayerEQSpot to its slot field, returning null for any spot value not listed.
        /// </summary>
        public Item GetEquippedItem(PlayerEQSpot spot)
        {
            switch (spot)
            {
                case PlayerEQSpot.ItemHand:
                    return ItemHand;
                case PlayerEQSpot.WeaponHand:
                    return WeaponHand;
                case PlayerEQSpot.Head:
                    return EQHead;
                case PlayerEQSpot.Body:
                    return EQBody;
                case PlayerEQSpot.Acc1:
                    return EQAcc1;
                case PlayerEQSpot.Acc2:
                    return EQAcc2;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Calls Database.GetItem once per copy and adds each result separately, so stackable types
        /// merge through AddItemToList. An ID the database does not return is skipped without
        /// error.
        /// </summary>
        public void AddItem(string id, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Item itemToAdd = Database.GetItem(id, true);
                if (itemToAdd != null)
                    AddItem(itemToAdd);
            }
        }

        internal bool AddItem(Item item)
        {
            return AddItem(item, false);
        }

        /// <summary>
        /// Counts items of type Note read through GlobalShare.LocalPlayer's item enumerator, not
        /// through this instance's own lists.
        /// </summary>
        public int PlayerNoteCount()
        {
            int count = 0;
            var enumerator = GlobalShare.LocalPlayer.GetItemEnumerator();
            while (enumerator.MoveNext())
                if (enumerator.Current.Type == ItemType.Note)
                    count++;
            return count;
        }

        /// <summary>
        /// Routes an item by type for its side effects and by Spot for storage. Every path returns
        /// true, including a null or placeholder item, which is ignored.
        /// </summary>
        internal bool AddItem(Item item, bool fancy)
        {
            if (item == null || item.IsEmptyPlaceholder)
                return true;

            // A power-up records its ID as a world variable set to 1 and opens its menu. It is
            // still filed by Spot below.
            if (item.Type == ItemType.PowerUp)
            {
                GlobalShare.WorldSaveState.SetVarible(item.ID, 1);
                GlobalShare.Menus.ShowPowerupMenu(item);
            }
            else if (item.Type == ItemType.Elixir)
            {
                // Elixirs always use the fancy chest presentation. The two known IDs raise the
                // base maximum and then refill that pool.
                fancy = true;
                if (item.ID == "elixir_life")
                {
                    Stats.HP += 3;
                    HPCurrent = HPMax;
                }
                else if (item.ID == "elixir_mana")
                {
                    Stats.MP += 2;
                    MPCurrent = MPMax;
                }
            }

            if (item.Type == ItemType.Note)
            {
                GlobalShare.UserInfo.CheckSaveVarible("ACH_100_JOURNAL");
            }

            // Spot decides the destination list. Gold is converted straight into Stats.Gold from
            // item.Value at the player's position, and a spot not listed here is not stored
            // anywhere.
            switch (item.Spot)
            {
                case ItemSpot.WeaponHand:
                    AddItemToList(ItemsWeaponHand, ref item);
                    break;
                case ItemSpot.ItemHand:
                    AddItemToList(ItemsActiveHand, ref item);
                    break;
                case ItemSpot.Head:
                    AddItemToList(ItemsHead, ref item);
                    break;
                case ItemSpot.Body:
                    AddItemToList(ItemsBody, ref item);
                    break;
                case ItemSpot.Accessory:
                    AddItemToList(ItemsAccessories, ref item);
                    break;
                case ItemSpot.Inventory:
                    AddItemToList(ItemsInventory, ref item);
                    break;
                case ItemSpot.Gold:
                    AddGold(item.Value, Position);
                    break;
            }

            // Keeps the item for the chest-opening state, which the state change right after
            // switches to.
            if (fancy)
            {
                fancyItemReceived = item;
                ChangeState(MovementState.OpenChest);
            }
            return true;
        }

        /// <summary>
        /// Slots are reset to Item.Empty, not null, because the rest of this class reads .ID, .Type
        /// and stat values from every slot without a null check.
        /// </summary>
        internal void UnequipItem(PlayerEQSpot spot)
        {
            switch (spot)
            {
                case PlayerEQSpot.WeaponHand:
                    // Any attack in progress is cancelled before its weapon is removed.
                    CancelAttack();
                    WeaponHand = Item.Empty;
                    break;
                case PlayerEQSpot.ItemHand:
                    ItemHand = Item.Empty;
                    break;
                case PlayerEQSpot.Head:
                    EQHead = Item.Empty;
                    break;
                case PlayerEQSpot.Body:
                    EQBody = Item.Empty;
                    break;
                case PlayerEQSpot.Acc1:
                    EQAcc1 = Item.Empty;
                    break;
                case PlayerEQSpot.Acc2:
                    EQAcc2 = Item.Empty;
                    break;
            }
            // Removing gear can lower HPMax and MPMax, so the current pools are clamped down
            // afterwards.
            if (HPCurrent > HPMax)
                HPCurrent = HPMax;
            if (MPCurrent > MPMax)
                MPCurrent = MPMax;
        }

        /// <summary>
        /// Stackable types merge into the first list entry with the same ID by adding Count, and
        /// the incoming instance is then not stored. All other types are appended, so identical
        /// equipment pieces stay separate entries.
        /// </summary>
        private void AddItemToList(List<Item> list, ref Item item)
        {
            bool stacked = false;
            if (item.Type == ItemType.Ingredient || item.Type == ItemType.Potion ||
                item.Type == ItemType.Token || item.Type == ItemType.Seal || item.Type == ItemType.Gem
                || item.Type == ItemType.Food || item.Type == ItemType.Material
                || item.Type == ItemType.Scroll || item.Type == ItemType.Key)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].ID == item.ID)
                    {
                        stacked = true;
                        list[i].Count += item.Count;
                        break;
                    }
                }
            }

            if (!stacked)
                list.Add(item);
        }

        /// <summary>
        /// True if the ID is in any equipped slot or in any owned list, ItemsFeet included.
        /// </summary>
        [ScriptMethod]
        public bool IsItemOwned(string itemId)
        {
            if (IsItemEquipped(itemId))
                return true;
            else
            {
                for (int i = 0; i < ItemsWeaponHand.Count; i++)
                {
                    if (ItemsWeaponHand[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsActiveHand.Count; i++)
                {
                    if (ItemsActiveHand[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsHead.Count; i++)
                {
                    if (ItemsHead[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsBody.Count; i++)
                {
                    if (ItemsBody[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsFeet.Count; i++)
                {
                    if (ItemsFeet[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsAccessories.Count; i++)
                {
                    if (ItemsAccessories[i].ID == itemId)
                        return true;
                }
                for (int i = 0; i < ItemsInventory.Count; i++)
                {
                    if (ItemsInventory[i].ID == itemId)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search order as IsItemOwned: equipped slots first, then each list. Returns the
        /// first matching instance, or null.
        /// </summary>
        public Item GetOwnedItem(string itemId)
        {
            var eq = GetItemEquipped(itemId);
            if (eq != null)
                return eq;
            else
            {
                for (int i = 0; i < ItemsWeaponHand.Count; i++)
                {
                    if (ItemsWeaponHand[i].ID == itemId)
                        return ItemsWeaponHand[i];
                }
                for (int i = 0; i < ItemsActiveHand.Count; i++)
                {
                    if (ItemsActiveHand[i].ID == itemId)
                        return ItemsActiveHand[i];
                }
                for (int i = 0; i < ItemsHead.Count; i++)
                {
                    if (ItemsHead[i].ID == itemId)
                        return ItemsHead[i];
                }
                for (int i = 0; i < ItemsBody.Count; i++)
                {
                    if (ItemsBody[i].ID == itemId)
                        return ItemsBody[i];
                }
                for (int i = 0; i < ItemsFeet.Count; i++)
                {
                    if (ItemsFeet[i].ID == itemId)
                        return ItemsFeet[i];
                }
                for (int i = 0; i < ItemsAccessories.Count; i++)
                {
                    if (ItemsAccessories[i].ID == itemId)
                        return ItemsAccessories[i];
                }
                for (int i = 0; i < ItemsInventory.Count; i++)
                {
                    if (ItemsInventory[i].ID == itemId)
                        return ItemsInventory[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the slots in a fixed order and returns the first match. An ID worn in two slots
        /// always resolves to the earlier slot.
        /// </summary>
        public Item GetItemEquipped(string itemId)
        {
            if (WeaponHand.ID == itemId)
                return WeaponHand;
            else if (ItemHand.ID == itemId)
                return ItemHand;
            else if (EQHead.ID == itemId)
                return EQHead;
            else if (EQBody.ID == itemId)
                return EQBody;
            else if (EQAcc1.ID == itemId)
                return EQAcc1;
            else if (EQAcc2.ID == itemId)
                return EQAcc2;
            return null;
        }

        public bool IsItemEquipped(string itemId)
        {
            if (WeaponHand.ID == itemId ||
                ItemHand.ID == itemId ||
                EQHead.ID == itemId ||
                EQBody.ID == itemId ||
                EQAcc1.ID == itemId ||
                EQAcc2.ID == itemId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overload that matches on ItemType instead of ID, for example to ask whether any spell is
        /// equipped.
        /// </summary>
        public bool IsItemEquipped(ItemType itemId)
        {
            if (WeaponHand.Type == itemId ||
                ItemHand.Type == itemId ||
                EQHead.Type == itemId ||
                EQBody.Type == itemId ||
                EQAcc1.Type == itemId ||
                EQAcc2.Type == itemId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses == on Item, which compares references unless Item defines its own operator. A
        /// different instance with the same ID is not found here.
        /// </summary>
        public bool IsItemEquipped(Item itemId)
        {
            if (WeaponHand == itemId ||
                ItemHand == itemId ||
                EQHead == itemId ||
                EQBody == itemId ||
                EQAcc1 == itemId ||
                EQAcc2 == itemId)
            {
                return true;
            }
            return false;
        }
    }
}
