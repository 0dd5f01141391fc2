/*
 * Implements the player's thrown and summoned spells: six families (blades, axes, shuriken,
 * boomerang, projectile shield, molotov), each in three tiers, giving eighteen accepted SpellType
 * values. A cast starts in PerformAction, which checks and spends MP, picks a wind-up animation
 * for the player's posture and can cancel the action. UpdatePreMove then advances that animation,
 * calls Use once on frame 3 to spawn projectiles from the world's projectile manager, and ends the
 * action when the animation stops. Molotov and shield projectiles report their deaths back through
 * ProjectileKilled. Use and ProjectileKilled share two pieces of per-instance state: the attack
 * value captured at the last cast and the count of live shield orbiters.
 */
using System;
using System.Collections.Generic;
using Chasm.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using welsalor.common;

namespace Chasm.Gameplay.Weapons
{
    /// <summary>
    /// A spell cast by the player.
    /// </summary>
    public class Spell : ActiveItem
    {
        /// <summary>
        /// Fixed per instance by the constructor; almost every method switches on it, and Clone
        /// builds its copy from it.
        /// </summary>
        public SpellType SpellType;
        bool _canCrounch;
        bool _canStrafe;
        bool _canWalk;
        bool _isBlocking;
        bool _isDrawable;
        bool _overrideAnimations;
        /// <summary>
        /// Attack value read by GetATT when Use runs. It is the damage of that cast's projectiles,
        /// and ProjectileKilled later reads it to size molotov explosions and flame particles, so a
        /// newer cast overwrites the value used by older molotovs still in flight.
        /// </summary>
        int lastUseATT;
        /// <summary>
        /// Number of live shield orbiters. Use resets it and counts up as it spawns them, and
        /// ProjectileKilled counts down as they die. PerformAction refuses a new shield cast while
        /// it is above zero.
        /// </summary>
        private int ProjectileCount;
        /// <summary>
        /// Stored once in the constructor, so every molotov and shield projectile receives the same
        /// delegate instance pointing at ProjectileKilled.
        /// </summary>
        private Action<Projectile> _projectileKill;

        /// <summary>
        /// Static, so all Spell instances share one set of crash effects. The constructor creates
        /// all six together the first time any Spell is built.
        /// </summary>
        private static KnifeCrash _knifeCrash;
        private static MolotovCrash _molotovCrash;
        private static ShurikenCrash _shurikenCrash;
        private static AxeCrash _axeCrash;
        private static ShieldCrash _shieldCrash;
        private static BoomerangCrash _boomerangCrash;
        /// <summary>
        /// Set false when a cast starts and true once Use has fired, so a wind-up animation that
        /// reports frame 3 as new more than once still spawns projectiles only once per cast.
        /// </summary>
        private bool hasbeenUsed;

        /// <summary>
        /// This and the five properties below only expose flags that PerformAction sets at the
        /// start of every cast. Before any cast they hold their default values, which are all
        /// false.
        /// </summary>
        public override bool CanCrouch
        {
            get { return _canCrounch; }
        }

        public override bool CanStrafe
        {
            get { return _canStrafe; }
        }

        public override bool CanWalk
        {
            get { return _canWalk; }
        }

        public override bool IsBlocking
        {
            get { return _isBlocking; }
        }

        public override bool IsDrawable
        {
            get { return _isDrawable; }
        }

        public override bool OverrideAnimations
        {
            get { return _overrideAnimations; }
        }

