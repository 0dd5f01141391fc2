using System.IO;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm
{
    /// <summary>
    /// Altar in the Dark Cata secret dungeon
    /// </summary>
    [Category("Quest")]
    public class DarkCataAltar : AnimatedProp
    {
        #region Declarations
        private string _savekey;
        private bool _used;
        #endregion

        #region Properties
        public override string AnimationKey
        {
            get
            {
                if (!_used)
                    return "prop_altar_off";

                return "prop_altar";
            }
        }

        public override bool CanActivate
        {
            get
            {
                return !_used;
            }
        }

        public override bool IsAlive
        {
            get
            {
                return true;
            }
        }

        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }

        public override bool IsUsable
        {
            get
            {
                return true;
            }
        }

        public override bool PlayOnStart
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region code
        public override void Initialize()
        {
            this.CollisionBox = new Rectangle(-8, 4, 16, 16);
            this.TriggerEnabled = false;

            _savekey = string.Format("darkcata_opened", this.Id);
            base.Initialize();
        }

        public override void Activated()
        {
            base.Activated();
            if (!_used)
            {
                if (GlobalShare.LocalPlayer.IsItemOwned("key_darkcata"))
                {
                    SoundHelper.PlayPositional(SoundNames.DARK_CATA_GATE_LIGHTUP, this.Position, 0.9f, 0, 400f);
                    GlobalShare.LocalPlayer.RemoveItem("key_darkcata");
                    GlobalShare.World.CurrentRoom.OpenVerticalDoors(false);
                    GlobalShare.WorldSaveState.SetBoolean(_savekey, true);
                    _used = true;
                    var gate = GlobalShare.World.CurrentRoom.GetPropById<AnimatedProp>(106788);
                    gate.Play();
                    this.InitializeAnimation(AnimationKey, true);
                }
                else
                {
                    GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_darkcata_hint");
                }

            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
        }

        public override void Loaded()
        {
            _used = GlobalShare.WorldSaveState.GetBoolValue(_savekey);
            base.Loaded();
            if (_used)
            {
                var gate = GlobalShare.World.CurrentRoom.GetPropById<AnimatedProp>(106788);
                gate.SetFrame(gate.Animation.Info.TotalFrames - 1);
            }
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            if (_used)
            {
                spriteBatch.Draw(Gameplay.Database.TextureAtlas["Items/ui_icons"].Wrap.Texture, this.Position - new Vector2(8, 21),
                                                    new Rectangle(Gameplay.Database.TextureAtlas["Items/ui_icons"].SrcRect.X + (9 * 16), Gameplay.Database.TextureAtlas["Items/ui_icons"].SrcRect.Y + 16, 16, 16),
                                                    Color.White);
            }

#if WINDOWS
            if (GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, this.Bounds, Color.Fuchsia * 0.4f);
            }
#endif
        }
        #endregion
    }
}
