/*
 * Test identifiers; the only member, Player, is numbered one rather than zero.
 */
namespace welsalor.common.Debug
{
    public enum Tests
    {
        Player = 1,
    }
}
