// Stand-in for the pendant framework's grid: rows of cells, each an image of ImageList and a text,
// the header rows apart and the cursor row (Row) highlighted; a click or the Up and Down keys move
// the cursor, Enter or a double click raises OnEnter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	public class TpuScrollableControlBase : Control
	{
		public enum enumScrollBars
		{
			None
		}

		public enumScrollBars ScrollBars { get; set; }
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}
	}

	public class TpuGrid : TpuScrollableControlBase
	{
		const int RowHeight = 20;
		int m_row;

		public delegate void TpuGrid_OnEnter();
		public new event TpuGrid_OnEnter OnEnter;

		public TpuGrid()
		{
			Items = new TpuGridItems();
			ImageList = new ImageList();
			SetStyle(ControlStyles.Selectable, true);
		}

		#region Properties
		public Color Background { get; set; }
		public int Column { get; set; }
		public int ColumnsHeader { get; set; }
		public int RowsHeader { get; set; }
		public bool WholeLineSelection { get; set; }
		public ImageList ImageList { get; private set; }
		public TpuGridItems Items { get; private set; }

		// The cursor stays off the header rows.
		public int Row
		{
			get { return Math.Max(m_row, RowsHeader); }
			set { m_row = value; Invalidate(); }
		}
		#endregion

		#region Drawing and input
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Background);
			for (int row = 0; row < Items.Rows; row++)
			{
				int x = 0, y = row * RowHeight;
				if (row < RowsHeader || row == Row)
					e.Graphics.FillRectangle(row < RowsHeader ? Brushes.LightGray : SystemBrushes.Highlight, 0, y, Width, RowHeight);
				for (int column = 0; column < Items.Columns; column++)
				{
					TpuGridItem item = Items[column, row];
					if (item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count)
						e.Graphics.DrawImage(ImageList.Images[item.ImageIndex], x + 2, y + 2);
					e.Graphics.DrawString(item.Text, Font, row == Row ? SystemBrushes.HighlightText : Brushes.Black, x + 22, y + 3);
					x += Items.GetColumnInfo(column).Width;
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Y / RowHeight >= RowsHeader && e.Y / RowHeight < Items.Rows)
				Row = e.Y / RowHeight;
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if (OnEnter != null)
				OnEnter();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Enter || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Up && Row > RowsHeader)
				Row--;
			else if (e.KeyCode == Keys.Down && Row < Items.Rows - 1)
				Row++;
			else if (e.KeyCode == Keys.Enter && OnEnter != null)
				OnEnter();
		}
		#endregion

		#region Items
		public class TpuGridItem
		{
			public TpuGridItem()
			{
				Text = "";
				ImageIndex = -1;
			}

			public string Text { get; set; }
			public object Tag { get; set; }
			public int ImageIndex { get; set; }
		}

		public class TpuGridColumn
		{
			public int Width { get; set; }
		}

		public class TpuGridItems
		{
			List<TpuGridColumn> m_columns = new List<TpuGridColumn>();
			List<TpuGridItem[]> m_rows = new List<TpuGridItem[]>();

			public int Rows
			{
				get { return m_rows.Count; }
			}

			internal int Columns
			{
				get { return m_columns.Count; }
			}

			// The item of that cell, or null outside the grid.
			public TpuGridItem this[int column, int row]
			{
				get { return row < m_rows.Count && column < m_columns.Count ? m_rows[row][column] : null; }
			}

			public void Clear()
			{
				m_columns.Clear();
				m_rows.Clear();
			}

			public void SetSize(int columns, int rows)
			{
				Clear();
				for (int column = 0; column < columns; column++)
					m_columns.Add(new TpuGridColumn());
				for (int row = 0; row < rows; row++)
					AddRow();
			}

			public TpuGridColumn GetColumnInfo(int column)
			{
				return m_columns[column];
			}

			public void TruncRows(int rows)
			{
				if (rows < m_rows.Count)
					m_rows.RemoveRange(rows, m_rows.Count - rows);
			}

			// Returns the new row count.
			public int AddRow()
			{
				TpuGridItem[] line = new TpuGridItem[m_columns.Count];
				for (int column = 0; column < line.Length; column++)
					line[column] = new TpuGridItem();
				m_rows.Add(line);
				return m_rows.Count;
			}
		}
		#endregion
	}
}
