/*
 * A two-handed hammer that probes the ground 17 units ahead near the end of its weapon windup. On
 * a hit it shakes the camera, plays a punch sound, adds dust, and starts a ground shockwave.
 * PerformAction clears hammer_hit so each swing strikes once. HammerEffect is one static instance
 * registered with the world as a long-running event. It places a flame every 0.1 s, 16 units
 * further along each time, until 128 units are covered or the ground runs out. It runs hit checks
 * for each flame through the weapon that started it and goes inactive once every flame has
 * finished. Because the instance is static, all hammers share it.
 */
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class TitansHammer : TwoHanded
    {
        private bool hammer_hit;
        private Vector2 _debugHit = Vector2.Zero;

        public override void PerformAction(bool isLeftHand)
        {
            hammer_hit = false;
            base.PerformAction(isLeftHand);
        }

        public override ActionState UpdatePreMove(float elapsed)
        {
            ActionState state = base.UpdatePreMove(elapsed);
            // The strike window opens five frames before the windup ends. Example: with 20 total
            // frames it opens at frame 15. If no ground is found, the probe repeats on later ticks
            // until it hits or the window passes.
            if (!hammer_hit && WeaponWindupAnimation != null && WeaponWindupAnimation.CurrentFrame >= WeaponWindupAnimation.Info.TotalFrames - 5)
            {
                Vector2 strikePosition = GroundPosition;
                if (Facing == Direction.Left)
                    strikePosition = strikePosition.Subtract(17, 0);
                else
                    strikePosition = strikePosition.Add(17, 0);
                // Looks downward from strikePosition in the current room. A null result means no
                // ground there, so nothing fires this tick.
                var do_you_see = GlobalShare.World.FindCollision(GlobalShare.World.CurrentRoom, strikePosition, Direction.Down, 1, false, false, true);
                if (do_you_see != null)
                {
                    _debugHit = do_you_see.Value;
                    GlobalShare.Camera.CameraShake(0.3f, 60, 2);
                    SoundHelper.PlayPositional(SoundNames.CAVETROLL_PUNCH, Position);
                    GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(strikePosition.X - 2, strikePosition.Y));
                    GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(strikePosition.X + 2, strikePosition.Y));
                    hammer_hit = true;
                    // Start is given whether the hammer faces left and inverts it into _isLeft.
                    hammerEffect.Start(this, do_you_see.Value, Facing == Direction.Left);
                }
            }
            return state;
        }

        public override void Draw(SpriteBatch sb, Color finalColor)
        {
            base.Draw(sb, finalColor);
            if (GlobalShare.Debug)
                sb.DrawPosition(_debugHit, Color.Red);
        }

        private static readonly HammerEffect hammerEffect = new HammerEffect();

        public class HammerEffect : LongRunningEvent
        {
            /// <summary>
            /// Pairs a flame animation with the ground point where it was placed.
            /// </summary>
            private struct GroundFlame
            {
                public Animation2D Animation;
                public Vector2 Position;
            }
            private bool _isLeft;
            private float _nextFlame;
            private Weapon _parentWeapon;
            private readonly System.Collections.Generic.List<GroundFlame> _shockwaveAnims = new System.Collections.Generic.List<GroundFlame>();
            private Vector2 _position;
            /// <summary>
            /// With a 16-unit step this allows at most eight flames, at offsets 16 through 128.
            /// </summary>
            private readonly int offsetMax = 128;
            private int xOffset;

            public void Start(Weapon w, Vector2 position, bool isLeftDirection)
            {
                // If the world's event list no longer holds this instance, IsActive is forced
                // false so Start can run again. Otherwise a Start during an active shockwave is
                // ignored.
                if (!GlobalShare.World.ContainsLongRunningEvent(this))
                    IsActive = false;
                if (!IsActive)
                {
                    _parentWeapon = w;
                    _position = position;
                    _isLeft = !isLeftDirection;
                    GlobalShare.World.AddLongRunningEvent(this);
                    IsActive = true;
                    xOffset = 0;
                    // _nextFlame keeps its leftover value from the previous run, so the first new
                    // flame waits at most 0.1 s.
                    _shockwaveAnims.Clear();
                }
            }

            public override void RoomChanged()
            {
                // Going inactive makes Update and DrawForeground return at once, so the flames
                // stop in the new room.
                IsActive = false;
            }

            public override void Update(float elapsed)
            {
                if (!IsActive) return;
                // Iterating backwards lets RemoveAt drop finished flames without skipping the next
                // entry.
                for (int i = _shockwaveAnims.Count - 1; i > -1; i--)
                {
                    if (_shockwaveAnims[i].Animation == null)
                    {
                        _shockwaveAnims.RemoveAt(i);
                        continue;
                    }
                    _shockwaveAnims[i].Animation.Update(elapsed);
                    // Hit checks go through the weapon that started the shockwave, so that
                    // weapon's hit handling applies to each flame.
                    _parentWeapon.CheckAnimationPlayerHit(_shockwaveAnims[i].Animation,_shockwaveAnims[i].Position);
                    if (_shockwaveAnims[i].Animation.IsFinished)
                        _shockwaveAnims.RemoveAt(i);
                }
                // Flames are emitted until xOffset reaches offsetMax. After that the effect only
                // waits for the existing flames to finish, then goes inactive.
                if (xOffset < offsetMax)
                {
                    _nextFlame -= elapsed;
                    if (_nextFlame <= 0)
                    {
                        // xOffset is increased before probing, so the first flame sits 16 units
                        // from the impact and the eighth at 128, about 0.8 s later.
                        xOffset += 16;
                        _nextFlame = 0.1f;
                        if (_isLeft)
                        {
                            // _isLeft is true when the hammer faced right, so this branch steps
                            // toward +X. The probe starts 16 above the impact height and looks
                            // down. When it finds no ground, xOffset jumps to offsetMax and
                            // emission ends.
                            Vector2? pos = GlobalShare.World.FindCollision(
                                GlobalShare.World.CurrentRoom, new Vector2(_position.X + xOffset, _position.Y - 16), Direction.Down,
                                2, false, false, true);
                            if (pos != null)
                            {
                                GroundFlame mf = new GroundFlame
                                                {
                                                    Animation = Database.GetAnimationPooled("boss_trell_groundstabfx",true),
                                                    Position = pos.Value
                                                };
                                SoundHelper.PlayPositional(SoundNames.TRELL_SHOCKWAVE, mf.Position,0.6f,
                                                           welsalor.common.Utility.RandomBetween(0f, 0.12f));
                                GlobalShare.Camera.CameraShake(0.3f, 60, 2);
                                _shockwaveAnims.Add(mf);
                            }
                            else
                                xOffset = offsetMax;
                        }
                        else
                        {
                            // Mirror of the branch above, stepping toward -X for a left-facing
                            // swing.
                            Vector2? pos = GlobalShare.World.FindCollision(
                                GlobalShare.World.CurrentRoom, new Vector2(_position.X - xOffset, _position.Y - 16), Direction.Down,
                                2, false, false, true);
                            if (pos != null)
                            {
                                GroundFlame mf = new GroundFlame
                                {
                                    Animation = Database.GetAnimationPooled("boss_trell_groundstabfx",true),
                                    Position = pos.Value
                                };
                                SoundHelper.PlayPositional(SoundNames.TRELL_SHOCKWAVE, mf.Position,0.6f,
                                                           welsalor.common.Utility.RandomBetween(0f, 0.12f));
                                GlobalShare.Camera.CameraShake(0.3f, 60, 2);
                                _shockwaveAnims.Add(mf);
                            }
                            else
                                xOffset = offsetMax;
                        }
                    }
                }
                else if (_shockwaveAnims.Count == 0)
                    IsActive = false;
            }

            public override void DrawBackground(SpriteBatch sb)
            {
            }

            public override void DrawForeground(SpriteBatch sb)
            {
                if (!IsActive)
                    return;
                // Flames are drawn only in the foreground pass. DrawBackground draws nothing.
                for (int i = 0; i < _shockwaveAnims.Count; i++)
                    _shockwaveAnims[i].Animation.Draw(sb, _shockwaveAnims[i].Position);
            }
        }
    }
}
