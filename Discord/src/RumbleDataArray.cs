/*
 * Declares a struct that wraps one public array of RumbleData.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public struct RumbleDataArray
{
    public RumbleData[] array;
}
