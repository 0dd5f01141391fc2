/*
 * A trap that shoots arrow projectiles along its facing direction, at most once per FireRate.
 * Initialize probes the room ahead and behind, moves the trap onto the collision behind it, and
 * sizes Bounds as a ten-pixel-wide lane up to the first obstacle ahead. Update advances the reload
 * timer and fires when it is ready. A motion-triggered trap fires only while the player touches
 * it, or for two time units after Exited. Each projectile dies on collision, and ProjectileKilled
 * then scatters two fading broken-arrow particles.
 */
#region

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

#endregion

namespace Chasm.Gameplay.Props.Catacombs {
  [Category("Traps")]
  public class ArrowTrap : GenericPropParentRef {
    public override bool IsCollidable
    {
      get { return false; }
    }

    public override bool IsOneWay
    {
      get { return false; }
    }

    public override bool EnemyActivated
    {
      get { return false; }
    }

    public override bool IgnoreBody
    {
      get { return true; }
    }

    [AllowEdit]
    public Direction Facing { get; set; }
    public override string AtlasKey
    {
      get { return @"Prop/prop_arrowtrap"; }
    }

    [AllowEdit( 1f )]
    public float FireRate { get; set; }

    [AllowEdit( false )]
    public bool IsMotionTriggered { get; set; }
    [AllowEdit( false )]
    public bool DisableSound { get; set; }

    public override bool TriggerEnabled
    {
      get { return true; }
    }

    /// <summary>
    /// Time since the last shot. It grows only while below FireRate, and Fire resets it to zero.
    /// </summary>
    private float fireTime = 0f;

    /// <summary>
    /// Grace countdown that keeps a motion-triggered trap firing after the player leaves.
    /// </summary>
    private float motionTriggerRemaining = 0f;

    private Action<Projectile> ProjectileKill;

    /// <summary>
    /// Load reads back in the same order: FireRate, IsMotionTriggered, Facing as one byte,
    /// DisableSound, then the base data.
    /// </summary>
    public override void Save(BinaryWriter writer) {
      writer.Write( FireRate );
      writer.Write( IsMotionTriggered );
      writer.Write( (byte) Facing );
      writer.Write( DisableSound );
      base.Save(writer);
    }

    public override void Load( BinaryReader reader ) {
      FireRate = reader.ReadSingle();
      IsMotionTriggered = reader.ReadBoolean();
      Facing = ( Direction )reader.ReadByte();
      DisableSound = reader.ReadBoolean();
      base.Load( reader );
    }

    /// <summary>
    /// Starting fireTime at FireRate lets the trap fire on its first eligible Update instead of
    /// waiting a full reload.
    /// </summary>
    public override void Loaded() {
      base.Loaded();
      motionTriggerRemaining = 0f;
      fireTime = FireRate;
    }



