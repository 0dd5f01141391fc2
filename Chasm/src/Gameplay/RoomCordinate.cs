/*
 * Identifies a room cell by id and X, Y, compared field by field and stored as three 32-bit
 * integers in Id, X, Y order.
 */
using System;
using System.IO;

namespace Chasm.Gameplay
{
	public struct RoomCordinate : IEquatable<RoomCordinate>
	{
		public int Id;
		public int X;
		public int Y;

		public RoomCordinate( int id, int x, int y )
		{
			Id = id;
			X = x;
			Y = y;	
		}

		public bool Equals( RoomCordinate other )
		{
			return Id == other.Id && X == other.X && Y == other.Y;
		}

		public override int GetHashCode( )
		{
			// Folds each field into the 17/23 multiply-add hash; unchecked lets overflow wrap
			// instead of throwing.
			unchecked
			{
				int hash = 17;
				hash = hash * 23 + Id.GetHashCode( );
				hash = hash * 23 + X.GetHashCode( );
				hash = hash * 23 + Y.GetHashCode( );
				return hash;
			}
		}

		public static RoomCordinate Load( BinaryReader read )
		{
			return new RoomCordinate( read.ReadInt32( ), read.ReadInt32( ), read.ReadInt32( ) );
		}

		public void Save( BinaryWriter writer )
		{
			writer.Write( Id );
			writer.Write( X );
			writer.Write( Y );
		}
	}
}
