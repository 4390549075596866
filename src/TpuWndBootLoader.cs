/*
 * Main boot-loader window. On initialization it takes the boot server singleton, hooks its
 * connection event, starts a controller scan, and then blocks, retrying Connect once per second
 * until it succeeds. While shown, it fills the title and labels with the server's version,
 * selected system and IP address. Shortcut commands open the network or system-selection child
 * windows or ask to confirm a restart, and a confirmed popup queues Restart as a job. If the
 * connection is lost, or the scanner drops the controller with the server's GUID, the
 * application's Hardware object is reset.
 */
using System;
using System.Text;
using System.Drawing;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;

using Log = DRAVEVIO.Robotics.Paint.Logging.Log;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{
	public partial class TpuWndBootLoader : TpuBootloaderBase
	{
		#region Control declarations
		IContainer components = null;
		DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblCopyright;
		DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblIpAddress;
		DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblSelectedSystem;
		DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPictureBox pbDRAVEVIOLogo;

		#endregion

		#region Private members
		/// <summary>
		/// Set only when _bootServer is still null, so repeated initialization does not subscribe
		/// the handlers twice; Dispose unsubscribes them.
		/// </summary>
		DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller _bootServer;
		Scanner _scanner;
		#endregion

		#region TpuWindowBase override methods
		public TpuWndBootLoader()
		{
			InitializeComponent();
		}

		// Called when the TPU application is starting up, and the tunable parameter is available 
		protected override bool TpuInitialize(ITpuApplication iTpuApplication, System.Xml.XmlNode xmlConfiguration)
		{
			try
			{
				if (!base.TpuInitialize(iTpuApplication, xmlConfiguration))
					return false;

				// Resolve controller to connect to
				#region Resolve controller name
				if (_bootServer == null)
				{
					// A null instance means no boot server is present, and initialization then
					// fails.
					_bootServer = DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller.Instance;
					// bootserver not installed
					if (_bootServer == null)
						return false;

					_bootServer.ConnectionChanged += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller, bool>(_bootServer_ConnectionChanged);

					_scanner = new Scanner();
					_scanner.Scan();
					_scanner.DroppedController += new Handler<ControllerInfo>(_scanner_DroppedController);
				}

				// The event is set only after Connect returns true. WaitOne(1000) both ends the
				// loop and spaces attempts one second apart, so a false result or an exception
				// simply leads to another try, with no limit on attempts.
				ManualResetEvent booted = new ManualResetEvent(false);

				do
				{
					try
					{
						Log.Msg(Log.Severity.DieWhenDone, "Connect()...");
						if (iTpuApplication != null && iTpuApplication.TpuStartup != null)
							iTpuApplication.TpuStartup.Trace("Connect()...");

						if (_bootServer.Connect())
						{
							Log.Msg(Log.Severity.DieWhenDone, "controller connected.");
							if (iTpuApplication != null && iTpuApplication.TpuStartup != null)
								iTpuApplication.TpuStartup.Trace("controller connected.");
							booted.Set();
						}
					}
					catch (TransportException e)
					{
						// Each failure is logged and traced to the startup display, and then the
						// loop tries again.
						Log.Exception(e);
						if (iTpuApplication != null && iTpuApplication.TpuStartup != null)
							iTpuApplication.TpuStartup.Trace(e.Message);
					}
					catch (SocketException e)
					{
						Log.Exception(e);
						if (iTpuApplication != null && iTpuApplication.TpuStartup != null)
							iTpuApplication.TpuStartup.Trace(e.Message);
					}
					catch (Exception e)
					{
						Log.Exception(e);
						if (iTpuApplication != null && iTpuApplication.TpuStartup != null)
							iTpuApplication.TpuStartup.Trace(e.Message);
					}
				}
				while (!booted.WaitOne(1000, false));
				booted.Close();
				#endregion

				return true;
			}
			catch (Exception e)
			{
				// Any other error, including one from the base initializer, is logged and reported
				// as failed initialization.
				Log.Exception(e);
				return false;
			}
		}

		void _scanner_DroppedController(ControllerInfo sender)
		{
			// Only the drop of the controller this window is connected to causes a reset; other
			// scanned controllers are ignored.
			if (sender.GUID.Equals(_bootServer.GUID))
			{
				try
				{
					(m_iTpuApplication.Hardware as DRAVEVIO.Robotics.Paint.TPU.Hardware.Hardware).Reset();
				}
				catch (Exception e)
				{
					Log.Exception(e);
				}
			}
		}

		void _bootServer_ConnectionChanged(DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller sender, bool value)
		{
			try
			{
				// Only a disconnect acts; a change to true is ignored.
				if (value == false)
				{
					(m_iTpuApplication.Hardware as DRAVEVIO.Robotics.Paint.TPU.Hardware.Hardware).Reset();
				}
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		// Called every time the TPU is shown, initialize graphical elements here
		protected override void TpuActivate()
		{
			try
			{
				base.TpuActivate();

				#region Update window with robot controller information
				// If _bootServer is null, the labels keep the placeholder texts set by
				// InitializeComponent.
				if (_bootServer != null)
				{
					string version = _bootServer.GetVersionInfo();
					SetWindowTitle(String.Format(this.GetString("Version"), version));

					string system = _bootServer.GetSelectedSystem();
					// A null or empty selection shows the NoSystem text in place of a system name.
					if (system == null || system.Length == 0)
						system = this.GetString("NoSystem");
					lblSelectedSystem.Text = String.Format(this.GetString("SelectedSystem"), system);

					string iPAddress, subnetMask, gateway, macAddress;
					// Only the IP address is displayed; the mask, gateway and MAC outputs are
					// discarded.
					_bootServer.GetLANAdapterInfo(out iPAddress, out subnetMask, out gateway, out macAddress);
					lblIpAddress.Text = String.Format(this.GetString("ControllerIPaddress"), iPAddress);
				}
				#endregion
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}


		// Called when a command from the TPU shortcut bar has been pressed
		public override void OnTpuCommand(Controls.TpuShortcutBar.TpuShortcut sender)
		{
			try
			{
				// Unknown IDs do nothing. Both child windows receive the shared boot server, and
				// the network window's result returns through TpuFinishedChildWindow.
				switch (sender.ID)
				{
					case "Network":
						TpuShowWindow(new TpuWndBootLoaderNetwork(_bootServer));
						break;

					case "System":
						TpuShowWindow(new TpuWndBootLoaderSelect(_bootServer));
						break;

					case "Restart":
						{
							String message;

							// Starting with an empty string means a missing boot server falls
							// through to the RestartNoSystem text.
							String system = String.Empty;
							if (_bootServer != null)
								system = _bootServer.GetSelectedSystem();
							if (system != null && system.Length > 0)
							{
								message = String.Format(this.GetString("RestartWithSystem"), system);
							}
							else
							{
								message = this.GetString("RestartNoSystem");
							}

							// The user's answer is handled in TpuPopupFinished.
							base.TpuShowPopup(new TpuPopupMessage(message, Buttons.Ok | Buttons.Cancel | Buttons.Caption, Buttons.Ok));
						}
						break;
				}
 			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}


		// Called when the TpuPopup is finished, and the callback supplied in TpuShowPopup is called
		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			try
			{
				base.TpuPopupFinished(tpuPopup);

				TpuPopupMessage popupMessage = tpuPopup as TpuPopupMessage;
				if (popupMessage != null)
				{
					// Both the restart confirmation and the new-settings popup end here. Ok passes
					// Restart to QueueJob with null data, while any other result does nothing.
					switch (popupMessage.Result)
					{
						case Buttons.Ok:
							// ok
							QueueJob(new TpuGuiBase.WorkHandler(this.Restart), null);
							break;
						case Buttons.Cancel:
							// cancel
							break;
					}
				}
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		// Called when the child window from TpuShowWindow has finnished
		protected override void TpuFinishedChildWindow(TpuWindowBase child)
		{
			base.TpuFinishedChildWindow(child);

			if (child is TpuWndBootLoaderNetwork)
			{
				TpuWndBootLoaderNetwork network = child as TpuWndBootLoaderNetwork;

				// Hr is cast to ReturnCode. S_OK needs nothing, SYS_CTRL_S_OK asks whether to
				// restart, and any other value, including one not in the enum, is shown through
				// the return-code resources.
				switch ((ReturnCode)network.Hr)
				{
					case ReturnCode.S_OK:
						break;
					case ReturnCode.SYS_CTRL_S_OK:
						// New network settings are adviced to be committed. Restart controller?
						base.TpuShowPopup(new TpuPopupMessage(this.GetString("NewSettingsRestart"), Buttons.Ok | Buttons.Cancel | Buttons.Caption, Buttons.Ok));
						break;
					default:
						TpuShowRobReturnCode(network.Hr);
						break;
				}
			}
		}

		// Queued by TpuPopupFinished: restarts the controller, whose dropped connection resets the pendant
		void Restart(object data)
		{
			// A null server makes this a no-op, and exceptions are logged, not rethrown.
			try
			{
				if (_bootServer != null)
					_bootServer.Restart();
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			// The boot server and the scanner outlive this window, so their handlers are removed.
			if (disposing && _bootServer != null)
				_bootServer.ConnectionChanged -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller, bool>(_bootServer_ConnectionChanged);
			if (disposing && _scanner != null)
				_scanner.DroppedController -= new Handler<ControllerInfo>(_scanner_DroppedController);

			base.Dispose(disposing);
		}
		#endregion

		#region Windows.Forms generated code
		/// <summary>
		/// Designer layout for a 320 by 192 window. The {0} label texts are replaced with formatted
		/// values in TpuActivate.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TpuWndBootLoader));
			this.lblSelectedSystem = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblCopyright = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.pbDRAVEVIOLogo = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPictureBox();
			this.SuspendLayout();
			// 
			// lblSelectedSystem
			// 
			this.lblSelectedSystem.Alignment = System.Drawing.StringAlignment.Center;
			this.lblSelectedSystem.BackColor = System.Drawing.Color.White;
			this.lblSelectedSystem.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblSelectedSystem.DoubleBuffered = false;
			this.lblSelectedSystem.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblSelectedSystem.Location = new System.Drawing.Point(10, 113);
			this.lblSelectedSystem.Name = "lblSelectedSystem";
			this.lblSelectedSystem.Size = new System.Drawing.Size(300, 18);
			this.lblSelectedSystem.TabIndex = 1;
			this.lblSelectedSystem.Text = "Selected System: {0}";
			this.lblSelectedSystem.Transparent = true;
			// 
			// lblIpAddress
			// 
			this.lblIpAddress.Alignment = System.Drawing.StringAlignment.Center;
			this.lblIpAddress.BackColor = System.Drawing.Color.White;
			this.lblIpAddress.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblIpAddress.DoubleBuffered = false;
			this.lblIpAddress.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblIpAddress.Location = new System.Drawing.Point(10, 93);
			this.lblIpAddress.Name = "lblIpAddress";
			this.lblIpAddress.Size = new System.Drawing.Size(300, 18);
			this.lblIpAddress.TabIndex = 3;
			this.lblIpAddress.Text = "Controller IP address: {0}";
			this.lblIpAddress.Transparent = true;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Alignment = System.Drawing.StringAlignment.Center;
			this.lblCopyright.BackColor = System.Drawing.Color.White;
			this.lblCopyright.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblCopyright.DoubleBuffered = false;
			this.lblCopyright.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblCopyright.Location = new System.Drawing.Point(10, 173);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(300, 18);
			this.lblCopyright.TabIndex = 7;
			this.lblCopyright.Text = "© Copyright 2007 DRAVEVIO. All rights reserved.";
			this.lblCopyright.Transparent = true;
			// 
			// pbDRAVEVIOLogo
			// 
			this.pbDRAVEVIOLogo.BackColor = System.Drawing.Color.White;
			this.pbDRAVEVIOLogo.DoubleBuffered = false;
			this.pbDRAVEVIOLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbDRAVEVIOLogo.Image")));
			this.pbDRAVEVIOLogo.Location = new System.Drawing.Point(123, 49);
			this.pbDRAVEVIOLogo.Name = "pbDRAVEVIOLogo";
			this.pbDRAVEVIOLogo.Size = new System.Drawing.Size(74, 29);
			this.pbDRAVEVIOLogo.TabIndex = 8;
			this.pbDRAVEVIOLogo.Transparent = true;
			// 
			// TpuWndBootLoader
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pbDRAVEVIOLogo);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.lblIpAddress);
			this.Controls.Add(this.lblSelectedSystem);
			this.Name = "TpuWndBootLoader";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
