/*
 * Menu access plug-in for the boot loader: Initialize stores the application and registers this
 * object as its menu access provider. After that, every grant check answers true, whatever the
 * grant name or mode.
 */
using System.Security.Principal;

using DRAVEVIO.Robotics.Paint;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{
	public class TpuMenuUasBootLoader : ITpuPlugIn, IMenuUas
	{
		#region Private Members
		ITpuApplication					_iTpuApplication = null; // set in Initialize
		#endregion

		#region ITpuPlugIn
		public void Initialize(DRAVEVIO.Robotics.Paint.TPU.ITpuApplication iTpuApplication)
		{
			this._iTpuApplication = iTpuApplication;
			this._iTpuApplication.SetMenuUas(this);
		}

		public event Handler<IMenuUas> Changed;
		#endregion

		#region IMenuUas

		public bool CheckIfUserHasGrant(string grantName, string mode)
		{
			return true;
		}

		#endregion

	}
}
