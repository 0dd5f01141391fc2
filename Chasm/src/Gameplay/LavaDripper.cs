/*
 * Runs a ceiling trap that plays a drip animation at a fixed interval and, on one frame of that
 * animation, launches a lava projectile. Loaded fetches both animations and attaches the dripper
 * below the ceiling found above it. Update runs a countdown that restarts the drip and spawns the
 * projectile, and Draw shows whichever animation is playing. Save and Load add no fields of their
 * own.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class LavaDripper : GenericPropParentRef
    {
        private Animation2D dripperIdleAnimation;
        private Animation2D dripperDripAnimation;
        /// <summary>
        /// Seconds between drip restarts. nextDrip starts at 0, so the first drip begins on the
        /// first Update.
        /// </summary>
        private float DripWaitTime = 1f;
        private float nextDrip;

        public override bool IsCollidable { get { return false; } }
        public override bool IsOneWay { get { return false; } }
        public override bool EnemyActivated { get { return true; } }
        public override Rectangle GetBorder { get { return CollisionBox; } }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
        }

        public override void Loaded()
        {
            dripperDripAnimation = Database.GetAnimationPooled("prop_magma_lavadripper_drip", false);
            dripperIdleAnimation = Database.GetAnimationPooled("prop_magma_lavadripper_idle", false);
            dripperIdleAnimation.Play();

            // The collision search starts one pixel below Position and looks Up for the ceiling.
            Vector2 direction = new Vector2(0, -1);
            CollisionBox = new Rectangle(0, 0, 16, 4);
            direction = new Vector2(0, 1);

            RoomInstance ri = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];

            //attempt to find a wall or ground
            Vector2? newPos = GlobalShare.World.FindCollision(
                ri, Position + direction, Direction.Up,
                0, true, true);

            // Assign current position as the new position found
            if (newPos != null)
            {
                // Sets the dripper one pixel below the found point and then 15 more pixels down,
                // 16 in total.
                Position = new Vector2((newPos.Value.X + direction.X),
                    newPos.Value.Y + direction.Y + 15);
            }

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            // While a drip plays, only the drip animation advances; the idle animation is paused.
            if (dripperDripAnimation.IsPlaying)
            {
                dripperDripAnimation.Update(elapsedTime);
                // The IsNewFrame check spawns exactly one projectile per drip, when frame 4
                // begins, rather than on every Update that frame 4 lasts.
                if (dripperDripAnimation.IsNewFrame)
                    if (dripperDripAnimation.CurrentFrame == 4)
                    {
                        // The spout sits 7 pixels right of and 8 pixels below Position. The
                        // projectile is also given a point 64 pixels below the spout.
                        Vector2 newPos = new Vector2(Position.X + 7, Position.Y + 8);
                        Projectile proj = GlobalShare.World.ProjectileManager.GetProjectile(
                            ProjectileCategory.Trap, Database.GetAnimationPooled("prop_magma_lavadrip", false),
                            new Vector2(newPos.X, newPos.Y + 64), newPos, GameDamages.Props.LavaDripper, 0f, 25f);
                        // The drop is only killed by ground collisions and plays the dissolve
                        // animation when it dies.
                        proj.KillOnCollisionGroundOnly = true;
                        proj.DeathAnimationKey = "prop_magma_lavadrip_dissolve";
                    }
            }
            else
                dripperIdleAnimation.Update(elapsedTime);

            // The countdown runs even while a drip is playing, so Play is called every
            // DripWaitTime seconds regardless.
            nextDrip -= elapsedTime;
            if (nextDrip <= 0)
            {
                this.dripperDripAnimation.Play();
                nextDrip = DripWaitTime;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (dripperDripAnimation.IsPlaying)
                dripperDripAnimation.Draw(sb, Position);
            else
                dripperIdleAnimation.Draw(sb, Position);
        }
    }
}
