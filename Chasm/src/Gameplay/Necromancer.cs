/*
 * Drives a ranged caster that summons Spectres, fires a sweeping beam, and teleports away when the
 * player gets close. Each state's setup is in EnterState, and UpdateState picks the next state
 * from its timers, cooldowns and player checks. Each cooldown counts down only while the enemy is
 * outside the state it gates, so its length starts when that state ends. The summon and beam are
 * built from separate animations (spawn effect, muzzle flash) that this class updates and draws
 * itself. BeamHitcheck turns the current ray into a thin polygon and hits the player when it
 * overlaps their hit polygon.
 */
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics.Brushes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Necromancer : Spawner
    {

        protected Animation2D HitAnimation;
        protected Animation2D IdleAnimation;
        protected Animation2D WalkAnimation;
        protected Animation2D ResurrectAnimation;
        protected Animation2D ResurrectLoopAnimation;
        protected Animation2D AttackBeginAnimation;
        protected Animation2D AttackTellAnimation;
        protected Animation2D AttackLoopAnimation;
        protected Animation2D AttackEndAnimation;
        protected Animation2D DisappearAnimation;
        protected Animation2D ReappearAnimation;
        protected Animation2D muzzleFlashAnimation;
        protected Animation2D spawnAnimation;

        /// <summary>
        /// Seconds left before a summon, a ray blast or a teleport is allowed again; each is set on
        /// entering its state.
        /// </summary>
        private float _stayInIdle;
        private float _attackTime;
        private float _cooldownSummon;
        private float _cooldownRayBlast;
        private float _cooldownTeleport;
        private float _blastTime;

        /// <summary>
        /// Ray state: the tell countdown, throttle for impact effects, the locked target point, the
        /// current end of the ray after raycasting, and the sweep angle, its offset and its sign.
        /// </summary>
        private float rayAttackTell;
        private float rayLastFXtime;
        private Vector2 playerPosition;
        private Vector2 rayEnd;
        private Vector2 rayTarget;
        private float rayAngle;
        private float rayAngleMod;
        private float rayAngleDirection;
        /// <summary>
        /// Where the summon effect plays and the Spectre appears; teleportPosition is the chosen
        /// landing point for Defend.
        /// </summary>
        private Vector2 spawnerPosition;
        private Vector2 teleportPosition;
        /// <summary>
        /// Four-corner beam quad; its corners are rewritten on every BeamHitcheck.
        /// </summary>
        private readonly Polygon _beamPoly = new Polygon();

        /// <summary>
        /// Beam origin: 10 px ahead of the body in the facing direction and 27 px above its
        /// position.
        /// </summary>
        public Vector2 CastPoint => new Vector2(Position.X + (Facing == Direction.Right ? 10 : -10), Position.Y - 27);
        
        public Necromancer()
        {
            InitializeBody(12, 28);

            DefaultState = EnemyState.Idle;
            IdleTimeMin = 1.0f;
            IdleTimeMax = 2.0f;
            PatrolDistance = 48;
            // At most three Spectres are summoned; the spawner timer is switched off, and summons
            // come from the Attack state here.
            SpawnMax = 3;
            SpawnerType = typeof(Spectre);
            SpawnTimerDisabled = true;

            // Placeholder corners so BeamHitcheck can assign by index 0 to 3.
            _beamPoly.Points.Add(new Vector2(0, 0));
            _beamPoly.Points.Add(new Vector2(0, 0));
            _beamPoly.Points.Add(new Vector2(0, 0));
            _beamPoly.Points.Add(new Vector2(0, 0));
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("necro_idle", false);
            DeathAnimation = Database.GetAnimationPooled("necro_die", false);
            HitAnimation = Database.GetAnimationPooled("necro_hit", false);
            WalkAnimation = Database.GetAnimationPooled("necro_walk", false);
            ResurrectAnimation = Database.GetAnimationPooled("necro_resurrect", false);
            ResurrectLoopAnimation = Database.GetAnimationPooled("necro_resurrect_loop", false);
            AttackBeginAnimation = Database.GetAnimationPooled("necro_attack_begin", false);
            AttackTellAnimation = Database.GetAnimationPooled("necro_attack_tell", false);
            AttackLoopAnimation = Database.GetAnimationPooled("necro_attack_loop", false);
            AttackEndAnimation = Database.GetAnimationPooled("necro_attack_end", false);
            DisappearAnimation = Database.GetAnimationPooled("necro_disappear", false);
            ReappearAnimation = Database.GetAnimationPooled("necro_reappear", false);
            muzzleFlashAnimation = Database.GetAnimationPooled("necro_muzzleflash", false);
            spawnAnimation = Database.GetAnimationPooled("fx_enemyspawn_air", false);
            CurrentAnimation = null;
        }

        public override void Kill(DamageInfo info)
        {
            // The Attack state spawns on frame 30 of this effect, so stopping it before that frame
            // means a dying caster leaves no summon.
            if (spawnAnimation.IsPlaying && spawnAnimation.CurrentFrame < 30)
                spawnAnimation.Stop();

            base.Kill(info);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // Cooldowns freeze while their own state runs, so for example the 8 s summon cooldown
            // only starts counting after the summon ends.
            if (State != EnemyState.Attack)
                _cooldownSummon -= elapsed;
            if (State != EnemyState.Attack2)
                _cooldownRayBlast -= elapsed;
            if (State != EnemyState.Defend)
                _cooldownTeleport -= elapsed;

            // The spawn effect is not the body's current animation, so it is advanced here in
            // every state.
            spawnAnimation.Update(elapsed);

            switch (State)
            {
                case EnemyState.Idle:
                    if (_stayInIdle > 0)
                    {
                        _stayInIdle -= elapsed;
                        break;
                    }

                    // Chases a player who hurt it but is out of range; otherwise fires the ray if
                    // in range and ready, or starts patrolling once the idle time is up.
                    if (CanPath && !IsPlayerInRange && HasPlayerDamaged)
                        return EnemyState.Seek;

                    if (_cooldownRayBlast <= 0 && IsPlayerInRange)
                        return EnemyState.Attack2;

                    if (IdleTimeNext > 0 && ElapsedStateTime >= IdleTimeNext)
                        return EnemyState.Patrol;

                    break;

                case EnemyState.Patrol:
                    if (CanPath && !IsPlayerInRange && HasPlayerDamaged)
                        return EnemyState.Seek;

                    // Patrol priority: chase, then teleport if the player is within 64 px, then
                    // the ray, then a summon.
                    if (_cooldownTeleport <= 0 && Vector2.Distance(GlobalShare.LocalPlayer.PositionF, PositionF) < 64)
                        return EnemyState.Defend;

                    if (_cooldownRayBlast <= 0 && IsPlayerInSight)
                        return EnemyState.Attack2;

                    if (_cooldownSummon <= 0 && IsPlayerInSight)
                        return EnemyState.Attack;

                    var patrolDir = new Vector2();
                    var max = new Vector2(Facing == Direction.Right ? (SpawnPosition.X + PatrolDistance) : (SpawnPosition.X - PatrolDistance), Position.Y);

                    if (Facing == Direction.Right)
                    {
                        // Unlike Idle, hitting the patrol limit, a wall, an edge or a drop just
                        // turns it around; it stands still for that update.
                        if ((PatrolDistance > 0 && Position.X >= max.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            Facing = Direction.Left;
                        else
                            patrolDir.X = 1;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= max.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            Facing = Direction.Right;
                        else
                            patrolDir.X = -1;
                    }

                    Velocity.X = patrolDir.X * Speed;
                    break;

                case EnemyState.Seek:
                    // Gives up the chase if it cannot path, or if the player is more than twice
                    // SightDistance away horizontally and has not hurt it.
                    if (!CanPath || (DistanceToPlayerXY.X > (SightDistance * 2) && !HasPlayerDamaged))
                        return EnemyState.Patrol;

                    if (IsPlayerInRange)
                        return EnemyState.Idle;

                    FacePlayer();
                    // Chases at 1.5 times walking speed toward the player's side.
                    Velocity.X = (PlayerSide == Side.Left ? -1 : 1) * (Speed * 1.5f);

                    // The walk animation is only restarted when it is not already playing and the
                    // body is not stunned.
                    if (CurrentAnimation != WalkAnimation && !IsStunned)
                        PlayAnimation(WalkAnimation, null, false);

                    break;

                case EnemyState.Attack:
                    // Resurrect plays once, then loops until the spawn effect reaches frame 30.
                    if (CurrentAnimation == ResurrectAnimation && CurrentAnimation.IsFinished)
                        PlayAnimation(ResurrectLoopAnimation, null, false);

                    // IsNewFrame makes this fire once, on the first update of frame 30.
                    if (spawnAnimation.CurrentFrame == 30 && spawnAnimation.IsNewFrame)
                    {
                        if (SpawnCount < SpawnMax)
                        {
                            // The count rises only when a Spectre is actually spawned, and the
                            // state still ends in Patrol if the cap of three is reached.
                            SpawnCount++;
                            var info = new EnemyInfo
                            {
                                EnemyType = SpawnerType,
                                SpawnPosition = spawnerPosition
                            };

                            GlobalShare.World.SpawnManager.Spawn(info, this);
                            SoundHelper.PlayPositional(SoundNames.NECROMANCER_SPAWN, spawnerPosition, 0.8f, 0.1f,
                                400f);
                        }

                        return EnemyState.Patrol;
                    }

                    _attackTime -= elapsed;

                    break;

                case EnemyState.Defend:
                    if (CurrentAnimation == DisappearAnimation && DisappearAnimation.IsFinished)
                    {
                        // After vanishing it slides one pixel per update toward the target, then
                        // reappears within 3 px; if no spot was found, the target is its own
                        // position and it reappears at once.
                        var dist = Vector2.Distance(teleportPosition, PositionF);
                        var mod = 1.0f;
                        var amount = teleportPosition - PositionF;
                        if (amount != Vector2.Zero)
                            amount.Normalize();

                        PositionF = PositionF + (amount * mod);

                        if (dist < 3)
                            PlayAnimation(ReappearAnimation, null, false);
                    }
                    else if (CurrentAnimation == ReappearAnimation && CurrentAnimation.IsFinished)
                    {
                        // The teleport ends once reappear finishes.
                        return EnemyState.Patrol;
                    }
                    break;

                case EnemyState.Attack2:
                    if (CurrentAnimation == AttackBeginAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            // When the wind-up finishes, the aim locks onto the player's position
                            // at that moment; the sweep later turns around this fixed point.
                            rayTarget = GlobalShare.LocalPlayer.Position;
                            rayAngleMod = 0;
                            // Sweep sign: +1 when facing left, -1 when facing right.
                            rayAngleDirection = Facing == Direction.Left ? 1f : -1f;
                            rayAttackTell = 0.65f;
                            rayLastFXtime = 0;
                            rayAngle = Utility.AngleBetweenVectors(CastPoint, rayTarget);
                            var dir = Utility.RadiansToVector2(rayAngle);
                            // The ray is cast 900 px along the aim and shortened to the first
                            // normal tile it hits.
                            rayEnd = CastPoint + (dir * 900);

                            var hitResult = Point.Zero;
                            var hitSomething = GlobalShare.World.Raycast(new Point((int) CastPoint.X, (int) CastPoint.Y), new Point((int) rayEnd.X, (int) rayEnd.Y), ref hitResult,
                                0, false, false, true, false,
                                TileType.Normal);

                            if (hitSomething)
                                rayEnd = new Vector2(hitResult.X, hitResult.Y);

                            SoundHelper.PlayPositional(SoundNames.NECROMANCER_BLAST_CHARGE, Position, 0.55f, 0.2f, 400f);
                            PlayAnimation(AttackTellAnimation, null, false);
                        }
                    }
                    else if (CurrentAnimation == AttackTellAnimation)
                    {
                        // The 0.65 s tell counts down before the beam goes live; Draw thickens the
                        // line over this time.
                        rayAttackTell -= elapsed;
                        if (rayAttackTell <= 0)
                        {
                            SoundHelper.PlayPositional(SoundNames.NECROMANCER_BLAST_RELEASE, Position, 0.9f, 0.1f, 400f);
                            muzzleFlashAnimation.Play();
                            PlayAnimation(AttackLoopAnimation, null, false);
                        }
                    }
                    else if (CurrentAnimation == AttackLoopAnimation)
                    {
                        muzzleFlashAnimation.Update(elapsed);

                        // Each update re-aims at the locked point plus the sweep offset, which
                        // grows by 0.006 rad per update, wrapped into the -π to π range.
                        rayAngle = Utility.AngleBetweenVectors(CastPoint, rayTarget) + rayAngleMod;
                        rayAngle = MathHelper.WrapAngle(rayAngle);
                        
                        var dir = Utility.RadiansToVector2(rayAngle);
                        rayAngleMod += 0.006f * rayAngleDirection;
                        var endPosTry = CastPoint + 900 * dir;

                        Point hitResult = Point.Zero;
                        bool hitSomething = GlobalShare.World.Raycast(new Point((int)CastPoint.X, (int)CastPoint.Y), new Point((int)endPosTry.X, (int)endPosTry.Y), ref hitResult,
                            0, false, false, true, false,
                            TileType.Normal);

                        if (hitSomething)
                        {
                            rayEnd = new Vector2(hitResult.X, hitResult.Y);
                        }
                        else
                        {
                            rayEnd = endPosTry;
                        }

                        // The player is tested against the beam on every update while it is live.
                        BeamHitcheck();

                        // Impact effects appear at most every 0.1 s, and only when the ray ends on
                        // a tile.
                        if (rayLastFXtime <= 0)
                        {
                            if (hitSomething)
                            {
                                GlobalShare.World.ParticleManager.AddDirtEffect(rayEnd);
                                GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, rayEnd);
                                GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, rayEnd);
                                rayLastFXtime = 0.1f;
                            }
                        }
                        else
                        {
                            rayLastFXtime -= elapsed;
                        }

                        // _blastTime starts at 0.4 s; once it runs out the flash stops and the end
                        // animation plays.
                        if (_blastTime <= 0)
                        {
                            muzzleFlashAnimation.Stop();
                            PlayAnimation(AttackEndAnimation, null, false);
                        }

                        _blastTime -= elapsed;
                    }
                    else
                    {
                        // Any other animation here is the end animation; when it finishes the
                        // attack returns to Patrol.
                        if (CurrentAnimation.IsFinished)
                            return EnemyState.Patrol;
                    }
                    break;
            }

            return State;
        }

        private void BeamHitcheck()
        {
            var diff = CastPoint - rayEnd;
            // A perpendicular 2 px each side makes a beam 4 px wide from CastPoint to rayEnd.
            var tangentDir = new Vector2(-diff.Y, diff.X);
            tangentDir.Normalize();
            var tangentStrength = 2;
            var tangent = tangentDir * tangentStrength;

            _beamPoly.Points[0] = CastPoint - tangent;
            _beamPoly.Points[1] = CastPoint + tangent;
            _beamPoly.Points[2] = rayEnd + tangent;
            _beamPoly.Points[3] = rayEnd - tangent;

            _beamPoly.Intialize();
            _beamPoly.IsColliding = false;

            var playerPoly = GlobalShare.LocalPlayer.HitPoly;
            var area = Collisions.PolygonCollision(_beamPoly, playerPoly);
            if (area.WillIntersect)
            {
                _beamPoly.IsColliding = true;
                // The hit point is the player's position moved back by the minimum translation
                // vector of the overlap.
                var hitPosition = GlobalShare.LocalPlayer.Position - area.MinimumTranslationVector;
                // Damage comes from SpawnData.ProjectileDamage1, of Cut type.
                GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, SpawnData.ProjectileDamage1, hitPosition.ToPoint(), true, false, false);
            }
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(IdleAnimation, null, false);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;

                case EnemyState.Patrol:
                    PlayAnimation(WalkAnimation, null, false);
                    PatrolTimeNext = Utility.RandomBetween(PatrolTimeMin, PatrolTimeMax);
                    break;

                case EnemyState.Attack:
                    SoundHelper.PlayPositional(SoundNames.NECROMANCER_CHANT_2, Position, 1f, -0.1f, 400f);
                    // The 8 s cooldown is set on entry but only counts down after the summon ends.
                    _attackTime = 1.5f;
                    _cooldownSummon = 8;
                    FacePlayer();
                    PlayAnimation(ResurrectAnimation, null, false);
                    playerPosition = GlobalShare.LocalPlayer.Position;
                    // Summon point is 40 px above and up to 32 px to either side of the caster.
                    spawnerPosition = new Vector2(Utility.RandomBetween(-32, 32) + Position.X, Position.Y - 40);
                    spawnAnimation.PlaybackSpeed = 0.8f;
                    spawnAnimation.Play();
                    break;

                case EnemyState.Attack2:
                    FacePlayer();
                    _attackTime = 0.8f;
                    _cooldownRayBlast = 4;
                    // Beam lasts half the attack time: 0.8 / 2 = 0.4 s; the 4 s cooldown starts
                    // once the state ends.
                    _blastTime = (_attackTime / 2);
                    PlayAnimation(AttackBeginAnimation, null, false);
                    break;

                case EnemyState.Defend:
                    _cooldownTeleport = 3;
                    PlayAnimation(DisappearAnimation, null, false);

                    // Up to 25 random tries to find a landing spot; if all fail, teleportPosition
                    // stays at the current position.
                    var useCount = 25;
                    var found = false;
                    teleportPosition = Position;

                    while (useCount > 0)
                    {
                        useCount--;

                        var left = Utility.RandomBetween(0, 2) == 0;
                        var min = 2;
                        var max = 8;
                        // Offset is 2 to 8 tiles (16 px each) to a random side, e.g. 5 tiles left
                        // of X = 320 gives 240.
                        var xPos = (int) Position.X + ((left ? Utility.RandomBetween(-max, -min) : Utility.RandomBetween(min, max)) * 16);
                        // Clamped to stay at least 4 tiles from either side edge of the room.
                        if (xPos < (4 * 16))
                            xPos = (4 * 16);
                        if (xPos > (GlobalShare.World.CurrentRoom.Template.CollisionMapWidth - 4) * 16)
                            xPos = (GlobalShare.World.CurrentRoom.Template.CollisionMapWidth - 4) * 16;

                        // A spot is only tried if it is within SightDistance of the player.
                        if (!(Vector2.Distance(GlobalShare.LocalPlayer.PositionF, new Vector2(xPos, Position.Y)) > SightDistance))
                        {
                            var xTilePos = new Point(xPos / 16, (int)Position.Y / 16);

                            // Scans down from its own tile row to the first solid or one-way tile
                            // that has two empty tiles above it.
                            for (var y = xTilePos.Y; y < GlobalShare.World.CurrentRoom.Template.CollisionMapHeight; y++)
                            {
                                if (GlobalShare.World.GetTileShape(new Point(xTilePos.X, y)) == TileShape.Solid || 
                                    GlobalShare.World.GetTileShape(new Point(xTilePos.X, y)) == TileShape.Oneway)
                                {
                                    // Needs a normal tile with two empty tiles above it; otherwise
                                    // the scan goes on lower in the same column.
                                    if (GlobalShare.World.GetTileType(new Point(xTilePos.X, y)) == TileType.Normal && 
                                        GlobalShare.World.GetTileShape(new Point(xTilePos.X, y - 1)) == TileShape.None && 
                                        GlobalShare.World.GetTileShape(new Point(xTilePos.X, y - 2)) == TileShape.None)
                                    {
                                        // Lands centred on the tile (+8 px) with the body resting
                                        // on the tile's top edge.
                                        teleportPosition = new Vector2(xTilePos.X * 16 + 8, y * 16 - HalfHeight);
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (found)
                                break;
                        }
                    }

                    break;

                case EnemyState.Seek:
                    break;

                case EnemyState.Attack3:
                    break;

                case EnemyState.Attack4:
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            if (spawnAnimation.IsPlaying)
                spawnAnimation.Draw(spriteBatch, spawnerPosition);

            // The ray line is drawn during the tell and the live beam, not during the wind-up or
            // end animations.
            if (IsAlive && State == EnemyState.Attack2 && CurrentAnimation != AttackBeginAnimation && CurrentAnimation != AttackEndAnimation)
            {
                var color = new Color(229, 80, 111);
                // During the tell the line is the base colour at 30% opacity.
                var colorActual = new Color(229, 80, 111) * 0.3f;
                var lineSize = 3;

                if (rayAttackTell <= 0)
                {
                    // While live, the colour pulses between the base red and UIRed at 80% opacity,
                    // following |sin(25t)|.
                    var p = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 25));
                    colorActual = Color.Lerp(color, ColorPalette.UIRed, p) * 0.8f;
                }
                else
                {
                    // Thickness grows as the tell runs down: 0 px at 0.65 s, 2 px at 0.325 s,
                    // nearly 4 px just before firing; the live beam is 3 px.
                    lineSize = 4 - (int) ((rayAttackTell / 0.65f) * 4);
                }

                Brush.DrawLine(GlobalShare.WhitePixel, spriteBatch, CastPoint, rayEnd, colorActual, lineSize);

                // In debug mode the beam collision quad is drawn in blue.
                if (GlobalShare.Debug)
                    _beamPoly.Draw(GlobalShare.WhitePixel, spriteBatch, Color.Blue);
            }

            // The muzzle flash is drawn at the cast point while it plays, and only while the
            // caster is alive.
            if (IsAlive && muzzleFlashAnimation.IsPlaying)
                muzzleFlashAnimation.Draw(spriteBatch, CastPoint);
        }
    }
}
