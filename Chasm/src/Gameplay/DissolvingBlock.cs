/*
 * A one-way sand platform that starts a countdown when a body rides it, vanishes, and after a
 * second countdown reappears. While _dissolving, Update counts up to DissolveTime, then turns off
 * collision and plays the dissolve animation. While not collidable, it counts up to ReAppearTime,
 * then turns collision back on and plays the reappear animation, switching to the solid animation
 * once that ends. One _elapsedTime serves both countdowns and is zeroed at each switch. Loaded
 * must run before Update or Draw, since it sets the first current animation.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using System.IO;

namespace Chasm.Gameplay
{
   [Category("Platforming")]
   public class DissolvingBlock : GenericProp, IRideController
   {
      #region Properties
      /// <summary>
      /// Settable here, unlike the other blocks, because Update toggles it to make the block vanish
      /// and return.
      /// </summary>
      public override bool IsCollidable { get; set; }

      public override bool IgnoreBody { get { return false; } }
      public override bool IsOneWay { get { return true; } }

      [AllowEdit(0.2f)]
      public float DissolveTime { get; set; }

      [AllowEdit(1.0f)]
      public float ReAppearTime { get; set; }
      #endregion

      #region Fields
      Animation2D currentAnimation;

      Animation2D solidAnimation;
      Animation2D dissolveAnimation;
      Animation2D reaapearAnimation;

      bool _dissolving;
      float _elapsedTime;
      #endregion

      #region Methods
      /// <summary>
      /// Writes the two times before the base data; Load reads them back in the same order, so the
      /// two methods must stay in step.
      /// </summary>
      public override void Save(BinaryWriter writer)
      {
         writer.Write(DissolveTime);
         writer.Write(ReAppearTime);

         base.Save(writer);
      }

      public override void Load(BinaryReader reader)
      {
         DissolveTime = reader.ReadSingle();
         ReAppearTime = reader.ReadSingle();
         base.Load(reader);
      }
      #endregion

      public override void Initialize()
      {      
         this.TriggerEnabled = false;
         this.IsCollidable = true;
         
         _dissolving = false;
         _elapsedTime = 0;

         base.Initialize();
      }
      public override void Loaded()
      {
         // Pooled copies are fetched again each time the prop is loaded.
         solidAnimation = Database.GetAnimationPooled("prop_sandblock", false);
         dissolveAnimation = Database.GetAnimationPooled("prop_sandblock_dissolve", false);
         reaapearAnimation = Database.GetAnimationPooled("prop_sandblock_reappear", false);

         PlayAnimation(solidAnimation);
         base.Loaded();
      }

      public override void Update(float elapsedTime)
      {
         base.Update(elapsedTime);
         currentAnimation.Update(elapsedTime);

         if (_dissolving)
         {
            // The time is tested before it is added to, so the switch comes one update after the
            // total reaches the limit; with DissolveTime 0.2 and updates of 0.1 s, the totals run
            // 0, 0.1, 0.2, and the block vanishes on the third update.
            if(_elapsedTime >= DissolveTime)
            {
               SoundHelper.PlayPositional(SoundNames.SANDBLOCK_VANISH, this.Position, 0.5f, 0.2f, 400);
               PlayAnimation(dissolveAnimation);
               _dissolving = false;
               this.IsCollidable = false;
               _elapsedTime = 0;
            }
            else
               _elapsedTime += elapsedTime;
         }
         else if (!this.IsCollidable)
         {
            // Reached only after a dissolve, since IsCollidable is false only between the dissolve
            // and the reappearance.
            if (_elapsedTime >= ReAppearTime)
            {
               SoundHelper.PlayPositional(SoundNames.SANDBLOCK_REAPPEAR, this.Position, 1, 0, 400);
               PlayAnimation(reaapearAnimation);
               this.IsCollidable = true;
               _elapsedTime = 0;
            }
            else _elapsedTime += elapsedTime;
         }
         else if(currentAnimation == reaapearAnimation && currentAnimation.IsFinished)
         {
            // Runs only while the block is collidable and not dissolving, so the solid animation
            // takes over once the reappear animation has ended.
            PlayAnimation(solidAnimation);
         }

      }

      /// <summary>
      /// Every switch rewinds the animation to its start, so replaying the current animation also
      /// restarts it.
      /// </summary>
      void PlayAnimation(Animation2D anim)
      {
         currentAnimation = anim;
         currentAnimation.Reset();
         currentAnimation.Play();
      }

      public Microsoft.Xna.Framework.Vector2 Velocity { get; set; }

      public override void Draw(SpriteBatch sb)
      {
         // The dissolve animation is hidden once it ends, leaving the block invisible until the
         // reappear animation starts.
         if (currentAnimation!= dissolveAnimation || !currentAnimation.IsFinished)
            currentAnimation.Draw(sb, new Vector2(Position.X, Position.Y - 2));

         // The base prop drawing appears only in debug mode.
         if (GlobalShare.Debug)
            base.Draw(sb);
      }

      /// <summary>
      /// The first rider starts the dissolve countdown. Later riders do not reset it while it runs.
      /// Once the block reappears, the next rider starts a new cycle.
      /// </summary>
      public void AddRider(Body body)
      {
         if (!_dissolving)
         {
            _dissolving = true;
            _elapsedTime = 0;
         }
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
