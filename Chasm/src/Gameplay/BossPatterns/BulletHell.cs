/*
 * Runs one attack for the maggot boss in stages kept in the phase flags and advanced once per
 * UpdatePattern call. Enter places the boss below the room just outside a randomly chosen side
 * edge and aims it upward. Phase1 rises, and phase2 sidesteps 60 units inward and pauses one
 * second. Phase3 repeats a one-second charge, one aimed projectile and a 0.75 second cooldown
 * until three shots are out or HPLow is set. The final stage dives back below the room.
 * UpdatePattern returns true only when that dive reaches its target, and Draw shows the charge
 * effects while phase3 is charging.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Chasm.Gameplay.BossPatterns
{
    public class BulletHell : BossPattern
    {
        /// <summary>
        /// The cast in the constructor yields null when the boss is not a BossMaggot, and the
        /// methods that use _maggot then throw a NullReferenceException.
        /// </summary>
        private BossMaggot _maggot;
        private float _elapsedParticle;
        /// <summary>
        /// The Eye reference point is captured once at the end of phase2. Every shot in phase3 and
        /// both charge effects in Draw use this same point, and it is not recomputed during phase3.
        /// </summary>
        private Vector2 firePosition;
        private Animation2D _shootHead;
        private Animation2D _chargeHead;
        private Animation2D _projCharge2;
        private Animation2D _projChargingLines;

        public BulletHell(Boss boss)
        : base(boss)
        {
            _maggot = boss as BossMaggot;

            circles.Clear();
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
            // The two head animations are played on the maggot itself. The two charging effects
            // belong to the pattern: UpdatePattern advances them and Draw renders them at
            // firePosition.
            _chargeHead = Database.GetAnimationPooled("boss_catakiller_head_charging", false);
            _shootHead = Database.GetAnimationPooled("boss_catakiller_head_shoot", false);
            _projCharge2 = Database.GetAnimationPooled("boss_catakiller_charging2", true);
            _projChargingLines = Database.GetAnimationPooled("boss_catakiller_charging_lines", true);
        }
        
        public override void Initialize()
        {
        }

        /// <summary>
        /// There is no precondition, so this pattern can be chosen at any time.
        /// </summary>
        public override bool PatternReady()
        {
            return true;
        }

        private List<EnergyCircle> circles = new List<EnergyCircle>();
        /// <summary>
        /// Set in Enter to true when the boss emerges at the right edge. It makes both the phase1
        /// sidestep and the final dive move toward the room's inside.
        /// </summary>
        private bool playerLeft;

        private float elapsedtime;

        private bool _exitScreen;
        /// <summary>
        /// True while the body counts as underground. It is cleared when the body breaks the
        /// surface in phase1 and set again when it sinks in the exit stage, so each ground sound
        /// plays once per crossing.
        /// </summary>
        private bool inDirt = true;
        private int shotsFired;
        private bool charge1done = false;
        private bool shotdone;
        /// <summary>
        /// UpdatePattern checks phase1, then phase2, then phase3, and runs the exit stage when none
        /// of them is set. Each stage clears its own flag when it is done.
        /// </summary>
        private bool phase1;
        private bool phase2;
        private bool phase3;
        private Vector2 originalPosition;
        private Vector2 ground;

        public override bool UpdatePattern(float elapsed)
        {
            if (phase1)
            {
                if (inDirt)
                {
                    // Y grows downward, so this becomes true once the head is less than 16 units
                    // below GroundY. The inDirt flag makes the burst sound play only on the first
                    // such update.
                    if (Position.Y - 16 < _maggot.GroundY)
                    {
                        inDirt = false;

                        SoundHelper.Play(SoundNames.CATAKILLER_GROUNDBUST, 0.8f, 0f);
                    }
                }

                // Once Enter's target is reached, phase2 starts with a target 60 units sideways
                // and inward. Example: a boss stopped at (Left-20, Top+50) gets the target
                // (Left+40, Top+50).
                if (_maggot.TargetReached)
                {
                    _maggot.updatePosition = true;
                    phase2 = true;
                    phase1 = false;

                    _maggot.TargetPosition = new Vector2(Position.X, Position.Y);
                    if (playerLeft)
                    {
                        _maggot.TargetPosition -= new Vector2(60, 0);
                    }
                    else
                    {
                        _maggot.TargetPosition += new Vector2(60, 0);
                    }
                }
            }
            else if (phase2)
            {
                // Waits for the sidestep to end, then stops flipping and moving and counts one
                // second before charging. Enter zeroed elapsedtime and phase1 never touches it, so
                // the count starts from zero.
                if (_maggot.TargetReached)
                {
                    _maggot.UpdateFlip = false;
                    _maggot.updatePosition = false;
                    elapsedtime += elapsed;

                    if (elapsedtime >= 1.0f)
                    {
                        // Every counter and flag that phase3 reads on its first update is reset
                        // here.
                        _elapsedParticle = 0f;

                        charge1done = false;
                        phase3 = true;
                        phase2 = false;
                        elapsedtime = 0f;

                        shotsFired = 0;
                        shotdone = false;

                        // The Eye point of the current frame becomes the origin for every shot in
                        // this volley. It is mirrored when any sprite effect is set and turned by
                        // the body rotation.
                        Vector2 adjusted = _maggot.CurrentAnimation.GetReference(Position, "Eye", _maggot.effects != SpriteEffects.None, _maggot.Rotation);                        

                        firePosition = adjusted;
                    }
                }
            }
            else if (phase3)
            {
                // Low health ends the volley early. Clearing phase3 only sends the next update to
                // the exit stage; the rest of this block still runs for the current update.
                if (_maggot.HPLow)
                {
                    phase3 = false;
                }

                elapsedtime += elapsed;
                _elapsedParticle += elapsed;

                // The charging effects advance on every phase3 update, including the cooldown when
                // Draw does not show them.
                _projCharge2.Update(elapsed);
                _projChargingLines.Update(elapsed);
                
                if (!charge1done)
                {
                    // Comparing against the current animation starts the charge sound and head
                    // animation once per charge, not on every update, because the shot switches
                    // the head away again.
                    if (_maggot.CurrentAnimation != _chargeHead)
                    {
                        SoundHelper.Play(SoundNames.CATAKILLER_CHARGE, 0.9f, 0);
                        _maggot.PlayAnimation(_chargeHead);
                    }

                    // After one second of charging the next update fires, and elapsedtime restarts
                    // so the cooldown is measured from the shot.
                    if (elapsedtime > 1f)
                    {
                        charge1done = true;
                        elapsedtime = 0f;
                    }
                }
                else
                {
                    // Exactly one shot is fired per charge, because shotdone stays true through
                    // the cooldown below. The direction is the unit vector from firePosition to
                    // the player's position at this moment.
                    if (!shotdone)
                    {
                        elapsedtime = 0f;
                        _elapsedParticle = 0f;
                        shotsFired++;

                        float speed = 50f;
                        
                        _maggot.PlayAnimation(_shootHead);

                        Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                    
                        Vector2 direction = Vector2.Normalize(LocalPlayer.Position - firePosition);

                        SoundHelper.Play(SoundNames.CATAKILLER_BLAST, 0.9f, 0);

                        var anim = Database.GetAnimationPooled("boss_catakiller_projectile");
                        anim.AnimationEffect = AnimationEffect.Trail;

                        anim.TrailConfig = new TrailConfig
                        {
                            ElapsedTime = 0.0f,
                            FadeTime = 0.1f,
                            SpawnRate = 0.02f
                        };

                        // Sets up an enemy projectile with the trail animation. It moves along
                        // direction at speed 50 from firePosition, takes its damage from the
                        // boss's spawn data, and is flagged to die on collision with the hit
                        // sound.
                        p.Initialize(
                            ProjectileCategory.Enemy, 
                            anim,
                            direction,
                            firePosition, 
                            Boss.SpawnData.ProjectileDamage3, false, speed);
                        p.KillOnCollision = true;
                        p.DeathSound = new SoundDescription(SoundNames.CATAKILLER_PROJECTILE_HIT);
                        
                        shotdone = true;

                        // The maggot shows the shoot head, while the pattern's own animation goes
                        // back to the maggot's idle one.
                        if (CurrentAnimation != _maggot.IdleAnimation)
                        {
                            PlayAnimation(_maggot.IdleAnimation);
                        }
                    }
                    else
                    {
                        // After a 0.75 second cooldown a new charge starts. One cycle is about 1 +
                        // 0.75 seconds, so a full volley takes about 4.5 seconds: three charges
                        // plus the two cooldowns between shots.
                        if (elapsedtime > 0.75f)
                        {
                            elapsedtime = 0f;
                            charge1done = false;
                            shotdone = false;
                        }
                    }
                }

                // shotsFired counts up from the 0 set in phase2, so the volley ends right after
                // the third shot, with no cooldown after it.
                if (shotsFired > 2)
                {
                    phase3 = false;
                }
            }

            else
            {
                // This is the exit stage. Its first update sets up the dive in the else branch,
                // and later updates move toward that target until it is reached.
                if (CurrentAnimation != _maggot.IdleAnimation)
                {
                    PlayAnimation(_maggot.IdleAnimation);
                }

                if (_exitScreen)
                {
                    // Once the point 10 units below the body is a Normal tile, the body is marked
                    // as sunk and the exit sound plays once.
                    if (!inDirt)
                    {
                        if (GlobalShare.World.PointCheckSimple(Position + new Vector2(0, 10), false, false, false, TileType.Normal))
                        {
                            inDirt = true;

                            SoundHelper.Play(SoundNames.CATAKILLER_EXIT_SCREEN, 0.8f, 0f);
                        }
                    }

                    // elapsedtime is not reset when this stage starts. After a full volley the
                    // last shot zeroed it, so the speed-up begins about 0.5 seconds into the dive.
                    elapsedtime += elapsed;

                    // Past that delay, HeadToFloat eases the speed from 0.3 toward 3.5, with 0.02
                    // as its step argument, on each update.
                    if (elapsedtime > 0.5f)
                    {
                        _maggot.CurrentSpeed = Utility.HeadToFloat(_maggot.CurrentSpeed, 3.5f, 0.02f);
                    }

                    if (_maggot.TargetReached)
                    {
                        // This is the only place where the pattern reports completion.
                        return true;
                    }
                }
                else
                {
                    // This branch runs once, because it sets _exitScreen. It starts slowly at 0.3,
                    // re-enables movement and aims 100 units inward and 180 units below the room
                    // bottom. Example: from the right edge at X = 500 the target is (400,
                    // Bottom+180).
                    _maggot.CurrentSpeed = 0.3f;
                    _maggot.updatePosition = true;
                    _maggot.SoftRestBody();

                        _exitScreen = true;
                        _maggot.Turnspeed = 0.1f;
                        if (playerLeft)
                        {
                            _maggot.TargetPosition = new Vector2(Position.X - 100, _maggot.RoomBounds.Bottom + 180);
                        }
                        else
                        {
                            _maggot.TargetPosition = new Vector2(Position.X + 100, _maggot.RoomBounds.Bottom + 180);
                        }
                    }
                
            }

            return false;
        }

        public override void Enter()
        {
            _maggot.CameraShake(1.0f);

            // FindCollision with max 0 never returns null: with no ground below the player it gives
            // the first row below the map (its bottom edge). ground is 16 units above that hit.
            var p = GlobalShare.World.FindCollision(GlobalShare.World.CurrentRoom, LocalPlayer.PositionF, Direction.Down);
            ground = p.Value + new Vector2(0, -16);

            // Picks the side. On 0, the boss starts 150 units below the bottom just outside the
            // left edge and rises almost straight up to 50 units below the top; otherwise the same
            // happens at the right edge.
            if (Utility.RandomBetween(0, 2) == 0)
            {
                _maggot.ForceFlip = ForceFlip.NotVert;
                Position = new Vector2(_maggot.RoomBounds.Left - 21, _maggot.RoomBounds.Bottom + 150);
                _maggot.TargetPosition = new Vector2(_maggot.RoomBounds.Left - 20, _maggot.RoomBounds.Top + 50);
                playerLeft = false;
            }
            else
            {
                _maggot.ForceFlip = ForceFlip.Vert;
                Position = new Vector2(_maggot.RoomBounds.Right + 18, _maggot.RoomBounds.Bottom + 150);
                _maggot.TargetPosition = new Vector2(_maggot.RoomBounds.Right + 20, _maggot.RoomBounds.Top + 50);
                playerLeft = true;
            }
            originalPosition = Position;

            // Resets the state a previous run changed: flips are enabled, the exit stage is not
            // started, the body is reset, and phase1 is active. inDirt is true so the burst sound
            // can play, and speed 3 is used for the rise.
            _maggot.UpdateFlip = true;
            _exitScreen = false;
            _maggot.ResetBody();
            phase1 = true;
            phase2 = false;
            inDirt = true;
            _maggot.CurrentSpeed = 3.0f;
            _maggot.Turnspeed = 0.1f;
            elapsedtime = 0f;
        }

        public override void Exit()
        {
            // Undoes this pattern's movement changes: default speed, position and flip updates on,
            // no forced flip. Then PatternCheckHealth is called.
            _maggot.CurrentSpeed = _maggot.Speed;
            _maggot.updatePosition = true;
            _maggot.UpdateFlip = true;
            _maggot.ForceFlip = ForceFlip.None;
            _maggot.PatternCheckHealth();
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // Draws only while phase3 is charging, not during the cooldown or other stages. The
            // lines disappear after 0.75 seconds of the charge.
            if (phase3 && !charge1done)
            {
                if (elapsedtime < 0.75f)
                {
                    _projChargingLines.Draw(sb, firePosition);}

                // The last argument ramps linearly from 0 to 1 over the first 0.75 seconds and
                // then stays at 1. For example, elapsedtime 0.3 gives 0.4.
                _projCharge2.Draw(sb, firePosition, false, 0, Color.White, elapsedtime > 0.75f ? 1
                    : elapsedtime / 0.75f);
                
            }
        }
    }
}
