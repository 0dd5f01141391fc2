/*
 * Implements a sword-shaped familiar that hits with a polygon taken from its attack animation
 * instead of a box. Before each dash it turns until its rotation matches the attack direction. It
 * has more strength and reach than the base familiar. Its special timer sometimes sets a swirl
 * flag; when that flag is set, the next enemy search follows soon after a dash ends instead of
 * waiting for the full timer. UpdateAttack2 spins the blade for up to three turns and shortens the
 * spin on each hit.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm;
namespace Chasm.Gameplay
{
    public class SwordFamiliar :FloatingFamiliar
    {
        Boolean _doSwirl;
        Boolean _playAttackSound;
        public SwordFamiliar()
        {
            // Starts with STR 18 instead of the base 8.
            STR = 18;
        }

        public Polygon Poly;

        /// <summary>
        /// 80 + LVL, capped at 120 from LVL 40 upward. At LVL 1 the dash decelerates at (77 - 4) ×
        /// 0.2308 ≈ 16.8.
        /// </summary>
        public override float GetMaxDistance()
        {
            return Math.Min(80 + LVL, 120);
        }

        public override void Intialize()
        {
            CanPickUp = false;
            // CanPickUp is set before base.Intialize; the speeds are set after it so 5 replaces
            // the base 3.5.
            base.Intialize();
            ChangeSpeed = 0.06f;
            CurrentSpeed = 5;
        }

        public override void Loaded()
        {
            // The animations must exist before base.Loaded, which adds a trail to FlyingAnimation
            // and plays it. Poly is the first entry of the attack animation's polygon data.
            FlyingAnimation = Database.GetAnimation("npc_swordfamiliar_idle");
            AttackAnimation = Database.GetAnimationPooled("npc_swordfamiliar_attack");
            Poly = AttackAnimation.Info.Polygones[0][0];
            base.Loaded();
        }

        protected override void HeadToPosition(float elapsed)
        {

            Vector2 degrees = TargetPosition - Position;

            if (degrees != Vector2.Zero)
            {
                degrees.Normalize();
            }

            // After normal movement, the blade eases its rotation toward 90 degrees by steps of
            // 0.03.
            base.HeadToPosition(elapsed);

            Rotation = Utility.HeadToFloat(Rotation, Utility.Radians90, 0.03f);
        }

        /// <summary>
        /// The rectangle argument is not used; hit testing goes through the posed Poly, otherwise
        /// it matches the base damage rule.
        /// </summary>
        public override bool HitTest(Rectangle r)
        {
            var trunc = Position.Add(0, _hoverOffset).Truncate();
            // The polygon is posed before the hit test, so it tests where the sword is now.
            Poly.Transform.Position = trunc;
            Poly.Transform.Rotation = Rotation;
            Poly.Transform.Scale = 1;
            EnemyHitInfo hitinfo = GlobalShare.World.SpawnManager.HitTest(Poly);
            Boolean f = false;

            for (int index = 0; index < hitinfo.Touching.Count; index++)
            {
                Enemy enemy = hitinfo.Touching[index];
                if (Weapons.HitRegister.RegisterHit(this, enemy) == false)
                {
                    Rectangle overlap = hitinfo.Overlap[index];
                    var p = overlap.Center.ToVector2();
                    enemy.Hit(new DamageInfo(this, STR, DamageType.Hit,p));
                    HitEnemyFX(p);
                    f = true;
                }
            }
            return f;
        }

        /// <summary>
        /// The interval is 11 - 0.12 × LVL seconds with a floor of 1 (LVL 1 waits 10.88). When it
        /// fires, a swirl is always set from LVL 55 and otherwise only when RandomBetween(0, 55 -
        /// LVL) gives 0, so the odds rise with level.
        /// </summary>
        protected override bool UpdateSpecial(float elapsed)
        {
            if (elapsedSpecial > Math.Max(11 - (LVL * 0.12f), 1))
            {
                _doSwirl = false;
                elapsedSpecial = 0;

                if (LVL >= 55)
                {
                    _doSwirl = true;
                }else
                {
                    int r = Utility.RandomBetween(0, 55 - LVL);
                    if (r == 0)
                    {
                        _doSwirl = true;
                    }
                }

                return true;
            }
            elapsedSpecial += elapsed;
            return false;
        }
        float _doSwirlMax;
        float _doSwirlAngle;
        public override void EnterState()
        {
            switch (State)
            {
                case FamiliarState.Attack:
                    _playAttackSound = true;
                    break;
                case FamiliarState.Attack2:
                    // The spin stops after three full turns beyond the rotation at entry.
                    _doSwirlMax = Rotation + welsalor.common.Utility.Radians360 * 3;
                    _doSwirlAngle = 0;
                    break;
            }
            base.EnterState();
            
        }
        protected override void UpdateAttack2(float elapsed)
        {
            base.UpdateAttack2(elapsed);
            // Spin speed eases toward 1.5 radians per update in steps of 0.001.
            _doSwirlAngle = Utility.HeadToFloat(_doSwirlAngle, 1.5f, 0.001f);
            Rotation += _doSwirlAngle;
            if (HitTest(Position.ToRectangle(10, 10)))//hit something
            {
                // Each hit takes a third of the whole limit away, not a third of what remains, so
                // hits end the spin sooner.
                _doSwirlMax -= _doSwirlMax / 3;
            }

            if (Rotation > _doSwirlMax)
            {
                ChangeStat(FamiliarState.Seek);
            }
        }

        /// <summary>
        /// The blade first turns toward the attack direction in steps of 0.06 and only dashes once
        /// the wrapped angles are equal. The swing sound plays once per attack through
        /// _playAttackSound.
        /// </summary>
        protected override void UpdateAttack(float elapsed)
        {
            float targetAngle = Utility.WrapAngle((attackVector.ToRadians()));
            float angle = Utility.WrapAngle(Rotation);
            if (angle == targetAngle)
            {
                if (_playAttackSound)
                {
                    SoundHelper.Play(SoundNames.SWING, 0.75f, 0.6f);
                    _playAttackSound = false;
                }
                float maxDistance = GetMaxDistance() - 77;
                float calc = ((77 - maxDistance) * 0.2308f);
                attackVelocity -= (calc) * elapsed;
                Velocity = attackVector * attackVelocity;
                Facing = Velocity.X > 0 ? Direction.Right : Direction.Left;
                //we have come to rest
                if (attackVelocity <= 0)
                {
                    //switch state 
                    if (_doSwirl == true)
                    {
                        // After a swirl-flagged dash the next attack is already ready, and setting
                        // elapsedCheck to 0.5 makes the next search come half a second later.
                        _readyforAttack = true;
                        elapsedCheck = 0.5f;
                    }
                    ChangeStat(FamiliarState.Seek);

                }
                //if we hit something , rest a little faster
                if (HitTest(Position.ToRectangle(10, 10)))
                {
                    // A hit adds only 1.2 times the normal deceleration, against 5 times in the
                    // base dash, so the sword carries on through enemies.
                    attackVelocity -= (calc * 1.2f) * elapsed;
                }

                Position += Velocity;
            }else
            {
                Rotation = Utility.HeadToFloat(Rotation, targetAngle, 0.06f);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // Facing is forced right so the sprite is never mirrored; direction comes from
            // Rotation alone.
            Facing = Direction.Right;
            base.Draw(sb);
            // In debug mode the hit polygon is drawn at its current pose in white at 40 % opacity.
            if (GlobalShare.Debug == true)
            {
                var trunc = Position.Add(0, _hoverOffset).Truncate();
                Polygon poly = Poly;
                poly.Transform.Position = trunc;
                poly.Transform.Rotation = Rotation;
                poly.Transform.Scale = 1;
                poly.Draw(GlobalShare.WhitePixel, sb, Color.White * 0.4f);
            }
        }
    }
    

}
