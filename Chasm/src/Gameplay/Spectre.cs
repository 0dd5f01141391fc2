/*
 * Defines three flying enemies built on FloatyEnemy, each combining a per-update state machine
 * with random target points to steer toward. Spectre hovers while fading in and out on random
 * timers. While nearly transparent it cannot be hit and cannot hurt the player. When seeking, it
 * keeps choosing points close around the player. BigFly alternates between waiting and flying to a
 * target. Its target is either a random point in a box around its spawn, when it has a parent, or
 * a spot at the player. When its cooldown allows, it darts at a spot where the player is heading.
 * FlyingFungus wanders between random points near a fixed anchor. At each stop it plays a
 * gas-release sequence that grows a cloud, which becomes a stationary poison projectile when the
 * growth finishes.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Spectre : FloatyEnemy
    {
        /// <summary>
        /// Durations in seconds: 3–5 for a hidden spell and 5–8 for a visible one, measured by
        /// _elapsedTranTime against _currentWaitTime.
        /// </summary>
        private const int MinHideTime = 3;
        private const int MaxHideTime = 5;

        private const int MinShowTime = 5;
        private const int MaxShowTime = 8;

        /// <summary>
        /// Length of the current hidden or visible spell. When _elapsedTranTime passes it, the
        /// spectre toggles _isHidden.
        /// </summary>
        private float _currentWaitTime;
        private float _elapsedTranTime;
        private Animation2D _idleAnimation;
        private bool _isHidden;

        public Spectre()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
            BloodType = BloodType.None;
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("spectre_fly");
            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            ChangeState(EnemyState.Idle);
            ChangeSpeed = Utility.RandomBetween(0.03f, 0.07f);

            // Coin flip for whether the spectre starts fading out or fading in.
            if (Utility.RandomBetween(0, 2) == 0)
            {
                _isHidden = false;
            }
            else
            {
                _isHidden = true;
            }

            // Starting the counter at 3–5 seconds against a 5–8 second wait makes the first toggle
            // come after roughly 0–5 seconds. This staggers spectres spawned together.
            _elapsedTranTime = Utility.RandomBetween(MinHideTime, MaxHideTime);
            _currentWaitTime = Utility.RandomBetween(MinShowTime, MaxShowTime);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    if (CurrentAnimation != _idleAnimation || !CurrentAnimation.IsPlaying)
                    {
                        PlayAnimation(_idleAnimation);
                    }
                    break;
                case EnemyState.Seek:
                    // Seeking forces the spectre fully visible at once, instead of letting it fade
                    // in.
                    _isHidden = false;
                    Opacity = 1.0f;
                    CurrentSpeed = Utility.RandomBetween(0.45f, 0.65f);
                    // First seek target: within ±16 pixels on X and ±32 pixels on Y of the player.
                    TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16, (int)GlobalShare.LocalPlayer.Position.X + 16), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32, (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The base class decides first. This method then adds hovering or retargeting, and
            // overrides the result only when the player is lost.
            EnemyState state = base.UpdateState(elapsed);
            switch (State)
            {
                case EnemyState.Idle:
                    HoverLogic(4.0f, 3.0f);
                    break;
                case EnemyState.Seek:
                    if (DistanceToPlayer < SightDistance*2.0f)
                    {
                        // It picks a new point when the player has moved more than 48 pixels from
                        // the current target, or when the spectre has come within 4 pixels of it.
                        // This keeps it circling close to the player.
                        if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48 || Vector2.Distance(TargetPosition, Position) < 4)
                        {
                            CurrentSpeed = Utility.RandomBetween(0.25f, 0.5f);
                            TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24, (int)GlobalShare.LocalPlayer.Position.X + 24), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40, (int)GlobalShare.LocalPlayer.Position.Y + 32));
                        }
                    }
                    else
                    {
                        // Beyond twice SightDistance it stops seeking and returns to idle
                        // hovering.
                        return EnemyState.Idle;
                    }
                    break;
            }

            return state;
        }

        /// <summary>
        /// 0.2 opacity is the shared threshold for being hittable here, in PreHitCheck, in
        /// HitPlayer and in DrawDebug.
        /// </summary>
        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            // No hit-tests when invisible
            return Opacity > 0.2f ? base.HitTest(r, includeAttackHitboxes) : default(HitResult);
        }

        protected override bool PreHitCheck
        {
            get { return Opacity > 0.2f && base.PreHitCheck; }
        }

        protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            return Opacity > 0.2f && base.HitPlayer(box, collisionPoint);
        }

        /// <summary>
        /// Fading and the hide/show timer only act in Idle, but _elapsedTranTime keeps growing in
        /// every state. After a long Seek, the first idle update may toggle right away.
        /// </summary>
        public override bool Update(float elapsed)
        {
            bool updated = base.Update(elapsed);

            if (State == EnemyState.Idle)
            {
                if (_isHidden)
                {
                    if (Opacity > 0.0f)
                    {
                        // Opacity moves with a fixed step of 0.02 per update, not scaled by
                        // elapsed, so fade speed depends on update rate.
                        Utility.HeadToFloat(ref Opacity, 0.0f, 0.02f);
                    }

                    if (_elapsedTranTime > _currentWaitTime)
                    {
                        _elapsedTranTime = 0.0f;
                        _currentWaitTime = Utility.RandomBetween(MinShowTime, MaxShowTime); //Set a new wait time
                        _isHidden = false;
                    }
                }
                else
                {
                    if (Opacity < 1.0f)
                    {
                        Utility.HeadToFloat(ref Opacity, 1.0f, 0.02f);
                    }

                    if (_elapsedTranTime > _currentWaitTime)
                    {
                        _elapsedTranTime = 0.0f;
                        _currentWaitTime = Utility.RandomBetween(MinHideTime, MaxHideTime); //Set a new wait time
                        _isHidden = true;
                    }
                }
            }

            _elapsedTranTime += elapsed;

            return updated;
        }

        /// <summary>
        /// A hidden spectre picks a point 10–50 pixels to either side of the player, and either
        /// 50–60 pixels above or 20–60 pixels below. A visible one picks within ±30 pixels on X and
        /// from 80 pixels above to 10 pixels below.
        /// </summary>
        public override void PickNewAttackPosition()
        {
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            if (_isHidden)
            {
                float x;
                if (Utility.RandomBetween(0, 2) == 0)
                {
                    x = Utility.RandomBetween((int) GlobalShare.LocalPlayer.Position.X - 50, (int) GlobalShare.LocalPlayer.Position.X - 10);
                }
                else
                {
                    x = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X + 10, (int)GlobalShare.LocalPlayer.Position.X + 50);
                }


                float y;
                if (Utility.RandomBetween(0, 2) == 0)
                {
                    y = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 60, (int)GlobalShare.LocalPlayer.Position.Y - 50);
                }
                else
                {
                    y = Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y + 20, (int)GlobalShare.LocalPlayer.Position.Y + 60); //They reappear under the player
                }

                TargetPosition = new Vector2(x, y);
            }
            else
            {
                TargetPosition = new Vector2((int)(Utility.RandomBetween(((int)GlobalShare.LocalPlayer.Position.X - 30), (int)GlobalShare.LocalPlayer.Position.X + 30))
                        , (int)(Utility.RandomBetween(((int)GlobalShare.LocalPlayer.Position.Y - 80), (int)GlobalShare.LocalPlayer.Position.Y + 10)));
            }
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            if (Opacity > 0.2f)
            {
                spriteBatch.DrawRectangle(BoundingBox, Color.Fuchsia);
            }
        }
    }
    
    /// <summary>
    /// A fly that waits in Idle and moves in Seek. When its attack cooldown is up and the player is
    /// in range, it darts at the player. A hit during Seek makes it pick a new target.
    /// </summary>
    [Category("Catacombs")]
    public class BigFly : FloatyEnemy
    {
        /// <summary>
        /// FigureEight traces a circle of radius 15 (XScale and YScale) as _phase advances. Each
        /// time _phase passes 2π it flips _invert. That moves the centre by _pivotOffset
        /// (Vector2Util.Up times 30) and mirrors Y, so alternate laps trace a second loop. A
        /// negative speed wraps _phase back up without flipping.
        /// </summary>
        private const float TwoPi = 6.2831855f;

        private const float XScale = 15f;
        private const float YScale = 15f;

        private Animation2D _idleAnimation;

        private bool _wasIdling;

        private bool _invert;
        private Vector2 _currentOffset = Vector2.Zero;
        private float _phase;

        private Vector2 _pivotOffset;
        private Rectangle spawnArea;
        private bool isAttack;

        private bool hasParent;

        protected override SoundDescription HitPlayerSound
        {
            get { return new SoundDescription(SoundNames.BIG_FLY_BUZZ, 0.7f, 0.0f); }
        }
        public BigFly()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
            UseChangeSpeed = true;
            ChangeSpeed = 0.05f;
            BloodColor1 = new Color(252, 233, 69);
            BloodColor2 = new Color(218, 175, 28);
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("fly_idle");
            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            // The box is 96 by 80 pixels, with the spawn point 34 pixels from its left edge and 16
            // pixels above its bottom. It is moved 16 pixels left when the parent faces right.
            spawnArea = new Rectangle((int)info.SpawnPosition.X - 34, (int)info.SpawnPosition.Y - 64, 96, 80);

            hasParent = (parent != null);
            if (parent != null && ((Enemy)parent).Facing == Direction.Right)
            {
                spawnArea.X -= 16;
            }
            base.Initialize(info, parent);

            // A random starting cooldown of 0–8 staggers the first attacks of several flies.
            AttackCooldown = Utility.RandomBetween(0, 8);
            if (!hasParent)
            {
                // A parented fly gets its first wander target on its first Idle-to-Seek step. One
                // without a parent aims near the player straight away.
                SetNewRandomTarget();
            }
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();

            // Being hit while seeking sends it somewhere else. If that interrupts an attack, the
            // attack is dropped with a shorter 0.5–3 cooldown, rather than the 4–8 given after a
            // completed one.
            if (State == EnemyState.Seek)
            {
                SetNewRandomTarget();

                if (isAttack)
                {
                    AttackCooldown = Utility.RandomBetween(0.5f, 3);
                    isAttack = false;
                }
            }
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // With IdleTimeNext at 0, the ElapsedStateTime check in UpdateState passes on
                    // the next update, so Idle lasts about one update.
                    IdleTimeNext = 0.0f;
                    PlayAnimation(_idleAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(_idleAnimation);
                    break;
            }
        }

        protected override void ExitState()
        {
            base.ExitState();

            switch (State)
            {
                case EnemyState.Seek:
                    Velocity = LastVelocity;
                    break;
            }
        }

        public void SetNewRandomTarget()
        {
            CurrentSpeed = Utility.RandomBetween(1.2f, 1.8f);

            if (hasParent)
            {
                TargetPosition = new Vector2(
                   Utility.RandomBetween(spawnArea.Left, spawnArea.Right),
                   Utility.RandomBetween(spawnArea.Top, spawnArea.Bottom));
            }
            else
            {
                // The target is within ±10 pixels of the player on X, and from 15 pixels above the
                // player's Y down to the player's Y.
                TargetPosition = GlobalShare.LocalPlayer.Position + new Vector2(Utility.RandomBetween(-10, 10), Utility.RandomBetween(-15, 0));
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            EnemyState state = State;
            switch (State)
            {
                case EnemyState.Idle:
                    // Idle keeps the previous velocity, so the fly drifts instead of stopping
                    // dead.
                    Velocity = LastVelocity;
                    if (ElapsedStateTime >= IdleTimeNext)
                    {
                        if (IsPlayerInRange && AttackCooldown <= 0)
                        {
                            isAttack = true;
                            float speedyOffsetX = 0;
                            CurrentSpeed = 2.0f;
                            if (GlobalShare.LocalPlayer.Velocity.X != 0)
                            {
                                // The dart leads the player by 16 pixels in the direction of their
                                // horizontal motion. Example: a player at X 200 moving right gives
                                // a target X of 216. On Y, the target is from 20 above to 15 below
                                // the player.
                                speedyOffsetX = (GlobalShare.LocalPlayer.Velocity.X > 0) ? 16 : -16;
                            }
                            TargetPosition = new Vector2((int)GlobalShare.LocalPlayer.Position.X + speedyOffsetX, Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 20, (int)GlobalShare.LocalPlayer.Position.Y + 15));
                        }
                        else
                        {
                            SetNewRandomTarget();
                        }
                        return EnemyState.Seek;
                    }
                    break;

                case EnemyState.Seek:
                    // On arrival within 4 pixels, a completed dart starts a 4–8 cooldown and a new
                    // target, staying in Seek. An ordinary trip returns to Idle.
                    if (Vector2.Distance(TargetPosition, Position) < 4)
                    {
                        if (isAttack)
                        {
                            isAttack = false;
                            AttackCooldown = Utility.RandomBetween(4, 8);
                            SetNewRandomTarget();
                        }
                        else
                        {
                            return EnemyState.Idle;
                        }
                    }
                    HeadToPosition(elapsed);
                    break;
            }

            // The base UpdateState is not called, so the state stays as captured unless a case
            // returns early.
            return state;
        }

        Vector2 FigureEight(float speed)
        {
            _pivotOffset = Vector2Util.Up * 2.0f * YScale;

            _phase += speed;

            if (_phase > TwoPi)
            {
                _invert = !_invert;
                _phase -= TwoPi;
            }
            if (_phase < 0)
            {
                _phase += TwoPi;
            }

            Vector2 pivot = Vector2.Zero + ((_invert) ? _pivotOffset : Vector2.Zero);
            pivot.X += (float)Math.Sin(_phase) * XScale;
            pivot.Y += (float)Math.Cos(_phase) * ((_invert) ? -1 : 1) * YScale;
            return pivot;
        }

        public override bool Update(float elapsed)
        {
            bool updated = base.Update(elapsed);

            return updated;
        }

        /// <summary>
        /// Within 2 pixels of the target: attack if the player is in the strike zone, otherwise
        /// pick an attack point or rest for a random StayIdled time, as set by _wasIdling.
        /// </summary>
        protected override EnemyState SeekTargetLogic(float elapsed)
        {
            if (Vector2.Distance(Position, TargetPosition) < 2f)
            {
                if (IsPlayerInStrikeZone)
                {
                    return EnemyState.Attack;
                }
                if (_wasIdling)
                {
                    _wasIdling = false;
                    PickNewAttackPosition();
                }
                else
                {
                    StayIdled = Utility.RandomBetween(0, 2);
                    return EnemyState.Idle;
                }
            }
            return State;
        }

        public override void PickNewAttackPosition()
        {
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            float distance = Vector2.Distance(PositionF, LastPlayerPos);

            // In the strike zone, the target is within ±5 pixels on X and 25–50 pixels above the
            // player.
            if (IsPlayerInStrikeZone)
            {
                TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 5, (int)GlobalShare.LocalPlayer.Position.X + 5), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 50, (int)GlobalShare.LocalPlayer.Position.Y - 25));
            }
            else
            {
                Vector2 attack = new Vector2(
                    Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 40, (int)GlobalShare.LocalPlayer.Position.X + 40),
                    Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 50, (int)GlobalShare.LocalPlayer.Position.Y));
                Vector2 direction = attack - Position;
                if (direction != Vector2.Zero)
                {
                    direction.Normalize();
                }

                // Beyond 20 pixels it travels half to all of the distance toward a random point
                // near the player. Example: 100 pixels away gives a move of 50–100 pixels. At 20
                // pixels or less, the existing TargetPosition is kept and only the jitter below is
                // added.
                if(distance > 20)
                {
                    float travelToRatio = distance / 2.0f;
                    TargetPosition = Position + (direction * Utility.RandomBetween(travelToRatio, distance));
                }

                TargetPosition = new Vector2(TargetPosition.X + Utility.RandomBetween(-25, 25), TargetPosition.Y + Utility.RandomBetween(-20, 20));
            }
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            spriteBatch.DrawPosition(TargetPosition, Color.Red);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (GlobalShare.Debug)
            {
                // The debug overlay shows the wander box and a "!" above the fly while it seeks.
                spriteBatch.DrawRectangle(spawnArea, Color.Purple);

                if (State == EnemyState.Seek)
                {
                    spriteBatch.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(Position.X - 3, Position.Y - 44), Color.Red, 0f, Vector2.Zero, 2.0f, SpriteEffects.None, 1.0f);
                }
            }

            base.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// A flying enemy that wanders near a fixed anchor. At each stop it releases a gas cloud that
    /// grows and then becomes a poison projectile.
    /// </summary>
    [Category("Catacombs")]
    public class FlyingFungus : FloatyEnemy
    {
        private Animation2D _idleAnimation;
        private Animation2D burpTellAnimation;
        private Animation2D burpTellLoopAnimation;
        private Animation2D burpTellTransAnimation;
        private Animation2D burpRecoverAnimation;
        private Animation2D cloudGrowAnimation;

        /// <summary>
        /// Point where the cloud is drawn while growing and where the projectile is created. It is
        /// recorded when the gas is released.
        /// </summary>
        private Vector2 nextCloudPosition;

        private Vector2 startPos;

        public FlyingFungus()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
            ChangeSpeed = 0.04f;
            UseChangeSpeed = true;
            IgnorePlayer = true;
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("flyingfungus_idle");
            burpTellAnimation = Database.GetAnimationPooled("flyingfungus_releasegas_tell");
            burpTellLoopAnimation = Database.GetAnimationPooled("flyingfungus_releasegas_tell_loop");
            burpTellTransAnimation = Database.GetAnimationPooled("flyingfungus_releasegas_tell_trans");
            burpRecoverAnimation = Database.GetAnimationPooled("flyingfungus_releasegas_recover");
            cloudGrowAnimation = Database.GetAnimationPooled("flyingfungus_poisoncloud_grow");

            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // The fungus starts 52 pixels above the floor found by FindFloor from its spawn
            // position. startPos stays as the centre of its wander area.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 52);

            startPos = PositionF;
        }

        protected override void EnterState()
        {
            switch(State)
            {
                case EnemyState.Idle: 
                    if(LastState == EnemyState.Attack)
                    {
                        // A short extra rest after an attack, before it moves on.
                        StayIdled = 0.5f;
                    }
                    PlayAnimation(_idleAnimation);
                    _hoverOffset = 0;
                    _rotattime = 0;

                    break;
                case EnemyState.Attack:
                    PlayAnimation(burpTellAnimation);
                    break;
            }
        }

        public void Fire()
        {
            Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();

            // The cloud is a stationary projectile at nextCloudPosition, dealing
            // SpawnData.ProjectileDamage1. With KillOnCollision and DeathTimer it ends on contact
            // or after 12 seconds.
            projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("flyingfungus_poisoncloud"),
                Vector2.Zero, nextCloudPosition, SpawnData.ProjectileDamage1, true, 0.0f, null, 0.0f, 0.0f);
            projectile.KillOnCollision = true;
            projectile.DeathTimer = 12.0f;
            projectile.FlashColor = Color.White*0.3f;
            projectile.FlashSpeed = 8;
            projectile.FlashDeathTime = 1.0f;
            projectile.IsPoison = true;
            projectile.DeathSound = new SoundDescription(SoundNames.FLYING_FUNGUS_GAS_CLOUD_DISPERSE, 0.75f , -0.2f);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The grow animation is updated here, separately from the body's animation, so the
            // cloud keeps growing while the fungus moves on. Fire runs when it reports finished.
            if (cloudGrowAnimation.IsPlaying)
            {
                cloudGrowAnimation.Update(elapsed);

                if (cloudGrowAnimation.IsFinished)
                {
                    Fire();
                }
            }

            switch (State)
            {
                case EnemyState.Idle:
                    //Ensure there is a delay between moving and attacking for positioning. Stand idle!
                    if (ElapsedStateTime > 0.2f)
                    {
                        Vector2 oldTarget = TargetPosition;
                        // Rejection sampling inside ±100 pixels on X, and from 30 above to 48
                        // below startPos on Y, until the new point is 8–80 pixels from the
                        // previous target. Example: from (300, 200), (350, 210) is about 51 pixels
                        // away and is kept, while (390, 200) is 90 away and is redrawn. A zero
                        // previous target takes the first sample.
                        while (true)
                        {
                            TargetPosition = new Vector2(Utility.RandomBetween((startPos.X - 100f), (startPos.X + 100f)),
                                Utility.RandomBetween((startPos.Y - 30), (startPos.Y + 48.0f)));

                            if (oldTarget == Vector2.Zero)
                            {
                                break;
                            }
                            float distance = Vector2.Distance(oldTarget, TargetPosition);
                            if (distance >= 8 && distance <= 80)
                            {
                                break;
                            }
                        }

                        return EnemyState.Seek;
                    }
                    break;

                case EnemyState.Seek:
                    // Reaching the target within 4 pixels starts the gas attack.
                    if (Vector2.Distance(TargetPosition, Position) < 4)
                    {
                        return EnemyState.Attack;
                    }
                    HeadToPosition(elapsed);
                    break;

                case EnemyState.Attack:
                    // The sequence runs tell, then a looping tell, then a transition (which
                    // releases the cloud), then recover, then Idle.
                    if (CurrentAnimation == burpTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(burpTellLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == burpTellLoopAnimation)
                    {
                        // ElapsedStateTime counts from entering Attack, so the tell's length is
                        // part of the 0.5 seconds.
                        if (ElapsedStateTime > 0.5f)
                        {
                            PlayAnimation(burpTellTransAnimation);

                            // PlayAnimation runs first, so the "Fire" reference point is read from
                            // the transition animation, passing whether the fungus faces right.
                            nextCloudPosition = CurrentAnimation.GetReference(Position.Truncate(), "Fire", Facing == Direction.Right, null);

                            cloudGrowAnimation.Play();

                            SoundHelper.PlayPositional(SoundNames.FLYING_FUNGUS_GAS_CLOUD_RELEASE, Position, 0.8f, 0.25f, 400.0f);
                        }
                    }
                    else if (CurrentAnimation == burpTellTransAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(burpRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == burpRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
            }

            return State;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            // The growing cloud is drawn after the body so it appears on top of it.
            if (cloudGrowAnimation.IsPlaying)
            {
                cloudGrowAnimation.Draw(spriteBatch, nextCloudPosition);
            }
        }
    }
}
