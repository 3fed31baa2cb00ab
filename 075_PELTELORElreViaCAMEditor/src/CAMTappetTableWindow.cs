using System;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// The tappets of all tracks as a table: one row a tappet with its track ID, X and the actions
	/// of the positive and the negative pass (none, on, off, invert). X and the actions can be typed
	/// in; picking a row selects its tappet.
	/// </summary>
	public class CAMTappetTableWindow : UserControl
	{
		private CAMEditor _editor;
		private DataGridView _grid;
		private string[] _passList;
		/// <summary>Set while the rows are filled from the cam, so no cell change is taken back.</summary>
		private bool _bUpdating;

		public CAMTappetTableWindow(CAMEditor editor)
		{
			_editor = editor;
			_passList = new string[] {
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TappetAction_None"),
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TappetAction_On"),
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TappetAction_Off"),
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TappetAction_Inv") };
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			_grid = new DataGridView();
			_grid.Dock = DockStyle.Fill;
			_grid.AllowUserToAddRows = false;
			_grid.AllowUserToDeleteRows = false;
			_grid.RowHeadersVisible = false;
			_grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
			_grid.MultiSelect = false;
			foreach (string stColumn in new string[] { "ID", "X", "PositivePass", "NegativePass" })
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.Name = stColumn;
				column.HeaderText = stColumn == "X" ? SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "X") : stColumn;
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
				_grid.Columns.Add(column);
			}
			_grid.Columns["ID"].ReadOnly = true;
			_grid.CellValueChanged += new DataGridViewCellEventHandler(_grid_CellValueChanged);
			_grid.CellClick += new DataGridViewCellEventHandler(_grid_CellClick);
			Controls.Add(_grid);
		}

		/// <summary>The columns share the width of the table.</summary>
		public void AdjustColumns()
		{
			int nWidth = _grid.ClientSize.Width / _grid.Columns.Count;
			if (nWidth > 0)
				foreach (DataGridViewColumn column in _grid.Columns)
					column.Width = nWidth;
		}

		/// <summary>The tappet of a row: rows run through the tracks in order, each track's tappets by X.</summary>
		private static ICAMTappet TappetOfRow(ICAMObject2 cam, int iRow, out ICAMTappetTrack track)
		{
			track = null;
			for (int t = 0; cam != null && t < cam.NumberOfTappetTracks; t++)
			{
				track = cam.GetTappetTrack(t);
				if (iRow < track.NumberOfTappets)
					return track.GetTappet(iRow);
				iRow -= track.NumberOfTappets;
			}
			return null;
		}

		private string PassText(ICAMTappetAction action)
		{
			int i = (int)action.ActionType;
			return i >= 0 && i < _passList.Length ? _passList[i] : i.ToString(CultureInfo.InvariantCulture);
		}

		public void UpdateObject()
		{
			ICAMObject2 cam = _editor.GetCAMObject(false) as ICAMObject2;
			_bUpdating = true;
			try
			{
				_grid.Rows.Clear();
				if (cam == null)
					return;
				for (int t = 0; t < cam.NumberOfTappetTracks; t++)
				{
					ICAMTappetTrack track = cam.GetTappetTrack(t);
					for (int i = 0; i < track.NumberOfTappets; i++)
					{
						ICAMTappet tappet = track.GetTappet(i);
						int n = _grid.Rows.Add(track.ID.ToString(CultureInfo.InvariantCulture), tappet.X.ToString("R", CultureInfo.InvariantCulture),
							PassText(tappet.PositivePass), PassText(tappet.NegativePass));
						if (tappet.Equals(_editor.Selection))
							_grid.CurrentCell = _grid.Rows[n].Cells[1];
					}
				}
			}
			finally
			{
				_bUpdating = false;
			}
		}

		private void _grid_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (_bUpdating || e.RowIndex < 0)
				return;
			ICAMTappetTrack track;
			ICAMTappet tappet = TappetOfRow(_editor.GetCAMObject(false) as ICAMObject2, e.RowIndex, out track);
			if (tappet != null)
				_editor.Selection = tappet;
		}

		/// <summary>
		/// X takes a number; a pass takes one of the four action names. Anything else changes nothing.
		/// </summary>
		private void _grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (_bUpdating || e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			ICAMObject2 cam = _editor.GetCAMObject(true) as ICAMObject2;
			ICAMTappetTrack track;
			ICAMTappet tappet = TappetOfRow(cam, e.RowIndex, out track);
			if (tappet == null)
				return;
			object value = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
			string stValue = value != null ? value.ToString().Trim() : string.Empty;
			ICAMTappet tappetNew = (ICAMTappet)tappet.Clone();
			string stColumn = _grid.Columns[e.ColumnIndex].Name;
			double d;
			int iAction = Array.IndexOf(_passList, stValue);
			if (stColumn == "X" && double.TryParse(stValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				tappetNew.X = d;
			else if (stColumn == "PositivePass" && iAction >= 0)
				tappetNew.PositivePass.ActionType = (CAMTappetActionType)iAction;
			else if (stColumn == "NegativePass" && iAction >= 0)
				tappetNew.NegativePass.ActionType = (CAMTappetActionType)iAction;
			else
				return;
			_editor.SaveCAMForUndo(cam);
			track.ModifyTappet(tappet, tappetNew);
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(_editor.UpdateTabWindows));
			else
				_editor.UpdateTabWindows();
		}
	}
}
