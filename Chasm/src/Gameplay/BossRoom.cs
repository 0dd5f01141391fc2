/*
 * Runs a boss room from its editable settings, which Save and Load serialize in one fixed field
 * order. Intialize uses those settings to add gates, a hidden drop chest and a handler on the
 * pre-boss trigger. The boss starts in one of three ways: at once in Activate, after Update has
 * walked the player to a set spot, or when the hooked trigger is entered; the walk and trigger
 * paths also close the gates. BossKilled starts a short end sequence that Update steps through,
 * revealing the drop chest, an elixir or both. End then records the save flags, reopens the gates
 * and raises OnBossKilled; Deactivate rearms the trigger for the next visit.
 */
using System;
using System.IO;
using Chasm.Graphics;


using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

using Chasm.Scripting;
using Microsoft.Xna.Framework;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;

namespace Chasm.Gameplay
{
    /// <summary>
    /// A script entity whose [AllowEdit] properties are the per-room settings; the binary stream
    /// stores no field names, so any added setting has to be written in Save and read at the same
    /// position in Load.
    /// </summary>
    [ScriptEntity(false)]
    public class BossRoom : ICameraBounds, IRoomBehavior
    {
        /// <summary>
        /// Stages of the post-kill sequence driven by Update: BossDropAppear reveals the drop
        /// chest, ChestAppear drops an elixir, ChestDrop waits for the elixir to leave the pickups,
        /// and None means idle.
        /// </summary>
        private enum EndSequenceStep
        {
            None,
            ChestAppear,
            ChestDrop,
            BossDropAppear
        }

        #region Fields
        /// <summary>
        /// Resolved from DoorType in Intialize with Type.GetType; it stays null when DoorType is
        /// null or names no loadable type, and GetDoorObject then builds the plain gate.
        /// </summary>
        private Type _doorType;
        private RoomInstance _instance;
        /// <summary>
        /// Set by Activate while the player is walked to PlayerMovePosition with user input
        /// ignored; Update clears it once the walk reports arrival.
        /// </summary>
        private bool _movePlayer;
        /// <summary>
        /// Makes the door trigger act only once per visit; Deactivate clears it again.
        /// </summary>
        private bool _triggerActive;
        //boss chest drop
        public TreasureChest BossDropTreasureChest;

        /// <summary>
        /// One crystal effect shared by the chest reveal and the elixir drop; it is loaded only
        /// when BossDropItem or SpawnElixer is set, and stays null otherwise.
        /// </summary>
        private Graphics.Animation2D spawnAnimation;
        private EndSequenceStep step;
        /// <summary>
        /// Boss passed to BossKilled, kept so End can set its Info.SaveKey.
        /// </summary>
        private Boss _boss;
        #endregion;

        #region Properties

        public string Name
        {
            get { return this.Id.ToString(); }
        }

        public int Id { get; set; }

        [AllowEdit]
        public Rectangle RoomBounds { get; set; }


        [AllowEdit]
        public Vector2 CrystalDrop { get; set; }

        [AllowEdit]
        public Vector2 TreasureDrop { get; set; }

        [AllowEdit]
        public bool SpawnElixer { get; set; }

        [AllowEdit]
        public String BossDropItem { get; set; }

        [AllowEdit]
        public String BossDropKey { get; set; }

        [AllowEdit]
        public String BossSaveKey { get; set; }

        [AllowEdit]
        public bool MovePlayer { get; set; }

        [AllowEdit]
        public Vector2 PlayerMovePosition { get; set; }

        [AllowEdit]
        public bool AddDoors { get; set; }

        /// <summary>
        /// Type name handed to Type.GetType; the spike gate is used only when it resolves to
        /// VerticalSpikeDoor.
        /// </summary>
        [AllowEdit(ParameterType.EncryptedXnaType)]
        public string DoorType { get; set; }

        [AllowEdit(ParameterType.Int)]
        public int DoorOffset { get; set; }

        [AllowEdit]
        public bool DoorTrigger { get; set; }

