namespace Chasm.Graphics
{
    using System.IO;
    using Microsoft.Xna.Framework;
    using welsalor.common;

    /// <summary>
    /// The settings of one emitter in a ParticleGroup: what a particle looks like, where and how
    /// often it is released, and how it moves, turns, scales and changes colour over its life.
    /// Angles are in radians, speeds in pixels per second.
    /// </summary>
    public class ParticlePresets
    {
        public enum ParticleTypes
        {
            Pixel,
            Texture,
            Animation
        }

        public enum EmitterTypes
        {
            /// <summary>
            /// Released at the spawn position.
            /// </summary>
            Point,
            /// <summary>
            /// Released anywhere in Box, placed at the spawn position.
            /// </summary>
            Box
        }

        public enum DirectionTypes
        {
            /// <summary>
            /// Any direction.
            /// </summary>
            Uniform,
            /// <summary>
            /// Within RandDirection, or around the emitter's own direction with
            /// UseCustomDirection.
            /// </summary>
            Direction
        }

        public enum ShardTypes
        {
            None,
            Bisect,
            Random
        }

        public enum LoopTypes
        {
            /// <summary>
            /// Loops when its group loops.
            /// </summary>
            None,
            /// <summary>
            /// Runs once even in a looping group.
            /// </summary>
            Once
        }

        public enum SubSystemBehaviour
        {
            None,
            /// <summary>
            /// Starts the group SubSystemKey where a particle hits a wall.
            /// </summary>
            OnHit
        }

        public enum ColorModes
        {
            /// <summary>
            /// StartColor faded by the opacity.
            /// </summary>
            Fixed,
            /// <summary>
            /// StartColor to EndColor along ColorOverlife.
            /// </summary>
            OverTime
        }

        /// <summary>
        /// Atlas image (Texture) or animation (Animation) key; null draws a white pixel.
        /// </summary>
        public string AtlasKey;
        public ParticleTypes ParticleType;
        public EmitterTypes EmitterType;
        public DirectionTypes DirectionType;
        public ShardTypes ShardType;
        public LoopTypes LoopType;
        public SubSystemBehaviour SubBehaviour;
        public string SubSystemKey;
        public ColorModes ColorMode;

        public Vector2 Offset;
        public Rectangle Box;
        public bool HasSubRect;
        public Rectangle SubRect;

        /// <summary>
        /// Seconds before the first release.
        /// </summary>
        public float Delay;
        /// <summary>
        /// Particles per second; 0 releases them all at once.
        /// </summary>
        public float ReleaseRate;
        public RandMinMax RandParticleCount;
        public RandMinMax RandParticleLife;

        public RandMinMax RandDirection;
        public bool UseCustomDirection;
        /// <summary>
        /// Width of the cone around the emitter's own direction, in radians.
        /// </summary>
        public float DirectionSpread;
        public RandMinMax RandReleaseDistance;

        public RandMinMax RandVelocityX;
        public RandMinMax RandVelocityY;
        /// <summary>
        /// Added to the vertical speed every update.
        /// </summary>
        public float Gravity;
        /// <summary>
        /// Taken from the horizontal speed every update.
        /// </summary>
        public float AirResistance;
        public bool IsCollidable;
        /// <summary>
        /// Speed factor on a bounce, negative to turn back (e.g. -0.3).
        /// </summary>
        public float Resitution;

        public RandMinMax RandRotation;
        public RandMinMax RandRotationSpeed;
        public RandMinMax RandScale;
        public RandMinMax RandOpacity;

        public Color StartColor;
        public Color EndColor;
        /// <summary>
        /// Percent by which a particle's colours are shifted at random.
        /// </summary>
        public float ColorRandom;

        public Curve SizeOverLife;
        public Curve OpacityOverlife;
        public Curve ColorOverlife;

        /// <summary>
        /// The most particles one release gives, which is also the number of pieces a shard
        /// emitter cuts its sprite into.
        /// </summary>
        public int ParticleCount => (int)RandParticleCount.Max;

