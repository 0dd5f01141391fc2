/*
 * Declares IValidator, whose single method, Validate, returns a bool.
 */
namespace Discord.Scripting {
    public interface IValidator {
        #region Public Methods
        bool Validate();
        #endregion
    }
}
