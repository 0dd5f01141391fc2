/*
 * Loads the player's animations and collision polygon, and handles damage, input buffering and
 * scripted control for the player. Damage arrives through Hit for attacks and Drain for
 * defence-bypassing damage; both scale the value with the save state's damage multiplier, clamp HP
 * at zero, update stats, sounds, camera shake and the damage flash, and then change movement
 * state. Player attacks reach props and enemies through the two HitTest helpers, which use
 * HitRegister so a target is struck once per registration. Pressed actions go into a ring buffer
 * (_inputBuffer and _bufferIndex) that the buffer queries search backwards from the newest entry.
 */
#region USINGS

using System;
using System.Collections.Generic;
using System.Reflection;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Chasm {
    public partial class Player : Body {
        public void LoadContent() {
            //Huds
            hudInteractMicrosoftAnimation = Database.GetAnimation("ui_action_up", true);
            hudInteractSonyAnimation = Database.GetAnimation("ui_action_sony_up", true);
            hudInteractSwitchAnimation = Database.GetAnimation("ui_action_switch_up", true);

            //FXS
            lanternAnimation = Database.GetAnimation("fx_lightSource", true);

            //Hazards
            quicksandAnimation = Database.GetAnimation("bg_cata_quicksand", true);
            boilingbloodAnimation = Database.GetAnimation("bg_cata_oil", true);
            oilAnimation = Database.GetAnimation("bg_keep_oil", true);
            lavaAnimation = Database.GetAnimation("bg_magma_lava", true);
            sludgeAnimation = Database.GetAnimation("bg_gardens_sludge", true);

            //Goop
            animation_tangledgoop = Database.GetAnimation("fx_gooptangle", true);
            
            // Two trail settings: running fades faster (0.04) than the other trailing animations
            // (0.06); both spawn at the same 0.01 rate.
            var runConfig = new TrailConfig() { ElapsedTime = 0.00f, FadeTime = 0.04f, SpawnRate = 0.01f };
            var backdashConfig = new TrailConfig() { ElapsedTime = 0.00f, FadeTime = 0.06f, SpawnRate = 0.01f };

            // Every animation below is fetched with false as the second argument, unlike the HUD,
            // effect and hazard animations above, which pass true.
            animation_backdash = Database.GetAnimation("player_backdash", false);
            animation_backdash.AnimationEffect = AnimationEffect.Trail;
            // One backdashConfig instance is assigned to the backdash, fall, jump and slide
            // animations alike.
            animation_backdash.TrailConfig = backdashConfig;

            animation_backdash_prep = Database.GetAnimation("player_backdash_prep", false);
            animation_backdash_recover = Database.GetAnimation("player_backdash_recover", false);
            animation_canarytransport = Database.GetAnimation("player_canarytransport", false);
            animation_chestopen = Database.GetAnimation("player_chestopen", false);
            animation_crouch = Database.GetAnimation("player_crouch", false);
            animation_crouch_idle = Database.GetAnimation("player_crouch_idle", false);
            animation_death_fall = Database.GetAnimation("player_death_fall", false);
            animation_death_land = Database.GetAnimation("player_death_land", false);
            animation_death_water = Database.GetAnimation("player_death_water", false);
            animation_death_water_drown = Database.GetAnimation("player_death_water_drown", false);
            animation_death_water_idle = Database.GetAnimation("player_death_water_idle", false);
            animation_divekick = Database.GetAnimation("player_divekick90", false);
            animation_divekick45 = Database.GetAnimation("player_divekick60", false);
            animation_door_enter = Database.GetAnimation("player_door_enter", false);
            animation_door_exit = Database.GetAnimation("player_door_exit", false);
            animation_elevator = Database.GetAnimation("player_elevator", false);
            animation_endinglay = Database.GetAnimation("player_endinglay", false);
            animation_endinglay_eyesopen = Database.GetAnimation("player_endinglay_eyesopen", false);
            animation_endinglay_getup = Database.GetAnimation("player_endinglay_getup", false);
            animation_fall = Database.GetAnimation("player_fall", false);
            animation_fall.AnimationEffect = AnimationEffect.Trail;
            animation_fall.TrailConfig = backdashConfig;

            animation_falltran = Database.GetAnimation("player_fall_verttran", false);
            animation_falltran.AnimationEffect = AnimationEffect.Trail;
            animation_falltran.TrailConfig = backdashConfig;

            animation_fallhorz = Database.GetAnimation("player_fall_horz", false);
            animation_fallhorz.AnimationEffect = AnimationEffect.Trail;
            animation_fallhorz.TrailConfig = backdashConfig;

            animation_fallhorztran = Database.GetAnimation("player_fall_horztran", false);
            animation_fallhorztran.AnimationEffect = AnimationEffect.Trail;
            animation_fallhorztran.TrailConfig = backdashConfig;

            animation_flip = Database.GetAnimation("player_flip", false);
            animation_getitem = Database.GetAnimation("player_getitem", false);
            animation_hang = Database.GetAnimation("player_hang", false);
            animation_hardland = Database.GetAnimation("player_hardland", false);
            animation_hardland_getup = Database.GetAnimation("player_hardland_getup", false);
            animation_hit = Database.GetAnimation("player_hit", false);
            animation_hit_air = Database.GetAnimation("player_hit_air", false);
            animation_hit_water = Database.GetAnimation("player_hit_water", false);
            animation_idle = Database.GetAnimation("player_idle", false);
            animation_idlelong = Database.GetAnimation("player_idlelong", false);
            animation_jump = Database.GetAnimation("player_jump_vert", false);
            animation_jump.AnimationEffect = AnimationEffect.Trail;
            animation_jump.TrailConfig = backdashConfig;

            animation_jump_horz = Database.GetAnimation("player_jump_horz", false);
            animation_jump_horz.AnimationEffect = AnimationEffect.Trail;
            animation_jump_horz.TrailConfig = backdashConfig;

            animation_kneel = Database.GetAnimation("player_kneel", false);
            animation_kneel_loop = Database.GetAnimation("player_kneel_loop", false);
            animation_ko_hit1 = Database.GetAnimation("player_ko_hit1", false);
            animation_ko_hit2 = Database.GetAnimation("player_ko_hit2", false);
            animation_ko_struggle1 = Database.GetAnimation("player_ko_struggle1", false);
            animation_ko_struggle2 = Database.GetAnimation("player_ko_struggle2", false);
            animation_ko_struggle3 = Database.GetAnimation("player_ko_struggle3", false);
            animation_ladder = Database.GetAnimation("player_ladder", false);
            animation_ladder_idle = Database.GetAnimation("player_ladder_idle", false);
            animation_ladder_off = Database.GetAnimation("player_ladder_off", false);
            animation_lookup = Database.GetAnimation("player_lookup", false);
            animation_lookup_protect = Database.GetAnimation("player_lookup_protect", false);
            animation_parachute = Database.GetAnimation("player_parachute", false);
            animation_parachuteopen = Database.GetAnimation("player_parachute_open", false);
            animation_push = Database.GetAnimation("player_push", false);
            animation_ropehold = Database.GetAnimation("player_ropehold", false);
            animation_ropehold_back = Database.GetAnimation("player_ropehold_back", false);
            animation_ropehold_forward = Database.GetAnimation("player_ropehold_forward", false);
            
            animation_run = Database.GetAnimation("player_run", false);
            animation_run.AnimationEffect = AnimationEffect.Trail;
            animation_run.TrailConfig = runConfig;

            animation_run_begin = Database.GetAnimation("player_runbegin", false);
            animation_showmedal = Database.GetAnimation("player_showmedal", false);
            animation_sitdown = Database.GetAnimation("player_sitdown", false);
            animation_sitting_gotosleep = Database.GetAnimation("player_sitting_gotosleep", false);
            animation_sitting_sleeping = Database.GetAnimation("player_sitting_sleeping", false);
            animation_sitting_sleeping_getup = Database.GetAnimation("player_sitting_sleeping_getup", false);
            animation_sitting_sleeping_getup_stretch = Database.GetAnimation("player_sitting_sleeping_stretch", false);
            animation_slide = Database.GetAnimation("player_slide", false);
            animation_slide.AnimationEffect = AnimationEffect.Trail;
            animation_slide.TrailConfig = backdashConfig;

            animation_slide_trans = Database.GetAnimation("player_slide_trans", false);
            animation_swim_idle = Database.GetAnimation("player_swim_idle", false);
            animation_swim_idle_mask = Database.GetAnimation("player_swim_idle_mask", false);
            animation_swim_move = Database.GetAnimation("player_swim_move", false);
            animation_swim_move_mask = Database.GetAnimation("player_swim_move_mask", false);
            animation_swim_stroke = Database.GetAnimation("player_swim_stroke", false);
            animation_tangled = Database.GetAnimation("player_tangled", false);
            animation_walljump = Database.GetAnimation("player_walljump", false);
            animation_wallslide = Database.GetAnimation("player_wallslide", false);
            animation_wallslide_trans = Database.GetAnimation("player_wallslide_trans", false);
            animation_walk = Database.GetAnimation("player_walk", false);
            animation_warp = Database.GetAnimation("player_warp", false);
            animation_warp_in = Database.GetAnimation("player_warp_in", false);
            animation_turn = Database.GetAnimation("player_turn", false);

            // Builds the collision polygon from the four HitBox corners, stored relative to
            // Position and added top-left, top-right, bottom-right, bottom-left, so the offsets
            // are fixed from the HitBox and Position current at load time.
            polygon = new Polygon();
            Rectangle h = HitBox;
            polygon.Points.Add(new Vector2(h.X - Position.X, h.Y - Position.Y));
            polygon.Points.Add(new Vector2(h.Right - Position.X, h.Y - Position.Y));
            polygon.Points.Add(new Vector2(h.Right - Position.X, h.Bottom - Position.Y));
            polygon.Points.Add(new Vector2(h.X - Position.X, h.Bottom - Position.Y));
            // Intialize runs only after all four points are added.
            polygon.Intialize();
        }

        #region FUNCTIONS

        public void Grab(Enemy grabber) {
            // Turns the player toward the grabber: a grabber at a smaller X makes the player face
            // left.
            Facing = grabber.Position.X < Position.X ? Direction.Left : Direction.Right;

            //Go into grabbed state.
            ChangeState(MovementState.Grabbed);
        }

        /// <summary>
        /// Releases a grab by throwing the player into an airborne knockback; knockbackLeft is true
        /// when the grabber stands to the right, so the player is thrown left.
        /// </summary>
        public void Ungrab(Enemy grabber) {
            //Set that we're in the air.
            IsOnGround = false;

            knockbackAirborne = true;

            //Make the player face the direction we got yanked.
            knockbackLeft = grabber.Position.X > Position.X;

            //Force the player into knockback state.
            ChangeState(MovementState.KnockedBack);
        }

        /// <summary>
        /// Called when the player is taking damage from a drain, such as poison.
        /// Bypasses defence.
        /// </summary>
        /// <returns>True if the damage was applied.</returns>
        public bool Drain(int atk) {
            //Invincible?
            if (IsInvincible || !IsAlive || IsTransitioning) {
                return false;
            }

            // In godmode only the damage flash shows, and the result is false as if nothing was
            // applied.
            if (GlobalShare.Godmode) {
                showDamageFlash = 0.4f;
                return false;
            }

            // When Utility.RandomBetween(0, 5) returns 0 and the catakiller body armour is worn,
            // the drain is blocked with a dull sound and no HP is lost.
            if (Utility.RandomBetween(0, 5) == 0 && EQBody.ID == "armor_catakiller") {
                SoundHelper.Play(SoundNames.BLOCK_DULL, 0.75f, 0.2f);
                return false;
            }

            // With armor_dark equipped, each drain that gets past the checks above restores 1 MP
            // unless MP is already full.
            if (MPCurrent < MPMax && IsItemEquipped("armor_dark")) {
                AddMP(1);
            }

            // The multiplier rewrites atk in place, so every later line uses the scaled value.
            GlobalShare.WorldSaveState.GetDamageMultiplyer(ref atk);

            int originalHp = HPCurrent;

            // HP is clamped at zero, and DamageTaken adds only the HP actually lost: 5 HP taking a
            // drain of 8 records 5.
            HPCurrent -= atk;
            HPCurrent = HPCurrent < 0 ? 0 : HPCurrent;
            Stats.DamageTaken += (uint)(originalHp - HPCurrent);

            // Drain sets knockbackLeft from facing, not from a hit point, and does not itself
            // change the state to KnockedBack.
            knockbackLeft = Facing == Direction.Right;

            //Play low-health sound.
            if ((float)originalHp / HPMax > 0.3f && (float)HPCurrent / HPMax <= 0.3f) {
                SoundHelper.Play(SoundNames.LOWHEALTH, 0.7f, 0.3f);
            }

            GlobalShare.World.MessageDisplay.AddDamageMessage(-atk, new Vector2(Position.X, Position.Y - 28), DamageType.None, true);

            //GOT EM!
            if (!IsAlive) {
                ChangeState(MovementState.Dead);

                GlobalShare.Camera.CameraShake(0.5f, 80, 2);

                SoundHelper.Play(SoundNames.DEATH, 0.35f, 0.2f);
            }
            //Just wounded...
            else {
                GlobalShare.Camera.CameraShake(0.1f, 40, 2);

                SoundHelper.Play(SoundNames.HIT_VOICE, 0.35f, 0.3f);
            }

            statBarHealthFlashTime = 0.18f;
            showDamageFlash = 0.4f;

            return true;
        }

        public bool HasACC(string id) {
            // True when either accessory slot holds an item with this ID.
            return EQAcc1.ID == id || EQAcc2.ID == id;
        }

        public void ExitSave() {
            PlayAnimation(animation_kneel, true);
        }

        /// <summary>
        /// Returns a PlayerHitInfo whose WasHit is set once the scaled attack is above zero,
        /// including when the armour block absorbs it; with invincibility, a transition, an ongoing
        /// knockback or godmode, WasHit stays at its default.
        /// </summary>
        public PlayerHitInfo Hit(object sender, DamageType type, int att, Point collisionPoint, bool doKnockback = true, bool isBlockable = false, bool ignoreDef = false) {
            PlayerHitInfo info = new PlayerHitInfo();

            //Invincible?
            if (IsInvincible || IsTransitioning || Movement == MovementState.KnockedBack || GlobalShare.Godmode) {
                if (GlobalShare.Godmode) {
                    showDamageFlash = 0.4f;
                }
                return info;
            }

            GlobalShare.WorldSaveState.GetDamageMultiplyer(ref att);

            if (att > 0) {
                info.WasHit = true;

                //Block Hit?
                if (Utility.RandomBetween(0, 5) == 0 && EQBody.ID == "armor_catakiller") {
                    SoundHelper.Play(SoundNames.BLOCK_DULL, 0.75f, 0.2f);
                    invincibleTime = InvincibleMaxTime;
                    showDamageFlash = 0.4f;
                    return info;
                }

                if (MPCurrent < MPMax && IsItemEquipped("armor_dark")) {
                    AddMP(1);
                }

                // Damage is the attack minus DEF (unless ignoreDef), halved with truncation under
                // Protection, and never below 1: att 10 with DEF 4 and Protection gives (int)(6 *
                // 0.5) = 3, while att 3 against DEF 5 gives -2, raised to 1.
                int sub = att - (ignoreDef ? 0 : DEF);

                if (StatusEffects.Contains(StatusEffectType.Protection)) {
                    sub = (int)(sub * 0.5f);
                }

                sub = sub < 1 ? 1 : sub;

                SoundHelper.Play(SoundNames.HIT, 0.4f, 0.2f);

                int originalHp = HPCurrent;

                HPCurrent -= sub;
                HPCurrent = HPCurrent < 0 ? 0 : HPCurrent;
                Stats.DamageTaken += (uint)(originalHp - HPCurrent);

                //Play low-health sound.
                if ((float)originalHp / HPMax > 0.3f && (float)HPCurrent / HPMax <= 0.3f) {
                    SoundHelper.Play(SoundNames.LOWHEALTH, 0.65f, 0.3f);
                }

                // The message shows the HP actually removed as a negative number, which can be
                // smaller than sub when HP hits zero.
                GlobalShare.World.MessageDisplay.AddDamageMessage(HPCurrent - originalHp, this.Position + new Vector2(10, -18), type, true);

                //Action?
                if (type == DamageType.Cut || type == DamageType.Hit) {
                    // Blood is spawned 5 units from the collision point toward the player's
                    // position; the zero check avoids normalizing a zero-length vector when the
                    // two points coincide.
                    Vector2 collision = collisionPoint.ToVector2();
                    Vector2 offset = Position - collision;
                    if (offset != Vector2.Zero)
                        offset.Normalize();
                    collision = collision + offset * 5.0f;

                    GlobalShare.World.ParticleManager.AddBloodEffect(collision.ToPoint(), collisionPoint.X < Position.X ? Direction.Right : Direction.Left, 12, ColorPalette.Blood_1, ColorPalette.Blood_1, this);
                }

                statBarHealthFlashTime = 0.18f;
                invincibleTime = InvincibleMaxTime;

                // Knockback is airborne only when the player is neither on ground nor in water;
                // knockbackLeft is true when the hit came from the right, pushing the player left.
                knockbackAirborne = !IsOnGround && !IsInWater;
                knockbackLeft = collisionPoint.X > Position.X;

                GlobalShare.World.AnimatedEffectManager.AddHitEffect(type, collisionPoint.ToVector2());

                //GOT EM!
                if (!IsAlive) {
                    GlobalShare.Camera.CameraShake(0.5f, 80, 2);

                    SoundHelper.Play(SoundNames.DEATH, 0.35f, 0.2f);
                }
                //Just wounded...
                else {
                    GlobalShare.Camera.CameraShake(0.15f, 50, 2);

                    SoundHelper.Play(SoundNames.HIT_VOICE, 0.35f, 0.2f);
                }

                // Death takes priority; otherwise knockback happens only when requested, when the
                // player is not Tangled, and when the lion ring accessory is not equipped.
                if (!IsAlive) {
                    ChangeState(MovementState.Dead);
                }
                else if (doKnockback && Movement != MovementState.Tangled && !HasACC("accessory_lionring")) {
                    ChangeState(MovementState.KnockedBack);
                }

                showDamageFlash = 0.4f;
            }

            return info;
        }

        /// <summary>
        /// Touching and Overlap are parallel lists, so index i pairs each prop with its overlap
        /// rectangle; props HitRegister has already recorded are skipped, and the hit effect
        /// appears only when the prop reports the hit landed.
        /// </summary>
        private void HitTestCrates(Rectangle rect, int damage) {
            //Collisions with props and enemies.
            PropHitInfo propInfo = GlobalShare.World.CurrentRoom.HitTest(rect);

            for (int i = 0; i < propInfo.Touching.Count; i++) {
                GenericProp prop = propInfo.Touching[i];

                if (HitRegister.RegisterHit(this, prop)) continue;

                Rectangle over = propInfo.Overlap[i];

                bool hit = prop.Hit(this, DamageType.Hit, damage);

                if (hit) {
                    GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, over.Center.ToVector2());
                }
            }
        }

        /// <summary>
        /// Same flow as the crate test, but every enemy not skipped by HitRegister receives a
        /// DamageInfo centred on the overlap and always gets a hit effect.
        /// </summary>
        private void HitTestEnemies(Rectangle rect, int damage) {
            EnemyHitInfo enemyInfo = GlobalShare.World.SpawnManager.HitTest(rect);

            for (int i = 0; i < enemyInfo.Touching.Count; i++) {
                Enemy thisEnemy = enemyInfo.Touching[i];

                if (HitRegister.RegisterHit(this, thisEnemy)) continue;

                Rectangle over = enemyInfo.Overlap[i];

                thisEnemy.Hit(new DamageInfo(this, damage, DamageType.Hit, over.Center.ToVector2()));
                GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, over.Center.ToVector2());
            }
        }

        /// <summary>
        /// Zeroes HP, restarts the death timer and death screen flag, clears status effects and
        /// fades the music over 0.5 seconds.
        /// </summary>
        private void Kill() {
            HPCurrent = 0;
            deadElapsed = 0;
            deathScreenShown = false;

            StatusEffects.Cleanup();

            GlobalShare.MusicPlayer.FadeOut(0.5f);

            #region BOSS STUFF

            // Clears any active boss reference so the boss is no longer tracked after death.
            if (GlobalShare.CurrentBoss != null) {
                GlobalShare.CurrentBoss = null;
            }

            #endregion

            GlobalShare.UserInfo.IncrementStat("Deaths");

            // In a mortal save the death is permanent: the save is marked Died, its UniqueId is
            // recorded in the user's dead games, and the save is written at once.
            if (GlobalShare.WorldSaveState.IsMortal) {
                GlobalShare.WorldSaveState.Died = true;
                GlobalShare.UserInfo.DeadGames.Add(GlobalShare.WorldSaveState.UniqueId);
                GlobalShare.WorldSaveState.SaveThread(null);
            }

            // UnlockControls also runs ResetInput, so the buffer is empty when control returns.
            UnlockControls();
        }

        #region INPUT/SHORTCUTS

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public void IgnoreUserInput(bool ignore) {
            // Clears current input and the buffer before blocking, so no held action carries over
            // while input is ignored.
            if (ignore)
                ResetInput();

            GlobalShare.IgnoreInput = ignore;
        }

        /// <summary>
        /// Unlike ResetInput, this gives Input and LastInput separate new instances and leaves the
        /// action buffer untouched.
        /// </summary>
        public void LockControls() {
            Input = new PlayerInput();
            LastInput = new PlayerInput();
            GlobalShare.IgnoreInput = true;
        }

        public void UnlockControls() {
            ResetInput();
            GlobalShare.IgnoreInput = false;
        }

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public void StopMovement() {
            // Settles into Standing on the ground or Falling in the air, then empties the buffer
            // so queued actions do not fire once control resumes.
            if (IsOnGround) {
                ChangeState(MovementState.Standing);
            }
            else {
                ChangeState(MovementState.Falling);
            }

            ResetInputBuffer();
        }

        private void ResetInputBuffer() {
            for (int i = 0; i < _inputBuffer.Count; i++) {
                // Each slot gets a time of 0, so its age equals the total game time and it fails
                // any query whose window is shorter than that.
                _inputBuffer[i] = new KeyValuePair<float, InputAction>(0.0f, InputAction.MoveLeft); ;
            }
        }

        /// <summary>
        /// Searches backwards from the newest entry for one matching action that is no older than
        /// maxtime; it stops at the first entry outside the window, and the slot at _bufferIndex,
        /// the next to be overwritten, is never examined.
        /// </summary>
        public bool InputBufferContains(InputAction action, float maxtime) {
            float time = (float)ChasmGame.GameTime.TotalGameTime.TotalSeconds;

            int i = _bufferIndex - 1;

            while (true) {
                // Wraps from slot 0 to the last slot so the search continues around the ring.
                if (i < 0) {
                    i = _inputBuffer.Count - 1;
                }

                //If we get back to the start, we're done.
                if (i == _bufferIndex) {
                    return false;
                }

                //If the keypress time is out of the window, fail.
                if ((time - _inputBuffer[i].Key) > maxtime) {
                    return false;
                }

                //If our given buttons match, return success.
                if (action == _inputBuffer[i].Value) {
                    return true;
                }

                i -= 1;
            }
        }

        /// <summary>
        /// Matches actions as a contiguous run ending at the newest entry, compared from the last
        /// action backwards; the newest must be within maxtime of now and each earlier one within
        /// maxtime of the entry after it. For [Down, Attack] with maxtime 0.2, Attack at 10.0 and
        /// Down at 9.9 when now is 10.1 match; any other action between them fails.
        /// </summary>
        public bool InputBufferContainsCombo(InputAction[] actions, float maxtime) {
            int current = actions.Length - 1;

            float nextTimeKey = (float)ChasmGame.GameTime.TotalGameTime.TotalSeconds;

            int bufferIndex = _bufferIndex - 1;
            while (true) {
                // An empty actions array returns true at once.
                if (current < 0) {
                    return true;
                }

                if (bufferIndex < 0) {
                    bufferIndex = _inputBuffer.Count - 1;
                }

                //If the keypress time is out of the window, fail.
                if (nextTimeKey - _inputBuffer[bufferIndex].Key > maxtime) {
                    return false;
                }

                //If our given buttons don't match, fail.
                if (actions[current] != _inputBuffer[bufferIndex].Value) {
                    return false;
                }

                // The window is measured between consecutive presses, not from now, so a long
                // combo can span more than maxtime in total.
                nextTimeKey = _inputBuffer[bufferIndex].Key;

                bufferIndex -= 1;
                current -= 1;

                //If we get back to the start, we're done.
                if (bufferIndex == _bufferIndex) {
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds the given buttons to the start of the control buffer.
        /// </summary>
        private void AddInputToComboBuffer(InputAction action, float totalTime) {
            // Writes into the ring at _bufferIndex, remembers that slot in _prebufferIndex, then
            // advances with wraparound: with 8 slots, index 7 is written and the index returns to
            // 0.
            _inputBuffer[_bufferIndex] = new KeyValuePair<float, InputAction>(totalTime, action);

            _prebufferIndex = _bufferIndex;

            _bufferIndex++;

            if (_bufferIndex >= _inputBuffer.Count)
                _bufferIndex = 0;
        }

        #endregion

        // WEAPONS \\

        public void ChangeItem(Item newItem) {
            ItemHand = newItem;
        }

        #region DEBUGGING

        private void TestSwap() {
            #region Find all Animation2D's

            // Collects, by reflection, every non-public instance field whose name starts with
            // animation_ and holds an Animation2D.
            playerAnimations = new List<Animation2D>();

            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (FieldInfo field in fields) {
                if (field.Name.StartsWith("animation_")) {
                    Animation2D anim = field.GetValue(this) as Animation2D;
                    if (anim != null) {
                        playerAnimations.Add(anim);
                    }
                }
            }

            #endregion

            foreach (Animation2D animation in playerAnimations) {
                Rectangle r = animation.SourceRect;

                // Widens the source rectangle to TotalFrames frame widths, reading all frames as
                // one horizontal strip from mip level 0.
                r.Width = animation.Info.TotalFrames * r.Width;

                int cnt = r.Width * r.Height;

                Color[] data = new Color[cnt];

                animation.Info.AtlasTexture.Wrap.Texture.GetData(0, r, data, 0, cnt);

                bool hasChanges = false;

                // Each pixel is compared on exact RGB and replaced with a fixed colour; alpha is
                // kept, and continue stops further checks once one replacement is made.
                for (int i = 0; i < data.Length; i++) {
                    Color c = data[i];

                    //Shirt: 52 11 43 -> 24 32 3C
                    if (c.R == 82 && c.G == 17 && c.B == 67) {
                        hasChanges = true;

                        c.R = 36;
                        c.G = 50;
                        c.B = 60;

                        data[i] = c;
                        continue;
                    }
                    

                    //Tan: BA 59 76 -> 94 8B 6E
                    if (c.R == 186 && c.G == 89 && c.B == 118) {
                        hasChanges = true;

                        c.R = 148;
                        c.G = 139;
                        c.B = 110;

                        data[i] = c;
                        continue;
                    }

                    //Dark: 79 27 56 -> 47 57 4E
                    if (c.R == 121 && c.G == 39 && c.B == 86) {
                        hasChanges = true;

                        c.R = 71;
                        c.G = 87;
                        c.B = 78;

                        data[i] = c;
                        continue;
                    }
                }

                // Writes back only when a pixel changed; the change lands in the shared atlas
                // texture, so anything drawn from that region shows it.
                if (hasChanges) {
                    animation.Info.AtlasTexture.Wrap.Texture.SetData(0, r, data, 0, cnt);
                }
            } 
        }

        #endregion

        /// <summary>
        /// Allows a script to control player facing direction.
        /// </summary>
        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public void Face(bool left) {
            Facing = left ? Direction.Left : Direction.Right;
        }

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public bool MoveToPosition(Vector2 targetPosition) {
            // Input is replaced on every call, so the stick value set below lasts only for this
            // call and the caller must keep calling until true.
            Input = new PlayerInput();

            //User can move until he has moved past the target (adding one frame of velocity).
            float offset = Position.X + Velocity.X - targetPosition.X;

            //If we are close to the target or we've previously arrived... finish...
            if (lockMovement || (offset < 2 && offset > -2)) {
                // Once arrived, lockMovement keeps reporting arrival on later calls until the
                // player is Standing, which clears it and returns true.
                lockMovement = true;
                //If the player is standing we can stop.
                if (Movement == MovementState.Standing) {
                    lockMovement = false;
                    return true;
                }
                //Otherwise we keep waiting for the player to reset state.
                return false;
            }

            //Decide which direction we need to press.
            lockMovement = false;
            // Pushes the stick fully toward the target; when X equals the target neither branch
            // sets it.
            if (targetPosition.X > Position.X){
                Input.LeftStick.X = 1.0f;
            }
            if (targetPosition.X < Position.X) {
                Input.LeftStick.X = -1.0f;
            }

            // When the target is not reached, the result is true if input is not ignored and false
            // if it is.
            if(!GlobalShare.IgnoreInput)
                return true;
            return false;
        }

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public void ResetInput() {
            // Also empties the action buffer; the overload taking a PlayerInput sets both inputs
            // but keeps the buffer.
            Input = new PlayerInput();
            LastInput = Input;
            ResetInputBuffer();
        }

        public void ResetInput(PlayerInput input) {
            Input = input;
            LastInput = Input;
        }

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public void SetBreathEnabled(bool value) {
            BreathEffectEnabled = value;
        }

        /// <summary>
        /// Sets the hand current weapon and executes its action based on isLeftHand.
        /// </summary>
        private void PerformHandAction(Weapon hand, bool isLeftHand) {
            // CurrentWeapon is assigned even when hand is null, and only a non-null weapon
            // performs an action.
            CurrentWeapon = hand;

            if (hand != null) {
                hand.PerformAction(isLeftHand);
            }

            // Any hand action restarts the long-idle countdown from idleLongWaitMax.
            idleLongWait = idleLongWaitMax;
        }

        #endregion
    }
}
