/*
 * Holds the player's state and the checks that gate its moves: health and mana, equipment slots
 * and lists, current and previous input snapshots plus a small input buffer, movement and action
 * state machines, hazard flags, animations and HUD timers. Ability checks such as CanJump, CanDash
 * and CanWallJump compare Input against LastInput, read the buffer, or probe world tiles through
 * GlobalShare.World, and CanWallJump also records which way the jump should push off. HitBox
 * changes shape with Movement, and HitPoly copies that box into one shared polygon. The
 * constructor sets up stats, input, empty equipment, optional starting items and HUD assets.
 * Initialize, exposed to scripts as "SetPlayer", then places the player and clears per-spawn
 * state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay.Weapons;
namespace Chasm
{
    [ScriptEntity(true)]
    public partial class Player : Gameplay.Body
    {
        public string Name = "DALTYN";

        /// <summary>
        /// IsAlive reads this as HPCurrent &gt; 0, so zero or any negative value counts as dead.
        /// </summary>
        public int HPCurrent;
        public int MPCurrent { get; set; }
        public int SaveRoomId { get; set; }
        public bool BreathEffectEnabled { get; set; }

        /// <summary>
        /// Stats supplies the ability flags read below (HasLantern in CanInteract, HasWalljump in
        /// CanWallJump).
        /// </summary>
        public Gameplay.PlayerStats Stats;
        /// <summary>
        /// Status reads this manager, and Poison takes priority over Cursed.
        /// </summary>
        public Gameplay.StatusEffectManager StatusEffects;
        private Weapon CurrentWeapon;

        /// <summary>
        /// The constructor sets every equipped slot to Item.Empty, so a slot with nothing in it
        /// holds Item.Empty rather than null.
        /// </summary>
        public Item EQAcc1;
        public Item EQAcc2;
        public Item EQBody;
        public Item EQHead;
        public Item WeaponHand;
        public Item ItemHand;

        /// <summary>
        /// The constructor seeds each slot list except ItemsInventory with a single Item.Empty
        /// entry, so index 0 is a valid "nothing" choice; ItemsInventory starts with no entries.
        /// </summary>
        public List<Item> ItemsAccessories;
        public List<Item> ItemsBody;
        public List<Item> ItemsFeet;
        public List<Item> ItemsWeaponHand;
        public List<Item> ItemsActiveHand;
        public List<Item> ItemsHead;
        public List<Item> ItemsInventory;

        /// <summary>
        /// Input is this frame's snapshot and LastInput the previous one; CanJump and CanDash fire
        /// only when a button is down in Input but was not down in LastInput.
        /// </summary>
        public PlayerInput Input;
        public PlayerInput LastInput;

        /// <summary>
        /// Holds pairs of a float and an InputAction, with room for five entries to start;
        /// CanWallJump queries it through InputBufferContains with a 0.1f window, and Initialize
        /// pads it with five default pairs.
        /// </summary>
        private List<KeyValuePair<float, InputAction>> _inputBuffer = new List<KeyValuePair<float, InputAction>>(5);
        private int _bufferIndex;
        private int _prebufferIndex;
        public float ElapsedStateTime;

        public bool IsVisible = true;

        /// <summary>
        /// Most gating properties switch on Movement (CanInteract, HitBox, Initialize), while
        /// ActionMachine blocks jumping, dashing and interacting during item use or other actions.
        /// </summary>
        public MovementState Movement;
        public MovementState LastMovement;
        public ActionState ActionMachine;

        /// <summary>
        /// Initialize resets this to zero on every spawn; InteractDisplayMax caps it at a quarter
        /// second.
        /// </summary>
        private float InteractDisplayRemaining;
        private const float InteractDisplayMax = 0.25f;
        private bool wasActionAvailable;
        /// <summary>
        /// Always true, so this body may push movable objects.
        /// </summary>
        public override bool CanPushObjects
        {
            get { return true; }
        }
        private Graphics.Animation2D lanternAnimation;
        /// <summary>
        /// The constructor loads hudHealth and hudMagic from the database.
        /// </summary>
        private Graphics.Animation2D hudHealth;
        private Graphics.Animation2D hudMagic;
        private Graphics.Animation2D hudInteractMicrosoftAnimation;
        private Graphics.Animation2D hudInteractSonyAnimation;
        private Graphics.Animation2D hudInteractSwitchAnimation;

        private Graphics.Animation2D boilingbloodAnimation;
        private Graphics.Animation2D oilAnimation;
        private Graphics.Animation2D quicksandAnimation;
        private Graphics.Animation2D sludgeAnimation;
        private Graphics.Animation2D lavaAnimation;

        public Animation2D CurrentAnimation;

        #region Animations
        private Animation2D animation_backdash;
        private Animation2D animation_backdash_prep;
        private Animation2D animation_backdash_recover;

        private Animation2D animation_canarytransport;
        private Animation2D animation_chestopen;

        private Animation2D animation_crouch;
        private Animation2D animation_crouch_idle;

        private Animation2D animation_endinglay;

        public Animation2D animation_endinglay_eyesopen;

        public Animation2D animation_endinglay_getup;

        private Animation2D animation_death_fall;
        private Animation2D animation_death_land;
        private Animation2D animation_death_water;
        private Animation2D animation_death_water_drown;
        private Animation2D animation_death_water_idle;

        private Animation2D animation_divekick;
        private Animation2D animation_divekick45;
        private Animation2D animation_door_enter;
        private Animation2D animation_door_exit;
        private Animation2D animation_elevator;

        private Animation2D animation_fall;
        private Animation2D animation_fallhorz;
        private Animation2D animation_fallhorztran;
        private Animation2D animation_falltran;

        private Animation2D animation_flip;

        private Animation2D animation_getitem;

        private Animation2D animation_hang;

        private Animation2D animation_hardland_getup;
        private Animation2D animation_hardland;

        private Animation2D animation_hit;
        private Animation2D animation_hit_water;
        private Animation2D animation_hit_air;

        public Animation2D animation_idle;
        private Animation2D animation_idlelong;

        private Animation2D animation_jump;
        private Animation2D animation_jump_horz;

        private Animation2D animation_kneel;
        private Animation2D animation_kneel_loop;

        public Animation2D animation_ko_hit1;
        public Animation2D animation_ko_hit2;
        public Animation2D animation_ko_struggle1;
        public Animation2D animation_ko_struggle2;
        public Animation2D animation_ko_struggle3;

        private Animation2D animation_ladder;
        private Animation2D animation_ladder_idle;
        private Animation2D animation_ladder_off;

        public Animation2D animation_lookup;
        public Animation2D animation_lookup_protect;

        private Animation2D animation_parachute;
        private Animation2D animation_parachuteopen;

        private Animation2D animation_push;

        private Animation2D animation_ropehold_back;
        private Animation2D animation_ropehold_forward;
        private Animation2D animation_ropehold;

        private Animation2D animation_run;
        private Animation2D animation_run_begin;

        public Animation2D animation_showmedal;

        private Animation2D animation_sitdown;
        private Animation2D animation_sitting_gotosleep;
        private Animation2D animation_sitting_sleeping;
        private Animation2D animation_sitting_sleeping_getup;
        private Animation2D animation_sitting_sleeping_getup_stretch;

        private Animation2D animation_slide;
        private Animation2D animation_slide_trans;

        private Animation2D animation_swim_idle;
        private Animation2D animation_swim_idle_mask;
        private Animation2D animation_swim_move;
        private Animation2D animation_swim_move_mask;
        private Animation2D animation_swim_stroke;

        private Animation2D animation_tangled;
        private Animation2D animation_tangledgoop;

        private Animation2D animation_walljump;
        private Animation2D animation_wallslide;
        private Animation2D animation_wallslide_trans;

        private Animation2D animation_walk;

        private Animation2D animation_warp;
        private Animation2D animation_warp_in;

        private Animation2D animation_warpstone;
        private Animation2D animation_warpstone_in;
        private Animation2D animation_warpstone_out;

        private Animation2D animation_turn;
        #endregion

        /// <summary>
        /// The constructor fills this through an "as AtlasTexture" cast, which leaves it null if
        /// the atlas entry is some other type.
        /// </summary>
        private AtlasTexture hudhpmpbacking;
        /// <summary>
        /// The constructor creates these builders once so HUD text can be rebuilt without
        /// allocating a new string for each value.
        /// </summary>
        private StringBuilder uiGoldBuilder;
        private StringBuilder uiHealthBuilder;
        private StringBuilder uiManaBuilder;

        /// <summary>
        /// Each side holds the first character of the key mapped to that hand, so the mapped key's
        /// name must have at least one character or Substring(0, 1) throws.
        /// </summary>
        private string displayHandTextLeft;
        private string displayHandTextRight;

        /// <summary>
        /// Initialize resets this to zero whenever the player is placed.
        /// </summary>
        private float showDamageFlash;

        /// <summary>
        /// The gold display counts against showGoldTimeMax (2.5 seconds), and the XP display below
        /// counts against showXPTimeMax (3 seconds).
        /// </summary>
        private float showGoldTime;
        private const float showGoldTimeMax = 2.5f;

        private bool showXPdoFadeIn;
        private int showXPLastXP;
        private float showXPTime;
        private const float showXPTimeMax = 3f;

        private float statBarHealthFlashTime;
        public float StatBarManaFlashTime;

        public bool IsActionAvailable;

        /// <summary>
        /// Each hazard has a current flag and a Was flag holding the previous value, which lets
        /// code react when the player enters or leaves a hazard; sand is the only one with no Was
        /// flag.
        /// </summary>
        public bool IsInGas, WasInGas;
        public bool IsInBlood, WasInBlood;
        public bool IsInOil, WasInOil;
        public bool IsInSand;
        public bool IsInSludge, WasInSludge;
        public bool IsInWater, WasInWater;
        public bool IsInLava, WasInLava;

        public bool ShowTrailEffect;
        private Vector2 _lastTrailPosition;
        private float MaxTailDistance = 1f;

        private const int hitboxMod = 1;

        /// <summary>
        /// The crouch and stand sizes share an 11-pixel width and differ only in height, 15 against
        /// 26. The constructor builds the body at stand size, and CanStand uses the stand height to
        /// test headroom.
        /// </summary>
        private Point bodySizeCrouch = new Point(11, 15);
        private Point bodySizeStand = new Point(11, 26);

        /// <summary>
        /// HitPoly rewrites this single instance each time it is read instead of allocating a new
        /// polygon.
        /// </summary>
        private Polygon polygon;
        private bool knockbackAirborne;
        private bool knockbackLeft;
        private Vector2 knockbackVelocity;

        /// <summary>
        /// IsInvincible is true while this stays above zero; InvincibleMaxTime is 1.3 seconds.
        /// </summary>
        private float invincibleTime;
        private float deadElapsed;
        private float gasDamageTime;
        private float groundHitWait;
        private float idleLongWait;
        private float itemUseTime;
        private float nextBreathElapsed;

        public Vector2 LastGroundPosition;
        public Vector2 LastSpawnPosition;
        public Vector2 SavePosition;
        private Vector2 quicksandPosition;

        private const float InvincibleMaxTime = 1.3f;
        private const float deadWaitTime = 2f;
        private const float groundHitMinWait = .3f;
        private const float idleLongWaitMax = 10f;

        private AtlasTexture shadow;

        private bool drawWeapon;

        public bool EnableEndingSlowdown;

        private List<Animation2D> playerAnimations;

        private bool drawPlayer = true, lockMovement;

        public bool LockMoveState;

        #region Public Properties
        /// <summary>
        /// True only on the frame dash goes from released to pressed, and never while an item is
        /// being used.
        /// </summary>
        public bool CanDash
        {
            get
            {
                return !LastInput.IsDashing && Input.IsDashing && ActionMachine != ActionState.UsingItem;
            }
        }
        public bool IsInvincible
        {
            get { return invincibleTime > 0f; }
        }
        /// <summary>
        /// False when no world is loaded; otherwise true whenever the world reports any transition
        /// other than None.
        /// </summary>
        public bool IsTransitioning
        {
            get
            {
                return GlobalShare.World != null &&
                       GlobalShare.World.CurrentTransition != Chasm.Gameplay.TransitionAction.None;
            }
        }
        #endregion

        private Item fancyItemReceived;

        private Rectangle ledgeGrabBounds;
        private Gameplay.RaycastResult LedgeGrabPlatform;
        private Point ledgeGrabTilePosition;
        private float ledgeGrabDropTimeout;
        private float ladderLockout;
        private int ladderX;

        public bool CanDoubleJump;
        private bool CanParachute;
        private float fallVelocityModifier;
        private float fallIncrementalChange;
        private float fallJumpTime;
        private const float acceleration = .18f;
        private bool allowFallJump;
        public float JumpDecrementY;
        public float JumpVelocityY;
        private float jumpTime;
        private bool horzJump;
        private bool deathScreenShown;
        private float strokeVelocity;
        private float fallStartY;
        private Rectangle slideHitBox;
        private bool ladderDismount;
        private bool ladderMount;
        private float jumpVelocityX;
        private bool jumpStartedInSludge;
        private bool wallJumpRight;
        private int lastSlideFXpos;
        private bool diveKickStraight;
        public Action ExitStateCallback;
        public bool IgnoreJumpInput;
        private float warpWaitTime;
        private float _hudOpacity;

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, the first test reads: not on ground, or Movement
        /// is none of Standing, Walking or Crouch, or any action is running. For example, walking
        /// on the ground with ActionMachine at None passes it.
        /// </summary>
        public bool CanInteract
        {
            get
            {
                if (!IsOnGround || Movement != MovementState.Standing &&
                                   Movement != MovementState.Walking &&
                                   Movement != MovementState.Crouch ||
                                   ActionMachine != ActionState.None)
                {
                    return false;
                }

                // Current room is dark.
                if (GlobalShare.World.CurrentRoom.Template.IsDarkRoom &&
                    !Stats.HasLantern) // and they don't have lantern.
                {
                    return false;
                }

                // Reaching here means the player is grounded, idle in a plain stance, and either
                // the room is lit or the lantern is owned.
                return true;
            }
        }

        /// <summary>
        /// Rising-edge check like CanDash: jump must be pressed now, not pressed last frame, and no
        /// item may be in use.
        /// </summary>
        public bool CanJump
        {
            get
            {
                return !LastInput.IsJumping && Input.IsJumping && ActionMachine != ActionState.UsingItem;
            }
        }

        /// <summary>
        /// Casts one horizontal ray at the height where the top of a standing body would be, from
        /// the back edge to the front edge, and returns true only when Raycast returns false. For
        /// example, with Position.Y = 100 and HalfHeight = 7, footY is 107 and the ray runs at y =
        /// 107 - 26 = 81.
        /// </summary>
        public bool CanStand
        {
            get
            {
                int footY = (int)Position.Y + HalfHeight;
                var tail = new Point((int)Position.X - HalfWidth, footY - bodySizeStand.Y);
                var front = new Point((int)Position.X + HalfWidth, tail.Y);
                return !GlobalShare.World.Raycast(tail, front);
            }
        }

        /// <summary>
        /// Needs the walljump ability and a Jump entry found by InputBufferContains with the 0.1f
        /// window. As a side effect it sets wallJumpRight to the side facing away from the wall.
        /// Left is tested first, so if both directions are held only the left wall is probed.
        /// </summary>
        public bool CanWallJump
        {
            get
            {
                if (!Stats.HasWalljump)
                {
                    return false;
                }
                if (InputBufferContains(InputAction.Jump, 0.1f))
                {
                    if (Input.IsAttemptingMoveLeft)
                    {
                        // The probe sits 3 pixels past the body's left edge and 5 pixels above
                        // Position.Y, and integer division turns it into tile coordinates. For
                        // example, X = 100 and HalfWidth = 5 give x = 92, which is tile 5 when
                        // TileSize is 16.
                        var test = new Vector2(Position.X - HalfWidth - 3, Position.Y - 5);
                        var v = GlobalShare.World.GetTileShape(new Point((int)(test.X / Globals.TileSize), (int)(test.Y / Globals.TileSize)));
                        TileType theType = GlobalShare.World.GetTileType(new Point((int)(test.X / Globals.TileSize), (int)(test.Y / Globals.TileSize)));
                        // A 45-degree ceiling tile of Normal type counts as a wall even if the
                        // point test misses it.
                        var isWallTile = (v == TileShape.Ceiling45Left || v == TileShape.Ceiling45Right) && theType == TileType.Normal;
                        var collide = GlobalShare.World.PointCheckSimpleResult(test, true, true, false, TileType.Normal);
                        // A solid hit counts unless it belongs to a pushable prop, so the player
                        // cannot wall-jump off a crate it could move.
                        if (isWallTile || (collide.Hit && !(collide.IsProp && collide.Prop is Chasm.Gameplay.Props.PushableProp)))
                        {
                            wallJumpRight = true;
                            return true;
                        }

                    }
                    else if (Input.IsAttemptingMoveRight)
                    {
                        // Mirrors the left-hand probe on the right side; a wall found here sets
                        // wallJumpRight to false, so the jump pushes off to the left.
                        var test = new Vector2(Position.X + HalfWidth + 3, Position.Y - 5);
                        var v = GlobalShare.World.GetTileShape(new Point((int)(test.X / Globals.TileSize), (int)(test.Y / Globals.TileSize)));
                        TileType theType = GlobalShare.World.GetTileType(new Point((int)(test.X / Globals.TileSize), (int)(test.Y / Globals.TileSize)));
                        var isWallTile = (v == TileShape.Ceiling45Left || v == TileShape.Ceiling45Right) && theType == TileType.Normal;
                        var collide = GlobalShare.World.PointCheckSimpleResult(test, true, true, false, TileType.Normal);
                        if (isWallTile || (collide.Hit && !(collide.IsProp && collide.Prop is Chasm.Gameplay.Props.PushableProp)))
                        {
                            wallJumpRight = false;
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Every variant adds one pixel on top of Bounds, shifted by the integer position. Jumping
        /// raises the top 3 more pixels and Falling 1 more, and both end up 2 pixels shorter than
        /// Bounds. With Bounds.Y = -13, Height = 26 and Y = 100: the default box spans 86 to 113,
        /// Jumping spans 83 to 107, and Falling spans 85 to 109.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle HitBox
        {
            get
            {
                // The Crouch box matches the default box; only Bounds itself, set from the crouch
                // size, makes it smaller.
                if (Movement == MovementState.Crouch)
                {
                    return new Microsoft.Xna.Framework.Rectangle((int)Position.X + Bounds.X,
                       (int)Position.Y + Bounds.Y - 1, Bounds.Width, Bounds.Height + 1);
                }
                else if (Movement == MovementState.Sliding)
                {
                    // While sliding the box is shifted 5 pixels against Facing (facing Right
                    // goes left), the way the slide moves, so the hurt area leads the slide.
                    return new Microsoft.Xna.Framework.Rectangle((int)Position.X + Bounds.X + (Facing == Direction.Right ? -5 : 5),
                       (int)Position.Y + Bounds.Y - 1, Bounds.Width, Bounds.Height + 1);
                }
                else if (Movement == MovementState.Jumping)
                {
                    return new Microsoft.Xna.Framework.Rectangle((int)Position.X + Bounds.X,
                       (int)Position.Y + Bounds.Y - 1 - 3, Bounds.Width, Bounds.Height + 1 - 3);
                }
                else if (Movement == MovementState.Falling)
                {
                    return new Microsoft.Xna.Framework.Rectangle((int)Position.X + Bounds.X,
                       (int)Position.Y + Bounds.Y - 1 - 1, Bounds.Width, Bounds.Height + 1 - 3);
                }
                else
                {
                    return new Microsoft.Xna.Framework.Rectangle((int)Position.X + Bounds.X,
                       (int)Position.Y + Bounds.Y - 1, Bounds.Width, Bounds.Height + 1);
                }
            }
        }

        /// <summary>
        /// Fills the corners clockwise from top-left in screen space. Each edge is the vector from
        /// one corner to the next, so the four edges add up to zero. Every caller gets the same
        /// instance, and the next read overwrites it.
        /// </summary>
        public Polygon HitPoly
        {
            get
            {
                var box = HitBox;
                polygon.Points[0] = new Vector2(box.X, box.Y);
                polygon.Points[1] = new Vector2(box.Right, box.Y);
                polygon.Points[2] = new Vector2(box.Right, box.Bottom);
                polygon.Points[3] = new Vector2(box.X, box.Bottom);
                polygon.Edges[0] = new Vector2(box.Width, 0);
                polygon.Edges[1] = new Vector2(0, box.Height);
                polygon.Edges[2] = new Vector2(-box.Width, 0);
                polygon.Edges[3] = new Vector2(0, -box.Height);
                return polygon;
            }
        }
        public bool IsAlive
        {
            get { return HPCurrent > 0; }
        }

        /// <summary>
        /// Poison is checked first, so a player both poisoned and cursed reports Poisoned.
        /// </summary>
        public PlayerStatus Status
        {
            get
            {

                if (StatusEffects.Contains(Gameplay.StatusEffectType.Poison)) return PlayerStatus.Poisoned;
                if (StatusEffects.Contains(Gameplay.StatusEffectType.Cursed)) return PlayerStatus.Cursed;
                return PlayerStatus.Normal;
            }
        }
        #region Initialization
        /// <summary>
        /// Builds the body at stand size, creates stats and input, and starts LastInput equal to
        /// Input. It then gives every slot an empty item, adds starting gear when the save state
        /// asks for it, refills, loads HUD assets and sets the hand key labels.
        /// </summary>
        public Player()
            : base()
        {
            // Set Body size
            InitializeBody(bodySizeStand.X, bodySizeStand.Y);

            Stats = new PlayerStats();
            StatusEffects = new StatusEffectManager();

            Input = new PlayerInput(ref LastInput,
                                    ref GlobalShare.InputState.CurrentGamePadState,
                                    ref GlobalShare.InputState.CurrentKeyboardState);
            LastInput = Input;

            // Start Items
            ItemsWeaponHand = new List<Gameplay.Item>();
            // Each slot list gets Item.Empty at index 0 before any real item is added.
            ItemsWeaponHand.Add(Item.Empty);

            ItemsActiveHand = new List<Gameplay.Item>();
            ItemsActiveHand.Add(Item.Empty);

            ItemsHead = new List<Gameplay.Item>();
            ItemsHead.Add(Item.Empty);

            ItemsBody = new List<Gameplay.Item>();
            ItemsBody.Add(Item.Empty);

            ItemsFeet = new List<Gameplay.Item>();
            ItemsFeet.Add(Item.Empty);

            ItemsAccessories = new List<Gameplay.Item>();
            ItemsAccessories.Add(Item.Empty);

            ItemsInventory = new List<Gameplay.Item>();

            WeaponHand = Item.Empty;
            ItemHand = Item.Empty;

            EQHead = Item.Empty;
            EQBody = Item.Empty;
            EQAcc1 = Item.Empty;
            EQAcc2 = Item.Empty;

            // When the save flag is set, the short sword and the Blades spell are equipped and
            // also added as items; demo mode adds the mine key on top.
            if (GlobalShare.WorldSaveState.GetBoolValue("GiveStartItems"))
            {
                Item item = Gameplay.Database.GetItem("sword_short", true);
                WeaponHand = item;
                AddItem(item);
                Item item2 = Gameplay.Database.GetItem("spell_Blades", true);
                ItemHand = item2;
                AddItem(item2);

                if (GlobalShare.DemoMode)
                {
                    AddItem(Gameplay.Database.GetItem("key_mine", true));
                }
            }
            Refill(true, true);

            // These lookups use the fixed database keys for the HUD backing, health and magic
            // animations, and the drop shadow.
            hudhpmpbacking = Gameplay.Database.TextureAtlas["UI/ui_hud_hpmp"] as AtlasTexture;
            hudHealth = Gameplay.Database.GetAnimation("ui_health", false);
            hudMagic = Gameplay.Database.GetAnimation("ui_magic", false);
            shadow = Gameplay.Database.TextureAtlas["FX/fx_shadow"];

            // Default display
            displayHandTextLeft = ButtonHelper.GetMappedKey(InputAction.LeftHand).Substring(0, 1);
            displayHandTextRight = ButtonHelper.GetMappedKey(InputAction.RightHand).Substring(0, 1);

            // Init string builders
            uiHealthBuilder = new StringBuilder();
            uiManaBuilder = new StringBuilder();
            uiGoldBuilder = new StringBuilder();
        }

        /// <summary>
        /// Callers use this to place the player at a spawn point. It cancels any attack, keeps the
        /// current movement state when locked or mid-transport or mid-warp, records the spawn
        /// point, and clears the interact display, damage flash and velocity.
        /// </summary>
        [ScriptMethod("SetPlayer")]
        public void Initialize(Vector2 position)
        {
            CancelAttack();

            // LockMoveState, CanaryTransport and Warping each keep the current movement state; any
            // other case resets it to Standing.
            if (!LockMoveState && Movement != MovementState.CanaryTransport && Movement != MovementState.Warping)
            {
                ChangeState(MovementState.Standing);
            }

            LastSpawnPosition = position;

            // Cleared right after the check above, so a lock spares only one Initialize call.
            LockMoveState = false;

            // During CanaryTransport the position stays where it is, though LastSpawnPosition
            // above still records the new point.
            if (Movement != MovementState.CanaryTransport)
            {
                PositionF = position;
            }
            InteractDisplayRemaining = 0f;
            showDamageFlash = 0f;
            // Zeroing velocity keeps motion from before the spawn out of the first frame after it.
            Velocity = Vector2.Zero;

            // In case loaded in late.
            for (int i = 0; i < 5; i++)
            {
                // Adds five default pairs (float 0 and the default InputAction) on each call, so
                // buffer reads have entries even when the player is loaded late.
                _inputBuffer.Add(new KeyValuePair<float, InputAction>());
            }
        }
        #endregion
    }
}
