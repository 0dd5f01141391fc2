namespace welsalor.common.Graphics
{
    /// <summary>
    /// The type of string store.
    /// </summary>
    public enum StringStoreType
    {
        /// <summary>
        /// Where the stored string is shown.
        /// </summary>
        Bubble,
        Note,
        Custom
    }
}