        /// <summary>
        /// Id of the room trigger that Intialize hooks when DoorTrigger is set; every trigger in
        /// the room with this Id gets the handler.
        /// </summary>
        [AllowEdit(ParameterType.TriggerId)]
        public int TriggerId { get; set; }

        [AllowEdit]
        public Rectangle CameraBounds { get; set; }

        [AllowEdit]
        public bool OffsetCamera { get; set; }

        #endregion;

        public BossRoom () {}

        public void PreLoad (RoomInstance instance) {}

        public virtual void Intialize(RoomInstance instance)
        {
            _instance = instance;
            // Resets the end sequence so the room always starts idle.
            step = EndSequenceStep.None;

            if(DoorType != null)
                _doorType = Type.GetType(DoorType);

            //add doors if needed
            if(AddDoors)
                this.PlaceDoors(_instance);

            //create item drop
            if(!String.IsNullOrEmpty(BossDropItem))
            {
                spawnAnimation = Database.GetAnimation("fx_bosscrystal");

                // The chest starts dead and non-savable, 48 pixels left of the floor found below
                // CrystalDrop; it becomes alive only during the drop reveal or through the trigger
                // on a later visit.
                BossDropTreasureChest = new TreasureChest() 
                { 
                    IsSavable = false,
                    ItemDrop = Database.GetItem(BossDropItem), 
                    Id = DungeonGenerator.NextPropId, 
                    Position = CrystalDrop.FindFloor(instance) + new Vector2(-48, 0),
					IsAlive = false
                };
                instance.RandomProps.Add(BossDropTreasureChest);
            }

            //create health potion drop
            if(SpawnElixer)
            {

                // The elixir drop reuses the crystal effect, loading it here only when the boss
                // drop has not already done so.
                if(this.spawnAnimation == null)
                    spawnAnimation = Database.GetAnimation("fx_bosscrystal");
            }

            //trigger before boss
            if(this.DoorTrigger)
            {
                // With no trigger matching TriggerId, this hook adds nothing and the boss can only
                // start through Activate or the player walk.
                foreach(var trigger in instance.Triggers)
                {
                    if(trigger.Id == this.TriggerId)
                        trigger.OnEnter += this.TriggerOnOnEnter;
                }
            }


        }

        /// <summary>
        /// Fields are written in the order Load reads them; BossSaveKey and DoorType are written as
        /// the text "null" when they are null.
        /// </summary>
        public virtual void Save(BinaryWriter writer)
        {
            //set prefrences
            writer.Write(Id);
            writer.Write(RoomBounds);

            writer.Write(CrystalDrop);
                       

            writer.Write(TreasureDrop);
            writer.Write(this.BossSaveKey ?? "null");
            writer.Write(MovePlayer);
            writer.Write(this.PlayerMovePosition);

            writer.Write(AddDoors);
            writer.Write(DoorType ?? "null");
            writer.Write(DoorOffset);

            writer.Write(DoorTrigger);
            writer.Write(TriggerId);
            writer.Write(CameraBounds);
            writer.Write(OffsetCamera);

            writer.Write(SpawnElixer);
            // The two drop strings go through NullCheck; Load treats a read value of "null" as
            // unset.
            writer.Write(BossDropItem.NullCheck());
            writer.Write(BossDropKey.NullCheck());
        }

        /// <summary>
        /// Reads in exactly Save's order; a single mismatch would shift every later read.
        /// </summary>
        public virtual void Load(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            RoomBounds = reader.ReadRectangle();


            CrystalDrop = reader.ReadVector2();
            

            TreasureDrop = reader.ReadVector2();
            this.BossSaveKey = reader.ReadString();
            if(BossSaveKey == "null") BossSaveKey = null;
            MovePlayer = reader.ReadBoolean();
            PlayerMovePosition = reader.ReadVector2();

            AddDoors = reader.ReadBoolean();
            string doorType = reader.ReadString();
            // DoorType is assigned only when the text is not "null", so reading the sentinel
            // leaves the current value in place.
            if(doorType != "null") DoorType = doorType;
            DoorOffset = reader.ReadInt32();

            this.DoorTrigger = reader.ReadBoolean();
            TriggerId = reader.ReadInt32();

            CameraBounds = reader.ReadRectangle();
            OffsetCamera = reader.ReadBoolean();

            this.SpawnElixer = reader.ReadBoolean();
            string drop = reader.ReadString();
            if(drop != "null") this.BossDropItem = drop;
            string dropKey = reader.ReadString();
            if(dropKey != "null") this.BossDropKey = dropKey;
        }

