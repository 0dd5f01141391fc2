/*
 * Defines layout orientation choices and sign kinds, with None first.
 */
namespace Chasm.Menus.UI
{
    public enum Orientation
    {
        Vertical,
        Horizontel
    }

    public enum SignType
    {
        None,
        MissingPerson
    }
}
