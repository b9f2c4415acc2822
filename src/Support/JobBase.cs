using System;
using System.Threading;

namespace Support
{
	/// <summary>
	/// A job run once per Run() on its own background thread. Finished is raised on that thread
	/// after Execute ends, so a window handling it must marshal to the UI thread.
	/// </summary>
	internal abstract class JobBase
	{
		private volatile bool cancelled;

		private volatile bool running;

		private Thread thread;

		internal event EventHandler Finished;

		internal bool IsRunning
		{
			get { return running; }
		}

		/// <summary>
		/// Starts Execute() on a new background thread.
		/// </summary>
		internal void Run()
		{
			running = true;
			thread = new Thread(ThreadBody);
			thread.IsBackground = true;
			thread.Start();
		}

		private void ThreadBody()
		{
			try
			{
				Execute();
			}
			finally
			{
				running = false;
				Finished?.Invoke(this, EventArgs.Empty);
			}
		}

		internal void Cancel()
		{
			cancelled = true;
		}

		internal bool IsCancelled()
		{
			return cancelled;
		}

		/// <summary>
		/// Clears the cancellation flag before a new run.
		/// </summary>
		internal virtual void Initialize()
		{
			cancelled = false;
		}

		/// <summary>
		/// The job body; by default it processes the job's items.
		/// </summary>
		internal virtual void Execute()
		{
			ProcessItems();
		}

		/// <summary>
		/// Item loop of jobs that work through a list; a job without items has nothing to do here.
		/// </summary>
		internal virtual void ProcessItems()
		{
		}

		/// <summary>
		/// Stops a running job (cancels and waits for its thread), then clears the flag.
		/// </summary>
		internal virtual void Reset()
		{
			Thread current = thread;
			if (current != null && current != Thread.CurrentThread)
			{
				cancelled = true;
				current.Join();
			}
			thread = null;
			cancelled = false;
		}
	}
}