        /// <summary>
        /// With a BossSaveKey that the world save has not yet set, the music fades and, if
        /// MovePlayer is set, Update walks the player in. With a key that is already set, nothing
        /// boss-related happens here. With no BossSaveKey, the boss starts at once.
        /// </summary>
        public virtual void Activate()
        {
            if (!string.IsNullOrEmpty(this.BossSaveKey))
            {
                if (!GlobalShare.WorldSaveState.GetBoolValue(this.BossSaveKey))
                {
                    GlobalShare.MusicPlayer.FadeOut(1.0f);
                    //ignore input
                    if (this.MovePlayer)
                    {
                        _movePlayer = true;
                        GlobalShare.LocalPlayer.IgnoreUserInput(true);
                    }

                }

            }
            else
                GlobalShare.World.ActivateBoss();

            // The gates open on every entry whatever the boss state; they close only when the walk
            // or the trigger starts the boss.
            GlobalShare.World.CurrentRoom.OpenVerticalDoors(true);

            // In the Gardens area, the background layer named "Temple Light" is shown only while
            // the key_shadowgem flag is unset.
            if (_instance.Area == "Gardens")
            {
                for (int i = 0; i < _instance.TileLayersBackground.Count; i++)
                {
                    var layer = _instance.TileLayersBackground[i] as TileLayer;
                    if (layer != null && layer.Name == "Temple Light")
                        layer.IsVisible = !GlobalShare.WorldSaveState.GetBoolValue("key_shadowgem");
                }
            }
        }

        /// <summary>
        /// Clears the camera offset and rearms the door trigger for the next visit.
        /// </summary>
        public void Deactivate()
        {
            GlobalShare.World.CameraOffset = Vector2.Zero;
            _triggerActive = false;
        }

