/*
 * Shows one side, left or right, of a comparison between two SFC charts. The SFC object is drawn
 * in a graphics editor, and the user can zoom into macros and select elements by their index in
 * the diff. Use it in this order: call SetObject, then UpdateContent with an SFCDiff.
 * UpdateContent rebuilds the cells of the current segment through a cell-generating visitor. It
 * then lays them out with SFCComparisingCellLayouter, which records per-element heights on a first
 * pass and, when given those heights, aligns and marks cells by diff and accept state. The file
 * also defines a shared SFC toolbox category and a base toolbox item whose equality depends only
 * on Name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// A user control that hosts a GfxEdControl inside an InfoBarControl. The bLeft flag passed at
    /// construction decides which side of the SFCDiff this viewer reads when it marks cells, looks
    /// up diff indices and builds the segment header.
    /// </summary>
    public class SFCViewer : UserControl
    {
        /// <summary>
        /// Property view that is told to UpdateModel and is then released when the window handle is
        /// destroyed.
        /// </summary>
        private IPropertyView _propertyView;
        /// <summary>
        /// The SFC model that supplies elements, the root segment, parent links, element paths and
        /// the IDVOID sentinel id.
        /// </summary>
        private ISFCImplementationObject _implObj;
        private SFCGfxAdapter _adapter;
        /// <summary>
        /// Id of the segment being displayed. It stays -1 until UpdateContent or DisplaySegment
        /// sets it. It is compared against IDVOID, so it may hold a real id, IDVOID or -1.
        /// </summary>
        private long _lCurrentSegment = -1;

        /// <summary>
        /// Header panel around the editor; its header text shows the element path only while a
        /// nested macro segment is displayed.
        /// </summary>
        InfoBarControl _headerPanel = new InfoBarControl();
        private int _nProjectHandle;
        private Guid _objectGuid;
        private EventHandler _ehDblClick;
        /// <summary>
        /// True when this viewer shows the left side of the comparison; it picks the left or right
        /// lookups in SFCDiff.
        /// </summary>
        private bool _bLeft;
        /// <summary>
        /// Diff set by UpdateContent. DisplaySegment and SelectedElement dereference it, so
        /// UpdateContent must run before those are used.
        /// </summary>
        private SFCDiff _sfcDiff;
        /// <summary>
        /// Height dictionary produced by the most recent LayoutCells call; exposed through Heights.
        /// </summary>
        private LDictionary<int, HeightInfo> _heights;
        private System.ComponentModel.IContainer components = null;
        private GfxEdControl _gfxEdControl;
        /// <summary>
        /// The order matters here. InitializeComponent must create _gfxEdControl before the adapter
        /// wraps it. Controls.Clear then removes the editor that InitializeComponent added directly
        /// to this control, so the editor ends up hosted only inside the header panel.
        /// </summary>
        public SFCViewer(bool bLeft)
        {
            InitializeComponent();
            this._adapter = new SFCGfxAdapter(this._gfxEdControl, false);
            this._ehDblClick = new EventHandler(this.OnCellDoubleClick);
            this._headerPanel.HeaderVisible = false;
            this._headerPanel.ContentControl = this._gfxEdControl;
            this._headerPanel.Dock = DockStyle.Fill;
            this._bLeft = bLeft;
            this.Controls.Clear();
            this.Controls.Add(_headerPanel);
        }
        #region sfc support methods

        /// <summary>
        /// Returns null when the adapter has no cell for the id or the cell is not an SFCCell.
        /// </summary>
        internal SFCCell GetCell(long id)
        {
            return _adapter.GetCell(id) as SFCCell;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated (e);

            IPropertyView pw = _propertyView;

        }
        /// <summary>
        /// The field is cleared before UpdateModel is called, so a later handle destruction finds
        /// null and does nothing.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed (e);
            if(_propertyView != null)
            {
                IPropertyView pw = _propertyView;
                _propertyView = null;
                pw.UpdateModel();
            }
        }
        /// <summary>
        /// Only stores the object and forwards it to the adapter; nothing is drawn. It does not
        /// reset _lCurrentSegment, so UpdateContent must follow to build and lay out cells.
        /// </summary>
        public void SetObject(int nProjectHandle, Guid objectGuid, ISFCImplementationObject implObj)
        {
            this._implObj = implObj;
            this._nProjectHandle = nProjectHandle;
            this._objectGuid = objectGuid;
            this._adapter.SetObject(nProjectHandle, objectGuid, implObj);

        }
		#endregion
        /// <summary>
        /// recreates and laysout the existing cells due to changed objects
        /// </summary>
        internal void UpdateContent(SFCDiff sfcDiff)
        {
            // The displayed segment is kept across refreshes; only an IDVOID value is replaced by
            // the root's id. With no object, the segment becomes -1.
            if (this._implObj != null)
            {
                if (this._lCurrentSegment == this._implObj.IDVOID)
                {
                    this._lCurrentSegment = this._implObj.Root.Id;
                }
            }
            else
            {
                this._lCurrentSegment = -1;
            }
            this._sfcDiff = sfcDiff;
            RefreshEditorContent(true);
        }
        /// <summary>
        /// With bReset true, all cells are rebuilt for the current segment before layout. Layout is
        /// always run with null heights, which makes it a first pass that records heights instead
        /// of aligning to them.
        /// </summary>
        internal void RefreshEditorContent(bool bReset)
        {
            try
            {
                if (bReset)
                {
                    this.UpdateCells(CurrentSegment, false, true);
                }
                this.LayoutCells(null);
            }
            catch
            {
            }

        }
		/// <summary>
		/// recreates or removes the cells for the given element and its sub-elements
		/// </summary>
		internal void UpdateCells(ISFCElement element, bool bRemove, bool bReset)
		{
            // The remover visits the element and its sub-elements and takes their cells off the
            // adapter.
            if (bRemove)
            {
                SFCCellRemover remover = new SFCCellRemover(this._adapter);
                element.Accept(remover);
            }
            else
            {
                // The generator attaches _ehDblClick to the cells it creates, which lets a
                // double-click on a macro cell zoom into it.
                SFCCellGenerator generator = new SFCCellGenerator(this._adapter, null, _ehDblClick);
                if (bReset)
                {
                    // Clearing before the visit leaves only the cells of the given element's tree
                    // on the adapter.
                    this._adapter.ClearCells();
                }
                element.Accept(generator);
            }
		}


        /// <summary>
        /// do layout for current selected segment
        /// </summary>
        internal void LayoutCells(LDictionary<int, HeightInfo> maxHeights)
        {
            // The layouter receives a top-level flag that is true only while the root segment is
            // shown, a default online state, the read-only flag set to true, and this viewer's
            // side. A null maxHeights makes it a first pass.
            ISFCSegment segment = CurrentSegment;
            bool bActiveTransOnly = false;
            // The active-transitions-only setting is read only when the model also implements
            // ISFCImplementationObject2; otherwise it stays false.
            ISFCImplementationObject2 implObj2 = _implObj as ISFCImplementationObject2;
            if (implObj2 != null)
            {
                bActiveTransOnly = implObj2.CalcActiveTransOnly;
            }
            SFCComparisingCellLayouter layouter = new SFCComparisingCellLayouter(this._nProjectHandle, this._objectGuid, this._adapter,
                default(PELTELOR.ElreVia.OnlineUI.OnlineState), (segment == RootSegment), bActiveTransOnly, true, this._sfcDiff, this._bLeft, maxHeights);
            if (segment != null)
            {
                segment.Accept(layouter);
            }
            // The layouter's dictionary is kept: the one it built on a first pass, or the one
            // passed in.
            this._heights = layouter.Heights;
        }

        /// <summary>
        /// gets the element for the current selected segment (may be root-segment)
        /// </summary>
        internal ISFCSegment CurrentSegment
        {
            get
            {
                // Yields null when there is no object, when the current id equals IDVOID, or when
                // the element for that id is not a segment.
                ISFCSegment segment = null;
                if (this._implObj != null)
                {
                    if (this._lCurrentSegment != this._implObj.IDVOID)
                    {
                        segment = this._implObj.GetElement(this._lCurrentSegment) as ISFCSegment;
                    }
                }
                return segment;
            }
        }

        /// <summary>
        /// gets the root-element
        /// </summary>
        internal ISFCSegment RootSegment
        {
            get
            {
                ISFCSegment segment = null;
                if (this._implObj != null)
                {
                    segment = this._implObj.Root;
                }
                return segment;
            }
        }
        #region zooming methods
        /// <summary>
        /// zoomes in or out
        /// </summary>
        public void ZoomMacro(bool bOut)
        {
            // Zoom out goes from a macro's inner segment to the segment that contains the macro,
            // selects and focuses the macro cell, and raises MacroNavigation with that segment's
            // id and true. Zoom in reads the focused cell's id and displays the segment of that
            // macro.
            ISFCSegment rootSegment = RootSegment;
            ISFCSegment currentSegment = CurrentSegment;
            // Any edit on the adapter is ended before DisplaySegment rebuilds the cells.
            this._adapter.EndEdit(true);
            if (bOut)
            {
                if (rootSegment != null && currentSegment != null)
                {
                    // While the root segment is shown, zooming out does nothing.
                    if (rootSegment.Id != currentSegment.Id)
                    {
                        ISFCSegment macroSegment = FindParentEditorSegment(currentSegment);
                        if (macroSegment != null)
                        {
                            // The macro that owns the current segment is its parent element; its
                            // cell is selected once the outer segment has been redrawn. Example:
                            // the root contains macro M1, which holds segment S1. While S1 is
                            // shown, the parent editor segment resolves to the root, the root is
                            // displayed, and M1's cell is focused and scrolled into view.
                            ISFCElement element = this._implObj.GetElement(currentSegment.Id);
                            ISFCMacro sfcmacro = null;
                            if (element != null)
                            {
                                sfcmacro = this._implObj.GetElement(element.IdParent) as ISFCMacro;
                            }
                            //do navigation
                            DisplaySegment(macroSegment.Id);

                            if (sfcmacro != null)
                            {
                                GfxCell cell = this._adapter.GetCell(sfcmacro.Id);
                                if (cell != null)
                                {
                                    cell.Selected = true;
                                    this._gfxEdControl.FocusedCell = cell;
                                    this._gfxEdControl.EnsureVisible(cell);
                                }
                            }
                            MacroNavigation(this,new MacroNavigationEventArgs(macroSegment.Id, true));
                        }
                    }
                }
            }
            else
            {
                if (this._gfxEdControl.FocusedCell != null)
                {
                    // GetId returns IDVOID for a cell without a long tag, which ends zooming in
                    // here.
                    long lMacroId = GetId(this._gfxEdControl.FocusedCell);
                    if (lMacroId == this._implObj.IDVOID)
                    {
                        return;					// no macro focused
                    }
                    ISFCMacro sfcmacro = this._implObj.GetElement(lMacroId) as ISFCMacro;
                    if (sfcmacro != null)
                    {
                        DisplaySegment(sfcmacro.GetSegment().Id);
                    }
                    // This event is raised for any focused id other than IDVOID, even when that
                    // element is not a macro and no segment was displayed.
                    MacroNavigation(this,new MacroNavigationEventArgs(lMacroId, bOut));
                }
            }
        }
        /// <summary>
        /// zoomes in or out
        /// </summary>
        public bool ZoomMacro(long Id, bool bOut)
        {
            ISFCSegment rootSegment = RootSegment;
            ISFCSegment currentSegment = CurrentSegment;
            bool bRet = false;
            this._adapter.EndEdit(true);
            if (bOut)
            {
                if (rootSegment != null && currentSegment != null)
                {
                    if (rootSegment.Id != currentSegment.Id)
                    {
                        ISFCSegment macroSegment = FindParentEditorSegment(currentSegment);
                        if (macroSegment != null)
                        {
                            ISFCElement element = this._implObj.GetElement(currentSegment.Id);
                            ISFCMacro sfcmacro = null;
                            if (element != null)
                            {
                                sfcmacro = this._implObj.GetElement(element.IdParent) as ISFCMacro;
                            }
                            //do navigation
                            DisplaySegment(macroSegment.Id);

                            if (sfcmacro != null)
                            {
                                GfxCell cell = this._adapter.GetCell(sfcmacro.Id);
                                if (cell != null)
                                {
                                    cell.Selected = true;
                                    this._gfxEdControl.FocusedCell = cell;
                                    this._gfxEdControl.EnsureVisible(cell);
                                }
                            }
                            bRet = true;
                        }
                    }
                }
            }
            else
            {
                ISFCMacro sfcmacro = this._implObj.GetElement(Id) as ISFCMacro;
                if (sfcmacro != null)
                {
                    DisplaySegment(sfcmacro.GetSegment().Id);
                    bRet = true;
                }
            }
            return bRet;
        }
        /// <summary>
        /// gets an id out of a cell
        /// </summary>
        private long GetId(GfxCell cell)
        {
            // Cells are tagged with their element id as a boxed long. A null tag or a tag of
            // another type makes the unboxing throw; the exception is caught and IDVOID is
            // returned.
            long lId = this._implObj.IDVOID;
            if (cell != null)
            {
                try
                {
                    lId = (long)cell.Tag;
                }
                catch
                {
                }
            }
            return lId;
        }
        /// <summary>
        /// displays, relayouts cells and moves the canvas within the given segment
        /// </summary>
        private void DisplaySegment(long idSegment)
        {
            this._lCurrentSegment = idSegment;
            this.RefreshEditorContent(true);
            ISFCSegment rootSegment = RootSegment;
            ISFCSegment currentSegment = CurrentSegment;
            // The header stays hidden while the root is shown; it appears only inside a macro
            // segment.
            if (rootSegment != null && rootSegment.Id != currentSegment.Id)
            {
                AcceptState accState;
                int nIndex = -1;
                // The diff item is looked up for the segment's parent, which is the macro, rather
                // than for the segment itself.
                IDiffItem diffItem = this._sfcDiff.GetDiffItem(this._implObj.GetElement(currentSegment.IdParent), this._bLeft, out accState, out nIndex);
				bool bAmbigious = true;
                if (diffItem != null)
                {
                    if (this._bLeft && diffItem.LeftItem == null ||
                        !this._bLeft && diffItem.RightItem == null)
                    {
                        bAmbigious = false;
                    }
                }
				// The header text is the segment's element path with " -> " between the names.
				_headerPanel.HeaderText = this._implObj.GetElementPath(currentSegment, "", " -> ");
				// When the macro's diff item has no item on this viewer's side, the path is
				// wrapped in brackets.
				if (!bAmbigious)
				{
					_headerPanel.HeaderText = " [" + _headerPanel.HeaderText + "]";
				}
                _headerPanel.HeaderVisible = true;
            }
            else
            {
                _headerPanel.HeaderVisible = false;
            }
        }

        /// <summary>
        /// Walks up the parent chain, starting at the element's parent, until it reaches a macro,
        /// and returns that macro's segment. If GetElement returns null first, or the element has
        /// no parent, the root segment is returned. Example: for step T inside segment S1 of macro
        /// M1, the walk finds S1, which is not a macro, then M1, and returns M1's segment S1.
        /// </summary>
        internal ISFCSegment GetParentEditorSegment(ISFCElement element)
        {
            if (element.IdParent != this._implObj.IDVOID)
            {
                ISFCElement parent = this._implObj.GetElement(element.IdParent);
                while (parent != null)
                {
                    ISFCMacro sfcMacro = parent as ISFCMacro;
                    if (sfcMacro != null)
                    {
                        return sfcMacro.GetSegment();
                    }
                    parent = this._implObj.GetElement(parent.IdParent);
                }
            }
            return RootSegment;
        }

        /// <summary>
        /// gets the parent segment-element for the given element
        /// </summary>
        private ISFCSegment FindParentEditorSegment(ISFCElement element)
        {
            if (element.IdParent != this._implObj.IDVOID)
            {
                ISFCMacro sfcMacro = this._implObj.GetElement(element.IdParent) as ISFCMacro;
                if (sfcMacro != null)
                {
                    return GetParentEditorSegment(sfcMacro);
                }
            }

            return RootSegment;
        }
        #endregion

        #region zooming support methods
        /// <summary>
        /// Converts between the focused cell and an index into the diff. The getter searches this
        /// viewer's side first and then the other side, and returns -1 when nothing is found. For
        /// example, a left viewer whose focused cell has id 42, found only in the right list, gets
        /// the right index.
        /// </summary>
        internal int SelectedElement
        {
            get
            {
                int index=-1;
                if(this._gfxEdControl.FocusedCell is SFCCell)
                {
                    SFCCell cell = this._gfxEdControl.FocusedCell as SFCCell;
                    long lId = cell.ItemId;
                    // An ItemId of -1 marks a cell that has no element; such a cell keeps the
                    // index at -1.
                    if (lId != -1)
                    {
                        if (this._bLeft)
                        {
                            index = this._sfcDiff.GetLeftDiffIndex(lId);
                            if (index == -1)
                            {
                                index = this._sfcDiff.GetRightDiffIndex(lId);
                            }
                        }
                        else
                        {
                            index = this._sfcDiff.GetRightDiffIndex(lId);
                            if (index == -1)
                            {
                                index = this._sfcDiff.GetLeftDiffIndex(lId);
                            }
                        }
                    }
                }
                return index;
            }
            set
            {
                // -1 clears the selection instead of selecting anything.
                if (value == -1)
                {
                    this._gfxEdControl.DeselectAll();
                    return;
                }
                // The index is resolved to this side's virtual element, and that element's id is
                // then selected.
                ISFCElement sfcElem = (this._bLeft ? this._sfcDiff.GetVirtualLeftSFCElement(value) : this._sfcDiff.GetVirtualRightSFCElement(value));
                if (sfcElem != null)
                {
                    Select(sfcElem.Id, -1);
                }
            }
        }

        /// <summary>
        /// select and scrolls the given elements id into view
        /// </summary>
        public void Select(long nPosition, int nLength)
        {
            long id;
            short stSub;
            // The position packs an element id together with a sub-index; only the id is used to
            // find the element and its cell.
            PositionHelper.SplitPosition(nPosition, out id, out stSub);
            ISFCElement element = this._implObj.GetElement(id);
            GfxCell cell = null;
            if (element != null)
            {
                try
                {
                    this._gfxEdControl.DeselectAll();
                    ISFCSegment parentSegmentElement = GetParentEditorSegment(element);
                    // When the element lives in a segment other than the one displayed, that
                    // segment is displayed first, so its cell exists before lookup.
                    if (parentSegmentElement != null && parentSegmentElement.Id != CurrentSegment.Id)
                    {
                        DisplaySegment(parentSegmentElement.Id);
                    }
                    cell = this._adapter.GetCell(id);
                    if (cell == null || !cell.Visible)
                    {
                        cell = this._adapter.GetCell(element.Id);
                    }
                    if (cell != null)
                    {
                        cell.Selected = true;
                        this._gfxEdControl.FocusedCell = cell;
                    }
                }
                finally
                {
                    // The finally block scrolls to the cell and focuses the editor even if
                    // selecting threw after the cell had been found.
                    if(cell != null)
                    {
                        this._gfxEdControl.EnsureVisible(cell);
                        this._gfxEdControl.Focus();
                    }
                }
            }
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// The sender only decides whether to react. The zoom itself uses the editor's focused
        /// cell, not the sender.
        /// </summary>
        private void OnCellDoubleClick(object sender, EventArgs e)
        {
            if (sender is SFCMacroCell)
            {
                ZoomMacro(false);
            }
        }
        private void OnControlMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:
                    // Right-clicking opens the frame's context menu at the click point in the
                    // editor's coordinates, with an empty object guid.
                    SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, null, _gfxEdControl, new Point(e.X, e.Y));
                    break;
            }

        }
        #endregion

		/// <summary>
		/// Null until LayoutCells has run once.
		/// </summary>
		internal LDictionary<int, HeightInfo> Heights
		{
			get
			{
				return this._heights;
			}
		}
		internal ISFCImplementationObject SFCImplementationObject
		{
            get
            {
                return this._implObj;
            }
		}
		/// <summary>
		/// Raised only by the parameterless-id ZoomMacro overload, which invokes it directly.
		/// </summary>
		public event MacroNavigationEventHandler MacroNavigation;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The editor is added straight to this control here, and the constructor
        /// later moves it into the header panel. The right-click handler is wired here as well.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFCViewer));
            this._gfxEdControl = new GfxEdControl();
            this.SuspendLayout();
            this._gfxEdControl.AllowDrop = true;
            resources.ApplyResources(this._gfxEdControl, "_gfxEdControl");
            this._gfxEdControl.AutoUpdateCanvasSize = true;
            this._gfxEdControl.BackColor = SystemColors.Window;
            this._gfxEdControl.CanvasSize = new Size(32, 32);
            this._gfxEdControl.CausesValidation = false;
            this._gfxEdControl.CellSelectionHandler = null;
            this._gfxEdControl.CenterPoint = new Point(190, 165);
            this._gfxEdControl.DanglingCellsArea = null;
            this._gfxEdControl.FocusedCell = null;
            this._gfxEdControl.MinimumCanvasSize = new Size(0, 0);
            this._gfxEdControl.MouseTool = default(MouseTool);
            this._gfxEdControl.Name = "_gfxEdControl";
            this._gfxEdControl.NeighborCellHandler = null;
            this._gfxEdControl.ZoomButtonVisible = true;
            this._gfxEdControl.ZoomFactor = 1F;
            this._gfxEdControl.MouseDown += new MouseEventHandler(this.OnControlMouseDown);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._gfxEdControl);
            this.Name = "SFCViewer";
            this.ResumeLayout(false);
        }
    }
    /// <summary>
    /// Immutable pair of a rectangle and a point taken from the layouter's HeightInformation. A
    /// later layout pass reads the rectangle's Bottom as the lowest point for an element.
    /// </summary>
    public class HeightInfo
    {
        private Rectangle _rect;
        private Point _p;
        public HeightInfo(Rectangle rect, Point p)
        {
            this._rect = rect;
            this._p = p;
        }
        public Rectangle Rectangle
        {
            get
            {
                return this._rect;
            }
        }
        public Point Point
        {
            get
            {
                return this._p;
            }
        }
    }

    /// <summary>
    /// lays out the cells for one side of the comparison
    /// </summary>

    internal class SFCComparisingCellLayouter : SFCCellLayouter, ISFCElementVisitor
    {
        /// <summary>
        /// Diff used to look up each element's diff item, accept state and index.
        /// </summary>
        private SFCDiff _sfcDiff;
        private bool _bLeft;
        /// <summary>
        /// Heights keyed by diff index. A first pass fills a new dictionary; a later pass reads the
        /// one handed in.
        /// </summary>
        private LDictionary<int, HeightInfo> _heightInfos;
        /// <summary>
        /// True when no heights were passed in. In that case the pass records heights and skips all
        /// diff marking and cell replacement.
        /// </summary>
        private bool _bFirstPass;
        public SFCComparisingCellLayouter(int nProjectHandle, Guid objGuid, SFCGfxAdapter adapter, OnlineUI.OnlineState onlineState,
												bool bToplevel, bool bCalcActiveTransOnly, bool bReadOnly, SFCDiff sfcDiff, bool bLeft, LDictionary<int, HeightInfo> heightInfos):
                    base(nProjectHandle, objGuid, adapter, onlineState, bToplevel, bCalcActiveTransOnly, bReadOnly)
        {
            this._sfcDiff = sfcDiff;
            this._bLeft = bLeft;
            if (heightInfos == null)
            {
                this._heightInfos = new LDictionary<int, HeightInfo>();
                this._bFirstPass = true;
            }
            else
            {
                this._heightInfos = heightInfos;
                this._bFirstPass = false;
            }
        }
        /// <summary>
        /// Runs before the base layout of each element. On a later pass, the start is lowered to
        /// the bottom of the rectangle recorded for this element's diff index, if one exists. On a
        /// first pass, the lowest point is set to 0.
        /// </summary>
        private void PreProcessElement(ISFCElement sfcElement)
        {
            if (!this._bFirstPass)
            {
                AcceptState acceptState;
                int nIndex;
                IDiffItem diffItem = this._sfcDiff.GetDiffItem(sfcElement, this._bLeft, out acceptState, out nIndex);
                DiffState diffState = diffItem.DiffState;
                SFCCell cell = this._adapter.GetCell(sfcElement.Id) as SFCCell;
                System.Diagnostics.Debug.Assert(cell != null);
                HeightInfo heightInfo;
                if (this._heightInfos.TryGetValue(nIndex, out heightInfo))
                {
                    LowestPoint(heightInfo.Rectangle.Bottom);
                }
            }
            else
            {
                LowestPoint(0);
            }
        }
        /// <remarks>
        /// derives from SFCCellGenerator.CreateCell
        /// Needs to set the correct DiffState and AcceptState
        /// </remarks>
        private void PostProcessElement(ISFCElement sfcElement)
        {
            AcceptState acceptState;
            int nIndex;
            IDiffItem diffItem = this._sfcDiff.GetDiffItem(sfcElement, this._bLeft, out acceptState, out nIndex);
            DiffState diffState = diffItem.DiffState;
            SFCCell cell = this._adapter.GetCell(sfcElement.Id) as SFCCell;
            System.Diagnostics.Debug.Assert(cell != null);
            if (this._heightInfos == null)
            {
                this._heightInfos = new LDictionary<int, HeightInfo>();
            }
            if (this._bFirstPass)
            {
                this._heightInfos.Add(nIndex, HeightInformation);
            }
            else
            {
                SFCCell virtualCell = null;
                HeightInfo height;
                if (this._bLeft)
                {
                    switch (diffState)
                    {
                        case DiffState.AddedRight:
                            switch (acceptState)
                            {
                                case AcceptState.Right:
                                    virtualCell = this.ReplaceCellByVirtualCell(cell);
                                    virtualCell.Accepted = true;
                                    break;
                                case AcceptState.Left:
                                    cell.Added = true;
                                    break;
                                default:
									// An accept state other than Left or Right only fails the
									// debug assertion and returns, so the recorded height is not
									// applied to this element.
									System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.Changed:
                            switch (acceptState)
                            {
                                case AcceptState.Right:
                                    cell.Accepted = true;
                                    break;
                                case AcceptState.Left:
                                    // A change accepted from the left side with no left item is
                                    // drawn as a placeholder, not as a changed cell.
                                    if (diffItem.LeftItem == null)
                                    {
                                        virtualCell = this.ReplaceCellByVirtualCell(cell);
                                    }
                                    else
                                    {
                                        cell.Changed = true;
                                    }
                                    break;
                                default:
                                    System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.DeletedRight:
                            switch (acceptState)
                            {
                                case AcceptState.Right:
                                    cell.Accepted = true;
                                    break;
                                case AcceptState.Left:
                                    virtualCell = this.ReplaceCellByVirtualCell(cell);
                                    break;
                                default:
                                    System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.Inserted:
                            break;
                        default:
                            throw new ApplicationException("Unexpected diff state for left item");
                    }
                }
                else
                {
                    switch (diffState)
                    {
                        case DiffState.DeletedRight:
                            switch (acceptState)
                            {
                                case AcceptState.Left:
                                    cell.Deleted = true;
                                    break;
                                case AcceptState.Right:
                                    cell.Accepted = true;
                                    break;
                                default:
                                    System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.Changed:
                            switch (acceptState)
                            {
                                case AcceptState.Right:
                                    cell.Accepted = true;
                                    break;
                                case AcceptState.Left:
                                    if (diffItem.RightItem == null)
                                    {
                                        virtualCell = this.ReplaceCellByVirtualCell(cell);
                                    }
                                    else
                                    {
                                        cell.Changed = true;
                                    }
                                    break;
                                default:
                                    System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.AddedRight:
                            // For an addition on the right, the right viewer always replaces the
                            // cell by a virtual one; the accept state only decides whether that
                            // placeholder is marked accepted.
                            virtualCell = this.ReplaceCellByVirtualCell(cell);
                            switch (acceptState)
                            {
                                case AcceptState.Left:
                                    break;
                                case AcceptState.Right:
                                    virtualCell.Accepted = true;
                                    break;
                                default:
                                    System.Diagnostics.Debug.Fail("Unexpected accept-state");
                                    return;
                            }
                            break;
                        case DiffState.Inserted:
                            break;
                        default:
                            throw new ApplicationException("Unexpected diff state for right item");
                    }
                }
                // After marking, HeightInformation is overwritten with the value recorded for this
                // index.
                if (!this._bFirstPass && this._heightInfos.TryGetValue(nIndex, out height))
                {
                    this.HeightInformation = height;
                }
            }
        }

        /// <summary>
        /// On a later pass, swaps the real cell for an SFCVirtualCell placed at the same bounds,
        /// connection line and selection rectangle. The tag is copied so the placeholder still
        /// carries the element id used by GetId. On a first pass the original cell is returned
        /// unchanged.
        /// </summary>
        private SFCCell ReplaceCellByVirtualCell(SFCCell sfcCell)
		{
            if (!this._bFirstPass)
            {
                object tag = sfcCell.Tag;
                Rectangle boundingBoxElement = sfcCell.BoundingBoxElement;
                Rectangle boundingBoxWithSubElements = sfcCell.BoundingBoxWithSubelements;
                int nLineX = sfcCell.LineX;
                int nLineY = sfcCell.LineY;
                int nLineHeight = sfcCell.LineHeight;
                this._adapter.RemoveCell(sfcCell);
                SFCVirtualCell virtualCell = new SFCVirtualCell(this._adapter);
                virtualCell.ConnectionLine(nLineX, nLineY, nLineHeight);
                virtualCell.SetSelectionRectangle(boundingBoxWithSubElements);
                virtualCell.Bounds = boundingBoxElement;
                virtualCell.Size = boundingBoxElement.Size;
                virtualCell.Tag = tag;
                this._adapter.AddCell(virtualCell);
                return virtualCell;
            }
            else
            {
                return sfcCell;
            }
		}

		#region ISFCElementVisitor Members

		/// <summary>
		/// Segments are laid out without pre- or post-processing, so they get no height alignment
		/// and no diff marking.
		/// </summary>
		void ISFCElementVisitor.VisitSegment(ISFCSegment sfcsegment)
		{
			this.VisitSegment(sfcsegment);
		}

		/// <summary>
		/// The order matters: pre-processing sets the lowest point before the base layouter places
		/// the element, and post-processing reads the HeightInformation that placement produced.
		/// </summary>
		void ISFCElementVisitor.VisitTransition(ISFCTransition sfctrans)
		{
            this.PreProcessElement(sfctrans);
			this.VisitTransition(sfctrans);
            this.PostProcessElement(sfctrans);
		}

		void ISFCElementVisitor.VisitStep(ISFCStep sfcstep)
		{
            this.PreProcessElement(sfcstep);
			this.VisitStep(sfcstep);
            this.PostProcessElement(sfcstep);
		}

		void ISFCElementVisitor.VisitBranch(ISFCBranch sfcbranch)
		{
            this.PreProcessElement(sfcbranch);
			this.VisitBranch(sfcbranch);
            this.PostProcessElement(sfcbranch);
		}

		void ISFCElementVisitor.VisitJump(ISFCJump sfcjump)
		{
            this.PreProcessElement(sfcjump);
			this.VisitJump(sfcjump);
            this.PostProcessElement(sfcjump);
		}

		void ISFCElementVisitor.VisitMacro(ISFCMacro sfcmacro)
		{
            this.PreProcessElement(sfcmacro);
			this.VisitMacro(sfcmacro);
            this.PostProcessElement(sfcmacro);
		}

		void ISFCElementVisitor.VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
            this.PreProcessElement(sfcaa);
			this.VisitActionAssociation(sfcaa);
            this.PostProcessElement(sfcaa);
		}

		#endregion
		/// <summary>
		/// Either the dictionary passed to the constructor or the one filled during a first pass.
		/// </summary>
		public LDictionary<int, HeightInfo> Heights
		{
			get
			{
				return this._heightInfos;
			}
		}
    }
    /// <summary>
    /// One shared category instance; its name and description are loaded from string resources on
    /// every read.
    /// </summary>
    internal class SFCToolBoxCategory : ToolBox.IToolBoxCategory
    {
        internal static readonly SFCToolBoxCategory Singleton = new SFCToolBoxCategory();

        #region IToolBoxCategory Members

        public string Description
        {
            get { return Strings.GetString("SFCToolBoxCategory_Description"); }
        }

        public string Text
        {
            get { return Strings.GetString("SFCToolBoxCategory_Name"); }
        }

        #endregion
    }
    /// <summary>
    /// Base class for SFC toolbox items. It fixes the category to the shared SFC category, reuses
    /// the small icon as the large one, and is always enabled.
    /// </summary>
    internal abstract class AbstractSFCToolBoxItem : ToolBox.IToolBoxItem
    {
        #region IToolBoxItem Members

        public ToolBox.IToolBoxCategory Category
        {
            get { return SFCToolBoxCategory.Singleton; }
        }

        public abstract string Name
        {
            get;
        }

        public abstract string Description
        {
            get;
        }

        public abstract System.Drawing.Icon SmallIcon
        {
            get;
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        public abstract bool Draggable
        {
            get;
        }

        #endregion

        /// <summary>
        /// Tells which kind of SFC toolbox item a subclass represents.
        /// </summary>
        internal abstract KindOfToolBoxItem KindOf
        {
            get;
        }

        #region object members
        /// <summary>
        /// Two items are equal when their Names match, whatever their concrete subclass.
        /// GetHashCode uses the same Name, so equal items hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            AbstractSFCToolBoxItem item = obj as AbstractSFCToolBoxItem;
            if (item == null)
            {
                return false;
            }
            return item.Name == this.Name;
        }
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }
        #endregion
    }
}
