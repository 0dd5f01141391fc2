namespace Discord.Scripting
{
    /// <summary>
    /// Public facing interface for any class that exposes an interface for scripting
    /// </summary>
    public interface IScriptTask
    {
        #region public properties
        /// <summary>
        /// Whether or not the task should be performed each game loop iteration
        /// </summary>
        bool IsRunning { get; set; }

        /// <summary>
        /// Whether or not the task should be be attached to the main schedule task list
        /// </summary>
        bool IsAsync { get; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Advances the task by the elapsed time in seconds; callers should skip this while
        /// IsRunning is false.
        /// </summary>
        void Update(float seconds);

        void Intialize();

        /// <summary>
        /// Returns the task to its starting state so it can run again.
        /// </summary>
        void Reset();
        #endregion
    }
}
