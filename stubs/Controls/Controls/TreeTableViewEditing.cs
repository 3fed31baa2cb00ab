// Part of the stand-in for the platform: the tree table view's cells drawn by their column renderers
// (ITreeTableViewRenderer.DrawCell, in the view's coordinates), a cell's bounds, its edit in place through
// the column editor (ITreeTableViewEditor: a click, F2 or a typed key opens it over the cell; Enter or
// leaving takes the value into the model, Escape drops it), and the mouse and key events of the inner
// list given to the view's handlers (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView
    {
        private TreeTableViewNode _editNode;
        private int _nEditColumn = -1;
        private ITreeTableViewEditor _editEditor;
        private Control _editControl;
        private ITreeTableNode _lastClickNode;
        private int _nFocusedColumn = -1;
        private bool _bWasSelected;
        private Timer _clickEditTimer;

        /// <summary>Draws the rows through the renderers and hands the list's mouse and keys to the view.</summary>
        private void InitCells()
        {
            _listView.OwnerDraw = true;
            _listView.DrawColumnHeader += (s, e) => e.DrawDefault = true;
            _listView.DrawItem += OnDrawItem;
            _listView.DrawSubItem += (s, e) => { };
            // The second press of a double click is no click on a selected cell (which would edit it after the double click).
            _listView.MouseDown += (s, e) => {  _bWasSelected = e.Button == MouseButtons.Left && e.Clicks == 1 && IsSelectedAt(e.X, e.Y); OnMouseDown(ToView(e)); };
            // A double click's handler may have closed the view (its list disposed) before the button comes up.
            _listView.MouseUp += (s, e) => { if (!_listView.IsDisposed) { OnMouseUp(ToView(e)); OnListMouseUp(e); } };
            _listView.MouseMove += (s, e) => OnMouseMove(ToView(e));
            _listView.MouseLeave += (s, e) => OnMouseLeave(e);
            _listView.KeyUp += (s, e) => OnKeyUp(e);
            _listView.KeyPress += OnListKeyPress;
            _listView.DoubleClick += (s, e) => { if (_clickEditTimer != null) _clickEditTimer.Stop(); };
            SizeChanged += (s, e) => AdjustColumnWidths();
            // Columns added to a hidden view (a dialog's OnLoad) take their widths once it is shown (its tree column
            // fitted to its indented names, as Rebuild does for a view with a handle).
            VisibleChanged += (s, e) => { if (GrowsColumns) GrowColumns(); else { if (Visible && FindForm() != null && IsHandleCreated && _listView.Columns.Count > 1) AdjustColumnWidth(0, true, true); AdjustColumnWidths(); } };
        }

        private MouseEventArgs ToView(MouseEventArgs e)
        {
            Point point = PointToClient(_listView.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, point.X, point.Y, e.Delta);
        }

        private bool IsSelectedAt(int x, int y)
        {
            ListViewItem item = _listView.GetItemAt(x, y);
            return item != null && item.Selected;
        }

        #region Drawing

        /// <summary>With KeepColumnWidthsAdjusted the last column takes the width that the others leave (where the
        /// columns grow, at least its texts' width).</summary>
        private void AdjustColumnWidths()
        {
            int nCount = _listView.Columns.Count;
            if (!KeepColumnWidthsAdjusted || nCount == 0)
                return;
            int nWidth = _listView.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            for (int i = 0; i < nCount - 1; i++)
                nWidth -= _listView.Columns[i].Width;
            _listView.Columns[nCount - 1].Width = Math.Max(nWidth, 20);
            if (GrowsColumns)
                AdjustColumnWidth(nCount - 1, true, true);
        }

        /// <summary>The left of a row's content in the first column: its level, and the plus/minus sign's place.</summary>
        internal int ContentOffset(TreeTableViewNode node)
        {
            return (node.Level + (ShowRootLines ? 1 : 0)) * Indent;
        }

        /// <summary>The cell of the row in the list's coordinates, in the first column right of the row's
        /// indentation and plus/minus sign (the parts draw and hit-test each portion there).</summary>
        internal Rectangle CellBounds(TreeTableViewNode node, int nColumnIndex, CellBoundsPortion portion)
        {
            Rectangle cell = ColumnBounds(node, nColumnIndex);
            if (nColumnIndex == 0)
            {
                int nOffset = Math.Min(ContentOffset(node), cell.Width);
                cell.X += nOffset;
                cell.Width -= nOffset;
            }
            return cell;
        }

        /// <summary>The whole cell of the row's column.</summary>
        private Rectangle ColumnBounds(TreeTableViewNode node, int nColumnIndex)
        {
            ListViewItem item = FindItem(node);
            if (item == null || nColumnIndex < 0 || nColumnIndex >= _listView.Columns.Count)
                return Rectangle.Empty;
            Rectangle row = item.Bounds;
            int x = row.X;
            for (int i = 0; i < _listView.Columns.Count; i++)
            {
                if (_listView.Columns[i].DisplayIndex < _listView.Columns[nColumnIndex].DisplayIndex)
                    x += _listView.Columns[i].Width;
            }
            return new Rectangle(x, row.Y, _listView.Columns[nColumnIndex].Width, row.Height);
        }

        private void OnDrawItem(object sender, DrawListViewItemEventArgs e)
        {
            TreeTableViewNode node = e.Item.Tag as TreeTableViewNode;
            if (node == null)
                return;
            Graphics g = e.Graphics;
            // The renderers draw at the bounds of the view's coordinates.
            g.TranslateTransform(e.Bounds.X - e.Item.Bounds.X, e.Bounds.Y - e.Item.Bounds.Y);
            Rectangle row = e.Item.Bounds;
            try
            {
                node.DrawnValues = node.CellValues;
            }
            catch (Exception)
            {
                // Each renderer reads the values itself.
            }
            using (Brush back = new SolidBrush(e.Item.Selected ? Color.FromArgb(204, 228, 247) : BackColor))
                g.FillRectangle(back, row);
            for (int i = 0; i < _listView.Columns.Count; i++)
            {
                Rectangle cell = ColumnBounds(node, i);
                if (cell.Width <= 0 || (node == _editNode && i == _nEditColumn && _editControl != null))
                    continue;
                g.SetClip(cell);
                try
                {
                    if (i == 0 && ShowPlusMinus && node.Nodes.Count > 0 && (ShowRootLines || node.Level > 0))
                        DrawPlusMinus(g, node, cell);
                    ITreeTableViewRenderer renderer = CellRenderer(node, i);
                    if (renderer != null)
                        renderer.DrawCell(node, i, g);
                    else
                        TextRenderer.DrawText(g, i < e.Item.SubItems.Count ? e.Item.SubItems[i].Text.Substring(i == 0 ? s_stListPadding.Length : 0) : string.Empty, Font, CellBounds(node, i, CellBoundsPortion.Content), ForeColor,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                }
                catch (Exception)
                {
                    // A cell that its renderer can't draw (its value gone meanwhile) stays empty.
                }
                g.ResetClip();
            }
            node.DrawnValues = null;
            if (e.Item.Focused && ContainsFocus)
                ControlPaint.DrawFocusRectangle(g, row);
        }

        private void DrawPlusMinus(Graphics g, TreeTableViewNode node, Rectangle cell)
        {
            Rectangle box = new Rectangle(cell.X + ContentOffset(node) - Indent + (Indent - 9) / 2, cell.Y + (cell.Height - 9) / 2, 8, 8);
            g.FillRectangle(SystemBrushes.Window, box);
            g.DrawRectangle(SystemPens.ControlDark, box);
            g.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.X + 6, box.Y + 4);
            if (!node.Expanded)
                g.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Y + 6);
        }

        private ITreeTableViewRenderer CellRenderer(TreeTableViewNode node, int nColumnIndex)
        {
            ITreeTableViewRenderer renderer;
            if (node.ModelNode == null)
                return _columnRenderers.TryGetValue(nColumnIndex, out renderer) ? renderer : null;
            return _model.GetColumnRenderer(nColumnIndex);
        }

        /// <summary>Shows the node's changed values in its row (its texts and its drawing).</summary>
        private void RefreshRow(TreeTableViewNode node)
        {
            ListViewItem item = FindItem(node);
            if (item == null)
                return;
            for (int i = 0; i < _model.ColumnCount && i < item.SubItems.Count; i++)
            {
                string stText = CellText(node, i);
                item.SubItems[i].Text = i == 0 ? s_stListPadding + new string(' ', node.Level * Math.Max(1, Indent / 5)) + stText : stText;
            }
            _listView.Invalidate(item.Bounds);
        }

        #endregion

        #region Editing

        private ITreeTableViewEditor CellEditor(TreeTableViewNode node, int nColumnIndex)
        {
            if (ReadOnly || node == null || nColumnIndex < 0 || nColumnIndex >= _listView.Columns.Count)
                return null;
            ITreeTableViewEditor editor;
            if (node.ModelNode == null)
                return _editableColumns.Contains(nColumnIndex) && _columnEditors.TryGetValue(nColumnIndex, out editor) ? editor : null;
            if (!_model.IsColumnEditable(nColumnIndex) || !node.ModelNode.IsEditable(nColumnIndex))
                return null;
            return _model.GetColumnEditor(nColumnIndex);
        }

        /// <summary>Whether the cell is being edited.</summary>
        internal bool IsEditingCell(TreeTableViewNode node, int nColumnIndex)
        {
            return _editControl != null && _nEditColumn == nColumnIndex && (_editNode == node || (node != null && node.ModelNode != null && _editNode.ModelNode == node.ModelNode));
        }

        /// <summary>Opens the column editor's control over the cell (cImmediate: the typed key it starts with);
        /// an editor whose edit is complete at once gives its value to the model at once.</summary>
        internal void BeginEditCell(TreeTableViewNode node, int nColumnIndex, char cImmediate)
        {
            EndEditCell(false);
            if (node.ModelNode != null)
                node = GetViewNode(node.ModelNode) ?? node;
            ITreeTableViewEditor editor = CellEditor(node, nColumnIndex);
            if (editor == null || !OnBeforeEdit(node, nColumnIndex))
                return;
            node.Selected = true;
            node.Focus();
            node.EnsureVisible();
            bool bEditComplete = false;
            bool bFocused = ContainsFocus;
            Control control = editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            // The list takes the focus back from the editor's closed dialog, and from the message about its value (Mono gives
            // it back only through a window manager).
            if (bFocused && !ContainsFocus)
                _listView.Focus();
            if (control == null)
                return;
            _editNode = node;
            _nEditColumn = nColumnIndex;
            _editEditor = editor;
            if (bEditComplete)
            {
                AcceptEditCell(control);
                if (bFocused && !ContainsFocus)
                    _listView.Focus();
                return;
            }
            _editControl = control;
            if (control.Location.IsEmpty)
                control.Bounds = CellBounds(node, nColumnIndex, CellBoundsPortion.Value);
            Controls.Add(control);
            control.BringToFront();
            ITreeTableViewEditor2 editor2 = editor as ITreeTableViewEditor2;
            if (editor2 != null)
                editor2.SetPositionOffset(GetEditPositionOffset(node, nColumnIndex), control);
            control.Leave += OnEditControlLeave;
            if (control is TextBox)
                control.LostFocus += OnEditControlLostFocus;
            HookEditKeys(control);
            control.Focus();
            // The typed key starts the text of the editor's box (also where the editor's own control holds it and
            // shows the cell's value there).
            TextBoxBase textBox = FocusedTextBox(control);
            if (textBox != null && cImmediate != '\0')
            {
                if (textBox.Text != cImmediate.ToString())
                    textBox.Text = cImmediate.ToString();
                textBox.Select(textBox.TextLength, 0);
            }
        }

        private static TextBoxBase FocusedTextBox(Control control)
        {
            if (control is TextBoxBase)
                return (TextBoxBase)control;
            foreach (Control child in control.Controls)
            {
                TextBoxBase textBox = child.ContainsFocus ? FocusedTextBox(child) : null;
                if (textBox != null)
                    return textBox;
            }
            return null;
        }

        private void OnEditControlLeave(object sender, EventArgs e)
        {
            if (sender == _editControl)
                EndEditCell(false);
        }

        /// <summary>Ends the open edit: takes its value into the model, or drops it (bCancel).</summary>
        internal void EndEditCell(bool bCancel)
        {
            Control control = _editControl;
            if (control == null)
                return;
            _editControl = null;
            control.Leave -= OnEditControlLeave;
            bool bFocused = control.ContainsFocus;
            if (bCancel)
            {
                AfterEditCancelled?.Invoke(this, new TreeTableViewEditEventArgs(_editNode, _nEditColumn));
                _editNode = null;
            }
            else
                AcceptEditCell(control);
            Controls.Remove(control);
            control.Dispose();
            if (bFocused)
                _listView.Focus();
            _listView.Invalidate();
        }

        private void AcceptEditCell(Control control)
        {
            TreeTableViewNode node = _editNode;
            int nColumnIndex = _nEditColumn;
            _editNode = null;
            try
            {
                ITreeTableViewEditor2 editor2 = _editEditor as ITreeTableViewEditor2;
                if (editor2 != null)
                    SetEditPositionOffset(node, nColumnIndex, editor2.GetPositionOffset(control), false);
                TreeTableViewEditEventArgs e = new TreeTableViewEditEventArgs(node, nColumnIndex) { Value = _editEditor.AcceptEdit(node, control) };
                AfterEdit?.Invoke(this, e);
                if (e.Cancel)
                {
                    AfterEditCancelled?.Invoke(this, e);
                    return;
                }
                if (node.ModelNode != null)
                    node.ModelNode.SetValue(nColumnIndex, e.Value);
                else if (nColumnIndex < node.CellValues.Count)
                    node.CellValues[nColumnIndex] = e.Value;
                TreeTableViewNode shown = node.ModelNode != null ? GetViewNode(node.ModelNode) : node;
                if (shown != null && _model != null)
                    RefreshRow(shown);
                AfterEditAccepted?.Invoke(this, new TreeTableViewEditEventArgs(shown ?? node, nColumnIndex) { Value = e.Value });
            }
            catch (Exception ex)
            {
                // A change that the user cancelled (a prompt answered No) needs no message.
                if (!(ex is PELTELOR.ElreVia.Core.CancelledByUserException))
                    MessageBox.Show(FindForm(), ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Enter takes the edited value, Escape drops it (Ctrl+Enter gives a text of several lines its new line).</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (EndEditOnKey(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private bool EndEditOnKey(Keys keyData)
        {
            if (_editControl == null || (keyData != Keys.Enter && keyData != Keys.Escape)
                || (_editControl is ComboBox && ((ComboBox)_editControl).DroppedDown))
                return false;
            EndEditCell(keyData == Keys.Escape);
            return true;
        }

        /// <summary>The same for the keys that reach the editor's controls themselves.</summary>
        private void OnEditControlKeyDown(object sender, KeyEventArgs e)
        {
            if (EndEditOnKey(e.KeyData))
                e.SuppressKeyPress = e.Handled = true;
        }

        /// <summary>The focus that goes from a plain text box to another window (a command's dialog) ends the edit as
        /// leaving does; a move within the view's own window is left to Leave, and an editor of its own controls may
        /// open its dialogs.</summary>
        private void OnEditControlLostFocus(object sender, EventArgs e)
        {
            Control control = _editControl;
            if (control == null || !IsHandleCreated)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                Form form = FindForm();
                if (control == _editControl && form != null && !form.ContainsFocus)
                    EndEditCell(false);
            });
        }

        private void HookEditKeys(Control control)
        {
            control.KeyDown += OnEditControlKeyDown;
            foreach (Control child in control.Controls)
                HookEditKeys(child);
        }

        /// <summary>A click on the plus/minus sign toggles the row; a click on a cell of the selected row,
        /// or any click with ImmediateEdit or a one-click editor, opens the cell's editor.</summary>
        private void OnListMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            ListViewItem item = _listView.ClientRectangle.Contains(e.Location) ? _listView.GetItemAt(e.X, e.Y) : null;
            TreeTableViewNode node = item == null ? null : (TreeTableViewNode)item.Tag;
            if (node == null)
                return;
            int nColumnIndex = ColumnAt(node, e.X);
            Rectangle cell = ColumnBounds(node, 0);
            if (nColumnIndex == 0 && ShowPlusMinus && node.Nodes.Count > 0 && e.X < cell.X + ContentOffset(node) && e.X >= cell.X + ContentOffset(node) - Indent)
            {
                node.Toggle();
                return;
            }
            ITreeTableViewEditor editor = CellEditor(node, nColumnIndex);
            bool bSameCell = _bWasSelected && e.Clicks == 1 && node.ModelNode == _lastClickNode && nColumnIndex == _nFocusedColumn;
            _lastClickNode = node.ModelNode;
            _nFocusedColumn = nColumnIndex;
            if (_clickEditTimer != null)
                _clickEditTimer.Stop();
            if (editor == null || e.Clicks > 1)
                return;
            if (ImmediateEdit || editor.OneClickEdit(node, nColumnIndex))
                BeginEditCell(node, nColumnIndex, '\0');
            else if (bSameCell)
            {
                // A second click on the cell edits it, unless it is part of a double click.
                if (_clickEditTimer == null)
                {
                    _clickEditTimer = new Timer { Interval = SystemInformation.DoubleClickTime };
                    _clickEditTimer.Tick += (s, a) => { _clickEditTimer.Stop(); if (FocusedNode != null && FocusedNode.ModelNode == _lastClickNode) BeginEditCell(FocusedNode, _nFocusedColumn, '\0'); };
                }
                _clickEditTimer.Start();
            }
        }

        private int ColumnAt(TreeTableViewNode node, int x)
        {
            for (int i = 0; i < _listView.Columns.Count; i++)
            {
                Rectangle cell = ColumnBounds(node, i);
                if (x >= cell.Left && x < cell.Right)
                    return i;
            }
            return -1;
        }

        /// <summary>The column that F2 or a typed key edits: the one clicked last, else the first editable one.</summary>
        private int EditColumn(TreeTableViewNode node)
        {
            if (CellEditor(node, _nFocusedColumn) != null)
                return _nFocusedColumn;
            for (int i = 0; i < _listView.Columns.Count; i++)
            {
                if (CellEditor(node, i) != null)
                    return i;
            }
            return -1;
        }

        private void OnListKeyPress(object sender, KeyPressEventArgs e)
        {
            OnKeyPress(e);
            TreeTableViewNode node = FocusedNode;
            if (e.Handled || node == null || char.IsControl(e.KeyChar) || (ModifierKeys & (Keys.Control | Keys.Alt)) != 0)
                return;
            // Space on a cell that edits nothing is a click on the check box that the parts draw at its start.
            int nClicked = Math.Max(_nFocusedColumn, 0);
            if (e.KeyChar == ' ' && CellEditor(node, nClicked) == null)
            {
                Rectangle box = CellBounds(node, nClicked, CellBoundsPortion.Content);
                MouseEventArgs click = ToView(new MouseEventArgs(MouseButtons.Left, 1, box.X + 5, box.Y + box.Height / 2, 0));
                OnMouseDown(click);
                OnMouseUp(click);
                e.Handled = true;
                return;
            }
            int nColumnIndex = EditColumn(node);
            if (nColumnIndex < 0)
                return;
            e.Handled = true;
            BeginEditCell(node, nColumnIndex, e.KeyChar);
        }

        /// <summary>F2 opens the editor of the focused row's cell.</summary>
        private bool EditOnKey(KeyEventArgs e)
        {
            TreeTableViewNode node = FocusedNode;
            if (e.KeyCode != Keys.F2 || e.Modifiers != Keys.None || node == null || EditColumn(node) < 0)
                return false;
            BeginEditCell(node, EditColumn(node), '\0');
            return true;
        }

        #endregion
    }
}
