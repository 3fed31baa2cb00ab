using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    /// <summary>
    /// This ITreeTableViewEditor can be used to edit the values of a cell
    /// by using the SingleLineIECTextEditorControl.
    /// </summary>
    internal class SingleLineIECTextEditorControlTreeTableViewEditor : ProblemIndicatingTreeTableViewRenderer, ITreeTableViewEditor2
    {
        /// <summary>
        /// The color of the button in the SingleLineIECTextEditorControl.
        /// </summary>
        private static readonly Color BUTTON_BACK_COLOR = Color.FromArgb(212, 208, 200);

        /// <summary>
        /// The width of the preview button located at the SingleLineIECTextEditorControl.
        /// </summary>
        private const int PREVIEW_BUTTON_WIDTH = 23;

        /// <summary>
        /// The height of the preview button located at the SingleLineIECTextEditorControl.
        /// </summary>
        private const int PREVIEW_BUTTON_HEIGHT = 18;

        /// <summary>
        /// The minimal width of the editor.
        /// </summary>
        private int _iMinWidth;

        /// <summary>
        /// The method, which returns whether the row is activ or not.
        /// </summary>
        private IsRowActive _isRowActive;

        /// <summary>
        /// The project handle.
        /// </summary>
        private int _iProjectHandle;

        /// <summary>
        /// The application object guid.
        /// </summary>
        private Guid _applObjectGuid;

        /// <summary>
        /// The available input assistant catagories.
        /// </summary>
        private IInputAssistantCategory[] _inputAssistantCategories;

        /// <summary>
        /// The available intellisense catagories.
        /// </summary>
        private IInputAssistantCategory[] _intelliSenseCategories;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="iProjectHandle">The project handle.</param>
        /// <param name="applObjectGuid">The application object guid.</param>
        /// <param name="inputAssistantCategories">THe input assistant categories which are used by the input assistant.</param>
        /// <param name="intelliSenseCategories">THe intellisense categories which are used by the input assistant.</param>
        /// <param name="iMinWidth">The min width of the evaluator.</param>
        /// <param name="isRowActive">The method, which returns whether the row is activ or not.</param>
        internal SingleLineIECTextEditorControlTreeTableViewEditor(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories, int iMinWidth, IsRowActive isRowActive)
            : base(iMinWidth, false)
        {
            // _iMinWidth is kept here as well because the base class field is private.
            _iProjectHandle = iProjectHandle;
            _applObjectGuid = applObjectGuid;
            _inputAssistantCategories = inputAssistantCategories;
            _intelliSenseCategories = intelliSenseCategories;
            _iMinWidth = iMinWidth;
            _isRowActive = isRowActive;
        }

        /// <summary>
        /// Creates a TreeTableViewEditor or a null reference 
        /// if no edit procedure should take place.
        /// </summary>
        /// <param name="node">The node to be edited.</param>
        /// <param name="nColumnIndex">The concerned column.</param>
        /// <param name="cImmediate">
        /// Immediate character given to edit field or 0 if the edit procedure was 
        /// caused by F2, double-click or single-click.
        /// </param>
        /// <param name="bEditComplete">True, if edit operation should be completed immediately.</param>
        /// <returns>The editor control or null.</returns>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            //Check Parameter
            if (node == null)
            {
                // Unlike the renderer drawing methods, editing fails hard when there is no node or
                // view, because an editor control cannot be placed without bounds.
                throw new ArgumentNullException("node");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Editing);
            Object value = node.CellValues[nColumnIndex];

            // Moves the top edge up 4 px and keeps the bottom edge in place, giving the editor
            // control more height than the editing bounds.
            r.Y -= 4;
            r.Height += 4;

            SingleLineIECTextEditorControl control = new SingleLineIECTextEditorControl();
            control.InitializeIntellisense(_iProjectHandle, _applObjectGuid, _inputAssistantCategories, _intelliSenseCategories);
            control.Bounds = r;
            control.BackColor = view.BackColor;
            control.LaunchInputAssistantButton.BackColor = BUTTON_BACK_COLOR;
            string stValue = string.Empty;
            if (value != null)
            {
                // Detail adapters give their Details text. An incomplete adapter starts the editor
                // empty rather than showing partial details.
                IDetailAdapter detailAdapter = value as IDetailAdapter;
                if (detailAdapter == null)
                {
                    stValue = value.ToString();
                }
                else if (!detailAdapter.Incomplete)
                {
                    stValue = detailAdapter.Details;
                }
            }
            bool bMarkText = true;
            // With no existing text, a typed character becomes the initial text and the caret goes
            // after it. With existing text, everything is selected so the first keystroke replaces
            // it.
            if (String.IsNullOrEmpty(stValue))
            {
                // cImmediate is 0 when editing starts by F2 or a click, so no character is
                // inserted.
                if (cImmediate != 0)
                {
                    stValue = new string(new char[] { cImmediate });
                }
                bMarkText = false;
            }
            control.Text = stValue;
            // Leaves room on the right for the input assistant button: a 120 px wide editor gives
            // a 90 px text area at (2, 2).
            Rectangle newBounds = new Rectangle(2, 2, r.Width - PREVIEW_BUTTON_HEIGHT - 12, r.Height - 2);
            control.SetIECTextEditorBounds(newBounds);
            if (bMarkText)
            {
                control.SelectAll();
            }
            else
            {
                control.SetCursorToEnd();
            }
            return control;
        }

        /// <summary>
        /// Takes over the editing value or a null reference.
        /// </summary>
        /// <param name="node">The node being edited.</param>
        /// <param name="control">The editor control.</param>
        /// <returns>The edited value or a null reference if no update should take place.</returns>
        public Object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Any other control type returns null, which means the cell is not updated.
            Object value = null;
            if (control is SingleLineIECTextEditorControl)
            {
                SingleLineIECTextEditorControl editor = (SingleLineIECTextEditorControl)control;
                value = editor.Text;
            }
            return value;
        }

        /// <summary>
        /// Tests if specified node supports a one-click edit.
        /// 
        /// A typical use is with check boxes. Clicking on a node's
        /// check box only needs one click instead of a double click
        /// performing the node selection.
        /// </summary>
        /// <param name="node">The node to be tested.</param>
        /// <param name="nColumnIndex">The concerned column.</param>
        /// <returns>True, if the specified node supports a one-click edit.</returns>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            //Never allows one-click edit
            return false;
        }

        /// <summary>
        /// Sets the cursor position in control.
        /// </summary>
        /// <param name="lPositionOffset">The combined position offset to set (high word: selection start, low word: selection length).</param>
        /// <param name="control">The editor control.</param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            int iSelectionStart;
            int iSelectionLength;
            ControlPositionHelper.SplitPosition(lPositionOffset, out iSelectionStart, out iSelectionLength);
            // The direct cast throws for any other control type; only controls created by
            // BeginEdit are expected here.
            SingleLineIECTextEditorControl textBox = (SingleLineIECTextEditorControl)control;
            textBox.Select(iSelectionStart, iSelectionLength);
        }

        /// <summary>
        /// Gets the cursor position of control.
        /// </summary>
        /// <param name="control">An editor control.</param>
        /// <returns>The combined position offset (high word: selection start, low word: selection length).</returns>
        public long GetPositionOffset(Control control)
        {
            // Packs start and length into one value through ControlPositionHelper;
            // SetPositionOffset unpacks them.
            SingleLineIECTextEditorControl textBox = (SingleLineIECTextEditorControl)control;
            int iSelectionStart = textBox.SelectionStart;
            int iSelectionLength = textBox.SelectionLength;
            return ControlPositionHelper.CombinePosition(iSelectionStart, iSelectionLength);
        }

        /// <summary>
        /// Get the minimal preferred width of the cell.
        /// </summary>
        /// <param name="node">The row.</param>
        /// <param name="nColumnIndex">The column.</param>
        /// <param name="g">The graphics.</param>
        /// <returns>The width of the column.</returns>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node != null)
            {
                if (IsStoredColumnWidthAvailable(node, nColumnIndex))
                {
                    return base.GetPreferredWidth(node, nColumnIndex, g);
                }
                string stText = node.CellValues[nColumnIndex] as string;
                // Cell values that are not strings count as empty here, so they get the minimum
                // width when it is zero or more.
                if (String.IsNullOrEmpty(stText) && _iMinWidth >= 0)
                {
                    return _iMinWidth;
                }
                TreeTableView view = node.View;
                if (view != null)
                {
                    StringFormat stringFormat = GetStringFormat(view, nColumnIndex);
                    using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                    {
                        // Measured width plus 2 px padding, at least _iMinWidth.
                        int iPreferredWidth = TextRenderer.MeasureText(stText, font).Width + 2;
                        return Math.Max(_iMinWidth, iPreferredWidth);
                    }
                }
            }
            return _iMinWidth;
        }

        /// <summary>
        /// Draws the specified cell.
        /// </summary>
        /// <param name="node">The drawed node.</param>
        /// <param name="nColumnIndex">The drawed column.</param>
        /// <param name="g">The graphics object to be used for drawing.</param>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            base.DrawCell(node, nColumnIndex, g);
            //Check Parameters
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }
            // The button look-alike is drawn only on active rows. Without a row check delegate, no
            // row gets it.
            if (_isRowActive != null && _isRowActive(node))
            {
                Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.Editing);
                SolidBrush brush = new SolidBrush(Color.LightGray);
                Pen pen = new Pen(brush);
                Rectangle buttonDrawRect = new Rectangle();
                // With the cell's editing bounds at x = 0 and width 100, the box is drawn at x =
                // 79 with width 14 and height 11, and the "..." text at x = 80.
                buttonDrawRect.X = rect.X + rect.Width - PREVIEW_BUTTON_WIDTH + 2;
                buttonDrawRect.Y = rect.Y + 2;
                buttonDrawRect.Width = PREVIEW_BUTTON_WIDTH - 9;
                buttonDrawRect.Height = PREVIEW_BUTTON_HEIGHT - 7;
                g.DrawRectangle(pen, buttonDrawRect);
                Rectangle textDrawRect = new Rectangle();
                textDrawRect.X = rect.X + rect.Width - PREVIEW_BUTTON_WIDTH + 3;
                textDrawRect.Y = rect.Y;
                textDrawRect.Width = PREVIEW_BUTTON_WIDTH - 1;
                textDrawRect.Height = PREVIEW_BUTTON_HEIGHT - 4;
                g.DrawString("...", view.Font, brush, textDrawRect);
                pen.Dispose();
                brush.Dispose();
            }
        }

        /// <summary>
        /// This editor never reports a problem, so it never shows the problem icon. Text is grey
        /// only when the cell is disabled.
        /// </summary>
        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
