/*
 * Draws an SFC macro element as three stacked, offset rectangles with black pins above and below,
 * coloured by selection and by online activity, and supplies keyboard navigation and drag-drop
 * targets. Online variable references are collected through ClearOnlineVarRefs/AddOnlineVarRef,
 * and each paint recomputes OnlineActive from them before choosing colours, so the list must be
 * filled before painting. Layout code sets YOffset, TopPinXOffset and LowerPinHeight, which fix
 * the pin geometry, the layout and display rectangles, the Line* values and the drop zones. Drop
 * handling follows the same Before/After scheme as the other drop cells, accepting branches after
 * the macro and drawing both hanging start positions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// SFCMacro cell
    /// Draws the macro element
    /// </summary>
    public class SFCMacroCell : SFCCell, ISFCDropCell
    {
        /// <summary>
        /// Cached result of the last UpdateOnlineActive call, so OnlineActive reflects the state at
        /// the most recent paint.
        /// </summary>
        private bool _bOnlineActive;
        /// <summary>
        /// Online variable references whose activity decides whether the macro is drawn as active.
        /// </summary>
        private LList<IOnlineVarRef> _varRefs = new LList<IOnlineVarRef>();

        #region Constructor
        public SFCMacroCell(SFCGfxAdapter adapter)
            : base(adapter)
        {
        }
        #endregion

        #region Methods
        public void ClearOnlineVarRefs()
        {
            _varRefs.Clear();
        }

        public void AddOnlineVarRef(IOnlineVarRef onlinevarref)
        {
            _varRefs.Add(onlinevarref);
        }
        #endregion

        #region Overrides

        // The vertical offset from the element 
        private int _nYOffset;
        /// <summary>
        /// Length of the top pin above the cell; layout, display and line rectangles start this far
        /// above the top.
        /// </summary>
        public int YOffset
        {
            get { return _nYOffset; }
            set { _nYOffset = value; }
        }

        // The offset of the pin on top 

        private int _nTopPinXOffset;
        /// <summary>
        /// Pin x measured from the cell's left edge; also returned as LineX and used to centre the
        /// drop zones.
        /// </summary>
        public int TopPinXOffset
        {
            get { return _nTopPinXOffset; }
            set { _nTopPinXOffset = value; }
        }

        // The height of the pin on bottom
        private int _nLowerPinHeight;
        /// <summary>
        /// Length of the pin below the cell; it extends the layout, display and line height.
        /// </summary>
        public int LowerPinHeight
        {
            get { return _nLowerPinHeight; }
            set { _nLowerPinHeight = value; }
        }
        // For docking

        public override Rectangle LayoutRectangle
        {
            get
            {
                // Shadow and debug widths are added only when the debug rectangle has width.
                // Vertically the rectangle spans top pin, body and lower pin.
                return new Rectangle(0,
                    -YOffset,
                    Width + (DebugRect.Width > 0 ? SHADOW_WIDTH + DebugRect.Width : 0),
                    Height + YOffset + LowerPinHeight);
            }
        }
        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = DisplayRectangleChildren;
                // Unlike the layout rectangle, the display always reserves the shadow width so the
                // offset copies are repainted.
                int nNewDisplayRectWidth = Width + SHADOW_WIDTH + DebugRect.Width;
                int nNewDisplayRectHeight = Height + LowerPinHeight + YOffset;
                Rectangle thisRect = new Rectangle(0, -YOffset,
                  nNewDisplayRectWidth, nNewDisplayRectHeight
                  );
                return Rectangle.Union(thisRect, r);
            }
        }

        // For debugging, how to avoid null when not active?
        protected override Rectangle DebugRect
        {
            get
            {
                // The debug area sits right of the shadow, top-aligned. Outside debug mode it has
                // zero size, so the width additions that use it contribute nothing.
                if (Adapter.DebugMode)
                {
                    Rectangle r = base.DebugRect;
                    Rectangle bounds = AbsoluteBounds;
                    return new Rectangle(bounds.Right + SHADOW_WIDTH, AbsoluteBounds.Top, r.Width, r.Height);
                }
                else
                {
                    Rectangle bounds = AbsoluteBounds;
                    return new Rectangle(bounds.Right + SHADOW_WIDTH, AbsoluteBounds.Top, 0, 0);
                }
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
        /// <summary>
        /// Overridden from SFCCell
        /// </summary>
        /// <returns>null - no editing of the cell</returns>
        public override SFCTextCell GetInputAssistantTargetCell()
        {
            // if we got here we want no Editing of the cell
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
            // successor of the parent (alternative) or to the macro's name cell. Up, Down or a
            // missing target return null.
            switch (direction)
            {
                case GfxDirection.Left:
                    if (bAlternative)
                    {
                        ISFCElement parent = FindParent(Item);
                        if (parent == null)
                            break;
                        return Adapter.GetCell(parent.Id);
                    }
                    else
                    {
                        ISFCElement pred = FindPredecessor(Item);
                        if (pred == null)
                            break;
                        return Adapter.GetCell(pred.Id);
                    }
                case GfxDirection.Right:
                    if (bAlternative)
                    {
                        ISFCElement parent = FindParent(Item);
                        if (parent == null)
                            break;
                        ISFCElement succ = FindSuccessor(parent);
                        if (succ == null)
                            break;

                        return Adapter.GetCell(succ.Id);

                    }
                    else
                    {
                        ISFCElement element = Adapter.Implementation.GetElement(ItemId);
                        return Adapter.GetCell(element.Name.Id); //Name of Macro Element
                    }
            }
            return null;
        }

        /// <summary>
        /// Draws <code>SFCCell</code>
        /// </summary>
        /// <param name="e">The arguments</param>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            PaintDebugInfo(e);

            // Must run before the colour choice below, which reads OnlineActive.
            UpdateOnlineActive();

            // Priority: selected and active gives ActiveSelectionColor, then selected gives
            // SelectionFaceColor, then active gives OnlineActiveColor, otherwise ForeColor. The
            // outline uses a darkened version of the chosen colour.
            Color defaultColor = this.Selected && OnlineActive ? ActiveSelectionColor :
                (this.Selected ? SelectionFaceColor :
                (OnlineActive ? OnlineActiveColor : ForeColor));

            Color defaultColorShadow = System.Windows.Forms.ControlPaint.Dark(defaultColor);

            // Top pinline
            int nX = AbsoluteBounds.Left + TopPinXOffset;

            Rectangle macro = AbsoluteMacroRect;

            // Pen for painting pins
            using (Pen penDefault = new Pen(Color.Black))
            {
                // Both pins are black and run through the same x, from YOffset above the body down
                // to LowerPinHeight below it.
                e.Graphics.DrawLine(penDefault, new Point(nX, macro.Top - YOffset), new Point(nX, macro.Top));

                // Bottom pinline
                e.Graphics.DrawLine(penDefault, new Point(nX, macro.Bottom), new Point(nX, macro.Bottom + LowerPinHeight));
            }

            // Draw items in normal or context-specific color

            using (Brush fillBrush = new SolidBrush(defaultColor))
            using (Pen penShadow = new Pen(defaultColorShadow))
            {
                // Shrinking by 5 and shifting by 5, then by -2 twice, draws copies at offsets +5,
                // +3 and +1 that stay inside the bounds. A 40x30 cell at (0,0) gives (5,5,35,25),
                // (3,3,35,25) and (1,1,35,25); the last, front copy covers the others.
                macro.Width -= 5;
                macro.Height -= 5;
                macro.Offset(5, 5);

                e.Graphics.FillRectangle(fillBrush, macro);
                e.Graphics.DrawRectangle(penShadow, macro);
                macro.Offset(-2, -2);
                e.Graphics.FillRectangle(fillBrush, macro);
                e.Graphics.DrawRectangle(penShadow, macro);
                macro.Offset(-2, -2);
                e.Graphics.FillRectangle(fillBrush, macro);
                e.Graphics.DrawRectangle(penShadow, macro);
            }
            // Selection on top at TopSection
            if (Selected)
            {
                // Draw extra selection border around SelectionRectangle
                macro.Inflate(-2, -2);
                // Drawn on the front copy shrunk by 2 px per side, with a 4 px pen in the darkened
                // colour.
                using (Pen sel = new Pen(defaultColorShadow, 4))
                {
                    e.Graphics.DrawRectangle(sel, macro);
                }
            }
            // Tick
            Color tickColor = Color.Transparent;
            // Transparent marks "no change state", so no border is drawn; otherwise the priority
            // is added, deleted, changed, accepted.
            if (_bAdded)
                tickColor = Color.Green;
            else if (_bDeleted)
                tickColor = Color.Blue;
            else if (_bChanged)
                tickColor = Color.Red;
            else if (_bAccepted)
                tickColor = Color.Gold;

            if (tickColor != Color.Transparent)
            {
                using (Pen tick = new Pen(tickColor, 3))
                {
                    // A 3 px border 1 px outside the front copy, or outside its shrunk version
                    // when the cell is selected.
                    Rectangle tickRect = macro;
                    tickRect.Inflate(1, 1);
                    e.Graphics.DrawRectangle(tick, tickRect);
                }
            }
        }

        /// <summary>
        /// Draws <code>SFCCell</code>
        /// </summary>
        /// <param name="e">The arguments</param>
        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);

            if (this.Focused)
            {
                // Inset 7 px per side and then 2 px narrower and shorter: a 40x30 cell at (0,0)
                // gives (7,7,24,14), inside the front copy.
                Rectangle r = AbsoluteMacroRect;
                r.Inflate(-7, -7);
                r.Width -= 2;
                r.Height -= 2;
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

        private Rectangle AbsoluteMacroRect
        {
            get
            {
                // The macro body occupies the whole cell bounds.
                return AbsoluteBounds;
            }
        }

        #region OnlineActive
        public override bool OnlineActive
        {
            get { return _bOnlineActive; }
        }

        /// <summary>
        /// True as soon as one reference is active according to OnlineVarRefActive; an empty list
        /// gives false.
        /// </summary>
        private bool UpdateOnlineActive()
        {
            _bOnlineActive = false;
            foreach (IOnlineVarRef varref in _varRefs)
            {
                if (OnlineVarRefActive(varref))
                {
                    _bOnlineActive = true;
                    break;
                }
            }
            return _bOnlineActive;
        }
        #endregion

        public override int LineX
        {
            // The connecting line runs at the pin x, from YOffset above the cell through the body
            // and the lower pin.
            get { return TopPinXOffset; }
        }
        public override int LineY
        {
            get { return -_nYOffset; }
        }
        public override int LineHeight
        {
            get { return _nYOffset + Height + _nLowerPinHeight; }
        }


        //mostly from ActionListCell and StepCell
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
                        // Unlike a branch cell, a macro also accepts a branch after itself, under
                        // the same successor rule.
                        case KindOfToolBoxItem.Branch:
                            if (pos == Pos.BeforeElement)
                            {
                                return true;
                            }
                            else if (pos == Pos.AfterElement)
                            {
                                bool bIsInBranch;
                                ISFCElement succ = FindSuccessor(Item, out bIsInBranch);
                                if (succ == null || !bIsInBranch) //only hang something after macro, if its closing its branch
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
        /// hanging drop started is marked salmon at whichever of its two positions the drop started
        /// from.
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
                if (Adapter.HangingDropStartPos == Pos.BeforeElement)
                    hover = Contains(Pos.BeforeElement, dropPoint, out r);
                else if (Adapter.HangingDropStartPos == Pos.AfterElement)
                    hover = Contains(Pos.AfterElement, dropPoint, out r);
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
                    // Before zone: one grid wide, centred on the pin x (bounds.X + LineX), and
                    // covering the top pin of height YOffset.
                    r.Location = new Point(bounds.Location.X + LineX - Adapter.GridSize / 2, bounds.Location.Y - YOffset);
                    r.Height = YOffset;
                    r.Width = Adapter.GridSize;
                    // Touches predecessor, don't let that
                    r = ExtentToPredecesssor(r);
                    // but a small area for dropping right before element
                    if (r.Height == 0)
                    {
                        // If no height is left, a half-grid zone is kept. When there is no top pin
                        // it is first moved up half a grid, so with GridSize 10 it covers Top-5 to
                        // Top.
                        if (YOffset == 0)
                            r.Offset(0, -Adapter.GridSize / 2);
                        r.Height = Adapter.GridSize / 2;
                    }
                    break;

                case Pos.AfterElement:
                    // After zone: starts at the cell bottom, centred on the pin, GridSize - 1
                    // high.
                    r.Location = new Point(bounds.Location.X + LineX - Adapter.GridSize / 2, bounds.Bottom);
                    r.Height = Adapter.GridSize - 1;
                    r.Width = Adapter.GridSize;
                    break;

                default:
                    return false;
            }

            return r.Contains(p);
        }
    }
}
