// Stand-in for the pendant's application, the host program that loads the plug-in: a form with a
// title line, the 320x192 window area and a shortcut bar, set up from one XML file that holds an
// element for each window class (its shortcuts and strings).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU
{
	public class TpuApplication : Form, ITpuApplication
	{
		#region Private members
		XmlDocument m_configuration = new XmlDocument();
		List<TpuWindowBase> m_windows = new List<TpuWindowBase>();
		List<TpuPopupBase> m_popups = new List<TpuPopupBase>();
		IMenuUas m_menuUas;
		Label m_title = new Label();
		Panel m_area = new Panel();
		TpuShortcutBar m_bar = new TpuShortcutBar();
		#endregion

		public TpuApplication(string configuration)
		{
			m_configuration.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configuration));
			TpuStartup = new TpuStartup();
			Hardware = new DRAVEVIO.Robotics.Paint.TPU.Hardware.Hardware(this);
			Text = "TPU";
			FormBorderStyle = FormBorderStyle.FixedSingle;
			ClientSize = new Size(320, 248);
			m_title.Name = "title";
			m_title.SetBounds(0, 0, 320, 22);
			m_title.TextAlign = ContentAlignment.MiddleLeft;
			m_title.BackColor = Color.LightSteelBlue;
			m_area.SetBounds(0, 22, 320, 192);
			m_bar.SetBounds(0, 214, 320, 34);
			Controls.AddRange(new Control[] { m_title, m_area, m_bar });
			// Jobs hand their results to the UI thread before the form is shown.
			CreateHandle();
		}

		#region ITpuApplication
		public TpuStartup TpuStartup { get; private set; }

		public object Hardware { get; private set; }

		public void SetMenuUas(IMenuUas menuUas)
		{
			m_menuUas = menuUas;
		}
		#endregion

		#region Windows
		public TpuWindowBase ActiveWindow
		{
			get { return m_windows.Count == 0 ? null : m_windows[m_windows.Count - 1]; }
		}

		XmlNode Configuration(TpuWindowBase window)
		{
			return m_configuration.DocumentElement[window.GetType().Name];
		}

		// Starts a window over the active one; false when it does not initialize.
		public bool ShowWindow(TpuWindowBase window)
		{
			if (!window.TpuInitialize(this, Configuration(window)))
				return false;
			ThreadPool.QueueUserWorkItem(delegate
			{
				object data = window.TpuInitializeData();
				BeginInvoke(new MethodInvoker(delegate
				{
					window.TpuInitializeDataFinished(data);
					m_windows.Add(window);
					ShowActiveWindow();
				}));
			});
			return true;
		}

		internal void FinishWindow(TpuWindowBase child)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				m_windows.Remove(child);
				ActiveWindow.TpuFinishedChildWindow(child);
				child.Dispose();
				ShowActiveWindow();
			}));
		}

		void ShowActiveWindow()
		{
			TpuWindowBase window = ActiveWindow;
			m_area.Controls.Clear();
			m_area.Controls.Add(window);
			m_bar.Controls.Clear();
			foreach (XmlElement shortcut in Configuration(window).SelectNodes("Shortcut"))
			{
				Button button = new Button();
				button.Name = shortcut.GetAttribute("ID");
				button.Text = shortcut.GetAttribute("Text");
				button.Click += delegate { Command(window, button.Name); };
				m_bar.Controls.Add(button);
			}
			window.TpuActivate();
		}

		// A shortcut reaches the window once the access plug-in grants it.
		void Command(TpuWindowBase window, string id)
		{
			if (m_menuUas == null || m_menuUas.CheckIfUserHasGrant(id, window.Name))
				window.OnTpuCommand(new TpuShortcutBar.TpuShortcut(id));
		}

		internal void SetTitle(string title)
		{
			m_title.Text = title;
		}
		#endregion

		#region Popups
		public TpuPopupBase ActivePopup
		{
			get { return m_popups.Count == 0 ? null : m_popups[m_popups.Count - 1]; }
		}

		internal void ShowPopup(TpuWindowBase window, TpuPopupBase popup)
		{
			popup.m_window = window;
			popup.Location = new Point((m_area.Width - popup.Width) / 2, m_area.Top + (m_area.Height - popup.Height) / 2);
			m_popups.Add(popup);
			Controls.Add(popup);
			popup.BringToFront();
			m_area.Enabled = m_bar.Enabled = false;
		}

		internal void FinishPopup(TpuPopupBase popup)
		{
			m_popups.Remove(popup);
			Controls.Remove(popup);
			m_area.Enabled = m_bar.Enabled = m_popups.Count == 0;
			popup.m_window.TpuPopupFinished(popup);
		}
		#endregion
	}
}
