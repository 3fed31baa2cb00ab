using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// The representation of the structured view in the ObjectManager. Contains SVNodes to manage the structure.
    /// </summary>
    public class StructuredView : SVNodeContainer, IStructuredView6, IEarlyStructuredViewEvents
    {
        #region Members

        /// <summary>
        /// the instance of the ObjectManager
        /// </summary>
        private ObjectManager _objectMgr;
        /// <summary>
        /// the guid of this structured view
        /// </summary>
        private Guid _structuredViewGuid;
        private int _nProjectHandle;

        private LDictionary<Guid, SVNode> _nodes = new LDictionary<Guid, SVNode>();

        /// <summary>
        /// True only while HandleObjectMoved rewrites the SVFolders property.
        /// </summary>
        private bool _bIgnoreObjectPropertyModified;

        /// <summary>
        /// Used as a set; the values are always null.
        /// </summary>
        private LDictionary<Guid, object> _objectsToIgnoreForRaiseNodeAddedAndFolderSet = new LDictionary<Guid, object>();

        /// <summary>
        /// Default archive writer and reader, used by the overloads without an archive guid.
        /// </summary>
        private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
        private static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");

        #endregion
        #region CTor

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredView" /> class.
        /// </summary>
        /// <param name="objectMgr">an instance of the object manager, which creates this view</param>
        /// <param name="structuredViewGuid">the guid of this structured view</param>
        /// <param name="nProjectHandle">the handle of the containing project or -1 for the system project handle</param>
        internal StructuredView(ObjectManager objectMgr, Guid structuredViewGuid, int nProjectHandle)
        {
            if (objectMgr == null)
                throw new ArgumentNullException("objectMgr");

            SV = this;
            this._objectMgr = objectMgr;
            this._structuredViewGuid = structuredViewGuid;
            this._nProjectHandle = nProjectHandle;
        }

        #endregion
        #region IStructuredView2 Members

        /// <summary>
        /// Gets the guid of the structured view.
        /// </summary>
        public Guid StructuredViewGuid
        {
            get
            {
                return _structuredViewGuid;
            }
        }

        /// <summary>
        /// Gets the handle of the project the structured view belongs to.
        /// </summary>
        public int ProjectHandle
        {
            get
            {
                return _nProjectHandle;
            }
        }

        #endregion
        #region IStructuredView Members

        /// <summary>
        /// Returns the SVNode of the given object.
        /// </summary>
        /// <param name="objectGuid">the guid of the object</param>
        /// <returns>the assigned SVNode of the object; otherwise <see langword="null" /></returns>
        public ISVNode GetNode(Guid objectGuid)
        {
            SVNode node;
            // Returns null when the object has no node in this view, for example a folder of
            // another view.
            this._nodes.TryGetValue(objectGuid, out node);

            return node;
        }

        /// <summary>
        /// Returns the SVNode of the given object. If the node does not exist, a new one is created.
        /// </summary>
        /// <param name="objectGuid">the guid of the object</param>
        /// <returns>the assigned SVNode</returns>
        internal ISVNode GetOrCreateNode(Guid objectGuid)
        {
            SVNode node;
            this._nodes.TryGetValue(objectGuid, out node);
            // Creates and registers the node on demand without attaching it to a parent.
            if (node == null)
            {
                node = new SVNode(this, objectGuid);
                this._nodes[objectGuid] = node;
            }
            return node;
        }

        /// <summary>
        /// Adds the specified object to the structured view.
        /// </summary>
        /// <param name="objectGuid">the guid of the added object</param>
        /// <param name="obj">the object to add</param>
        /// <param name="stName">the name of the object</param>
        /// <exception cref="ArgumentNullException">If <paramref name="obj" /> is a <see langword="null" /> reference.</exception>
        public void AddObject(Guid objectGuid, IObject obj, string stName)
        {
            Guid guidResult;
            AddObject(objectGuid, obj, stName, null, false, out guidResult);
        }

        /// <summary>
        /// Adds the specified object to the structured view.
        /// </summary>
        /// <param name="objectGuid">requested guid</param>
        /// <param name="obj">the object to add</param>
        /// <param name="stName">the name of the object</param>
        /// <param name="pastedObject">the pasted object. Can be <c>null</c><br />
        /// If provided, this structure can contain an edited source code; othterwise the object source code is read from the object again.</param>
        /// <param name="bUnchecked">adding is unchecked</param>
        /// <param name="resultObjectGuid">returns the Guid of the actually added object</param>
        internal void AddObject(Guid objectGuid, IObject obj, string stName, IPastedObject pastedObject, bool bUnchecked, out Guid resultObjectGuid)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            IUndoManager undoMgr = ObjectMgr.GetUndoManager(this._nProjectHandle);
            Debug.Assert(undoMgr != null);

            try
            {
                // Groups the add and the folder property change into one undo step.
                // EndCompoundAction is in finally so each begin is matched by an end even when
                // adding throws.
                undoMgr.BeginCompoundAction(string.Empty);

                // HandleObjectAdded and RebuildNode only admit folder objects whose
                // StructuredViewGuid matches this view, so the guid must be set before the object
                // reaches the store.
                if (obj is IFolderObject)
                    ((IFolderObject)obj).StructuredViewGuid = this._structuredViewGuid;

                try
                {
                    // While the object is being added, HandleObjectAdded finds it in the ignore
                    // set and raises only NodeAdded. NodeAddedAndFolderSet is raised after the
                    // folder property has been written. The entry is removed in finally even when
                    // adding throws.
                    IgnoreObjectForRaiseNodeAddedAndFolderSet(objectGuid);

                    ParentInfo parentInfo = new ParentInfo(Guid.Empty);
                    if (bUnchecked)
                        resultObjectGuid = this.ObjectMgr.AddObjectUnchecked(this._nProjectHandle, parentInfo, objectGuid, obj, stName, -1);
                    else
                        resultObjectGuid = this.ObjectMgr.AddObject(this._nProjectHandle, parentInfo, objectGuid, obj, stName, -1, pastedObject);

                    if (obj is IFolderObject)
                    {
                        ISVNode addedNode = GetOrCreateNode(resultObjectGuid);
                        Debug.Assert(addedNode != null);

                        // A folder added through this path always starts at the top level of this
                        // view, and the change is recorded in the same compound undo action.
                        this.SetSVFoldersPropertyGuid(undoMgr, addedNode, Guid.Empty);
                    }
                }
                finally
                {
                    ConsiderObjectForRaiseNodeAddedAndFolderSet(objectGuid);
                }

                // raise the NodeAddedAndFolderSet manually, because it will not be raised (see ENodeAdd)
                OnNodeAddedAndFolderSet(new SVNodeEventArgs(GetOrCreateNode(resultObjectGuid), -1));
            }
            finally
            {
                undoMgr.EndCompoundAction();
            }
        }

        /// <summary>
        /// Adds objects that may belong to different structured views in one compound undo action.
        /// Every expected guid goes into the ignore set of its view before the batch and is
        /// released afterwards. NodeAddedAndFolderSet is then raised once per object, after all
        /// objects exist. An empty list returns before the undo manager is touched.
        /// </summary>
        internal static void AddMultipleObjects<TCallerContext>(LList<SVMultipleAdditionData<TCallerContext>> dataToAdd, int nProjectHandle)
        {
            if (dataToAdd == null)
                throw new ArgumentNullException("dataToAdd");

            if (dataToAdd.Count == 0)
                return;

            IUndoManager undoMgr = Core.SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
            Debug.Assert(undoMgr != null);

            try
            {
                undoMgr.BeginCompoundAction(string.Empty);

                try
                {
                    foreach (SVMultipleAdditionData<TCallerContext> data in dataToAdd)
                    {
                        data.StructuredView.IgnoreObjectForRaiseNodeAddedAndFolderSet(data.ExpectedGuid);
                    }

                    ((ObjectManager)Core.SystemInstances.ObjectMgr).AddMultipleObjects(nProjectHandle, dataToAdd);
                }
                finally
                {
                    foreach (SVMultipleAdditionData<TCallerContext> data in dataToAdd)
                    {
                        data.StructuredView.ConsiderObjectForRaiseNodeAddedAndFolderSet(data.ExpectedGuid);
                    }
                }

                foreach (SVMultipleAdditionData<TCallerContext> data in dataToAdd)
                {
                    // An empty NewGuid marks an entry that was not added; it gets no event.
                    if (data.NewGuid == Guid.Empty)
                        continue;

                    SVNodeEventArgs e = new SVNodeEventArgs(data.StructuredView.GetNode(data.NewGuid), -1);
                    data.StructuredView.OnNodeAddedAndFolderSet(e);
                }
            }
            finally
            {
                undoMgr.EndCompoundAction();
            }
        }

        /// <summary>
        /// Called for each object added in a batch. The SVFolders property is written only when the
        /// new node is a folder or its parent is a folder, because &amp;&amp; binds tighter than
        /// ||. Without a parent the node goes to the top level.
        /// </summary>
        internal void HandleMultipleObjectAddition<TCallerContext>(SVMultipleAdditionData<TCallerContext> data)
        {
            ISVNode newNode = GetOrCreateNode(data.NewGuid);
            ISVNode parent = data.GetSVParentNode();

            if (newNode.IsFolder || parent != null && parent.IsFolder)
            {
                IUndoManager undoMgr = ObjectMgr.GetUndoManager(this._nProjectHandle);
                if (parent != null)
                {
                    this.SetSVFoldersPropertyGuid(undoMgr, newNode, parent.ObjectGuid);
                }
                else
                {
                    this.SetSVFoldersPropertyGuid(undoMgr, newNode, Guid.Empty);
                }
            }
        }

        /// <summary>
        /// Removes the specified nodes from the structured view. This also deletes the contained objects.
        /// </summary>
        /// <param name="nodes">the nodes to remove</param>
        /// <exception cref="ArgumentNullException">If <paramref name="nodes" /> is a <see langword="null" /> reference.</exception>
        public void Remove(ISVNode[] nodes)
        {
            if (nodes == null)
                throw new ArgumentNullException("nodes");

            try
            {
                // All removals below form a single undo step.
                this.ObjectMgr.GetUndoManager(this._nProjectHandle).BeginCompoundAction(string.Empty);

                SortedSVNodeListAdapter sortedNodes = new SortedSVNodeListAdapter(nodes);

                // Subscribers may change which nodes are removed, so the code below works on
                // SVNodesToDelete rather than on the argument.
                SVNodesRemovingEventArgs ehInterceptionArgs = new SVNodesRemovingEventArgs(sortedNodes.ToArrayList());
                ((ISVInterceptionProvider)ObjectMgr).RaiseNodesRemoving(this, ehInterceptionArgs);

                if (ObjectMgr != null)
                {
                    LDictionary<Guid, ISVNode> nodesToDelete = new LDictionary<Guid, ISVNode>();
                    // Each node is expanded to its whole subtree. A node reached twice, selected
                    // itself and also below a selected node, ends up once in the dictionary.
                    foreach (ISVNode node in ehInterceptionArgs.SVNodesToDelete)
                        this.CollectAllNodes(node, nodesToDelete);

                    SortedSVNodeListAdapter list = new SortedSVNodeListAdapter(nodesToDelete.Values);
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        ISVNode node = list[i];
                        // Keeps only the topmost nodes of the set, since removing a node also
                        // removes its subtree. Example: A with child B, both in the set, passes
                        // only A to RemoveSVNode. Walking backwards keeps the indices of entries
                        // not yet visited valid after RemoveAt.
                        if (node.Parent != null && nodesToDelete.ContainsKey(node.Parent.ObjectGuid))
                        {
                            nodesToDelete.Remove(node.ObjectGuid);
                            list.RemoveAt(i);
                        }
                    }

                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        ISVNode node = list[i];
                        this.ObjectMgr.RemoveSVNode(node);
                    }
                }
                else
                {
                    SortedSVNodeListAdapter sortedNodesToDelete = new SortedSVNodeListAdapter(ehInterceptionArgs.SVNodesToDelete);
                    for (int i = sortedNodesToDelete.Count - 1; i >= 0; i--)
                    {
                        ISVNode node = sortedNodesToDelete[i];
                        if (!this.ObjectMgr.ExistsObject(node.ProjectHandle, node.ObjectGuid))
                            continue;

                        this.ObjectMgr.RemoveObject(node.ProjectHandle, node.ObjectGuid);
                    }
                }
            }
            finally
            {
                this.ObjectMgr.GetUndoManager(this._nProjectHandle).EndCompoundAction();
            }
        }
        
        /// <summary>
        /// Copies the specified nodes to the provided stream.
        /// </summary>
        /// <param name="nodes">the provided nodes to copy</param>
        /// <param name="stream">the stream to copy to; must be writable</param>
        /// <param name="archiveWriterGuid">the ArchiveWriter guid</param>
        /// <param name="bRecursive">true, to copy recursively (copy also child nodes of the provided nodes)</param>
        /// <param name="progressHandler">can be <see langword="null" />. will be called to acknowledge that a node butch (n nodes = FlushSize) was copied</param>
        /// <exception cref="ArgumentNullException">If <paramref name="nodes" /> is a <see langword="null" /> reference.</exception>
        public void CopyToStream(ISVNode[] nodes, Stream stream, Guid archiveWriterGuid, bool bRecursive, StructuredViewCopyNodeEventHandler progressHandler)
        {
            // Uses the currently active profile and no archive reporter.
            Profile activeProfile = ComponentManager.Singleton.ActiveProfile;
            string stActiveProfileName = ComponentManager.Singleton.ActiveProfileName;

            CopyToStream(nodes, stream, archiveWriterGuid, activeProfile, stActiveProfileName, bRecursive, progressHandler, null);
        }

        public void CopyToStream(ISVNode[] nodes, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, bool bRecursive, StructuredViewCopyNodeEventHandler progressHandler, IArchiveReporter archiveReporter)
        {
            if (nodes == null)
                throw new ArgumentNullException("nodes");

            SortedSVNodeListAdapter sortedNodes = new SortedSVNodeListAdapter(nodes);

            // collect nodes
            LList<ISVNode> nodesToCopyList = new LList<ISVNode>();
            LDictionary<Guid, object> addedNodes = new LDictionary<Guid, object>();
            // This set collects the guids that are written as non-roots: children pushed by the
            // recursive walk, and nodes whose parent was already written. A node absent from it is
            // written as a root. Example: copying folder F recursively with child X writes F as a
            // root and X as a non-root with parent F.
            LDictionary<Guid, object> rootNodes = new LDictionary<Guid, object>();
            LStack<ISVNode> nodesToCopyStack = new LStack<ISVNode>();
            // Pushing the sorted nodes in reverse makes the first one pop first. The result is a
            // depth-first pre-order in sorted order, and children are pushed the same way.
            for (int i = sortedNodes.Count - 1; i >= 0; i--)
                nodesToCopyStack.Push(sortedNodes[i]);

            while (nodesToCopyStack.Count > 0)
            {
                ISVNode currentNode = nodesToCopyStack.Pop();


                // A node can be reached as a selected node and again as a child of another
                // selected node; only the first visit is written.
                if (addedNodes.ContainsKey(currentNode.ObjectGuid))
                    continue;

                nodesToCopyList.Add(currentNode);
                addedNodes[currentNode.ObjectGuid] = null;

                if (currentNode.Parent != null && addedNodes.ContainsKey(currentNode.Parent.ObjectGuid))
                    rootNodes[currentNode.ObjectGuid] = null;

                if (bRecursive)
                {
                    SortedSVNodeListAdapter children = new SortedSVNodeListAdapter(currentNode.Children);
                    for (int i = children.Count - 1; i >= 0; i--)
                    {
                        nodesToCopyStack.Push(children[i]);
                        rootNodes[children[i].ObjectGuid] = null;
                    }
                }
            }

            // Nodes dropped here raise no exporting or exported events.
            ApplyInterception(nodesToCopyList);

            // Entries are collected in memory and written to the stream in one go at the end.
            ObjectStream objectStream = new ObjectStream(profile, stProfileName);
            foreach (ISVNode node in nodesToCopyList)
            {
                ObjectCancelEventArgs args = new ObjectCancelEventArgs(node.ProjectHandle, node.ObjectGuid, node.Index);
                this._objectMgr.RaiseObjectExporting(this, args);
                // An exporting subscriber can abort the copy by setting Exception. Entries are
                // only collected here and the stream is written after the loop, so an abort writes
                // nothing to the stream.
                if (args.Exception != null)
                    throw args.Exception;

                bool bRoot = !rootNodes.ContainsKey(node.ObjectGuid);
                Guid parentObjectGuid = node.Parent == null ? Guid.Empty : node.Parent.ObjectGuid;

                IMetaObject metaObj = this.ObjectMgr.GetObjectToRead(node.ProjectHandle, node.ObjectGuid);
                // The path holds the names of the ancestors, top level first; merging uses it to
                // find the parent by name.
                ObjectStreamEntry entry = new ObjectStreamEntry(bRoot, metaObj, parentObjectGuid, GetPath(node));
                objectStream._AddEntry(entry);

                if (progressHandler != null)
                    progressHandler(this, new StructuredViewCopyNodeEventArgs(node));

                this._objectMgr.RaiseObjectExported(this, new ObjectEventArgs(node.ProjectHandle, node.ObjectGuid, node.Index));
            }

            objectStream.Write(stream, archiveWriterGuid, archiveReporter);
        }

        /// <summary>
        /// Lets subscribers drop nodes before export. Without ISVInterceptionProvider2, or with an
        /// empty list, the list is returned unchanged.
        /// </summary>
        private void ApplyInterception(LList<ISVNode> nodesToCopy)
        {
            ISVInterceptionProvider2 interceptionProvider = ObjectMgr as ISVInterceptionProvider2;
            if (interceptionProvider == null)
                return;

            if (nodesToCopy == null || nodesToCopy.Count == 0)
                return;

            // All nodes are reported under the project handle of the first node.
            int nProjectHandle = nodesToCopy[0].ProjectHandle;
            LList<Guid> objectsToCopy = new LList<Guid>();
            foreach (ISVNode node in nodesToCopy)
                objectsToCopy.Add(node.ObjectGuid);

            SVNodesCopyingEventArgs args = new SVNodesCopyingEventArgs(nProjectHandle, objectsToCopy);
            interceptionProvider.RaiseNodesCopying(this, args);
            
            // A node is kept only if its guid is still in the list the subscribers returned.
            // Removing from the end keeps unvisited indices valid.
            for (int i = nodesToCopy.Count - 1; i >= 0; i--)
            {
                if (!objectsToCopy.Contains(nodesToCopy[i].ObjectGuid))
                    nodesToCopy.RemoveAt(i);
            }
        }

        /// <summary>
        /// Copies the specified nodes to the provided stream.
        /// </summary>
        /// <param name="nodes">the provided nodes to copy</param>
        /// <param name="stream">the stream to copy to; must be writable</param>
        /// <param name="bRecursive">true, to copy recursively (copy also child nodes of the provided nodes)</param>
        /// <exception cref="ArgumentNullException">If <paramref name="nodes" /> is a <see langword="null" /> reference.</exception>
        public void CopyToStream(ISVNode[] nodes, Stream stream, bool bRecursive)
        {
            this.CopyToStream(nodes, stream, GUID_BINARYARCHIVEWRITER, bRecursive, null);
        }
        
        /// <summary>
        /// Determines whether it is possible to paste the objects in the sourceStream to the destName on this object.
        /// </summary>
        /// <param name="destNode">the destination node where node should be pasted</param>
        /// <param name="stream">The stream containing the object to test whether they can be pasted.</param>
        /// <param name="archiveReaderGuid">the ArchiveReader guid</param>
        /// <returns>
        /// True, if it is possible to paste the objects in the streamData. Otherwise false.
        /// </returns>
        public bool CanPasteFromStream(ISVNode destNode, Stream stream, Guid archiveReaderGuid)
        {
            // Only checks whether the stream can be read with the given reader; destNode is not
            // used.
            return ObjectStream.CanRead(stream, archiveReaderGuid);
        }

        /// <summary>
        /// Determines whether it is possible to paste the objects in the sourceStream to the destName on this object.
        /// </summary>
        /// <param name="destNode">the destination node where node should be pasted</param>
        /// <param name="stream">The stream containing the object to test whether they can be pasted.</param>
        /// <returns>
        /// True, if it is possible to paste the objects in the streamData. Otherwise false.
        /// </returns>
        public bool CanPasteFromStream(ISVNode destNode, Stream stream)
        {
            return CanPasteFromStream(destNode, stream, GUID_BINARYARCHIVEREADER);
        }

        /// <summary>
        /// Pastes the objects of a stream to the provided node using a ArchiveReader specified by guid.
        /// </summary>
        /// <param name="destNode">The destination node where node should be pasted.</param>
        /// <param name="stream">The stream from which the object copies should be pasted.</param>
        /// <param name="archiveReaderGuid">The guid of the ArchiveReader to read the stream with.</param>
        /// <param name="progressHandler">(optional) The progress handler to notify about pasted objects.</param>
        /// <param name="conflictHandler">(optional) The conflict handler to call on conflicts.</param>
        /// <param name="skipHandler">(optional) The skip handler is called when there are skipped objects.</param>
        public void PasteFromStream(ISVNode destNode, Stream stream, Guid archiveReaderGuid, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler)
        {
            ObjectStream objs = new ObjectStream();
            objs.Read(stream, (Guid)archiveReaderGuid);
            PasteOrMergeFromStream(false, destNode, objs, progressHandler, conflictHandler, skipHandler);
        }

        /// <summary>
        ///  Pastes the objects of a stream to the provided node using a ArchiveReader specified by guid.
        /// </summary>
        /// <param name="destNode">The destination node where node should be pasted.</param>
        /// <param name="stream">The stream from which the object copies should be pasted.</param>
        /// <param name="progressHandler">(optional) The progress handler to notify about pasted objects.</param>
        /// <param name="conflictHandler">(optional) The conflict handler to call on conflicts.</param>
        public void PasteFromStream(ISVNode destNode, Stream stream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler)
        {
            PasteFromStream(destNode, stream, GUID_BINARYARCHIVEREADER, progressHandler, conflictHandler, null);
        }

         /// <summary>
        /// Merges the objects of a stream using a ArchiveReader specified by guid.
        /// </summary>
        /// <param name="stream">The stream from which the object copies should be merged.</param>
        /// <param name="archiveReaderGuid">The guid of the ArchiveReader to read the stream with.</param>
        /// <param name="progressHandler">(optional) The progress handler to notify about merged objects.</param>
        /// <param name="conflictHandler">(optional) The conflict handler to call on conflicts.</param>
        /// <param name="skipHandler">(optional) The skip handler is called when there are skipped objects.</param>
        public void MergeFromStream(Stream stream, Guid archiveReaderGuid, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler)
        {
            ObjectStream objs = new ObjectStream();
            objs.Read(stream, (Guid)archiveReaderGuid);
            PasteOrMergeFromStream(true, null, objs, progressHandler, conflictHandler, skipHandler);
        }

        /// <summary>
        /// Merges the objects of a stream using a ArchiveReader specified by guid.
        /// </summary>
        /// <param name="stream">The stream from which the object copies should be merged.</param>
        /// <param name="progressHandler">(optional) The progress handler to notify about merged objects.</param>
        /// <param name="conflictHandler">(optional) The conflict handler to call on conflicts.</param>
        public void MergeFromStream(Stream stream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler)
        {
            MergeFromStream(stream, GUID_BINARYARCHIVEREADER, progressHandler, conflictHandler, null);
        }

        internal void PasteOrMergeFromStream(bool bMerge, ISVNode destNode, ISVObjectStream objectStream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler)
        {
            // copy stream to paste list
            LList<PastedObject> pasteList = new LList<PastedObject>();
            LDictionary<Guid, Guid> guidReplacementList = new LDictionary<Guid, Guid>();
            LList<IObjectProperty> props = new LList<IObjectProperty>();

            // Set when the destination node is itself one of the copied roots, for example a node
            // copied and pasted onto itself. Roots then keep their original parent instead of
            // being nested inside the destination.
            bool bDestNodeIndicatesRoot = false;
            for (int i = 0; i < objectStream.EntryCount; i++)
            {
                ISVObjectStreamEntry entry = objectStream.GetEntry(i);
                if (entry.IsRoot && destNode != null && destNode.ObjectGuid == entry.MetaObject.ObjectGuid)
                {
                    bDestNodeIndicatesRoot = true;
                    break;
                }
            }


            for (int i = 0; i < objectStream.EntryCount; i++)
            {
                ISVObjectStreamEntry entry = objectStream.GetEntry(i);
                Guid objectGuidParent = entry.MetaObject.ParentObjectGuid;
                Guid objectGuid = entry.MetaObject.ObjectGuid;
                IObject obj = entry.Object;
                string stName = entry.MetaObject.Name;
                IObjectProperty[] properties = entry.MetaObject.Properties;

                props.Clear();
                        foreach (IObjectProperty prop in properties)
                {
                    if (prop is SVFoldersProperty)
                    {
                        SVFoldersProperty folderProp = (SVFoldersProperty)prop;

                        // The folder parent for this view is reset on the copy, because placement
                        // comes from the parent node computed below. The property is kept only
                        // when SetParentObject returns true.
                        if (folderProp.SetParentObject(this._structuredViewGuid, Guid.Empty))
                            props.Add(prop);
                    }
                    else
                    {
                        props.Add(prop);
                    }
                }

                properties = props.ToArray();


                // obtain parent node
                Guid parentSVNodeGuid = Guid.Empty;
                if (bMerge == true)
                {
                    // When merging, a root with a recorded parent is placed by its name path in
                    // this view, and goes to the top level when the path cannot be followed. Roots
                    // without a recorded parent always go to the top level.
                    if (entry.IsRoot && entry.ParentSVNodeGuid != Guid.Empty)	// merge into name space of parent node
                    {
                        ISVNode parentNode = GetParentNodeByName(entry);
                        parentSVNodeGuid = (parentNode != null ? parentNode.ObjectGuid : Guid.Empty);
                    }
                    else if (!entry.IsRoot)	// child of a pasted parent
                    {
                        parentSVNodeGuid = entry.ParentSVNodeGuid;
                    }
                }
                else
                {
                    if (entry.IsRoot && destNode != null)	// given destination node
                    {
                        if (bDestNodeIndicatesRoot)
                            parentSVNodeGuid = entry.ParentSVNodeGuid;
                        else
                            parentSVNodeGuid = destNode.ObjectGuid;
                    }
                    else if (!entry.IsRoot)	// child of a pasted parent
                    {
                        parentSVNodeGuid = entry.ParentSVNodeGuid;
                    }
                }

                ISVObjectStreamEntry2 entry2 = entry as ISVObjectStreamEntry2;
                // Entries without ISVObjectStreamEntry2 carry no child index, so -1 is passed.
                int index = entry2 != null ? entry2.ChildIndex : -1;

                PastedObject pasted = new PastedObject(parentSVNodeGuid, objectGuidParent, index, objectGuid, obj, stName, properties);
                pasteList.Add(pasted);

                // check for already existing objectGuids
                if (this.ObjectMgr.ExistsObject(this._nProjectHandle, objectGuid))
                    guidReplacementList[objectGuid] = System.Guid.NewGuid();
            }

            // replace guids
            foreach (PastedObject pasted in pasteList)
            {
                // Objects whose guid already exists in the project, such as a copy pasted into its
                // own project, get fresh guids. Every mapping is applied to every pasted object so
                // that parent references of children follow their renamed parents. Example:
                // pasting A with child B back into the same project replaces both guids, and B
                // then points to the new guid of A.
                foreach (KeyValuePair<Guid, Guid> replacement in guidReplacementList)
                {
                    pasted.ReplaceGuid(replacement.Key, replacement.Value);
                }
            }

            // add to structured view
            bool bPasteFinished = false;
            IUndoManager undoMgr = ObjectMgr.GetUndoManager(this._nProjectHandle);
            int nModCount = ObjectMgr.GetProject(this._nProjectHandle).GetModCount();
            try
            {
                undoMgr.BeginCompoundAction(string.Empty);
                this.PasteOrMerge(bMerge, destNode, pasteList, progressHandler, conflictHandler, skipHandler);
                bPasteFinished = true;
            }
            finally
            {
                // The compound action is closed before Undo so that Undo reverts the whole group.
                // A paste that throws is rolled back, and the exception still propagates; so is one that changed
                // nothing (each object refused where it goes), which then leaves no step for the next Undo to take back.
                undoMgr.EndCompoundAction();

                if (!bPasteFinished || ObjectMgr.GetProject(this._nProjectHandle).GetModCount() == nModCount)
                    undoMgr.Undo();
            }
        }

        private static ArrayList CreatePastedObjectArrayList(LList<PastedObject> list)
        {
            return new ArrayList(list);
        }

        /// <summary>
        /// The foreach casts each element, so an item that is not a PastedObject throws
        /// InvalidCastException.
        /// </summary>
        private static LList<PastedObject> CreatePastedObjectLList(ArrayList list)
        {
            LList<PastedObject> pastedObjects = new LList<PastedObject>(list.Count);
            foreach (PastedObject po in list)
            {
                pastedObjects.Add(po);
            }
            return pastedObjects;
        }

        /// <summary>
        /// pastes the given objects to the given node
        /// </summary>
        /// <param name="pastedObjectList">given objects</param>
        /// <param name="destNode">optional destination node (root objects are pasted below this node)</param>
        /// <param name="progressHandler">(optional) event handler for progress</param>
        /// <param name="conflictHandler">(optional) event handler for conflict resolving</param>
        /// <param name="skipHandler">(optional) event handler for skipped objects</param>
        /// <param name="redirectedFolders">This parameter is not null if hidden subfolders are copied.
        /// If the source node is referenced in the value part of this dictionary,
        /// the objects are not copied below the remembered parent, but below the remembered folder.</param>
        private void Paste(LList<PastedObject> pastedObjectList, ISVNode destNode, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler, LDictionary<Guid, Guid> redirectedFolders)
        {
            // Pastes in up to two passes. In the first pass, entries whose name is already taken
            // are recorded as conflicts and put off until the handler answers. Descendants of
            // those entries are put off with them. The second pass calls this method again with a
            // null conflict handler. That stops the recursion after one level, and it makes the
            // second pass add under a unique name instead of reporting again.
            Debug.Assert(pastedObjectList != null);
            LDictionary<Guid, PasteConflict> conflicts = new LDictionary<Guid, PasteConflict>();
            LDictionary<Guid, object> notAddedNodes = new LDictionary<Guid, object>();
            LList<string> skippedObjectNames = new LList<string>();

            if (redirectedFolders == null)
                redirectedFolders = new LDictionary<Guid, Guid>();

            Guid destNodeGuid = (destNode != null) ? destNode.ObjectGuid : Guid.Empty;

            SVNodesPastingEventArgs interceptionArgs = new SVNodesPastingEventArgs(CreatePastedObjectArrayList(pastedObjectList), this._nProjectHandle, destNodeGuid);
            ((ISVInterceptionProvider)ObjectMgr).RaiseNodesPasting(this, interceptionArgs);
            // Subscribers may add, remove or reorder objects; only the list they return is pasted.
            pastedObjectList = CreatePastedObjectLList(interceptionArgs.ObjectsToPaste);

            foreach (PastedObject pasted in pastedObjectList)
            {
                Exception ex = null;
                bool isNameChanged = pasted.NameChanged;
                try
                {
                    // Descendants of a deferred or not-added parent are not attempted in this
                    // pass. They are kept for the second pass, where the parent exists.
                    if (conflicts.ContainsKey(pasted.ParentSVNodeGuid) || notAddedNodes.ContainsKey(pasted.ParentSVNodeGuid))
                    {
                        notAddedNodes[pasted.ObjectGuid] = null;
                        continue;
                    }

                    if (pasted.ParentSVNodeGuid == Guid.Empty) // add to root
                    {
                        // Check whether an existing child folder accepts the pasted object
                        bool bFoundAcceptingFolder = false;
                        // A non-folder object that the relationship checker refuses at the top
                        // level is skipped, unless a mergeable top-level object creates a merger
                        // for it.
                        if (!(pasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsParentObject(this._nProjectHandle, pasted.Object, null))
                            bFoundAcceptingFolder = true;

                        if (bFoundAcceptingFolder)
                        {
                            ISVNode[] children = this.Children;
                            Debug.Assert(children != null);
                            foreach (ISVNode child in children)
                            {
                                IMetaObjectStub childStub = ObjectMgr.GetMetaObjectStub(child.ProjectHandle, child.ObjectGuid);
                                Debug.Assert(childStub != null);
                                if (typeof(IMergeableObject).IsAssignableFrom(childStub.ObjectType))
                                {
                                    IMetaObject child2 = ObjectMgr.GetObjectToRead(child.ProjectHandle, child.ObjectGuid);
                                    Debug.Assert(child2 != null);
                                    IObjectMerger merger = ((IMergeableObject)child2.Object).CreateMerger(pasted.Object);
                                    if (merger != null)
                                    {
                                        bFoundAcceptingFolder = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bFoundAcceptingFolder)
                        {
                            skippedObjectNames.Add(pasted.Name);
                            continue;
                        }


                        // check whether there is an object with the same name
                        Guid existingChildGuid;
                        string newName = ObjectMgr.GetUniqueName(this._nProjectHandle, Guid.Empty, pasted.Object.Namespace, pasted.Name, out existingChildGuid);
                        // GetUniqueName returns a different name when the name is taken in the
                        // namespace. With a handler, this is a conflict and the entry waits for
                        // the answer. In the second pass, which has no handler, the object is
                        // added under the unique name.
                        if (conflictHandler != null && newName != pasted.Name)
                        {
                            // we have to resolve a conflict --> conflictHandler != null to check against recursive calls
                            conflicts[pasted.ObjectGuid] = new PasteConflict(ObjectMgr.GetFullName(this._nProjectHandle, existingChildGuid), existingChildGuid, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, pasted);
                            continue;
                        }
                        else
                        {
                            Guid redirectedGuid;
                            // When an equivalent folder already exists, the pasted folder is not
                            // added. Its guid is mapped to the existing folder so that its
                            // children are pasted there.
                            if (this.IsFolderExisting(pasted, out redirectedGuid))
                            {
                                redirectedFolders[pasted.ObjectGuid] = redirectedGuid;
                                continue;
                            }

                            Guid resultGuid;
                            // pass the pasted object for possibly edited source code
                            AddObject(pasted.ObjectGuid, pasted.Object, newName, pasted, false, out resultGuid);
                            isNameChanged = isNameChanged || newName != pasted.Name;
                        }
                    }
                    else // this is a nested object
                    {
                        SVNode parentInSourceView = GetNode(pasted.ParentSVNodeGuid) as SVNode;
                        Guid redirectToGuid;
                        // A parent that was redirected to an existing folder is looked up under
                        // that folder's guid.
                        if (parentInSourceView == null &&
                            redirectedFolders.TryGetValue(pasted.ParentSVNodeGuid, out redirectToGuid))
                        {
                            parentInSourceView = GetNode(redirectToGuid) as SVNode;
                        }

                        if (parentInSourceView != null)
                        {
                            // Walks up through folder nodes and stops at the first non-folder
                            // node. Names and parent-child rules are checked against that object
                            // rather than against the folders. Null means the folder chain reaches
                            // the top level.
                            ISVNode firstParentFolderNode = parentInSourceView;
                            for (; firstParentFolderNode != null; firstParentFolderNode = firstParentFolderNode.Parent)
                            {
                                if (!firstParentFolderNode.IsFolder)
                                    break;
                            }

                            // maybe the parent was skipped
                            bool bSkip = false;

                            // With only folders above, the object is tested against the top level.
                            if (firstParentFolderNode == null)
                            {
                                if (!(pasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsParentObject(this._nProjectHandle, pasted.Object, null))
                                    bSkip = true;

                                if (pasted.Object is IFolderObject)
                                {
                                    foreach (PastedObject childPasted in pastedObjectList)
                                    {
                                        if (childPasted.ParentSVNodeGuid == pasted.ObjectGuid &&
                                            !(childPasted.Object is IFolderObject) &&
                                            !ObjectMgr.ObjectRelationshipChecker.AcceptsParentObject(this._nProjectHandle, childPasted.Object, null))
                                        {
                                            bSkip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else // check child folders
                            {
                                // The object is tested in both directions: whether it accepts the
                                // owning object as parent, and whether the owner accepts its type
                                // and the types of its embedded objects. Folder objects themselves
                                // are not tested.
                                IMetaObject parentFolderObj = this.ObjectMgr.GetObjectToRead(firstParentFolderNode.ProjectHandle, firstParentFolderNode.ObjectGuid);
                                Debug.Assert(parentFolderObj != null);

                                if (!(pasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsParentObject(this._nProjectHandle, pasted.Object, parentFolderObj.Object))
                                    bSkip = true;

                                Type pastedType = pasted.Object.GetType();
                                Type[] pastedEmbeddedTypes = null;
                                if (pasted.Object.EmbeddedObjects != null)
                                    pastedEmbeddedTypes = Array.ConvertAll(pasted.Object.EmbeddedObjects, obj =>
                                    {
                                        return obj.GetType();
                                    });

                                if (!(pasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsChildObject(this._nProjectHandle, parentFolderObj.Object, pastedType, pastedEmbeddedTypes))
                                    bSkip = true;

                                // A pasted folder is also refused when any of its direct children
                                // would be refused by the owning object. Checking stops at the
                                // first refusal.
                                if (pasted.Object is IFolderObject)
                                {
                                    foreach (PastedObject childPasted in pastedObjectList)
                                    {
                                        if (childPasted.ParentSVNodeGuid == pasted.ObjectGuid)
                                        {
                                            if (!(childPasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsParentObject(this._nProjectHandle, childPasted.Object, parentFolderObj.Object))
                                                bSkip = true;

                                            pastedType = childPasted.Object.GetType();
                                            pastedEmbeddedTypes = null;
                                            if (childPasted.Object.EmbeddedObjects != null)
                                                pastedEmbeddedTypes = Array.ConvertAll(childPasted.Object.EmbeddedObjects, obj =>
                                                {
                                                    return obj.GetType();
                                                });

                                            if (!(childPasted.Object is IFolderObject) && !ObjectMgr.ObjectRelationshipChecker.AcceptsChildObject(this._nProjectHandle, parentFolderObj.Object, pastedType, pastedEmbeddedTypes))
                                                bSkip = true;

                                            if (bSkip)
                                                break;
                                        }
                                    }
                                }
                            }

                            // check whether an existing child folder accepts the pasted object
                            if (bSkip)
                            {
                                // A refused object is still pasted if a mergeable object directly
                                // below the owner, or at the top level, creates a merger for it.
                                ISVNode[] children;
                                if (firstParentFolderNode != null)
                                    children = firstParentFolderNode.Children;
                                else
                                    children = this.Children;

                                Debug.Assert(children != null);
                                foreach (ISVNode child in children)
                                {
                                    IMetaObjectStub childStub = ObjectMgr.GetMetaObjectStub(child.ProjectHandle, child.ObjectGuid);
                                    Debug.Assert(childStub != null);
                                    if (typeof(IMergeableObject).IsAssignableFrom(childStub.ObjectType))
                                    {
                                        IMetaObject child2 = ObjectMgr.GetObjectToRead(child.ProjectHandle, child.ObjectGuid);
                                        Debug.Assert(child2 != null);

                                        IObjectMerger merger = ((IMergeableObject)child2.Object).CreateMerger(pasted.Object);
                                        if (merger != null)
                                        {
                                            bSkip = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (bSkip)
                            {
                                skippedObjectNames.Add(pasted.Name);
                                continue;
                            }

                            // check whether this node would conflict
                            Guid existingObjGuid;
                            // Uniqueness is checked in the namespace of the owning object found
                            // above, or of the top level.
                            string stNewName = ObjectMgr.GetUniqueName(this._nProjectHandle, firstParentFolderNode != null ? firstParentFolderNode.ObjectGuid : Guid.Empty, pasted.Object.Namespace, pasted.Name, out existingObjGuid);
                            if (conflictHandler != null && stNewName != pasted.Name)
                            {
                                // we have to resolve a conflict --> conflictHandler != null to check against recursive calls
                                // A name that a checker refuses (a device's, taken elsewhere in its PLC) has no sibling to name.
                                conflicts[pasted.ObjectGuid] = new PasteConflict(existingObjGuid != Guid.Empty ? ObjectMgr.GetFullName(this._nProjectHandle, existingObjGuid) : pasted.Name, existingObjGuid, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, pasted);
                                continue;
                            }
                            else
                            {
                                Guid redirectGuid;
                                if (parentInSourceView.IsFolderExisting(pasted, out redirectGuid))
                                {
                                    redirectedFolders[pasted.ObjectGuid] = redirectGuid;
                                    continue;
                                }

                                // The object goes below the parent resolved above, which may be a
                                // redirected folder, at the position stored in the pasted object.
                                Guid resultGuid;
                                // pass the pasted object for possibly edited source code
                                parentInSourceView.AddObject(pasted.ObjectGuid, pasted.Object, stNewName, pasted.PastePosition, pasted, false, out resultGuid);
                                isNameChanged = isNameChanged || stNewName != pasted.Name;
                            }
                        }
                        else	// destination node not found
                        {
                            // A parent that is neither in this view nor redirected, for example
                            // because it was skipped, makes the child skipped as well.
                            skippedObjectNames.Add(pasted.Name);
                            continue;
                        }
                    }

                    IMetaObject metaObjDest = null;
                    // Only objects that now exist receive the pasted properties; the test uses the
                    // pasted guid.
                    if (this.ObjectMgr.ExistsObject(_nProjectHandle, pasted.ObjectGuid))
                    {
                        try
                        {
                            // merge hints into MetaObject
                            metaObjDest = this.ObjectMgr.GetObjectToModify(this._nProjectHandle, pasted.ObjectGuid);
                            Debug.Assert(metaObjDest != null);

                            foreach (IObjectProperty prop in pasted.Properties)
                            {
                                // SVFoldersProperty is left out because the placement was already
                                // written while adding.
                                if (!(prop is SVFoldersProperty))
                                    metaObjDest.AddProperty(prop);

                                // Access groups of the pasted property are merged for this object.
                                if (prop is IObjectAccessProperty2)
                                {
                                    ((IObjectAccessProperty2)prop).MergeGroups(this._nProjectHandle, pasted.ObjectGuid);
                                }
                            }

                            // inform object, if the name was changed during paste
                            if (isNameChanged)
                                metaObjDest.Object.HandleRenamed();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Whatever was merged is stored, even when a later step failed.
                            if (metaObjDest != null)
                            {
                                this.ObjectMgr.SetObject(metaObjDest, true, null);
                                metaObjDest = null;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    ex = exception;
                }

                // Entries that were skipped, deferred or redirected leave the loop through
                // continue and get no progress call. Only attempted entries are reported, together
                // with the exception if one occurred.
                if (progressHandler != null)
                {
                    StructuredViewPasteNodeEventArgs args = new StructuredViewPasteNodeEventArgs(pasted.Name, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, ex);
                    progressHandler(this, args);
                }
            }

            // Skipped names are reported once per pass, after the loop.
            if (skipHandler != null && skippedObjectNames.Count > 0)
            {
                skipHandler(this, new StructuredViewPasteSkipEventArgs(skippedObjectNames.ToArray()));
            }

            // resolve import conflicts
            if (conflictHandler != null && conflicts.Count > 0)
            {
                PasteConflict[] conflictInfos = new PasteConflict[conflicts.Count];
                conflicts.Values.CopyTo(conflictInfos, 0);

                StructuredViewPasteConflictEventArgs args = new StructuredViewPasteConflictEventArgs(conflictInfos);
                conflictHandler(this, args);

                // Cancel ends the paste, and deferred objects and their descendants are not added.
                if (!args.Cancel)
                {
                    for (int i = 0; i < conflictInfos.Length; i++)
                    {
                        // Overwrite removes the existing object first, so the second pass finds
                        // the name free and keeps it. Without overwrite, the second pass gives the
                        // object a unique name. A failing removal is reported through the progress
                        // handler, and the entry is still pasted in the second pass.
                        if (args.GetOverwriteFlag(i))
                        {
                            try
                            {
                                // an action can be required for the conflictInfos event
                                this.ObjectMgr.RemoveObject(_nProjectHandle, conflictInfos[i].ExistingObjectGuid);                                
                            }
                            catch (Exception ex)
                            {
                                if (progressHandler != null)
                                {
                                    PastedObject p = conflictInfos[i].InternalData as PastedObject;
                                    StructuredViewPasteNodeEventArgs pev = new StructuredViewPasteNodeEventArgs(p.Name, p.ParentSVNodeGuid, p.ObjectGuid, p.Object, p.Properties, ex);
                                    progressHandler(this, pev);
                                }
                            }
                        }
                    }

                    // Only deferred and not-added entries remain for the second pass. Iterating
                    // backwards keeps unvisited indices valid.
                    for (int i = pastedObjectList.Count - 1; i >= 0; i--)
                    {
                        if (!conflicts.ContainsKey(pastedObjectList[i].ObjectGuid) &&
                            !notAddedNodes.ContainsKey(pastedObjectList[i].ObjectGuid))
                        {
                            pastedObjectList.RemoveAt(i);
                        }
                    }

                    // The redirect map is passed on so that children of redirected folders keep
                    // going to the existing folders.
                    this.Paste(pastedObjectList, destNode, progressHandler, null, skipHandler, redirectedFolders);
                }
            }
        }

        /// <summary>
        /// merges the given objects into objects with the same file path within this structured view
        /// </summary>
        /// <param name="pastedObjectList">given objects</param>
        /// <param name="progressHandler">(optional) event handler for progress</param>
        /// <param name="conflictHandler">(optional) event handler for conflict resolving</param>
        private void Merge(LList<PastedObject> pastedObjectList, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler)
        {
            // Uses the same two-pass scheme as Paste, but without interception, skip checks or
            // folder redirection. The second pass runs with a null conflict handler.
            Debug.Assert(pastedObjectList != null);
            LDictionary<Guid, PasteConflict> conflicts = new LDictionary<Guid, PasteConflict>();
            LDictionary<Guid, object> notAddedNodes = new LDictionary<Guid, object>();

            foreach (PastedObject pasted in pastedObjectList)
            {
                Exception ex = null;
                try
                {
                    if (pasted.ParentSVNodeGuid == Guid.Empty) // add to root
                    {
                        // check whether there is an object with the same name
                        Guid existingChildGuid;
                        string newName = ObjectMgr.GetUniqueName(this._nProjectHandle, Guid.Empty, pasted.Object.Namespace, pasted.Name, out existingChildGuid);
                        if (conflictHandler != null && newName != pasted.Name)
                        {
                            // we have to resolve a conflict --> conflictHandler != null to check against recursive calls
                            conflicts[pasted.ObjectGuid] = new PasteConflict(ObjectMgr.GetFullName(this._nProjectHandle, existingChildGuid), existingChildGuid, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, pasted);
                            continue;
                        }
                        else
                        {
                            // No IPastedObject is passed here, so any source code is taken from
                            // the object itself.
                            AddObject(pasted.ObjectGuid, pasted.Object, newName);
                        }
                    }
                    else	// this is a nested object
                    {
                        SVNode parentInSourceView = GetNode(pasted.ParentSVNodeGuid) as SVNode;
                        if (parentInSourceView != null)
                        {
                            ISVNode firstParentFolderNode = parentInSourceView;
                            for (; firstParentFolderNode != null; firstParentFolderNode = firstParentFolderNode.Parent)
                            {
                                if (!firstParentFolderNode.IsFolder)
                                    break;
                            }

                            // check whether this node would conflict
                            Guid existingObjGuid;
                            string stNewName = ObjectMgr.GetUniqueName(this._nProjectHandle, firstParentFolderNode != null ? firstParentFolderNode.ObjectGuid : Guid.Empty, pasted.Object.Namespace, pasted.Name, out existingObjGuid);
                            if (conflictHandler != null && stNewName != pasted.Name)
                            {
                                // we have to resolve a conflict --> conflictHandler != null to check against recursive calls
                                conflicts[pasted.ObjectGuid] = new PasteConflict(ObjectMgr.GetFullName(this._nProjectHandle, existingObjGuid), existingObjGuid, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, pasted);
                                continue;
                            }
                            else
                            {
                                if (conflictHandler != null)
                                {
                                    // if first pass, do not add the source object to the structured view
                                    // if the destination object allows merging, this is not needed at all;
                                    // if the destination object does not allow merging, a conflict will be raised
                                    // otherwise the object would be added twice on the second pass, in this case the source object needs also be restored from its source file
                                    notAddedNodes[pasted.ObjectGuid] = null;
                                    continue;
                                }
                                else
                                {
                                    // IPastedObject intentionally not passed, src code just restored from meta data
                                    parentInSourceView.AddObject(pasted.ObjectGuid, pasted.Object, stNewName, -1);
                                }
                            }
                        }
                        else	// destination node not found
                        {
                            // A parent missing in this view defers the entry; it is retried only
                            // when a second pass runs.
                            notAddedNodes[pasted.ObjectGuid] = null;
                            continue;
                        }
                    }

                    IMetaObject metaObjDest = null;
                    try
                    {
                        // merge hints into MetaObject
                        metaObjDest = this.ObjectMgr.GetObjectToModify(this._nProjectHandle, pasted.ObjectGuid);
                        Debug.Assert(metaObjDest != null);

                        foreach (IObjectProperty prop in pasted.Properties)
                        {
                            if (!(prop is SVFoldersProperty))
                                metaObjDest.AddProperty(prop);
                        }
                    }
                    finally
                    {
                        if (metaObjDest != null)
                        {
                            this.ObjectMgr.SetObject(metaObjDest, true, null);
                            metaObjDest = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                }

                if (progressHandler != null)
                {
                    StructuredViewPasteNodeEventArgs ea = new StructuredViewPasteNodeEventArgs(pasted.Name, pasted.ParentSVNodeGuid, pasted.ObjectGuid, pasted.Object, pasted.Properties, ex);
                    progressHandler(this, ea);
                }
            }


            // resolve import conflicts
            if (conflictHandler != null && conflicts.Count > 0)
            {
                PasteConflict[] conflictInfos = new PasteConflict[conflicts.Count];
                conflicts.Values.CopyTo(conflictInfos, 0);

                StructuredViewPasteConflictEventArgs args = new StructuredViewPasteConflictEventArgs(conflictInfos);
                conflictHandler(this, args);

                if (!args.Cancel)
                {
                    for (int i = 0; i < conflictInfos.Length; i++)
                    {
                        if (args.GetOverwriteFlag(i))
                        {
                            try
                            {
                                // an action can be required for the conflictInfos event
                                this.ObjectMgr.RemoveObject(this._nProjectHandle, conflictInfos[i].ExistingObjectGuid);

                            }
                            catch (Exception ex)
                            {
                                if (progressHandler != null)
                                {
                                    PastedObject p = conflictInfos[i].InternalData as PastedObject;
                                    StructuredViewPasteNodeEventArgs pev = new StructuredViewPasteNodeEventArgs(p.Name, p.ParentSVNodeGuid, p.ObjectGuid, p.Object, p.Properties, ex);
                                    progressHandler(this, pev);
                                }
                            }
                        }
                    }

                    for (int i = pastedObjectList.Count - 1; i >= 0; i--) // important: delete from last to first
                    {
                        if (!conflicts.ContainsKey(pastedObjectList[i].ObjectGuid) &&
                            !notAddedNodes.ContainsKey(pastedObjectList[i].ObjectGuid))
                        {
                            pastedObjectList.RemoveAt(i);
                        }
                    }

                    this.Merge(pastedObjectList, progressHandler, null);
                }
            }
        }

        /// <summary>
        /// Merge places objects by the paths stored in the stream and ignores destNode; paste
        /// places roots below destNode.
        /// </summary>
        private void PasteOrMerge(bool bMerge, ISVNode destNode, LList<PastedObject> pastedObjectList, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler)
        {
            if (bMerge == true)
            {
                this.Merge(pastedObjectList, progressHandler, conflictHandler);
            }
            else
            {
                this.Paste(pastedObjectList, destNode, progressHandler, conflictHandler, skipHandler, null);
            }
        }

        /// <summary>
        /// Gets the parent node of the object.
        /// Lookup is done by the stored name space information. A folder object with the same name space is selected.
        /// </summary>
        /// <param name="entry">The entry to lookup the parent node for.</param>
        /// <returns>the parent node or null</returns>
        private ISVNode GetParentNodeByName(ISVObjectStreamEntry entry)
        {
            // Follows the stored path name by name from the top level, taking the first child with
            // a matching name at each step. Returns null when a name is not found, and also for an
            // empty path. Example: ["A","B"] yields child B of top-level node A.
            Debug.Assert(entry != null);
            string[] arr = entry.Path;
            Debug.Assert(arr != null);

            ISVNode currentNode = null;
            ISVNode[] children;

            foreach (string s in arr)
            {
                bool bFound = false;

                if (currentNode == null)
                    children = this.Children;
                else
                    children = currentNode.Children;

                if (children != null)
                {
                    foreach (ISVNode child in children)
                    {
                        if (child.Name == s)
                        {
                            bFound = true;
                            currentNode = child;
                            break;
                        }
                    }
                }

                if (!bFound)
                    return null;
            }
            return currentNode;
        }

        /// <summary>
        /// Rebuilds the structure.
        /// </summary>
        internal void Rebuild()
        {
            // All nodes are dropped and rebuilt from every object of the project.
            ClearNodes();

            Guid[] allObjects = ObjectMgr.GetAllObjects(this._nProjectHandle);
            Debug.Assert(allObjects != null);

            foreach (Guid objGuid in allObjects)
            {
                RebuildNode(objGuid);
            }
        }

        /// <summary>
        /// Builds the parent node before the child so that the child can be attached to it, and
        /// returns an already built node without touching it again. Folder objects whose
        /// StructuredViewGuid belongs to another view get no node, and the call then returns null.
        /// </summary>
        private SVNode RebuildNode(Guid objectGuid) // recursive method !!
        {
            if (!this._nodes.ContainsKey(objectGuid))
            {
                IMetaObjectStub metaObj = this._objectMgr.GetMetaObjectStub(this._nProjectHandle, objectGuid);
                Debug.Assert(metaObj != null);

                bool bAdd = false;
                // Only folder objects need the full object to read their view guid; other types
                // are decided from the stub alone.
                if (typeof(IFolderObject).IsAssignableFrom(metaObj.ObjectType))
                {
                    IMetaObject fullMetaObj = this._objectMgr.GetObjectToRead(this._nProjectHandle, objectGuid);
                    Debug.Assert(fullMetaObj != null);
                    bAdd = ((IFolderObject)fullMetaObj.Object).StructuredViewGuid == this._structuredViewGuid;
                }
                else
                {
                    bAdd = true;
                }

                if (bAdd)
                {
                    SVFoldersProperty prop = metaObj.GetProperty(SVFoldersProperty.TypeGuid) as SVFoldersProperty;
                    Guid parentObjectGuid = Guid.Empty;

                    // The SVFolders parent for this view takes precedence; when it is empty, the
                    // object store parent is used.
                    if (prop != null)
                    {
                        parentObjectGuid = prop.GetParentObject(this._structuredViewGuid);
                    }

                    // No property found, get it from metaObject
                    if (parentObjectGuid == Guid.Empty)
                    {
                        parentObjectGuid = metaObj.ParentObjectGuid;
                    }

                    SVNode parentNode;
                    if (parentObjectGuid != Guid.Empty)
                    {
                        this._nodes.TryGetValue(parentObjectGuid, out parentNode);
                        if (parentNode == null)
                        {
                            // recursion
                            try
                            {
                                // A parent that throws while being rebuilt leaves the child at the
                                // top level instead of aborting the whole rebuild.
                                parentNode = RebuildNode(parentObjectGuid);
                            }
                            catch
                            {
                                parentNode = null;
                            }
                        }
                    }
                    else
                        parentNode = null;

                    // Without a parent node, including a parent that belongs to another view, the
                    // node goes to the top level.
                    if (parentNode == null)
                        AddNode(objectGuid);
                    else
                        parentNode.AddNode(objectGuid);
                }
            }

            return (SVNode)GetNode(objectGuid);
        }

        /// <summary>
        /// Sets the SVFoldersProperty guid of the object stored in node.
        /// </summary>
        /// <param name="undoMgr">The undo mgr that should be used to record changes.
        /// It is allowed to provide null; then no undo action is created to reset the value of the property.</param>
        /// <param name="node">the node to set the property on</param>
        /// <param name="guid">the requested guid</param>
        internal void SetSVFoldersPropertyGuid(IUndoManager undoMgr, ISVNode node, Guid guid)
        {
            // The action is applied at once through Redo and recorded only when an undo manager is
            // given.
            if (node == null)
                throw new ArgumentNullException("node");

            SetSVFoldersPropertyGuidAction action = new SetSVFoldersPropertyGuidAction(ObjectMgr, node.ProjectHandle, node.ObjectGuid, StructuredViewGuid, guid);
            action.Redo();
            if (undoMgr != null)
                undoMgr.AddAction(action);
        }

        internal ObjectManager ObjectMgr
        {
            get { return _objectMgr; }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// determines the parent node of the object by reading meta data
        /// </summary>
        /// <param name="objectGuid">Guid of the desired object</param>
        /// <returns>parent node</returns>
        private SVNode GetParentNode(Guid objectGuid)
        {
            // Unlike RebuildNode, an SVFolders property without a parent for this view means the
            // top level here. The object store parent is used only when the property is missing
            // entirely. The parent node is created if it does not exist yet.
            IMetaObjectStub metaObj = this._objectMgr.GetMetaObjectStub(this._nProjectHandle, objectGuid);
            Debug.Assert(metaObj != null);
            SVFoldersProperty folderProperty = metaObj.GetProperty(SVFoldersProperty.TypeGuid) as SVFoldersProperty;
            if (folderProperty != null)
            {
                Guid parentObjectGuid = folderProperty.GetParentObject(this._structuredViewGuid);
                if (parentObjectGuid != Guid.Empty)
                    return (SVNode)GetOrCreateNode(parentObjectGuid);
                else
                    return null;
            }
            else
            {
                if (metaObj.ParentObjectGuid != Guid.Empty)
                    return (SVNode)GetOrCreateNode(metaObj.ParentObjectGuid);
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the names of the ancestors, top level first, without the node itself. Example: C
        /// below A/B gives ["A","B"]; a top-level node gives an empty array.
        /// </summary>
        private static string[] GetPath(ISVNode node)
        {
            Debug.Assert(node != null);

            LList<string> path = new LList<string>();
            for(ISVNode n = node.Parent; n != null; n = n.Parent)
            {
                path.Add(n.Name);
            }
            path.Reverse();
            return path.ToArray();
        }
        #endregion
        #region ICoreEventProvider Members

        /// <summary>
        /// Events of other projects, and folder objects of other views, are ignored. NodeAdded is
        /// always raised. NodeAddedAndFolderSet is raised only when the object is not in the ignore
        /// set, because AddObject and AddMultipleObjects raise it themselves after setting the
        /// folder property.
        /// </summary>
        internal void HandleObjectAdded(ObjectEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            if (e.ProjectHandle == this._nProjectHandle)
            {
                IMetaObject obj = this.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                Debug.Assert(obj != null);

                if (!typeof(IFolderObject).IsAssignableFrom(obj.Object.GetType()) ||
                    ((IFolderObject)obj.Object).StructuredViewGuid == this._structuredViewGuid)
                {
                    SVNode parentNode = this.GetParentNode(e.ObjectGuid);
                    if (parentNode != null)
                    {
                        parentNode.AddNode(e.ObjectGuid);
                    }
                    else
                    {
                        AddNode(e.ObjectGuid);
                    }

                    OnNodeAdded(new SVNodeEventArgs(GetOrCreateNode(e.ObjectGuid), e.Index));

                    if (!IsObjectIgnoredForRaiseNodeAddedAndFolderSet(e.ObjectGuid))
                        OnNodeAddedAndFolderSet(new SVNodeEventArgs(GetOrCreateNode(e.ObjectGuid), e.Index));
                }
            }
        }

        internal void HandleObjectAdding(ObjectAddingEventArgs e, ParentInfo parentInfo)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            if (parentInfo == null)
                throw new ArgumentNullException("parentInfo");

            if (e.ProjectHandle == this.ProjectHandle)
            {
                // The parent is resolved for this view, so subscribers get both the store parent
                // and the folder parent.
                Guid finalParentObjectGuid = parentInfo.GetFolderObjectGuid(this.StructuredViewGuid);

                IPastedObject pasted = null;
                if (e is ObjectAddingEventArgs2)
                    pasted = ((ObjectAddingEventArgs2)e).PastedObject;

                SVNodeAddingEventArgs args = new SVNodeAddingEventArgs(e.ProjectHandle, parentInfo.ObjectGuid, finalParentObjectGuid, e.Object, e.Name, e.Index, pasted, e.Exception);
                OnNodeAdding(args);

                // A subscriber vetoes by setting Exception. An exception already on the event is
                // kept and not replaced.
                if (args.Exception != null && e.Exception == null)
                {
                    e.Cancel(args.Exception);
                }
            }
        }

        internal void HandleObjectLoaded(ObjectEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            ISVNode node = GetNode(e.ObjectGuid);
            if (node != null)
                OnNodeLoaded(new SVNodeEventArgs(node, e.Index));
        }

        internal void HandleObjectModified(ObjectModifiedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            ISVNode node = GetNode(e.ObjectGuid);
            if (node != null)
                OnNodeModified(new SVNodeModifiedEventArgs(node, e.Editor));
        }

        /// <summary>
        /// Reacts to a move in the object store. An empty new parent guid places the node at the
        /// top level of this view.
        /// </summary>
        internal void HandleObjectMoved(ObjectMovedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            SVNode node = GetNode(e.ObjectGuid) as SVNode;
            if (node != null)
            {
                SVNode oldParent = (SVNode)node.Parent;
                SVNode newParent = e.NewParentObjectGuid != System.Guid.Empty ? GetOrCreateNode(e.NewParentObjectGuid) as SVNode : null;

                try
                {
                    // The SVFolders change below raises a property-modified event. While this flag
                    // is set, HandleObjectPropertyModified skips its own re-parenting, so the node
                    // is moved once, by the code below, and NodeMoved is raised once. The flag is
                    // reset in finally so a failing property write does not leave later property
                    // events suppressed.
                    this._bIgnoreObjectPropertyModified = true;
                    // Clearing the folder parent for this view makes the node follow the object
                    // store parent given by the event. No undo manager is passed, so no undo
                    // action is recorded for this reset.
                    this.SetSVFoldersPropertyGuid(null, node, Guid.Empty);
                }
                finally
                {
                    this._bIgnoreObjectPropertyModified = false;
                }

                if (oldParent != null)
                    oldParent.RemoveNode(e.ObjectGuid);
                else
                    RemoveNode(e.ObjectGuid);

                if (newParent != null)
                    newParent.AddNode(e.ObjectGuid);
                else
                    AddNode(e.ObjectGuid);

                OnNodeMoved(new SVNodeMovedEventArgs(node, oldParent, newParent, e.OldIndex, e.NewIndex));
            }
        }

        /// <summary>
        /// Only SVFoldersProperty changes move nodes, and removing the property moves the node to
        /// the top level. NodePropertyModified is raised in every case, also while moves are
        /// suppressed.
        /// </summary>
        internal void HandleObjectPropertyModified(ObjectPropertyEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            SVNode node = GetNode(e.ObjectGuid) as SVNode;
            if (node != null)
            {
                if (!this._bIgnoreObjectPropertyModified)
                {
                    Guid typeGuid;
                    // The type is taken from the old property when present, so removals are
                    // recognised too.
                    if (e.OldProperty != null)
                        typeGuid = TypeGuidAttribute.FromObject(e.OldProperty).Guid;
                    else if (e.NewProperty != null)
                        typeGuid = TypeGuidAttribute.FromObject(e.NewProperty).Guid;
                    else
                        typeGuid = Guid.Empty;

                    if (typeGuid == SVFoldersProperty.TypeGuid)
                    {
                        SVFoldersProperty prop = e.NewProperty as SVFoldersProperty;
                        Guid parentObjectGuid = Guid.Empty;

                        if (prop != null)
                        {
                            parentObjectGuid = prop.GetParentObject(this._structuredViewGuid);
                        }

                        SVNode oldParent = GetParentNode(e.ObjectGuid);
                        SVNode newParent = parentObjectGuid != Guid.Empty ? GetOrCreateNode(parentObjectGuid) as SVNode : null;

                        int oldIndex = oldParent != null ? oldParent.Index : -1;
                        int newIndex = newParent != null ? newParent.Index : -1;

                        // When the parent stays the same, only NodePropertyModified is raised.
                        if (oldParent != newParent)
                        {
                            if (oldParent != null)
                                oldParent.RemoveNode(e.ObjectGuid);
                            else
                                RemoveNode(e.ObjectGuid);

                            if (newParent != null)
                                newParent.AddNode(e.ObjectGuid);
                            else
                                AddNode(e.ObjectGuid);

                            Debug.Assert(node != null);
                            OnNodeMoved(new SVNodeMovedEventArgs(node, oldParent, newParent, oldIndex, newIndex));
                        }
                    }
                }

                OnNodePropertyModified(new SVNodePropertyModifiedEventArgs(node, e.OldProperty, e.NewProperty));
            }
        }

        /// <summary>
        /// Remove is called on the children of a folder first, while the node is still attached.
        /// The node then leaves its parent and _nodes, any folder nodes still below it are removed,
        /// and NodeRemoved comes last with index -1.
        /// </summary>
        internal void HandleObjectRemoved(ObjectRemovedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            SVNode node = GetNode(e.MetaObject.ObjectGuid) as SVNode;
            if (node != null)
            {
                if (node.IsFolder)
                {
                    ISVNode[] children = node.Children;
                    foreach (ISVNode child in children)
                        child.Remove();
                }


                SVNode parent = node.Parent as SVNode;
                if (parent != null)
                    parent.RemoveNode(e.MetaObject.ObjectGuid);
                else
                    RemoveNode(e.MetaObject.ObjectGuid);

                this._nodes.Remove(e.MetaObject.ObjectGuid);

                LList<ISVNode> folders = new LList<ISVNode>();
                CollectFolderNodes(node, folders);
                foreach (ISVNode child in folders)
                    child.Remove();

                OnNodeRemoved(new SVNodeEventArgs(node, -1));
            }
        }

        /// <summary>
        /// Collects folder nodes at every depth below the node, each parent before its descendants;
        /// the node itself is not included.
        /// </summary>
        private void CollectFolderNodes(ISVNode node, LList<ISVNode> listToFill)
        {
            Debug.Assert(node != null);
            Debug.Assert(listToFill != null);

            ISVNode[] children = node.Children;
            Debug.Assert(children != null);

            foreach (ISVNode child in children)
            {
                if (child.IsFolder)
                    listToFill.Add(child);

                this.CollectFolderNodes(child, listToFill);
            }
        }

        /// <summary>
        /// Includes the node itself and all its descendants, keyed by guid so duplicates collapse.
        /// </summary>
        private void CollectAllNodes(ISVNode node, LDictionary<Guid, ISVNode> dictToFill)
        {
            Debug.Assert(node != null);
            Debug.Assert(dictToFill != null);

            dictToFill[node.ObjectGuid] = node;

            ISVNode[] children = node.Children;
            Debug.Assert(children != null);

            foreach (ISVNode child in children)
                this.CollectAllNodes(child, dictToFill);
        }

        internal void HandleObjectRenamed(ObjectRenamedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            ISVNode node = GetNode(e.ObjectGuid);
            if (node != null)
                OnNodeRenamed(new SVNodeRenamedEventArgs(node, e.OldName, e.NewName));
        }

        internal void RaiseNodeAddedAndFolderSet(SVNodeEventArgs e)
        {
            OnNodeAddedAndFolderSet(e);
        }


        #endregion
        #region ICoreEventProvider Events

        private WeakMulticastDelegate _ehNodeAdded;
        /// <summary>
        /// Occurs when a node of the structured view was added.
        /// </summary>
        public event SVNodeEventHandler NodeAdded
        {
            add { this._ehNodeAdded = WeakMulticastDelegate.CombineUnique(this._ehNodeAdded, value); }
            remove { this._ehNodeAdded = WeakMulticastDelegate.Remove(this._ehNodeAdded, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeAdded" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeAdded(SVNodeEventArgs e)
        {
            // Early subscribers are called before the regular subscribers; the same order holds
            // for every event below except NodeAdding.
            OnENodeAdded(e);
            if (this._ehNodeAdded != null)
                this._ehNodeAdded.Invoke(new object[] { this, e });
        }

		private WeakMulticastDelegate _ehNodeAddedAndFolderSet;
        /// <summary>
        /// Occurs when a node of the structured view was added and afterwards the node folder was set.
        /// </summary>
        public event SVNodeEventHandler NodeAddedAndFolderSet
        {
            add { this._ehNodeAddedAndFolderSet = WeakMulticastDelegate.CombineUnique(this._ehNodeAddedAndFolderSet, value); }
            remove { this._ehNodeAddedAndFolderSet = WeakMulticastDelegate.Remove(this._ehNodeAddedAndFolderSet, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeAddedAndFolderSet" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeAddedAndFolderSet(SVNodeEventArgs e)
        {
            OnENodeAddedAndFolderSet(e);
            if (this._ehNodeAddedAndFolderSet != null)
                this._ehNodeAddedAndFolderSet.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeRemoved;
        /// <summary>
        /// Occurs when a node of the structured view was removed.
        /// </summary>
        public event SVNodeEventHandler NodeRemoved
        {
            add { this._ehNodeRemoved = WeakMulticastDelegate.CombineUnique(this._ehNodeRemoved, value); }
            remove { this._ehNodeRemoved = WeakMulticastDelegate.Remove(this._ehNodeRemoved, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeRemoved" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeRemoved(SVNodeEventArgs e)
        {
            OnENodeRemoved(e);
            if (this._ehNodeRemoved != null)
                this._ehNodeRemoved.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeLoaded;
        /// <summary>
        /// Occurs when an object of the structured view has been loaded by the object manager.
        /// </summary>
        public event SVNodeEventHandler NodeLoaded
        {
            add { this._ehNodeLoaded = WeakMulticastDelegate.CombineUnique(this._ehNodeLoaded, value); }
            remove { this._ehNodeLoaded = WeakMulticastDelegate.Remove(this._ehNodeLoaded, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeLoaded" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeLoaded(SVNodeEventArgs e)
        {
            OnENodeLoaded(e);
            if (this._ehNodeLoaded != null)
                this._ehNodeLoaded.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeModified;
        /// <summary>
        /// Occurs when an object of the structured view was modified.
        /// </summary>
        public event SVNodeModifiedEventHandler NodeModified
        {
            add { this._ehNodeModified = WeakMulticastDelegate.CombineUnique(this._ehNodeModified, value); }
            remove { this._ehNodeModified = WeakMulticastDelegate.Remove(this._ehNodeModified, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeModified" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeModifiedEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeModified(SVNodeModifiedEventArgs e)
        {
            OnENodeModified(e);
            if (this._ehNodeModified != null)
                this._ehNodeModified.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeRenamed;
        /// <summary>
        /// Occurs when the name of an object of the structured view gets the given new value.
        /// </summary>
        public event SVNodeRenamedEventHandler NodeRenamed
        {
            add { this._ehNodeRenamed = WeakMulticastDelegate.CombineUnique(this._ehNodeRenamed, value); }
            remove { this._ehNodeRenamed = WeakMulticastDelegate.Remove(this._ehNodeRenamed, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeRenamed" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeRenamedEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeRenamed(SVNodeRenamedEventArgs e)
        {
            OnENodeRenamed(e);
            if (this._ehNodeRenamed != null)
                this._ehNodeRenamed.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeMoved;
        /// <summary>
        /// Occurs when an object of the structured view was moved in the StructuredView.
        /// </summary>
        public event SVNodeMovedEventHandler NodeMoved
        {
            add { this._ehNodeMoved = WeakMulticastDelegate.CombineUnique(this._ehNodeMoved, value); }
            remove { this._ehNodeMoved = WeakMulticastDelegate.Remove(this._ehNodeMoved, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeMoved" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeMovedEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeMoved(SVNodeMovedEventArgs e)
        {
            OnENodeMoved(e);
            if (this._ehNodeMoved != null)
                this._ehNodeMoved.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodePropertyModified;
        /// <summary>
        /// Occurs when a property of an object in the structured view was modified.
        /// </summary>
        public event SVNodePropertyModifiedEventHandler NodePropertyModified
        {
            add { this._ehNodePropertyModified = WeakMulticastDelegate.CombineUnique(this._ehNodePropertyModified, value); }
            remove { this._ehNodePropertyModified = WeakMulticastDelegate.Remove(this._ehNodePropertyModified, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodePropertyModified" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodePropertyModifiedEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodePropertyModified(SVNodePropertyModifiedEventArgs e)
        {
            OnENodePropertyModified(e);
            if (this._ehNodePropertyModified != null)
                this._ehNodePropertyModified.Invoke(new object[] { this, e });
        }

        private WeakMulticastDelegate _ehNodeAdding;
        /// <summary>
        /// Occurs when a node is being added to the structured view.
        /// </summary>
        public event System.EventHandler<SVNodeAddingEventArgs> NodeAdding
        {
            add { this._ehNodeAdding = WeakMulticastDelegate.CombineUnique(this._ehNodeAdding, value); }
            remove { this._ehNodeAdding = WeakMulticastDelegate.Remove(this._ehNodeAdding, value); }
        }
        /// <summary>
        /// Raises the <see cref="StructuredView.NodeAdding" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeAddingEventArgs" /> that contains the event data.</param>
        protected virtual void OnNodeAdding(SVNodeAddingEventArgs e)
        {
            if (this._ehNodeAdding != null)
                this._ehNodeAdding.Invoke(new object[] { this, e });
        }

        #endregion
        #region IEarlyStructuredViewEvents Members

        public event SVNodeEventHandler ENodeAdded;

        public event SVNodeEventHandler ENodeRemoved;

        public event SVNodeEventHandler ENodeLoaded;

        public event SVNodeModifiedEventHandler ENodeModified;

        public event SVNodeRenamedEventHandler ENodeRenamed;

        public event SVNodeMovedEventHandler ENodeMoved;

        public event SVNodePropertyModifiedEventHandler ENodePropertyModified;

        public event SVNodeEventHandler ENodeAddedAndFolderSet;

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeAdded" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeAdded(SVNodeEventArgs e)
        {
            if (this.ENodeAdded != null)
                this.ENodeAdded(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeRemoved" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeRemoved(SVNodeEventArgs e)
        {
            if (this.ENodeRemoved != null)
                this.ENodeRemoved(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeLoaded" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeLoaded(SVNodeEventArgs e)
        {
            if (this.ENodeLoaded != null)
                this.ENodeLoaded(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeModified" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeModifiedEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeModified(SVNodeModifiedEventArgs e)
        {
            if (this.ENodeModified != null)
                this.ENodeModified(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeRenamed" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeRenamedEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeRenamed(SVNodeRenamedEventArgs e)
        {
            if (this.ENodeRenamed != null)
                this.ENodeRenamed(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeMoved" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeMovedEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeMoved(SVNodeMovedEventArgs e)
        {
            if (this.ENodeMoved != null)
                this.ENodeMoved(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodePropertyModified" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodePropertyModifiedEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodePropertyModified(SVNodePropertyModifiedEventArgs e)
        {
            if (this.ENodePropertyModified != null)
                this.ENodePropertyModified(this, e);
        }

        /// <summary>
        /// Raises the <see cref="StructuredView.ENodeAddedAndFolderSet" /> event.
        /// </summary>
        /// <param name="e">A <see cref="SVNodeEventArgs" /> that contains the event data.</param>
        protected virtual void OnENodeAddedAndFolderSet(SVNodeEventArgs e)
        {
            if (this.ENodeAddedAndFolderSet != null)
                this.ENodeAddedAndFolderSet(this, e);
        }


        #endregion

        #region IStructuredView3 Members

        /// <summary>
        /// Each guid is held once and not counted, so the first Consider call releases it even if
        /// Ignore was called twice.
        /// </summary>
        internal void IgnoreObjectForRaiseNodeAddedAndFolderSet(Guid objectGuid)
        {
            this._objectsToIgnoreForRaiseNodeAddedAndFolderSet[objectGuid] = null;
        }

        internal void ConsiderObjectForRaiseNodeAddedAndFolderSet(Guid objectGuid)
        {
            this._objectsToIgnoreForRaiseNodeAddedAndFolderSet.Remove(objectGuid);
        }

        private bool IsObjectIgnoredForRaiseNodeAddedAndFolderSet(Guid objectGuid)
        {
            return this._objectsToIgnoreForRaiseNodeAddedAndFolderSet.ContainsKey(objectGuid);
        }
        #endregion

        #region IStructuredView4 Members

        /// <summary>
        /// Creates a structured view object stream.
        /// </summary>
        /// <returns>a new instance of a structured view object stream
        /// Can be used with other methods of this interface to copy and paste objects within elrevia.</returns>
        public ISVObjectStream CreateObjectStream()
        {
            return new ObjectStream();
        }

        /// <summary>
        /// Any object stream is accepted here, and the destination is not checked.
        /// </summary>
        public bool CanPasteFromStream(ISVNode destNode, ISVObjectStream objectStream)
        {
            return true;
        }

        /// <summary>
        /// Only the ObjectStream implementation can be pasted through this overload.
        /// </summary>
        public void PasteFromStream(ISVNode destNode, ISVObjectStream objectStream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler)
        {
            if (!(objectStream is ObjectStream))
                throw new ArgumentNullException("objectStream");

            this.PasteOrMergeFromStream(false, destNode, (ObjectStream)objectStream, progressHandler, conflictHandler, skipHandler);
        }

        #endregion
    }
}
