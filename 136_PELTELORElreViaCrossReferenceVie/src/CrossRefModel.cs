using System;
using System.Drawing;
using System.Windows.Forms;


using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CrossReferenceView
{
	#region CrossRefModel

    /// <summary>
    /// Class containing the data model for the Cross Reference View.
    /// </summary>
    internal class CrossRefModel : DefaultTreeTableModel, IPrintableObject
	{
		/// <summary>
		/// Set only by the two-argument constructor. IsSelected and CreatePrintPainter dereference
		/// it, so they rely on that constructor.
		/// </summary>
		private TreeTableView _treeTableView = null;
		private CrossReferenceView _crossRefView = null;

		/// <summary>
		/// Sort state. A column of -1 means no sort has happened yet; together the two fields
		/// decide the direction of the next SortByColumn call.
		/// </summary>
		private bool _bLastSortedAscending = true;
		private int _iLastSortedColumn = -1;

        /// <summary>
        /// Null until the first print. It holds the caption while Print runs and is an empty string
        /// afterwards.
        /// </summary>
        string _stCaption = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CrossRefModel()
        {            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="treeTableView">The TreeTableView which is assigned to the model.</param>
        /// <param name="crossRefView">The cross reference view associated with the TreeTableView.</param>
        public CrossRefModel(TreeTableView treeTableView, CrossReferenceView crossRefView)
        {
            if (treeTableView == null)
            {
                throw new ArgumentNullException("treeTableView");
            }

            if (crossRefView == null)
            {
                throw new ArgumentNullException("CrossReferenceView");
            }

            _treeTableView = treeTableView;
            _crossRefView = crossRefView;

            // Columns of the List
            AddColumn(CrossReferenceView.I18N("POU"),
                        HorizontalAlignment.Left,
                        CrossRefIconLabelTreeTableViewRenderer.NormalString,
                        IconTextBoxTreeTableViewEditor.TextBox, false);

            // Column indices follow the AddColumn order: 0 POU, 1 Variable, 2 Access, 3 Type, 4
            // Scope, 5 Address, 6 Location, 7 Comment. The comparers and the painter rely on these
            // indices, so the order must not change.
            AddColumn(CrossReferenceView.I18N("Variable"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            AddColumn(CrossReferenceView.I18N("Access"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            AddColumn(CrossReferenceView.I18N("Type"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            AddColumn(CrossReferenceView.I18N("Scope"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            AddColumn(CrossReferenceView.I18N("Address"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            AddColumn(CrossReferenceView.I18N("Location"),
                        HorizontalAlignment.Left,
                        LabelTreeTableViewRenderer.NormalString,
                        TextBoxTreeTableViewEditor.TextBox, false);

            // Only the comment column renders multiline text. The painter gives it zero width, so
            // it never appears on paper.
            AddColumn(CrossReferenceView.I18N("Comment"),
                        HorizontalAlignment.Left,
                        MultilineTextTreeTableViewRenderer.MultilineString,
                        TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Determines if the node with the specified index is selected in the TreeTableView.
        /// </summary>
        /// <param name="iIndex">Index of the node to check.</param>
        /// <returns><c>true</c> if the node is selected; <c>false</c> otherwise.</returns>
        public bool IsSelected(int iIndex)
        {
            // iIndex is a root-node index in the current model order. The matching view node holds
            // the selection state.
            TreeTableViewNode viewNode = _treeTableView.GetViewNode(GetChild(iIndex));
            return viewNode.Selected;
        }

        /// <summary>
        /// Sets the root nodes of the tree using the given array of Cross Reference nodes.
        /// </summary>
        /// <param name="arrNodes">List of the nodes to set as root nodes.</param>
        public void SetRootNodes(CrossRefNode[] arrNodes)
        {
            // Clear last nodes
            ClearRootNodes();

            // A null array leaves the model empty.
            if (arrNodes != null)
            {
                // Adding all the nodes from the cross reference list as rows
                for (int iNode = 0; iNode < arrNodes.Length; iNode++)
                {
                    CrossRefNode newNode = arrNodes[iNode];
                    AddRootNode(newNode);
                }
            }
        }

        /// <summary>
        /// Clears the model.
        /// </summary>
        public void Clear()
        {
            ClearRootNodes();
        }

        /// <summary>
        /// Gets child count.
        /// </summary>
        /// <returns>Number of child nodes.</returns>
        public int ChildCount
        {
            get 
            { 
                return Sentinel.ChildCount; 
            }
        }

        /// <summary>
        /// Gets the i.th child node mode.
        /// </summary>
        /// <param name="i">Index of the node to get.</param>
        /// <returns>The node with the specified index.</returns>
        public CrossRefNode GetChild(int i)
        {
            return Sentinel.GetChild(i) as CrossRefNode;
        }

        /// <summary>
        /// Retrieve the index of the node.
        /// </summary>
        /// <param name="crNode">node for which we are looking for the index.</param>
        /// <returns>Index of the node.</returns>
        public int GetIndex(CrossRefNode crNode)
        {
            return Sentinel.GetIndex(crNode);
        }

        /// <summary>
        /// Sorts the model using the given column as criteria.
        /// </summary>
        /// <param name="iColumnIndex">Number of the column which contains the value which is used as the sorting criteria.</param>
        public void SortByColumn(int iColumnIndex)
        {
            // Negative column indices are ignored.
            if (iColumnIndex < 0)
            {
                return;
            }

            string oldValue = string.Empty;
            bool bRun = true;
            bool bDiff = false;

			// Sorting is skipped when every row holds the same value in the column, which includes
			// an empty list and a single row. The direction and the last column then stay
			// unchanged.
			for (int idx = 0; idx < Sentinel.ChildCount; ++idx)
			{
				CrossRefNode child = Sentinel.GetChild(idx) as CrossRefNode;
				if (bRun)
				{
					oldValue = child.GetStringValue(iColumnIndex, true);
					bRun = false;
				}
				else
				{										
					if (child.GetStringValue(iColumnIndex, true) != oldValue)
					{
                        bDiff = true;
						break;
					}
				}
			}

            if (bDiff == false)
            {
                return;
            }

            // Direction rule: the same column again reverses the previous direction, the very
            // first sort is descending, and switching to another column starts ascending. Example:
            // column 1 gives descending, column 1 again gives ascending, then column 3 gives
            // ascending.
            if (_iLastSortedColumn == iColumnIndex)
            {
                _bLastSortedAscending = !_bLastSortedAscending;
            }
            else if (_iLastSortedColumn == -1)
            {
                _bLastSortedAscending = false;
            }
            else
            {
                _bLastSortedAscending = true;
            }

            base.Sort(Sentinel, false, new CrossRefColumnComparer(iColumnIndex, _bLastSortedAscending));

            // Recorded only after a real sort, so skipped calls do not affect the toggling.
            _iLastSortedColumn = iColumnIndex;
        }

        /// <summary>
        /// Activates the specified node as the selected node.
        /// </summary>
        /// <param name="crNodeParam">The node to activate.</param>
        public void ActivateNode(CrossRefNode crNodeParam)
        {
            // Only the matching root node is activated and all others are reset. A node that is
            // not a root, or null, leaves no node active.
            for (int idx = 0; idx < Sentinel.ChildCount; ++idx)
            {
                CrossRefNode child = Sentinel.GetChild(idx) as CrossRefNode;
                if (child == crNodeParam)
                {
                    child.Activated = true;
                }
                else
                {
                    child.Activated = false;
                }
            }                
        }

        /// <summary>
        /// Creates a print painter for the print operation.
        /// </summary>
        /// <param name="bSelectionOnly">Print only selection or whole list.</param>
        public IPrintPainter CreatePrintPainter(bool bSelectionOnly)
        {
            // A new painter is created per print job, because the painter keeps the current entry
            // and the column widths across pages.
            return new CrossRefPainter(this, _treeTableView.Font, Brushes.Black, bSelectionOnly);
        }

        /// <summary>
        /// IPrintableObject caption.
        /// </summary>
        public string Caption
        {
            get
            {
                return _stCaption;
            }
        }

        /// <summary>
        /// Always TRUE.
        /// </summary>
        public bool AllowSelection()
        {
            return true;
        }

        /// <summary>
        /// Prints the model using the ElreVia print engine.
        /// </summary>
        /// <param name="stName">Document name.</param>
        public void Print(string stName)
        {
            IPrintEngine pPrintEngine = ComponentManager.Singleton.CreateInstance(GUID_PRINTENGINE) as IPrintEngine;
            if (pPrintEngine == null)
            {
                throw new ArgumentNullException("PrintEngine");
            }

            // The caption is the localized CrossReferences text, then ": " and stName. It is valid
            // only while the engine prints, since the engine reads it through Caption.
            _stCaption = CrossReferenceView.I18N("CrossReferences");
            _stCaption += ": " + stName;
            pPrintEngine.Print(this);
            _stCaption = string.Empty;
        }

        static readonly Guid GUID_PRINTENGINE = new Guid("{6A26B555-F67E-4e21-B117-FABA5BCE1B79}");
    }

    #endregion

    #region CrossRefPainter

    /// <summary>
    /// Printpainter to draw the crossreference list.
    /// </summary>
    internal class CrossRefPainter : IPrintPainter
    {
        private CrossRefModel _model;
        private Font _font;
        private Brush _brush;
        private Pen _pen;
        private bool _bSelectionOnly;
        /// <summary>
        /// Index of the next root node to print. It persists across PrintPage calls, so each page
        /// continues where the previous one stopped.
        /// </summary>
        private int _iCurrentEntry;
        /// <summary>
        /// Null until the first page. The widths are then computed once from that page's graphics
        /// and bounds and reused for all later pages.
        /// </summary>
        private LList<int> _alColumnWidths;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="model">The CrossRefModel to print.</param>
        /// <param name="font">the printfont.</param>
        /// <param name="brush">the printcolor.</param>
        /// <param name="bSelectionOnly">Print Selection or whole list.</param>
        public CrossRefPainter(CrossRefModel model, Font font, Brush brush, bool bSelectionOnly)
        {
            _model = model;
            _font = font;
            _brush = brush;
            _pen = new Pen(_brush);
            _bSelectionOnly = bSelectionOnly;
        }

        /// <summary>
        /// Computes the width of the columns for print output.
        /// </summary>
        /// <param name="g">The graphics object to paint.</param>
        /// <param name="pageRect">The bounds of the print page.</param>
        private void ComputeColumnWidths(Graphics g, Rectangle pageRect)
        {
            _alColumnWidths = new LList<int>();
            int iWidth = 0;

            for (int colIdx = 0; colIdx < _model.ColumnCount; ++colIdx)
            {
                // Column 7 is the comment column. It gets width zero, so it is neither measured
                // nor printed.
                if (colIdx == 7)
                {
                    _alColumnWidths.Add(0);
                    continue;
                }

                //compute column header width
                string stHeader = _model.GetColumnName(colIdx) + "X";
                // The trailing "X" adds one character of spacing to every measured width.
                SizeF sizef = g.MeasureString(stHeader, _font, int.MaxValue);
                Size size = sizef.ToSize();
                int iColumnWidth = size.Width;

                //compute all entry widths
                for (int entryIdx = 0; entryIdx < _model.ChildCount; ++entryIdx)
                {
                    // When only the selection is printed, unselected rows do not widen the
                    // columns.
                    if (_bSelectionOnly && _model.IsSelected(entryIdx) == false)
                    {
                        continue;
                    }

                    CrossRefNode entry = _model.GetChild(entryIdx);
                    string stEntry = entry.GetStringValue(colIdx, false) + "X";
                    int iEntryWidth = g.MeasureString(stEntry, _font, int.MaxValue).ToSize().Width;

                    if (iEntryWidth > iColumnWidth)
                    {
                        iColumnWidth = iEntryWidth;
                    }
                }

                _alColumnWidths.Add(iColumnWidth);
                iWidth += iColumnWidth;
            }

            // If the columns fit within the page, the natural widths are kept.
            if (iWidth < pageRect.Width)
            {
                return;
            }

            //too large columns, make them smaller
            //...simple but stupid: iterate and cut the widest
            for (int i = iWidth - pageRect.Width; i > 0; --i)
            {
                //search for widest
                int widestIdx = 0;
                // Each pass removes one unit from the widest column, taking the first one on ties,
                // until the total equals the page width. Example: widths 100, 300 and 200 on a
                // 500-wide page take 100 passes and end as 100, 200, 200.
                int widestWidth = 0;

                for (int colIdx = 0; colIdx < _alColumnWidths.Count; ++colIdx)
                {
                    if (_alColumnWidths[colIdx] > widestWidth)
                    {
                        widestWidth = _alColumnWidths[colIdx];
                        widestIdx = colIdx;
                    }
                }

                //cut widest
                _alColumnWidths[widestIdx] -= 1;
            }
        }

        /// <summary>
        /// Prints one CrossRef page.
        /// </summary>
        /// <param name="g">The Graphics object to paint.</param>
        /// <param name="pageRect">The bounds of the print page.</param>
        /// <param name="nConsumedHeight">The height of the row.</param>
        /// <returns>The return value specifies if another page needs to be printed (TRUE) or if all lines were printed on the page (FALSE).</returns>
        public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
        {
            if (_alColumnWidths == null)
            {
                ComputeColumnWidths(g, pageRect);
            }

            if (_pen == null)
            {
                _pen = new Pen(_brush);
            }

            nConsumedHeight = 0;
            int iY = pageRect.Top;

            //draw headers and columns:
            nConsumedHeight += PrintHeader(g, pageRect);
            iY += nConsumedHeight;

            // Records whether this page has printed a row yet. This tells a full page apart from a
            // row that is too tall even for an empty page.
            bool bStartOfPage = true;

            //print entries
            while (_iCurrentEntry < _model.ChildCount)
            {
                //special handling for print only selection
                if (_bSelectionOnly && _model.IsSelected(_iCurrentEntry) == false)
                {
                    // Skipped rows consume no height.
                    ++_iCurrentEntry;
                    continue;
                }

                CrossRefNode entry = _model.GetChild(_iCurrentEntry);
                // The row may use the page height that remains below what has already been drawn.
                Rectangle rect = new Rectangle(pageRect.X, iY, pageRect.Width, pageRect.Height - nConsumedHeight);

                int iAdditionalHeight = entry.Print(g, rect, _font, _brush, _pen, _alColumnWidths);

                // A negative result means the row did not fit into rect and was not counted.
                if (iAdditionalHeight < 0)
                {
                    // Even a fresh page cannot hold this row, so the job ends here and the later
                    // rows are not printed.
                    if (bStartOfPage)
                    {
                        _pen.Dispose();
                        _pen = null;
                        return false;
                    }

                    // The page is full, so another page is requested. _iCurrentEntry still points
                    // at this row, so the row starts the next page.
                    return true;
                }

                ++_iCurrentEntry;

                iY += iAdditionalHeight;
                nConsumedHeight += iAdditionalHeight;
                bStartOfPage = false;
            }

            _pen.Dispose();
            _pen = null;
            return false;
        }

        /// <summary>
        /// Prints he headers of the reference view attributes.
        /// </summary>
        /// <param name="g">The Graphics object to paint.</param>
        /// <param name="pageRect">The bounds of the print page.</param>
        /// <returns>The height consumed by the header.</returns>
        private int PrintHeader(Graphics g, Rectangle pageRect)
        {
            int iMaxHeight = 0;
            int x = pageRect.X;

            for (int colIdx = 0; colIdx < _alColumnWidths.Count; ++colIdx)
            {
                int iWidth = _alColumnWidths[colIdx];

                // Zero-width columns, such as the comment column, are left out of the header.
                if (iWidth == 0)
                {
                    continue;
                }

                string stHeader = _model.GetColumnName(colIdx);
                // The height is measured with wrapping at the column width, so a long header can
                // take several lines.
                int iHeight = g.MeasureString(stHeader, _font, iWidth).ToSize().Height;

                if (iHeight > iMaxHeight)
                {
                    iMaxHeight = iHeight;
                }

                Rectangle cellRect = new Rectangle(x, pageRect.Y, iWidth, pageRect.Height);
                g.DrawString(stHeader, _font, _brush, cellRect);
                x += iWidth;
            }

            // The separator line is drawn 5 units below the tallest header.
            g.DrawLine(_pen,
                 pageRect.X, pageRect.Y + iMaxHeight + 5,
                 pageRect.X + pageRect.Width, pageRect.Y + iMaxHeight + 5);

            // The consumed height is the header height plus 25 units, which covers the separator
            // and a gap before the first row.
            iMaxHeight += 25;

            return iMaxHeight;
        }
    }
    #endregion
}
