using System;

namespace Discord.Scripting
{
    /// <summary>
    ///   Task that calls method
    /// </summary>
    public class ScriptTask : IScriptTask
    {
        public object[] Params;
        public Delegate Task;


        /// <summary>
        ///   Initializes a new intance of the <see cref = "ScriptTask" /> class.
        /// </summary>
        /// <param name="task"></param>
        public ScriptTask(Delegate task, object[] param)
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

        /// <summary>
        /// Invoked every frame. A bool result of true ends the task, false keeps it running, and
        /// any other result ends it after one call.
        /// </summary>
        public void Update(float elaspedTime)
        {
            object retObj = Task.DynamicInvoke(Params);
            if (retObj is Boolean)
            {
                IsRunning = !((Boolean)retObj);
            }
            else
            {
                IsRunning = false;
            }    
        }

        public void Intialize()
        {
         
        }

        public void Reset()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Never set by the engine, so it stays false and the series waits on this task.
        /// </summary>
        public bool IsAsync
        {
            get;
            set;
        }
    }
}
