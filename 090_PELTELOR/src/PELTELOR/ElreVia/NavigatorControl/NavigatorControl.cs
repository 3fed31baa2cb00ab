/*
 * Shows a project's structured view as a tree table in a docking navigator control. A
 * TreeTableModel holds the nodes and a TreeTableView draws them. The constructor wires model
 * events (refill, sort, lengthy operations, added nodes) and view events (selection, mouse, keys,
 * drag and drop) to handlers that translate between view nodes, model ObjectNodes and the
 * project's ISVNode objects. Handle creation attaches the global subscriptions and does the first
 * fill, and handle destruction removes them and clears the model. Expansion and selection are
 * saved into guid-keyed slots around sorts and drags, and expansion is also persisted per
 * PersistenceGuid. A 500 ms timer drains queued node updates, fires delayed drag-hover actions and
 * keeps the options button beside the scroll bar.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Refactoring;

using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.PInvoke;

using TD.SandBar;
namespace PELTELOR.ElreVia.NavigatorControl
{
	#region GenericView

	// registrieren
	[TypeGuid("{37311807-6228-42fd-8258-23B4C2669F54}")]

	// Standard Onlinehilfe
	[AssociatedOnlineHelpTopic("core.defaultNavigators.View.chm::/home.htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/core_DefaultNavigators_View_home.htm")]
	
	//
	// NavigatorControl
	//
	public class NavigatorControl: System.Windows.Forms.UserControl, INavigatorControl6, IView, IHasAssociatedOnlineHelpTopic, IRefactoringCommandContext
	{
		#region Constructor, Destructor, Equals and GetHashCode

		/// <summary>
		/// Builds the child controls first, then creates the model with this control as owner and
		/// subscribes to all its events before the model is handed to the view, so the view is
		/// bound only once the handlers are in place.
		/// </summary>
		public NavigatorControl()
		{
			InitializeComponent();
			// InitializeComponent sets ShowRootLines to false, so this assignment must stay after
			// that call to take effect.
			_treeTableView.ShowRootLines = true;

			_model = new TreeTableModel(this);
			_model.BeginLengthyOperation += new EventHandler(OnBeginLengthyOperation);
			_model.EndLengthyOperation += new EventHandler(OnEndLengthyOperation);
			_model.AfterRefill += new EventHandler(OnAfterRefill);
			_model.ObjectNodeAdded += new ObjectNodeEventHandler(OnObjectNodeAdded);
			_model.BeforeSort += new EventHandler(OnBeforeSort);
			_model.AfterSort += new EventHandler(OnAfterSort);

			_treeTableView.Model = _model;

			// Drag events are wired here rather than in the designer code: NodeDrag starts a drag
			// out of this tree, while DragOver and DragDrop handle drops onto it, including drops
			// coming from this same tree.
			_treeTableView.NodeDrag += new TreeTableViewDragEventHandler(OnTreeTableViewNodeDrag);
			_treeTableView.DragOver += new DragEventHandler(OnTreeTableViewDragOver);
			_treeTableView.DragDrop += new DragEventHandler(OnTreeTableViewDragDrop);

            // Each new control starts with UpdateGlobalSelection true; the property is a plain
            // auto-property that no member of this class reads.
            this.UpdateGlobalSelection = true;
        }


		/// <summary>
		/// Two controls count as equal when they show the same effective project and the same
		/// structured view and share one persistence guid, so distinct instances can compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			NavigatorControl navigatorControl = obj as NavigatorControl;
			return navigatorControl != null &&
                _model.GetEffectiveProjectHandle() == navigatorControl._model.GetEffectiveProjectHandle() &&
				_model.StructuredViewGuid == navigatorControl._model.StructuredViewGuid &&
				_persistenceGuid == navigatorControl._persistenceGuid;
		}


		public override int GetHashCode()
		{
			// The hash leaves out _persistenceGuid, which keeps it consistent with Equals: equal
			// controls agree on both hashed values, and controls that differ only in persistence
			// guid merely share a hash.
			return _model.GetEffectiveProjectHandle().GetHashCode() ^ _model.StructuredViewGuid.GetHashCode();
		}

		#endregion

		#region Settings

		/// <summary>
		/// Setting the flag only stores it in the model; the sort menu handlers call _model.Sort
		/// afterwards to apply it to the tree.
		/// </summary>
		public bool SortByType
		{
			get { return _model.SortByType; }
			set { _model.SortByType = value; }
		}


		public bool SortAscending
		{
			get { return _model.SortAscending; }
			set { _model.SortAscending = value; }
		}

		public bool MultiSelect
		{
			get { return _treeTableView.MultiSelect;}
			set { _treeTableView.MultiSelect = value; }
		}


		public bool ReadOnly
		{
			get { return _model.ReadOnly;}
			set { _model.ReadOnly = value; }
		}

		/// <summary>
		/// When false, the options menu leaves out its perform-action entry; double click, Return,
		/// the find dialog and drag hovering still raise PerformAction.
		/// </summary>
		public bool EnablePerformAction
		{
			get { return _bEnablePerformAction; }
			set { _bEnablePerformAction = value; }
		}
		// field
		private bool _bEnablePerformAction = true;


		/// <summary>
		/// Key under which the expanded nodes are persisted through ProjectOptionsHelper; the
		/// default Guid.Empty turns that persistence off. It also takes part in Equals.
		/// </summary>
		[Browsable(false)]
		public Guid PersistenceGuid
		{
			get { return _persistenceGuid; }
			set { _persistenceGuid = value; }
		}
		private Guid _persistenceGuid = Guid.Empty;


		public Guid StructuredViewGuid
		{
			get { return _model.StructuredViewGuid; }
		}
		#endregion

		#region View State

		public ISVNode[] SelectedSVNodes
		{
			// Maps each selected view node to its ObjectNode, then through the model to the
			// project model node and its SVNode; folders and nodes without a project model node
			// are dropped, so the result can be shorter than the selection.
			get
			{
				LList<ISVNode> svNodes = new LList<ISVNode>(_treeTableView.SelectedNodes.Count);
				ObjectNode objectNode;
				IProjectModelNode projectModelNode;
				ISVNode svNode;
				foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
				{
					objectNode = _treeTableView.GetModelNode(viewNode) as ObjectNode;
					projectModelNode = (objectNode != null) ? _model.GetPMNode(objectNode.ObjectGuid) : null;
					svNode = (projectModelNode != null) ? projectModelNode.SVNode : null;
					if (svNode != null)
						svNodes.Add(svNode);
				}
				return svNodes.ToArray();
			}
			set
			{
				// Clears the selection, then selects and scrolls to every given node that still
				// exists in the tree and focuses the first one. The flag mutes the per-node
				// SelectionChanged notifications, and finally resets it before calling
				// OnTreeTableViewSelectionChanged, so that call raises SelectionChanged exactly
				// once for the whole assignment.
				try
				{
					_inSetSelectedSVNodes = true;
					_treeTableView.BeginUpdate();
					foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
						viewNode.Selected = false;
					ObjectNode objectNode;
					TreeTableViewNode newSelectedViewNode;
					// A null array only clears the selection; null entries inside the array are
					// skipped.
					if (value != null)
					{
						foreach (ISVNode svNode in value)
							if (svNode != null)
							{
								objectNode = _model.GetObjectNode(svNode.ObjectGuid);
								if (objectNode != null)
								{
									newSelectedViewNode = _treeTableView.GetViewNode(objectNode);
									if (newSelectedViewNode != null)
									{
										newSelectedViewNode.EnsureVisible();
										newSelectedViewNode.Selected = true;
									}
								}
							}
					}
					if (_treeTableView.SelectedNodes.Count > 0)
						_treeTableView.SelectedNodes[0].Focus();
				}
				finally
				{
					_treeTableView.EndUpdate();
					_inSetSelectedSVNodes = false;
					OnTreeTableViewSelectionChanged(this, EventArgs.Empty);
				}
			}
		}


		public ISVNode[] AllSVNodes
		{
			get
			{
				LList<ISVNode> svNodes = new LList<ISVNode>();
				// Walks the whole model from its Sentinel root, not just the visible or expanded
				// nodes.
				CollectAllSVNodes(_model.Sentinel, svNodes);
				return svNodes.ToArray();
			}
		}

		/// <summary>
		/// Pre-order recursion: a node's SVNode is added before those of its children. It also
		/// descends through children that are not ObjectNodes, so objects below other node kinds
		/// are still found.
		/// </summary>
		private void CollectAllSVNodes(ITreeTableNode node, IList<ISVNode> listToFill)
		{
			Debug.Assert(node != null);
			Debug.Assert(listToFill != null);
			for (int i = 0; i < node.ChildCount; i++)
			{
				ITreeTableNode childNode = node.GetChild(i);
				if (childNode is ObjectNode)
				{
					IProjectModelNode pmNode = _model.GetPMNode(((ObjectNode)childNode).ObjectGuid);
					ISVNode svNode = (pmNode != null) ? pmNode.SVNode : null;
					if (svNode != null)
						listToFill.Add(svNode);
				}
				CollectAllSVNodes(childNode, listToFill);
			}
		}
		#endregion

		#region GenericView

		/// <summary>
		/// Stores the values returned by the IView and INavigatorControl properties and hands the
		/// rendering callback to the model; the caption also becomes the control's Name.
		/// </summary>
		public void SetAppearance(Icon smallIcon, Icon largeIcon, string stCaption, DockingPosition defaultDockingPosition, DockingPosition possibleDockingPositions, NavigatorRenderingCallback renderingCallback, object renderingCallbackData)
		{
			_smallIcon = smallIcon;
			_largeIcon = largeIcon;
			_stCaption = stCaption;
			_defaultDockingPosition = defaultDockingPosition;
			_possibleDockingPositions = possibleDockingPositions;
			_model.SetRenderingCallback(renderingCallback, renderingCallbackData);
			this.Name = stCaption;			
		}


		/// <summary>
		/// Detaches first because GetEffectiveProjectHandle still returns the old project at that
		/// point; after the model switches content it attaches to the new project, or defers that
		/// to OnHandleCreated when no window handle exists yet.
		/// </summary>
		public void SetContent(int nProjectHandle, Guid structuredViewGuid, NavigatorControlFilterCallback callback, object callbackData)
		{
			DetachFromUndoMgr();
			_model.SetContent(nProjectHandle, structuredViewGuid, callback, callbackData);
			if (this.IsHandleCreated)
				AttachToUndoMgr();
			else
				_needToAttachToUndoMgr = true;
		}

		/// <summary>
		/// A negative effective handle means there is no undo manager to join. When the object
		/// manager implements IObjectManager8 the project's existence is checked first; otherwise a
		/// stale handle is expected to surface as InvalidProjectHandleException, which is ignored.
		/// </summary>
		private void AttachToUndoMgr()
		{
			int nProjectHandle = _model.GetEffectiveProjectHandle();
			if (nProjectHandle >= 0)
			{
				try
				{
					IObjectManager8 objmgr8 = SystemInstances.ObjectMgr as IObjectManager8;
					if (objmgr8 == null || objmgr8.ExistsProject(nProjectHandle))
					{
						IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
						Debug.Assert(undoMgr != null);
						undoMgr.ActionUndone += new UndoEventHandler(OnActionUndone);
						undoMgr.ActionRedone += new UndoEventHandler(OnActionRedone);
					}
				}
				catch (InvalidProjectHandleException)
				{
					// all right here - no need to attach
				}
			}
		}

		/// <summary>
		/// Removing with new delegate instances works because delegate removal matches on target
		/// and method, so these lines remove the handlers that AttachToUndoMgr added.
		/// </summary>
		private void DetachFromUndoMgr()
		{
			int nProjectHandle = _model.GetEffectiveProjectHandle();
			if (nProjectHandle >= 0)
			{
				try
				{
					IObjectManager8 objmgr8 = SystemInstances.ObjectMgr as IObjectManager8;
					if (objmgr8 == null || objmgr8.ExistsProject(nProjectHandle))
					{
						IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
						Debug.Assert(undoMgr != null);
						undoMgr.ActionUndone -= new UndoEventHandler(OnActionUndone);
						undoMgr.ActionRedone -= new UndoEventHandler(OnActionRedone);
					}
				}
				catch (InvalidProjectHandleException)
				{
					// all right here - no need to detach
				}
			}
		}


		public int ProjectHandle
		{
			// Returns the effective handle; several handlers instead test the model's own
			// ProjectHandle for a negative value.
			get { return _model.GetEffectiveProjectHandle(); }
		}


		public NavigatorControlFilterCallback Callback
		{
			get { return _model.Callback; }
		}


		public object CallbackData
		{
			get { return _model.CallbackData; }
		}


		public NavigatorRenderingCallback RenderingCallback
		{
			get { return _model.RenderingCallback; }
		}


		public object RenderingCallbackData
		{
			get { return _model.RenderingCallbackData; }
		}


		/// <summary>
		/// ShowTools only toggles the options button; the menu it opens is built in
		/// _optionsButton_MouseUp.
		/// </summary>
		public bool ShowTools
		{
			get { return _optionsButton.Visible; }
			set { _optionsButton.Visible = value; }
		}
        #endregion

		#region Operations

		/// <summary>
		/// Without a window handle nothing happens, and OnHandleCreated fills the tree later. The
		/// flag is set before the model refills, so a refill that throws is not repeated on handle
		/// creation.
		/// </summary>
		public void Refill()
		{
			if (!this.IsHandleCreated)
				return;
			_onceRefilled = true;
			_model.Refill();
		}


		public void CollapseAll()
		{
			_treeTableView.CollapseAll();
		}


		/// <summary>
		/// Collapse and Expand do nothing for guids that are not in the model or whose node has no
		/// view node.
		/// </summary>
		public void Collapse(Guid objectGuid)
		{
			ObjectNode objectNode = _model.GetObjectNode(objectGuid);
			if (objectNode != null)
			{
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(objectNode);
				if (viewNode != null)
					viewNode.Collapse();
			}
		}


		public void Expand(Guid objectGuid)
		{
			ObjectNode objectNode = _model.GetObjectNode(objectGuid);
			if (objectNode != null)
			{
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(objectNode);
				if (viewNode != null)
					viewNode.Expand();
			}
		}


		public bool Expanded(Guid objectGuid)
		{
			// A guid unknown to the model yields false.
			ObjectNode objectNode = _model.GetObjectNode(objectGuid);
			if (objectNode != null)
			{
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(objectNode);
				return viewNode.Expanded;
			}
			return false;
		}


		public void ExpandAll()
		{
			_treeTableView.ExpandAll();
		}


		public int TopLevelObjectCount
		{
			// Counts the view's root-level nodes only, not the whole tree.
			get { return _treeTableView.Nodes.Count; }
		}

		#endregion

		#region Commands

		/// <summary>
		/// Maps the six edit command guids to the private Can* properties, and any other guid to
		/// false; the set of guids must match ExecuteStandardCommand.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_EDITUNDO)
				return this.CanUndo;
			if (commandGuid == GUID_EDITREDO)
				return this.CanRedo;
			if (commandGuid == GUID_EDITCUT)
				return this.CanCut;
			if (commandGuid == GUID_EDITCOPY)
				return this.CanCopy;
			if (commandGuid == GUID_EDITPASTE)
				return this.CanPaste;
			if (commandGuid == GUID_EDITDELETE)
				return this.CanDelete;
			return false;
		}
		#endregion

		#region Rendering

		public Control Control
		{
			// The control itself is the hosted control, and the tree view is its only pane.
			get { return this; }
		}


		public Control[] Panes
		{
			get { return new Control[] { _treeTableView }; }
		}


		public Icon LargeIcon
		{
			get { return _largeIcon; }
		}


		public string Caption
		{
			get { return _stCaption; }
		}


		public string Description
		{
			// The description repeats the caption.
			get { return this.Caption; }
		}


		public DockingPosition DefaultDockingPosition
		{
			get { return _defaultDockingPosition; }
		}

		#endregion

		#region Standard commands

		/// <summary>
		/// Unknown guids are ignored. No Can* check runs here: Undo and Redo test their undo
		/// manager themselves, and Cut, Copy and Delete act on whatever is selected, possibly
		/// nothing.
		/// </summary>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_EDITUNDO)
			{
				Undo();
				return;
			}
			if (commandGuid == GUID_EDITREDO)
			{
				Redo();
				return;
			}
			if (commandGuid == GUID_EDITCUT)
			{
				Cut();
				return;
			}
			if (commandGuid == GUID_EDITCOPY)
			{
				Copy();
				return;
			}
			if (commandGuid == GUID_EDITPASTE)
			{
				Paste();
				return;
			}
			if (commandGuid == GUID_EDITDELETE)
			{
				Delete();
				return;
			}
		}
		#endregion

		#region INavigatorControl2


		public Icon SmallIcon
		{
			get { return _smallIcon; }
		}


		public DockingPosition PossibleDockingPositions
		{
			get { return _possibleDockingPositions; }
		}

		#endregion

		#region INavigatorControl3


		public void UpdateNodes(Guid[] objectGuids)
		{
			// Passes the guids to the model; the timer later calls ProcessQueuedNodesToUpdate on
			// the same model.
			_model.UpdateNodes(objectGuids);
		}

		#endregion

		#region INavigatorControl4


		public bool CheckableNodes
		{
			get { return _model.CheckableNodes; }
			set { _model.CheckableNodes = value; }
		}


		public ISVNode[] CheckedSVNodes
		{
			get
			{
				// Walks the whole model from the Sentinel and collects the SVNodes of checked
				// object nodes.
				LList<ISVNode> list = new LList<ISVNode>();
				this.CollectCheckedSVNodes(_model.Sentinel, list);
				return list.ToArray();
			}
			set
			{
				// Unchecks every currently checked node non-recursively, so children keep their
				// own state, then checks each node named in value. CheckChanged is raised once
				// even if nothing changed, and a null value simply unchecks all nodes.
				try
				{
					this._treeTableView.BeginUpdate();
					foreach (ISVNode checkedSVNode in CheckedSVNodes)
					{
						ObjectNode objectNode = this._model.GetObjectNode(checkedSVNode.ObjectGuid);
						if (objectNode != null)
						{
							objectNode.SetCheckedNonRecursive(false);
						}
					}
					if (value != null)
					{
						foreach (ISVNode selectedSVNode in value)
						{
							ObjectNode objectNode2 = this._model.GetObjectNode(selectedSVNode.ObjectGuid);
							if (objectNode2 != null)
							{
								objectNode2.SetCheckedNonRecursive(true);
							}
						}
					}
					this.OnCheckChanged(EventArgs.Empty);
				}
				finally
				{
					this._treeTableView.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Same pre-order walk as CollectAllSVNodes, but it keeps only checked object nodes; it
		/// still descends below unchecked nodes.
		/// </summary>
		private void CollectCheckedSVNodes(ITreeTableNode node, IList<ISVNode> list)
		{
			Debug.Assert(node != null);
			Debug.Assert(list != null);
			for (int i = 0; i < node.ChildCount; i++)
			{
				ITreeTableNode childNode = node.GetChild(i);
				if (childNode is ObjectNode)
				{
					if (((ObjectNode)childNode).Checked)
					{
						Guid objectGuid = ((ObjectNode)childNode).ObjectGuid;
						IProjectModelNode pmNode = this._model.GetPMNode(objectGuid);
						ISVNode svNode = (pmNode != null) ? pmNode.SVNode : null;
						if (svNode != null)
						{
							list.Add(svNode);
						}
					}
				}
				this.CollectCheckedSVNodes(childNode, list);
			}
		}
		#endregion

		#region NavigatorControlEvents

		/// <summary>
		/// Occurs after the selection changed. This will not happen when the 
		/// selection is changed by the SelectedSVNodes property.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Also occurs when "Enter" or doubleclick is executed. Should open and edit the selected object.
		/// </summary>
		public event EventHandler PerformAction;


		/// <summary>
		/// Occurs before the context menu is opened, because of a right mouse click.
		/// </summary>
		public event EventHandler PopupContextMenu;


		/// <summary>
		/// Occurs when one of the child controls got the focus. The container should activate itself (make itself the parent).
		/// </summary>
		public event EventHandler FocusEnter;


		/// <summary>
		/// Occurs when no more child controls have the focus.
		/// </summary>
		public event EventHandler FocusLeave;


		/// <summary>
		/// Occurs after the Checked property of a checkbox has changed.
		/// </summary>
		public event EventHandler CheckChanged;

		#endregion

		#region Overrides

		/// <summary>
		/// Only the designer container is disposed here; global subscriptions are removed in
		/// OnHandleDestroyed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}


		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Keyboard focus is forwarded to the tree view, which owns the key and selection
			// handling.
			_treeTableView.Focus();
		}


		/// <summary>
		/// Global subscriptions are tied to the window handle and paired with OnHandleDestroyed, so
		/// a control whose handle is recreated resubscribes and refills.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			_model.AttachToEvents();
			// Active-view tracking exists only when the frame implements IFrame8.
			if (SystemInstances.Engine.Frame is IFrame8)
				((IFrame8)SystemInstances.Engine.Frame).ActiveViewChanged += new EventHandler(OnFrameActiveViewChanged);
			// Refill returns early without a handle, so the fill happens here when the
			// handle is created.
			if (!_onceRefilled)
				Refill();
			// Completes the undo-manager attachment that SetContent deferred because no handle
			// existed.
			if (_needToAttachToUndoMgr)
			{
				_needToAttachToUndoMgr = false;
				AttachToUndoMgr();
			}
			// Positioning depends on the final width and the scroll bar state, so it runs last.
			PlaceOptionsButton();
		}


		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			DetachFromUndoMgr();
			_model.DetachFromEvents();
			_model.Clear();
			// Resetting both flags makes the next handle creation refill and reattach to the undo
			// manager even if SetContent is not called again.
			_onceRefilled = false;
			_needToAttachToUndoMgr = true;
			if (SystemInstances.Engine.Frame is IFrame8)
				((IFrame8)SystemInstances.Engine.Frame).ActiveViewChanged -= new EventHandler(OnFrameActiveViewChanged);
		}

		#endregion

		#region InitializeComponent

		/// <summary>
		/// Designer-style setup; the timer is created enabled with a 500 ms interval, so
		/// OnTimerTick runs from the start, whether or not the tree has been filled.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavigatorControl));
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._timer = new System.Windows.Forms.Timer(this.components);
            this._optionsButton = new System.Windows.Forms.Panel();
            this._menuBar = new TD.SandBar.MenuBar();
            this.SuspendLayout();
            // 
            // _treeTableView
            // 
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.DoNotShrinkColumnsAutomatically = true;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = false;
            this._treeTableView.AfterCollapse += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventHandler(this.OnTreeTableViewAfterCollapse);
            this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            this._treeTableView.Scroll += new System.EventHandler(this.OnTreeTableViewScroll);
            this._treeTableView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseMove);
            this._treeTableView.MouseLeave += new System.EventHandler(this.OnTreeTableViewMouseLeave);
            this._treeTableView.DoubleClick += new System.EventHandler(this.OnTreeTableViewDoubleClick);
            this._treeTableView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseUp);
            this._treeTableView.Enter += new System.EventHandler(this.OnTreeTableViewEnter);
            this._treeTableView.Leave += new System.EventHandler(this.OnTreeTableViewLeave);
            this._treeTableView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseDown);
            this._treeTableView.BeforeEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this.OnTreeTableViewBeforeEdit);
            this._treeTableView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeTableViewKeyDown);
            this._treeTableView.AfterExpand += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventHandler(this.OnTreeTableViewAfterExpand);
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            this._timer.Interval = 500;
            this._timer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // _optionsButton
            // 
            resources.ApplyResources(this._optionsButton, "_optionsButton");
            this._optionsButton.Name = "_optionsButton";
            this._optionsButton.MouseLeave += new System.EventHandler(this._optionsButton_MouseLeave);
            this._optionsButton.Paint += new System.Windows.Forms.PaintEventHandler(this._optionsButton_Paint);
            this._optionsButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this._optionsButton_MouseDown);
            this._optionsButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this._optionsButton_MouseUp);
            this._optionsButton.MouseEnter += new System.EventHandler(this._optionsButton_MouseEnter);
            // 
            // _menuBar
            // 
			this._menuBar.Guid = new Guid("34cc6f8f-c31f-4ea1-8b56-e2d137495e87");
            resources.ApplyResources(this._menuBar, "_menuBar");
            this._menuBar.Name = "_menuBar";
            this._menuBar.OwnerForm = null;
            // 
            // NavigatorControl
            // 
            this.Controls.Add(this._menuBar);
            this.Controls.Add(this._optionsButton);
            this.Controls.Add(this._treeTableView);
            resources.ApplyResources(this, "$this");
            this.Name = "NavigatorControl";
            this.Enter += new System.EventHandler(this.OnFocusEnter);
            this.ResumeLayout(false);

		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Wait cursor and BeginUpdate here pair with EndUpdate and the default cursor in
		/// OnEndLengthyOperation; the model is expected to raise the two events in matching pairs.
		/// </summary>
		private void OnBeginLengthyOperation(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			_treeTableView.BeginUpdate();
		}


		private void OnEndLengthyOperation(object sender, EventArgs e)
		{
			_treeTableView.EndUpdate();
			Cursor = Cursors.Default;
		}


		private void OnTreeTableViewDoubleClick(object sender, EventArgs e)
		{
			try
			{
				// A SilentOperationCancelledException from a handler is swallowed, and any other
				// exception becomes an error message; the Return key, the menu entry and
				// FindObject use the same pattern.
				OnPerformAction(EventArgs.Empty);
			}
			catch (SilentOperationCancelledException)
			{
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);

			}
		}


		private void OnTreeTableViewKeyDown(object sender, KeyEventArgs e)
		{
			// Return performs the action. A letter key opens the find dialog seeded with that
			// letter; KeyValue for letters is the upper-case code regardless of Shift, so typing b
			// passes 'B'.
			if (e.KeyCode == Keys.Return)
			{
				try
				{
					OnPerformAction(EventArgs.Empty);
				}
				catch (SilentOperationCancelledException)
				{
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
			else if (e.KeyValue >= (int)'A' && e.KeyValue <= (int)'Z')
			{
				FindObject((char)e.KeyValue);
			}
		}


		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			// Suppressed while the SelectedSVNodes setter runs; the setter raises one notification
			// itself at the end.
			if (!_inSetSelectedSVNodes)
				OnSelectionChanged(EventArgs.Empty);
		}


		private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
		{
			// Right button release opens the context menu through the PopupContextMenu event, and
			// the right-button flag is cleared.
			if (e.Button == MouseButtons.Right)
				OnPopupContextMenu(EventArgs.Empty);
			_bRightMouseButtonDown = false;
		}


		private void OnTreeTableViewMouseMove(object sender, MouseEventArgs e)
		{
			// The model reports whether the hovered node changed, and the view repaints only then,
			// not on every mouse move.
			TreeTableViewNode viewNode = _treeTableView.GetNodeAt(e.X, e.Y);
			ITreeTableNode modelNode = _treeTableView.GetModelNode(viewNode);
			if (_model.SetHoveredNode(modelNode))
				_treeTableView.Refresh();
		}


		private void OnTreeTableViewMouseLeave(object sender, EventArgs e)
		{
			// Leaving the tree clears the hover highlight.
			if (_model.SetHoveredNode(null))
				_treeTableView.Refresh();
		}

		private void OnTreeTableViewEnter(object sender, EventArgs e)
		{
			// The tree view's focus changes are passed on as FocusEnter and FocusLeave so the
			// container can activate itself.
			OnFocusEnter(EventArgs.Empty);
		}


		private void OnTreeTableViewLeave(object sender, EventArgs e)
		{
			OnFocusLeave(EventArgs.Empty);
		}


		// predefined popup menu
		private void OnSortByName(object sender, EventArgs e)
		{
			// The flag is stored first and then the model resorts; OnBeforeSort and OnAfterSort
			// keep expansion and selection across the sort.
			this.SortByType = false;
			if (_model != null)
				_model.Sort();
		}


		// predefined popup menu
		private void OnSortByType(object sender, EventArgs e)
		{
			this.SortByType = true;
			if (_model != null)
				_model.Sort();
		}


		// predefined popup menu
		private void OnSortAscending(object sender, EventArgs e)
		{
			this.SortAscending = true;
			if (_model != null)
				_model.Sort();
		}


		// predefined popup menu
		private void OnSortDescending(object sender, EventArgs e)
		{
			this.SortAscending = false;
			if (_model != null)
				_model.Sort();
		}


		// predefined popup menu
		private void OnPerformAction(object sender, EventArgs e)
		{
			try
			{
				OnPerformAction(EventArgs.Empty);
			}
			catch (SilentOperationCancelledException)
			{
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);

			}
		}


		// predefined popup menu
        private void OnTrackActiveEditor(object sender, System.EventArgs e)
		{
			// Flips a global option, so every navigator reading OptionsHelper.TrackActiveEditor is
			// affected, not only this one.
			OptionsHelper.TrackActiveEditor = !OptionsHelper.TrackActiveEditor;
		}


		// predefined popup menu
		private void OnFindObject(object sender, EventArgs e)
		{
			// '\0' opens the find dialog without an initial letter.
			FindObject('\0');
		}


		/// <summary>
		/// Handles this control's own Enter event and is a different overload from the protected
		/// OnFocusEnter(EventArgs), which raises FocusEnter.
		/// </summary>
		private void OnFocusEnter(object sender, EventArgs e)
		{
			_treeTableView.Focus();
		}



		private void OnActionUndone(object sender, UndoEventArgs e)
		{
			// Undo and redo notifications are handled the same way.
			SelectUndoRedoTarget(sender, e);
		}


		private void OnActionRedone(object sender, UndoEventArgs e)
		{
			SelectUndoRedoTarget(sender, e);
		}


		/// <summary>
		/// Reacts only when the sender is the undo manager of this control's current project and
		/// the result is a Guid of an object that has a view node and an SVNode; that object then
		/// becomes the sole selection. Any exception is swallowed.
		/// </summary>
		private void SelectUndoRedoTarget(object sender, UndoEventArgs e)
		{
            try
            {
                int nProjectHandle = _model.GetEffectiveProjectHandle();
                IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
                if (undoMgr == sender && e.Result != null && e.Result is Guid)
                {
                    Guid objectGuid = (Guid)e.Result;
                    ObjectNode objectNode = _model.GetObjectNode(objectGuid);
                    TreeTableViewNode viewNode = _treeTableView.GetViewNode(objectNode);
                    if (viewNode != null)
                    {
                        IProjectModelNode pmNode = _model.GetPMNode(objectGuid);
                        ISVNode svNode = (pmNode != null) ? pmNode.SVNode : null;
                        if (svNode != null)
                        {
                            this.SelectedSVNodes = new ISVNode[] { svNode };
                            _treeTableView.Focus();
                        }
                    }
                }
            }
            catch
            {
                // no need to see any trouble here
            }
		}


		/// <summary>
		/// Only a model whose own handle is negative reacts: its undo subscriptions move from the
		/// old project's manager to the new one's. Detaching is guarded by the existence check and
		/// a catch-all.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (_model.ProjectHandle < 0)
			{
				if (oldProject != null)
				{
					if (!(SystemInstances.ObjectMgr is IObjectManager8) ||
						((IObjectManager8)SystemInstances.ObjectMgr).ExistsProject(oldProject.Handle))
					{
						try
						{
							IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(oldProject.Handle);
							Debug.Assert(undoMgr != null);
							undoMgr.ActionUndone -= new UndoEventHandler(OnActionUndone);
							undoMgr.ActionRedone -= new UndoEventHandler(OnActionRedone);
						}
						catch
						{
							// no need to see any trouble here
						}
					}
				}
				// Attaching to the new project has no try/catch, so an exception from
				// GetUndoManager reaches whoever raised PrimaryProjectSwitched.
				if (newProject != null)
				{
					IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(newProject.Handle);
					Debug.Assert(undoMgr != null);
					undoMgr.ActionUndone += new UndoEventHandler(OnActionUndone);
					undoMgr.ActionRedone += new UndoEventHandler(OnActionRedone);
				}
			}
		}


		private void OnFrameActiveViewChanged(object sender, EventArgs e)
		{
			// Tracking needs the option on, a model handle of exactly -1, a front editor on the
			// same effective project, and an object other than the last one tracked.
			if (!OptionsHelper.TrackActiveEditor)
				return;
			if (_model.ProjectHandle != -1)
				return;
			IEditorView frontEditor = SystemInstances.Engine.Frame.EditorViewInFront;
			if (frontEditor == null || frontEditor.Editor == null)
				return;
			if (frontEditor.Editor.ProjectHandle != _model.GetEffectiveProjectHandle())
				return;
			if (_trackedObjectGuid == frontEditor.Editor.ObjectGuid)
				return;
			// The guid is recorded before the lookups, so an editor whose object is not in this
			// tree is not retried until another editor comes to the front.
			_trackedObjectGuid = frontEditor.Editor.ObjectGuid;
			ObjectNode objectNode = _model.GetObjectNode(frontEditor.Editor.ObjectGuid);
			if (objectNode == null)
				return;
			IProjectModelNode pmNode = _model.GetPMNode(frontEditor.Editor.ObjectGuid);
			if (pmNode == null)
				return;
			// Assigning SelectedSVNodes raises SelectionChanged once.
			this.SelectedSVNodes = new ISVNode[] { pmNode.SVNode };
		}


		private void OnAfterRefill(object sender, EventArgs e)
		{
			// After every refill the persisted expansion state is reapplied.
			RestoreExpandedObjects(STATEGUID_PERSISTENT);
		}


		/// <summary>
		/// Always expands the top-level node first. It then compares the current expansion list
		/// with the saved one and reapplies the saved one only when they differ. The flag keeps
		/// StoreExpandedObjects, which runs from the AfterExpand and AfterCollapse events, from
		/// overwriting the saved state halfway through, and it defers PlaceOptionsButton to
		/// finally.
		/// </summary>
		private void RestoreExpandedObjects(Guid stateGuid)
		{
			try
			{
				_bInRestoreExpandedObjects = true;

				// expand top level node
				TreeTableViewNode topLevelViewNode;
				if (_model.TopLevelNode != null)
				{
					topLevelViewNode = _treeTableView.GetViewNode(_model.TopLevelNode);
					if (topLevelViewNode != null)
						topLevelViewNode.Expand();
				}

				// get expansion state to restore
				Guid[] aExpandedObjects = null;
				// The persistent slot is read from project options only when a persistence guid is
				// set and the model's own handle is negative; other slots come from the in-memory
				// dictionary, and a missing key leaves the array null, which ends the method.
				if (stateGuid == STATEGUID_PERSISTENT)
				{
					if (_persistenceGuid != Guid.Empty && _model.ProjectHandle < 0)
						aExpandedObjects = ProjectOptionsHelper.GetExpandedObjects(_persistenceGuid);
				}
				else
				{
					_expansionStates.TryGetValue(stateGuid, out aExpandedObjects);
				}

				// create current expansion state
				LList<Guid> currentExpansionState = new LList<Guid>();
				// The list is built post-order, the same order in which it was stored, so an
				// element-wise comparison is possible. For example, expanded node A holding
				// expanded node B gives [B, A].
				this.CollectExpandedObjects(_treeTableView.Nodes, currentExpansionState);

				// compare expansion states
				bool bChanged = false;
				if (aExpandedObjects != null)
				{
					// A different length or any mismatch counts as a change, so the same set in a
					// different order also triggers a restore.
					if (currentExpansionState.Count != aExpandedObjects.Length)
						bChanged = true;
					else
						for (int i = 0; i < currentExpansionState.Count; i++)
							if (currentExpansionState[i] != aExpandedObjects[i])
							{
								bChanged = true;
								break;
							}
				}

				// restore main node if changed
				if (bChanged)
				{
					int i;
					TreeTableViewNode viewNode;
					// Only the subtrees under the top-level node are collapsed; the top-level node
					// itself stays expanded from the first step.
					if (_model.TopLevelNode != null)
						for (i = 0; i < _model.TopLevelNode.ChildCount; i++)
						{
							viewNode = _treeTableView.GetViewNode(_model.TopLevelNode.GetChild(i));
							if (viewNode != null)
								viewNode.CollapseAll();
						}
					ObjectNode objectNode;
					TreeTableViewNode treeViewNode;
					// Saved guids whose node no longer has a view node are skipped, so the
					// restored state is a subset of the saved one once objects have disappeared.
					foreach (Guid objectGuid in aExpandedObjects)
					{
						objectNode = _model.GetObjectNode(objectGuid);
						treeViewNode = _treeTableView.GetViewNode(objectNode);
						if (treeViewNode != null)
							treeViewNode.Expand();
					}
				}

			}
			finally
			{
				_bInRestoreExpandedObjects = false;

				PlaceOptionsButton();
			}
		}


		/// <summary>
		/// Acts only when the slot holds an array: the selection is cleared, then each saved node
		/// is selected, scrolled into view and focused, so the last one ends up focused. An empty
		/// array leaves nothing selected.
		/// </summary>
		private void RestoreSelectedObjects(Guid stateGuid)
		{
			try
			{
				_bInRestoreSelectedObjects = true;

				Guid[] aSelectedObjects;
				_selectionStates.TryGetValue(stateGuid, out aSelectedObjects);
				if (aSelectedObjects != null)
				{
					foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
						viewNode.Selected = false;
					ObjectNode objectNode;
					TreeTableViewNode newSelectedViewNode;
					foreach (Guid objectGuid in aSelectedObjects)
					{
						objectNode = _model.GetObjectNode(objectGuid);
						newSelectedViewNode = _treeTableView.GetViewNode(objectNode);
						if (newSelectedViewNode != null)
						{
							newSelectedViewNode.EnsureVisible();
							newSelectedViewNode.Selected = true;
							newSelectedViewNode.Focus();
						}
					}
				}

			}
			finally
			{
				_bInRestoreSelectedObjects = false;
			}
		}


		private void StoreExpandedObjects(Guid stateGuid)
		{
			// A store during a restore would record a half-restored tree, so it is skipped.
			if (_bInRestoreExpandedObjects)
				return;

			LList<Guid> currentExpansionState = new LList<Guid>();
			this.CollectExpandedObjects(_treeTableView.Nodes, currentExpansionState);

			// Writes to project options under the same conditions used for reading it back in
			// RestoreExpandedObjects; other slots overwrite their dictionary entry.
			if (stateGuid == STATEGUID_PERSISTENT)
			{
				if (_persistenceGuid != Guid.Empty && _model.ProjectHandle < 0)
					ProjectOptionsHelper.SetExpandedObjects(_persistenceGuid, currentExpansionState.ToArray());
			}
			else
			{
				_expansionStates[stateGuid] = currentExpansionState.ToArray();
			}
		}


		private void StoreSelectedObjects(Guid stateGuid)
		{
			// Records the guids of selected object nodes only; other selected node kinds are lost
			// on restore.
			if (_bInRestoreSelectedObjects)
				return;

			LList<Guid> currentSelectionState = new LList<Guid>(_treeTableView.SelectedNodes.Count);
			ObjectNode objectNode;
			foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
			{
				objectNode = _treeTableView.GetModelNode(viewNode) as ObjectNode;
				if (objectNode != null)
					currentSelectionState.Add(objectNode.ObjectGuid);
			}

			_selectionStates[stateGuid] = currentSelectionState.ToArray();
		}


		/// <summary>
		/// Children are visited before their parent is added, which gives the post-order that
		/// RestoreExpandedObjects compares against.
		/// </summary>
		private void CollectExpandedObjects(TreeTableViewNodeCollection nodes, IList<Guid> listToFill)
		{
			Debug.Assert(nodes != null);
			Debug.Assert(listToFill != null);
			ObjectNode objectNode;
			foreach (TreeTableViewNode viewNode in nodes)
			{
				this.CollectExpandedObjects(viewNode.Nodes, listToFill);
				if (viewNode.Expanded)
				{
					objectNode = _treeTableView.GetModelNode(viewNode) as ObjectNode;
					if (objectNode != null)
						listToFill.Add(objectNode.ObjectGuid);
				}
			}
		}


		private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
        {
            // _bRightMouseButtonDown is cleared again in OnTreeTableViewMouseUp.
            _bRightMouseButtonDown = (e.Button == MouseButtons.Right);
            TreeTableViewNode viewNode = _treeTableView.GetNodeAt(e.X, e.Y);
            // The type test also rejects a null node. Action buttons are handled in the else
            // branch only, so they do not respond while CheckableNodes is true.
            if (CheckableNodes && viewNode is TreeTableViewNode)
            {
                ObjectNode objectNode = _treeTableView.GetModelNode(viewNode) as ObjectNode;
                if (objectNode != null)
                {
                    Rectangle nodeBounds = viewNode.GetBounds(0, CellBoundsPortion.Cell);
                    // The check box hit area is the first 20 pixels of the first column's cell,
                    // over the full row height.
                    Rectangle checkBoxBounds = new Rectangle(nodeBounds.X, nodeBounds.Y, 20, nodeBounds.Height);
                    if (checkBoxBounds.Contains(e.X, e.Y))
                    {
                        try
                        {
                            _treeTableView.BeginUpdate();
                            this.Cursor = Cursors.WaitCursor;
                            // The clicked node flips. If it is part of the selection, every
                            // selected object node gets the same new value; for example, clicking
                            // an unchecked node selected together with two others checks all
                            // three.
                            bool bChecked = !objectNode.Checked;
                            objectNode.Checked = bChecked;
                            if (viewNode.Selected)
                            {
                                foreach (TreeTableViewNode selectedViewNode in _treeTableView.SelectedNodes)
                                {
                                    ObjectNode selectedObjectNode = _treeTableView.GetModelNode(selectedViewNode) as ObjectNode;
                                    if (selectedObjectNode != null)
                                    {
                                        selectedObjectNode.Checked = bChecked;
                                    }
                                }
                            }
                            // Raised once per click regardless of how many nodes changed.
                            this.OnCheckChanged(EventArgs.Empty);
                        }
                        finally
                        {
                            this.Cursor = Cursors.Default;
                            _treeTableView.EndUpdate();
                        }
                    }
                }
            }
            else if (viewNode is TreeTableViewNode)
            {
                try
                {
                    // Action buttons come from the node's first value, the icon rectangles from
                    // ObjectNodeRenderer.GetCellAreas, and the first rectangle that contains the
                    // click gets its callback.
                    ITreeTableNode node = _treeTableView.GetModelNode(viewNode);
                    INavigatorControlObjectNodeData objectData = node.GetValue(0) as INavigatorControlObjectNodeData;
                    if (objectData != null && objectData.ActionButtonIcons != null)
                    {
                        Rectangle treeTableViewNodeBounds;
                        Rectangle[] iconBounds;
                        Rectangle iconsBounds, columnsBounds, topBounds;
                        Rectangle[] actionButtonIconsBounds;
                        ObjectNodeRenderer.GetCellAreas(viewNode, _model, out treeTableViewNodeBounds, out iconBounds, out iconsBounds, out columnsBounds, out topBounds, out actionButtonIconsBounds);
                        for (int i = 0; i < actionButtonIconsBounds.Length; ++i)
                        {
                            if (actionButtonIconsBounds[i].Contains(e.X, e.Y))
                            {
                                // The callback receives a null stub when the node is not an
                                // ObjectNode or its object no longer exists in the project.
                                IMetaObjectStub stubObject = null;
                                ObjectNode objectNode = node as ObjectNode;
                                if (objectNode != null && SystemInstances.ObjectMgr.ExistsObject(_model.GetEffectiveProjectHandle(),
                                    objectNode.ObjectGuid))
                                {
                                    stubObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.GetEffectiveProjectHandle(),
                                        objectNode.ObjectGuid);
                                }
                                NavigatorActionButtonExecuteCallback cb = objectData.ActionButtonExecuteCallbacks[i];
                                cb(this, stubObject, actionButtonIconsBounds[i], null);
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
		

		private void OnTreeTableViewAfterCollapse(object sender, TreeTableViewEventArgs e)
		{
			// Every user expand or collapse persists the state, unless a restore is running, and
			// repositions the options button because the scroll bar may have appeared or gone.
			StoreExpandedObjects(STATEGUID_PERSISTENT);
			PlaceOptionsButton();
		}


		private void OnTreeTableViewAfterExpand(object sender, TreeTableViewEventArgs e)
		{
			StoreExpandedObjects(STATEGUID_PERSISTENT);
			PlaceOptionsButton();
		}


		private void OnObjectNodeAdded(object sender, ObjectNodeEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			// Newly added nodes are scrolled into view.
			TreeTableViewNode viewNode = _treeTableView.GetViewNode(e.ObjectNode);
			if (viewNode != null)
				viewNode.EnsureVisible();
		}


		private void OnTreeTableViewBeforeEdit(object sender, TreeTableViewEditEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			// Renaming is allowed only for object nodes whose object reports CanRename; other node
			// kinds and any failure while reading the object cancel the edit.
			try
			{
				ObjectNode objectNode = _treeTableView.GetModelNode(e.Node) as ObjectNode;
				if (objectNode != null)
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_model.GetEffectiveProjectHandle(), objectNode.ObjectGuid);
					Debug.Assert(metaObject != null);
					e.Cancel = !metaObject.Object.CanRename;
				}
				else
					e.Cancel = true; // silently ignore, we don't know what we should be editing
			}
			catch
			{
				e.Cancel = true; // silently ignore, we don't know what we should be editing
			}
		}


		private void OnBeforeSort(object sender, EventArgs e)
		{
			// Sorting rebuilds the visible order, so expansion and selection are saved in the
			// temporary slot beforehand and restored by OnAfterSort.
			StoreExpandedObjects(STATEGUID_TEMP);
			StoreSelectedObjects(STATEGUID_TEMP);
		}


		private void OnAfterSort(object sender, EventArgs e)
		{
			RestoreExpandedObjects(STATEGUID_TEMP);
			RestoreSelectedObjects(STATEGUID_TEMP);
		}


		private void OnTreeTableViewNodeDrag(object sender, TreeTableViewDragEventArgs e)
		{
			// Dragging is disabled when the effective project handle is negative.
			int nProjectHandle = _model.GetEffectiveProjectHandle();
			if (nProjectHandle < 0)
				return;

			// The undo step is set only after DoDragDrop returns. An early return, such as for an
			// unknown object or no object dragged, still ends the compound action in finally and rolls it back.
			bool bDataTransferredSuccessfully = false;
			int objCount = SystemInstances.ObjectMgr.GetObjectCount(nProjectHandle);
			// Snapshots the tree in the drag slot so a failed drag can be rolled back to how it
			// looked before.
			StoreExpandedObjects(STATEGUID_DND);
			StoreSelectedObjects(STATEGUID_DND);
			try
			{
				Cursor = Cursors.WaitCursor;
				// Everything done during the drag, including a drop onto this same tree, is
				// collected into one compound undo action, which finally always ends.
				IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
				undoMgr.BeginCompoundAction("Drag and drop");
				ObjectNode[] aDraggedNodes = GetSelectedObjectNodes();
				foreach (ObjectNode objectNode in aDraggedNodes)
				{
					// A drag containing an unknown object is refused.
					if (typeof(IUnknownObject).IsAssignableFrom(objectNode.ObjectType))
						return;
				}
				IDataObject dataObject = _model.NodesDrag(aDraggedNodes); 
				if (dataObject != null)
				{
					// DoDragDrop blocks until the drop or cancellation, and this control's own
					// DragOver and DragDrop handlers may run inside it. A result of None counts as
					// a failure.
					DragDropEffects dde = _treeTableView.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move);
					bDataTransferredSuccessfully = (dde != DragDropEffects.None); // all the rest is not allowed to throw anyway. not sure

					int objCount2 = SystemInstances.ObjectMgr.GetObjectCount(nProjectHandle); // paranoic#5: just to provoke an exception if informations are out of date
				}
			}
			catch (SilentOperationCancelledException)
			{
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle).EndCompoundAction();
				// On failure the compound action is undone and the snapshot restored, then the
				// restored expansion is persisted, since the store was suppressed during the
				// restore.
				if (!bDataTransferredSuccessfully)
				{
					try
					{
						SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle).Undo();
						RestoreExpandedObjects(STATEGUID_DND);
						RestoreSelectedObjects(STATEGUID_DND);
						StoreExpandedObjects(STATEGUID_PERSISTENT);
					}
					catch (SilentOperationCancelledException)
					{
					}
					catch (Exception ex)
					{
						SystemInstances.Engine.MessageService.Error(ex.Message);
					}
				}
				Cursor = Cursors.Default;
			}
		}


		/// <summary>
		/// Picks the drop effect from the model's verdict for the node under the pointer; any
		/// exception turns the effect into None.
		/// </summary>
		private void OnTreeTableViewDragOver(object sender, DragEventArgs e)
		{
			try
			{
				Point clientPoint = _treeTableView.PointToClient(new Point(e.X, e.Y));
				TreeTableViewNode viewNode = _treeTableView.GetNodeAt(clientPoint.X, clientPoint.Y);
				ITreeTableNode modelNode = _treeTableView.GetModelNode(viewNode);
				bool bAltDown = (e.KeyState & 8) == 8; // CTRL value = 8, Alt value = 32
				bool bAllowMove, bAllowCopy, bAppendOnly;
				_model.DragOver(modelNode, e.Data, out bAllowMove, out bAllowCopy, out bAppendOnly);
				// Append-only targets start the delayed action on the hovered node and accept the
				// drop whatever the allow flags say, copying with the modifier and moving without
				// it.
				if (bAppendOnly)
				{
					DelayedPerformAction(viewNode);
					e.Effect = bAltDown ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				else if (bAltDown)
				{
					// With the modifier only copy is allowed; without it move is preferred, then
					// copy. For example, move not allowed, copy allowed and no modifier gives
					// Copy.
					if (bAllowCopy)
						e.Effect = DragDropEffects.Copy;
					else
						e.Effect = DragDropEffects.None;
				}
				else if (bAllowMove)
				{
					e.Effect = DragDropEffects.Move;
				}
				else if (bAllowCopy)
				{
					e.Effect = DragDropEffects.Copy;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
				DragDropEffects allowedEffects = DragDropEffects.None;
				if (bAllowMove)
					allowedEffects|=DragDropEffects.Move;
				if (bAllowCopy)
					allowedEffects|=DragDropEffects.Copy;
			}
			catch
			{
				e.Effect = DragDropEffects.None;
			}
		}


		/// <summary>
		/// When the hovered node changes, the timestamp restarts, that node becomes the sole
		/// selection and this view is made active; OnTimerTick performs the action after half a
		/// second on the same node. Hovering empty space clears the pending node without selecting.
		/// </summary>
		private void DelayedPerformAction(TreeTableViewNode node)
		{
			if (node != _delayedPerformActionNode)
			{
				_delayedPerformActionNode = node;
				_nDelayedPerformActionTick = DateTime.UtcNow.Ticks;
				if (_delayedPerformActionNode != null)
				{
					_treeTableView.DeselectAll();
					_delayedPerformActionNode.Selected = true;
					SystemInstances.Engine.Frame.ActiveView = this;
				}
			}
		}


		private void OnTreeTableViewDragDrop(object sender, DragEventArgs e)
		{
			bool bDragDropOk = false;
			try
			{
				Cursor = Cursors.WaitCursor;
				Point clientPoint = _treeTableView.PointToClient(new Point(e.X, e.Y));
				TreeTableViewNode viewNode = _treeTableView.GetNodeAt(clientPoint.X, clientPoint.Y);
				ITreeTableNode parentNode = _treeTableView.GetModelNode(viewNode);
                // For object nodes and the top-level node, interceptors are told about the drop
                // first, with Guid.Empty as the parent for the top level, and may change the
                // effect through arg.Effects. Drops on other node kinds skip this step.
                if (parentNode is ObjectNode)
                {
                    ObjectNode parentObjectNode = parentNode as ObjectNode;
                    SVNodesDragDropEventArgs arg = new SVNodesDragDropEventArgs(_model.GetEffectiveProjectHandle(),
                        parentObjectNode.ObjectGuid, e.Data, e.Effect);
                    (SystemInstances.ObjectMgr as ISVInterceptionProvider3).RaiseNodesDragDrop(
                        SystemInstances.ObjectMgr.GetStructuredView(_model.GetEffectiveProjectHandle(), _model.StructuredViewGuid), arg);
                    e.Effect = arg.Effects;
                }
                else if (parentNode is TopLevelNode)
                {
                    SVNodesDragDropEventArgs arg = new SVNodesDragDropEventArgs(_model.GetEffectiveProjectHandle(),
                        Guid.Empty, e.Data, e.Effect);
                    (SystemInstances.ObjectMgr as ISVInterceptionProvider3).RaiseNodesDragDrop(
                        SystemInstances.ObjectMgr.GetStructuredView(_model.GetEffectiveProjectHandle(), _model.StructuredViewGuid), arg);
                    e.Effect = arg.Effects;
                }

				if (e.Effect != DragDropEffects.None)
				{
				    // Only an effect of exactly Move counts as a move; any other non-None effect
				    // is passed as a copy. The returned guids become the new selection.
				    Guid[] insertedNodeGuids = _model.DragDrop(parentNode, e.Data, e.Effect == DragDropEffects.Move, out bDragDropOk);
					if (insertedNodeGuids != null)
					{
						// select inserted nodes
						LList<ISVNode> svNodes = new LList<ISVNode>(insertedNodeGuids.Length);
						IProjectModelNode projectModelNode;
						ISVNode svNode;
						foreach (Guid objectGuid in insertedNodeGuids)
						{
							projectModelNode = _model.GetPMNode(objectGuid);
							svNode = (projectModelNode != null) ? projectModelNode.SVNode : null;
							if (svNode != null)
								svNodes.Add(svNode);
						}
						this.SelectedSVNodes = svNodes.ToArray();
					}
				}
			}
			catch (SilentOperationCancelledException)
			{
				// nothing to do here
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			// Reporting None makes DoDragDrop return None to the drag source, and for drags
			// started in this tree OnTreeTableViewNodeDrag then undoes the compound action.
			// Exceptions also end here, because bDragDropOk stays false.
			if (!bDragDropOk)
            {
                User32.MessageBeep(0);
				e.Effect = DragDropEffects.None;
            }
		}


		private void OnTimerTick(object sender, EventArgs e)
		{
			// Guards against a tick arriving while an earlier tick is still working, for example
			// when a PerformAction handler shows a modal dialog and the message loop keeps
			// running.
			if (_bInOnTimer)
				return;
			try
			{
				_bInOnTimer = true;
				if (_model != null)
					_model.ProcessQueuedNodesToUpdate();
				if (_delayedPerformActionNode != null)
				{
					// DateTime ticks are 100 ns, so 5,000,000 ticks is 0.5 s; with the 500 ms
					// timer, the action fires between about 0.5 and 1 s after hovering starts on a
					// node.
					if (DateTime.UtcNow.Ticks - _nDelayedPerformActionTick > 5000000)
					{
						OnPerformAction(EventArgs.Empty);
						_delayedPerformActionNode = null;
						_nDelayedPerformActionTick = 0;
					}
				}
				// Scroll bar visibility is polled on every tick, and the button is repositioned
				// only when it changes.
				bool bVerticalScrollBarVisible = IsVerticalScrollBarVisible();
				if (bVerticalScrollBarVisible != _bVerticalScrollBarVisible)
				{
					_bVerticalScrollBarVisible = bVerticalScrollBarVisible;
					PlaceOptionsButton();
				}
			}
			finally
			{
				_bInOnTimer = false;
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			// The button sits at the right edge, so a width change moves it; the tree is repainted
			// as well.
			PlaceOptionsButton();
			_treeTableView.Refresh();
		}


		private void OnTreeTableViewScroll(object sender, EventArgs e)
		{
			// Every scroll repaints the whole view.
			_treeTableView.Refresh();
		}


		private void PlaceOptionsButton()
		{
			// Skipped during an expansion restore; that restore calls this method in its finally
			// block instead.
			if (_bInRestoreExpandedObjects)
				return;
			// The button is one scroll bar wide and one thumb tall at the top right, shifted one
			// bar width left when the vertical scroll bar is shown. For example, with width 200
			// and bar width 17, x is 200-34-1=165 with the bar and 182 without.
			if (IsVerticalScrollBarVisible())
			{
				_optionsButton.Bounds = new Rectangle(
					this.Width - 2 * SystemInformation.VerticalScrollBarWidth - 1, 
					SystemInformation.BorderSize.Height, 
					SystemInformation.VerticalScrollBarWidth, 
					SystemInformation.VerticalScrollBarThumbHeight);
			}
			else
			{
				_optionsButton.Bounds = new Rectangle(
					this.Width - SystemInformation.VerticalScrollBarWidth - 1, 
					SystemInformation.BorderSize.Height, 
					SystemInformation.VerticalScrollBarWidth,
					SystemInformation.VerticalScrollBarThumbHeight);
			}
		}


		private bool IsVerticalScrollBarVisible()
		{
			// Hit-tests a point 3 pixels inside the top-right corner of the tree view's first
			// child control. WM_NCHITTEST takes screen coordinates packed as x in the low 16 bits
			// and y in the high 16 bits, and an HTVSCROLL answer means the scroll bar is there.
			Point p = new Point(_treeTableView.Width - 3, 3);
			p = _treeTableView.PointToScreen(p);
			int n = User32.SendMessage(_treeTableView.Controls[0].Handle, 
				WindowsMessages.WM_NCHITTEST, 0, (uint)(p.X | (p.Y << 16)));
			return (n == (int)WindowsConstants.HTVSCROLL);
		}

		private void _optionsButton_Paint(object sender, PaintEventArgs e)
		{
			// The button is drawn one pixel larger on every side so its border falls outside the
			// panel. The icon is centred, with the +1 rounding up; for example, a 17-pixel panel
			// and a 16-pixel icon give x = (17-16+1)/2 = 1.
			Rectangle clipBounds = new Rectangle(-1, -1, _optionsButton.Width + 2, _optionsButton.Height + 2);
			Rectangle bounds = new Rectangle(0, 0, _optionsButton.Width, _optionsButton.Height);
			Rectangle iconBounds = new Rectangle(
				(_optionsButton.Width - Strings.Options.Width + 1) / 2,
				(_optionsButton.Height - Strings.Options.Height + 1) / 2, 
				Strings.Options.Width, 
				Strings.Options.Height);

			// compute button state
			System.Windows.Forms.VisualStyles.PushButtonState state;
			// The state is read from the live mouse position and buttons at paint time, which is
			// why the mouse handlers below only call Refresh.
			if (bounds.Contains(_optionsButton.PointToClient(MousePosition)))
			{
				if (MouseButtons == MouseButtons.Left)
					state = System.Windows.Forms.VisualStyles.PushButtonState.Pressed;
				else
					state = System.Windows.Forms.VisualStyles.PushButtonState.Hot;
			}
			else
				state = System.Windows.Forms.VisualStyles.PushButtonState.Normal;

			// draw button
			e.Graphics.FillRectangle(SystemBrushes.Window, clipBounds);
			ButtonRenderer.DrawParentBackground(e.Graphics, clipBounds, _optionsButton);
			ButtonRenderer.DrawButton(e.Graphics, clipBounds, false, state);
			e.Graphics.DrawIconUnstretched(Strings.Options, iconBounds);
		}


		private void _optionsButton_MouseEnter(object sender, EventArgs e)
		{
			_optionsButton.Refresh();
		}


		private void _optionsButton_MouseLeave(object sender, EventArgs e)
		{
			_optionsButton.Refresh();
		}


		private void _optionsButton_MouseDown(object sender, MouseEventArgs e)
		{
			_optionsButton.Refresh();
		}


		private void _optionsButton_MouseUp(object sender, MouseEventArgs e)
		{
			// The popup is rebuilt on every click inside a fresh MenuBarItem, which is added to
			// the hidden menu bar, shown below the button, and then cleared.
			_optionsButton.Refresh();
            MenuBarItem mbi = new MenuBarItem();
			_menuBar.Items.Add(mbi);

			// Perform action appears only with a selection and EnablePerformAction set.
			if (_treeTableView.SelectedNodes.Count > 0 && _bEnablePerformAction)
			{
                MenuButtonItem mbiPerformAction = new MenuButtonItem();
                mbiPerformAction.Text = Strings.PerformActionText;
                mbiPerformAction.Icon = (Icon)Strings.PerformActionIcon;
                mbiPerformAction.BeginGroup = false;
                mbiPerformAction.Checked = false; // nothing to check
                mbiPerformAction.Activate += new EventHandler(OnPerformAction);
                mbi.Items.Add(mbiPerformAction);
            }

			MenuButtonItem mbiFind = new MenuButtonItem();
            mbiFind.Text = Strings.FindObjectText;
            mbiFind.Icon = (Icon)Strings.FindObjectIcon;
            mbiFind.BeginGroup = true;
            mbiFind.Checked = false;
            mbiFind.Activate += new EventHandler(OnFindObject);
            mbi.Items.Add(mbiFind);
			
			if (_bShowMenuSortOrder)
			{
				MenuButtonItem mbiSortAscending = new MenuButtonItem();
				mbiSortAscending.Text = Strings.SortAscending;
				mbiSortAscending.Icon = null;
				mbiSortAscending.BeginGroup = true;
				// Check marks reflect the current settings, and each pair of entries is mutually
				// exclusive.
				mbiSortAscending.Checked = this.SortAscending;
				mbiSortAscending.Activate += new EventHandler(OnSortAscending);
				mbi.Items.Add(mbiSortAscending);

				MenuButtonItem mbiSortDescending = new MenuButtonItem();
				mbiSortDescending.Text = Strings.SortDescending;
                mbiSortDescending.Icon = null;
				mbiSortDescending.BeginGroup = false;
				mbiSortDescending.Checked = !this.SortAscending;
				mbiSortDescending.Activate += new EventHandler(OnSortDescending);
				mbi.Items.Add(mbiSortDescending);
			}
			if (_bShowMenuSortType)
			{
				MenuButtonItem mbiSortByType = new MenuButtonItem();
				mbiSortByType.Text = Strings.SortByType;
				mbiSortByType.Icon = null;
				mbiSortByType.BeginGroup = true;
				mbiSortByType.Checked = this.SortByType;
				mbiSortByType.Activate += new EventHandler(OnSortByType);
				mbi.Items.Add(mbiSortByType);
				
				MenuButtonItem mbiSortByName = new MenuButtonItem();
				mbiSortByName.Text = Strings.SortByName;
				mbiSortByName.Icon = null;
				mbiSortByName.BeginGroup = false;
				mbiSortByName.Checked = !this.SortByType;
				mbiSortByName.Activate += new EventHandler(OnSortByName);
				mbi.Items.Add(mbiSortByName);
			}
			MenuButtonItem mbiTrackActiveEditor = new MenuButtonItem();
			mbiTrackActiveEditor.Text = Strings.TrackActiveEditor;
			mbiTrackActiveEditor.Icon = null;
			mbiTrackActiveEditor.BeginGroup = true;
			mbiTrackActiveEditor.Checked = OptionsHelper.TrackActiveEditor;
			mbiTrackActiveEditor.Activate += new EventHandler(OnTrackActiveEditor);
			mbi.Items.Add(mbiTrackActiveEditor);

			mbi.Show(this, new Point(_optionsButton.Left, _optionsButton.Bottom + 1));
			_menuBar.Items.Clear();
		}


		public bool ShowMenuSortOrder
		{
			// ShowMenuSortOrder and ShowMenuSortType only control whether the sort entries appear
			// in the options menu.
			get { return _bShowMenuSortOrder; }
			set { _bShowMenuSortOrder = value; }
		}
		// field
		private bool _bShowMenuSortOrder = true;


		public bool ShowMenuSortType
		{
			get { return _bShowMenuSortType; }
			set { _bShowMenuSortType = value; }
		}
		// field
		private bool _bShowMenuSortType = true;
		#endregion
		#region IProjectModelNavigator

		public IProjectModelProvider ProjectModelProvider
		{
			// Pass-through to the model's provider.
			get { return _model.ProjectModelProvider; }
			set { _model.ProjectModelProvider = value; }
		}
		#endregion INavigatorControl

		#region IHasAssociatedOnlineHelpTopic

		public string GetOnlineHelpKeyword()
		{
			// Uses the primary project's selection, not this control's, and answers only when
			// exactly one node is selected and its object type implements
			// IHasAssociatedOnlineHelpTopic; otherwise it returns null.
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			if (primaryProject == null)
				return null;
			if (primaryProject.SelectedSVNodes != null &&
				primaryProject.SelectedSVNodes.Length == 1)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(
					primaryProject.SelectedSVNodes[0].ProjectHandle,
					primaryProject.SelectedSVNodes[0].ObjectGuid);
				if (typeof(IHasAssociatedOnlineHelpTopic).IsAssignableFrom(
					metaObjectStub.ObjectType))
				{
					IHasAssociatedOnlineHelpTopic hasOHKeyword = 
						(SystemInstances.ObjectMgr.GetObjectToRead(
						metaObjectStub.ProjectHandle,
						metaObjectStub.ObjectGuid).Object as IHasAssociatedOnlineHelpTopic);
					if (hasOHKeyword != null)
						return hasOHKeyword.GetOnlineHelpKeyword();
				}
			}
			return null;		
		}
		


		#endregion

		#region IHasAssociatedOnlineHelpTopic Members


		public string GetOnlineHelpUrl()
		{
			// Same selection rule as GetOnlineHelpKeyword, returning the object's URL instead.
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			if (primaryProject == null)
				return null;
			if (primaryProject.SelectedSVNodes != null && 
				primaryProject.SelectedSVNodes.Length == 1)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(
					primaryProject.SelectedSVNodes[0].ProjectHandle,
					primaryProject.SelectedSVNodes[0].ObjectGuid);
				if (typeof(IHasAssociatedOnlineHelpTopic).IsAssignableFrom(
					metaObjectStub.ObjectType))
				{
					IHasAssociatedOnlineHelpTopic hasOHKeyword =
						(SystemInstances.ObjectMgr.GetObjectToRead(
						metaObjectStub.ProjectHandle,
						metaObjectStub.ObjectGuid).Object as IHasAssociatedOnlineHelpTopic);
					if (hasOHKeyword != null)
						return hasOHKeyword.GetOnlineHelpUrl();
				}
			}
			return null;		
		}

		#endregion

        #region INavigatorControl6 Members

        /// <summary>
        /// Plain auto-property, set to true by the constructor.
        /// </summary>
        public bool UpdateGlobalSelection
        {
            get;
            set;
        }

        #endregion


        #region IRefactoringCommandContext Members

        public RefactoringContextType GetRefactoringContext(out Guid signatureGuid, out string stDescription)
        {
            // Defaults reported when nothing fits: Guid.Empty, a null description and
            // RefactoringContextType.None.
            signatureGuid = Guid.Empty;
            stDescription = null;
            IProject workingProject = SystemInstances.Engine.Projects.PrimaryProject;

            if (workingProject != null)
            {
                // Only a single node selected in the primary project qualifies. An object
                // implementing IRefactoringCommandContext decides the answer itself; otherwise the
                // node counts as a signature when the language model finds one for its guid.
                if (workingProject.SelectedSVNodes != null && workingProject.SelectedSVNodes.Length == 1)
                {
                    ISVNode selectedSVNode = workingProject.SelectedSVNodes[0];
                    if (selectedSVNode != null)
                    {
                        if (typeof(IRefactoringCommandContext).IsAssignableFrom(selectedSVNode.ObjectType))
                        {
							IMetaObject io = selectedSVNode.GetObjectToRead();
                            IRefactoringCommandContext refactoringCommandHandler = (IRefactoringCommandContext)io.Object;
                            return refactoringCommandHandler.GetRefactoringContext(out signatureGuid, out stDescription);
                        }
                        else
                        {

                            Guid projectSVGuid = selectedSVNode.ObjectGuid;
                            IPreCompileContext context;
                            ISignature sig
                                = SystemInstances.LanguageModelMgr.FindSignature(projectSVGuid, out context);
                            if (sig != null)
                            {
                                signatureGuid = projectSVGuid;
                                stDescription = selectedSVNode.Name;
                                return RefactoringContextType.Signature;
                            }
                        }
                    }
                }
            }
            return RefactoringContextType.None;
        }



        #endregion





        #region Fields

        /// <summary>
        /// Holds all tree content; the view only mirrors it.
        /// </summary>
        private TreeTableModel _model;
		private Icon _smallIcon;
		private Icon _largeIcon;
		private bool _bRightMouseButtonDown = false;
		private bool _bInRestoreExpandedObjects = false;
		private bool _bInRestoreSelectedObjects = false;
		/// <summary>
		/// Node hovered during a drag, plus the tick count of when hovering on it began;
		/// OnTimerTick reads both.
		/// </summary>
		private TreeTableViewNode _delayedPerformActionNode;
		private long _nDelayedPerformActionTick;
		private bool _bVerticalScrollBarVisible;
		/// <summary>
		/// True once a fill has been started; OnHandleCreated uses it to decide whether to fill,
		/// and OnHandleDestroyed resets it.
		/// </summary>
		private bool _onceRefilled = false;
		/// <summary>
		/// Set when SetContent runs without a handle or the handle is destroyed, and consumed by
		/// OnHandleCreated.
		/// </summary>
		private bool _needToAttachToUndoMgr = false;
		private bool _inSetSelectedSVNodes = false;
		private string _stCaption = "NavigatorControl";
		private DockingPosition _defaultDockingPosition = DockingPosition.Left;
		private DockingPosition _possibleDockingPositions = DockingPosition.All;
		/// <summary>
		/// Slot keys: TEMP for sorting, PERSISTENT for project options, DND for drag and drop.
		/// Expansion under PERSISTENT goes to project options instead of the dictionary.
		/// </summary>
		private static readonly Guid STATEGUID_TEMP = new Guid("{63EC7FBA-C62C-45fa-9FC9-ABD9C547A510}");
		private static readonly Guid STATEGUID_PERSISTENT = new Guid("{7FC814B3-E508-48a1-9314-379229D83017}");
		private static readonly Guid STATEGUID_DND = new Guid("{29366A12-7A9D-430c-990E-130262A5E7FC}");
		/// <summary>
		/// Saved guid arrays per slot key; each store replaces the previous array for that key.
		/// </summary>
		private LDictionary<Guid, Guid[]> _expansionStates = new LDictionary<Guid, Guid[]>();
		private LDictionary<Guid, Guid[]> _selectionStates = new LDictionary<Guid, Guid[]>();
		private Guid _trackedObjectGuid = Guid.Empty; 
		private bool _bInOnTimer = false;

		private TreeTableView _treeTableView;
		private System.Windows.Forms.Timer _timer;
		private Panel _optionsButton;
		private MenuBar _menuBar;
		private IContainer components;

		/// <summary>
		/// Standard edit command guids compared in CanExecuteStandardCommand and
		/// ExecuteStandardCommand.
		/// </summary>
		private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		#endregion

        #region Methods

        private bool CanUndo
        {
            get
            {
                try
                {
                    // A negative handle or any exception gives false.
                    int nProjectHandle = _model.GetEffectiveProjectHandle();
                    if (nProjectHandle >= 0)
                    {
                        IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
                        Debug.Assert(undoMgr != null);
                        return undoMgr.CanUndo;
                    }
                    return false;
                }
                catch
                {
                    return false; // all silently, since we do not know about the project
                }
            }
        }


        /// <summary>
        /// A Guid result from Undo is passed to SelectInAnyNavigatorControl so the affected object
        /// is shown in whichever navigator holds it. Any exception is swallowed.
        /// </summary>
        private void Undo()
        {
            try
            {
                int nProjectHandle = _model.GetEffectiveProjectHandle();
                IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
                Debug.Assert(undoMgr != null);
                if (undoMgr.CanUndo)
                {
                    object result = undoMgr.Undo();
                    if (result is Guid)
                        SelectInAnyNavigatorControl(this, nProjectHandle, (Guid)result);
                }
            }
            catch
            {
                // all silent
            }
        }


        // Redo

        private bool CanRedo
        {
            get
            {
                // Same rules as CanUndo, asking CanRedo instead.
                try
                {
                    int nProjectHandle = _model.GetEffectiveProjectHandle();
                    if (nProjectHandle >= 0)
                    {
                        IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
                        Debug.Assert(undoMgr != null);
                        return undoMgr.CanRedo;
                    }
                    return false;
                }
                catch
                {
                    return false; // all silent, since we do not know about the project
                }
            }
        }


        private void Redo()
        {
            try
            {
                int nProjectHandle = _model.GetEffectiveProjectHandle();
                IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
                Debug.Assert(undoMgr != null);
                if (undoMgr.CanRedo)
                {
                    // Handled like Undo: a Guid result is selected in a navigator on the same
                    // project.
                    object result = undoMgr.Redo();
                    if (result is Guid)
                        SelectInAnyNavigatorControl(this, nProjectHandle, (Guid)result);
                }
            }
            catch
            {
                // all silent
            }
        }


        /// <summary>
        /// Scans every view of every registered factory, in factory order. The first navigator on
        /// the same project that holds the object gets it selected, its view opened and focused,
        /// and the scan stops. For Guid.Empty only the calling control is opened and focused. If no
        /// navigator holds the object, nothing happens.
        /// </summary>
        private static void SelectInAnyNavigatorControl(NavigatorControl callingControl, int nProjectHandle, Guid objectGuid)
        {
            Guid[] viewGuids = SystemInstances.Engine.Frame.ViewFactoryManager.ViewFactories;
            Debug.Assert(viewGuids != null);
            IView[] views;
            ISVNode svNode;
            foreach (Guid viewGuid in viewGuids)
            {
                views = SystemInstances.Engine.Frame.GetViews(viewGuid);
                Debug.Assert(views != null);
                foreach (IView view in views)
                {
                    if (view is NavigatorControl && 
                        ((NavigatorControl)view)._model.GetEffectiveProjectHandle() == nProjectHandle)
                    {
                        if (objectGuid != Guid.Empty && ((NavigatorControl)view)._model.GetObjectNode(objectGuid) != null)
                        {
                            IProjectModelNode pmNode = ((NavigatorControl)view)._model.GetPMNode(objectGuid);
                            svNode = (pmNode != null) ? pmNode.SVNode : null;
                            if (svNode == null)
                                continue;
                            ((NavigatorControl)view).SelectedSVNodes = new ISVNode[] { svNode };
                            SystemInstances.Engine.Frame.OpenView(viewGuid, null);
                            view.Control.Focus();
                            return;
                        }
                        else if (objectGuid == Guid.Empty && Object.ReferenceEquals(callingControl, view))
                        {
                            SystemInstances.Engine.Frame.OpenView(viewGuid, null);
                            view.Control.Focus();
                            return;
                        }
                    }
                }
            }
        }
        // Cut

        private bool CanCut
        {
            get
            {
                // Cut needs something both copyable and deletable, which currently means any
                // selected object node.
                return this.CanCopy && this.CanDelete;
            }
        }


        /// <summary>
        /// The copy runs first, then Delete, which brings its own prompts and error handling.
        /// </summary>
        private void Cut()
        {
            try
            {
                // The copy runs on the model directly, so a failed copy skips Delete and its
                // error is reported below.
                _model.Copy(GetSelectedObjectNodes());
                this.Delete();
            }
            catch (SilentOperationCancelledException)
            {
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);

            }
        }
        // Copy

        private bool CanCopy
        {
            get
            {
                return this.AnyObjectSelected;
            }
        }


        private void Copy()
        {
            try
            {
                try
                {
                    // The outer finally restores the cursor even after an error message has been
                    // shown.
                    Cursor = Cursors.WaitCursor;
                    _model.Copy(GetSelectedObjectNodes());
                }
                catch (SilentOperationCancelledException)
                {
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);

                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        // Paste

        private bool CanPaste
        {
            get
            {
                // The model alone decides whether pasting is possible.
                return _model.CanPaste;
            }
        }


        private void Paste()
        {
            try
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // The paste target is the focused node's ObjectNode, or null when nothing is
                    // focused or the focused node is not an object; the model decides what null
                    // means.
                    ObjectNode parentObjectNode = null;
                    if (_treeTableView.FocusedNode != null)
                        parentObjectNode = _treeTableView.GetModelNode(_treeTableView.FocusedNode) as ObjectNode;
                    bool bDataTransferredSuccessfully;
                    this._model.Paste(parentObjectNode, out bDataTransferredSuccessfully);

                    if (!bDataTransferredSuccessfully)
                        User32.MessageBeep(0);
                }
                catch (SilentOperationCancelledException)
                {
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);

                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        // Delete

        private bool CanDelete
        {
            get { return AnyObjectSelected; }
        }


		/// <summary>
		/// True as soon as one selected view node maps to an ObjectNode.
		/// </summary>
		private bool AnyObjectSelected
		{
			get
			{
				foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
				{
					if (_treeTableView.GetModelNode(viewNode) is ObjectNode)
					return true;
				}
				return false;
			}
		}


        private void Delete()
        {
            // An exception is kept and shown only after finally, so EndUpdate and the cursor reset
            // happen before the message box appears.
            Exception ex = null;
            try
            {
                Cursor = Cursors.WaitCursor;
                _treeTableView.BeginUpdate();



				// convert to pm node list
				LList<ObjectNode> objectNodes = new LList<ObjectNode>(GetSelectedObjectNodes());


				// prompt unknown objects
                // loop in back order because RemoveAt shifts list items
                for (int i = objectNodes.Count - 1; i >= 0; i--)
				{
					// Each unknown object is prompted for: Yes keeps it, No drops it from the
					// list, and Cancel ends the whole deletion. For example, [X, U1, U2] with No
					// for U2 and Yes for U1 deletes X and U1.
					ObjectNode objectNode = objectNodes[i];
                    if (typeof(IUnknownObject).IsAssignableFrom(objectNode.ObjectType))
                    {
	                    string stPrompt = SystemInstances.Engine.ResourceManager.GetString(
		                    typeof (Strings), "PromptDeleteUnknownObject");
						string stMessage = String.Format(stPrompt, objectNode.OrgName);
						PromptResult pr = SystemInstances.Engine.MessageService.Prompt(stMessage,
							PromptChoice.YesNoCancel, PromptResult.Yes);
						if (pr == PromptResult.No) // skip this one
						{
							objectNodes.RemoveAt(i);
							continue;
						}
						// The return still passes through finally, which ends the update and
						// resets the cursor.
						if (pr == PromptResult.Cancel) // cancel deletion
							return;
						// really delete this. it stays in the list
                    }
                }


                // delete
                _model.Delete(objectNodes.ToArray());
            }
            catch (SilentOperationCancelledException)
            {
            }
            catch (Exception ax)
            {
                ex = ax;
            }
            finally
            {
                _treeTableView.EndUpdate();
                Cursor = Cursors.Default;
            }
            if (ex != null)
                SystemInstances.Engine.MessageService.Error(ex.Message);
        }
		// FindObject


        private void FindObject(char cInitial)
        {
            // The dialog searches the model, starting from the given letter, and its position is
            // saved and restored under a fixed guid shared by every navigator.
            FindObjectDialog dlg = new FindObjectDialog();
            dlg.Initialize(_model, cInitial);
			Guid restorationGuid = new Guid("{47152275-31EC-490A-892B-5FF9A47AD987}");
			PELTELOR.ElreVia.Controls.Common.DialogHelper.RestoreStateWithPosition(dlg, restorationGuid);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // A found node with an SVNode becomes the sole selection and gets focus, then the
                // action runs on it as if Return had been pressed.
                ObjectNode foundObjectNode = dlg.SelectedObjectNode;
                IProjectModelNode pmNode = (foundObjectNode != null) ? _model.GetPMNode(foundObjectNode.ObjectGuid) : null;
                ISVNode svNode = (pmNode != null) ? pmNode.SVNode : null;
                if (svNode != null)
                {

                    this.SelectedSVNodes = new ISVNode[] { svNode };
                    _treeTableView.Focus();
                    _treeTableView.Select();


                    // perform action on found node?
                    try
                    {
                        OnPerformAction(EventArgs.Empty);
                    }
                    catch (SilentOperationCancelledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.Message);

                    }
                }
            }
			// The dialog state is stored and the dialog disposed whether it was confirmed or
			// cancelled.
			PELTELOR.ElreVia.Controls.Common.DialogHelper.StoreState(dlg, restorationGuid);
			dlg.Dispose();
		}


		private ObjectNode[] GetSelectedObjectNodes()
		{
			// Keeps the order of SelectedNodes and drops selected nodes that are not ObjectNodes.
			LList<ObjectNode> list = new LList<ObjectNode>(_treeTableView.SelectedNodes.Count);
			ObjectNode objectNode;
			foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
			{
				objectNode = _treeTableView.GetModelNode(viewNode) as ObjectNode;
				if (objectNode != null)
					list.Add(objectNode);
			}
			return list.ToArray();
		}


		private void SelectRecursively(ITreeTableNode modelNode, bool bSelect)
		{
			// Selects or deselects the node and all its descendants, expanding each one when
			// selecting so the children get view nodes; recursion stops at nodes without a view
			// node.
			TreeTableViewNode viewNode = _treeTableView.GetViewNode(modelNode);
			if (viewNode == null)
				return;
			if (bSelect)
				viewNode.Expand();
			viewNode.Selected = bSelect;
			for (int i = 0; i < modelNode.ChildCount; i++)
				SelectRecursively(modelNode.GetChild(i), bSelect);
		}


		/// <summary>
		/// Raises the SelectionChanged event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			// Raises only when handlers are subscribed.
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}


		/// <summary>
		/// Raises the PerformAction event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnPerformAction(EventArgs e)
		{
			// perform action only on objects, not on folder...
			if (_treeTableView.SelectedNodes.Count == 1)
			{
				// With exactly one selected node that is a folder, the node is toggled open or
				// closed instead of raising the event. Because the timer also calls this method,
				// hovering over a folder during a drag opens or closes it after the delay.
				ObjectNode objectNode = _treeTableView.GetModelNode(
					_treeTableView.SelectedNodes[0]) as ObjectNode;
				if (objectNode != null && typeof(IFolderObject).IsAssignableFrom(objectNode.ObjectType))
				{
					_treeTableView.SelectedNodes[0].Toggle();
					return;
				}
			}
			// Multiple selections, non-folder objects and other node kinds all raise
			// PerformAction.
			if (PerformAction != null)
				PerformAction(this, e);
		}


		/// <summary>
		/// Raises the OnPopupContextMenu event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnPopupContextMenu(EventArgs e)
		{
			if (PopupContextMenu != null)
				PopupContextMenu(this, e);
		}


		/// <summary>
		/// Raises the OnFocusEnter event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnFocusEnter(EventArgs e)
		{
			if (FocusEnter != null)
				FocusEnter(this, e);
		}


		/// <summary>
		/// Raises the OnFocusLeave event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnFocusLeave(EventArgs e)
		{
			if (FocusLeave != null)
				FocusLeave(this, e);
		}


		/// <summary>
		/// Raises the OnCheckChanged event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected virtual void OnCheckChanged(EventArgs e)
		{
			if (CheckChanged != null)
				CheckChanged(this, e);
		}

		#endregion

		#region INavigatorControl Members

		bool INavigatorControl.Focus()
		{
			// Maps the interface's Focus to Control.Focus, which reports whether focus was set;
			// OnGotFocus then passes it on to the tree view.
			return this.Focus();
		}

		#endregion

    }
	#endregion
}
