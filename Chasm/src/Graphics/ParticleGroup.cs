namespace Chasm.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A named particle effect: emitters started together, plus timed key frames (sounds) that
    /// ParticleEngine fires while the effect runs. Loaded from Content/databases/particles.json.bin.
    /// </summary>
    public class ParticleGroup
    {
        /// <summary>
        /// A key frame of the group: after Time seconds a Sound frame plays the sound Key; a
        /// Refrence frame only marks the time.
        /// </summary>
        public class KeyFramePreset
        {
            public float Time;
            public KeyFrameType Type;
            public string Key;
            /// <summary>
            /// What the frame does; built by ParticleGroup.Intialize.
            /// </summary>
            [welsalor.common.JsonIgnore]
            public Action Action;
        }

        public List<ParticlePresets> Presets = new List<ParticlePresets>();
        public List<KeyFramePreset> KeyFramePresets = new List<KeyFramePreset>();

        /// <summary>
        /// Restarts the emitters until the group is stopped.
        /// </summary>
        public bool Loop;
        /// <summary>
        /// Keeps running while the world is frozen (menus, level-up).
        /// </summary>
        public bool UIElement;
        /// <summary>
        /// Drawn in front of the room instead of behind it.
        /// </summary>
        public bool IsForeground;

        /// <summary>
        /// Reads bool Loop, bool UIElement, bool IsForeground, int32 emitter count and each
        /// ParticlePresets, then int32 key frame count and per key frame float Time, int32
        /// KeyFrameType and string Key.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Loop = reader.ReadBoolean();
            UIElement = reader.ReadBoolean();
            IsForeground = reader.ReadBoolean();

            int count = reader.ReadInt32();
            Presets = new List<ParticlePresets>(count);
            for (int i = 0; i < count; i++)
            {
                var preset = new ParticlePresets();
                preset.Load(reader);
                Presets.Add(preset);
            }

            count = reader.ReadInt32();
            KeyFramePresets = new List<KeyFramePreset>(count);
            for (int i = 0; i < count; i++)
            {
                KeyFramePresets.Add(new KeyFramePreset
                {
                    Time = reader.ReadSingle(),
                    Type = (KeyFrameType)reader.ReadInt32(),
                    Key = reader.ReadString()
                });
            }
        }

        /// <summary>
        /// Builds each key frame's action.
        /// </summary>
        public void Intialize()
        {
            foreach (KeyFramePreset frame in KeyFramePresets)
            {
                string key = frame.Key;
                if (frame.Type == KeyFrameType.Sound)
                    frame.Action = () => SoundHelper.Play(key);
                else
                    frame.Action = () => { };
            }
        }
    }
}
