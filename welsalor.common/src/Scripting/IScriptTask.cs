/*
 * Contracts for a script task, with running and async flags, a per-frame Update in seconds,
 * initialization and reset, plus a separate boolean validator.
 */
namespace welsalor.common.Scripting
{
    public interface IScriptTask
    {
        bool IsRunning { get; set; }

        bool IsAsync { get; }
        void Update(float seconds);
        void Intialize();
        void Reset();
    }

    public interface IValidator
    {
        bool Validate();
    }
}
