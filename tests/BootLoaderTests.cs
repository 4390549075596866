/*
 * Runs the boot loader end to end under xUnit. Each test points BOOTSERVER_SYSTEMS at a fresh
 * temporary folder: while that folder exists Controller.Instance answers, and its subfolders are
 * the installed systems. Windows load their data on pool threads and post results back with
 * BeginInvoke, so the helpers poll with WaitFor and pump messages on the test thread, which owns
 * the form. The variable and the controller singleton are shared by the whole process, so the
 * assembly turns off parallel runs and the constructor resets the controller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TpuBootLoader.Tests
{
	// Each test starts the program as its start does, on a systems folder of its own, and works it
	// through its shortcut bar and popup buttons.
	public class BootLoaderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder name.
		/// </summary>
		readonly string m_systems = Path.Combine(Path.GetTempPath(), "systems-" + Guid.NewGuid());
		/// <summary>
		/// The singleton keeps its selected system and LAN settings from one test to the next,
		/// hence the reset in the constructor.
		/// </summary>
		readonly Controller m_controller = Controller.Instance;
		TpuApplication m_application;

		public BootLoaderTests()
		{
			Environment.SetEnvironmentVariable("BOOTSERVER_SYSTEMS", m_systems);
			// The controller answers while the reset runs; each test makes the folder again.
			Directory.CreateDirectory(m_systems);
			m_controller.DeselectSystem();
			m_controller.SetLANAdapterIPMethod(LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_NO_IP_ADDRESS);
			m_controller.SetLANAdapterIPConfig("0.0.0.0", "255.255.255.0", "0.0.0.0");
			// Each test begins with the controller not answering, until the test or Start makes
			// the folder.
			Directory.Delete(m_systems);
		}

		public void Dispose()
		{
			if (m_application != null)
				m_application.Dispose();
			// Deletes recursively because tests add system subfolders; tests that delete the
			// folder leave nothing here.
			if (Directory.Exists(m_systems))
				Directory.Delete(m_systems, true);
		}

		#region Helpers
		/// <summary>
		/// Polls until the condition holds and fails after 10 seconds; DoEvents runs the delegates
		/// queued with BeginInvoke, since no message loop runs in a test.
		/// </summary>
		static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		// Lets queued jobs run, for what must not happen.
		static void Pump()
		{
			Stopwatch watch = Stopwatch.StartNew();
			// 700 ms is longer than the 500 ms period of the Scanner's timer.
			WaitFor(() => watch.ElapsedMilliseconds > 700);
		}

		void Start(params string[] systems)
		{
			Directory.CreateDirectory(m_systems);
			foreach (string system in systems)
				Directory.CreateDirectory(Path.Combine(m_systems, system));
			m_application = Program.Start();
			m_application.Show();
			// The window becomes active only after its data job has run and ShowWindow's posted
			// delegate has added it.
			WaitFor(() => m_application.ActiveWindow is TpuWndBootLoader);
		}

		T Open<T>(string shortcut) where T : TpuWindowBase
		{
			// The wait ends on a child that the shortcut shows, or on the parent again once
			// FinishWindow removes a child (Back, OK).
			Press(shortcut);
			WaitFor(() => m_application.ActiveWindow is T);
			return (T)m_application.ActiveWindow;
		}

		// The grid is built before the window shows.
		TpuGrid OpenSystemScreen()
		{
			return (TpuGrid)Open<TpuWndBootLoaderSelect>("System").Controls["gridData"];
		}

		/// <summary>
		/// Clicks the bar button named by the shortcut ID; TpuApplication passes the command on
		/// only if the access plug-in grants it.
		/// </summary>
		void Press(string shortcut)
		{
			((Button)m_application.Controls.OfType<TpuShortcutBar>().Single().Controls[shortcut]).PerformClick();
		}

		TpuPopupMessage Popup()
		{
			WaitFor(() => m_application.ActivePopup != null);
			return (TpuPopupMessage)m_application.ActivePopup;
		}

		/// <summary>
		/// Searches nested controls because the buttons sit in a FlowLayoutPanel, named by
		/// Buttons.Texts (Yes, OK, No, Cancel, Close).
		/// </summary>
		void Answer(string button)
		{
			((Button)Popup().Controls.Find(button, true).Single()).PerformClick();
		}

		string Text(string control)
		{
			return m_application.ActiveWindow.Controls[control].Text;
		}
		#endregion

		#region Boot screen, restart and reset
		[Fact]
		public void StartWaitsForTheControllerAndShowsItsData()
		{
			Task.Run(() =>
			{
				Thread.Sleep(1500);
				Directory.CreateDirectory(m_systems);
			});
			Stopwatch watch = Stopwatch.StartNew();
			m_application = Program.Start();
			// Program.Start has to block until the folder appears; the check asks for 1000 of the
			// 1500 ms to leave slack.
			Assert.True(watch.ElapsedMilliseconds >= 1000);
			m_application.Show();
			WaitFor(() => m_application.ActiveWindow is TpuWndBootLoader);
			Assert.Equal("Boot mode, version " + m_controller.GetVersionInfo(), m_application.Controls["title"].Text);
			Assert.Equal("Selected system: none", Text("lblSelectedSystem"));
			// After the reset the method is no address, so GetLANAdapterInfo gives "" and the
			// label ends after the colon.
			Assert.Equal("Controller IP address: ", Text("lblIpAddress"));
		}

		[Fact]
		public void RestartAsksWithTheSystemAndOkResetsThePendant()
		{
			Directory.CreateDirectory(Path.Combine(m_systems, "Alpha"));
			m_controller.SelectSystem("Alpha");
			Start();
			Assert.Equal("Selected system: Alpha", Text("lblSelectedSystem"));
			Press("Restart");
			Assert.Equal("Restart the controller with the system Alpha?", Popup().Text);
			Answer("Cancel");
			Pump();
			Assert.False(m_application.IsDisposed);
			Press("Restart");
			Answer("OK");
			// Hardware.Reset closes the form through BeginInvoke, and closing a form shown with
			// Show disposes it.
			WaitFor(() => m_application.IsDisposed);
		}

		[Fact]
		public void OnlyTheConnectedControllerDroppingResetsThePendant()
		{
			Start();
			MethodInfo dropped = typeof(TpuWndBootLoader).GetMethod("_scanner_DroppedController", BindingFlags.NonPublic | BindingFlags.Instance);
			// The info carries a new GUID, not the controller's, so no reset may follow.
			dropped.Invoke(m_application.ActiveWindow, new object[] { new ControllerInfo(Guid.NewGuid()) });
			Pump();
			Assert.False(m_application.IsDisposed);
			// With the folder gone, Answers turns false and the Scanner raises DroppedController
			// with the controller's own GUID.
			Directory.Delete(m_systems);
			WaitFor(() => m_application.IsDisposed);
		}
		#endregion

		#region Network screen
		[Fact]
		public void NetworkWritesNewFixedSettingsAndAsksToRestart()
		{
			Start();
			TpuWndBootLoaderNetwork network = Open<TpuWndBootLoaderNetwork>("Network");
			Assert.True(((TpuRadioButton)network.Controls["tpuRbNoIpAddress"]).Checked);
			((TpuRadioButton)network.Controls["tpuRbFixedIP"]).Checked = true;
			TpuSelector address = (TpuSelector)network.Controls["tpuSelectorIpAddress"];
			address.Value = "256.000.000.005";
			Assert.Equal("000.000.000.000", address.Value);
			address.Value = "010.000.000.005";
			((TpuSelector)network.Controls["tpuSelectorGateway"]).Value = "010.000.000.001";
			Press("OK");
			Assert.Equal("The new network settings take effect when the controller restarts. Restart the controller now?", Popup().Text);
			Answer("Cancel");
			WaitFor(() => Text("lblIpAddress") == "Controller IP address: 10.0.0.5");
			string ipAddress, subnetMask, gateway;
			m_controller.GetLANAdapterIPConfig(out ipAddress, out subnetMask, out gateway);
			Assert.Equal("10.0.0.5 255.255.255.0 10.0.0.1", ipAddress + " " + subnetMask + " " + gateway);
		}

		[Fact]
		public void NetworkShowsTheControllersRefusal()
		{
			Start();
			TpuWndBootLoaderNetwork network = Open<TpuWndBootLoaderNetwork>("Network");
			((TpuRadioButton)network.Controls["tpuRbFixedIP"]).Checked = true;
			((TpuSelector)network.Controls["tpuSelectorIpAddress"]).Value = "010.000.000.005";
			((TpuSelector)network.Controls["tpuSelectorSubnet"]).Value = "255.000.255.000";
			Press("OK");
			Assert.Equal("The subnet mask is not valid.", Popup().Text);
			Assert.Equal(Popup().Text, TpuBootloaderBase.FormatRobReturnCode(0xC0048426));
		}

		// OK runs the save at once; the boot screen shows Hr.
		[Fact]
		public void NetworkReportsASaveThatFailsInTheTransport()
		{
			Start();
			TpuWndBootLoaderNetwork network = Open<TpuWndBootLoaderNetwork>("Network");
			// The LAN setters call Reach, which throws TransportException once the folder is gone.
			Directory.Delete(m_systems);
			Press("OK");
			Assert.Equal("The operation failed.", TpuBootloaderBase.FormatRobReturnCode(network.Hr));
		}

		[Fact]
		public void NetworkWithoutChangeWritesNothing()
		{
			Start();
			Open<TpuWndBootLoaderNetwork>("Network");
			Open<TpuWndBootLoader>("OK");
			// Waits long enough for a restart question or an error to appear if either were going
			// to.
			Pump();
			Assert.Null(m_application.ActivePopup);
		}
		#endregion

		#region System screen
		[Fact]
		public void SystemSelectsDeselectsAndShowsTheChoiceAfterBack()
		{
			Start("Alpha", "Beta");
			TpuGrid grid = OpenSystemScreen();
			// There is one header row, then Alpha and Beta in ordinal order, so row 2 is Beta.
			Assert.Equal(3, grid.Items.Rows);
			grid.Row = 2;
			Press("Select");
			// ImageIndex 1 marks the selected system; pressing Select on it again deselects it.
			WaitFor(() => m_controller.GetSelectedSystem() == "Beta" && grid.Items[0, 2].ImageIndex == 1);
			Press("Select");
			WaitFor(() => m_controller.GetSelectedSystem() == "" && grid.Items[0, 2].ImageIndex == 0);
			grid.Row = 1;
			Press("Select");
			WaitFor(() => grid.Items[0, 1].ImageIndex == 1);
			Open<TpuWndBootLoader>("Back");
			Assert.Equal("Selected system: Alpha", Text("lblSelectedSystem"));
		}

		[Fact]
		public void SystemDeleteRemovesTheFolderAndTheRow()
		{
			Start("Alpha", "Beta");
			TpuGrid grid = OpenSystemScreen();
			Assert.Equal(3, grid.Items.Rows);
			grid.Row = 2;
			Press("Delete");
			Assert.Equal("Delete the system Beta?", Popup().Text);
			Answer("Yes");
			WaitFor(() => grid.Items.Rows == 2 && m_application.ActivePopup == null);
			Assert.Equal("Alpha", grid.Items[0, 1].Text);
			Assert.False(Directory.Exists(Path.Combine(m_systems, "Beta")));
		}

		[Fact]
		public void SystemDeleteKeepsTheControllersRefusalOpen()
		{
			Start("Alpha", "Beta");
			OpenSystemScreen().Row = 2;
			Press("Delete");
			// Removing the folder between the question and Yes makes RemoveSystem return
			// SYS_CTRL_E_NO_SUCH_SYSTEM, and that popup stays open until Close.
			Directory.Delete(Path.Combine(m_systems, "Beta"));
			Answer("Yes");
			Pump();
			Assert.Equal("The system is not installed.", Popup().Text);
			Answer("Close");
			// No wait is needed, because the click ends the popup synchronously through
			// FinishPopup.
			Assert.Null(m_application.ActivePopup);
		}

		[Fact]
		public void DeleteOnNoSystemsInstalledAsksNothing()
		{
			Start();
			TpuGrid grid = OpenSystemScreen();
			Assert.Equal("No systems installed", grid.Items[0, 1].Text);
			Press("Delete");
			Pump();
			Assert.Null(m_application.ActivePopup);
		}
		#endregion
	}
}
