/*
 * Links an SFC implementation object to a GfxEdControl and holds what drawing its cells needs:
 * shared colors, cell attribute sets with their fonts, grid and layout sizes, and an id-to-cell
 * index kept beside the control's cell tree. The constructor hooks the control's KeyDown event and
 * its neighbor lookup, then calls UpdateProperties, which fills the attributes and measures the
 * grid from the control's Graphics. SetObject later attaches the project handle, object guid and
 * implementation. The same class keeps the drag-and-drop context: the dragged toolbox item, the
 * drop point in canvas coordinates and the hovered cell. Colors and the IEC converter are static,
 * so all adapters share the values set by the latest UpdateProperties call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.SFCObject;
using DialogResult = System.Windows.Forms.DialogResult;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.SFCEditor
{
	public class SFCGfxAdapter
	{
	#region Private Fields
		
		GfxEdControl _control;
		
		ISFCImplementationObject _implObj;
		
		int _nGridSize;
		int _nPixelSize;
		int _nStepHeight;
		int _nStepWidth;
		int _nActioWidth;
		int _nQualifierWidth;
		int _nPropertyWidth;
		
		/// <summary>
		/// Nesting depth of BeginUpdate and EndUpdate; the control itself is suspended and resumed
		/// only at the outermost level.
		/// </summary>
		int _nUpdate;
		/// <summary>
		/// Stays -1 until SetObject supplies a project handle.
		/// </summary>
		int _nProjectHandle = -1;
		Guid _objectGuid;
		bool _bPrintMode;
		
		/// <summary>
		/// Maps each cell's Tag, cast to long, to the cell, for both top-level and nested cells;
		/// AddCell and RemoveCell keep it in step with the control's tree, and GetCell reads it.
		/// </summary>
		LDictionary<long, GfxCell> _cells = new LDictionary<long,GfxCell>();
		GfxCellAttributes _operandTextAttrs = new GfxCellAttributes();
		GfxCellAttributes _propertyTextAttrs = new GfxCellAttributes();
		GfxCellAttributes _connectionAttrs = new GfxCellAttributes();
		GfxCellAttributes _stepTextAttrs = new GfxCellAttributes();
		GfxCellAttributes _stepBoxAttrs = new GfxCellAttributes();
		GfxCellAttributes _booleanLiteralAttrs = new GfxCellAttributes();
		GfxCellAttributes _errorTextAttrs = new GfxCellAttributes();
		/// <summary>
		/// Fonts that the attribute sets currently reference, kept so that UpdateProperties can
		/// dispose them once replacements are installed.
		/// </summary>
		Font _orgFont;
		Font _boldFont;
		Font _boldStrikedFont;
		
		/// <summary>
		/// Static, so every adapter shares them and each UpdateProperties call overwrites them.
		/// </summary>
		static Color			s_selectionFaceColor;
		static Color			s_textColor;
		static Color			s_faceColor;
		static Color			s_backColor;
		static Color			s_onlineActiveColor;
		static Color			s_onlineInvalidColor;
		static Color			s_errorTextColor;

		static PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC s_converterToIEC;
	#endregion
		
	#region Constructors
		

		/// <summary>
		/// The control must be assigned before UpdateProperties runs, because grid and pixel sizes
		/// are measured only when Control is not null.
		/// </summary>
		public SFCGfxAdapter(GfxEdControl control, bool bPrintMode)
		{
			_bPrintMode = bPrintMode;

			_control = control;
			_control.KeyDown += new KeyEventHandler(OnControlKeyDown);
			_control.NeighborCellHandler = new NeighborCellHandler(MyNeighborCellHandler);
			
			UpdateProperties();
		}
		
	#endregion
	
	#region Public Methods
		
		public ISFCImplementationObject Implementation
		{
			get { return _implObj; }
		}
		
		public bool PrintMode
		{
			get { return _bPrintMode; }
		}
		
		/// <summary>
		/// Only records the three values; no cell is built or redrawn here.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid, ISFCImplementationObject implObj)
		{
			this._implObj = implObj;
			this._nProjectHandle = nProjectHandle;
			this._objectGuid = objectGuid;
		}
		
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}
		
		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}
				
		public static Color SelectionFaceColor
		{
			get { return s_selectionFaceColor; }
		}
		
		/// <summary>
		/// Computed on each read by darkening the selection face color.
		/// </summary>
		public static Color SelectionLineColor
		{
			get { return ControlPaint.Dark(SelectionFaceColor); }
		}
		
		public static Color OnlineActiveColor
		{
			get { return s_onlineActiveColor; }
		}

		public static Color OnlineInvalidColor
		{
			get { return s_onlineInvalidColor; }
		}

		public static Color TextColor
		{
			get { return s_textColor; }
		}

		public static Color ErrorTextColor
		{
			get { return s_errorTextColor; }
		}

		public static Color LineColor
		{
			get { return ControlPaint.Dark(FaceColor); }
		}
		
		public static Color FaceColor
		{
			get { return s_faceColor; }
		}
		
		public static Color BackColor
		{
			get { return s_backColor; }
		}
		
		public static PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC ConverterToIec 
		{ 
			get { return s_converterToIEC; } 
		}
		
		public GfxCellAttributes PropertyTextAttrs
		{
			get { return _propertyTextAttrs; }
		}
		
		public GfxCellAttributes OperandTextAttrs
		{
			get { return _operandTextAttrs; }
		}
		
		public GfxCellAttributes BooleanLiteral
		{
			get { return _booleanLiteralAttrs; }
		}
		
		public GfxCellAttributes StepTextAttrs
		{
			get { return _stepTextAttrs; }
		}
		
		public GfxCellAttributes StepBoxAttrs
		{
			get { return _stepBoxAttrs; }
		}
				
		public GfxCellAttributes ConnectionAttrs
		{
			get { return _connectionAttrs; }
		}
		
		public GfxCellAttributes ErrorTextAttrs
		{
			get { return _errorTextAttrs; }
		}
		
		public int GridSize
		{
			get { return _nGridSize; }
		}
		
		public int PixelSize
		{
			get { return _nPixelSize; }
		}
		
		public int StepHeight
		{
			get { return _nStepHeight; }
		}
		
		public int StepWidth
		{
			get { return _nStepWidth; }
		}
		
		public int QualifierWidth
		{
			get { return _nQualifierWidth; }			
		}
		
		public int ActionWidth
		{
			get { return _nActioWidth; }
		}
		
		public int PropertyWidth
		{
			get { return _nPropertyWidth; }
		}
						
		public GfxEdControl Control
		{
			get { return _control; }
		}
		
		public bool DebugMode
		{
			get { return false; }
		}
		
		/// <summary>
		/// Nested calls are counted and only the first one reaches the control; a negative counter
		/// is reset to 0 first. Example: Begin, Begin, End leaves the counter at 1 with the control
		/// still suspended.
		/// </summary>
		public void BeginUpdate()
		{
			if (_nUpdate <= 0)
			{
				Control.BeginUpdate();
				_nUpdate = 0;
			}
			_nUpdate++;
		}
		
		/// <summary>
		/// The control resumes only when the counter reaches exactly 0.
		/// </summary>
		public void EndUpdate()
		{
			_nUpdate--;
			if (_nUpdate == 0)
			{
				Control.EndUpdate();
			}
		}
		
		public void Save(bool bCommit)
		{
			EndEdit(bCommit);
		}
		
		/// <summary>
		/// Acts only on selected SFCTextCell instances and passes them the negation, so committing
		/// sends false to SFCTextCell.EndEdit.
		/// </summary>
		public void EndEdit(bool bCommit)
		{
			foreach (GfxCell c in _control.SelectedCells)
			{
				if (c is SFCTextCell)
					((SFCTextCell)c).EndEdit(!bCommit);
			}
		}
		
		/// <summary>
		/// Rebuilds colors, attribute sets, fonts, layout sizes, grid metrics and the IEC converter
		/// from the current options, and can be called again after options change.
		/// </summary>
		public void UpdateProperties()
		{
			s_selectionFaceColor = Color.FromArgb(247, 226, 234);
			s_textColor = Color.Black;
			s_faceColor = Color.FromArgb(226, 234, 247);
			s_backColor = Color.Transparent;
			s_onlineActiveColor = Color.Blue;
			s_onlineInvalidColor = Color.DarkGray;
			s_errorTextColor = Color.Red;

			Font orgFont = new Font(TextOptionsHelper.Font, TextOptionsHelper.FontSize);
			_operandTextAttrs.Define(StandardCellAttributes.FORE_COLOR, TextColor);
			_operandTextAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_operandTextAttrs.Define(StandardCellAttributes.FONT, orgFont);
			
			// Property text is drawn in a much lighter shade of the text color.
			_propertyTextAttrs.Define(StandardCellAttributes.FORE_COLOR, ControlPaint.LightLight(TextColor));
			_propertyTextAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_propertyTextAttrs.Define(StandardCellAttributes.FONT, orgFont);
			
			_connectionAttrs.Define(StandardCellAttributes.FORE_COLOR, FaceColor);
			_connectionAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_connectionAttrs.Define(StandardCellAttributes.FONT, orgFont);			

			_stepBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, FaceColor);
			_stepBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_stepBoxAttrs.Define(StandardCellAttributes.FONT, orgFont);
			
			_booleanLiteralAttrs.Define(StandardCellAttributes.FORE_COLOR, TextOptionsHelper.BooleanForegroundColor);
			_booleanLiteralAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_booleanLiteralAttrs.Define(StandardCellAttributes.FONT, orgFont);
			
			Font boldFont = new Font(orgFont.FontFamily, orgFont.Size, orgFont.Style | FontStyle.Bold);
			_stepTextAttrs.Define(StandardCellAttributes.FORE_COLOR, TextColor);
			_stepTextAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_stepTextAttrs.Define(StandardCellAttributes.FONT, boldFont);
						
			Font boldStrikedFont = new Font(orgFont.FontFamily, orgFont.Size, orgFont.Style | FontStyle.Bold | FontStyle.Strikeout);
			_errorTextAttrs. Define(StandardCellAttributes.FORE_COLOR, ErrorTextColor);
			_errorTextAttrs.Define(StandardCellAttributes.BACK_COLOR, BackColor);
			_errorTextAttrs.Define(StandardCellAttributes.FONT, boldStrikedFont);
			// The old fonts are disposed only after every attribute set has been given the new
			// ones, so no set still points to a disposed font.
			if (_orgFont != null)
				_orgFont.Dispose();
			if (_boldFont != null)
				_boldFont.Dispose();
			if (_boldStrikedFont != null)
				_boldStrikedFont.Dispose();
			_orgFont = orgFont;
			_boldFont = boldFont;
			_boldStrikedFont = boldStrikedFont;
			
			_nStepHeight = OptionsHelper.StepHeight;
			_nStepWidth = OptionsHelper.StepWidth;
			_nQualifierWidth = OptionsHelper.QualifierWidth;
			_nActioWidth = OptionsHelper.ActionWidth;
			_nPropertyWidth = OptionsHelper.PropertyWidth;

			// Without a control the grid and pixel sizes keep their previous values, which are 0
			// on the first call.
			if (Control != null)
			{
				using (Graphics g = Control.CreateGraphics())
				{
					// In print mode measurements come out in tenths of a millimeter instead of
					// device units.
					if (PrintMode)
					{
						g.PageUnit = GraphicsUnit.Millimeter;
						g.PageScale = 1f/10;
					}
					

					// The grid is the height of a sample line of letters, digits and underscore
					// plus 2, and a pixel is a ninth of that, at least 1. Example: height 16 gives
					// grid 18 and pixel 2; grid 8 gives pixel 1.
					_nGridSize = g.MeasureString("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_", orgFont).ToSize().Height + 2;
					_nPixelSize = Math.Max(_nGridSize / 9, 1);
				}
			}

			// The watch display mode option is cast to the language model's DisplayMode before the
			// converter is requested.
			s_converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true,true, (PELTELOR.ElreVia.Core.LanguageModel.DisplayMode)WatchOptionsHelper.DisplayMode);
		}
		
		/// <summary>
		/// Clears both the control's top-level cells and the id index; nested cells go with their
		/// parents.
		/// </summary>
		public void ClearCells()
		{
			Control.Cells.Clear();
			_cells.Clear();
		}
		
		/// <summary>
		/// Tag must hold a boxed long or the cast throws; an id already in the index is
		/// overwritten, while the cell is still added to the control.
		/// </summary>
		public void AddCell(GfxCell cell)
		{
			_cells[(long)cell.Tag] = cell;
			Control.Cells.Add(cell);
		}

		public void AddCell(GfxCell parent, GfxCell cell)
		{
			_cells[(long)cell.Tag] = cell;
			parent.Cells.Add(cell);
		}
		
		/// <summary>
		/// Children are removed first, last to first, so removals do not shift the indexes still to
		/// visit; then the cell's id leaves the index and the cell leaves the control's top-level
		/// list.
		/// </summary>
		public void RemoveCell(GfxCell cell)
		{
			for (int nIndex = cell.Cells.Count - 1; nIndex >= 0; nIndex--)
				RemoveCell(cell, cell.Cells[nIndex]);
				
			if (_cells.ContainsKey((long)cell.Tag))
				_cells.Remove((long)cell.Tag);
			Control.Cells.Remove(cell);
		}
		
		/// <summary>
		/// Same depth-first removal as the one-argument form, but the cell is detached from
		/// parent.Cells.
		/// </summary>
		public void RemoveCell(GfxCell parent, GfxCell cell)
		{
			for (int nIndex = cell.Cells.Count - 1; nIndex >= 0; nIndex--)
				RemoveCell(cell, cell.Cells[nIndex]);
				
			if (_cells.ContainsKey((long)cell.Tag))
				_cells.Remove((long)cell.Tag);
			parent.Cells.Remove(cell);
		}
		
		/// <summary>
		/// Null when no cell is indexed under the id.
		/// </summary>
		public GfxCell GetCell(long lId)
		{
			GfxCell c;
			if (_cells.TryGetValue(lId, out c))
				return c;
			else
				return null;
		}

		/// <summary>
		/// Refresh SFCCell of changed IOnlineVarRef2 if exists.
		/// </summary>
		void OnOnlineVarRefChanged(IOnlineVarRef varRef)
		{
			// Only IOnlineVarRef2 carries a Tag; the cell is refreshed only when that Tag is an
			// SFCCell, and any other change is ignored.
			if (varRef is IOnlineVarRef2)
			{
				SFCCell cell = ((IOnlineVarRef2)varRef).Tag as SFCCell;
				if (cell != null)
					cell.Refresh();
			}
		}

		public OnlineVarRefEventHandler OnlineVarRefChanged
		{
			get { return new OnlineVarRefEventHandler(OnOnlineVarRefChanged); }
		}

		void OnControlKeyDown(object sender, KeyEventArgs e)
		{
			System.Windows.Forms.Keys kc = e.KeyCode;
			switch (kc)
			{
				case Keys.Return:
				case Keys.Space:
					// Return or Space start editing only when the focused cell is a text cell.
					SFCTextCell textCell = _control.FocusedCell as SFCTextCell;
					if (textCell != null)
						textCell.BeginEdit();
					break;
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
					// Alt asks for the alternative neighbor; navigation starts from the first
					// selected cell, or from null when nothing is selected.
					bool bAlternative = (e.Modifiers & Keys.Alt) == Keys.Alt;
					GfxCell focusedCell = _control.SelectedCells.Count > 0 ? _control.SelectedCells[0] : null;
					GfxCell neighborCell = null;
					switch (e.KeyCode)
					{
						case Keys.Left:
							neighborCell = _control.GetSelectableLeftNeighborCell(focusedCell, bAlternative);
							break;
						case Keys.Up:
							neighborCell = _control.GetSelectableTopNeighborCell(focusedCell, bAlternative);
							break;
						case Keys.Right:
							neighborCell = _control.GetSelectableRightNeighborCell(focusedCell, bAlternative);
							break;
						case Keys.Down:
							neighborCell = _control.GetSelectableBottomNeighborCell(focusedCell, bAlternative);
							break;
					}
					// A found neighbor becomes the only selected cell, takes focus and is scrolled
					// into view; with no neighbor the selection stays as it was.
					if (neighborCell != null)
					{
						_control.DeselectAll();
						neighborCell.Selected = true;
						_control.FocusedCell = neighborCell;
						_control.EnsureVisible(neighborCell);
					}
					break;
				// Paging and Home/End keys are caught but do nothing.
				case Keys.Prior:			// pageup
				case Keys.Next:				// pagedown
				case Keys.End:
				case Keys.Home:
					break;
			}
		}
		
		GfxCell MyNeighborCellHandler(GfxCell cell, GfxDirection direction, bool bAlternative)
		{
			// Only SFCCell instances know their neighbors; null or any other cell yields null.
			if (cell != null && cell is SFCCell)
				return ((SFCCell)cell).GetNeighborCell(direction, bAlternative);
			
			return null;
		}
		#endregion


		#region SFC Drag&Drop support methods



		/// <summary>
		/// return the currently dragged toolbox item (or null)
		/// </summary>
		public object DraggedObject
		{
			get { return _draggedObject; }
		}

		/// <summary>
		/// return the drop position in logical coordinates
		/// </summary>
		public Point DropPoint
		{
			get { return _dragPoint; }
		}

		/// <summary>
		/// Return toolbox item:
		///  - corresponding to object in data object
		///  - otherwise: null
		/// </summary>
		/// <param name="dataObject">object holding the data being dragged    </param>
		/// <param name="toolBoxItems">list of toolbox items.    </param>
		public IToolBoxItem ToolBoxItemFromDataObject(IDataObject dataObject, IToolBoxItem[] toolBoxItems )
		{
			// The first item whose runtime type is present in the data wins, so list order decides
			// ties; null data or no match returns null.
			if(dataObject != null)
			{
				foreach (IToolBoxItem pItem in toolBoxItems)
				{
					if (dataObject.GetDataPresent(pItem.GetType()))
					{
						return pItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// set context for drop operation
		/// Drop operation effect is set in e.Effect parameter
		/// </summary>
		/// <param name="e">DragEventArgs or NULL pointer    </param>
		/// <param name="toolBoxItems">list of toolbox items.    </param>
		public void SetDropContext(DragEventArgs e, IToolBoxItem[] toolBoxItems)
		{
			// nothing hovered in non-NULL case
			_cellHoveredSpecial = null;

			if (e != null)
			{
				//when dragging an item to the gfxEditControl,
				IDataObject dataObject = e.Data;

				// transform screen point to logical coordinates
				Point pt = Control.PointToCanvas(Control.PointToClient(new Point(e.X, e.Y)));
				// Screen coordinates from the event go to client, then canvas coordinates before
				// being stored as the drop point.
				_dragPoint = pt; 

				// dragged data object corresponding to toolbox item
				IToolBoxItem pSFCToolBoxItem = ToolBoxItemFromDataObject(e.Data, toolBoxItems);
				if (_draggedObject != pSFCToolBoxItem)
				{
					_draggedObject = pSFCToolBoxItem;
				}

				// Walks the whole cell tree; any drop cell that accepts the item at pt sets Copy,
				// otherwise e.Effect stays as the caller left it.
				SetDropContextForEmbeddedCells(_control.Cells, e, pSFCToolBoxItem, pt);
			}
			else
			{
				// A null argument clears the dragged item and the hovered cell, ending the drag
				// context.
				_draggedObject = null;
				_cellHoveredSpecial = null;
			}
		}

		/// <summary>
		/// Sets the copy effect if the dragged toolbox item can be dropped on the cell at point p
		/// </summary>
		void SetDropContextForCell(ISFCDropCell dropCell, DragEventArgs e, object draggedObject, Point p)
		{
			// Copy only when the cell reports a position other than Pos.None and the dragged
			// object is a toolbox item; a refusal never clears an effect set by another cell.
			if (dropCell.GetDropPosition(draggedObject, p) != Pos.None &&
				draggedObject is IToolBoxItem)
			{
				e.Effect = DragDropEffects.Copy;
			}			
		}

		/// <summary>
		/// Recursive depth-first walk; a cell can be both a drop cell and a container, so both
		/// checks run on it.
		/// </summary>
		void SetDropContextForEmbeddedCells(GfxCellCollection cells, DragEventArgs e, object draggedObject, Point p)
		{
			foreach (GfxCell cell in cells)
			{
				ISFCDropCell dropCell = cell as ISFCDropCell;
				if (dropCell != null)
					SetDropContextForCell(dropCell, e, draggedObject, p);
				if (cell.Cells.Count > 0)
					SetDropContextForEmbeddedCells(cell.Cells, e, draggedObject, p);
			}
		}

		/// <summary>
		/// Get cell (e.g. step or transition) to which the context menu for an insert command shoud apply
		/// </summary>
		public SFCCell HoveredSpecialCell
		{
			get { return _cellHoveredSpecial; }
			set { _cellHoveredSpecial = value; }
		}

		/// <summary>
		/// These three properties are only stored here; nothing in this class reads or writes them.
		/// </summary>
		public ISFCDropCell HangingDropStartCell
		{
			get;
			set;
		}
		public Pos HangingDropStartPos
		{
			get;
			set;
		}
		public IToolBoxItem HangingDropItem
		{
			get;
			set;
		}
		
		#endregion



		#region Private Fields (drag and drop)


		object _draggedObject;
		Point _dragPoint;

		/// <summary>
		/// Reset on every SetDropContext call; otherwise changed only through HoveredSpecialCell.
		/// </summary>
		SFCCell _cellHoveredSpecial;


		#endregion  // Private Fields

	}
}
