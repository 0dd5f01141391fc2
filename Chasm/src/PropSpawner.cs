/*
 * Brings another prop in the current room back after it dies. Loaded looks up the target once by
 * TargetPropId. While that target is not alive, Update accumulates time, and once the total
 * exceeds Delay it calls the target's Loaded and marks it alive. Delay and TargetPropId are
 * persisted, in that order, ahead of the base prop data.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using System.IO;

namespace Chasm
{
	[Category("Utility")]
    public class PropSpawner : GenericProp
    {
        /// <summary>
        /// This is the time the target has spent dead in the current cycle. It is reset only when
        /// this spawner revives the target, so time from a death ended some other way carries into
        /// the next one.
        /// </summary>
        private float _elapsed = 0;

        /// <summary>
        /// If the lookup yields null, Update does nothing for the life of this instance.
        /// </summary>
        private GenericProp prop;

        #region Defaults 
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

        #endregion

        [AllowEdit(3f)]
        public float Delay { get; set; }

        [AllowEdit(ParameterType.Prop)]
        public int TargetPropId { get; set; }

        public override void Load(BinaryReader reader)
        {
            Delay = reader.ReadSingle();
            TargetPropId = reader.ReadInt32();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(Delay);
            writer.Write(TargetPropId);

            base.Save(writer);
        }

        public override void Loaded()
        {
            base.Loaded();

            // The lookup uses whatever room is current when Loaded runs, so the target must be in
            // that room.
            prop = GlobalShare.World.CurrentRoom.GetPropById(TargetPropId);
        }


        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if(prop != null)
            {
                if (!prop.IsAlive)
                {
                    // As in GoldSpawner, the test comes before the time is added. With Delay 3 and
                    // steps of 1, the revive happens on the fifth dead Update, and _elapsed then
                    // restarts at 1 because the addition below still runs.
                    if (_elapsed > Delay)
                    {
                        _elapsed = 0;
                        // The target's Loaded runs before IsAlive is set back to true.
                        prop.Loaded();
                        prop.IsAlive = true;
                    }

                    _elapsed += elapsedTime;
                }
            }
        }
    }
}
