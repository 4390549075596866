// Stand-in for the pendant framework's window, popup and job classes: a window hands each call to
// the TpuApplication stand-in that runs it.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
	public class TpuGuiBase : UserControl
	{
		public delegate void WorkHandler(object data);

		// Runs the job on a worker thread.
		protected void QueueJob(WorkHandler job, object data)
		{
			ThreadPool.QueueUserWorkItem(delegate { job(data); });
		}
	}

	public class TpuWindowBase : TpuGuiBase
	{
		protected ITpuApplication m_iTpuApplication;
		XmlNode m_xmlConfiguration;

		internal TpuApplication Host
		{
			get { return (TpuApplication)m_iTpuApplication; }
		}

		#region Called by the application
		protected internal virtual bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
		{
			m_iTpuApplication = iTpuApplication;
			m_xmlConfiguration = xmlConfiguration;
			return true;
		}

		protected internal virtual object TpuInitializeData()
		{
			return null;
		}

		protected internal virtual void TpuInitializeDataFinished(object data)
		{
		}

		protected internal virtual void TpuActivate()
		{
		}

		public virtual void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
		}

		protected internal virtual void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
		}

		protected internal virtual void TpuFinishedChildWindow(TpuWindowBase child)
		{
		}
		#endregion

		#region Calls to the application
		protected void TpuShowWindow(TpuWindowBase child)
		{
			Host.ShowWindow(child);
		}

		protected void TpuFinishWindow()
		{
			Host.FinishWindow(this);
		}

		protected void TpuShowPopup(TpuPopupBase popup)
		{
			Host.ShowPopup(this, popup);
		}

		protected TpuPopupBase TpuGetActivePopupWindow()
		{
			return Host.ActivePopup;
		}

		protected void SetWindowTitle(string title)
		{
			Host.SetTitle(title);
		}

		// The window's string of that name from its element of the configuration.
		protected string GetString(string name)
		{
			XmlNode text = m_xmlConfiguration.SelectSingleNode("String[@Name='" + name + "']");
			return text == null ? name : text.InnerText;
		}

		protected string ResourceFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") + Path.DirectorySeparatorChar; }
		}
		#endregion
	}

	public class TpuPopupBase : UserControl
	{
		// The window that showed the popup.
		internal TpuWindowBase m_window;

		public void TpuFinishPopup()
		{
			m_window.Host.FinishPopup(this);
		}
	}

	// Flags: the buttons that a popup shows, and the marks of its title.
	public class Buttons
	{
		public const int None = 0, OkYes = 1, Ok = 2, No = 4, Cancel = 8, Close = 16, Caption = 32, Error = 64, IsQuestion = 128;
		internal static readonly string[] Texts = { "Yes", "OK", "No", "Cancel", "Close" };
	}

	public class TpuPopupMessage : TpuPopupBase
	{
		public TpuPopupMessage(string message, int buttons, int defaultButton, object tag = null)
		{
			Tag = tag;
			Text = message;
			Size = new Size(280, 130);
			BorderStyle = BorderStyle.FixedSingle;
			BackColor = Color.White;
			Label text = new Label();
			text.Text = message;
			text.Dock = DockStyle.Fill;
			Label title = new Label();
			title.Text = (buttons & Buttons.Error) != 0 ? "Error" : (buttons & Buttons.IsQuestion) != 0 ? "Question" : (buttons & Buttons.Caption) != 0 ? "Message" : "";
			title.Dock = DockStyle.Top;
			title.Font = new Font(Font, FontStyle.Bold);
			FlowLayoutPanel row = new FlowLayoutPanel();
			row.Dock = DockStyle.Bottom;
			row.Height = 32;
			Controls.AddRange(new Control[] { text, title, row });
			for (int index = 0; index < Buttons.Texts.Length; index++)
			{
				int result = 1 << index;
				if ((buttons & result) == 0)
					continue;
				Button button = new Button();
				button.Name = button.Text = Buttons.Texts[index];
				button.Click += delegate
				{
					Result = result;
					TpuFinishPopup();
				};
				row.Controls.Add(button);
				if (result == defaultButton)
					ActiveControl = button;
			}
		}

		// The button that ended the popup.
		public int Result { get; private set; }
	}
}
