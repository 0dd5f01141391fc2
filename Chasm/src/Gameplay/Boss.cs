/*
 * Runs a boss enemy through four phases on top of the base enemy behaviour: inactive, intro
 * sequence, a combat loop of randomly chosen pattern combos, and death sequence. Initialize must
 * run in a room whose behaviour is a BossRoom; it caches that room's bounds and crystal drop,
 * finds the floor under the spawn point and registers the boss in GlobalShare. Nothing updates or
 * draws until ActivateBoss sets Active. Update plays the intro until it reports done and then
 * starts the song. It picks combos while the local player lives, and after death runs the death
 * sequence until it notifies the room.
 */
using System;
using System.Collections.Generic;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay {
    [Category("ignore")]
    public class Boss : Enemy, IBoss {
        public bool Active { get; set; }
        public bool IntroFinished { get; set; }
        public bool DeathFinished { get; set; }
        /// <summary>
        /// Only hides the body sprite in Draw; the current combo is still drawn.
        /// </summary>
        public bool IsVisible = true;

        public virtual Rectangle RoomBounds { get; set; }

        public float WalkSpeed = 1f;

        public Animation2D IdleAnimation;
        public Animation2D WalkAnimation;

        public bool IgnoreIsOnGround;

        /// <summary>
        /// Half of MaxHP after the save state's HP multiplier is applied, so MaxHP 400 scaled to
        /// 600 gives 300.
        /// </summary>
        internal int CriticalHealth;
        public PatternCombo CurrentCombo;

        /// <summary>
        /// Pixel Y of the first solid tile at or below the spawn column; keeps its previous value
        /// if the scan finds no solid tile.
        /// </summary>
        internal float MapGround;
        internal float MapLeft;
        internal float MapRight;

        protected List<PatternCombo> Patterns = new List<PatternCombo>();
        internal BossRoom RoomBehaviour;

        Vector2 _crystalDrop;
        protected override bool CanBeBlocked { get { return false; } }

        /// <summary>
        /// When true, Update also runs the base UpdateState machine each frame before the combo
        /// logic.
        /// </summary>
        protected virtual bool UseStates { get { return false; } }

        /// <summary>
        /// Snapshot of the player's total damage taken, captured by ActivateBoss when the fight
        /// starts.
        /// </summary>
        public uint PlayerStartingDamage;

        public override void Initialize(EnemyInfo info) {
            base.Initialize(info);

            //cache a reference to this room behaviour because well 'need' it
            RoomBehaviour = GlobalShare.World.CurrentRoom.RoomBehavior as BossRoom;
            // The boss cannot work without its room behaviour, so setup fails right away rather
            // than later in Update.
            if (RoomBehaviour == null)
                throw new Exception("BossRoom behavior must be set");
            RoomBounds = RoomBehaviour.RoomBounds;
            _crystalDrop = RoomBehaviour.CrystalDrop;

            Active = false;

            //get the ground placement by using the spawn position
            int mapX = (int)(SpawnPosition.X / 16f);
            int mapY = (int)(SpawnPosition.Y / 16f);

            //boss rooms are only one screen size right now
            MapLeft = RoomBounds.X;
            MapRight = RoomBounds.Right;

            // Scans down from the spawn row; if row 10 is the first with a collision shape,
            // MapGround becomes 160.
            for (int y = mapY; y < GlobalShare.World.CurrentRoom.Template.CollisionMapHeight; y++) {
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[mapX, y]
                    .CollisionShape != TileShape.None) {
                    MapGround = y * 16;
                    break;
                }
            }

            // Combos are initialized on every Initialize call, so they are reset if the boss is
            // initialized again.
            foreach (PatternCombo combo in Patterns)
                combo.Initialize();

            GlobalShare.CurrentBoss = this;
            CurrentCombo = null;

            // A copy is passed by ref so the multiplier scales only the local value and MaxHP
            // itself stays unchanged.
            int maxHP = MaxHP;
            GlobalShare.WorldSaveState.GetEnemyHPMultiplyer(ref maxHP);
            CriticalHealth = maxHP / 2;
        }

        public override void Pause(bool paused) {
            // The active pattern is paused too, so its own timers and effects stop alongside the
            // boss.
            if (CurrentCombo != null && CurrentCombo.CurrentPattern != null)
                CurrentCombo.CurrentPattern.Pause(paused);

            base.Pause(paused);
        }

        protected override bool CheckForPlayerHits() {
            // Hits only land after the intro, while alive and colliding, and on frames whose
            // animation defines hitboxes; the base check runs last because && skips it otherwise.
            return State != EnemyState.Dead && IntroFinished && !IgnoreCollisions &&
                   CurrentAnimation.Info != null && CurrentAnimation.Info.Hitboxes.ContainsKey(CurrentAnimation.CurrentFrame)
                   && base.CheckForPlayerHits();
        }

        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes) {
            // During the intro the boss cannot be hit, so an empty result is returned.
            if (!IntroFinished) return new HitResult();
            return base.HitTest(r, includeAttackHitboxes);
        }

        public override bool Hit(DamageInfo info) {
            // The running pattern is told about the hit before the base damage handling runs.
            if (CurrentCombo != null && CurrentCombo.CurrentPattern != null)
                CurrentCombo.CurrentPattern.WasHit();
            return base.Hit(info);
        }

        public override void Kill(DamageInfo info) {
            // Unlike a normal enemy, the boss does not call base Kill; it cleans up combos, marks
            // itself dead and clears the global boss reference. Update then plays the death
            // sequence.
            foreach (PatternCombo combo in Patterns)
                combo.CleanUp();

            HP = 0;
            //set new state
            ChangeState(EnemyState.Dead);

            //play kill fx
            DeathFXAndXP(info);

            GlobalShare.CurrentBoss = null;
            // Music fades out over 3 seconds.
            GlobalShare.MusicPlayer.FadeOut(3f);
        }

        protected override void LoadAnimations() {
            base.LoadAnimations();

            foreach (PatternCombo combo in Patterns) {
                foreach (BossPattern pattern in combo.Patterns)
                    pattern.LoadAnimation();
            }
        }

        public override void Deactivate() {
            //cleanup in case they left a pattern active
            foreach (PatternCombo combo in Patterns)
                combo.CleanUp();
            base.Deactivate();
        }

        public override void PlayAnimation(Animation2D animation, Action callback = null, bool reverse = false) {
            CurrentAnimation = animation;
            // The body is resized to the new animation's frame size before playback so collisions
            // match the sprite.
            ChangeBodySize(animation.Info.FrameSize.X, animation.Info.FrameSize.Y);
            CurrentAnimation.Play(reverse, callback);
        }

        internal virtual PatternCombo GetNewPattern(PatternCombo current = null) {
            if (Patterns.Count == 0) {
                return null;
            }

            PatternCombo p = null;
            // Re-rolls until the pick differs from the current combo unless there is only one
            // combo; with combos A and B and current A, it loops until it draws B.
            do {
                int n = welsalor.common.Utility.RandomBetween(0, Patterns.Count);
                p = Patterns[n];
            } while (p == current && Patterns.Count != 1);
            
            return p;
        }

        /// <summary>
        /// The default finishes at once; subclasses return false while their intro is still
        /// running.
        /// </summary>
        protected virtual bool IntroSequence(float elapsed) {
            return true;
        }

        protected virtual bool DeathSequence(float elapsed) {
            return true;
        }

        protected void PlayAnimation() {
            CurrentAnimation.Play();
        }

        public virtual string SongName { get { return "boss"; } }

        public override bool Update(float elapsed) {
            // Returning true keeps an inactive boss in play, matching the final return, which is
            // only false once the death sequence is done.
            if (!Active) return true;

            if (HitTime > 0)
                HitTime -= elapsed;

            if (!IntroFinished) {
                IntroFinished = IntroSequence(elapsed);
                if (IntroFinished) {
                    GlobalShare.MusicPlayer.PlaySong(SongName);
                }
            } else if (State == EnemyState.Dead) {
                DeathFinished = DeathSequence(elapsed);

                // The room is told about the kill on the frame the death sequence reports done.
                if (DeathFinished && RoomBehaviour != null)
                    RoomBehaviour.BossKilled(this);
            } else {
                if (AttackCooldown > 0)
                    AttackCooldown -= elapsed;
                if (AlertTime > 0)
                    AlertTime -= elapsed;
                if (StrikeZoneTimeout > 0)
                    StrikeZoneTimeout -= elapsed;
                if (SideChangeDelay > 0)
                    SideChangeDelay -= elapsed;
                if (FrozenTime > 0)
                    FrozenTime -= elapsed;

                // A stun skips movement, combos and animation for the frame, but only while HP is
                // above zero.
                if (StunTime > 0 && HP > 0) {
                    StunTime -= elapsed;
                    return true;
                }

                // Velocity is rebuilt from zero each frame, and gravity and the combo add to it.
                LastVelocity = Velocity;
                Velocity = Vector2.Zero;

                if (UseStates) {
                    ElapsedStateTime += elapsed;

                    EnemyState newState = UpdateState(elapsed);
                    if (State != newState)
                        ChangeState(newState);
                }

                if (!IsOnGround && !IgnoreGravity)
                    Velocity.Y += GameSettings.Gravity;

                if (CurrentCombo != null) {
                    // When a combo finishes, another is chosen only if the player is alive;
                    // otherwise the boss goes idle.
                    if (CurrentCombo.Update(elapsed)) {
                        if (GlobalShare.LocalPlayer.IsAlive)
                            CurrentCombo = GetNewPattern(CurrentCombo);
                        else
                            CurrentCombo = null;
                    }

                    //set false so these don't mess up, but keep gravity 'working' (as in active when jumping)
                    if (IgnoreIsOnGround)
                        WasOnGround = false;

                    MoveBody(elapsed, IgnoreIsOnGround);
                    CheckForPlayerHits();
                } else {
                    // Restarts idle when another animation is current or the idle one has stopped.
                    if ((CurrentAnimation != null && IdleAnimation != null &&
                         CurrentAnimation != IdleAnimation) ||
                        (IdleAnimation != null && !IdleAnimation.IsPlaying))
                        PlayAnimation(IdleAnimation, null);

                    // The boss stays idle with no combo while the player is dead.
                    if (GlobalShare.LocalPlayer.IsAlive)
                        CurrentCombo = GetNewPattern(CurrentCombo);
                }
            }

            if (CurrentAnimation != null) {
                CurrentAnimation.Update(elapsed);
                CheckForPlayerHits();
            }

            return !DeathFinished;
        }

        internal void FlameEffect(Rectangle area, int maxExplosions = 20) {
            // Plays two positional sounds, spawns maxExplosions death effects at random points in
            // the area and adds 64 black and red blood particles.
            SoundHelper.PlayPositional(SoundNames.DIE_SMALL, Position, 0.2f, 0f, 400f);
            SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);

            for (int i = 0; i < maxExplosions; i++) {
                var fxPos = area.RandomPosition();
                GlobalShare.World.AnimatedEffectManager.Add(
                    AnimatedEffectType.EnemyDeath_Effect, fxPos
                );
            }

            GlobalShare.World.ParticleManager.AddBloodEffect(area, count: 64, color1: Color.Black,
                                                 color2: ColorPalette.UIRed);
        }

        public override void Draw(SpriteBatch spriteBatch) {
            if (!Active) return;

            bool flip = Facing == Direction.Right;

            if (IsVisible) {
                FlashEffectStart(spriteBatch);
                // The body sprite is drawn inside the flash effect calls, so hit flashes apply
                // only to it.
                if (CurrentAnimation != null)
                    CurrentAnimation.Draw(spriteBatch, GroundPosition, flip, Rotation, Color.White * Opacity);
                FlashEffectEnd(spriteBatch);
            }

            if (CurrentCombo != null)
                CurrentCombo.Draw(spriteBatch);
        }

        public void DrawUI(SpriteBatch sb) {}

        public void ActivateBoss() {
            Active = true;
            // The intro and death flags are reset so every activation replays the intro from the
            // start.
            IntroFinished = false;
            DeathFinished = false;

            PlayerStartingDamage = GlobalShare.LocalPlayer.Stats.DamageTaken;
        }
    }
}
