using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer
{
    /// <summary>
    /// This renderer can be used to draw a bitmap when a problem occurs at the drawed cell.
    /// </summary>
    internal abstract class ProblemIndicatingTreeTableViewRenderer : ColumnWidthPreservingTreeTableRenderer
    {
        /// <summary>
        /// The bitmap indicating a problem in a cell.
        /// </summary>
        private static readonly Bitmap PROBLEM_BITMAP;

        /// <summary>
        /// The width of the problem bitmap.
        /// </summary>
        private static readonly int PROBLEM_BITMAP_WIDTH;

        /// <summary>
        /// The minmal width of the editor.
        /// </summary>
        private int _iMinWidth;

        /// <summary>
        /// Ready only?
        /// </summary>
        private bool _bDisabled;

        /// <summary>
        /// Static Constructor.
        /// </summary>
        static ProblemIndicatingTreeTableViewRenderer()
        {
            // Loaded once per process and shared by every instance; the width is cached so the
            // truncation code does not read the bitmap size on each draw.
            PROBLEM_BITMAP = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(ProblemIndicatingTreeTableViewRenderer), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.Problem.png");
            PROBLEM_BITMAP_WIDTH = PROBLEM_BITMAP.Size.Width;
        }

        /// <summary>
        /// Gets a brush that can be used to indicate that there's something wrong.
        /// </summary>
        internal static Brush ProblemIndicatingBrush
        {
            get
            {
                return new SolidBrush(Color.DarkGray);
            }
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="iMinWidth">The min width of the evaluator.</param>
        /// <param name="bDisabled">Return value of method 'IsEnabled'.</param>
        internal ProblemIndicatingTreeTableViewRenderer(int iMinWidth, bool bDisabled) : base(true) 
        {
            _iMinWidth = iMinWidth;
            _bDisabled = bDisabled;
        }

        /// <summary>
        /// Setter for the databinding.
        /// </summary>
#pragma warning disable 1591
        internal bool Disabled
        {
            set
            {
                this._bDisabled = value;
            }
        }
#pragma warning restore 1591

        /// <summary>
        /// Get the preferred width of the cell.
        /// </summary>
        /// <param name="node">The row.</param>
        /// <param name="nColumnIndex">The column.</param>
        /// <param name="g">The graphics.</param>
        /// <returns>The width of the column.</returns>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // A stored column width is returned unchanged, with no icon allowance and no minimum
            // width applied.
            if (IsStoredColumnWidthAvailable(node, nColumnIndex)) 
            {
                return base.GetPreferredWidth (node, nColumnIndex, g);
            }
            int iPreferredWidth = base.GetPreferredWidth(node, nColumnIndex, g);
            if (ExistsProblem(node, nColumnIndex))
            {
                // Reserves room for the icon plus 4 px, matching the 2 px right margin that
                // DrawIconRightJustified leaves.
                iPreferredWidth += PROBLEM_BITMAP.Size.Width + 4;
            }
            // _iMinWidth is a floor: a 40 px text width with a 60 px minimum gives 60.
            if (_iMinWidth < iPreferredWidth)
            {
                return iPreferredWidth;
            }
            return _iMinWidth;
        }

        /// <summary>
        /// Gets the brush that is used to paint the text in the cell.
        /// </summary>
        /// <param name="node">The row consisting the cell to be drawn.</param>
        /// <param name="nColumnIndex">The column of the cell to be drawn.</param>
        /// <returns>The used brush.</returns>
        protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            // Disabled cells use the same grey brush as cells with a problem, so grey text alone
            // does not mean there is a problem.
            if (_bDisabled || ExistsProblem(node, nColumnIndex))
            {
                return ProblemIndicatingBrush;
            }
            return base.GetForeColorBrush(node, nColumnIndex);
        }

        /// <summary>
        /// Draws the problem bitmap in the cell when a problem occurs.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <param name="g">The graphics.</param>
        protected void DrawCellProblemIndicating(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Missing node, graphics or view skips drawing without throwing, unlike the editor
            // DrawCell overrides.
            if(node != null && g != null)
            {
                TreeTableView view=node.View;
                if (view != null)
                {
                    if (ExistsProblem(node, nColumnIndex))
                    {
                        DrawIconRightJustified(PROBLEM_BITMAP, node, nColumnIndex, g);
                    }
                }
            }
        }

        /// <summary>
        /// Displays the image passed as a parameter on the right side of drawed cell
        /// and adjusts its size to the passed in the parameter.
        /// </summary>
        /// <param name="bitmap">The bitmap to be drawn.</param>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <param name="g">The graphics.</param>
        protected void DrawIconRightJustified(Bitmap bitmap, TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentContainingBounds);
            // Right-aligned 2 px from the right edge and 1 px from the top: bounds left 10 and
            // width 100 with a 16 px bitmap draws at x = 92.
            g.DrawImage(bitmap, r.Left + r.Width - bitmap.Width - 2, r.Top + 1, bitmap.Size.Width, bitmap.Size.Height);
        }

        /// <summary>
        /// Gets the truncated text of the node of the passed column
        /// by given width and the problem text.
        /// </summary>
        /// <param name="view">The node's view.</param>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <param name="iColWidth">The column's width.</param>
        /// <returns>The modified text.</returns>
        protected string GetTruncatedText(TreeTableView view, TreeTableViewNode node, int nColumnIndex, int iColWidth)
        {
            // Without problem text, a problem cell keeps its own text and only loses the icon
            // width.
            return GetTruncatedText(view, node, nColumnIndex, iColWidth, null);
        }

        /// <summary>
        /// Gets the truncated text of the node of the passed column
        /// by given width and the problem text.
        /// </summary>
        /// <param name="view">The node's view.</param>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <param name="iColWidth">The column's width.</param>
        /// <param name="stProblemText">The problem text.</param>
        /// <returns>The modified text.</returns>
        protected string GetTruncatedText(TreeTableView view, TreeTableViewNode node, int nColumnIndex, int iColWidth, string stProblemText)
        {
            string stText = GetStringRepresentation(node, nColumnIndex);
            return GetTruncatedText(view, node, nColumnIndex, iColWidth, stText, stProblemText);
        }

        /// <summary>
        /// Modify the text by trimming the length.
        /// </summary>
        /// <param name="view">The node's view.</param>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <param name="iColWidth">The column's width.</param>
        /// <param name="stText">The modified text to be drawed in the cell.</param>
        /// <param name="stProblemText">The problem text.</param>
        /// <returns>The modified text.</returns>
        protected string GetTruncatedText(TreeTableView view, TreeTableViewNode node, int nColumnIndex, int iColWidth, string stText, string stProblemText)
        {
            // The font is built per call from the view font and the cell's style and disposed
            // afterwards, so measuring matches how the cell is drawn.
            using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
            {
                if (ExistsProblem(node, nColumnIndex))
                {
                    // The problem text replaces the cell text only when a problem exists and the
                    // problem text is not empty.
                    if (!String.IsNullOrEmpty(stProblemText))
                    {
                        stText = stProblemText;
                    }
                    // Reserves the icon's width so truncated text does not run under the
                    // right-justified icon.
                    iColWidth -= PROBLEM_BITMAP_WIDTH;
                }
                stText = GetTruncatedText(stText, iColWidth, font);
            }
            return stText;
        }

        internal static string GetTruncatedText(string stText, int iColWidth, Font font)
        {
            // Text that already fits is returned as is, without an ellipsis.
            int iLength = TextRenderer.MeasureText(stText, font).Width;
            if (iLength > iColWidth)
            {
                StringBuilder stBuilder = new StringBuilder();
                stBuilder.Append(stText).Append("...");
                // Removes the last character before the "..." until the result fits, so "ABCDEF"
                // becomes "ABCDE...", then "ABCD...", and so on. If nothing fits, the loop stops
                // at "..." alone, even when that is still wider than the column.
                for (int i = stText.Length - 1; iLength > iColWidth && i >= 0; i--)
                {
                    stBuilder.Remove(i, 1);
                    stText = stBuilder.ToString();
                    iLength = TextRenderer.MeasureText(stText, font).Width;
                }
            }
            return stText;
        }

        /// <summary>
        /// Checks whether a problem occurs at the drawed cell.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nColumnIndex">The column index.</param>
        /// <returns>Whether a problem occurs at the drawed cell.</returns>
        protected abstract bool ExistsProblem(TreeTableViewNode node, int nColumnIndex);
    }
}
