/*
 * Draws a concealed door as three layered textures and plays a one-time reveal the first time the
 * player arrives through it. SpawnedTo on an unrevealed door hides the player and starts a chain
 * in Update: a short wait, then a fade of the false front, then a two-second lowering of the
 * revealing layer with camera shake and dust. After a brief pause the player reappears exiting the
 * door. The revealed flag is kept in the world save state under a per-door key, and both
 * Initialize and Loaded restore the visuals from it.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    /// <summary>
    /// One-way door that slowly reveals itself. Used in shortcuts.
    /// </summary>
    [Category("Interactive")]
    public class HiddenDoor : GenericDoor
    {
        /// <summary>
        /// Only the final Revealed state counts, so a door partway through its sequence is still
        /// treated as hidden.
        /// </summary>
        public bool IsRevealed {  get { return state == HiddenDoorState.Revealed; } }

        /// <summary>
        /// Per-door save key built from Id in Initialize; Loaded and the RevealWait step both read
        /// it, so it must be set first.
        /// </summary>
        private string saveKey;

        private enum HiddenDoorState
        {
            Hidden,
            Waiting,
            FadeFalseFront,
            LowerDoor,
            RevealWait,
            Revealed,
        }

        /// <summary>
        /// Seconds counter shared by the timed states: Waiting counts it down, while LowerDoor and
        /// RevealWait count it up from zero.
        /// </summary>
        private float waitTime = 0f;
        private HiddenDoorState state = HiddenDoorState.Hidden;

        public override bool UsePlayerDoorAnimation
        {
            get { return IsRevealed; }
        }

        /// <summary>
        /// Activation stays off until revealed, so before then the door works only as an arrival
        /// point.
        /// </summary>
        public override bool CanActivate
        {
            get
            {
                return IsRevealed;
            }
        }

        private AtlasTexture textureBG;
        private AtlasTexture textureRevealing;
        private AtlasTexture textureFalseFront;

        /// <summary>
        /// Alpha multiplier for the false front: 1 is fully drawn, 0 is invisible.
        /// </summary>
        private float falseFrontOpacity = 1f;
        /// <summary>
        /// Vertical pixel offset of the revealing layer: 0 while hidden and 40 once fully lowered.
        /// </summary>
        private int revealDoorOffset = 0;

        public override void Initialize()
        {
            saveKey = String.Format("HiddenDoor_{0}", Id);

            // check if it's been revealed on the level loading
            if (GlobalShare.WorldSaveState.GetBoolValue(saveKey))
            {
                SetRevealed();
            }
            else
            {
                SetHidden();
            }

            base.Initialize();
        }

        private void SetHidden()
        {
            state = HiddenDoorState.Hidden;
            falseFrontOpacity = 1f;
            revealDoorOffset = 0;
        }

        /// <summary>
        /// Sets the final visuals directly without animating, as used when a saved reveal is
        /// restored.
        /// </summary>
        private void SetRevealed()
        {
            state = HiddenDoorState.Revealed;
            falseFrontOpacity = 0f;
            revealDoorOffset = 40;
        }

        /// <summary>
        /// Picks the texture set by the current room's area name, falling back to the keep set; if
        /// World or CurrentRoom is null, the texture fields are left unchanged.
        /// </summary>
        public override void Loaded()
        {
            if (GlobalShare.World != null)
            {
                if (GlobalShare.World.CurrentRoom != null)
                {
                    var currentArea = GlobalShare.World.CurrentRoom.Area;
                    if (currentArea == "Mines")
                    {
                        textureBG = Database.GetAtlasTexture("Background/background_mines_secretdoor_bg");
                        textureRevealing = Database.GetAtlasTexture("Background/background_mines_secretdoor_revealingdoor");
                        textureFalseFront = Database.GetAtlasTexture("Background/background_mines_secretdoor_falsefront");
                    }
                    else if (currentArea == "Catacombs")
                    {
                        textureBG = Database.GetAtlasTexture("Background/background_catacombs_secretdoor_bg");
                        textureRevealing = Database.GetAtlasTexture("Background/background_catacombs_secretdoor_revealingdoor");
                        textureFalseFront = Database.GetAtlasTexture("Background/background_catacombs_secretdoor_falsefront");
                    }
                    else // default to keep for room preview purposes
                    {
                        textureBG = Database.GetAtlasTexture("Background/background_keep_secretdoor_bg");
                        textureRevealing = Database.GetAtlasTexture("Background/background_keep_secretdoor_revealingdoor");
                        textureFalseFront = Database.GetAtlasTexture("Background/background_keep_secretdoor_falsefront");
                    }
                }
            }

            // Re-reads the saved flag, restoring hidden or revealed visuals each time the door is
            // loaded.
            if (GlobalShare.WorldSaveState.GetBoolValue(saveKey))
            {
                SetRevealed();
            }
            else
            {
                SetHidden();
            }

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            switch (state)
            {
                case HiddenDoorState.Hidden:
                    // A hidden door does nothing until SpawnedTo moves it to Waiting.
                    return;


                case HiddenDoorState.Waiting:
                    // wait for a moment before starting the reveal
                    waitTime -= elapsedTime;
                    if (waitTime <= 0)
                    {
                        state = HiddenDoorState.FadeFalseFront;
                        // Reset because the countdown can go negative, and LowerDoor counts up
                        // from zero.
                        waitTime = 0f;
                    }
                    break;

                case HiddenDoorState.FadeFalseFront:
                    // Fades at 0.7 per second, so the false front takes about 1.43 seconds to
                    // vanish from full opacity.
                    falseFrontOpacity -= elapsedTime * 0.7f;
                    if (falseFrontOpacity <= 0)
                    {
                        falseFrontOpacity = 0f;
                        state = HiddenDoorState.LowerDoor;

                        // play shake slowly and sound effect, lower reveal door to the floor
                        GlobalShare.Camera.StartCameraShake(50f, 1, true); // slowly
                        SoundHelper.Play(SoundNames.SHORTCUT_DOOR_OPEN, 0.7f, 0.1f);
                    }
                    break;

                case HiddenDoorState.LowerDoor:

                    waitTime += elapsedTime;
                    // 40px in 2 secs

                    // Create lerp
                    var progress = waitTime / 2f;
                    var previousOffset = revealDoorOffset;
                    // The offset grows linearly to 40 over two seconds and is truncated to whole
                    // pixels; for example, 1.3 s gives progress 0.65 and an offset of 26.
                    revealDoorOffset = (int)(40f * progress);

                    // dust effect
                    if (previousOffset != revealDoorOffset)
                    {
                        // A dust puff is added only on frames where the whole-pixel offset
                        // changes, at a random horizontal spot near the door and 40 below its
                        // position.
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(Position.X + Utility.RandomBetween(-4, 17), Position.Y + 40));
                    }

                    if (waitTime >= 2f)
                    {
                        waitTime = 0f;
                        // Clamped because the last frame can overshoot two seconds; for example,
                        // 2.05 s would otherwise give 41.
                        revealDoorOffset = 40;

                        // stop the shake and wait for a bit
                        state = HiddenDoorState.RevealWait;
                        GlobalShare.Camera.StopCameraShake();
                    }
                    break;

                case HiddenDoorState.RevealWait:
                    waitTime += elapsedTime;
                    if (waitTime > 0.4f)
                    {
                        // Show player
                        state = HiddenDoorState.Revealed;
                        // The reveal is saved only at this point, so leaving mid-sequence means
                        // Initialize and Loaded restore the door as hidden.
                        GlobalShare.WorldSaveState.SetBoolean(saveKey, true);
                        GlobalShare.LocalPlayer.IsVisible = true;
                        GlobalShare.LocalPlayer.ChangeState(MovementState.DoorExiting);
                    }

                    break;
            }
        }

        /// <summary>
        /// Always puts the player on the ground; the reveal starts only for an unrevealed door,
        /// hiding the player and blocking user input while it plays.
        /// </summary>
        public override void SpawnedTo()
        {
            GlobalShare.World.SetPlayerOnGround();

            if (!IsRevealed)
            {
                waitTime = 0.3f;
                state = HiddenDoorState.Waiting;
                GlobalShare.LocalPlayer.IsVisible = false;
                GlobalShare.LocalPlayer.IgnoreUserInput(true);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // All offsets by 7px to account for the sprites overflowing by a lot.
            var drawPos = Position.Add(-7, 0);
            // layer1 bg
            if (textureBG.Wrap != null)
                sb.Draw(textureBG.Wrap.Texture, drawPos, textureBG.SrcRect, Color.White);

            // The revealing layer sits over the background, shifted down by revealDoorOffset plus
            // one pixel; the false front drawn last covers it with its alpha scaled by
            // falseFrontOpacity.
            if (textureRevealing.Wrap != null)
                // reveal back
                sb.Draw(textureRevealing.Wrap.Texture, drawPos.Add(1, revealDoorOffset + 1), textureRevealing.SrcRect, Color.White);

            if (textureFalseFront.Wrap != null)
                // false front
                sb.Draw(textureFalseFront.Wrap.Texture, drawPos, textureFalseFront.SrcRect, Color.White * falseFrontOpacity);
        }
    }
}
