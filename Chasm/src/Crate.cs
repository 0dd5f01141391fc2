/*
 * Breakable crate prop that picks an area-specific sprite, dies in one hit and, on death, marks
 * itself in the world save state, advances a crate counter, raises Killed and scatters a
 * predetermined item, a small health pickup or money bags. Create registers a new crate with a
 * room and calls Initialize, which sets the sprite index, SaveKey and Bounds. Loaded then checks
 * the save state so a crate already broken stays dead. Kill relies on the Bounds and area set by
 * Initialize. SaveGame and LoadGame write and read the same fields in the same order.
 */
using System;
using System.IO;
using System.Linq;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class Crate : GenericPropParentRef, ISaveGame
    {
        #region Data
        /// <summary>
        /// Initialize resets this to Predetermined unless LoadGame has cleared useDefaultValues.
        /// Any value other than Predetermined or HealthPickup falls through to the money drop in
        /// Kill.
        /// </summary>
        public CrateDropType DropType = CrateDropType.Predetermined;
        [JsonIgnore]
        public Item PreDeterminedDrop;
        [JsonIgnore]
        public bool IsBacktrack = false;
        /// <summary>
        /// Set after the first Kill, so a repeated Kill neither raises Killed nor drops a reward
        /// again. Initialize clears it.
        /// </summary>
        private bool _hasGivenReward = false;

        /// <summary>
        /// Loaded sets this to 1, so any hit with MAT of 1 or more kills the crate, while a hit of
        /// 0 or less only shows the blood effect.
        /// </summary>
        private int _hp;
        /// <summary>
        /// Built from Id in Initialize and used as the world save-state flag that marks this crate
        /// as broken. For example, Id 42 gives "Crate_42".
        /// </summary>
        public string SaveKey;

        /// <summary>
        /// Index into AtlasKeys chosen in Initialize. It is 0 until then, so the (int, int)
        /// constructor measures itself against the first mines sprite.
        /// </summary>
        private int _atlaskey;
        #endregion
        #region Interface
        /// <summary>
        /// Four sprites per area in consecutive blocks: indices 0-3 are mines, 4-7 catacombs, 8-11
        /// gardens, 12-15 keep, 16-19 temple and 20-23 magma. These blocks match the min and max
        /// pairs in Initialize.
        /// </summary>
        public static string[] AtlasKeys = { "Prop/prop_mines_crate1","Prop/prop_mines_crate2" ,"Prop/prop_mines_crate3" ,
                "Prop/prop_mines_crate4"//mines
            ,"Prop/prop_cata_crate1" ,"Prop/prop_cata_crate2" ,"Prop/prop_cata_crate3" ,"Prop/prop_cata_crate4"//cata
            ,"Prop/prop_gardens_crate1" ,"Prop/prop_gardens_crate2" ,"Prop/prop_gardens_crate3" ,"Prop/prop_gardens_crate4"//gardens
            ,"Prop/prop_keep_crate1" ,"Prop/prop_keep_crate2" ,"Prop/prop_keep_crate3" ,"Prop/prop_keep_crate4"//keep
            ,"Prop/prop_temple_crate1" ,"Prop/prop_temple_crate2" ,"Prop/prop_temple_crate3" ,"Prop/prop_temple_crate4"//temple
            ,"Prop/prop_magma_crate1" ,"Prop/prop_magma_crate2" ,"Prop/prop_magma_crate3" ,"Prop/prop_magma_crate4"//magma
        };
        public int SubSectionId;
        private string area;
        public Action<Crate> Killed;
        public override bool AlwaysClone { get { return true; } }
        public override string AtlasKey { get { return AtlasKeys[_atlaskey]; } }


        public override Rectangle GetBorder { get { return new Rectangle(1, 0, 19, 19); } }

        public override bool IsCollidable { get { return false; } }

        public override bool IsDestructible { get { return true; } }

        public override bool IsScripted { get { return false; } }

        public override bool IsUsable { get { return false; } }


        /// <summary>
        /// The setter moves Position so the centre of the current Bounds lands on the value, but it
        /// does not rebuild Bounds. For example, with Bounds 19x18 and value (100, 50), the integer
        /// halves are 9 and 9, so Position becomes (91, 41).
        /// </summary>
        public Vector2 CenterPosition
        {
            get { return Bounds.Center.ToVector2(); }
            set
            {
                Position = new Vector2(value.X - Bounds.Width / 2, value.Y - Bounds.Height / 2);
            }
        }

        public bool IsSavable { get { return true; } }
        #endregion
        #region Life Cycle 
        /// <summary>
        /// Cleared by LoadGame so that a following Initialize keeps the loaded DropType and
        /// CollisionBox instead of the defaults.
        /// </summary>
        private bool useDefaultValues=true;
        public Crate() { }
        /// <summary>
        /// Takes the next id from DungeonGenerator and copies the room's dungeon id and backtrack
        /// flag. It adds the crate to the room's random, collidable and destructible prop lists,
        /// then initializes it against that room before returning it.
        /// </summary>
        public static Crate Create(RoomInstance roomInstance, Vector2 v)
        {
            Crate c = new Crate();
            c.Id = DungeonGenerator.NextChestId;
            c.SubSectionId = roomInstance.DungeonId;
            c.IsBacktrack = roomInstance.IsBacktrack;
            c.Position = v;
            roomInstance.RandomProps.Add(c);
            roomInstance.Collidables.Add(c);
            roomInstance.DestructableProps.Add(c);
            c.SortIndex = 95;
            
            c.Initialize(roomInstance);
            return c;
        }
        /// <summary>
        /// Places the crate so its sprite bottom sits 2 pixels above y, using the height of the
        /// sprite at the current atlas index.
        /// </summary>
        public Crate(int x, int y)
        {
            AtlasTexture chest = Database.TextureAtlas[AtlasKey];

            Position = new Vector2(x, y - chest.SrcRect.Height - 2);
        }

        public override void Initialize(RoomInstance instance)
        {
            int min = 0, max = 0;
            area = instance.Area;
            // Each listed area maps to its block of four AtlasKeys. An unlisted area leaves both
            // bounds at 0.
            switch (area)
            {
                default:
                    break;
                case "Mines":
                    //ok so we have case 0  1 2 3  and case 4 5 6 7 and so on.
                    min = 0; max = 4;
                    break;
                case "Catacombs":
                    min = 4; max = 8;
                    break;
                case "Gardens":
                    min = 8; max = 12;
                    break;
                case "Keep":
                    min = 12; max = 16;
                    break;
                case "Temple":
                    min = 16; max = 20;
                    break;
                case "Magma":
                    min = 20; max = 24;
                    break;
                    
            }
            _atlaskey = Utility.RandomBetween(min, max);
            
            base.Initialize();


            SaveKey = "Crate_" + Id;
            //Defaults
            if (useDefaultValues)
            {
                DropType = CrateDropType.Predetermined;
                CollisionBox = new Rectangle(1, 0, 19, 19);
            }
            IsAlive = true;
            _hasGivenReward = false;

            // Bounds starts 1 pixel right of Position and is 19x18, one row shorter than the 19x19
            // CollisionBox. Kill uses it for the drop scatter and the death particles.
            Bounds = new Rectangle((int)Position.X + 1, (int)Position.Y, 19, 18);
        }

        public override bool Hit(object sender, DamageType type, int MAT)
        {
            _hp -= MAT;
            if (_hp <= 0)
            {
                Kill();
            }
            else
            {
                // The direction argument is 0 when the player is left of the crate and 1
                // otherwise.
                GlobalShare.World.ParticleManager.AddBloodEffect(Position.ToPoint(),
                    (Direction)(GlobalShare.LocalPlayer.Position.X < Position.X ? 0 : 1), 10,
                    new Color(94, 57, 73), new Color(131, 97, 86));
            }

            SoundHelper.PlayPositional(SoundNames.HIT, Position, 0.4f, -0.2f, 400);


            return true;
        }

        public override void Loaded()
        {
            // A crate whose SaveKey flag is already set stays dead and skips base.Loaded.
            // Otherwise it revives with 1 hit point.
            if (GlobalShare.WorldSaveState.GetBoolValue(SaveKey))
            {
                IsAlive = false;
                return;
            }
            IsAlive = true;
            _hp = 1;

            base.Loaded();
        }

        public void Kill()
        {
            IsAlive = false;
            // The broken flag is written first so that Loaded keeps the crate dead on later
            // visits.
            GlobalShare.WorldSaveState.SetBoolean(SaveKey, true);

            //achievement on 100
            if (!GlobalShare.World.CurrentRoom.ContainsFlag(RoomFlags.Secret))
            {

                // Crates broken in secret rooms are not counted. Each counted break checks the
                // achievement variable once CratesKilled reaches CrateCount.
                GlobalShare.WorldSaveState.CratesKilled++;
                if (GlobalShare.WorldSaveState.CratesKilled >= GlobalShare.WorldSaveState.CrateCount)
                {
                    GlobalShare.UserInfo.CheckSaveVarible("ACH_100_CRATE");
                }
            }

            #region Chance to Drop
            // The callback and reward run only once per Initialize because _hasGivenReward is set
            // after this block. The save flag and counter above and the effects below run on every
            // call.
            if (!_hasGivenReward)
            {
                // to ensure that there is no case where this gets called twice.
                if (Killed != null) Killed(this);

                if (DropType == CrateDropType.Predetermined)
                {
                    if (PreDeterminedDrop != null)
                    {
                        int centerX = Bounds.X + Bounds.Width / 2;
                        // The launch direction points away from the player: horizontal -0.8 to
                        // -0.3 when the crate centre is left of the player, 0.3 to 0.8 otherwise,
                        // and vertical -1 to 0.3. The drop point is a random spot inset 2 pixels
                        // inside Bounds. The same pattern repeats in the branches below.
                        Vector2 dir = new Vector2(
                            centerX < GlobalShare.LocalPlayer.Position.X
                                ? Utility.RandomBetween(-.8f, -.3f) : Utility.RandomBetween(.3f, .8f), Utility.RandomBetween(-1f, .3f));
                        int p = 2;

                        GlobalShare.World.Pickups.Drop(PreDeterminedDrop, new Vector2(Utility.RandomBetween(Bounds.X + p, Bounds.Right - p)
                            , Utility.RandomBetween(Bounds.Y + p, Bounds.Bottom - p)), dir);
                    }
                }
                else if (DropType == CrateDropType.HealthPickup)
                {
                    int centerX = Bounds.X + Bounds.Width / 2;
                    Vector2 dir = new Vector2(
                        centerX < GlobalShare.LocalPlayer.Position.X
                            ? Utility.RandomBetween(-.8f, -.3f) : Utility.RandomBetween(.3f, .8f), Utility.RandomBetween(-1f, .3f));

                    int p = 2;
                    Vector2 randomArea = new Vector2(Utility.RandomBetween(Bounds.X + p, Bounds.Right - p)
                        , Utility.RandomBetween(Bounds.Y + p, Bounds.Bottom - p));

                    GlobalShare.World.Pickups.Drop(PickupType.HealthSmall, randomArea, dir);

                }
                else
                {
                    // Bag count is 3 if the first roll lands on 0, else 2 if the second roll does,
                    // else 1. Fortune halves both roll ranges (4 to 2 and 2 to 1), which makes
                    // extra bags likelier.
                    int goldCount = 1;


                    bool fortuneMod = GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Fortune);

                    int triplebagChance = (fortuneMod ? 2 : 4);
                    int doublebagChance = (fortuneMod ? 1 : 2);

                    if (Utility.RandomBetween(0, triplebagChance) == 0) goldCount = 3;
                    else if (Utility.RandomBetween(0, doublebagChance) == 0) goldCount = 2;

                    for (int i = 0; i < goldCount; i++)
                    {
                        int centerX = Bounds.X + Bounds.Width / 2;
                        Vector2 dir = new Vector2(
                            centerX < GlobalShare.LocalPlayer.Position.X
                                ? Utility.RandomBetween(-.8f, -.3f) : Utility.RandomBetween(.3f, .8f), Utility.RandomBetween(-1f, .3f));
                        // Each bag is rolled separately: moneybag_25 on a zero roll in a range of
                        // 10 (4 with Fortune), else moneybag_10 on a zero roll in a range of 5 (2
                        // with Fortune), else moneybag_5.
                        string bag = "moneybag_5";

                        int bag25Chance = (fortuneMod ? 4 : 10);
                        int bag10Chance = (fortuneMod ? 2 : 5);

                        if (Utility.RandomBetween(0, bag25Chance) == 0) bag = "moneybag_25";
                        else if (Utility.RandomBetween(0, bag10Chance) == 0) bag = "moneybag_10";
                        //scatter the drop
                        int p = 2;

                        GlobalShare.World.Pickups.Drop(bag, new Vector2(Utility.RandomBetween(Bounds.X + p, Bounds.Right - p)
                            , Utility.RandomBetween(Bounds.Y + p, Bounds.Bottom - p)), dir);
                    }
                }


            }
            _hasGivenReward = true;

            // The crate sprite's colour data feeds the death particles and shards, so the debris
            // matches the sprite chosen in Initialize.
            Color[,] cData = Database.ColorData[AtlasKey];
            GlobalShare.World.AnimatedEffectManager.AddDeathEffect("fx_prophit_flame", (Position.Add(8, 8)), 8, 16, 16);
            GlobalShare.World.ParticleManager.AddDeathEffect(Bounds, ref cData, 100, -0.3f, 0f);
            GlobalShare.World.ParticleManager.RandomShardSprite(new Vector2(Position.X, Position.Y), 10 ,cData,Color.White, MassType.Floating, true);

            // The break sound depends on the area stored by Initialize. Other areas pick one of
            // two generic crate sounds with a two-way roll.
            if (area == "Catacombs" || area == "Gardens")
            {
                SoundHelper
                    .PlayPositional(SoundNames.URN_CRATE_BUST, Position, 0.95f, Utility.RandomBetween(-0.2f, -0.5f), 400);
            }
            else if (area == "Temple")
            {
                SoundHelper
                    .PlayPositional(SoundNames.TEMPLE_CRATE_BUST, Position, 0.9f, Utility.RandomBetween(-0.1f, -0.0f), 400);
            }
            else
            {
                if (Utility.RandomBetween(0, 2) > 0) SoundHelper.PlayPositional(SoundNames.CRATE_01, Position, 0.6f, Utility.RandomBetween(-0.15f, 0.25f), 400);
                else SoundHelper.PlayPositional(SoundNames.CRATE_02, Position, 0.6f, Utility.RandomBetween(-0.15f, 0.25f), 400);
            }
            #endregion
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (this.IsAlive)
            {
                // The sprite is drawn 1 pixel above Position. A dead crate draws only the debug
                // outline.
                spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X, this.Position.Y - 1), this.SourceRect, Color.White);
            }

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Color.Fuchsia);
            }
        }
        #endregion
        #region Saving

        /// <summary>
        /// The field order here must match LoadGame. A missing drop, or a drop without an ID, is
        /// written as the string "null".
        /// </summary>
        public void SaveGame(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(Position);
            writer.Write((int)DropType);
            writer.Write(SortIndex);

            if (PreDeterminedDrop != null && PreDeterminedDrop.ID != null)
            {
                writer.Write(PreDeterminedDrop.ID);
            }
            else writer.Write("null");
        }

        public void LoadGame(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            Position = reader.ReadVector2();
            // Clearing this means a following Initialize keeps the DropType read below instead of
            // resetting it.
            useDefaultValues = false;
            DropType = (CrateDropType)reader.ReadInt32();
            SortIndex = reader.ReadInt32();
            string dropItemID = reader.ReadString();
            // The "null" marker leaves PreDeterminedDrop unset.
            if (dropItemID != "null") PreDeterminedDrop = Database.GetItem(dropItemID, true);
        }
        #endregion
    }
}
