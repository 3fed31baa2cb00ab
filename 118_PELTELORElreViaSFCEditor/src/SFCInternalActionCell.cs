/*
 * Draws and navigates the small entry or exit marker of a step; the flag passed at construction
 * decides which. Painting draws a framed box with the letter E or X, colored by the selected and
 * online-active states, and a focus rectangle on top. Navigation reads the step through ItemId and
 * moves among the step, its entry and exit actions, its first action association and its
 * successor. The display width reaches to the right edge of the first child cell that is not a
 * property text cell.
 */
#region

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCInternalActionCell : SFCMonitoringCell
    {
        #region const

        protected static readonly int TRANS_Y_OFFSET = 2;

        #endregion

        #region Construction

        /// <summary>
        /// bEntry is true for the entry marker (letter E) and false for the exit marker (letter X).
        /// It is stored once and chooses both the label and the navigation branches.
        /// </summary>
        public SFCInternalActionCell(SFCGfxAdapter adapter, bool bEntry) : base(adapter)
        {
            _bEntry = bEntry;
            if (_format == null)
            {
                // The clone is changed rather than the shared generic default. The format centers
                // the single letter both ways, with no wrapping, no trimming and no hotkey
                // underline.
                _format = (StringFormat) StringFormat.GenericDefault.Clone();
                _format.Alignment = StringAlignment.Center;
                _format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
                _format.LineAlignment = StringAlignment.Center;
                _format.Trimming = StringTrimming.None;
                _format.FormatFlags |= (StringFormatFlags.NoWrap);
            }
        }

        #endregion

        #region Public Properties

        public bool Entry
        {
            get { return _bEntry; }
        }

        #endregion

        #region SFCEditor.CellView Members

        public override Rectangle DisplayRectangle
        {
            get
            {
                // Starts from the cell's own width. If the first child is not a property text
                // cell, the child's right edge is used instead; for example, a child at X=20 with
                // width 40 gives 60. The width of this class's DebugRect is always zero, so it
                // adds nothing.
                int max = this.Width;
                if ((HasChildren) && !(this.Cells[0] is SFCPropertyTextCell))
                {
                    GfxCell child = Cells[0];
                    max = child.Location.X + child.Size.Width;
                }
                return new Rectangle(0, 0, max + DebugRect.Width, this.Height);
            }
        }

        /// <summary>
        /// Returning the current Size means the marker asks for no size other than the one it
        /// already has.
        /// </summary>
        public override Size PreferredSize
        {
            get { return Size; }
        }

        protected override Rectangle DebugRect
        {
            get
            {
                // The debug area is a zero-size rectangle anchored at the right edge and top of
                // the absolute bounds.
                Rectangle localRect = base.DebugRect;
                const int DEBUG_AREA_OFFSET = 0;

                Rectangle parent = AbsoluteBounds;
                return new Rectangle(parent.Right + DEBUG_AREA_OFFSET, AbsoluteBounds.Top, 0, 0);
            }
        }

        #endregion

        #region ITextCell Members

        public override SFCTextCell GetInputAssistantTargetCell()
        {
            // This marker offers no target cell for the input assistant.
            return null;
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Up:

                    // Plain Up goes to the cell of the step that owns this marker. With the
                    // alternative flag it goes to the step's predecessor. If no predecessor is
                    // found, control reaches the final return, which gives the cell of the step's
                    // name.
                    ISFCStep step = this.Adapter.Implementation.GetElement(this.ItemId) as ISFCStep;
                    if (bAlternative)
                    {
                        ISFCElement pred = FindPredecessor((ISFCItem)step);
                        if (pred != null)
                        {
                            return Adapter.GetCell((pred.Id));
                        }
                    }
                    else
                    {
                        return Adapter.GetCell((step.Id));
                    }

                    return Adapter.GetCell(((ISFCItem)step.Name).Id);

                case GfxDirection.Left:

                    ISFCStep st = this.Adapter.Implementation.GetElement(this.ItemId) as ISFCStep;

                    // Left from the exit marker goes to the entry action, but only when the entry
                    // action's value yields a non-empty identifier. From the entry marker, or with
                    // the alternative flag, Left returns null.
                    if (!bAlternative)
                    {
                        if (!_bEntry)
                        {
                            // walk through the inner cell hierarchy
                            if (Common.GetIdentifier(st.EntryAction.Value.Value).Length > 0)
                                return Adapter.GetCell((st.EntryAction.Id)); // entry action comes first
                        }
                    }
                    break;

                case GfxDirection.Right:

                    ISFCStep ste = this.Adapter.Implementation.GetElement(this.ItemId) as ISFCStep;

                    // With the alternative flag, Right jumps straight to the first action
                    // association. Otherwise the entry marker first moves to the exit action if
                    // that yields an identifier. Both markers then fall back to the first action
                    // association, or to null when the step has none.
                    if (bAlternative)
                    {
                        if (ste.ActionCount > 0)
                        {
                            return Adapter.GetCell((ste.GetActionAssociation(0).Id));
                        }
                    }
                    else
                    {
                        if (_bEntry)
                        {
                            if (Common.GetIdentifier(ste.ExitAction.Value.Value).Length > 0)
                                return Adapter.GetCell((ste.ExitAction.Id)); // then exit action
                        }
                        if (ste.ActionCount > 0)
                        {
                            return Adapter.GetCell((ste.GetActionAssociation(0).Id));
                        }
                    }

                    break;

                case GfxDirection.Down:

                    // Down ignores the flag and moves to the successor of this cell's item.
                    ISFCElement successor = FindSuccessor(Item); // then successor
                    if (successor != null)
                    {
                        return Adapter.GetCell(successor.Id);
                    }

                    break;

                default:
                    break;
            }

            return null;
        }

        #endregion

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

        #endregion

        #region Miscellaneous

        /// <summary>
        /// _bEntry is set only in the constructor. _format is built there and used only to draw the
        /// letter.
        /// </summary>
        readonly private bool _bEntry;
        private StringFormat _format;

        #endregion

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            Rectangle rectAbs = AbsoluteBounds;

            // Face color: selected and online-active gives ActiveSelectionColor; selected only
            // gives SelectionFaceColor; online-active only gives OnlineActiveColor; otherwise the
            // adapter's FaceColor. The frame pen uses a darker shade of the face color.
            Color faceColor = Selected ? (this.OnlineActive ? ActiveSelectionColor : SelectionFaceColor) : (this.OnlineActive ? OnlineActiveColor : SFCGfxAdapter.FaceColor);

            Color penColor = ControlPaint.Dark(faceColor);
            using (Pen penNormal = new Pen(penColor))
            {
                if (Selected)
                {
                    // The box is filled only when selected. Otherwise only the frame is drawn over
                    // whatever the base layer painted.
                    using (Brush brush = new SolidBrush(faceColor))
                    {
                        e.Graphics.FillRectangle(brush, rectAbs);
                    }
                }

                e.Graphics.DrawRectangle(penNormal, rectAbs);

                // Shrinking the rectangle by one pixel on each side keeps the letter inside the
                // frame line.
                rectAbs.Inflate(-1, -1);

                // Text color: selected uses SelectedDarkBackColor, online-active uses the
                // adapter's FaceColor, and otherwise the cell's ForeColor is used.
                using (Brush textBrush = new SolidBrush(Selected ? SelectedDarkBackColor : (OnlineActive ? SFCGfxAdapter.FaceColor : this.ForeColor)))
                {
                    e.Graphics.DrawString(_bEntry ? "E" : "X", Font, textBrush, rectAbs, _format);
                }
            }
        }

        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);

            if (Focused)
            {
                // The inset and the later growth combine. For example, bounds 0,0,20,20 become
                // 1,1,18,18 after Inflate and then 1,1,19,19.
                Rectangle r = AbsoluteBounds;
                r.Inflate(-1, -1);
                r.Width +=1;
                r.Height += 1;
                ControlPaint.DrawFocusRectangle(e.Graphics, r);
            }
        }                 
    }
}
