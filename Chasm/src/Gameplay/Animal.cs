/*
 * Base for animated animal props that never collide. It holds a current animation plus two idle
 * animations that subclasses fill in Loaded. The border rectangle and offset are built from the
 * current animation's origin and frame size. GetBorder calls Loaded on demand, so a border asked
 * for before loading is already sized; without an animation it falls back to the base border.
 */
#region Using Statements

using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common;

#endregion
namespace Chasm.Gameplay
{
    public class Animal : GenericProp
    {
        /// <summary>
        /// Subclasses update and draw this clip; it stays null until a Loaded override assigns it.
        /// </summary>
        internal Animation2D currentAnimation;
        internal Animation2D idleAnimation1;
        internal Animation2D idleAnimation2;

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get {
                if(currentAnimation == null)
                    Loaded();

                if(currentAnimation != null)
                {
                    // The rectangle is the frame shifted by the negated origin, so the origin sits
                    // at local (0,0); e.g. origin (8,12) with a 16x24 frame gives (-8,-12,16,24).
                    return new Rectangle(-(int)currentAnimation.Info.Origin.X,
                                         -(int)currentAnimation.Info.Origin.Y,
                                         currentAnimation.Info.FrameSize.X,
                                         currentAnimation.Info.FrameSize.Y);
                }
                else
                    return base.GetBorder;
            }
        }

        public override Microsoft.Xna.Framework.Vector2 BorderOffset
        {
            get {
                if(currentAnimation != null)
                {
                    // The offset is the un-negated origin from GetBorder, and the int casts
                    // truncate fractional origins toward zero.
                    return new Vector2((int)currentAnimation.Info.Origin.X,
                                        (int)currentAnimation.Info.Origin.Y);
                }
                return Vector2.Zero;
            }
        }

        public override bool IsCollidable
        {
            get {
                return false;
            }
        }
    }
}
