/*
 * Runs a vent trap that cycles through idle, warning and eruption phases and throws damaging lava
 * particles while erupting. Loaded uses FacingDirection to size the collision box, rotate and
 * offset the sprite, snap the vent against the surface behind it and start the idle phase. Update
 * advances the current animation and a shared timer. The timer moves Waiting to Tell after
 * waitMax, Tell to Spew after tellMax and back to Waiting after spewMax, so one cycle lasts about
 * 3.5 s. During Spew a particle projectile is launched about every 0.06 s toward the facing
 * direction.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;


namespace Chasm.Gameplay
{
    [Category("Traps")]
    public class LavaGeyser : GenericPropParentRef
    {
        private const float waitMax = 1.0f; // how long the lava is non-threatening
        private const float tellMax = 1.5f; // how long until the lava is active
        private const float spewMax = 1.0f; // how long until the trap resets itself

        private enum LavaGeyserState
        {
            Waiting,
            Tell,
            Spew
        }

        /// <summary>
        /// state and elapsed drive the cycle together. elapsed is reset on every state change, so
        /// each max constant is measured from the start of its own phase.
        /// </summary>
        private LavaGeyserState state;

        private float rotation;
        private Vector2 ventOffset;

        private float elapsed; // time until next change of state
        private float opacity;
        /// <summary>
        /// nextParticle grows only during Spew and ResetTrap does not clear it, so leftover time
        /// carries into the next eruption.
        /// </summary>
        private float nextParticle;

        private Animation2D currentAnimation;

        private Animation2D ventIdle;
        private Animation2D ventTell;
        private Animation2D ventActive;

        /// <summary>
        /// Each particle picks one of these three animation keys at random.
        /// </summary>
        private string[] geyserParticles = new string[] { "prop_magma_lavageyser_particle0",
                                                          "prop_magma_lavageyser_particle1",
                                                          "prop_magma_lavageyser_particle2" };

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

        public override string AtlasKey
        {
            get { return "Prop/prop_magma_lavageyser"; }
        }

        [AllowEdit(Direction.Up)]
        public Direction FacingDirection
        {
            get;
            set;
        }

        public override void Save(BinaryWriter writer)
        {
            // Direction is stored by member name and parsed back with Enum.Parse, which throws on
            // an unknown name, so renaming a Direction member breaks older saved data.
            writer.Write(FacingDirection.ToString());
            base.Save(writer);
        }


        public override void Load(BinaryReader reader)
        {
            FacingDirection = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            base.Load(reader);
        }

        private void PlayAnimation(Animation2D anim)
        {
            currentAnimation = anim;
            currentAnimation.Play();
        }

        public override void Loaded()
        {
            ventIdle = Database.GetAnimationPooled("prop_magma_lavageyser_idle");
            ventTell = Database.GetAnimationPooled("prop_magma_lavageyser_tell");
            ventActive = Database.GetAnimationPooled("prop_magma_lavageyser_active");

            // These defaults describe an upward vent: the supporting surface is searched for
            // downward and particles head up.
            Direction oppoDirection = Direction.Down;
            Vector2 dirVec = new Vector2(0, -1);

            ventOffset = new Vector2(8, 9);
            // Up and Down vents get a 16x4 box and Left and Right vents a 4x16 box, with rotation
            // turning the sprite to match. ventOffset starts at (8, 9): Down makes it (8, -8),
            // Left (9, 9) and Right (-8, 8), and Up keeps it.
            switch (FacingDirection)
            {
                case Direction.Down:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    dirVec = new Vector2(0, 1);
                    oppoDirection = Direction.Up;
                    rotation = (float)Math.PI;
                    ventOffset.Y = -ventOffset.Y+1;
                    break;
                case Direction.Left:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    dirVec = new Vector2(-1, 0);
                    oppoDirection = Direction.Right;
                    rotation = -(float)Math.PI / 2;
                    ventOffset.X += 1;
                    break;
                case Direction.Right:
                    CollisionBox = new Rectangle(0, 0, 4, 16);
                    dirVec = new Vector2(1, 0);
                    oppoDirection = Direction.Left;
                    rotation = (float)Math.PI / 2;
                    ventOffset.X = -ventOffset.X;
                    ventOffset.Y -= 1;
                    break;
                default:
                    CollisionBox = new Rectangle(0, 0, 16, 4);
                    rotation = 0;
                    break;

            }

            // Searches from one pixel outside the vent, opposite to its facing, toward the wall it
            // is mounted on. The vent is then placed one pixel off that surface on its open side,
            // and Up and Down vents shift a further 15 px along X and Y respectively. If nothing
            // is found, the placement position stays.
            RoomInstance room = GlobalShare.World.OverWorldManager.RoomInstances[ParentInstanceId];
            Vector2? newPos = GlobalShare.World.FindCollision(room, Position + dirVec, oppoDirection);
            if (newPos.HasValue)
            {
                Position = new Vector2(newPos.Value.X + dirVec.X, newPos.Value.Y + dirVec.Y);

                if (FacingDirection == Direction.Up)
                {
                    Position = new Vector2(Position.X + 15, Position.Y);
                }

                if (FacingDirection == Direction.Down)
                {
                    Position = new Vector2(Position.X, Position.Y + 15);
                }
            }

            // Starting the idle phase here also sets currentAnimation, which Draw uses without a
            // null check, so Loaded must run before Draw.
            ResetTrap();

            base.Loaded();
        }


        private void ResetTrap()
        {
            elapsed = 0;
            state = LavaGeyserState.Waiting;
            opacity = 0.0f;
            PlayAnimation(ventIdle);
        }

        public override void Update(float elapsedTime)
        {
            // Update animations
            if (currentAnimation != null)
            {
                currentAnimation.Update(elapsedTime);
            }

            // Deal with timing and logic

            elapsed += elapsedTime;

            switch (state)
            {
                case LavaGeyserState.Waiting:
                    if (elapsed >= waitMax)
                    {
                        elapsed = 0;
                        state = LavaGeyserState.Tell;
                        PlayAnimation(ventTell);

                    }
                    break;

                case LavaGeyserState.Tell:
                    if (elapsed > tellMax)
                    {
                        PlayAnimation(ventActive);
                        state = LavaGeyserState.Spew;
                        elapsed = 0;
                    }

                    break;

                case LavaGeyserState.Spew:
                    // Falls linearly from 1 at the start of Spew to 0 at spewMax; for example, it
                    // is 0.25 after 0.75 s.
                    opacity = 1.0f - (elapsed / spewMax);

                    // Particle system
                    nextParticle += elapsedTime;
                    // At 60 frames per second, three frames add up to 0.05 and four pass 0.06, so
                    // a particle spawns about every fourth frame, roughly 15 per second.
                    if (nextParticle > 0.06f)
                    {
                        nextParticle = 0;
                        Vector2 spawnPos = Position;
                        // The default launch vector points up with slight sideways spread. Each
                        // case below replaces it to match the facing and centres the spawn point
                        // about 8 px across the vent.
                        Vector2 randVec = new Vector2(Utility.RandomBetween(-4, 5), Utility.RandomBetween(-40, -15));
                        switch (FacingDirection)
                        {
                            case Direction.Up:
                                spawnPos.X += (8 + Utility.RandomBetween(-1, 2));
                                break;
                            case Direction.Down:
                                spawnPos.X += (8+Utility.RandomBetween(-1,2));
                                randVec = new Vector2(Utility.RandomBetween(-4,5),Utility.RandomBetween(0,30));
                                break;
                            case Direction.Left:
                                spawnPos.Y += (8+Utility.RandomBetween(-1,2));
                                randVec = new Vector2(Utility.RandomBetween(-10,-5),Utility.RandomBetween(-10,5));
                                break;
                            case Direction.Right:
                                spawnPos.Y += (8+Utility.RandomBetween(-1,2));
                                randVec = new Vector2(Utility.RandomBetween(5,10),Utility.RandomBetween(-5,10));
                                break;
                        }

                        // Particles come from the shared projectile manager. They fall with
                        // gravity 15, collide with the level, fade over 1.5 s and use no death
                        // animation.
                        Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                        int i = Utility.RandomBetween(0, 3);
                        p.Initialize(ProjectileCategory.Trap, Database.GetAnimationPooled(geyserParticles[i]), spawnPos, randVec);
                        p.Damage = GameDamages.Props.LavaGeyser;
                        p.Gravity = 15f;
                        p.IgnoreCollisions = false;
                        p.FadeTime = 1.5f;
                        p.DeathAnimationKey = string.Empty;
                    }

                    // The reset comes after the particle step, so the last Spew frame can still
                    // spawn a particle.
                    if (elapsed > spewMax)
                    {
                        ResetTrap();
                    }
                    break;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // When GlobalShare.Debug is on, the raw Position is marked; it differs from the drawn
            // sprite by ventOffset.
            currentAnimation.Draw(sb, Position + ventOffset, false, rotation);
            if (GlobalShare.Debug)
            {
                sb.DrawPosition(Position, Color.Fuchsia);
            }
        }
    }
}