        public virtual void Update(float elapsed)
        {
            // MoveToPosition is polled each update; once it reports arrival, the gates close, the
            // boss starts and user input is handed back.
            if(_movePlayer && GlobalShare.LocalPlayer.MoveToPosition(PlayerMovePosition))
            {
                _movePlayer = false;
                GlobalShare.World.CurrentRoom.CloseVeticalDoors();
                GlobalShare.World.ActivateBoss();
                GlobalShare.LocalPlayer.IgnoreUserInput(false);
            }

            // End-sequence state machine; each stage waits on the crystal animation or on the
            // elixir pickup before moving on.
            switch (this.step)
            {
                case EndSequenceStep.BossDropAppear:
                    // Also checking IsNewFrame makes the reveal run once, even if the animation
                    // sits on frame 27 across several updates.
                    if (this.spawnAnimation.CurrentFrame == 27 && this.spawnAnimation.IsNewFrame)
                    {
                        this.BossDropTreasureChest.IsAlive = true;
                    }
                    if (this.spawnAnimation.IsFinished)
                    {                        
                        // With an elixir to spawn, the same animation is replayed, giving
                        // BossDropAppear, then ChestAppear, then ChestDrop, then End; otherwise
                        // the sequence ends here.
                        if (this.SpawnElixer)
                        {
                            this.spawnAnimation.Play();
                            this.step = EndSequenceStep.ChestAppear;
                        }
                        else
                        {
                            this.step = EndSequenceStep.None;
                            this.End();
                        }
                    }
                    break;
                case EndSequenceStep.ChestDrop:
                        // Waits until the world's pickups no longer contain elixir_life before
                        // ending.
                        if (!GlobalShare.World.Pickups.ContainsPickup("elixir_life"))
                        {
                            step = EndSequenceStep.None;
                            this.End();
                        }
                    break;
                case EndSequenceStep.ChestAppear:
                    if (this.spawnAnimation.CurrentFrame == 27 && this.spawnAnimation.IsNewFrame)
                    {
                        // Drops the elixir at CrystalDrop with zero velocity; ChestDrop then waits
                        // for it to leave the pickups.
                        GlobalShare.World.Pickups.Drop(Database.GetItem("elixir_life"), this.CrystalDrop, Vector2.Zero);
                    }
                    if (this.spawnAnimation.IsFinished)
                    {
                        step = EndSequenceStep.ChestDrop;
                    }
                    break;
            }

            // The animation advances after the switch, so the checks above see the frame state
            // from the previous update.
            if (spawnAnimation != null && spawnAnimation.IsPlaying)
            {
                spawnAnimation.Update(elapsed);
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (spawnAnimation != null && spawnAnimation.IsPlaying)
            {
                // During the boss drop reveal the effect is drawn at the chest, 48 pixels left of
                // the floor below CrystalDrop; for the elixir it is drawn at CrystalDrop itself.
                var position = this.CrystalDrop;
                if (this.step == EndSequenceStep.BossDropAppear)
                    position = this.BossDropTreasureChest.Position;
                spawnAnimation.Draw(spriteBatch, position);
            }
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {
        }

        public void DrawUI(SpriteBatch spriteBatch)
        {
        }

        #region ILevelScript
        /// <summary>
        /// Always true, so enemies spawn in this room.
        /// </summary>
        public bool SpawnEnemies { get { return true; } }
        #endregion

        #region Methods
        
        /// <summary>
        /// Builds one open, collidable gate at a door position. A spike gate gets a 16 by 112 box
        /// starting 16 in and is placed 16 left and 160 up; otherwise the gate is a 16 by 64 box
        /// placed 112 up. Both start open, so CloseVeticalDoors can lower them later.
        /// </summary>
        private VerticalDoor GetDoorObject(Vector2 position)
        {
            VerticalDoor door;
            if (_doorType == typeof(VerticalSpikeDoor))
            {
                door = new VerticalSpikeDoor();
                door.CollisionBox = new Rectangle(16, 0, 16, 112);
                door.AtlasKey = "Prop/prop_spike_gate";
                door.Position = position - new Vector2(16, 160);
            }
            else
            {
                door = new VerticalDoor();
                door.CollisionBox = new Rectangle(0, 0, 16, 64);
                door.AtlasKey = "Prop/prop_gate";
                door.Position = position - new Vector2(0, 112);
            }
            door.IsCollidable = true;
            door.IsOpen = true;
            door.DistanceY = -48;
            door.Duration = 1.0f;
            door.SoundOpen = SoundNames.GATE_UP;
            door.SoundClose = SoundNames.GATE_DOWN;
            door.IsAlive = true;
            return door;
        }

        /// <summary>
        /// Walks each row index of the template and adds a gate for every left and right door found
        /// at that index; each gate goes into both Collidables and RandomProps.
        /// </summary>
        private void PlaceDoors(RoomInstance instance)
        {            
            for(int i = 0;i < instance.Template.Height;i++)
            {
                if (instance.LeftDoors.ContainsKey(i))
                {
                    var leftDoor = GetDoorObject(DungeonGenerator.GetDoorPosition(instance, Side.Left, i, DoorOffset));

                    instance.Collidables.Add(leftDoor);
                    instance.RandomProps.Add(leftDoor);
                }
                if (instance.RightDoors.ContainsKey(i))
                {
    	            var rightDoor = GetDoorObject(DungeonGenerator.GetDoorPosition(instance, Side.Right, i, DoorOffset));

                    instance.Collidables.Add(rightDoor);
                    instance.RandomProps.Add(rightDoor);
                }
            }
        }

        /// <summary>
        /// Acts once per visit. If BossSaveKey is already set, the boss is not restarted and the
        /// drop chest is revealed only when its BossDropKey flag is set; otherwise the gates close
        /// and the boss starts.
        /// </summary>
        private void TriggerOnOnEnter()
        {
            if(_triggerActive) return;
            _triggerActive = true;

            if (!string.IsNullOrEmpty(this.BossSaveKey) && GlobalShare.WorldSaveState.GetBoolValue(this.BossSaveKey))
            {
                if(this.BossDropTreasureChest != null && GlobalShare.WorldSaveState.GetBoolVarible(this.BossDropKey))
                    this.BossDropTreasureChest.IsAlive = true;
                    
            }
            else
            {
                GlobalShare.World.CurrentRoom.CloseVeticalDoors();
                GlobalShare.World.ActivateBoss();
            }
        }

        /// <summary>
        /// The drop path needs a BossDropItem and no damage taken during the fight, meaning
        /// DamageTaken still equals PlayerStartingDamage (120 and 120 gives the drop, 135 against
        /// 120 does not). Failing that, an elixir room plays the elixir reveal, and any other room
        /// ends at once.
        /// </summary>
        public virtual void BossKilled(Boss enemy)
        {
            this._boss = enemy;

            // If there is an item drop on boss death, and the player dident take any damage in this battle
            if (enemy.PlayerStartingDamage == GlobalShare.LocalPlayer.Stats.DamageTaken && !string.IsNullOrEmpty(this.BossDropItem))
            {
                // The drop flag is set in the world state, so a revisit brings the chest back, and
                // on the user info before the achievement check, so the boss just beaten counts
                // toward it.
                GlobalShare.WorldSaveState.SetVarible(this.BossDropKey, true);
                GlobalShare.UserInfo.SetStat(this.BossDropKey, true);
                //Achievement testing
                if (GlobalShare.UserInfo.GetBoolVarible("wendigo_drop") && 
                    GlobalShare.UserInfo.GetBoolVarible("catakiller_drop") &&
                    GlobalShare.UserInfo.GetBoolVarible("golem_drop") &&
                    GlobalShare.UserInfo.GetBoolVarible("trell_drop") &&
                    GlobalShare.UserInfo.GetBoolVarible("shaman_drop"))
                {
                    // Registered once all five boss drop stats are set in the user info.
                    GlobalShare.UserInfo.RegisterAchievement("ACH_100_BOSSDROP");
                }

                // play glowing crystal animation
                this.spawnAnimation.Play();
                // set step to boss drop step to wait untill animation completes
                this.step = EndSequenceStep.BossDropAppear;

            }
            // if no drop spawn elixer and end.
            else if(SpawnElixer)
            {
                // start glowing animation
                this.spawnAnimation.Play();
                // set step to spawn elixer step, wait animation complete
                this.step = EndSequenceStep.ChestAppear;
            }
            else
            {
                this.End();
            }
        }

        /// <summary>
        /// Marks the boss and this room as beaten, reopens the gates, raises OnBossKilled and stops
        /// the music in demo mode; with BossSaveKey now set, a later Activate or trigger entry will
        /// not restart the boss.
        /// </summary>
        private void End()
        {
            if(this._boss != null && !string.IsNullOrEmpty(this._boss.Info.SaveKey))
                GlobalShare.WorldSaveState.SetVarible(this._boss.Info.SaveKey, true);

            if(!string.IsNullOrEmpty(BossSaveKey)) GlobalShare.WorldSaveState.SetVarible(BossSaveKey, true);
            GlobalShare.World.CurrentRoom.OpenVerticalDoors(false);
            if (this.OnBossKilled != null)
                this.OnBossKilled();

            if(GlobalShare.DemoMode) 
                GlobalShare.MusicPlayer.Stop();
        }

        /// <summary>
        /// Raised from End when the end sequence finishes, not at the moment of the kill.
        /// </summary>
        [ScriptTrigger("Boss Killed")]
        public event Action OnBossKilled;
        #endregion;
    }
}
