using System;

namespace Discord.Scripting
{
    /// <summary>
    ///   Task that calls method
    /// </summary>
    public class ScriptTaskCallBack : IScriptTask
    {
        public object[] Params;
        public Delegate Task;


        /// <summary>
        ///   Initializes a new intance of the <see cref = "ScriptTaskCallBack" /> class.
        /// </summary>
        /// <param name="task"></param>
        public ScriptTaskCallBack(Delegate task, object[] param)
        {
            Task = task;
            Params = param;
        }

        /// <summary>
        /// Gets or Sets if this task is still being run.
        /// </summary>
        public bool IsRunning
        {
            get;
            set;
        }

        public void Update(float elaspedTime)
        {
        }

        /// <summary>
        /// The method is invoked once. The task stays running until the Action passed in its
        /// parameters clears IsRunning.
        /// </summary>
        public void Intialize()
        {
            IsRunning = true;
            Task.DynamicInvoke(Params);
        }

        public void Reset()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Never set by the engine, so it stays false and the series waits for the callback.
        /// </summary>
        public bool IsAsync
        {
            get;
            set;
        }
    }
}
