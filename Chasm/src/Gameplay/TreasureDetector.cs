/*
 * Beeps faster the nearer the player is to treasure behind an opened secret wall in the current
 * room. Each update finds the nearest such treasure and, if it is within 1000 units, beeps once
 * the timer passes an interval scaled by that distance.
 */
using welsalor.common;
using System;

namespace Chasm.Gameplay
{
    [Serializable]
    public class TreasureDetector : Item
    {
        #region Constructor

        public TreasureDetector()
        {
            
        }

        #endregion Constructor

        #region Fields

        private float elapsedTime;

        #endregion Fields

        #region Methods

        public override void Update(float elapsed)
        {
            RoomInstance room = GlobalShare.World.CurrentRoom;
            // With no current room the timer is not advanced either.
            if (room == null)
                return;

            float closestTreasure = int.MaxValue;
            for (int i = 0; i < room.GenericProps.Count; i++)
            {
                GenericProp genericProp = room.GenericProps[i];
                if (genericProp is SecretWall)
                {
                    SecretWall secretWall = genericProp as SecretWall;
                    // Only walls that are no longer collidable count toward the distance.
                    if (!secretWall.IsCollidable)
                    {
                        float dist = secretWall.TreasureLocation.Distance(GlobalShare.LocalPlayer.Position);
                        if (dist < closestTreasure)
                            closestTreasure = dist;
                    }
                }
            }

            if (closestTreasure < 1000)
            {
                // A distance of 500 gives 0.1 + 0.5 × 5 = 2.6 between beeps, and a distance of 0
                // gives 0.1.
                float percentDist = closestTreasure / 1000;
                float targettime = 0.1f + percentDist * 5;
                if (elapsedTime > targettime)
                {                                        
                    SoundHelper.Play(SoundNames.BEEP, 0.5f, 1);
                    elapsedTime = 0;
                }
            }

            // The timer keeps running while no treasure is in range, so the first beep after
            // coming within range can sound at once.
            elapsedTime += elapsed;
        }

        #endregion Methods

        #region Clone Function

        internal override Item Clone()
        {
            return Clone(new TreasureDetector());
        }

        #endregion
    }
}
