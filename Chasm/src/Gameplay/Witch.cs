/*
 * Drives a hovering enemy that teleports near the player and fires a beam. In Idle it hovers and,
 * when the player is in range or has hurt it, jumps to a clear point near the player, leaving a
 * fading afterimage, then attacks once allowed. An attack steps through a tell, a telegraph line
 * that follows the player then locks, a release, a beam loop raycast against the world and tested
 * as a polygon against the player each update, and a recovery followed by a forced idle.
 * UpdateState writes the ray, trail and circle fields that Draw reads.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using Brushes = welsalor.common.Graphics.Brushes;
using Chasm.Gameplay.BossPatterns;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EnergyCircle = Chasm.Gameplay.BossPatterns.LazerBlast.EnergyCircle;

#endregion

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class Witch : FloatyEnemy
    {
        #region Properties

        /// <summary>
        /// The "Beam" reference point of the attack loop animation at the witch's position,
        /// mirrored with facing, or Position before animations load; it is the origin of the ray,
        /// the hit polygon and the beam sprites.
        /// </summary>
        public Vector2 CastPoint
        {
            get
            {
                return attackLoopAnimation == null ? Position : attackLoopAnimation.GetReference(Position, "Beam", Facing == Direction.Right);
            }
        }

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.WITCH_DIE, 0.25f, 0.1f); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Beam thickness for the hit polygon, also reused as the minimum gap between trail images.
        /// </summary>
        private const int RayWidth = 8;
        /// <summary>
        /// Length of the telegraph in seconds; the aim keeps following the player only during its
        /// first 0.1 seconds.
        /// </summary>
        private const float RayTellTime = 0.2f;
        /// <summary>
        /// Seconds left after an attack during which Idle only counts down and ignores the player.
        /// </summary>
        private float forceIdle;
        private Animation2D idleAnimation,
            attackTellAnimation,
            attackTellLoopAnimation,
            attackAnimation,
            attackLoopAnimation,
            attackRecoverAnimation,
            beamAnimation,
            beamMuzzleAnimation;
        /// <summary>
        /// Eight circles made in Initialize and reused, restarted at the start of every attack.
        /// </summary>
        private List<EnergyCircle> circles = new List<EnergyCircle>();
        /// <summary>
        /// Number of circles not alive after the last update: it starts at the list count and drops
        /// by one for each live circle.
        /// </summary>
        private float currentcircleSize;
        /// <summary>
        /// Countdown through the telegraph from RayTellTime to zero; Draw also uses it to widen the
        /// telegraph line.
        /// </summary>
        private float rayAttackTell;
        /// <summary>
        /// Delay until impact effects may spawn again while the beam is blocked.
        /// </summary>
        private float rayLastFXtime;
        /// <summary>
        /// rayEnd is where the beam stops, 900 units along the aim or at the first world hit;
        /// rayTarget is the player position the beam aims at once aiming locks.
        /// </summary>
        private Vector2 rayEnd, rayTarget;
        private float rayAngle, rayAngleMod;
        /// <summary>
        /// Reused for every beam hit test; the constructor gives it four points so BeamHitcheck can
        /// assign them by index.
        /// </summary>
        private readonly Polygon _beamPoly = new Polygon();
        /// <summary>
        /// Set to 0.5 seconds after each teleport and counted down every update; while it runs,
        /// Idle only teleports when out of strike position.
        /// </summary>
        private float teleportLockout;

        #endregion

        public Witch()
        {
            _beamPoly.Points.Add(new Vector2());
            _beamPoly.Points.Add(new Vector2());
            _beamPoly.Points.Add(new Vector2());
            _beamPoly.Points.Add(new Vector2());

            BloodType = BloodType.None;
        }

        public override void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            base.Initialize(info, parent);

            // Clearing first keeps the list at exactly eight circles however often Initialize
            // runs.
            circles.Clear();
            for (int i = 0; i < 8; i++)
                circles.Add(new EnergyCircle());

            IdleTimeMin = 1;
            IdleTimeMax = 2.5f;
            UseChangeSpeed = false;

            InitializeBody(5, 12);
            // Starts 52 units above the floor point FindFloor returns for the spawn position.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 52);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("witch_idle");
            DeathAnimation = Database.GetAnimationPooled("witch_die");
            attackTellAnimation = Database.GetAnimationPooled("witch_attack_tell");
            attackTellLoopAnimation = Database.GetAnimationPooled("witch_attack_tell_loop");
            attackAnimation = Database.GetAnimationPooled("witch_attack");
            attackLoopAnimation = Database.GetAnimationPooled("witch_attack_loop");
            attackRecoverAnimation = Database.GetAnimationPooled("witch_attack_recover");
            beamAnimation = Database.GetAnimationPooled("witch_beam");
            beamMuzzleAnimation = Database.GetAnimationPooled("witch_beam_muzzle");
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    StayIdled = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Dead:
                    PlayAnimation(DeathAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    PlayAnimation(attackTellAnimation);
                    // The beam and muzzle animations restart here and are advanced by hand in
                    // UpdateState, since they are drawn apart from the current animation.
                    beamAnimation.Play();
                    beamMuzzleAnimation.Play();
                    SoundHelper.PlayPositional(SoundNames.WITCH_BLAST_CHARGE, Position, .6f, 0, 400);
                    for (int i = 0; i < circles.Count; i++) // 8 circle initiate
                    {
                        EnergyCircle c = circles[i];
                        c.Alive = true;
                        c.Alpha = 0.9f;
                        c.Size = 1;
                        c.OriginalSize = 5;
                        // Each circle starts 16 to 80 units away at a random angle, spinning up to
                        // 0.13 radians per update; OriginalDistance is measured from the placed
                        // position.
                        c.CurrentDistance = Utility.RandomBetween(16, 80);
                        c.Rotation = Utility.RandomBetween(-MathHelper.Pi, MathHelper.Pi);
                        c.RotationSpeed = Utility.RandomBetween(0, .13f);
                        c.OriginalRotationSpeed = c.RotationSpeed;
                        c.Position = Utility.GetVectorFromDistanceAndAngle(Position, c.CurrentDistance, c.Rotation);
                        c.OriginalDistance = Vector2.Distance(c.Position, Position);
                    }
                    break;
                // Any state other than Idle, Dead, Seek and Attack throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // outer glow
            for (int i = trail.Count - 1; i > -1; i--)
            {
                // TrailEffect is a struct, so the faded copy must be written back into the list;
                // walking backwards lets RemoveAt drop items without skipping the next. At 0.05
                // alpha per update an image is gone after 20 updates.
                TrailEffect c = trail[i];
                c.Alpha -= .05f;
                trail[i] = c;

                if (trail[i].Alpha <= 0)
                    trail.RemoveAt(i);
            }

            // teleport protection
            if(teleportLockout > 0)
                teleportLockout -= elapsed;

            switch (State)
            {
                case EnemyState.Idle:
                    HoverLogic();
                    if (forceIdle > 0)
                        forceIdle -= elapsed;
                    else if (IsPlayerInRange || HasPlayerDamaged)
                    {
                        // only get a new position if out of range, give ranged enemies some leniency
                        if (!IsInStrikePosition || teleportLockout <= 0)
                            PickNewAttackPosition();

                        // Once the lockout has expired the witch teleports on every such update
                        // even when already in strike position; the attack starts only when
                        // CanAttackNew allows it.
                        if (CanAttackNew)
                            return EnemyState.Attack;
                    }
                    break;
                case EnemyState.Attack:
                    beamAnimation.Update(elapsed);
                    beamMuzzleAnimation.Update(elapsed);
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        // When the tell ends the telegraph starts: the target becomes the player's
                        // current position, the angle runs from CastPoint toward it, and the end
                        // lies 900 units out, pulled in to the world hit point if the raycast
                        // meets something.
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(attackTellLoopAnimation);
                            rayAttackTell = RayTellTime;
                            rayTarget = GlobalShare.LocalPlayer.Position;
                            rayAngleMod = 0;
                            rayLastFXtime = 0;

                            rayAngle = CastPoint.AngleBetweenVectors(rayTarget);
                            Vector2 dir = Utility.RadiansToVector2(rayAngle);
                            rayEnd = CastPoint + (dir*900);

                            Point pt = Point.Zero;
                            if (GlobalShare.World.Raycast(new Point((int) CastPoint.X, (int) CastPoint.Y),
                                new Point((int) rayEnd.X, (int) rayEnd.Y), ref pt, (int) CastPoint.X, false, true, false, false))
                                rayEnd = new Vector2(pt.X, pt.Y);
                        }
                    }
                    else if (CurrentAnimation == attackTellLoopAnimation)
                    {
                        rayAttackTell -= elapsed;

                        // With RayTellTime at 0.2 this re-aims only while more than 0.1 seconds
                        // remain, so the line follows the player at first and holds still for the
                        // last 0.1 seconds before release.
                        if (rayAttackTell > RayTellTime - .1f)
                        {
                            rayTarget = GlobalShare.LocalPlayer.Position;
                            rayAngleMod = 0;
                            rayLastFXtime = 0;

                            rayAngle = CastPoint.AngleBetweenVectors(rayTarget);
                            Vector2 dir = Utility.RadiansToVector2(rayAngle);
                            rayEnd = CastPoint + (dir * 900);

                            Point pt = Point.Zero;
                            if (GlobalShare.World.Raycast(new Point((int)CastPoint.X, (int)CastPoint.Y),
                                new Point((int)rayEnd.X, (int)rayEnd.Y), ref pt, (int) CastPoint.X, false, true, false, false))
                                rayEnd = new Vector2(pt.X, pt.Y);
                        }

                        if (rayAttackTell <= 0)
                        {
                            PlayAnimation(attackAnimation);
                            FacePlayer();
                        }
                    }
                    else if (CurrentAnimation == attackAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            SoundHelper.PlayPositional(SoundNames.WITCH_BLAST_RELEASE, Position, .5f, 0, 400);
                            PlayAnimation(attackLoopAnimation);
                            // Zeroed so the 0.7-second beam length below counts from the release,
                            // not from entering Attack.
                            ElapsedStateTime = 0;
                        }
                    }
                    else if (CurrentAnimation == attackLoopAnimation)
                    {
                        // Recomputed each update from the current CastPoint toward the locked
                        // rayTarget; WrapAngle keeps the result within -π..π.
                        rayAngle = CastPoint.AngleBetweenVectors(rayTarget) + rayAngleMod;
                        rayAngle = MathHelper.WrapAngle(rayAngle);
                        Vector2 dir = Utility.RadiansToVector2(rayAngle);
                        Vector2 rayEnd2 = CastPoint + (900 * dir);

                        Point pt = Point.Zero;
                        bool blocked = GlobalShare.World.Raycast(new Point((int) CastPoint.X, (int) CastPoint.Y),
                            new Point((int) rayEnd2.X, (int) rayEnd2.Y), ref pt, (int) CastPoint.X, false, true, false, false);
                        if (blocked)
                            rayEnd = new Vector2(pt.X, pt.Y);
                        else
                            rayEnd = rayEnd2;
                        BeamHitcheck();

                        // Impact effects appear only where the beam is blocked, at most every 0.1
                        // seconds; the timer only counts down while above zero, so after an
                        // unblocked gap the next block shows them at once.
                        if (rayLastFXtime <= 0)
                        {
                            if (blocked)
                            {
                                GlobalShare.World.ParticleManager.AddDirtEffect(rayEnd);
                                GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, rayEnd);
                                GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, rayEnd);
                                rayLastFXtime = .1f;
                            }
                        }
                        else
                            rayLastFXtime -= elapsed;

                        // After 0.7 seconds of beam the recovery plays; when it ends the witch is
                        // held in Idle for 1.5 seconds.
                        if (ElapsedStateTime > 0.7f)
                            PlayAnimation(attackRecoverAnimation);
                    }
                    else if (CurrentAnimation == attackRecoverAnimation)
                        if (CurrentAnimation.IsFinished)
                        {
                            forceIdle = 1.5f;
                            return EnemyState.Idle;
                        }
                    break;
            }

            // inwards circles
            currentcircleSize = circles.Count;

            // Runs every update in every state, but only live circles change. percent is distance
            // / 200 taken before the move, so nearer circles move, spin and shrink less: at
            // distance 80, percent 0.4 gives a step of 1.4 + 1.2 = 2.6, 40% of the original spin
            // and size 2. A circle dies once under 6 units away.
            foreach (EnergyCircle c in circles)
            {
                if (c.Alive)
                {
                    currentcircleSize--;
                    float percent = c.CurrentDistance/200;
                    c.CurrentDistance = Utility.HeadToFloat(c.CurrentDistance, 0, 1.4f + (percent)*3);
                    c.RotationSpeed = c.OriginalRotationSpeed*percent;
                    c.Rotation += c.RotationSpeed;

                    // Past π the angle jumps to -π, keeping it within one turn.
                    if (c.Rotation > Math.PI)
                        c.Rotation = -MathHelper.Pi;

                    c.Position = Utility.GetVectorFromDistanceAndAngle(Position, c.CurrentDistance, c.Rotation);
                    c.Alpha = Utility.HeadToFloat(c.Alpha, .5f, .01f);

                    c.Size = c.OriginalSize*percent;

                    if (c.CurrentDistance < 6)
                        c.Alive = false;
                }
            }
            
            // Only the explicit returns above change state; base UpdateState is never called here.
            return State;
        }

        /// <summary>
        /// An afterimage left where the witch stood before a teleport, faded in UpdateState and
        /// drawn in Draw.
        /// </summary>
        private struct TrailEffect
        {
            public Vector2 Position { get; set; }
            public float Alpha { get; set; }
            public bool Flip { get; set; }
        }

        private List<TrailEffect> trail = new List<TrailEffect>();
        /// <summary>
        /// A new image is added only when none exist or the newest is at least RayWidth (8) units
        /// away, so repeated teleports from one spot don't stack images.
        /// </summary>
        private void AddTrail()
        {
            if (trail.Count <= 0 || Vector2.Distance(Position, trail[trail.Count - 1].Position) >= RayWidth)
                trail.Add(new TrailEffect
                {
                    Position = Position,
                    Alpha = 1,
                    Flip = Facing == Direction.Right
                });
        }

        private void BeamHitcheck()
        {
            // create polygon coordinates
            Vector2 axis = CastPoint - rayEnd;
            // The rectangle extends RayWidth / 2 = 4 units to each side of the ray. For a ray from
            // (0,0) to (100,0) the axis is (-100,0), the unit perpendicular (0,-1), and the
            // corners come out as (0,4), (0,-4), (100,-4), (100,4), in order around the rectangle.
            Vector2 perpendicular = new Vector2(-axis.Y, axis.X);
            perpendicular.Normalize();
            int size = RayWidth/2;
            Vector2 perpOffset = perpendicular*size;
            _beamPoly.Points[0] = CastPoint - perpOffset;
            _beamPoly.Points[1] = CastPoint + perpOffset;
            _beamPoly.Points[2] = rayEnd + perpOffset;
            _beamPoly.Points[3] = rayEnd - perpOffset;
            _beamPoly.Intialize();
            _beamPoly.IsColliding = false;

            // poly-poly check
            Polygon playerPoly = GlobalShare.LocalPlayer.HitPoly;
            Collisions.PolygonCollisionResult r = Collisions.PolygonCollision(_beamPoly, playerPoly);
            if (r.WillIntersect)
            {
                _beamPoly.IsColliding = true;
                // On overlap the point passed to Hit is the player's position minus the minimum
                // translation vector; damage is Scaling times the Attack1 MAT, truncated.
                Vector2 pushAmount = GlobalShare.LocalPlayer.Position - r.MinimumTranslationVector;
                GlobalShare.LocalPlayer.Hit(this, DamageType.Hit, (int)(Scaling * HitInfo[HitboxType.Attack1].MAT), pushAmount.ToPoint(), true);
            }
        }

        /// <summary>
        /// Pick a new position that doesn't collide
        /// </summary>
        public override void PickNewAttackPosition()
        {
            // The trail image and teleport sound are left at the old position before moving.
            AddTrail();
            SoundHelper.PlayPositional(SoundNames.WITCH_TELEPORT, Position, 0.25f, 0, 400);
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            // halfarc is π/5, so candidates lie 45 to 80 units from the player's last ground
            // position at angles from 6π/5 to 9π/5 (216° to 324°).
            float halfarc = MathHelper.Pi/5f;
            int tryCount = 30;
            while (tryCount > 0)
            {
                tryCount--;
                TargetPosition = Utility.RandomPointAroundPoint(GlobalShare.LocalPlayer.LastGroundPosition, 45, 80, MathHelper.Pi + halfarc, MathHelper.Pi*2 - halfarc);
                // A candidate is kept when PointCheckSimple is false both for it and for the beam
                // origin it would give, and it is more than 64 units from the player.
                if (!GlobalShare.World.PointCheckSimple(TargetPosition))
                {
                    Vector2 beamOrigin = attackLoopAnimation.GetReference(TargetPosition, "Beam", Facing == Direction.Right);
                    if (!GlobalShare.World.PointCheckSimple(beamOrigin) && Vector2.Distance(GlobalShare.LocalPlayer.Position, TargetPosition) > 64)
                        break;
                }
            }
            // If all 30 tries fail, the last candidate is still used.
            PositionF = TargetPosition;
            FacePlayer();
            teleportLockout = .5f;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // draw trail
            for (int i = trail.Count - 1; i > -1; i--)
                idleAnimation.Draw(spriteBatch, trail[i].Position, trail[i].Flip, 0, Color.White * trail[i].Alpha * 0.6f);

            // self
            base.Draw(spriteBatch);

            // aoe of inwards
            float finalRadius = currentcircleSize*4 + Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds*5))*10;
            foreach (EnergyCircle c in circles)
            {
                if (c.Alive)
                {
                    // Each live circle is drawn with a radius of its size plus a pulse of up to 2
                    // that follows |sin(5t)| of total game time.
                    finalRadius = c.Size + Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5)) * 2;
                    spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture,
                     new Rectangle((int)(c.Position.X - finalRadius), (int)(c.Position.Y - finalRadius), (int)(finalRadius * 2), (int)(finalRadius * 2)),
                     Database.TextureAtlas["misc/circle"].SrcRect,
                     Color.White * c.Alpha);
                }
            }

            // the beam
            if (IsAlive && State == EnemyState.Attack) 
            {
                if (CurrentAnimation == attackTellLoopAnimation || CurrentAnimation == attackAnimation)
                {
                    int rayWidth = 6;
                    // The telegraph line widens as the countdown runs: width is 8 minus the
                    // truncated fraction of RayTellTime left times 8, so 0.15 left gives 8 - 6 =
                    // 2, 0.05 left gives 6, and once the countdown passes zero during the release
                    // it is 8.
                    rayWidth = (8 - (int)((rayAttackTell / RayTellTime) * 8));
                    Brushes.Brush.DrawLine(GlobalShare.WhitePixel, spriteBatch, CastPoint, rayEnd, Color.White * 0.4f, rayWidth);
                }

                if (CurrentAnimation == attackLoopAnimation)
                {
                    float dist = Vector2.Distance(CastPoint, rayEnd);
                    float currentDist = beamAnimation.Info.FrameSize.Y;
                    float angle = CastPoint.AngleBetweenVectors(rayEnd);
                    Vector2 dir = rayEnd - CastPoint;
                    dir.Normalize();
                    // Beam sprites are tiled along the ray one frame height apart, starting one
                    // frame height out and turned a quarter turn past the ray angle; the do-while
                    // draws at least one and the last may overshoot rayEnd. With a 50-unit ray and
                    // 16-unit frames, segments sit at 16, 32, 48 and 64.
                    do
                    {
                        Vector2 castHead = CastPoint + (dir * currentDist);
                        beamAnimation.Draw(spriteBatch, castHead, false, angle + MathHelper.PiOver2, Color.White);

                        if (currentDist >= dist)
                            break;

                        currentDist += beamAnimation.Info.FrameSize.Y;
                    }
                    while (true);

                    beamMuzzleAnimation.Draw(spriteBatch, CastPoint, Facing == Direction.Right, 0, Color.White * 0.6f);
                }

                if (GlobalShare.Debug)
                    _beamPoly.Draw(GlobalShare.WhitePixel, spriteBatch, Color.Blue);
            }
        }
    }
}
