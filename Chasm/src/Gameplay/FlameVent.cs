/*
 * Runs a fire trap that shoots a pulsing jet of flame in one of four directions and damages the
 * local player while the jet overlaps them. Loaded fetches the animations and picks a collision
 * box, sprite rotation and draw offset from FacingDirection. It then moves the vent next to the
 * collision that FindCollision reports, and builds a hitbox that has its thickness but no length
 * yet. Each Update sets that length from a sine of total game time and tests the hitbox against
 * the player. Draw reads the same currentLength to choose the idle or active sprite and to decide
 * how many flame segments to stack.
 */
using System;
using System.IO;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
namespace Chasm.Gameplay
{
    /// <summary>
    /// A vent from generators that expells flame in a direction.
    /// </summary>
    [Category("Traps")]
    public class FlameVent : GenericPropParentRef
    {
        #region FIELDS
        /// <summary>
        /// Angle in radians applied to every sprite this vent draws; it is set once in Loaded from
        /// FacingDirection.
        /// </summary>
        private float rotation;
        /// <summary>
        /// Damage rectangle. Loaded fixes its 14-pixel thickness across the flame axis, and Update
        /// rewrites its length and leading edge every frame.
        /// </summary>
        private Rectangle hitbox;
        /// <summary>
        /// Shift from Position to the point where the vent body sprite is drawn, adjusted per
        /// direction in Loaded.
        /// </summary>
        private Vector2 ventOffset;

        private Animation2D ventFlame1, ventFlame2, ventFlameTop, ventFlameBottom;
        private Animation2D ventIdle, ventActive;
        /// <summary>
        /// Flame length in pixels for the current frame. It is never negative after Update, and
        /// both the hit test and Draw use it.
        /// </summary>
        private float currentLength;
        #endregion

        #region PROPERTIES
        public override bool IsCollidable { get { return false; } }
        public override bool IsOneWay { get { return false; } }
        public override bool EnemyActivated { get { return true; } }
        public override Rectangle GetBorder { get { return CollisionBox; } }
        /// <summary>
        /// Full flame length in tiles. The editor default is 4, and Loaded also replaces any value
        /// of zero or less with 4.
        /// </summary>
        [AllowEdit(4)]
        public int TileLength { get; set; }
        [AllowEdit(Direction.Up)]
        public Direction FacingDirection { get; set; }
        /// <summary>
        /// When true, the flame stays at full length instead of pulsing with the sine wave.
        /// </summary>
        [AllowEdit]
        public bool ConstantSize { get; set; }
        #endregion

        #region USER INPUT
        /// <summary>
        /// Writes TileLength, the direction as its enum name, and ConstantSize ahead of the base
        /// data; Load must read them back in the same order.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(TileLength);
            writer.Write(FacingDirection.ToString());
            writer.Write(ConstantSize);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            TileLength = reader.ReadInt32();
            // The direction is stored as text, so Enum.Parse throws if the saved name is not a
            // Direction member.
            FacingDirection = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            ConstantSize = reader.ReadBoolean();
            base.Load(reader);
        }
        #endregion

        #region METHODS

