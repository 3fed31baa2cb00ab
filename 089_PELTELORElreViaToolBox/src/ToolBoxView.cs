using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.OnlineUI;


namespace PELTELOR.ElreVia.ToolBox
{
	[TypeGuid("{C1AE3177-1406-49d2-937D-F185524C2AF6}")]
	[AssociatedOnlineHelpTopic("core.ToolBox.View.chm::/ToolBox.htm")]
	public class ToolBoxView : UserControl, IToolBoxView2
	{
		/// <summary>
		/// Compared by reference on each timer tick to detect a change of the editor in front.
		/// </summary>
		private IEditorView _editorViewInFront = null; // The current IEditorView
		/// <summary>
		/// Null until the first timer tick, so InvalidateItems ignores every call until then.
		/// </summary>
		private IHasToolBoxItems[] _activeHTBIs;

		private ToolBoxTreeTableModel _model;
		// The current category and item are remembered here, rather than dereferencing the TreeTableViewNode
		// property of the (readonly) TreeTableView. That wouldn't work anyway because the tree table view
		// can be updated independently of the tool box and so the selected nodes may be removed between updates.
		private IToolBoxCategory _selectedCategory;
		private IToolBoxItem _selectedItem;

		/// <summary>
		/// Polls every 250 ms from construction. Windows Forms timer ticks run on the UI thread.
		/// </summary>
		private System.Windows.Forms.Timer _timer;
		private TreeTableView _treeTableView;

		public ToolBoxView()
		{
			InitializeComponent();
			_model = new ToolBoxTreeTableModel();
			_treeTableView.Model = _model;
		}

		#region Dispose Code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBoxView));
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Interval = 250;
			this._timer.Tick += new System.EventHandler(this.OnTimer);
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = System.Drawing.SystemColors.Control;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			this._treeTableView.NodeDrag += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewDragEventHandler(this.OnTreeTableViewNodeDrag);
			this._treeTableView.Click += new System.EventHandler(this.OnTreeTableViewClick);
			// 
			// ToolBoxView
			// 
			this.Controls.Add(this._treeTableView);
			resources.ApplyResources(this, "$this");
			this.Name = "ToolBoxView";
			this.ResumeLayout(false);
		}
		#endregion

		#region Implementation: IToolBoxView2

		#region SelectedItem

