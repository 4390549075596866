// The start: creates the pendant's application with the configuration file, initializes the access
// plug-in with it and runs the boot screen as the first window.
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{
	public static class Program
	{
		// The application with the boot screen started, or null when the boot screen did not initialize.
		public static TpuApplication Start()
		{
			TpuApplication application = new TpuApplication("TpuBootLoader.xml");
			new TpuMenuUasBootLoader().Initialize(application);
			return application.ShowWindow(new TpuWndBootLoader()) ? application : null;
		}

		[STAThread]
		static void Main()
		{
			TpuApplication application = Start();
			if (application != null)
				Application.Run(application);
		}
	}
}
