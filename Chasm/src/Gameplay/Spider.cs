/*
 * Drives a small hopping enemy through a two-state loop. It waits in Idle for half a second, then
 * enters Jump, where EnterState picks a direction and a launch velocity and UpdateState steers the
 * arc each frame until it lands. The rise runs with IgnoreGravity set and its own deceleration on
 * the private velocity field, with probes for the ceiling and walls. Once upward motion ends, the
 * engine's gravity takes over, and landing sends it back to Idle, which restarts the cycle.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.CategoryAttribute("Catacombs")]
    public class Spider : Enemy
    {
        Animation2D animationIdle;
        Animation2D animationJump;

        /// <summary>
        /// Own copy of the motion: set at launch, adjusted in UpdateState, then copied into the
        /// base Velocity on every Jump frame.
        /// </summary>
        Vector2 velocity = Vector2.Zero;

        public Spider()
        {
            InitializeBody(14, 7);
            // Horizontal distance from SpawnPosition beyond which EnterState turns the next jump
            // back toward spawn.
            PatrolDistance = 96;
        }

        protected override void LoadAnimations()
        {
            animationIdle = Database.GetAnimationPooled("smallspider_idle");
            animationJump = Database.GetAnimationPooled("smallspider_jump");
        }

        public override void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            base.Initialize(info, parent);
            PlayAnimation(animationIdle);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // Rest for half a second in Idle before the next hop.
                    if (ElapsedStateTime > 0.5f)
                        return EnemyState.Jump;
                    break;
                case EnemyState.Jump:
                    // Landing only counts once the rise has handed control back to gravity, so
                    // still touching the ground on the launch frame does not end the jump at once.
                    if (!IgnoreGravity && IsOnGround)
                        return EnemyState.Idle;
                    if (IgnoreGravity)
                    {
                        //gravity when "flying"
                        if (velocity.Y < 0)
                        {
                            // Hand-rolled gravity: from the launch Y of -4.4, adding 0.2 per frame
                            // ends the rise after about 22 frames. The probe 4 px above Position
                            // zeroes Y on a ceiling hit, so the rise ends on the next frame.
                            velocity.Y += 0.2f;
                            //ceiling check
                            if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y - 4), false, false, false, TileType.Normal))
                                velocity.Y = 0f;
                            //wall collisions too
                            if (velocity.X < 0)
                            {
                                // Probes one pixel past the left edge of the bounding box. During
                                // the rise a wall hit reverses horizontal motion, so the spider
                                // bounces away.
                                if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X - BoundingBox.Width / 2 - 1, Position.Y), false, false, false, TileType.Normal))
                                    velocity.X = -velocity.X;
                            }
                            else if (velocity.X > 0)
                            {
                                if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X + BoundingBox.Width / 2 + 1, Position.Y), false, false, false, TileType.Normal))
                                    velocity.X = -velocity.X;
                            }
                        }
                        else
                        {
                            //rise is over, fall with normal gravity
                            velocity.Y = 0f;
                            // The rise is over: vertical motion goes to engine gravity and the
                            // idle pose is shown for the fall. State stays Jump until the spider
                            // is on the ground.
                            IgnoreGravity = false;
                            PlayAnimation(animationIdle);
                        }
                    }
                    else
                    {
                        //stop moving sideways when running into a wall
                        if (velocity.X < 0)
                        {
                            // On the way down a wall hit zeroes horizontal speed instead of
                            // bouncing.
                            if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X - BoundingBox.Width / 2 - 1, Position.Y), false, false, false, TileType.Normal))
                                velocity.X = 0f;
                        }
                        else if (velocity.X > 0)
                        {
                            if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X + BoundingBox.Width / 2 + 1, Position.Y), false, false, false, TileType.Normal))
                                velocity.X = 0f;
                        }
                    }
                    //update velocity and facing
                    Velocity = velocity;
                    // When a wall has stopped X at exactly zero, this picks Left.
                    Facing = velocity.X > 0 ? Direction.Right : Direction.Left;    //flip sprite if moving right
                    break;
            }
            // When no transition was returned above, the base class gives the result.
            return base.UpdateState(elapsed);
        }

        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(animationIdle);
                    IgnoreGravity = false;
                    break;
                case EnemyState.Jump:
                    // Positional jump sound with a small random pitch variation.
                    SoundHelper.PlayPositional(SoundNames.SPIDER_JUMP, Position, 0.2f, Utility.RandomBetween(0.2f, 0.3f), 400f);

                    PlayAnimation(animationJump);
                    // Enables the rise handled in UpdateState; entering Idle clears it again. The
                    // direction that follows goes toward the player most of the time when in
                    // range; otherwise it heads back toward spawn if beyond PatrolDistance, and
                    // otherwise it is a random pick.
                    IgnoreGravity = true;

                    //decide direction to jump
                    if (IsPlayerInRange && Utility.RandomBetween(0, 4) != 3)
                        Facing = (GlobalShare.LocalPlayer.Position.X < Position.X ? Direction.Left : Direction.Right);
                    else if (Math.Abs(SpawnPosition.X - Position.X) > PatrolDistance)
                    {
                        //return, otherwise ignore
                        if (Position.X < SpawnPosition.X)
                            Facing = Direction.Right;
                        else
                            Facing = Direction.Left;
                    }
                    else if (Utility.RandomBetween(0, 2) == 0)
                        Facing = Direction.Left;
                    else
                        Facing = Direction.Right;

                    //Get initial velocity
                    float x = Utility.RandomBetween(1.2f, 1.5f);

                    //short hop if player is close for attack
                    if (Vector2.Distance(GlobalShare.LocalPlayer.Position, Position) < 32f)
                        x = .6f;

                    // Horizontal speed is a random 1.2 to 1.5, or 0.6 when the player is within 32
                    // px, with a fixed upward -4.4. For example, facing Left with x = 1.3 gives
                    // (-1.3, -4.4).
                    velocity = new Vector2(Facing == Direction.Left ? -x : x, -4.4f);
                    break;
            }
        }
    }
}
