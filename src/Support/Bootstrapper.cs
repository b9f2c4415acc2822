using System;
using System.Threading;
using System.Windows.Forms;

namespace Support
{
	internal static class Bootstrapper
	{
		private static bool initialized;

		/// <summary>
		/// Runs once per process at the start: errors that no handler caught are written to the log
		/// (opened right after this) instead of being lost.
		/// </summary>
		internal static void Initialize()
		{
			if (Bootstrapper.initialized)
			{
				return;
			}
			Bootstrapper.initialized = true;
			Application.ThreadException += (object sender, ThreadExceptionEventArgs e) => AppController.LogMessage("Unhandled error: " + e.Exception);
			AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs e) => AppController.LogMessage("Unhandled error: " + e.ExceptionObject);
		}
	}
}
