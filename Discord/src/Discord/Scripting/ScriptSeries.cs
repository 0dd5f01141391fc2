/*
 * Runs a list of tasks in order, one step per Update call, while async tasks continue alongside.
 * CurrentTask indexes the task being run and LastTask the one already initialized, so each task's
 * Intialize runs once, on the first update that reaches it. A task that stops running advances the
 * index. One still running and marked async also advances and moves to the async list, which is
 * updated every call until each of its tasks stops. Update returns false only once every task has
 * been passed and no async task remains, and then rewinds the series so it can run again.
 */
using System;
using System.Collections.Generic;

namespace Discord.Scripting
{
    /// <summary>
    ///   Stores a series of actions that are in a state
    /// </summary>
    public class ScriptSeries
    {
        private readonly LinkedList<IScriptTask> _asyncScriptsRunning = new LinkedList<IScriptTask>();
        public int CurrentTask = 0;
        public bool Enabled = true;
        public bool IsRunning = false;
        public int LastTask = -1;
        public List<LinkedListNode<IScriptTask>> Scripts = new List<LinkedListNode<IScriptTask>>();

        /// <summary>
        /// PerformAction calls this with 0 for the first step; ScriptEngine.Update then calls it
        /// with frame seconds.
        /// </summary>
        internal bool Update(float elaspedTime)
        {
            for (LinkedListNode<IScriptTask> task = _asyncScriptsRunning.First; task != null; task = task.Next)
            {
                task.Value.Update(elaspedTime);
                if (!task.Value.IsRunning)
                {
                    LinkedListNode<IScriptTask> oldTask = task.Previous;
                    _asyncScriptsRunning.Remove(task);
                    task = oldTask;
                    if (task == null)
                    {
                        break;
                    }
                }
            }

            // For example, with two tasks that each finish at once: call 1 runs task 0 and returns
            // true, call 2 runs task 1 and returns true, and call 3 finds none left and returns
            // false.
            if (CurrentTask < Scripts.Count)
            {
                LinkedListNode<IScriptTask> task = Scripts[CurrentTask];

                if (CurrentTask != LastTask)
                {
                    task.Value.Intialize();
                    LastTask = CurrentTask;
                }

                task.Value.Update(elaspedTime);
                // A task that is still running and not async holds the series here and is updated
                // again on the next call.
                if (!task.Value.IsRunning)
                {
                    CurrentTask++;
                }
                else if (task.Value.IsAsync)
                {
                    CurrentTask++;
                    _asyncScriptsRunning.AddLast(task);
                }
                return true;
            }

            if (_asyncScriptsRunning.Count == 0)
            {
                IsRunning = false;
                CurrentTask = 0;
                LastTask = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Also resets and removes every async node in the list.
        /// </summary>
        internal void Reset()
        {
            IsRunning = false;
            CurrentTask = 0;
            LastTask = -1;

            for (LinkedListNode<IScriptTask> task = _asyncScriptsRunning.First; task != null; task = task == null ? _asyncScriptsRunning.First : task.Next)
            {
                task.Value.Reset();
                LinkedListNode<IScriptTask> oldTask = task.Previous;
                _asyncScriptsRunning.Remove(task);
                task = oldTask;
                if (task == null)
                {
                    continue;
                }
            }
        }
    }
}
