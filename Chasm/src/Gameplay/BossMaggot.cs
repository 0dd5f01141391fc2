/*
 * Drives a segmented worm boss made of a head point and eight chained body parts. Each frame the
 * head is steered toward a target position, and the parts follow it through repeated
 * link-constraint solving. The constructor builds three attack combos from five shared patterns,
 * plus the intro and death sequences. LoadAnimations must run before Update and the collision
 * checks, because it sets the head polygon and fills a pool of ten puddle hazards. Initialize then
 * lays out the body, places the boss past the room's right edge, finds the floor and starts the
 * intro. Player and rectangle collisions test the head polygon first, then each part's polygon at
 * its live transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Chasm.Gameplay.BossPatterns;

namespace Chasm.Gameplay
{
    [ScriptEntity(true)]
	[Category("Catacombs")]
    public class BossMaggot : Boss
    {
        /// <summary>
        /// Number of segments. The animation switch in Initialize and the shorter rest lengths for
        /// indexes 6 and 7 assume exactly eight.
        /// </summary>
        public const int Bodylength = 8;
        /// <summary>
        /// Default rest length in pixels between neighbouring segments. ResetBody also spaces parts
        /// by this amount, so part 2 sits 3 × 23 = 69 pixels behind the head.
        /// </summary>
        private const float MaxDistance = 23;
        public const float maxFlameTime = 0.3f;

        /// 1.3 = tight
        /// 1.0 = normal
        /// 0.7 = loose
        /// 0.4 = really loose
        /// 0 = fluid
        private const float Stiffness = 1.3f;

        readonly DeathSequence _deathSequence;
        /// <summary>
        /// Countdown in seconds between ground-dust bursts in UpdateFX. It is reset to 0.15
        /// whenever a burst spawns.
        /// </summary>
        float _dustFxTimer;
        readonly IntroSequence _introSequence;
        /// <summary>
        /// Fixed pool of puddle hazards filled in LoadAnimations. AddPuddle reuses entries instead
        /// of growing the list.
        /// </summary>
        readonly List<PuddleInfo> _puddles = new List<PuddleInfo>();
        /// <summary>
        /// Backing field for TargetPosition, whose setter also resets the movement state.
        /// </summary>
        Vector2 _targetPosition;
        /// <summary>
        /// Contact damage stat, copied from the first HitInfo entry in Initialize.
        /// </summary>
        float bodyDamage;
        public Animation2D ChompAnimationLoop;
        public float CurrentSpeed;
        /// <summary>
        /// Makes DeathSequence call _deathSequence.Enter only once per death. Initialize clears it
        /// again.
        /// </summary>
        bool deathInitialized;
        public SpriteEffects effects;
        /// <summary>
        /// Limits facing updates in Update to about once per second. Setting TargetPosition puts it
        /// at 2, so the next Update re-checks facing at once.
        /// </summary>
        float elapsedTime;
        /// <summary>
        /// Total live time. Body part i starts its animation once this passes i × 0.2 seconds.
        /// </summary>
        float ElapsedTime;
        /// <summary>
        /// Floor height under the room centre, found in Initialize. UpdateFX spawns dust only near
        /// this line.
        /// </summary>
        public float GroundY;
        public Animation2D Head;
        /// <summary>
        /// Normalized direction from the boss to TargetPosition, recomputed by HeadToPosition and
        /// read by UpdateBody.
        /// </summary>
        public Vector2 heading;
        /// <summary>
        /// First polygon of the head animation. It is set in LoadAnimations and moved to the boss
        /// transform in every Update.
        /// </summary>
        private Polygon headPoly;
        public bool Loaded;
        /// <summary>
        /// True while steering toward TargetPosition. HeadToPosition clears it once the head is
        /// within DistanceCheck pixels.
        /// </summary>
        public bool moving;
        public Action PlayHead;
        public readonly List<WormPart> BodyParts = new List<WormPart>();
        /// <summary>
        /// Anchor that part 0 hangs from. UpdateBody copies the boss position into it before the
        /// constraints are solved.
        /// </summary>
        public readonly PointMass HeadPoint = new PointMass();

        /// <summary>
        /// Radius in pixels within which HeadToPosition counts the target as reached.
        /// </summary>
        public int DistanceCheck = 10;
        public float Turnspeed = 0.08f;
        /// <summary>
        /// When false, Draw skips the body, the head and the combo visuals, but puddles are still
        /// drawn.
        /// </summary>
        public bool ShowBodyParts = true;
        /// <summary>
        /// When set and the boss is not moving, Update still runs UpdateRotation on the head point
        /// and every part, without moving them.
        /// </summary>
        public bool UpdateRotation = true;
        Vector2 targetOffset;
        /// <summary>
        /// Set by HeadToPosition on arrival and cleared whenever TargetPosition is assigned.
        /// </summary>
        public bool TargetReached;
        /// <summary>
        /// Backing field for IsAlive. It is cleared only after the death sequence finishes, just
        /// before Kill.
        /// </summary>
        private bool _isalive;
        /// <summary>
        /// Gates HeadToPosition. When false, the head stops steering even while moving is set, but
        /// the body constraints still solve.
        /// </summary>
        public bool updatePosition;

        public BossMaggot()
        {
            InitializeBody(0, 0);

            // The boss is flagged as airborne and free of gravity and walls, since its position
            // comes from UpdateHeading.
            IsGroundEnemy = false;
            IgnoreGravity = true;
            IgnoreWalls = true;
            IsForeground = true;
            KillOverride = true;

            // Both sequences keep this boss. They are created once here and entered again on each
            // Initialize or death.
            _introSequence = new IntroSequence(this);
            _deathSequence = new DeathSequence(this);

            // Each pattern object is shared across combos; chop, for example, appears in all three
            // and twice in the first. Any state a pattern keeps therefore carries over between its
            // uses.
            var chop = new ChompAttack(this);
            var dash = new DashAttack(this);
            var bh = new BulletHell(this);
            var spit = new SpitAttack(this);
            var lazer = new LazerBlast(this);

            Patterns.Add(new PatternCombo(new List<BossPattern> { bh, chop, chop, lazer }));
            Patterns.Add(new PatternCombo(new List<BossPattern> { dash, spit, chop, dash }));
            Patterns.Add(new PatternCombo(new List<BossPattern> { dash, bh, chop, spit, lazer }));

            Speed = 2f;

            // Delegate that restores the head animation when invoked.
            PlayHead = () => PlayAnimation(Head);
        }

        /// <summary>
        /// Moves the boss into the Dead state once HP drops below 1.
        /// </summary>
        public void PatternCheckHealth()
        {
            if (HPLow)
                ChangeState(EnemyState.Dead);
        }

        /// <summary>
        /// Spawns 30 falling dirt pixels at y 32, at random x between 64 and 316. Each picks one of
        /// two browns at random and falls with a downward velocity of 2.2.
        /// </summary>
        public void AddCeilingDust()
        {
            for (int i = 0; i < 30; i++)
            {
                Color color = 0.RandomBetween(2) == 0 ? new Color(123, 68, 25) : new Color(83, 43, 15);
                GlobalShare.World.ParticleManager.AddPixel(new Vector2(64.RandomBetween(316), 32), color, new Vector2(0, 2.2f), 0f.RandomBetween(1f), 0f, false);
            }
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Falls back to 500 HP when the spawn data gives less than 100.
            if (HP < 100)
                HP = 500;
            UpdateFlip = true;
            Loaded = true;
            // Clears old segments and head links, so a re-initialized boss does not add links on
            // top of the previous body.
            BodyParts.Clear();
            HeadPoint.CleareLinks();
            _isalive = true;
            IsForeground = false;
            deathInitialized = false;
            ShowBodyParts = true;
            UpdateRotation = true;
            // Chains each part to the previous one, with part 0 attached to HeadPoint at rest
            // length 15. Parts 6 and 7 use shorter lengths (15 and 10), which pulls the tail
            // tighter.
            for (int i = 0; i < Bodylength; i++)
            {
                float min = MaxDistance;
                if (i == 6) min = 15;
                if (i == 7) min = 10;
                var wormPart = new WormPart();
                if (i != 0) wormPart.AttachTo(BodyParts[i - 1], min, Stiffness);
                if (i == 0) wormPart.AttachTo(HeadPoint, 15, Stiffness);
                BodyParts.Add(wormPart);
            }

            // Picks each segment's sprite by index: body sprites for indexes 0–4, with body1
            // reused at 3 and 4, and tail sprites for 5–7.
            for (int i = 0; i < Bodylength; i++)
            {
                Animation2D animation = null;
                switch (i)
                {
                    case 0:
                        animation = Database.GetAnimationPooled("boss_catakiller_body1");
                        break;
                    case 1:
                        animation = Database.GetAnimationPooled("boss_catakiller_body2");
                        break;
                    case 2:
                        animation = Database.GetAnimationPooled("boss_catakiller_body3");
                        break;
                    case 3:
                        animation = Database.GetAnimationPooled("boss_catakiller_body1");
                        break;
                    case 4:
                        animation = Database.GetAnimationPooled("boss_catakiller_body1");
                        break;
                    case 5:
                        animation = Database.GetAnimationPooled("boss_catakiller_tail1");
                        break;
                    case 6:
                        animation = Database.GetAnimationPooled("boss_catakiller_tail2");
                        break;
                    case 7:
                        animation = Database.GetAnimationPooled("boss_catakiller_tail3");
                        break;
                }

                BodyParts[i].Animation = animation;
            }
            
            // Places the boss 100 pixels past the right edge at floor level and aims it at the
            // left edge, 50 pixels below the bottom, so its first run crosses the room.
            PositionF = new Vector2(RoomBounds.Right + 100, RoomBounds.Bottom);
            TargetPosition = new Vector2(RoomBounds.Left, RoomBounds.Bottom + 50);

            // Lays the parts in a vertical line below the head using the rest lengths; part 1, for
            // example, lands at y + 23 × 2 = 46. ResetBody then re-lays them along the heading.
            HeadPoint.Intialize(Position.X, Position.Y);
            for (int i = 0; i < Bodylength; i++)
            {
                float min = MaxDistance;
                if (i == 0) min = 15;
                else if (i == 6) min = 15;
                else if (i == 7) min = 10;
                BodyParts[i].Intialize(Position.X, Position.Y + (min * (i + 1)));
                BodyParts[i].Scale = 1;
            }

            ResetBody();
            updatePosition = true;
            CurrentSpeed = 4;
            // Turnspeed is set to 0.3, overriding the 0.08 field default.
            Turnspeed = 0.3f;
            PlayAnimation(Head);
            moving = false;
            bodyDamage = HitInfo[0].MAT;
            // Room centre in pixels, using 16-pixel collision tiles and integer halving; a width
            // of 25 tiles gives 12 × 16 = 192. A downward search from this point finds the floor.
            var worldMid = new Vector2(GlobalShare.World.CurrentRoom.Template.CollisionMapWidth / 2 * 16, GlobalShare.World.CurrentRoom.Template.CollisionMapHeight / 2 * 16);
            var collision = GlobalShare.World.FindCollision(GlobalShare.World.CurrentRoom, worldMid, Direction.Down, 0, true, true);
            // Requires the downward search to find ground, because Value is read from the nullable
            // result.
            GroundY = collision.Value.Y;
			
			// The intro starts last, after position, body and floor are all set.
			_introSequence.Enter();
        }

        public void CameraShake(float amount)
        {
            AddCeilingDust();
            GlobalShare.Camera.CameraShake(amount);
            SoundHelper.Play(SoundNames.CATAKILLER_RUMBLE_TELL, 1f, 0.5f);
        }

        /// <summary>
        /// Walks the current frame's hitboxes in order and stops at the first one that overlaps r.
        /// Attack-type boxes (Type at or above Attack1) are skipped unless includeAttackHitboxes is
        /// set. Stat comes from HitInfo indexed by the hitbox type. A frame with no hitboxes
        /// returns an empty result that is not a hit.
        /// </summary>
        public override HitResult CheckAnimationCollision(Animation2D animation, Vector2 postion, Rectangle r, bool includeAttackHitboxes, bool ignoreRotation = false, float scale = 1f)
        {
            var hitInfo = new HitResult();
            if (animation != null && animation.Info != null && animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
            {
                for (int i = 0; i < animation.Info.Hitboxes[animation.CurrentFrame].Count; i++)
                {
                    if (!includeAttackHitboxes && animation.Info.Hitboxes[animation.CurrentFrame][i].Type >= HitboxType.Attack1)
                        continue;
                    Rectangle pR = animation.Info.Hitboxes[animation.CurrentFrame][i].GetTranslated(postion, false, 0, 0, scale);
                    // Overlap is overwritten on every box, so a miss on the last box leaves it at
                    // Rectangle.Empty.
                    Rectangle.Intersect(ref pR, ref r, out hitInfo.Overlap);

                    if (hitInfo.Overlap != Rectangle.Empty)
                    {
                        hitInfo.Stat = HitInfo[animation.Info.Hitboxes[animation.CurrentFrame][i].Type];
                        hitInfo.IsHit = true;
                        break;
                    }
                }
            }

            return hitInfo;
        }

        protected override bool CheckForPlayerHits()
        {
            // Puddles damage the player before the HP and alive check below, so they still hurt
            // the player after the boss is low or dead.
            foreach (PuddleInfo info in _puddles)
            {
                if (info.IsAlive)
                {
                    HitResult hit = CheckAnimationCollision(info.Animation, info.Position, GlobalShare.LocalPlayer.HitBox, false);
                    if (hit.IsHit)
                        GlobalShare.LocalPlayer.Hit(this, DamageType.None, this.SpawnData.ProjectileDamage1, hit.Overlap.Center, false, false, false);
                }
            }

            if (HPLow || !IsAlive)
                return false;
            var collision = new Vector2();
            // Touch flags are cleared every check, so DrawHitboxes highlights only the part that
            // hit this frame.
            foreach (var worm in BodyParts)
            {
                worm.IsTouching = false;
            }
            // The head is tested first. Body polygons are tested only if the head misses, and the
            // first part that touches ends the search.
            if (!IsPolyTouchingPlayer(headPoly, ref collision))
            {
                foreach (WormPart part in BodyParts)
                {
                    // The part's polygon is moved to the part's position, rotation, scale and flip
                    // just before each test.
                    var poly = ((List<Polygon>)part.Animation.Info.Polygones[0])[0];
                    poly.Transform.Position = part.Position; ;
                    poly.Transform.Rotation = part.Rotation;
                    poly.Transform.Scale = part.Scale;
                    poly.Transform.Flip = (effects == SpriteEffects.FlipHorizontally);
                    if (IsPolyTouchingPlayer(poly, ref collision))
                    {
                        part.IsTouching = true;
                        HitPlayer(HitInfo[0], collision.ToPoint());
                        return true;
                    }
                }
            } else
            {
                HitPlayer(HitInfo[0], collision.ToPoint());
                return true;
            }
            return false;
        }

        /// <summary>
        /// All damage is ignored until the intro has finished.
        /// </summary>
        public override bool Hit(DamageInfo info)
        {
            if (!IntroFinished)
                return false;
            return base.Hit(info);
        }

        /// <summary>
        /// Any live puddle whose hitbox overlaps r is killed as a side effect. The method then
        /// returns the head overlap, or else the first overlapping part's result, or else the empty
        /// result from the last part tested.
        /// </summary>
        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            foreach (PuddleInfo info in _puddles)
            {
                if (info.IsAlive)
                {
                    HitResult hit = CheckAnimationCollision(info.Animation, info.Position, r, false);

                    if (hit.IsHit)
                        info.Kill();
                }
            }
            var result = IsPolyTouchingRect(headPoly, r);
            if (result.Overlap == Rectangle.Empty)
            {
                foreach (WormPart part in BodyParts)
                {
                    var poly = ((List<Polygon>)part.Animation.Info.Polygones[0])[0];
                    poly.Transform.Position = part.Position; ;
                    poly.Transform.Rotation = part.Rotation;
                    poly.Transform.Scale = part.Scale;
                    poly.Transform.Flip = (effects == SpriteEffects.FlipHorizontally);
                    result = IsPolyTouchingRect(poly, r);
                    if (result.Overlap != Rectangle.Empty)
                        break;
                }
            }
            return result;
        }

        protected override bool IntroSequence(float elapsed)
        {
            var finished = _introSequence.Update(elapsed);
            return finished;
        }

        /// <summary>
        /// The death sequence is entered on the first call and updated every frame after that. When
        /// it reports done, the boss is marked dead and killed with a zero-damage cut credited to
        /// the local player.
        /// </summary>
        protected override bool DeathSequence(float elapsed)
        {
            if (!deathInitialized)
            {
                deathInitialized = true;
                _deathSequence.Enter();
            }

            if (_deathSequence.Update(elapsed))
            {
                _isalive = false;
                Kill(new DamageInfo(GlobalShare.LocalPlayer, 0, DamageType.Cut));
                return true;
            }
            return false;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            _deathSequence.LoadAnimation();
            Head = Database.GetAnimationPooled("boss_catakiller_head");

            ChompAnimation = Database.GetAnimationPooled("boss_catakiller_chomp");
            ChompAnimationLoop = Database.GetAnimationPooled("boss_catakiller_chomp_loop");

            headPoly = ((List<Polygon>)Head.Info.Polygones[0])[0];

            _puddles.Clear();
            // Ten puddles is the cap on live puddles; once all are in use, AddPuddle recycles one.
            for (int i = 0; i < 10; i++)
            {
                Animation2D anim = Database.GetAnimationPooled("maggot_walk");
                _puddles.Add(new PuddleInfo(anim));
            }
            IdleAnimation = Head;
        }

        /// <summary>
        /// Puts the head at the boss position and lines all parts up behind it, opposite the
        /// heading, 23 pixels apart. With the target due left, heading (-1,0) puts part 0 at x + 23
        /// and part 7 at x + 184. If the target equals the position, the heading stays zero, so
        /// every part lands on the head and Rotation becomes 0.
        /// </summary>
        public void ResetBody()
        {
            var heading = TargetPosition - Position;
            if (heading != Vector2.Zero)
                heading.Normalize();

            HeadPoint.Intialize(Position.X, Position.Y);
            for (int i = 0; i < Bodylength; i++)
            {
                BodyParts[i].Intialize(Position - (heading * (MaxDistance * (i + 1))));
            }
            Rotation = (float)Math.Atan2(heading.Y, heading.X);
        }

        /// <summary>
        /// Re-initializes the head at the boss position and each part where it already is. This
        /// keeps the current body shape, whereas ResetBody straightens it.
        /// </summary>
        public void SoftRestBody()
        {

            HeadPoint.Intialize(Position.X, Position.Y);
            for (int i = 0; i < Bodylength; i++)
            {
                BodyParts[i].Intialize(BodyParts[i].Position.X, BodyParts[i].Position.Y);
            }
        }

        protected void HeadToPosition(float elapsed)
        {
            if (!updatePosition)
                return;
            heading = TargetPosition - Position;
            if (heading != Vector2.Zero)
                heading.Normalize();
            UpdateHeading(heading);
            if (Vector2.Distance(TargetPosition, Position) < DistanceCheck)
            {
                TargetReached = true;
                moving = false;
            }
        }

        /// <summary>
        /// Any assignment, even of the same value, restarts movement, clears TargetReached and
        /// forces a facing re-check on the next Update.
        /// </summary>
        public Vector2 TargetPosition { get { return _targetPosition; }
            set {
                TargetReached = false;
                _targetPosition = value;
                moving = true;
                elapsedTime = 2;
            }
        }

        /// <summary>
        /// Takes the first dead puddle it finds; until then, live entries compete on Elapsed, so
        /// with all alive the oldest is reused. The lifetime passed to Show is a random value
        /// between 2 and 5 seconds. Show may decline when no ground lies just below pos.
        /// </summary>
        public void AddPuddle(Vector2 pos)
        {
            float elap = 0f;
            PuddleInfo active = null;
            foreach (PuddleInfo info in _puddles)
            {
                if (!info.IsAlive)
                {
                    active = info;
                    break;
                }
                if (info.Elapsed > elap)
                {
                    elap = info.Elapsed;
                    active = info;
                }
            }
            active.Show(pos, 2.RandomBetween(5));
        }

        /// <summary>
        /// Turns Rotation toward the heading's angle through Utility.CurveAngle with Turnspeed,
        /// using the exact angle if the result is NaN. It then moves PositionF by CurrentSpeed
        /// pixels along the new facing, once per call and not scaled by elapsed; CurrentSpeed 4
        /// gives 4 pixels per update.
        /// </summary>
        private void UpdateHeading(Vector2 heading)
        {
            float targetAngle = (float)Math.Atan2(heading.Y, heading.X);
            Rotation = Utility.CurveAngle(Rotation, targetAngle, Turnspeed);
            if (Single.IsNaN(Rotation))
                Rotation = targetAngle;
            Vector2 forward = Utility.RadiansToVector2(Rotation);
            Velocity = forward * (CurrentSpeed);
            PositionF += Velocity;
        }

        /// <summary>
        /// Steers the head if asked, pins HeadPoint to the boss position, then solves the
        /// constraints before updating the point physics and then the part rotations.
        /// </summary>
        public void UpdateBody(float elapsed, bool headToPosition)
        {
            if (headToPosition)
            {
                HeadToPosition(elapsed);
                //I do this to make sure the head does not go into the wall,
                // head wider than other bodies.
                if (heading.X < 0 && heading.Y <= 0)
                    targetOffset = new Vector2(0, 5);
                else if (heading.X < 0 && heading.Y > 0)
                    targetOffset = new Vector2(12, 5);
                else
                    targetOffset = Vector2.Zero;
            }

            HeadPoint.x = Position.X;
            HeadPoint.y = Position.Y;

            // Twenty passes over all eight links let each correction travel further down the chain
            // within one frame.
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < BodyParts.Count; j++)
                {
                    BodyParts[j].SolveConstraints();
                }
            }

            HeadPoint.Update(elapsed);

            for (int i = 0; i < BodyParts.Count; i++)
            {
                BodyParts[i].Update(elapsed);
            }

            for (int i = 0; i < BodyParts.Count; i++)
            {
                BodyParts[i].UpdateRotation(elapsed);
            }
        }

        /// <summary>
        /// Every 0.15 seconds, spawns at most two dust bursts where the worm meets the floor. One
        /// comes from the head when it is between 32 pixels above and 92 below GroundY; with
        /// GroundY 400, a head at y 380 qualifies. The rest come from parts within 10 pixels of the
        /// floor. If nothing is near the floor, the timer stays at zero and the check repeats next
        /// frame.
        /// </summary>
        public void UpdateFX(float elapsed)
        {
            int numFXLeft = 2;
            if (_dustFxTimer <= 0)
            {
                Vector2 pos = PositionF;
                if ((pos.Y + 32 > GroundY) && pos.Y - 92 < GroundY)
                {
                    var targetPos = new Vector2(pos.X + Utility.RandomBetween(-30, 30), GroundY);
                    GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("cata_dust", targetPos);
                    _dustFxTimer = 0.15f;
                    numFXLeft--;
                }

                foreach (WormPart part in BodyParts)
                {
                    if (numFXLeft <= 0)
                        break;

                    Vector2 partPos = part.Position;
                    if (partPos.Y + 10 > GroundY && partPos.Y - 10 < GroundY)
                    {
                        var targetPos = new Vector2(partPos.X + Utility.RandomBetween(-40, 40), GroundY);
                        GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("cata_dust", targetPos);
                        _dustFxTimer = 0.15f;
                        numFXLeft--;
                    }
                }
            }
            else
                _dustFxTimer -= elapsed;
        }

        /// <summary>
        /// Puddles update every frame, even after death. While alive, a moving boss drives the
        /// whole body and the dust, while a still one only updates rotations if UpdateRotation is
        /// set. Part animations then start staggered, and ForceFlip or the target direction sets
        /// the facing. The head polygon follows the boss.
        /// </summary>
        public override bool Update(float elapsed)
        {
            UpdateDebugValues();
            //pool update FX
            foreach (PuddleInfo info in _puddles)
            {
                info.Update(elapsed);
            }

            if (!IsAlive)
                return base.Update(elapsed);
            ElapsedTime += elapsed;
            if (moving)
            {
                UpdateBody(elapsed, true);
                UpdateFX(elapsed);
            } else if (UpdateRotation)
            {
                HeadPoint.UpdateRotation(elapsed);
                for (int i = 0; i < BodyParts.Count; i++)
                {
                    BodyParts[i].UpdateRotation(elapsed);
                }
            }

            for (int i = 0; i < BodyParts.Count; i++)
            {
                // Part i waits until ElapsedTime passes i × 0.2 seconds; the tail part 7, for
                // example, starts after 1.4 seconds.
                if (!BodyParts[i].Animation.IsPlaying && ElapsedTime > (i * 0.2f))
                {
                    BodyParts[i].Animation.Play();
                }
                BodyParts[i].Animation.Update(elapsed);
            }

            // Any ForceFlip other than None sets the facing every frame: NotVert means unflipped,
            // and any other value means flipped.
            if (ForceFlip != ForceFlip.None)
            {
                if (ForceFlip == Gameplay.ForceFlip.NotVert)
                    effects = SpriteEffects.None;
                else
                    effects = SpriteEffects.FlipHorizontally;
            }

            headPoly.Transform.Position = Position;
            headPoly.Transform.Rotation = Rotation;
            headPoly.Transform.Flip = (effects == SpriteEffects.FlipHorizontally);

            // With ForceFlip None, the facing is re-checked against the target's X once
            // elapsedTime reaches 1 second, and the timer then restarts.
            if (UpdateFlip)
            {
                if (ForceFlip == Gameplay.ForceFlip.None)
                {
                    if (elapsedTime >= 1)
                    {
                        if (TargetPosition.X < Position.X)
                        {
                            effects = SpriteEffects.FlipHorizontally;
                        }
                        else
                        {
                            effects = SpriteEffects.None;
                        }

                        elapsedTime = 0;
                    }
                    else
                    {
                        elapsedTime += elapsed;
                    }
                }
            }

            return base.Update(elapsed);
        }

        /// <summary>
        /// Pushes movement, target, per-part rotation and current-pattern values to the debug
        /// overlay, only when GlobalShare.Debug is on.
        /// </summary>
        private void UpdateDebugValues()
        {
            if (GlobalShare.Debug)
            {
                GlobalShare.DebugDrawer.ShowValue("Maggot", "Speed", Speed);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "HP", HP);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "CurrentSpeed", CurrentSpeed);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "Heading", heading);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "Position", String.Format("X:{0} Y:{1}", (int)Position.X, (int)Position.Y));
                GlobalShare.DebugDrawer.ShowValue("Maggot", "TargetPosition", String.Format("X:{0} Y:{1}", (int)TargetPosition.X, (int)TargetPosition.Y));
                GlobalShare.DebugDrawer.ShowValue("Maggot", "Moving?", moving);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "UpdatePos?", updatePosition);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "TargetReached?", TargetReached);
                GlobalShare.DebugDrawer.ShowValue("Maggot", "Intro?", !IntroFinished);
                for (int i = 0; i < BodyParts.Count; i++)
                {
                    WormPart part = BodyParts[i];
                    GlobalShare.DebugDrawer.ShowValue("Maggot", "Rot"+(i+1), part.Rotation);
                }
                if (CurrentCombo != null)
                {
                    if (CurrentCombo.CurrentPattern != null)
                    {
                        string name = CurrentCombo.CurrentPattern.GetType().Name;
                        GlobalShare.DebugDrawer.ShowValue("Maggot", "Pattern?", name);
                    }
                    else
                    {
                        GlobalShare.DebugDrawer.ShowValue("Maggot", "Pattern?", "NULL");
                    }
                }
                else
                {
                    GlobalShare.DebugDrawer.ShowValue("Maggot", "Pattern?", "Combo is null");
                }
            }
        }

        /// <summary>
        /// Draws the head polygon and each part's polygon at its live transform, marking parts
        /// flagged by CheckForPlayerHits as colliding, with red markers at the positions.
        /// </summary>
        protected override void DrawHitboxes(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawPosition(Position, Color.Red);
            headPoly.Draw(GlobalShare.WhitePixel, spriteBatch, Color.White * 0.4f);

            foreach (WormPart part in BodyParts)
            {
                var poly = ((List<Polygon>)part.Animation.Info.Polygones[0])[0];
                poly.Transform.Position = part.Position; ;
                poly.Transform.Rotation = part.Rotation;
                poly.Transform.Scale = part.Scale;
                poly.Transform.Flip = (effects == SpriteEffects.FlipHorizontally);
                poly.IsColliding = part.IsTouching;
                poly.Draw(GlobalShare.WhitePixel, spriteBatch, Color.White * 0.4f);
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int) part.Position.X - 1, (int) part.Position.Y - 1, 2, 2), Color.Red);
            }
        }

        /// <summary>
        /// In the Dead state, only the death sequence is drawn. Otherwise the body is drawn, then
        /// the head animation on top, then the combo visuals, all inside the flash effect. Puddles
        /// are drawn after the boss, and also once IsAlive is false.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (GlobalShare.MaggotDebug)
            {
                DrawHitboxes(spriteBatch);
            }
            if (IsAlive)
            {
                if (State == EnemyState.Dead)
                {
                    _deathSequence.Draw(spriteBatch);
                    return;
                }
                if (ShowBodyParts)
                {
                    Color color = Color.White;
                    FlashEffectStart(spriteBatch);
                    // Drawn from the tail at index 7 to the front, so segments nearer the head
                    // overlap later ones. Positions are snapped to whole pixels.
                    for (int i = Bodylength - 1; i >= 0; i--)
                    {
                        Color col = color;
                        Vector2 pos = BodyParts[i].Position;
                        BodyParts[i].Animation.Draw(spriteBatch, new Vector2((int)pos.X, (int)pos.Y), effects, Vector2.Zero, BodyParts[i].Rotation, col, BodyParts[i].Scale);
                        if (GlobalShare.Debug)
                            spriteBatch.DrawPosition(BodyParts[i].Position, Color.Red);
                    }
                    if (!Active)
                        return;
                    if (GlobalShare.Debug)
                        spriteBatch.DrawRectangle(RoomBounds, Color.CornflowerBlue, false);
                    if (IsVisible)
                    {
                        Color col = color;
                        if (CurrentAnimation != null)
                            CurrentAnimation.Draw(spriteBatch, Position, effects, Vector2.Zero, Rotation, col);
                    }

                    if (CurrentCombo != null)
                        CurrentCombo.Draw(spriteBatch);
                    FlashEffectEnd(spriteBatch);
                }
            }
            //pool draw code
            foreach (PuddleInfo info in _puddles)
            {
                info.Draw(spriteBatch);
            }
        }

        public Animation2D ChompAnimation { get; set; }

        public bool HPLow { get { return HP < 1; } }
        public override bool IsAlive { get { return _isalive; } }

        public bool UpdateFlip { get; set; }

        public ForceFlip ForceFlip { get; set; }

        /// <summary>
        /// One pooled ground hazard. It slides sideways at a random speed until its lifetime runs
        /// out or a hit kills it, and Kill spawns a blood effect.
        /// </summary>
        class PuddleInfo
        {
            public readonly Animation2D Animation;
            public float Elapsed;
            public bool IsAlive;
            public Vector2 Position;
            float _maxElapsed;
            float speed;

            public PuddleInfo(Animation2D animation)
            {
                Animation = animation;
            }

            /// <summary>
            /// Spawns only when PointCheckSimple reports the point one pixel below as solid;
            /// otherwise the puddle is left as it was. Speed is a random 0.05 to 0.2 pixels per
            /// update, left or right at even odds.
            /// </summary>
            public void Show(Vector2 position, float maxElapsed)
            {
                if (!GlobalShare.World.PointCheckSimple(position.Add(0, 1), false, false, false))
                    return;
                speed = 0.05f.RandomBetween(0.2f);
                if (Utility.Random5050())
                {
                    speed = -speed;
                }
                Position = new Vector2(position.X, position.Y);
                IsAlive = true;
                Animation.Play();
                Elapsed = 0;
                _maxElapsed = maxElapsed;
            }

            public void Update(float elapsed)
            {
                if (!IsAlive)
                    return;

                // Drift is applied once per update call, not scaled by elapsed.
                Position += new Vector2(speed, 0f);

                Animation.Update(elapsed);
                Elapsed += elapsed;
                if (Elapsed > _maxElapsed)
                {
                    Kill();
                }
            }

            public void Draw(SpriteBatch sb)
            {
                if (!IsAlive)
                    return;
                Animation.Draw(sb, Position);
                if (GlobalShare.Debug)
                    sb.DrawPosition(Position, Color.Red);
            }

            /// <summary>
            /// Also called from HitTest when an overlap hits the puddle. It spawns a blood effect
            /// in a 5 × 5 box around the position every time it runs.
            /// </summary>
            public void Kill()
            {
                IsAlive = false;
                GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int) Position.X - 2, (int) Position.Y - 2, 5, 5), 15, new Color(167, 237, 0), new Color(74, 185, 7));
            }
        }
    }
}
