/*
 * Implements a door prop that, when activated, runs its open effects and moves the player to the
 * room named by this door's custom-door link in the current room. Before moving, ChangeRoom looks
 * in the overworld manager for a transition room stored under a hash of the two room ids. If one
 * exists, that room's doors are rewired: one leads on to the original destination and the other
 * leads back to this door, and the player is sent into the transition room instead.
 * ChangeRoomCallback runs after the move and calls SpawnedTo on the arrival door. SetupTransition
 * is a static variant that wires a transition room from two given links.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Linq;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Linq;

namespace Chasm
{
  [Category("Interactive")]
  public class GenericDoor : GenericPropParentRef
  {
    /// <summary>
    /// Created once in the constructor and passed to every ChangeRoom call, so the same delegate
    /// instance is reused.
    /// </summary>
    private System.Action _changeRoomCallback;
    /// <summary>
    /// Link for the room change in progress. ChangeRoomCallback reads its DestinationDoorId after
    /// the move, and SetupDoorTransition replaces it with the link into the transition room.
    /// </summary>
    private LinkDefinition _currentLink;
    /// <summary>
    /// Set by Loaded from AnimationKey, or null when there is no key; ChangeRoom, SpawnedTo, Update
    /// and Draw skip it when null.
    /// </summary>
    private Animation2D _animation;
    [AllowEdit]
    public virtual bool DisableLineConnections { get; set; }

    /// <summary>
    /// When true, ChangeRoom skips the transition-room lookup and goes straight to the linked room.
    /// SetupTransition and SetupDoorTransition set it on the doors they wire. Save does not write
    /// it.
    /// </summary>
    [AllowEdit]
    public virtual bool DisableTransitionRoom { get; set; }

    [AllowEdit(ParameterType.AnimatedSpriteList)]
    public virtual string AnimationKey { get; set; }

    [AllowEdit]
    public Vector2 AnimationOffset { get; set; }

    /// <summary>
    /// Subclasses return false to keep the player out of the DoorEntering and DoorExiting states on
    /// activation and arrival.
    /// </summary>
    public virtual bool UsePlayerDoorAnimation
    {
      get { return true; }
    }

    [JsonIgnore]
    public override Rectangle GetBorder
    {
      // Size comes from the atlas source rectangle when an atlas key is set, and from the
      // collision box otherwise; the origin is always 0,0.
      get
      {
        if ( AtlasKey != null )
        {
          // An empty source rectangle makes Initialize run before its size is read.
          if ( SourceRect.Width == 0 ||
              SourceRect.Height == 0 )
          {
            Initialize();
          }
          return new Rectangle( 0, 0, SourceRect.Width, SourceRect.Height );
        }
        return new Rectangle( 0, 0, CollisionBox.Width, CollisionBox.Height );
      }
    }

    public override bool IsCollidable
    {
      get { return false; }
    }

    public override bool IsOneWay
    {
      get { return false; }
    }

    [ScriptTrigger]
    public event System.Action OnOpen;

    [AllowEdit]
    public string ActivateSound { get; set; }

    [AllowEdit]
    public bool DrawFrame { get; set; }

    public GenericDoor()
    {
      // Every activation runs GenericDoor_OnActivate, which ends in ChangeRoom.
      OnActivate += GenericDoor_OnActivate;
      _changeRoomCallback = ChangeRoomCallback;
    }

    /// <summary>
    /// Fields are read in the order Save writes them, followed by the base data; a change to one
    /// side needs the same change on the other.
    /// </summary>
    public override void Load( BinaryReader reader )
    {
      DisableLineConnections = reader.ReadBoolean();
      ActivateSound = reader.ReadString();
      DrawFrame = reader.ReadBoolean();
      AnimationKey = reader.ReadString();
      AnimationOffset = reader.ReadVector2();
      base.Load( reader );
    }

    public override void Save( BinaryWriter writer )
    {
      writer.Write( DisableLineConnections );
      writer.Write( ActivateSound.NullCheck() );
      writer.Write( DrawFrame );
      writer.Write( AnimationKey.NullCheck() );
      writer.Write( AnimationOffset );
      base.Save( writer );
    }

    /// <summary>
    /// Wires a transition room so that one exit carries linkA and the other carries linkB. The
    /// wired doors are marked so they do not reroute again. A room with entries in both LeftDoors
    /// and RightDoors is joined to separate end rooms; any other room uses its own leftmost and
    /// rightmost doors.
    /// </summary>
    public static void SetupTransition( RoomInstance transitionRoom,
        LinkDefinition linkA,
        LinkDefinition linkB )
    {
      //if we have a left door and a right door, we are a wide room
      if ( transitionRoom.LeftDoors.Count > 0 && transitionRoom.RightDoors.Count > 0 )
      {
        int leftDoorKey = transitionRoom.LeftDoors.Keys.FirstOrDefault();
        int rightDoorKey = transitionRoom.RightDoors.Keys.FirstOrDefault();
        // The vector of the first custom door in linkA's destination room decides which pair of
        // end rooms is used.
        RoomInstance roomToEnter = GlobalShare.World.OverWorldManager.RoomInstances[linkA.DestinationRoomId];
        bool wasVertical = false;

        LinkDefinition link = roomToEnter.CustomDoors.Values.FirstOrDefault();
        // Any nonzero vertical component counts as vertical.
        if ( link.Vector.Y > 0 ) { wasVertical = true; }
        if ( link.Vector.Y < 0 ) { wasVertical = true; }

        RoomInstance leftEnd;
        RoomInstance rightEnd;
        if ( wasVertical )
        {
          // Vectors such as (1,1) or (-1,-1) take the right-bottom end as left end and the
          // left-top end as right end; (1,-1) or (-1,1) take the other pair.
          if ( ( link.Vector.X > 0 && link.Vector.Y > 0 ) ||
              ( link.Vector.X < 0 && link.Vector.Y < 0 ) )
          {
            leftEnd = GlobalShare.World.OverWorldManager.TransitionVertRightBotEnd;
            rightEnd = GlobalShare.World.OverWorldManager.TransitionVertLeftTopEnd;
          }
          else
          {
            leftEnd = GlobalShare.World.OverWorldManager.TransitionVertLeftBotEnd;
            rightEnd = GlobalShare.World.OverWorldManager.TransitionVertRightTopEnd;
          }
        }
        else
        {
          leftEnd = GlobalShare.World.OverWorldManager.TransitionLeftEnd;
          rightEnd = GlobalShare.World.OverWorldManager.TransitionRightEnd;
        }

        // The transition room's left side joins the left end's right door, and its right side
        // joins the right end's left door.
        int destDoorLeftKey = rightEnd.LeftDoors.Keys.FirstOrDefault();
        int destDoorRightKey = leftEnd.RightDoors.Keys.FirstOrDefault();

        DungeonGenerator.SetupInstanceDoors( transitionRoom, Side.Left, leftDoorKey, leftEnd, destDoorRightKey, true );
        DungeonGenerator.SetupInstanceDoors( transitionRoom, Side.Right, rightDoorKey, rightEnd, destDoorLeftKey, true );

        GenericDoor leftEndRoomDoor = null;
        GenericDoor rightEndRoomDoor = null;

        // Only the first door prop in each end room is used.
        foreach ( GenericProp prop in leftEnd.GenericProps )
        {
          if ( prop is GenericDoor && leftEndRoomDoor == null )
          {
            leftEndRoomDoor = prop as GenericDoor;
            break;
          }
        }

        foreach ( GenericProp prop in rightEnd.GenericProps )
        {
          if ( prop is GenericDoor && rightEndRoomDoor == null )
          {
            rightEndRoomDoor = prop as GenericDoor;
            break;
          }
        }

        if ( leftEndRoomDoor != null && rightEndRoomDoor != null )
        {
          leftEndRoomDoor.DisableTransitionRoom = true;
          rightEndRoomDoor.DisableTransitionRoom = true;

          // The two links go on the end rooms' doors, not on the transition room's doors.
          leftEnd.CustomDoors[leftEndRoomDoor.Id] = linkA;
          rightEnd.CustomDoors[rightEndRoomDoor.Id] = linkB;
        }
        else
        {
          ChasmGame.Consoled.AddErrorToLog( "Door missing on transition room", true );
        }
      }
      else //do a search for the right and left most doors
      {
        // Tracks the doors with the smallest and largest X. With a single door, that door is both,
        // and linkB then replaces linkA on it.
        int min = int.MaxValue;
        int max = int.MinValue;
        GenericDoor minDoor = null;
        GenericDoor maxDoor = null;
        foreach ( GenericProp prop in transitionRoom.GenericProps )
        {
          if ( prop is GenericDoor )
          {
            var door = prop as GenericDoor;
            if ( door.Position.X < min )
            {
              min = (int)door.Position.X;
              minDoor = door;
            }
            if ( door.Position.X > max )
            {
              max = (int)door.Position.X;
              maxDoor = door;
            }
          }
        }
        // Leftmost door gets linkA and rightmost gets linkB, replacing any entry already present.
        minDoor.DisableTransitionRoom = true;
        maxDoor.DisableTransitionRoom = true;
        if ( transitionRoom.CustomDoors.ContainsKey( minDoor.Id ) )
        {
          transitionRoom.CustomDoors[minDoor.Id] = linkA;
        }
        else
        {
          transitionRoom.CustomDoors.Add( minDoor.Id, linkA );
        }

        if ( transitionRoom.CustomDoors.ContainsKey( maxDoor.Id ) )
        {
          transitionRoom.CustomDoors[maxDoor.Id] = linkB;
        }
        else
        {
          transitionRoom.CustomDoors.Add( maxDoor.Id, linkB );
        }
      }
    }

    /// <summary>
    /// Called on the arrival door after a room change; grounds the player and restarts this door's
    /// animation.
    /// </summary>
    public virtual void SpawnedTo()
    {
      GlobalShare.World.SetPlayerOnGround();
      if ( _animation != null )
      {
        _animation.Play( true );
      }
    }

    /// <summary>
    /// Runs in this order: script listeners and sound, then the player's entering state, then the
    /// room change.
    /// </summary>
    internal virtual void GenericDoor_OnActivate()
    {
      if ( OnOpen != null )
      {
        OnOpen();
      }
      if ( !string.IsNullOrEmpty( ActivateSound ) )
      {
        SoundHelper.Play( ActivateSound, 0.4f, 0f );
      }

      if ( UsePlayerDoorAnimation )
      {
        GlobalShare.LocalPlayer.ChangeState( MovementState.DoorEntering );
      }
      ChangeRoom();
    }

    /// <summary>
    /// Unless transitions are disabled or no transition room matches, changes room straight through
    /// this door's link. Each transition branch returns after SetupDoorTransition; when none
    /// matches, the plain change at the end runs.
    /// </summary>
    private void ChangeRoom()
    {
      if ( _animation != null )
      {
        _animation.Play();
      }
      var currentRoom = GlobalShare.World.CurrentRoom;
      // get the link from the current rooms custom doors
      _currentLink = currentRoom.GetCustomDoor( Id );

      if ( !DisableTransitionRoom )
      {
        var manager = GlobalShare.World.OverWorldManager;
        RoomInstance destRoom = manager.RoomInstances[_currentLink.DestinationRoomId];

        // Enemies reset only when the move crosses into a different area.
        if ( currentRoom.Area != destRoom.Area )
        {
          GlobalShare.World.SpawnManager.ResetEnemies();
        }

        // Transition rooms are keyed by a hash of both room ids.
        int key = destRoom.Id.ChasmHash( currentRoom.Id );

        if ( manager.RoomTransitions.ContainsKey( key ) )
        {
          RoomInstance roomToEnter = manager.RoomTransitions[key];
          GenericDoor doorA = null;
          GenericDoor doorB = null;
          // Keeps the first two door props of the transition room.
          foreach ( GenericProp prop in roomToEnter.GenericProps )
          {
            if ( prop is GenericDoor )
            {
              if ( doorA == null )
              {
                doorA = prop as GenericDoor;
              }
              else
              {
                doorB = prop as GenericDoor;
                break;
              }
            }
          }

          bool isVertical = false;

          //go through each transition style
          if ( doorA != null && doorB != null )
          {
            if ( _currentLink.Vector.Y > 0 && roomToEnter.Template.Height > 1 )
            {
              isVertical = true;
              if ( doorA.Position.Y > doorB.Position.Y )
              {
                SetupDoorTransition( roomToEnter, doorA, doorB );
                return;
              }
              else
              {
                SetupDoorTransition( roomToEnter, doorB, doorA );
                return;
              }
            }
            else if ( _currentLink.Vector.Y < 0 && roomToEnter.Template.Height > 1 )
            {
              isVertical = true;
              if ( doorA.Position.Y < doorB.Position.Y )
              {
                SetupDoorTransition( roomToEnter, doorA, doorB );
                return;
              }
              else
              {
                SetupDoorTransition( roomToEnter, doorB, doorA );
                return;
              }
            }
            else if ( _currentLink.Vector.X < 0 )
            {
              if ( doorA.Position.X < doorB.Position.X )
              {
                SetupDoorTransition( roomToEnter, doorA, doorB );
                return;
              }
              else
              {
                SetupDoorTransition( roomToEnter, doorB, doorA );
                return;
              }
            }
            else if ( _currentLink.Vector.X > 0 )
            {
              if ( doorA.Position.X > doorB.Position.X )
              {
                SetupDoorTransition( roomToEnter, doorA, doorB );
                return;
              }
              else
              {
                SetupDoorTransition( roomToEnter, doorB, doorA );
                return;
              }
            }
          }
          else if ( roomToEnter.LeftDoors.Count > 0 && roomToEnter.RightDoors.Count > 0 )
          {
            int leftDoorKey = roomToEnter.LeftDoors.Keys.FirstOrDefault();
            int rightDoorKey = roomToEnter.RightDoors.Keys.FirstOrDefault();

            if ( _currentLink.Vector.Y > 0 )
            {
              isVertical = true;
            }
            if ( _currentLink.Vector.Y < 0 )
            {
              isVertical = true;
            }

            bool swapOrder = false;
            RoomInstance leftEnd;
            RoomInstance rightEnd;
            if ( isVertical )
            {
              if ( ( _currentLink.Vector.X > 0 && _currentLink.Vector.Y > 0 ) ||
                  ( _currentLink.Vector.X < 0 && _currentLink.Vector.Y < 0 ) )
              {
                leftEnd = GlobalShare.World.OverWorldManager.TransitionVertRightBotEnd;
                rightEnd = GlobalShare.World.OverWorldManager.TransitionVertLeftTopEnd;
                swapOrder = true;
              }
              else
              {
                leftEnd = GlobalShare.World.OverWorldManager.TransitionVertLeftBotEnd;
                rightEnd = GlobalShare.World.OverWorldManager.TransitionVertRightTopEnd;
              }
            }
            else
            {
              leftEnd = GlobalShare.World.OverWorldManager.TransitionLeftEnd;
              rightEnd = GlobalShare.World.OverWorldManager.TransitionRightEnd;
            }

            int destDoorLeftKey = rightEnd.LeftDoors.Keys.FirstOrDefault();
            int destDoorRightKey = leftEnd.RightDoors.Keys.FirstOrDefault();

            DungeonGenerator.SetupInstanceDoors( roomToEnter, Side.Left, leftDoorKey, leftEnd, destDoorRightKey, true );
            DungeonGenerator.SetupInstanceDoors( roomToEnter, Side.Right, rightDoorKey, rightEnd, destDoorLeftKey, true );

            // After joining, the diagonal pair is swapped, so the door search and link assignment
            // below use the exchanged rooms.
            if ( swapOrder )
            {
              RoomInstance temp = rightEnd; rightEnd = leftEnd; leftEnd = temp;
            }

            // doorA and doorB become the first door in each end room, unless doorA was already set
            // from the transition room above.
            foreach ( GenericProp prop in leftEnd.GenericProps )
            {
              if ( prop is GenericDoor && doorA == null )
              {
                doorA = prop as GenericDoor;
                break;
              }
            }

            foreach ( GenericProp prop in rightEnd.GenericProps )
            {
              if ( prop is GenericDoor && doorB == null )
              {
                doorB = prop as GenericDoor;
                break;
              }
            }

            if ( ( doorA != null && doorB != null ) )
            {
              // Moving left or down enters at the right end's door and leaves onward through the
              // left end's door; the player spawns at the bottom centre of the entry door.
              if ( ( !isVertical && _currentLink.Vector.X < 0 ) || _currentLink.Vector.Y > 0 )
              {
                var newLink = new LinkDefinition();
                newLink.DestinationDoorId = doorB.Id;
                newLink.DestinationRoomId = rightEnd.Id;
                newLink.SpawnPoint = new Vector2( doorB.Bounds.Center.X, doorB.Bounds.Bottom );
                SetupDoorTransition( leftEnd, rightEnd, doorA, doorB, newLink );
                return;
              }
              else if ( ( !isVertical && _currentLink.Vector.X > 0 ) || _currentLink.Vector.Y < 0 )
              {
                var newLink = new LinkDefinition();
                newLink.DestinationDoorId = doorA.Id;
                newLink.DestinationRoomId = leftEnd.Id;
                newLink.SpawnPoint = new Vector2( doorA.Bounds.Center.X, doorA.Bounds.Bottom );
                SetupDoorTransition( rightEnd, leftEnd, doorB, doorA, newLink );
                return;
              }
            }
            else
            {
              ChasmGame.Consoled.AddErrorToLog( "Door missing on transition room", true );
            }
          }
        }
      }
      // Reached when transitions are off, no transition room exists, or no branch above returned.
      GlobalShare.World.ChangeRoom( _currentLink, FadeType.Circle, 0, 0.2f, _changeRoomCallback );
    }

    /// <summary>
    /// Only a destination door with a custom-door entry in the new room gets SpawnedTo and, if it
    /// uses the player animation, the exiting state.
    /// </summary>
    private void ChangeRoomCallback()
    {
      // now activate the new door on the intended source
      if ( GlobalShare.World.CurrentRoom.CustomDoors.ContainsKey( _currentLink.DestinationDoorId ) )
      {
        var door = GlobalShare.World.CurrentRoom.GetPropById( _currentLink.DestinationDoorId ) as GenericDoor;
        if ( door != null )
        {
          door.SpawnedTo();
          if ( door.UsePlayerDoorAnimation )
          {
            GlobalShare.LocalPlayer.ChangeState( MovementState.DoorExiting );
          }
        }
      }
    }

    public override void Loaded()
    {
      base.Loaded();
      if ( AnimationKey.IsNullOrEmpty() == false )
      {
        _animation = Database.GetAnimationPooled( AnimationKey, false );
      }
      else
      {
        _animation = null;
      }
    }
    public override void Update( float elapsedTime )
    {
      base.Update( elapsedTime );
      if ( _animation != null )
      {
        _animation.Update( elapsedTime );
      }
    }

    /// <summary>
    /// Both doors are in the same room; the player spawns at doorB's top centre, which is its
    /// Position plus half its width.
    /// </summary>
    private void SetupDoorTransition( RoomInstance destination, GenericDoor doorA, GenericDoor doorB )
    {
      LinkDefinition newLink = new LinkDefinition();
      newLink.DestinationDoorId = doorB.Id;
      newLink.DestinationRoomId = destination.Id;
      newLink.SpawnPoint = doorB.Position + new Vector2( doorB.Bounds.Width / 2, 0 );
      SetupDoorTransition( destination, destination, doorA, doorB, newLink );
    }

    /// <summary>
    /// doorA gets the original link onward and doorB a link back to this door; the player then
    /// moves through newLink. Both doors are marked, so using them later goes straight to their
    /// links instead of looking up another transition room.
    /// </summary>
    private void SetupDoorTransition( RoomInstance destinationA, RoomInstance destinationB, GenericDoor doorA, GenericDoor doorB, LinkDefinition newLink )
    {
      doorA.DisableTransitionRoom = true;
      doorB.DisableTransitionRoom = true;
      destinationA.CustomDoors[doorA.Id] = _currentLink;
      // CurrentRoom is still the origin room here because ChangeRoom is only called below.
      destinationB.CustomDoors[doorB.Id] = new LinkDefinition()
      {
        DestinationDoorId = Id,
        DestinationRoomId = GlobalShare.World.CurrentRoom.Id,
        SpawnPoint = Position + new Vector2( Bounds.Width / 2, 0 )
      };
      // Replacing _currentLink makes ChangeRoomCallback look for doorB after arrival.
      _currentLink = newLink;
      GlobalShare.World.ChangeRoom( _currentLink, FadeType.Circle, 0, 0.2f, _changeRoomCallback );
    }

    public override void Draw( SpriteBatch sb )
    {
      // Outline of four one-pixel fuchsia lines along the edges of Bounds.
      if ( DrawFrame )
      {
        sb.Draw( GlobalShare.WhitePixel, new Rectangle( Bounds.X, Bounds.Y, 1, Bounds.Height ), Color.Fuchsia );
        sb.Draw( GlobalShare.WhitePixel, new Rectangle( Bounds.X, Bounds.Y, Bounds.Width, 1 ), Color.Fuchsia );
        sb.Draw( GlobalShare.WhitePixel, new Rectangle( Bounds.Right - 1, Bounds.Y, 1, Bounds.Height ), Color.Fuchsia );
        sb.Draw( GlobalShare.WhitePixel, new Rectangle( Bounds.X, Bounds.Bottom - 1, Bounds.Width, 1 ), Color.Fuchsia );
      }
      if ( IsAlive )
      {
        if ( AtlasKey != null && AtlasTexture != null )
        {
          // Position is truncated to whole pixels for the atlas sprite.
          sb.Draw( AtlasTexture.Texture, new Vector2( (int)Position.X, (int)Position.Y ), SourceRect, Color.White );
        }
        if ( _animation != null )
        {
          _animation.Draw( sb, Position.Add( AnimationOffset ), FlipTexture, 0, Color.White );
        }
      }
      if ( GlobalShare.Debug )
      {
        DrawDebug( sb );
      }
    }
  }
}
