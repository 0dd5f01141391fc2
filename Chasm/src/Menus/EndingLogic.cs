/*
 * Runs the scripted ending cutscene across two rooms, a surface room and an outpost courtyard
 * room, both built and initialized in the constructor. Update drives a timed phase machine keyed
 * by CurrentState, with _elapsedPhaseTime counting seconds since the last phase change. Which
 * branch runs depends on whether current is the surface or the outpost room. DrawUI reads the same
 * phase and the alpha value that Update ramps, and draws full-screen fades, intro captions and the
 * medal overlay. On the surface, progress past Phase7 waits for NPC event callbacks wired in the
 * constructor; Phase10 then calls ChangeToOutpost, which restarts the machine at Phase1 for an
 * outpost sequence that ends by showing the credits and calling StopEnding.
 */
namespace Chasm.Menus
{
    using Chasm.Gameplay;
    using Chasm.Graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    
    public class EndingLogic
    {
        /// <summary>
        /// SoundProp fetched from the surface room by id; it is started when surface Phase2 ends
        /// and stopped when Phase8 ends.
        /// </summary>
        private SoundProp wind;
        /// <summary>
        /// The same PatternPhase values mean different steps on the surface and at the outpost, and
        /// ChangeToOutpost sets this back to Phase1.
        /// </summary>
        private PatternPhase CurrentState = PatternPhase.Phase1;
        /// <summary>
        /// Overlay opacity from 0 to 1, used by DrawUI; starting at 1 means the first surface
        /// frames are fully covered by black.
        /// </summary>
        private float alpha = 1f;
        private Vector2 playerPosition;
        private RoomInstance surface;
        private RoomInstance outpost;
        /// <summary>
        /// The room being played; Update and DrawUI compare it by reference with surface to pick
        /// their branch, and it is updated at the end of every Update.
        /// </summary>
        private RoomInstance current;
        private NPC Basden;
        /// <summary>
        /// Set only in ChangeToOutpost, like the commander animations below, so it is null during
        /// the surface sequence.
        /// </summary>
        private NPC Cmdr;
        private NPCBody MM;
        private EndingNPC grant;
        private OutpostBalloon balloon;
        private bool useBalloon;
        /// <summary>
        /// Sub-step of the outpost knighting (Phase5) and medal (Phase6) steps; it starts at
        /// KnightingWait because that is the enum's first member.
        /// </summary>
        private CommanderState cmdState;
        private Animation2D cmdIdle;
        private Animation2D cmdSalute;
        private Animation2D cmdDrawSword;
        private Animation2D cmdHoldSword;
        private Animation2D cmdLowerSwordLeft;
        private Animation2D cmdLowerSwordRight;
        private Animation2D cmdSheathSword;
        private Animation2D cmdTurn;
        private Animation2D cmdIdleTurn;
        private Animation2D cmdHandout;
        private Animation2D cmdTurnMedal;
        private Animation2D basdenStand;
        private ConfettiEffect confetti;
        /// <summary>
        /// Medal animation chosen by rank in ChangeToOutpost; it advances on every outpost frame
        /// and is drawn over the player in outpost Phases 7 to 9.
        /// </summary>
        private Animation2D awardMedal;
        /// <summary>
        /// Intro captions with %playername replaced by the player's name; line1 is shown in surface
        /// Phase1 and line2 in Phase3.
        /// </summary>
        private string line1;
        private string line2;
        /// <summary>
        /// Seconds since the last ChangeState; sub-steps inside one phase also reset it directly to
        /// time their own waits.
        /// </summary>
        private float _elapsedPhaseTime;
        /// <summary>
        /// Set once the player reaches the outpost mark in Phase3, switching that phase from
        /// walking to a 0.5 s pause before the salute.
        /// </summary>
        private bool waitForSalute;

