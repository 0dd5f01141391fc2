/*
 * Runs a Task and reports completion, outcome and an optional callback.
 */
using System;

namespace Chasm
{
	public sealed class GenericOp : AsyncTaskOperation {

		public Action DoneCallback;

		public override bool Done {
			get {
				// RanToCompletion, Canceled and Faulted are the only TaskStatus values at or above
				// this one, so any finished Task counts as done.
				return (int)Task.Status >= (int)System.Threading.Tasks.TaskStatus.RanToCompletion;
			}
		}

		public override void Conclude ()
		{
			// Copying to a local means a reassignment between the null check and the call cannot
			// make the invoke fail.
			var doneCallback = DoneCallback;
			if ( doneCallback != null ) doneCallback.Invoke ();
		}

		public bool Result {
			get {
				var taskStatus = Task.Status;
				if ( (int)taskStatus >= (int)System.Threading.Tasks.TaskStatus.RanToCompletion ) {
					// A cancelled Task still yields true; only a faulted one logs and rethrows its
					// innermost exception.
					if ( Task.IsFaulted ) {
						var exception = Task.Exception.GetBaseException();
						Console.WriteLine(exception);
						Console.WriteLine ("{0}.Task failed with exception: {1}.", GetType ().Name, exception.Message);
						throw exception;
					}
					return true;
				}
				return false;
			}
		}
	}
}