    public override void Initialize(RoomInstance instance) {
      base.Initialize(instance);
	    // Stored once and given to each projectile as its killed callback.
	    ProjectileKill = ProjectileKilled;

      var blocked = Vector2.Zero;
      Direction reverse;
      // Probes one pixel past Position in the facing direction for the nearest collision ahead,
      // using the probe point when nothing is hit. Other Facing values throw
      // ArgumentOutOfRangeException.
      switch ( Facing ) {
        case Direction.Right:
          reverse = Direction.Left;
          blocked = GetCollision( instance, new Vector2( Position.X + 1, Position.Y ), Facing );
          break;
        case Direction.Left:
          reverse = Direction.Right;
          blocked = GetCollision( instance, new Vector2( Position.X - 1, Position.Y ), Facing );
          break;
        case Direction.Up:
          reverse = Direction.Down;
          blocked = GetCollision( instance, new Vector2( Position.X, Position.Y - 1 ), Facing );
          break;
        case Direction.Down:
          reverse = Direction.Up;
          blocked = GetCollision( instance, new Vector2( Position.X, Position.Y + 1 ), Facing );
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // Finds the collision behind the trap, falling back to Position when nothing is hit.
      var reverseCol = GetCollision( instance, Position, reverse );

      switch ( Facing ) {
        case Direction.Right:
          Rotation = 0;
          Origin = new Vector2( SourceRect.Width, 0 );
          // Right puts the trap 16 pixels past the collision behind it and runs Bounds to the one
          // ahead. reverseCol.X 64 and blocked.X 200 give Position.X 80 and Bounds (80, Y-5, 120,
          // 10).
          Position = new Vector2( reverseCol.X + 16, Position.Y );
          Bounds = new Rectangle( ( int )Position.X, ( int )Position.Y - 5, ( int )( blocked.X - Position.X ), 10 );
          break;
        case Direction.Left:
          Rotation = MathHelper.Pi;
          Origin = new Vector2( SourceRect.Width, 0 );
          Position = new Vector2( reverseCol.X, Position.Y );
          // For Left the lane lies left of Position, so the width is subtracted to get the
          // rectangle's left edge.
          var w = ( int )( Position.X - blocked.X );
          Bounds = new Rectangle( ( int )Position.X - w, ( int )Position.Y - 5, w, 10 );
          break;
        // Up mirrors Left vertically. Down mirrors Right, with the trap 16 pixels past
        // reverseCol.Y.
        case Direction.Up:
          Rotation = -MathHelper.PiOver2;
          Position = new Vector2( Position.X, reverseCol.Y );
          var h = ( int )( Position.Y - blocked.Y );
          Bounds = new Rectangle( ( int )Position.X - 5, ( int )Position.Y - h, 10, h );
          break;
        case Direction.Down:
          Rotation = MathHelper.PiOver2;
          Position = new Vector2( Position.X, reverseCol.Y + 16 );
          Origin = new Vector2( SourceRect.Height / 2, 0 );
          var h2 = ( int )( blocked.Y - Position.Y );
          Bounds = new Rectangle( ( int )Position.X - 5, ( int )Position.Y, 10, h2 );
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// FindCollision yields a nullable hit position, and null falls back to the queried position.
    /// </summary>
    private Vector2 GetCollision( RoomInstance r, Vector2 pos, Direction d ) {
      var maybeHit = GlobalShare.World.FindCollision( r, pos, d, 0, true, true, false );
      return maybeHit ?? pos;
    }

    public override void Update( float elapsedTime ) {
      if ( fireTime < FireRate ) {
        fireTime += elapsedTime;
      }
      
      // The countdown runs only while the player is away and time remains.
      if (IsMotionTriggered && !IsTouchingPlayer && motionTriggerRemaining > 0) {
        motionTriggerRemaining -= elapsedTime;
      }

      // && binds before ||, so an untriggered trap fires whenever it is reloaded, and a
      // motion-triggered one also needs contact or countdown time left. With FireRate 1 and
      // elapsed 0.25, fireTime climbs 0.25, 0.5, 0.75, 1.0, so shots come every fourth Update.
      if (!IsMotionTriggered || IsMotionTriggered && (IsTouchingPlayer ||  motionTriggerRemaining > 0)) {
	      if (fireTime >= FireRate) {
		      Fire();
	      }
      }
      base.Update( elapsedTime );
    }

    public void Fire() {
      fireTime = 0f;
	    var aimPos = Vector2.Zero;
      var spawnPos = Vector2.Zero;
      var spawnOffset = Point.Zero;
      // spawnPos is a few pixels out from Position, and aimPos lies 200 pixels along the facing,
      // which sets the shot's direction. spawnOffset becomes the projectile's PointcheckOffset.
      switch ( Facing ) {
        case Direction.Right:
          spawnPos = new Vector2( Position.X + 4, Position.Y );
          aimPos = new Vector2( Position.X + 200, Position.Y );
          spawnOffset.X = 8;
          break;
        case Direction.Left:
          spawnPos = new Vector2( Position.X - 4, Position.Y );
          aimPos = new Vector2( Position.X - 200, Position.Y );
          spawnOffset.X = -10;
          break;
        case Direction.Up:
          spawnPos = new Vector2( Position.X, Position.Y - 8 );
          aimPos = new Vector2( Position.X, Position.Y - 200 );
          spawnOffset.Y = -8;
          break;
        case Direction.Down:
          spawnPos = new Vector2( Position.X, Position.Y + 4 );
          aimPos = new Vector2( Position.X, Position.Y + 200 );
          spawnOffset.Y = 11;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

	    if (!DisableSound) {
		    SoundHelper.PlayPositional( SoundNames.ARROWTRAP, Position, 0.4f, 0.4f, 400 );
	    }
      // Each shot gets a freshly fetched pooled arrow animation. The projectile has no gravity and
      // no bounces, dies on its first collision, and uses the Rotation set in Initialize.
      var proj = GlobalShare.World.ProjectileManager.GetProjectile( ProjectileCategory.Trap,
                                             Database.GetAnimationPooled( "prop_arrow", false ),
                                             aimPos, spawnPos, GameDamages.Props.ArrowTrap, gravity: 0f,
                                             killedCallback: ProjectileKill, rotation: Rotation);
	    proj.DisposeAnimation = true;
	    proj.MaxBounceCount = 0;
	    proj.PointcheckOffset = spawnOffset;
	    proj.KillOnCollision = true;
    }

    private void ProjectileKilled(Projectile projectile) {
	    Vector2 pos = Vector2.Zero, pos2 = Vector2.Zero;
	    // A horizontal arrow's halves get a Y jitter from -2 to 0.5 and an X jitter leaning the
	    // way it flew. A vertical arrow's halves get an X jitter of ±1 and a Y jitter from -1 to
	    // 0.
	    if (projectile.Velocity.X != 0) {
		    pos2.Y = Utility.RandomBetween(-2f, 0.5f);
		    pos.Y = Utility.RandomBetween(-2f, 0.5f);

		    if (projectile.Velocity.X < 0) {
			    pos2.X = Utility.RandomBetween(-0.3f, 0.1f);
			    pos.X = Utility.RandomBetween(-0.3f, 0.1f);
		    } else {
			    pos2.X = Utility.RandomBetween(-0.1f, 0.3f);
			    pos.X = Utility.RandomBetween(-0.1f, 0.3f);
		    }
	    } else {
		    pos2.X = Utility.RandomBetween(-1f, 1f);
		    pos.X = Utility.RandomBetween(-1f, 1f);
		    pos2.Y = Utility.RandomBetween(-1f, 0f);
		    pos.Y = Utility.RandomBetween(-1f, 0f);
	    }

	    // Each half starts at the arrow's last position and moves at minus the arrow velocity over
	    // 35, plus its jitter; velocity (7, 0) gives a base of (-0.2, 0).
	    var part1 = GlobalShare.World.ParticleManager.AddAnimatedParticle("prop_arrow_broken_back", projectile.LastPosition, (-projectile.Velocity / 35) + pos);
	    var part2 = GlobalShare.World.ParticleManager.AddAnimatedParticle("prop_arrow_broken_front", projectile.LastPosition, (-projectile.Velocity / 35) + pos2);

	    // Both halves fade and expire after a lifetime of 0.3.
	    part1.Fade = true;
	    part2.Fade = true;

	    part1.HasLifetime = true;
	    part2.HasLifetime = true;
	    part1.LifetimeMax = 0.3f;
	    part2.LifetimeMax = 0.3f;
    }

    public override void Exited() {
      // Starts a two-unit grace period during which a motion-triggered trap keeps firing.
      motionTriggerRemaining = 2f;
      base.Exited();
    }

    /// <summary>
    /// The draw rotation and offsets are set separately from the Rotation chosen in Initialize;
    /// Left uses a horizontal flip instead of a 180-degree turn.
    /// </summary>
    public override void Draw( SpriteBatch sb ) {
      float rot = 0f;
      SpriteEffects effect = SpriteEffects.None;
      var adj = Vector2.Zero;
      switch ( Facing ) {
        case Direction.Right:
          rot = 0;
          break;
        case Direction.Down:
          rot = MathHelper.PiOver2;

          adj.Y = -1;
          break;
        case Direction.Left:
          effect = SpriteEffects.FlipHorizontally;

          adj.X = 1;
          adj.Y = -1;
          break;
        case Direction.Up:
          rot = -MathHelper.PiOver2;
          break;
      }

      // Uses a fixed origin (4, 7) plus the per-direction adj offset, not the Origin set in
      // Initialize. Debug shapes are drawn only when GlobalShare.Debug is set.
      sb.Draw( AtlasTexture.Texture, new Vector2( Position.X + adj.X, Position.Y + adj.Y ), SourceRect, Color.White,
               rot, new Vector2( 4, 7 ), 1f, effect, 1 );
      if ( GlobalShare.Debug ) {
        this.DrawDebug( sb );
      }
    }
  }
}
