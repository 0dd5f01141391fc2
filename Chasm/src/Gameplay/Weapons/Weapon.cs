/*
 * Runs a player attack in three phases, windup, strike and cooldown, each pairing a player-body
 * animation with optional weapon and effect animations that SetAnimation fetches from Database.
 * PerformAction(bool) starts the attack, and UpdatePreMove advances the phase that is playing,
 * hit-tests its current frame and returns the action state. UpdatePostMove rebuilds the animations
 * when the player lands mid-attack. Exit returns every animation and clears the fields, so
 * SetAnimation must run again before the next attack is updated or drawn. Player state is read
 * live from GlobalShare.LocalPlayer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Chasm.Gameplay.Weapons
{
public class Weapon : Item
{
#region animations

	#region animation strings
        /// <summary>
        /// Database keys for the weapon's own animations, which SetAnimation turns into pooled
        /// instances; the FX and downwards keys may be empty.
        /// </summary>
        public string AnimationWindup;
        public string AnimationWindupFX;
        public string AnimationStrike;
        public string AnimationStrikeFX;
        public string AnimationStrikeDownwards;
        public string AnimationStrikeDownwardsFX;
        public string AnimationCooldown;
	#endregion

	#region animation variables
        /// <summary>
        /// Instances for the current attack, null after DequeAnimations until SetAnimation fills
        /// them again. UpdatePreMove, Draw and CurrentPlayerAnimation read PlayerWindupAnimation
        /// without a null check, so it must be set while an attack is active.
        /// </summary>
        internal Animation2D PlayerWindupAnimation;
        internal Animation2D WeaponWindupAnimation;
        internal Animation2D WeaponWindupFX;

        internal Animation2D PlayerStrikeAnimation;
        internal Animation2D WeaponStrikeAnimation;
        internal Animation2D WeaponStrikeFX;

        internal Animation2D PlayerCooldownAnimation;
        internal Animation2D WeaponCooldownAnimation;

        /// <summary>
        /// Set by PerformAction(bool) to the hand that started the attack.
        /// </summary>
        internal bool AttackHandLeft;

		/// <summary>
		/// When true on rod_crystal, starting the strike phase fires an extra projectile that costs
		/// MP.
		/// </summary>
		public bool ComboAttack;
	#endregion

#endregion

#region properties

	#region weapon offset
        /// <summary>
        /// Shift applied to weapon animations, weapon draws and hitboxes; SetAnimation overrides
        /// write it for each stance.
        /// </summary>
        public Vector2 WeaponOffset;
        /// <summary>
        /// Mirrors the X of WeaponOffset unless the player faces left: (4, 6) stays (4, 6) facing
        /// left and becomes (-4, 6) otherwise.
        /// </summary>
        public Vector2 WeaponOffsetFlipped 
        {
            get
            {
                if ( GlobalShare.LocalPlayer.Facing == Direction.Left )
                    return WeaponOffset;
                return new Vector2( -WeaponOffset.X, WeaponOffset.Y );
            }
        }
	#endregion

	#region player aliases
        /// <summary>
        /// Live views of the local player; setting ActionMachine writes straight through to the
        /// player.
        /// </summary>
        internal bool IsOnGround { get { return GlobalShare.LocalPlayer.IsOnGround; } }
        internal Player Player { get { return GlobalShare.LocalPlayer; } }
        internal ActionState ActionMachine { get { return GlobalShare.LocalPlayer.ActionMachine; } set { GlobalShare.LocalPlayer.ActionMachine = value; } }
        internal MovementState Movement { get { return GlobalShare.LocalPlayer.Movement; } }
	#endregion

	#region shortcircuit towards a different weapon
        /// <summary>
        /// True if this weapon can cancel out and move to a different movement state.
        /// </summary>
        public virtual bool CanShortcircuitMove
        {
            // True only while the cooldown phase is playing and has run at least ShortcircuitMove
            // game frames. It is false before any attack and after Exit nulls the animation.
            get
            {
                if ( PlayerCooldownAnimation == null )
                    return false;

                if ( !PlayerCooldownAnimation.IsPlaying )
                    return false;

                return PlayerCooldownAnimation.GameFrames >= this.ShortcircuitMove;
            }
        }

        /// <summary>
        /// True if this weapon can cancel out and move on to an attack state for the other weapon.
        /// </summary>
        public virtual bool CanShortcircuitAttack
        {
            // Same test as CanShortcircuitMove against ShortcircuitAttack; UpdatePreMove uses it
            // to let a fresh left-hand press cut the cooldown into a new attack.
            get
            {
                if ( PlayerCooldownAnimation == null )
                    return false;

                if ( !PlayerCooldownAnimation.IsPlaying )
                    return false;

                return PlayerCooldownAnimation.GameFrames >= this.ShortcircuitAttack;
            }
        }
	#endregion

	#region event responders

        /// <summary>
        /// Default capability flags; these three are false here and subclasses override them.
        /// </summary>
        public virtual bool CanStrafe
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanCrouch
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsBlocking
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When false, DrawPlayerAnimation draws no player body animation.
        /// </summary>
        public virtual bool OverrideAnimations
        {
            get { return true; }
        }

        public virtual bool UsesCount
        {
            get { return false; }
        }

	#endregion
	#region helpers
        /// <summary>
        /// A method that allows this object to clean up after itself.
        /// </summary>
        internal virtual void Exit()
        {
            // Ends the attack by returning all its animations. Callers then either return
            // ActionState.None or start a new action.
            DequeAnimations();
        }

        /// <summary>
        /// Passes each non-null animation to Database.EnqueueAnimation, then nulls all eight
        /// fields. This keeps an instance from being passed twice, and the null checks elsewhere
        /// then see no phase.
        /// </summary>
        internal virtual void DequeAnimations()
        {
            if ( PlayerWindupAnimation != null )
                Database.EnqueueAnimation( PlayerWindupAnimation );

            if ( WeaponWindupAnimation != null )
                Database.EnqueueAnimation( WeaponWindupAnimation );

            if ( WeaponWindupFX != null )
                Database.EnqueueAnimation( WeaponWindupFX );

            if ( PlayerStrikeAnimation != null )
                Database.EnqueueAnimation( PlayerStrikeAnimation );

            if ( WeaponStrikeAnimation != null )
                Database.EnqueueAnimation( WeaponStrikeAnimation );

            if ( WeaponStrikeFX != null )
                Database.EnqueueAnimation( WeaponStrikeFX );

            if ( PlayerCooldownAnimation != null )
                Database.EnqueueAnimation( PlayerCooldownAnimation );

            if ( WeaponCooldownAnimation != null )
                Database.EnqueueAnimation( WeaponCooldownAnimation );

            PlayerWindupAnimation = null;
            WeaponWindupAnimation = null;
            WeaponWindupFX = null;
            PlayerStrikeAnimation = null;
            WeaponStrikeAnimation = null;
            WeaponStrikeFX = null;
            PlayerCooldownAnimation = null;
            WeaponCooldownAnimation = null;
        }

        /// <summary>
        /// Passes a movement state change straight to the local player.
        /// </summary>
        internal void ChangeState(MovementState state)
        {
            GlobalShare.LocalPlayer.ChangeState(state);
        }

        /// <summary>
        /// Applies the priestsrobe discount before comparing. The cost is halved with integer
        /// division and raised to at least 1, so 5 becomes 2 and 1 becomes 0 and then 1. MPUse
        /// applies the same rule, so a check and the following spend agree.
        /// </summary>
        protected bool MPHas(int cost) 
        {
        	if (this.Player.IsItemEquipped("armor_priestsrobe"))
        		cost =  cost / 2;
        	if (cost < 1) cost = 1;
            if ( this.Player.MPCurrent >= cost )
                return true;
            
            return false;
        }

        /// <summary>
        /// Subtracts the cost after the same halving and minimum of 1 as MPHas, and starts a short
        /// mana bar flash. It does not check the balance, so call MPHas first.
        /// </summary>
        protected void MPUse(int cost) 
        {
        	if (this.Player.IsItemEquipped("armor_priestsrobe"))
        		cost = cost / 2;
        	if (cost < 1) cost = 1;
            this.Player.MPCurrent -= cost;
            GlobalShare.LocalPlayer.StatBarManaFlashTime = 0.08f;
        }

        internal int MPMax
        {
            get { return GlobalShare.LocalPlayer.MPMax; }
        }
	#endregion
#endregion

#region events

        /// <summary>
        /// Used to determine if this weapon should play when PerformAction is called. Some weapons have very
        /// different behavior which is handled inside their PerformAction override.
        /// </summary>
        internal virtual bool PlayOnAction 
    {
        // Read by PerformAction(bool): when false, the windup is reset but not started, and the
        // subclass's PerformAction handles playback.
        get { return true; }
    }

	/// <summary>
	/// Determines if this weapon is ready to attack. Some weapons, like the bomb, require
	/// recharging/cooldown before they can attack again.
	/// </summary>
    public virtual bool IsReady
    {
        get { return true; }
    }
	#region performaction
	/// <summary>
	/// Initiates an attack on the Player's behalf.
	/// </summary>
	/// <param name="isLeftHand">True if the left hand was the one to initiate the attack, false for right hand.</param>
    public virtual void PerformAction(bool isLeftHand)
    {
        // Attacking is set before the parameterless PerformAction runs. An override can cancel by
        // setting ActionMachine to None, which returns before the hit record is reset or anything
        // plays.
        this.ActionMachine = ActionState.Attacking;
        this.AttackHandLeft = isLeftHand;

        PerformAction();

        if (ActionMachine == ActionState.None)
            return;

        // The hit record is reset only for attacks that go ahead.
        this.ClearIgnoreLists();

        // The PerformAction() override must leave PlayerWindupAnimation set, since it is used here
        // without a null check. It is reset even when PlayOnAction is false.
        PlayerWindupAnimation.Reset();

        if ( PlayOnAction )
        {
            PlayerWindupAnimation.Play();

            if ( WeaponWindupAnimation != null )
                WeaponWindupAnimation.Play();
        }
    }

    internal virtual void ClearIgnoreLists()
    {
        // Clears HitRegister's record for this weapon, so the new attack starts with no target
        // registered.
        HitRegister.ResetCollisions( this );
    }

    internal virtual void PerformAction()
    {
        // Default action: a generic swing sound, then SetAnimation. Sword replaces both.
        SoundHelper.Play(SoundNames.SWING, 1, Utility.RandomBetween(0.5f, 0.7f));
        SetAnimation();
    }


    internal virtual void SetAnimation()
    {
        // The base version only records the ground state. Overrides must do the same, since
        // UpdatePostMove detects a landing from wasOnGround.
        wasOnGround = IsOnGround;
    }
	#endregion

	#region number-getters
    /// <summary>
    /// Damage before DamageMultiplier, chosen by item kind. Melee weapons combine STR with MAT.
    /// Spells add MAT to the player's INTBonus, ItemType.None uses STR plus 10 with the martial
    /// belt, and anything else gives 0.
    /// </summary>
    public virtual int GetATT()
    {
        int dmg = 0;
        int humanmodStr = GlobalShare.LocalPlayer.STR;
        int humanmodInt = GlobalShare.LocalPlayer.INT;

        // 031014 - changed to adjust towards the actor's strength.
        if (Item.IsMeleeWeapon(this))
        {
            
            // Weapon damage
            if (humanmodStr < this.MAT)
            {
                // With STR below MAT, half of STR (integer division) comes off MAT before STR is
                // added: STR 10, MAT 20 gives 10 + (20 - 5) = 25.
                dmg = humanmodStr + (this.MAT - humanmodStr / 2);
                
            }
            else
            {
                // Otherwise the plain sum, so STR 20, MAT 10 gives 30. The elven sword with the
                // elven necklace then adds 30%, truncated, so 30 becomes 39.
                dmg = humanmodStr + this.MAT;
            }

            // Elven sword amulet bonus 30%
            if (this.ID == "sword_elven" && GlobalShare.LocalPlayer.IsItemEquipped("accessory_elvennecklace"))
                dmg = dmg + (int)((float)dmg * 0.3f);                     
        }
        else if (this.Type == ItemType.Spell)
        {
                dmg = GlobalShare.LocalPlayer.INTBonus(humanmodInt) + this.MAT;
        }
        else if (this.Type == ItemType.None)
        {
            int bonus = 0;
            if (GlobalShare.LocalPlayer.IsItemEquipped("accessory_martialbelt"))
                bonus = 10;
           dmg = humanmodStr + bonus;
        }
        else
        {
            dmg = 0;
        }

        

        return dmg;
    }

    protected virtual void EnemyHit(Enemy e)
    {
        // On-hit effects by ID, run for each enemy that CheckAnimationPlayerHit damages. The
        // ritual knife heals 1 HP against enemies with blood, but never past HPMax.
        if (this.ID == "knife_ritual" && e.BloodType == BloodType.Blood)
        {
            // restore some health when the enemy has blood.
            if (Player.HPCurrent < Player.HPMax)
                Player.HPCurrent += 1;
        }
        else if (this.ID == "knife_wendigos" || this.ID == "rod_shamanax")
        {
            // Bleed lands only when RandomBetween(0, n) returns 0, with n of 8 for rod_shamanax
            // and 20 for knife_wendigos.
            int n = (this.ID == "rod_shamanax") ? 8 : 20;
            if (Utility.RandomBetween(0, n) == 0)
                e.AddStatusEffect(StatusEffectType.Bleed);
        }
        else if (this.ID == "sword_vipera")
        {
            // sword_vipera applies Poison only when RandomBetween(0, 10) returns 0.
            int i = Utility.RandomBetween(0, 10);
            if (i == 0)
            {
                e.AddStatusEffect(StatusEffectType.Poison);
            }
        }
    }

    /// <summary>
    /// A multiplier for the damage dealt.
    /// </summary>
    internal float DamageMultiplier = 1f;

    /// <summary>
    /// Tests the hitboxes of the animation's current frame against enemies, room props and
    /// projectiles. Boxes sit at position plus WeaponOffsetFlipped, mirrored unless facing right.
    /// Damage is GetATT scaled by DamageMultiplier and truncated, so 25 at 1.5 gives 37. A target
    /// is skipped whenever HitRegister.RegisterHit returns true. All results are side effects; the
    /// method always returns false.
    /// </summary>
    public bool CheckAnimationPlayerHit(Animation2D animation, Vector2 position)
    {
        // Frames without a hitbox entry, and animations without Info, do nothing.
        if (animation.Info != null && animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
        {
            Rectangle row = new Rectangle();
            int totalAttack = GetATT();

            totalAttack = (int)(totalAttack * DamageMultiplier);

            for (int j = animation.Info.Hitboxes[animation.CurrentFrame].Count - 1; j > -1; j--)
            {
                if (animation.Info.Hitboxes.Count == 0)
                    break;

                row = animation.Info.Hitboxes[animation.CurrentFrame][j]
                                              .GetTranslated(position + WeaponOffsetFlipped, this.Facing != Direction.Right,
                                                             0, 0, 1);

                // Each enemy touched takes damage at the centre of its overlap rectangle, gets a
                // hit effect there, then its EnemyHit effects.
                EnemyHitInfo hits = GlobalShare.World.SpawnManager.HitTest(row);

                for (int i = 0; i < hits.Touching.Count; i++)
                {
                    Enemy en = hits.Touching[i];

                    if (HitRegister.RegisterHit(this, en))
                        continue;

                    Rectangle rectHitbox = hits.Overlap[i];

                    en.Hit(new DamageInfo(GlobalShare.LocalPlayer, totalAttack, this.DmgType, rectHitbox.Center.ToVector2(), this));
                    GlobalShare.World.AnimatedEffectManager.AddHitEffect(this.DmgType, new Vector2(rectHitbox.Center.X, rectHitbox.Center.Y));

                    EnemyHit(en);
                }

                // A prop shows a hit effect only when its Hit returns true.
                PropHitInfo proptest = GlobalShare.World.CurrentRoom.HitTest(row);

                for (int i = 0; i < proptest.Touching.Count; i++)
                {
                    GenericProp prop = proptest.Touching[i];

                    if (HitRegister.RegisterHit(this, prop))
                        continue;

                    Rectangle rectHitbox = proptest.Overlap[i];

                    if (prop.Hit(this, this.DmgType, totalAttack))
                        GlobalShare.World.AnimatedEffectManager.AddHitEffect(this.DmgType, rectHitbox.Center.ToVector2());
                }

                // Projectiles only get a hit effect in this method.
                ProjectilHitInfo proj = GlobalShare.World.ProjectileManager.HitTest(row, true, false, true);

                for (int i = 0; i < proj.Touching.Count; i++)
                {
                    Projectile p = proj.Touching[i];

                    if (HitRegister.RegisterHit(this, p))
                        continue;

                    Rectangle rectHitbox = proj.Overlap[i];

                    GlobalShare.World.AnimatedEffectManager.AddHitEffect(this.DmgType, rectHitbox.Center.ToVector2());
                }
            }
        }

        return false;
    }

    protected virtual void SetElementalAnimation() 
    {
    	
    }
	#endregion

    /// <summary>
    /// Advances the first playing phase, checked in windup, strike, cooldown order. Returns
    /// ActionMachine while the attack continues, or ActionState.None after Exit once the cooldown
    /// finishes or a phase ends with nothing to follow. The windup, strike and cooldown player
    /// fields are used without null checks, so this must only run during an attack set up by
    /// PerformAction.
    /// </summary>
    public virtual ActionState UpdatePreMove(float elapsed)
    {
        // Hit tests are anchored at the player's feet rather than Position.
        Vector2 groundpos = GroundPosition;

        // The elven sword at full HP fires one projectile per swing, on the update where its
        // weapon strike enters frame 1. Damage is a third of MAT + STR, plus 30% truncated with
        // the necklace: MAT 12 and STR 9 give 7, then 9.
        if ( ActionMachine == ActionState.Attacking && ID == "sword_elven" )
        	if ( GlobalShare.LocalPlayer.HPCurrent == GlobalShare.LocalPlayer.HPMax &&
        	WeaponStrikeAnimation.IsPlaying && 
        	WeaponStrikeAnimation.CurrentFrame == 1 && 
        	WeaponStrikeAnimation.IsNewFrame
        	)
        	{
				Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
				// Spawns 20 px ahead of the player and 4 px up, moving at speed 50 in the facing
				// direction.
				Vector2 loc = new Vector2(Position.X + (( GlobalShare.LocalPlayer.Facing == Direction.Left ) ? -20 : 20), Position.Y - 4);
				Vector2 vel = new Vector2((( GlobalShare.LocalPlayer.Facing == Direction.Left ) ? -1 : 1), 0);
				Animation2D a = Database.GetAnimationPooled ( "fx_elvensword" );
				a.AnimationEffect = AnimationEffect.Trail;
				a.TrailConfig = new TrailConfig( ) {ElapsedTime = 0f, SpawnRate = 1f/100f, FadeTime = 1f/10f};
				p.Initialize(ProjectileCategory.Player, a, loc, vel * ((float)50), null );
				p.Damage = ( MAT + GlobalShare.LocalPlayer.STR ) /3;

				if (this.Player.IsItemEquipped("accessory_elvennecklace")) 
	            	p.Damage += (int)((p.Damage) * (0.3f));

				p.KillOnCollision = true;

				p.DeathSound = new SoundDescription(SoundNames.WRAITH_HIT, 1f, 0);
				p.DisposeAnimation = true;

				SoundHelper.PlayPositional(SoundNames.ELVEN_SWORD_PROJECTILE, Position, 0.5f, 0, 400);
			}
        
        // Windup phase: when it finishes, the strike animations start, and with no strike
        // animation the attack ends at once.
        if ( PlayerWindupAnimation.IsPlaying )
        {
            PlayerWindupAnimation.Update( elapsed );
            
            CheckAnimationPlayerHit( PlayerWindupAnimation, groundpos );

            if ( WeaponWindupAnimation != null )
            {
                WeaponWindupAnimation.Update( elapsed );
                CheckAnimationPlayerHit( WeaponWindupAnimation, groundpos );
            }

            if ( WeaponWindupFX != null )
                WeaponWindupFX.Update( elapsed );

            if ( PlayerWindupAnimation.IsFinished )
            {
                if ( PlayerStrikeAnimation != null )
                {
                    PlayerStrikeAnimation.Play();

                    if ( WeaponStrikeAnimation != null )
                        WeaponStrikeAnimation.Play();

                    if ( WeaponStrikeFX != null )
                        WeaponStrikeFX.Play();

                    // wraith blade functionality
                    if ( ComboAttack && ID == "rod_crystal" )
					{						
                        // rod_crystal combo needs 5 MP, halved by the priestsrobe. The MP is spent
                        // unless Godmode is on. It then fires a projectile like the elven one, but
                        // 25 px ahead and with the full MAT + STR as damage.
                        if (MPHas ( 5 ) )
                        {
                        	if (!GlobalShare.Godmode) MPUse ( 5 );
							Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
							Vector2 loc = new Vector2(Position.X + (( GlobalShare.LocalPlayer.Facing == Direction.Left ) ? -25 : 25), Position.Y - 4);
							Vector2 vel = new Vector2((( GlobalShare.LocalPlayer.Facing == Direction.Left ) ? -1 : 1), 0);
							Animation2D a = Database.GetAnimationPooled ( "fx_elvensword" );
							a.AnimationEffect = AnimationEffect.Trail;
							a.TrailConfig = new TrailConfig( ) {ElapsedTime = 0f, SpawnRate = 1f/100f, FadeTime = 1f/10f};
							p.Initialize(ProjectileCategory.Player, a, loc, vel * ((float)50), null );
							p.Damage = ((int) ( MAT + GlobalShare.LocalPlayer.STR ));

							p.KillOnCollision = true;

							p.DeathSound = new SoundDescription(SoundNames.WRAITH_HIT, 1f, 0);
							p.DisposeAnimation = true;

							SoundHelper.PlayPositional(SoundNames.WRAITH_FLAME, Position, 0.5f, 0, 400);
						}
					}
                }
                else
                {
                    Exit();
                    return ActionState.None;
                }
            }

            // Returns on every windup update, so a strike started above is first updated on the
            // next call.
            return ActionMachine;
        }

        // Strike phase, which also hit-tests the strike FX. When it finishes, the cooldown starts,
        // or the attack ends if there is none.
        if ( PlayerStrikeAnimation.IsPlaying )
        {
            PlayerStrikeAnimation.Update( elapsed );
            CheckAnimationPlayerHit( PlayerStrikeAnimation, groundpos );

            if ( WeaponStrikeAnimation != null )
            {
                WeaponStrikeAnimation.Update( elapsed );
                CheckAnimationPlayerHit( WeaponStrikeAnimation, groundpos );
            }

            if ( WeaponStrikeFX != null )
            {
                WeaponStrikeFX.Update( elapsed );
                CheckAnimationPlayerHit( WeaponStrikeFX, groundpos );
            }

            if ( PlayerStrikeAnimation.IsFinished )
            {
                if ( PlayerCooldownAnimation != null )
                {
                    PlayerCooldownAnimation.Play();

                    if ( WeaponCooldownAnimation != null )
                        WeaponCooldownAnimation.Play();
                }
                else
                {
                    Exit();
                    return ActionState.None;
                }
            }

            return ActionMachine;
        }

        // Cooldown phase, the only phase that can be cut short.
        if ( PlayerCooldownAnimation.IsPlaying )
        {
            PlayerCooldownAnimation.Update( elapsed );
            CheckAnimationPlayerHit( PlayerCooldownAnimation, groundpos );

            // A left-hand press counts only on the update where it goes from up in LastInput to
            // down in Input, so a held button does not chain attacks.
            bool useleft = GlobalShare.LocalPlayer.Input.IsUsingLeftHand;
            var wasUsingLeft = GlobalShare.LocalPlayer.LastInput.IsUsingLeftHand;

            if ( CanShortcircuitAttack )
            {
                if ( !wasUsingLeft && useleft ) // if now using left hand
                {
                    // Exit must come first: it nulls every animation field, so calling it after
                    // PerformAction would throw away the newly fetched animations. The rest of
                    // this cooldown update is skipped.
                    Exit();
                    PerformAction( true );
                    return ActionMachine;
                }
            }

            if ( WeaponCooldownAnimation != null )
            {
                WeaponCooldownAnimation.Update( elapsed );
                CheckAnimationPlayerHit( WeaponCooldownAnimation, groundpos );
            }

            if ( PlayerCooldownAnimation.IsFinished )
            {
                Exit();
                return ActionState.None;
            }
        }

        // Reached when no phase is playing.
        return ActionMachine ;
    }

    /// <summary>
    /// Ground state captured when SetAnimation last ran.
    /// </summary>
    internal bool wasOnGround;

    /// <summary>
    /// Handles a landing during an attack, where wasOnGround is false and IsOnGround is now true.
    /// The animations are rebuilt for the new stance and resumed near the same frame. SetAnimation
    /// also refreshes wasOnGround, so this happens once per landing.
    /// </summary>
    public virtual void UpdatePostMove( float elapsed )
    {
        if ( !wasOnGround && IsOnGround )
        {
            if ( PlayerWindupAnimation != null && PlayerWindupAnimation.IsPlaying )
            {
                // The windup resumes one frame later unless it is already on the last frame: in a
                // 5-frame windup, frame 2 resumes at 3 and frame 4 stays 4.
                int curframe = PlayerWindupAnimation.Info.TotalFrames - 1 == PlayerWindupAnimation.CurrentFrame ?
                    PlayerWindupAnimation.CurrentFrame :
                    PlayerWindupAnimation.CurrentFrame + 1;

                // The frame is read before DequeAnimations nulls the fields; SetAnimation then
                // picks animations for the current ground state.
                DequeAnimations();
                SetAnimation();

                PlayerWindupAnimation.Play( curframe );

                if ( WeaponWindupAnimation != null )
                    WeaponWindupAnimation.Play( curframe );

                if ( WeaponWindupFX != null )
                    WeaponWindupFX.Play( curframe );
            }
            else if ( PlayerStrikeAnimation != null && PlayerStrikeAnimation.IsPlaying
                && PlayerStrikeAnimation.CurrentFrame < 2 )
            {
                // A strike still on frame 0 or 1 resumes on the same frame.
                int curframe = PlayerStrikeAnimation.CurrentFrame;

                DequeAnimations();
                SetAnimation();

                PlayerStrikeAnimation.Play( curframe );

                if ( WeaponStrikeAnimation != null )
                    WeaponStrikeAnimation.Play( curframe );

                if ( WeaponStrikeFX != null )
                    WeaponStrikeFX.Play( curframe );
            }
            else
            {
                // A landing later in the strike, or during cooldown, ends the attack.
                ActionMachine = ActionState.None;
                Exit();
            }
        }

    }
#endregion

#region graphics

    #region aliases
    public Vector2 Position => GlobalShare.LocalPlayer.Position;
        public Vector2 GroundPosition 
    {
        // One pixel below the player's bottom edge: position (100, 50) with HalfHeight 16 gives
        // (100, 67). It anchors hit tests and drawing.
        get { return new Vector2( GlobalShare.LocalPlayer.Position.X,
            GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight + 1 );
        }
    }

    public Direction Facing => GlobalShare.LocalPlayer.Facing;
    #endregion

    public virtual bool CanWalk
    {
        get
        {
            return false;
        }
    }
    public virtual bool Forcedraw
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Draws the animation boxes if debug is true.
    /// </summary>
    private void DrawBoxes(SpriteBatch sb, Animation2D animation, Vector2 position)
    {
        // Draws each of the current frame's hitboxes as a white-pixel rectangle in its type colour
        // at 30% opacity. The boxes are mirrored when facing left and shifted by the animation's
        // FlipOffset.X.
        if (animation.Info != null && animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
        {
            for (int i = 0; i < animation.Info.Hitboxes[animation.CurrentFrame].Count; i++)
            {
                sb.Draw(GlobalShare.WhitePixel,
                        animation.Info.Hitboxes[animation.CurrentFrame][i].GetTranslated(
                        position + WeaponOffsetFlipped, Facing == Direction.Left, 0, animation.Info.FlipOffset.X, 1),
                        null,
                        Hitbox.GetColor(animation.Info.Hitboxes[animation.CurrentFrame][i].Type) * 0.3f,
                        0f, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }
    }

    internal void DrawDebug(SpriteBatch sb)
    {
        // Only with GlobalShare.Debug: marks GroundPosition in green and draws the boxes of the
        // playing phase, the player animation first.
        if (!GlobalShare.Debug)
            return;

        var pos = GroundPosition;

        sb.DrawPosition(GroundPosition, Color.Green);

        if ( PlayerWindupAnimation.IsPlaying )
        {
            DrawBoxes( sb, PlayerWindupAnimation, pos );

            if ( WeaponWindupAnimation != null )
                DrawBoxes( sb, WeaponWindupAnimation, pos );
        }
        else if ( PlayerStrikeAnimation != null && PlayerStrikeAnimation.IsPlaying )
        {
            DrawBoxes( sb, PlayerStrikeAnimation, pos );

            if ( WeaponStrikeAnimation != null )
                DrawBoxes( sb, WeaponStrikeAnimation, pos );
        }
        else if ( PlayerCooldownAnimation != null && PlayerCooldownAnimation.IsPlaying )
        {
            DrawBoxes( sb, PlayerCooldownAnimation, pos );

            if ( WeaponCooldownAnimation != null )
                DrawBoxes( sb, WeaponCooldownAnimation, pos );
        }
    }

    public Animation2D CurrentPlayerAnimation
    {
        get
        {
            // Returns the windup or strike animation if either is playing, otherwise the cooldown
            // field, even when that is not playing or is null.
            if ( PlayerWindupAnimation.IsPlaying )
                return PlayerWindupAnimation;

            if ( PlayerStrikeAnimation.IsPlaying )
                return PlayerStrikeAnimation;

            return PlayerCooldownAnimation;          
        }
    }

    public void DrawPlayerAnimation(SpriteBatch sb, Color finalColor)
    {
        // Draws the body animation of the playing phase at GroundPosition, but only when
        // OverrideAnimations is true.
        if ( OverrideAnimations )
        {
            if ( PlayerWindupAnimation.IsPlaying )
            {
                PlayerWindupAnimation.Draw( sb, GroundPosition, Facing == Direction.Left, 0f, finalColor);
            }
            else if ( PlayerStrikeAnimation != null && PlayerStrikeAnimation.IsPlaying )
            {
                PlayerStrikeAnimation.Draw( sb, GroundPosition, Facing == Direction.Left, 0f, finalColor);
            }
            else if ( PlayerCooldownAnimation != null && PlayerCooldownAnimation.IsPlaying )
            {
                PlayerCooldownAnimation.Draw( sb, GroundPosition, Facing == Direction.Left, 0f, finalColor);
            }
        }
    }

    public virtual void Draw( SpriteBatch sb, Color finalColor)
    {
        // Draws the body first, then the weapon animation of the playing phase at GroundPosition
        // plus WeaponOffsetFlipped. Any FX is drawn additively beneath the weapon, and only one
        // phase is drawn, windup first.
        Vector2 groundpos = GroundPosition;

        DrawPlayerAnimation(sb, finalColor);

        // In a dark room without a lantern, the weapon and its FX are drawn black, while the body
        // keeps the colour passed in.
        if ( GlobalShare.World.CurrentRoom.Template.IsDarkRoom &&
            !GlobalShare.LocalPlayer.Stats.HasLantern )
        {
            finalColor = Color.Black;
        }

        if ( WeaponWindupAnimation != null && WeaponWindupAnimation.IsPlaying )
        {
            if ( WeaponWindupFX != null )
            {
                sb.StartAdditive();
                WeaponWindupFX.Draw( sb, GroundPosition + WeaponOffsetFlipped,
                    Facing == Direction.Left, 0, finalColor );
                sb.EndAdditive();
            }

            WeaponWindupAnimation.Draw( sb, groundpos + WeaponOffsetFlipped,
                Facing == Direction.Left, 0, finalColor );
        }
        else if ( WeaponStrikeAnimation != null && WeaponStrikeAnimation.IsPlaying )
        {
            if ( WeaponStrikeFX != null )
            {
                sb.StartAdditive();
                WeaponStrikeFX.Draw( sb,
                    GroundPosition + WeaponOffsetFlipped, Facing == Direction.Left, 0, finalColor );
                sb.EndAdditive();
            }

            WeaponStrikeAnimation.Draw( sb, GroundPosition + WeaponOffsetFlipped,
                Facing == Direction.Left, 0, finalColor );
        }
        else if ( WeaponCooldownAnimation != null && WeaponCooldownAnimation.IsPlaying )
        {
            WeaponCooldownAnimation.Draw( sb, GroundPosition + WeaponOffsetFlipped,
                Facing == Direction.Left, 0, finalColor );
        }

        DrawDebug( sb );
    }   

    #endregion

    internal override Item Clone()
    {
        // MemberwiseClone makes a shallow copy, so the clone shares reference fields such as the
        // animation instances with the original.
        return (Weapon) this.MemberwiseClone();
    }

	/// <summary>
	/// A method that the weapon can overload to end up receiving information about
	/// the last enemy killed.
	/// </summary>
    public virtual void EnemyKilled(Enemy e)
    {
    }
}
}
