/*
 * Runs a spark trap that snaps to the surface behind it and repeatedly sends a spark along that
 * surface, damaging the local player on contact. Loaded sets the collision box, rotation and
 * snapped Position from FacingDirection, then calls StartCharge. StartCharge places the spark and
 * picks its travel direction. Update drives a three-state cycle: Charging lasts ChargeTime, Firing
 * moves 4 pixels per frame until it passes TileDistance tiles, and Dissolving waits WaitTime
 * before charging again. Draw shows the ring animation that matches the current state.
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
    public class SparkTube : GenericPropParentRef
    {
        /// <summary>
        /// The states run in the order Charging, Firing, Dissolving, then back to Charging through
        /// StartCharge.
        /// </summary>
        enum SparkState
        {
            Charging = 0,
            Firing = 1,
            Dissolving,
        }
        /// <summary>
        /// This is the charge duration in seconds; Draw also divides by it to get the charge
        /// fraction.
        /// </summary>
        const float ChargeTime = 0.3f;

        public override bool IsCollidable { get { return false; } }
        public override bool IsOneWay { get { return false; } }
        public override bool EnemyActivated { get { return false; } }

        #region Properties
        [AllowEdit(Direction.Up)]
        public Direction FacingDirection { get; set; }

        [AllowEdit(1)]
        public float WaitTime { get; set; }

        [AllowEdit(6)]
        public int TileDistance { get; set; }

        [AllowEdit]
        public bool ReverseFire { get; set; }
        #endregion

        #region Functions

        public override void Save(System.IO.BinaryWriter writer)
        {
            // The direction is stored by name and read back with Enum.Parse, which throws for an
            // unknown name. Field order must match Load.
            writer.Write(FacingDirection.ToString());
            writer.Write(WaitTime);
            writer.Write(TileDistance);
            writer.Write(ReverseFire);

            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            FacingDirection = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            WaitTime = reader.ReadSingle();
            TileDistance = reader.ReadInt32();
            ReverseFire = reader.ReadBoolean();

            base.Load(reader);
        }

        private float elapsed;
        private Vector2 sparkPos;
        private Vector2 startPos;
        private Vector2 sparkVelocity;

        private SparkState State;

        #region Animations
        private Animation2D ringAnimation;
        private Animation2D ringDissolveAnimation;
        #endregion

        public override Rectangle GetBorder { get { return CollisionBox; } }
        public override string AtlasKey { get { return "Prop/prop_temple_sparktube_spark"; } }
        public override void Loaded()
        {
            ringAnimation = Database.GetAnimationPooled("prop_temple_spark");
            ringAnimation.Play();
            ringDissolveAnimation = Database.GetAnimationPooled("prop_temple_spark_off");

            // These defaults describe facing Up: the probe is one pixel above Position and the
            // search runs Down. Rotation is not assigned in this case.
            var dir = Direction.Down;
            var dirVector = new Vector2(0, -1);

            // Each facing sets a 16x4 or 4x16 box, a search direction opposite the facing, and the
            // sprite rotation.
            switch (FacingDirection)
            {
                case Direction.Down:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    dirVector = new Vector2(0, 1);
                    dir = Direction.Up;
                    Rotation = MathHelper.Pi;
                    break;

                case Direction.Left:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    dirVector = new Vector2(-1, 0);
                    dir = Direction.Right;
                    Rotation = MathHelper.PiOver2;
                    break;
                case Direction.Right:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    dirVector = new Vector2(1, 0);
                    dir = Direction.Left;
                    Rotation = -MathHelper.PiOver2;
                    break;
                default:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    break;
            }
            // Position moves to the found collision plus dirVector. For Right and Down, a further
            // 15 pixels places the tube's tile on the near side of that point.
            var PlacedRoom = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];
            var outstreched = GlobalShare.World.FindCollision(PlacedRoom, Position + dirVector, dir, 0);

            if (outstreched != null)
            {
                Position = new Vector2(outstreched.Value.X + dirVector.X, outstreched.Value.Y + dirVector.Y);
                if (FacingDirection == Direction.Right)
                    Position = new Vector2(Position.X + 15, Position.Y);

                if (FacingDirection == Direction.Down)
                    Position = new Vector2(Position.X, Position.Y + 15);
            }

            base.Loaded();

            // StartCharge runs after the snap, so the spark is placed from the final Position.
            StartCharge();
        }

        private void StartCharge()
        {
            elapsed = 0;
            State = SparkState.Charging;

            // x holds the offset across the surface and y the offset along it; they are applied
            // swapped below. For Up, the spark starts at (Position.X+6, Position.Y+8) and moves +4
            // in X, or starts at X+10 and moves -4 when ReverseFire is set.
            int xDiff = 8;
            int yDiff = 6;
            int x = 0, y = 0;
            float speed = 4f;

            if (FacingDirection == Direction.Up)
            {
                x = xDiff;
                y = ReverseFire ? 16 - yDiff : yDiff;

                sparkVelocity = new Vector2(ReverseFire ? -speed : speed, 0);
            }
            else if (FacingDirection == Direction.Down)
            {
                x = -xDiff + 2;
                y = ReverseFire ? 16 - yDiff : yDiff;

                sparkVelocity = new Vector2(ReverseFire ? -speed : speed, 0);
            }
            else if (FacingDirection == Direction.Right)
            {
                // For Right, the spark starts at (Position.X-7, Position.Y+6) and moves +4 in Y,
                // or starts at Y+10 and moves -4 with ReverseFire.
                x = ReverseFire ? 16 - yDiff : yDiff;
                y = -xDiff + 1;

                sparkVelocity = new Vector2(0, ReverseFire ? -speed : speed);
            }
            else if (FacingDirection == Direction.Left)
            {
                x = ReverseFire ? 16 - yDiff : yDiff;
                y = xDiff - 1;

                sparkVelocity = new Vector2(0, ReverseFire ? -speed : speed);
            }

            // y offsets X and x offsets Y. startPos stays fixed as the reference for the travel
            // limit.
            sparkPos = new Vector2(Position.X + y, Position.Y + x);
            startPos = sparkPos;
        }

        /// <summary>
        /// The hit box is centred near sparkPos: 10x19 for Up and Down, 19x10 for the sideways
        /// facings.
        /// </summary>
        private Rectangle sparkBounds
        {
            get
            {
                if (FacingDirection == Direction.Up || FacingDirection == Direction.Down)
                    return new Rectangle((int)sparkPos.X - 5, (int)sparkPos.Y - 9, 10, 19);
                return new Rectangle((int)sparkPos.X - 9, (int)sparkPos.Y - 5, 19, 10);
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            ringAnimation.Update(elapsedTime);

            // The ring animation advances in every state, even though it is drawn only while
            // charging or firing.
            switch (State)
            {
                case SparkState.Charging:
                    {
                        elapsed += elapsedTime;
                        if (elapsed >= ChargeTime)
                        {
                            elapsed = 0;
                            State = SparkState.Firing;
                        }
                        break;
                    }
                case SparkState.Firing:
                    {
                        // The travel limit is TileDistance*16 - 10, so the default of 6 gives 86
                        // pixels.
                        int distance = TileDistance * 16 - 10;
                        var point = sparkPos + sparkVelocity;
                        bool died = false;

                        // The next point is tested before the move. At 4 pixels per frame with an
                        // 86-pixel limit, the spark makes 21 moves to offset 84, then dissolves
                        // when 88 would pass the limit.
                        if (FacingDirection == Direction.Up || FacingDirection == Direction.Down)
                        {
                            if (ReverseFire)
                                died = point.X <= startPos.X - distance;
                            else died = point.X >= startPos.X + distance;
                        }
                        else
                        {
                            if (ReverseFire)
                                died = point.Y <= startPos.Y - distance;
                            else died = point.Y >= startPos.Y + distance;
                        }

                        if (died)
                        {
                            State = SparkState.Dissolving;
                            ringDissolveAnimation.Play();
                            elapsed = 0;
                        }
                        else
                        {
                            sparkPos = point;

                            Rectangle col;
                            // The player is hit on every firing frame the overlap persists, at the
                            // overlap's centre.
                            if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, sparkBounds, out col))
                            {
                                GlobalShare.LocalPlayer.Hit(this, DamageType.Lightning, GameDamages.Props.SparkTube, col.Center, true, false, false);
                            }
                        }
                        break;
                    }
                case SparkState.Dissolving:
                    {
                        // WaitTime counts from the start of dissolving, so it includes the
                        // dissolve animation's length.
                        elapsed += elapsedTime;

                        if (ringDissolveAnimation.IsPlaying)
                            ringDissolveAnimation.Update(elapsedTime);
                        if (elapsed >= WaitTime)
                            StartCharge();

                        break;
                    }
            }

        }

        public override void Draw(SpriteBatch sb)
        {
            switch (State)
            {
                case SparkState.Charging:
                    // The charge fraction runs from 0 toward 1 and is passed as the last draw
                    // argument; elapsed 0.15 gives 0.5.
                    float incrememnt = elapsed / ChargeTime;
                    ringAnimation.Draw(sb, sparkPos, false, Rotation, Color.White, incrememnt);
                    break;
                case SparkState.Firing:
                    ringAnimation.Draw(sb, sparkPos, false, Rotation, Color.White);
                    break;
                // Once the dissolve animation ends, nothing is drawn until the next charge begins.
                case SparkState.Dissolving:
                    if (ringDissolveAnimation.IsPlaying)
                        ringDissolveAnimation.Draw(sb, sparkPos, false, Rotation, Color.White);
                    break;
            }

            if (GlobalShare.Debug)
            {
                // In debug mode, the spark's hit box is outlined in every state, including while
                // charging and dissolving.
                sb.DrawRectangle(sparkBounds, Color.Fuchsia);
            }
        }

        #endregion
    }
}
