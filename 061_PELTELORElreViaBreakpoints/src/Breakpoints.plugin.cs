using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Menus;

namespace PELTELOR.ElreVia.Breakpoints
{
	#region internal class BreakpointModel
	//////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Implementation of an ITreeTableModel managing all breakpoints of one application
    /// </summary>
	internal class BreakpointModel : AbstractTreeTableModel
	{
		#region private fields
		/// <summary> view to be updated </summary>
		private TreeTableView _treeTableView;
		/// <summary> current application </summary>
		private ObjectId _application;
		#endregion

        #region private fields
        /// <summary>
        /// Convert bp to node
        /// </summary>
        private Hashtable _bp2Node = new Hashtable();
        #endregion

		#region ctor
		/// <summary>
		/// ctor
		/// </summary>
		/// <exception cref="ArgumentNullException">treeTableView must be specified</exception>
        public BreakpointModel(TreeTableView treeTableView )
		{
            // The model cannot work without a view, because every change to the breakpoint list is
            // wrapped in BeginUpdate and EndUpdate on it.
            if ( null == treeTableView )
                throw new ArgumentNullException("treeTableView");
			_treeTableView = treeTableView;

            //define columns
			UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POU"), HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Location"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InstancePath"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Tasks"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Condition, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.HitCountCondition, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CurrentHitCount"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			//register event handler
            Common.BPManager.BreakpointSet += new BPEventHandler(this.OnBreakpointSet);
			Common.BPManager.BreakpointCleared += new BPEventHandler(this.OnBreakpointCleared);
            Common.BPManager.BreakpointChanged += new BPEventHandler(this.OnBreakpointChanged);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Set a new application
		/// All existing breakpoints are removed from the view,
		/// all stored breakpoints of the application are added to the view
		/// </summary>
		/// <param name="application">new application or null</param>
		public void SetApplication(ObjectId application)
		{
			try
			{
				_treeTableView.BeginUpdate();

				// Clear the root nodes and the lookup table together. Otherwise the table would
				// still map breakpoints of the previous application to nodes that are no longer
				// shown.
				UnderlyingModel.ClearRootNodes();
                _bp2Node.Clear();

				_application = application;

				// With no application the list stays empty. A null result from the manager is
				// treated the same way.
				IBP[] bps = (_application == null) ? null : Common.BPManager.GetBreakpoints(_application.ObjectGuid);
				if (bps != null)
				{
					foreach (IBP bp in bps)
						this.AddBreakpointNode(bp);
				}
			}
			catch (Exception e)
			{
				// Failures are shown to the user instead of being passed on. Nodes added before
				// the failure stay in the list.
				SystemInstances.Engine.MessageService.Prompt(e.Message, PromptChoice.OK, PromptResult.OK);
			}
			finally
			{
				// EndUpdate runs in finally so that an exception during the rebuild cannot leave
				// the view stuck in update mode.
				_treeTableView.EndUpdate();
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Add a breakpoint to the view
		/// </summary>
		/// <param name="bp">breakpoint</param>
		private void AddBreakpointNode(IBP bp)
		{
            try
            {
                _treeTableView.BeginUpdate();
                Debug.Assert(null != bp);
                BreakpointNode node = new BreakpointNode(bp);
                UnderlyingModel.AddRootNode(node);
                // The indexer replaces an existing entry, so the table only keeps the last node
                // added for a breakpoint.
                _bp2Node[bp] = node;
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
        }

        /// <summary>
        /// Remove a breakpoint from the view
        /// </summary>
        /// <param name="bp">breakpoint</param>
        private void RemoveBreakpointNode(IBP bp)
		{
            try
            {
                _treeTableView.BeginUpdate();
                BreakpointNode node = this.GetBreakpointNode(bp);
                // Unknown breakpoints are ignored, so removing one that was never shown, or was
                // already removed, does nothing.
                if (null != node)
                {
                    UnderlyingModel.RemoveRootNode(node);
                    // The node is removed from the view and from the table together, so that
                    // GetBreakpointNode never returns a node that is no longer shown.
                    _bp2Node.Remove(bp);
                }
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
		}

        /// <summary>
        /// Get the node for given breakpoint
        /// </summary>
        /// <param name="bp">breakpoint</param>
        /// <returns>the corresponding treenode or null</returns>
        private BreakpointNode GetBreakpointNode(IBP bp)
        {
            Debug.Assert(null != bp);
            // A missing key gives null from the Hashtable indexer, and the cast lets null through.
            // Callers must therefore check the result.
            return (BreakpointNode)_bp2Node[bp];
        }
		#endregion

        #region event handlers
        /// <summary>Event handler for OnBreakpointSet</summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event parameters</param>
        private void OnBreakpointSet(object sender, BPEventArgs e)
		{
            if (null == e)
                throw new ArgumentNullException("e");
            // Only breakpoints of the current application are added. While no application is set,
            // every new breakpoint is ignored.
            if (null != _application && _application.ObjectGuid == e.Breakpoint.ApplicationGuid)
                this.AddBreakpointNode(e.Breakpoint);
		}

        /// <summary>Event handler for OnBreakpointCleared</summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event parameters</param>
        private void OnBreakpointCleared(object sender, BPEventArgs e)
		{
            if (null == e)
                throw new ArgumentNullException("e");
            // This needs no application check, because only breakpoints held in the table can be
            // removed.
            this.RemoveBreakpointNode(e.Breakpoint);
		}

        /// <summary>Event handler for OnBreakpointChanged</summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event parameters</param>
        private void OnBreakpointChanged(object sender, BPEventArgs e)
		{
            if (null == e)
                throw new ArgumentNullException("e");
            // Breakpoints that are not shown are ignored.
            BreakpointNode node = this.GetBreakpointNode(e.Breakpoint);
            if (null != node)
            {
                try
                {
                    _treeTableView.BeginUpdate();
                    // The parent is null because every breakpoint node is a root node. Only
                    // GetValue results read from the breakpoint on each call, the image and the
                    // current hit count, change on this refresh. The texts built in the node
                    // constructor stay as they were.
                    RaiseChanged(new TreeTableModelEventArgs(null, UnderlyingModel.Sentinel.GetIndex(node), node));
                }
                finally
                {
                    _treeTableView.EndUpdate();
                }
            }            
        }
        #endregion
    }
    #endregion

    #region internal class BreakpointNode
	//////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Implementation of an ITreeTableNode representing an breakpoint
	/// </summary>
	internal class BreakpointNode : ITreeTableNode2
	{
		#region constants
		/// <summary>column index of POU</summary>
		private const int COLIDX_POU = 0;
		/// <summary>column index of Location</summary>
		private const int COLIDX_LOCATION = 1;
		/// <summary>column index of Instance Path</summary>
		private const int COLIDX_INSTANCEPATH = 2;
		/// <summary>column index of Tasks</summary>
		private const int COLIDX_TASKS = 3;
		/// <summary>column index of Condition</summary>
		private const int COLIDX_CONDITION = 4;
        /// <summary>column index of HitCount condition</summary>
        private const int COLIDX_HITCOUNTCONDITION = 5;
        /// <summary>column index of current HitCount</summary>
        private const int COLIDX_CURRENTHITCOUNT = 6;
		#endregion

		#region private fields
        /// <summary>The breakpoint</summary>
        private IBP _bp;
		/// <summary>Text of POU column</summary>
		private string _stPOU;
        /// <summary>Text of Location column</summary>
        private string _stLocation;
		/// <summary>Text of Instance Path column</summary>
		private string _stInstancePath;
		/// <summary>Text of Task column</summary>
		private string _stTasks;
        /// <summary>Text of Condition column</summary>
        private string _stCondition;
        /// <summary>Text of HitCount condition column</summary>
        private string _stHitCountCondition;
		#endregion

		#region public cts
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="bp">breakpoint, must be specified</param>
        /// <exception cref="ArgumentNullException">bp must be specified</exception>
        public BreakpointNode(IBP bp)
		{
            // All column texts except the image and the current hit count are computed once here.
            if (null == bp)
                throw new ArgumentNullException("bp");
            BreakpointHelper bpHelper = new BreakpointHelper();
            _bp = bp;
            _stPOU = bpHelper.GetPOUName(bp);
            _stLocation = bpHelper.GetLocationText(bp);
            // Only IBP3 breakpoints carry a condition. A missing or empty condition is shown as
            // the localized "Always" text.
            _stCondition = string.Empty;
            if (_bp is IBP3)
                _stCondition = (_bp as IBP3).Condition;
            if (string.IsNullOrEmpty(_stCondition))
                _stCondition = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Always");
            _stHitCountCondition = bpHelper.GetHitCountConditionText(bp);

            // A null instance path means the breakpoint applies to any instance.
            if (null != _bp.InstancePath)
				_stInstancePath = _bp.InstancePath;
			else
                _stInstancePath = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Any");

			// Null tasks are shown as "Any" and an empty array as "None". Otherwise the names are
			// joined, so { "T1", "T2" } becomes "T1, T2".
			if (null != _bp.Tasks)
			{
                if (_bp.Tasks.Length > 0)
                {
                    _stTasks = _bp.Tasks[0];
                    for (int i = 1; i < _bp.Tasks.Length; i++)
                        _stTasks += ", " + _bp.Tasks[i];
                }
                else
                    _stTasks = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "None");
			}
			else
                _stTasks = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Any");
		}
        #endregion

        #region public properties
        /// <summary>
        /// Breakpoint associated with this node.
        /// </summary>
        public IBP BP
        {
            get { return _bp; }
        }

        /// <summary>
        /// Flag of a node that it "has" children
        /// </summary>
        public bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Get the number of children of this node
		/// </summary>
        public int ChildCount
        {
            get { return 0; }
        }
        #endregion

        #region public methods
		/// <summary>
		/// Get the value of the specified column
		/// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <returns>the value or null</returns>
		/// <exception cref="ArgumentOutOfRangeException">Index is out of range</exception>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_POU:
                    // The POU column expects the breakpoint to implement IBP2, because the image
                    // is read from it.
                    Image img = (_bp as IBP2).BPImage;
                    return new IconLabelTreeTableViewCellData(img, _stPOU);
                case COLIDX_LOCATION:
                    return _stLocation;
                case COLIDX_INSTANCEPATH:
                    return _stInstancePath;
                case COLIDX_TASKS:
                    return _stTasks;
                case COLIDX_CONDITION:
                    return _stCondition;
                case COLIDX_HITCOUNTCONDITION:
                    return _stHitCountCondition;
                case COLIDX_CURRENTHITCOUNT:
                    // The hit count is read from the breakpoint on every call, so a refresh of the
                    // row shows the latest value.
                    return _bp.CurrentHitCount;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Set the value of the specified column
        /// </summary>
        /// <param name="nColumnIndex">0-based column index</param>
        /// <param name="value">new value</param>
		/// <exception cref="InvalidOperationException">The cell is read-only</exception>
		public void SetValue(int nColumnIndex, object value)
		{
			// IsEditable always returns false, so the view should never offer an editor that ends
			// up here.
			throw new InvalidOperationException("This cell is read-only.");
		}
        
        /// <summary>
		/// Get the index of the specified node.
		/// </summary>
		/// <param name="node">node</param>
        /// <returns>Index or -1 if node is not a child node</returns>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		/// <summary>
		/// Swap children of this node
		/// </summary>
		/// <param name="nIndex1">Index of first node</param>
		/// <param name="nIndex2">Index of second node</param>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

        /// <summary>
		/// Get child node.
		/// </summary>
		/// <param name="nIndex">0-based index</param>
        /// <returns>The node at the specified index</returns>
		/// <exception cref="ArgumentOutOfRangeException">Indat is out of range</exception>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		/// <summary>
		/// Specifies if node and column "is editable".
		/// </summary>
		/// <param name="nColumnIndex">0-based column index.</param>
        /// <returns>true, if column is editable false otherwise.</returns>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// Get the parent node
		/// </summary>
        /// <returns>the parent node null if this is a root node</returns>
		public ITreeTableNode Parent
		{
			get { return null; }
		}

	    /// <summary>
	    /// Returns the text to be displayed in information boxes.
	    /// </summary>
	    /// <param name="nColumnIndex">0-based column index.</param>
        public string GetToolTipText(int nColumnIndex)
        {
            // Every column shows the same tooltip, and it is rebuilt from the breakpoint each time
            // it is asked for.
            return new BreakpointHelper().GetInformation(_bp);
        }
		#endregion
	}
    #endregion

	#region internal class CallstackView
	//////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Callstack view
	/// </summary>
    [AssociatedOnlineHelpTopic("core.Breakpoints.View.chm::/Call_Stack.htm")]
	public class CallstackView : UserControl, IView
	{
		#region private fields
		/// <summary>model for columns of the treetable view</summary>
		private CallstackModel _model;
		/// <summary>treetable view</summary>
		private TreeTableView _treeTableView;

		private TD.SandBar.ToolBar _toolBar;
		private TD.SandBar.LabelItem _labelApplicationText;
		private TD.SandBar.LabelItem _labelApplicationName;
		private TD.SandBar.LabelItem _labelSpace;
		private TD.SandBar.LabelItem _labelTaskText;
		private TD.SandBar.LabelItem _labelTaskName;

		/// <summary>required designer variable.</summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region construction/destruction
		/// <summary>
		/// ctor
		/// </summary>
		public CallstackView()
		{
			InitializeComponent();

			// The model can only be created after InitializeComponent, because that is where
			// _treeTableView is created.
			_model = new CallstackModel(_treeTableView, this);
			_treeTableView.Model = _model;
            _treeTableView.DoubleClick += new EventHandler(this.OnTreeTableViewDoubleClick);
            _treeTableView.MouseUp += new MouseEventHandler(this.OnTreeTableViewMouseUp);
            try
            {
                _treeTableView.BeginUpdate();
                // The list is filled at once for the application that is active when the view is
                // created.
                OnlineEventArgs args = new OnlineEventArgs(Common.ActiveApplicationGuid);
                _model.BuildCallStackList(args);
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CallstackView));
            this._toolBar = new TD.SandBar.ToolBar();
            this._labelApplicationText = new TD.SandBar.LabelItem();
            this._labelApplicationName = new TD.SandBar.LabelItem();
            this._labelSpace = new TD.SandBar.LabelItem();
            this._labelTaskText = new TD.SandBar.LabelItem();
            this._labelTaskName = new TD.SandBar.LabelItem();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _toolBar
            // 
            this._toolBar.AccessibleDescription = null;
            this._toolBar.AccessibleName = null;
            resources.ApplyResources(this._toolBar, "_toolBar");
            this._toolBar.BackgroundImage = null;
            this._toolBar.Font = null;
            this._toolBar.Guid = new System.Guid("b0b8b632-b9d3-4990-9062-17cd882dc16a");
            this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._labelApplicationText,
            this._labelApplicationName,
            this._labelSpace,
            this._labelTaskText,
            this._labelTaskName});
            this._toolBar.Name = "_toolBar";
            this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _labelApplicationText
            // 
            resources.ApplyResources(this._labelApplicationText, "_labelApplicationText");
            // 
            // _labelApplicationName
            // 
            resources.ApplyResources(this._labelApplicationName, "_labelApplicationName");
            // 
            // _labelSpace
            // 
            resources.ApplyResources(this._labelSpace, "_labelSpace");
            // 
            // _labelTaskText
            // 
            resources.ApplyResources(this._labelTaskText, "_labelTaskText");
            // 
            // _labelTaskName
            // 
            resources.ApplyResources(this._labelTaskName, "_labelTaskName");
            // 
            // _treeTableView
            // 
            this._treeTableView.AccessibleDescription = null;
            this._treeTableView.AccessibleName = null;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BackgroundImage = null;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.Font = null;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = false;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = false;
            this._treeTableView.ShowPlusMinus = false;
            this._treeTableView.ShowRootLines = false;
            // 
            // CallstackView
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this._treeTableView);
            this.Controls.Add(this._toolBar);
            this.Font = null;
            this.Name = "CallstackView";
            this.ResumeLayout(false);

		}
		#endregion
		#endregion

