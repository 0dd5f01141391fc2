/*
 * Defines four cave enemies: a bat that hangs from ceilings, a vampire bat variant, a caterpillar
 * built on Maggot, and a cave troll boss. Each one plugs into the Enemy base class: UpdateState
 * returns the next state each frame, and EnterState and ExitState set animations and counters for
 * that state. The bat cycles through Idle, Seek and IdleTransition, all steering toward a shared
 * targetPosition. That target is set on entering Seek, after landing a hit, and when fleeing
 * water. The troll alternates two attacks, runs a fixed pool of shockwave sprites from its own
 * Update and Draw, and on death records a save flag and opens a door in the room.
 */
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Flying enemy that hangs at its spawn point until the player enters its rest area. It then
    /// dives at the player, backs off and hovers after a hit, and flies to a ceiling when water is
    /// near.
    /// </summary>
    [Category("Mines")]
    public class Bat : Enemy
    {
        #region Fields

        /// <summary>
        /// Area that wakes the bat: 96 wide and 120 tall, centred horizontally on the spawn point
        /// and starting 8 above it.
        /// </summary>
        private Rectangle restSiteRect;
        /// <summary>
        /// Goal point for both Seek and IdleTransition steering, written by PickNewAttackPosition,
        /// HitPlayer and the water escape in Update.
        /// </summary>
        private Vector2 targetPosition;
        /// <summary>
        /// Player position when the attack target was last picked; Seek re-picks once the player is
        /// more than 32 away from it.
        /// </summary>
        private Vector2 lastPlayerPos;

        protected Animation2D animation_idle;
        protected Animation2D animation_fly;

        /// <summary>
        /// Seconds during which Idle ignores the player; set to 4 when fleeing water, so the bat
        /// stays hanging for a while before it can wake again.
        /// </summary>
        private float _stayIdled;
        /// <summary>
        /// Latched true once IdleTransition reaches its target, so small drift while hovering does
        /// not restart the approach; cleared on entering IdleTransition.
        /// </summary>
        private bool ishovering = false;
        /// <summary>
        /// Hover direction, flipped between (0,1) and (0,-1) and scaled by 0.5 to make a slow bob.
        /// </summary>
        private Vector2 _hoverVelocity;
        /// <summary>
        /// Countdown to the next hover flip, refilled with 0.35 seconds at each flip.
        /// </summary>
        private float _hoverEffectTime;
        /// <summary>
        /// Seconds of hover left; set to HitCooldownMax after a hit, and the bat returns to Idle
        /// once it runs out.
        /// </summary>
        private float _hovertime;
        /// <summary>
        /// Once set, Idle goes straight to Seek without the rest area check, as soon as _stayIdled
        /// has run out; cleared by Initialize and by the water escape.
        /// </summary>
        private bool _awareOfPlayer;

        /// <summary>
        /// Hover duration after striking the player: 4 seconds here, lowered to 2 by VampireBat.
        /// </summary>
        protected float HitCooldownMax = 4f;
        /// <summary>
        /// Blend rate passed to Utility.HeadToPosition, so the velocity turns gradually toward the
        /// desired heading instead of snapping.
        /// </summary>
        private float ChangeSpeed = 0.07f;

        protected override SoundDescription HitPlayerSound
        {
            get { return new SoundDescription(SoundNames.BAT_SCREECH, 0.3f); }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Frees the bat from gravity and walls and gives it a 9 by 7 body, so its motion comes
        /// only from the Velocity that UpdateState sets.
        /// </summary>
        public Bat()
        {
            this.IsGroundEnemy = false;
            this.IgnoreGravity = true;
            this.IgnoreWalls = true;
            this.IsForeground = true;

            InitializeBody(9, 7);

            DefaultState = EnemyState.Idle;
        }

        #endregion

        #region Loading

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            // VampireBat replaces both of these after calling this method, so its subclass art
            // wins.
            animation_idle = Database.GetAnimationPooled("bat_hanging");
            animation_fly = Database.GetAnimationPooled("bat_fly");
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            // Builds the rest area from Position after base.Initialize. For example, a spawn at
            // (200,100) gives x from 152 to 248 and y from 92 to 212.
            int width = 96;
            restSiteRect = new Rectangle((int)Position.X - width / 2, (int)Position.Y - 8, width, 120);

            PlayAnimation(animation_idle, null, false);
            _awareOfPlayer = false;
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs a water escape before the base update, but only while the bat is active; Idle,
        /// IdleTransition and Dead skip it, so a fleeing bat is not sent to a new ceiling each
        /// frame.
        /// </summary>
        public override bool Update(float elapsed)
        {
            if (State != EnemyState.Idle
                && State != EnemyState.IdleTransition
                && State != EnemyState.Dead)
            {
                bool goingUnder = false;

                //If the player goes under the water, get out of dodge
                if (this.State == EnemyState.Seek
                    && GlobalShare.LocalPlayer.Movement == MovementState.Swimming)
                {
                    //If I'm seeking and he's swimming, flee
                    goingUnder = true;
                }

                // Probes the point the bat will reach next frame (Position plus Velocity) and
                // flees if that point is water; seeking a swimming player counts as a flee too.
                if (!goingUnder)
                {
                    //If I'm going in the water, flee
                    if (GlobalShare.World.PointCheck(
                        (this.Position + this.Velocity),
                        false, false, false, TileType.Water).Type == TileType.Water)
                    {
                        goingUnder = true;
                    }
                }

                // The escape clears awareness, holds the bat idle for 4 seconds once it hangs
                // again, and flies it to a ceiling spot. _hovertime is not refilled here, so the
                // hover on arrival only happens if time is left over from an earlier hit.
                if (goingUnder)
                {
                    _awareOfPlayer = false;
                    _stayIdled = 4f;
                    targetPosition = FindCeiling();
                    ChangeState(EnemyState.IdleTransition);
                }
            }

            return base.Update(elapsed);
        }

        #endregion

        #region Logic

        /// <summary>
        /// Returns this.State to stay in the current state, or another state for the caller to
        /// switch to.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (this.State)
            {

                case EnemyState.Idle:
                    {
                        //Stay idled if we need to
                        if (_stayIdled > 0)
                        {
                            // While this countdown is positive the player check is skipped
                            // entirely, even if the bat is already aware.
                            _stayIdled -= elapsed;
                        }
                        else
                        {
                            //Seek the player if he's around!
                            if (Utility.RectangleIntersect(restSiteRect, GlobalShare.LocalPlayer.HitBox)
                                || _awareOfPlayer)
                            {
                                // Latching awareness here means a later return to Idle goes
                                // straight back to Seek, even when the player is outside the rest
                                // area.
                                _awareOfPlayer = true;
                                SoundHelper.PlayPositional(SoundNames.BAT_FLAPS, this.Position, 0.5f);
                                return EnemyState.Seek;
                            }
                        }

                        break;
                    }

                case EnemyState.Seek:
                    {
                        //Pick a new attack position for player movement
                        if (Vector2.Distance(this.Position, targetPosition) < 2f
                            || Vector2.Distance(lastPlayerPos, GlobalShare.LocalPlayer.Position) > 32f)
                        {
                          
                            // Picks a new target when the bat is within 2 of the old one, or the
                            // player has moved more than 32 since it was chosen, so the dive
                            // follows a moving player.
                            PickNewAttackPosition();
                        }


                        Vector2 direction = (targetPosition - this.Position);
                        // Normalizing a zero vector would give NaN, so the guard leaves a zero
                        // direction, and the desired velocity is zero when the bat sits exactly on
                        // its target.
                        if (direction != Vector2.Zero)
                        {
                            direction.Normalize();
                        }

                        Vector2 desiredDirectionVelocity = (this.Speed*direction);
                        // Starts from last frame's velocity and blends it toward Speed times
                        // direction, so the bat swings in arcs rather than flying straight.
                        this.Velocity = this.LastVelocity;
                        this.Velocity = Utility.HeadToPosition(this.Velocity, desiredDirectionVelocity, ChangeSpeed);
                        // Faces by the sign of horizontal velocity; exactly zero counts as Left
                        // here.
                        this.Facing = (Velocity.X > 0 ? Direction.Right : Direction.Left);

                        break;
                    }


                case EnemyState.IdleTransition:
                    {
                        // Arrival is within 1.5 of the target; after that, ishovering keeps the
                        // bat in hover mode regardless of drift.
                        if (ishovering
                            || Vector2.Distance(this.PositionF,this.targetPosition) < 1.5)
                        {
                            ishovering = true;
                            //Hover and seek player
                            if (Vector2.Distance(this.PositionF, GlobalShare.LocalPlayer.PositionF) < 110f
                                && _hovertime > 0f)
                            {
                                // Hovering only continues while the player is within 110 and hover
                                // time remains; either failing sends the bat back to Idle.
                                FacePlayer();

                                if (_hoverEffectTime <= 0)
                                {
                                    //Flip directions
                                    if (_hoverVelocity.Y == 1f)
                                    {
                                        _hoverVelocity = new Vector2(0, -1f);
                                    }
                                    else
                                    {
                                        _hoverVelocity = new Vector2(0, 1f);
                                    }
                                    _hoverEffectTime = 0.35f;
                                }
                                else
                                {
                                    _hoverEffectTime -= elapsed;
                                }

                                // Replaces any steering velocity, so the bat only bobs vertically
                                // at half speed while hovering.
                                this.Velocity = _hoverVelocity*0.5f;

                                _hovertime -= elapsed;
                            }
                            else
                            {
                                // Plays the hanging animation at the current spot, which is the
                                // ceiling point after a water escape or the hover point after a
                                // hit.
                                PlayAnimation(animation_idle, null, false);
                                return EnemyState.Idle;
                            }
                        }
                        else
                        {
                            //Seek Target
                            Vector2 direction = (targetPosition - this.Position);
                            if (direction != Vector2.Zero)
                            {
                                direction.Normalize();
                            }

                            // Same blended steering as Seek, used to fly to the transition target
                            // before the hover starts.
                            Vector2 desiredDirectionVelocity = (this.Speed * direction);
                            this.Velocity = this.LastVelocity;
                            this.Velocity = Utility.HeadToPosition(this.Velocity, desiredDirectionVelocity, ChangeSpeed);
                            // Exactly zero horizontal velocity counts as Right here, unlike Seek.
                            this.Facing = (Velocity.X < 0 ? Direction.Left : Direction.Right);
                        }

                        break;
                    }

                // Patrol has no behaviour for the bat and keeps the current state.
                case EnemyState.Patrol:
                    {
                        
                        break;
                    }

            }

            return this.State;

        }

        /// <summary>
        /// When the base reports a hit during Seek, the bat retreats beside the player and hovers
        /// for HitCooldownMax seconds before hanging again.
        /// </summary>
        protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            bool result = base.HitPlayer(box, collisionPoint);

            if (result && State == EnemyState.Seek)
            {
                // Zero here makes the first hover frame flip direction straight away.
                _hoverEffectTime = 0;
                _hovertime = HitCooldownMax;
                ChangeState(EnemyState.IdleTransition);
                // Recording the player position stops Seek from re-picking at once when the bat
                // later returns to it.
                lastPlayerPos = GlobalShare.LocalPlayer.Position;
                int radius = Utility.RandomBetween(44, 60);
                float left = GlobalShare.LocalPlayer.Position.X - radius;
                // The side is chosen at random; the probe below can swap it.
                bool isLeft = Utility.RandomBetween(0, 2) == 0;

                // Probes left plus or minus radius, that is X minus twice the radius or the player
                // X itself, five above the bat. With player X 300 and radius 50, the probe is 200
                // for left or 300 for right, and a solid tile flips the side.
                if (GlobalShare.World.PointCheckSimple(
                    new Vector2(left + (isLeft ? -radius : radius), this.Position.Y - 5),
                    false, false, false, TileType.Normal))
                {
                    isLeft = !isLeft;
                }

                // The target is offset by the radius from the bat's own X, not the player's, and
                // 12 above the player. A bat at X 310 with radius 50 and left chosen aims at 260.
                targetPosition = new Vector2((isLeft ? this.Position.X - radius : this.Position.X + radius),
                                             GlobalShare.LocalPlayer.Position.Y - 12);
            }

            return result;
        }

        /// <summary>
        /// Any accepted damage that leaves the bat alive forces Seek, which wakes a hanging or
        /// hovering bat; entering Seek plays the fly animation and picks a target.
        /// </summary>
        public override bool Hit(DamageInfo info)
        {
            bool result = base.Hit(info);
            if (result && this.IsAlive)
                ChangeState(EnemyState.Seek);
            return result;
        }

        /// <summary>
        /// Aims within 15 left or right of the player and between 15 above and 10 below them. For a
        /// player at (100,200) that is x from 85 to 115 and y from 185 to 210, within
        /// RandomBetween's bounds.
        /// </summary>
        public void PickNewAttackPosition()
        {
            lastPlayerPos = GlobalShare.LocalPlayer.Position;
            targetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 15,
                                                               (int)GlobalShare.LocalPlayer.Position.X + 15),
                                         Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 15,
                                                               (int)GlobalShare.LocalPlayer.Position.Y + 10));
        }

        protected override void EnterState()
        {
            switch (State)
            {

                case EnemyState.Seek:
                    {
                        PlayAnimation(animation_fly, null, false);
                        PickNewAttackPosition();
                        break;
                    }

                case EnemyState.IdleTransition:
                    {
                        // Clears the hover latch, so each new transition flies to its target
                        // before hovering.
                        ishovering = false;
                        break;
                    }

            }
        }

        /// <summary>
        /// Makes up to 50 tries. Each picks a random tile column within 10 pixels of the bat,
        /// clamped to the room's collision map, and scans upward from the bat's row for a solid
        /// tile directly above an empty one. It returns Vector2.Zero if no try finds one.
        /// </summary>
        private Vector2 FindCeiling()
        {
            Vector2 result = Vector2.Zero;

            int xt;
            int yt;
            int counter = 50;

            while (counter > 0)
            {
                // Clamping to one below the map's upper bound keeps the column index inside the
                // collision array.
                xt = (int) MathHelper.Clamp(Utility.RandomBetweenSeq((Position.X - 10)/TileMap.TILE_SIZE, (Position.X + 10)/TileMap.TILE_SIZE), 0, GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(0) - 1);
                yt = (int)(Position.Y / TileMap.TILE_SIZE);

                // Stopping at i greater than 0 keeps i - 1 at zero or above when the tile above is
                // read.
                for (int i = yt; i > 0; i--)
                {
                    if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[xt, i - 1].CollisionShape == TileShape.Solid
                        && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[xt, i].CollisionShape == TileShape.None)
                    {
                        // Centres the point horizontally in the empty tile and a quarter tile
                        // down. With tile size T, column 5 and row 8 give (5T + T/2, 8T + T/4).
                        result = new Vector2(xt * TileMap.TILE_SIZE + TileMap.TILE_SIZE / 2, i * TileMap.TILE_SIZE + TileMap.TILE_SIZE / 4);
                        return result;
                    }
                }
                counter--;
            }

            return result;
        }

        /// <summary>
        /// Places a bat under a ceiling inside spawnZone, whose X, Right and Bottom are used
        /// directly as collision map indices, so the zone is in tile units here. After 50 failed
        /// random columns it returns an empty SpawnData.
        /// </summary>
        public override SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {
            int xt;
            int yt;
            int counter = 50;

            Vector2 result = Vector2.Zero;

            while (counter > 0)
            {
                xt = Utility.RandomBetweenSeq(spawnZone.X, spawnZone.Right);
                // The scan starts one row below the zone's bottom and moves up to just below its
                // top.
                yt = spawnZone.Bottom + 1;

                //Go up until we find a ceiling
                for (int i = yt; i > spawnZone.Top; i--)
                {
                    // A ceiling spot rejected for spacing does not end the column; the scan keeps
                    // moving up to find a higher ceiling in the same column.
                    if (room.Template.CollisionTileMap[xt, i - 1].CollisionShape == TileShape.Solid
                        && room.Template.CollisionTileMap[xt, i].CollisionShape == TileShape.None)
                    {
                        result = new Vector2(xt * TileMap.TILE_SIZE + TileMap.TILE_SIZE / 2, i * TileMap.TILE_SIZE + TileMap.TILE_SIZE / 4);

                        bool valid = true;
                        for (int k = 0; k < enemies.Count; k++)
                        {
                            // Keeps bats more than 80 apart and more than 64 from a GlowWorm,
                            // measured between spawn positions.
                            if (enemies[k].EnemyType == typeof (Bat) || enemies[k].EnemyType == typeof (GlowWorm))
                            {
                                if (Vector2.Distance(result, enemies[k].SpawnPosition) <=
                                    (enemies[k].EnemyType == typeof (Bat) ? 80 : 64))
                                {
                                    valid = false;
                                    break;
                                }
                            }

                            // Every enemy, of any type, also blocks the spot when the two spawn
                            // circles overlap; both radii come from SpawnRadiusMod scaled by the
                            // room's difficulty.
                            if (Utility.CircleIntersect(result,
                                                        data.SpawnRadiusMod(room.DifficultyModifier),
                                                        enemies[k].SpawnPosition,
                                                        Database.GetEnemyData(enemies[k].EnemyType).SpawnRadiusMod(room.DifficultyModifier)))
                            {
                                valid = false;
                                break;
                            }

                        }

                        if (valid)
                        {
                            return new SpawnData(result);
                        }
                    }
                }

                counter--;
            }

            return new SpawnData();
        }

        #endregion

        #region Draw

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
        }

        #endregion

    }


    /// <summary>
    /// Bat with different art and a 2 second hover after hitting the player; all movement logic is
    /// inherited.
    /// </summary>
    [Category("Mines")]
    public class VampireBat : Bat
    {
        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            // Set after base.LoadAnimations so these replace the bat animations loaded there.
            this.animation_idle = Database.GetAnimationPooled("vampirebat_hanging");
            this.animation_fly = Database.GetAnimationPooled("vampirebat_fly");
            // Set here rather than in a constructor, so the shorter hover takes effect once
            // LoadAnimations has run.
            this.HitCooldownMax = 2f;
        }
    }

    /// <summary>
    /// Maggot variant with no gravity, a ceiling shadow and zero ground offset, starting in Patrol
    /// with the wall walker animation.
    /// </summary>
    [Category("Mines")]
    public class Catepillar : Maggot
    {
        /// <summary>
        /// Half sizes, doubled when the body is built, so the body is 10 by 10.
        /// </summary>
        private int realHalfWidth = 5;
        private int realHalfHeight = 5;

        public Catepillar()
        {
            this.IgnoreGravity = true;

            InitializeBody(realHalfWidth * 2, realHalfHeight * 2);

            DefaultState = EnemyState.Patrol;

            this.GroundOffset = 0;
            this.ShowShadowCeiling = true;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            // Replaces the patrol animation after the base Maggot load.
            PatrolAnimation = Database.GetAnimationPooled("wallwalker_walk");
        }
    }

    /// <summary>
    /// Boss that stands in place and alternates a ground pound, which sends a chain of shockwaves,
    /// and a punch, which drops rocks. On death it plays explosions, sets a save flag and opens a
    /// door.
    /// </summary>
    [Category("Mines")]
    public class CaveTroll : Enemy
    {
        #region Fields
        /// <summary>
        /// One pooled shockwave sprite: where it is drawn, its own animation instance, and whether
        /// Update and Draw should process it.
        /// </summary>
        private class TrollShockwave
        {
            public Vector2 Position;
            public Animation2D Animation;
            public bool IsActive;

            public TrollShockwave(Animation2D animation)
            {
                this.Animation = animation;
            }
        }
        private Animation2D idleAnimation, deathAnimation, attackAnimation,
                            attackRecoverAnimation, attackTellAnimation, attackTellLoopAnimation,
                            throwTellAnimation, throwTellLoopAnimation, throwAnimation, throwRecoverAnimation;

        /// <summary>
        /// Size of the shockwave pool. It is also reused as the number of waves per pound and as
        /// the distance in X between waves.
        /// </summary>
        const int maxShockwaves = 16;
        List<TrollShockwave> shockwaves;
        /// <summary>
        /// Next wave's position, advanced before each spawn.
        /// </summary>
        Vector2 shockWavePosition;
        /// <summary>
        /// True sends the chain toward negative X; it copies the troll's facing at the moment of
        /// the pound.
        /// </summary>
        bool shockWaveLeft;
        /// <summary>
        /// Waves still to emit; zero stops the chain.
        /// </summary>
        int shockWaveCount;
        /// <summary>
        /// Delay between waves; a full chain of 16 spans about 1.5 seconds.
        /// </summary>
        const float shockWaveWait = 0.1f;
        float shockWaveRemaining;

        protected override bool Dissolve
        {
            get { return true; }
        }

        /// <summary>
        /// Attack raises poundCount and clears throwCount, while Attack2 does the reverse; Idle
        /// forces the other attack once either count passes 2, so the same attack runs at most
        /// three times in a row.
        /// </summary>
        private int throwCount;
        private int poundCount;
        /// <summary>
        /// Accumulator spacing the death explosions more than 0.15 seconds apart.
        /// </summary>
        private float deathSoundElapsed;
        #endregion

        #region Initialization
        public CaveTroll()
        {
            // SightRange is (195, 64), since 15 times 13 is 195.
            InitializeBody(38, 48);
            DefaultState = EnemyState.Idle;
            this.SightRange = new Vector2(15 * 13f, 64f);
            this.DeathFlamesDisabled = true;
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("cavetroll_idle");
            deathAnimation = Database.GetAnimationPooled("cavetroll_hit");
            attackAnimation = Database.GetAnimationPooled("cavetroll_attack");
            attackRecoverAnimation = Database.GetAnimationPooled("cavetroll_attack_recover");
            attackTellAnimation = Database.GetAnimationPooled("cavetroll_attacktell");
            attackTellLoopAnimation = Database.GetAnimationPooled("cavetroll_attacktell_loop");

            throwTellAnimation = Database.GetAnimationPooled("cavetroll_punch_tell");
            throwTellLoopAnimation = Database.GetAnimationPooled("cavetroll_punch_tell_loop");
            throwAnimation = Database.GetAnimationPooled("cavetroll_punch");
            throwRecoverAnimation = Database.GetAnimationPooled("cavetroll_punch_recover");

            // The pool is built here, and Initialize iterates it, so LoadAnimations must have run
            // before Initialize.
            shockwaves = new List<TrollShockwave>(maxShockwaves);
            for (int i = 0; i < maxShockwaves; i++)
            {
                shockwaves.Add(new TrollShockwave(Database.GetAnimationPooled("cavetroll_shockwave")));
            }
        }

        /// <summary>
        /// Overrides the dissolve start with only a positional sound; base.StartDissolve is not
        /// called.
        /// </summary>
        protected override void StartDissolve()
        {
            SoundHelper.PlayPositional(SoundNames.CAVETROLL_DISOLVE, this.Position, 0.7f);
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            FacePlayer();

            // Deactivating every wave on initialize keeps waves from an earlier run from showing
            // up.
            for (int i = 0; i < shockwaves.Count; i++)
            {
                shockwaves[i].IsActive = false;
            }
        }

        /// <summary>
        /// Leaving either attack refills AttackCooldown, so the cooldown counts from the end of the
        /// attack rather than its start.
        /// </summary>
        protected override void ExitState()
        {
            if (this.State == EnemyState.Attack)
            {
                AttackCooldown = AttackCooldownMax;
            }
            else if (this.State == EnemyState.Attack2)
            {
                //Reset our attack cooldown
                AttackCooldown = AttackCooldownMax;
            }
        }
        #endregion

        #region Update

        public override bool Update(float elapsed)
        {
            // The base update runs first, so a pound started in this frame's UpdateState emits its
            // first wave in this same call.
            bool result = base.Update(elapsed);

            // The first wave comes out at once because the pound sets the timer to 0. For a troll
            // at X 0 facing right, waves appear at 61, 77, and so on up to 301, spaced 0.1 seconds
            // apart.
            if (shockWaveCount > 0)
            {
                shockWaveRemaining -= elapsed;

                if (shockWaveRemaining <= 0)
                {
                    shockWaveRemaining = shockWaveWait;
                    shockWaveCount--;
                    shockWavePosition.X += maxShockwaves * (shockWaveLeft ? -1 : 1);

                    // stop if blocked above or no floor below
                    if (GlobalShare.World.PointCheckSimple(new Vector2(shockWavePosition.X, shockWavePosition.Y - 1), false, false, false, TileType.Normal) ||
                        !GlobalShare.World.PointCheckSimple(new Vector2(shockWavePosition.X, shockWavePosition.Y + 1), false, false, false, TileType.Normal))
                    {
                        // Ending the count stops the whole chain at the first wall or gap; waves
                        // already out keep playing.
                        shockWaveCount = 0;
                    }
                    else
                    {

                        // Takes the first free slot; if all 16 are active, index stays 0 and the
                        // first wave is restarted at the new position.
                        int index = 0;
                        for (int i = 0; i < shockwaves.Count; i++)
                        {
                            if (!shockwaves[i].IsActive)
                            {
                                index = i;
                                break;
                            }
                        }

                        shockwaves[index].IsActive = true;
                        shockwaves[index].Position = shockWavePosition;
                        shockwaves[index].Animation.Play();
                    }
                }
            }

            for (int i = 0; i < shockwaves.Count; i++)
            {
                if (shockwaves[i].IsActive)
                {
                    shockwaves[i].Animation.Update(elapsed);
                    // Damage is checked only on frames that define hitboxes. The first box of that
                    // frame is moved to the wave's position and tested against the player, and
                    // ProjectileDamage1 is applied on overlap.
                    if (shockwaves[i].Animation.Info.Hitboxes.ContainsKey(shockwaves[i].Animation.CurrentFrame))
                    {
                        if (
                            GlobalShare.LocalPlayer.HitBox.Intersects(shockwaves[i].Animation.Info.Hitboxes[shockwaves[i].Animation.CurrentFrame][0].GetTranslated(shockwaves[i].Position)))
                        {
                            GlobalShare.LocalPlayer.Hit(this, DamageType.Hit, this.SpawnData.ProjectileDamage1,
                                                        shockwaves[i].Position.ToPoint(), true, false);
                        }
                    }
                    // A finished animation frees the slot for reuse by the spawn loop.
                    if (shockwaves[i].Animation.IsFinished)
                    {
                        shockwaves[i].IsActive = false;
                    }
                }
            }
            return result;
        }

        #endregion

        #region Logic
        
        protected override EnemyState UpdateState(float elapsed)
        {
            //Check for Facing change if idling
            if (this.State == EnemyState.Idle)
            {
                // Turns to face the player every idle frame, so an attack starts aimed at the
                // player's side.
                this.Facing = (GlobalShare.LocalPlayer.Position.X > this.Position.X ? Direction.Right : Direction.Left);
            }

            switch (State)
            {
                case EnemyState.Idle:
                    {
                        // With neither streak above 2, the choice is random: Attack2 when
                        // RandomBetween(0, 3) is above 1, otherwise Attack.
                        if(this.CanAttackNew && IsPlayerInRangeNew)
                        {

                            if(this.poundCount > 2)
                            {
                                return EnemyState.Attack2;
                            }
                            
                            if(this.throwCount > 2)
                            {
                                return EnemyState.Attack;
                            }

                            if(Utility.RandomBetween(0, 3) > 1)
                            {
                                return EnemyState.Attack2;
                            }

                            return EnemyState.Attack;

                        }

                        break;
                    }

                case EnemyState.Attack:
                    {
                        const float tellTimeout = 0.6f;

                        // The pound runs through tell, tell loop, swing and recovery, each keyed
                        // on which animation is playing, then returns to Idle.
                        if ((CurrentAnimation == attackTellAnimation) && CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(attackTellLoopAnimation);
                        }
                        else if (CurrentAnimation == attackTellLoopAnimation)
                        {
                            // ElapsedStateTime counts from state entry here, so the tell
                            // animation's own length counts toward the 0.6 seconds.
                            if (ElapsedStateTime > tellTimeout)
                            {
                                SoundHelper.PlayPositional(SoundNames.SWING, this.Position, 1f, -0.2f);
                                PlayAnimation(attackAnimation);
                                // Resets the timer so the 0.8 second recovery check below is
                                // measured from the swing.
                                ElapsedStateTime = 0;
                            }
                        }
                        else if (CurrentAnimation == attackAnimation)
                        {
                            // IsNewFrame limits this to the first frame showing frame 2, so the
                            // chain starts once per swing.
                            if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
                            {
                                //Spawn shockwaves with pattern
                                shockWaveCount = maxShockwaves;
                                // The chain starts 45 ahead of the troll on its ground line.
                                shockWavePosition = new Vector2(this.Position.X + (this.Facing == Direction.Left ? -45 : 45), this.GroundPosition.Y);
                                shockWaveRemaining = 0;
                                shockWaveLeft = this.Facing == Direction.Left;

                                // The dust is always placed to the positive X side of the troll,
                                // whichever way it faces.
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 30f, this.GroundPosition.Y));
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 32f, this.GroundPosition.Y));
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + 34f, this.GroundPosition.Y));
                                SoundHelper.PlayPositional(SoundNames.CAVETROLL_CLUB, this.Position);
                                GlobalShare.Camera.CameraShake(0.4f, 60f);
                            }

                            if (ElapsedStateTime > 0.8f)
                            {
                                // After this call CurrentAnimation is the recover animation, so
                                // this branch is not entered again.
                                PlayAnimation(attackRecoverAnimation);
                            }

                        }
                        else if (CurrentAnimation == attackRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }

                        break;
                    }

                case EnemyState.Attack2:
                    {
                        const float tellTimeout = 0.8f;

                        // The punch runs through tell, snort and tell loop, punch, and recovery,
                        // then returns to Idle.
                        if ((CurrentAnimation == throwTellAnimation))
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                SoundHelper.PlayPositional(SoundNames.CAVETROLL_SNORT, this.Position, 0.65f, Utility.RandomBetween(-.1f, .1f));
                                PlayAnimation(throwTellLoopAnimation);
                            }
                        }
                        else if (CurrentAnimation == throwTellLoopAnimation)
                        {
                            // Like the pound, the 0.8 second wait is measured from state entry and
                            // includes the tell animation.
                            if (ElapsedStateTime > tellTimeout)
                            {
                                PlayAnimation(throwAnimation);
                                ElapsedStateTime = 0;
                            }
                        }
                        else if (CurrentAnimation == throwAnimation)
                        {
                            // Frame 1 is the impact frame; IsNewFrame makes the shake, sounds and
                            // rocks happen once.
                            if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 1)
                            {
                                GlobalShare.Camera.CameraShake(0.3f, 60f);
                                //Slam the hand down shake world
                                SoundHelper.PlayPositional(SoundNames.CAVETROLL_PUNCH, this.Position);
                                SoundHelper.PlayPositional(SoundNames.CAVETROLL_DEBRIS, this.Position);

                                // Both values are added to X, so the dust lands 20 to 25 to the
                                // positive X side for either facing; the value is also used as the
                                // rocks' horizontal launch speed.
                                int hand = 0;
                                if (this.Facing == Direction.Right)
                                {
                                    hand = 23;
                                }
                                else
                                {
                                    hand = 22;
                                }

                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + hand - 2, this.GroundPosition.Y));
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(this.Position.X + hand + 2, this.GroundPosition.Y));

                                for (int i = 0; i < 3; i++)
                                {
                                    // Three gray debris pixels thrown upward with a random push
                                    // toward positive X.
                                    GlobalShare.World.ParticleManager.AddPixel(new Vector2(this.Position.X + 30, this.GroundPosition.Y - 1), Color.Gray, new Vector2(Utility.RandomBetween(0.5f, 1.8f), Utility.RandomBetween(-2.7f, -1.5f)), 0f, 0.4f);
                                }

                                //Drop rocks from ceiling
                                Vector2 spawnPosition = new Vector2(Utility.RandomBetween(170, 195), 110f);
                                // Three rocks start at fixed world coordinates, X between 170 and
                                // 195 and Y 110, not offset from the troll. Each is spaced 40 to
                                // 50 further right, so a first rock at 180 puts the others near
                                // 225 and 270.
                                for (int i = 0; i < 3; i++)
                                {
                                    Projectile proj = GlobalShare.World.ProjectileManager.GetProjectile();

                                    proj.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("stonetroll_projectile"), ProjectileType.Arch, this, spawnPosition, new Vector2(hand, -10), this.SpawnData.ProjectileDamage2, true);
                                    // Each rock is removed when it collides.
                                    proj.KillOnCollision = true;
                                    spawnPosition.X += Utility.RandomBetween(40, 50);
                                }

                            }

                            if (ElapsedStateTime > 0.75f)
                            {
                                PlayAnimation(throwRecoverAnimation);
                            }
                        }
                        else if (CurrentAnimation == throwRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }

                        break;
                    }


                case EnemyState.Dead:
                    {
                        if (!IsDissolving)
                        {
                            // For the first 2 seconds of death, an explosion and a death sound
                            // fire at a random offset of up to 20 in each axis, more than 0.15
                            // seconds apart.
                            if (this.ElapsedStateTime < 2f)
                            {
                                this.deathSoundElapsed += elapsed;
                                if (this.deathSoundElapsed > 0.15f)
                                {
                                    this.deathSoundElapsed = 0f;
                                    SoundHelper.PlayPositional(SoundNames.DIE, this.Position, 0.5f);

                                    GlobalShare.World.AnimatedEffectManager.Add(
                                        Database.GetAnimationPooled("fx_bigexplosion"),
                                        new Vector2(Utility.RandomBetween(-20, 20) + this.Position.X, Utility.RandomBetween(-20, 20) + this.Position.Y), true);
                                }
                            }
                            else
                            {
                                // This branch runs on every Dead frame past 2 seconds while
                                // IsDissolving is false.
                                GlobalShare.World.StrobeManager.Add(Color.White);
                                OverrideRemoval = false;
                                GlobalShare.WorldSaveState.SetBoolean("mines_cavetroll", true);

                                // Opens the door with this prop id if the current room has it; a
                                // room without it is skipped by the null check.
                                VerticalDoor door = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropById(101833);
                                if (door != null)
                                {
                                    door.Open();
                                }
                            }
                        }
                        break;
                    }

            }

            return State;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.IdleTransition:
                    {
                        PlayAnimation(idleAnimation);
                        break;
                    }

                case EnemyState.Idle:
                    {
                        PlayAnimation(idleAnimation);
                        break;
                    }

                case EnemyState.Attack:
                    {
                        // Starting a pound ends the punch streak and extends the pound streak.
                        this.throwCount = 0;
                        this.poundCount++;

                        PlayAnimation(attackTellAnimation);
                        SoundHelper.PlayPositional(SoundNames.CAVETROLL_GROWL, Position, 0.7f, Utility.RandomBetween(-.1f, .1f));
                        break;
                    }

                case EnemyState.Attack2:
                    {
                        // Starting a punch ends the pound streak and extends the punch streak.
                        this.poundCount = 0;
                        this.throwCount++;

                        PlayAnimation(throwTellAnimation);
                        break;
                    }

                case EnemyState.Dead:
                    {
                        // Set on death and cleared only at the end of the 2 second explosion
                        // sequence in UpdateState.
                        OverrideRemoval = true;
                        this.deathSoundElapsed = 0f;
                        PlayAnimation(deathAnimation);
                        // Stopping right after playing holds the hit pose while the explosions
                        // run.
                        CurrentAnimation.Stop();
                        break;
                    }

            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Shockwaves are drawn after the body, so they appear on top of the troll.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            for (int i = 0; i < shockwaves.Count; i++)
            {
                if (shockwaves[i].IsActive)
                    shockwaves[i].Animation.Draw(spriteBatch, shockwaves[i].Position);
            }
        }
        #endregion
    }
}
