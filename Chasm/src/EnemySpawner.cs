/*
 * Keeps one enemy of the editor-chosen EnemyType present at the spawner's position. Each Update
 * checks the tracked enemy and asks the world's SpawnManager for a new one when there is none or
 * the last one is no longer alive. The type is persisted as its name string ahead of the base prop
 * data. Loaded forgets the tracked enemy, so a fresh one spawns after a reload.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using System;
using System.IO;

namespace Chasm
{
    [Category("Utility")]
    public class EnemySpawner : GenericProp
    {
        /// <summary>
        /// This is the enemy from the most recent spawn. It is not serialized and is reset to null
        /// in Loaded.
        /// </summary>
        [welsalor.common.JsonIgnoreAttribute]
        private Chasm.Gameplay.Enemy _enemy;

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

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get
            {
                return new Microsoft.Xna.Framework.Rectangle(0, 0, 16, 16);
            }
        }

        public override string AtlasKey { get; set; }

        #endregion

        [AllowEdit(ParameterType.EnemyType)]
        public Type EnemyType { get; set; }

        public override void Loaded()
        {
            base.Loaded();

            _enemy = null;
        }

        public override void Save(BinaryWriter writer)
        {
            // A null type is written as an empty string. The field must come before base data so
            // that Load reads it in the same order.
            writer.Write(EnemyType?.ToString() ?? string.Empty);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            // Type.GetType yields null for names it cannot resolve, which leaves Update doing
            // nothing.
            EnemyType = Type.GetType(reader.ReadString());
            base.Load(reader);
        }

        /// <summary>
        /// This override does not call base.Update.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            if (EnemyType != null)
            {
                // A replacement spawns on the same frame the previous enemy stops being alive,
                // with no delay.
                if (_enemy == null || !_enemy.IsAlive)
                {
                    var info = new Chasm.Gameplay.EnemyInfo();
                    info.SpawnPosition = this.Position;
                    info.EnemyType = EnemyType;

                    _enemy = GlobalShare.World.SpawnManager.Spawn(info);
                }
            }
        }
    }
}
