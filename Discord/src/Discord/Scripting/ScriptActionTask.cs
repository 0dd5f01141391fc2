using System;

namespace Discord.Scripting
{
    /// <summary>
    ///   Task that calls an action 
    /// </summary>
    public class ScriptActionTask : IScriptTask
    {
        /// <summary>
        ///   Initializes a new intance of the <see cref = "ScriptActionTask" /> class.
        /// </summary>
        /// <param name="task"></param>
        public ScriptActionTask(Action task)
        {
            _task = task;
        }

        /// <summary>
        /// Gets or Sets if this task is still being run.
        /// </summary>
        public bool IsRunning
        {
            get;
            set;
        }

        /// <summary>
        /// Never async: the action runs on its own during Intialize.
        /// </summary>
        public bool IsAsync
        {
            get { return false; }
        }

        public void Update(float seconds)
        {
        }

        /// <summary>
        /// The action runs once, on the frame the series reaches this task. The task then finishes
        /// at once and the series moves on.
        /// </summary>
        public void Intialize()
        {
            if (_task != null)
            {
                _task();
            }
            IsRunning = false;
        }

        public void Reset()
        {
            IsRunning = false;
        }

        private Action _task;
    }
}
