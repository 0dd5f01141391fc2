/*
 * Drives a ceiling skull trap that opens its jaw, lets a column of boiling oil sag out, then drops
 * the column to the floor and hurts the local player while it falls. Loaded hangs the skull below
 * the ceiling above its placement and finds the ground beneath it. ResetTrap puts the oil column
 * back inside the skull. Update steps through Wait, Open, Peak and Drop in that order and calls
 * ResetTrap once the column reaches the ground. Draw stacks 8 px oil tiles from the column's
 * bottom up, skips what is still inside the skull, then draws the skull over them.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;


namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class OilSkull : GenericPropParentRef
    {
        private enum SkullState
        {
            Wait,
            Open,
            Peak,
            Drop
        }

        /// <summary>
        /// lavaRect is the whole oil column. hitbox is its part between the skull and the ground,
        /// and it is recomputed only during Drop.
        /// </summary>
        private SkullState state;
        private Rectangle lavaRect;
        private Rectangle hitbox;

        private Vector2 groundPos;

        private float MaxWait = 1.0f;

        private AtlasTexture jaw;

        private Animation2D oilAnimationTop;
        private Animation2D oilAnimationTile1;
        private Animation2D oilAnimationTile2;
        private Animation2D oilAnimationBottom;
        
        /// <summary>
        /// How many pixels the jaw is lowered, from 0 when closed to 3 when fully open.
        /// </summary>
        private int jawOffset;

        /// <summary>
        /// These timers belong to Peak. ResetTrap does not clear them, so they start at zero only
        /// on the first cycle, and that cycle's first Peak frame moves the oil at once.
        /// </summary>
        private float raiseWait;
        private float dropWait;

        private float elapsed;

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsOneWay
        {
            get { return false; }
        }

        public override bool EnemyActivated
        {
            get { return true; }
        }

        public override Rectangle GetBorder
        {
            get { return CollisionBox; }
        }

        [AllowEdit(2)]
        public int TileLength
        {
            get;
            set;
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(TileLength);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            TileLength = reader.ReadInt32();
            base.Load(reader);
        }

        public override string AtlasKey
        {
            get { return "Prop/prop_keep_trapskull"; }
        }

        public override void Loaded()
        {
            jaw = Database.TextureAtlas["Prop/prop_keep_trapskull_jaw"];

            oilAnimationBottom = Database.GetAnimationPooled("prop_keep_boilingoil_bottom",true);
            oilAnimationTile1 = Database.GetAnimationPooled("prop_keep_boilingoil_tile1", true);
            oilAnimationTile2 = Database.GetAnimationPooled("prop_keep_boilingoil_tile2", true);
            oilAnimationTop = Database.GetAnimationPooled("prop_keep_boilingoil_top",true);

            RoomInstance room = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];
            Vector2 dirVec = new Vector2(0, 1);

            CollisionBox = new Rectangle(0, 0, 16, 4);
            // Searches upward from one pixel below the placement for the ceiling, then hangs the
            // skull 16 px (1 + 15) below the hit point.
            Vector2? newPos = GlobalShare.World.FindCollision(room, Position + dirVec, Direction.Up);
            if (newPos.HasValue)
            {
                Position = new Vector2(newPos.Value.X + dirVec.X, newPos.Value.Y + dirVec.Y+15);
            }

            // The ground is searched downward from one pixel below the hung skull; groundPos stays
            // unchanged if nothing is found.
            Vector2? groundPosVal = GlobalShare.World.FindCollision(room, Position + dirVec, Direction.Down);
            if (groundPosVal.HasValue)
            {
                groundPos = groundPosVal.Value;
            }

            // Zero or negative lengths fall back to 4 tiles of 16 px.
            if (TileLength <= 0)
            {
                TileLength = 4;
            }

            ResetTrap();

            base.Loaded();
        }

        private void ResetTrap()
        {
            state = SkullState.Wait;
            elapsed = 0.0f;
            // The column is 12 px wide and TileLength * 16 px tall, and ends 4 px below
            // Position.Y, so it starts hidden inside the skull. Example: Position (100, 200) with
            // TileLength 2 gives X 101, Y 172, height 32 and bottom 204.
            lavaRect = new Rectangle((int)Position.X + 1, (int)Position.Y - (TileLength * 16) + 4, 12, (TileLength * 16));
            jawOffset = 0;
        }

        public override void Update(float elapsedTime)
        {
            oilAnimationBottom.Update(elapsedTime);
            oilAnimationTile1.Update(elapsedTime);
            oilAnimationTile2.Update(elapsedTime);
            oilAnimationTop.Update(elapsedTime);

            switch (state)
            {
                case SkullState.Wait:
                    elapsed += elapsedTime;
                    if (elapsed >= MaxWait)
                    {
                        state = SkullState.Open;
                        elapsed = 0;
                    }
                    break;

                case SkullState.Open:
                    elapsed += elapsedTime;
                    // The jaw lowers one pixel each time more than 0.2 s has passed, so it is
                    // fully open after about 0.6 s.
                    if (elapsed > .2f)
                    {
                        elapsed = 0f;
                        jawOffset++;
                        if (jawOffset >= 3)
                        {
                            state = SkullState.Peak;
                        }
                    }
                    break;

                case SkullState.Peak:
                    // During Peak the column moves down 3 px every 0.15 s and up 1 px every 0.5 s,
                    // so it sags in steps. On the first cycle its bottom goes from Position.Y + 4
                    // to + 6 on the first frame, + 9 after about 0.15 s and + 12 after about 0.3
                    // s, which passes the + 9 limit and starts Drop.
                    if (dropWait <= 0)
                    {
                        dropWait = .15f;
                        lavaRect.Y += 3;
                    }
                    else
                    {
                        dropWait -= elapsedTime;
                    }

                    if (raiseWait <= 0)
                    {
                        raiseWait = 0.5f;
                        lavaRect.Y -= 1;
                    }
                    else
                    {
                        raiseWait -= elapsedTime;
                    }

                    if (lavaRect.Bottom > Position.Y + 9)
                    {
                        state = SkullState.Drop;
                    }
                    break;

                case SkullState.Drop:
                    // Drop ends, and the trap resets, once the top of the column reaches the
                    // ground.
                    if (lavaRect.Y >= groundPos.Y)
                    {
                        ResetTrap();
                    }
                    else
                    {
                        // The column falls 2 px per frame regardless of elapsedTime. The hitbox
                        // cuts off the part still inside the skull and anything below the ground:
                        // a column spanning y 180 to 212 with Position.Y 200 becomes a hitbox from
                        // 200 to 212.
                        lavaRect.Y += 2;
                        hitbox = lavaRect;
                        if (hitbox.Y < Position.Y)
                        {
                            hitbox.Height = hitbox.Bottom - (int)Position.Y;
                            hitbox.Y = (int)Position.Y;
                        }

                        if (hitbox.Bottom > groundPos.Y)
                        {
                            hitbox.Height = (int)groundPos.Y - hitbox.Top;
                        }

                        Rectangle hitpos = Rectangle.Empty;
                        bool hit = Utility.RectangleIntersect(hitbox, GlobalShare.LocalPlayer.HitBox, out hitpos);
                        if (hit)
                        {
                            // Hit is called on every frame the overlap lasts, with no per-drop hit
                            // register.
                            GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, GameDamages.Props.OilSkull, hitpos.Center);
                        }
                    }

                    // The jaw closes one pixel per 0.2 s while the oil falls. This reuses elapsed,
                    // which Drop does not otherwise use.
                    if (jawOffset > 0)
                    {
                        elapsed += elapsedTime;
                        if (elapsed > 0.2f)
                        {
                            elapsed = 0f;
                            jawOffset--;
                            if (jawOffset <= 0)
                            {
                                jawOffset = 0;
                            }
                        }
                    }

                    break;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // The jaw sits 3 px right of the skull and moves down by jawOffset pixels.
            sb.Draw(jaw.Wrap.Texture, new Vector2(Position.X+3, Position.Y-3 + jawOffset), jaw.SrcRect, Color.White);

            if (state == SkullState.Peak || state == SkullState.Drop)
            {
                
                // tileCount is the height divided by 8, so TileLength 2 gives 4 tiles. Index 0 is
                // the bottom tile and the last index is the top tile; those between alternate the
                // two middle animations. The loop stops at the first tile lying fully above
                // Position.Y, since every later tile is higher still, and tiles reaching the
                // ground are skipped.
                int tileSize = 8;
                int drawY = lavaRect.Bottom - tileSize;

                int tileCount = lavaRect.Height / tileSize;

                Animation2D toDraw = null;

                for (int i = 0; i < tileCount; i++)
                {
                    if (drawY + tileSize <= Position.Y)
                    {
                        break;
                    }

                    if (drawY + tileSize < groundPos.Y)
                    {
                        if (i == tileCount - 1)
                        {
                            toDraw = oilAnimationTop;
                        }
                        else if (i == 0)
                        {
                            toDraw = oilAnimationBottom;
                        }
                        else
                        {
                            toDraw = (i % 2 == 0) ? oilAnimationTile1 : oilAnimationTile2;
                        }

                        toDraw.Draw(sb, new Vector2(lavaRect.X, drawY), false, 0.0f, Color.White);

                    }

                    drawY -= tileSize;
                }
                
            }
            // The skull is drawn after the oil so that it covers the top of the column.
            sb.Draw(AtlasTexture.Texture, new Vector2(Position.X, Position.Y - 14), SourceRect, Color.White);

            if (GlobalShare.Debug)
            {
                sb.DrawRectangle(lavaRect, Color.Fuchsia);
                sb.DrawRectangle(hitbox, Color.Red);
            }

        }
    }
}