        /// <summary>
        /// The type must belong to one of the six families; any other value, including Unknown,
        /// throws. The ID it builds uses the same "spell_{0}" pattern as GetSpellIdByType, so
        /// Database lookups by type find this item.
        /// </summary>
        public Spell(SpellType type)
        {
            Type = ItemType.Spell;
            SpellType = type;
            ID = string.Format("spell_{0}", SpellType);

            _projectileKill = ProjectileKilled;

            switch (type)
            {
                case SpellType.Blades://knife
                case SpellType.Blades1://knife
                case SpellType.Blades2://knife
                case SpellType.Axes://axe
                case SpellType.Axes1://axe
                case SpellType.Axes2://axe
                case SpellType.Shuriken: //shuriken
                case SpellType.Shuriken1: //shurikens
                case SpellType.Shuriken2: //shurikens
                case SpellType.Boomerang:
                case SpellType.Boomerang1:
                case SpellType.Boomerang2:
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    // Only _knifeCrash is tested because all six shared effects are created in the
                    // same block, so one null check stands for all of them.
                    if (_knifeCrash == null)
                    {
                        _knifeCrash = new KnifeCrash();
                        _molotovCrash = new MolotovCrash();
                        _shurikenCrash = new ShurikenCrash();
                        _axeCrash = new AxeCrash();
                        _shieldCrash = new ShieldCrash();
                        _boomerangCrash = new BoomerangCrash();
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Builds a fresh Spell of the same type so the constructor runs again (ID, callback,
        /// shared effects), then passes it to the base Clone overload, which returns the result.
        /// </summary>
        internal override Item Clone()
        {
            Spell clone = new Spell(SpellType);
            return Clone(clone);
        }

        /// <summary>
        /// A cast holds the player in place, so if the player is left strafing when the action ends
        /// they are put back into Standing before the base exit logic runs.
        /// </summary>
        internal override void Exit()
        {
            if (Movement == MovementState.Strafing)
            {
                GlobalShare.LocalPlayer.ChangeState(MovementState.Standing);
            }

            base.Exit();
        }

        public override void PerformAction(bool isLeftHand)
        {
            // Set to Attacking before the inner PerformAction runs, because that method cancels
            // the cast by resetting ActionMachine to None; the check below reads the result.
            ActionMachine = ActionState.Attacking;

            AttackHandLeft = isLeftHand;
            PerformAction();

            // A cancelled cast (not enough MP, or shield orbiters still alive) returns here, so no
            // ignore lists are cleared and no wind-up animation starts.
            if (ActionMachine == ActionState.None)
            {
                return;
            }

            // ClearIgnoreLists is called only after the cast is confirmed.
            ClearIgnoreLists();

            if (PlayerWindupAnimation != null)
            {
                PlayerWindupAnimation.Reset();
            }

            // The wind-up is always reset to its first frame above, but it only starts playing
            // here when PlayOnAction is set.
            if (PlayOnAction)
            {
                if (PlayerWindupAnimation != null) PlayerWindupAnimation.Play();
                if (WeaponWindupAnimation != null) WeaponWindupAnimation.Play();
            }
        }

        /// <summary>
        /// Only the third-tier spell of each family starts its crash effect, always with the
        /// argument 3. Lower tiers fall through the switch and nothing happens.
        /// </summary>
        private void PerformSpellCrash()
        {
            switch (SpellType)
            {
                case SpellType.Blades2: _knifeCrash.Start(3); break;
                case SpellType.Axes2: _axeCrash.Start(3); break;
                case SpellType.Shuriken2:  _shurikenCrash.Start(3); break;
                case SpellType.Boomerang2:  _boomerangCrash.Start(3); break;
                case SpellType.ProjectileShield2: _shieldCrash.Start(3); break;
                case SpellType.Molotov2: _molotovCrash.Start(3); break;
            }
        }

        /// <summary>
        /// Prepares one cast. It resets the hold-still flags and the used marker, decides whether
        /// the cast may go ahead, picks the wind-up animation and spends MP, or plays an error
        /// sound and sets ActionMachine to None.
        /// </summary>
        internal override void PerformAction()
        {
            // For the length of the cast the item is not drawn, does not block, and keeps the
            // player from crouching, strafing or walking, while its own animations override the
            // player's.
            _isBlocking = false;
            wasOnGround = IsOnGround;

            _isDrawable = false;
            _canStrafe = false;
            _canCrounch = false;
            _canWalk = false;
            _overrideAnimations = true;
            // Cleared here so UpdatePreMove fires Use again for this new cast.
            hasbeenUsed = false;

            // Only checks the MP; nothing is spent until the cast is confirmed further down.
            bool ok = MPHas(MP_Cost);

            if (SpellType == SpellType.ProjectileShield ||
                SpellType == SpellType.ProjectileShield1 ||
                SpellType == SpellType.ProjectileShield2)
            {
                // A new shield cannot be cast while any orbiter from the previous one is alive.
                // For example, with two of three orbiters left, ProjectileCount is 2 and the cast
                // fails with the error sound.
                if (ProjectileCount > 0) ok = false;
            }

            if (ok)
            {
                bool isOk = true;

                // Projectile spells use the "player_spell" animations and shields use
                // "player_spellup". In each group, crouching takes priority over being airborne,
                // which takes priority over standing.
                switch (SpellType)
                {
                    case SpellType.Blades://knife
                    case SpellType.Blades1://knife
                    case SpellType.Blades2://knife
                    case SpellType.Axes://axe
                    case SpellType.Axes1://axe
                    case SpellType.Axes2://axe
                    case SpellType.Shuriken: //shuriken
                    case SpellType.Shuriken1: //shurikens
                    case SpellType.Shuriken2: //shurikens
                    case SpellType.Boomerang:
                    case SpellType.Boomerang1:
                    case SpellType.Boomerang2:
                    case SpellType.Molotov:
                    case SpellType.Molotov1:
                    case SpellType.Molotov2:
                        if (Movement == MovementState.Crouch)
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spell_crouch", false);
                        }
                        else if (!IsOnGround)
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spell_jump", false);
                        }
                        else
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spell", false);
                        }
                        break;
                    case SpellType.ProjectileShield:
                    case SpellType.ProjectileShield1:
                    case SpellType.ProjectileShield2:
                        if (Movement == MovementState.Crouch)
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spellup_crouch", false);
                        }
                        else if (!IsOnGround)
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spellup_jump", false);
                        }
                        else
                        {
                            PlayerWindupAnimation = Database.GetAnimationPooled("player_spellup", false);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (isOk)
                {
                    // In Godmode the MP check above still applies, but no MP is taken.
                    if (!GlobalShare.Godmode)
                    {
                        MPUse(MP_Cost);
                    }
                }
                else
                {
                    ok = false;
                }
            }

            // Any rejection ends the action here. The outer PerformAction reads ActionState.None
            // and returns before any animation plays.
            if (!ok)
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                ActionMachine = ActionState.None;
            }
        }

