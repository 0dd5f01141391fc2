/*
 * A solid platform prop that carries bodies sideways. Bodies registered through AddRider are
 * pushed by a fixed horizontal velocity on every Update, and the local player is pushed out
 * whenever it overlaps Bounds. Initialize must run before Update, because it builds the rider
 * lists, the velocity and the plate positions. Loaded must also run before Update and Draw,
 * because it fetches the three belt animations. Removal is deferred: RemoveRider only queues a
 * body, and Update drops it after five more pushes.
 */
#region using

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

#endregion using

namespace Chasm.Gameplay
{
  [Category( "Platforming" )]
  public class Conveyor : GenericProp, IRideController
  {
    /// <summary>
    /// Bodies pushed each Update. RidersToRemove and RidersToRemoveCount are parallel lists, and
    /// count j is how many pushes queued body j has had since it was queued.
    /// </summary>
    private List<Body> Riders;
    private List<Body> RidersToRemove;
    private List<int> RidersToRemoveCount;

    #region Animation

    public Animation2D prop_conveyorbelt_left;
    public Animation2D prop_conveyorbelt_right;
    public Animation2D prop_conveyorbelt_tile;

    #endregion Animation

    private Vector2 _velocity;
    private List<float> _pointsList;

    [AllowEdit( ConveyorDirection.Left )]
    public ConveyorDirection ConveyorDirection { get; set; }
    [AllowEdit( 0.5f )]
    public float Speed { get; set; }

    /// <summary>
    /// Load must read back in this order: the direction by enum name, then Speed, then the base
    /// data.
    /// </summary>
    public override void Save( BinaryWriter writer ) {
      writer.Write( this.ConveyorDirection.ToString() );
      writer.Write( Speed );
      base.Save( writer );
    }

    public override void Load( BinaryReader reader ) {
      ConveyorDirection = ( ConveyorDirection )System.Enum.Parse( typeof( ConveyorDirection ), reader.ReadString() );
      Speed = reader.ReadSingle();
      base.Load( reader );
    }

    private float _conveyorPlateWidth = 3f;
    public Vector2 Velocity
    {
      get { return _velocity; }
      set { _velocity = value; }
    }

    public override bool IsCollidable
    {
      get { return true; }
    }

    public override bool IsOneWay
    {
      get { return false; }
    }

    public override bool EnemyActivated
    {
      get { return true; }
    }

    public override bool IgnoreBody
    {
      get { return true; }
    }

    #region Overrides

    public override void Initialize() {
      // The collision box is offset from Position; plates, push-out and Draw all use these bounds.
      Bounds = new Rectangle( ( int )Position.X + CollisionBox.X, ( int )Position.Y + CollisionBox.Y, CollisionBox.Width, CollisionBox.Height );

      // Lists are created once and emptied on later calls, so re-initializing drops every rider,
      // queued or not.
      if ( Riders == null ) {
        Riders = new List<Body>();
        RidersToRemove = new List<Body>();
        RidersToRemoveCount = new List<int>();
      }
      else {
        Riders.Clear();
        RidersToRemove.Clear();
        RidersToRemoveCount.Clear();
      }

      if ( ConveyorDirection == ConveyorDirection.Left )
        _velocity = new Vector2( -Speed, 0 );
      else
        _velocity = new Vector2( Speed, 0 );

      _pointsList = new List<float>();
      int i = 0, t = 0;
      // Alternates a one-pixel gap with one plate width and records each plate's left edge. For
      // Width 16 and plate width 3, i goes 0→1, records X+1, 4→5, records X+5, giving X+1, X+5,
      // X+9, X+13.
      while ( i < Bounds.Width ) {
        if ( t % 2 != 0 ) {
          _pointsList.Add( Bounds.X + i );
          i += ( int )_conveyorPlateWidth;
        }
        else {
          i += 1;
        }
        t += 1;
      }
    }

    public override void Loaded() {
      base.Loaded();
      prop_conveyorbelt_left = Database.GetAnimationPooled( "prop_conveyorbelt_left", false );
      prop_conveyorbelt_right = Database.GetAnimationPooled( "prop_conveyorbelt_right", false );
      prop_conveyorbelt_tile = Database.GetAnimationPooled( "prop_conveyorbelt_tile", false );
      prop_conveyorbelt_left.Play();
      prop_conveyorbelt_right.Play();
      prop_conveyorbelt_tile.Play();
    }

