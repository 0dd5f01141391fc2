using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Chasm.UpdateSystems
{
	/// <summary>
	/// Runs long work (such as building the world) on a worker task and hands the outcome back on
	/// the game thread: Update, called once a frame, starts pending operations and concludes the
	/// finished ones.
	/// </summary>
	public class AsyncOperationManager
	{
		public static readonly AsyncOperationManager Use = new AsyncOperationManager();

		readonly List<IAsyncOperation> m_operations = new List<IAsyncOperation>();

		/// <summary>
		/// Queues work to run on a worker; completed gets the result (failed, with the exception,
		/// when the work threw) on the game thread.
		/// </summary>
		public void AddPending(Action work, Action<GenericResult> completed)
		{
			Add(new WorkOperation(work, completed));
		}

		public void Add(IAsyncOperation operation)
		{
			lock (m_operations) {
				m_operations.Add(operation);
			}
		}

		public bool IsBusy
		{
			get
			{
				lock (m_operations) {
					return m_operations.Count > 0;
				}
			}
		}

		public void Update()
		{
			List<IAsyncOperation> finished = null;
			lock (m_operations) {
				foreach (var operation in m_operations) {
					if (!operation.Started) {
						operation.Begin();
					} else if (operation.Done) {
						(finished ?? (finished = new List<IAsyncOperation>())).Add(operation);
					}
				}
				if (finished != null) {
					m_operations.RemoveAll(finished.Contains);
				}
			}
			if (finished != null) {
				foreach (var operation in finished) {
					operation.Conclude();
				}
			}
		}

		class WorkOperation : AsyncTaskOperation
		{
			readonly Action<GenericResult> m_completed;

			public WorkOperation(Action work, Action<GenericResult> completed)
			{
				Task = new Task(work);
				m_completed = completed;
			}

			public override bool Done
			{
				get { return Task.IsCompleted; }
			}

			public override void Conclude()
			{
				var result = new GenericResult();
				if (Task.IsFaulted) {
					result.Failed = true;
					result.Ex = Task.Exception.InnerExceptions.Count == 1 ? Task.Exception.InnerException : Task.Exception;
				} else {
					result.Success = true;
				}
				if (m_completed != null) {
					m_completed(result);
				}
			}
		}
	}
}
