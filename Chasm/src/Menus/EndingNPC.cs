/*
 * Drives an ending-scene character. Its animation key comes from IdleAnimation until Cheer
 * switches it to CheerAnimation, and when UnlockKey is set the prop shows only if the world save
 * holds that flag.
 */
namespace Chasm.Menus
{
    using System.IO;
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting.Attributes;

    [Category("Special")]
    public class EndingNPC : AnimatedProp
    {
        [AllowEdit]
        public string UnlockKey { get; set; }

        [AllowEdit]
        public string IdleAnimation { get; set; }

        [AllowEdit]
        public string CheerAnimation { get; set; }

        private bool isCheering;

        /// <summary>
        /// Computed from the cheering flag, so the key that AnimatedProp.Load stores is ignored.
        /// </summary>
        public override string AnimationKey => isCheering ? CheerAnimation : IdleAnimation;

        public override void Loaded()
        {
            base.Loaded();
            if (!string.IsNullOrEmpty(UnlockKey))
            {
                // Runs after base.Loaded has built the idle animation; an empty UnlockKey keeps
                // the loaded IsAlive value.
                IsAlive = GlobalShare.WorldSaveState.GetBoolValue(UnlockKey);
            }
        }

        /// <summary>
        /// Forced to true, so the idle animation starts at load whatever value was saved.
        /// </summary>
        public override bool PlayOnStart => true;

        /// <summary>
        /// Own fields come before AnimatedProp's, mirroring Save.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            UnlockKey = reader.ReadString();
            IdleAnimation = reader.ReadString();
            CheerAnimation = reader.ReadString();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(UnlockKey.NullCheck());
            writer.Write(IdleAnimation.NullCheck());
            writer.Write(CheerAnimation.NullCheck());
            base.Save(writer);
        }

        /// <summary>
        /// Does nothing while hidden or when no cheer animation is set. Otherwise it sets the flag
        /// so AnimationKey returns the cheer key, then builds and plays that animation.
        /// </summary>
        public void Cheer()
        {
            if (!IsAlive)
            {
                return;
            }
            if (string.IsNullOrEmpty(CheerAnimation))
            {
                return;
            }
            isCheering = true;
            InitializeAnimation(AnimationKey, true);
        }
    }
}
