// Stand-in for the pendant framework's controls that the boot-mode screens use: WinForms controls
// with the properties that the screens' designer code sets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	public class TpuShortcutBar : FlowLayoutPanel
	{
		public class TpuShortcut
		{
			public TpuShortcut(string id)
			{
				ID = id;
			}

			public string ID { get; private set; }
		}
	}

	public enum BorderFrame
	{
		None
	}

	public class TpuLabel : Label
	{
		StringAlignment m_alignment, m_lineAlignment;

		public StringAlignment Alignment
		{
			get { return m_alignment; }
			set { m_alignment = value; Align(); }
		}

		public StringAlignment LineAlignment
		{
			get { return m_lineAlignment; }
			set { m_lineAlignment = value; Align(); }
		}

		// ContentAlignment has one bit for each of the nine places, in rows of four bits from the top.
		void Align()
		{
			TextAlign = (ContentAlignment)(1 << ((int)m_alignment + 4 * (int)m_lineAlignment));
		}

		public BorderFrame BorderFrame { get; set; }
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}
	}

	// The screens set Near and Center, where a RadioButton puts its text anyway.
	public class TpuRadioButton : RadioButton
	{
		public StringAlignment Alignment { get; set; }
		public StringAlignment LineAlignment { get; set; }
		public BorderFrame BorderFrame { get; set; }
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}
	}

	public class TpuPictureBox : PictureBox
	{
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}
	}

	public class ValidationRegularExpression
	{
		Regex m_expression;

		public ValidationRegularExpression(string pattern)
		{
			m_expression = new Regex(pattern);
		}

		public bool IsValid(string value)
		{
			return m_expression.IsMatch(value);
		}
	}

	// An edit box for a value such as 192.168.000.001: a typed character of Characters overwrites the
	// one at the caret, the others (the dots) stay, and a value that fails a validation entry is refused.
	public class TpuSelector : TextBox
	{
		public TpuSelector()
		{
			ReadOnly = true;
			ValidationEntries = new List<ValidationRegularExpression>();
		}

		public char[] Characters { get; set; }
		public List<ValidationRegularExpression> ValidationEntries { get; private set; }
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}

		public string Value
		{
			get { return Text; }
			set
			{
				if (ValidationEntries.TrueForAll(entry => entry.IsValid(value)))
					Text = value;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			e.Handled = true;
			int position = SelectionStart;
			while (position < Text.Length && Array.IndexOf(Characters, Text[position]) < 0)
				position++;
			if (position < Text.Length && Array.IndexOf(Characters, e.KeyChar) >= 0)
			{
				Value = Text.Remove(position, 1).Insert(position, e.KeyChar.ToString());
				SelectionStart = position + 1;
			}
		}
	}
}
