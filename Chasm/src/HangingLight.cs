/*
 * Breakable hanging lamp that finds the ceiling above it, hangs from it on a rope and, when far
 * enough below, swings as a pendulum. Loaded measures the rope length, picks area-specific rope
 * and shard art, and honours the respawn timer that Kill sets. Update advances the swing while the
 * lamp is alive and lets it settle after death, and Draw stacks rope segments from the lamp up
 * toward the ceiling. Kill may drop money or a magic particle, spawns debris and plays an area
 * sound. Initialize records the start position that Loaded restores, so it must run before Loaded.
 */
using System;
using System.Linq;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class HangingLight : AnimatedProp
    {
        #region Data
        /// <summary>
        /// Initial swing amplitude in radians, about 4 degrees, applied on every Loaded.
        /// </summary>
        private const float SwingAngleMax = 0.07f;

        private int ceilingY;
        /// <summary>
        /// Rope length in pixels from the ceiling edge down to the lamp's Position.Y, computed in
        /// Loaded.
        /// </summary>
        private int Distance;

        private Animation2D lightAnimation;
        private AtlasTexture _ropeTexture;

        /// <summary>
        /// Play time at which a killed lamp may return. 0 means no respawn is pending.
        /// </summary>
        private float nextRespawnTime = 0;
        private float omega;
        /// <summary>
        /// Acts as the gravity term of the pendulum. The swing period is roughly
        /// 2π·sqrt(Distance/Speed), so Distance 36 gives about 2.0 units of elapsed time.
        /// </summary>
        private float Speed = 350;
        private Vector2 startPosition;
        private float SwingAngle;
        private Point swingMountPoint;
        #endregion
        #region Interface
        public override string AnimationKey
        {
            get
            {
                // With no current room, the mines animation is used.
                if (GlobalShare.World.CurrentRoom == null) return "prop_hanginglight_mines";

                if (GlobalShare.World.CurrentRoom.Area == "Catacombs") return "prop_hanginglight_catacombs";
                else if (GlobalShare.World.CurrentRoom.Area == "Gardens") return "prop_hanginglight_gardens";
                else if (GlobalShare.World.CurrentRoom.Area == "Keep") return "prop_hanginglight_keep";
                else if (GlobalShare.World.CurrentRoom.Area == "Temple") return "prop_hanginglight_temple";
                else if (GlobalShare.World.CurrentRoom.Area == "Magma") return "prop_hanginglight_magma";
                return "prop_hanginglight_mines";


            }

        }

        public override Rectangle GetBorder
        {
            get { return new Rectangle(0, 0, 16, 16); }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsDestructible
        {
            get { return true; }
        }

        public override bool IsScripted
        {
            get { return false; }
        }

        public override bool IsUsable
        {
            get { return false; }
        }

        public override bool PlayOnStart
        {
            get { return true; }
        }

        // We want to swing the light a little bit if its not on the ground.
        public bool CanSwing
        {
            get { return Distance >= 16; }
        }

        #endregion
        #region Life Cycle

        public HangingLight() { }

        public HangingLight(Vector2 pos)
        {
            this.Position = pos;
        }

        public override void Initialize()
        {
            IsAlive = true;
            CollisionBox = new Rectangle(-8, 0, 16, 16);

            Bounds = new Rectangle((int)Position.X, (int)Position.Y, 16, 16);
            // Position changes as the lamp swings, so this anchor is what Loaded resets to.
            startPosition = Position;
        }


        /// <summary>
        /// Any hit kills the lamp outright, whatever the damage.
        /// </summary>
        public override bool Hit(object sender, DamageType type, int MAT)
        {
            Kill();
            SoundHelper.PlayPositional(SoundNames.HIT, Position, 0.4f, -0.2f, 400);

            return true;
        }

        /// <summary>
        /// Clears the respawn timer and reloads, so the lamp returns immediately.
        /// </summary>
        public void ResetTimer()
        {
            nextRespawnTime = 0;
            this.Loaded();
        }


        public override void Loaded()
        {
            base.Loaded();
            // A pending respawn keeps the lamp dead until GlobalShare.PlayTime reaches it. Once it
            // is reached, the timer clears and setup continues.
            if (this.nextRespawnTime != 0)
            {
                if (GlobalShare.PlayTime >= this.nextRespawnTime) this.nextRespawnTime = 0;
                else
                {
                    this.IsAlive = false;
                    return;
                }
            }
            IsAlive = true;

            // Scans upward from the lamp's tile row to row 0 for the first non-empty tile and puts
            // the ceiling at that tile's bottom edge. For example, Position.Y 100 is row 6; if row
            // 3 is solid, ceilingY is 64 and Distance becomes 36. If no tile is found, ceilingY
            // keeps its previous value, which starts at 0.
            int tileX = (int)Position.X / 16;
            int tileY = (int)Position.Y / 16;
            for (int i = tileY; i > -1; i--)
            {
                if (GlobalShare.World.GetTileShape(new Point(tileX, i)) != TileShape.None)
                {
                    ceilingY = (i + 1) * 16;
                    break;
                }
            }





            // Restores the anchor so each load measures from the original spot rather than from
            // wherever the last swing left the lamp.
            Position = startPosition.Truncate();

            swingMountPoint = new Point((int)Position.X, ceilingY);
            omega = 0;
            
            Distance = (int)Position.Y - ceilingY;
            // Each load starts with zero angular speed at the maximum angle. The first Update
            // moves the lamp onto the arc at that angle.
            SwingAngle = SwingAngleMax;


            // shardKey chooses the debris in Kill, and the rope texture chosen here is the one
            // Draw repeats.
            if (GlobalShare.World.CurrentRoom.Area == "Catacombs")
            {
                shardKey = "Prop/prop_hanginglights_catacombs_skull";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_catacombs_beads"];
            }
            else if (GlobalShare.World.CurrentRoom.Area == "Gardens")
            {
                shardKey = "Prop/prop_hanginglights_gardens_lamp";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_gardens_rope"];
            }

            else if (GlobalShare.World.CurrentRoom.Area == "Keep")
            {
                shardKey = "Prop/prop_hanginglights_keep_chandelier";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_keep_chain"];
            }

            else if (GlobalShare.World.CurrentRoom.Area == "Temple")
            {
                shardKey = "Prop/prop_hanginglights_temple_lamp";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_temple_cord"];
            }

            else if (GlobalShare.World.CurrentRoom.Area == "Magma")
            {
                shardKey = "Prop/prop_hanginglights_magma_bowl";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_magma_chain"];
            }

            else
            {
                shardKey = "mines_hanginglight";
                _ropeTexture = Database.TextureAtlas["Prop/prop_hanginglights_mines_rope"];
            }
            lightAnimation = Database.GetAnimationPooled("prop_hanginglight_light");
            lightAnimation.Play();
        }



        public void Kill()
        {
            IsAlive = false;
            // The lamp respawns 20 to 90 play-time units later; Loaded checks this value.
            nextRespawnTime = GlobalShare.PlayTime + Utility.RandomBetween(20, 90);

            bool fortuneMod = GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Fortune);

            #region Chance to Drop
            // The first roll gates any reward. Inside it, a zero roll in a range of 6 (2 with
            // Fortune) drops a money bag; otherwise a magic particle spawns.
            if (Utility.RandomBetween(0, 7) > 1)
            {
                int dropChance = (fortuneMod ? 2 : 6);
                if (Utility.RandomBetween(0, dropChance) == 0)
                {
                    // The direction points away from the player, with a wider horizontal range
                    // than crates use. There is no scatter: the bag drops at Position.
                    Vector2 dir = new Vector2(
                        Bounds.X + Bounds.Width / 2 < GlobalShare.LocalPlayer.Position.X
                            ? Utility.RandomBetween(-1f, -.3f) : Utility.RandomBetween(.3f, 1f), Utility.RandomBetween(-1f, .3f));
                    string bag = "moneybag_5";

                    int bag25Chance = (fortuneMod ? 3 : 10);
                    int bag10Chance = (fortuneMod ? 2 : 5);

                    if (Utility.RandomBetween(0, bag25Chance) == 0) bag = "moneybag_25";
                    else if (Utility.RandomBetween(0, bag10Chance) == 0) bag = "moneybag_10";

                    GlobalShare.World.Pickups.Drop(bag, Position, dir);
                }
                else
                {
                    var regBallChance = 5;
                    // The accessory shrinks the range from 5 to 2, which makes the flag passed to
                    // AddMagicParticle true more often.
                    if (GlobalShare.LocalPlayer.HasACC("accessory_rupertsring")) regBallChance = 2;

                    GlobalShare.World.ParticleManager.AddMagicParticle(Position, Utility.RandomBetween(0, regBallChance) == 0);
                }
            }
            # endregion

            // Mines lamps use a particle group aimed along the vector from the player to the lamp.
            // Other areas break the lamp texture into colour-data particles and shards.
            if (shardKey == "mines_hanginglight")
            {
                Vector2 particlePos = new Vector2(Position.X, Position.Y);
                Vector2 dif = particlePos - GlobalShare.LocalPlayer.Position;
                GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup(shardKey
                    , new Vector2(Position.X -8, Position.Y), dif.ToRadians());
            }

            else
            {
                Color[,] cData = Database.ColorData[shardKey];
                GlobalShare.World.ParticleManager.AddDeathEffect(Bounds, ref cData, 25, -0.3f, 0f);
                GlobalShare.World.ParticleManager.RandomShardSprite(new Vector2(Position.X-8, Position.Y), 6, cData, Color.White, MassType.LightWeight, true);
            }
            GlobalShare.World.AnimatedEffectManager.AddDeathEffect("fx_prophit_flame", (Position.Add(0,6)), 6, 12, 12);

            if (GlobalShare.World.CurrentRoom.Area == "Catacombs")
            {
                SoundHelper.PlayPositional(SoundNames.URN_CRATE_BUST, Position, 0.85f, Utility.RandomBetween(0.1f, 0.2f), 400);
            }
            else if (GlobalShare.World.CurrentRoom.Area == "Keep")
            {
                SoundHelper.PlayPositional(SoundNames.CHANDELIER_LANTERN_BREAKING, Position, 0.8f, Utility.RandomBetween(0.1f, 0.2f), 400);
            }
            else if (GlobalShare.World.CurrentRoom.Area == "Magma")
            {
                SoundHelper.PlayPositional(SoundNames.MAGMA_LANTERN_BREAKING, Position, 0.3f, Utility.RandomBetween(0.2f, 0.3f), 400);
            }
            else
            {
                if (Utility.RandomBetween(0, 2) > 0) SoundHelper.PlayPositional(SoundNames.HANGINGLIGHT_01, Position, 0.6f, Utility.RandomBetween(-0.2f, 0.05f), 400);
                else SoundHelper.PlayPositional(SoundNames.HANGINGLIGHT_02, Position, 0.6f, Utility.RandomBetween(-0.2f, 0.05f), 400);
            }
        }

        private string shardKey;

        public override void Update(float elapsedTime)
        {
            if (IsAlive)
            {
                //base updates animation
                base.Update(elapsedTime);

                lightAnimation.Update(elapsedTime);

                if (CanSwing)
                {
                    // Semi-implicit Euler step of a pendulum: angular speed changes by
                    // -Speed·sin(angle)/Distance per unit time, then the angle advances by the new
                    // speed. For example, angle 0.07, Distance 36 and elapsed 0.016 give omega -=
                    // 0.016·350·0.0699/36 ≈ 0.0109.
                    omega -= elapsedTime * Speed * (float)Math.Sin(SwingAngle) / Distance;
                    SwingAngle += omega * elapsedTime;
                    // Places the lamp on the arc around the mount point. Adding the difference
                    // leaves Position exactly at lightPos.
                    Vector2 lightPos = new Vector2(swingMountPoint.X + (float)Math.Sin(SwingAngle) * Distance
                        , swingMountPoint.Y + (float)Math.Cos(SwingAngle) * Distance);
                    Vector2 dif = lightPos - Position;
                    this.Position += dif;
                }
            }
            else
            {
                // After death the swing no longer follows the pendulum step. The angle moves
                // linearly toward zero by elapsed time until it is within 0.01 radians, and the
                // rope end keeps following the arc.
                if (CanSwing && Math.Abs(SwingAngle) > 0.01f)
                {
                    if (SwingAngle > 0) SwingAngle -= elapsedTime;
                    else SwingAngle += elapsedTime;
                    Vector2 lightPos = new Vector2(swingMountPoint.X + (float)Math.Sin(SwingAngle) * Distance
                        , swingMountPoint.Y + (float)Math.Cos(SwingAngle) * Distance);
                    Vector2 dif = lightPos - Position;
                    this.Position += dif;
                }
            
            }
            
        }
 
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (IsAlive)
            {
                // The glow is drawn additively 6 pixels below Position, and only while the lamp is
                // alive.
                spriteBatch.StartAdditive();
                lightAnimation.Draw(spriteBatch, Vector2.Round(Position.Add(0, 6)), false, 0, Color.White, 1.0f);
                spriteBatch.EndAdditive();
            }
            Vector2 drawPos = Position;

            // Rope segments are stacked upward from Position, each stepped back along the swing
            // angle by one texture height. The loop always draws at least one segment and stops
            // once the accumulated length reaches Distance, so it can overshoot. For example,
            // height 8 and Distance 36 draws segments at 8, 16, 24, 32 and 40. The rope is drawn
            // even when the lamp is dead.
            for (float i = _ropeTexture.SrcRect.Height; ; i += _ropeTexture.SrcRect.Height)
            {
                drawPos = new Vector2(drawPos.X - (float)Math.Sin(CanSwing ? SwingAngle :0) * _ropeTexture.SrcRect.Height
                    , drawPos.Y - (float)Math.Cos(CanSwing ? SwingAngle : 0) * _ropeTexture.SrcRect.Height);

                spriteBatch.Draw(_ropeTexture.Wrap.Texture, Vector2.Round(drawPos)
                    , _ropeTexture.SrcRect, Color.White, CanSwing ? -SwingAngle : 0, new Vector2(1.0f, 0f), 1, SpriteEffects.None, 1f);

                if (i >= Distance) break;
            }

            if (IsAlive && Animation != null)
            {
                // The lamp sprite rotates by the same negated angle as the rope segments, so both
                // stay aligned.
                Animation.Draw(spriteBatch, Vector2.Round(Position), false, CanSwing?-SwingAngle:0, Color.White);
            }

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Color.Fuchsia);
            }
        }

        #endregion
    }
}
