/*
 * Pools and runs timed area attacks: short fire and gas blasts, molotov flames, flame columns and
 * fire trails that creep along the ground. ExplosionManager hands out slots from a fixed array of
 * Explosion objects. Each slot is set up by Initialize according to its ExplosionType, then
 * advanced once per frame by Update. A slot is returned to the pool when Update reports false.
 * Damage goes to the local player, the current room and spawned enemies. Which of them is hit
 * depends on ignorePlayer and on the type.
 */
namespace Chasm.Gameplay
{
    #region Using Statements
    using System;
    using Chasm.Graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Chasm.Gameplay.Weapons;
    using welsalor.common;
    using global::welsalor.common.Scripting.Attributes;

    #endregion

    public class Explosion
    {
        /// <summary>
        /// Selects the branch taken in both Initialize and Update, so a type must be handled
        /// consistently in both.
        /// </summary>
        public ExplosionType Type;

        /// <summary>
        /// Set from the caller, then snapped down onto the floor for GroundFire and the Columns
        /// types when a collision is found below it.
        /// </summary>
        private Vector2 Position;

        /// <summary>
        /// Seconds since Initialize; reset there, so a reused slot starts its timers at zero.
        /// </summary>
        private float TotalElapsedTime;

        /// <summary>
        /// Pooled animation; Deactivate hands it back to Database and nulls it, so a freed slot
        /// keeps no reference.
        /// </summary>
        private Animation2D animation;

        /// <summary>
        /// Hitbox offset relative to Position, filled only by LoadContent, which ExplosionManager
        /// calls once per pooled instance.
        /// </summary>
        private Rectangle bounds;

        /// <summary>
        /// Translates bounds to world space. For Position (100,200) and bounds (-30,-38,60,50) the
        /// result is (70,162,60,50).
        /// </summary>
        public Rectangle Hitbox
        {
            get
            {
                return new Rectangle((int)Position.X + bounds.X, (int)Position.Y + bounds.Y, bounds.Width, bounds.Height);
            }
        }

        private bool flip;

        /// <summary>
        /// When true the player is spared. CheckDamage and CheckLandEffectDamage then damage
        /// enemies instead, crediting the local player. DamageTest hits the room and enemies in
        /// either case.
        /// </summary>
        private bool ignorePlayer;

        /// <summary>
        /// Limits for the travelling trails. Initialize sets only X, for GroundFire. The Columns
        /// types read both X and Right from whatever the caller stored in this public field.
        /// </summary>
        public Rectangle ExplosionRange;
        private int damage;
        private bool travelRight;

        /// <summary>
        /// Pixels per update that each Columns front advances.
        /// </summary>
        private float _effectXSpeed = 4.8f;
        /// <summary>
        /// Seconds that _effectDelay must exceed before a Columns step also spawns a visual effect.
        /// </summary>
        private float effectMax = 0.1f;

        /// <summary>
        /// Optional callback invoked with each spawned GroundFire effect position.
        /// </summary>
        private Action<Vector2> _keyFrameEvent;

        /// <summary>
        /// X at which the last GroundFire effect was placed. It keeps effects at least 11 px apart.
        /// </summary>
        private int lastGroundFx;
        /// <summary>
        /// Current floor height of the GroundFire trail, updated from each successful raycast so
        /// the trail follows slopes.
        /// </summary>
        private int groundEffectY;
        private float groundEffectLeftX;
        private float groundEffectRightX;
        private float _effectDelay = 0;

        /// <summary>
        /// Must run before Hitbox is used; otherwise bounds is an empty rectangle at the origin.
        /// </summary>
        public void LoadContent()
        {
            bounds = new Rectangle(-30, -38, 60, 50);
        }

