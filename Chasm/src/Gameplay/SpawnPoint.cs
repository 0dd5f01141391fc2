/*
 * Describes where and how one prop spawns, as a value type with field-by-field equality and a
 * matching hash, so two copies compare equal when all five fields match. Load and Save read and
 * write the fields in the same fixed order, with the spawn type stored as its enum name.
 */
using System.IO;
using Microsoft.Xna.Framework;
using welsalor.common;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Describes a spawn for a prop. 
    /// </summary>
    public struct SpawnPoint
    {
        /// <summary>
        /// The default value: null strings, a zero position, FlipX false and the enum's zero value.
        /// </summary>
        public static SpawnPoint Empty = new SpawnPoint();

        /// <summary>
        /// Describes if the prop should be flipped on the x axis
        /// </summary>
        public bool FlipX;
        /// <summary>
        /// Used as a key to identify the prop
        /// </summary>
        public string Id;

        public Vector2 Position;

        /// <summary>
        /// Key for retrieving or saving data about this prop.
        /// </summary>
        public string SaveKey;
        public SpawnType SpawnType;

        public SpawnPoint(string id, Vector2 position, SpawnType spawnType, string saveKey)
        {
            Id = id;
            Position = position;
            SpawnType = spawnType;
            SaveKey = saveKey;
            FlipX = false;
        }

        public SpawnPoint(string id, Vector2 position, SpawnType spawnType, string saveKey,bool flipX)
        {
            Id = id;
            Position = position;
            SpawnType = spawnType;
            SaveKey = saveKey;
            FlipX = flipX;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is SpawnPoint && Equals((SpawnPoint) obj);
        }

        /// <summary>
        /// Combines all five fields that Equals compares, so equal points always hash alike;
        /// unchecked lets the multiplications by 397 wrap instead of throwing, whatever the
        /// project's overflow setting.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int) SpawnType;
                hashCode = (hashCode*397) ^ Position.GetHashCode();
                hashCode = (hashCode*397) ^ (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SaveKey != null ? SaveKey.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ FlipX.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(SpawnPoint other)
        {
            return SpawnType == other.SpawnType && Position.Equals(other.Position) && string.Equals(Id, other.Id)
                   && string.Equals(SaveKey, other.SaveKey) && FlipX.Equals(other.FlipX);
        }


        /// <summary>
        /// Reading a type name that is not a SpawnType member makes Enum.Parse throw.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            FlipX = reader.ReadBoolean();
            Id = reader.ReadString();
            Position = reader.ReadVector2();
            SaveKey = reader.ReadString();
            SpawnType = (SpawnType) System.Enum.Parse(typeof (SpawnType),reader.ReadString());
        }

        /// <summary>
        /// Id must not be null here, since BinaryWriter.Write(string) rejects null; SaveKey goes
        /// through NullCheck before it is written.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(FlipX);
            writer.Write(Id);
            writer.Write(Position);
            writer.Write(SaveKey.NullCheck());
            writer.Write(SpawnType.ToString());
        }
    }
}