        /// <summary>
        /// The range of directions spread wide centred on direction.
        /// </summary>
        public static RandMinMax GetDirectionSpread(float spread, float direction)
        {
            return new RandMinMax(direction - spread / 2f, direction + spread / 2f);
        }

        /// <summary>
        /// Reads, in order: string AtlasKey ("" for none); int32 ParticleType, EmitterType,
        /// DirectionType, ShardType, LoopType, SubBehaviour; string SubSystemKey; int32 ColorMode;
        /// float Offset.X, Offset.Y; int32 Box X, Y, W, H; bool HasSubRect; int32 SubRect X, Y, W,
        /// H; float Delay, ReleaseRate; then min/max float pairs ParticleCount, ParticleLife,
        /// Direction; bool UseCustomDirection; float DirectionSpread; pair ReleaseDistance; pairs
        /// VelocityX, VelocityY; float Gravity, AirResistance; bool IsCollidable; float
        /// Resitution; pairs Rotation, RotationSpeed, Scale, Opacity; uint StartColor, EndColor
        /// (packed RGBA); float ColorRandom; curves SizeOverLife, OpacityOverlife, ColorOverlife
        /// (int32 key count, then float position and float value per key).
        /// </summary>
        public void Load(BinaryReader reader)
        {
            AtlasKey = ReadKey(reader);
            ParticleType = (ParticleTypes)reader.ReadInt32();
            EmitterType = (EmitterTypes)reader.ReadInt32();
            DirectionType = (DirectionTypes)reader.ReadInt32();
            ShardType = (ShardTypes)reader.ReadInt32();
            LoopType = (LoopTypes)reader.ReadInt32();
            SubBehaviour = (SubSystemBehaviour)reader.ReadInt32();
            SubSystemKey = ReadKey(reader);
            ColorMode = (ColorModes)reader.ReadInt32();

            Offset = reader.ReadVector2();
            Box = reader.ReadRectangle();
            HasSubRect = reader.ReadBoolean();
            SubRect = reader.ReadRectangle();

            Delay = reader.ReadSingle();
            ReleaseRate = reader.ReadSingle();
            RandParticleCount = ReadRange(reader);
            RandParticleLife = ReadRange(reader);
            RandDirection = ReadRange(reader);
            UseCustomDirection = reader.ReadBoolean();
            DirectionSpread = reader.ReadSingle();
            RandReleaseDistance = ReadRange(reader);
            RandVelocityX = ReadRange(reader);
            RandVelocityY = ReadRange(reader);
            Gravity = reader.ReadSingle();
            AirResistance = reader.ReadSingle();
            IsCollidable = reader.ReadBoolean();
            Resitution = reader.ReadSingle();
            RandRotation = ReadRange(reader);
            RandRotationSpeed = ReadRange(reader);
            RandScale = ReadRange(reader);
            RandOpacity = ReadRange(reader);

            StartColor = new Color(reader.ReadUInt32());
            EndColor = new Color(reader.ReadUInt32());
            ColorRandom = reader.ReadSingle();
            SizeOverLife = ReadCurve(reader);
            OpacityOverlife = ReadCurve(reader);
            ColorOverlife = ReadCurve(reader);
        }

        private static string ReadKey(BinaryReader reader)
        {
            string key = reader.ReadString();
            return key.Length == 0 ? null : key;
        }

        private static RandMinMax ReadRange(BinaryReader reader)
        {
            float min = reader.ReadSingle();
            return new RandMinMax(min, reader.ReadSingle());
        }

        /// <summary>
        /// Values between keys are interpolated in straight lines.
        /// </summary>
        private static Curve ReadCurve(BinaryReader reader)
        {
            var curve = new Curve();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                float position = reader.ReadSingle();
                curve.Keys.Add(new CurveKey(position, reader.ReadSingle()));
            }
            curve.ComputeTangents(CurveTangent.Linear);
            return curve;
        }
    }
}
