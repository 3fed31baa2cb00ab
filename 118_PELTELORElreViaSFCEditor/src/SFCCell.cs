/*
 * Provides the shared base for cells that draw SFC model elements on a graphical editor control,
 * each bound to an SFCGfxAdapter whose Implementation resolves model items and elements. A cell's
 * Tag carries the model item id; ItemId and Item turn it into a model item, which the navigation
 * helpers use to walk the element's parent chain up to the nearest segment element to find
 * neighbouring elements. Paint overrides add a hover overlay and, in debug mode, an "[id
 * (parent)]" label beside the cell, while colour properties derive selection and online tints from
 * adapter-wide colours. SFCMonitoringCell adds a live variable reference whose boolean value
 * drives OnlineActive, and SFCValidatedMonitoringCell adds a second reference whose false value
 * marks the cell as online-invalid.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
    public abstract class SFCCell : GfxCell, IModificationCell
    {
        #region constants
    	protected static readonly int SHADOW_WIDTH = 0;
        /// <summary>
        /// Alpha 0x60 makes the gray overlay translucent, so the cell stays visible under the hover
        /// highlight; the brush is static and shared by every cell.
        /// </summary>
        protected static readonly Brush HOVER_BRUSH = new SolidBrush(Color.FromArgb(0x60, Color.Gray));
        #endregion
        #region fields
        private SFCGfxAdapter _adapter;
        protected bool _bAdded;
        protected bool _bDeleted;
        protected bool _bChanged;
        protected bool _bAccepted;
        protected bool _bEmbedded;
        /// <summary>
        /// Backs both PinExtension and the default LineHeight, so setting one changes what the
        /// other returns.
        /// </summary>
        protected int _nPinExtension;
        #endregion
        public SFCCell(SFCGfxAdapter adapter)
        {
            _adapter = adapter;
        }
        #region methods
        public SFCGfxAdapter Adapter
        {
            get { return _adapter; }
        }
        public abstract SFCTextCell GetInputAssistantTargetCell();
        public abstract GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative);
        /// <summary>
        /// Climbs from the item's parent until it reaches a segment element; returns null if there
        /// is no container parent, or if the climb reaches a missing element or a macro. A parent
        /// that is already a segment element is returned without climbing.
        /// </summary>
        protected ISFCContainer FindParent(ISFCItem item)
        {
            ISFCElement element = Adapter.Implementation.GetElement(item);
                
            ISFCContainer parent = Adapter.Implementation.GetElement(element.IdParent) as ISFCContainer;
            if (parent != null)
            {
                while (!(parent is ISFCSegmentElement))
                {
                    ISFCElement tmp = Adapter.Implementation.GetElement(parent.IdParent);
                    if (tmp == null || tmp is ISFCMacro)
                        return null;
                    parent = tmp as ISFCContainer;
                }
                return parent;
            }
            return null;
        }
        protected ISFCElement FindPredecessor(ISFCItem item)
        {
            bool bSibling = false;
            return FindPredecessor(item, out bSibling);
        }
        /// <summary>
        /// Returns the previous sibling when the element sits at index 1 or later in its container,
        /// setting bSibling. Otherwise, when it is first or not found, it returns the enclosing
        /// segment element itself. For example, an element at index 0 of a branch inside a segment
        /// yields that segment.
        /// </summary>
        protected ISFCElement FindPredecessor(ISFCItem item, out bool bSibling)
        {
            bSibling = false;

            ISFCElement element = Adapter.Implementation.GetElement(item);
                
            ISFCContainer parent = Adapter.Implementation.GetElement( element.IdParent ) as ISFCContainer;
            if (parent != null)
            {
                int nIndex = parent.Find(element);
                if (nIndex >= 1 && nIndex < parent.Count)
                {
                    bSibling = true;
                    return parent.Get(nIndex - 1);
                }
                else
                {
                    // The do-while always climbs at least one level, so the current container
                    // itself is never returned, even if it is a segment element.
                    do
                    {
                        ISFCElement tmp = Adapter.Implementation.GetElement( parent.IdParent );
                        if (tmp == null || tmp is ISFCMacro)
                            return null;
                        parent = tmp as ISFCContainer;
                    } while (!(parent is ISFCSegmentElement));
                    return parent;
                }
            }
            return null;
        }
        protected ISFCElement FindSuccessor(ISFCItem item)
        {
            bool bSibling = false;
            return FindSuccessor(item, out bSibling);
        }
        /// <summary>
        /// Returns the next sibling when one exists. For the last element, or one that is not
        /// found, it climbs to the enclosing segment element and recurses on that segment, so the
        /// search keeps moving outward until some ancestor has a following sibling or a macro or
        /// the top ends the walk with null.
        /// </summary>
        protected ISFCElement FindSuccessor(ISFCItem item, out bool bSibling)
        {
            bSibling = false;

            ISFCElement element = Adapter.Implementation.GetElement(item);
                
            ISFCContainer parent = Adapter.Implementation.GetElement(element.IdParent) as ISFCContainer;
            if (parent != null)
            {
                int nIndex = parent.Find(element);
                if (nIndex >= 0 && nIndex < parent.Count - 1)
                {
                    bSibling = true;
                    return parent.Get(nIndex + 1);
                }
                else
                {
                    do
                    {
                        ISFCElement tmp = Adapter.Implementation.GetElement( parent.IdParent );
                        if (tmp == null || tmp is ISFCMacro)
                            return null;
                        parent = tmp as ISFCContainer;
                    } while (!(parent is ISFCSegmentElement));
                    return FindSuccessor(parent);
                }
            }
            return null;
        }
        #endregion
        #region debugging support        
        protected virtual string DebugString
        {
            // Shows the item id followed by its parent id in parentheses, for example "[42 (7)]".
            get { return string.Format("[{0:d} ({1:d})]", ItemId, Item.IdParent); }
        }

        /// <summary>
        /// Places the debug label just right of the cell's absolute bounds, widened by 4 pixels
        /// beyond the measured text. Outside debug mode, or without a control, it returns a
        /// zero-size rectangle at the same corner.
        /// </summary>
        protected virtual Rectangle DebugRect
        {
            get
            {
                if (Adapter.DebugMode)
                {
                    GfxEdControl gfxEd = Control;
                    if (gfxEd != null)
                    {
                        using (Graphics graphics = gfxEd.CreateGraphics())
                        {
                            String str = DebugString; // [ID (parent)] string
                            Size size = graphics.MeasureString(str, Font, -1).ToSize();                                    			
                            return new Rectangle(AbsoluteBounds.Right, AbsoluteBounds.Top, size.Width + 4, size.Height);
                        }
                    }
                }
                return new Rectangle(AbsoluteBounds.Right, AbsoluteBounds.Top, 0, 0);
            }
        }
        #endregion
        #region state support
        protected Color ActiveSelectionColor
        {
            // Darkening and then lightening the selection colour yields a variant of it that
            // differs from the plain selection face.
            get { return ControlPaint.Light(ControlPaint.Dark(SelectionFaceColor)); }
        }

        public virtual bool OnlineActive
        {
            get { return false; }
        }

        protected Color OnlineActiveColor
        {
            get { return SFCGfxAdapter.OnlineActiveColor; }
        }

        /// <summary>
        /// Draws the label into DebugRect, so its size follows the measurement made there.
        /// </summary>
        protected void PaintDebugInfo(PaintEventArgs e)
        {
            if (Adapter.DebugMode)
            {
        		String str = DebugString;
        		using (Brush brush = new SolidBrush(Color.Magenta))
        		{
            		e.Graphics.DrawString(str, Font, brush, DebugRect);
        		}
            }
        }
        #endregion
        #region input assistant support
        public IInputAssistantCategory[] InputAssistantCategories
        {
            get { return Common.GetInputAssistentCategories(Adapter.Implementation, Adapter.Implementation.FindItem(ItemId)); }
        }
        #endregion
        /// <summary>
        /// Tag is expected to hold a boxed long. Any other content, including null, makes the
        /// unboxing cast throw, which is swallowed so that IDVOID is returned instead.
        /// </summary>
        public long ItemId
        {
            get
            {
                long item = Adapter.Implementation.IDVOID;
                try
                {
                    item = (long)Tag;
                }
                catch
                {
                }
                return item;
            }
        }

        public ISFCItem Item
        {
            get { return Adapter.Implementation.FindItem(ItemId); } 
        }

        /// <summary>
        /// Passes the text chosen in the input assistant to the subclass's target text cell, and
        /// does nothing when there is no target.
        /// </summary>
        public void InputAssistantCompleted(string stText)
        {
            SFCTextCell cell = GetInputAssistantTargetCell();
            if (cell != null)
            {
                cell.DoEdit(stText);
            }
        }

        #region model selection support
        public virtual Color SelectionFaceColor { get { return SFCGfxAdapter.SelectionFaceColor; } }
        public virtual Color SelectionLineColor { get { return SFCGfxAdapter.SelectionLineColor; } }
        protected Color DarkBackColor
        {
            get { return ControlPaint.Dark(BackColor); }
        }

        protected Color SelectedBackColor
        {
            get
            {
                Color backColor = BackColor;
                // Builds an opaque colour from the back colour's channels in B, R, G order. For
                // example, (R10, G20, B30) becomes (R30, G10, B20).
                return Color.FromArgb( backColor.B, BackColor.R, BackColor.G );
            }
        }

        protected Color SelectedDarkBackColor
        {
            get { return ControlPaint.Dark(SelectedBackColor); }
        }
		#endregion
        /// <summary>
        /// Returns the union of the visible child cells' display rectangles, each shifted by that
        /// child's location into this cell's coordinates. If no child is visible, the result is an
        /// empty rectangle at the origin.
        /// </summary>
        protected Rectangle DisplayRectangleChildren
        {
            get
            {
                Rectangle result = new Rectangle();
                bool bFirst = true;
                foreach( SFCCell cell in Cells )
                {
                    if (cell.Visible)
                    {
                        Rectangle r = cell.DisplayRectangle;
                        Rectangle rrr = new Rectangle(
                            cell.Location.X + r.X, 
                            cell.Location.Y + r.Y,
                            r.Width,
                            r.Height
                        );
                        
                        // The first visible rectangle seeds the union, so the empty starting
                        // rectangle at the origin is not pulled into the result.
                        if (bFirst)
                        {
                            result = rrr;
                            bFirst = false;
                        }
                        else
                        {
                            result = Rectangle.Union(result, rrr);
                        }
                    }
                }
                return result;
            }
        }

        public virtual Rectangle LayoutRectangle
        {
            get
            {
                return DisplayRectangle;
            }
        }
        #region mouse support

        /// <summary>
        /// Repaints on enter and leave so that the hover overlay from OnPaintAboveCellLayer appears
        /// and disappears with the mouse.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            if (CanHoover)
                Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (CanHoover)
                Refresh();
        }

        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);
            // The overlay is drawn only for a selectable cell that allows hovering and is the
            // control's hovered cell, and only while no drag-drop start cell is pending.
            if (UserCanSelect && CanHoover &&
                this == Adapter.Control.HoveredCell &&
                Adapter.HangingDropStartCell == null)
            {
                e.Graphics.FillRectangle(HOVER_BRUSH, AbsoluteBounds);
            }
        }

        protected virtual bool CanHoover
        {
            get { return true; }
        }
        #endregion
        /// <summary>
        /// Returns true only when the reference exists, is in OK state, has BOOL type and currently
        /// holds true; every other case counts as inactive.
        /// </summary>
        protected bool OnlineVarRefActive(IOnlineVarRef onlinevarref)
        {
            if (onlinevarref != null && onlinevarref.State == VarRefState.OK && onlinevarref.Expression.Type.Class == TypeClass.BOOL)
            {
                return (bool)onlinevarref.Value;
            }
            return false;
        }
		#region IModificationCell Members

        public bool Added
        {
            get { return _bAdded; }
            set { _bAdded = value; }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }

        public bool Changed
        {
            get { return _bChanged; }
            set { _bChanged = value; }
        }

        public bool Accepted
        {
            get { return _bAccepted; }
            set { _bAccepted = value; }
        }

        public bool Embedded
        {
            get { return _bEmbedded; }
            set { _bEmbedded = value; }
        }
		#endregion
        public virtual Rectangle BoundingBoxWithSubelements
        {
            get { return AbsoluteBounds; }
        }

        public virtual Rectangle BoundingBoxElement
        {
            get { return AbsoluteBounds; }
        }

        public virtual int LineX
        {
            get { return 0; }
        }

        public virtual int LineY
        {
            get { return 0; }
        }

        public virtual int LineHeight
        {
            get
            {
                return _nPinExtension;
            }
        }

        public int PinExtension
        {
            get
            {
                return _nPinExtension;
            }
            set
            {
                _nPinExtension = value;
            }
        }

        /// <summary>
        /// Grows the rectangle upward so that it reaches the predecessor's lower connection,
        /// keeping its bottom edge fixed. For example, with a step predecessor whose LowerPinHeight
        /// is 6, (x, 20, w, 30) becomes (x, 14, w, 36). If there is no predecessor, no cell for it,
        /// or a cell of another type, the delta stays 0 and the rectangle is unchanged.
        /// </summary>
        protected virtual Rectangle ExtentToPredecesssor(Rectangle r)
        {
            bool bSibling;
            ISFCElement predecessor = FindPredecessor(Item, out bSibling);
            if (predecessor != null)
            {
                SFCCell pre = Adapter.GetCell(predecessor.Id) as SFCCell;
                int nDelta = 0;
                // Each predecessor type measures its lower pin differently. A branch's PinLen is
                // reduced by 1 only when the predecessor is a direct sibling rather than an
                // enclosing segment.
                if (pre is SFCStepCell)
                    nDelta = (pre as SFCStepCell).LowerPinHeight;
                else if (pre is SFCTransitionCell)
                    nDelta = (pre as SFCTransitionCell).YOffset - 4;
                else if (pre is SFCMacroCell)
                    nDelta = (pre as SFCMacroCell).LowerPinHeight;
                else if (pre is SFCJumpCell)
                    nDelta = (pre as SFCJumpCell).LineHeight - (pre as SFCJumpCell).YOffset - 2;
                else if (pre is SFCBranchCell)
                    nDelta = (pre as SFCBranchCell).PinLen - (bSibling ? 1 : 0);
                r.Offset(0, -nDelta);
                r.Height += nDelta;
            }
            return r;
        }
    }

    public abstract class SFCMonitoringCell : SFCCell
    {
        #region fields
        private String _stExpression;
        private IOnlineVarRef _onlinevarref;
        #endregion
        public SFCMonitoringCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }
        public String Expression
        {
            get { return _stExpression; }
            set { _stExpression = value; }
        }

        public IOnlineVarRef OnlineVarRef
        {
            get { return _onlinevarref; }
            set { _onlinevarref = value; }
        }

        /// <summary>
        /// Uses the shared boolean rule, so a missing, failed or non-BOOL reference shows as not
        /// active.
        /// </summary>
        public override bool OnlineActive
        {
            get { return OnlineVarRefActive(_onlinevarref); }
        }

    }
    public abstract class SFCValidatedMonitoringCell : SFCMonitoringCell
    {
        #region fields
        /// <summary>
        /// Holds a second live reference, separate from OnlineVarRef, that signals whether the
        /// monitored state is valid.
        /// </summary>
        private IOnlineVarRef _onlinevarrefValid;
        #endregion
        public SFCValidatedMonitoringCell(SFCGfxAdapter adapter)
            : base(adapter)
        {
        }
        public IOnlineVarRef OnlineVarRefValid
        {
            get { return _onlinevarrefValid; }
            set { _onlinevarrefValid = value; }
        }
        protected Color InvalidSelectionColor
        {
            get { return ControlPaint.Light(ControlPaint.Dark(OnlineInvalidColor)); }
        }

        /// <summary>
        /// Reports invalid only when the validity reference is OK, BOOL-typed and currently false.
        /// A missing or unreadable reference is treated as valid, so the cell is not flagged.
        /// </summary>
        protected bool OnlineInvalid
        {
            get
            {
                if (_onlinevarrefValid != null && _onlinevarrefValid.State == VarRefState.OK && _onlinevarrefValid.Expression.Type.Class == TypeClass.BOOL)
                {
                    return !(bool)_onlinevarrefValid.Value;
                }
                return false;
            }
        }
        protected Color OnlineInvalidColor
        {
            get { return SFCGfxAdapter.OnlineInvalidColor; }
        }
    }
}
