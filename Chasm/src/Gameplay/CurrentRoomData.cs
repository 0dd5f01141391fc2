/*
 * Records a room id and the links leaving its left and right exits, filled from the over-world
 * room table and stored as binary in the order Id, left link, right link.
 */
using System.IO;
using System.Linq;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay
{
	public class CurrentRoomData
	{
		public int Id;
		public LinkDefinition LeftDestId;
		public LinkDefinition RightDestId;

		public void Load( BinaryReader reader )
		{
			Id = reader.ReadInt32( );
			LeftDestId = new LinkDefinition( );
			LeftDestId.Load( reader );
			RightDestId = new LinkDefinition( );
			RightDestId.Load( reader );
		}

		public void Save( BinaryWriter writer )
		{
			writer.Write( Id );
			LeftDestId.Save( writer );
			RightDestId.Save( writer );
		}


		/// <summary>
		/// Transition rooms with left doors take each side's first door and store the first
		/// custom-door link of that door's destination room; a known room that is not a transition
		/// changes only Id and keeps the previous links.
		/// </summary>
		public void SetData( int roomid )
		{
			Id = roomid;
			if( GlobalShare.World.OverWorldManager.RoomInstances.ContainsKey( roomid ) )
			{
				RoomInstance rinst = GlobalShare.World.OverWorldManager.RoomInstances[ roomid ];
				if( rinst.IsRoomTransition )
				{
					if( rinst.LeftDoors.Count > 0 )
					{
						RoomInstance roomleft = GlobalShare.World.OverWorldManager.RoomInstances[ rinst.LeftDoors[ 0 ].DestinationRoomId ];
						RoomInstance roomright = GlobalShare.World.OverWorldManager.RoomInstances[ rinst.RightDoors[ 0 ].DestinationRoomId ];
						LeftDestId = roomleft.CustomDoors.Values.FirstOrDefault( );
						RightDestId = roomright.CustomDoors.Values.FirstOrDefault( );
					}
					else
					{
						// The extreme starting values make the first door both left and right;
						// doors at X 40, 200 and 120 end with left at 40 and right at 200.
						int xmin = int.MaxValue;
						int xmax = int.MinValue;
						GenericDoor left = null;
						GenericDoor right = null;
						foreach( GenericProp prop in rinst.GenericProps )
						{
							if( prop is GenericDoor )
							{
								GenericDoor door = prop as GenericDoor;
								if( door.Position.X < xmin )
								{
									xmin = ( int )door.Position.X;
									left = door;
								}
								if( door.Position.X > xmax )
								{
									xmax = ( int )door.Position.X;
									right = door;
								}
							}
						}
						var linkleft = rinst.CustomDoors[ left.Id ];
						var linkright = rinst.CustomDoors[ right.Id ];

						LeftDestId = linkleft;
						RightDestId = linkright;
					}
				}
			}
			else
			{
				// Unknown ids reset to 0 with empty links, so Save still has both links to write.
				Id = 0;
				LeftDestId = new LinkDefinition( );
				RightDestId = new LinkDefinition( );
			}
		}
	}
}
