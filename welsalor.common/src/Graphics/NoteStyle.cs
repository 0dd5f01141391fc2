/*
 * Three note styles, Letter, Note and Page, with implicit values zero through two.
 */
namespace welsalor.common.Graphics
{
    public enum NoteStyle
    {
        Letter,
        Note,
        Page
    }
}
