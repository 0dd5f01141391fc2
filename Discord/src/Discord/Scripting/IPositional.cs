using Microsoft.Xna.Framework;

namespace Discord.Scripting
{
    /// <summary>
    /// Interface to apply gameplay scripting to any object in the engine with
    /// a position
    /// </summary>
    public interface IPositional
    {
        #region protected Properties
        /// <summary>
        /// Interface to expose an optional implementation for any given ScriptTask of a position
        /// </summary>
        Vector2 Position { get; set; }
        #endregion
    }
}
