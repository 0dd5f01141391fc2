using System;
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Action = System.Action;

namespace Chasm
{
    public partial class Player : Body
    {
        #region update method

        public void Update(float elapsedTime)
        {
            #region preliminary stuff

            // Velocity is zeroed at the start of every frame, so the body's motion each frame
            // comes only from what this frame's state handling adds. The 0.4 sink applied on
            // sand-like ground further down therefore does not build up across frames.
            Velocity = Vector2.Zero;

            // record the result of if an action was available the previous frame
            wasActionAvailable = IsActionAvailable;
            // The value stored in wasActionAvailable is last frame's result, because
            // IsActionAvailable is cleared here and only set again during this frame. The interact
            // prompt further down is driven by that stored value.
            IsActionAvailable = false;

            // LastInput is captured before Input is rebuilt below, so the hand checks can detect a
            // press that is new this frame by comparing the two.
            LastInput = Input;
            CurrentAnimation.Update(elapsedTime);

            // The interact prompt animation only advances while its display timer is running, and
            // only the variant matching the current button style is advanced.
            if (InteractDisplayRemaining > 0)
            {
                switch (ButtonHelper.Style)
                {
                    case ButtonHelper.ButtonStyle.Microsoft:
                        hudInteractMicrosoftAnimation.Update(elapsedTime);
                        break;

                    case ButtonHelper.ButtonStyle.Nintendo:
                        hudInteractSwitchAnimation.Update(elapsedTime);
                        break;

                    default: // Sony style
                        hudInteractSonyAnimation.Update(elapsedTime);
                        break;
                }
            }

            // The lantern animation stays frozen until lighting has been initiated.
            if (GlobalShare.LightingInitiated)
                lanternAnimation.Update(elapsedTime);

            // is the player alive?
            if (IsAlive)
            {
                // Breath puffs and swim bubbles both use nextBreathElapsed as their interval
                // timer. Only one of the two branches runs in a frame.
                if (BreathEffectEnabled)
                {
                    nextBreathElapsed += elapsedTime;

                    // A breath puff needs more than one second since the last puff. It is also
                    // timed to the frame on which the current idle, crouch-idle or run animation
                    // has just entered frame 4, so the puff lines up with the animation rather
                    // than with the clock.
                    if (nextBreathElapsed > 1f
                        &&
                        (
                            (Movement == MovementState.Standing
                             && animation_idle.CurrentFrame == 4
                             && animation_idle.IsNewFrame)
                            ||
                            (Movement == MovementState.Crouch
                             && animation_crouch_idle.CurrentFrame == 4
                             && animation_crouch_idle.IsNewFrame)
                            ||
                            (Movement == MovementState.Walking &&
                             animation_run.CurrentFrame == 4 &&
                             animation_run.IsNewFrame))
                       )
                    {
                        // notify the manager to add a breath particle
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Cold_Breath,
                                                                                 new Vector2((Position.X), (Position.Y)));

                        // The timer is reset only when a puff is spawned. If the animation misses
                        // frame 4, the timer keeps growing until the next matching frame.
                        nextBreathElapsed = 0;
                    }
                }
                else if (Movement == MovementState.Swimming)
                {
                    // time for bubbles?
                    nextBreathElapsed += elapsedTime;

                    // Bubbles come every 1.5 seconds while swimming. One of two bubble sounds is
                    // picked at random, and the sound is played at volume 0.2 with a random 0 to
                    // 0.4 third argument. The particle spawns 6 units above Position, offset +7 on
                    // X when Facing is Up and -7 otherwise.
                    if (nextBreathElapsed > 1.5f)
                    {
                        // play a cool bubbling sound
                        if (Utility.RandomBetween(0, 2) == 0)
                            SoundHelper.Play(SoundNames.SWIM_BUBBLES_01, 0.2f, Utility.RandomBetween(0f, 0.4f));
                        else
                            SoundHelper.Play(SoundNames.SWIM_BUBBLES_02, 0.2f, Utility.RandomBetween(0f, 0.4f));

                        // notify the manager to add a breath particle
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Water_Bubble,
                                                                                 new Vector2((Position.X +
                                                                                                   ((Facing == Direction.Up)
                                                                                                        ? 7
                                                                                                        : -7)),
                                                                                                  (Position.Y - 6)));
                        nextBreathElapsed = 0;
                    }
                }
            }


            // has active input control? and not in a menu or lock screen?
            if (!GlobalShare.IgnoreInput && !GlobalShare.Menus.IsDialogVisible)
            {
                // When input is ignored or a dialog is visible, Input is not rebuilt and keeps
                // last frame's value, which equals LastInput. Because of that, every "pressed now
                // but not last frame" check below stays false for that frame.
                Input = new PlayerInput(ref LastInput, ref GlobalShare.InputState.CurrentGamePadState,
                                              ref GlobalShare.InputState.CurrentKeyboardState);

                // record active input (for combos)
                var gametime = (float) ChasmGame.GameTime.TotalGameTime.TotalSeconds;

                // Each input action that has a new press this frame is pushed into the combo
                // buffer, stamped with total game time in seconds. Several actions pressed on the
                // same frame each get their own entry with the same timestamp.
                foreach (var item in Inputactions)
                    if (GlobalShare.InputState.IsNewPress(item))
                        AddInputToComboBuffer(item, gametime);
            }

