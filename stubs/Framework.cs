// Stand-in for the pendant framework's basics (delegates, logging, resource tables, the application's
// interfaces, its start-up trace and its hardware), written from what src/ calls.
using System;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint
{
	public delegate void Handler();
	public delegate void Handler<T>(T value);
	public delegate void Handler<T1, T2>(T1 value1, T2 value2);
}

namespace DRAVEVIO.Robotics.Paint.Logging
{
	public static class Log
	{
		public enum Severity
		{
			DieWhenDone,
			TRACE_FUNCTION,
			Critical
		}

		public static void Msg(Severity severity, string message)
		{
			Console.WriteLine(severity + ": " + message);
		}

		public static void Exception(Exception e)
		{
			Console.WriteLine("Exception: " + e);
		}
	}
}

namespace DRAVEVIO.Robotics.Paint.Resources
{
	public class ResourceManager
	{
		public static readonly ResourceManager Instance = new ResourceManager();

		// The stand-in's tables are embedded in this assembly under their names.
		public Resources LoadResources(string name)
		{
			return new Resources(new System.Resources.ResourceManager(name, typeof(ResourceManager).Assembly));
		}
	}

	public class Resources
	{
		System.Resources.ResourceManager m_table;

		public Resources(System.Resources.ResourceManager table)
		{
			m_table = table;
		}

		// The text of that key, or null.
		public string GetString(string key)
		{
			return m_table.GetString(key);
		}
	}
}

namespace DRAVEVIO.Robotics.Paint.TPU
{
	public interface ITpuApplication
	{
		TpuStartup TpuStartup { get; }
		object Hardware { get; }
		void SetMenuUas(IMenuUas menuUas);
	}

	public interface ITpuPlugIn
	{
		void Initialize(ITpuApplication iTpuApplication);
	}

	public interface IMenuUas
	{
		bool CheckIfUserHasGrant(string grantName, string mode);
	}

	public class TpuStartup
	{
		public void Trace(string message)
		{
			Console.WriteLine(message);
		}
	}
}

namespace DRAVEVIO.Robotics.Paint.TPU.Hardware
{
	public class Hardware
	{
		Form m_application;

		public Hardware(Form application)
		{
			m_application = application;
		}

		// The pendant restarts: the application's window closes, which ends the start.
		public void Reset()
		{
			Log.Msg(Log.Severity.Critical, "Hardware.Reset(): the pendant resets.");
			if (m_application.IsHandleCreated)
				m_application.BeginInvoke(new MethodInvoker(m_application.Close));
		}
	}
}
