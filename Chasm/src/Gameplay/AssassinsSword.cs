/*
 * A sword whose attack bonus grows by one per level. Save and LoadCustom add Level then
 * CurrentKills after the base data, so both must keep this order.
 */
using System;
using Chasm.Gameplay.Weapons;
using System.IO;

namespace Chasm.Gameplay
{
    public class AssassinsSword : Sword
    {
        public int CurrentKills;
        public int Level;

        public override void EnemyKilled(Enemy e)
        {
            base.EnemyKilled(e);
            CurrentKills++;
            // The counter must exceed Level^2.5 + 12, so level 0 needs 13 kills and level 1 needs
            // 14. The counter then restarts from zero.
            if (CurrentKills > Math.Pow(Level, 2.5f) + 12)
            {
                Level++;
                CurrentKills = 0;
            }
        }
        public override int GetATT()
        {
            return base.GetATT() + Level;
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(Level);
            writer.Write(CurrentKills);
        }
        public override void LoadCustom(BinaryReader reader)
        {
            base.LoadCustom(reader);
            this.Level = reader.ReadInt32();
            this.CurrentKills = reader.ReadInt32();
        }
    }
}
