/*
 * Provides the abstract base for player companions and an obsolete container that holds them. The
 * base keeps level, strength, experience and position, and routes every state change through
 * ChangeStat so that ExitState and EnterState run around it. Shared helpers deal damage to
 * overlapping enemies, award experience with level-ups, and pick a pickup to fetch. The container
 * keeps three fixed familiars by key and forwards load, update and draw calls to whichever one is
 * active. It saves the active key followed by each familiar's own binary record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting;

namespace Chasm.Gameplay
{
    public abstract class Familiar :IBinarySaveLoad
    {       
        public int LVL = 1; 
        public int STR = 8;
        public Vector2 Position;
        public Vector2 TargetPosition;
        /// <summary>
        /// Written only through ChangeStat, so every change passes through ExitState and
        /// EnterState.
        /// </summary>
        protected FamiliarState State {get;private set;}

        protected float CurrentSpeed;
        protected float ChangeSpeed = 0.07f;
        public int Experience;
        

        protected Vector2 Velocity;
        public Direction Facing;
        protected Vector2 LastVelocity;
        protected float elapsedSpecial;
        protected Pickup TargetPickup;

        public abstract void Intialize();
        public abstract void Loaded();
        public abstract void Unloaded();
        public abstract void Update(float elapsed);
        public abstract void Draw(SpriteBatch sb);
        public abstract void EnterState();
        public abstract void ExitState();

        protected virtual Boolean UpdateSpecial(float elapsed)
        {
            // Attack readiness timer: the wait is 12 - 0.1 × LVL seconds, never below 1. For
            // example, LVL 1 waits 11.9, LVL 50 waits 7, and LVL 110 or more waits 1. It returns
            // true once per interval and restarts from zero.
            if (elapsedSpecial > Math.Max(12 -( LVL * 0.1f),1))
            {
                elapsedSpecial = 0;
                return true;
            }
            elapsedSpecial += elapsed;
            return false;
        }

        /// <summary>
        /// ExitState runs while State still holds the old value, and EnterState runs with the new
        /// one.
        /// </summary>
        protected void ChangeStat(FamiliarState state)
        {
            ExitState();
            State = state;
            EnterState();
        }

        /// <summary>
        /// Damages each enemy overlapping r for which HitRegister.RegisterHit returns false. It
        /// deals STR at the centre of the overlap and shows the hit effect there. Returns true if
        /// at least one enemy was hit by this call.
        /// </summary>
        public virtual Boolean HitTest(Rectangle r)
        {
            EnemyHitInfo hitinfo = GlobalShare.World.SpawnManager.HitTest(r);
            Boolean f = false;
            for (int index = 0; index < hitinfo.Touching.Count; index ++)
            {
                Enemy enemy = hitinfo.Touching[index];
                if (Weapons.HitRegister.RegisterHit(this, enemy) == false)
                {
                    Rectangle overlap = hitinfo.Overlap[index];
                    enemy.Hit(new DamageInfo(this, STR, DamageType.Hit, overlap.Center.ToVector2()));
                    HitEnemyFX(overlap.Center.ToVector2());
                    f = true;
                }
            }
            return f;
        }
        public virtual void PickupFX(Vector2 pickupPos)
        {
        }
        public virtual void HitEnemyFX(Vector2 hitpoint)
        {
            GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Hit, hitpoint);
        }

        public void AddExperience(int xpToAward)
        {
            // The award is multiplied by 4, and the player's Experience status effect adds 25 %
            // truncated. For example, 5 becomes 20, then 25.
            int xp = xpToAward*4;
            if (GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Experience))
                xp += (int)(xp * 0.25f);
            Experience += xp;
            // The level comes from the total experience through PlayerStats. Each level gained
            // adds one random 1-3 roll to STR, so jumping two levels rolls twice, but only one
            // level-up message is shown.
            byte l = (byte)PlayerStats.GetLevelForXp(Experience);
            if (l > LVL)
            {
                for (int i = 0; i < l - LVL;i++ )
                    STR += welsalor.common.Utility.RandomBetween(1, 3);
                LVL = l;
                GlobalShare.World.MessageDisplay.AddLevelUpMessageFamiliar();
            }
        }

        /// <summary>
        /// The callback is built once and cached in mapPickup, then reused for every enumeration.
        /// </summary>
        protected void CheckForPickups(float elapsed)
        {
            if (mapPickup == null)
            {
                mapPickup = (pickup) =>
                    {
                        if (pickup.item != null)
                        {
                            if (pickup.Active == true && pickup.item.Type != ItemType.Elixir)
                            {
                                // Chooses the first active non-elixir pickup and returns false to
                                // the enumeration, true otherwise. ChangeStat runs before
                                // TargetPickup is assigned, so EnterState for Pickup sees the
                                // previous target.
                                ChangeStat(FamiliarState.Pickup);
                                TargetPickup = pickup;
                                return false;
                            }
                        }
                        return true;
                    };
            }

            GlobalShare.World.Pickups.EnumerateActives(mapPickup);
        }
        private Func<Pickup, Boolean> mapPickup;


        /// <summary>
        /// Record layout is Position, LVL, STR, Experience; Load reads the same order back.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Position);
            writer.Write(LVL);
            writer.Write(STR);
            writer.Write(Experience);
        }

        public void Load(BinaryReader read)
        {
            Position = read.ReadVector2();
            LVL = read.ReadInt32();
            STR = read.ReadInt32();
            Experience = read.ReadInt32();
        }
    }

    /// <summary>
    /// Fixed roster: three keys each mapped to one instance made here; Load expects saved keys to
    /// be among them.
    /// </summary>
    [Obsolete("Familiars are item based now , see ItemSpecial.cs")]
    public class FamiliarDataOld : IBinarySaveLoad
    {
        public Dictionary<string,Familiar> Familiars;
        public Familiar ActiveFamiliar;
        public string ActiveKey;

        public FamiliarDataOld()
        {
            Familiars = new Dictionary<string, Familiar>();
            Familiars.Add("pu_f_falcon", new Falcon());
            Familiars.Add("pu_f_sword", new SwordFamiliar());
            Familiars.Add("pu_f_bluecanary", new BlueCanary());
        }

        public void ClearSelected()
        {
            ActiveKey = null;
            ActiveFamiliar = null;
        }

        /// <summary>
        /// Unknown keys are ignored; a known key becomes active and has Loaded called on it at
        /// once.
        /// </summary>
        public void ActivateFamiliar(string key)
        {
            if (Familiars.ContainsKey(key))
            {
                ActiveFamiliar = Familiars[key];
                ActiveKey = key;
                ActiveFamiliar.Loaded();
            }
        }

        public void Intialize()
        {
            foreach (Familiar familiar in Familiars.Values)
            {
                familiar.Intialize();
            }
        }

        public void Loaded()
        {
            if (ActiveFamiliar != null)
                ActiveFamiliar.Loaded();
        }

        public void Update(float elapesed)
        {
            if (ActiveFamiliar != null)
            {
                ActiveFamiliar.Update(elapesed);
            }
        }
        public void Draw(SpriteBatch sb)
        {
            if (ActiveFamiliar != null)
            {
                ActiveFamiliar.Draw(sb);
            }
        }

        /// <summary>
        /// Layout is the active key, the number of familiars, then each key followed by that
        /// familiar's record.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Extentions.NullCheck(ActiveKey));
            writer.Write(Familiars.Count);
            foreach (KeyValuePair<string, Familiar> f in Familiars)
            {
                writer.Write(f.Key);
                f.Value.Save(writer);
            }
        }

        public void Load(BinaryReader read)
        {
            // A blank or whitespace key reads back as no active key. Only ActiveKey is restored;
            // ActiveFamiliar is left as it was.
            string active = read.ReadString();
            if (string.IsNullOrWhiteSpace(active) == false)
            {
                ActiveKey = active;
            }
            else
            {
                ActiveKey = null;
              
            }
            int count = read.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = read.ReadString();
              // Indexing throws KeyNotFoundException for a saved key not added in the constructor.
              Familiars[key].Load(read);
            }
        }
    }
}
