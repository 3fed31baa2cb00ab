/*
 * Draws an SFC branch as a vertical trunk with upper and lower horizontal lines, one per segment
 * column, doubled for a parallel branch, and supplies keyboard navigation and drag-drop targets
 * for it. Layout code pushes geometry in through the setters and
 * AddSegmentPosition/AddSegmentHeight before painting, and all of it is measured relative to the
 * cell's AbsoluteBounds. OnPaintCellLayer draws the structure from that geometry.
 * OnPaintAboveCellLayer draws focus and drop zones, either for an active drag or for a hanging
 * drop that follows the mouse. GetDropPosition, AcceptDropAt, PaintDropPositions and Contains
 * share the same BeforeElement/AfterElement rectangles, so the zones painted are the zones
 * hit-tested.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.SFCObject;


namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// SFCBranch cell
    /// Draws the branch structure
    /// </summary>
    public class SFCBranchCell : SFCCell, ISFCDropCell
    {
        /// <summary>
        /// Distance the layout reaches above the cell's top edge; LayoutRectangle, DisplayRectangle
        /// and the trunk line all start this far up.
        /// </summary>
        private int _nYOffsetTop;
        /// <summary>
        /// Vertical distance from the cell top to the upper horizontal line; it is also subtracted
        /// from the bottom to place the lower line and gives the length of the segment stubs.
        /// </summary>
        private int _nPinLen;
        /// <summary>
        /// Stub length used for the last segment instead of _nPinLen; the AfterElement drop zone is
        /// also placed relative to it.
        /// </summary>
        private int _nPinLenLast;
        /// <summary>
        /// Trunk x measured from the layout's left edge; because nLeft = AbsoluteBounds.Left -
        /// _nXOffset, the trunk always lands on AbsoluteBounds.Left.
        /// </summary>
        private int _nXOffset;
        /// <summary>
        /// Right end of the upper horizontal line, relative to the layout's left edge (nLeft).
        /// </summary>
        private int _nXEndUpper;
        /// <summary>
        /// Right end of the lower horizontal line, relative to nLeft; segments to its right get no
        /// connector to the lower line.
        /// </summary>
        private int _nXEndLower;
        private int _nHeight;
        private int _nWidth;
        private bool _bParallel;
        /// <summary>
        /// Horizontal padding added on both sides of the bounding boxes and to LineX.
        /// </summary>
        private int _nMargin = 5;
        /// <summary>
        /// Segment x positions relative to nLeft, read in the same index order as
        /// _listSegmentHeight.
        /// </summary>
        private LList<int> _listSegmentPos = new LList<int>();
        /// <summary>
        /// Per-segment end y relative to the cell top; a value of 0 or less means the segment runs
        /// down to the lower line. The paint loop indexes this list for every entry of
        /// _listSegmentPos, so it needs at least as many entries.
        /// </summary>
        private LList<int> _listSegmentHeight = new LList<int>();

        public SFCBranchCell(SFCGfxAdapter adapter)
            : base(adapter)
        {
        }

        #region Properties

        public bool Parallel
        {
            get { return _bParallel; }
            set { _bParallel = value; }
        }

        public int ParallelYOffset
        {
            // Half the gap between the doubled lines of a parallel branch, so the two lines sit 2
            // * PixelSize apart.
            get { return Adapter.PixelSize; }
        }

        public int YOffsetTop
        {
            get { return _nYOffsetTop; }
            set { _nYOffsetTop = value; }
        }
        public int PinLen
        {
            get { return _nPinLen; }
            set { _nPinLen = value; }
        }

        public int PinLenLast
        {
            get { return _nPinLenLast; }
            set { _nPinLenLast = value; }
        }
        public int XOffset
        {
            set { _nXOffset = value; }
        }
        public int XEndUpper
        {
            set { _nXEndUpper = value; }
        }
        public int XEndLower
        {
            set { _nXEndLower = value; }
        }
        public int LayoutHeight
        {
            set { _nHeight = value; }
        }
        public int LayoutWidth
        {
            set { _nWidth = value; }
        }
        #endregion

        #region Overrides

        // For docking
        public override Rectangle LayoutRectangle
        {
            get
            {
                // The origin is shifted so that the trunk sits at x = 0 of the cell. The width
                // includes the debug area so docking leaves room for debug info.
                return new Rectangle(-_nXOffset, -_nYOffsetTop,
                   _nWidth + DebugRect.Width, _nHeight);
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = DisplayRectangleChildren;
                // One pixel wider than the layout, plus the debug area. The union with the
                // children's rectangle makes redraws cover the content of the segments as well.
                int nNewDisplayRectWidth = _nWidth + 1 + DebugRect.Width;
                int nNewDisplayRectHeight = _nHeight;
                Rectangle thisRect = new Rectangle(-_nXOffset, -_nYOffsetTop,
                  nNewDisplayRectWidth, nNewDisplayRectHeight
                  );
                return Rectangle.Union(thisRect, r);
            }
        }

        /// <summary>
        /// PreferredSize implements PELTELOR.ElreVia.Controls.GfxCell.PreferredSize
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                // Size can't be changed if no resizing is possible
                return base.Size;
            }
        }

        public override bool UserCanMove
        {
            get { return true; }
        }

        public override bool UserCanResize
        {
            get { return false; }
        }

        public override bool UserCanSelect
        {
            get { return true; }
        }
        #endregion

        #region Segments

        public void AddSegmentPosition(int nPos)
        {
            // Relative x position of a segment relative to left border of branch cell?
            _listSegmentPos.Add(nPos);
        }
        public void AddSegmentHeight(int nPos)
        {
            _listSegmentHeight.Add(nPos);
        }
        public void ClearSegmentInfo()
        {
            _listSegmentPos.Clear();
            _listSegmentHeight.Clear();
        }

        #endregion

        /// <summary>
        /// Overridden from SFCCell
        /// </summary>
        /// <returns>null - because structure is editable in all parts</returns>
        public override SFCTextCell GetInputAssistantTargetCell()
        {
            // yes, structure is editable in all parts
            return null;
        }

        /// <summary>
        /// Implementation of IGfxCell
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="bAlternative"></param>
        /// <returns></returns>
        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            // Left goes to the parent (alternative) or the predecessor. Right goes to the
            // successor (alternative) or into the first element of the first segment. Up goes to
            // the name cell. Every other direction, or a missing target, returns null.
            switch (direction)
            {
                case GfxDirection.Left:
                    if (bAlternative)
                    {
                        ISFCElement parent = FindParent(Item);
                        if (parent != null)
                            return Adapter.GetCell(parent.Id);
                    }
                    else
                    {
                        ISFCElement pred = FindPredecessor(Item);
                        if (pred != null)
                            return Adapter.GetCell(pred.Id);
                    }
                    break;
                case GfxDirection.Right:
                    if (bAlternative)
                    {
                        ISFCElement succ = FindSuccessor(Item);
                        if (succ != null)
                            return Adapter.GetCell(succ.Id);
                    }
                    else //Branch: 1. Element of 1. segment
                    {
                        // Descends only when the branch has a segment and that segment is
                        // non-empty; otherwise falls through to null.
                        ISFCBranch branch = Adapter.Implementation.GetElement(ItemId) as ISFCBranch;
                        if (branch != null && branch.SegmentCount > 0)
                        {
                            ISFCSegment segment = branch.GetSegment(0);
                            if (segment.Count > 0)
                            {
                                ISFCElement element = segment.GetElement(0);
                                return Adapter.GetCell(element.Id);
                            }
                        }
                    }
                    break;
                case GfxDirection.Up:
                    // Up moves to the cell of the element's Name, the branch's label.
                    ISFCElement elem = Adapter.Implementation.GetElement(ItemId);
                    return Adapter.GetCell(elem.Name.Id);
            }
            return null;
        }

        /// <summary>
        /// Draws <code>SFCCell</code>
        /// </summary>
        /// <param name="e">The arguments</param>
        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);

            // paint focussed rectangle
            if (this.Focused)
            {
                Rectangle r = this.AbsoluteBounds;
                // Widened by 2 px horizontally only, so the focus frame clears the trunk line at
                // the left edge.
                r.Inflate(2, 0);
                ControlPaint.DrawFocusRectangle(e.Graphics, r);
            }

            // paint drop positions
            if (Adapter.DraggedObject != null)
            {
                // During a drag the adapter already tracks the drop point in canvas coordinates.
                PaintDropPositions(e, Adapter.DraggedObject, Adapter.DropPoint);
            }
            else if (Adapter.HangingDropStartCell != null)
            {
                // A hanging drop has no drag event, so the current screen mouse position is
                // converted to client and then to canvas coordinates.
                Point mousePosition = ((Control)Adapter.Control).PointToClient(System.Windows.Forms.Control.MousePosition);
                Point dropPoint = Adapter.Control.PointToCanvas(mousePosition);
                PaintDropPositions(e, Adapter.HangingDropItem, dropPoint);
            }
        }

        /// <summary>
        /// Draws <code>SFCCell</code>
        /// </summary>
        /// <param name="e">The arguments</param>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            PaintDebugInfo(e);

            Color standardColor = Color.Black;
            Color selectionFaceColor = SelectionFaceColor;

            int nTop;
            int nBottom;

            // Worked example: Top=100, _nHeight=80, YOffsetTop=10, PinLen=10 gives nBottom=170,
            // then 160 after the pin is subtracted. The upper line is then at 110, the lower line
            // at 160, and the lower pin runs from 160 to 170.
            nBottom = this.AbsoluteBounds.Top + _nHeight - YOffsetTop;
            int nLeft = this.AbsoluteBounds.Left - _nXOffset;
            int nX = nLeft + _nXOffset;
            int nXEndUpper = nLeft + _nXEndUpper;
            int nXEndLower = nLeft + _nXEndLower;

            nTop = AbsoluteBounds.Top + _nPinLen;
            nBottom = nBottom - _nPinLen;

            int nYPos1 = nTop;
            // By default a segment stub runs from the upper line down one pin length.
            int nYPos2 = nTop + _nPinLen;
            int nYLower = nBottom;

            // Fill Branchbox with SelectionColor when selected
            if (this.Selected)
            {
                Rectangle r = this.AbsoluteBounds;
                r.Inflate(1, -1);
                using (Brush b = new SolidBrush(selectionFaceColor))
                {
                    e.Graphics.FillRectangle(b, r);
                }
            }
            int nOffset = ParallelYOffset;

            // Change state picks the colour of the horizontal lines by priority: added, then
            // deleted, changed, accepted, otherwise black.
            Color tickColor = standardColor;
            if (_bAdded)
                tickColor = Color.Green;
            else if (_bDeleted)
                tickColor = Color.Blue;
            else if (_bChanged)
                tickColor = Color.Red;
            else if (_bAccepted)
                tickColor = Color.Gold;

            using (Pen pen = new Pen(standardColor))
            {
                // The trunk runs from above the cell (YOffsetTop) down to the cell bottom in black
                // regardless of change state.
                e.Graphics.DrawLine(pen,
                    new Point(nX, AbsoluteBounds.Top - _nYOffsetTop),
                    new Point(nX, AbsoluteBounds.Bottom));
                if (Parallel)
                {
                    // The lower line, its pin and its end ticks are drawn only if the lower line
                    // extends right of the trunk, no segment heights are known, or the first
                    // segment ends at a positive height. Otherwise the lower part is skipped.
                    if (nXEndLower > nX || _listSegmentHeight.Count <= 0 || _listSegmentHeight[0] > 0)
                    {
                        // No cycle? Lower pinline
                        e.Graphics.DrawLine(pen,
                            new Point(nX, nBottom - nOffset),
                            new Point(nX, nBottom + _nPinLen));
                        // The short vertical ticks at the right ends join the pair of doubled
                        // lines.
                        e.Graphics.DrawLine(pen,
                            new Point(nXEndUpper, nTop - nOffset),
                            new Point(nXEndUpper, nTop + nOffset));
                        e.Graphics.DrawLine(pen,
                            new Point(nXEndLower, nYLower - nOffset),
                            new Point(nXEndLower, nYLower + nOffset));
                        using (Pen tick = new Pen(tickColor))
                        {
                            e.Graphics.DrawLine(tick,
                             new Point(nX, nYLower - nOffset),
                             new Point(nXEndLower, nYLower - nOffset));
                            e.Graphics.DrawLine(tick,
                             new Point(nX, nYLower + nOffset),
                             new Point(nXEndLower, nYLower + nOffset));
                        }
                    }
                    // The doubled upper line is always drawn, at nTop - nOffset and nTop + nOffset
                    // (with PixelSize 1 and nTop 110, at 109 and 111).
                    using (Pen tick = new Pen(tickColor))
                    {

                        e.Graphics.DrawLine(tick,
                            new Point(nX, nTop - nOffset),
                            new Point(nXEndUpper, nTop - nOffset));
                        e.Graphics.DrawLine(tick,
                            new Point(nX, nTop + nOffset),
                            new Point(nXEndUpper, nTop + nOffset));
                    }
                    // Segment stubs then start below the lower line of the upper pair, and segment
                    // bodies stop at the upper line of the lower pair, so nothing crosses between
                    // the doubled lines.
                    nYPos1 += nOffset;
                    nYLower -= nOffset;
                }
                else
                {
                    using (Pen tick = new Pen(tickColor))
                    {
                        // Same condition as the parallel case; the single lower line and its pin
                        // use the change-state colour.
                        if (nXEndLower > nX || _listSegmentHeight.Count <= 0 || _listSegmentHeight[0] > 0)
                        {
                            // lower pinline
                            e.Graphics.DrawLine(tick,
                                new Point(nX, nBottom),
                                new Point(nX, nBottom + _nPinLen));

                            e.Graphics.DrawLine(tick,
                                new Point(nX, nYLower),
                                new Point(nXEndLower, nYLower));
                        }
                        e.Graphics.DrawLine(tick,
                            new Point(nX, nTop),
                            new Point(nXEndUpper, nTop));
                    }
                }
                // Draws each segment's upper stub and, where applicable, its connection from its
                // own end down to the lower line.
                for (int ind = 0; ind < _listSegmentPos.Count; ind++)
                {
                    int nXSeg = nLeft + _listSegmentPos[ind];
                    // A positive height becomes an absolute y by adding the cell top; 0 or less
                    // makes the segment end at the lower line, so the connector has zero length.
                    int nBottomSeg = _listSegmentHeight[ind];
                    if (nBottomSeg > 0)
                        nBottomSeg += AbsoluteBounds.Top;
                    else
                        nBottomSeg = nYLower;
                    // The last segment's stub uses PinLenLast, so the rightmost column can have a
                    // different length.
                    if (ind == _listSegmentPos.Count - 1)
                    {
                        nYPos2 = nTop + _nPinLenLast;
                    }
                    e.Graphics.DrawLine(pen,
                        new Point(nXSeg, nYPos1),
                        new Point(nXSeg, nYPos2));
                    // Only segments at or left of the lower line's right end are connected down to
                    // it.
                    if (nXSeg <= nXEndLower)
                    {
                        e.Graphics.DrawLine(pen,
                            new Point(nXSeg, nBottomSeg),
                            new Point(nXSeg, nYLower));
                    }
                }
            }
        }

        #region Hit Test

        /// <summary>
        /// Area of the segments below the branch
        /// </summary>
        public override Rectangle BoundingBoxWithSubelements
        {
            get
            {
                // Covers the segment area below the cell: it starts 2 px above the cell bottom and
                // spans the layout width plus _nMargin on each side (width 120, margin 5 gives
                // 130). Its height is the layout height minus cell height, pin length and 4.
                Rectangle containerRect = AbsoluteBounds;
                Rectangle rect = new Rectangle(
                    new Point(containerRect.X - _nXOffset - _nMargin,
                    containerRect.Bottom - 2),
                    new Size(_nWidth + 2 * _nMargin, _nHeight - base.Height - _nPinLen - 4));

                return rect;
            }
        }
        /// <summary>
        /// must not include the cell itself
        /// </summary>
        public override Rectangle BoundingBoxElement
        {
            get
            {
                // A band from the upper line down two pin lengths, with the same horizontal extent
                // as BoundingBoxWithSubelements.
                Rectangle containerRect = AbsoluteBounds;
                Rectangle rect = new Rectangle(
                    new Point(containerRect.X - _nXOffset - _nMargin,
                    containerRect.Top + _nPinLen),
                    new Size(_nWidth + 2 * _nMargin, 2 * _nPinLen));

                return rect;
            }
        }
        public override int LineX
        {
            // Trunk x plus the margin used by the bounding boxes.
            get { return _nXOffset + _nMargin; }
        }
        public override int LineY
        {
            // The line starts one pin length above the cell and spans the full layout height.
            get { return -_nPinLen; }
        }
        public override int LineHeight
        {
            get { return _nHeight; }
        }
        #endregion


        //mostly from StepCell
        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            // When the point lies in both zones, BeforeElement wins; a null object always gives
            // Pos.None.
            if (objectToDrop != null)
            {
                Rectangle r;
                if (AcceptDropAt(objectToDrop, Pos.BeforeElement)
                    && Contains(Pos.BeforeElement, p, out r))
                    return Pos.BeforeElement;
                else if (AcceptDropAt(objectToDrop, Pos.AfterElement)
                    && Contains(Pos.AfterElement, p, out r))
                    return Pos.AfterElement;
            }
            return Pos.None;
        }

        #region Drop acceptance
        public bool AcceptDropAt(object o, Pos pos)
        {
            // Only AbstractSFCToolBoxItem instances are considered; any other object, including
            // null, is refused.
            if (o is IToolBoxItem)
            {
                AbstractSFCToolBoxItem toolBoxItem = o as AbstractSFCToolBoxItem;
                if (toolBoxItem != null)
                {
                    switch (toolBoxItem.KindOf)
                    {
                        case KindOfToolBoxItem.Step:
                        case KindOfToolBoxItem.Transition:
                        case KindOfToolBoxItem.Macro:
                        case KindOfToolBoxItem.Jump:
                            // put them all before this branch
                            if (pos == Pos.BeforeElement)
                            {
                                return true;
                            }
                            else if (pos == Pos.AfterElement)
                            {
                                // put them after this branch if there is no successor
                                bool bIsInBranch = false;
                                // Dropping after the branch is allowed only when FindSuccessor
                                // finds nothing or reports that the successor is not inside a
                                // branch.
                                ISFCElement succ = FindSuccessor(Item, out bIsInBranch);
                                if (succ == null || !bIsInBranch)
                                    return true;
                            }
                            break;
                        // A branch may only be dropped before this branch, never after it.
                        case KindOfToolBoxItem.Branch:
                            // put them all before this branch
                            if (pos == Pos.BeforeElement)
                            {
                                return true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Accepted zones are grey, or light green and 1 px larger under the drop point, and a
        /// hovered zone registers this cell as the adapter's HoveredSpecialCell. The cell where a
        /// hanging drop started is marked salmon.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            Rectangle r;
            //handle only BeforePos, AfterPos
            if (AcceptDropAt(dropObj, Pos.BeforeElement))
            {
                bool hover = Contains(Pos.BeforeElement, dropPoint, out r);
                Brush fill = Brushes.LightGray;
                if (hover)
                {
                    fill = Brushes.LightGreen;
                    r.Inflate(1, 1);
                    Adapter.HoveredSpecialCell = this;
                }
                e.Graphics.FillRectangle(fill, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }

            if (AcceptDropAt(dropObj, Pos.AfterElement))
            {
                bool hover = Contains(Pos.AfterElement, dropPoint, out r);
                Brush fill = Brushes.LightGray;
                if (hover)
                {
                    fill = Brushes.LightGreen;
                    r.Inflate(1, 1);
                    Adapter.HoveredSpecialCell = this;
                }
                e.Graphics.FillRectangle(fill, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }
            if (Adapter.HangingDropStartCell == this)
            {
                r = Rectangle.Empty;
                bool hover = false;
                // Only the BeforeElement start position computes a rectangle here; for other start
                // positions r stays Rectangle.Empty.
                if (Adapter.HangingDropStartPos == Pos.BeforeElement)
                    hover = Contains(Pos.BeforeElement, dropPoint, out r);
                Brush fill = Brushes.Salmon;
                if (hover)
                {
                    r.Inflate(1, 1);
                }
                e.Graphics.FillRectangle(fill, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }
        }

        /// <summary>
        /// Gets where to drop a <code>Element</code> on this cell.
        /// How much this cell houses Elements around it
        /// </summary>
        /// <param name="position">
        /// Where to drop. <code>Pos.None</code> are no drop.
        /// </param>
        /// <returns>
        /// Can r contain Element with this Pos?
        /// </returns>
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            // Builds the zone rectangle for the position and tests the point against it; an
            // unhandled position returns false with an empty r.
            ISFCItem item = Item;
            r = new Rectangle();
            Rectangle bounds = AbsoluteBounds;

            switch (position)
            {
                case Pos.BeforeElement:
                    // Before zone: one grid wide and centred on the trunk (GridSize 10 with
                    // bounds.X 100 gives x 95 to 105). It starts at the cell top and ends
                    // ParallelYOffset above the upper line.
                    r.Location = new Point(bounds.Location.X - Adapter.GridSize / 2, bounds.Location.Y);
                    r.Height = PinLen - ParallelYOffset;
                    r.Width = Adapter.GridSize;
                    // Touches predecessor, don't let that
                    r = ExtentToPredecesssor(r);
                    break;

                case Pos.AfterElement:
                    // After zone: starts one pixel below top + _nHeight - _nPinLenLast, one grid
                    // wide around the trunk and GridSize - 2 high.
                    r.Location = new Point(bounds.Location.X - Adapter.GridSize / 2, bounds.Top + _nHeight - _nPinLenLast + 1);
                    r.Height = Adapter.GridSize - 2;
                    r.Width = Adapter.GridSize;
                    break;

                default:
                    return false;
            }

            return r.Contains(p);
        }
    }
}
