/*
 * Drives a gate that a script raises and that, once raised, starts a travel sequence when
 * activated. Open saves the opened flag at once and starts shake, looping sounds and dust. Update
 * then raises the gate one pixel per step until it is 48 pixels above its start, stops the effects
 * and activates a fixed prop. Loaded reads the saved flag, so a previously opened gate is drawn
 * raised and usable; it uses the emitters and target height from Initialize, which must run first.
 */
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Quest")]
    public class OutpostExitDoor : GenericDoor
    {
        private const string _openedKey = "outpost_gateopened";

        /// <summary>
        /// Blocks repeat activations until the next Loaded resets it.
        /// </summary>
        private bool used = false;
        private bool opened = false;
        /// <summary>
        /// Current drawn Y of the gate, starting at Position.Y and decreased toward targetY.
        /// </summary>
        private int doorY;
        private const int doorHeight = 48;
        private int targetY;
        private bool isOpening;
        private float elapsed;

        private SoundEmitter rumbleLoop;
        private SoundEmitter chainLoop;

        public override void Initialize()
        {
            base.Initialize();

            rumbleLoop = new SoundEmitter(SoundNames.RUMBLE_LOOP, 0.8f, 0.1f, true, false, 400f);
            chainLoop = new SoundEmitter(SoundNames.DRAWBRIDGE_RUMBLE, 0.5f, 0.1f, true, false, 400f);

            doorY = (int)Position.Y;
            targetY = doorY - doorHeight;
        }

        public override bool CanActivate { get { return opened; } }

        public override string AtlasKey
        {
            get { return "Prop/prop_outpost_maingate"; }
        }

        internal override void GenericDoor_OnActivate()
        {
            if (!used)
            {
                GlobalShare.LocalPlayer.ChangeState(MovementState.DoorEntering);
                GlobalShare.World.FadeOut2(0.3f, LoadMap);
                GlobalShare.MusicPlayer.FadeOut(0.75f);
                used = true;
            }
        }

        /// <summary>
        /// Callback run when the fade-out started on activation completes.
        /// </summary>
        private void LoadMap()
        {
            GlobalShare.Menus.ShowTravelingCinematic();
            GlobalShare.World.CurrentRoom.Deactivate();
        }

        [ScriptMethod]
        public void Open()
        {
            isOpening = true;
            GlobalShare.IgnoreInput = true;
            // The flag is saved before the rise finishes, so reloading mid-rise shows the gate
            // fully open.
            GlobalShare.WorldSaveState.SetVarible(_openedKey, true);

            GlobalShare.Camera.StartCameraShake(70f, 1, true);

            rumbleLoop.Play();
            chainLoop.Play();

            for (int i = 0; i < 5; i++)
            {
                // Five dust effects spaced 10 apart, from x 363 to 403.
                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(363 + (i * 10), 180f));
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
        }

        public override void Loaded()
        { 
            base.Loaded();
            used = false;

            rumbleLoop.Loaded(false);
            chainLoop.Loaded(false);

            opened = GlobalShare.WorldSaveState.GetBoolValue(_openedKey);

            if (opened)
            {
                doorY = targetY;
            }
        }

        public override void Deactivate()
        {
            rumbleLoop.Deactivate();
            chainLoop.Deactivate();

            base.Deactivate();
        }


        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
        }

        /// <summary>
        /// Overrides the base arrival handling with nothing, so arriving at this door runs no door
        /// behaviour here.
        /// </summary>
        public override void SpawnedTo()
        {
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (isOpening)
            {
                const float leanTime = 0.08f; // Seconds

                elapsed += elapsedTime;

                // The gate moves one pixel each time more than 0.08 s accumulates and the leftover
                // time is dropped, so the 48-pixel rise takes at least about 3.84 s.
                if (elapsed > leanTime)
                {
                    doorY--;
                    elapsed = 0f;

                    // Dust effect
                    if (doorY - 8 == targetY)
                    {
                        // Dirt falls when the gate is 8 pixels short of the top.
                        GlobalShare.World.ParticleManager.AddDirtEffect(new Vector2(370f, 124f));
                        GlobalShare.World.ParticleManager.AddDirtEffect(new Vector2(390f, 124f));
                    }
                    
                    if (doorY == targetY)
                    {
                        isOpening = false;
                        opened = true;
                        GlobalShare.Camera.StopCameraShake();

                        rumbleLoop.Stop();
                        chainLoop.Stop();

                        SoundHelper.PlayPositional(SoundNames.DRAWBRIDGE_OPEN, this.Position.Add(32f, 0f), 0.4f, 0.3f, 400f);

                        Rorre rorre = (Rorre)GlobalShare.World.CurrentRoom.GetPropById(104279);
                        rorre.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Draws at the moving doorY instead of Position.Y, which makes the gate slide up.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            sb.Draw(AtlasTexture.Texture, 
                    new Vector2(Position.X, doorY),
                    SourceRect, 
                    Color.White);
        }
    }
}