    public override void Update( float elapsed ) {
      prop_conveyorbelt_left.Update( elapsed );
      prop_conveyorbelt_right.Update( elapsed );
      prop_conveyorbelt_tile.Update( elapsed );

      // Plates scroll at belt speed, and one that passes fully beyond an end reappears just
      // outside the other end.
      for ( int i = 0; i < _pointsList.Count; i++ ) {
        _pointsList[i] += _velocity.X;
        if ( _pointsList[i] < Bounds.X - _conveyorPlateWidth )
          _pointsList[i] = Bounds.Right;
        if ( _pointsList[i] > Bounds.Right )
          _pointsList[i] = Bounds.Left - _conveyorPlateWidth;
      }

      // Queued riders are still pushed, and their counters rise here.
      for ( int i = 0; i < Riders.Count; i++ ) {
        Vector2 v = _velocity;
        for ( int j = 0; j < RidersToRemove.Count; j++ ) {
          if ( Riders[i] == RidersToRemove[j] )
            RidersToRemoveCount[j] += 1;
        }
        Riders[i].Push( v );
      }

      Rectangle result;
      // Pushes the local player out along the axis of least overlap, away from the conveyor. With
      // Bounds.X 100, player box X 90 and an overlap 4 wide by 10 tall, the push is (-4, 0).
      if ( Utility.RectangleIntersect( Bounds, GlobalShare.LocalPlayer.BoundingBox, out result ) ) {
        Vector2 resolution = Vector2.Zero;
        
        if ( result.Width <= result.Height ) {
          resolution.X = ( Bounds.X > GlobalShare.LocalPlayer.BoundingBox.X ) ? -result.Width : result.Width;
        } else {
          resolution.Y = ( Bounds.Y > GlobalShare.LocalPlayer.BoundingBox.Y ) ? -result.Height : result.Height;
        }

        GlobalShare.LocalPlayer.Push( resolution );
      }

      // Walks backward so RemoveAt keeps the parallel lists aligned; a queued body leaves after
      // its fifth push.
      for ( int i = RidersToRemove.Count - 1; i > -1; i-- ) {
        if ( RidersToRemoveCount[i] == 5 ) {
          Riders.Remove( RidersToRemove[i] );
          RidersToRemove.RemoveAt( i );
          RidersToRemoveCount.RemoveAt( i );
        }
      }

    }

    public override void Draw( SpriteBatch sb ) {
      if ( _pointsList != null ) {
        // Draws 16-pixel segments 3 pixels below the top: a left cap first, a right cap once
        // within 16 of Right, and tiles between. Width 48 gives left, tile, right; Width 16 gives
        // only the left cap.
        for ( int x = Bounds.Left; x < Bounds.Right; x += 16 ) {
          var pos = new Vector2( x, Bounds.Top + 3 );
          Animation2D anim = null;
          if ( x == Bounds.Left ) {
            anim = prop_conveyorbelt_left;
          }
          else if ( x >= Bounds.Right - 16 ) {
            anim = prop_conveyorbelt_right;
          }
          else {
            anim = prop_conveyorbelt_tile;
          }
          anim.Draw( sb, pos, false, 0f, Color.White );
        }
      }
    }
    #endregion Overrides

    #region IRideController Members

    public void AddRider( Body body ) {
      if ( !Riders.Contains( body ) )
        Riders.Add( body );
    }

    /// <summary>
    /// Queues instead of removing, so the body is pushed for a few more Updates; a repeat queue is
    /// ignored.
    /// </summary>
    public void RemoveRider( Body body ) {
      if ( !RidersToRemove.Contains( body ) ) {
        RidersToRemove.Add( body );
        RidersToRemoveCount.Add( 0 );
      }
    }

    #endregion IRideController Members

    #region Logical Methods

    /// <summary>
    /// Iterating Riders works here because RemoveRider changes only the queue lists; the riders
    /// leave over later Updates.
    /// </summary>
    internal void ClearRiders() {
      foreach ( var item in Riders ) {
        RemoveRider( item );
      }
    }

    public bool ContainsRider( Body body ) {
      return Riders.Contains( body );
    }

    #endregion Logical Methods
  }
}
