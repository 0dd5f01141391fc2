/*
 * Data holders: a wrapper around a RumbleData array, and constant left and right rumble strengths
 * with an Active flag.
 */
namespace welsalor.common.CSVProcessor
{
    public struct RumbleDataArray

    {
        public RumbleData[] array;
    }

    public struct ConstantRumble
    {
        public float left;
        public float right;
        public bool Active;
    }
}
