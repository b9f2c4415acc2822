using System;
using System.Windows.Forms;
using Support;

namespace AlteNix
{
	internal static class Program
	{
		/// <summary>
		/// Starts the tool: data folder, log and status file first, then the main window. On close the
		/// server is stopped and the status file is written.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			AppController.Startup();
			MainWindow window = new MainWindow();
			MainForms.MainWindow = window;
			Application.Run(window);
			AppController.StopServer();
			AppController.ShutdownApp(false);
		}
	}
}
