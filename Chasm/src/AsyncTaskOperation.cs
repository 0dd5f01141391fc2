/*
 * Wraps a Task as an IAsyncOperation: the Task must be assigned before Begin, which flags it
 * started and then starts it.
 */
using System.Threading.Tasks;

namespace Chasm
{
	public abstract class AsyncTaskOperation : IAsyncOperation {

		public Task Task;
		public bool TaskStarted;
		public abstract bool Done { get; }
		public abstract void Conclude ();

		#region IAsyncOperation implementation

		bool IAsyncOperation.Started {
			get {
				return TaskStarted;
			}
		}

		void IAsyncOperation.Begin ()
		{
			TaskStarted = true;
			Task.Start ();
		}

		#endregion
	}
}
