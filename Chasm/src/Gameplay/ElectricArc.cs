/*
 * Places an electric arc trap that snaps against a nearby collision, measures the gap to the
 * opposite collision, and deals lightning damage to the local player while its strike animation
 * plays. Loaded does all the geometry once: it fixes Position, the 8-pixel-wide hitbox and the
 * draw rotation and offset. Update then either fires a strike every StrikeWait seconds or, when
 * AlwaysOn, keeps restarting both animations. Draw reads the hitbox size to place the far node and
 * to tile the bolt sprite across the gap.
 */
using System;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;

using Chasm.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class ElectricArc : GenericPropParentRef
    {
        public override bool IsCollidable { get { return false; } }
        public override bool IsOneWay { get { return false; } }
        public override bool EnemyActivated { get { return true; } }

        #region Properties
        [AllowEdit]
        public bool IsHorizontal { get; set; }
        [AllowEdit]
        public bool AlwaysOn { get; set; }
        #endregion

        #region Functions

        /// <summary>
        /// Both flags are written before the base data, and Load reads them back in this same
        /// order, so the two methods must change together.
        /// </summary>
        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(IsHorizontal);
            writer.Write(AlwaysOn);

            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            IsHorizontal = reader.ReadBoolean();
            AlwaysOn = reader.ReadBoolean();

            base.Load(reader);
        }

        /// <summary>
        /// These are seconds between strikes when AlwaysOn is off. nextStrike starts at 0, so the
        /// first Update after creation fires a strike at once.
        /// </summary>
        private float StrikeWait = 1.5f;
        private float nextStrike;
        private float rotation;
        /// <summary>
        /// rotation and drawOffset are set per orientation in Loaded and only used to position the
        /// tiled bolt in Draw.
        /// </summary>
        private Vector2 drawOffset;
        /// <summary>
        /// This is a world-space rectangle computed once in Loaded. Damage uses it, and Draw uses
        /// its height or width as the arc length.
        /// </summary>
        private Rectangle hitbox;

        #region Animations
        private Animation2D electricAnimation;
        private Animation2D nodeIdleAnimation;
        private Animation2D nodeActiveAnimation;
        #endregion

        public override Rectangle GetBorder { get { return CollisionBox; } }
        public override void Loaded()
        {
            nodeIdleAnimation = Database.GetAnimationPooled("prop_temple_arc_idle");
            nodeActiveAnimation = Database.GetAnimationPooled("prop_temple_arc_active");
            electricAnimation = Database.GetAnimationPooled("prop_temple_arc_strike");

            // These defaults describe the vertical arc: the first search runs Down, the second
            // runs Up, and the probe point sits one pixel above Position.
            var dir = Direction.Down;
            var end = Direction.Up;
            var dirVector = new Vector2(0, -1);

            if (IsHorizontal)
            {
                CollisionBox = new Rectangle(0, 0, 4, 16);
                dirVector = new Vector2(-1, 0);
                dir = Direction.Right;
                end = Direction.Left;
                rotation = -MathHelper.PiOver2;
                drawOffset = new Vector2(0, 7);
            }
            else
            {
                CollisionBox = new Rectangle(0, 0, 16, 4);
                rotation = 0;
                drawOffset = new Vector2(6, 0);
            }
            // FindCollision starts one pixel along dirVector. When it returns a point, Position
            // becomes that point plus dirVector, so the node rests one pixel short of the
            // collision it found.
            var PlacedRoom = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];
            var outstreched = GlobalShare.World.FindCollision(PlacedRoom, Position + dirVector, dir, 0);

            if (outstreched != null)
            {
                Position = new Vector2(outstreched.Value.X + dirVector.X, outstreched.Value.Y + dirVector.Y);
            }

            // A second search in the opposite direction finds the far end, and length is the axis
            // distance minus the 16-pixel node. For example, Position.Y 200 with a collision at Y
            // 100 gives length 84. With no collision, length stays 96.
            var collision = GlobalShare.World.FindCollision(PlacedRoom, Position + dirVector, end, 0);
            int length = 96;
            if (collision != null)
            {
                int val = IsHorizontal ? (int)Position.X - (int)collision.Value.X - 16 : (int)Position.Y - (int)collision.Value.Y - 16;
                length = val;
            }

            int width = 8;

            // The hitbox is 8 pixels thick, centred in the 16-pixel tile by (16-8)/2 = 4. It
            // reaches length+1 back toward the far end, so length 84 at Y 200 spans Y 116 to 200.
            // The horizontal variant is shifted up one pixel.
            hitbox = new Rectangle((int)Position.X + (16 - width) / 2, (int)Position.Y - length, width, length + 1);
            if (IsHorizontal)
                hitbox = new Rectangle((int)Position.X - length, (int)Position.Y + (16 - width) / 2 - 1, length + 1, width);

            // The base runs last, after Position and CollisionBox hold their final snapped values.
            base.Loaded();
        }


        public override void Update(float elapsedTime)
        {
            // In timed mode, each expiry plays the sound and starts both animations together, then
            // resets the countdown to StrikeWait.
            if (!AlwaysOn)
            {
                nextStrike -= elapsedTime;
                if (nextStrike <= 0)
                {
                    // start strike
                    SoundHelper.PlayPositional(SoundNames.ELECTRIC_ARC_TRAP, Position, 0.3f);
                    electricAnimation.Play();
                    nodeActiveAnimation.Play();
                    nextStrike = StrikeWait;
                }
            }

            // With AlwaysOn, a finished animation is restarted here but not advanced until the
            // next frame. The same happens below for the bolt, which is how both loop.
            if (nodeActiveAnimation.IsPlaying)
            {
                nodeActiveAnimation.Update(elapsedTime);
            }
            else if (AlwaysOn)
                nodeActiveAnimation.Play();

            // Damage is checked only while the strike animation plays, on every such frame. The
            // centre of the overlap rectangle is passed as the hit point.
            if (electricAnimation.IsPlaying)
            {
                electricAnimation.Update(elapsedTime);
                Rectangle col = Rectangle.Empty;
                var hit = Utility.RectangleIntersect(hitbox, GlobalShare.LocalPlayer.HitBox, out col);
                if (hit)
                {
                    GlobalShare.LocalPlayer.Hit(this, DamageType.Lightning, GameDamages.Props.ElectricArc, col.Center, true, false, false);
                }
            }
            else if (AlwaysOn)
                electricAnimation.Play();
        }

        public override void Draw(SpriteBatch sb)
        {
            // Active and idle sprites share the same placement. The near node is at
            // Position+(8,8); the far node is 6 pixels beyond the hitbox length and turned a
            // further half-turn from the near one.
            if (nodeActiveAnimation.IsPlaying)
            {
                nodeActiveAnimation.Draw(sb, Position + new Vector2(8, 8), false, IsHorizontal ? -MathHelper.PiOver2 : 0f, Color.White);

                if (!IsHorizontal)
                    nodeActiveAnimation.Draw(sb, new Vector2(Position.X + 8, Position.Y - hitbox.Height - 6), false, MathHelper.Pi, Color.White);
                else
                    nodeActiveAnimation.Draw(sb, new Vector2(Position.X - hitbox.Width - 6, Position.Y + 8), false, MathHelper.PiOver2, Color.White);
            }
            else
            {
                nodeIdleAnimation.Draw(sb, Position + new Vector2(8, 8), false, IsHorizontal ? -MathHelper.PiOver2 : 0f, Color.White);

                if (!IsHorizontal)
                    nodeIdleAnimation.Draw(sb, new Vector2(Position.X + 8, Position.Y - hitbox.Height - 6), false, MathHelper.Pi, Color.White);
                else
                    nodeIdleAnimation.Draw(sb, new Vector2(Position.X - hitbox.Width - 6, Position.Y + 8), false, MathHelper.PiOver2, Color.White);
            }

            if (electricAnimation.IsPlaying)
            {
                // The bolt is drawn as repeated frames along the arc. For example, a hitbox height
                // of 85 with a 32-pixel frame gives ceil(2.66) = 3 segments.
                int multiplier = (int)Math.Ceiling((double)(IsHorizontal ? hitbox.Width : hitbox.Height) / (double)electricAnimation.SourceRect.Height);
                float x = Position.X + drawOffset.X + 1;
                float y = Position.Y + drawOffset.Y + 1;
                for (int i = 0; i < multiplier; i++)
                {
                    Rectangle src = electricAnimation.SourceRect;
                    Vector2 ori = electricAnimation.Info.Origin;

                    if (!IsHorizontal)
                    {
                        // The last segment is cropped to what remains, keeping the bottom of the
                        // frame. With 85 and 32, size is 85 - 64 = 21, so src.Y moves down 11 and
                        // the origin moves to 21.
                        if (i == multiplier - 1)
                        {
                            int size = hitbox.Height - electricAnimation.SourceRect.Height * i;
                            src.Y += src.Height - size;
                            src.Height = size;
                            ori.Y = size;
                        }
                    }
                    else
                    {
                        // Horizontal arcs still measure with the frame's Height because the sprite
                        // is rotated by -PiOver2, which lays its height along X.
                        if (i == multiplier - 1)
                        {
                            int size = hitbox.Width - electricAnimation.SourceRect.Height * i;
                            src.Y += src.Height - size;
                            src.Height = size;
                            ori.Y = size;
                        }
                    }

                    electricAnimation.Draw(sb, new Vector2(x, y), src, ori,
                        rotation, Color.White, 1f, SpriteEffects.None);

                    // Each segment steps one frame height toward the far end, which is up or left.
                    if (IsHorizontal)
                        x -= electricAnimation.SourceRect.Height;
                    else
                        y -= electricAnimation.SourceRect.Height;
                }
            }

            // In debug mode, the hitbox is outlined only while it can deal damage.
            if (GlobalShare.Debug)
            {
                if (electricAnimation.IsPlaying)
                    sb.DrawRectangle(hitbox, Color.Red);

                sb.DrawPosition(Position, Color.Fuchsia);
            }
        }

        #endregion
    }
}