            // handle vertical jump halting
            if (allowFallJump)
            {
                // The fall-jump allowance lasts 0.15 seconds. After that the flag clears and the
                // timer resets for the next time it is granted.
                fallJumpTime += elapsedTime;

                if (fallJumpTime > 0.15f)
                {
                    allowFallJump = false;
                    fallJumpTime = 0;
                }
            }

            // ElapsedStateTime keeps growing every frame, whatever the state.
            ElapsedStateTime += elapsedTime;

            #endregion

            #region Player state activity

            // no movement state updates while the player is at the room's horizontal edges
            bool isAtRoomEdge = false;

            // Movement-state updates are skipped while a living player is within one unit of the
            // room's left edge or past its right limit. The right limit is CollisionMapWidth tiles
            // of 16 units minus 3, so a map 40 tiles wide gives 640 - 3 = 637.
            if (IsAlive)
            {
                if (Position.X < 1f)
                    isAtRoomEdge = true;
                else if (Position.X > GlobalShare.World.CurrentRoom.Template.CollisionMapWidth * 16 - 3)
                    isAtRoomEdge = true;
            }

            if (!isAtRoomEdge)
            {
                // UpdateMovement returns the state this frame calls for. ChangeState is only
                // called when that state differs from the current one, so staying in the same
                // state does not re-enter it.
                MovementState state = UpdateMovement(elapsedTime);

                if (state != Movement)
                    ChangeState(state);
            }

            #endregion

            #region UPDATE: main methods (movement, gravity)

            // attack
            switch (ActionMachine)
            {
                    // ------------------------------------
                    // ACTION STATE 
                    // ------------------------------------
                case ActionState.None:

                    // Hand actions can only start from ActionState.None, and only when the
                    // movement state is not one of the listed busy states such as climbing,
                    // swimming, hanging or being grabbed.
                    if (Movement != MovementState.Dead && Movement != MovementState.Sliding &&
                        Movement != MovementState.Parachuting && Movement != MovementState.Climbing &&
                        Movement != MovementState.GetSpecialItem && Movement != MovementState.OpenChest &&
                        Movement != MovementState.Swimming && Movement != MovementState.Sleeping &&
                        Movement != MovementState.Grabbed && Movement != MovementState.Tangled &&
                        Movement != MovementState.Hanging && Movement != MovementState.Pushing)
                    {
                        // handle the use of weapons
                        // left hand has the weapon
                        var weapon = WeaponHand as Weapon;

                        // The left hand fires on the frame its button goes from released to held.
                        // It also requires that the player is not knocked back and that the weapon
                        // reports IsReady, so holding the button does not repeat the action.
                        if (Input.IsUsingLeftHand &&
                            Movement != MovementState.KnockedBack &&
                            !LastInput.IsUsingLeftHand &&
                            weapon.IsReady)
                        {
                            PerformHandAction(weapon, true);
                        }

                        // right hand for using items
                        weapon = ItemHand as Weapon;

                        // The right hand uses the same press-edge and readiness rules as the left
                        // hand, but applies them to the item hand.
                        if (Input.IsUsingRightHand &&
                            Movement != MovementState.KnockedBack &&
                            !LastInput.IsUsingRightHand &&
                            weapon.IsReady)
                        {
                            PerformHandAction(weapon, false);

                            // If using the right-hand item moved the action machine out of None,
                            // the current weapon's pre-move step runs in the same frame instead of
                            // waiting for the next one.
                            if (ActionMachine != ActionState.None)
                                ActionMachine = CurrentWeapon.UpdatePreMove(elapsedTime);
                        }
                    }

                    break;

                    // ------------------------------------
                    // ACTION STATE 
                    // ------------------------------------
                case ActionState.Attacking:
                    // While attacking, the weapon's pre-move update returns the next action state,
                    // so the weapon itself decides when the attack ends. Death forces the machine
                    // back to None.
                    if (Movement == MovementState.Dead)
                        ActionMachine = ActionState.None;
                    else
                        ActionMachine = CurrentWeapon.UpdatePreMove(elapsedTime);
                    break;

                    // ------------------------------------
                    // ACTION STATE 
                    // ------------------------------------
                case ActionState.UsingItem:
                    // Item use ends once its countdown reaches zero or below.
                    itemUseTime -= elapsedTime;

                    if (itemUseTime <= 0)
                    {
                        ActionMachine = ActionState.None;
                    }
                    break;
            }

