/*
 * Keeps a fixed pool of 75 animated effects that are created once and reused, so adding an effect
 * does not allocate a new one. Each Add overload takes a free slot index from the queue, records
 * it as active, and initializes that slot. Update advances the active effects and hands finished
 * ones back to the queue. Draw and DrawLightsources walk only the active list, and Cleanup returns
 * every active slot at once. Every index sits in exactly one of the two collections.
 */
namespace Chasm.Graphics
{
    using System;
    using System.Collections.Generic;
    using welsalor.common;
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class AnimatedEffectManager
    {
        private const int MaxEffects = 75;

        private readonly AnimatedEffect[] effects;

        /// <summary>
        /// Slots in use; their order changes because Update removes entries by swapping in the last
        /// one.
        /// </summary>
        private readonly List<int> pickupIndicesActive;
        /// <summary>
        /// Free slots, reused first-in first-out.
        /// </summary>
        private readonly Queue<int> pickupIndicesAvailable;

        public AnimatedEffectManager()
        {
            this.effects = new AnimatedEffect[MaxEffects];
            this.pickupIndicesActive = new List<int>(MaxEffects);
            this.pickupIndicesAvailable = new Queue<int>(MaxEffects);

            for (var i = 0; i < MaxEffects; i++)
            {
                this.effects[i] = new AnimatedEffect();
                this.pickupIndicesAvailable.Enqueue(i);
            }
        }

        public void Add(
            Animation2D type, Vector2 position, bool disposeAnimation = true, float delay = 0.0f, 
            Action callback = null, bool isBG = false, Action<SpriteBatch, AnimatedEffect> drawOverride = null)
        {
            var idx = this.GetNextEffectIndex();
            this.effects[idx].Initialize(type, position, AnimatedEffectType.None, disposeAnimation, delay, callback, isBG, drawOverride);
        }

        public void Add(AnimatedEffectType type, Vector2 position)
        {
            var idx = this.GetNextEffectIndex();
            this.effects[idx].Initialize(type, position);
        }

        public void Add(AnimatedEffectType type, Vector2 position, IRideController controller)
        {
            var idx = this.GetNextEffectIndex();
            this.effects[idx].Initialize(type, position, controller);
        }

        public void AddHitEffect(DamageType damageType, Vector2 position)
        {
            this.Add(AnimatedEffectType.Hit, position);
        }

        /// <summary>
        /// Spawns count copies at random points in a width by height box centred on position, each
        /// starting 0.04 s after the previous one, so count 4 gives delays 0, 0.04, 0.08 and 0.12;
        /// the half sizes use integer division. With playSound set, only copies 0, 2, 4 and so on
        /// get the flame sound.
        /// </summary>
        public void AddDeathEffect(string key, Vector2 position, int count, int width, int height, bool playSound = false)
        {
            float delay = 0;
            for (int i = 0; i < count; i++)
            {
                var idx = this.GetNextEffectIndex();
                var deathPos = new Vector2(Utility.RandomBetween(position.X - (width / 2), position.X + (width / 2)),
                    Utility.RandomBetween(position.Y - (height / 2), position.Y + (height / 2)));
                this.effects[idx].Initialize(Database.GetAnimationPooled(key, false), deathPos,
                    AnimatedEffectType.EnemyDeath_Effect, delay: delay);

                if (playSound && i % 2 == 0)
                {
                    this.effects[idx].SoundKey = SoundNames.ENEMY_DEATH_FLAMES_2;
                    this.effects[idx].SoundVolume = Utility.RandomBetween(0.3f, 0.5f);
                    this.effects[idx].SoundPitch = Utility.RandomBetween(0.2f, 0.5f);
                }
                delay += 0.04f;
            }
        }

        /// <summary>
        /// Walking backwards keeps each RemoveAt at the end of the list.
        /// </summary>
        public void Cleanup()
        {
            for (var i = this.pickupIndicesActive.Count - 1; i > -1; i--)
            {
                this.effects[this.pickupIndicesActive[i]].Deactivate();
                this.pickupIndicesAvailable.Enqueue(this.pickupIndicesActive[i]);
                this.pickupIndicesActive.RemoveAt(i);
            }
        }

        /// <summary>
        /// When all 75 slots are taken it returns 0 without changing either collection, so the
        /// caller reinitializes slot 0 in place.
        /// </summary>
        private int GetNextEffectIndex()
        {
            if (this.pickupIndicesAvailable.Count == 0)
            {
                return 0;
            }

            var idx = this.pickupIndicesAvailable.Dequeue();
            this.pickupIndicesActive.Add(idx);
            return idx;
        }

        /// <summary>
        /// A false result from an effect's Update means it has finished. Its slot is requeued and
        /// then removed by copying the last active index into i and dropping the tail. Because
        /// iteration runs backwards, that copied entry was already updated this frame.
        /// </summary>
        public void Update(float elapsedTime)
        {
            for (var i = this.pickupIndicesActive.Count - 1; i > -1; i--)
            {
                if (!this.effects[this.pickupIndicesActive[i]].Update(elapsedTime))
                {
                    this.effects[this.pickupIndicesActive[i]].Deactivate();
                    this.pickupIndicesAvailable.Enqueue(this.pickupIndicesActive[i]);
                    if (this.pickupIndicesActive.Count > 1)
                    {
                        this.pickupIndicesActive[i] = this.pickupIndicesActive[this.pickupIndicesActive.Count - 1];
                    }
                    this.pickupIndicesActive.RemoveAt(this.pickupIndicesActive.Count - 1);
                }
            }
        }

        /// <summary>
        /// Each effect is drawn in exactly one of the two passes, chosen by bg matching its IsBG
        /// flag.
        /// </summary>
        public void Draw(SpriteBatch sb, bool bg)
        {
            for (var i = 0; i < this.pickupIndicesActive.Count; i++)
            {
                if ((!bg && !this.effects[this.pickupIndicesActive[i]].IsBG)
                    || (bg && this.effects[this.pickupIndicesActive[i]].IsBG))
                {
                    this.effects[this.pickupIndicesActive[i]].Draw(sb);
                }
            }
        }

        public void DrawLightsources(SpriteBatch sb)
        {
            for (var i = 0; i < this.pickupIndicesActive.Count; i++)
            {
                if (this.effects[this.pickupIndicesActive[i]].IsLightsource)
                {
                    this.effects[this.pickupIndicesActive[i]].DrawLightsource(sb);
                }
            }
        }
    }
}
