namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;

	/// <summary>
	/// The model of a navigator control: the project's object tree as its project model gives it
	/// (by default the structured view of the object manager), below a top level node for the
	/// project. Each object has one ObjectNode, found by its guid.
	/// </summary>
	public class TreeTableModel : AbstractTreeTableModel, IHoveredNodeTracker
	{
		#region Fields
		private const string CLIPBOARD_FORMAT = "PELTELOR.ElreVia.NavigatorControl.SVNodes";

		private NavigatorControl _control;
		// Until SetContent names a project, or -1 for the primary one, the navigator shows none.
		private int _nProjectHandle = -2;
		private Guid _structuredViewGuid = Guid.Empty;
		private NavigatorControlFilterCallback _callback;
		private object _callbackData;
		private NavigatorRenderingCallback _renderingCallback;
		private object _renderingCallbackData;
		private IProjectModelProvider _projectModelProvider;
		private IProjectModel _projectModel;
		private DefaultProjectModelNodeComparer _nodeComparer = new DefaultProjectModelNodeComparer();
		private Dictionary<Guid, ObjectNode> _objectNodes = new Dictionary<Guid, ObjectNode>();
		private TopLevelNode _topLevelNode;
		private ITreeTableNode _hoveredNode;
		private IStructuredView _attachedStructuredView;
		private List<Guid> _queuedNodesToUpdate = new List<Guid>();
		private bool _bRefillQueued;
		#endregion Fields

		#region Constructor
		public TreeTableModel(NavigatorControl control)
		{
			_control = control;
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, new ObjectNodeRenderer(null, null, this), ObjectNodeEditor.Singleton, true);
		}
		#endregion Constructor

		#region Events
		public event EventHandler BeginLengthyOperation;
		public event EventHandler EndLengthyOperation;
		public event EventHandler AfterRefill;
		public event ObjectNodeEventHandler ObjectNodeAdded;
		public event EventHandler BeforeSort;
		public event EventHandler AfterSort;
		#endregion Events

		#region Settings
		/// <summary>The project handle given by SetContent; -1 follows the primary project.</summary>
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public Guid StructuredViewGuid
		{
			get { return _structuredViewGuid; }
		}

		public NavigatorControlFilterCallback Callback
		{
			get { return _callback; }
		}

		public object CallbackData
		{
			get { return _callbackData; }
		}

		public NavigatorRenderingCallback RenderingCallback
		{
			get { return _renderingCallback; }
		}

		public object RenderingCallbackData
		{
			get { return _renderingCallbackData; }
		}

		public bool ReadOnly { get; set; }

		public bool CheckableNodes { get; set; }

		public bool SortByType
		{
			get { return _nodeComparer.SortByType; }
			set { _nodeComparer.SortByType = value; }
		}

		public bool SortAscending
		{
			get { return _nodeComparer.SortAscending; }
			set { _nodeComparer.SortAscending = value; }
		}

		public IProjectModelNodeComparer NodeComparer
		{
			get { return _nodeComparer; }
		}

		/// <summary>Gives the project model; null for the structured view of the object manager.</summary>
		public IProjectModelProvider ProjectModelProvider
		{
			get { return _projectModelProvider; }
			set
			{
				_projectModelProvider = value;
				_projectModel = null;
			}
		}

		/// <summary>The model of the effective project, made when first asked for.</summary>
		public IProjectModel ProjectModel
		{
			get
			{
				int nProjectHandle = GetEffectiveProjectHandle();
				if (_projectModel != null && (_projectModel.ProjectHandle != nProjectHandle || _projectModel.StructuredViewGuid != _structuredViewGuid))
					_projectModel = null;
				if (_projectModel == null && nProjectHandle >= 0)
				{
					if (_projectModelProvider != null)
						_projectModel = _projectModelProvider.CreateProjectModel(nProjectHandle, _structuredViewGuid);
					else
						_projectModel = new DefaultProjectModel(nProjectHandle, _structuredViewGuid);
				}
				return _projectModel;
			}
		}

		public TopLevelNode TopLevelNode
		{
			get { return _topLevelNode; }
		}

		public void SetContent(int nProjectHandle, Guid structuredViewGuid, NavigatorControlFilterCallback callback, object callbackData)
		{
			bool bAttached = _attachedStructuredView != null;
			if (bAttached)
				DetachFromEvents();
			_nProjectHandle = nProjectHandle;
			_structuredViewGuid = structuredViewGuid;
			_callback = callback;
			_callbackData = callbackData;
			_projectModel = null;
			if (bAttached)
				AttachToEvents();
		}

		public void SetRenderingCallback(NavigatorRenderingCallback renderingCallback, object renderingCallbackData)
		{
			_renderingCallback = renderingCallback;
			_renderingCallbackData = renderingCallbackData;
			// Data that can draw nodes itself becomes the external renderer of the column.
			UnderlyingModel.RemoveColumn(0);
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left,
				new ObjectNodeRenderer(renderingCallbackData as INavigatorControlObjectNodeRenderer, renderingCallbackData, this),
				ObjectNodeEditor.Singleton, true);
		}

		/// <summary>The project handle given by SetContent; for -1 the primary project's (-1 for none); another
		/// negative one (the library manager's -2) shows no project.</summary>
		public int GetEffectiveProjectHandle()
		{
			if (_nProjectHandle != -1)
				return _nProjectHandle;
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			return (primaryProject != null) ? primaryProject.Handle : -1;
		}
		#endregion Settings

		#region Nodes
		public ObjectNode GetObjectNode(Guid objectGuid)
		{
			ObjectNode objectNode;
			_objectNodes.TryGetValue(objectGuid, out objectNode);
			return objectNode;
		}

		public IProjectModelNode GetPMNode(Guid objectGuid)
		{
			IProjectModel projectModel = ProjectModel;
			return (projectModel != null) ? projectModel.GetNode(objectGuid) : null;
		}

		/// <summary>Builds the tree anew from the project model.</summary>
		public void Refill()
		{
			if (BeginLengthyOperation != null)
				BeginLengthyOperation(this, EventArgs.Empty);
			try
			{
				_bRefillQueued = false;
				_queuedNodesToUpdate.Clear();
				_objectNodes.Clear();
				_topLevelNode = null;
				// The hovered node belongs to the old tree; its object may be gone.
				_hoveredNode = null;
				UnderlyingModel.ClearRootNodes();
				int nProjectHandle = GetEffectiveProjectHandle();
				IProjectModel projectModel = (nProjectHandle >= 0 && SystemInstances.ObjectMgr.ExistsProject(nProjectHandle)) ? ProjectModel : null;
				if (projectModel != null)
				{
					_topLevelNode = new TopLevelNode(this);
					foreach (IProjectModelNode pmNode in Sorted(projectModel.Children))
						AddSubtree(pmNode, _topLevelNode);
					UnderlyingModel.AddRootNode(_topLevelNode);
				}
			}
			finally
			{
				if (EndLengthyOperation != null)
					EndLengthyOperation(this, EventArgs.Empty);
			}
			if (AfterRefill != null)
				AfterRefill(this, EventArgs.Empty);
		}

		public void Clear()
		{
			_objectNodes.Clear();
			_topLevelNode = null;
			_projectModel = null;
			UnderlyingModel.ClearRootNodes();
		}

		/// <summary>Orders the tree anew with the node comparer.</summary>
		public void Sort()
		{
			if (BeforeSort != null)
				BeforeSort(this, EventArgs.Empty);
			if (_topLevelNode != null)
				base.Sort(_topLevelNode, true, new ObjectNodeComparer(this));
			if (AfterSort != null)
				AfterSort(this, EventArgs.Empty);
		}

		/// <summary>Queues the nodes of the objects to be drawn anew on the next timer tick.</summary>
		public void UpdateNodes(Guid[] objectGuids)
		{
			if (objectGuids == null)
				return;
			foreach (Guid objectGuid in objectGuids)
				if (!_queuedNodesToUpdate.Contains(objectGuid))
					_queuedNodesToUpdate.Add(objectGuid);
		}

		/// <summary>Runs what the project's changes queued: a rebuild, or the redraw of nodes.</summary>
		public void ProcessQueuedNodesToUpdate()
		{
			if (_bRefillQueued)
			{
				// The sort events keep the expansion and the selection across the rebuild.
				if (BeforeSort != null)
					BeforeSort(this, EventArgs.Empty);
				Refill();
				if (AfterSort != null)
					AfterSort(this, EventArgs.Empty);
				return;
			}
			Guid[] objectGuids = _queuedNodesToUpdate.ToArray();
			_queuedNodesToUpdate.Clear();
			foreach (Guid objectGuid in objectGuids)
			{
				ObjectNode objectNode = GetObjectNode(objectGuid);
				if (objectNode != null)
					RaiseChanged(new TreeTableModelEventArgs(objectNode.Parent, objectNode.Index, objectNode));
			}
		}

		private IEnumerable<IProjectModelNode> Sorted(IProjectModelNode[] pmNodes)
		{
			List<IProjectModelNode> list = new List<IProjectModelNode>(pmNodes ?? new IProjectModelNode[0]);
			list.Sort(_nodeComparer);
			return list;
		}

		/// <summary>Adds the node of the object and its children below parent, unless the filter hides it.</summary>
		private ObjectNode AddSubtree(IProjectModelNode pmNode, ITreeTableNode parent, int nIndex = -1)
		{
			if (_callback != null)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(pmNode.ProjectHandle, pmNode.ObjectGuid);
				if (!_callback(_control, stub, _callbackData))
					return null;
			}
			ObjectNode objectNode = new ObjectNode(this, pmNode.ObjectGuid, parent);
			_objectNodes[pmNode.ObjectGuid] = objectNode;
			if (parent is ObjectNode)
				((ObjectNode)parent).InsertChild(nIndex, pmNode.ObjectGuid);
			else
				((TopLevelNode)parent).InsertChild(nIndex, pmNode.ObjectGuid);
			foreach (IProjectModelNode childPMNode in Sorted(pmNode.Children))
				AddSubtree(childPMNode, objectNode);
			return objectNode;
		}
		#endregion Nodes

		#region Project events
		public void AttachToEvents()
		{
			DetachFromEvents();
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
			int nProjectHandle = GetEffectiveProjectHandle();
			if (nProjectHandle < 0 || !SystemInstances.ObjectMgr.ExistsProject(nProjectHandle))
				return;
			_attachedStructuredView = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, _structuredViewGuid);
			if (_attachedStructuredView == null)
				return;
			_attachedStructuredView.NodeAdded += OnNodeAdded;
			_attachedStructuredView.NodeRemoved += OnNodeRemoved;
			_attachedStructuredView.NodeMoved += OnNodeMoved;
			_attachedStructuredView.NodeRenamed += OnNodeRenamed;
			_attachedStructuredView.NodeModified += OnNodeModified;
		}

		public void DetachFromEvents()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= OnPrimaryProjectSwitched;
			if (_attachedStructuredView == null)
				return;
			_attachedStructuredView.NodeAdded -= OnNodeAdded;
			_attachedStructuredView.NodeRemoved -= OnNodeRemoved;
			_attachedStructuredView.NodeMoved -= OnNodeMoved;
			_attachedStructuredView.NodeRenamed -= OnNodeRenamed;
			_attachedStructuredView.NodeModified -= OnNodeModified;
			_attachedStructuredView = null;
		}

		/// <summary>A tree that follows the primary project listens to the new one and is built anew at once:
		/// the old tree's objects are gone, and a mouse move would draw them. It is expanded as the user left
		/// the view (the old tree's expansion, which a rebuild of the same project keeps, is not the new one's).</summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (_nProjectHandle >= 0)
				return;
			AttachToEvents();
			Refill();
		}

		private void OnNodeAdded(object sender, SVNodeEventArgs e)
		{
			// A node below a shown parent is added in place; anything else rebuilds the tree.
			ISVNode parentSVNode = e.Node.Parent;
			ITreeTableNode parent = (parentSVNode == null) ? (ITreeTableNode)_topLevelNode : GetObjectNode(parentSVNode.ObjectGuid);
			IProjectModelNode pmNode = GetPMNode(e.Node.ObjectGuid);
			if (parent == null || pmNode == null || _bRefillQueued)
			{
				_bRefillQueued = true;
				return;
			}
			// The node goes where the comparer puts it among the shown siblings (a device inserted before another).
			int nIndex = 0;
			while (nIndex < parent.ChildCount && _nodeComparer.Compare(GetPMNode(((ObjectNode)parent.GetChild(nIndex)).ObjectGuid), pmNode) <= 0)
				nIndex++;
			ObjectNode objectNode = AddSubtree(pmNode, parent, nIndex);
			if (objectNode == null)
				return;
			RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(objectNode), objectNode));
			if (ObjectNodeAdded != null)
				ObjectNodeAdded(this, new ObjectNodeEventArgs(objectNode));
		}

		/// <summary>The node of a removed object leaves the tree at once (its object can no longer be
		/// drawn); a node not shown in place rebuilds the tree.</summary>
		private void OnNodeRemoved(object sender, SVNodeEventArgs e)
		{
			ObjectNode objectNode = GetObjectNode(e.Node.ObjectGuid);
			ITreeTableNode parent = (objectNode != null) ? objectNode.Parent : null;
			int nIndex = (parent != null) ? parent.GetIndex(objectNode) : -1;
			if (nIndex < 0)
			{
				_bRefillQueued = true;
				return;
			}
			if (parent is ObjectNode)
				((ObjectNode)parent).RemoveChildAt(nIndex);
			else
				((TopLevelNode)parent).RemoveChildAt(nIndex);
			ForgetSubtree(objectNode);
			RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, objectNode));
		}

		private void ForgetSubtree(ObjectNode objectNode)
		{
			for (int i = 0; i < objectNode.ChildCount; i++)
			{
				ObjectNode child = objectNode.GetChild(i) as ObjectNode;
				if (child != null)
					ForgetSubtree(child);
			}
			_objectNodes.Remove(objectNode.ObjectGuid);
		}

		private void OnNodeMoved(object sender, SVNodeMovedEventArgs e)
		{
			_bRefillQueued = true;
		}

		private void OnNodeRenamed(object sender, SVNodeRenamedEventArgs e)
		{
			UpdateNodes(new Guid[] { e.Node.ObjectGuid });
		}

		private void OnNodeModified(object sender, SVNodeModifiedEventArgs e)
		{
			UpdateNodes(new Guid[] { e.Node.ObjectGuid });
		}
		#endregion Project events

		#region Rendering
		public void CallRenderingCallback(IMetaObjectStub stub, ref Image image, ref string text, ref Color foreColor, ref Color backColor, ref FontStyle fontStyle, ref Icon[] decoratingIcons)
		{
			if (_renderingCallback != null)
				_renderingCallback(_control, stub, _renderingCallbackData, ref text, ref foreColor, ref backColor, ref fontStyle, ref decoratingIcons);
		}

		/// <summary>The top level node has no object: the rendering callback (which draws objects by their
		/// stub) is not asked, and the node keeps its own text, colours and font.</summary>
		public void CallRenderingCallback(int nProjectHandle, ref string text, ref Color foreColor, ref Color backColor, ref FontStyle fontStyle, ref Icon[] decoratingIcons)
		{
		}

		/// <summary>No part gives action buttons to the navigator's nodes: the arrays stay as they are.</summary>
		public void CallActionButtonCallback(IMetaObjectStub stub, ref Icon[] actionButtonIcons, ref NavigatorActionButtonExecuteCallback[] actionButtonExecuteCallbacks)
		{
		}

		public void CallActionButtonCallback(int nProjectHandle, ref Icon[] actionButtonIcons, ref NavigatorActionButtonExecuteCallback[] actionButtonExecuteCallbacks)
		{
		}

		public ITreeTableNode HoveredNode
		{
			get { return _hoveredNode; }
		}

		/// <returns>Whether the hovered node changed.</returns>
		public bool SetHoveredNode(ITreeTableNode hoveredNode)
		{
			if (hoveredNode == _hoveredNode)
				return false;
			ITreeTableNode oldNode = _hoveredNode;
			_hoveredNode = hoveredNode;
			if (oldNode != null)
				RaiseChanged(new TreeTableModelEventArgs(oldNode.Parent, -1, oldNode));
			if (hoveredNode != null)
				RaiseChanged(new TreeTableModelEventArgs(hoveredNode.Parent, -1, hoveredNode));
			return true;
		}
		#endregion Rendering

		#region Clipboard and drag and drop
		private IStructuredView StructuredView
		{
			get
			{
				int nProjectHandle = GetEffectiveProjectHandle();
				return (nProjectHandle >= 0) ? SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, _structuredViewGuid) : null;
			}
		}

		private ISVNode[] GetSVNodes(ObjectNode[] objectNodes)
		{
			List<ISVNode> svNodes = new List<ISVNode>();
			foreach (ObjectNode objectNode in objectNodes)
			{
				IProjectModelNode pmNode = GetPMNode(objectNode.ObjectGuid);
				if (pmNode != null && pmNode.SVNode != null)
					svNodes.Add(pmNode.SVNode);
			}
			return svNodes.ToArray();
		}

		/// <summary>The structured view node of a drop or paste target; null for the top.</summary>
		private ISVNode GetTargetSVNode(ITreeTableNode node)
		{
			ObjectNode objectNode = node as ObjectNode;
			IProjectModelNode pmNode = (objectNode != null) ? GetPMNode(objectNode.ObjectGuid) : null;
			return (pmNode != null) ? pmNode.SVNode : null;
		}

		public void Copy(ObjectNode[] objectNodes)
		{
			IStructuredView sv = StructuredView;
			if (sv == null || objectNodes == null || objectNodes.Length == 0)
				return;
			using (MemoryStream stream = new MemoryStream())
			{
				sv.CopyToStream(GetSVNodes(objectNodes), stream, true);
				DataObject dataObject = new DataObject();
				dataObject.SetData(CLIPBOARD_FORMAT, stream.ToArray());
				Clipboard.SetDataObject(dataObject, true);
			}
		}

		public bool CanPaste
		{
			get
			{
				try
				{
					return !ReadOnly && StructuredView != null && Clipboard.ContainsData(CLIPBOARD_FORMAT);
				}
				catch
				{
					return false;
				}
			}
		}

		public void Paste(ObjectNode parentObjectNode, out bool bDataTransferredSuccessfully)
		{
			bDataTransferredSuccessfully = false;
			IStructuredView sv = StructuredView;
			byte[] data = (sv != null && !ReadOnly) ? Clipboard.GetData(CLIPBOARD_FORMAT) as byte[] : null;
			if (data == null)
				return;
			ISVNode destNode = GetTargetSVNode(parentObjectNode);
			using (MemoryStream stream = new MemoryStream(data))
			{
				if (!sv.CanPasteFromStream(destNode, stream))
					return;
				stream.Position = 0;
				sv.PasteFromStream(destNode, stream, null, null);
			}
			bDataTransferredSuccessfully = true;
		}

		public void Delete(ObjectNode[] objectNodes)
		{
			if (ReadOnly || objectNodes == null || objectNodes.Length == 0)
				return;
			IStructuredView sv = StructuredView;
			if (sv != null)
			{
				sv.Remove(GetSVNodes(objectNodes));
				return;
			}
			int nProjectHandle = GetEffectiveProjectHandle();
			foreach (ObjectNode objectNode in objectNodes)
				if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectNode.ObjectGuid))
					SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, objectNode.ObjectGuid);
		}

		/// <summary>The data of a drag of the nodes: which objects of which project and view.</summary>
		public IDataObject NodesDrag(ObjectNode[] objectNodes)
		{
			if (objectNodes == null || objectNodes.Length == 0)
				return null;
			DragData dragData = new DragData();
			dragData.SourceProcessHandle = Process.GetCurrentProcess().Id;
			dragData.SourceProjectHandle = GetEffectiveProjectHandle();
			dragData.SourceStructuredViewGuid = _structuredViewGuid;
			Guid[] objectGuids = new Guid[objectNodes.Length];
			for (int i = 0; i < objectNodes.Length; i++)
				objectGuids[i] = objectNodes[i].ObjectGuid;
			dragData.ObjectGuids = objectGuids;
			DataObject dataObject = new DataObject();
			dataObject.SetData(typeof(DragData).FullName, dragData);
			return dataObject;
		}

		private DragData GetOwnDragData(IDataObject data)
		{
			DragData dragData = (data != null) ? data.GetData(typeof(DragData).FullName) as DragData : null;
			if (dragData == null || dragData.ObjectGuids == null
				|| dragData.SourceProcessHandle != Process.GetCurrentProcess().Id
				|| dragData.SourceProjectHandle != GetEffectiveProjectHandle()
				|| dragData.SourceStructuredViewGuid != _structuredViewGuid)
				return null;
			return dragData;
		}

		/// <summary>Objects of this view may be moved or copied below any node that is none of them nor below them.</summary>
		public void DragOver(ITreeTableNode targetNode, IDataObject data, out bool bAllowMove, out bool bAllowCopy, out bool bAppendOnly)
		{
			bAllowMove = bAllowCopy = bAppendOnly = false;
			DragData dragData = GetOwnDragData(data);
			if (dragData == null || ReadOnly || StructuredView == null)
				return;
			for (ObjectNode node = targetNode as ObjectNode; node != null; node = node.ObjectNodeParent)
				if (Array.IndexOf(dragData.ObjectGuids, node.ObjectGuid) >= 0)
					return;
			bAllowMove = bAllowCopy = true;
		}

		/// <returns>The guids of the moved objects; null after a copy.</returns>
		public Guid[] DragDrop(ITreeTableNode parentNode, IDataObject data, bool bMove, out bool bDragDropOk)
		{
			bool bAllowMove, bAllowCopy, bAppendOnly;
			DragOver(parentNode, data, out bAllowMove, out bAllowCopy, out bAppendOnly);
			bDragDropOk = false;
			if (!(bMove ? bAllowMove : bAllowCopy))
				return null;
			DragData dragData = GetOwnDragData(data);
			IStructuredView sv = StructuredView;
			ISVNode destNode = GetTargetSVNode(parentNode);
			List<ObjectNode> objectNodes = new List<ObjectNode>();
			foreach (Guid objectGuid in dragData.ObjectGuids)
			{
				ObjectNode objectNode = GetObjectNode(objectGuid);
				if (objectNode != null)
					objectNodes.Add(objectNode);
			}
			ISVNode[] svNodes = GetSVNodes(objectNodes.ToArray());
			if (bMove)
			{
				foreach (ISVNode svNode in svNodes)
					svNode.MoveObject(destNode, -1);
				bDragDropOk = true;
				return dragData.ObjectGuids;
			}
			DateTime lastChange;
			using (MemoryStream stream = new MemoryStream())
			{
				sv.CopyToStream(svNodes, stream, true);
				stream.Position = 0;
				lastChange = SystemInstances.ObjectMgr.GetLastChange(GetEffectiveProjectHandle());
				sv.PasteFromStream(destNode, stream, null, null);
			}
			// A copy that every object refuses where it goes changes nothing: the drop is refused (and rolled back).
			bDragDropOk = SystemInstances.ObjectMgr.GetLastChange(GetEffectiveProjectHandle()) != lastChange;
			return null;
		}
		#endregion Clipboard and drag and drop
	}

	/// <summary>
	/// The project model of a navigator whose owner gives none: the structured view of the object
	/// manager, or, for a project without that view, the objects under their parents.
	/// </summary>
	internal class DefaultProjectModel : IProjectModel
	{
		private int _nProjectHandle;
		private Guid _structuredViewGuid;

		public DefaultProjectModel(int nProjectHandle, Guid structuredViewGuid)
		{
			_nProjectHandle = nProjectHandle;
			_structuredViewGuid = structuredViewGuid;
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public Guid StructuredViewGuid
		{
			get { return _structuredViewGuid; }
		}

		private IStructuredView StructuredView
		{
			get { return SystemInstances.ObjectMgr.GetStructuredView(_nProjectHandle, _structuredViewGuid); }
		}

		public IProjectModelNode[] Children
		{
			get
			{
				IStructuredView sv = StructuredView;
				if (sv != null)
					return DefaultProjectModelNode.Wrap(this, sv.Children);
				List<IProjectModelNode> nodes = new List<IProjectModelNode>();
				foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(_nProjectHandle))
					if (SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, objectGuid).ParentObjectGuid == Guid.Empty)
						nodes.Add(new DefaultProjectModelNode(this, objectGuid, null));
				return nodes.ToArray();
			}
		}

		public IProjectModelNode GetNode(Guid objectGuid)
		{
			IStructuredView sv = StructuredView;
			if (sv != null)
			{
				ISVNode svNode = sv.GetNode(objectGuid);
				return (svNode != null) ? new DefaultProjectModelNode(this, objectGuid, svNode) : null;
			}
			return SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, objectGuid) ? new DefaultProjectModelNode(this, objectGuid, null) : null;
		}
	}

	internal class DefaultProjectModelNode : IProjectModelNode
	{
		private DefaultProjectModel _model;
		private Guid _objectGuid;
		private ISVNode _svNode;

		public DefaultProjectModelNode(DefaultProjectModel model, Guid objectGuid, ISVNode svNode)
		{
			_model = model;
			_objectGuid = objectGuid;
			_svNode = svNode;
		}

		internal static IProjectModelNode[] Wrap(DefaultProjectModel model, ISVNode[] svNodes)
		{
			if (svNodes == null)
				return new IProjectModelNode[0];
			IProjectModelNode[] nodes = new IProjectModelNode[svNodes.Length];
			for (int i = 0; i < svNodes.Length; i++)
				nodes[i] = new DefaultProjectModelNode(model, svNodes[i].ObjectGuid, svNodes[i]);
			return nodes;
		}

		public int ProjectHandle
		{
			get { return _model.ProjectHandle; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		private IMetaObjectStub Stub
		{
			get { return SystemInstances.ObjectMgr.GetMetaObjectStub(_model.ProjectHandle, _objectGuid); }
		}

		public string Name
		{
			get { return (_svNode != null) ? _svNode.Name : Stub.Name; }
		}

		public ISVNode SVNode
		{
			get { return _svNode; }
		}

		public IProjectModelNode Parent
		{
			get
			{
				if (_svNode != null)
					return (_svNode.Parent != null) ? new DefaultProjectModelNode(_model, _svNode.Parent.ObjectGuid, _svNode.Parent) : null;
				Guid parentGuid = Stub.ParentObjectGuid;
				return (parentGuid != Guid.Empty) ? new DefaultProjectModelNode(_model, parentGuid, null) : null;
			}
		}

		public IProjectModelNode[] Children
		{
			get
			{
				if (_svNode != null)
					return Wrap(_model, _svNode.Children);
				Guid[] subObjectGuids = Stub.SubObjectGuids ?? new Guid[0];
				IProjectModelNode[] nodes = new IProjectModelNode[subObjectGuids.Length];
				for (int i = 0; i < subObjectGuids.Length; i++)
					nodes[i] = new DefaultProjectModelNode(_model, subObjectGuids[i], null);
				return nodes;
			}
		}

		public void Rename(string stNewName)
		{
			if (_svNode != null)
				_svNode.Rename(stNewName);
			else
				SystemInstances.ObjectMgr.RenameObject(_model.ProjectHandle, _objectGuid, stNewName);
		}
	}
}
