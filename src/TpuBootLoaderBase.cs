/*
 * Shared base for the boot-loader screens: it passes initialization to the TPU window base and
 * turns numeric controller return codes into popup messages. A code is formatted as hex, prefixed
 * with 0x, and used as a key into a resource set that is loaded once and held in a static field
 * shared by all instances.
 */
using System.Text;
using System.Xml;

using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{
	public class TpuBootloaderBase : TpuWindowBase
	{
		/// <summary>
		/// These are the values that child-window Hr codes are compared against. SYS_CTRL_S_OK is
		/// the one code TpuShowRobReturnCode treats as needing no popup.
		/// </summary>
		internal enum ReturnCode : uint
		{
			S_OK = 0x0000,
			E_FAIL = 0x80004005,
			SYS_CTRL_S_OK = 0x0048000,
			SYS_CTRL_E_SUBNET_MASK = 0xC0048426,
			SYS_CTRL_E_IP_ADDRESS = 0xC0048427,
			SYS_CTRL_E_IP_ADDRESS_DUPLICATE = 0xC0048428
		}

		// Define a static variable for the resources.
		static private DRAVEVIO.Robotics.Paint.Resources.Resources m_RobReturnCodesResources = null;
		// Define the static property for the resources.
		static private DRAVEVIO.Robotics.Paint.Resources.Resources RobReturnCodesResources
		{
			get
			{
				// The set is loaded on first access only and reused by every later lookup.
				if (m_RobReturnCodesResources == null)
				{
					m_RobReturnCodesResources = DRAVEVIO.Robotics.Paint.Resources.ResourceManager.Instance.LoadResources("DRAVEVIO.Robotics.Paint.Controller.IRC5.RobReturnCodes");
				}

				return m_RobReturnCodesResources;
			}
		}

		public TpuBootloaderBase()
		{
		}

		protected override bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
		{
			if (base.TpuInitialize(iTpuApplication, xmlConfiguration) == false)
				return false;

			return true;
		}

		#region Functions
		public static string FormatRobReturnCode(uint hr)
		{
			// ToString("x") gives lower-case hex without padding, so 0x0048000 becomes the key
			// "0x48000".
			return RobReturnCodesResources.GetString("0x" + hr.ToString("x"));
		}

		protected void TpuShowRobReturnCode(uint hr)
		{
			if (hr == (uint)ReturnCode.SYS_CTRL_S_OK)
				return;

			base.TpuShowPopup(new TpuPopupMessage(TpuBootloaderBase.FormatRobReturnCode(hr), Buttons.Close | Buttons.Caption | Buttons.Error, Buttons.Close));
		}
		#endregion
	}
}
