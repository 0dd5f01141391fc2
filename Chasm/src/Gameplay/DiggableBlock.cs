/*
 * A one-way solid block that, once Dig is called, stays solid for a short delay, then plays its
 * vanish sound and animation and stops colliding. Its state only moves forward, Ready to
 * Dissolving to Dissolved, until Loaded sets it back to Ready. Its art is the Keep variant when
 * the current room's area is "Keep", and the mines variant otherwise or when there is no room.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
   [Category("Quest")]
   public class DiggableBlock : AnimatedProp, IRideController
   {

      /// <summary>
      /// The animation must not start on load; Update calls Play only when the dig delay runs out.
      /// </summary>
      public override bool PlayOnStart
      {
         get { return false; }
      }

      /// <summary>
      /// The block stays solid through the Dissolving delay and stops colliding only once
      /// Dissolved.
      /// </summary>
      public override bool IsCollidable { get { return state != DiggableBlockState.Dissolved; } }

      public override bool IgnoreBody { get { return false; } }

      public bool CanDig { get { return state == DiggableBlockState.Ready; } }

      public override bool IsOneWay { get { return true; } }

      public override string AnimationKey
      {
         get 
         {
            if (GlobalShare.World.CurrentRoom != null && GlobalShare.World.CurrentRoom.Area == "Keep")
            {
               return "prop_dirtblock_keep";
            }

            return "prop_dirtblock_mines"; 
         }
      }

      private enum DiggableBlockState
      {
         Ready,
         Dissolving,
         Dissolved,
      }
      DiggableBlockState state;

      float _dissolveDelay;

      public override void Initialize()
      {
         this.TriggerEnabled = false;
         base.Initialize();
      }

      public override void Loaded()
      {
         this.state = DiggableBlockState.Ready;
         base.Loaded();
      }

      /// <summary>
      /// Calls in any other state are ignored, so repeated digs cannot restart the delay.
      /// </summary>
      public void Dig()
      {
         if (state == DiggableBlockState.Ready)
         {
            state = DiggableBlockState.Dissolving;
            // Update counts this down in seconds; with updates of 0.05 s the block vanishes on the
            // fourth update, when the delay first reaches zero or below.
            _dissolveDelay = 0.2f;
         }
      }


      public override void Update(float elapsed)
      {
         base.Update(elapsed);
         if (_dissolveDelay > 0)
         {
            _dissolveDelay -= elapsed;
            // Entered once per dig, since on later updates the delay is no longer above zero and
            // the outer test fails.
            if (_dissolveDelay <= 0)
            {
               SoundHelper.PlayPositional(SoundNames.SANDBLOCK_VANISH, this.Position, 0.5f, 0.2f, 400);
               Play();
               state = DiggableBlockState.Dissolved;
            }
         }
      }

      public override void Draw(SpriteBatch sb)
      {
         // Nothing is drawn once the vanish animation has finished; the sprite sits 2 units above
         // Position along Y.
         if (!Animation.IsFinished)
            Animation.Draw(sb, new Vector2(Position.X, Position.Y - 2), false, 0, Color.White);
      }

      public Vector2 Velocity { get; set; }

      public void AddRider(Body body)
      {
      }

      public void RemoveRider(Body body)
      {
      }

      public bool ContainsRider(Body body)
      {
         return false;
      }
   }
}
