using System;

namespace welsalor.common
{
    /// <summary>
    /// Marks a field or property that the editor's JSON export leaves out; the binary Save and
    /// Load methods do not look at it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonIgnoreAttribute : Attribute
    {
    }
}
