/*
 * Makes a door that warps the player out with a fade, particles and a rising animation, then plays
 * the reverse effect at arrival. Activated starts the warp-out, and Update advances it. Once
 * FadeTime seconds have passed, Update changes room through this pad's custom-door link and calls
 * SpawnedTo on the destination door; for a TeleportPad, that starts the warp-in. _warpingOut and
 * _warpingIn track the two phases, and Draw places the shared animation at standingY.
 */
using Attributes = welsalor.common.Scripting.Attributes;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

namespace Chasm
{
  [Category( "Quest" )]
  public class TeleportPad : GenericDoor
  {
    private const float FadeTime = 1.5f;
    private float _elapsedMoveTime;
    private bool _warpingOut;
    private Animation2D playerWarpOut;
    private float nextFXremaining = 0f;
    /// <summary>
    /// Y at which the warp animation is drawn; moved in fixed steps per update, not scaled by
    /// elapsed time.
    /// </summary>
    private float standingY;
    private bool _warpingIn;
    private float warpInParticleRemaining;
    private bool warpInTriggeredPlayer;
    private bool warpInMoveInPlayer;
    /// <summary>
    /// The pad never uses line connections, transition rooms or the player door animation; loaded
    /// or assigned values do not change what these getters return.
    /// </summary>
    public override bool DisableLineConnections
    {
      get { return true; }
    }

    public override bool DisableTransitionRoom
    {
      get { return true; }
    }

    public override bool UsePlayerDoorAnimation
    {
      get { return false; }
    }

    /// <summary>
    /// Blocks re-activation while warping out.
    /// </summary>
    public override bool CanActivate
    {
      get
      {
        return !_warpingOut;
      }
    }

    public override void Activated()
    {
      if ( _warpingOut == false )
      {
        GlobalShare.World.FadeOut( FadeTime );
        _elapsedMoveTime = 0;
        GlobalShare.IgnoreInput = true;
        _warpingOut = true;
        SoundHelper.PlayPositional( SoundNames.TELEPORT_OUT, Position, 0.4f, 0.1f, 400f );
        GlobalShare.LocalPlayer.IsVisible = false;
        playerWarpOut.Play();
        // The animation starts at the player's feet: centre Y plus half height plus one.
        standingY = GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight + 1f;
      }
    }

    public override void Load( BinaryReader reader )
    {
      base.Load( reader );
    }

    public override void Loaded()
    {
      base.Loaded();
      playerWarpOut = Database.GetAnimationPooled( "player_teleporter", false );
    }

    public override void Save( BinaryWriter writer )
    {
      base.Save( writer );
    }

    public override void SpawnedTo()
    {
      _elapsedMoveTime = 0;
      GlobalShare.IgnoreInput = true;
      GlobalShare.LocalPlayer.PositionF = new Vector2( Bounds.Center.X, Bounds.Center.Y );
      GlobalShare.World.FadeInTime = FadeTime;
      GlobalShare.LocalPlayer.IsVisible = false;
      SoundHelper.PlayPositional( SoundNames.TELEPORT_IN, Position, 0.4f, 0.1f, 400f );
      _warpingIn = true;
      warpInParticleRemaining = 1.8f;
      warpInTriggeredPlayer = false;
      warpInMoveInPlayer = false;
      // The animation is set to its last frame and reversed so it plays backwards. A standingY of
      // -30 is an absolute Y from which the animation later descends.
      playerWarpOut.SetFrame( playerWarpOut.Info.TotalFrames - 1 );
      playerWarpOut.IsReverse = true;
      standingY = -30f;
    }

