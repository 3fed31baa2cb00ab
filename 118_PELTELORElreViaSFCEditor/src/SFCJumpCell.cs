using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// A cell representing a jump.
	/// </summary>	
	public class SFCJumpCell : SFCCell, ISFCDropCell
	{
		/// <summary>
		/// Distance from the cell top to the horizontal line and arrow tip. It also separates the
		/// Before and After drop zones.
		/// </summary>
		private int _nYOffset;
		private int _nTopPinXOffset;
		
		public SFCJumpCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		public int YOffset
		{
			get { return _nYOffset;}
			set { _nYOffset = value; }
		}

		public int TopPinXOffset
		{
			get { return _nTopPinXOffset;}
			set { _nTopPinXOffset = value; }
		}

		/// <summary>
		/// The absolute bounding rectangle including hanging cells, textcells etc. 
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get 
			{
				Rectangle rc = DisplayRectangleChildren;
				Rectangle r = new Rectangle(0, 0, Width + DebugRect.Width, Height);
				return Rectangle.Union(r, rc);
			}
		}

		/// <summary>
		/// The bounding rectangle for layout calculation. 
		/// </summary>
		public override Rectangle LayoutRectangle
		{
			get 
			{
				// Width reaches the right edge of the child cell. A child at X 40 that is 30 wide
				// gives 70, which replaces Width rather than adding to it.
				int nWidth = Width;
				// if the jump is a backjump of a simultaneous branch then it has a child
				// but this does not represent an action
				if (HasChildren && !(Cells[0] is SFCPropertyTextCell))
				{
					GfxCell cell = Cells[0];
					nWidth = cell.Location.X + cell.Size.Width;
				}

				return new Rectangle(0, 0, nWidth + DebugRect.Width, Height);
			}
		}

		public override Size PreferredSize
		{
			get
			{
				return Size;
			}
		}

		/// <summary>
		/// The size of the debug rectangle (width variant)
		/// </summary>
		protected override Rectangle DebugRect
		{
			get
			{
				Rectangle r = base.DebugRect;

				// if the jump is a backjump of a simultaneous branch then it has a child
				// but this does not represent an action
				// position rect after this possible child cell
				int nWidth = 0;
				if (HasChildren && !(Cells[0] is SFCPropertyTextCell))
				{
					GfxCell cell = Cells[0];
					nWidth = cell.Size.Width;
				}

				// Placed to the right of the cell plus any non-text child. Outside debug mode it
				// has zero size, so bounds that add DebugRect.Width grow only while debugging.
				if (Adapter.DebugMode)
					return new Rectangle(AbsoluteBounds.Right + nWidth, AbsoluteBounds.Top, r.Width, r.Height);
				else
					return new Rectangle(AbsoluteBounds.Right + nWidth, AbsoluteBounds.Top, 0, 0);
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
		/// Returns the edit textcell the InputAssistent writes its text to.
		/// </summary>
		/// <returns>the targeted textcell (e.g. the ComboTags cell of a bracecell)</returns>
		public override SFCTextCell GetInputAssistantTargetCell()
		{
			return null;
		}

		/// <summary>
		/// Searches the next cell in the given direction.
		/// </summary>
		/// <param name="direction">the direction to search.</param>
		/// <param name="bAlternative">returns the cell meant by shift-arrow (e.g. the step connected to a jump)</param>
		/// <returns>the cell found of null</returns>
		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{	
			switch (direction)
			{
				case GfxDirection.North:
					if (bAlternative)
					{
						ISFCElement parent = base.FindParent(Item);
						if (parent != null)
							return Adapter.GetCell(parent.Id);
					}
					else
					{
						ISFCElement predecessor = base.FindPredecessor(Item);
						if (predecessor != null)
							return Adapter.GetCell(predecessor.Id);
					}

					break;

				case GfxDirection.East:
					if (bAlternative)
					{
						// for a jump this will never happen
						break;
					}
					else
					{
						// Without shift, East moves to the cell registered under the Id of this
						// element's Name.
						ISFCElement target = Adapter.Implementation.GetElement(ItemId);
						return Adapter.GetCell(target.Name.Id);
					}
					
				case GfxDirection.South:
					ISFCItem item = Item;
					// With shift, the successor search starts from the parent. Without a parent it
					// falls back to the jump's own successor.
					if (bAlternative)
					{
						ISFCElement parent = FindParent(Item);
						if (parent != null)
							item = parent;
					}

					ISFCElement successor = FindSuccessor(item);
					if (successor != null)
						return Adapter.GetCell(successor.Id);
					break;
			}

			return null;
		}

		/// <summary>
		/// Called when cell has to paint its layer (children are not influenced).
		/// </summary>
		/// <param name="e">The PaintEventArgs to be passed.</param>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer (e);

			PaintDebugInfo(e);

			
			Color color = this.Selected ? SelectionFaceColor : this.ForeColor;
			Color colorDark = ControlPaint.Dark(color);

			// The arrow size is a quarter of the cell width. Width 40 gives nSize 10: the back
			// edge sits at nLeft + 5, running from 10 above to 10 below the line, and the tip
			// touches the right edge.
			int nLeft = AbsoluteBounds.Left + TopPinXOffset;
			int nNormalLineY = AbsoluteLocation.Y + _nYOffset;			
			int nSize = Size.Width / 4;

			//hanging line
			using (Pen stepPen = new Pen(Color.Black))
			{
				e.Graphics.DrawLine(stepPen, new Point(nLeft, AbsoluteBounds.Top),
					new Point(nLeft, nNormalLineY));

				e.Graphics.DrawLine(stepPen, new Point(nLeft, nNormalLineY),
					new Point(AbsoluteBounds.Right, nNormalLineY));
			}

			// arrow
			using (Pen penArrow = new Pen(colorDark))
			{
				Point[] points = new Point[3];
				points[0].X = nLeft + nSize / 2;
				points[0].Y = nNormalLineY - nSize;
				points[1].X = points[0].X;
				points[1].Y = points[0].Y + 2 * nSize;
				points[2].X = AbsoluteBounds.Right;
				points[2].Y = nNormalLineY;

				using (Brush brush = new SolidBrush(color))
				{
					e.Graphics.FillPolygon(brush, points);
				}

				e.Graphics.DrawPolygon(penArrow, points);
			}

			// write over
			Color over = Color.Transparent;
			// Only one marker is drawn: added wins over deleted, deleted over changed, changed
			// over accepted.
			if (_bAdded)
				over = Color.Green;
			else if (_bDeleted)
				over = Color.Blue;
			else if (_bChanged)
				over = Color.Red;
			else if (_bAccepted)
				over = Color.Gold;

			if (over != Color.Transparent)
			{
				using (Pen pen = new Pen(over, 3))
				{
					Rectangle r = AbsoluteBounds;
					r.Inflate(2, 0);
					e.Graphics.DrawRectangle(pen, r);	
				}
			}
		}

		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer (e);

			if (Focused)
			{
				Rectangle rcBounds = AbsoluteBounds;
				rcBounds.Width += 1;
				rcBounds.Height += 1;
				ControlPaint.DrawFocusRectangle(e.Graphics, rcBounds);			
			}

			if (Adapter.DraggedObject != null)
			{
				PaintDropPositions(e, Adapter.DraggedObject, Adapter.DropPoint);
			}
			else if (Adapter.HangingDropStartCell != null)
			{
				
				// A hanging drop has no stored drop point, so the current mouse position is mapped
				// into canvas coordinates.
				Point p = Adapter.Control.PointToClient(System.Windows.Forms.Control.MousePosition);
				Point dropPoint = Adapter.Control.PointToCanvas(p);
				PaintDropPositions(e, Adapter.HangingDropItem, dropPoint);
			}
			
		}

		#region ISFCDropCell Members

		public override int LineX
		{
			get { return this.TopPinXOffset; }
		}

		public override int LineY
		{
			// The jump's line starts at its top edge, whereas a step's line starts above it at
			// -YOffset.
			get { return 0; }
		}

		public override int LineHeight
		{
			get { return this.Height; }
		}

		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop != null)
			{
				Rectangle r;

				// Before is tested first, so where the two zones overlap the drop goes before the
				// jump.
				if (AcceptDropAt(objectToDrop, Pos.BeforeElement)
					&& Contains(Pos.BeforeElement, p, out r))
				{
					return Pos.BeforeElement;
				}

				else if (AcceptDropAt(objectToDrop, Pos.AfterElement) 
					&& Contains(Pos.AfterElement, p, out r))
				{
					return Pos.AfterElement;
				}
			}
			
			return Pos.None;
		}

		public bool AcceptDropAt(object o, Pos pos)
		{	
			if (o is PELTELOR.ElreVia.ToolBox.IToolBoxItem)
			{
				AbstractSFCToolBoxItem item = o as AbstractSFCToolBoxItem;
				if (item != null)
				{
					switch (item.KindOf)
					{
						case KindOfToolBoxItem.Step:
						case KindOfToolBoxItem.Transition:
						case KindOfToolBoxItem.Macro:
						case KindOfToolBoxItem.Jump:
						case KindOfToolBoxItem.Branch:
						{
							// Before is always offered for these five kinds. Any other kind, a
							// null or a non-toolbox object falls through to false.
							if (pos == Pos.BeforeElement)
								return true;

							if (pos == Pos.AfterElement)
							{
								// dropping after a jump is not allowed if we are a 
								// backjump of an alternative branch 
								bool bIsBackjump;
								ISFCElement successor = this.FindSuccessor(this.Item, out bIsBackjump);
								if (successor == null || !bIsBackjump)
									return true;
							}
							
							break;
						}
					}
				}
			}
			
			return false;
		}

		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			
			Rectangle r;
			bool bHit;
			Brush b;

			if (AcceptDropAt(dropObj, Pos.BeforeElement))
			{
				bHit = Contains(Pos.BeforeElement, dropPoint, out r);

				b = Brushes.LightGray;
				if (bHit)
				{
					b = Brushes.LightGreen;
					r.Inflate(1, 1);
					// Marks this cell as hovered only on a hit; nothing here resets it.
					Adapter.HoveredSpecialCell = this;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			if (AcceptDropAt(dropObj, Pos.AfterElement))
			{
				bHit = Contains(Pos.AfterElement, dropPoint, out r);

				b = Brushes.LightGray;
				if (bHit)
				{
					b = Brushes.LightGreen;
					r.Inflate(1, 1);
					Adapter.HoveredSpecialCell = this;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
			
			// The zone where the hanging drop started is painted salmon. If its start position is
			// neither Before nor After, r stays empty.
			if (Adapter.HangingDropStartCell == this)
			{
				r = Rectangle.Empty;
				bHit = false;
				if (Adapter.HangingDropStartPos == Pos.BeforeElement) 
				{
					bHit = Contains(Pos.BeforeElement, dropPoint, out r);	
				}
				else if (Adapter.HangingDropStartPos == Pos.AfterElement)
				{
					bHit = Contains(Pos.AfterElement, dropPoint, out r);	
				}
				
				b = Brushes.Salmon;
				if (bHit)
					r.Inflate(1, 1);

				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
		}

		/// <summary>
		/// The Before zone is a grid-wide strip centred on the line, running from the cell top down
		/// to the horizontal line, then stretched by ExtentToPredecesssor. The After zone starts 4
		/// px below the line. With GridSize 20, Height 40 and YOffset 30, that gives a 20x30 Before
		/// strip and a 20x14 After strip.
		/// </summary>
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			ISFCItem element = Item;

			r = new Rectangle();

			
			Rectangle rcSelf = AbsoluteBounds;
			switch (position)
			{
				case Pos.BeforeElement:
					r.Location = new Point(rcSelf.Location.X + this.LineX - Adapter.GridSize / 2, rcSelf.Location.Y);
					r.Height = YOffset;
					r.Width = Adapter.GridSize;
					r = this.ExtentToPredecesssor(r);
					break;		
					
				case Pos.AfterElement:
					r.Location = new Point(rcSelf.Location.X + this.LineX - Adapter.GridSize / 2, rcSelf.Location.Y + YOffset + 4);
					r.Height = Adapter.GridSize / 2 + 4;
					r.Width = Adapter.GridSize;
					break;

				default:
					return false;
			}

			return r.Contains(p);
		}

		#endregion
	}
}
