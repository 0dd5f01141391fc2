/*
 * Scripted blockage that, when its Destroy method is called, disables itself and plays an
 * explosion: a screen strobe, a dust burst, an explosion effect with positional sound, and one
 * flying rubble particle for each stored offset.
 */
using System.Linq;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm
{
    [Category("Quest")]
    public class MinesBoulderBlockage : GenericProp
    {
        #region Declarations
        /// <summary>
        /// Offsets from Position for each rubble piece; index i pairs with the animation named
        /// prop_mines_boulderblock_piece plus i, so the 21 entries use piece0 to piece20 and any
        /// added entry needs a matching animation.
        /// </summary>
        private Vector2[] boulderPartOffsets = new Vector2[]
         {
                new Vector2(50, 15),
                new Vector2(23, 23),
                new Vector2(27, 32),
                new Vector2(38, 24),
                new Vector2(41, 13),
                new Vector2(18, 46),
                new Vector2(3, 40),
                new Vector2(56, 51),
                new Vector2(52, 33),
                new Vector2(60, 20),
                new Vector2(44, 35),
                new Vector2(60, 40),
                new Vector2(32, 53),
                new Vector2(39, 64),
                new Vector2(48, 50),
                new Vector2(52, 64),
                new Vector2(11, 61),
                new Vector2(16, 65),
                new Vector2(20, 55),
                new Vector2(6,26),
                new Vector2(3,50)
         };
        #endregion

        public override string AtlasKey
        {
            get
            {
                return "Prop/prop_mines_boulderblock";
            }
        }

        /// <summary>
        /// Destroy the boulder as if from an explosion
        /// </summary>
        [ScriptMethod]
        public void Destroy()
        {
            Disable();
            GlobalShare.World.StrobeManager.Add();

            // Dust burst with a count of 50 over a 40 by 40 area starting 8 pixels in from
            // Position on both axes.
            GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)Position.X + 8, (int)Position.Y + 8, 40, 40), 50,
                                                                new Color(84, 85, 95),
                                                                new Color(61, 54, 88),
                                                                1.0f);

            // The explosion effect and its sound share one point, Position plus (55, 57).
            Vector2 explosionLoc = Position.Add(55, 57);

            GlobalShare.World.AnimatedEffectManager.Add(Gameplay.Database.GetAnimationPooled("fx_biggerexplosion"), explosionLoc, true, 0f, null);
            SoundHelper.PlayPositional(SoundNames.EXPLOSION, explosionLoc, 0.8f, 0, 400f);

            for (int i = 0; i < boulderPartOffsets.Length; i++)
            {
                // Each piece gets a random X speed between -2.5 and 2.5 and a Y speed between -3
                // and -2, so all pieces start moving upward and spread sideways.
                GlobalShare.World.ParticleManager.AddAnimatedParticle(string.Concat("prop_mines_boulderblock_piece", i),
                                                                            Position.Add(boulderPartOffsets[i].X, boulderPartOffsets[i].Y),
                                                                            new Vector2(Utility.RandomBetween(-2.5f, 2.5f), Utility.RandomBetween(-3.0f, -2.0f)));
            }
        }
    }
}
