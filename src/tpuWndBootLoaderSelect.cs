/*
 * Lists the systems known to a boot-server controller in a one-column grid, marks the selected one
 * with an arrow image, and lets the operator toggle selection or delete a system. Loading runs in
 * two steps: TpuInitializeData fetches the name list, and TpuInitializeDataFinished sets up the
 * grid and passes that list to BuildGrid. Select and delete are handed to QueueJob with the system
 * name captured up front. Those jobs post their results, popups and a grid rebuild back to the
 * control with BeginInvoke. Deletion needs a confirmation popup whose Tag carries the system name,
 * and it shares m_progressPopup between _ShowPopup and DeleteDone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{

  public class TpuWndBootLoaderSelect : TpuBootloaderBase
  {
    /// <summary>
    /// Row 0 is the header and data rows start at 1; each data cell's Tag holds the system name,
    /// while the "no systems" placeholder row has no Tag.
    /// </summary>
    private TpuGrid gridData;
    /// <summary>
    /// Can be null; every method that calls it checks first, except ReBuildGrid.
    /// </summary>
    private DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller m_BootServer;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Set by _ShowPopup and cleared by DeleteDone, so it refers to at most one progress popup at a
    /// time.
    /// </summary>
    private TpuPopupBase m_progressPopup;

		#region Constructors/Destructors

		public TpuWndBootLoaderSelect(DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller BootServer)
		{
			try
			{
				// This call is required by the Windows.Forms Designer.
				InitializeComponent();
				m_BootServer = BootServer;
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		#endregion

		#region TPUControls Events

		#region OnEnter
		/// <summary>
		/// The selection is read here, before queuing, so the job receives the name that was
		/// selected when Enter was pressed.
		/// </summary>
		private void gridData_OnEnter()
		{			
			try
			{
				QueueJob(new WorkHandler(SelectSystem), GetSelection());
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}
		#endregion

		#region OnTpuCommand
		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{			
			try
			{
				// Determine which shortcut button was pressed
				switch (sender.ID)
				{
					#region Back
					case "Back":
						TpuFinishWindow();
						break;
					#endregion

					#region Select System
					case "Select":
						this.gridData_OnEnter();
						break;
					#endregion

					#region Delete System
					case "Delete":
						string system = this.GetSelection();
						// An empty result, from the header row, the placeholder row or an error,
						// shows no popup; otherwise the name is passed as the popup's Tag for
						// TpuPopupFinished.
						if (system.Length > 0)
						{
							TpuShowPopup(new TpuPopupMessage(
								string.Format(GetString("DeleteSystemMessage"), system),
								Buttons.OkYes + Buttons.Cancel + Buttons.No + Buttons.IsQuestion,
								Buttons.OkYes,
								system));
						}
						break;
					#endregion
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}
		#endregion
		#endregion

		#region OVERRIDDEN TPU Methods

		#region TpuActivate
		protected override void TpuActivate()
		{
			base.TpuActivate();
		}
		#endregion

		#region TpuInitializeData
		/// <summary>
		/// Returns null when there is no boot server or the list query throws; the result is handed
		/// to TpuInitializeDataFinished.
		/// </summary>
		protected override object TpuInitializeData()
		{
			try
			{
				base.TpuInitializeData();
				if (m_BootServer == null)
					return null;
				return m_BootServer.GetSystemNameList();
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
			return null;
		}
		#endregion

		#region TpuInitializeDataFinished
		protected override void TpuInitializeDataFinished(object data)
		{
			try
			{
				base.TpuInitializeDataFinished(data);
				// Image order matters: BuildGrid uses index 0 for the blank icon and index 1 for
				// the green arrow.
				gridData.ImageList.Images.Clear();
				gridData.ImageList.ImageSize = new Size(16, 16);
				try
				{
					gridData.ImageList.Images.Add(new Bitmap(ResourceFolder + "Blank16.gif"));
					gridData.ImageList.Images.Add(new Bitmap(ResourceFolder + "ArrowGreen16.gif"));
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
				gridData.Items.Clear();
				// Resets the grid to a single header cell titled "System" whose column spans the
				// full grid width.
				gridData.Items.SetSize(1, 1);
				gridData.RowsHeader = 1;
				gridData.Items[0, 0].Text = this.GetString("System");
				gridData.Items.GetColumnInfo(0).Width = gridData.Width;
				BuildGrid(data as List<string>);
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		#endregion

		#region TpuPopupFinished
		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			try
			{
				base.TpuPopupFinished(tpuPopup);
				TpuPopupMessage dialog = tpuPopup as TpuPopupMessage;
				if (dialog != null)
				{
					// Only the delete confirmation carries a Tag; the progress popup is created
					// with a null Tag, so closing it queues nothing. Cancel and No also do
					// nothing.
					if (dialog.Tag != null)
					{
						switch (dialog.Result)
						{
							case Buttons.OkYes:
                QueueJob(DeleteSystem, dialog.Tag);
                break;
							case Buttons.No:
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		#endregion
		#endregion

		#region Local Methods

		#region BuildGrid
		/// <summary>
		/// Fetches a fresh list from the boot server; posted through BeginInvoke after select and
		/// delete jobs.
		/// </summary>
		private void ReBuildGrid()
		{
			try
			{				
				BuildGrid(m_BootServer.GetSystemNameList());
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		private void BuildGrid(List<string> list)
		{
			try
			{
				// Drops every data row and keeps only the header rows.
				gridData.Items.TruncRows(gridData.RowsHeader);
				if (m_BootServer != null)
				{
					int row;
					string selectedSystem = m_BootServer.GetSelectedSystem();
          // An empty list gives one placeholder row with no Tag, so GetSelection returns an empty
          // string for it.
          if (list.Count == 0)
          {
            row = gridData.Items.AddRow() - 1;
            gridData.Items[0, row].Text = this.GetString("NoSystemsInstalled");
          }
          else
          {
            foreach (string system in list)
            {
              row = gridData.Items.AddRow() - 1;
              gridData.Items[0, row].Text = system;
              gridData.Items[0, row].Tag = system;

              // Compares names ignoring case, so "SysA" matches a selected "sysa"; the cursor
              // moves to that row and it gets the arrow icon.
              if (system.Equals(selectedSystem, StringComparison.OrdinalIgnoreCase))
              {
                gridData.Items[0, row].ImageIndex = 1;
                gridData.Row = row;
              }
              else
                gridData.Items[0, row].ImageIndex = 0;
            }
            // Keeps the cursor inside the grid when the list shrinks: for example, Row 5 with
            // three systems (rows 0 to 3) is reset to row 1, the first data row.
            if (gridData.Row > gridData.Items.Rows - 1)
              gridData.Row = 1;
          }
        }
				gridData.Invalidate();
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		#endregion

		#region GetSelection
		/// <summary>
		/// Returns an empty string when the current cell is missing, its Tag is not a string, or
		/// the lookup throws.
		/// </summary>
		private string GetSelection()
		{
      try
      {
        string selection = string.Empty;
        TpuGrid.TpuGridItem item = gridData.Items[0, gridData.Row];
        if (item == null)
          return selection;
        selection = item.Tag as string;
        if (selection != null)
          return selection;
        return string.Empty;
      }
      catch (Exception ex)
      {				
        Log.Exception(ex);
      }
      return string.Empty;

		}
		#endregion
		#endregion

		#region Delegate Methods

		#region SelectSystem
		/// <summary>
		/// Toggles the selection: a system that is already selected is deselected, and any other is
		/// selected. The return code popup and the grid rebuild are posted in that order.
		/// </summary>
		private void SelectSystem(object system)
		{
			try
			{
				if (m_BootServer != null)
				{
					uint returnCode;

					if (((string)system).Equals(m_BootServer.GetSelectedSystem(), StringComparison.OrdinalIgnoreCase))
            returnCode = m_BootServer.DeselectSystem();
          else
            returnCode = m_BootServer.SelectSystem(system as string);

					this.BeginInvoke(new Handler<uint>(this.TpuShowRobReturnCode), new object[]{returnCode});
					this.BeginInvoke(new Handler(this.ReBuildGrid));
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}
		#endregion

		#region DeselectSystem
		/// <summary>
		/// Acts only when the given name matches the selected system, ignoring case, and then posts
		/// a grid rebuild.
		/// </summary>
		private void DeselectSystem(object obj)
		{
			try
			{
				if (m_BootServer != null && 
					m_BootServer.GetSelectedSystem().Equals(obj as string, StringComparison.OrdinalIgnoreCase))
				{
					m_BootServer.DeselectSystem();
					this.BeginInvoke(new Handler(this.ReBuildGrid));
				}
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		#endregion

		#region DeleteSystem
		private void DeleteSystem(object obj)
		{
			try
			{
				string system = (string)obj;
				if (m_BootServer != null)
				{
					// The active system is deselected before removal; like BuildGrid, this ignores
					// case.
					if (m_BootServer.GetSelectedSystem().Equals(system, StringComparison.OrdinalIgnoreCase))
						m_BootServer.DeselectSystem();
					// The progress popup is posted before RemoveSystem is called. The finally
					// block still posts DeleteDone and a rebuild if RemoveSystem throws.
					this.BeginInvoke(new Handler<string>(this._ShowPopup), new object[] { string.Format(GetString("DeletingSystem"), system) });
					try
					{
            uint returnCode = m_BootServer.RemoveSystem(system);
						this.BeginInvoke(new Handler<uint>(this.TpuShowRobReturnCode), new object[]{returnCode});
					}
					catch (Exception ex)
					{
						Log.Exception(ex);
					}
					finally
					{
						this.BeginInvoke(new Handler(this.DeleteDone));
						this.BeginInvoke(new Handler(this.ReBuildGrid));
					}
				}
        else
          Log.Msg(Log.Severity.Critical, "" + this.GetType() + "::DeleteSystem(...):m_BootServer != null");
				// Also reached after the finally block, so DeleteDone may be queued twice; the
				// second finds the progress popup already finished and does nothing.
				this.BeginInvoke(new Handler(this.DeleteDone));
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
				this.BeginInvoke(new Handler(this.DeleteDone));
			}
		}
		#endregion

		#region _ShowPopup
		/// <summary>
		/// The popup has no buttons, so it stays open until DeleteDone finishes it.
		/// </summary>
		void _ShowPopup(string message)
		{	
			m_progressPopup = new TpuPopupMessage(message, Buttons.None, Buttons.None, null);
			this.TpuShowPopup(m_progressPopup);
		}
		#endregion

		#region DeleteDone
		private void DeleteDone()
		{
			try
			{
				// Only the progress popup is finished, so a result popup shown with or after it stays.
				if (m_progressPopup != null)
					m_progressPopup.TpuFinishPopup();
				m_progressPopup = null;
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}			
		}
		#endregion

		#region FinishActivePopup
		/// <summary>
		/// Finishes whatever popup is active, whether or not this screen opened it.
		/// </summary>
		private void FinishActivePopup()
		{
			try
			{
				TpuPopupBase popup = TpuGetActivePopupWindow();
				if (popup != null)
					popup.TpuFinishPopup();
			}
			catch (Exception ex)
			{				
				Log.Exception(ex);
			}
		}
		#endregion
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes the designer container when disposing is true, then lets the base class release
		/// its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{ 
				if (components != null) 
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code

		#region InitializeComponent
		private void InitializeComponent()
		{
			this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
			this.SuspendLayout();
			// 
			// gridData
			// 
			this.gridData.BackColor = System.Drawing.Color.White;
			this.gridData.Background = System.Drawing.Color.White;
			this.gridData.Column = 0;
			this.gridData.ColumnsHeader = 0;
			this.gridData.DoubleBuffered = true;
			this.gridData.Location = new System.Drawing.Point(0, 0);
			this.gridData.Name = "gridData";
			this.gridData.Row = 0;
			this.gridData.RowsHeader = 1;
			this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
			this.gridData.Size = new System.Drawing.Size(320, 192);
			this.gridData.TabIndex = 4;
			this.gridData.Transparent = false;
			this.gridData.WholeLineSelection = true;
			this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
			// 
			// TpuWndBootLoaderSelect
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridData);
			this.Name = "TpuWndBootLoaderSelect";
			this.Size = new System.Drawing.Size(320, 192);
      this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
