/*
 * Implements a companion that flies beside the player and runs a small state machine in Update.
 * Idle hovers in place, Seek flies back to a point behind and above the player, Attack dashes
 * toward a nearby enemy with speed that decays to zero, and Pickup flies to a chosen item and
 * collects it. An attack can start only after UpdateSpecial's timer has set _readyforAttack, and
 * the search for an enemy runs at most about once a second. Drawing adds the vertical hover
 * offset, which movement itself never applies.
 */
using System;
using System.Linq;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class FloatingFamiliar : Familiar
    {
        /// <summary>
        /// When true, velocity eases toward the target velocity by ChangeSpeed; when false, it
        /// snaps to it.
        /// </summary>
        protected Boolean UseChangeSpeed = true;
        protected Boolean CanPickUp = true;
        protected float Rotation;
        protected Animation2D FlyingAnimation;
        protected Animation2D AttackAnimation;
        /// <summary>
        /// Dash speed: set to 7 when an attack starts and reduced each frame until it reaches zero.
        /// </summary>
        protected float attackVelocity;

        /// <summary>
        /// Set when the special timer fires and cleared when an attack starts, so the timer does
        /// not run while an attack is pending.
        /// </summary>
        protected Boolean _readyforAttack;

        /// <summary>
        /// Limits facing changes to one every 0.2 s so the sprite does not flicker while the
        /// velocity wobbles.
        /// </summary>
        private float faceChangeElapsed;
        /// <summary>
        /// Vertical bob between -7 and 7, applied only when drawing (and in SwordFamiliar's polygon
        /// pose).
        /// </summary>
        protected float _hoverOffset;
        private Boolean _floatUp;
        protected float elapsedCheck;
        private Func<Enemy, Boolean> _checkEnemyAction;
        /// <summary>
        /// Filled by the enemy search callback; Vector2.Zero means no enemy was found.
        /// </summary>
        Vector2 _enemyPosition;
        
        protected Vector2 attackVector;

        public override void Intialize()
        {
            ChangeSpeed = 0.06f;
            CurrentSpeed = 3.5f;
        }

        public override void Loaded()
        {
            // Places the familiar directly at its follow point and starts it idling, with a
            // short-lived trail on the flying animation.
            Position = GetTarget();
            TargetPosition = Position;
            ChangeStat(FamiliarState.Idle);
            FlyingAnimation.AnimationEffect = AnimationEffect.Trail;
            FlyingAnimation.TrailConfig = new TrailConfig() { ElapsedTime = 0, FadeTime = 0.07f, SpawnRate = 0.01f };
            FlyingAnimation.Play();
        }

        public override void Unloaded()
        {

        }
        /// <summary>
        /// The follow point is 20 units behind the player, on the side opposite its facing, and 15
        /// units up in screen coordinates.
        /// </summary>
        private Vector2 GetTarget()
        {
            if (GlobalShare.LocalPlayer.Facing == Direction.Left)
            {
                return GlobalShare.LocalPlayer.Position.Add(20, -15);
            }
            else
            {
                return GlobalShare.LocalPlayer.Position.Add(-20, -15);
            }
        }

       
        /// <summary>
        /// Deceleration is calc = (77 - (GetMaxDistance() - 77)) × 0.2308 per unit of elapsed. At
        /// LVL 1 that is 83 × 0.2308 ≈ 19.2, so a speed of 7 lasts about 0.37. At LVL 20 or above
        /// it is 64 × 0.2308 ≈ 14.8, lasting about 0.47, so higher levels dash farther.
        /// </summary>
        protected virtual void UpdateAttack(float elapsed)
        {
            float maxDistance = GetMaxDistance() - 77;
            float calc = ((77 - maxDistance) * 0.2308f);
            attackVelocity -= (calc) * elapsed;
            Velocity = attackVector * attackVelocity;
            Facing = Velocity.X > 0 ? Direction.Right : Direction.Left;
            //we have come to rest
            if (attackVelocity <= 0)
            {
                //switch state 
                ChangeStat(FamiliarState.Seek);
            }
            //if we hit something , rest a little faster
            if (HitTest(Position.ToRectangle(10, 10)))
            {
                // Each frame with a hit takes off five times the normal deceleration on top, so
                // the dash ends sooner.
                attackVelocity -= (calc * 5) * elapsed;
            }

            // Position still moves on the frame that switches to Seek.
            Position += Velocity;
        }

        /// <summary>
        /// Computes only Velocity; callers add it to Position. The direction is normalised (a zero
        /// vector stays zero), scaled by CurrentSpeed, and blended from LastVelocity, which Update
        /// saved at the start of the frame.
        /// </summary>
        protected virtual void HeadToPosition(float elapsed)
        {
            Vector2 degrees = TargetPosition - Position;
            if (degrees != Vector2.Zero)
            {
                degrees.Normalize();
            }
            Vector2 targetVelocity = CurrentSpeed * degrees;
            Velocity = LastVelocity;
            if (UseChangeSpeed)
            {
                Velocity = Utility.HeadToPosition(Velocity, targetVelocity, ChangeSpeed);
            }
            else
            {
                Velocity = targetVelocity;
            }

            if (faceChangeElapsed > 0.2f)
            {
                faceChangeElapsed = 0;
                Facing = Velocity.X > 0 ? Direction.Right : Direction.Left;
            }
            else
            {
                faceChangeElapsed += elapsed;
            }
        }

        /// <summary>
        /// Moves _hoverOffset toward -7 or +7 and flips direction whenever HeadToFloat reports
        /// arrival, giving a continuous bob.
        /// </summary>
        protected void HoverLogic()
        {
            if (_floatUp == true)
            {
                if (Utility.HeadToFloat(ref _hoverOffset, -7, 0.25f) == true)
                {
                    _floatUp = false;
                }
            }
            else
            {
                if (Utility.HeadToFloat(ref _hoverOffset, 7, 0.25f) == true)
                {
                    _floatUp = true;
                }
            }
        }

        /// <summary>
        /// LastVelocity is captured before any state logic so HeadToPosition blends from last
        /// frame's velocity. The special timer advances only while no attack is ready.
        /// </summary>
        public override void Update(float elapsed)
        {
            CurrentSpeed = 1.2f;
            LastVelocity = Velocity;
            if (_readyforAttack == false)
            {
                Boolean r = UpdateSpecial(elapsed);
                if (r == true)
                {
                    _readyforAttack = true;
                }
            }

            switch (State)
            {
                case FamiliarState.Idle:
                    HoverLogic();
                    // More than 40 units from the player sends an idle familiar back to seeking.
                    if (Vector2.Distance(Position, GlobalShare.LocalPlayer.PositionF) > 40)
                    {
                        ChangeStat(FamiliarState.Seek);
                    }
                    CheckForEnemies(elapsed);
                    if (CanPickUp)CheckForPickups(elapsed);
                    break;
                case FamiliarState.Seek:
                    CheckForEnemies(elapsed);
                    if (CanPickUp) CheckForPickups(elapsed);
                    // The follow point is recomputed on arrival (within 10) or when the familiar
                    // falls more than 50 behind. The familiar idles if the new point is already
                    // within 20.
                    if (Vector2.Distance(Position, TargetPosition) < 10 || Vector2.Distance(Position, GlobalShare.LocalPlayer.PositionF) > 50)
                    {
                        TargetPosition = GetTarget();
                        if (Vector2.Distance(Position, TargetPosition) < 20)
                        {
                            ChangeStat(FamiliarState.Idle);
                        }
                    }
                    HeadToPosition(elapsed);
                    HoverLogic();
                    Position += Velocity;
                    break;
                case FamiliarState.Attack:
                    UpdateAttack(elapsed);
                    break;
                case FamiliarState.Attack2:
                    UpdateAttack2(elapsed);
                    break;
                case FamiliarState.Pickup:
                    // Chases the pickup's current position and collects it for the player within 5
                    // units; a pickup that goes inactive first sends the familiar back to Idle.
                    if (TargetPickup.Active == true)
                    {
                        TargetPosition = TargetPickup.Position;
                        HeadToPosition(elapsed);
                        HoverLogic();
                        Position += Velocity;
                        if (Extensions.Distance(Position, TargetPosition) < 5)
                        {
                            TargetPickup.PlayerPickup();
                            PickupFX(TargetPosition);
                            ChangeStat(FamiliarState.Idle);
                        }
                    }else
                    {
                        ChangeStat(FamiliarState.Idle);
                    }
                    break;

                default:
                    // Any state without a case here, such as Flee-like values of FamiliarState,
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }
             
            // The flying animation advances in every state; the attack animation only while it is
            // playing.
            FlyingAnimation.Update(elapsed);
            if (AttackAnimation != null && AttackAnimation.IsPlaying)
              AttackAnimation.Update(elapsed);
        }

        protected virtual void UpdateAttack2(float elapsed)
        {

        }

        public override void Draw(SpriteBatch sb)
        {
            // The hover offset is added and the position truncated before drawing. The attack
            // animation is used only in Attack when one exists.
            Vector2 trunc = Position.Add(0,_hoverOffset).Truncate();
            Color c = Color.White;
            if (State == FamiliarState.Attack && AttackAnimation != null)
                AttackAnimation.Draw(sb, trunc, Facing == Direction.Right, Rotation, c);
            else
                FlyingAnimation.Draw(sb, trunc, Facing == Direction.Right, Rotation, c);
            
        }

        /// <summary>
        /// 70 + LVL, capped at 90 from LVL 20 upward; also feeds the dash deceleration in
        /// UpdateAttack.
        /// </summary>
        public virtual float GetMaxDistance()
        {
            return Math.Min(70 + LVL, 90);
        }

        /// <summary>
        /// Searches for a target only when an attack is ready and more than one second has passed
        /// since the last search. elapsedCheck keeps counting every call, and is reset to zero at
        /// each search.
        /// </summary>
        private void CheckForEnemies(float elapsed)
        {
           
            if (_readyforAttack == true && elapsedCheck > 1f)
            {
                elapsedCheck = 0;
                _enemyPosition = Vector2.Zero;
                if (_checkEnemyAction == null)
                {
                    _checkEnemyAction = (enemy) =>
                        {
                            // Skips dead enemies and any boss whose HP is at most STR. Otherwise
                            // it picks an enemy within 1.1 × GetMaxDistance (78.1 at LVL 1) and
                            // returns false once one is found.
                            if (enemy.IsAlive == false)
                                return false;
                            Boss boss = enemy as Boss;
                            if (boss != null && boss.HP <= STR)
                            {
                                return true;
                            }
                            float distance = Vector2.Distance(Position, enemy.Position);
                            float maxDistance = GetMaxDistance();
                            if (distance < maxDistance  + (maxDistance * 0.1f))
                            {
                                _enemyPosition = enemy.Position;
                                return false;
                            }
                            return true;
                        };
                }
                GlobalShare.World.SpawnManager.EnumerateEnemies(_checkEnemyAction);

                // Starting a dash consumes readiness, sets speed 7 and aims along the normalised
                // direction to the found enemy.
                if (_enemyPosition != Vector2.Zero)
                {
                    _readyforAttack = false;
                    attackVelocity = 7f;
                    attackVector = _enemyPosition - Position;

                    if (attackVector != Vector2.Zero)
                    {
                        attackVector.Normalize();
                    }

                    ChangeStat(FamiliarState.Attack);
                }
            }

            elapsedCheck += elapsed;
        }

        /// <summary>
        /// Entering Attack restarts the attack animation from its beginning; other states need
        /// nothing here.
        /// </summary>
        public override void EnterState()
        {
            switch (State)
            {
                case FamiliarState.Attack:
                    //resetis animation
                    if (AttackAnimation != null)
                        AttackAnimation.Play();
                    break;
            }
        }

        public override void ExitState()
        {

        }
    }
}
