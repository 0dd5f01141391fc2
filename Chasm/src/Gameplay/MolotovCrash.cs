#if WINDOWS || LINUX
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class MolotovCrash : LongRunningEvent
    {
        public int MaxSnowflakes = 120;
        public float MaxRandomSpeed = 0.4f;
        public float Opacity = 1f;
        public float FallVelocityMin = 3.55f;
        public float FallVelocityMax = 5.5f;
        private Animation2D KnifeAnimation;
        private FastRandom _random;
        public float MaxTime;
        private Snowflake[] _snowflakes;

        private float _elapsedDamageTime;
        private float _damageFrequency;
        private DamageInfo _damageInfo;
        private float elapsedRate;

        public Vector2 Position { get; set; }
        public Vector2 Offset { get; set; }

        public bool IsPositionable { get { return true; } }
        public bool IsSizeable { get { return true; } }

        public Rectangle Bounds { get { return World.Camera2Dw.ViewPort; } }

        public bool IsInitialized;

        public void Start(int damage)
        {
            if (!IsActive)
            {
                Initialize();
                
                GlobalShare.World.AddLongRunningEvent(this);
                IsActive = true;
                MaxTime = 5f;
                _damageFrequency = 0.3f;
                _elapsedDamageTime = _damageFrequency;
                _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
                GlobalShare.World.StrobeManager.Add();
                for (int i = 0; i < MaxSnowflakes; i++)
                {
                    _snowflakes[i].Velocity = new Vector2(-2, Utility.RandomBetween(FallVelocityMin, FallVelocityMax));

                    int factor = _random.Next(10, 180);
                    _snowflakes[i].Color = new Color(255, factor, 0) * Opacity;

                    var cameraX = Bounds.X;
                    var w = Bounds.Right;
                    var xP = _random.Next(cameraX, w);
                    var h = Bounds.Bottom;
                    var yP = _random.Next(Bounds.Y, h);

                    _snowflakes[i].Position = new Vector2(xP, yP);
                }
            }
        }

        private void Initialize()
        {
            if (!IsInitialized)
            {
                IsInitialized = true;
                KnifeAnimation = Database.GetAnimation("fx_torchfire");
                KnifeAnimation.Play();
                if (MaxSnowflakes >= 0)
                {
                    _random = new FastRandom();
                    _snowflakes = new Snowflake[MaxSnowflakes];
                    if (Opacity == 0)
                    {
                        Opacity = 1;
                    }
                    if (FallVelocityMax == 0)
                    {
                        FallVelocityMax = 0.65f;
                    }
                    if (FallVelocityMin == 0)
                    {
                        FallVelocityMin = 0.55f;
                    }
                }
            }
        }

        public override void RoomChanged()
        {
            IsActive = false;
        }

        public override void Update(float elapsed)
        {
            if (IsActive)
            {
                MaxTime -= elapsed;
                int numActive = 0;
                elapsedRate += elapsed;
                var topLeft = GlobalShare.Camera.ScreenToWorld(Vector2.Zero);
                var bottomRight = GlobalShare.Camera.ScreenToWorld(GlobalShare.NativeResolution.ToVector2());
                for (int i = 0; i < MaxSnowflakes; i++)
                {
                    // What is the speed that it will move horizontal?
                    float newV = _random.NextFloat();
                    if (newV > .5f)
                    {
                        newV -= 0.5f;
                    }
                    else
                    {
                        newV = -newV;
                    }
                    _snowflakes[i].RandomVelocity += (newV) * 0.2f;
                    if (_snowflakes[i].RandomVelocity > MaxRandomSpeed)
                    {
                        _snowflakes[i].RandomVelocity = MaxRandomSpeed;
                    }
                    else if (_snowflakes[i].RandomVelocity < -MaxRandomSpeed)
                    {
                        _snowflakes[i].RandomVelocity = -MaxRandomSpeed;
                    }

                    _snowflakes[i].Position.X = _snowflakes[i].Position.X + _snowflakes[i].Velocity.X;
                    _snowflakes[i].Position.Y = _snowflakes[i].Position.Y + _snowflakes[i].Velocity.Y;

                    // X
                    if (_snowflakes[i].Position.X < topLeft.X - 10)
                    {
                        _snowflakes[i].Position.X = bottomRight.X;
                    }
                    else if (_snowflakes[i].Position.X > bottomRight.X + 10)
                    {
                        _snowflakes[i].Position.X = topLeft.X;
                    }

                    // Y
                    if (_snowflakes[i].Position.Y > Bounds.Bottom)
                    {
                        _snowflakes[i].Position.X = _random.Next((int)topLeft.X, (int)bottomRight.X);
                        _snowflakes[i].Position.Y = Bounds.Y;
                    }
                }


                // Damage logic
                _elapsedDamageTime -= elapsed;
                if (_elapsedDamageTime <= 0)
                {
                    _elapsedDamageTime = _damageFrequency;
                    GlobalShare.World.SpawnManager.DamageAll(_damageInfo);
                }

                // Is it done?
                if (numActive == 0 && MaxTime <= 0)
                {
                    IsActive = false;
                }

                KnifeAnimation.Update(elapsed);
            }
        }

        public override void DrawBackground(SpriteBatch sb)
        {

        }

        public override void DrawForeground(SpriteBatch sb)
        {
            for (int i = 0; i < MaxSnowflakes; i++)
            {
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)_snowflakes[i].Position.X,(int) _snowflakes[i].Position.Y, 1, 1), _snowflakes[i].Color);
            }
        }
    }
}
#endif
