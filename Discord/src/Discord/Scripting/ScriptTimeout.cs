/*
 * A non-async script task that stays running until the time accumulated through Update exceeds
 * Duration.
 */
using Discord.Framework;
using Microsoft.Xna.Framework;

namespace Discord.Scripting
{
    public class ScriptTimeout : IScriptTask
    {
        public ScriptTimeout(float duration)
        {
            Duration = duration;
        }

        public float Duration { get; set; }

        public float ElapsedTime { get; set; }


        public bool IsAsync
        {
            get { return false; }
        }

        public bool IsRunning { get; set; }


        public void Intialize()
        {
            ElapsedTime = 0;
            IsRunning = true;
        }


        public void Reset()
        {
            // Leaves ElapsedTime as it is; only Intialize zeroes it.
            IsRunning = false;
        }


        public void Update(float elaspedTime)
        {
            ElapsedTime += elaspedTime;
            // Strictly greater, so with Duration 2 and steps of 1 the task is still running after
            // two updates and stops on the third.
            if (ElapsedTime > Duration)
            {
                IsRunning = false;
            }
        }
    }
}