        public override void Loaded()
        {
            ventIdle = Database.GetAnimationPooled("prop_temple_flamevent_idle",false);
            ventActive = Database.GetAnimationPooled("prop_temple_flamevent_active");

            ventFlame1 = Database.GetAnimationPooled("prop_temple_flamevent_flame1");
            ventFlame2 = Database.GetAnimationPooled("prop_temple_flamevent_flame2");
            ventFlameTop = Database.GetAnimationPooled("prop_temple_flamevent_flametop");
            ventFlameBottom = Database.GetAnimationPooled("prop_temple_flamevent_flamebottom");

            // Calculate collision boxes
            Direction invFacing = Direction.Down;
            // The default vector points up, because screen Y grows downward; the default Up case
            // keeps it.
            Vector2 direction = new Vector2(0, -1);
            // The default offset is 8 pixels on each axis. The Down, Left and Right cases mirror
            // it or nudge it by a pixel.
            ventOffset = new Vector2(8, 8);

            // Each case sets a thin 16x4 or 4x16 collision box, the unit vector the flame travels
            // along, the opposite direction used for the collision search, and the sprite
            // rotation. Up and any other value take the default.
            switch (FacingDirection)
            {
                case Direction.Down:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    direction = new Vector2(0, 1);
                    invFacing = Direction.Up;
                    rotation = MathHelper.Pi; // 180 degree
                    // For Down the Y offset becomes -8 + 1 = -7.
                    ventOffset.Y = -ventOffset.Y + 1;
                    break;

                case Direction.Left:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    direction = new Vector2(-1, 0);
                    invFacing = Direction.Right;
                    rotation = -MathHelper.PiOver2; // 90 degree counter-clockwise
                    ventOffset.X -= 1;
                    break;

                case Direction.Right:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    direction = new Vector2(1, 0);
                    invFacing = Direction.Left;
                    rotation = MathHelper.PiOver2; // 90 degree clockwise
                    // For Right the offset becomes (-7, 9).
                    ventOffset.X = -ventOffset.X + 1;
                    ventOffset.Y += 1;
                    break;

                default:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    rotation = 0; // none
                    break;
            }

            RoomInstance ri = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];

             //attempt to find a wall or ground
            Vector2? newPos = GlobalShare.World.FindCollision(ri,Position + direction, invFacing, 0, true, true);

            // Assign current position as the new position found
            if (newPos != null)
            {
                // Places the vent one pixel along the flame direction from the collision point
                // that was found; if none is found, Position is kept.
                Position = new Vector2((newPos.Value.X + direction.X), newPos.Value.Y + direction.Y);

                // Right and Down vents move 15 pixels further along their axis. Up and Left vents
                // keep the point as computed.
                if (FacingDirection == Direction.Right)
                    Position = new Vector2(Position.X + 15, Position.Y);
                if (FacingDirection == Direction.Down)
                    Position = new Vector2(Position.X, Position.Y + 15);
            }

            if (TileLength <= 0)
                TileLength = 4;

            // The hitbox is 14 pixels thick, centred in a 16-pixel column with an offset of (16 -
            // 14) / 2 = 1. Its length starts at zero and is set in Update.
            int hitboxWidth = 14;
            int offset = (16 - hitboxWidth) / 2;
            hitbox = new Rectangle((int)Position.X + offset, (int)Position.Y, hitboxWidth, 0);
            // Horizontal vents swap the axes: the 14-pixel span becomes the height, offset 1 pixel
            // down, and the zero length becomes the width.
            if (FacingDirection == Direction.Left || FacingDirection == Direction.Right)
            {
                hitbox.X = (int)Position.X;
                hitbox.Y += offset;
                hitbox.Width = 0;
                hitbox.Height = hitboxWidth;
            }

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            ventFlame1.Update(elapsedTime);
            ventFlame2.Update(elapsedTime);
            ventFlameTop.Update(elapsedTime);
            ventFlameBottom.Update(elapsedTime);
            ventActive.Update(elapsedTime);