        /// <summary>
        /// Resets the per-use state and then prepares the type. GroundFire and the Columns types
        /// return early and never start an animation. Their Update branches also return before
        /// touching it.
        /// </summary>
        public void Initialize(ExplosionType type, Vector2 position, int damage, bool flip, Animation2D animationOverride, bool ignorePlayer, bool playSound, Action<Vector2> keyFrameEvent = null)
        {
            _keyFrameEvent = keyFrameEvent;
            this.Type = type;
            this.Position = position;
            this.TotalElapsedTime = 0f;
            this.flip = flip;
            this.ignorePlayer = ignorePlayer;
            this.damage = damage;

            if(playSound)
                SoundHelper.PlayPositional(SoundNames.EXPLOSION, Position, 0.8f, 0.0f, 400);

            // An override only replaces the current animation. Without one, the Normal and Gas
            // cases below reuse animation if it is still set and otherwise take a pooled default.
            if(animationOverride != null)
                animation = animationOverride;

            switch(type)
            {
                case ExplosionType.GroundFire:
                    travelRight = flip;
                    // flip picks the travel direction. From X=100 the trail ends at 164 when
                    // travelling right, or at 36 when travelling left.
                    ExplosionRange.X = travelRight ? (int) position.X + 64 : (int) position.X - 64;
                    // Searches downward for solid ground; a null result leaves Position where the
                    // caller put it.
                    var groundPos = GlobalShare.World.FindCollision(GlobalShare.World.CurrentRoom, Position, Direction.Down, 0, false, false, false);
                    if(groundPos != null)
                        Position = groundPos.Value;
                    groundEffectY = (int) Position.Y;
                    // Uses the parameter position (pre-snap X is the same either way) as the
                    // trail's starting X.
                    groundEffectLeftX = position.X;
                    _effectDelay = 0;
                    lastGroundFx = 0;
                    return;
                case ExplosionType.FlameColumn:
                    animation = Database.GetAnimationPooled("spell_flamecolumn_in");
                    break;
                case ExplosionType.Columns:
                case ExplosionType.ColumnsTall:
                    // Unlike the GroundFire search, two of the boolean flags here are true, so
                    // this floor search is configured differently.
                    var p = GlobalShare.World.FindCollision(GlobalShare.World.CurrentRoom, Position, Direction.Down, 0, true, true, false);
                    if(p != null)
                        Position = p.Value;
                   
                    _effectDelay = 0;
                    // Both fronts start at the same X and spread outward in Update.
                    groundEffectLeftX = position.X;
                    groundEffectRightX = position.X;
                    return;
                case ExplosionType.Normal:
                    if(animation == null)
                        animation = Database.GetAnimationPooled("fx_explosion");
                    break;
                case ExplosionType.Gas:
                    if(animation == null)
                        animation = Database.GetAnimationPooled("fx_gasexplosion");
                    break;
            }

            animation.Play();
        }

        /// <summary>
        /// Must be called before a slot is reused. It returns the animation to the pool and clears
        /// HitRegister entries keyed on this explosion.
        /// </summary>
        public void Deactivate()
        {
            if(animation != null)
                Database.EnqueueAnimation(animation);
            animation = null;
            HitRegister.ResetCollisions(this);
        }

        /// <summary>
        /// Damages the player (unless ignorePlayer), the room and every touching enemy inside
        /// Hitbox. When useRegister is set, enemies for which HitRegister.RegisterHit returns true
        /// are skipped. The player and room checks are not gated this way, so they can be hit on
        /// every call.
        /// </summary>
        private void DamageTest(bool useRegister)
        {


            //player
            Rectangle overlap;

            if(!ignorePlayer && Utility.RectangleIntersect(Hitbox, GlobalShare.LocalPlayer.HitBox, out overlap))
            {
                GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, damage, Position.ToPoint(), true, false, false);
            }

            GlobalShare.World.CurrentRoom.HitTest(this, Hitbox, damage, DamageType.Fire);

            //enemy
            var hit = GlobalShare.World.SpawnManager.HitTest(Hitbox);
            var touches = hit.Touching;
            for(int i = 0; i < touches.Count; ++i)
            {
                var e = touches[i];
                if(useRegister && HitRegister.RegisterHit(this, e))
                    continue;

                // Overlap is indexed in parallel with Touching. The centre of the overlap becomes
                // the damage point.
                var r = hit.Overlap[i];
                e.Hit(new DamageInfo(this, damage, DamageType.Fire, r.Center.ToVector2()));
            }
        }

