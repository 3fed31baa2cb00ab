/*
 * Shows two projects side by side in a tree table, lets the user mark each difference as accepted,
 * and writes those acceptances back on commit. Initialize builds a ProjectDiffViewModel,
 * OnHandleCreated binds it to the tree view, and UpdateContents computes the differences or reuses
 * a cached model. The accept commands change AcceptState on model nodes through
 * SetModelNodeAccepted, and Finish applies them when committing. Finish also stores the selection
 * and expansion in a static cache that the next UpdateContents restores. Most members use _model
 * without a null check, so Initialize must run before the handle is created and before any command
 * is used.
 */
#pragma warning disable 1591

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.WorkspaceObject;
using PELTELOR.ElreVia.ProjectCompare.Properties;

namespace PELTELOR.ElreVia.ProjectCompare {
	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/project_compare.htm")]
	public partial class ProjectDiffView : UserControl, IEmbeddedDiffViewer2, IEmbeddedDiffViewer {
		/// <summary>
		/// The current comparison model. Initialize replaces it, and UpdateContents may swap in the
		/// cached static model.
		/// </summary>
		private ProjectDiffViewModel _model;
		/// <summary>
		/// The last tooltip text, title and origin shown. _diffView_MouseMove compares against them
		/// so it calls Show only when one of them changes.
		/// </summary>
		private string _stToolTip;
		private string _stToolTipTitle;
		private Point _toolTipOrigin;
		/// <summary>
		/// Shared by every instance: the last computed model. UpdateContents reuses it when the
		/// same two project handles and ignore flags are compared again and neither project changed
		/// after its Timestamp.
		/// </summary>
		private static ProjectDiffViewModel s_lastModel;
		/// <summary>
		/// Shared by every instance: the selection and expansion snapshot taken by Finish. In this
		/// file it is only ever assigned, never reset to null, so after the first Finish every
		/// later UpdateContents restores it instead of expanding the whole tree.
		/// </summary>
		private static ProjectDiffViewNodeStateCache s_lastNodeStates;

		public ProjectDiffView() {
			InitializeComponent();
		}

		/// <summary>
		/// Replaces the model. The last three constructor arguments are passed as false, null and
		/// null. The tree view only receives the model in OnHandleCreated or through the reuse
		/// branch of UpdateContents.
		/// </summary>
		internal void Initialize(ICompareProject project1, ICompareProject project2, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties) {
			_model = new ProjectDiffViewModel(project1, project2, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, false, null, null);
		}

		internal void Initialize(ICompareProject project1, ICompareProject project2, IProjectDiffOptions options) {
			_model = new ProjectDiffViewModel(project1, project2, options);
		}