            // move the base body
            {
                // standing in quicksand?
                IsInSand = GlobalShare.World.GetTileType(new Vector2(Position.X, (BoundingBox.Bottom - 1))) ==
                           TileType.Sand;

                // Player's mid-section
                var statePosition = new Vector2(Position.X, Position.Y - 8);

                // status effects
                WasInGas = IsInGas;

                // Gas is tested at the mid-section point, 8 units above Position. On the first
                // frame inside, the damage timer is zeroed so damage lands at once, then it
                // repeats every 0.5 seconds. The meteoric armor skips the damage but not the flag.
                if (
                    GlobalShare.World.GetTileType(statePosition) ==
                    TileType.Gas)
                {
                    IsInGas = true;

                    if (!WasInGas)
                        gasDamageTime = 0f;
                    else
                        gasDamageTime -= elapsedTime;

                    // take gas/mist damage
                    if (gasDamageTime <= 0 && !IsItemEquipped("armor_meteoric"))
                    {
                        // Hazard damage is a fraction of HPMax truncated to an int. Reading HPMax
                        // also clamps HPCurrent to the current maximum.
                        Drain((int) (HPMax*GameDamages.Ooze.MinesGas));
                        gasDamageTime = .5f;
                    }
                }
                else
                    IsInGas = false;

                // boiling blood
                var IsInBoil = GlobalShare.World.RectOverlapsType(BoundingBox, TileType.BoilingBlood);

                // Boiling blood uses the whole bounding box overlap rather than a single point. It
                // shares gasDamageTime with gas, sludge, oil and lava, and repeats every 0.6
                // seconds.
                WasInBlood = IsInBlood;
                if (IsInBoil)
                {
                    IsInBlood = true;

                    if (!WasInBlood)
                        gasDamageTime = 0f;
                    else
                        gasDamageTime -= elapsedTime;

                    // take boiling blood damage
                    if (gasDamageTime <= 0 && !IsItemEquipped("armor_meteoric"))
                    {
                        Drain((int) (HPMax*GameDamages.Ooze.CataBlood));
                        gasDamageTime = .6f;
                    }
                }
                else
                    IsInBlood = false;

                // sludge
                var IsInSlud = GlobalShare.World.RectOverlapsType(BoundingBox, TileType.Sludge);

                // Sludge follows the same pattern: entry zeroes the shared timer for instant
                // damage, then 0.6 second repeats unless the meteoric armor is equipped.
                WasInSludge = IsInSludge;
                if (IsInSlud)
                {
                    IsInSludge = true;

                    if (!WasInSludge)
                        gasDamageTime = 0f;
                    else
                        gasDamageTime -= elapsedTime;

                    // take sludge damage
                    if (gasDamageTime <= 0 && !IsItemEquipped("armor_meteoric"))
                    {
                        Drain((int) (HPMax*GameDamages.Ooze.GardensSludge));
                        gasDamageTime = .6f;
                    }
                }
                else
                    IsInSludge = false;

                // oil
                var overlapsOil = GlobalShare.World.RectOverlapsType(BoundingBox, TileType.Oil);

                // Oil follows the same pattern: entry zeroes the shared timer for instant damage,
                // then 0.6 second repeats unless the meteoric armor is equipped.
                WasInOil = IsInOil;
                if (overlapsOil)
                {
                    IsInOil = true;

                    if (!WasInOil)
                        gasDamageTime = 0f;
                    else
                        gasDamageTime -= elapsedTime;

                    // take oil damage
                    if (gasDamageTime <= 0 && !IsItemEquipped("armor_meteoric"))
                    {
                        Drain((int) (HPMax*GameDamages.Ooze.KeepOil));
                        gasDamageTime = .6f;
                    }
                }
                else
                    IsInOil = false;

                // lava
                var overlapsLava = GlobalShare.World.RectOverlapsType(BoundingBox, TileType.Lava);

                // A bounding box overlap with lava only counts if the point at the player's feet,
                // Position plus HalfHeight on Y, is also lava. Lava near the head or sides alone
                // does not set IsInLava.
                if (overlapsLava)
                {
                    if (GlobalShare.World.PointCheckSimple(Position.Add(0, HalfHeight), true, true, true, TileType.Lava))
                        overlapsLava = true;
                    else
                        overlapsLava = false;
                }

                // Lava follows the same timing as the other liquids and drains the MagmaLava
                // fraction of HPMax.
                WasInLava = IsInLava;
                if (overlapsLava)
                {
                    IsInLava = true;

                    if (!WasInLava)
                        gasDamageTime = 0f;
                    else
                        gasDamageTime -= elapsedTime;

                    // take hot lava damage        
                    if (gasDamageTime <= 0 && !IsItemEquipped("armor_meteoric"))
                    {
                        Drain((int) (HPMax*GameDamages.Ooze.MagmaLava));
                        gasDamageTime = .6f;
                    }
                }
                else
                    IsInLava = false;

                // animations and positions for quicksand, lava, oil, etc
                if (IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood)
                {
                    // animate quicksand
                    if (IsInSand)
                        quicksandAnimation.Update(ChasmGame.ElapsedTime);
                    else if (IsInSludge)
                        sludgeAnimation.Update(ChasmGame.ElapsedTime);
                    else if (IsInBlood)
                        boilingbloodAnimation.Update(ChasmGame.ElapsedTime);
                    else if (IsInLava)
                        lavaAnimation.Update(ChasmGame.ElapsedTime);
                    else
                        oilAnimation.Update(ChasmGame.ElapsedTime);

                    // start from the player's base
                    var y =
                        new Point((int) (Position.X / 16f),
                                  (BoundingBox.Bottom/16));

                    // work backwards to find where the quicksand starts
                    while (y.Y > 0)
                    {
                        // The scan walks up one tile row at a time from the feet until it meets a
                        // Normal tile or reaches row 0. The surface is placed just below that row.
                        if (GlobalShare.World.GetTileType(y) == TileType.Normal)
                            break;

                        // The row index never goes below 0, so a liquid column reaching the top of
                        // the map ends the scan at row 0.
                        y.Y -= 1;
                    }

                    // quicksand's top left location
                    quicksandPosition = new Vector2(Position.X, (((y.Y + 1) * 16) - 4));

                    // The surface sits 4 units into the tile row below the stopping row. For
                    // example, stopping at row 10 gives (10 + 1) * 16 - 4 = 172. If the tile below
                    // the stopping row is a half-solid ground shape, the surface moves down 8
                    // more, to 180.
                    if (GlobalShare.World.GetTileShape(y.Add(0, 1)) == TileShape.GroundHalfSolid)
                    {
                        quicksandPosition.Y += 8;
                    }
                }

                // under them feet
                TileType feetTile =
                    GlobalShare.World.GetTileType(new Vector2(Position.X, (BoundingBox.Bottom + 1)));

                // sliding down quicksand, or ground is sludge
                if (IsOnGround &&
                    (feetTile == TileType.Sand ||
                     feetTile == TileType.Sludge ||
                     feetTile == TileType.BoilingBlood ||
                     feetTile == TileType.Lava ||
                     feetTile == TileType.Oil))
                {
                    // Standing on sand, sludge, boiling blood, lava or oil adds a small downward
                    // velocity each frame. Because velocity was zeroed at the start of the frame,
                    // this sink does not build up over time.
                    Velocity.Y += 0.4f;
                }

                float moveElapsedTime = elapsedTime;

                // move ourselves
                MoveBody(moveElapsedTime,
                         Movement == MovementState.Jumping ||
                         Movement == MovementState.Flipping ||
                         Movement == MovementState.Swimming ||
                         (Movement == MovementState.Climbing && Velocity.Y <= 0) ||
                         (Movement == MovementState.Dead && animation_death_fall.IsPlaying)
                    );

                // track moving in and out of water


                // if current tile is UNDER water
                WasInWater = IsInWater;
                // Water is sampled 4 units above Position. Water and water-spike tiles both count
                // as being in water, and WasInWater keeps last frame's value so entering and
                // leaving can be told apart.
                IsInWater = GlobalShare.World.GetTileType(
                    new Vector2(Position.X, (Position.Y - 4))) ==
                            TileType.Water ||
                            GlobalShare.World.GetTileType(
                                new Vector2(Position.X, Position.Y - 4)) ==
                            TileType.WaterSpike;

                // did the player hit spikes?
                var spikes = false;

                // current direction
                FacingPrevious = Facing;

                // dont mess with position and such if not alive
                if (Movement != MovementState.Dead)
                {
                    // The weapon's post-move step runs after MoveBody, so attack motion and hit
                    // areas follow the position the player has just moved to.
                    if (ActionMachine == ActionState.Attacking)
                    {
                        // update any weapon attack motions after our updated position, so attacks are dynamic and behave accordingly
                        CurrentWeapon.UpdatePostMove(elapsedTime);
                    }

                    // Facing only follows left or right input outside the listed locked states and
                    // outside attacks. When both directions are held, right wins because it is
                    // checked first.
                    if (Movement != MovementState.Strafing && Movement != MovementState.BackDash &&
                        Movement != MovementState.KnockedBack && Movement != MovementState.Sliding &&
                        Movement != MovementState.Hanging && Movement != MovementState.WallSlide &&
                        Movement != MovementState.WallJump && Movement != MovementState.Divekick &&
                        Movement != MovementState.Climbing && Movement != MovementState.Elevator &&
                        Movement != MovementState.GetSpecialItem && Movement != MovementState.OpenChest &&
                        Movement != MovementState.Sleeping && Movement != MovementState.Grabbed &&
                        Movement != MovementState.Tangled &&
                        ActionMachine != ActionState.Attacking &&
                        Movement != MovementState.HardLanding)
                    {
                        // With no horizontal input, Facing keeps its previous value.
                        // FacingPrevious has already captured it above.
                        if (Input.IsAttemptingMoveRight)
                            Facing = Direction.Right;

                        else if (Input.IsAttemptingMoveLeft)
                            Facing = Direction.Left;
                    }

                    // interact button display
                    if (Movement != MovementState.Dead && Movement != MovementState.Sliding &&
                        wasActionAvailable && !GlobalShare.Menus.PausingWorld &&
                        !GlobalShare.IgnoreInput &&
                        GlobalShare.World.CurrentTransition == TransitionAction.None)
                        InteractDisplayRemaining = InteractDisplayMax;
                    else if (InteractDisplayRemaining > 0)
                    {
                        // When the prompt conditions fail, the display time counts down and is
                        // clamped at zero. When they pass, it snaps back to InteractDisplayMax
                        // every frame.
                        InteractDisplayRemaining -= elapsedTime;

                        if (InteractDisplayRemaining < 0)
                            InteractDisplayRemaining = 0;
                    }

                    // hit spikes?
                    if (GlobalShare.World.GetTileType(new Vector2(Position.X, (BoundingBox.Bottom))) ==
                        TileType.Spikes)
                    {
                        // A spike hit at the feet sets the spikes flag. That flag keeps this
                        // frame's position from being saved as the last safe ground position.
                        spikes = true;
                        Hit(this, DamageType.Cut,
                            (int) (HPMax*GameDamages.Ooze.GardensThorns),
                            new Point((int) Position.X,
                                      ((int) Position.Y + HalfHeight - 2)), true, false, true);
                    }

                    // hit ceiling spikes? - if player bounding box hits top, treat as ceiling spike and give damage 
                    // i.e ladder with ceiling spikes.
                    TileType ceilingType =
                        GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y - HalfHeight));