        /// <summary>
        /// Builds both rooms, enters the surface room with the player lying in the ending pose and
        /// input ignored, and hooks the NPC events that drive the middle of the surface sequence.
        /// </summary>
        public EndingLogic()
        {
            this.surface = new RoomInstance(Loader.LoadRoomTemplate("surfaceending", true));
            this.surface.Area = "Surface";
            this.outpost = new RoomInstance(Loader.LoadRoomTemplate("outpost_courtyard_end", true));
            this.outpost.Area = "Outpost";
            this.outpost.IgnoreScripts = true;
            // Finds the smallest id held by any registered script object, starting from 0, so the
            // decrement yields an id below all of them: with ids 5, -3 and 12 the minimum is -3
            // and InstanceId becomes -4; if no id is negative the result is -1.
            int newID = 0;
            foreach (Type t in welsalor.common.Scripting.ScriptEngine.ScriptObjectsById.Keys)
            {
                foreach (int i in welsalor.common.Scripting.ScriptEngine.ScriptObjectsById[t].Keys)
                {
                    if (i < newID)
                    {
                        newID = i;
                    }
                }
            }
            newID--;
            // Assigned before both Intialize calls below, so both rooms are initialized after
            // InstanceId takes this value.
            DungeonGenerator.InstanceId = newID;
            this.outpost.Intialize();
            this.surface.IgnoreScripts = true;
            this.surface.Intialize();
            this.playerPosition = this.surface.Template.PlayerSpawnPoint;
            // Locking the move state and switching to EndingLay keeps the player in the lying pose
            // that the eyes-open and get-up animations of Phases 4 and 5 follow.
            GlobalShare.LocalPlayer.LockMoveState = true;
            GlobalShare.LocalPlayer.ChangeState(MovementState.EndingLay);
            GlobalShare.World.ChangeRoomImmediate(this.surface, this.playerPosition, null);
            Database.LoadTextureKeyNoUnload("Outpost");
            this.surface.LoadLayers();
            // The explicit cast throws InvalidCastException if the prop with this id is of another
            // type.
            this.wind = (SoundProp) this.surface.GetPropById(100654);
            this.current = this.surface;
            GlobalShare.LocalPlayer.IsVisible = true;
            GlobalShare.LocalPlayer.Facing = Direction.Right;
            this.MM = this.current.GetPropById<NPCBody>(105279);
            // Event chain: Basden's OnSpecial1 sends MM along its walkonscene path, the end of
            // that path activates MM, MM's OnSpecial1 activates Basden again, and Basden's
            // OnSpecial2 moves the surface sequence from Phase7 to Phase8.
            this.MM.FinishedPath += new Action(this.mm_FinishedPath);
            this.MM.OnSpecial1 += new Action(this.MM_OnSpecial1);
            this.Basden = this.current.GetPropById<NPC>(105277);
            this.Basden.OnSpecial1 += new Action(this.Basden_OnSpecial1);
            this.Basden.OnSpecial2 += new Action(this.Basden_OnSpecial2);
            GlobalShare.IgnoreInput = true;
            this.line1 = Database.GetString("intro_1").Replace("%playername", GlobalShare.LocalPlayer.Name);
            this.line2 = Database.GetString("intro_2").Replace("%playername", GlobalShare.LocalPlayer.Name);
            // Pooled kneel animation that Basden plays from surface Phase5; Phase6 watches for it
            // to finish.
            this.basdenStand = Database.GetAnimationPooled("npc_basden_bandaged_kneel", false);
        }

        private void Basden_OnSpecial1()
        {
            this.MM.PlayPathList("walkonscene");
        }

        private void Basden_OnSpecial2()
        {
            this.ChangeState(PatternPhase.Phase8);
        }

        /// <summary>
        /// Resets the phase timer on every phase change, so the time checks in Update count from
        /// the start of the current phase.
        /// </summary>
        private void ChangeState(PatternPhase p)
        {
            this._elapsedPhaseTime = 0f;
            this.CurrentState = p;
        }

