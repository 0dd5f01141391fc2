/*
 * Rains falling rock sprites down through Bounds, spawning them along the top edge at random
 * intervals between MinRockSpawn and MaxRockSpawn seconds. Reset loads the rock animations and
 * spawn weights for Layer 1 or 2, and it must run before Update spawns. Update moves every rock
 * down by gravity and keeps those still above the bottom edge in the swap list. On Layer 1 it
 * turns rocks that reach the bottom into lava splash effects with throttled sounds. Rocks are
 * picked by weighted random choice, and Draw renders them only while Visible, dimmed on higher
 * layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Gameplay;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Lists;

namespace Chasm.Graphics
{
    public class RockFallingEffect : ILayerEffect
    {
        /// <summary>
        /// Selects the animations, weights and fall speed: 1 uses full gravity and can splash,
        /// while 2 falls at 0.6 gravity and draws at 70% opacity.
        /// </summary>
        [AllowEdit]
        public int Layer { get; set; }

        public Rectangle Bounds { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Offset { get; set; }

        public bool RenewFlakes = true;
        public float MinRockSpawn = 0.08f;
        public float MaxRockSpawn = 0.2f;

        /// <summary>
        /// Rocks that stay in play are re-added each Update through AddSwapList, and Swap is called
        /// at the end of Update.
        /// </summary>
        [JsonIgnore]
        SwapList<Rock> _rocks = new SwapList<Rock>();

        public int CountActiveFlakes;
        public bool Visible;

        public bool ShowSplash = true;
        /// <summary>
        /// Running horizontal spawn offset, kept within Bounds.Width.
        /// </summary>
        float lastOffset = 0;
        public Animation2D AnimationHitCheck;

        /// <summary>
        /// Counts down to the next spawn; it starts at zero, so the first visible Update spawns a
        /// rock.
        /// </summary>
        float spawnTimer;

        [JsonIgnore]
        Layer _parentLayer;

        List<Animation2D> _animations;
        /// <summary>
        /// Pairs of weight and animation index, walked in order by the spawn picker.
        /// </summary>
        List<KeyValuePair<int, int>> _weights;

        /// <summary>
        /// Countdown that limits splash sounds to one per 0.1 seconds.
        /// </summary>
        float nextSFX;

        #region Interface Methods

        public bool IsPositionable { get{ return true; } }
        public bool IsSizeable { get { return true; } }

        #endregion

        /// <summary>
        /// Cached delegate for DrawOverride, created at the first splash and reused by every later
        /// splash effect.
        /// </summary>
        Action<SpriteBatch, AnimatedEffect> _drawOverride;
        public float SplashHitOffset;
        public bool IsBackground;

        #region Save/Load

        /// <summary>
        /// Field order must match Load.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(Bounds);
            writer.Write(Position);
            writer.Write(Offset);
            writer.Write(Layer);            
        }

        public void Load(System.IO.BinaryReader reader)
        {
            Bounds = reader.ReadRectangle();
            Position = reader.ReadVector2();
            Offset = reader.ReadVector2();
            Layer = reader.ReadInt32();
        }

        #endregion

        public void Initialize(Layer parent)
        {
            _parentLayer = parent;
        }

        public void Update(float elapsedTime)
        {                       
            //Update rock movement
            if (!Visible)
                return;

            if (nextSFX > 0f)
                nextSFX -= elapsedTime;

            for (int i = 0; i < _rocks.Current.Count; i++)
            {
                Rock r = _rocks.Current[i];
                // The fall step is per frame and not scaled by elapsedTime.
                r.Position = new Vector2(_rocks.Current[i].Position.X, _rocks.Current[i].Position.Y + (Layer == 2 ? (GameSettings.Gravity * 0.6f) : GameSettings.Gravity));
                if (r.Position.Y < Bounds.Bottom)
                {
                    // Without a hit-check animation, every rock above the bottom edge carries on;
                    // with one, a rock whose 10 by 10 box hits it becomes a large dust effect
                    // instead.
                    if (AnimationHitCheck == null)
                        _rocks.AddSwapList(r);
                    else
                    {
                        HitResult hr = AnimationHitCheck.HitTest(GlobalShare.LocalPlayer.GroundHitPoint, Extensions.ToRectangle(r.Position, 10, 10), false, 0, 1);
                        if (!hr.IsHit)
                            _rocks.AddSwapList(r);
                        else
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Dust_Large, r.Position);
                    }
                }                
                else if (Layer == 1 && ShowSplash && SplashHitOffset < Bounds.Height - 20 && r.Index > 0)
                {
                    if (_drawOverride == null)
                        _drawOverride = DrawOverride;

                    Animation2D an = Database.GetAnimationPooled("fx_lavasplash");
                    GlobalShare.World.AnimatedEffectManager.Add(an, r.Position.AddRandom(0f, 5f, 0f, 0f).Truncate(), true, 0f, null, false, _drawOverride);

                    if (nextSFX <= 0f)
                    {
                        nextSFX = 0.1f;
                        switch (Utility.RandomBetween(0, 2))
                        {
                            case 0:
                                SoundHelper.PlayPositional(SoundNames.ROCK_SPLASH_5, r.Position, Utility.RandomBetween(0.2f, 0.4f), Utility.RandomBetween(-0.1f, 0.1f), 400f);
                                break;
                            case 1:
                                SoundHelper.PlayPositional(SoundNames.ROCK_SPLASH_4, r.Position, Utility.RandomBetween(0.2f, 0.4f), Utility.RandomBetween(-0.1f, 0.1f), 400f);
                                break;
                        }
                    }
                }
            }

            //Spawn rocks
            spawnTimer -= elapsedTime;
            if (spawnTimer <= 0)
            {
                spawnTimer = Utility.RandomBetween(MinRockSpawn, MaxRockSpawn);

                // Advances by a quarter to a half of the width and wraps. Example: with width 400,
                // offset 350 and step 150, the result 500 wraps to 100.
                lastOffset += Utility.RandomBetween(Bounds.Width / 4f, Bounds.Width / 2f);
                while (lastOffset > Bounds.Width)
                    lastOffset -= Bounds.Width;

                float dx = lastOffset;                
                Rock r = new Rock() { Position = new Vector2(Bounds.X + dx, Bounds.Y) };

                //Get random index from weight
                int index = Utility.RandomBetween(0, totalWeight);
                // Fallback used when the subtraction never reaches zero.
                r.Index = _animations.Count - 1;

                for (int i = 0; i < _weights.Count; i++)
                {
                    KeyValuePair<int, int> t = _weights[i];
                    index -= t.Key;
                    if (index <= 0)
                    {
                        r.Index = t.Value;
                        break;
                    }
                }
                _rocks.AddSwapList(r);
            }
            // Called after this frame's survivors and any new spawn have been added.
            _rocks.Swap();
        }

        /// <summary>
        /// Sum of the current weights plus one, recomputed by Reset.
        /// </summary>
        int totalWeight = 0;

        void DrawOverride(SpriteBatch sb, AnimatedEffect animatedEffect)
        {
            // Splashes are lifted by SplashHitOffset and not drawn at all once it reaches 130
            // pixels short of Bounds.Height. Example: with height 300, splashes spawn while the
            // offset is below 280 but are drawn only below 170.
            if (SplashHitOffset < Bounds.Height - 130)
            {
                animatedEffect.Animation.Draw(sb, (animatedEffect.Position + new Vector2(0, -SplashHitOffset)).Truncate());
            }
        }

        public void Draw(SpriteBatch sb)
        {
            if (!Visible)
                return;

            float opac = 1f;

            // Layer 2 and above draw at 70% opacity.
            if (Layer > 1)
                opac = 0.7f;

            for (int i = 0; i < _rocks.Count; i++)
            {
                Rock p = _rocks[i];
                // Index selects from the animations loaded by the last Reset.
                _animations[p.Index].Draw(sb, p.Position.Truncate(), SpriteEffects.None, Vector2.Zero, 0f, Color.White * opac, 1f);
            }
        }

        public void Reset()
        {
            // Re-enables splashes and rebuilds animations and weights for the current Layer;
            // layers other than 1 and 2 load neither.
            ShowSplash = true;
         
            if (_animations == null)
            {
                _animations = new List<Animation2D>();
                _weights = new List<KeyValuePair<int, int>>();
            }
            else
            {
                //Clean up current animations, if needed
                _weights.Clear();
                _animations.Clear();
            }

            //Get layer animations
            switch (Layer)
            {
                case 1:
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock1"));
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock2"));
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock3"));
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock4"));

                    _weights.Add(new KeyValuePair<int, int>(16, 0));
                    _weights.Add(new KeyValuePair<int, int>(12, 2));
                    _weights.Add(new KeyValuePair<int, int>(8, 1));
                    break;
                case 2:
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock1_depth1"));
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock2_depth1"));
                    _animations.Add(Database.GetAnimationPooled("prop_magma_fallingrock3_depth1"));

                    _weights.Add(new KeyValuePair<int, int>(16, 0));
                    _weights.Add(new KeyValuePair<int, int>(8, 1));
                    break;
            }

            totalWeight = 0;

            foreach (KeyValuePair<int, int> w in _weights)
            {
                totalWeight += w.Key;
            }
            // The extra one widens the range passed to RandomBetween past the sum of the weights.
            totalWeight += 1;

            // Clears the current rocks so none keeps an Index into the replaced animation list.
            _rocks.Current.Clear();
        }
    }
}
