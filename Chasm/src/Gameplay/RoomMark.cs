/*
 * Stores a pair of byte coordinates, each limited to 0 to 255, saved and loaded as two bytes with
 * X first.
 */
using System.IO;

namespace Chasm.Gameplay
{
	public struct RoomMark
	{
		public byte X;
		public byte Y;

		public RoomMark( byte x, byte y)
		{
			X = x;
			Y = y;	
		}

		public static RoomMark Load( BinaryReader read )
		{
			return new RoomMark( read.ReadByte( ), read.ReadByte( ) );
		}

		public void Save( BinaryWriter writer )
		{
			writer.Write( X );
			writer.Write( Y );
		}
	}
}
