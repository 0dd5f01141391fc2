using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class Fountain : AnimatedProp
    {
        private bool _charged;
        private float _lastTimeUsed;

        public override string AnimationKey
        {
            get
            {
                return "prop_fountain";
            }
        }

        public override bool CanActivate
        {
            get
            {
                return _charged;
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

        public override void Initialize()
        {
            CollisionBox = new Rectangle(-12, -12, 24, 12);
            base.Initialize();
            
            IsAlive = true;
            _charged = true;
        }

        public override void Activated()
        {
            //Set HP/MP to full, cure debuffs
            GlobalShare.LocalPlayer.AddHP(GlobalShare.LocalPlayer.HPMax, true, false);
            GlobalShare.LocalPlayer.AddMP(GlobalShare.LocalPlayer.MPMax, false);
            GlobalShare.LocalPlayer.StatusEffects.Cure();

            GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_fountain");

            _charged = false;
            _lastTimeUsed = GlobalShare.PlayTime;

            SoundHelper.Play(SoundNames.DRINK, 0.8f, 0);
        }

        public override void Reset()
        {
            //Do nothing
        }

        public override void Update(float elapsedTime)
        {
            //Recharge after 1 min
            if (!_charged && (GlobalShare.PlayTime - _lastTimeUsed) >= 60)
            {
                _charged = true;
            }

            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (_charged)
            {
                base.Draw(spriteBatch);
            }

#if WINDOWS
            if (GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, this.Bounds, Color.Fuchsia);
            }
#endif
        }
    }
}
