/*
 * Holds one sound cue's name, pitch range and volume, saved and loaded as name, maximum pitch,
 * minimum pitch, then volume.
 */
namespace Chasm.Graphics
{
    using System.IO;

    public struct SoundEvent
    {
        public string Name;
        public float PitchMax;
        public float PitchMin;
        public float Volume;

        /// <summary>
        /// Takes the maximum pitch first; the name starts as an empty string.
        /// </summary>
        public SoundEvent(float pMax, float pMin, float volume)
        {
            Name = string.Empty;
            PitchMax = pMax;
            PitchMin = pMin;
            Volume = volume;
        }

        public void Load(BinaryReader reader)
        {
            this.Name = reader.ReadString();
            this.PitchMax = reader.ReadSingle();
            this.PitchMin = reader.ReadSingle();
            this.Volume = reader.ReadSingle();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(this.Name);
            writer.Write(this.PitchMax);
            writer.Write(this.PitchMin);
            writer.Write(this.Volume);
        }
    }
}
