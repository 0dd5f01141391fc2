using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    /// <summary>
    /// Switch that can require owned items and set world flags before it activates. It can also
    /// mirror a save flag so that it tracks changes made elsewhere.
    /// </summary>
    [Category("Interactive")]
    public class Switch : GenericProp
    {
        private Animation2D animation;

        #region Properties

        public override string AtlasKey { get; set; }

        [JsonIgnore]
        public override bool CanActivate
        {
            // A save key alone makes the switch activatable, whatever the base allows.
            get { return !String.IsNullOrEmpty(SaveActiveKey) || base.CanActivate; }
        }
        public override bool EnemyActivated
        {
            get { return false; }
        }
        public override bool FlipTexture
        {
            get { return false; }
        }
        public override bool FlipTextureVertically
        {
            get { return false; }
        }
        /// <summary>
        /// While an animation is loaded, the border is its frame rectangle moved by the origin;
        /// otherwise the collision box is used.
        /// </summary>
        public override Rectangle GetBorder
        {
            get
            {
                if (animation != null)
                {
                    var origin = animation.Info.Origin;

                    return new Rectangle(-(int)origin.X, -(int)origin.Y, animation.Info.FrameSize.X, animation.Info.FrameSize.Y);
                }

                return CollisionBox;
            }
        }
        public override bool IsCollidable
        {
            get
            {
                return false;
            }
            set
            {
                base.IsCollidable = value;
            }
        }
        public override bool IsOneWay
        {
            get { return false; }
        }
        public override bool IsScripted
        {
            get
            {
                return true;
            }
            set
            {
                base.IsScripted = value;
            }
        }

        [AllowEdit]
        public string ActiveAnimationKey { get; set; }
        [AllowEdit]
        public virtual bool AutoSetKey { get; set; }
        [AllowEdit]
        public bool DisableActiveTint { get; set; }
        [AllowEdit]
        public string InactiveAnimationKey { get; set; }
        [AllowEdit(true)]
        public bool IsActivated { get; set; }
        [AllowEdit]
        public string LockedMessage { get; set; }
        [AllowEdit]
        public List<string> RequiredItemsToActivate { get; set; }
        [AllowEdit(ParameterType.Bool)]
        public List<string> RequiredWorldStates { get; set; }
        [AllowEdit(ParameterType.Bool)]
        public string SaveActiveKey { get; set; }
        [AllowEdit(ParameterType.Sound)]
        public string SoundActivate { get; set; }
        [AllowEdit(ParameterType.Sound)]
        public string SoundLocked { get; set; }
        #endregion

        #region Methods

        public override void Initialize()
        {
            this.Bounds = new Rectangle((int)(CollisionBox.X + Position.X),
                                        (int)(CollisionBox.Y + Position.Y),
                                        CollisionBox.Width,
                                        CollisionBox.Height);
            this.Intialized = true;
            this.TriggerEnabled = true;
        }

        public override void Activated()
        {
            if (RequiredItemsToActivate != null)
            {
                foreach (string item in RequiredItemsToActivate)
                {
                    if (!GlobalShare.LocalPlayer.IsItemOwned(item))
                    {
                        Locked();
                        return;
                    }
                }
            }

            if (RequiredWorldStates != null)
            {
                foreach (string key in RequiredWorldStates)
                {
                    // A world state counts as met only at a value of 1 or more; 0 or an unset key
                    // locks the switch.
                    if (GlobalShare.WorldSaveState.GetValue(key) < 1)
                    {
                        Locked();
                        return;
                    }
                }
            }

            IsActivated = true;
            PlaySound(SoundActivate);

            base.Activated();

            if (AutoSetKey && !String.IsNullOrEmpty(SaveActiveKey))
                GlobalShare.WorldSaveState.SetVarible(SaveActiveKey, 1);


            // Items are removed only after every check has passed, one of each listed item.
            if (RequiredItemsToActivate != null)
            {
                foreach (string item in RequiredItemsToActivate)
                {
                    GlobalShare.LocalPlayer.RemoveItem(item, 1);
                }
            }

            PlayAnimation();
        }

        /// <summary>
        /// Lists come as a count and then the entries. A count of 0 leaves the list as it was,
        /// which matches Save writing 0 for a null list.
        /// </summary>
        public override void Load(System.IO.BinaryReader reader)
        {
            SaveActiveKey = reader.ReadString();
            AutoSetKey = reader.ReadBoolean(); 
            int itemCount = reader.ReadInt32();
            if (itemCount > 0)
            {
                RequiredItemsToActivate = new List<string>();
                for (int i = 0; i < itemCount; i++)
                {
                    RequiredItemsToActivate.Add(reader.ReadString());
                }
            }

            int wsCount = reader.ReadInt32();
            if (wsCount > 0)
            {
                RequiredWorldStates = new List<string>();
                for (int i = 0; i < wsCount; i++)
                {
                    RequiredWorldStates.Add(reader.ReadString());
                }
            }

            ActiveAnimationKey = reader.ReadString();
            InactiveAnimationKey = reader.ReadString();
            SoundActivate = reader.ReadString();
            SoundLocked = reader.ReadString();
            LockedMessage = reader.ReadString();
            IsActivated = reader.ReadBoolean();
            DisableActiveTint = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Loaded()
        {
            base.Loaded();
            // With a save key, the saved flag overrides the activated state read from level data.
            if (!String.IsNullOrEmpty(SaveActiveKey))
                IsActivated = GlobalShare.WorldSaveState.GetBoolValue(SaveActiveKey);

            PlayAnimation();
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(SaveActiveKey.NullCheck());
            writer.Write(AutoSetKey);
            if (RequiredItemsToActivate != null)
            {
                writer.Write(RequiredItemsToActivate.Count);
                foreach (string item in RequiredItemsToActivate)
                {
                    writer.Write(item);
                }
            }
            else
                writer.Write(0);

            if (RequiredWorldStates != null)
            {
                writer.Write(RequiredWorldStates.Count);
                foreach (string key in RequiredWorldStates)
                {
                    writer.Write(key);
                }
            }
            else 
                writer.Write(0);
            writer.Write(ActiveAnimationKey.NullCheck());
            writer.Write(InactiveAnimationKey.NullCheck());
            writer.Write(SoundActivate.NullCheck());
            writer.Write(SoundLocked.NullCheck());
            writer.Write(LockedMessage.NullCheck());
            writer.Write(IsActivated);
            writer.Write(DisableActiveTint);
            base.Save(writer);
        }

        [ScriptMethod]
        public bool GetIsActivated()
        {
            return IsActivated;
        }

        [ScriptMethod]
        public void SetActivated()
        {
            IsActivated = true;
            if (AutoSetKey && !String.IsNullOrEmpty(SaveActiveKey))
                GlobalShare.WorldSaveState.SetVarible(SaveActiveKey, IsActivated);
            PlayAnimation();
        }

        [ScriptMethod]
        public void SetDeactivated()
        {
            IsActivated = false;
            if (AutoSetKey && !String.IsNullOrEmpty(SaveActiveKey))
                GlobalShare.WorldSaveState.SetVarible(SaveActiveKey, IsActivated);
            PlayAnimation();
        }

        private void Locked()
        {
            if (!String.IsNullOrEmpty(LockedMessage))
                GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString(LockedMessage), false, Color.White);

            if (!String.IsNullOrEmpty(SoundLocked))
                SoundHelper.Play(SoundLocked, 1f, -0.1f);
        }

        private void PlayAnimation()
        {
            animation = null;
            if (IsActivated)
            {
                if (!String.IsNullOrEmpty(ActiveAnimationKey))
                    animation = Database.GetAnimationPooled(ActiveAnimationKey, false);
            }
            else
            {
                if(!String.IsNullOrEmpty(InactiveAnimationKey))
                    animation = Database.GetAnimationPooled(InactiveAnimationKey, false);
            }

            if (animation != null)
                animation.Play();
        }

        public override void Update(float elapsedTime)
        {
            if (!IsAlive)
                return;

            if (animation != null)
                animation.Update(elapsedTime);

            // With AutoSetKey on, the switch follows its save flag each frame, so outside changes
            // to the flag change its state and animation.
            if (AutoSetKey && !String.IsNullOrEmpty(SaveActiveKey))
            {
                var currentValue = GlobalShare.WorldSaveState.GetBoolValue(SaveActiveKey);
                if (IsActivated != currentValue)
                {
                    IsActivated = currentValue;
                    PlayAnimation();
                }
            }

            // Once activated, the switch stops checking collisions, so it cannot trigger again
            // until it is reset.
            if (IsActivated)
                return;

            CheckCollisions(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            if (animation != null)
            {
                var color = Color.White;
                // Activated switches are drawn dimmed unless the tint is turned off.
                if (IsActivated && !DisableActiveTint)
                    color = new Color(140, 140, 140);

                animation.Draw(sb, Position, false, 0f, color);
            }

            if (GlobalShare.Debug)
                sb.DrawRectangle(this.Bounds, Color.Fuchsia, false);
        }

        #endregion
    }
}
