/*
 * Note item: an Item subclass that adds no members of its own.
 */
namespace Chasm.Gameplay
{
    public class NoteItem : Item
    {
    }
}
