/*
 * Body armor that regenerates the player: every time more than 2 of accumulated elapsed time
 * passes, the timer resets and the player gains 1 HP if not already at maximum.
 */
using System;

namespace Chasm.Gameplay
{
    [Serializable]
    public class MithrilAmor : Item
    {
        private float _elapsedUpdateTime;
        public override void Update(float elapsed)
        {
            _elapsedUpdateTime += elapsed;
            // The reset drops any overshoot: with 2.3 accumulated, 0.3 is discarded.
            if (_elapsedUpdateTime > 2)
            {
                _elapsedUpdateTime = 0;
                if (GlobalShare.LocalPlayer.HPCurrent < GlobalShare.LocalPlayer.HPMax)
                {
                    GlobalShare.LocalPlayer.AddHP(1, false);
                }
            }
        }

        #region Clone Function

        internal override Item Clone()
        {
            return Clone(new MithrilAmor());
        }

        #endregion
    }
}