    public override void Update( float elapsedTime )
    {
      base.Update( elapsedTime );

      if ( _warpingOut )
      {
        nextFXremaining -= elapsedTime;
        // While the animation plays, a rising particle spawns every 0.18 seconds, spread up to 4
        // pixels past each side of the pad.
        if ( nextFXremaining <= 0 && playerWarpOut.IsPlaying )
        {
          var p = GlobalShare.World.ParticleManager.AddAnimatedParticle(
              "prop_teleporter_particle",
              new Vector2( Utility.RandomBetween( Bounds.Left - 4, Bounds.Right + 4 ), Position.Y - 6 ),
              new Vector2( 0, -8 ),
              0,
              0
              );
          p.UseGravity = false;
          p.LifetimeMax = 2f;
          p.UseCollisions = false;
          nextFXremaining = 0.18f;
        }
        _elapsedMoveTime += elapsedTime;
        // After frame 12, the drawn animation climbs 6 units each update.
        if ( playerWarpOut.CurrentFrame > 12 )
        {
          standingY -= 6f;
        }
        // After FadeTime (1.5 s), the pad changes room through its own custom-door link, and the
        // destination door gets SpawnedTo.
        if ( _elapsedMoveTime > FadeTime )
        {
          _warpingOut = false;
          // stop ignoring input
          GlobalShare.IgnoreInput = false;
          var linkage = GlobalShare.World.CurrentRoom.GetCustomDoor( Id );
          GlobalShare.World.ChangeRoom( linkage, FadeType.Normal, 0, 0.2f, delegate
          {
            if ( GlobalShare.World.CurrentRoom.CustomDoors.ContainsKey( linkage.DestinationDoorId ) )
            {
              var door = GlobalShare.World.CurrentRoom.GetPropById( linkage.DestinationDoorId ) as GenericDoor;
              if ( door != null )
              {
                door.SpawnedTo();
              }
            }
          } );
          GlobalShare.World.FadeState = Chasm.Gameplay.FadeState.Faded;
        }
      }
      else if ( _warpingIn )
      {
        nextFXremaining -= elapsedTime;
        warpInParticleRemaining -= elapsedTime;
        // Example: the timer starts at 1.8, so the descent begins about 0.8 s after arrival, once
        // it drops below 1. standingY then gains 8 per update until it reaches the player's feet,
        // and the animation plays.
        if ( warpInMoveInPlayer == false && warpInParticleRemaining < 1f )
        {
          warpInMoveInPlayer = true;
        }
        if ( warpInMoveInPlayer && !warpInTriggeredPlayer )
        {
          standingY += 8f;
          if ( !warpInTriggeredPlayer &&
              standingY >= GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight )
          {
            warpInMoveInPlayer = false;
            warpInTriggeredPlayer = true;
            standingY = GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight + 1f;
            playerWarpOut.Play( true );
          }
        }
        // Falling particles start 128 pixels above the pad, rotated by pi, until the 1.8 s timer
        // runs out.
        if ( nextFXremaining <= 0 && warpInParticleRemaining > 0 )
        {
          var p = GlobalShare.World.ParticleManager.AddAnimatedParticle(
              "prop_teleporter_particle",
              new Vector2( Utility.RandomBetween( Bounds.Left - 4, Bounds.Right + 4 ), Position.Y - 128 ),
              new Vector2( 0, 8 ),
              0,
              0
              );
          p.UseGravity = false;
          p.LifetimeMax = 0.31f;
          p.HasLifetime = true;
          p.UseCollisions = false;
          p.Rotation = (float)Math.PI;
          nextFXremaining = 0.18f;
        }
        // Input and player visibility return only when the reversed animation finishes.
        if ( playerWarpOut.IsFinished )
        {
          GlobalShare.IgnoreInput = false;
          GlobalShare.LocalPlayer.IsVisible = true;
          _warpingIn = false;
        }
      }
      // The animation advances only while playing, in either phase.
      if ( playerWarpOut.IsPlaying )
      {
        playerWarpOut.Update( elapsedTime );
      }
    }

    public override void Draw( SpriteBatch sb )
    {
      base.Draw( sb );
      if ( _warpingOut || _warpingIn )
      {
        playerWarpOut.Draw( sb, new Vector2( GlobalShare.LocalPlayer.Position.X, standingY ) );
      }
    }
  }
}
