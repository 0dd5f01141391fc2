using System.Collections.Generic;

namespace Chasm
{
    /// <summary>
    /// One laid-out line of a StringStore: its coloured runs of text, left to right. An empty line
    /// has no inlines.
    /// </summary>
    public class StringLine
    {
        public List<StringInline> Inlines { get; set; } = new List<StringInline>();
    }
}
