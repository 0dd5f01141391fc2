/*
 * Gives the player 1 MP at random intervals while updated. Each grant draws a new wait between
 * MinUpdate and MaxUpdate and restarts the timer.
 */
using welsalor.common;
using System;

namespace Chasm.Gameplay
{
    [Serializable]
    public class Sacpendant : Item
    {
        #region Constants

        private const float MinUpdate = 2f;
        private const float MaxUpdate = 10f;

        #endregion

        #region Fields

        private float _elapsed;
        private float _targetElapsed;

        #endregion Fields

        #region Methods

        public override void Update(float elapsed)
        {
            _elapsed += elapsed;
            // _targetElapsed starts at 0, so the first update with positive elapsed time grants MP
            // immediately.
            if (_elapsed > _targetElapsed)
            {
                GlobalShare.LocalPlayer.AddMP(1, false);
                _targetElapsed = Utility.RandomBetween(MinUpdate, MaxUpdate);
                _elapsed = 0;
            }
            base.Update(elapsed);
        }

        #endregion Methods

        #region Clone Function

        internal override Item Clone()
        {
            return base.Clone(new Sacpendant());
        }

        #endregion
    }
}
