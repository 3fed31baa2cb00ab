/*
 * Draws one SFC step and reports where toolbox items may be dropped on it. The step is a filled
 * rectangle with a vertical pin above and below it, an optional horizontal action pin, an inner
 * second frame for an initial step and a corner triangle when a main action exists. The layout and
 * display rectangles start YOffset above the cell and reach LowerPinHeight below it, so both pins
 * are counted. While something is being dragged, OnPaintAboveCellLayer calls PaintDropPositions;
 * it and GetDropPosition both pair AcceptDropAt (is this zone allowed for the item?) with Contains
 * (where is the zone, and is the point inside it?). Contains builds the entry, exit, active and
 * empty-action zones from the step's internal entry and exit action cells, which it looks up
 * through the adapter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The cell representing one step.
	/// </summary>
	public class SFCStepCell : SFCMonitoringCell, ISFCDropCell
	{		
		/// <summary>
		/// When set, the step gets a second, inset frame and a deeper focus-rectangle inset.
		/// </summary>
		private bool _bInitStep;

		private bool _bMainAction;
		/// <summary>
		/// Length of the horizontal pin drawn from the right edge; 0 draws no pin. ActionPinOffset
		/// is its vertical distance below the cell top.
		/// </summary>
		private int _nActionPinLength;
		private int _nActionPinOffset;


		/// <summary>
		/// Horizontal position of both vertical pins, measured from the cell's left edge; LineX
		/// returns it.
		/// </summary>
		private int _nTopPinXOffset;
		/// <summary>
		/// Length of the upper pin above the cell top; the layout, display and line rectangles all
		/// start at -YOffset.
		/// </summary>
		private int _nYOffset;
		private int _nLowerPinHeight;
	
		public SFCStepCell(SFCGfxAdapter adapter) : base(adapter)
		{
			this.InitStep = false;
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

		public int LowerPinHeight
		{
			get { return _nLowerPinHeight; }
			set { _nLowerPinHeight = value; }
		}

		public int ActionPinLength
		{
			get { return _nActionPinLength; }
			set { _nActionPinLength = value; }
		}

		public int ActionPinOffset
		{
			get { return _nActionPinOffset; }
			set { _nActionPinOffset = value ; }
		}

		public bool InitStep
		{
			get { return _bInitStep; }
			set { _bInitStep = value; }
		}

		public bool MainAction
		{
			get { return _bMainAction; }
			set { _bMainAction = value; }
		}

		/// <summary>
		/// The bounding rectangle for layout calculation. 
		/// </summary>
		public override Rectangle LayoutRectangle
		{
			// Width is the larger of the body plus the action pin and the body plus shadow and
			// debug area; the shadow only counts when the debug rectangle has width. Example:
			// Width 40, action pin 20, debug width 0 gives max(60, 40) = 60.
			get { return new Rectangle(0, -YOffset, Math.Max(Width + _nActionPinLength, Width + (DebugRect.Width > 0?SFCCell.SHADOW_WIDTH + DebugRect.Width:0)), Height + YOffset + LowerPinHeight); }
		}

		/// <summary>
		/// The absolute bounding rectangle including hanging cells, textcells etc. 
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get 
			{
				Rectangle rc = DisplayRectangleChildren;
				// Unlike LayoutRectangle, SHADOW_WIDTH is added here even when the debug rectangle
				// is empty.
				int nMaxWidth = Math.Max(Width + _nActionPinLength, Width + SHADOW_WIDTH + DebugRect.Width);
				int nMaxHeight = Height + LowerPinHeight + YOffset;
				Rectangle r = new Rectangle(0, -YOffset, nMaxWidth, nMaxHeight);
				return Rectangle.Union(r, rc);
			}
		}

		protected override Rectangle DebugRect
		{
			get
			{
				// The debug area sits right of the step, past the shadow; outside debug mode it
				// has zero size, so the width terms above add nothing for it.
				if (Adapter.DebugMode)
				{
					Rectangle r = base.DebugRect;
					Rectangle stepRc = AbsoluteBounds;
					return new Rectangle(stepRc.Right + SHADOW_WIDTH, AbsoluteBounds.Top, r.Width, r.Height);
				}
				else
				{
					Rectangle r = AbsoluteBounds;
					return new Rectangle(r.Right + SHADOW_WIDTH, AbsoluteBounds.Top, 0, 0);
				}
			}
		}

		public override Size PreferredSize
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
		/// Returns the edit textcell the InputAssistent writes its text to.
		/// </summary>
		/// <returns>the targeted textcell (e.g. the ComboTags cell of a bracecell)</returns>
		public override SFCTextCell GetInputAssistantTargetCell()
		{
			return null;
		}

		/// <summary>
		/// North goes to the parent (alternative) or the predecessor. East goes to the first action
		/// association, if any. South (alternative) goes to the parent's successor; otherwise it
		/// goes to the cell registered for the element's Name. Returns null when nothing is found.
		/// </summary>
		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			switch (direction)
			{
				case GfxDirection.North:
				{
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
				}

				case GfxDirection.East:
				{
					ISFCStep item = Adapter.Implementation.GetElement(ItemId) as ISFCStep;
					if (item.ActionCount > 0)
						return Adapter.GetCell(item.GetActionAssociation(0).Id);
					break;
				}

				case GfxDirection.South:
				{
					if (bAlternative)
					{
						ISFCElement parent = FindParent(Item);
						if (parent != null)
						{
							ISFCElement successor = FindSuccessor(parent);
							if (successor != null)
								return Adapter.GetCell(successor.Id);
						}
						break;
					}

					ISFCElement target = Adapter.Implementation.GetElement(ItemId);
					return Adapter.GetCell(target.Name.Id);
					
				}

			}

			return null;

		}	

		/// <summary>
		/// Called when the cell has to paint its layer (children are not influenced).
		/// </summary>
		/// <param name="e">The PaintEventArgs to be passed.</param>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer (e);

			PaintDebugInfo(e);
			
			// Selected and online-active gives ActiveSelectionColor, selected alone
			// SelectionFaceColor, online-active alone OnlineActiveColor, otherwise ForeColor.
			Color color = Selected ? OnlineActive ? ActiveSelectionColor :  SelectionFaceColor : OnlineActive ? OnlineActiveColor : ForeColor;		
			Color colorDark = ControlPaint.Dark(color);
			
			int nLeft = AbsoluteBounds.Left + TopPinXOffset;
			Rectangle rcStep = AbsoluteStepRect;

			// hanging lines
			using (Pen stepPen = new Pen(Color.Black))
			{
				// The upper pin runs from YOffset above the top down to the top; the lower pin
				// runs from the bottom down LowerPinHeight.
				e.Graphics.DrawLine(stepPen, new Point(nLeft, rcStep.Top - YOffset),
					new Point(nLeft, rcStep.Top));
				e.Graphics.DrawLine(stepPen, new Point(nLeft, rcStep.Bottom),
					new Point(nLeft, rcStep.Bottom + LowerPinHeight));

				if (ActionPinLength > 0)
				{
					// The action pin leaves the right edge at ActionPinOffset below the top.
					e.Graphics.DrawLine(stepPen, new Point(AbsoluteBounds.Right, AbsoluteBounds.Top + ActionPinOffset),
						new Point(AbsoluteBounds.Right + ActionPinLength, AbsoluteBounds.Top + ActionPinOffset));
				}
			}
			
			// fill the step rectangle
			int nOffsetSize = -2 * Adapter.PixelSize;
			// A selected step gets a 4-pixel border instead of 1.
			float nPenWidth = (this.Selected ? 4.0f :1.0f);
			
			Brush bStep = new SolidBrush(color);		
			using (bStep)
			using (Pen penStep = new Pen(colorDark, nPenWidth))
			{
				e.Graphics.FillRectangle(bStep, rcStep);
				e.Graphics.DrawRectangle(penStep, rcStep);
				
				// The initial-step frame is inset by 2*PixelSize on every side, inside the outer
				// border.
				if (InitStep)
				{
					Rectangle rcStep2 = rcStep;
					rcStep2.Inflate(nOffsetSize, nOffsetSize);
					e.Graphics.DrawRectangle(penStep, rcStep2);
				}

				// write over
				Color over = Color.Transparent;
				// Only one marker color is drawn, chosen in the order added, deleted, changed,
				// accepted.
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
						Rectangle r = rcStep;
						r.Inflate(1, 1);
						e.Graphics.DrawRectangle(pen, r);	
					}
				}
					
				// action association pins
				if (MainAction)
				{
					// The triangle sits in the top-right corner with legs of half a grid; with
					// GridSize 20 each leg is 10 px.
					int size = Adapter.GridSize / 2;

					using (Pen penArrow = new Pen(colorDark))
					{
						Point[] points = new Point[3];
						points[0].X = AbsoluteBounds.Right;
						points[0].Y = AbsoluteBounds.Top;
						points[1].X = points[0].X;
						points[1].Y = points[0].Y + size;
						points[2].X = points[0].X - size;
						points[2].Y = points[0].Y;

						using (Brush brush = new SolidBrush(colorDark))
						{
							e.Graphics.FillPolygon(brush, points);
						}

						e.Graphics.DrawPolygon(penArrow, points);
					}
				}
			}			
		}
		
		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer (e);
			
			// When selected, the focus rectangle is inset 4 px, or 6 px for an initial step with
			// its inner frame. Otherwise it is inset 3 px and then grown by 1.
			if (Focused)
			{
				Rectangle rcBounds = AbsoluteStepRect;
				if (Selected)
				{
					if (_bInitStep)
						rcBounds.Inflate(-6, -6);
					else
						rcBounds.Inflate(-4, -4);
				}
				else
				{
					rcBounds.Inflate(-3, -3);
					rcBounds.Width += 1;
					rcBounds.Height += 1;
				}
				
				ControlPaint.DrawFocusRectangle(e.Graphics, rcBounds);			
			}

			if (Adapter.DraggedObject != null)
			{
				PaintDropPositions(e, Adapter.DraggedObject, Adapter.DropPoint);
			}
			else if (Adapter.HangingDropStartCell != null)
			{
				// A hanging drop has no DraggedObject, so the current mouse position is converted
				// from screen to client to canvas coordinates and used as the drop point.
				Point p = Adapter.Control.PointToClient(System.Windows.Forms.Control.MousePosition);
				Point dropPoint = Adapter.Control.PointToCanvas(p);
				PaintDropPositions(e, Adapter.HangingDropItem, dropPoint);
			}
			
		}
		
		/// <summary>
		/// The step body currently spans the whole cell bounds.
		/// </summary>
		private Rectangle AbsoluteStepRect
		{
			get { return AbsoluteBounds; }
		}

		#region ISFCDropCell Members

		public override int LineX
		{
			get { return this.TopPinXOffset; }
		}

		/// <summary>
		/// The connection line starts at the top of the upper pin. LineHeight spans pin, body and
		/// lower pin: YOffset 10, Height 40 and LowerPinHeight 10 give a line from -10 with length
		/// 60.
		/// </summary>
		public override int LineY
		{
			get { return -_nYOffset; }
		}

		public override int LineHeight
		{
			get { return _nYOffset + Height + _nLowerPinHeight;  }
		}

		/// <summary>
		/// The first matching zone wins, so the action zones take priority over Before and After. A
		/// null object or a miss everywhere gives Pos.None.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop != null)
			{
				Rectangle r;

				if (AcceptDropAt(objectToDrop, Pos.StepEntry) 
					&& Contains(Pos.StepEntry, p, out r))
				{
					return Pos.StepEntry;
				}

				if (AcceptDropAt(objectToDrop, Pos.StepExit) 
					&& Contains(Pos.StepExit, p, out r))
				{
					return Pos.StepExit;
				}

				if (AcceptDropAt(objectToDrop, Pos.StepActive) 
					&& Contains(Pos.StepActive, p, out r))
				{
					return Pos.StepActive;
				}

				if (AcceptDropAt(objectToDrop, Pos.StepEmptyActionBlock) 
					&& Contains(Pos.StepEmptyActionBlock, p, out r))
				{
					return Pos.StepEmptyActionBlock;
				}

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
			// Only toolbox items that are AbstractSFCToolBoxItem are considered; every other
			// object is rejected at every position.
			if (o is PELTELOR.ElreVia.ToolBox.IToolBoxItem)
			{
				AbstractSFCToolBoxItem item = o as AbstractSFCToolBoxItem;
				if (item != null)
				{
					ISFCStep step = Item as ISFCStep;
					switch (item.KindOf)
					{
						case KindOfToolBoxItem.Step:
						case KindOfToolBoxItem.Transition:
						case KindOfToolBoxItem.Macro:
						case KindOfToolBoxItem.Jump:
						case KindOfToolBoxItem.Branch:
						{
							if (pos == Pos.BeforeElement)
								return true;

							// After is refused only when a successor exists and is reached as a
							// backjump.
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

						// An action may go into the entry or exit slot only while that action's
						// value is null or empty, into the active slot only without a main action,
						// and into the empty block only while the step has no action associations.
						case KindOfToolBoxItem.Action:
						{
							if (pos == Pos.StepEntry && String.IsNullOrEmpty(step.EntryAction.Value.Value))
								return true;

							if (pos == Pos.StepExit && String.IsNullOrEmpty(step.ExitAction.Value.Value))
								return true;

							if (pos == Pos.StepActive && this.MainAction == false)
								return true;

							if (pos == Pos.StepEmptyActionBlock && step.ActionCount <= 0)
								return true;
					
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

			// Each allowed zone is painted light gray, or light green and 1 px larger when the
			// drop point is inside it. Only the empty-block, Before and After hits set
			// HoveredSpecialCell.
			if (AcceptDropAt(dropObj, Pos.StepEntry))
			{
				bHit = Contains(Pos.StepEntry, dropPoint, out r);

				b = Brushes.LightGray;
				if (bHit)
				{
					b = Brushes.LightGreen;
					r.Inflate(1, 1);
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			if (AcceptDropAt(dropObj, Pos.StepExit))
			{
				bHit = Contains(Pos.StepExit, dropPoint, out r);

				b = Brushes.LightGray;
				if (bHit)
				{
					b = Brushes.LightGreen;
					r.Inflate(1, 1);
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			if (AcceptDropAt(dropObj, Pos.StepActive))
			{
				bHit = Contains(Pos.StepActive, dropPoint, out r);

				b = Brushes.LightGray;
				if (bHit)
				{
					b = Brushes.LightGreen;
					r.Inflate(1, 1);
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			if (AcceptDropAt(dropObj, Pos.StepEmptyActionBlock))
			{
				bHit = Contains(Pos.StepEmptyActionBlock, dropPoint, out r);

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
			
			if (AcceptDropAt(dropObj, Pos.BeforeElement))
			{
				bHit = Contains(Pos.BeforeElement, dropPoint, out r);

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
			
			// special handling for dropping transition back in step:
			if (Adapter.HangingDropStartCell == this)
			{
				// The zone where the hanging drop started is painted salmon. If the start position
				// is neither Before nor After, r stays empty.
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

		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			ISFCStep step = Item as ISFCStep;
			r = new Rectangle();

			// Both internal action cells are looked up for every position, including Before and
			// After, before the switch.
			SFCInternalActionCell eActionCell = this.Adapter.GetCell(step.EntryAction.Id)
				as SFCInternalActionCell;
			System.Diagnostics.Debug.Assert(eActionCell != null);

			SFCInternalActionCell xActionCell = this.Adapter.GetCell(step.ExitAction.Id)
				as SFCInternalActionCell;
			System.Diagnostics.Debug.Assert(xActionCell != null);

			Rectangle rcSelf;
			switch (position)
			{
				case Pos.StepEntry:
					r = eActionCell.AbsoluteBounds;
					break;

				case Pos.StepExit:
					r = xActionCell.AbsoluteBounds;
					break;

				case Pos.StepActive:
					// Takes the exit cell's bounds and moves them up by Height minus their own
					// height. Example: exit top 100, exit height 10, step Height 40 gives an
					// offset of -30, so the top becomes 70.
					r = xActionCell.AbsoluteBounds;
					r.Offset(0, -this.Height + r.Height);
					break;

				case Pos.StepEmptyActionBlock:
					r = xActionCell.AbsoluteBounds;
					// Moves the zone right of the exit cell with a 4 px gap, and vertically so its
					// centre lands on Top + Height/2. Example: r.Top 100 and height 10 (centre
					// 105), Top 80 and Height 40 (target 100) give an offset of -5.
					r.Offset(r.Width + 4, Top + Height / 2 - (r.Top + r.Height / 2));
					break;

				case Pos.BeforeElement:
					rcSelf = AbsoluteBounds;
					// A grid-wide strip centred on the pin, from YOffset above the top down to the
					// top, then stretched by ExtentToPredecesssor.
					r.Location = new Point(rcSelf.Location.X + this.LineX - Adapter.GridSize / 2, rcSelf.Location.Y - YOffset);
					r.Height = YOffset;
					r.Width = Adapter.GridSize;
					r = this.ExtentToPredecesssor(r);
					
					// cell has no predecessor loosen completete vertical axis
					if (r.Height == 0)
					{
						// If the strip is still empty, it becomes half a grid high, first shifted
						// up when YOffset is 0. With GridSize 20 it then covers the 10 px just
						// above the top.
						if (YOffset == 0)
							r.Offset(0, -Adapter.GridSize / 2);
						r.Height = Adapter.GridSize / 2;
					}
					break;		
					
				case Pos.AfterElement:
					rcSelf = AbsoluteBounds;
					// The After strip starts at the bottom edge and is one pixel shorter than a
					// grid, for example 19 px with GridSize 20.
					r.Location = new Point(rcSelf.Location.X + this.LineX - Adapter.GridSize / 2, rcSelf.Bottom);
					r.Height = Adapter.GridSize - 1;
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
