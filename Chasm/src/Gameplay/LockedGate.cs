/*
 * A gate that stays shut until a small switch beside it is used with a required item; after that a
 * lock sprite drops, lands, fades out, and the gate slides open through the VerticalDoor tween.
 * Initialize builds and configures the switch, then sets the gate's own size, art, travel and
 * sound before base.Initialize runs. The switch's OnActivate calls Unlock, which only sets a flag.
 * Update then animates the falling lock and calls Open once the lock lands, and Draw renders the
 * lock over the gate. The switch belongs to this gate, which forwards Loaded, Update and Draw to
 * it.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Graphics;
using Chasm.Graphics;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class LockedGate : VerticalDoor
    {
        #region AllowEdit Properties

        /// <summary>
        /// Picks the side of the gate that holds the switch and the lock; any value other than Left
        /// is placed and drawn as the right side.
        /// </summary>
        [AllowEdit]
        public Direction DoorSide { get; set; }

        /// <summary>
        /// The one item name placed in the switch's RequiredItemsToActivate list.
        /// </summary>
        [AllowEdit(ParameterType.String)]
        public string RequiredItem { get; set; }

        #endregion
        #region Saving Members

        /// <summary>
        /// Writes DoorSide by its enum name, then RequiredItem, then the base door fields; Load
        /// must read them back in exactly this order.
        /// </summary>
        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(DoorSide.ToString());
            writer.Write(RequiredItem);
            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            // Enum.Parse throws if the stored name is not a member of Direction.
            DoorSide = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            RequiredItem = reader.ReadString();
            base.Load(reader);
        }

        #endregion

        /// <summary>
        /// Created in Initialize and kept only here, so this gate must forward Loaded, Update and
        /// Draw to it.
        /// </summary>
        private Switch keySwitch;
        private Vector2 lockPosition;
        private AtlasTexture lockTexture;
        /// <summary>
        /// 1 is fully opaque; Draw multiplies the lock colour by this value.
        /// </summary>
        private float lockAlpha;
        /// <summary>
        /// Landing height, 16 pixels below the lock's starting Y.
        /// </summary>
        private int lockTargetY;
        /// <summary>
        /// Pixels added per Update call, so the fall depends on frame count, not time. From a
        /// whole-pixel start, 11 calls reach 16.5, which passes the 16-pixel target.
        /// </summary>
        private float lockFallVelocity;
        private bool unlocked, lockGrounded;

        #region Initialization Methods

        public override void Initialize()
        {
            keySwitch = new Switch();
            keySwitch.AutoSetKey = true;
            // The switch gets the same IntialState key that VerticalDoor.Loaded reads to decide
            // whether the door starts open.
            keySwitch.SaveActiveKey = IntialState;
            keySwitch.CollisionBox = new Rectangle(0, 0, 16, 16);

            keySwitch.RequiredItemsToActivate = new List<string>();
            keySwitch.RequiredItemsToActivate.Add(RequiredItem);
            keySwitch.LockedMessage = "prop_lockeddoor";
            keySwitch.SoundLocked = SoundNames.DOOR_LOCKED;

            keySwitch.IsActivated = false;
            keySwitch.IsAlive = true;

            keySwitch.OnActivate += Unlock;
            // The switch sits 16 pixels to the left of the gate for Left and 16 to the right
            // otherwise, 32 pixels below the gate's top. For example, a gate at (100, 200) facing
            // Left puts it at (84, 232).
            keySwitch.Position = new Vector2(Position.X + (DoorSide == Direction.Left ? -16 : 16), Position.Y + 32);
            keySwitch.Initialize();

            // Fixed gate settings: a 16×64 collision box that rises 46 pixels (negative Y) over
            // one second.
            CollisionBox = new Rectangle(0, 0, 16, 64);
            AtlasKey = "Prop/prop_gate";
            DistanceY = -46;
            Duration = 1; // seconds
            SoundOpen = SoundNames.GATE_UP;

            lockAlpha = 1f;
            lockFallVelocity = 1.5f;

            lockTexture = Database.TextureAtlas["Prop/prop_gate_lock"];
            // The lock starts 34 pixels below the gate's top and is shifted 8 pixels right when
            // DoorSide is Left.
            lockPosition = new Vector2(Position.X + (DoorSide == Direction.Left ? 8 : 0), Position.Y + 34);
            lockTargetY = (int)lockPosition.Y + 16;

            base.Initialize();
        }

        public override void Loaded()
        {
            // base.Loaded can flip IsOpen from the world save state, so the IsOpen check below
            // must come after it.
            keySwitch.Loaded();
            base.Loaded();

            // if the current door is already open, don't worry about anything
            if (IsOpen)
            {
                // Turns off the switch and hides the lock for a gate that is already open.
                keySwitch.IsAlive = false;
                lockAlpha = 0;
            }

        }

        #endregion
        #region Update Methods

        public override void Update(float elapsedTime)
        {
            // Once unlocked, the lock falls until its whole-pixel Y reaches lockTargetY, then
            // fades by 1 alpha per second. lockGrounded makes the landing branch, and therefore
            // Open, run only once.
            keySwitch.Update(elapsedTime);

            //unlocking logic
            if (unlocked)
            {
                // fade out the lock, because it's grounded
                if (lockGrounded)
                {
                    lockAlpha -= (1f) * elapsedTime;
                }
                else if( (int)lockPosition.Y < lockTargetY) //keep falling, bro
                {
                    lockPosition.Y += lockFallVelocity;
                    if( (int)lockPosition.Y >= lockTargetY) //you're grounded, son
                    {
                        SoundHelper.PlayPositional(SoundNames.GATE_UNLOCK, lockPosition, 1f, -0.3f, 400f);
                        lockGrounded = true;
                        // Snaps away the overshoot, for example from 16.5 pixels back to exactly
                        // 16.
                        lockPosition.Y = lockTargetY;

                        // smoke the ground after hitting it
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Land, new Vector2(lockPosition.X + 4, lockPosition.Y + 14));

                        // we're unlocked, so let's let it go
                        Open();
                    }
                }
            }

            // base.Update runs the opening tween that Open started.
            base.Update(elapsedTime);

        }

        /// <summary>
        /// Called through keySwitch.OnActivate. It does not open the gate; Update calls Open only
        /// after the lock has landed.
        /// </summary>
        public void Unlock()
        {
            SoundHelper.Play(SoundNames.DOOR_UNLOCK, 0.7f, 0.2f);
            unlocked = true;
        }

        #endregion
        #region Draw Methods

        public override void Draw(SpriteBatch sb)
        {
            // The switch is only drawn in debug mode.
            if (GlobalShare.Debug)
                keySwitch.Draw(sb);

            // The lock is drawn after the gate so it appears on top.
            base.Draw(sb);

            // default lock color
            Color tempColor = Color.White;
            if (unlocked)
                tempColor = new Color(150, 150, 150);

            // animation offsets for lockfall. if you've hit the ground, let's
            // rotate the key 90 and make sure it's on the right spot
            float rotation = 0;
            Vector2 lockOffset = Vector2.Zero;

            // if you've hit the ground, rotation and lining up
            if (lockGrounded)
            {
                // if door faces left
                if (DoorSide == Direction.Left)
                {
                    // The origin is Vector2.Zero, so the sprite rotates around its top-left
                    // corner; these offsets move the quarter-turned lock back into place (+90°
                    // with (16,4) for Left, −90° with (−7,13) otherwise).
                    lockOffset.X += 16;
                    lockOffset.Y += 4;
                    rotation = MathHelper.PiOver2;
                }
                else // door faces right
                {
                    lockOffset.X -= 7;
                    lockOffset.Y += 13;
                    rotation = -MathHelper.PiOver2;
                }
            }


            // The lock is flipped horizontally for Left, and is greyed and faded by lockAlpha
            // after unlocking.
            sb.Draw(lockTexture.Wrap.Texture,
                    lockPosition + lockOffset, // position
                    lockTexture.SrcRect, // source
                    tempColor * lockAlpha, // color
                    rotation, // rotation
                    Vector2.Zero, // origin
                    1f, // scale
                    DoorSide == Direction.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None, // spriteeffect
                    1); // z-index
        }

        #endregion
    }
}
