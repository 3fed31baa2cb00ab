using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Utilities;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// This class is meant to be an internal implememtation.
	/// </summary>
	internal partial class ProjectStructure:IProjectStructure6
	{
		#region member variables
		private Project _project;
		/// <summary>
		/// Cache of nodes by object guid, holding ExistingPSNode and RemovedPSNode entries. Keeping
		/// one instance per guid lets the change consolidation compare nodes of different
		/// notifications with object.Equals.
		/// </summary>
		private LDictionary<Guid, AbstractPSNode> _allNodes=new LDictionary<Guid, AbstractPSNode>();
		private ITransactionObjectData _transactionObjectData;
		/// <summary>
		/// True only while RestoreAll runs during a rollback.
		/// </summary>
		private bool _bDuringContentRollback=false;
		#endregion

		#region construction and initialization
		internal ProjectStructure(Project project)
		{
			if(project==null) 
				throw new ArgumentNullException("project");
			_project=	project;
		}
		#endregion

		#region Interface

		#region properties

		public int ProjectHandle
		{
			get { return _project.Handle; }
		}

		#endregion	// properties

		#region structure members

		/// <summary>
		/// This node represents the whole strucutre.
		/// The node is not visible in the user interface.
		/// Only child nodes are displayed in their respective subtrees.
		/// </summary>
		public IPSNode[] GetNodes()
		{
			LList<IPSNode>	listNodes=new LList<IPSNode>();

			foreach(Guid guid in SystemInstances.ObjectMgr.GetAllObjects(ProjectHandle))
			{
				IPSNode node=GetNode(guid);
				// Only nodes without a parent are returned, so the result holds the top level of
				// every subtree.
				if(node.ParentNode==null)
					listNodes.Add(node);		
			}
			return listNodes.ToArray();
		}
		/// <summary>
		/// Find a object.
		/// </summary>
		/// <param name="objectGuid">The guid of the object.</param>
		/// <param name="bRecursive">If true, the node can be somewhere in a subtree;
		/// otherwise, the node must be a direct child of the project root node.</param>
		/// <returns>The physical structure node.</returns>
		public IPSNode FindNode(Guid objectGuid, bool bRecursive)
		{
			AbstractPSNode found=GetNode(objectGuid);
			// Removed nodes are treated as not found, even though they are still cached.
			if(found==null || found.IsRemoved)
				return null;
			// Without bRecursive, only top-level nodes, those without a parent, are returned.
			if(bRecursive || found.ParentNode==null)
				return found;
			return null;
		}
		/// <summary>
		/// Add an object to the structure. An exception is thrown if the number
		/// of child nodes exceeds the allowed maximum or if the object named with
		/// <code>name</code> exists already.
		/// <para>
		/// If the object identified with <code>objectGiud</code> exits already,
		/// the call does not have any effect: the procedure returns null. To add a 
		/// virtual object NodeAdd must be used.
		/// </para>
		/// </summary>
		/// <param name="objectGuid">The guid of the object or <code>Guid.Empty</code>
		/// to generate a unqiue guid automatically.</param>
		/// <param name="obj">The object.</param>
		/// <param name="stName">The name under which the node should appear in
		/// the structure. The name is automatically validated. The procedure appends a 
		/// number to the name, if a user node with the same name (ignoring case) exists alredy.
		/// The name may be an empty string.</param>
		/// <returns>The physical structure node.</returns>
		public IPSNode AddNode(Guid objectGuid, IObject obj, string stName)
		{
			Guid conflictingObjectGuid;
			this.GetStructuredView(obj.GetType()).AddObject(objectGuid, obj, stName, null, false, out conflictingObjectGuid);
			// AddObject reports the guid of the object actually added through conflictingObjectGuid.
			// Its node is returned. AddNodeUnchecked differs only in the flag passed to AddObject.
			return conflictingObjectGuid != Guid.Empty ? this.FindNode(conflictingObjectGuid, true) : null;
		}
		/// <summary>
		/// Add an object to the structure. An exception is thrown if the number
		/// of child nodes exceeds the allowed maximum.
		/// <para>
		/// If the object identified with <code>objectGiud</code> exits already,
		/// the call does not have any effect: the procedure returns <code>null</code>.
		/// Because this procedure does not rename a conflicting object, it generates a
		/// different behavior than <code>AddNode</code>. To add a virtual object NodeAdd must be used.
		/// </para>
		/// </summary>
		/// <param name="objectGuid">The guid of the new node or <code>Guid.Empty</code>
		/// to generate a unqiue guid automatically.</param>
		/// <param name="obj">The object.</param>
		/// <param name="stName">The name under which the node should appear in
		/// the structure. The name is not automatically validated and must not create a conflict
		/// with other nodes in the same namespace. Anyway, the method checks whether key names
		/// like <code>con</code> (eg.) are chosen.
		/// The name may be an empty string.</param>
		/// <returns>The physical structure node.</returns>
		public IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName)
		{
			Guid conflictingObjectGuid;
			this.GetStructuredView(obj.GetType()).AddObject(objectGuid, obj, stName, null, true, out conflictingObjectGuid);
			return conflictingObjectGuid != Guid.Empty ? this.FindNode(conflictingObjectGuid, true) : null;
		}

		public System.Collections.Generic.IEnumerable<IVirtualPSNodeAdditionResult<TVirtualPSNode>> AddMultipleObjects<TVirtualPSNode>(System.Collections.Generic.IEnumerable<IVirtualPSRoot<TVirtualPSNode>> roots, ObjectWasAddedHandler<TVirtualPSNode> creationHandler) where TVirtualPSNode : IVirtualPSNode
		{
			// Only the completion of a single object is passed on to creationHandler; all other
			// progress types are dropped.
			ObjectAdditionProgressHandler<TVirtualPSNode> anonymousHandler =
				delegate(TVirtualPSNode virtualPSNode, Guid parentGuid, Guid newGuid, ObjectAdditionProgressType type)
				{
					if(type == ObjectAdditionProgressType.DoneForSingleObject)
					{
						creationHandler(virtualPSNode, parentGuid, newGuid);
					}
				};
			return AddMultipleObjects(roots, anonymousHandler);
		}
		/// <summary>
		/// Orders by level first. Within one parent, nodes with an index sort by index, and nodes
		/// with index -1 come after them. Any other pair compares equal.
		/// </summary>
		private static int CompareByLevelAndIndex<TVirtualPSNode>(SVMultipleAdditionData<TVirtualPSNode> x, SVMultipleAdditionData<TVirtualPSNode> y)
		{
			int n;

			n = x.Level.CompareTo(y.Level);
			if(n != 0)
				return n;

			// The numbers on the same level will never changed, except for
			// random dependencies of the generation process (not contolled).
			// Sorting by index makes it determinated and is important 
			// for scripting test cases.
			if(x.HasSameParentAs(y))
			{
				if(x.Index != -1 && y.Index != -1)
				{
					n = x.Index.CompareTo(y.Index);
					return n;
				}
				else if(x.Index != -1)
					return -1;
				else if(y.Index != -1)
					return +1;
			}

			return 0;
		}
		/// <summary>
		/// Validate a name. In the case of a name conflict with an existing object, the object
		/// name is modified until it doesn't conflict any more.
		/// </summary>
		/// <param name="namespaceGuid">The guid of the namespace object (may be <code>Guid.Empty</code>).</param>
		/// <param name="stBaseName">The base name (may be an empty string).</param>
		/// <param name="conflictingObjectGuid">Exclude that object from the conflict analysis. Pass <code>Guid.Empty</code> to disable this feature.</param>
		/// <returns>The unnamed object name.</returns>
		public string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid)
		{
			return ObjectMgr.GetUniqueName(ProjectHandle, Guid.Empty, namespaceGuid, stBaseName, out conflictingObjectGuid);
		}
		/// <summary>
		/// Retrieve all nodes but remove objects.
		/// </summary>
		/// <returns>An array of nodes.</returns>
		public IPSNode[] GetAllNodes()
		{
			LList<IPSNode>	listNodes=new LList<IPSNode>();

			foreach(Guid guid in SystemInstances.ObjectMgr.GetAllObjects(ProjectHandle))
			{
				AbstractPSNode node=GetNode(guid);
				if(!node.IsRemoved)
					listNodes.Add(node);		
			}
			return listNodes.ToArray();
		}
		/// <summary>
		/// Remove nodes including all their child nodes.
		/// </summary>
		public void RemoveNodes(IPSNode[] nodes)
		{
			if(nodes == null)
				throw new ArgumentNullException("nodes");

			LList<ISVNode> listRemove1=new LList<ISVNode>();
			LList<ISVNode> listRemove2=new LList<ISVNode>();
			LList<ISVNode> listRemove3=new LList<ISVNode>();

			// All nodes are checked before anything is removed, so a bad element throws without
			// changing the structure. Nodes outside the three views are ignored.
			foreach(IPSNode node in nodes)
			{
				if(!(node is ExistingPSNode))
					throw new ArgumentException("One element is of unknown type or not existing any more.");
				ISVNode sv=((ExistingPSNode) node).GetSVNode();
				if(sv.StructuredView.StructuredViewGuid == GUID_SVDEVICES)
					listRemove2.Add(sv);
				else if(sv.StructuredView.StructuredViewGuid == GUID_SVPOUS)
					listRemove1.Add(sv);
				else if(sv.StructuredView.StructuredViewGuid == GUID_SVMODULES)
					listRemove3.Add(sv);
			}
			try
			{
				// The same count is evaluated in finally. The lists are not changed in between, so
				// Begin and End always pair up.
				if((listRemove1.Count>0?1:0) + (listRemove2.Count>0?1:0) + (listRemove3.Count>0?1:0) > 1)
					ObjectMgr.GetUndoManager(ProjectHandle).BeginCompoundAction(string.Empty);

				if(listRemove1.Count > 0)
					ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVPOUS).Remove(listRemove1.ToArray());

				if(listRemove2.Count > 0)
					ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVDEVICES).Remove(listRemove2.ToArray());

				if(listRemove3.Count > 0)
					ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVMODULES).Remove(listRemove3.ToArray());
			}
			finally
			{
				if((listRemove1.Count>0?1:0) + (listRemove2.Count>0?1:0) + (listRemove3.Count>0?1:0) > 1)
					ObjectMgr.GetUndoManager(ProjectHandle).EndCompoundAction();
			}
		}
		/// <summary>
		/// Copy selected nodes of the physical structure to a stream. The stream 
		/// can be subsequently used to insert the nodes (with all their child nodes) at this
		/// or at a different place of this physical structure. Furthermore, the
		/// nodes can be imported to a different project.
		/// </summary>
		/// <param name="nodes">An array containing the nodes to be exported.</param>
		/// <param name="stream">The target stream.</param>
		/// <param name="bRecursive">Is set, the procedure will traverse the subtree also for child nodes. Otherwise
		/// only the passed nodes will be processed.</param>
		public void CopyToStream(IPSNode[] nodes, Stream stream, bool bRecursive)
		{
			CopyToStream(nodes, stream, GUID_BINARYARCHIVEWRITER, bRecursive, null);
		}
		/// <summary>
		/// Copy selected nodes of the physical structure to a stream. The stream 
		/// can be subsequently used to insert the nodes (with all their child nodes) at this
		/// or at a different place of this physical structure. Furthermore, the
		/// nodes can be imported to a different project.
		/// </summary>
		/// <param name="nodes">An array containing the nodes to be exported.</param>
		/// <param name="stream">The target stream.</param>
		/// <param name="archiveWriterGuid">The guid identifying the archive to be used for writing.
		/// Pass <code>Guid.Empty</code> to use the default archive.</param>
		/// <param name="bRecursive">Is set, the procedure will traverse the subtree also for child nodes. Otherwise
		/// only the passed nodes will be processed.</param>
		/// <param name="progressHandler">A handler which is invoked after each node.</param>
		public void CopyToStream(IPSNode[] nodes, Stream stream, Guid archiveWriterGuid, bool bRecursive, EventHandler<PSNodeEventArgs> progressHandler)
		{
			// This overload always exports with the active profile of the component manager.
			Profile profile							= ComponentManager.Singleton.ActiveProfile;
			string	sProfileName				= ComponentManager.Singleton.ActiveProfileName;
			CopyToStream(nodes, stream, archiveWriterGuid, profile, sProfileName, bRecursive, progressHandler, null);
		}
		/// <summary>
		/// Copy selected nodes of the physical structure to a stream. The stream 
		/// can be subsequently used to insert the nodes (with all their child nodes) at this
		/// or at a different place of this physical structure. Furthermore, the
		/// nodes can be imported to a different project.
		/// </summary>
		/// <param name="nodes">An array containing the nodes to be exported.</param>
		/// <param name="stream">The target stream.</param>
		/// <param name="archiveWriterGuid">The guid identifying the archive to be used for writing.
		/// Pass <code>Guid.Empty</code> to use the default archive.</param>
		/// <param name="profile">In addition to the selected nodes, all nodes referenced by the
		/// selected nodes are exported. Those dependent nodes do not participate in
		/// the setting <code>bRecursive</code>.</param>
		/// <param name="stProfileName">The name of the profile.</param>
		/// <param name="bRecursive">Is set, the procedure will traverse the subtree also for child nodes. Otherwise
		/// only the passed nodes will be processed.</param>
		/// <param name="progressHandler">A handler which is invoked after each node.</param>
		/// <param name="archiveReporter">Error reporter</param>
		public void CopyToStream(IPSNode[] nodes, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, bool bRecursive, EventHandler<PSNodeEventArgs> progressHandler, IArchiveReporter archiveReporter)
		{
			if(nodes == null)
				throw new ArgumentNullException("nodes");

			//
			// Compute the set of nodes that is to be exported as an array sorted by
			// node level and index.
			//
			Array.Sort(nodes,
				(IPSNode node0, IPSNode node1) =>
				{
					// Ascending level, then index, so selected ancestors are handled before their
					// selected descendants.
					int result = node0.GetLevel() - node1.GetLevel();
					if (result == 0)
						result = node0.Index - node1.Index;
					return result;
				});
			LList<IPSNode> listNodes = new LList<IPSNode>();
			LDictionary<Guid, object> dictGuids = new LDictionary<Guid, object>();
			LDictionary<Guid, object> dictChildNodes = new LDictionary<Guid, object>();
			LStack<IPSNode> stack = new LStack<IPSNode>();
			// Pushing in reverse makes the pops follow the sorted order. Each node is followed by
			// its own subtree, which gives a depth-first pre-order.
			for (int indexStack = nodes.Length - 1; indexStack >= 0; indexStack--)
				stack.Push(nodes[indexStack]);
			while(stack.Count > 0)
			{
				IPSNode node=stack.Pop();
				// A node reached both as a selected node and through a selected ancestor is
				// exported once. For example, with A and its child B selected recursively, B is
				// written under A, and the second B from the selection is skipped.
				if(!dictGuids.ContainsKey(node.ObjectGuid))
				{
					listNodes.Add(node);
					dictGuids[node.ObjectGuid] = null;
					// Since parents come first, a parent already in dictGuids is part of the
					// export, so this node is not a root of the pasted tree.
					if(node.ParentNode != null && dictGuids.ContainsKey(node.ParentNode.ObjectGuid))
						dictChildNodes[node.ObjectGuid] = null;
					if(bRecursive)
					{
						IPSNode[] nodesChildren = node.GetNodes();
						for(int indexStackChildren=nodesChildren.Length-1; indexStackChildren>=0; indexStackChildren--)
						{
							stack.Push(nodesChildren[indexStackChildren]);
							dictChildNodes[nodesChildren[indexStackChildren].ObjectGuid] = null;
						}
					}
				}
			}
			// Runs after the full set is known, so interceptors see every node that would be
			// written, including descendants.
			ApplyInterception(listNodes);

			//
			// Export the objects in sorted order.
			//
			ObjectStream	objectStream=new ObjectStream(profile, stProfileName);
			foreach(IPSNode node in listNodes)
			{
				ObjectCancelEventArgs args=new ObjectCancelEventArgs(node.ProjectHandle, node.ObjectGuid, node.Index);
				ObjectMgr.RaiseObjectExporting(this, args);
				// A handler can veto by setting Exception. Nothing reaches the target stream
				// before the loop ends, so a veto leaves the stream untouched.
				if(args.Exception!=null)
					throw args.Exception;

				// Root entries are the top of each pasted subtree. PasteFromStream uses them to
				// choose the structured view for the entries that follow.
				bool			bRoot							= !dictChildNodes.ContainsKey(node.ObjectGuid);
				Guid			guidParent				= node.ParentNode==null ? Guid.Empty : node.ParentNode.ObjectGuid;
				IMetaObject		meta					= ObjectMgr.GetObjectToRead(node.ProjectHandle, node.ObjectGuid);
				ObjectStreamEntry	entry				= new ObjectStreamEntry(bRoot, meta, guidParent, GetPath(node));

				objectStream._AddEntry(entry);
				if (progressHandler != null)
					progressHandler(this, new PSNodeEventArgs(node));
				ObjectMgr.RaiseObjectExported(this, new ObjectEventArgs(node.ProjectHandle, node.ObjectGuid, node.Index));
			}
			objectStream.Write(stream, archiveWriterGuid, archiveReporter);
		}
		/// <summary>
		/// The copying event may take guids out of atguids; the matching nodes are then left out of
		/// the export. An empty list or a null provider leaves the list unchanged.
		/// </summary>
		private void ApplyInterception(LList<IPSNode> nodesToCopy)
		{
			ISVInterceptionProvider2 svInterceptionProvider2 = ObjectMgr;
			if (svInterceptionProvider2 == null)
				return;
			if (nodesToCopy == null || nodesToCopy.Count == 0)
				return;

			int iProjectHandle = nodesToCopy[0].ProjectHandle;
			LList<Guid> atguids = new LList<Guid>();
			foreach (IPSNode node in nodesToCopy)
				atguids.Add(node.ObjectGuid);

			svInterceptionProvider2.RaiseNodesCopying(null, new SVNodesCopyingEventArgs(iProjectHandle, atguids));
			// Removing from the back keeps the remaining indexes valid.
			for (int i = nodesToCopy.Count - 1; i >= 0; i--)
			{
				if (!atguids.Contains(nodesToCopy[i].ObjectGuid))
					nodesToCopy.RemoveAt(i);
			}
		}
		/// <summary>
		/// Determines whether any node on the clipboard can be pasted
		/// as child to the selected objects (with the default stream format).
		/// </summary>
		/// <param name="stream">The source stream.</param>
		/// <returns>True if any node can be pasted.</returns>
		public bool CanPasteFromStream(Stream stream)
		{
			return CanPasteFromStream(stream, GUID_BINARYARCHIVEREADER);
		}
		/// <summary>
		/// Determines whether any node on the clipboard can be pasted
		/// as child to the selected objects (with the default stream format).
		/// A public procedure is required, because the stream format used for
		/// reading may differ from the one used for writing.
		/// </summary>
		/// <param name="stream">The source stream.</param>
		/// <param name="archiveReaderGuid">The guid identifying the archive to be used for reading.</param>
		/// <returns>True if any node can be pasted.</returns>
		public bool CanPasteFromStream(Stream stream, Guid archiveReaderGuid)
		{
			return ObjectStream.CanRead(stream, archiveReaderGuid);
		}
		/// <summary>
		/// Paste the entries of the stream as child nodes to the selected node.
		/// Format of the stream is the default format determined in the registry.
		/// </summary>
		/// <param name="stream">The stream containing the sub tree.</param>
		/// <param name="progressHandler">A handler that is invoked for each 
		/// physical structure node.</param>
		/// <param name="conflictHandler">A handler that allows to configure the
		/// settings for handling the name conflicts.</param>
		public void PasteFromStream(Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler)
		{
			PasteFromStream(stream, GUID_BINARYARCHIVEREADER, progressHandler, conflictHandler, null);
		}
		/// <summary>
		/// Paste the entries of the stream as child nodes to the selected node.
		/// Format of the stream is the default format determined in the registry.
		/// </summary>
		/// <param name="stream">The stream containing the sub tree.</param>
		/// <param name="archiveReaderGuid">The guid identifying the archive to be used for reading.</param>
		/// <param name="progressHandler">A handler that is invoked for each 
		/// physical structure node.</param>
		/// <param name="conflictHandler">A handler that allows to configure the
		/// settings for handling the name conflicts.</param>
		/// <param name="skipHandler">A handler that notifies objects that are skipped during pasting.</param>
		public void PasteFromStream(Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			IPSObjectStream objectStream = new ObjectStream();
			objectStream.Read(stream, archiveReaderGuid);
			PasteFromStream(objectStream, progressHandler, conflictHandler, skipHandler);
		}
		#endregion	// structure members

		#region events

		/// <summary>
		/// This even is raised immediately before a set of changes is about to
		/// occur. The event is always raised regardless of whether it is explicitly
		/// initiated by the application or due to an undo/redo operation.
		/// <para>
		/// The main reason for the event is to allow an application
		/// to free resources or perform particular procedures before the changes
		/// occur.
		/// </para>
		/// </summary>
		public event EventHandler<PSStartEventArgs>		ChangeStarted;
		/// <summary>
		/// This event is raised when the first change of a transaction occurs.
		/// </summary>
		public event EventHandler<PSStartEventArgs>		TransactionStarted;
		/// <summary>
		/// This even is raised after a set of changes have occured. A set of changes
		/// is atomic.
		/// </summary>
		public event EventHandler<PSChangedEventArgs>	Changed;
		/// <summary>
		/// This event is raised after the modification request has been fully processed
		/// and a rollback is not possible any more.
		/// </summary>
		public event EventHandler<PSChangedEventArgs>	TransactionCompleted;
		/// <summary>
		/// This event is raised after the structure has been modified. The handler
		/// can decide to rollback the modification setting the Rollback property to
		/// true.
		/// </summary>
		public event EventHandler<PSQueryRollbackEventArgs>	QueryRollback;
		/// <summary>
		/// This event is raised when a transaction was aborted because of a rollback. The rollback
		/// can happen when no objects are changed during a transaction - i.e. <code>IPSChnageArgs.Changes.Length==0</code>.
		/// </summary>
		public event EventHandler<PSAbortEventArgs>	TransactionAborted;

		#endregion	// events

		#endregion	// Interface

		#region implementation

		#region member methods
		/// <summary>
		/// Walks up the parents until a folder or the top object is found. The folder's own view
		/// wins; otherwise the view is chosen by the type of the object where the walk stopped.
		/// </summary>
		internal StructuredView GetStructuredView(Guid objectGuid)
		{
			IMetaObjectStub metaStub=ObjectMgr.GetMetaObjectStub(ProjectHandle, objectGuid);
			while(metaStub.ParentObjectGuid!=Guid.Empty && !(typeof(IFolderObject).IsAssignableFrom(metaStub.ObjectType)))
				metaStub=ObjectMgr.GetMetaObjectStub(ProjectHandle, metaStub.ParentObjectGuid);
			if(typeof(IFolderObject).IsAssignableFrom(metaStub.ObjectType))
			{
				IFolderObject folderObj=ObjectMgr.GetObjectToRead(metaStub.ProjectHandle, metaStub.ObjectGuid).Object as IFolderObject;
				if(folderObj!=null)
					return (StructuredView) ObjectMgr.GetStructuredView(ProjectHandle, folderObj.StructuredViewGuid);
			}

			return GetStructuredView(metaStub.ObjectType);
		}
		/// <summary>
		/// Returns the cached node, or creates and caches an ExistingPSNode if the object exists;
		/// it returns null for an unknown guid of a missing object. A cached RemovedPSNode is
		/// replaced once the object exists again. While the object is still missing, the
		/// RemovedPSNode itself is returned, and HandleObjectRemoved relies on that.
		/// </summary>
		internal AbstractPSNode GetNode(Guid objectGuid)
		{
			AbstractPSNode node;
			_allNodes.TryGetValue(objectGuid, out node);
			if(node!=null)
			{
				if(node.IsRemoved && SystemInstances.ObjectMgr.ExistsObject(ProjectHandle, objectGuid))
				{
					node=new ExistingPSNode(this, objectGuid);
					_allNodes[objectGuid]=node;
				}
				return node;
			}
			else
			{
				if(!SystemInstances.ObjectMgr.ExistsObject(ProjectHandle, objectGuid))
					return null;
				node=new ExistingPSNode(this, objectGuid);
				_allNodes[objectGuid]=node;
				return node;
			}
		}
		internal StructuredView GetStructuredView(Type objectType)
		{
			Guid	guidSV = GetSVGuidForRootObject(objectType);
			return (StructuredView) ObjectMgr.GetStructuredView(ProjectHandle, guidSV);
		}	
		/// <summary>
		/// Device types are checked first, so a type that is both a device and a module type goes
		/// to the device view.
		/// </summary>
		internal static Guid GetSVGuidForRootObject(Type objectType)
		{
			if(typeof(IDeviceObject).IsAssignableFrom(objectType))
				return GUID_SVDEVICES;
			if(	typeof(IModuleSlotObject).IsAssignableFrom(objectType) ||
				typeof(IModuleInstanceObject).IsAssignableFrom(objectType) ||
				typeof(IModuleReferenceObject).IsAssignableFrom(objectType))
				return GUID_SVMODULES;
			return GUID_SVPOUS;
		}
		#endregion

		#region member properites
		private static ObjectManager ObjectMgr
		{
			get { return (ObjectManager) SystemInstances.ObjectMgr; }
		}
		#endregion

		#region helper methods

		/// <summary>
		/// Names of the ancestors from the top down, without the node itself. For a node C below
		/// A/B the result is ["A", "B"], and for a top-level node it is empty.
		/// </summary>
		private static string[] GetPath(IPSNode node)
		{
			Debug.Assert(node != null);

			LList<string> path = new LList<string>();
			for(IPSNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
				path.Insert(0, parent.GetName(true));
			return path.ToArray();
		}

		#endregion
	
		#region notifications

		/// <summary>
		/// Every change goes into two lists. _pendingChanges feeds Changed, and _pendingChanges2
		/// feeds the transaction events. ChangeStarted and TransactionStarted fire only when the
		/// first entry enters the respective list. Inside a compound action, undo or redo, changes
		/// only accumulate; the undo manager handlers below flush them later.
		/// </summary>
		private void AddPendingChange(IPSChange change, int nEventIndex)
		{
			PSChangePlusEventIndex	individualChange	=	new PSChangePlusEventIndex(change, nEventIndex);
			this._pendingChanges.Add(individualChange);
			if(this._pendingChanges.Count == 1 && this.ChangeStarted != null)
				this.ChangeStarted(this, new PSStartEventArgs2(this.ProjectHandle, _project.TransactionContext));
			this._pendingChanges2.Add(individualChange);
			if(this._pendingChanges2.Count == 1 && this.TransactionStarted != null)
				this.TransactionStarted(this, new PSStartEventArgs2(this.ProjectHandle, _project.TransactionContext));

			IUndoManager um = SystemInstances.ObjectMgr.GetUndoManager(this.ProjectHandle);
			if(!um.InCompoundAction && !um.InUndo && !um.InRedo)
				this.RaisePendingChanges(true);
		}

		/// <summary>
		/// With bTriggerPendingChanges2 false, only Changed is raised, and the transaction list
		/// keeps growing until a later call with true. Both lists are cleared before any handler
		/// runs, so changes caused by handlers or by the rollback undo start a new batch.
		/// </summary>
		private void RaisePendingChanges(bool bTriggerPendingChanges2)
		{
			this.ResetPendingRemovals();
			IPSChange[] pendingChanges = ProjectStructure.ConsolidateAndClearPendingChanges(this._pendingChanges);

			if (pendingChanges.Length > 0 && this.Changed != null)
				this.Changed(this, new PSChangedEventArgs3(this.ProjectHandle, pendingChanges, _project.TransactionContext));

			if (bTriggerPendingChanges2)
			{
				IPSChange[] pendingChanges2 = ProjectStructure.ConsolidateAndClearPendingChanges(this._pendingChanges2);
				if (pendingChanges2.Length > 0)
				{
					PSChangedEventArgs2 args = new PSChangedEventArgs3(this.ProjectHandle, pendingChanges2, _project.TransactionContext);

					PSQueryRollbackEventArgs queryRollbackEventArgs = new PSQueryRollbackEventArgs(args);
					if (this.QueryRollback != null)
					{
						this.QueryRollback(this, queryRollbackEventArgs);
						if (queryRollbackEventArgs.Rollback)
						{
							try
							{
								((UndoManager)_project.UndoManager).Rollback();
							}
							catch { }

							if (this._transactionObjectData != null)
							{
								try
								{
									// Restoring object contents raises modify notifications.
									// HandleObjectModified ignores them while this flag is set, so
									// the restore is not reported as a new change.
									this._bDuringContentRollback = true;
									this._transactionObjectData.RestoreAll();
									this._transactionObjectData = null;
								}
								finally
								{
									this._bDuringContentRollback = false;
								}
							}

							// Inside this branch the consolidated list is never empty. Changes is
							// therefore empty only after a rollback, which makes
							// TransactionAborted fire instead of TransactionCompleted.
							args = new PSChangedEventArgs3(this.ProjectHandle, new IPSChange[0], _project.TransactionContext);
						}
					}

					// Data stored by HandleObjectModificationRequested lives for exactly one
					// transaction: it is restored on rollback or committed here, and then released
					// either way.
					if (this._transactionObjectData != null)
					{
						this._transactionObjectData.CommitAll();
						this._transactionObjectData = null;
					}

					if (this.TransactionCompleted != null && args.Changes.Length > 0)
						this.TransactionCompleted(this, args);

					if (this.TransactionAborted != null && args.Changes.Length == 0)
						this.TransactionAborted(this, new PSAbortEventArgs(this._project.Handle, queryRollbackEventArgs.Rollback));


					// Removed nodes are kept only until the transaction ends, so that the change
					// list can still refer to them. After that they are purged, and a later lookup
					// of the guid builds a fresh node or returns null.
					LList<Guid> listRemove=new LList<Guid>();
					foreach(KeyValuePair<Guid, AbstractPSNode> pair in _allNodes)
					{
						if(pair.Value is RemovedPSNode)
							listRemove.Add(pair.Key);
					}
					foreach(Guid guid in listRemove)
						_allNodes.Remove(guid);
				}
			}
		}

		private void ResetPendingRemovals()
		{
			foreach(AbstractPSNode node in _allNodes.Values)
			{
				if(node is RemovedPSNode)
					((RemovedPSNode) node).RemovalIsPending=false;
			}
		}

		/// <summary>
		/// Turns the raw notifications of one batch into the changes reported to listeners. First
		/// they are sorted by event index, so merging follows the order in which the events were
		/// raised. Then changes to the same node are merged: renames A-&gt;B and B-&gt;C become one
		/// rename A-&gt;C, and repeated modifies keep only the latest one. Repeated moves keep the
		/// first old parent and index and the last new ones. A remove drops every earlier change of
		/// that node, and an add that follows a remove of the same node becomes a move from the
		/// removed position to the new one. A second pass drops add, remove and move entries whose
		/// node lies below another node with the same action. The input list is always cleared, so
		/// the caller's batch starts empty again.
		/// </summary>
		private static IPSChange[] ConsolidateAndClearPendingChanges(LList<PSChangePlusEventIndex> pendingChanges)
		{
			pendingChanges.Sort(new Comparison<PSChangePlusEventIndex>(delegate(PSChangePlusEventIndex change0, PSChangePlusEventIndex change1) { return change0.EventIndex - change1.EventIndex; }));

			LList<IPSChange> intermediateChanges = new LList<IPSChange>();
			foreach (PSChangePlusEventIndex pendingChange in pendingChanges)
			{
				switch (pendingChange.Change.Action)
				{
					case PSChangeAction.Rename:
						bool bIsConsolidated = false;
						for (int i = intermediateChanges.Count - 1; i >= 0; i--)
						{
							if (intermediateChanges[i].Action == PSChangeAction.Rename && object.Equals(intermediateChanges[i].AffectedNode, pendingChange.Change.AffectedNode))
							{
								intermediateChanges[i] = new PSRename(pendingChange.Change.AffectedNode, ((IPSRename)intermediateChanges[i]).OldName, ((IPSRename)pendingChange.Change).NewName);
								bIsConsolidated = true;
								break;
							}
						}
						if (!bIsConsolidated)
							intermediateChanges.Add(pendingChange.Change);
						break;

					case PSChangeAction.Remove:
						// Drop all pending changes of the object if it is removed. Otherwise
						// a former change would be reported for an object that does not exist
						// any more, which could cause harm to applications.
						for (int i = intermediateChanges.Count - 1; i >= 0; i--)
						{
							if (object.Equals(intermediateChanges[i].AffectedNode, pendingChange.Change.AffectedNode))
								intermediateChanges.RemoveAt(i);
						}
						intermediateChanges.Add(pendingChange.Change);
						break;

					case PSChangeAction.Modify:
						bIsConsolidated = false;
						for (int i = intermediateChanges.Count - 1; i >= 0; i--)
						{
							if (intermediateChanges[i].Action == PSChangeAction.Modify && object.Equals(intermediateChanges[i].AffectedNode, pendingChange.Change.AffectedNode))
							{
								intermediateChanges[i] = pendingChange.Change;
								bIsConsolidated = true;
								break;
							}
						}
						if (!bIsConsolidated)
							intermediateChanges.Add(pendingChange.Change);
						break;

					case PSChangeAction.Move:
						bIsConsolidated = false;
						for (int i = intermediateChanges.Count - 1; i >= 0; i--)
						{
							if (intermediateChanges[i].Action == PSChangeAction.Move && object.Equals(intermediateChanges[i].AffectedNode, pendingChange.Change.AffectedNode))
							{
								intermediateChanges[i] = new PSMove(pendingChange.Change.AffectedNode, ((IPSMove)intermediateChanges[i]).OldParentNode, ((IPSMove)intermediateChanges[i]).OldIndex, ((IPSMove)pendingChange.Change).NewParentNode, ((IPSMove)pendingChange.Change).NewIndex);
								bIsConsolidated = true;
								break;
							}
						}
						if (!bIsConsolidated)
							intermediateChanges.Add(pendingChange.Change);
						break;

					case PSChangeAction.Add:
						bIsConsolidated = false;
						for (int i = intermediateChanges.Count - 1; i >= 0; i--)
						{
							if (intermediateChanges[i].Action == PSChangeAction.Remove && object.Equals(intermediateChanges[i].AffectedNode, pendingChange.Change.AffectedNode))
							{
								intermediateChanges[i] = new PSMove(pendingChange.Change.AffectedNode, ((IPSRemove)intermediateChanges[i]).AffectedNode.ParentNode, ((IPSRemove)intermediateChanges[i]).AffectedNode.Index, pendingChange.Change.AffectedNode.ParentNode, pendingChange.Change.AffectedNode.Index);
								bIsConsolidated = true;
								break;
							}
						}
						if (!bIsConsolidated)
							intermediateChanges.Add(pendingChange.Change);
						break;

					default:
						intermediateChanges.Add(pendingChange.Change);
						break;
				}
			}

			LList<IPSChange> finalChanges = new LList<IPSChange>();
			foreach (IPSChange intermediateChange in intermediateChanges)
			{
				switch (intermediateChange.Action)
				{
					case PSChangeAction.Add:
					case PSChangeAction.Remove:
					case PSChangeAction.Move:
						bool bIsChildNode = true;
						for (int i = finalChanges.Count - 1; i >= 0; i--)
						{
							if (finalChanges[i].Action == intermediateChange.Action)
							{
								if (ProjectStructure.IsParentNode(finalChanges[i].AffectedNode, intermediateChange.AffectedNode))
									bIsChildNode = false;
								else if (ProjectStructure.IsParentNode(intermediateChange.AffectedNode, finalChanges[i].AffectedNode))
									finalChanges.RemoveAt(i);
							}
						}
						if (bIsChildNode)
							finalChanges.Add(intermediateChange);
						break;

					case PSChangeAction.Rename:
					case PSChangeAction.Modify:
					default:
						finalChanges.Add(intermediateChange);
						break;
				}
			}

			pendingChanges.Clear();
			return finalChanges.ToArray();
		}

		/// <summary>
		/// True only for a strict ancestor: a node is never its own parent, and null arguments give
		/// false.
		/// </summary>
		private static bool IsParentNode(IPSNode parentNode, IPSNode childNode)
		{
			if (parentNode == null)
				return false;
			if (childNode == null)
				return false;
			childNode = childNode.ParentNode;
			while (childNode != null)
			{
				if (object.Equals(parentNode, childNode))
					return true;
				childNode = childNode.ParentNode;
			}
			return false;
		}

		#endregion	// notifications
		#endregion	// implementation

		#region handle notifications
		internal void HandleObjectRenamed(ObjectRenamedEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			IPSNode node = GetNode(e.ObjectGuid);
			AddPendingChange(new PSRename(node, e.OldName, e.NewName), nEventIndex);
		}

		internal void HandleObjectRemoved(ObjectRemovedEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.MetaObject.ProjectHandle)
				return;

			// This relies on HandleObjectRemoving2 having run for the same object first; otherwise
			// node is null here.
			RemovedPSNode node = GetNode(e.MetaObject.ObjectGuid) as RemovedPSNode;
			Debug.Assert(node != null);
			node.RemovalIsPending=false;
			AddPendingChange(new PSRemove(node, e.MetaObject.Object), nEventIndex);
		}
		/// <summary>
		/// Swaps the cached node for a RemovedPSNode before the object goes away, so that
		/// HandleObjectRemoved and the change consolidation still have a node describing it.
		/// </summary>
		internal void HandleObjectRemoving2(ObjectRemovingEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			AbstractPSNode node = GetNode(e.ObjectGuid);
			if (node is ExistingPSNode)
			{
				node = new RemovedPSNode(this, (ExistingPSNode) node, true);
				_allNodes[e.ObjectGuid] = node;
			}
		}
		internal void HandleObjectPropertyModified(ObjectPropertyEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			IPSNode node = GetNode(e.ObjectGuid);
			AddPendingChange(new PSModify(node, null), nEventIndex);
		}
		internal void HandleObjectMoved(ObjectMovedEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			IPSNode node = GetNode(e.ObjectGuid);
			IPSNode oldParent = GetNode(e.OldParentObjectGuid);
			IPSNode newParent = GetNode(e.NewParentObjectGuid);
			AddPendingChange(new PSMove(node, oldParent, e.OldIndex, newParent, e.NewIndex), nEventIndex);
		}
		internal void HandleObjectModified(ObjectModifiedEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			if (this._bDuringContentRollback)
				return;

			IPSNode node = GetNode(e.ObjectGuid);
			AddPendingChange(new PSModify(node, e.Editor), nEventIndex);
		}
		internal void HandleObjectModificationRequested(ObjectCancelEventArgs e)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			// Created lazily on the first modification request of a transaction, and kept until
			// RaisePendingChanges commits or restores it.
			if (this._transactionObjectData == null)
				this._transactionObjectData = this._project.CreateTransactionObjectData();
			this._transactionObjectData.Store(e.ObjectGuid);
		}
		internal void HandleObjectAdded(ObjectEventArgs e, int nEventIndex)
		{
			if (this.ProjectHandle != e.ProjectHandle)
				return;

			AbstractPSNode node = GetNode(e.ObjectGuid);
			// The add notification can arrive while the cache still holds the RemovedPSNode, so
			// the live node is installed explicitly instead of relying on GetNode.
			if (node is RemovedPSNode)
			{
				node = new ExistingPSNode(this, e.ObjectGuid);
				_allNodes[e.ObjectGuid] = node;
			}

			IPastedObject pastedObject = null;
			if (e is ObjectAddedEventArgs)
				pastedObject = ((ObjectAddedEventArgs)e).PastedObject;
			AddPendingChange(new PSAdd(node, pastedObject), nEventIndex);
		}
		internal void HandleUndoMgrActionUndone(UndoEventArgs e)
		{
			this.RaisePendingChanges(true);
		}
		internal void HandleUndoMgrActionRedone(UndoEventArgs e)
		{
			this.RaisePendingChanges(true);
		}
		/// <summary>
		/// End of a compound action only flushes Changed; the transaction stays open until
		/// HandleUndoMgrAfterEndCompoundAction2.
		/// </summary>
		internal void HandleUndoMgrAfterEndCompoundAction(EventArgs e)
		{
			this.RaisePendingChanges(false);
		}
		internal void HandleUndoMgrAfterEndCompoundAction2(EventArgs e)
		{
			this.RaisePendingChanges(true);
		}
		#endregion

		#region member variables
		/// <summary>
		/// Both lists are filled by AddPendingChange and emptied by
		/// ConsolidateAndClearPendingChanges.
		/// </summary>
		private LList<PSChangePlusEventIndex> _pendingChanges = new LList<PSChangePlusEventIndex>();
		private LList<PSChangePlusEventIndex> _pendingChanges2 = new LList<PSChangePlusEventIndex>();
		#endregion
		public IVirtualPSRoot<TVirtualPSNode> CreateVirtualPSRoot<TVirtualPSNode>(IPSNode parent, TVirtualPSNode node) where TVirtualPSNode : IVirtualPSNode
		{
			return new AdditionRoot<TVirtualPSNode>(parent, node);
		}

		public IVirtualPSNode CreateVirtualPSNode(Guid objectGuid, Type objectType, string stName, System.Collections.Generic.IEnumerable<IVirtualPSNode> childNodes, IObject obj, IObjectProperty[] properties)
		{
			return new VirtualPSNode(objectGuid, objectType, stName, childNodes, obj, properties);
		}

		public IPSObjectStream CreateObjectStream()
		{
			return new ObjectStream();
		}

		public bool CanPasteFromStream(IPSObjectStream objectStream)
		{
			return true;
		}

		public void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			if (!(objectStream is ObjectStream))
				throw new ArgumentNullException("objectStream");

			//
			// Paste all entries from the stream a by the types of structured views. There
			// is no need to traverse the nodes at this position.
			//
			ObjectStream	streamSVPOUs=new ObjectStream();
			ObjectStream	streamSVDevices=new ObjectStream();
			ObjectStream	streamSVModules=new ObjectStream();
			ObjectStream	streamForEntry=null;
			// Relies on the order that CopyToStream writes: each root entry is followed by its
			// descendants. Non-root entries go to the stream of the last root seen. Entries before
			// the first root, or under a root outside the three views, are dropped.
			for(int indexEntry=0; indexEntry<objectStream.EntryCount; indexEntry++)
			{
				ObjectStreamEntry entry=((ObjectStream)objectStream)._GetEntry(indexEntry);
				if(entry.IsRoot)
				{
					IStructuredView	sv=GetStructuredView(entry.Object.GetType());
					if(sv.StructuredViewGuid == GUID_SVDEVICES)
						streamForEntry=streamSVDevices;
					else if(sv.StructuredViewGuid == GUID_SVPOUS)
						streamForEntry=streamSVPOUs;
					else if(sv.StructuredViewGuid == GUID_SVMODULES)
						streamForEntry=streamSVModules;
					else
						streamForEntry=null;
				}
				if(streamForEntry!=null)
					streamForEntry._AddEntry(entry);
			}
			// Counts how many views receive entries. A compound action, and so a single undo step,
			// is opened only when more than one view is involved.
			int iMask = (streamSVPOUs.EntryCount > 0 ? 1 : 0) + (streamSVDevices.EntryCount > 0 ? 1 : 0) + (streamSVModules.EntryCount > 0 ? 1 : 0);
			// The three views are pasted in a fixed order: POUs, devices, modules.
			try
			{
				if (iMask > 1)
					ObjectMgr.GetUndoManager(ProjectHandle).BeginCompoundAction(string.Empty);

				PasteEventHandlerWrapper pasteEventHandlerWrapper = new PasteEventHandlerWrapper(this, progressHandler);
				PasteConflictEventHandlerWrapper pasteConflictEventHandlerWrapper = new PasteConflictEventHandlerWrapper(this, conflictHandler);
				PasteSkipEventHandlerWrapper pasteSkipEventHandlerWrapper = new PasteSkipEventHandlerWrapper(this, skipHandler);

				if (streamSVPOUs.EntryCount > 0)
					((StructuredView) ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVPOUS)).PasteOrMergeFromStream(false, null, streamSVPOUs, new StructuredViewPasteNodeEventHandler(pasteEventHandlerWrapper.Call), new StructuredViewPasteConflictEventHandler(pasteConflictEventHandlerWrapper.Call), new StructuredViewPasteSkipEventHandler(pasteSkipEventHandlerWrapper.Call));

				if (streamSVDevices.EntryCount > 0)
					((StructuredView) ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVDEVICES)).PasteOrMergeFromStream(false, null, streamSVDevices, new StructuredViewPasteNodeEventHandler(pasteEventHandlerWrapper.Call), new StructuredViewPasteConflictEventHandler(pasteConflictEventHandlerWrapper.Call), new StructuredViewPasteSkipEventHandler(pasteSkipEventHandlerWrapper.Call));

				if (streamSVModules.EntryCount > 0)
					((StructuredView) ObjectMgr.GetStructuredView(ProjectHandle, GUID_SVMODULES)).PasteOrMergeFromStream(false, null, streamSVModules, new StructuredViewPasteNodeEventHandler(pasteEventHandlerWrapper.Call), new StructuredViewPasteConflictEventHandler(pasteConflictEventHandlerWrapper.Call), new StructuredViewPasteSkipEventHandler(pasteSkipEventHandlerWrapper.Call));
			}
			finally
			{
				if (iMask > 1)
					ObjectMgr.GetUndoManager(ProjectHandle).EndCompoundAction();
			}
		}

		#region Constants

		private static readonly Guid GUID_SVPOUS = new Guid(0x21af5390, 0x2942, 0x461a, 0xbf, 0x89, 0x95, 0x1a, 0xaf, 0x69, 0x99, 0xf1);
		private static readonly Guid GUID_SVDEVICES = new Guid(0xd9b2b2cc, 0xea99, 0x4c3b, 0xaa, 0x42, 0x1e, 0x5c, 0x49, 0xe6, 0x5b, 0x84);
		private static readonly Guid GUID_SVMODULES = new Guid(0x1b602951, 0x1910, 0x457d, 0xb5, 0x9e, 0x54, 0x53, 0xff, 0x20, 0x2f, 0x68);

		private static readonly System.Guid GUID_BINARYARCHIVEWRITER = new System.Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		private static readonly System.Guid GUID_BINARYARCHIVEREADER = new System.Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");

		#endregion
	}
}
