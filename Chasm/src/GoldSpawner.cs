/*
 * Drops a "moneybag_10" pickup at its own position, with zero velocity, whenever the time
 * accumulated across Updates exceeds Frequency, which is used as the interval. Frequency is
 * persisted ahead of the base prop data. The timer itself is not saved, so it restarts from zero
 * on each new instance.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using System.IO;

namespace Chasm
{
    [Category("Utility")]
    public class GoldSpawner : GenericProp
    {
        /// <summary>
        /// This is the time accumulated since the last drop.
        /// </summary>
        private float _elapsed = 0;

        public override bool IsCollidable => false;

        public override bool CanActivate => false;

        public override bool IsAlive => true;

        public override bool FlipTexture => false;

        public override bool IsOneWay => false;

        public override bool IsScripted => false;

        public override bool IsDestructible => false;

        public override bool EnemyActivated => false;

        public override bool IsUsable => false;

        public override string AtlasKey { get; set; }

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get
            {
                return new Microsoft.Xna.Framework.Rectangle(0, 0, 16, 16);
            }
        }

        [AllowEdit(3f)]
        public float Frequency { get; set; }

        public override void Load(BinaryReader reader)
        {
            // Frequency is read before base data, matching the order in Save.
            Frequency = reader.ReadSingle();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(Frequency);
            base.Save(writer);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // The test runs before this frame's time is added. With Frequency 3 and steps of 1,
            // _elapsed reaches 3 on the fourth Update, fails the strict test, and the drop happens
            // on the fifth; after that, a drop comes every fourth Update. A Frequency of 0 drops
            // on every Update after the first.
            if (_elapsed > Frequency)
            {
                // Any time beyond Frequency is discarded. The current frame's time is then added
                // below, so the next interval starts from that step.
                _elapsed = 0;
                GlobalShare.World.Pickups.Drop(Chasm.Gameplay.Database.GetItem("moneybag_10", true), this.Position, new Microsoft.Xna.Framework.Vector2(0, 0));
            }

            _elapsed += elapsedTime;
        }
    }
}
