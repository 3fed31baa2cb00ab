// Part of the stand-in for the platform: the table control (TableView) with its columns, cells, cell
// editors and events. It draws the cells as a grid and edits a cell in a text box or a combo box.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>
    /// Keeps the columns in a list and the cells in a TableCellMatrix, whose changes call back into
    /// the view to repaint unless a BeginUpdate is still open without its EndUpdate. Painting draws
    /// a header row, then one row of 18 pixels per matrix row, with each column placed after the
    /// widths of the columns before it; a double-click uses the same layout to find the cell under
    /// the mouse. Opening a cell puts a combo box over it when the cell's or column's editor is an
    /// EditableChoiceTableCellEditor with choices, and a text box otherwise. Enter or losing focus
    /// commits through EndEdit, which raises AfterCellEdit so a handler can change the value or set
    /// CancelEdit, while Escape discards the edit. EndEdit clears the editor fields before removing
    /// the control, so a focus loss raised during that removal returns at once.
    /// </summary>
    public class TableView : Control
    {
        public delegate void AfterCellEditHandler(object sender, CellEditEventArgs e);
        public delegate void ContextMenuHandler(object sender, TableViewExContextMenuEventArgs e);

        private const int ROW_HEIGHT = 18;
        private readonly List<TableColumnHeader> _columns = new List<TableColumnHeader>();
        private readonly TableCellMatrix _cells;
        private Control _editControl;
        private TableCell _editCell;
        private int _nUpdate;

        public event AfterCellEditHandler AfterCellEdit;
        public event ContextMenuHandler ContextMenuTrigger;

        public TableView()
        {
            _cells = new TableCellMatrix(this);
            SelectedRows = new int[0];
            DoubleBuffered = true;
        }

        public List<TableColumnHeader> Columns
        {
            get { return _columns; }
        }

        public TableCellMatrix Cells
        {
            get { return _cells; }
        }

        public int[] SelectedRows { get; set; }

        public void BeginUpdate()
        {
            _nUpdate++;
        }

        public void EndUpdate()
        {
            if (_nUpdate > 0 && --_nUpdate == 0)
                Invalidate();
        }

        internal void Changed()
        {
            if (_nUpdate == 0)
                Invalidate();
        }

        public void EnsureVisible(int nRow, int nColumn)
        {
        }

        /// <summary>Opens the cell's editor, where the cell and its column may be edited.</summary>
        public void BeginEdit(int nRow, int nColumn)
        {
            EndEdit(true);
            TableCell cell = _cells[nRow, nColumn];
            if (cell == null || cell.NoEdit || _columns[nColumn].NoEdit)
                return;
            Rectangle bounds = CellBounds(nRow, nColumn);
            EditableChoiceTableCellEditor editor = (cell.Editor ?? _columns[nColumn].Editor) as EditableChoiceTableCellEditor;
            if (editor != null && editor.Choices.Length > 0)
            {
                ComboBox combo = new ComboBox();
                combo.DropDownStyle = editor.ReadOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                combo.Items.AddRange(editor.Choices);
                combo.Text = Convert.ToString(cell.Value);
                _editControl = combo;
            }
            else
            {
                _editControl = new TextBox { Text = Convert.ToString(cell.Value) };
            }
            _editCell = cell;
            _editControl.Bounds = bounds;
            _editControl.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter) EndEdit(false);
                else if (e.KeyCode == Keys.Escape) EndEdit(true);
            };
            _editControl.LostFocus += (sender, e) => EndEdit(false);
            Controls.Add(_editControl);
            _editControl.Focus();
        }

        /// <summary>Closes the editor; its text becomes the cell's value unless cancelled or refused.</summary>
        public void EndEdit(bool bCancel)
        {
            if (_editControl == null)
                return;
            Control editControl = _editControl;
            TableCell cell = _editCell;
            _editControl = null;
            _editCell = null;
            Controls.Remove(editControl);
            if (!bCancel)
            {
                CellEditEventArgs e = new CellEditEventArgs(cell, editControl.Text);
                if (AfterCellEdit != null)
                    AfterCellEdit(this, e);
                if (!e.CancelEdit && _cells.Contains(cell))
                    cell.Value = e.Value;
            }
            editControl.Dispose();
            Changed();
        }

        private Rectangle CellBounds(int nRow, int nColumn)
        {
            int x = 0;
            for (int i = 0; i < nColumn; i++)
                x += _columns[i].Width;
            return new Rectangle(x, (nRow + 1) * ROW_HEIGHT, _columns[nColumn].Width, ROW_HEIGHT);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            int x = 0;
            for (int c = 0; c < _columns.Count; c++)
            {
                Rectangle header = new Rectangle(x, 0, _columns[c].Width, ROW_HEIGHT);
                e.Graphics.FillRectangle(SystemBrushes.Control, header);
                TextRenderer.DrawText(e.Graphics, _columns[c].Text, Font, header, SystemColors.ControlText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                for (int r = 0; r < _cells.RowCount; r++)
                {
                    Rectangle bounds = CellBounds(r, c);
                    TableCell cell = _cells[r, c];
                    if (cell != null)
                        TextRenderer.DrawText(e.Graphics, Convert.ToString(cell.Value), Font, bounds, cell.ForeColor.IsEmpty ? ForeColor : cell.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                    e.Graphics.DrawRectangle(SystemPens.ControlLight, bounds);
                }
                x += _columns[c].Width;
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int nRow = e.Y / ROW_HEIGHT - 1;
            int x = 0;
            for (int c = 0; c < _columns.Count; c++)
            {
                if (e.X >= x && e.X < x + _columns[c].Width && nRow >= 0 && nRow < _cells.RowCount)
                {
                    SelectedRows = new int[] { nRow };
                    BeginEdit(nRow, c);
                    return;
                }
                x += _columns[c].Width;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && ContextMenuTrigger != null)
                ContextMenuTrigger(this, new TableViewExContextMenuEventArgs(e.Location));
        }
    }

    public class TableColumnHeader : Component
    {
        public TableColumnHeader()
        {
            Width = 100;
        }

        public TableColumnHeader(IContainer container)
            : this()
        {
            if (container != null)
                container.Add(this);
        }

        public string Text { get; set; }
        public int Width { get; set; }
        public bool NoEdit { get; set; }
        public object Editor { get; set; }
        public object Renderer { get; set; }
        public object Sorter { get; set; }
        public object Value { get; set; }
    }

    public class TableCell
    {
        public object Value { get; set; }
        public object Tag { get; set; }
        public bool NoEdit { get; set; }
        public Color ForeColor { get; set; }
        public object Editor { get; set; }
        public int Row { get; internal set; }
        public int Column { get; internal set; }
    }

    /// <summary>The cells of a table, by row and column; a row grows to hold each column it is given.</summary>
    public class TableCellMatrix
    {
        private readonly TableView _view;
        private readonly List<List<TableCell>> _rows = new List<List<TableCell>>();

        internal TableCellMatrix(TableView view)
        {
            _view = view;
        }

        public int RowCount
        {
            get { return _rows.Count; }
        }

        public TableCell this[int nRow, int nColumn]
        {
            get
            {
                List<TableCell> row = _rows[nRow];
                return nColumn < row.Count ? row[nColumn] : null;
            }
            set
            {
                List<TableCell> row = _rows[nRow];
                while (row.Count <= nColumn)
                    row.Add(null);
                row[nColumn] = value;
                if (value != null)
                {
                    value.Row = nRow;
                    value.Column = nColumn;
                }
                _view.Changed();
            }
        }

        public int AddRow()
        {
            _rows.Add(new List<TableCell>());
            _view.Changed();
            return _rows.Count - 1;
        }

        public void RemoveRow(int nRow)
        {
            _rows.RemoveAt(nRow);
            for (int r = nRow; r < _rows.Count; r++)
                foreach (TableCell cell in _rows[r])
                    if (cell != null)
                        cell.Row = r;
            _view.Changed();
        }

        public void Clear()
        {
            _rows.Clear();
            _view.Changed();
        }

        internal bool Contains(TableCell cell)
        {
            return cell.Row < _rows.Count && _rows[cell.Row].Contains(cell);
        }
    }

    public class CellEditEventArgs : EventArgs
    {
        public CellEditEventArgs(TableCell cell, object value)
        {
            Cell = cell;
            Value = value;
        }

        public TableCell Cell { get; private set; }
        public object Value { get; set; }
        public bool CancelEdit { get; set; }
    }

    public class TableViewExContextMenuEventArgs : EventArgs
    {
        public TableViewExContextMenuEventArgs(Point clientPosition)
        {
            ClientPosition = clientPosition;
        }

        public Point ClientPosition { get; private set; }
    }

    /// <summary>Edits a cell in a combo box offering the choices; read-only allows only a choice.</summary>
    public class EditableChoiceTableCellEditor
    {
        public EditableChoiceTableCellEditor(string[] choices, bool bReadOnly)
        {
            Choices = choices ?? new string[0];
            ReadOnly = bReadOnly;
        }

        public string[] Choices { get; private set; }
        public bool ReadOnly { get; private set; }
    }
}
