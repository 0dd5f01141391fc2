/*
 * Holds one timed status on the local player: its icon cell, any stat bonuses and the changes it
 * makes to the world or the player. Initialize applies start-up side effects such as slowed time,
 * locked controls or particle bursts, and Deactivate undoes or closes them. Update advances the
 * lifetime, runs per-type actions and calls Deactivate itself when time runs out. Because it is a
 * struct, it lives in the manager's array and is changed there in place.
 */
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public struct StatusEffect
    {
        /// <summary>
        /// Time between poison drains; only the Poison type sets it.
        /// </summary>
        private float recurringActionFrequency;
        /// <summary>
        /// Time gathered toward the next drain.
        /// </summary>
        private float recurringActionElapsed;

        public StatusEffectType EffectType;
        /// <summary>
        /// Lifetime limit, in the same units as the elapsedTime passed to Update; some types
        /// override the value requested.
        /// </summary>
        public int Duration;
        public float LifetimeElapsed;
        public int Buff_STR;
        public int Buff_INT;
        public int Buff_CON;
        public int Buff_LCK;
        /// <summary>
        /// Icon cell in the ui_icons atlas region.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle SourceRectangle;

        /// <summary>
        /// Starts a non-buff effect. Cells in the icon row are 16 pixels wide, so Poison's index 10
        /// selects the cell 160 pixels to the right of the region's left edge; types without a case
        /// use cell 0.
        /// </summary>
        public void Initialize(StatusEffectType type, int duration = 60)
        {
            this.EffectType = type;
            this.Duration = duration;
            this.LifetimeElapsed = 0;
            this.recurringActionElapsed = 0;

            int index = 0;
            switch (type)
            {
                case StatusEffectType.Poison:
                    this.recurringActionFrequency = 3;
                    index = 10;
                    break;
                case StatusEffectType.Protection:
                    index = 2;
                    break;
                case StatusEffectType.Fortune:
                    index = 11;
                    break;
                case StatusEffectType.Cursed:
                    index = 3;
                    break;
                case StatusEffectType.Experience:
                    index = 1;
                    break;
                case StatusEffectType.Sight:
                    index = 5;
                    break;
                case StatusEffectType.SlowTime:
                    // The global slowdown stays in force until Deactivate sets it back to 0.
                    GlobalShare.World.SlowTime = 0.04f;
                    index = 4;
                    break;
                case StatusEffectType.Stunned:
                    // Stun ignores the requested duration; Update lets button presses shorten it.
                    this.Duration = 5;
                    index = 9;
                    GlobalShare.World.ParticleManager.AddBloodEffect(GlobalShare.LocalPlayer.HitBox, 4, new Color(252, 252, 252), new Color(160, 150, 209), 1f);
                    break;
                case StatusEffectType.Charmed:
                    // Controls stay locked, with the stick held left or right, until Deactivate
                    // unlocks them; the duration is forced to 1.
                    GlobalShare.LocalPlayer.LockControls();
                    if(Utility.RandomBetween(0, 2) == 0)
                        GlobalShare.LocalPlayer.Input.LeftStick = new Vector2(-1, 0);
                    else
                        GlobalShare.LocalPlayer.Input.LeftStick = new Vector2(1, 0);
                    this.Duration = 1;
                    index = 6;
                    break;
                case StatusEffectType.Speed:
                    // Shares icon cell 6 with Charmed.
                    index = 6;
                    break;
                default:
                    break;
            }
            this.SourceRectangle = new Microsoft.Xna.Framework.Rectangle(16 * index + Database.TextureAtlas["Items/ui_icons"].SrcRect.X, Database.TextureAtlas["Items/ui_icons"].SrcRect.Y, 16, 16);
            // The bonuses are zeroed because slots are reused, and the manager's stat totals add
            // these fields from every active effect.
            this.Buff_STR = 0;
            this.Buff_INT = 0;
            this.Buff_CON = 0;
            this.Buff_LCK = 0;
        }

        /// <summary>
        /// Starts the stat bonus effect, which uses icon cell 0 and carries the four bonuses.
        /// </summary>
        public void Initialize(int duration, int str, int inte, int con, int lck)
        {
            this.EffectType = StatusEffectType.StatBuff;
            this.Duration = duration;
            this.LifetimeElapsed = 0;
            
            this.Buff_STR = str;
            this.Buff_INT = inte;
            this.Buff_CON = con;
            this.Buff_LCK = lck;

            this.SourceRectangle = new Microsoft.Xna.Framework.Rectangle(Database.TextureAtlas["Items/ui_icons"].SrcRect.X, Database.TextureAtlas["Items/ui_icons"].SrcRect.Y, 16, 16);
        }

        /// <summary>
        /// Restarts the lifetime only; the duration and bonuses stay as they were.
        /// </summary>
        internal void Reset()
        {
            this.LifetimeElapsed = 0;
        }

        /// <summary>
        /// Undoes start-up side effects: a closing particle burst for Stunned, unlocked controls
        /// for Charmed and normal time for SlowTime; other types need nothing.
        /// </summary>
        public void Deactivate()
        {
            switch (this.EffectType)
            {
                case StatusEffectType.Stunned:
                    GlobalShare.World.ParticleManager.AddBloodEffect(GlobalShare.LocalPlayer.HitBox, 35, new Color(252, 252, 252), new Color(160, 150, 209), 1f);
                    break;
                case StatusEffectType.Charmed:
                    GlobalShare.LocalPlayer.UnlockControls();
                    break;
                case StatusEffectType.SlowTime:
                    GlobalShare.World.SlowTime = 0f;
                    break;
                    
            }
        }

        /// <summary>
        /// Returns false once the effect has expired, after calling Deactivate; the caller must
        /// then free the slot.
        /// </summary>
        public bool Update(float elapsedTime)
        {
            this.LifetimeElapsed += elapsedTime;
            if (this.LifetimeElapsed >= this.Duration)
            {
                this.Deactivate();
                return false;
            }
            else
            {
                if (this.EffectType == StatusEffectType.Poison)
                {
                    // Poison drains 1 each time more than 3 units have gathered; with an
                    // elapsedTime of 1 per call, that is every fourth call.
                    this.recurringActionElapsed += elapsedTime;
                    if(this.recurringActionElapsed > this.recurringActionFrequency)
                    {
                        this.recurringActionElapsed = 0;
                        GlobalShare.LocalPlayer.Drain(1);
                    }
                }
                else if (this.EffectType == StatusEffectType.Stunned)
                {
                    // Each new press of left hand, right hand or jump adds 0.4 to the lifetime, so
                    // with the forced duration of 5, about 13 presses alone end the stun.
                    if (GlobalShare.InputState.IsNewPress(InputAction.LeftHand) || 
                        GlobalShare.InputState.IsNewPress(InputAction.RightHand) ||
                        GlobalShare.InputState.IsNewPress(InputAction.Jump))
                    {
                        this.LifetimeElapsed += 0.4f;
                        GlobalShare.World.ParticleManager.AddBloodEffect(GlobalShare.LocalPlayer.HitBox, 1, new Color(252, 252, 252), new Color(160, 150, 209), 1f);
                    }
                }
                return true;
            }
        }
    }
}
