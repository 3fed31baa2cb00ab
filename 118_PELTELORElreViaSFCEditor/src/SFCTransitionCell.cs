/*
 * Draws a transition on the step chain and acts as a drop target for toolbox items. Painting draws
 * a vertical pin at TopPinXOffset, broken around a filled bar at YOffset. It adds a colored frame
 * for the added, deleted, changed or accepted state, and a small triangle when Transition is set.
 * Focus and drop-zone highlights are painted on the layer above. GetDropPosition, AcceptDropAt,
 * PaintDropPositions and Contains share one geometry: a zone before the element at the top of the
 * cell and one after it at the bottom, each one grid wide. The adapter supplies the grid size, the
 * drag state and any pending drop from another window.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.ToolBox;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCTransitionCell : SFCValidatedMonitoringCell, ISFCDropCell
    {
        #region const

        /// <summary>
        /// Half the bar's thickness. The bar spans from 2 above to 2 below the YOffset line, 4
        /// pixels in all, and the pin stops at those two edges.
        /// </summary>
        protected static readonly int TRANS_Y_OFFSET = 2;

        #endregion

        #region fields

        /// <summary>
        /// These are layout inputs set from outside: the bar's distance from the cell top, the
        /// pin's distance from the left edge, and whether the corner triangle is drawn.
        /// </summary>
        private int _nYOffset;
        private int _nTopPinXOffset;
        private bool _bTransition;

        #endregion

        #region construction/information

        public SFCTransitionCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Horizontal offset of the top pin of the cell to the left border of the cell
        /// </summary>
        public int TopPinXOffset
        {
            get { return _nTopPinXOffset; }
            set { _nTopPinXOffset = value; }
        }

        public int YOffset
        {
            get { return _nYOffset; }
            set { _nYOffset = value; }
        }

        public bool Transition
        {
            get { return _bTransition; }
            set { _bTransition = value; }
        }

        #endregion construction/information

        #region gfx cell virtual overrides

        public override Rectangle DisplayRectangle
        {
            get
            {
                // The cell's own area, widened by the debug area, is united with the children's
                // area, so a child outside the cell still counts for display.
                Rectangle rectChildren = DisplayRectangleChildren;
                Rectangle rect = new Rectangle(0, 0, base.Width + DebugRect.Width, base.Height);
                return Rectangle.Union(rect, rectChildren);
            }
        }

        public override Rectangle LayoutRectangle
        {
            get
            {
                // Unlike DisplayRectangle, the layout width reaches only to the right edge of the
                // first child, and only when that child is not a property text cell; the debug
                // width is then added.
                int max = this.Width;
                if ((HasChildren) && !(this.Cells[0] is SFCPropertyTextCell))
                {
                    GfxCell child = Cells[0];
                    max = child.Location.X + child.Size.Width;
                }
                return new Rectangle(0, 0, max + DebugRect.Width, this.Height);
            }
        }

        public override Size PreferredSize
        {
            get { return Size; }
        }

        protected override Rectangle DebugRect
        {
            get
            {
                Rectangle localRect = base.DebugRect;
                // The debug area starts at the right edge of the absolute bounds and is shifted
                // further right by the width of a first child that is not a property text cell.
                // For example, bounds ending at X=100 and a child 40 wide put it at X=140. It
                // takes the base rectangle's size only in debug mode and is zero-size otherwise.
                int DEBUG_AREA_OFFSET = 0;
                if (HasChildren && !(this.Cells[0] is SFCPropertyTextCell))
                {
                    GfxCell child = Cells[0];
                    DEBUG_AREA_OFFSET = child.Size.Width;
                }
                if (Adapter.DebugMode)
                {
                    Rectangle parent = AbsoluteBounds;
                    return new Rectangle(parent.Right + DEBUG_AREA_OFFSET, AbsoluteBounds.Top, localRect.Width,
                                         localRect.Height);
                }
                else
                {
                    Rectangle parent = AbsoluteBounds;
                    return new Rectangle(parent.Right + DEBUG_AREA_OFFSET, AbsoluteBounds.Top, 0, 0);
                }
            }
        }

        #endregion gfx cell virtual overrides

        #region IElementCell members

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

        #endregion IElementCell members

        #region ITextCell Members

        public override SFCTextCell GetInputAssistantTargetCell()
        {
            ISFCImplementationObject obj = Adapter.Implementation;

            // The input-assistant target is the transition's name cell. The result is null when
            // ItemId does not resolve to a transition, or when that cell is not an SFCTextCell.
            ISFCTransition trans = obj.GetElement(this.ItemId) as ISFCTransition;
            if (trans == null)
            {
                return null;
            }

            return Adapter.GetCell((trans.Name.Id)) as SFCTextCell;
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Up:

                    // With the alternative flag, Up goes to the parent found by FindParent;
                    // otherwise it goes to the predecessor. Either way it returns null when
                    // nothing is found.
                    if (bAlternative)
                    {
                        ISFCElement parent = FindParent(Item);
                        if (parent != null)
                        {
                            return Adapter.GetCell((parent.Id));
                        }
                    }
                    else
                    {
                        ISFCElement pred = FindPredecessor(Item);
                        if (pred != null)
                        {
                            return Adapter.GetCell((pred.Id));
                        }
                    }

                    break;

                case GfxDirection.Down:

                    // With the alternative flag, Down starts from the parent when one exists, so
                    // the move goes to the successor of the enclosing element instead of this
                    // transition's own successor.
                    ISFCItem branch = Item;
                    if (bAlternative)
                    {
                        ISFCElement largest = FindParent(Item);
                        if (largest != null)
                            branch = largest;
                    }

                    ISFCElement succ = FindSuccessor(branch);
                    if (succ != null)
                    {
                        return Adapter.GetCell((succ.Id));
                    }

                    break;

                case GfxDirection.Right:
                    // Without the flag, Right moves to the cell of the element's name. With the
                    // flag, Right returns null.
                    if (!bAlternative)
                    {
                        ISFCElement elem = Adapter.Implementation.GetElement(this.ItemId);
                        return Adapter.GetCell(elem.Name.Id);
                    }

                    break;

                case GfxDirection.Left:

                default:
                    break;
            }

            return null;
        }

        #endregion ITextCell Members

        #region SFCEditor.CellView methods

        protected override void OnPaintCellLayer(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            Rectangle rectAbs = AbsoluteBounds;

            // Debug info is painted first, so the pin, bar and markers are drawn over it.
            PaintDebugInfo(e);

            // Invalid takes priority over active, and active over normal; selection picks the
            // selection variant of each. The bar is filled with this color and outlined, like the
            // triangle, in its darker shade.
            Color penColor = Selected ? ( OnlineInvalid ? InvalidSelectionColor : ( OnlineActive ? ActiveSelectionColor : SelectionFaceColor ) ) : ( OnlineInvalid ? OnlineInvalidColor : ( OnlineActive ? OnlineActiveColor : this.ForeColor ) );
            Color fillColor = ControlPaint.Dark(penColor);

            const int PEN_OFFSET = 1;

            // Both values are absolute. xPin is the pin's x position, and yTransition is the
            // vertical center of the bar.
            int xPin = rectAbs.Left + TopPinXOffset;
            int yTransition = AbsoluteLocation.Y + _nYOffset;

            using (Pen penTop = new Pen(Color.Black))
            {
                // The black pin runs in two pieces: from the cell top to the bar's upper edge, and
                // from the bar's lower edge to _nPinExtension below the cell bottom.
                e.Graphics.DrawLine(penTop, new Point(xPin, AbsoluteBounds.Top), new Point(xPin, yTransition - TRANS_Y_OFFSET));
                e.Graphics.DrawLine(penTop, new Point(xPin, yTransition + TRANS_Y_OFFSET), new Point(xPin, AbsoluteBounds.Bottom + _nPinExtension));

                using (Pen penNormal = new Pen(fillColor))
                {
                    // cut the next step pin
                    Rectangle trans = AbsoluteBounds;
                    // The bar spans the full cell width and is 2 * TRANS_Y_OFFSET = 4 pixels high,
                    // centered on yTransition. For example, a cell top at 50 with YOffset 10 gives
                    // a bar from y 58 to 62.
                    trans.Y = yTransition - TRANS_Y_OFFSET;
                    trans.Height = 2 * TRANS_Y_OFFSET;

                    using (Brush brush = new SolidBrush(penColor))
                    {
                        e.Graphics.FillRectangle(brush, trans);
                        e.Graphics.DrawRectangle(penNormal, trans);
                    }

                    // Only the first set flag, checked in the order added, deleted, changed,
                    // accepted, chooses the frame color: green, blue, red or gold. If none is set
                    // the color stays transparent and no frame is drawn.
                    Color changeColor = Color.Transparent;
                    if (_bAdded)
                    {
                        changeColor = Color.Green;
                    }
                    else if (_bDeleted)
                    {
                        changeColor = Color.Blue;
                    }
                    else if (_bChanged)
                    {
                        changeColor = Color.Red;
                    }
                    else if (_bAccepted)
                    {
                        changeColor = Color.Gold;
                    }
                    if (changeColor != Color.Transparent)
                    {
                        // The frame pen is PEN_OFFSET + 2 = 3 pixels wide and is drawn around the
                        // bar grown by one pixel on each side.
                        using (Pen penChanged = new Pen(changeColor, PEN_OFFSET + 2))
                        {
                            Rectangle rectChanged = trans;
                            rectChanged.Inflate(PEN_OFFSET, PEN_OFFSET);
                            e.Graphics.DrawRectangle(penChanged, rectChanged);
                        }
                    }

                    // step become transition
                    if (_bTransition)
                    {
                        // The triangle sits at the bar's top-right corner, with both legs a
                        // quarter grid long; integer division gives 5 pixels for grid 20 and 2 for
                        // grid 10.
                        int offsize = Adapter.GridSize / 4;
                        using (Pen penPoly = new Pen(fillColor))
                        {
                            Point[] points = new Point[3];
                            points[0].X = AbsoluteBounds.Right;
                            points[0].Y = trans.Y;
                            points[1].X = points[0].X;
                            points[1].Y = points[0].Y + offsize;
                            points[2].X = points[0].X - offsize;
                            points[2].Y = points[0].Y;

                            using (Brush brush = new SolidBrush(fillColor))
                            {
                                e.Graphics.FillPolygon(brush, points);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnPaintAboveCellLayer(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);

            if (Focused)
            {
                // The focus rectangle is the bounds grown by one pixel in width and height, with
                // no inset.
                Rectangle r = AbsoluteBounds;
                r.Width += 1;
                r.Height += 1;
                ControlPaint.DrawFocusRectangle(e.Graphics, r);
            }

            // A drag inside this window paints the zones at the adapter's drop point. Otherwise, a
            // pending drop that started in another window takes the current mouse position,
            // converts it to client and then canvas coordinates, and tests that point against the
            // zones.
            if (Adapter.DraggedObject != null)
            {
                // OnPaintAboveCellLayer is called for hovered cells only. And there
                // the DropAllowedColor is used in case the cell is highlighted because of d&d
                PaintDropPositions(e, Adapter.DraggedObject, Adapter.DropPoint);
            }
            else if (Adapter.HangingDropStartCell != null) // other window, changes may tried to be dropped here
            {
                // Convert the current mouse position to client coordinates.
                Point pointHoveredAbsolute = Adapter.Control.PointToClient(System.Windows.Forms.Control.MousePosition);

                // now convert it from the control rect to the canvas space
                Point hoverPoint = Adapter.Control.PointToCanvas(pointHoveredAbsolute);
                PaintDropPositions(e, Adapter.HangingDropItem, hoverPoint);
            }
        }

        #endregion SFCEditor.CellView methods
         
        #region ISFCLinedSpecialCell Members

        /// <summary>
        /// The pin line runs at TopPinXOffset from the cell top down the full cell height.
        /// </summary>
        public override int LineX
        {
            get { return TopPinXOffset; }
        }

        public override int LineY
        {
            get { return 0; }
        }

        public override int LineHeight
        {
            get { return Height; }
        }

        #endregion

        #region ISFCDropCell Members

        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            // dragging ?
            if (objectToDrop != null)
            {
                // Before is tested first, so if both zones contain the point, BeforeElement wins.
                // A null object, or no accepting zone that holds the point, gives Pos.None.
                Rectangle r;

                if (AcceptDropAt(objectToDrop, Pos.BeforeElement))
                {
                    if (Contains(Pos.BeforeElement, p, out r))
                    {
                        return Pos.BeforeElement;
                    }
                }

                if (AcceptDropAt(objectToDrop, Pos.AfterElement))
                {
                    if (Contains(Pos.AfterElement, p, out r))
                    {
                        return Pos.AfterElement;
                    }
                }
            }

            return Pos.None;
        }

        public bool AcceptDropAt(object o, Pos pos)
        {
            // Only AbstractSFCToolBoxItem instances of kind Step, Transition, Macro, Jump or
            // Branch are accepted. BeforeElement always accepts them. AfterElement accepts them
            // only when there is no successor or the successor is not flagged as a segment.
            // Everything else, including null, gives false.
            if (o is IToolBoxItem)
            {
                AbstractSFCToolBoxItem sfcItem = o as AbstractSFCToolBoxItem;
                if (sfcItem != null)
                {
                    // treat only drops with valid kindof
                    switch (sfcItem.KindOf)
                    {
                        case KindOfToolBoxItem.Step:
                        case KindOfToolBoxItem.Transition:
                        case KindOfToolBoxItem.Macro:
                        case KindOfToolBoxItem.Jump:
                        case KindOfToolBoxItem.Branch:
                            if (pos == Pos.BeforeElement)
                            {
                                return true;
                            }
                            else if (pos == Pos.AfterElement)
                            {
                                bool bSegment;
                                ISFCElement succ = FindSuccessor(Item, out bSegment);
                                if (succ == null || !bSegment)
                                {
                                    return true;
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }

            return false;
        }

        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            Rectangle r;
            bool ptIn;
            Brush hoverBrush;

            // Each accepted zone is filled light gray. When the point is inside, it is filled
            // light green instead, enlarged by a pixel, and this cell is stored as the adapter's
            // HoveredSpecialCell.
            if (AcceptDropAt(dropObj, Pos.BeforeElement))
            {
                ptIn = Contains(Pos.BeforeElement, dropPoint, out r);
                hoverBrush = Brushes.LightGray;
                if (ptIn)
                {
                    hoverBrush = Brushes.LightGreen;
                    r.Inflate(1, 1);
                    Adapter.HoveredSpecialCell = this; // this is for accessing this cell
                    // from outside to paint something else (e.g.a rect for the new item)
                }
                e.Graphics.FillRectangle(hoverBrush, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }

            if (AcceptDropAt(dropObj, Pos.AfterElement))
            {
                ptIn = Contains(Pos.AfterElement, dropPoint, out r);
                hoverBrush = Brushes.LightGray;
                if (ptIn)
                {
                    hoverBrush = Brushes.LightGreen;
                    r.Inflate(1, 1);
                    Adapter.HoveredSpecialCell = this; // this is for accessing this cell
                    // from outside to paint something else (e.g.a rect for the new item)
                }
                e.Graphics.FillRectangle(hoverBrush, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }

            // When this cell started a pending drop, its start zone is painted salmon over the
            // other highlights. If the start position is neither before nor after, r stays empty.
            if (Adapter.HangingDropStartCell == this)
            {
                r = Rectangle.Empty;
                ptIn = false;
                if (Adapter.HangingDropStartPos == Pos.BeforeElement)
                {
                    ptIn = Contains(Pos.BeforeElement, dropPoint, out r);
                }
                else if (Adapter.HangingDropStartPos == Pos.AfterElement)
                {
                    ptIn = Contains(Pos.AfterElement, dropPoint, out r);
                }

                hoverBrush = Brushes.Salmon;
                if (ptIn)
                {
                    r.Inflate(1, 1);
                }
                e.Graphics.FillRectangle(hoverBrush, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
            }
        }

        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            ISFCItem transition = Item;
            r = new Rectangle();

            Rectangle cl = AbsoluteBounds;
            switch (position)
            {
                case Pos.BeforeElement:

                    // The before zone starts at the cell's top-left, is a quarter of the cell
                    // height tall and one grid wide, and is then passed to ExtentToPredecesssor.
                    // For example, a cell 40 high with grid 20 gives 20 by 10 before that
                    // extension.
                    r.Location = cl.Location;
                    r.Height = cl.Height / 4;
                    r.Width = Adapter.GridSize;
                    r = ExtentToPredecesssor(r);
                    break;

                case Pos.AfterElement:

                    // The after zone starts a quarter of the height above the bottom and is half a
                    // grid plus 4 high, so it reaches below the cell. For example, height 40 and
                    // grid 20 give a top 10 above the bottom and a height of 14, ending 4 pixels
                    // below the cell.
                    r.Location = new Point(cl.Location.X, cl.Bottom - cl.Height / 4);
                    r.Height = Adapter.GridSize / 2 + 4;
                    r.Width = Adapter.GridSize;

                    break;

                default:
                    // Any other position returns false, with r left as an empty rectangle.
                    return false;
            }

            return r.Contains(p);
        }

        #endregion
    }
}
