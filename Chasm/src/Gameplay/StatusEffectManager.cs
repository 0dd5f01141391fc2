/*
 * Keeps the player's status effects in a fixed pool of 20 struct slots, with used slot numbers in
 * an active list and free ones in a queue; each index sits in exactly one of the two. Add and
 * AddBuff either refresh a matching active effect or take a free slot and initialize it. Update,
 * Cure and Cleanup return slots to the queue as effects end. The stat properties sum bonuses over
 * the active slots, and DrawUI lays out the icons with their remaining-time bars.
 */
using System.Collections.Generic;
using welsalor.common.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class StatusEffectManager
    {
        private const int MaxEffects = 20;
        private StatusEffect[] effects;
        private List<int> effectIndicesActive;
        private Queue<int> effectIndicesAvailable;
        private AtlasTexture iconTexture;
        private AtlasTexture uiTexture;

        /// <summary>
        /// Total strength bonus over all active effects; non-buff effects add 0 because Initialize
        /// zeroes their fields. The other three totals work the same way.
        /// </summary>
        public int STR
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < effectIndicesActive.Count; i++)
                    sum += effects[effectIndicesActive[i]].Buff_STR;
                return sum;
            }
        }

        public int INT
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < effectIndicesActive.Count; i++)
                    sum += effects[effectIndicesActive[i]].Buff_INT;
                return sum;
            }
        }

        public int CON
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < effectIndicesActive.Count; i++)
                    sum += effects[effectIndicesActive[i]].Buff_CON;
                return sum;
            }
        }


        public int LCK
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < effectIndicesActive.Count; i++)
                    sum += effects[effectIndicesActive[i]].Buff_LCK;
                return sum;
            }
        }

        public StatusEffectManager()
        {
            effects = new StatusEffect[MaxEffects];
            effectIndicesActive = new List<int>(MaxEffects);
            effectIndicesAvailable = new Queue<int>(MaxEffects);
            for (int i = 0; i < MaxEffects; i++)
                effectIndicesAvailable.Enqueue(i);
            this.iconTexture = Database.TextureAtlas["Items/ui_icons"];
            this.uiTexture = Database.TextureAtlas["UI/ui_hud_statuseffectbar"];
        }

        public int ActiveCount
        { get { return this.effectIndicesActive.Count; } }

        /// <summary>
        /// Takes a free slot and marks it active. When all 20 slots are in use, it returns slot 0
        /// without touching either collection, so the new effect is written into slot 0.
        /// </summary>
        private int GetNextIndex()
        {
            if (effectIndicesAvailable.Count == 0)
                return 0;

            int index = effectIndicesAvailable.Dequeue();
            this.effectIndicesActive.Add(index);
            return index;
        }

        /// <summary>
        /// Duration defaults to 120 here, while StatusEffect.Initialize defaults to 60 when it is
        /// called directly.
        /// </summary>
        public void Add(StatusEffectType effectType, int duration = 120)
        {
            // check if we should negate the effect because of an accessory
            if (effectType == StatusEffectType.Cursed || effectType == StatusEffectType.Poison)
            {
                // accessory_elvennecklace blocks both Cursed and Poison; accessory_terrtalisman
                // blocks Poison only.
                if (GlobalShare.LocalPlayer.HasACC("accessory_elvennecklace"))
                    return;
                if (effectType == StatusEffectType.Poison && GlobalShare.LocalPlayer.HasACC("accessory_terrtalisman"))
                    return;
            }
            else if (effectType.IsBuff() && GlobalShare.LocalPlayer.HasACC("accessory_ritualwristlet"))
            {
                // With accessory_ritualwristlet, buff durations grow by a fifth, truncated: 120
                // becomes 144 and 10 becomes 12.
                duration += (int)(duration * 0.2f);
            }

            int i = 0;
            // An effect that is already active only restarts with its old duration; the duration
            // passed in here is not applied and no second copy is made.
            for (i = 0; i < this.effectIndicesActive.Count; i++)
            {
                if (effects[effectIndicesActive[i]].EffectType == effectType)
                {
                    effects[effectIndicesActive[i]].Reset();
                    return;
                }
            }
            int newIndex = GetNextIndex();
            effects[newIndex].Initialize(effectType, duration);
        }

        /// <summary>
        /// Only one StatBuff exists at a time; a new buff overwrites the old one's values and
        /// duration instead of stacking.
        /// </summary>
        public void AddBuff(int duration, int str, int inte, int con, int lck)
        {
            int i = 0;
            for (i = 0; i < this.effectIndicesActive.Count; i++)
            {
                if (effects[effectIndicesActive[i]].EffectType == StatusEffectType.StatBuff)
                {
                    effects[effectIndicesActive[i]].Initialize(duration, str, inte, con, lck);
                    return;
                }
            }
            int newIndex = GetNextIndex();
            effects[newIndex].Initialize(duration, str, inte, con, lck);
        }

        public bool Contains(StatusEffectType effectType)
        {
            for (int i = 0; i < this.effectIndicesActive.Count; i++)
            {
                if (effects[effectIndicesActive[i]].EffectType == effectType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Expired slots are freed by moving the last active index into position i and dropping the
        /// last entry.
        /// </summary>
        public void Update(float elapsedTime)
        {
            for (int i = 0; i < this.effectIndicesActive.Count; i++)
            {
                if (!effects[effectIndicesActive[i]].Update(elapsedTime))
                {
                    this.effectIndicesAvailable.Enqueue(effectIndicesActive[i]);
                    if(this.effectIndicesActive.Count > 1)
                        this.effectIndicesActive[i] = this.effectIndicesActive[this.effectIndicesActive.Count - 1];
                    this.effectIndicesActive.RemoveAt(this.effectIndicesActive.Count - 1);
                }
            }
        }

        /// <summary>
        /// Ends every effect, running each Deactivate so that locks and slow time are undone, and
        /// returns all slots; walking backward keeps RemoveAt(i) valid.
        /// </summary>
        public void Cleanup()
        {
            for (int i = this.effectIndicesActive.Count - 1; i > -1; i--)
            {
                this.effects[this.effectIndicesActive[i]].Deactivate();
                this.effectIndicesAvailable.Enqueue(effectIndicesActive[i]);
                this.effectIndicesActive.RemoveAt(i);
            }
        }

        internal void Cure()
        {
            // The default cure clears Poison and Cursed.
            this.Cure(StatusEffectType.Poison | StatusEffectType.Cursed);
        }

        internal void Cure(StatusEffectType types)
        {
            for (int i = 0; i < this.effectIndicesActive.Count; i++)
            {
                // Types are tested as bit flags, so one call can remove several kinds.
                if ((this.effects[effectIndicesActive[i]].EffectType & types) > 0)
                {
                    this.effects[effectIndicesActive[i]].Deactivate();
                    this.effectIndicesAvailable.Enqueue(effectIndicesActive[i]);
                    if(this.effectIndicesActive.Count > 1)
                        this.effectIndicesActive[i] = this.effectIndicesActive[this.effectIndicesActive.Count - 1];
                    this.effectIndicesActive.RemoveAt(this.effectIndicesActive.Count - 1);
                    // Stepping back re-checks the entry just moved into position i.
                    i--;
                }
            }
        }

        /// <summary>
        /// Draws one 16-pixel icon per active effect, in a row centred on the native width at y =
        /// 14.
        /// </summary>
        public void DrawUI(SpriteBatch sb, float opacity)
        {
            int padding = 2;
            // The row is 18 pixels per effect; with 3 effects that is 54, so the row starts 27
            // pixels left of centre.
            int x = GlobalShare.NativeResolution.X / 2 - ((this.effectIndicesActive.Count * 16 + (this.effectIndicesActive.Count * padding)) / 2);
            int y = 14;
            for (int i = 0; i < this.effectIndicesActive.Count; i++)
            {
                // When the icon atlas has no texture wrapper, nothing is drawn for that effect and
                // x does not advance.
                if (this.iconTexture.Wrap != null)
                {
                    StatusEffect effect = this.effects[this.effectIndicesActive[i]];

                    sb.Draw(this.iconTexture.Wrap.Texture, new Vector2(x, y), effect.SourceRectangle, Color.White * opacity);
                    if (effect.Duration >= 0)
                    {
                        // The bar background is 2 pixels high and sits 18 pixels below the top of
                        // the icon.
                        sb.Draw(this.uiTexture.Wrap.Texture, new Rectangle(x, y + 18, 16, 2), new Rectangle(this.uiTexture.SrcRect.X, this.uiTexture.SrcRect.Y, 16, 2), Color.White * opacity);

                        // The fill shrinks as time passes: 30 elapsed of 120 gives 16 - 4 = 12
                        // pixels.
                        int width = 16 - (int)(16f * (effect.LifetimeElapsed / effect.Duration));
                        sb.Draw(this.uiTexture.Wrap.Texture, new Rectangle(x, y + 18, width, 1), new Rectangle(this.uiTexture.SrcRect.X, this.uiTexture.SrcRect.Y + 3, 1, 1), Color.White * opacity);

                        // The last 2 pixels of the fill, or fewer, use a separate source cell as
                        // an end cap; a 1-pixel fill gets a 1-pixel cap.
                        int remaining = width < 2 ? width : 2;
                        sb.Draw(this.uiTexture.Wrap.Texture, new Rectangle(x + width - remaining, y + 18, remaining, 1), new Rectangle(this.uiTexture.SrcRect.X + 2, this.uiTexture.SrcRect.Y + 3, 2, 1), Color.White * opacity);
                    }
                    x += 16 + padding;
                }
            }
        }
    }
}