		/// <summary>
		/// The model can only be bound once the handle exists, so the model must be set by
		/// Initialize before this runs for the tree to show it.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			if ( _model != null ) {
				_diffView.Model = _model;
			}
		}

		protected override void OnHandleDestroyed(EventArgs e) {
			// Releases the tree's view nodes while the handle still exists.
			_diffView.Clear();
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Example: the same two project handles with the same three ignore flags, neither project
		/// changed after the cached Timestamp, so the cached model is reused and no recomputation
		/// runs. Any change to the handles, flags or projects recomputes the current model and
		/// makes it the new cache.
		/// </summary>
		public void UpdateContents(bool bOpposeChanges) {
			if ( ( s_lastModel != null )
				&& ( s_lastModel.LeftProject.ProjectHandle == _model.LeftProject.ProjectHandle )
				&& ( s_lastModel.RightProject.ProjectHandle == _model.RightProject.ProjectHandle )
				&& ( s_lastModel.IgnoreWhitespace == _model.IgnoreWhitespace )
				&& ( s_lastModel.IgnoreComments == _model.IgnoreComments )
				&& ( s_lastModel.IgnoreProperties == _model.IgnoreProperties )
				&& ( SystemInstances.ObjectMgr.GetLastChange(s_lastModel.LeftProject.ProjectHandle) < s_lastModel.Timestamp )
				&& ( SystemInstances.ObjectMgr.GetLastChange(s_lastModel.RightProject.ProjectHandle) < s_lastModel.Timestamp ) ) {
				// The tree is still bound to the model built by Initialize, so the reused model
				// has to be rebound here.
				_model = s_lastModel;
				_diffView.Model = _model;
			} else {
				_model.UpdateContents();
				s_lastModel = _model;
			}
			AdjustColumnWidths();

			// If no snapshot exists yet, the default is a fully expanded tree with the first
			// top-level row selected and focused, when there is one.
			if ( s_lastNodeStates != null ) {
				s_lastNodeStates.Restore(_diffView);
			} else {
				_diffView.ExpandAll();
				_diffView.Focus();
				if ( _diffView.Nodes.Count > 0 ) {
					_diffView.Nodes[0].Selected = true;
					_diffView.Nodes[0].Focus(0);
				}
			}
		}

		public void Finish(bool bCommit) {
			// Passes a predicate that treats no object as already accepted.
			Finish(bCommit, delegate { return false; });
		}

		public void Finish(bool bCommit, System.Predicate<Guid> alreadyAcceptedPredicate) {
			// Acceptances are written back only when committing and the model reports changes.
			if ( bCommit && IsDirty() ) {
				_model.ApplyAcceptions(alreadyAcceptedPredicate);
			}

			// The snapshot is taken even when bCommit is false, so a cancelled comparison still
			// passes its layout to the next view.
			s_lastNodeStates = new ProjectDiffViewNodeStateCache();
			s_lastNodeStates.Store(_diffView);
		}

		public Control EmbeddedControl {
			get { return this; }
		}

		public Control[] Panes {
			get { return null; }
		}

		public bool CanForwardToObject {
			get {
				// Requires exactly one selected row whose content differs or whose node was marked
				// by MarkAsFailure.
				ProjectDiffViewNode node = SingleSelectedNode;
				return ( ( node != null ) && ( Common.IsContentDifferent(node.DiffState) || node.MarkedAsFailure ) );
			}
		}

		/// <summary>
		/// The objects of the single selected node that CanForwardToObject allows to open, with its accept state.
		/// </summary>
		internal bool GetForwardToObjectTarget(out int nLeftProjectHandle, out Guid leftObjectGuid, out int nRightProjectHandle, out Guid rightObjectGuid, out AcceptState acceptState) {
			ProjectDiffViewNode node = SingleSelectedNode;
			// Both project handles are set even when the method returns false. In that case the
			// GUIDs are Guid.Empty and the state is Nothing.
			nLeftProjectHandle = _model.LeftProject.ProjectHandle;
			nRightProjectHandle = _model.RightProject.ProjectHandle;
			if ( !CanForwardToObject ) {
				leftObjectGuid = Guid.Empty;
				rightObjectGuid = Guid.Empty;
				acceptState = AcceptState.Nothing;
				return false;
			}
			leftObjectGuid = node.LeftObjectGuid;
			rightObjectGuid = node.RightObjectGuid;
			acceptState = node.AcceptState;
			return true;
		}

		public bool CanNextDiff {
			get {
				ProjectDiffViewNode node = SingleSelectedNode;
				// Needs exactly one selected row plus a later difference in the model.
				return ( ( node != null ) && ( _model.GetNextDiff(node) != null ) );
			}
		}

		public void NextDiff() {
			// When the model returns null, the SingleSelectedNode setter ignores it and the
			// selection stays where it is.
			SingleSelectedNode = _model.GetNextDiff(SingleSelectedNode);
		}

		public bool CanPreviousDiff {
			get {
				ProjectDiffViewNode node = SingleSelectedNode;
				return ( ( node != null ) && ( _model.GetPreviousDiff(node) != null ) );
			}
		}

		public void PreviousDiff() {
			SingleSelectedNode = _model.GetPreviousDiff(SingleSelectedNode);
		}

		public bool CanAcceptBlock {
			get {
				// True as soon as any selected node differs in content or is added or deleted.
				// CanAcceptSingle uses the same test.
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						if ( Common.IsContentDifferent(node.DiffState) || Common.IsAdded(node.DiffState) || Common.IsDeleted(node.DiffState) ) {
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Toggles the content-accepted flag of each eligible selected node on its own, so a mixed
		/// selection flips in both directions. For added or deleted nodes the new value also goes
		/// to every ancestor and descendant, because bCanHaveDifferentAcceptState is false.
		/// </summary>
		public void AcceptBlock() {
			foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					bool bIsContentDifferent = Common.IsContentDifferent(node.DiffState);
					bool bIsAdded = Common.IsAdded(node.DiffState);
					bool bIsDeleted = Common.IsDeleted(node.DiffState);
					bool bIsContentAccepted = Common.IsContentAccepted(node.AcceptState);
					if ( bIsContentDifferent || bIsAdded || bIsDeleted ) {
						SetModelNodeAccepted(node, !bIsContentAccepted, bIsAdded || bIsDeleted, bIsAdded || bIsDeleted, false);
					}
				}
			}
		}

		public bool CanAcceptSingle {
			get {
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						if ( Common.IsContentDifferent(node.DiffState) || Common.IsAdded(node.DiffState) || Common.IsDeleted(node.DiffState) ) {
							return true;
						}
					}
				}
				return false;
			}
		}

		public AcceptState? CurrentAcceptState {
			get {
				// Returns the accept state of the first eligible node in selection order, or null
				// when no selected node differs, is added or is deleted.
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						if ( Common.IsContentDifferent(node.DiffState) || Common.IsAdded(node.DiffState) || Common.IsDeleted(node.DiffState) ) {
							return node.AcceptState;
						}
					}
				}
				return null;
			}
		}

		public DiffState? CurrentDiffState {
			get {
				// Unlike CurrentAcceptState, this takes the first selected model node whatever its
				// diff state.
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						return node.DiffState;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Content differences flip alone. An added node not yet accepted, or a deleted node
		/// already accepted, carries its new value down to its children. A deleted node not
		/// accepted, or an added node already accepted, carries it up to its parents.
		/// </summary>
		public void AcceptSingle() {
			foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					bool bIsContentDifferent = Common.IsContentDifferent(node.DiffState);
					bool bIsAdded = Common.IsAdded(node.DiffState);
					bool bIsDeleted = Common.IsDeleted(node.DiffState);
					bool bIsContentAccepted = Common.IsContentAccepted(node.AcceptState);
					if ( bIsContentDifferent ) {
						SetModelNodeAccepted(node, !bIsContentAccepted, false, false, true);
					} else if ( ( bIsAdded && !bIsContentAccepted ) || ( bIsDeleted && bIsContentAccepted ) ) {
						SetModelNodeAccepted(node, !bIsContentAccepted, false, true, true);
					} else if ( ( bIsDeleted && !bIsContentAccepted ) || ( bIsAdded && bIsContentAccepted ) ) {
						SetModelNodeAccepted(node, !bIsContentAccepted, true, false, true);
					}
				}
			}
		}
		/// <summary>
		/// Two recursions: the parent one passes bApplyToChildNodes false and the child one passes
		/// bApplyToParentNodes false, so the walk never turns back. For workspace or device objects
		/// whose content differs, an error is reported and the node's state is left unchanged, but
		/// propagation to parents and children still continues.
		/// </summary>
		private void SetModelNodeAccepted(ProjectDiffViewNode node, bool bAccept, bool bApplyToParentNodes, bool bApplyToChildNodes, bool bCanHaveDifferentAcceptState) {
			Debug.Assert(!( node == null ));
			if ( Common.IsContentDifferent(node.DiffState) && IsWorkspaceObject(node) ) {
				SystemInstances.Engine.MessageService.Error(Resources.ApplyingWorkspaceNotImplemented);
			} else if ( Common.IsContentDifferent(node.DiffState) && IsDeviceObject(node) ) {
				SystemInstances.Engine.MessageService.Error(Resources.ApplyingDeviceNotImplemented);
			} else if ( Common.IsContentDifferent(node.DiffState) || Common.IsAdded(node.DiffState) || Common.IsDeleted(node.DiffState) ) {
				node.AcceptState = Common.SetContentAccepted(node.AcceptState, bAccept);
			}
			if ( bApplyToParentNodes && ( node.Parent is ProjectDiffViewNode ) ) {
				// With bCanHaveDifferentAcceptState true, the climb continues only through parents
				// whose DiffState is exactly DifferentContent. With false, it goes up to the last
				// ProjectDiffViewNode ancestor.
				if ( !bCanHaveDifferentAcceptState || ( ( (ProjectDiffViewNode)node.Parent ).DiffState == DiffState.DifferentContent ) ) {
					SetModelNodeAccepted((ProjectDiffViewNode)node.Parent, bAccept, true, false, bCanHaveDifferentAcceptState);
				}
			}
			if (bApplyToChildNodes) {
				for (int i = 0; i < node.ChildCount; i++) {
					ProjectDiffViewNode childNode = node.GetChild(i) as ProjectDiffViewNode;
					if ( childNode != null ) {
						SetModelNodeAccepted(childNode, bAccept, false, true, bCanHaveDifferentAcceptState);
					}
				}
			}
		}

		private bool IsWorkspaceObject(ProjectDiffViewNode node) {
			// The type is looked up through the left object when its GUID is set, otherwise
			// through the right one. If both GUIDs are empty, the result is false. IsDeviceObject
			// follows the same order.
			if (node.LeftObjectGuid != Guid.Empty) {
				return typeof(IWorkspaceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, node.LeftObjectGuid).ObjectType);
			} else if (node.RightObjectGuid != Guid.Empty) {
				return typeof(IWorkspaceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, node.RightObjectGuid).ObjectType);
			}
			return false;
		}

		private bool IsDeviceObject(ProjectDiffViewNode node) {
			if (node.LeftObjectGuid != Guid.Empty) {
				return typeof(IDeviceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, node.LeftObjectGuid).ObjectType);
			} else if (node.RightObjectGuid != Guid.Empty) {
				return typeof(IDeviceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, node.RightObjectGuid).ObjectType);
			}
			return false;
		}

		public bool CanAcceptProperties {
			get {
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						// True when any selected node has at least one differing property flag.
						if ( Common.IsAnyPropertyDifferent(node.DiffState) ) {
							return true;
						}
					}
				}
				return false;
			}
		}

		public void AcceptProperties() {
			// Both start empty and are ORed over the whole selection, so the dialog sees the union
			// of every selected node's flags.
			DiffState diffState = 0;
			AcceptState acceptState = 0;
			foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					diffState |= node.DiffState;
					acceptState |= node.AcceptState;
				}
			}
			AcceptPropDiffsDialog dlg = new AcceptPropDiffsDialog();
			dlg.Initialize(diffState, acceptState);
			if ( dlg.ShowDialog(this) == DialogResult.OK ) {
				// The content-accepted bit comes from the union. If any selected node had it set,
				// every updated node gets it along with the dialog's property flags.
				bool bIsContentAccepted = Common.IsContentAccepted(acceptState);
				acceptState = dlg.AcceptState;
				acceptState = Common.SetContentAccepted(acceptState, bIsContentAccepted);
				foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
					ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
					if ( node != null ) {
						// Only nodes with a property difference receive the new state. Other
						// selected nodes keep theirs.
						if ( Common.IsAnyPropertyDifferent(node.DiffState) ) {
							node.AcceptState = acceptState;
						}
					}
				}
			}
		}

		public bool CanOpposeChanges {
			// This viewer never offers an oppose mode.
			get { return false; }
		}

		public string LeftLabel {
			get { return _model.LeftProject.Label; }
		}

		public string RightLabel {
			get { return _model.RightProject.Label; }
		}

		public bool CanHandleIgnoreWhitespace {
			get { return true; }
		}

		public bool CanHandleIgnoreComments {
			get { return true; }
		}

		public bool CanHandleIgnoreProperties {
			get { return true; }
		}

		public int AdditionsCount { get { return _model.AdditionsCount; } }
		public int DeletionsCount { get { return _model.DeletionsCount; } }
		public int ChangesCount { get { return _model.ChangesCount; } }

		public bool IsDirty() {
			return _model.IsDirty();
		}

		internal Guid SelectedObjectGuid {
			get {
				// Gives the left GUID, or the right GUID when the left is empty. Gives Guid.Empty
				// unless exactly one row is selected.
				ProjectDiffViewNode node = SingleSelectedNode;
				if ( node != null ) {
					if ( node.LeftObjectGuid != Guid.Empty ) {
						return node.LeftObjectGuid;
					} else {
						return node.RightObjectGuid;
					}
				}
				return Guid.Empty;
			}
			set {
				// An empty model has nothing to select.
				if ( _model.Sentinel.ChildCount == 0 ) {
					return;
				}
				ProjectDiffViewNode node = (ProjectDiffViewNode)_model.Sentinel.GetChild(0);
				// Starts at the first top-level node and follows GetNextDiff until either GUID
				// matches. Guid.Empty skips the search and selects that first node. When nothing
				// matches, node ends as null and the first view row is selected instead.
				if (value != Guid.Empty) {
					while (node != null) {
						if (node.LeftObjectGuid == value || node.RightObjectGuid == value) {
							break;
						}
						node = _model.GetNextDiff(node);
					}
				}
				if (node != null) {
					SingleSelectedNode = node;
				} else if (_diffView.Nodes.Count > 0) {
					_diffView.Nodes[0].Selected = true;
					_diffView.Nodes[0].Focus(0);
				}
				_diffView.Focus();
			}
		}

		protected override void OnLoad(System.EventArgs e) {
			base.OnLoad(e);
			// Widths are recalculated on load and on every resize, because both depend on the
			// tree's current width.
			AdjustColumnWidths();
		}

		protected override void OnSizeChanged(System.EventArgs e) {
			base.OnSizeChanged(e);
			AdjustColumnWidths();
		}

		private void AdjustColumnWidths() {
			// Returns early before the handle exists, because the columns are not yet usable.
			if (!IsHandleCreated) {
				return;
			}
			if (_model.SingleColumnDisplay) {
				int paneWidth = _diffView.Width;
				Trace.Assert(_diffView.Columns.Count == 1, "ColumnCount");
				// Uses the full width minus the scrollbar and both 3D borders. The assert checks
				// that the column count matches the mode.
				_diffView.Columns[0].Width = ( ( paneWidth - SystemInformation.VerticalScrollBarWidth ) - ( 2 * SystemInformation.Border3DSize.Width ) );
			} else {
				int paneWidth = _diffView.Width;
				Trace.Assert(_diffView.Columns.Count == 3, "ColumnCount");
				// Example: width 600, scrollbar 17 and border 2 give columns of 260, 80 and 260 −
				// 17 − 4 = 239. The right column alone gives up the scrollbar and border space.
				int middleColWidth = 80;
				_diffView.Columns[0].Width = (paneWidth - middleColWidth) / 2;
				_diffView.Columns[1].Width = middleColWidth;
				_diffView.Columns[2].Width = ( (paneWidth - middleColWidth) / 2 ) - SystemInformation.VerticalScrollBarWidth - ( 2 * SystemInformation.Border3DSize.Width );
			}
		}
		
		private ProjectDiffViewNode SingleSelectedNode {
			get {
				// Null unless exactly one row is selected.
				if (_diffView.SelectedNodes.Count == 1) {
					return _diffView.GetModelNode(_diffView.SelectedNodes[0]) as ProjectDiffViewNode;
				}
				return null;
			}
			set {
				// Null values, and model nodes for which GetViewNode finds no row, are ignored.
				// Otherwise the selection is cleared, and the row is selected, focused on column 0
				// and scrolled into view.
				if ( value != null ) {
					TreeTableViewNode viewNode = _diffView.GetViewNode(value);
					if ( viewNode != null ) {
						_diffView.DeselectAll();
						viewNode.Selected = true;
						viewNode.Focus(0);
						viewNode.EnsureVisible(0);
					}
				}
			}
		}

		/// <summary>
		/// Hit-tests the row and column under the cursor. Columns 0 and 2 only fill the info label
		/// with the left or right object's folder path. Column 1 shows a state tooltip for the
		/// status icon under the cursor. Any exception hides the tooltip and clears the label.
		/// </summary>
		private void _diffView_MouseMove(object sender, MouseEventArgs e) {
			try {
				int columnIndex;
				TreeTableViewNode viewNode = _diffView.GetNodeAt(e.X, e.Y, out columnIndex);
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if (node == null) {
					// Reached when no model node lies under the cursor.
					_toolTip.Hide(_diffView.Controls[0]);
					_infoLabel.Text = string.Empty;
					return;
				}
				Rectangle bounds = viewNode.GetBounds(columnIndex, CellBoundsPortion.Entire);
				string stToolTip = string.Empty;
				string stToolTipTitle = string.Empty;
				string stInfoLabel = string.Empty;
				Point toolTipOrigin = Point.Empty;
				switch (columnIndex) {
					case 0:
						if (SystemInstances.ObjectMgr.ExistsObject(_model.LeftProject.ProjectHandle, node.LeftObjectGuid)) {
							IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, node.LeftObjectGuid);
							Debug.Assert(!( stub == null ));
							// An added node whose content is accepted also gets its full name in
							// the label, ahead of the folder.
							if (Common.IsAdded(node.DiffState) && Common.IsContentAccepted(node.AcceptState)) {
								stInfoLabel = string.Format("{0} {1} ({2})", Resources.ToolTipTitleName, SystemInstances.ObjectMgr.GetFullName(_model.LeftProject.ProjectHandle, node.LeftObjectGuid), _model.GetFolderPath(stub, out _));
							} else {
								stInfoLabel = string.Format("{0} {1}", Resources.ToolTipTitleFolder, _model.GetFolderPath(stub, out _));
							}
						}
						stToolTip = string.Empty;
						stToolTipTitle = string.Empty;
						// The origin is centred under the cell, one pixel below it. No tooltip
						// shows here, because the text stays empty.
						toolTipOrigin = new Point(bounds.X + bounds.Width / 2, bounds.Bottom + 1);
						break;
					case 1:
						// The renderer returns the index of the icon under the cursor and replaces
						// bounds with that icon's rectangle, so the tooltip centres under the
						// icon. Indexes 0 to 3 stand for content, folder, access rights and
						// properties.
						int imageIndex = ProjectDiffViewNodeDiffRenderer.Singleton.GetImageAt(viewNode, 1, e.X, e.Y, out bounds);
						switch (imageIndex) {
							case 0:
								if (Common.IsContentDifferent(node.DiffState)) {
									stToolTip = Common.IsContentAccepted(node.AcceptState) ? Resources.ContentAccepted : Resources.ContentDifferent;
								} else if (Common.IsAdded(node.DiffState) && Common.IsContentAccepted(node.AcceptState)) {
									stToolTip = Resources.DeletionAccepted;
								} else if (Common.IsDeleted(node.DiffState) && Common.IsContentAccepted(node.AcceptState)) {
									stToolTip = Resources.AdditionAccepted;
								}
								break;
							case 1:
								if (Common.IsFolderDifferent(node.DiffState)) {
									stToolTip = Common.IsFolderAccepted(node.AcceptState) ? Resources.FolderAccepted : Resources.FolderDifferent;
								}
								break;
							case 2:
								if (Common.IsAccessRightsDifferent(node.DiffState)) {
									stToolTip = Common.IsAccessRightsAccepted(node.AcceptState) ? Resources.AccessRightsAccepted : Resources.AccessRightsDifferent;
								}
								break;
							case 3:
								if (Common.IsPropertiesDifferent(node.DiffState)) {
									stToolTip = Common.IsPropertiesAccepted(node.AcceptState) ? Resources.PropertiesAccepted : Resources.PropertiesDifferent;
								}
								break;
							default:
								break;
						}
						// The title is set even when no text was chosen. Then nothing is shown,
						// because only non-empty text opens the tooltip.
						stToolTipTitle = Resources.ToolTipTitleState;
						stInfoLabel = string.Empty;
						toolTipOrigin = new Point(bounds.X + bounds.Width / 2, bounds.Bottom + 1);
						break;
					case 2:
						if (SystemInstances.ObjectMgr.ExistsObject(_model.RightProject.ProjectHandle, node.RightObjectGuid)) {
							IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, node.RightObjectGuid);
							Debug.Assert(!( stub == null ));
							stInfoLabel = string.Format("{0} {1}", Resources.ToolTipTitleFolder, _model.GetFolderPath(stub, out _));
						}
						stToolTip = string.Empty;
						stToolTipTitle = string.Empty;
						toolTipOrigin = new Point(bounds.X + bounds.Width / 2, bounds.Bottom + 1);
						break;
					default:
						break;
				}
				if (!string.IsNullOrEmpty(stToolTip)) {
					// Show is skipped when text, title and origin are all unchanged, so repeated
					// moves over the same icon do not reopen the tooltip.
					if (stToolTip != _stToolTip || stToolTipTitle != _stToolTipTitle || toolTipOrigin != _toolTipOrigin) {
						_toolTip.ToolTipTitle = stToolTipTitle;
						_toolTip.Show(stToolTip, _diffView.Controls[0], toolTipOrigin);
					}
				} else {
					_toolTip.Hide(_diffView.Controls[0]);
				}
				if ( _infoLabel.Text != stInfoLabel ) {
					_infoLabel.Text = stInfoLabel;
				}
				// These are updated even when the tooltip is hidden, so returning to an icon
				// afterwards counts as a change and shows it again.
				_stToolTip = stToolTip;
				_stToolTipTitle = stToolTipTitle;
				_toolTipOrigin = toolTipOrigin;
			} catch {
				_toolTip.Hide(_diffView.Controls[0]);
				_infoLabel.Text = string.Empty;
			}
		}

		private void _diffView_MouseLeave(object sender, EventArgs e) {
			_toolTip.Hide(_diffView.Controls[0]);
			_infoLabel.Text = string.Empty;
		}

		/// <summary>
		/// Collects the Ids of selected rows, and of expanded rows that have child nodes, walking
		/// the tree depth first. Rows without a model node are skipped along with their subtrees.
		/// </summary>
		private void StoreNodeStates(TreeTableViewNodeCollection coll, ISet<Guid> selectedNodeIds, ISet<Guid> expandedNodeIds) {
			if ( coll == null ) {
				return;
			}
			foreach (TreeTableViewNode viewNode in coll) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					if ( viewNode.Selected ) {
						selectedNodeIds.Add(node.Id);
					}
					if ( ( viewNode.Expanded ) && ( viewNode.GetNodeCount(false) > 0 ) ) {
						expandedNodeIds.Add(node.Id);
					}
					StoreNodeStates(viewNode.Nodes, selectedNodeIds, expandedNodeIds);
				}
			}
		}

		private void RestoreNodeStates(TreeTableViewNodeCollection coll, ISet<Guid> selectedNodeIds, ISet<Guid> expandedNodeIds) {
			if ( coll == null ) {
				return;
			}
			foreach (TreeTableViewNode viewNode in coll) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					// Selection is set or cleared for every visited row. Each row is expanded or
					// collapsed before its children are visited.
					viewNode.Selected = selectedNodeIds.Contains(node.Id);
					if ( expandedNodeIds.Contains(node.Id) ) {
						viewNode.Expand();
					} else {
						viewNode.Collapse();
					}
					RestoreNodeStates(viewNode.Nodes, selectedNodeIds, expandedNodeIds);
				}
			}
		}

		/// <summary>
		/// Subscriptions pass straight through to the tree view's own events.
		/// </summary>
		public event EventHandler TreeDoubleClick {
			add { _diffView.DoubleClick += value; }
			remove { _diffView.DoubleClick -= value; }
		}

		public event EventHandler TreeClick {
			add { _diffView.Click += value; }
			remove { _diffView.Click -= value; }
		}

		internal void MarkAsFailure(Guid leftObjectGuid, Guid rightObjectGuid, IEnumerable<Exception> exceptions) {
			_model.MarkAsFailure(leftObjectGuid, rightObjectGuid, exceptions);
		}

		public void SetAllAcceptStates(AcceptState state) {
			// BeginUpdate and EndUpdate group the bulk change. The finally block runs EndUpdate
			// even if the model throws.
			_diffView.BeginUpdate();
			try {
				_model.SetAllAccepted(state);
			} finally {
				_diffView.EndUpdate();
			}
		}

		internal void SetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid, AcceptState state) {
			_model.SetAcceptState(leftObjectGuid, rightObjectGuid, state);
		}

		internal AcceptState GetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid) {
			return _model.GetAcceptState(leftObjectGuid, rightObjectGuid);
		}

		public bool IsEverythingAccepted() {
			return _model.IsEverythingAccepted();
		}

		/// <summary>
		/// Like AcceptBlock, but sets the value from the Accepted flag instead of toggling it.
		/// </summary>
		public void SetBlockAcceptState(AcceptState state) {
			foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					bool bIsContentDifferent = Common.IsContentDifferent(node.DiffState);
					bool bIsAdded = Common.IsAdded(node.DiffState);
					bool bIsDeleted = Common.IsDeleted(node.DiffState);
					bool bAccept = state.HasFlag(AcceptState.Accepted);
					if ( bIsContentDifferent || bIsAdded || bIsDeleted ) {
						SetModelNodeAccepted(node, bAccept, bIsAdded || bIsDeleted, bIsAdded || bIsDeleted, false);
					}
				}
			}
		}

		/// <summary>
		/// Like AcceptSingle, but the direction comes from the Accepted flag. Example: an added
		/// node being accepted propagates to its children, while an added node being rejected
		/// propagates to its parents.
		/// </summary>
		public void SetSingleAcceptState(AcceptState state) {
			foreach (TreeTableViewNode viewNode in _diffView.SelectedNodes) {
				ProjectDiffViewNode node = _diffView.GetModelNode(viewNode) as ProjectDiffViewNode;
				if ( node != null ) {
					bool bIsContentDifferent = Common.IsContentDifferent(node.DiffState);
					bool bIsAdded = Common.IsAdded(node.DiffState);
					bool bIsDeleted = Common.IsDeleted(node.DiffState);
					bool bAccept = state.HasFlag(AcceptState.Accepted);
					if ( bIsContentDifferent ) {
						SetModelNodeAccepted(node, bAccept, false, false, true);
					} else if ( ( bIsAdded && bAccept ) || ( bIsDeleted && !bAccept ) ) {
						SetModelNodeAccepted(node, bAccept, false, true, true);
					} else if ( ( bIsDeleted && bAccept ) || ( bIsAdded && !bAccept ) ) {
						SetModelNodeAccepted(node, bAccept, true, false, true);
					}
				}
			}
		}

		public DiffDisplayMode CurrentDisplayMode {
			get { 
				return _model.SingleColumnDisplay ? DiffDisplayMode.SingleColumn : DiffDisplayMode.DoubleColumn; 
			}
		}

		public DiffDisplayMode SupportedDisplayModes {
			get { return DiffDisplayMode.DoubleColumn | DiffDisplayMode.SingleColumn; }
		}

		public void SetDisplayMode(DiffDisplayMode mode) {
			_diffView.BeginUpdate();
			try {
				// SingleColumn is checked first, so a value with both flags selects single column.
				// A value with neither flag throws.
				if ( mode.HasFlag(DiffDisplayMode.SingleColumn) ) {
					_model.SingleColumnDisplay = true;
				} else if ( mode.HasFlag(DiffDisplayMode.DoubleColumn) ) {
					_model.SingleColumnDisplay = false;
				} else {
					throw new System.InvalidOperationException();
				}
				// Column widths are recalculated while updates are suspended. AdjustColumnWidths
				// asserts a column count of one or three to match the new mode.
				AdjustColumnWidths();
			} finally {
				_diffView.EndUpdate();
			}
		}

		public int? GetAcceptionCount(DiffState state) {
			return _model.GetAcceptionCount(state);
		}
	}
}

#pragma warning restore 1591
