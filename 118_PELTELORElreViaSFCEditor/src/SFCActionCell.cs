/*
 * Provides three cells for the SFC graphics editor: an action association cell, a virtual cell and
 * a text info cell. The action cell paints a two-part box, where the left XOffset pixels take the
 * normal or selection colour and the rest can switch to an online-active colour. It also accepts
 * toolbox action drops: GetDropPosition and PaintDropPositions both first ask AcceptDropAt whether
 * a position is allowed, then ask Contains whether the point falls in that position's strip. The
 * virtual cell draws only from state set through ConnectionLine and SetSelectionRectangle, so
 * those must be called before it paints.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.ObjectCommands;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region [SFCActionCell]
	/// <summary>
	/// Cell for one action association; the user can move and select it but not resize it, and it
	/// can be a target for dropped toolbox actions.
	/// </summary>
	public class SFCActionCell :  SFCMonitoringCell, ISFCDropCell
	{
		/// <summary>
		/// Width in pixels of the left segment; OnPaintCellLayer paints the remaining width in the
		/// online-active colour when that state is on.
		/// </summary>
		private int _nXOffset;
		public SFCActionCell(SFCGfxAdapter adapter)
			: base(adapter)
		{
		}
		public int XOffset
		{
			get
			{
				return _nXOffset;
			}
			set
			{
				_nXOffset = value;
			}
		}
		public override System.Drawing.Rectangle LayoutRectangle
		{
			get
			{
				// Widened by the debug rectangle so the debug info area is counted in layout.
				return new System.Drawing.Rectangle(0, 0, Width + DebugRect.Width, Height);
			}
		}
		public override System.Drawing.Rectangle DisplayRectangle
		{
			get
			{
				System.Drawing.Rectangle rectChildren = DisplayRectangleChildren;
				// Takes whichever extra width is larger, the shadow or the debug area, then joins
				// the result with the children's rectangle.
				int nWidth = System.Math.Max(Width + SFCCell.SHADOW_WIDTH, Width + DebugRect.Width);
				int nHeight = Height + SFCCell.SHADOW_WIDTH;
				System.Drawing.Rectangle rectCell = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
				return System.Drawing.Rectangle.Union(rectCell, rectChildren);
			}
		}
		public override System.Drawing.Size PreferredSize
		{
			get
			{
				return Size;
			}
		}
		public override bool UserCanMove
		{
			get
			{
				return true;
			}
		}
		public override bool UserCanResize
		{
			get
			{
				return false;
			}
		}
		public override bool UserCanSelect
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Returns null when the element at ItemId is not an action association; otherwise returns
		/// the cell of its Name.
		/// </summary>
		public override SFCTextCell GetInputAssistantTargetCell()
		{
			ISFCImplementationObject impl = Adapter.Implementation;
			ISFCActionAssociation aa = impl.GetElement(ItemId) as ISFCActionAssociation;
			if (aa == null)
				return null;
			return Adapter.GetCell(aa.Name.Id) as SFCTextCell;
		}




		/// <summary>
		/// Up gives the predecessor's cell or null, Left gives the cell of the step that owns the
		/// item, and Down gives the cell of the action's qualifier; any other direction returns
		/// null.
		/// </summary>
		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			switch (direction)
			{
				case GfxDirection.Up:
					ISFCElement predecessor = FindPredecessor(Item);
					if (predecessor != null)
					{
						return Adapter.GetCell(predecessor.Id);
					}
					break;
				case GfxDirection.Left:
					ISFCStep step = Adapter.Implementation.GetElement(Item.IdParent) as ISFCStep;
					return Adapter.GetCell(step.Id);
				case GfxDirection.Down:
					ISFCActionAssociation action = Adapter.Implementation.GetElement(ItemId) as ISFCActionAssociation;
					return Adapter.GetCell(action.Qualifier.Id);
			}

			return null;
		}
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);

			PaintDebugInfo(e);

			// The left segment uses the selection colour while the cell is selected and the fore
			// colour otherwise; both segments use a darker shade of this colour for their outline.
			Color clrCell = Selected ? this.SelectionFaceColor : ForeColor;
			Color clrCellDark = ControlPaint.Dark(clrCell);

			Rectangle r = AbsoluteBounds;
			Rectangle rinf = AbsoluteBounds;

			using (Brush b = new SolidBrush(clrCell))
			using (Pen p = new Pen(clrCellDark))
			{
				r.Width = XOffset;
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(p, r);
			}

			// Online-active state overrides the right segment's colour: ActiveSelectionColor when
			// selected, OnlineActiveColor when not; if the state is not active, the segment uses
			// the same colour as the left segment.
			clrCell = Selected ? (OnlineActive == true ? ActiveSelectionColor : clrCell) : (OnlineActive == true ? OnlineActiveColor : clrCell);
			r = AbsoluteBounds;
			using (Brush b = new SolidBrush(clrCell))
			using (Pen p = new Pen(clrCellDark))
			{
				r.X += XOffset;
				r.Width -= XOffset;
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(p, r);
			}

			// The first true flag wins, in the order added, deleted, changed, accepted; the
			// matching 3px frame is drawn 2px inside the bounds.
			Color colorMarking = Color.Transparent;
			if (_bAdded == true)
				colorMarking = Color.Green;
			else if (_bDeleted == true)
				colorMarking = Color.Blue;
			else if (_bChanged == true)
				colorMarking = Color.Red;
			else if (_bAccepted == true)
				colorMarking = Color.Gold;

			if (colorMarking != Color.Transparent)
			{
				using (Pen penMarking = new Pen(colorMarking, 3.0f))
				{
					rinf.Inflate(-2, -2);
					e.Graphics.DrawRectangle(penMarking, rinf);
				}
			}

		}
		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer(e);
			if (Focused == true)
			{
				Rectangle r = AbsoluteBounds;
				r.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, r);
			}

			if (Adapter.DraggedObject != null)
			{
				PaintDropPositions(e, Adapter.DraggedObject, Adapter.DropPoint);
			}
		}
		/// <summary>
		/// Only the cell's own bounds, grown by 2px on each side; children are not included.
		/// </summary>
		public override System.Drawing.Rectangle BoundingBoxWithSubelements
		{
			get
			{
				Rectangle r = AbsoluteBounds;
				r.Inflate(2, 2);
				return r;
			}
		}


		#region [Dragging]
		/// <summary>
		/// Checks positions in a fixed order, and the first one that is both accepted and hit is
		/// returned. Both "before" positions share one rectangle, but AcceptDropAt allows them for
		/// index 0 and for index greater than 0 respectively, so at most one of them applies.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, System.Drawing.Point p)
		{
			if (objectToDrop != null)
			{
				Rectangle r;

				if (AcceptDropAt(objectToDrop, Pos.ActionBlockBefore) && Contains(Pos.ActionBlockBefore, p, out r))
					return Pos.ActionBlockBefore;

				if (AcceptDropAt(objectToDrop, Pos.ActionBlockAfter) && Contains(Pos.ActionBlockAfter, p, out r))
					return Pos.ActionBlockAfter;

				if (AcceptDropAt(objectToDrop, Pos.ActionAssociationBefore) && Contains(Pos.ActionAssociationBefore, p, out r))
					return Pos.ActionAssociationBefore;
			}

			return Pos.None;
		}
		/// <summary>
		/// The answer depends on where this action sits in its parent container. Example: with 3
		/// actions, index 0 accepts only ActionBlockBefore, index 1 accepts only
		/// ActionAssociationBefore, and index 2 accepts ActionAssociationBefore and
		/// ActionBlockAfter. A single action accepts both block positions.
		/// </summary>
		public bool AcceptDropAt(object o, Pos pos)
		{
			if (o is IToolBoxItem && o is SFCActionToolBoxItem)
			{
				ISFCActionAssociation action = Item as ISFCActionAssociation;
				ISFCContainer parent = FindParent(action);
				int index = parent.Find(action);
				int cnt = parent.Count;

				if (pos == Pos.ActionBlockBefore && index == 0)
					return true;
				else if (pos == Pos.ActionBlockAfter && index == cnt - 1)
					return true;
				else if (pos == Pos.ActionAssociationBefore && index > 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Draws a strip for each accepted position. The strip loses a third of its height at top
		/// and bottom; for example, a height of 20 becomes 20 - 2*6 = 8. A hovered strip turns
		/// green, grows by 2px at top and bottom, and registers this cell as the adapter's
		/// HoveredSpecialCell.
		/// </summary>
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			if (AcceptDropAt(dropObj, Pos.ActionBlockBefore))
			{
				Rectangle r;
				bool bOver = Contains(Pos.ActionBlockBefore, dropPoint, out r);
				r.Inflate(0, -r.Height / 3);
				Brush b = Brushes.LightGray;
				if (bOver == true)
				{
					b = Brushes.LightGreen;
					r.Inflate(0, 2);
					Adapter.HoveredSpecialCell = this;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			if (AcceptDropAt(dropObj, Pos.ActionAssociationBefore))
			{
				Rectangle r;
				bool bOver = Contains(Pos.ActionAssociationBefore, dropPoint, out r);
				r.Inflate(0, -r.Height / 3);
				Brush b = Brushes.LightGray;
				if (bOver == true)
				{
					b = Brushes.LightGreen;
					r.Inflate(0, 2);
					Adapter.HoveredSpecialCell = this;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
			if (AcceptDropAt(dropObj, Pos.ActionBlockAfter))
			{
				Rectangle r;
				bool bOver = Contains(Pos.ActionBlockAfter, dropPoint, out r);
				r.Inflate(0, -r.Height / 3);
				Brush b = Brushes.LightGray;
				if (bOver == true)
				{
					b = Brushes.LightGreen;
					r.Inflate(0, 2);
					Adapter.HoveredSpecialCell = this;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
		}
		/// <summary>
		/// The bounds lose 1px at top and bottom, then shift by half their height so the rectangle
		/// straddles an edge. Example: Y=100 and H=22 become Y=101 and H=20. "Before" then covers
		/// 91 to 111 across the top edge at 100, while "after" shifts by 11 to cover 112 to 132
		/// across the bottom edge at 122. Unknown positions return false with an empty rectangle.
		/// </summary>
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			r = new Rectangle();
			switch (position)
			{
				case Pos.ActionBlockBefore:
					{
						r = AbsoluteBounds;
						r.Inflate(0, -1);
						r.Offset(0, -r.Height / 2);
					}
					break;
				case Pos.ActionBlockAfter:
					{
						r = AbsoluteBounds;
						r.Inflate(0, -1);
						r.Offset(0, r.Height / 2 + 1);
					}
					break;
				case Pos.ActionAssociationBefore:
					{
						r = AbsoluteBounds;
						r.Inflate(0, -1);
						r.Offset(0, -r.Height / 2);
					}
					break;
				default:
					return false;
			}
			return r.Contains(p);
		}

		#endregion
	}
	#endregion

	#region [SFCVirtualCell]
	/// <summary>
	/// Cell that the user can select but not move or resize; it paints a dotted frame and a
	/// vertical line from stored values.
	/// </summary>
	public class SFCVirtualCell : SFCCell
	{
		/// <summary>
		/// The line's x and y are offsets from the top-left corner of AbsoluteBounds.
		/// </summary>
		private int _xLine;
		private int _yLine;
		private int _iLineHeight;
		/// <summary>
		/// Used as given, not offset by AbsoluteBounds; it stays empty until SetSelectionRectangle
		/// is called.
		/// </summary>
		private System.Drawing.Rectangle _rSelection;

		public SFCVirtualCell(SFCGfxAdapter adapter) : base(adapter)
		{ }

		public void ConnectionLine(int xLine, int yLine, int iLineHeight)
		{
			_xLine = xLine;
			_yLine = yLine;
			_iLineHeight = iLineHeight;
		}

		public override SFCTextCell GetInputAssistantTargetCell()
		{
			return null;
		}

		/// <summary>
		/// Up gives the parent's cell when bAlternative is set and the predecessor's cell
		/// otherwise. Down gives the successor of the item, or of its parent when bAlternative is
		/// set. Right without the alternative flag gives the cell of the element's Name.
		/// </summary>
		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			switch (direction)
			{
				case GfxDirection.Up:
					if (bAlternative == true)
					{
						ISFCElement parent = FindParent(Item);
						if (parent != null)
							return Adapter.GetCell(parent.Id);
					}
					else
					{
						ISFCElement predecessor = FindPredecessor(Item);
						if (predecessor != null)
							return Adapter.GetCell(predecessor.Id);
					}
					break;
				case GfxDirection.Down:
					{
						ISFCItem currItem = Item;
						if (bAlternative == true)
						{
							ISFCElement parent = FindParent(Item);
							if (parent != null)
								currItem = parent;
						}

						ISFCElement successor = FindSuccessor(currItem);
						if (successor != null)
							return Adapter.GetCell(successor.Id);
					}
					break;
				case GfxDirection.Right:
					if (bAlternative == false)
					{
						ISFCElement tr = Adapter.Implementation.GetElement(this.ItemId);
						return Adapter.GetCell(tr.Name.Id);
					}
					break;
			}
			return null;
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle rectChildren = DisplayRectangleChildren;
				// No shadow width is added here, unlike the action cell.
				Rectangle rectCell = new Rectangle(0, 0, Width + DebugRect.Width, Height);
				return Rectangle.Union(rectCell, rectChildren);
			}
		}
		public override System.Drawing.Size PreferredSize
		{
			get
			{
				return Size;
			}
		}
		public override bool UserCanMove
		{
			get
			{
				return false;
			}
		}
		public override bool UserCanResize
		{
			get
			{
				return false;
			}
		}
		public override bool UserCanSelect
		{
			get
			{
				return true;
			}
		}
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);

			Rectangle r = _rSelection;
			r.Inflate(-2, -2);
			ControlPaint.DrawBorder(e.Graphics, r, Color.LightGray, ButtonBorderStyle.Dotted);

			using (Pen pen = new Pen(Color.LightGray))
			{
				// The line runs straight down from (Left+_xLine, Top+_yLine) for _iLineHeight
				// pixels.
				e.Graphics.DrawLine(pen, new Point(AbsoluteBounds.Left + _xLine, AbsoluteBounds.Top + _yLine), new Point(AbsoluteBounds.Left + _xLine, AbsoluteBounds.Top + _yLine + _iLineHeight));
			}

			Color colorMarking = Color.Transparent;
			if (_bAdded == true)
				colorMarking = Color.Green;
			else if (_bDeleted == true)
				colorMarking = Color.Blue;
			else if (_bChanged == true)
				colorMarking = Color.Red;
			else if (_bAccepted == true)
				colorMarking = Color.Gold;

			{
				if (colorMarking != Color.Transparent)
				{
					using (Pen penMarking = new Pen(colorMarking, 3.0f))
					{
						// Unlike the action cell, the frame grows 1px around the selection
						// rectangle and then loses 1px in width and height.
						Rectangle rinf = _rSelection;
						rinf.Inflate(1, 1);
						rinf.Width -= 1;
						rinf.Height -= 1;
						e.Graphics.DrawRectangle(penMarking, rinf);
					}
				}

			}

		}
		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer(e);
			if (Focused == true)
			{
				Rectangle r = _rSelection;
				r.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, r);
			}
		}
		public void SetSelectionRectangle(Rectangle rect)
		{
			_rSelection = rect;
		}
	}
	#endregion

	#region [SFCTextInfoCell]
	/// <summary>
	/// Text cell that cannot be selected and reports no neighbouring cell in any direction.
	/// </summary>
	public class SFCTextInfoCell : SFCTextCell
	{
		public SFCTextInfoCell(SFCGfxAdapter adapter)
			: base(adapter)
		{ }

		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			return null;
		}

		public override bool UserCanSelect
		{
			get
			{
				return false;
			}
		}

	}
	#endregion
}
