/*
 * Drives the Death Knight enemy through a state machine: an idle state that chooses between a
 * summon, a ground shockwave slash and a dashing stab, plus a death sequence. UpdateState picks
 * and advances states, and EnterState starts their animations. ExitState arms the stab and summon
 * cooldowns, which Update counts down. A slash starts a chain of shockwave steps that Update
 * advances every 0.08 s; each step places a pooled shockwave animation that is hit-tested against
 * the local player and rendered by Draw. The first engagement always summons three Ghost enemies,
 * and death ends with explosions, a saved flag and an opened door.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Keep")]
    public class DeathKnight : Enemy
    {
        /// <summary>
        /// One pooled shockwave effect: its position, its animation, and whether it is currently
        /// updated and drawn.
        /// </summary>
        private class TrollShockwave
        {
            public Vector2 Position;
            public Animation2D Animation;
            public bool IsActive;

            public TrollShockwave(Animation2D animation)
            {
                Animation = animation;
            }
        }

        /// <summary>
        /// Sets the size of the shockwave pool and also the number of steps in each slash chain.
        /// </summary>
        private const int maxShockwaves = 30;
        /// <summary>
        /// Seconds between shockwave steps.
        /// </summary>
        private const float shockWaveWait = 0.08f;
        /// <summary>
        /// Cooldowns in seconds, armed when the stab (Attack2) or summon (Attack3) state exits.
        /// </summary>
        private const float stabCooldownMax = 6;
        private const float summonCooldownMax = 12;
        private Animation2D idleAnimation;
        private Animation2D attackAnimation;
        private Animation2D attackTellAnimation;
        private Animation2D attackRecoverAnimation;
        private Animation2D stabAnimation;
        private Animation2D stabTellAnimation;
        private Animation2D stabRecoverAnimation;
        private Animation2D summonAnimation;
        private Animation2D summonRecoverAnimation;
        private Animation2D summonLoopAnimation;
        private Animation2D spawnAnimationAir;

        private List<TrollShockwave> shockwaves;
        /// <summary>
        /// Where the next shockwave step lands; it moves 16 units per step in the travel direction.
        /// </summary>
        private Vector2 shockWavePosition;
        /// <summary>
        /// Travel direction of the chain. It flips when a step fails the ground check, and it also
        /// mirrors every active shockwave in Draw.
        /// </summary>
        private bool shockWaveLeft;
        /// <summary>
        /// Steps left in the current chain; 0 means no chain is running.
        /// </summary>
        private int shockWaveCount;
        /// <summary>
        /// Seconds until the next step.
        /// </summary>
        private float shockWaveRemaining;
        public bool IsRebounding;

        /// <summary>
        /// False until the first summon; Idle forces a summon while it is false.
        /// </summary>
        private bool hasSummoned;
        private float dashForce;
        /// <summary>
        /// X position where the last slide effect was placed during the stab, so new effects appear
        /// only after more than 4 units of travel.
        /// </summary>
        private int lastSlideFXpos;
        /// <summary>
        /// Slashes still queued after the current one; set in EnterState and used by Idle.
        /// </summary>
        private int slashCount;
        private float stabCooldown;
        private float summonCooldown;

        /// <summary>
        /// Ghost spawn points, also used as draw positions for the spawn effect; the summon uses
        /// all three entries.
        /// </summary>
        private List<Vector2> enemySpawnPos = new List<Vector2> {new Vector2(192, 40), new Vector2(122, 50), new Vector2(262, 50)};

        public DeathKnight()
        {
            InitializeBody(38, 48);
            DefaultState = EnemyState.Idle;
            DeathFlamesDisabled = true;
            SightRange = new Vector2(232, 64);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("deathknight_idle");
            attackAnimation = Database.GetAnimationPooled("deathknight_shockwave");
            attackTellAnimation = Database.GetAnimationPooled("deathknight_shockwave_tell");
            attackRecoverAnimation = Database.GetAnimationPooled("deathknight_shockwave_recover");
            stabAnimation = Database.GetAnimationPooled("deathknight_stab");
            stabTellAnimation = Database.GetAnimationPooled("deathknight_stab_tell");
            stabRecoverAnimation = Database.GetAnimationPooled("deathknight_stab_recover");
            summonAnimation = Database.GetAnimationPooled("deathknight_summon");
            summonLoopAnimation = Database.GetAnimationPooled("deathknight_summon_loop");
            summonRecoverAnimation = Database.GetAnimationPooled("deathknight_summon_recover");
            spawnAnimationAir = Database.GetAnimationPooled("fx_enemyspawn_air");

            // The pool is built once with maxShockwaves entries, and each entry owns its own
            // pooled animation.
            shockwaves = new List<TrollShockwave>(maxShockwaves);
            for (int i = 0; i < maxShockwaves; i++)
            {
                shockwaves.Add(new TrollShockwave( Database.GetAnimationPooled("deathknight_shockwave_fx")));
            }
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Re-initializing resets the summon flag and deactivates every pooled shockwave, so
            // the enemy starts with no waves left over.
            FacePlayer();
            hasSummoned = false;
            for (int i = 0; i < shockwaves.Count; i++)
            {
                shockwaves[i].IsActive = false;
            }
        }

        protected override void ExitState()
        {
            base.ExitState();
            // Cooldowns start when the attack ends, so the 6 s and 12 s count from the end of the
            // stab and the summon, not from their start.
            switch (State)
            {
                case EnemyState.Attack2:
                    stabCooldown = stabCooldownMax;
                    break;
                case EnemyState.Attack3:
                    summonCooldown = summonCooldownMax;
                    break;
            }
        }

        public override bool Update(float elapsed)
        {
            // Base's result is held and returned after the shockwaves are processed, so waves keep
            // running while the enemy dies.
            bool dying = base.Update(elapsed);

            if (stabCooldown > 0)
            {
                stabCooldown -= elapsed;
            }

            if (summonCooldown > 0)
            {
                summonCooldown -= elapsed;
            }

            if (shockWaveCount > 0)
            {
                // A new chain sets shockWaveRemaining to 0, so its first step lands on the next
                // update; later steps come 0.08 s apart, and 30 steps take about 2.4 s.
                shockWaveRemaining -= elapsed;

                if (shockWaveRemaining <= 0)
                {
                    shockWaveRemaining = shockWaveWait;
                    shockWaveCount -= 1;
                    // The position advances before the wave is placed, so the first wave lands 35
                    // + 16 = 51 units in front of the knight.
                    shockWavePosition.X += 16 * (shockWaveLeft ? -1 : 1);

                    if (shockWaveCount == 0)
                    {
                        SoundHelper.PlayPositional(SoundNames.SHOCKWAVE_END, shockWavePosition, 0.7f, 0.1f, 400);
                    }
                    else
                    {
                        SoundHelper.PlayPositional(SoundNames.SHOCKWAVE_MOVEMENT, shockWavePosition, Utility.RandomBetween(0.8f, 0.9f), Utility.RandomBetween(0.1f, 0.25f));
                    }

                    // Reverses direction when PointCheckSimple reports the point one unit above
                    // the step, or fails for the point one unit below; the wave for this step is
                    // still placed, and the new direction applies from the next move.
                    if (GlobalShare.World.PointCheckSimple(new Vector2(shockWavePosition.X, shockWavePosition.Y - 1)) || !GlobalShare.World.PointCheckSimple(new Vector2(shockWavePosition.X, shockWavePosition.Y + 1)))
                    {
                        IsRebounding = true;
                        shockWaveLeft = !shockWaveLeft;
                    }

                    // Takes the first inactive slot; if every slot is active, index stays 0 and
                    // slot 0 is restarted.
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

            for (int i = 0; i < shockwaves.Count; i++)
            {
                if (shockwaves[i].IsActive)
                {
                    shockwaves[i].Animation.Update(elapsed);
                    // Hitboxes are looked up by frame, and frames without an entry deal no damage.
                    if (shockwaves[i].Animation.Info.Hitboxes.ContainsKey(shockwaves[i].Animation.CurrentFrame))
                    {
                        for (int j = 0; j < shockwaves[i].Animation.Info.Hitboxes[shockwaves[i].Animation.CurrentFrame].Count; j++)
                        {
                            Rectangle rectangle = GlobalShare.LocalPlayer.HitBox;
                            // Each hitbox for the frame is moved to the wave's position and tested
                            // against the player's hit box; every overlapping hitbox deals
                            // ProjectileDamage1 at the wave position on each update.
                            if (rectangle.Intersects(shockwaves[i].Animation.Info.Hitboxes[shockwaves[i].Animation.CurrentFrame][j].GetTranslated(shockwaves[i].Position, false)))
                            {
                                GlobalShare.LocalPlayer.Hit(this, DamageType.Hit, SpawnData.ProjectileDamage1, shockwaves[i].Position.ToPoint());
                            }
                        }
                    }
                    // A finished wave frees its slot for reuse.
                    if (shockwaves[i].Animation.IsFinished)
                    {
                        shockwaves[i].IsActive = false;
                    }
                }
            }

            return dying;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Attack:
                    // A new slash run rolls how many more slashes follow, and each later entry
                    // uses one up. Example: a roll of 2 gives this slash and two more before Idle
                    // chooses freely again.
                    if (slashCount == 0)
                        slashCount = Utility.RandomBetween(0, 3);
                    else
                        slashCount--;
                    PlayAnimation(attackTellAnimation);
                    break;
                case EnemyState.Attack2:
                    // Resets the slide-effect marker so the first stab update can place an effect.
                    lastSlideFXpos = 0;
                    PlayAnimation(stabTellAnimation);
                    break;
                case EnemyState.Attack3:
                    SoundHelper.PlayPositional(SoundNames.DEATH_KNIGHT_SUMMON, Position, 0.7f, 0, 400f);
                    PlayAnimation(summonAnimation);
                    // The spawn effect is advanced only inside Attack3 in UpdateState, and Draw
                    // renders it while it plays.
                    spawnAnimationAir.Play();
                    hasSummoned = true;
                    break;
                case EnemyState.Dead:
                    // Keeps the enemy from being removed while the two-second death sequence runs;
                    // the flag is cleared at the end of that sequence.
                    OverrideRemoval = true;
                    deathSoundElapsed = 0;
                    CurrentAnimation.Stop();
                    break;
            }
        }

        /// <summary>
        /// Timer between death explosions; reset to 0 on entering Dead.
        /// </summary>
        private float deathSoundElapsed;

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // While idle, the knight keeps turning toward the player.
                    Facing = GlobalShare.LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;

                    if (CanAttackNew)
                    {
                        // Entering this branch sets HasPlayerDamaged, and on later checks that
                        // flag admits an attack even when the player is out of range.
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            if (!HasPlayerDamaged)
                            {
                                HasPlayerDamaged = true;
                            }

                            // Order of priority: the first summon, then queued slashes, then a
                            // random summon once its cooldown is spent, then the stab once its
                            // cooldown is spent, and otherwise a slash.
                            if (!hasSummoned)
                                return EnemyState.Attack3;

                            if (slashCount > 0)
                                return EnemyState.Attack;

                            if (Utility.RandomBetween(0, 2) == 0 && summonCooldown <= 0)
                            {
                                return EnemyState.Attack3;
                            }

                            if (stabCooldown <= 0)
                            {
                                return EnemyState.Attack2;
                            }

                            return EnemyState.Attack;
                        }
                    }
                    break;
                case EnemyState.Attack:
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        if (CurrentAnimation.CurrentFrame == 2 && CurrentAnimation.IsNewFrame)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, -0.2f, 400f);
                        }
                        // ElapsedStateTime is reset when the slash starts, so the tell and the
                        // slash each last just over 1 s before moving on.
                        if (ElapsedStateTime > 1)
                        {
                            ElapsedStateTime = 0;
                            PlayAnimation(attackAnimation);
                            SoundHelper.PlayPositional(SoundNames.DEATH_KNIGHT_FIRE_SLASH, Position, 0.75f, 0.1f, 400);
                        }
                    }
                    else if (CurrentAnimation == attackAnimation)
                    {
                        // On entering frame 3, the shockwave chain starts 35 units in front at
                        // ground height and travels in the facing direction.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 3)
                        {
                            shockWaveCount = maxShockwaves;
                            shockWavePosition = new Vector2(Position.X + (Facing == Direction.Left ? -35 : 35), GroundPosition.Y);
                            shockWaveRemaining = 0;
                            shockWaveLeft = Facing == Direction.Left;
                        }
                        if (ElapsedStateTime > 1)
                        {
                            PlayAnimation(attackRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == attackRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Attack2:
                    if (CurrentAnimation == stabTellAnimation)
                    {
                        if (CurrentAnimation.CurrentFrame == 4 && CurrentAnimation.IsNewFrame)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, 0.1f, 400f);
                        }
                        // After 1.25 s of tell, the stab starts with a dash force of 8 and the
                        // state timer reset to 0.
                        if (ElapsedStateTime > 1.25f)
                        {
                            SoundHelper.PlayPositional(SoundNames.DEATH_KNIGHT_DASH_ATTACK, Position, 0.65f, 0.3f, 400f);
                            SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.8f, 0.4f, 400f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.3f, 0.2f, 400f);
                            PlayAnimation(stabAnimation);
                            ElapsedStateTime = 0;
                            dashForce = 8;
                        }
                    }
                    else if (CurrentAnimation == stabAnimation)
                    {
                        // Decays by 0.35 per update and is clamped at 0, so from 8 it reaches 0 on
                        // the 23rd update.
                        dashForce -= 0.35f;
                        if (dashForce < 0) dashForce = 0;

                        // While IsNextBlockFalloff is true no push is added; the existing velocity
                        // is left as it is.
                        if (!IsNextBlockFalloff)
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

                        // A slide effect needs remaining force, ground contact and more than 4
                        // units of travel since the last one; it spawns 3 units ahead at foot
                        // level with a small random vertical offset.
                        if (dashForce > 0 && (Math.Abs(Position.X - lastSlideFXpos) > 4) && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            var x = ((int)Position.X + ((Facing == Direction.Left) ? -3 : 3));
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(x, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        if (ElapsedStateTime > 1)
                        {
                            PlayAnimation(stabRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == stabRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            return EnemyState.Idle;
                    }

                    break;
                case EnemyState.Attack3:
                    if (spawnAnimationAir.IsPlaying)
                    {
                        spawnAnimationAir.Update(elapsed);
                    }

                    // Ghosts spawn on the update where the spawn effect enters the frame whose
                    // index equals maxShockwaves; one EnemyInfo per spawn point goes to the spawn
                    // manager.
                    if (spawnAnimationAir.CurrentFrame == maxShockwaves && spawnAnimationAir.IsNewFrame)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            EnemyInfo e = new EnemyInfo();
                            e.EnemyType = typeof(Ghost);
                            e.SpawnPosition = enemySpawnPos[i];
                            GlobalShare.World.SpawnManager.Spawn(e);
                        }
                        ElapsedStateTime = 0;
                    }

                    if (CurrentAnimation == summonAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(summonLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == summonLoopAnimation)
                    {
                        // The summon loop holds until the spawn effect finishes, which ties the
                        // recovery to the ghosts' appearance.
                        if (spawnAnimationAir.IsFinished)
                        {
                            PlayAnimation(summonRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == summonRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                            return EnemyState.Idle;
                    }

                    break;
                case EnemyState.Dead:
                    // For the first 2 s, an explosion with sound and a small camera shake fires
                    // every 0.15 s at a random offset of up to 20 units around the knight.
                    if (ElapsedStateTime < 2)
                    {
                        deathSoundElapsed += elapsed;
                        if (deathSoundElapsed > .15f)
                        {
                            deathSoundElapsed = 0;
                            SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0, 400);
                            GlobalShare.Camera.CameraShake(.10f, 100);
                            GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2((float)(Utility.RandomBetween(-20, 20) + Position.X), (float)(Utility.RandomBetween(-20, 20) + Position.Y)), true);
                        }
                    }
                    else
                    {
                        // After 2 s the knight may be removed, the defeat is stored in the world
                        // save state, and the room's vertical door with this prop id is opened if
                        // it is found.
                        GlobalShare.World.StrobeManager.Add(Color.White);
                        OverrideRemoval = false;
                        
                        GlobalShare.WorldSaveState.SetBoolean("keep_deathknight", true);

                        VerticalDoor door = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropById(105801);
                        if (door != null)
                        {
                            door.Open();
                        }
                    }
                    break;
            }

            return State;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // The spawn effect is drawn at all three spawn points while the knight is alive.
            if (IsAlive && spawnAnimationAir.IsPlaying)
            {
                for (int i = 0; i < 3; i++)
                {
                    spawnAnimationAir.Draw(spriteBatch, enemySpawnPos[i]);
                }
            }
            for (int i = 0; i < shockwaves.Count; i++)
            {
                if (shockwaves[i].IsActive)
                {
                    // Every active wave is mirrored by the current shockWaveLeft, so a rebound
                    // also flips waves that are already placed.
                    shockwaves[i].Animation.Draw(spriteBatch, shockwaves[i].Position, shockWaveLeft, 0, Color.White);
                }
            }
        }
    }
}