        /// <summary>
        /// Spawns the projectiles for one cast. In this class it is called only from UpdatePreMove
        /// on wind-up frame 3. Positions come from the local player's position and facing at that
        /// moment.
        /// </summary>
        public override void Use(bool leftHand)
        {
            // Throw height starts 6 units above the player's Y, and 2 units lower than that when
            // crouching; so a player at Y 200 throws from 194 standing or 196 crouched.
            int y = (int)GlobalShare.LocalPlayer.Position.Y - 6;
            // Captured once per cast so every projectile of this cast, and any later molotov
            // explosion, uses the same attack value.
            lastUseATT = GetATT();

            if (GlobalShare.LocalPlayer.Movement == MovementState.Crouch)
            {
                y += 2;
            }

            switch (SpellType)
            {
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    {
                        string animation = null;

                        // Only the sprite differs between the three molotov tiers; flight is the
                        // same for all, and the tier's effect on the explosion is chosen later in
                        // ProjectileKilled.
                        if (SpellType == SpellType.Molotov) animation = "spell_molotov_1";
                        else if (SpellType == SpellType.Molotov1) animation = "spell_molotov_2";
                        else animation = "spell_molotov_3";

                        SoundHelper.Play(SoundNames.SWING, 0.5f, 0.5f);

                        float vel = 12f;

                        // The arch starts 100 units ahead of the player on the facing side, at the
                        // throw height computed above.
                        Vector2 pos = new Vector2(GlobalShare.LocalPlayer.Position.X + (GlobalShare.LocalPlayer.Facing == Direction.Right ? 100 : -100), y);

                        // Passing _projectileKill is what makes ProjectileKilled run when the
                        // bottle dies and produce the flames and explosion.
                        Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                        p.Initialize(
                            ProjectileCategory.Player,
                            Database.GetAnimationPooled(animation, false),
                            ProjectileType.Arch,
                            GlobalShare.LocalPlayer,
                            pos,
                            new Vector2(vel, 6),
                            lastUseATT,
                            true,
                            _projectileKill);
                        // An empty key is assigned here, and the flames come from ProjectileKilled
                        // instead.
                        p.DeathAnimationKey = string.Empty;
                        p.IgnoreCollisions = false;
                        p.FlipAnimation = GlobalShare.LocalPlayer.Facing == Direction.Left;
                        p.IgnorePlatforms = false;
                        p.FadeTime = 1.5f;
                        p.DisposeAnimation = true;
                        // With no bounces allowed and KillOnCollisionGroundOnly set, the bottle
                        // dies on ground contact rather than skipping along it.
                        p.MaxBounceCount = 0;
                        p.KillOnCollisionGroundOnly = true;
                        // Whatever velocity Initialize produced is then scaled: X by 0.9 and Y by
                        // 0.3. A velocity of (10, 5) would become (9, 1.5), giving a flatter
                        // throw.
                        p.Velocity = new Vector2(p.Velocity.X * 0.9f, p.Velocity.Y * 0.3f);
                        p.DmgType = DamageType.Fire;
                    }
                    break;
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                    {
                        SoundHelper.Play(SoundNames.SPELLS_SHIELD_ENGAGE, 0.4f, 0.1f);

                        // Defaults are for the first tier; the two upgrades raise the orbiter
                        // count and lifetime and lower the speed value passed to
                        // IntializeRotating.
                        string animation = "spell_projshield_1";
                        int count = 3;
                        // The step times the count makes a full turn in every tier: 3 × 2.0944 ≈
                        // 6.283, 4 × π/2 = 2π, and 6 × 1.0472 ≈ 6.283. So the orbiters are spaced
                        // evenly around the player.
                        float rotation = 2.0944f;
                        float vel = 0.1f;
                        float deathTimer = 5f;

                        if (SpellType == SpellType.ProjectileShield1)
                        {
                            animation = "spell_projshield_2";
                            count = 4;
                            rotation = (float)(Math.PI / 2f);
                            vel = 0.09f;
                            deathTimer = 6f;
                        }
                        else if (SpellType == SpellType.ProjectileShield2)
                        {
                            animation = "spell_projshield_3";
                            count = 6;
                            rotation = 1.0472f;
                            vel = 0.07f;
                            deathTimer = 7f;
                        }

                        // PerformAction only allows this cast once the count has reached zero, so
                        // resetting it here and counting each spawned orbiter below leaves it
                        // equal to the number of orbiters now alive.
                        ProjectileCount = 0;

                        // Angle offset of the next orbiter; it advances by the tier's step after
                        // each spawn. For the third tier the offsets are 0, 1.0472, 2.0944,
                        // 3.1416, 4.1888 and 5.2360.
                        float r = 0f;
                        int id = -1;
                        for (int i = 0; i < count; i++)
                        {
                            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                            // All orbiters receive _projectileKill, so each death lowers
                            // ProjectileCount by one in ProjectileKilled.
                            p.IntializeRotating(
                                ProjectileCategory.Player,
                                Database.GetAnimationPooled(animation, false),
                                Position,
                                24,
                                r,
                                lastUseATT,
                                vel,
                                _projectileKill);
                            p.Id = id;
                            p.DisposeAnimation = true;
                            p.IgnoreCollisions = true;
                            p.IgnoreTime = 0.5f;
                            p.DeathTimer = deathTimer;
                            p.FlashColor = Color.White * 0.3f;
                            p.FlashSpeed = 8f;
                            p.FlashDeathTime = 2f;
                            r += rotation;
                            p.Parent = GlobalShare.LocalPlayer;
     
                            // Counted per spawned orbiter, matching the one decrement each
                            // orbiter's death causes.
                            ProjectileCount++;
                        }
                    }
                    break;
                case SpellType.Boomerang:
                case SpellType.Boomerang1:
                case SpellType.Boomerang2:
                    {
                        // Holds the projectile and any pickup it has caught, so the update lambda
                        // below can reach both after Use returns.
                        var data = new BoomerangData();

                        string animation = null;

                        if (SpellType == SpellType.Boomerang) animation = "spell_boomerang_1";
                        else if (SpellType == SpellType.Boomerang1) animation = "spell_boomerang_2";
                        else animation = "spell_boomerang_3";

                        SoundHelper.Play(SoundNames.SPELLS_BOOMERANG_THROW, 0.5f, 0.0f);

                        Animation2D a = Database.GetAnimationPooled(animation, false);
                        Vector2 origin = Position + GlobalShare.LocalPlayer.Velocity;
                        Vector2 target = default(Vector2);

                        // How far ahead of the throw point the boomerang aims: 60 for the first
                        // tier, 80 for the second and 100 for the third.
                        int multiplier = 60;
                        switch (SpellType)
                        {
                            case SpellType.Boomerang1: multiplier = 80; break;
                            case SpellType.Boomerang2: multiplier = 100; break;
                        }
                        // The two upgraded tiers draw a trail behind the boomerang; the first tier
                        // uses the plain animation.
                        if (SpellType == SpellType.Boomerang1 || SpellType == SpellType.Boomerang2)
                        {
                            a.AnimationEffect = AnimationEffect.Trail;
                            a.TrailConfig = new TrailConfig
                            {
                                ElapsedTime = 0.0f,
                                FadeTime = 0.12f,
                                SpawnRate = 0.02f,
                            };
                        }

                        // Both branches put the target 8 units above the origin; only the
                        // horizontal side changes. For example, with origin (100, 50), the second
                        // tier aims at (180, 42) facing right and (20, 42) facing left.
                        if (Facing == Direction.Right)
                        {
                            target = origin + new Vector2(multiplier, -8);
                        }
                        else
                        {
                            target = origin - new Vector2(multiplier, 8);
                        }

                        // The origin includes the player's current velocity, so a moving player
                        // throws from where they are heading.
                        data.projectile = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Player,
                            a, ProjectileType.BoomeRang, GlobalShare.LocalPlayer, target, new Vector2(12, 0), lastUseATT, true);
                        // The velocity from creation is replaced by a ballistic velocity from the
                        // projectile's position toward the target, at speed 15, using the angle
                        // between the origin and a point 60 above the target.
                        data.projectile.Velocity = Projectile.BallisticVel(data.projectile.Position, target, (float)welsalor.common.Utility.AngleBetweenVectors(origin, target - new Vector2(0, 60)), 15f);

                        data.projectile.Multiplier = 8f;
                        data.projectile.TargetPosition = target;
                        data.projectile.DisposeAnimation = true;
                        data.projectile.DmgType = DamageType.Hit;
                        data.heldItem = null;

                        // Runs on each update of this projectile. Until it holds something it
                        // searches for a pickup; after that it only carries the one it holds.
                        data.projectile.UpdateCustomLogic = (p1) =>
                        {
                            //boomerang logic
                            if (data.heldItem != null)
                            {
                                // Once a pickup is held, no other pickup is ever grabbed by this
                                // projectile. If the held one becomes inactive it is simply no
                                // longer moved.
                                if (data.heldItem.Active)
                                {
                                    data.heldItem.Position = data.projectile.Position;
                                }
                            }
                            else
                            {
                                // Checks the active pickups in enumeration order and keeps the
                                // first one whose hitbox the projectile touches.
                                GlobalShare.World.Pickups.EnumerateActives(pickup =>
                                {
                                    // The callback returns false on the first hit and true
                                    // otherwise.
                                    if (data.projectile.HitTest(pickup.Hitbox))
                                    {
                                        data.heldItem = pickup;
                                        return false;
                                    }

                                    return true;
                                });
                            }
                        };
                    }
                    break;
                case SpellType.Shuriken:
                case SpellType.Shuriken1:
                case SpellType.Shuriken2:
                    {
                        string animation = null;
                        int count = 1;

                        // Tier sets both the sprite and how many shuriken are thrown: one, two or
                        // three.
                        if (SpellType == SpellType.Shuriken) animation = "spell_shuriken_1";
                        else if (SpellType == SpellType.Shuriken1) { count = 2; animation = "spell_shuriken_2"; }
                        else { animation = "spell_shuriken_3"; count = 3; }

                        SoundHelper.Play(SoundNames.SPELLS_SHURIKEN_THROW, 0.2f, 0.3f);

                        // The "knife" description is used only for its collide sound, which
                        // becomes each shuriken's death sound.
                        ProjectileDescription description = Database.ProjectileDescriptions["knife"];

                        // All shuriken start from the same point, 9 units ahead of the player and
                        // 1 below the throw height; only their vertical speeds differ.
                        Vector2 pos = new Vector2(GlobalShare.LocalPlayer.Position.X + (GlobalShare.LocalPlayer.Facing == Direction.Right ? 9 : -9), y + 1);

                        for (int i = 0; i < count; i++)
                        {
                            // Vertical speed fans the shuriken upward. One shuriken gets -30, two
                            // get -20 and -35, and three get -19, -35 and -53.
                            int ypos = -30;

                            if (count == 2)
                            {
                                ypos = i == 0 ? -20 : -35;
                            }
                            else if (count == 3)
                            {
                                switch (i)
                                {
                                    case 0: ypos = -19; break;
                                    case 1: ypos = -35; break;
                                    case 2: ypos = -53; break;
                                }
                            }

                            // No kill callback is passed, so shuriken deaths never reach
                            // ProjectileKilled.
                            var p = GlobalShare.World.ProjectileManager.GetProjectile();

                            p.Initialize(
                                ProjectileCategory.Player,
                                Database.GetAnimationPooled(animation, false), 
                                pos,
                                new Vector2((GlobalShare.LocalPlayer.Facing == Direction.Left ? -1 : 1) * 55, ypos),
                                null);

                            p.FlipAnimation = GlobalShare.LocalPlayer.Facing == Direction.Left;
                            p.Damage = lastUseATT;
                            p.DeathSound = new SoundDescription(description.CollideSound, 1.0f, 0.0f);
                            p.KillOnCollision = true;
                            p.DmgType = DamageType.Cut;
                        }
					}
                    break;
                case SpellType.Blades:
                case SpellType.Blades1:
                case SpellType.Blades2:
                    //knives
                    {
                        string animation = null;

                        // Tier sets the sprite, and below it sets the knife count and where the
                        // stack of knives starts vertically.
                        if (SpellType == SpellType.Blades) animation = "spell_knife_1";
                        else if (SpellType == SpellType.Blades1) animation = "spell_knife_2";
                        else animation = "spell_knife_3";

                        SoundHelper.Play(SoundNames.SPELLS_KNIFE_THROW, 0.3f, 0.1f);

                        // The knives share the knife description's collide sound as their death
                        // sound.
                        ProjectileDescription description = Database.ProjectileDescriptions["knife"];

                        // With spawn Y = y - start + i × 6, one knife spawns at y+4, two at y-1
                        // and y+5, and three at y-3, y+3 and y+9.
                        int count = 1;
                        int start = -4;
                        if (SpellType == SpellType.Blades1)
                        {
                            count = 2;
                            start = 1;
                        }
                        else if (SpellType == SpellType.Blades2)
                        {
                            count = 3;
                            start = 3;
                        }

                        // Each knife gets its own pooled animation, so the trail settings below
                        // apply to that knife alone.
                        for (int i = 0; i < count; i++)
                        {
                            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                            var fAnim = Database.GetAnimationPooled(animation, false);
                            fAnim.AnimationEffect = AnimationEffect.Trail;
                            fAnim.TrailConfig = new TrailConfig
                            {
                                ElapsedTime = 0.0f,
                                FadeTime = 0.08f,
                                SpawnRate = 0.02f,
                            };

                            // Knives fly level at 65 units horizontally in the facing direction,
                            // and no kill callback is passed.
                            p.Initialize(
                                ProjectileCategory.Player,
                                fAnim,
                                new Vector2(
                                    GlobalShare.LocalPlayer.Position.X + (GlobalShare.LocalPlayer.Facing == Direction.Right ? 10 : -10),
                                    y - start + (i * 6)),
                                new Vector2((GlobalShare.LocalPlayer.Facing == Direction.Left ? -1 : 1) * 65, 0),
                                null);

                            // A single knife flies straight. With two knives the first and last
                            // get -3 and +3 vertical speed; with three they get -7 and +7 and the
                            // middle knife stays level.
                            if (count > 1)
                            {
                                if (i == 0)
                                {
                                    p.Velocity.Y = count == 2 ? -3 : -7;
                                }
                                else if (i == count - 1)
                                {
                                    p.Velocity.Y = count == 2 ? 3 : 7;
                                }
                            }

                            p.FlipAnimation = GlobalShare.LocalPlayer.Facing == Direction.Left;
                            p.Damage = lastUseATT;
                            p.DeathSound = new SoundDescription(description.CollideSound, 1.0f, 0.0f);
                            p.KillOnCollision = true;
                            p.DmgType = DamageType.Cut;
                        }
                    }
                    break;
                case SpellType.Axes:
                case SpellType.Axes1:
                case SpellType.Axes2:
                    {
                        string animation = null;

                        if (SpellType == SpellType.Axes) animation = "spell_axe_1";
                        else if (SpellType == SpellType.Axes1) animation = "spell_axe_2";
                        else animation = "spell_axe_3";

                        SoundHelper.Play(SoundNames.SPELLS_AX_THROW, 0.4f, 0.1f);

                        // The axe uses the same arch setup as the molotov, starting 100 units
                        // ahead, with a horizontal value of 11 instead of 12.
                        float vel = 11;

                        Vector2 pos = new Vector2(GlobalShare.LocalPlayer.Position.X + (GlobalShare.LocalPlayer.Facing == Direction.Right ? 100 : -100), y);

                        Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                        p.Initialize(
                            ProjectileCategory.Player,
                            Database.GetAnimationPooled(animation, false),
                            ProjectileType.Arch,
                            GlobalShare.LocalPlayer,
                            pos,
                            new Vector2(vel, 6),
                            lastUseATT,
                            true);
                        // With collisions ignored and no kill callback, the axe follows its whole
                        // arch, and its death never reaches ProjectileKilled.
                        p.IgnoreCollisions = true;
                        p.FlipAnimation = GlobalShare.LocalPlayer.Facing == Direction.Left;
                        p.FadeTime = 1.5f;
                        p.DisposeAnimation = true;
                        p.IgnoreTime = 0.25f;
                        p.Multiplier = 7.2f;
                        // The velocity from Initialize is scaled: X by 0.8 and Y by 0.85. A
                        // velocity of (10, 6) would become (8, 5.1).
                        p.Velocity = new Vector2(p.Velocity.X * 0.8f, p.Velocity.Y * 0.85f);
                        p.DmgType = DamageType.Cut;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Spawns one small flame projectile 24 units above the given point, offset 4 to 14 units
        /// to the left or right depending on random draws. It deals a fixed 10 damage, unlike the
        /// molotov particles, which use half the cast's attack.
        /// </summary>
        private void SplashDamage(Vector2 vect)
        {
            for (int i = 0; i < 1; i++)
            {
                var p = Vector2.Zero;
                // Results 0 and 1 pick the left and right side directly; result 2 picks a side
                // with a second random draw.
                switch (welsalor.common.Utility.RandomBetween(0, 3))
                {
                    case 0: p = vect + new Vector2(welsalor.common.Utility.RandomBetween(-14, -4), -24); break;
                    case 1: p = vect + new Vector2(welsalor.common.Utility.RandomBetween(4, 14), -24); break;
                    case 2:
                        {
                            var l = welsalor.common.Utility.RandomBetween(0, 2) == 0;
                            p = vect + new Vector2(l ? welsalor.common.Utility.RandomBetween(-14, -4) : welsalor.common.Utility.RandomBetween(4, 14), -24);
                        }
                        break;
                }

                // The flame lives for 0.6 with a 0.25 flash before death and moves slowly at speed
                // 0.01.
                Projectile pl = GlobalShare.World.ProjectileManager.GetProjectile(
                    ProjectileCategory.Player,
                    Database.GetAnimationPooled("wraith_flame_small", false),
                    p,
                    vect - new Vector2(0, 4),
                    10,
                    32,
                    15,
                    true,
                    null, 0.0f, false);

                pl.DeathTimer = 0.6f;
                pl.FlashDeathTime = 0.25f;
                pl.FlashColor = Color.White * 0.3f;
                pl.FlashSpeed = 15f;
                pl.Speed = 0.01f;
            }
        }

        /// <summary>
        /// Called through _projectileKill, which Use gives only to molotov and shield projectiles.
        /// For a molotov it plays impact effects and, on solid ground, adds an explosion; for a
        /// shield orbiter it lowers the live count.
        /// </summary>
        private void ProjectileKilled(Projectile projectile)
        {
            // Molotov cases branch on UpgradeLevel for the explosion tier, not on which Molotov
            // type this is.
            switch (SpellType)
            {
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    // The start flame and both sounds play at every impact, even when no explosion
                    // follows.
                    GlobalShare.World.AnimatedEffectManager.Add(
                                Database.GetAnimationPooled("spell_molotov_flame_start", false),
                                new Vector2(projectile.Position.X, projectile.Position.Y),
                                true,
                                0.0f,
                                null);

                    SoundHelper.PlayPositional(SoundNames.EXPLOSION, projectile.Position, 0.3f, 0.4f, 400);

                    SoundHelper.PlayPositional(SoundNames.SPELLS_MOLOTOV_HIT, projectile.Position, 0.6f, 0.1f, 400);

                    //don't damage if above ground
                    if (!GlobalShare.World.PointCheckSimple(projectile.Position, false, false, false))
                    {
                        // Jumps to the empty Blades case, which only breaks. So an impact the
                        // point check rejects shows the start flame and plays its sounds but deals
                        // no explosion damage.
                        goto case SpellType.Blades;
                    }

                    // Upgrade level 0 (or any value other than 1 or 2) uses the first explosion
                    // type and flame animation.
                    string animation = "spell_molotov_flame_1";
                    ExplosionType eType = ExplosionType.Molotov1;

                    if (UpgradeLevel == 1)
                    {
                        eType = ExplosionType.Molotov2;
                        animation = "spell_molotov_flame_2";
                    }
                    else if (UpgradeLevel == 2)
                    {
                        eType = ExplosionType.Molotov3;
                        animation = "spell_molotov_flame_3";

                        // The top tier also throws three flame particles 24 units above the impact
                        // point: the first 4 to 14 units to the left, the second 4 to 14 to the
                        // right, and the third on a random side.
                        for (int i = 0; i < 3; i++)
                        {
                            var p = Vector2.Zero;
                            if (i == 0)
                            {
                                p = projectile.Position + new Vector2(welsalor.common.Utility.RandomBetween(-14, -4), -24);
                            }
                            else if (i == 1)
                            {
                                p = projectile.Position + new Vector2(welsalor.common.Utility.RandomBetween(4, 14), -24);
                            }
                            else
                            {
                                var l = welsalor.common.Utility.RandomBetween(0, 2) == 0;
                                p = projectile.Position + new Vector2(l ? welsalor.common.Utility.RandomBetween(-14, -4) : welsalor.common.Utility.RandomBetween(4, 14), -24);
                            }

                            // Particles deal half the cast's attack, using integer division; an
                            // attack of 25 gives 12 damage per particle.
                            Projectile pl = GlobalShare.World.ProjectileManager.GetProjectile(
                                ProjectileCategory.Player,
                                Database.GetAnimationPooled("spell_molotov_flame_3_particle", false),
                                p,
                                projectile.Position - new Vector2(0, 4),
                                lastUseATT / 2,
                                32,
                                15,
                                true,
                                null, 0.0f, false);

                            pl.DeathAnimationKey = string.Empty;
                            pl.DeathTimer = 0.6f;
                            pl.FlashDeathTime = 0.25f;
                            pl.FlashColor = Color.White*0.3f;
                            pl.FlashSpeed = 15f;
                            pl.Speed = 0.01f;
                        }
                    }

                    // The explosion also deals half the attack, truncated: 25 × 0.5 = 12.5, which
                    // becomes 12. The flip argument is true when the player stands to the left of
                    // the impact.
                    GlobalShare.World.ExplosionManager.Add(
                       eType,
                      new Vector2(projectile.Position.X, projectile.Position.Y),
                      (int)(lastUseATT * 0.5f),
                      (GlobalShare.LocalPlayer.Position.X < projectile.Position.X), //flip
                      Database.GetAnimationPooled(animation, false),
                      true,
                      false,
                      null);
                    
                    break;
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                    //reduce shield count
                    ProjectileCount--;
                    break;
                case SpellType.Blades:
                case SpellType.Axes:
                case SpellType.Shuriken:
                case SpellType.Boomerang:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void UpdatePostMove(float elapsed)
        {
            // Boomerangs skip the base post-move update; every other spell family runs it.
            switch (SpellType)
            {
                case SpellType.Blades://knife
                case SpellType.Blades1://knife
                case SpellType.Blades2://knife
                case SpellType.Axes://axe
                case SpellType.Axes1://axe
                case SpellType.Axes2://axe
                case SpellType.Shuriken://shuriken
                case SpellType.Shuriken1://shurikens
                case SpellType.Shuriken2://shurikens
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    base.UpdatePostMove(elapsed);
                    break;
                case SpellType.Boomerang:
                case SpellType.Boomerang1:
                case SpellType.Boomerang2:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal override void SetAnimation()
        {
            // Uses the same posture order as the projectile spells in PerformAction: crouching
            // first, then airborne, then standing. It always picks the non-shield animations and
            // refreshes wasOnGround first.
            wasOnGround = IsOnGround;
            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_spell_crouch", false);
            }
            else if (!wasOnGround)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_spell_jump", false);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_spell", false);
            }
        }

        public override ActionState UpdatePreMove(float elapsed)
        {
            // All eighteen spell types share one path here. It assumes PerformAction already set
            // PlayerWindupAnimation, because the animation is read without a null check.
            switch (SpellType)
            {
                case SpellType.Blades://knife
                case SpellType.Blades1://knife
                case SpellType.Blades2://knife
                case SpellType.Axes://axe
                case SpellType.Axes1://axe
                case SpellType.Axes2://axe
                case SpellType.Shuriken://shuriken
                case SpellType.Shuriken1://shurikens
                case SpellType.Shuriken2://shurikens
                case SpellType.Boomerang:
                case SpellType.Boomerang1:
                case SpellType.Boomerang2:
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    // The wind-up advances first, so the frame checks below see this update's
                    // frame.
                    PlayerWindupAnimation.Update(elapsed);

                    // Projectiles are spawned when frame 3 is first reached. hasbeenUsed keeps
                    // later new-frame reports from spawning a second volley in the same cast.
                    if (PlayerWindupAnimation.IsNewFrame && PlayerWindupAnimation.CurrentFrame == 3 && !hasbeenUsed)
                    {
                        Use(AttackHandLeft);
                        hasbeenUsed = true;
                    }

                    // The action ends only when the wind-up stops playing. Exit may return the
                    // player to Standing, and returning None ends the action.
                    if (!PlayerWindupAnimation.IsPlaying)
                    {
                        Exit();
                        return ActionState.None;
                    }

                    return ActionMachine;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The held item has no sprite of its own, so this draws nothing.
        /// </summary>
        public override void DrawItem(SpriteBatch sb)
        {
        }

        /// <summary>
        /// Every valid spell type draws through the base Draw; any other value draws nothing.
        /// </summary>
        public override void Draw(SpriteBatch sb, Color finalColor)
        {
            switch (SpellType)
            {
                case SpellType.Blades://knife
                case SpellType.Blades1://knife
                case SpellType.Blades2://knife
                case SpellType.Axes://axe
                case SpellType.Axes1://axe
                case SpellType.Axes2://axe
                case SpellType.Shuriken://shuriken
                case SpellType.Shuriken1://shurikens
                case SpellType.Shuriken2://shurikens
                case SpellType.Boomerang:
                case SpellType.Boomerang1:
                case SpellType.Boomerang2:
                case SpellType.ProjectileShield:
                case SpellType.ProjectileShield1:
                case SpellType.ProjectileShield2:
                case SpellType.Molotov:
                case SpellType.Molotov1:
                case SpellType.Molotov2:
                    base.Draw(sb, finalColor);
                    break;
                default:
                    //nothing
                    break;
            }
        }

        #region Spell Helpers

        /// <summary>
        /// Maps each SpellType to its "spell_" ID. GetSpellIdByType fills it on first use and it is
        /// then shared by all callers.
        /// </summary>
        private static Dictionary<SpellType, string> spellTypeCache = new Dictionary<SpellType, string>();

        /// <summary>
        /// Maps any tier to the first tier of its family; for example, Axes2 and Axes1 both give
        /// Axes. Any value outside the six families, including Unknown, gives Unknown.
        /// </summary>
        public static SpellType GetSpellBase(SpellType s)
        {
            switch (s)
            {
                case SpellType.Blades: return SpellType.Blades;
                case SpellType.Blades1: return SpellType.Blades;
                case SpellType.Blades2: return SpellType.Blades;
                case SpellType.Axes: return SpellType.Axes;
                case SpellType.Axes1: return SpellType.Axes;
                case SpellType.Axes2: return SpellType.Axes;
                case SpellType.Molotov: return SpellType.Molotov;
                case SpellType.Molotov1: return SpellType.Molotov;
                case SpellType.Molotov2: return SpellType.Molotov;
                case SpellType.ProjectileShield: return SpellType.ProjectileShield;
                case SpellType.ProjectileShield1: return SpellType.ProjectileShield;
                case SpellType.ProjectileShield2: return SpellType.ProjectileShield;
                case SpellType.Boomerang: return SpellType.Boomerang;
                case SpellType.Boomerang1: return SpellType.Boomerang;
                case SpellType.Boomerang2: return SpellType.Boomerang;
                case SpellType.Shuriken: return SpellType.Shuriken;
                case SpellType.Shuriken1: return SpellType.Shuriken;
                case SpellType.Shuriken2: return SpellType.Shuriken;
            }

            // Reached for any value the switch does not name.
            return SpellType.Unknown;
        }

        /// <summary>
        /// Returns the next tier of the same family. Following it gives Blades, then Blades1, then
        /// Blades2, then Unknown, because third tiers and any other value have no upgrade.
        /// </summary>
        public static SpellType GetSpellUpgrade(SpellType s)
        {
            switch (s)
            {
                case SpellType.Blades: return SpellType.Blades1;
                case SpellType.Blades1: return SpellType.Blades2;
                case SpellType.Axes: return SpellType.Axes1;
                case SpellType.Axes1: return SpellType.Axes2;
                case SpellType.Molotov: return SpellType.Molotov1;
                case SpellType.Molotov1: return SpellType.Molotov2;
                case SpellType.ProjectileShield: return SpellType.ProjectileShield1;
                case SpellType.ProjectileShield1: return SpellType.ProjectileShield2;
                case SpellType.Boomerang: return SpellType.Boomerang1;
                case SpellType.Boomerang1: return SpellType.Boomerang2;
                case SpellType.Shuriken: return SpellType.Shuriken1;
                case SpellType.Shuriken1: return SpellType.Shuriken2;
            }

            // Unknown here lets GetSpellByType return null for a spell with no upgrade.
            return SpellType.Unknown;
        }

        /// <summary>
        /// Builds the ID the same way the constructor builds ID, so the result matches the ID of a
        /// Spell of that type.
        /// </summary>
        public static string GetSpellIdByType(SpellType t)
        {
            // The cache is filled only while it is empty, with one entry for each enum value
            // including Unknown, so every SpellType value is found by the lookup below.
            if (spellTypeCache.Count == 0)
            {
                foreach (SpellType st in Enum.GetValues(typeof(SpellType)))
                {
                    spellTypeCache.Add(st, string.Format("spell_{0}", st));
                }
            }

            return spellTypeCache[t];
        }

        /// <summary>
        /// Looks up the spell item for a type by its ID. The clone flag is passed straight to
        /// Database.GetItem.
        /// </summary>
        public static Spell GetSpellByType(SpellType t, bool clone)
        {
            // Unknown, as returned by GetSpellBase and GetSpellUpgrade when there is no match,
            // gives null without a lookup.
            if (t == SpellType.Unknown)
            {
                return null;
            }

            string id = GetSpellIdByType(t);

            // The "as" cast gives null rather than throwing if the item found is not a Spell.
            var spell = Database.GetItem(id, clone) as Spell;

            return spell;
        }

        #endregion

        /// <summary>
        /// Created per boomerang throw and captured by that boomerang's update lambda. The lambda
        /// needs a reference to the projectile and must remember the pickup it caught across
        /// updates.
        /// </summary>
        private sealed class BoomerangData
        {
            public Projectile projectile;
            public Pickup heldItem;
        }
    }
}