                    // Ceiling spikes are tested at the top of the body, Position minus HalfHeight,
                    // so climbing up into them, for example on a ladder, also deals damage.
                    if (ceilingType == TileType.CeilingSpikes)
                    {
                        Hit(this, DamageType.Cut,
                            (int) (HPMax*GameDamages.Ooze.GardensThorns),
                            new Point((int) Position.X,
                                      ((int) Position.Y - (HalfHeight))), true, false, true);
                    }

                    // hit wall spikes?
                    if (GlobalShare.World.GetTileType(new Vector2(Position.X + HalfWidth,
                                                                                          Position.Y)) ==
                        TileType.WallSpikes ||
                        GlobalShare.World.GetTileType(new Vector2(Position.X - HalfWidth,
                                                                                          Position.Y)) ==
                        TileType.WallSpikes)
                    {
                        // Wall spikes are checked at both side edges of the body. The reported hit
                        // point is shifted by the current horizontal velocity.
                        Hit(this, DamageType.Cut,
                            (int) (HPMax*GameDamages.Ooze.GardensThorns),
                            new Point((int) (Position.X + Velocity.X), (int) (Position.Y)), true, false, true);
                    }

                    // Hit water spikes?
                    if (GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y + HalfHeight)) ==
                        TileType.WaterSpike ||
                        GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y - HalfHeight)) ==
                        TileType.WaterSpike ||
                        GlobalShare.World.GetTileType(new Vector2(Position.X + HalfWidth, Position.Y)) ==
                        TileType.WaterSpike ||
                        GlobalShare.World.GetTileType(new Vector2(Position.X - HalfWidth, Position.Y)) ==
                        TileType.WaterSpike)
                    {
                        // Water spikes are checked at all four edge midpoints. Touching any one of
                        // them deals the same cut damage as the other spikes.
                        Hit(this, DamageType.Cut,
                            (int) (HPMax*GameDamages.Ooze.GardensThorns),
                            new Point((int) (Position.X + Velocity.X), (int) (Position.Y)), true, false, true);
                    }

                    Point point01 = Point.Zero, point02 = Point.Zero;

                    // Hit electric rail?
                    bool hitElectricRail = false;
                    // The four rays run one unit outside the top, bottom, left and right edges of
                    // the body. Each ray is skipped once an earlier one has found an electric
                    // rail, and point01 from the hitting ray is passed on as the damage location.
                    RaycastResult results;

                    // Ceiling check
                    results = GlobalShare.World.RaycastResults(
                        new Point((int) Position.X - HalfWidth, (int) Position.Y - HalfHeight - 1),
                        new Point((int) Position.X + HalfWidth, (int) Position.Y - HalfHeight - 1), ref point01,
                        ref point02, 0, true, false, true, true, null, TileType.Normal);
                    hitElectricRail = (results.Hit && results.Type == TileType.ElectricRail);

                    // Lower wall check
                    if (!hitElectricRail)
                    {
                        results = GlobalShare.World.RaycastResults(
                            new Point((int) Position.X - HalfWidth, (int) Position.Y + HalfHeight + 1),
                            new Point((int) Position.X + HalfWidth, (int) Position.Y + HalfHeight + 1), ref point01,
                            ref point02, 0, true, false, true, true, null, TileType.Normal);
                        hitElectricRail = (results.Hit && results.Type == TileType.ElectricRail);
                    }

                    // Left wall check
                    if (!hitElectricRail)
                    {
                        results = GlobalShare.World.RaycastResults(
                            new Point((int) Position.X - HalfWidth - 1, (int) Position.Y - HalfHeight),
                            new Point((int) Position.X - HalfWidth - 1, (int) Position.Y + HalfHeight), ref point01,
                            ref point02, 0, true, false, true, true, null, TileType.Normal);
                        hitElectricRail = (results.Hit && results.Type == TileType.ElectricRail);
                    }

                    // Right wall check
                    if (!hitElectricRail)
                    {
                        results = GlobalShare.World.RaycastResults(
                            new Point((int) Position.X + HalfWidth + 1, (int) Position.Y - HalfHeight),
                            new Point((int) Position.X + HalfWidth + 1, (int) Position.Y + HalfHeight), ref point01,
                            ref point02, 0, true, false, true, true, null, TileType.Normal);
                        hitElectricRail = (results.Hit && results.Type == TileType.ElectricRail);
                    }

                    if (hitElectricRail)
                    {
                        // Rail damage is a fixed GameDamages value rather than a fraction of
                        // HPMax. It is applied to GlobalShare.LocalPlayer with a null source.
                        GlobalShare.LocalPlayer.Hit(null, DamageType.Lightning,
                                                     GameDamages.Ooze.TempleElectricRail, point01, true, false,
                                                     false);
                    }

                    // Invincibility time only counts down while not dead.
                    if (IsInvincible)
                        invincibleTime -= elapsedTime;
                }

                #endregion

                #region hand stuff

                // Both hands and all four equipment slots are updated every frame, even when the
                // player is dead, so their animations keep running.
                WeaponHand.Update(elapsedTime);
                ItemHand.Update(elapsedTime);

                // Update including animations
                EQAcc1.Update(elapsedTime);
                EQAcc2.Update(elapsedTime);
                EQBody.Update(elapsedTime);
                EQHead.Update(elapsedTime);

                #endregion

                #region UPDATE: handle timers

                // None of these timers advance while a menu is active, so the HUD flashes, ladder
                // and ledge lockouts, and status effects all pause with the menu.
                if (!GlobalShare.Menus.IsActive)
                {
                    StatusEffects.Update(elapsedTime);

                    if (itemUseTime > 0)
                    {
                        itemUseTime -= elapsedTime;
                    }
                    if (showGoldTime > 0)
                    {
                        showGoldTime -= elapsedTime;
                    }

                    if (showXPTime > 0)
                    {
                        showXPTime -= elapsedTime;
                    }

                    if (statBarHealthFlashTime > 0)
                        statBarHealthFlashTime -= elapsedTime;

                    if (StatBarManaFlashTime > 0)
                        StatBarManaFlashTime -= elapsedTime;

                    if (showDamageFlash > 0)
                        showDamageFlash -= elapsedTime;

                    if (ledgeGrabDropTimeout > 0)
                        ledgeGrabDropTimeout -= elapsedTime;

                    if (ladderLockout > 0)
                    {
                        ladderLockout -= elapsedTime;
                    }
                    // The health, mana and gold text builders are cleared and refilled every frame
                    // with the current values, so the HUD always shows this frame's numbers.
                    if (uiHealthBuilder.Length > 0)
                        uiHealthBuilder.Remove(0, uiHealthBuilder.Length);
                    uiHealthBuilder.AppendWithoutGarbage(HPCurrent);

                    if (uiManaBuilder.Length > 0)
                        uiManaBuilder.Remove(0, uiManaBuilder.Length);
                    uiManaBuilder.AppendWithoutGarbage(MPCurrent);

                    if (uiGoldBuilder.Length > 0)
                        uiGoldBuilder.Remove(0, uiGoldBuilder.Length);
                    uiGoldBuilder.AppendWithoutGarbage(Stats.Gold);
                }


                #endregion

                #region UPDATE: determine what to draw - player or weapons

                // The defaults are to draw the player and not the weapon. Only an attack with a
                // current weapon, or a weapon flagged Forcedraw, changes them.
                drawPlayer = true;
                drawWeapon = false;

                switch (ActionMachine)
                {
                    case ActionState.Attacking:
                        // An attack with no current weapon is treated as no action. Otherwise the
                        // weapon is drawn, and the player sprite is hidden when the weapon
                        // supplies its own player animations.
                        if (CurrentWeapon == null) goto case ActionState.None;

                        drawWeapon = true;
                        drawPlayer = !CurrentWeapon.OverrideAnimations;
                        goto case ActionState.None;

                    default:
                        // Any action state other than None, Attacking or UsingItem throws here, so
                        // a new ActionState value has to be added to this switch.
                        throw new ArgumentOutOfRangeException();

                    case ActionState.None:
                    case ActionState.UsingItem:
                        if (CurrentWeapon != null && CurrentWeapon.Forcedraw)
                            drawWeapon = true;

                        #endregion

                        #region UPDATE: add trail effects of player and weapons

                        // A trail point is dropped each time the player has moved at least
                        // MaxTailDistance since the last one. Standing still adds no trail, and
                        // the trail sits one unit below the bounding box at the feet.
                        if (ShowTrailEffect)
                        {
                            float dist = Vector2.Distance(Position, _lastTrailPosition);

                            if (dist >= MaxTailDistance)
                            {
                                _lastTrailPosition = Position;

                                var trailPos = new Vector2(Position.X, (Position.Y + HalfHeight + 1));

                                if (drawPlayer)
                                    GlobalShare.World.TrailManager.AddTrail(CurrentAnimation,
                                                                             Facing == Direction.Left, trailPos,
                                                                             0.04f);

                                // trail away the weapon
                                if (drawWeapon)
                                {
                                    // use alternative animations?
                                    if (CurrentWeapon.OverrideAnimations)
                                    {
                                        // For weapons that replace the player's animations, the
                                        // trail copies whichever of the windup, strike or cooldown
                                        // animations is playing, checked in that order. Only the
                                        // first one found is used.
                                        if (CurrentWeapon.PlayerWindupAnimation != null &&
                                             CurrentWeapon.PlayerWindupAnimation.IsPlaying)
                                        {
                                            GlobalShare.World.TrailManager.AddTrail(
                                                CurrentWeapon.PlayerWindupAnimation, Facing == Direction.Left,
                                                trailPos, 0.05f);
                                        }
                                        else if (CurrentWeapon.PlayerStrikeAnimation != null &&
                                                  CurrentWeapon.PlayerStrikeAnimation.IsPlaying)
                                        {
                                            GlobalShare.World.TrailManager.AddTrail(
                                                CurrentWeapon.PlayerStrikeAnimation, Facing == Direction.Left,
                                                trailPos, 0.05f);
                                        }
                                        else if (CurrentWeapon.PlayerCooldownAnimation != null &&
                                                  CurrentWeapon.PlayerCooldownAnimation.IsPlaying)
                                        {
                                            GlobalShare.World.TrailManager.AddTrail(
                                                CurrentWeapon.PlayerCooldownAnimation, Facing == Direction.Left,
                                                trailPos, 0.05f);
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        #region UPDATE: remember last ground tile in case we need to warp player back after a 'fall'

                        // so player 'respawns' on last *stable* tile in case a platform
                        // collapses under him abnormally, so he doesn't land on an unwalkable spot

                        if (IsAlive && IsOnGround && !spikes)
                        {
                            // The safe position is only saved while alive, on the ground and not
                            // on spikes, so a later warp-back never lands the player on a hazard
                            // that just hurt them.
                            LastGroundPosition = PositionF;
                        }

                        // LastVelocity holds this frame's final velocity, because Velocity is
                        // zeroed again at the start of the next frame.
                        LastVelocity = Velocity;

                        #endregion

                        break;
                }
            }
        }

        #endregion

        #region cancellations / "can't"

        /// <summary>
        /// CancelAttack method
        /// </summary>
        void CancelAttack()
        {
            // The attack is only cancelled when the weapon hand holds a Weapon. Exit lets the
            // weapon end its own attack, then the action machine returns to None.
            var weapon = WeaponHand as Weapon;

            if (weapon != null)
            {
                weapon.Exit();
                ActionMachine = ActionState.None;

                // If the weapon was being drawn in place of the player, drawing goes back to the
                // player straight away instead of waiting for the next Update.
                if (drawWeapon)
                {
                    drawPlayer = true;
                    drawWeapon = false;
                }
            }
        }

        #endregion

        #region animation helpers

        [ScriptMethod]
        public void PlayAnimation(string animation)
        {
            // The animation is fetched from the pooled database by name, with false as the second
            // argument, and is started immediately, replacing whatever CurrentAnimation was.
            CurrentAnimation = Database.GetAnimationPooled(animation, false);
            CurrentAnimation.Play();
        }

        public void PlayAnimation(Animation2D animation, bool reverse = false)
        {
            // The given animation instance becomes current and is played, forward or in reverse,
            // with null passed as Play's second argument.
            CurrentAnimation = animation;
            CurrentAnimation.Play(reverse, null);
        }

        #endregion

        #region stat bonuses

        /// <summary>
        /// Returns base attack for an item
        /// </summary>
        /// <returns></returns>
        public int GetATT_Item(Gameplay.Item item, int str, int inte)
        {
            var att = 0;

            // For melee weapons, strength below the item's attack counts fully and also raises the
            // item part by only half of itself, using integer division. With str 10 and TotalAtk
            // 20 this gives 10 + (20 - 5) = 25. With str 30 and TotalAtk 20 it gives 30 + 20 = 50.
            if (Gameplay.Item.IsMeleeWeapon(item))
            {
                // adjust att value by str level (limit to str)
                if (str < item.TotalAtk)
                {
                    att = (str + (item.TotalAtk - str/2));
                }
                else
                {
                    att = (str + item.TotalAtk);
                }
            }
            else
                switch (item.Type)
                {
                    case ItemType.Spell:
                        // Spells combine the INT bonus with the item's total attack. Hand items
                        // use strength, plus 10 when the martial belt accessory is equipped. Any
                        // other item type gives 0.
                        att = ((INTBonus(inte)/1) + item.TotalAtk);
                        break;

                    case ItemType.HandItem:
                        // martial belt adds STR to hand items
                        int strbonus = 0;

                        if (IsItemEquipped("accessory_martialbelt"))
                            strbonus = 10;

                        att = (str + strbonus);
                        break;

                    default: // can't use this in an item slot?
                        att = 0;
                        break;
                }

            return att;
        }

        /// <summary>
        /// Gets the attack value for the wepaon
        /// </summary>
        /// <value>The ATT.</value>
        public Int32 ATT_Left
        {
            // ATT_Left is the weapon hand's attack from current STR and INT. It is recomputed on
            // every read.
            get { return (GetATT_Item(WeaponHand, STR, INT)); }
        }

        /// <summary>
        /// Gets the attack value for the item
        /// </summary>
        /// <value>The ATT.</value>
        public Int32 ATT_Right
        {
            // ATT_Right is the item hand's attack from current STR and INT. It is recomputed on
            // every read.
            get { return (GetATT_Item(ItemHand, STR, INT)); }
        }

        /// <summary>
        /// Gets the max HP value of the character
        /// </summary>
        /// <value>The HP max.</value>
        public int HPMax
        {
            get
            {
                var maxhp = Stats.HP;

                // Reading HPMax is not side-effect free, because CalcMaxHP lowers HPCurrent when
                // it exceeds the new maximum.
                return (CalcMaxHP(maxhp));
            }
        }

        /// <summary>
        /// Calcs the max HP from a base HP value
        /// </summary>
        /// <returns>The max HP.</returns>
        /// <param name="maxhp">Maxhp.</param>
        public int CalcMaxHP(int maxhp)
        {
            // weapons / items
            maxhp += WeaponHand.CalcHP;
            // The weapon hand adds its CalcHP value, while the item hand, head, body and both
            // accessories add their Mod_HP values. For example, base 100 with weapon CalcHP 10 and
            // head Mod_HP 5 gives 115.
            maxhp += ItemHand.Mod_HP;

            // equipment
            maxhp += EQHead.Mod_HP;
            maxhp += EQBody.Mod_HP;
            maxhp += EQAcc1.Mod_HP;
            maxhp += EQAcc2.Mod_HP;

            // lower hp if max hp value is below current
            if (HPCurrent > maxhp)
                HPCurrent = maxhp;

            // Any current HP above the result has just been clamped to it. With a maximum of 115,
            // a current 120 becomes 115.
            return maxhp;
        }

        /// <summary>
        /// Gets the max HP of the player based on a potential equipment slot/item
        /// </summary>
        /// <param name="spot">Spot.</param>
        public int GetPossibleHP(Gameplay.Item possibleEQ, PlayerEQSpot spot)
        {
            // This previews max HP for equipping possibleEQ in one slot, using the candidate in
            // that slot and the current equipment everywhere else. It does not touch HPCurrent.
            var maxhp = Stats.HP;

            if (spot == PlayerEQSpot.WeaponHand)
                maxhp += possibleEQ.CalcHP;
            else
                maxhp += WeaponHand.CalcHP;

            // Both hand slots use CalcHP here, whether the value comes from the candidate item or
            // the equipped one. The four armor and accessory slots use Mod_HP.
            if (spot == PlayerEQSpot.ItemHand)
                maxhp += possibleEQ.CalcHP;
            else
                maxhp += ItemHand.CalcHP;

            if (spot == PlayerEQSpot.Head)
                maxhp += possibleEQ.Mod_HP;
            else
                maxhp += EQHead.Mod_HP;

            if (spot == PlayerEQSpot.Body)
                maxhp += possibleEQ.Mod_HP;
            else
                maxhp += EQBody.Mod_HP;

            if (spot == PlayerEQSpot.Acc1)
                maxhp += possibleEQ.Mod_HP;
            else
                maxhp += EQAcc1.Mod_HP;

            if (spot == PlayerEQSpot.Acc2)
                maxhp += possibleEQ.Mod_HP;
            else
                maxhp += EQAcc2.Mod_HP;

            // The preview equals the base Stats.HP plus exactly one contribution per slot. For
            // example, a head candidate with Mod_HP 20 replacing a head with 5 raises the result
            // by 15.
            return maxhp;
        }

        /// <summary>
        /// Calcs the max MP from a base MP value
        /// </summary>
        /// <returns>The max MP.</returns>
        /// <param name="maxmp">Maxmp.</param>
        public int CalcMaxMP(int maxmp)
        {
            // weapons / items
            maxmp += WeaponHand.CalcMP;
            // Max MP sums CalcMP for both hands, the head and the body, and Mod_MP for the two
            // accessories. Unlike CalcMaxHP, it never clamps current MP.
            maxmp += ItemHand.CalcMP;

            // equipment
            maxmp += EQHead.CalcMP;
            maxmp += EQBody.CalcMP;
            maxmp += EQAcc1.Mod_MP;
            maxmp += EQAcc2.Mod_MP;

            return maxmp;
        }

        /// <summary>
        /// Gets the max MP value of the character
        /// </summary>
        /// <value>The MP max.</value>
        public int MPMax
        {
            get
            {
                var maxmp = Stats.MP;

                // MPMax is recomputed from Stats.MP and current equipment on every read.
                return (CalcMaxMP(maxmp));
            }
        }

        /// <summary>
        /// Gets the max MP of the player based on a potential equipment slot/item
        /// </summary>
        /// <param name="spot">Spot.</param>
        public int GetPossibleMP(Gameplay.Item possibleEQ, PlayerEQSpot spot)
        {
            // This previews max MP for the candidate in one slot and current equipment elsewhere.
            // Every slot here uses Mod_MP.
            var maxmp = Stats.MP;

            if (spot == PlayerEQSpot.WeaponHand)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += WeaponHand.Mod_MP;

            if (spot == PlayerEQSpot.ItemHand)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += ItemHand.Mod_MP;

            if (spot == PlayerEQSpot.Head)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += EQHead.Mod_MP;

            if (spot == PlayerEQSpot.Body)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += EQBody.Mod_MP;

            if (spot == PlayerEQSpot.Acc1)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += EQAcc1.Mod_MP;

            if (spot == PlayerEQSpot.Acc2)
                maxmp += possibleEQ.Mod_MP;
            else
                maxmp += EQAcc2.Mod_MP;

            return maxmp;
        }

        /// <summary>
        /// Gets the DEF value of the character
        /// </summary>
        /// <value>The DE.</value>
        public Int32 DEF
        {
            get
            {
                // DEF turns base CON into a bonus first, and CalcDEF builds the final defense from
                // that bonus. The result is recomputed on every read.
                var bonus_con = CalcCONBonus(Stats.CON);

                return (CalcDEF(bonus_con));
            }
        }

        #endregion
    }
}
