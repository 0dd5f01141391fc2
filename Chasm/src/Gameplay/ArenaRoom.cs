/*
 * Runs a wave-based arena. World save flags choose which match to play, and each match is a list
 * of enemy waves fought in order. Clearing the last wave records the win, puts out the torches and
 * raises a reward chest; opening the chest opens the doors. Activate calls SetupMatch, which
 * leaves the room Waiting until StartMatch switches it to Fighting. Update then advances
 * _currentPhase, plays the spawn effect, spawns the wave on frame 30 and waits until every tracked
 * enemy is dead. Match 4 begins instead with the manager NPC, whose Special1 event spawns the
 * monster directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [ScriptEntity(false)]
    public class ArenaRoom : IRoomBehavior, IBinarySaveLoad, ICameraBounds, IScriptable
    {
        #region Fields

        /// <summary>
        /// Update does nothing in Waiting, FinalMatchIntro or Finished. Fighting runs the waves,
        /// and SpawnReward plays the chest effect until it finishes and then moves to Finished.
        /// </summary>
        private enum ArenaState
        {
            Waiting,
            Fighting,
            SpawnReward,
            Finished,
            FinalMatchIntro,
        }

        private ArenaState state;
        /// <summary>
        /// Ranges from 1 to 4 and is set by SetupMatch from the highest arena_match flag already
        /// earned; 4 is the final match.
        /// </summary>
        private int matchNumber = 0;
        /// <summary>
        /// Index into _spawnList of the wave being fought. SetupMatch sets it to -1, so the first
        /// advance in Fighting lands on wave 0.
        /// </summary>
        private int _currentPhase = 0;
        /// <summary>
        /// Holds "arena_match" plus matchNumber. It is written true when the last wave is cleared
        /// and read back by IsMatchWon.
        /// </summary>
        private string matchSaveKey;
        public TreasureChest Chest;
        private Animation2D spawnAnimation;
        private Animation2D spawnAnimationAir;
        private Animation2D chestSpawnAnimation;
        /// <summary>
        /// The chest's spot; the chest-spawn effect is drawn 8 pixels above it.
        /// </summary>
        private readonly Microsoft.Xna.Framework.Vector2 ChestPosition = new Microsoft.Xna.Framework.Vector2(462, 174);
        /// <summary>
        /// One inner list per wave, and every EnemyInfo in an inner list spawns together.
        /// SetupMatch rebuilds it on each Activate.
        /// </summary>
        private List<List<EnemyInfo>> _spawnList;
        /// <summary>
        /// Every enemy spawned since the last Deactivate. A wave counts as cleared only when none
        /// of them is alive, so dead enemies from earlier waves can stay in the list.
        /// </summary>
        private List<Enemy> _activeEnemies;
        /// <summary>
        /// Hidden until match 4; its Special1 event calls ManagerTransform.
        /// </summary>
        private NPC arenaManager; 

        #endregion

        #region Properties, Indexers

        [AllowEdit]
        public Rectangle CameraBounds { get; set; }

        [AllowEdit]
        public bool OffsetCamera { get; set; }

        public string Name { get { return this.Id.ToString(); } }

        public int Id { get; set; }

        /// <summary>
        /// Depends on SetupMatch having set matchSaveKey for the current match.
        /// </summary>
        [welsalor.common.JsonIgnore]
        public bool IsMatchWon { get { return GlobalShare.WorldSaveState.GetBoolValue(matchSaveKey); } }

        #endregion
        
        #region IBinarySaveLoad Members
        
        /// <summary>
        /// Writes Id, the camera bounds and the offset flag, and Load must read them back in the
        /// same order and types. Match progress is not in this stream; it lives in the world save
        /// state.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(this.Id);
            writer.Write(this.CameraBounds);
            writer.Write(this.OffsetCamera);
        }
        
        public void Load(System.IO.BinaryReader reader)
        {
            this.Id = reader.ReadInt32();
            this.CameraBounds = reader.ReadRectangle();
            this.OffsetCamera = reader.ReadBoolean();
        }
        
        #endregion

        #region IRoomBehavior Members

        public void PreLoad(RoomInstance instance)
        {
        }

        /// <summary>
        /// Builds the manager NPC and the reward chest once per room instance. The chest starts
        /// hidden and not savable, takes a fresh prop id from DungeonGenerator and is added to the
        /// room's random props. Its OnOpen event opens the doors.
        /// </summary>
        public void Intialize(RoomInstance instance)
        {
            arenaManager = new NPC();
            arenaManager.Position = new Vector2(456, 176);
            arenaManager.NPCId = "ArenaMgr";
            arenaManager.DialogueKeyOverride = "ArenaMgr-Fight";
            arenaManager.IsAlive = false;
            arenaManager.OnSpecial1 += this.ManagerTransform;
            arenaManager.Initialize();

            _spawnList = new List<List<EnemyInfo>>();
            _activeEnemies = new List<Enemy>();
            this.Chest = new TreasureChest();
            this.Chest.IsSavable = false;
            this.Chest.Id = DungeonGenerator.NextPropId;
            this.Chest.Position = ChestPosition;
            this.Chest.IsAlive = false;
            this.Chest.OnOpen += chest_OnOpen;
            instance.RandomProps.Add(this.Chest);
        }

        [ScriptMethod]
        public void ManagerActivate()
        {
            this.arenaManager.Activate();
        }

        /// <summary>
        /// Handles the manager's Special1 event in the final match. It hides the manager, spawns
        /// wave 0 at once without the spawn effect, and makes the monster call StartMatch when its
        /// transformation ends. The cast relies on _activeEnemies being empty before this Spawn and
        /// on wave 0 being match 4's single ArenaMonster.
        /// </summary>
        private void ManagerTransform()
        {
            //AT THIS POINT the arena has been activated, buy player cannot move
            arenaManager.IsAlive = false;
            // The phase is 0 here, not -1, so the first Fighting update sees a living enemy and
            // does not advance. When the monster dies the phase becomes 1, which equals the
            // one-wave list's count and ends the match.
            _currentPhase = 0;
            this.Spawn();

            ArenaMonster monster = (ArenaMonster)_activeEnemies[0];
            monster.FinishedTransformation = this.StartMatch;
        }

        /// <summary>
        /// Resets the chest to hidden and closed with its animation restarted. It then picks the
        /// match and fills _spawnList and the chest's reward item for it.
        /// </summary>
        private void SetupMatch()
        {
            // -1 so the first advance in Fighting selects wave 0.
            _currentPhase = -1;
            state = ArenaState.Waiting;
            this.Chest.IsAlive = false;
            this.Chest.State = TreasureChest.ChestState.Closed;
            this.Chest.InitializeAnimation(this.Chest.AnimationKey,true);
            matchNumber = 1;

            // Flags are tested from highest to lowest, so the first one set wins. For example,
            // with arena_match1 and arena_match2 set, match 3 is chosen; with none set, match 1
            // stays.
            if (GlobalShare.WorldSaveState.GetBoolVarible("arena_match3"))
                matchNumber = 4;
            else if (GlobalShare.WorldSaveState.GetBoolVarible("arena_match2"))
                matchNumber = 3;
            else if (GlobalShare.WorldSaveState.GetBoolVarible("arena_match1"))
                matchNumber = 2;

            //All matches won
            if (matchNumber == 4)
            {
                // For the final match the manager appears, and the room waits in FinalMatchIntro
                // rather than Waiting.
                arenaManager.IsAlive = true;
                state = ArenaState.FinalMatchIntro;
            }
            
            // For example, match 2 gives "arena_match2". Winning sets that flag, which makes the
            // next SetupMatch pick match 3.
            matchSaveKey = "arena_match" + matchNumber;

            // Cleared first because SetupMatch runs on every Activate and would otherwise append a
            // second copy of the waves.
            _spawnList.Clear();
            switch (matchNumber)
            {
                // Match 1 has five waves at scale 1.25; the third wave is two imps spawned
                // together.
                case 1:
                    this.Chest.ItemDrop = Database.GetItem("head_gladiator", true);
                    EnemyInfo gelatin = new EnemyInfo()
                    {
                        EnemyType = typeof(GelatinousCube),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling = 1.25f
                    };
                    _spawnList.Add(new List<EnemyInfo> { gelatin });

                    EnemyInfo undeadSword = new EnemyInfo()
                    {
                        EnemyType = typeof(UndeadSwordsman),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling =1.25f
                    };
                    _spawnList.Add(new List<EnemyInfo> { undeadSword }); 

                    EnemyInfo imp1 = new EnemyInfo()
                    {
                        EnemyType = typeof(Imp),
                        SpawnPosition = new Vector2(435, 150),
                        Scaling = 1.25f
                    };

                    EnemyInfo imp2 = new EnemyInfo()
                    {
                        EnemyType = typeof(Imp),
                        SpawnPosition = new Vector2(475, 150),
                        Scaling = 1.25f
                    };
                    _spawnList.Add(new List<EnemyInfo> { imp1, imp2 }); 

                    EnemyInfo undeadArcher = new EnemyInfo()
                    {
                        EnemyType = typeof(UndeadArcher),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling = 1.25f
                    };
                    _spawnList.Add(new List<EnemyInfo> { undeadArcher });

                    EnemyInfo exe = new EnemyInfo()
                    {
                        EnemyType = typeof(Executioner),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling = 1.25f
                    };
                    _spawnList.Add(new List<EnemyInfo> { exe });
                    break;
                // Match 2 has five waves at scale 1.75, except the imp at 1.4; the second wave
                // pairs a swordsman with that imp.
                case 2:
                    this.Chest.ItemDrop = Database.GetItem("armor_gladiator", true);

                    EnemyInfo lancer = new EnemyInfo()
                    {
                        EnemyType = typeof(UndeadLancer),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling =1.75f
                    };
                    _spawnList.Add(new List<EnemyInfo> { lancer }); 
                    
                    EnemyInfo undeadSword2 = new EnemyInfo()
                    {
                        EnemyType = typeof(UndeadSwordsman),
                        SpawnPosition = new Vector2(451, 176),
                        Scaling =1.75f
                    };

                    EnemyInfo imp3 = new EnemyInfo()
                    {
                        EnemyType = typeof(Imp),
                        SpawnPosition = new Vector2(476, 156),
                        Scaling=1.4f
                    };
                    _spawnList.Add(new List<EnemyInfo> { undeadSword2, imp3 });

                    EnemyInfo gargoyle = new EnemyInfo()
                    {
                        EnemyType = typeof(Gargoyle),
                        SpawnPosition = new Vector2(456, 135),
                        Scaling=1.75f
                    };
                    _spawnList.Add(new List<EnemyInfo> { gargoyle });
       
                    EnemyInfo gelatin2 = new EnemyInfo()
                    {
                        EnemyType = typeof(GelatinousCube),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling=1.75f
                    };
                    _spawnList.Add(new List<EnemyInfo> { gelatin2 });
     
                    EnemyInfo witch= new EnemyInfo()
                    {
                        EnemyType = typeof(Witch),
                        SpawnPosition = new Vector2(456, 176),
                        Scaling=1.75f
                    };
                    _spawnList.Add(new List<EnemyInfo> { witch });
        
                    break;
                // Match 3 has four waves at scale 2, except the closing wraith at 1. Waves one and
                // three each hold two enemies placed either side of x 456.
                case 3:
                     this.Chest.ItemDrop = Database.GetItem("sword_gladius", true);
                     EnemyInfo undeadArcher2 = new EnemyInfo()
                     {
                         EnemyType = typeof(UndeadArcher),
                         SpawnPosition = new Vector2(440, 173),
                         Scaling=2
                     };

                     EnemyInfo undeadSword4 = new EnemyInfo()
                     {
                         EnemyType = typeof(UndeadSwordsman),
                         SpawnPosition = new Vector2(470, 173),
                         Scaling=2
                     };
                     _spawnList.Add(new List<EnemyInfo> { undeadArcher2, undeadSword4 });

                     EnemyInfo knight = new EnemyInfo()
                     {
                         EnemyType = typeof(KnightArmor),
                         SpawnPosition = new Vector2(456, 176),
                         Scaling=2
                     };
                     _spawnList.Add(new List<EnemyInfo> { knight });

                     EnemyInfo undeadArcher3 = new EnemyInfo()
                     {
                         EnemyType = typeof(UndeadArcher),
                         SpawnPosition = new Vector2(435, 173),
                         Scaling=2
                     };

                     EnemyInfo exe2 = new EnemyInfo()
                     {
                         EnemyType = typeof(Executioner),
                         SpawnPosition = new Vector2(475, 173),
                         Scaling=2
                     };
                     _spawnList.Add(new List<EnemyInfo> { undeadArcher3, exe2 });

                     EnemyInfo wraith = new EnemyInfo()
                     {
                         EnemyType = typeof(Wraith),
                         SpawnPosition = new Vector2(456, 85),
                         Scaling=1
                     };
                     _spawnList.Add(new List<EnemyInfo> { wraith });
                    break;
                // Match 4 has a single wave, the ArenaMonster, with Scaling left unset.
                // ManagerTransform spawns it without the spawn effect.
                case 4:
                    //The gladiator arena!
                    this.Chest.ItemDrop = Database.GetItem("pu_snorkel", true);

                    EnemyInfo gmonster = new EnemyInfo()
                    {
                        EnemyType = typeof(ArenaMonster),
                        SpawnPosition = new Vector2(456, 151),
                    };
                    _spawnList.Add(new List<EnemyInfo> { gmonster });
                    break;
            }
        }

        /// <summary>
        /// Opening the reward chest plays the doors' opening animation.
        /// </summary>
        private void chest_OnOpen()
        {
            this.OpenDoor();
        }

        /// <summary>
        /// Acts on every VerticalDoor among the generic props of whichever room is current. With
        /// noanimation true it snaps them open with SetOpen; otherwise it plays Open.
        /// </summary>
        private void OpenDoor(bool noanimation = false)
        {
            for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
            {
                if (GlobalShare.World.CurrentRoom.GenericProps[i] is VerticalDoor)
                {
                    if(noanimation)
                        ((VerticalDoor)GlobalShare.World.CurrentRoom.GenericProps[i]).SetOpen();
                    else
                        ((VerticalDoor)GlobalShare.World.CurrentRoom.GenericProps[i]).Open();
                }
            }
        }

        /// <summary>
        /// Torches are found by their "fx_torchfire" animation key and stay lit only while the
        /// current match is unwon. This must run after matchSaveKey is set, and again after the win
        /// is saved.
        /// </summary>
        private void UpdateTorches()
        {
            for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
            {
                if (GlobalShare.World.CurrentRoom.GenericProps[i] is AnimatedProp)
                {
                    AnimatedProp prop = (AnimatedProp)GlobalShare.World.CurrentRoom.GenericProps[i];
                    if (prop.AnimationKey == "fx_torchfire")
                        prop.IsAlive = !this.IsMatchWon;
                }
            }
        }

        /// <summary>
        /// SetupMatch must run before UpdateTorches, because IsMatchWon reads the key it sets.
        /// Doors snap open without animation on entry, and the music fades out until StartMatch
        /// plays the arena song.
        /// </summary>
        public void Activate()
        {
            // Taken from a pool on each Activate. Update and Draw use these without null checks,
            // so Activate has to come first.
            this.spawnAnimation = Database.GetAnimationPooled("fx_enemyspawn_ground", false);
            this.spawnAnimationAir = Database.GetAnimationPooled("fx_enemyspawn_air", false);
            this.chestSpawnAnimation = Database.GetAnimationPooled("fx_bosscrystal", false);

            this.arenaManager.Loaded();

            this.SetupMatch();
            this.UpdateTorches();
            this.OpenDoor(true);
            GlobalShare.MusicPlayer.FadeOut(1f);
        }

        /// <summary>
        /// Spawns each EnemyInfo of the current wave, skipping any whose SaveKey is set and already
        /// holds 1 in the world save. Whatever SpawnManager returns goes into _activeEnemies, and
        /// Update skips nulls when checking what is alive.
        /// </summary>
        private void Spawn()
        {
            for (int i = 0; i < _spawnList[_currentPhase].Count; i++)
            {
                EnemyInfo info = _spawnList[_currentPhase][i];

                if (string.IsNullOrEmpty(info.SaveKey) || GlobalShare.WorldSaveState.GetValue(info.SaveKey) != 1)
                {
                    info.SaveDeath = false;
                    Enemy e = GlobalShare.World.SpawnManager.Spawn(info);

                    if (e is Bat)
                    {
                        ((Bat)e).ChangeState(EnemyState.Seek);
                    }

                    _activeEnemies.Add(e);
                }
            }
        }

        /// <summary>
        /// Only the enemy list is cleared. Match progress lives in the world save, so the next
        /// Activate rebuilds the match from those flags.
        /// </summary>
        public void Deactivate()
        {
            _activeEnemies.Clear();
        }

        /// <summary>
        /// Called from scripts and as the ArenaMonster's callback. It returns control to the
        /// player, enters Fighting, clears arena_matchready and starts the arena song. For matches
        /// 1 to 3 the phase is still -1, so the next Update starts wave 0.
        /// </summary>
        [ScriptMethod]
        public void StartMatch()
        {
            GlobalShare.LocalPlayer.IgnoreUserInput(false);
            state = ArenaState.Fighting;
            GlobalShare.WorldSaveState.SetBoolean("arena_matchready", false);
            GlobalShare.MusicPlayer.PlaySong("arena");
        }

        /// <summary>
        /// The manager is updated only while it is visible. In Fighting, the wave advances only
        /// when the spawn effect has stopped, no tracked enemy is alive and the player lives.
        /// </summary>
        public void Update(float elapsed)
        {
            if (arenaManager.IsAlive)
                this.arenaManager.Update(elapsed);

            switch (state)
            {
                case ArenaState.Waiting:
                    break;
                case ArenaState.FinalMatchIntro:
                    break;
                case ArenaState.Fighting:
                    // Both effects advance together. Enemies spawn only on the update that enters
                    // frame 30 of the ground effect, and IsNewFrame prevents a second spawn while
                    // that frame stays up.
                    this.spawnAnimation.Update(elapsed);
                    this.spawnAnimationAir.Update(elapsed);

                    //Spawn Phase animations
                    if ((this.spawnAnimation.CurrentFrame == 30) && this.spawnAnimation.IsNewFrame)
                        this.Spawn();

                    //check whats left to kill
                    bool isDone = this.spawnAnimation.IsPlaying;
                    // isDone starts as IsPlaying and turns true if any enemy lives, so it is true
                    // while the wave is still in progress. Example for match 1: at -1 with no
                    // enemies, the first update advances to 0 and plays the effect. On frame 30
                    // the cube spawns, and once it is dead and the effect has stopped, the phase
                    // becomes 1.
                    foreach (Enemy e in _activeEnemies)
                    {
                        if (e != null && e.IsAlive)
                        {
                            isDone = true;
                            break;
                        }
                    }

                    //if dead and player is still alive
                    if (!isDone && GlobalShare.LocalPlayer.IsAlive)
                    {
                        _currentPhase++;
                        // With match 1's five waves, the step from 4 to 5 lands here: the win is
                        // saved, the torches go out and the chest effect starts.
                        if (_currentPhase >= _spawnList.Count)
                        {
                            GlobalShare.MusicPlayer.FadeOut(2f);
                            GlobalShare.WorldSaveState.SetBoolean(this.matchSaveKey, true);
                            this.UpdateTorches();
                            state = ArenaState.SpawnReward;
                            this.chestSpawnAnimation.Play();
                        }
                        else
                        {
                            // Starts the next wave's effect. The wave itself spawns later, on
                            // frame 30, and the playing effect keeps isDone true until then.
                            spawnAnimation.Play();
                            spawnAnimationAir.Play();
                            SoundHelper.Play(SoundNames.SPAWN, 0.8f, 0.0f);   
                        }
                    }
                    break;
                // The chest becomes visible on the update that enters frame 27 of its effect; when
                // the effect finishes, the room settles in Finished.
                case ArenaState.SpawnReward:
                    this.chestSpawnAnimation.Update(elapsed);
                    if ((this.chestSpawnAnimation.CurrentFrame == 27) && this.chestSpawnAnimation.IsNewFrame)
                        this.Chest.IsAlive = true;

                    if (this.chestSpawnAnimation.IsFinished)
                        state = ArenaState.Finished;

                    break;
            }
        }

        /// <summary>
        /// Draws a spawn effect at the SpawnPosition of each EnemyInfo in the current wave. Imp,
        /// Gargoyle, Witch and Wraith get the air effect and all others the ground effect, so one
        /// animation instance can be drawn at several positions.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            arenaManager.Draw(spriteBatch);

            if (this.spawnAnimation.IsPlaying)
            {
                for (int i = 0; i < _spawnList[_currentPhase].Count; i++)
                {
                    //Spawn Phase animations
                    if (_spawnList[_currentPhase][i].EnemyType == typeof(Imp) ||
                        _spawnList[_currentPhase][i].EnemyType == typeof(Gargoyle) ||
                        _spawnList[_currentPhase][i].EnemyType == typeof(Witch) ||
                        _spawnList[_currentPhase][i].EnemyType == typeof(Wraith))
                    {
                        this.spawnAnimationAir.Draw(spriteBatch, _spawnList[_currentPhase][i].SpawnPosition);
                    }
                    else
                    {
                        this.spawnAnimation.Draw(spriteBatch, _spawnList[_currentPhase][i].SpawnPosition);
                    }
                }

            }
            if (this.chestSpawnAnimation.IsPlaying)
                this.chestSpawnAnimation.Draw(spriteBatch, ChestPosition.Add(0, -8));
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        { }

        public void DrawUI(SpriteBatch spriteBatch)
        {  
        }

        public bool SpawnEnemies { get { return false; } }

        #endregion

    }
}
