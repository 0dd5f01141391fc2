/*
 * A two-handed weapon whose CalcHP is minus half the player's HP, using integer division.
 */
using Chasm.Gameplay.Weapons;

namespace Chasm.Gameplay
{
    public class ExecutionerAx : TwoHanded
    {
        public override int CalcHP
        {
            get { return -(Player.Stats.HP / 2); }
        }
    }
}
