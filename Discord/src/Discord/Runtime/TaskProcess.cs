/*
 * Declares TaskFunction, a delegate type that takes no arguments and returns nothing.
 */
using Microsoft.Xna.Framework;

namespace Discord.Runtime
{
    public delegate void TaskFunction();
}
