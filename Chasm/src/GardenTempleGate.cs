/*
 * Drives a quest gate that opens while the local player has "accessory_ulakpendant" equipped and
 * closes again once it is removed. It does this by steering a separate VerticalDoor prop found in
 * the current room. Update runs a four-state machine: Closed and Open poll the player's equipment
 * each frame, while Opening and Closing wait for the door to report its new position. During each
 * transition global input is ignored, the camera shakes and a looping rumble plays, and all of
 * these end when the door finishes moving. Loaded must run before Update, because it fetches the
 * door and snaps both gate and door shut.
 */
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Quest")]
    public class GardenTempleGate : GenericDoor
    {
        /// <summary>
        /// Opening and Closing are transient states that last only until verticalDoor.IsOpen
        /// matches the target position.
        /// </summary>
        private enum GardensTempleGateState { Closed, Opening, Open, Closing }
        private GardensTempleGateState state = GardensTempleGateState.Closed;

        private VerticalDoor verticalDoor;

        private SoundEmitter rumbleLoop;
        #region Properties

        public override bool IsUsable { get { return true; } }

        public override bool IsAlive
        {
            get { return true; }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool CanActivate
        {
            get { return state == GardensTempleGateState.Open; }
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // Created here so that Loaded, Update and Deactivate always have an emitter to work
            // with; it stays silent until Open or Close calls Play.
            rumbleLoop = new SoundEmitter(SoundNames.RUMBLE_LOOP, 0.6f, 0.1f, true, true, 400);
            base.Initialize();
        }

        public override void Loaded()
        {
            base.Loaded();

            // The door is looked up by a fixed prop id in the current room and cast directly, so
            // any other prop type under that id raises InvalidCastException.
            verticalDoor = (VerticalDoor) GlobalShare.World.CurrentRoom.GetPropById(106394);

            // Snaps gate and door shut without animation; if the pendant is already equipped, the
            // first Update then runs a full animated Open.
            SetClosed();
            rumbleLoop.Loaded(false);
        }

        public override void Deactivate()
        {
            rumbleLoop.Deactivate();
            base.Deactivate();
        }

        public override void Update(float elapsedTime)
        {
            rumbleLoop.Update(elapsedTime, Position);

            switch (state)
            {
                case GardensTempleGateState.Closed :
                    if (GlobalShare.LocalPlayer.IsItemEquipped("accessory_ulakpendant"))
                        Open();
                    break;
                case GardensTempleGateState.Opening :
                    if (verticalDoor.IsOpen)
                    {
                        // Input, which Open blocked, is handed back only after the door has fully
                        // moved.
                        GlobalShare.IgnoreInput = false;
                        state = GardensTempleGateState.Open;
                        rumbleLoop.Stop();
                    }
                    break;
                case GardensTempleGateState.Open :
                    if (!GlobalShare.LocalPlayer.IsItemEquipped("accessory_ulakpendant"))
                        Close();
                    break;
                case GardensTempleGateState.Closing :
                    if (!verticalDoor.IsOpen)
                    {
                        GlobalShare.IgnoreInput = false;
                        state = GardensTempleGateState.Closed;
                        rumbleLoop.Stop();
                    }
                    break;
            }

            base.Update(elapsedTime);
        }

        public override void SpawnedTo()
        {
            base.SpawnedTo();
            // Spawning skips the animation and leaves the gate already open; Update still starts
            // Close on the next frame if the pendant is not equipped.
            SetOpen();
        }

        private void Open()
        {
            GlobalShare.IgnoreInput = true;
            GlobalShare.Camera.CameraShake(2f, 40, 1);

            state = GardensTempleGateState.Opening;
            verticalDoor.Open();

            rumbleLoop.Play();
        }

        private void Close()
        {
            GlobalShare.IgnoreInput = true;
            GlobalShare.Camera.CameraShake(2f, 40, 1);

            state = GardensTempleGateState.Closing;
            verticalDoor.Close();

            rumbleLoop.Play();
        }

        /// <summary>
        /// SetOpen and SetClosed snap gate and door together, with no shake, no sound and no input
        /// lock.
        /// </summary>
        private void SetOpen()
        {
            state = GardensTempleGateState.Open;
            verticalDoor.SetOpen();
        }

        private void SetClosed()
        {
            state = GardensTempleGateState.Closed;
            verticalDoor.SetClosed();
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
        }

        #endregion
    }
}
