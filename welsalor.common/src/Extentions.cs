using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace welsalor.common
{
    /// <summary>
    /// Extension helpers for strings, vectors, string builders and the binary save format.
    /// </summary>
    public static class Extentions
    {
        /// <summary>
        /// Returns the string, or an empty one for null, so it can be handed to BinaryWriter.Write.
        /// </summary>
        public static string NullCheck(this string s)
        {
            return s ?? string.Empty;
        }

        public static float DotProduct(this Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// Binary format: X then Y as singles. ReadVector2 reads it back.
        /// </summary>
        public static void Write(this Vector2 v, BinaryWriter writer)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
        }

        public static void Write(this BinaryWriter writer, Vector2 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
        }

        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector2(x, y);
        }

        /// <summary>
        /// Appends the digits of an int one char at a time, so no string is allocated.
        /// </summary>
        public static StringBuilder AppendWithoutGarbage(this StringBuilder sb, int value)
        {
            if (value < 0)
            {
                sb.Append('-');
                // Widened first so int.MinValue can be negated.
                AppendDigits(sb, -(long)value);
            }
            else
            {
                AppendDigits(sb, value);
            }
            return sb;
        }

        /// <summary>
        /// Appends a float with a fixed number of decimals, truncated, e.g. 59.876 with 2 gives
        /// "59.87".
        /// </summary>
        public static StringBuilder AppendWithoutGarbage(this StringBuilder sb, float value, int decimalCount)
        {
            if (value < 0)
            {
                sb.Append('-');
                value = -value;
            }
            long whole = (long)value;
            AppendDigits(sb, whole);
            if (decimalCount > 0)
            {
                sb.Append('.');
                float fraction = value - whole;
                for (int i = 0; i < decimalCount; i++)
                {
                    fraction *= 10;
                    int digit = (int)fraction;
                    sb.Append((char)('0' + digit));
                    fraction -= digit;
                }
            }
            return sb;
        }

        private static void AppendDigits(StringBuilder sb, long value)
        {
            long divisor = 1;
            while (value / divisor >= 10)
            {
                divisor *= 10;
            }
            while (divisor > 0)
            {
                sb.Append((char)('0' + (value / divisor) % 10));
                divisor /= 10;
            }
        }

        /// <summary>
        /// Binary format of a script value: a TypeCode byte, then the value (nothing for null).
        /// Types other than bool, int, long, float, double and string are written as their text.
        /// </summary>
        public static void WriteObject(BinaryWriter writer, object value)
        {
            var code = value == null ? TypeCode.Empty : Convert.GetTypeCode(value);
            switch (code)
            {
                case TypeCode.Empty:
                case TypeCode.Boolean:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                    break;
                default:
                    code = TypeCode.String;
                    break;
            }
            writer.Write((byte)code);
            switch (code)
            {
                case TypeCode.Boolean:
                    writer.Write((bool)value);
                    break;
                case TypeCode.Int32:
                    writer.Write((int)value);
                    break;
                case TypeCode.Int64:
                    writer.Write((long)value);
                    break;
                case TypeCode.Single:
                    writer.Write((float)value);
                    break;
                case TypeCode.Double:
                    writer.Write((double)value);
                    break;
                case TypeCode.String:
                    writer.Write(value.ToString());
                    break;
            }
        }

        public static object ReadObject(BinaryReader reader)
        {
            var code = (TypeCode)reader.ReadByte();
            switch (code)
            {
                case TypeCode.Empty:
                    return null;
                case TypeCode.Boolean:
                    return reader.ReadBoolean();
                case TypeCode.Int32:
                    return reader.ReadInt32();
                case TypeCode.Int64:
                    return reader.ReadInt64();
                case TypeCode.Single:
                    return reader.ReadSingle();
                case TypeCode.Double:
                    return reader.ReadDouble();
                case TypeCode.String:
                    return reader.ReadString();
                default:
                    throw new InvalidDataException("Unknown object type code " + (int)code);
            }
        }

        /// <summary>
        /// An Int32 count (-1 for a null array), then each value as WriteObject writes it.
        /// </summary>
        public static void WriteObjects(BinaryWriter writer, object[] values)
        {
            if (values == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                WriteObject(writer, values[i]);
            }
        }

        public static object[] ReadObjects(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                return null;
            }
            var values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = ReadObject(reader);
            }
            return values;
        }
    }
}
