using System;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using System.Windows.Forms;
using System.Resources;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
	/// <summary>
	/// The TreeTableView specialized for preserving the column widths
	/// </summary>
	/// <remarks>
	/// The column widths are preserved even if the table is given a new model, unlike the default behavior of the TreeTableView, where column widths are preserved from before setting the model only if the new model has the same number of columns and the same column captions.
	/// </remarks>
	internal class ColumnWidthPreservingTreeTable : TreeTableView, IColumnWidthPreservingTreeTable
    {
        private int[] _nColumnWidths;
        private bool _bInUpdateColumnWidths;

        public ColumnWidthPreservingTreeTable()
		{
			KeepColumnWidthsAdjusted = false;
			ColumnWidthChanged += new EventHandler(OnTreeTableViewColumnWidthChanged);
            // Column widths can change after an edit; the recorded widths are written back at that
            // point.
            AfterEdit += new TreeTableViewEditEventHandler(_tblAlarms_AfterEdit);
		}

        /// <summary>
        /// Gets the width of the specified column is the last remembered width. If there was no last remembered width -1 is returned.
        /// </summary>
        /// <param name="nColumnIndex">column index to get the remembered width for</param>
        /// <returns>Returns the remembered width. If there was no last remembered width -1 is returned</returns>
        public int GetColumnWidth(int nColumnIndex)
        {
            // Returns -1 when no widths are recorded yet or the index is beyond the recorded ones.
            int iColumnWidth = -1;
            if (null != _nColumnWidths && nColumnIndex < _nColumnWidths.Length)
            {
                iColumnWidth = _nColumnWidths[nColumnIndex];
            }
            return iColumnWidth;
        }

        private void OnTreeTableViewColumnWidthChanged(object sender, EventArgs e)
        {
            // Restoring widths in AfterEdit raises ColumnWidthChanged again, and this flag keeps
            // those events from re-recording.
            if (_bInUpdateColumnWidths)
            {
                return;
            }
            // Widths are recorded only while the left mouse button is down, which covers dragging
            // a column border; other resizes are not recorded. All columns are stored together.
            if ((Control.MouseButtons & MouseButtons.Left) != 0)
            {
                _nColumnWidths = new int[Columns.Count];
                for (int i = 0; i < _nColumnWidths.Length; i++)
                {
                    _nColumnWidths[i] = Columns[i].Width;
                }
            }
        }

        private void _tblAlarms_AfterEdit(object sender, TreeTableViewEditEventArgs e)
        {
            try
            {
                _bInUpdateColumnWidths = true;
                if (null != _nColumnWidths && _nColumnWidths.Length > 0)
                {
                    for (int i = 0; i < _nColumnWidths.Length; i++)
                    {
                        // If the column count changed since recording, only indexes present in
                        // both are restored.
                        if (i < Columns.Count)
                        {
                            Columns[i].Width = _nColumnWidths[i];
                        }
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception while restoring does not block later recording.
                _bInUpdateColumnWidths = false;
            }
        }

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Name = "ColumnWidthPreservingTreeTable";
			this.ResumeLayout(false);
		}
	}
}
