/*
 * Offers a sword through a rack whose availability is tracked by two world save flags. Initialize
 * picks the starting state, with the looted flag taking precedence over the enabled one. A script
 * calls Enable to offer the sword and start its animation. Activating an enabled rack saves the
 * looted flag and gives the item; once the player leaves the chest-opening state, it raises
 * OnLooted. A looted rack is no longer drawn.
 */
using System;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Quest")]
    public class OutpostSwordRack : AnimatedProp
    {
        private const string _enabledKey = "outpost_offeredsword";
        private const string _lootedKey = "outpost_obtainedsword";

        private Item _itemDrop;
        private enum RackState
        {
            Disabled,
            Enabled,
            Looted,
        }
        private RackState _state;
        public override string AnimationKey { get { return "prop_outpost_armory_sword"; } }
        public override bool PlayOnStart { get { return false; } }
        public override bool CanActivate { get { return _state == RackState.Enabled; } }
        public override bool IsAlive { get { return true; } }
        public override bool IsCollidable { get { return false; } }
        public override bool IsUsable { get { return true; } }

        [ScriptTrigger]
        public event Action OnLooted;

        public override void Initialize()
        {
            base.Initialize();

            // Collision box relative to Position; Bounds below is the same box in world
            // coordinates.
            CollisionBox = new Rectangle(-1,
                                         0,
                                         9,
                                         12);

            Bounds = new Rectangle((int) (CollisionBox.X + Position.X),
                                   (int) (CollisionBox.Y + Position.Y),
                                   CollisionBox.Width,
                                   CollisionBox.Height);

            // Returns before fetching the item, so _itemDrop stays unset for a looted rack, whose
            // state also makes CanActivate false.
            if (GlobalShare.WorldSaveState.GetBoolVarible(_lootedKey))
            {
                _state = RackState.Looted;
                return;
            }
            
            _itemDrop = Database.GetItem("sword_short", true);
            
            if(GlobalShare.WorldSaveState.GetBoolVarible(_enabledKey))
            {
                _state = RackState.Enabled;
                return;
            }

            _state = RackState.Disabled;
        }

        [ScriptMethod]
        public void Enable()
        {
            _state = RackState.Enabled;
            // Stored as the integer 1 and read back through GetBoolVarible in Initialize.
            GlobalShare.WorldSaveState.SetVarible(_enabledKey, (int)1);
            Play();
        }

        public override void Activated()
        {
            _state = RackState.Looted;
            GlobalShare.IgnoreInput = true;
            GlobalShare.WorldSaveState.SetVarible(_lootedKey, (int)1);
            
            GlobalShare.LocalPlayer.AddItem(_itemDrop, true);
            
            waitForLooting = true;

            base.Activated();
        }

        bool waitForLooting = false;

        public override void Loaded()
        {
            base.Loaded();

            // PlayOnStart is false, so an enabled rack restarts its animation here after every
            // load.
            if(_state == RackState.Enabled)
            {
                Play();
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Fires OnLooted once, on the first update after activation where the player's
            // movement state is not OpenChest.
            if(waitForLooting && GlobalShare.LocalPlayer.Movement != MovementState.OpenChest)
            {
                waitForLooting = false;
                OnLooted.Invoke();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if(_state != RackState.Looted)
                base.Draw(spriteBatch);

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Color.Fuchsia, false);
            }
        }
    }
}
