/*
 * A two-handed flame sword whose swing turns into a fireball combo when the input buffer shows
 * down, then toward the facing side, then LeftHand, within 0.25 s. PerformAction() plays the swing
 * sound, enters Attacking, sets the animations and records whether the combo was entered.
 * UpdatePreMove starts the shared FlambardFlameEffect once the weapon windup reaches frame 5 on a
 * combo swing. The effect moves seven fireballs together along X by 1.8 per update while fanning
 * them out vertically. It runs the weapon's hit check for each fireball and stops once they pass
 * 128 units.
 */
using System;
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Flambard : TwoHanded
    {
        /// <summary>
        /// One static effect is shared by every Flambard. Start does nothing while it is active.
        /// </summary>
        private static readonly FlambardFlameEffect Effect = new FlambardFlameEffect();

        /// <summary>
        /// Each array must match the facing, so a right-facing swing needs MoveRight in the
        /// buffered sequence.
        /// </summary>
        private static InputAction[] combo_left = new[]
                                     {
                                         InputAction.MoveDown, InputAction.MoveLeft, InputAction.LeftHand
                                     };
        private static InputAction[] combo_right = new[]
                                     {
                                         InputAction.MoveDown, InputAction.MoveRight, InputAction.LeftHand
                                     };

        private bool swordHit;
        private Vector2 _debugHit = Vector2.Zero;

        internal override void PerformAction()
        {
            SoundHelper.Play(SoundNames.SWING, 1f, welsalor.common.Utility.RandomBetween(0.5f, 0.7f));
            ActionMachine = ActionState.Attacking;
            SetAnimation();
            ComboAttack = false;
            if(Facing == Direction.Right)
                ComboAttack = Player.InputBufferContainsCombo(combo_right, 0.25f);
            else
                ComboAttack = Player.InputBufferContainsCombo(combo_left, 0.25f);
        }

        public override void PerformAction(bool isLeftHand)
        {
            swordHit = false;
            base.PerformAction(isLeftHand);
        }

        public override ActionState UpdatePreMove(float elapsed)
        {
            ActionState state = base.UpdatePreMove(elapsed);
            // The condition stays true on every tick from frame 5 of the windup on. Repeat calls
            // are harmless because Start ignores them while the effect is active.
            if (!swordHit && WeaponWindupAnimation != null && ComboAttack && WeaponWindupAnimation.CurrentFrame >= 5)
            {
                // Fireballs start 5 units ahead of the wielder and shifted -10 on Y from
                // GroundPosition.
                Vector2 pos = GroundPosition;
                if (Facing == Direction.Left)
                    pos = pos.Add(-5, -10);
                else
                    pos = pos.Add(5, -10);
                Effect.Start(this, pos, Facing == Direction.Left);
            }
            return state;
        }

        public override void Draw(SpriteBatch sb, Color finalColor)
        {
            base.Draw(sb, finalColor);
            if (GlobalShare.Debug)
                sb.DrawPosition(_debugHit, Color.Red);
        }

        public class FlambardFlameEffect : LongRunningEvent
        {
            /// <summary>
            /// Holds only a vertical offset. All fireballs share the effect's xOffset.
            /// </summary>
            struct Fireball
            {
                public float offsetY;
            }
            private bool _isLeft;
            private Weapon _parentWeapon;
            private Vector2 _startPosition;
            private List<Fireball> fireballs = new List<Fireball>();
            private readonly int offsetMax = 128;
            private Animation2D _currentAnimation;
            private float xOffset;

            public void Start(Weapon w, Vector2 position, bool isLeftDirection)
            {
                if (!IsActive)
                {
                    _parentWeapon = w;
                    _startPosition = position;
                    // _isLeft is true when the swing faced right, so Update then increases xOffset
                    // and the fireballs travel toward +X.
                    _isLeft = !isLeftDirection;
                    GlobalShare.World.AddLongRunningEvent(this);
                    IsActive = true;
                    xOffset = 0;
                    // One pooled animation is shared by all seven fireballs, so they animate in
                    // step and every hit check uses the same frame.
                    _currentAnimation = Database.GetAnimationPooled("fx_fireball", true);
                    GlobalShare.Camera.CameraShake(0.3f, 60, 2);

                    fireballs.Clear();
                    // All seven fireballs start at offsetY 0 and fan out in Update.
                    for (int i = 0; i < 7; i++)
                    {
                        fireballs.Add(new Fireball {});
                    }
                }
            }

            public override void RoomChanged()
            {
                IsActive = false;
            }

            public override void Update(float elapsed)
            {
                if (!IsActive) return;
                float speed = 1f;

                if (_isLeft)
                    xOffset += 1.8f;
                else
                    xOffset -= 1.8f;

                for (int i = 0; i < fireballs.Count; i++)
                {
                    var m = fireballs[i];
                    
                    // Each fireball moves 1 per update until it reaches its offset. Indices 0-3
                    // head up to 0, -11, -22 and -33, index 4 stays at 0, and indices 5-6 head
                    // down to 0 and 11.
                    if (i < 4)
                    {
                        int targetOffset = 11 * i;
                        if (Math.Abs(m.offsetY) < targetOffset)
                            m.offsetY -= speed;
                    }
                    else if (i > 4)
                    {
                        int targetOffset = 11 * (i -5);
                        if (m.offsetY < targetOffset)
                            m.offsetY += speed;
                    }
                    // Every fireball is checked at its own position with the shared animation.
                    _parentWeapon.CheckAnimationPlayerHit(_currentAnimation,_startPosition.Add(xOffset, m.offsetY));

                    // Fireball is a value type, so the modified copy must be written back to the
                    // list.
                    fireballs[i] = m;
                }

                _currentAnimation.Update(elapsed);

                // At 1.8 per update, |xOffset| first exceeds 128 on the 72nd update (129.6), when
                // the effect goes inactive.
                if (Math.Abs(xOffset) > offsetMax)
                {
                    IsActive = false;
                }
            }

            public override void DrawBackground(SpriteBatch sb)
            {
            }

            public override void DrawForeground(SpriteBatch sb)
            {
                if (!IsActive)
                    return;
                // All fireballs are drawn at the shared X with their own vertical offsets, using
                // the one shared animation.
                for (int i = 0; i < fireballs.Count; i++)
                {
                    var m = fireballs[i];
                    _currentAnimation.Draw(sb, _startPosition.Add(xOffset, m.offsetY));
                }
            }
        }
    }
}