		/// <summary>
		/// The getter returns the remembered item, which only the selection handler updates. The
		/// setter rejects null and does nothing when the item has no node in the view.
		/// </summary>
		public IToolBoxItem SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				ToolBoxItemNode node = _model.FindItemNode(value);
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(node);
				if (viewNode != null)
				{
					viewNode.Selected = true;
					viewNode.Focus(0);
				}
			}
		}
		#endregion

		#region IStandardCommandSupervisor
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
            return false;
		}
		#endregion

		#region IView

		public Control[] Panes
		{
			get
			{
				return new Control[] {_treeTableView};
			}
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return this.Caption;	
			}
		}

		public string Caption
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "ToolBox_Name");
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Left;
			}
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}
		#endregion

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					this.GetType(), "PELTELOR.ElreVia.ToolBox.Resources.ToolBoxSmall.ico");
			}
		}

		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Left | DockingPosition.Right;
			}
		}
		#endregion

		/// <summary>
		/// Called when a source's item list changes. Sources that are not active are ignored
		/// because their items are not shown.
		/// </summary>
		public void InvalidateItems(IHasToolBoxItems htbi)
		{
			if(htbi == null)
				throw new ArgumentNullException("htbi");

			// Check whether this HTBI is currently active.
			bool bActive = _activeHTBIs != null && Array.IndexOf(_activeHTBIs, htbi) >= 0;
			if(bActive)
			{
				//  If so, rebuild the tool box.
				RebuildToolBox();
			}
		}

		/// <summary>
		/// EndUpdate sits in finally so the view is not left suspended if the rebuild throws. The
		/// model returns null when the items are unchanged, which keeps the current selection.
		/// </summary>
		private void RebuildToolBox()
		{
			ToolBoxItemNode node = null;
			try
			{ 
				_treeTableView.BeginUpdate();
				node = _model.Rebuild(_activeHTBIs);
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
			if(node != null)
			{
				SelectedItem = node.ToolBoxItem;
			}
		}

		private void UpdateToolBox()
		{
			try
			{
				_treeTableView.BeginUpdate();
				_model.Update();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}
									
		// Determines the active HTBIs based on Frame.EditorViewInFront.
		private static IHasToolBoxItems[] GetActiveHTBIs()
		{
			// The editor view comes first, then its panes in order. This order sets the order of
			// items and categories in the tool box.
			ArrayList htbis = new ArrayList();
			IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
			if(editorView != null)
			{
				if(editorView is IHasToolBoxItems)
					htbis.Add(editorView);
				Control[] _ctlPanes = editorView.Panes;
				if(_ctlPanes != null)
				{
					foreach(Control _ctlPane in _ctlPanes)
					{
						// A view that is its own pane is a source once.
						if(_ctlPane is IHasToolBoxItems && !htbis.Contains(_ctlPane))
							htbis.Add(_ctlPane);
					}
				}
			}

			IHasToolBoxItems[] retHtbis = new IHasToolBoxItems[htbis.Count];
			htbis.CopyTo(retHtbis);
			return retHtbis;
		}

		#region Timer
		/// <summary>
		/// A changed editor means a new set of sources and a full rebuild. Otherwise only enabled
		/// flags are rechecked, which raises nothing when no flag changed.
		/// </summary>
		private void OnTimer(object sender, EventArgs e)
		{
			IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
			if(editorView != _editorViewInFront)
			{
				_editorViewInFront = editorView;
				_activeHTBIs = GetActiveHTBIs();
				// EditorViewInFront turned, so need to rebuild the tool box.
				RebuildToolBox();
			}
			else
			{
				// Even if EditorViewInFront not changed, we still need to update in case some items
				// are enabled or disabled
				UpdateToolBox();
			}
		}
		#endregion
					
		#region Notifications

		private WeakMulticastDelegate _ehSelectedTabChanged;

		public event EventHandler SelectedTabChanged
		{
			add
			{
				// Ensure that the handler is invoked only once.
				_ehSelectedTabChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedTabChanged, value);
			}
			remove
			{
				_ehSelectedTabChanged = WeakMulticastDelegate.Remove(_ehSelectedTabChanged, value);
			}
		}

		protected virtual void OnSelectedTabChanged(EventArgs e)
		{
			if (_ehSelectedTabChanged != null)
				_ehSelectedTabChanged.Invoke(this, e);
		}

		private WeakMulticastDelegate _ehSelectedItemChanged;

		public event EventHandler SelectedItemChanged
		{
			add
			{
				// Ensure that the handler is invoked only once.
				_ehSelectedItemChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedItemChanged, value);
			}
			remove
			{
				_ehSelectedItemChanged = WeakMulticastDelegate.Remove(_ehSelectedItemChanged, value);
			}
		}

		protected virtual void OnSelectedItemChanged(EventArgs e)
		{
			if (_ehSelectedItemChanged != null)
				_ehSelectedItemChanged.Invoke(this, e);
		}
		#endregion

		// Tells whether the specified IHasToolBoxItems has any tool box items.
		private static bool HasToolBoxItems(IHasToolBoxItems htbi)
		{
			// A null source, from a view or pane that does not implement IHasToolBoxItems, counts
			// as empty. IHasToolBoxItems2 answers without building the item list.
			if (htbi == null)
				return false;
			else if (htbi is IHasToolBoxItems2)
				return ((IHasToolBoxItems2)htbi).HasToolBoxItems;

			// Not good because this fetches the entire list in case of all IEC editors.
			IToolBoxItem[] items = htbi.ToolBoxItems;
			return items != null && items.Length > 0;
		}

		public bool IsVisible
		{
			get
			{
				// Visible only when no online application is set and the editor in front, or one
				// of its panes, offers at least one item.
				IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
				if (editorView != null)
				{
					// Do not show the tool box if Online mode is active.
					if (editorView is IHasOnlineMode && ((IHasOnlineMode)editorView).OnlineState.OnlineApplication != Guid.Empty)
						return false;

					// Try the editor view first, then any of its panes;
					if (HasToolBoxItems(editorView as IHasToolBoxItems))
						return true;
					Control[] _ctlPanes = editorView.Panes;
					if (_ctlPanes != null)
					{
						foreach (Control _ctlPane in _ctlPanes)
						{
							if (HasToolBoxItems(_ctlPane as IHasToolBoxItems))
								return true;
						}
					}
				}
				return false;
			}
		}

		// Called when the user changes the tool box selection. 
		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			// Identify the new category and item.
			TreeTableViewNode viewNode = _treeTableView.SelectedNodes.Count == 1 ? _treeTableView.SelectedNodes[0] : null;
			// With zero or several nodes selected, viewNode is null.
			ITreeTableNode modelNode = _treeTableView.GetModelNode(viewNode);
			ToolBoxCategoryNode categoryNode;
			ToolBoxItemNode itemNode;
			if (modelNode is ToolBoxItemNode)
			{
				categoryNode = modelNode.Parent as ToolBoxCategoryNode;
				itemNode = (ToolBoxItemNode)modelNode;
			}
			else if (modelNode is ToolBoxCategoryNode)
			{
				categoryNode = (ToolBoxCategoryNode)modelNode;
				itemNode = null;
			}
			else
			{
				categoryNode = null;
				itemNode = null;
			}
			IToolBoxCategory category = categoryNode != null ? categoryNode.ToolBoxCategory : null;
			IToolBoxItem item = itemNode != null ? itemNode.ToolBoxItem : null;

			// Update the state and raise events.
			bool bItemChanged = _selectedItem != item;
			// Only a change of item raises SelectedItemChanged. A new category alone raises
			// nothing.
			_selectedCategory = category;
			_selectedItem = item;
			if (bItemChanged) OnSelectedItemChanged(EventArgs.Empty);
		}

		// Called when the user initiates a drag of the selected item.
		private void OnTreeTableViewNodeDrag(object sender, TreeTableViewDragEventArgs e)
		{
			// Disabled or non-draggable items cannot be dragged. The item object itself is the
			// drag data, offered for copy only.
			IToolBoxItem item = SelectedItem;
			if (item != null && item.Draggable && item.Enabled)
				DoDragDrop(item, DragDropEffects.Copy);
		}

		// Clicking anywhere on a category row expands or collapses that category.
		private void OnTreeTableViewClick(object sender, EventArgs e)
		{
			// The click event carries no coordinates, so the current mouse position is mapped into
			// the view.
			Point ptClient = _treeTableView.PointToClient(Control.MousePosition);
			TreeTableViewNode viewNode = _treeTableView.GetNodeAt(ptClient.X, ptClient.Y);
			ToolBoxCategoryNode categoryNode = _treeTableView.GetModelNode(viewNode) as ToolBoxCategoryNode;
			if (categoryNode != null)
				viewNode.Toggle();
		}
	}
}