        /// <summary>
        /// Moves the ending to the outpost courtyard: enters the room at its spawn point, stands
        /// the player facing left, closes menus, starts the epilogue song and restarts the phase
        /// machine at Phase1. Outpost props and commander animations are first looked up here, so
        /// Cmdr, confetti and awardMedal are only set once this has run.
        /// </summary>
        private void ChangeToOutpost()
        {
            this.playerPosition = this.outpost.Template.PlayerSpawnPoint;
            GlobalShare.World.ChangeRoomImmediate(this.outpost, this.playerPosition, null);
            Database.LoadTextureKeyNoUnload("Surface");
            this.outpost.LoadLayers();
            GlobalShare.LocalPlayer.ChangeState(MovementState.Standing);
            GlobalShare.LocalPlayer.Facing = Direction.Left;
            GlobalShare.IgnoreInput = true;
            this.current = this.outpost;
            // Alpha is still 1 from surface Phase9, so the outpost opens fully covered by the
            // white overlay that outpost Phase1 fades out.
            this.ChangeState(PatternPhase.Phase1);
            GlobalShare.Menus.CloseNPCMenu();
            GlobalShare.Menus.RemoveAll();
            GlobalShare.MusicPlayer.PlaySong("epilogue");
            this.Cmdr = this.current.GetPropById<NPC>(105273);
            this.cmdIdle = Database.GetAnimationPooled("npc_outpost_commander_swordidle", false);
            this.cmdDrawSword = Database.GetAnimationPooled("npc_outpost_commander_drawsword", false);
            this.cmdHoldSword = Database.GetAnimationPooled("npc_outpost_commander_holdsword", false);
            this.cmdLowerSwordLeft = Database.GetAnimationPooled("npc_outpost_commander_lowersword_left", false);
            this.cmdLowerSwordRight = Database.GetAnimationPooled("npc_outpost_commander_lowersword_right", false);
            this.cmdSheathSword = Database.GetAnimationPooled("npc_outpost_commander_sheathsword", false);
            this.cmdTurn = Database.GetAnimationPooled("npc_outpost_commander_turn", false);
            this.cmdIdleTurn = Database.GetAnimationPooled("npc_outpost_commander_swordidle_turn", false);
            this.cmdHandout = Database.GetAnimationPooled("npc_outpost_commander_handout", false);
            this.cmdTurnMedal = Database.GetAnimationPooled("npc_outpost_commander_turn_medal", false);
            this.cmdSalute = Database.GetAnimationPooled("npc_outpost_commander_swordsalute", false);
            // Exactly one of grant and balloon stays alive, chosen by the grant_platinum save
            // flag.
            this.useBalloon = GlobalShare.WorldSaveState.GetBoolValue("grant_platinum");
            this.grant = this.current.GetPropById<EndingNPC>(106907);
            this.grant.IsAlive = !this.useBalloon;
            this.balloon = this.current.GetPropById<OutpostBalloon>(106910);
            this.balloon.IsAlive = this.useBalloon;
            // Searches the now current room's foreground layers for the first ConfettiEffect; the
            // inner break leaves only the effect loop, so the null check below is what stops the
            // layer loop. If none is found, confetti stays null.
            foreach (IDrawableItem item in GlobalShare.World.CurrentRoom.TileLayersForeground)
            {
                EffectLayer layer = item as EffectLayer;
                if (layer != null)
                {
                    foreach (ILayerEffect effect in layer.Effects)
                    {
                        if (effect is ConfettiEffect)
                        {
                            this.confetti = effect as ConfettiEffect;
                            break;
                        }
                    }
                    if (this.confetti != null)
                    {
                        break;
                    }
                }
            }
            // Ranks 1, 2 and 3 pick the gold, silver and bronze medal; any other rank leaves
            // awardMedal unassigned.
            switch (GlobalShare.UserInfo.GetRank())
            {
                case 1:
                    this.awardMedal = Database.GetAnimationPooled("prop_medal_gold", true);
                    break;

                case 2:
                    this.awardMedal = Database.GetAnimationPooled("prop_medal_silver", true);
                    break;

                case 3:
                    this.awardMedal = Database.GetAnimationPooled("prop_medal_bronze", true);
                    break;
            }
        }

