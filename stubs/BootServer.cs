// Stand-in for the controller's boot server, a device that can't be had here. Its installed systems
// are the subfolders of the folder that BOOTSERVER_SYSTEMS names (default: "systems" beside the
// program); it answers while that folder exists, and keeps its LAN settings in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC
{
	public class TransportException : Exception
	{
		public TransportException(string message) : base(message)
		{
		}
	}
}

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
	public class ControllerInfo
	{
		public ControllerInfo(Guid guid)
		{
			GUID = guid;
		}

		public Guid GUID { get; private set; }
	}

	// Finds the controller when it answers, and tells once when it stops answering.
	public class Scanner
	{
		bool m_found;
		Timer m_timer;

		public event Handler<ControllerInfo> DroppedController;

		public void Scan()
		{
			Watch(null);
			m_timer = new Timer(Watch, null, 500, 500);
		}

		void Watch(object state)
		{
			BootServer.Controller controller = BootServer.Controller.Instance;
			bool answers = controller.Answers;
			if (m_found && !answers && DroppedController != null)
				DroppedController(new ControllerInfo(controller.GUID));
			m_found = answers;
		}
	}
}

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer
{
	public enum LANAdapterMethod
	{
		BOOTSERVER_LAN_ADAPTER_DHCP,
		BOOTSERVER_LAN_ADAPTER_FIXED_IP,
		BOOTSERVER_LAN_ADAPTER_NO_IP_ADDRESS
	}

	public class Controller
	{
		#region Return codes
		const uint SYS_CTRL_S_OK = 0x0048000;
		const uint SYS_CTRL_E_SUBNET_MASK = 0xC0048426;
		const uint SYS_CTRL_E_IP_ADDRESS = 0xC0048427;
		const uint SYS_CTRL_E_IP_ADDRESS_DUPLICATE = 0xC0048428;
		const uint SYS_CTRL_E_NO_SUCH_SYSTEM = 0xC0048429;
		#endregion

		#region Private members
		bool m_connected, m_restarted;
		string m_selectedSystem = "";
		LANAdapterMethod m_method = LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_NO_IP_ADDRESS;
		string m_ipAddress = "0.0.0.0", m_subnetMask = "255.255.255.0", m_gateway = "0.0.0.0";
		#endregion

		public static readonly Controller Instance = new Controller();

		public event Handler<Controller, bool> ConnectionChanged;

		public Guid GUID { get; } = Guid.NewGuid();

		static string Folder
		{
			get { return Environment.GetEnvironmentVariable("BOOTSERVER_SYSTEMS") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "systems"); }
		}

		internal bool Answers
		{
			get { return !m_restarted && Directory.Exists(Folder); }
		}

		#region Connection
		// A call to a controller that does not answer fails in the transport.
		static void Reach()
		{
			if (!Directory.Exists(Folder))
				throw new TransportException("The controller does not answer: there is no folder " + Folder);
		}

		public bool Connect()
		{
			Reach();
			m_restarted = false;
			if (!m_connected)
			{
				m_connected = true;
				if (ConnectionChanged != null)
					ConnectionChanged(this, true);
			}
			return true;
		}

		public void Restart()
		{
			Log.Msg(Log.Severity.DieWhenDone, "Controller restarts with system '" + m_selectedSystem + "'.");
			m_restarted = true;
			if (m_connected)
			{
				m_connected = false;
				if (ConnectionChanged != null)
					ConnectionChanged(this, false);
			}
		}

		public string GetVersionInfo()
		{
			return typeof(Controller).Assembly.GetName().Version.ToString();
		}
		#endregion

		#region Systems
		public List<string> GetSystemNameList()
		{
			return Directory.GetDirectories(Folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList();
		}

		// The selected system, or "" when none is.
		public string GetSelectedSystem()
		{
			return m_selectedSystem;
		}

		public uint SelectSystem(string name)
		{
			if (!GetSystemNameList().Contains(name))
				return SYS_CTRL_E_NO_SUCH_SYSTEM;
			m_selectedSystem = name;
			return SYS_CTRL_S_OK;
		}

		public uint DeselectSystem()
		{
			m_selectedSystem = "";
			return SYS_CTRL_S_OK;
		}

		public uint RemoveSystem(string name)
		{
			if (!GetSystemNameList().Contains(name))
				return SYS_CTRL_E_NO_SUCH_SYSTEM;
			Directory.Delete(Path.Combine(Folder, name), true);
			return SYS_CTRL_S_OK;
		}
		#endregion

		#region LAN adapter
		public uint GetLANAdapterIPMethod(ref LANAdapterMethod method)
		{
			Reach();
			method = m_method;
			return SYS_CTRL_S_OK;
		}

		public uint SetLANAdapterIPMethod(LANAdapterMethod method)
		{
			Reach();
			m_method = method;
			return SYS_CTRL_S_OK;
		}

		public uint GetLANAdapterIPConfig(out string ipAddress, out string subnetMask, out string gateway)
		{
			Reach();
			ipAddress = m_ipAddress;
			subnetMask = m_subnetMask;
			gateway = m_gateway;
			return SYS_CTRL_S_OK;
		}

		// The address in use: none unless it is fixed.
		public uint GetLANAdapterInfo(out string ipAddress, out string subnetMask, out string gateway, out string macAddress)
		{
			bool fixedIp = m_method == LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_FIXED_IP;
			ipAddress = fixedIp ? m_ipAddress : "";
			subnetMask = fixedIp ? m_subnetMask : "";
			gateway = fixedIp ? m_gateway : "";
			macAddress = "02:00:00:00:00:01";
			return SYS_CTRL_S_OK;
		}

		// A fixed address must be a host of its subnet and differ from the gateway.
		public uint SetLANAdapterIPConfig(string ipAddress, string subnetMask, string gateway)
		{
			Reach();
			if (m_method == LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_FIXED_IP)
			{
				uint address, mask;
				// A mask is a run of ones, then zeros: its inverse plus one is a power of two.
				if (!Parse(subnetMask, out mask) || (~mask & (~mask + 1)) != 0)
					return SYS_CTRL_E_SUBNET_MASK;
				if (!Parse(ipAddress, out address) || address == 0 || (address & ~mask) == 0 || (address | mask) == uint.MaxValue)
					return SYS_CTRL_E_IP_ADDRESS;
				if (ipAddress == gateway)
					return SYS_CTRL_E_IP_ADDRESS_DUPLICATE;
			}
			m_ipAddress = ipAddress;
			m_subnetMask = subnetMask;
			m_gateway = gateway;
			return SYS_CTRL_S_OK;
		}

		// Four parts of 0 to 255.
		static bool Parse(string text, out uint value)
		{
			value = 0;
			string[] parts = text.Split('.');
			foreach (string part in parts)
			{
				byte number;
				if (!byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out number))
					return false;
				value = value << 8 | number;
			}
			return parts.Length == 4;
		}
		#endregion
	}
}