        /// <summary>
        /// Returns false when the explosion is finished, and ExplosionManager then deactivates the
        /// slot. The trail types return from inside the switch. The other types fall through to the
        /// animation step at the end.
        /// </summary>
        public bool Update(float elapsedTime)
        {
            TotalElapsedTime += elapsedTime;

            // Cleared by the FlameColumn intro so that a stopped intro animation does not end the
            // explosion.
            bool active = true;

            switch(Type)
            {
                case ExplosionType.Molotov1:
                case ExplosionType.Molotov2:
                case ExplosionType.Molotov3:
                    // Each molotov level burns longer: 1.0, 1.5 or 2.0 seconds. It then leaves a
                    // closing flame effect and ends.
                    if (Type == ExplosionType.Molotov1 && TotalElapsedTime > 1.0f ||
                        Type == ExplosionType.Molotov2 && TotalElapsedTime > 1.5f ||
                        Type == ExplosionType.Molotov3 && TotalElapsedTime > 2.0f)
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("spell_molotov_flame_end"), Position);
                        return false;
                    }
                    CheckDamage();
                    break;
                case ExplosionType.GroundFire:
                    {
                    var effectXSpeed = 3;
                    bool anyHit = false;
                    bool clearShit = false;
                    // Moves 3 px per update until the end X is reached. From 100 towards 164 it
                    // takes 22 updates (reaching 166). The next update finds the condition false
                    // and returns false, ending the explosion.
                    if (travelRight ? groundEffectLeftX < ExplosionRange.X : groundEffectLeftX > ExplosionRange.X)
                    {
                        groundEffectLeftX += (travelRight ? effectXSpeed : -effectXSpeed);
                        // lastGroundFx starts at 0, so the first step normally qualifies at once,
                        // and later effects land roughly every 11-12 px.
                        if (Math.Abs(lastGroundFx - groundEffectLeftX) >= 11)
                        {
                            var groundPoint = new Point((int)groundEffectLeftX, groundEffectY - 16);
                            var landingPointLeft = Point.Zero;
                            // Casts from 16 px above the tracked floor down to 26 px below it,
                            // looking for the surface under the trail.
                            var raycastLeft = GlobalShare.World.Raycast(groundPoint, new Point(groundPoint.X, groundPoint.Y + 42), ref landingPointLeft, 0, false, true, false, true, TileType.Normal);

                            if (raycastLeft)
                            {
                                // The landing point must be more than 1 px below the ray start; a
                                // hit right at the start point is rejected.
                                if (landingPointLeft.Y - groundPoint.Y > 1)
                                {
                                    CheckLandEffectDamage((int)groundEffectLeftX);
                                    lastGroundFx = (int)groundEffectLeftX;
                                    groundEffectY = landingPointLeft.Y;
                                    var effectPos = new Vector2(groundEffectLeftX, groundEffectY);
                                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Spell_groundfire, effectPos);
                                    if (_keyFrameEvent != null)
                                    {
                                        _keyFrameEvent(effectPos);
                                    }
                                }
                                else
                                {
                                    // A blocked or missing surface sets this flag, which forces
                                    // the return value to false and ends the trail at once.
                                    clearShit = true;
                                }
                            }
                            else
                            {
                                clearShit = true;
                            }

                        }
                        anyHit = true;
                    }
                    if (clearShit)
                        anyHit = false;
                    return anyHit;
                    }
                case ExplosionType.Normal:
                    // Damage only during animation frames 1 to 4. The register keeps an enemy from
                    // being struck again while the window is open.
                    if(animation.CurrentFrame >= 1 && animation.CurrentFrame <= 4)
                    {
                        DamageTest(true);
                    }
                    break;
                case ExplosionType.Gas:
                    // Gas does no damage. It adds 120 of Poison to the player on overlapping
                    // frames 1 to 4.
                    if(animation.CurrentFrame >= 1 && animation.CurrentFrame <= 4 && !ignorePlayer)
                    {
                        if(Utility.RectangleIntersect(Hitbox, GlobalShare.LocalPlayer.HitBox))
                        {
                            GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Poison, 120);
                        }
                    }
                    break;
                case ExplosionType.FlameColumn:



                    CheckDamage();
                    // Three stages follow, chosen by animation name: intro, then the loop once the
                    // intro sits on its last frame, then the outro once more than 1.5 s have
                    // passed. Only the outro can end the explosion, because active stays true for
                    // it.
                    if(animation.Info.Name == "spell_flamecolumn_in")
                    {
                        active = false;
                        if(animation.CurrentFrame == animation.Info.TotalFrames - 1 && !animation.IsNewFrame)
                        {
                            animation = Database.GetAnimationPooled("spell_flamecolumn");
                            animation.Play();
                        }
                    }
                    else if(animation.Info.Name == "spell_flamecolumn")
                    {
                        // This switch can only happen once, since after it the name no longer
                        // matches this branch.
                        if(TotalElapsedTime > 1.5f)
                        {
                            animation = Database.GetAnimationPooled("spell_flamecolumn_out");
                            animation.Play();
                        }
                    }
                    break;
                case ExplosionType.Columns:
                case ExplosionType.ColumnsTall:
                    {
                        float effectXSpeed = _effectXSpeed;
                        float effectMaxWaitT = effectMax;

                        bool anyHit = false;
                        // Adds the total time since Initialize, not the frame time, so the gap
                        // between effects shrinks. At 0.016 s per frame the sums run 0.016, 0.048,
                        // 0.096, 0.16. The fourth frame spawns an effect and resets; the next one
                        // fires two frames later.
                        _effectDelay += TotalElapsedTime;

                        if(groundEffectLeftX > ExplosionRange.X)
                        {
                            groundEffectLeftX -= effectXSpeed;
                            // Acts only where this X is a surface: solid at Position.Y and open
                            // one pixel above it.
                            if(GlobalShare.World.PointCheckSimple(new Vector2(groundEffectLeftX, Position.Y)) &&
                                !GlobalShare.World.PointCheckSimple(new Vector2(groundEffectLeftX, Position.Y - 1.0f)))
                            {
                                CheckLandEffectDamage((int)groundEffectLeftX);

                                if(_effectDelay > effectMaxWaitT)
                                {
                                    if(Type == ExplosionType.ColumnsTall)
                                    {
                                      GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("boss_trell_groundstabfx"), new Vector2(groundEffectLeftX, Position.Y));
                                    }
                                    else
                                    {
                                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.WendigoImpact, new Vector2(groundEffectLeftX, Position.Y));
                                    }

                                }
                               
                            }
                            // Stays true while either front is still moving; once both pass their
                            // limits Update returns false.
                            anyHit = true;

                        }

                        // The right front mirrors the left one and stops at ExplosionRange.Right.
                        if(groundEffectRightX < ExplosionRange.Right)
                        {
                            groundEffectRightX += effectXSpeed;
                            if(GlobalShare.World.PointCheckSimple(new Vector2(groundEffectRightX, Position.Y)) &&
                                !GlobalShare.World.PointCheckSimple(new Vector2(groundEffectRightX, Position.Y - 1.0f)))
                            {
                                CheckLandEffectDamage((int)groundEffectRightX);
                                if(_effectDelay > effectMaxWaitT)
                                {
                                    if(Type == ExplosionType.ColumnsTall)
                                    {
                                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("boss_trell_groundstabfx"), new Vector2(groundEffectRightX, Position.Y));
                                    }
                                    else
                                    {
                                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.WendigoImpact, new Vector2(groundEffectRightX, Position.Y));
                                    }

                                }
                            }
                            anyHit = true;
                        }
                       
                        // The reset happens after both fronts, so one threshold crossing lets both
                        // fronts spawn their effect in the same update.
                        if(_effectDelay > effectMaxWaitT)

                           _effectDelay = 0;

                        return anyHit;
                    }
            }

            // Only the blast, gas, molotov and FlameColumn types reach this point, and they need a
            // non-null animation here.
            animation.Update(elapsedTime);
            if(!animation.IsPlaying)
            {
                if(active)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the per-frame hitboxes stored in the animation's info, translated by Position and
        /// mirrored by flip. Frames without an entry deal no damage.
        /// </summary>
        private void CheckDamage()
        {
            if(animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
            {
                var boxes = animation.Info.Hitboxes[animation.CurrentFrame];
                for(int i = boxes.Count - 1; i > -1; i--)
                {
                    var box = boxes[i].GetTranslated(Position, flip);

                    // The player check and the enemy check are exclusive, decided by ignorePlayer.
                    if(!ignorePlayer)
                    {
                        Rectangle overlap;
                        if(Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, box, out overlap))
                        {
                            GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, damage, Position.ToPoint(), true, false, false);
                        }
                    }
                    else
                    {
                        //enemy
                        var hit = GlobalShare.World.SpawnManager.HitTest(box);
                        var touches = hit.Touching;
                        for(int ix = 0; ix < touches.Count; ix++)
                        {
                            var e = touches[ix];
                            // Repeat hits on the same enemy are filtered by HitRegister with a
                            // 0.3f argument.
                            if(HitRegister.RegisterHit(this, e, 0.3f))
                                continue;

                            Rectangle r = hit.Overlap[ix];
                            // Enemy damage is credited to the local player, not to this explosion.
                            e.Hit(new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Fire, r.Center.ToVector2()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Damages a 16x16 box centred on x whose bottom edge sits at Position.Y. It uses the
        /// stored Position, not the traced GroundFire floor height.
        /// </summary>
        private void CheckLandEffectDamage(int x)
        {
            Rectangle overlap = new Rectangle();
            var effectPos = new Rectangle((int) x - 8, (int) (Position.Y - 16), 16, 16);
            if(!ignorePlayer)
            {
                if(Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, effectPos, out overlap))
                {
                    GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, damage, overlap.Center, true, false, false);
                }
            }
            else
            {
                GlobalShare.World.CurrentRoom.HitTest(this, effectPos, damage, DamageType.Fire);
                GlobalShare.World.SpawnManager.Hit(GlobalShare.LocalPlayer, damage, DamageType.Fire, effectPos);
            }
        }

        /// <summary>
        /// Draws nothing once the animation is null (after Deactivate, or for the trail types that
        /// never got one). It also skips a stopped animation.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if(animation == null)
                return;

            if(animation.IsPlaying)
            {
                animation.Draw(spriteBatch, Position, flip, 0, Color.White);
            }

            // Debug view: a fuchsia pixel marks Position. The yellow Hitbox overlay appears only
            // for Normal and Gas, the types that use Hitbox.
            if(GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, Position, Color.Fuchsia);
                if(Type == ExplosionType.Normal || Type == ExplosionType.Gas)
                {
                    spriteBatch.Draw(GlobalShare.WhitePixel, Hitbox, Color.Yellow * 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Fixed pool of Explosion objects. Indices move between an available queue and an active list,
    /// so no Explosion is allocated after construction.
    /// </summary>
    [ScriptEntity(true)]
    public class ExplosionManager
    {
        #region Constants

        private const int MaxExplosions = 20;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Every element is built once in the constructor and reused for the manager's lifetime.
        /// </summary>
        private Explosion[] explosions;

        /// <summary>
        /// Slots currently in use. Order is not kept, because removal swaps the last entry into the
        /// freed position.
        /// </summary>
        private System.Collections.Generic.List<int> indicesActive;

        private System.Collections.Generic.Queue<int> indicesAvailable;

        #endregion Fields

        #region Constructors

        public ExplosionManager()
        {
            explosions = new Explosion[MaxExplosions];

            for(int i = 0; i < MaxExplosions; i++)
            {
                explosions[i] = new Explosion();
            }

            indicesActive = new System.Collections.Generic.List<int>(MaxExplosions);
            indicesAvailable = new System.Collections.Generic.Queue<int>(MaxExplosions);

            for(int i = 0; i < MaxExplosions; i++)
            {
                explosions[i].LoadContent();
                indicesAvailable.Enqueue(i);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Moves the next free index into the active list. When the queue is empty it returns 0
        /// without recording it as active.
        /// </summary>
        private int GetNextIndex()
        {
            if(indicesAvailable.Count == 0)
                return 0;

            var index = indicesAvailable.Dequeue();
            indicesActive.Add(index);
            return index;
        }

        /// <summary>
        /// Script-facing blast at a position: Normal type, zero damage, no flip, default animation,
        /// player ignored, sound on.
        /// </summary>
        [ScriptMethod]
        public void AddScriptedExplosion(Vector2 position)
        {
            Add(ExplosionType.Normal, position, 0, false, null, true);
        }

        /// <summary>
        /// Returns the pooled instance so the caller can set public fields such as ExplosionRange
        /// right after Initialize.
        /// </summary>
        public Explosion Add(ExplosionType type, Vector2 position, int dmg, bool flip = false, Animation2D animationOverride = null, bool ignorePlayer = false, bool playSound = true, Action<Vector2> keyFrameEvent = null)
        {
            int index = GetNextIndex();
            explosions[index].Initialize(type, position, dmg, flip, animationOverride, ignorePlayer, playSound, keyFrameEvent);

            return explosions[index];
        }

        public void Update(float elapsedTime)
        {
            for(int i = 0; i < indicesActive.Count; i++)
            {
                // A finished slot is deactivated and requeued before it leaves the active list.
                if(!explosions[indicesActive[i]].Update(elapsedTime))
                {
                    explosions[indicesActive[i]].Deactivate();

                    indicesAvailable.Enqueue(indicesActive[i]);

                    // Swap-with-last then remove the tail keeps removal constant time.
                    if(indicesActive.Count > 1)
                        indicesActive[i] = indicesActive[indicesActive.Count - 1];
                    indicesActive.RemoveAt(indicesActive.Count - 1);
                }
            }
        }

        /// <summary>
        /// Deactivates and frees every active slot. It walks backwards so each RemoveAt takes the
        /// current last element.
        /// </summary>
        public void Cleanup()
        {
            for(int i = indicesActive.Count - 1; i > -1; i--)
            {
                explosions[indicesActive[i]].Deactivate();

                indicesAvailable.Enqueue(indicesActive[i]);
                indicesActive.RemoveAt(i);
            }
        }

        public void Draw(SpriteBatch sb)
        {
            for(int i = 0; i < indicesActive.Count; i++)
            {
                explosions[indicesActive[i]].Draw(sb);
            }
        }

        #endregion Methods
    }
}