		#region IView members
		/// <summary>
		/// Returns the view control to be displayed in the docking environment.
		/// </summary>
		public Control[] Panes
		{
            // Only the tree table is handed out as a pane. The toolbar stays with the control.
            get { return new Control[] {_treeTableView}; }
		}
		/// <summary>
		/// Returns the view's docking control.
		/// </summary>
		public Control Control
		{
			get { return this; }
		}
		/// <summary>
		/// Returns the large icon image of the view.
		/// </summary>
		public Icon LargeIcon 
		{
			// The small icon serves as the large one too.
			get {return SmallIcon;}
		}
		/// <summary>
		/// Returns the description of the view's functionality.
		/// </summary>
		public string Description
		{
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CallstackViewDescription"); }
		}
		/// <summary>
		/// Returns the caption of the view.
		/// </summary>
		public string Caption
		{
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CallstackViewCaption"); }
		}
		/// <summary>
		/// Returns the default docking position.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
            get { return DockingPosition.Bottom; }
		}
		/// <summary>
		/// This command will not be executed.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return false;
		}
		/// <summary>
		/// This command will not be executed.
		/// </summary>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}
		/// <summary>
		/// Returns the small icon image of the view.
		/// </summary>
		public Icon SmallIcon 
		{
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.CallstackViewSmall.ico"); }
		}
		/// <summary>
		/// Returns the possible docking positions for the view.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
            // DockingPosition values are combined as flags through int.
            get { return (DockingPosition)((int)DockingPosition.Bottom | (int)DockingPosition.Right | (int)DockingPosition.Float); }
		}
		#endregion

		#region public properties
		/// <summary>
		/// Set application name of the "header".
		/// </summary>
		public string ApplicationName
		{
			set { _labelApplicationName.Text = value; }
		}

		/// <summary>
		/// Set task name of the "header".
		/// </summary>
		public string TaskName
		{
			set { _labelTaskName.Text = value; }
		}
		#endregion

        #region private methods
        /// <summary>
        /// The selected nodes of the treetable view
        /// </summary>
        private CallstackNode[] GetSelectedNodes()
        {
            // The array has one entry for each selected row, in selection order.
            CallstackNode[] callstackNodes = new CallstackNode[_treeTableView.SelectedNodes.Count];
            for (int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
            {
                TreeTableViewNode viewNode = _treeTableView.SelectedNodes[i];
                CallstackNode callstackNode = _treeTableView.GetModelNode(viewNode) as CallstackNode;
                // Every row of this view comes from CallstackModel, so each one is expected to be
                // a CallstackNode.
                Debug.Assert(null != callstackNode);
                callstackNodes[i] = callstackNode;
            }
            return callstackNodes;
        }
        #endregion

		#region event handlers
		/// <summary>
        /// Right click in the TreeTableView opens a context menu
		/// </summary>
        private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
        {
            // Any button except the left one opens the menu, so both the right and the middle
            // button do.
            if (e.Button == MouseButtons.Left)
                return;
            CallstackNode[] nodes = this.GetSelectedNodes();
            // The menu is only offered when exactly one frame is selected.
            if (nodes.Length != 1)
                return;
            PopupMenu menu = new PopupMenu();
            MenuCommand cmdGoTo = new MenuCommand(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GoToSourceCodeCommandName"));
			// The command is shown while running but can only be used when the application is
			// halted on a breakpoint. ShowCallStackPosition checks the same condition again.
			cmdGoTo.Enabled = (_model.State == ApplicationState.halt_on_bp);
            cmdGoTo.Tag = MenuActionType.GoToSourceCode;
            menu.MenuCommands.Add(cmdGoTo);
            MenuCommand cmd = menu.TrackPopup(_treeTableView.PointToScreen(new Point(e.X, e.Y)));
            // A null result means the menu was closed without choosing a command.
            if (null == cmd)
                return;
            // The Tag holds the MenuActionType set when the command was added above.
            MenuActionType menuAction = (MenuActionType)cmd.Tag;
            switch (menuAction)
            {
                case MenuActionType.GoToSourceCode:
                    this.ShowCallStackPosition();
                    break;
            }
        }

		/// <summary>
        /// GoTo a position after the left mouse button has been doubleclicked
		/// </summary>
		/// <param name="sender">Origination of the event.</param>
		/// <param name="e">Parameter of the event.</param>
        private void OnTreeTableViewDoubleClick(object sender, EventArgs e)
        {
            this.ShowCallStackPosition();
        }

		/// <summary>
		/// show position
		/// </summary>
        private void ShowCallStackPosition()
        {
            // A double-click does nothing unless the application is halted on a breakpoint,
            // because positions only apply to a halted stack.
            if (_model.State != ApplicationState.halt_on_bp)
                return;
            CallstackNode[] nodes = this.GetSelectedNodes();
            // Nothing happens with no selection or a multiple selection.
            if (nodes.Length != 1)
                return;
            CallstackNode callStackNode = nodes[0];
            // The node is only marked as activated when the editor could be opened at the
            // position.
            if (false != Common.OpenOnlineEditorView(callStackNode.ProjectHandle, callStackNode.ObjectGuid, callStackNode.Position, callStackNode.FullInstancePath))
                _model.ActivateNode(callStackNode);
        }
        #endregion
    }
    #endregion

    #region internal class CallstackNode
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Implementation of a callstack node
    /// </summary>
    internal class CallstackNode:ITreeTableNode 
    {
		#region private constants
		/// <summary>
		/// The column index of pou name column.
		/// </summary>
		private const int COLIDX_POU = 0;
		/// <summary>
		/// The column index of location column.
		/// </summary>
        private const int COLIDX_LOCATION = 1;
		/// <summary>
		/// The column index of instance path column.
		/// </summary>
        private const int COLIDX_INSTANCEPATH = 2;
		#endregion

		#region private fields
		/// <summary>
		/// The project handle.
		/// </summary>
		private int _nProjectHandle;
		/// <summary>
		/// The POU object guid.
		/// </summary>
		private Guid _objectGuid;
		/// <summary>
		/// The position in POU.
		/// </summary>
		private long _nPosition;
		/// <summary>
		/// Length of position
		/// </summary>
		private int _nLength;
		/// <summary>
		/// The instance path.
		/// </summary>
		private string _stInstancePath;
		/// <summary>
		/// The full POU name with path.
		/// </summary>
		private string _stPOUFullName;
		/// <summary>
		/// The POU name.
		/// </summary>
		private string _stPOUName;
		/// <summary>
		/// The location in POU (line/column or element text).
		/// </summary>
		private string _stLocation;
		/// <summary>
		/// The application name.
		/// </summary>
		private string _stApplicationName;
		/// <summary>
		/// The call stack index.
		/// </summary>
		private int _nIndex;
		/// <summary>
		/// Indicates if the position is already activated.
		/// </summary>
		private bool _bActivated;		
		/// <summary>
		/// The state of the application.
		/// </summary>
		private ApplicationState _applicationState;

		private static readonly Image IMAGE_FIRST;
		private static readonly Image IMAGE_ACTIVATED;

		#endregion
		
		#region construction/destruction
		/// <summary>
		/// Class constructor.
		/// </summary>
		static CallstackNode()
		{
            Icon iconFirst = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.ShowCurrentStatementSmall.ico");
            Icon iconActivated = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.CurrentCallStackSmall.ico");
			// The images are built once for the type and shared by all nodes.
			IMAGE_FIRST = Bitmap.FromHicon(iconFirst.Handle);
			IMAGE_ACTIVATED = Bitmap.FromHicon(iconActivated.Handle);
		}
		/// <summary>
		/// Class constructor.
		/// </summary>
		public CallstackNode(int nProjectHandle, Guid objectGuid, long nPosition, int nLength, string stInstancePath, string stApplicationName, int nIndex, ApplicationState state)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_nPosition = nPosition;
			_nLength = nLength;
			_stInstancePath = stInstancePath;
			_stApplicationName = stApplicationName;
			_nIndex = nIndex;
			try
			{
				// If the object cannot be resolved, both names fall back to "???" and the node is
				// still created.
				_stPOUFullName = SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
				_stPOUName = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
			catch
			{
				_stPOUFullName = "???";
				_stPOUName = "???";
			}

			try
			{ 
				// Compute location
				long nPosImplRet; int nLenImplRet;
                // A position equal to the implicit return of the POU is shown as "RETURN", because
                // it has no position text of its own.
                if (Common.BPManager.GetImplicitReturnPosition(_nProjectHandle, _objectGuid, out nPosImplRet, out nLenImplRet) && nPosImplRet == _nPosition)
                    _stLocation = "RETURN";
				else
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
					System.Diagnostics.Debug.Assert(null != metaObject);
					_stLocation = metaObject.Object.GetPositionText(_nPosition);
					// A null or empty position text, or any exception while reading it, gives
					// "???".
					if (_stLocation == null || _stLocation == string.Empty)
						_stLocation = "???";
				}
			}
			catch
			{
				_stLocation = "???";
			}
		}
		#endregion

        #region public properties
        /// <summary>
        /// Flag of a node that it "has" children
        /// </summary>
        public bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Get the number of children of this node.
        /// </summary>
        public int ChildCount
        {
            get { return 0; }
        }
        #endregion

        #region public methods
		/// <summary>
		/// Get the value of the specified column
		/// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <returns>the value or null</returns>
		/// <exception cref="ArgumentOutOfRangeException">Nindex is out of range</exception>
		public object GetValue(int nColumnIndex)
		{
            switch (nColumnIndex)
            {
                case COLIDX_POU:
					// Icons are only drawn while halted on a breakpoint.
					if (State != ApplicationState.halt_on_bp)
						return new IconLabelTreeTableViewCellData(null, _stPOUFullName);
					else
					{
						// Index 0 is the top of the stack. It always shows the current statement
						// icon, even when it is activated as well.
						if (_nIndex == 0)
							return new IconLabelTreeTableViewCellData(IMAGE_FIRST, _stPOUFullName);
						else if (_bActivated)
							return new IconLabelTreeTableViewCellData(IMAGE_ACTIVATED, _stPOUFullName);
						else
							return new IconLabelTreeTableViewCellData(null, _stPOUFullName);
					} 

				case COLIDX_LOCATION:
					return _stLocation;

				case COLIDX_INSTANCEPATH:
					return _stInstancePath;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		/// <summary>
		/// Set the value of the specified column
		/// </summary>
        /// <param name="nColumnIndex">0-based column index</param>
        /// <param name="value">new value</param>
		/// <exception cref="InvalidOperationException">The cell is read-only</exception>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("This cell is read-only.");
		}

		/// <summary>
		/// Get the index of the specified node.
		/// </summary>
		/// <param name="node">node</param>
        /// <returns>Index or -1 if node is not a child node</returns>
		public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
		/// Swap children of this node
		/// </summary>
		/// <param name="nIndex1">Index of first node</param>
		/// <param name="nIndex2">Index of second node</param>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

        /// <summary>
		/// Get child node.
		/// </summary>
		/// <param name="nIndex">0-based index</param>
        /// <returns>The node at the specified index</returns>
		/// <exception cref="ArgumentOutOfRangeException">Indat is out of range</exception>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		/// <summary>
		/// Specifies if node and column "is editable".
		/// </summary>
		/// <param name="nColumnIndex">0-based column index.</param>
        /// <returns>true, if column is editable false otherwise.</returns>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// Get the parent node
		/// </summary>
        /// <returns>the parent node null if this is a root node</returns>
		public ITreeTableNode Parent
		{
			get { return null; }
		}
		#endregion

        #region properties
		/// <summary>
		/// Returns the project handle.
		/// </summary>
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}
		/// <summary>
		/// Returns the POU guid.
		/// </summary>
		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}
		/// <summary>
		/// Position in the POU.
		/// </summary>
		public long Position
		{
			get { return _nPosition; }
			// The position can be changed after construction. ShowCallStackPosition passes the
			// current value to the editor.
			set { _nPosition = value; }
		}
		/// <summary>
		/// Return the length of the line in the surrounding POU (0 if not calculated by engine).
		/// </summary>
		public int PositionLength
		{
			get { return _nLength; }
		}
        /// <summary>
		/// Get the fully qualified name of online instance path.
		/// </summary>
		public string FullInstancePath
		{
			get
			{
                // An empty instance path falls back to the POU name. With application "App", an
                // empty path and POU "Prg" the result is "App.Prg". With the path "Prg.fb1" it is
                // "App.Prg.fb1".
                return (_stInstancePath == string.Empty) ? _stApplicationName + "." + _stPOUName : _stApplicationName + "." + _stInstancePath;
			}
		}

		/// <summary>
		/// Indicates if the node is activated.
		/// </summary>
		public bool Activated
		{
			get { return _bActivated; }
			set { _bActivated = value; }
		}

		/// <summary>
		/// The state of the application on which the node is defined.
		/// </summary>
		public ApplicationState State
		{
			get { return _applicationState; }
			// GetValue reads this state to choose the icons, so it must be set before the icons
			// are shown.
			set { _applicationState = value; }
		}   
		#endregion
    }
    #endregion
}
