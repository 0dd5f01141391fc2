/*
 * Waits out a fixed time as a synchronous script task: Intialize zeroes the elapsed time and
 * starts it, each Update adds the frame delta, and it stops once the total passes Duration.
 */
namespace welsalor.common.Scripting
{
    public class ScriptTimeout : IScriptTask
    {
        public ScriptTimeout(float duration)
        {
            this.Duration = duration;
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
            this.ElapsedTime = 0;
            this.IsRunning = true;
        }

        public void Reset()
        {
            this.IsRunning = false;
        }

        public void Update(float elaspedTime)
        {
            this.ElapsedTime += elaspedTime;

            // Strict comparison: with Duration 2 and deltas of 1, the task is still running after
            // two updates (total 2) and stops on the third (total 3).
            if (this.ElapsedTime > this.Duration)
            {
                this.IsRunning = false;
            }
        }
    }
}
