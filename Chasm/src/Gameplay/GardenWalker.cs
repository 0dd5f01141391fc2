/*
 * Maggot variant in the Gardens category whose constructor, running after the Maggot one, sets a
 * 10 by 10 body, turns gravity off, makes Patrol the default state, zeroes GroundOffset and
 * enables ceiling shadows, and whose LoadAnimations swaps in its own walk animation.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
    public class GardenWalker : Maggot
    {
        private int realHalfWidth = 5, realHalfHeight = 5;

        public GardenWalker()
            : base()
        {
            IgnoreGravity = true;
            InitializeBody(realHalfWidth * 2, realHalfHeight * 2);
            DefaultState = EnemyState.Patrol;

            GroundOffset = 0;
            ShowShadowCeiling = true;
        }


        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            PatrolAnimation = Database.GetAnimationPooled("wallwalker_gardens_walk", false);
        }
    }
}
