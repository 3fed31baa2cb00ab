using System;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// The cam as a table: one row a point (X, Y, V, A, J) with the kind of the segment that starts
	/// at it. A value typed into a cell changes the point (a value the point doesn't let edit is
	/// read-only), a segment kind typed in replaces the segment; "Insert point" puts a new point on
	/// the curve in the middle of the segment of the current row. Picking a row selects its point.
	/// </summary>
	public class CAMGraphTableWindow : UserControl
	{
		private CAMEditor _editor;
		private DataGridView _grid;
		private ContextMenuStrip _menu;
		private ToolStripMenuItem _miInsertPoint;
		/// <summary>Set while the rows are filled from the cam, so no cell change is taken back.</summary>
		private bool _bUpdating;

		public CAMGraphTableWindow(CAMEditor editor)
		{
			_editor = editor;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			_grid = new DataGridView();
			_menu = new ContextMenuStrip();
			_miInsertPoint = new ToolStripMenuItem();
			_grid.Dock = DockStyle.Fill;
			_grid.AllowUserToAddRows = false;
			_grid.AllowUserToDeleteRows = false;
			_grid.RowHeadersVisible = false;
			_grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
			_grid.MultiSelect = false;
			foreach (string stColumn in new string[] { "X", "Y", "V", "A", "J", "SegmentType" })
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.Name = stColumn;
				column.HeaderText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stColumn);
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
				_grid.Columns.Add(column);
			}
			_miInsertPoint.Text = "Insert point";
			_miInsertPoint.Click += new EventHandler(_miInsertPoint_Click);
			_menu.Items.Add(_miInsertPoint);
			_grid.ContextMenuStrip = _menu;
			_grid.CellValueChanged += new DataGridViewCellEventHandler(_grid_CellValueChanged);
			_grid.CellClick += new DataGridViewCellEventHandler(_grid_CellClick);
			Controls.Add(_grid);
		}

		private static string Text(double d)
		{
			return d.ToString("R", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Fills the rows from the cam; the row of the selected point stays current.
		/// </summary>
		public void UpdateObject()
		{
			ICAMObject co = _editor.GetCAMObject(false);
			// The current cell's column stays current, so that a click on a cell and typing edit that cell.
			int iColumn = _grid.CurrentCell != null ? _grid.CurrentCell.ColumnIndex : 0;
			_bUpdating = true;
			try
			{
				_grid.Rows.Clear();
				if (co == null)
					return;
				int iSelected = _editor.Selection is ICAMPoint ? co.GetIndexOfPoint((ICAMPoint)_editor.Selection) : -1;
				for (int i = 0; i < co.NumberOfPoints; i++)
				{
					ICAMPoint p = co.GetPoint(i);
					ICAMSegment seg = co.GetSegment(i);
					int n = _grid.Rows.Add(Text(p.X), Text(p.Y), Text(p.V), Text(p.A), Text(p.J), seg != null ? seg.SegmentType : string.Empty);
					DataGridViewRow row = _grid.Rows[n];
					ICAMPoint2 p2 = p as ICAMPoint2;
					if (p2 != null)
					{
						row.Cells["X"].ReadOnly = !p2.IsXEditable;
						row.Cells["Y"].ReadOnly = !p2.IsYEditable;
						row.Cells["V"].ReadOnly = !p2.IsVEditable;
						row.Cells["A"].ReadOnly = !p2.IsAEditable;
						row.Cells["J"].ReadOnly = !p2.IsJEditable;
					}
					// The last point starts no segment.
					row.Cells["SegmentType"].ReadOnly = seg == null;
				}
				if (iSelected >= 0 && iSelected < _grid.Rows.Count)
					_grid.CurrentCell = _grid.Rows[iSelected].Cells[iColumn];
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
			ICAMObject co = _editor.GetCAMObject(false);
			if (co != null)
				_editor.Selection = co.GetPoint(e.RowIndex);
		}

		/// <summary>
		/// A number typed into X..J changes that value of the point; text that is no number leaves
		/// the point as it was. A segment kind that the segment manager doesn't know changes nothing.
		/// </summary>
		private void _grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (_bUpdating || e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			ICAMObject co = _editor.GetCAMObject(true);
			if (co == null)
				return;
			string stColumn = _grid.Columns[e.ColumnIndex].Name;
			object value = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
			string stValue = value != null ? value.ToString().Trim() : string.Empty;
			if (stColumn == "SegmentType")
			{
				ICAMSegment seg = co.CAMSegmentManager.CreateSegment(stValue, co.GetPoint(e.RowIndex), co.GetPoint(e.RowIndex + 1));
				if (seg != null)
				{
					_editor.SaveCAMForUndo(co);
					co.ModifySegment(e.RowIndex, seg);
				}
			}
			else
			{
				double d;
				ICAMPoint p = co.GetPoint(e.RowIndex);
				if (p != null && double.TryParse(stValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					_editor.SaveCAMForUndo(co);
					ICAMPoint pNew = (ICAMPoint)p.Clone();
					switch (stColumn)
					{
						case "X": pNew.X = d; break;
						case "Y": pNew.Y = d; break;
						case "V": pNew.V = d; break;
						case "A": pNew.A = d; break;
						case "J": pNew.J = d; break;
					}
					co.ModifyPoint(e.RowIndex, pNew);
				}
			}
			// The rows are filled again after the edit has ended.
			BeginInvokeUpdate();
		}

		private void BeginInvokeUpdate()
		{
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(_editor.UpdateTabWindows));
			else
				_editor.UpdateTabWindows();
		}

		/// <summary>
		/// A new point in the middle of the segment that starts at the current row, with the
		/// curve's position, velocity and acceleration there, so the curve stays as it was.
		/// </summary>
		private void _miInsertPoint_Click(object sender, EventArgs e)
		{
			int iRow = _grid.CurrentCell != null ? _grid.CurrentCell.RowIndex : 0;
			ICAMObject co = _editor.GetCAMObject(true);
			if (co == null || co.GetPoint(iRow + 1) == null)
				return;
			double x = (co.GetPoint(iRow).X + co.GetPoint(iRow + 1).X) / 2;
			_editor.SaveCAMForUndo(co);
			int i = co.InsertPoint(x, co.CalcSlaveValue(x), co.CalcVelValue(x), co.CalcAccValue(x), 0);
			_editor.Selection = co.GetPoint(i);
			_editor.UpdateTabWindows();
		}
	}
}