            //find the current length of the vent
            float range = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 2);

            // The full length is tile size times TileLength. Unless ConstantSize is set, it is
            // scaled by sin(2t), which repeats every pi seconds, so the flame is out for about
            // half of each 3.14-second cycle. With a 16-pixel tile and TileLength 4, sin = 0.5
            // gives 32 pixels.
            currentLength = GlobalShare.WorldTileSize * TileLength;
            if (!ConstantSize)
                currentLength *= range;

            // A zero or negative length means the flame is retracted. No hit test runs, and the
            // length is clamped to 0 so Draw shows the idle sprite.
            if (currentLength > 0)
            {
                if (FacingDirection == Direction.Up || FacingDirection == Direction.Down)
                {
                    // Up flames start currentLength above Position and reach down to it; Down
                    // flames start at Position. With Position.Y 100 and length 32 facing Up, the
                    // hitbox spans Y 68 to 102, since the height is 32 + 2.
                    hitbox.Height = (int)currentLength + 2;
                    hitbox.Y = (int)(Position.Y - (FacingDirection == Direction.Up ? currentLength : 0));
                }
                else
                {
                    // Same rule on the X axis: Left flames extend to the left of Position, Right
                    // flames extend from it.
                    hitbox.Width = (int)currentLength + 2;
                    hitbox.X = (int)(Position.X - (FacingDirection == Direction.Left ? currentLength : 0));
                }

                Rectangle intersectRec = Rectangle.Empty;
                // Only the local player is tested. The centre of the overlap is passed as the
                // point of impact.
                bool col = Utility.RectangleIntersect(hitbox, GlobalShare.LocalPlayer.HitBox, out intersectRec);
                if (col)
                {
                    GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, GameDamages.Props.FlameVent,
                    intersectRec.Center, true, false);
                }
            }
            else
                currentLength = 0;
        }

        public override void Draw(SpriteBatch sb)
        {
            if (currentLength > 0)
                ventActive.Draw(sb, Position + ventOffset, false, rotation, Color.White);
            else ventIdle.Draw(sb, Position + ventOffset, false, rotation, Color.White);
            if (currentLength > 0)
            {
                //Draw flames
                int flameSpacing = 4;
                // Flame segments are spaced 4 pixels apart and the count is rounded up, so a
                // 30-pixel flame draws ceil(7.5) = 8 segments.
                int flames = (int)Math.Ceiling(currentLength / flameSpacing);
                Vector2 startPos = Position;
                // The step points up by 4 pixels by default; the cases turn it into (0,4) for
                // Down, (-4,0) for Left and (4,0) for Right.
                Vector2 step = new Vector2(0, -flameSpacing);
                switch (FacingDirection)
                {
                    case Direction.Up:
                        startPos = new Vector2(Position.X + 7, Position.Y + 1);
                        break;

                    case Direction.Down:
                        startPos = new Vector2(Position.X + 9, Position.Y);
                        step.Y = -step.Y;
                        break;

                    case Direction.Left:
                        startPos = new Vector2(Position.X, Position.Y + 9);
                        step.X = step.Y;
                        step.Y = 0;
                        break;
                    case Direction.Right:
                        startPos = new Vector2(Position.X, Position.Y + 7);
                        step.X = -step.Y;
                        step.Y = 0;
                        break;
                }

                // The first segment uses the bottom sprite and the last uses the top sprite. The
                // segments between alternate flame1 on odd indices and flame2 on even ones. A
                // single segment draws only the bottom sprite, because i == 0 is checked first.
                for (int i = 0; i < flames; i++)
                {
                    if (i == 0)
                        ventFlameBottom.Draw(sb, startPos + new Vector2(step.X * i, step.Y * i), false, rotation, Color.White);
                    else if (i == flames - 1)
                        ventFlameTop.Draw(sb, startPos + new Vector2(step.X * i, step.Y * i), false, rotation, Color.White);
                    else if (i % 2 != 0)
                        ventFlame1.Draw(sb, startPos + new Vector2(step.X * i, step.Y * i), false, rotation, Color.White);
                    else
                        ventFlame2.Draw(sb, startPos + new Vector2(step.X * i, step.Y * i), false, rotation, Color.White);
                }
            }

            // In debug mode the hitbox is outlined in red only while the flame is out, and
            // Position is always marked.
            if (GlobalShare.Debug)
            {
                if (currentLength > 0)
                    Extensions.DrawRectangle(sb, hitbox, Color.Red, false);
                Extensions.DrawPosition(sb, Position, Color.Fuchsia);
            }
        }
        #endregion
    }
}
