using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
	public partial class GenericVisualElem
	{
		/// <summary>
		/// Texts besides the static text and tooltip that get an id in the global text list. The
		/// element types of this part name none, so the collection is empty.
		/// </summary>
		public bool FirstSelected
		{
			get { return _veVisualElem.FirstSelected; }
			set { _veVisualElem.FirstSelected = value; }
		}

		public ICollection<ILocalizableTextPaths> AdditionalLocalizableTexts
		{
			get { return new List<ILocalizableTextPaths>(); }
		}

		/// <summary>
		/// The shape behind a GenericVisualElem: its position members, centre, selection handles and
		/// mouse editing. The derived shapes (rectangle, group, table, pie, polygon) give the geometry;
		/// this part holds what they share.
		/// </summary>
		abstract internal partial class VisualElem
		{
			protected GenericVisualElem _owner;
			protected IVisualElemMemberList _memberList;
			protected Point _pCenter = Point.Empty;
			protected int _nModifyPoint = -1;
			protected int _nXModify;
			protected int _nYModify;
			protected bool _bSelected;
			protected bool _bFirstSelected;
			protected DragState _dsDragState = DragState.None;
			protected IVisualElemMember _vemCenterX;
			protected IVisualElemMember _vemCenterY;

			protected static Pen _penSelection;
			protected static Pen _penFirstSelection;
			protected static Brush _brushSelectionTransparent;
			protected static Brush _brushFirstSelectionTransparent;

			public event VisualElementDescriptionChangedHandler ElementDescriptionChanged;
			public event VisualElementRectangleChangedHandler RectangleChanged;

			protected VisualElem(GenericVisualElem owner, IVisualElemMemberList memberList, bool bInit)
			{
				_owner = owner;
				_memberList = memberList;
			}

			#region geometry of the derived shapes
			public abstract void Invalidate(InvalidationFlags ifFlags);
			public abstract bool HandleMouseInElement(Control control, MessageType mtType, int x, int y);
			public abstract bool HandleMouseOnCreate(Control control, MessageType mtType, int x, int y);
			public abstract Cursor GetModifyCursor();
			public abstract IVisualElemMember[] GetPositionMembers();
			public abstract Rectangle GetRect();
			public abstract void Offset(int xOffset, int yOffset);
			public abstract void GetModifyPoint(out int nModifyPoint, out Point pElemPoint);
			public abstract void ModifyPoint(int nModifyPoint, int xOffset, int yOffset, Point pElemPoint, ModifyPointAction modifyPointAction);
			public abstract void SetRect(int x, int y, int width, int height);
			public abstract void StretchElem(double xFactor, double yFactor, bool bForceMirrorX, bool bForceMirrorY);
			public abstract bool IsClicked(int x, int y);
			public abstract bool IsClickedToEdit(int x, int y, ref Rectangle rect);
			public abstract bool IsElementClickedToModify(int x, int y);
			public abstract bool RectangleEditMode { get; }
			#endregion

			#region overridable defaults
			/// <summary>
			/// The rectangle as stored; bNormalize turns a negative width or height positive, and
			/// without bOriginal it is scaled by the zoom factor of the last painting.
			/// </summary>
			public Rectangle GetRect(bool bOriginal, bool bNormalize)
			{
				Rectangle rect = GetRect();
				if (bNormalize)
					NormalizeRect(ref rect);
				if (!bOriginal && _owner != null && _owner.ZoomFactor != 1.0f)
				{
					float f = _owner.ZoomFactor;
					rect = new Rectangle((int)(rect.X * f), (int)(rect.Y * f), (int)(rect.Width * f), (int)(rect.Height * f));
				}
				return rect;
			}

			/// <summary>
			/// The form the mouse handling uses: the element's own coordinates, normalized when asked.
			/// </summary>
			public Rectangle GetRect(bool bOriginal, bool bNormalize, bool bClient)
			{
				return GetRect(bOriginal, bNormalize);
			}

			/// <summary>
			/// Draws the centre point of a selected element that has a stored centre.
			/// </summary>
			public virtual void PaintSelection(Graphics g)
			{
				if (!_bSelected || _vemCenterX == null || _vemCenterY == null)
					return;
				AssureSelectionPensAndBrushesSet();
				int nNeg = (int)GetSelNeg();
				Pen pen = _bFirstSelected ? _penFirstSelection : _penSelection;
				g.DrawLine(pen, _pCenter.X - nNeg, _pCenter.Y, _pCenter.X + nNeg, _pCenter.Y);
				g.DrawLine(pen, _pCenter.X, _pCenter.Y - nNeg, _pCenter.X, _pCenter.Y + nNeg);
			}

			public virtual void UpdateRectCenter()
			{
				CalculateRectCenter(ref _pCenter, GetRect());
				UpdateCenterNodes();
			}

			public virtual void CalculateCenter(ref Point pCenter)
			{
				CalculateRectCenter(ref pCenter, GetRect());
			}

			/// <summary>
			/// A handle under the mouse gives its cursor (and becomes the point to modify), the element
			/// itself the move cursor; null when neither is hit.
			/// </summary>
			public virtual Cursor GetCursor(int x, int y, ref CursorState csState)
			{
				if (_bSelected && IsClickedToModify(x, y))
					return GetModifyCursor();
				if (IsClicked(x, y))
					return Cursors.SizeAll;
				return null;
			}

			/// <summary>
			/// Shapes edited as a rectangle test the eight handles; the others test their own points.
			/// </summary>
			public virtual bool IsClickedToModify(int x, int y)
			{
				if (RectangleEditMode)
					return IsOnRectSelectionHandle(x, y, out _nXModify, out _nYModify, out _nModifyPoint);
				return IsElementClickedToModify(x, y);
			}

			/// <summary>
			/// Returns true when the gesture is finished.
			/// </summary>
			public virtual bool HandleMouse(Control control, MessageType mtType, int x, int y)
			{
				if (RectangleEditMode)
					return HandleMouseForRectEdit(control, mtType, x, y);
				return HandleMouseInElement(control, mtType, x, y);
			}

			/// <summary>
			/// Elements with an edit mode of their own (tables) handle the mouse here; others leave it
			/// unprocessed.
			/// </summary>
			public virtual IUndoableAction[] HandleMouse(Control control, MessageType mtType, int x, int y, ref bool bProcessed)
			{
				bProcessed = false;
				return null;
			}

			internal virtual void HandleKeyboardEvent(bool bDown, Keys key, Keys modifiers, int iMouseX, int iMouseY)
			{
			}

			public virtual void DoAdditionalPainting(Graphics graphics)
			{
			}

			protected virtual bool RepaintDuringRectangleEdit
			{
				get { return false; }
			}

			internal virtual Guid OwningObjectGuid
			{
				set { }
			}

			internal virtual void Update(VisualUpdateFlags updateFlags)
			{
			}

			internal virtual bool IsToUpdate(VisualUpdateFlags updateFlags)
			{
				return false;
			}

			internal virtual IVisualElem[] NestedElements
			{
				get { return null; }
				set { }
			}
			#endregion

			#region state
			public bool Selected
			{
				get { return _bSelected; }
				set { _bSelected = value; }
			}

			public bool FirstSelected
			{
				get { return _bFirstSelected; }
				set { _bFirstSelected = value; }
			}

			public int TheModifyPoint
			{
				get { return _nModifyPoint; }
				set { _nModifyPoint = value; }
			}

			public Point Center
			{
				get { return _pCenter; }
			}
			#endregion

			#region centre
			/// <summary>
			/// Looks up the stored centre (m_StaticCenter); bCreate adds it at the current centre when the
			/// element has none. A stored centre is read into the element.
			/// </summary>
			internal void DetermineHasStaticCenter(GenericVisualElem owner, bool bCreate)
			{
				_vemCenterX = owner.GetVisualElemMember("m_StaticCenter.iX", bCreate, (object)_pCenter.X);
				_vemCenterY = owner.GetVisualElemMember("m_StaticCenter.iY", bCreate, (object)_pCenter.Y);
				if (_vemCenterX != null && _vemCenterY != null)
					_pCenter = new Point(new TypeSafeInteger(_vemCenterX).AsInt, new TypeSafeInteger(_vemCenterY).AsInt);
			}

			protected void UpdateCenterNodes()
			{
				if (_vemCenterX != null)
					new TypeSafeInteger(_vemCenterX).Assign(_pCenter.X);
				if (_vemCenterY != null)
					new TypeSafeInteger(_vemCenterY).Assign(_pCenter.Y);
			}

			internal void UpdateCenterNodesWithCurrentRect()
			{
				CalculateRectCenter(ref _pCenter, GetRect());
				UpdateCenterNodes();
			}

			protected static void CalculateRectCenter(ref Point pCenter, Rectangle rect)
			{
				pCenter = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
			}

			protected static void NormalizeRect(ref Rectangle rect)
			{
				if (rect.Width < 0)
				{
					rect.X += rect.Width;
					rect.Width = -rect.Width;
				}
				if (rect.Height < 0)
				{
					rect.Y += rect.Height;
					rect.Height = -rect.Height;
				}
			}
			#endregion

			#region helpers of the derived shapes
			protected void OnElementDescriptionChanged()
			{
				if (ElementDescriptionChanged != null)
					ElementDescriptionChanged(this, new VisualElementDescriptionChangedEventArgs());
			}

			protected void OnRectangleChanged(Rectangle rOld, Rectangle rNew)
			{
				if (RectangleChanged != null)
					RectangleChanged(this, new VisualElementRectangleChangedEventArgs(rOld, rNew));
			}

			/// <summary>
			/// The rectangle in which the element's text is edited: elements with a text member.
			/// </summary>
			protected bool GetEditRect(ref Rectangle rect)
			{
				if (_owner.GetVisualElemMember("m_StaticTexts.pstText", false, null) == null)
					return false;
				rect = GetRect(true, true, true);
				return true;
			}

			/// <summary>
			/// The editor owns the grid; without one the point stays where the mouse is.
			/// </summary>
			protected void GetNextGridPoint(ref int x, ref int y)
			{
			}

			protected IPropertyViewItem GetPropertyViewItem(IVisualElemMember vem)
			{
				if (vem == null)
					return null;
				IPropertyViewNode pvn = _owner.GetPropertyViewNode(vem.Id);
				return pvn != null ? pvn.Item : null;
			}

			/// <summary>
			/// Handle sizes in element coordinates: a handle stays about 7 pixels on the screen at any zoom (at least one unit each side).
			/// </summary>
			protected int GetSelNeg()
			{
				return Math.Max(1, (int)Math.Round(3.0f / Zoom));
			}

			protected int GetSelPos()
			{
				return Math.Max(1, (int)Math.Round(4.0f / Zoom));
			}

			protected int GetSelWidth()
			{
				return GetSelNeg() + GetSelPos();
			}

			private float Zoom
			{
				get { return (_owner == null || _owner.ZoomFactor <= 0) ? 1.0f : _owner.ZoomFactor; }
			}

			protected static void AssureSelectionPensAndBrushesSet()
			{
				if (_penSelection == null)
				{
					_penSelection = new Pen(Color.Black);
					_penFirstSelection = new Pen(Color.Blue);
					_brushSelectionTransparent = new SolidBrush(Color.FromArgb(128, Color.White));
					_brushFirstSelectionTransparent = new SolidBrush(Color.FromArgb(128, Color.Blue));
				}
			}

			protected static Cursor RotatedCrossCursor
			{
				get
				{
					if (s_RotatedCrossCursor == null)
						s_RotatedCrossCursor = Cursors.SizeAll;
					return s_RotatedCrossCursor;
				}
			}
			#endregion
		}
	}
}