        /// <summary>
        /// Empty; every overlay this class draws comes from DrawUI.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Draws the overlays for the current room and phase using the alpha Update computed; each
        /// full-screen cover is WhitePixel stretched to NativeResolution and tinted.
        /// </summary>
        public void DrawUI(SpriteBatch spriteBatch)
        {
            if (this.current == this.surface)
            {
                switch (this.CurrentState)
                {
                    case PatternPhase.Phase1:
                    case PatternPhase.Phase2:
                    case PatternPhase.Phase3:
                    case PatternPhase.Phase4:
                        // Black cover for the whole intro: alpha stays 1 through Phases 1 to 3 and
                        // falls to 0 during Phase4.
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * this.alpha);
                        break;

                    case PatternPhase.Phase9:
                    case PatternPhase.Phase10:
                        // White cover that Phase9 ramps from 0 to 1 and Phase10 holds at 1 before
                        // the room switch.
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.White * this.alpha);
                        break;
                }
                switch (this.CurrentState)
                {
                    case PatternPhase.Phase1:
                        // Centres the caption horizontally at y 90: with a native width of 320 and
                        // a measured width of 100, x is 160 - 50 = 110; the native width is halved
                        // with integer division before the float subtraction.
                        spriteBatch.DrawString(GlobalShare.Font_Large, this.line1, new Vector2((float) ((GlobalShare.NativeResolution.X / 2) - (GlobalShare.Font_Large.MeasureString(this.line1).X / 2f)), 90f).Truncate(), Color.White);
                        break;

                    case PatternPhase.Phase3:
                        spriteBatch.DrawString(GlobalShare.Font_Large, this.line2, new Vector2((float) ((GlobalShare.NativeResolution.X / 2) - (GlobalShare.Font_Large.MeasureString(this.line2).X / 2f)), 90f).Truncate(), Color.White);
                        break;
                }
            }
            else
            {
                switch (this.CurrentState)
                {
                    case PatternPhase.Phase1:
                    case PatternPhase.Phase2:
                        // White cover left at alpha 1 by the surface fade; outpost Phase1 fades it
                        // to 0 and Phase2 has no update step.
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.White * this.alpha);
                        break;

                    case PatternPhase.Phase5:
                        // While the commander is in Knighting1, the same lower-sword animation
                        // object he plays is drawn again during the UI pass at his position plus 4
                        // on y.
                        if (this.cmdState == CommanderState.Knighting1)
                        {
                            this.cmdLowerSwordLeft.Draw(spriteBatch, this.Cmdr.Position.Add(0f, 4f));
                        }
                        break;

                    case PatternPhase.Phase7:
                    case PatternPhase.Phase8:
                    case PatternPhase.Phase9:
                        // The medal is drawn at the player's position offset by Subtract(5, 28),
                        // then the black cover over it; alpha is 0 through Phase7, rises during
                        // Phase8 and is 1 in Phase9.
                        this.awardMedal.Draw(spriteBatch, GlobalShare.LocalPlayer.Position.Subtract(5f, 28f), false, 0f, Color.White);
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * this.alpha);
                        break;
                }
            }
        }

        private void MM_OnSpecial1()
        {
            this.Basden.Activate();
        }

        private void mm_FinishedPath()
        {
            this.MM.Activate();
        }

        /// <summary>
        /// Advances the phase machine by elapsed seconds and then updates the current room; the
        /// surface handles Phases 1 to 10 and the outpost Phases 1 to 11, and any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void Update(float elapsed)
        {
            this._elapsedPhaseTime += elapsed;
            if (this.current == this.surface)
            {
                switch (this.CurrentState)
                {
                    case PatternPhase.Phase1:
                        // Phase1 shows line1 on black for 2.75 s; Phase2 is a 1 s black gap that
                        // ends by starting the wind.
                        if (this._elapsedPhaseTime > 2.75f)
                        {
                            this.ChangeState(PatternPhase.Phase2);
                        }
                        break;

                    case PatternPhase.Phase2:
                        if (this._elapsedPhaseTime > 1f)
                        {
                            this.ChangeState(PatternPhase.Phase3);
                            this.wind.IsAlive = true;
                            this.wind.Play();
                        }
                        break;

                    case PatternPhase.Phase3:
                        if (this._elapsedPhaseTime > 2.75f)
                        {
                            // Phase3 holds line2 for 2.75 s, then starts the surface song and
                            // begins the fade.
                            GlobalShare.MusicPlayer.PlaySong("surface");
                            this.ChangeState(PatternPhase.Phase4);
                        }
                        break;

                    case PatternPhase.Phase4:
                        // Fades the black cover over 3 s: at 1.5 s alpha is 0.5, and once it
                        // reaches 0 or below it is clamped and the player plays the eyes-open
                        // lying animation.
                        this.alpha = 1f - (this._elapsedPhaseTime / 3f);
                        if (this.alpha <= 0f)
                        {
                            this.alpha = 0f;
                            this._elapsedPhaseTime = 0f;
                            this.ChangeState(PatternPhase.Phase5);
                            GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_endinglay_eyesopen, false);
                        }
                        break;

                    case PatternPhase.Phase5:
                        // After 1.5 s the player gets up, and Basden's idle key is switched before
                        // he plays the kneel animation.
                        if (this._elapsedPhaseTime > 1.5f)
                        {
                            GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_endinglay_getup, false);
                            this.Basden.IdleAnimationKey = "npc_basden_bandaged_idle";
                            this.Basden.PlayAnimation(this.basdenStand, true);
                            this.ChangeState(PatternPhase.Phase6);
                        }
                        break;

                    case PatternPhase.Phase6:
                        // InitializeAnimations is called on any Phase6 frame where Basden's
                        // current animation is the finished kneel.
                        if ((this.Basden.CurrentAnimation == this.basdenStand) && this.basdenStand.IsFinished)
                        {
                            this.Basden.InitializeAnimations();
                        }
                        if (this._elapsedPhaseTime > 1.5f)
                        {
                            // After 1.5 s Basden is activated, which starts the event chain hooked
                            // in the constructor.
                            this.Basden.Activate();
                            this.ChangeState(PatternPhase.Phase7);
                        }
                        break;

                    // Phase7 has no timer; only Basden_OnSpecial2 moves it on to Phase8.
                    case PatternPhase.Phase7:
                        break;

                    case PatternPhase.Phase8:
                        // After a 0.4 s pause the wind stops and the music fades out over 3.5 s,
                        // the same length as the white fade in Phase9.
                        if (this._elapsedPhaseTime > 0.4f)
                        {
                            this.ChangeState(PatternPhase.Phase9);
                            this.wind.Stop();
                            GlobalShare.MusicPlayer.FadeOut(3.5f);
                        }
                        break;

                    case PatternPhase.Phase9:
                        // alpha = t / 3.5, so at 1.75 s the white cover is half opaque; it is
                        // clamped at 1 when reached.
                        this.alpha = this._elapsedPhaseTime / 3.5f;
                        if (this.alpha >= 1f)
                        {
                            this.alpha = 1f;
                            this.ChangeState(PatternPhase.Phase10);
                        }
                        break;

                    case PatternPhase.Phase10:
                        // Holds full white for 2 s before switching rooms; after ChangeToOutpost,
                        // current is the outpost, so this branch is not reached again.
                        if (this._elapsedPhaseTime > 2f)
                        {
                            this.ChangeToOutpost();
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // The medal animation advances on every outpost frame, whatever the phase.
                this.awardMedal.Update(elapsed);
                switch (this.CurrentState)
                {
                    case PatternPhase.Phase1:
                        // Fades the white cover over 2.5 s, then turns on the player's ending
                        // slowdown and jumps straight to Phase3.
                        this.alpha = 1f - (this._elapsedPhaseTime / 2.5f);
                        if (this.alpha <= 0f)
                        {
                            this.alpha = 0f;
                            GlobalShare.LocalPlayer.EnableEndingSlowdown = true;
                            this.ChangeState(PatternPhase.Phase3);
                        }
                        break;

                    case PatternPhase.Phase3:
                        if (!this.waitForSalute)
                        {
                            // MoveToPosition is called every frame until it returns true; then
                            // slowdown is switched off, input is reset and the timer restarts for
                            // the 0.5 s pause before player and commander salute together.
                            if (GlobalShare.LocalPlayer.MoveToPosition(new Vector2(117f, 122f)))
                            {
                                GlobalShare.LocalPlayer.EnableEndingSlowdown = false;
                                GlobalShare.LocalPlayer.ResetInput();
                                this.waitForSalute = true;
                                this._elapsedPhaseTime = 0f;
                            }
                        }
                        else if (this._elapsedPhaseTime > 0.5f)
                        {
                            GlobalShare.LocalPlayer.PlayAnimation("player_salute");
                            this.Cmdr.PlayAnimation(this.cmdSalute, false);
                            this.ChangeState(PatternPhase.Phase4);
                        }
                        break;

                    case PatternPhase.Phase4:
                        // From 2.5 s both return to idle, guarded by the player's animation still
                        // being player_salute; at 3.5 s the commander starts drawing his sword.
                        if ((this._elapsedPhaseTime > 2.5) && (GlobalShare.LocalPlayer.CurrentAnimation.Info.Name == "player_salute"))
                        {
                            this.Cmdr.PlayAnimation(this.cmdIdle, false);
                            GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_idle, false);
                        }
                        if (this._elapsedPhaseTime >= 3.5f)
                        {
                            this.ChangeState(PatternPhase.Phase5);
                            this.Cmdr.PlayAnimation(this.cmdDrawSword, false);
                        }
                        break;

                    case PatternPhase.Phase5:
                        switch (this.cmdState)
                        {
                            case CommanderState.KnightingWait:
                                // Switches to holding the sword once the draw finishes. Every 0.5
                                // s the player's animation is checked: while it is named
                                // player_idle the player is put into MovementState.Saving, and
                                // once it is anything else knighting starts; the timer is reset
                                // either way.
                                if (this.Cmdr.CurrentAnimation.IsFinished)
                                {
                                    this.Cmdr.PlayAnimation(this.cmdHoldSword, false);
                                }
                                if (this._elapsedPhaseTime > 0.5f)
                                {
                                    if (GlobalShare.LocalPlayer.CurrentAnimation.Info.Name == "player_idle")
                                    {
                                        GlobalShare.LocalPlayer.ChangeState(MovementState.Saving);
                                    }
                                    else
                                    {
                                        this.cmdState = CommanderState.KnightingStart;
                                    }
                                    this._elapsedPhaseTime = 0f;
                                }
                                break;

                            case CommanderState.KnightingStart:
                                // Waits 0.7 s, then starts lowering the sword on the left.
                                if (this._elapsedPhaseTime > 0.7f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdLowerSwordLeft, false);
                                    this.cmdState = CommanderState.Knighting1;
                                }
                                break;

                            case CommanderState.Knighting1:
                                // Knighting1 plays the left lowering forward, after 1.4 s plays
                                // the same animation again with the reverse flag, and when that
                                // reversed play finishes the commander holds the sword and moves
                                // to KnightingHold.
                                if (this.Cmdr.CurrentAnimation.IsReverse)
                                {
                                    if (this.Cmdr.CurrentAnimation.IsFinished)
                                    {
                                        this.Cmdr.PlayAnimation(this.cmdHoldSword, false);
                                        this.cmdState = CommanderState.KnightingHold;
                                    }
                                }
                                else if (this._elapsedPhaseTime > 1.4f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdLowerSwordLeft, true);
                                }
                                break;

                            case CommanderState.KnightingHold:
                                // After 1.4 s the sword is lowered on the right; Knighting2 then
                                // waits another 1.4 s before sheathing.
                                if (this._elapsedPhaseTime > 1.4f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdLowerSwordRight, false);
                                    this.cmdState = CommanderState.Knighting2;
                                }
                                break;

                            case CommanderState.Knighting2:
                                if (this._elapsedPhaseTime > 1.4f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdSheathSword, false);
                                    this.cmdState = CommanderState.KnightingFinish;
                                }
                                break;

                            case CommanderState.KnightingFinish:
                                // Returns the commander to idle once sheathing ends, and after 1.2
                                // s moves to Phase6 with the player standing and cmdState set to
                                // MedalWait, the first step the Phase6 switch handles.
                                if (this.Cmdr.CurrentAnimation.IsFinished)
                                {
                                    this.Cmdr.PlayAnimation(this.cmdIdle, false);
                                }
                                if (this._elapsedPhaseTime > 1.2f)
                                {
                                    this.ChangeState(PatternPhase.Phase6);
                                    GlobalShare.LocalPlayer.ChangeState(MovementState.Standing);
                                    this.cmdState = CommanderState.MedalWait;
                                }
                                break;
                        }
                        break;

                    case PatternPhase.Phase6:
                        // Medal hand-over: a 0.9 s wait, the turn, the idle turn once the turn
                        // finishes, the handout after 0.8 s, the turn with the medal after 1.1 s,
                        // then the celebration 1.5 s later.
                        switch (this.cmdState)
                        {
                            case CommanderState.MedalWait:
                                if (this._elapsedPhaseTime > 0.9f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdTurn, false);
                                    this.cmdState = CommanderState.MedalTurn;
                                }
                                break;

                            case CommanderState.MedalTurn:
                                if (this.Cmdr.CurrentAnimation.IsFinished)
                                {
                                    this.Cmdr.PlayAnimation(this.cmdIdleTurn, false);
                                }
                                if (this._elapsedPhaseTime > 0.8f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdHandout, false);
                                    this.cmdState = CommanderState.MedalTurnHold;
                                }
                                break;

                            case CommanderState.MedalTurnHold:
                                if (this._elapsedPhaseTime > 1.1f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdTurnMedal, false);
                                    this.cmdState = CommanderState.MedalIdle;
                                }
                                break;

                            case CommanderState.MedalIdle:
                                if (this._elapsedPhaseTime > 1.5f)
                                {
                                    this._elapsedPhaseTime = 0f;
                                    this.Cmdr.PlayAnimation(this.cmdIdle, false);
                                    // Relies on ChangeToOutpost having found a ConfettiEffect in a
                                    // foreground effect layer of the outpost room.
                                    this.confetti.Visible = true;
                                    GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_showmedal, false);
                                    // Loops over the room's props rather than using the grant
                                    // field, so every EndingNPC prop in GenericProps cheers.
                                    for (int i = 0; i < this.current.GenericProps.Count; i++)
                                    {
                                        EndingNPC ending = this.current.GenericProps[i] as EndingNPC;
                                        if (ending != null)
                                        {
                                            ending.Cheer();
                                        }
                                    }
                                    this.ChangeState(PatternPhase.Phase7);
                                }
                                break;
                        }
                        break;

                    case PatternPhase.Phase7:
                        // Holds the celebration for 5 s, with the medal drawn and the black cover
                        // still at 0.
                        if (this._elapsedPhaseTime >= 5f)
                        {
                            this.ChangeState(PatternPhase.Phase8);
                        }
                        break;

                    case PatternPhase.Phase8:
                        // Fades to black over 5 s: alpha is 0.5 at 2.5 s and is clamped at 1.
                        this.alpha = this._elapsedPhaseTime / 5f;
                        if (this.alpha >= 1f)
                        {
                            this.alpha = 1f;
                            this.ChangeState(PatternPhase.Phase9);
                        }
                        break;

                    case PatternPhase.Phase9:
                        // After 1 s of full black the credits are shown and the world is told to
                        // stop the ending.
                        if (this._elapsedPhaseTime > 1f)
                        {
                            GlobalShare.Menus.ShowCredits();
                            GlobalShare.World.StopEnding();
                            this.ChangeState(PatternPhase.Phase6);
                        }
                        break;

                    // These phases have no outpost step and are listed only to keep them out of
                    // the throwing default.
                    case PatternPhase.Phase2:
                    case PatternPhase.Phase10:
                    case PatternPhase.Phase11:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // The room updates after the phase logic on every frame, so a room switch made in
            // surface Phase10 updates the outpost in that same frame.
            if (this.current != null)
            {
                this.current.Update(elapsed);
            }
        }

        /// <summary>
        /// Ordered sub-steps of the outpost commander sequence: the Knighting values run inside
        /// Phase5 and the Medal values inside Phase6. KnightingWait must stay first because the
        /// field's default is the first member.
        /// </summary>
        private enum CommanderState
        {
            KnightingWait,
            KnightingStart,
            Knighting1,
            KnightingHold,
            Knighting2,
            KnightingFinish,
            MedalWait,
            MedalTurn,
            MedalTurnHold,
            MedalIdle
        }
    }
}
