// Part of the stand-in for the platform: the structured view of a project (the object tree as the
// user sees it, with folders), its nodes, its object streams (copy/paste) and its events; the
// implementation is StructuredView/SVNode of part 132 (ObjectManager).
using System;
using System.Collections;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface ISVNode
    {
        int ProjectHandle { get; }
        IStructuredView StructuredView { get; }
        Guid ObjectGuid { get; }
        ISVNode Parent { get; }
        string Name { get; }
        Type ObjectType { get; }
        bool IsFolder { get; }
        int Index { get; }
        bool OrderedSubObjects { get; }
        ISVNode[] Children { get; }
        void AddObject(Guid objectGuid, IObject obj, string stName, int nIndex);
        void ExportObject(out byte[] metaObjectData, out byte[] objectData);
        void Remove();
        void Rename(string stNewName);
        IMetaObjectStub GetMetaObjectStub();
        IMetaObject GetObjectToRead();
        IMetaObject GetObjectToModify();
        void MoveObject(ISVNode newParentNode, int nNewIndex);
        string GetFullName();
        void CopyToStream(Stream stream);
        bool CanPasteFromStream(Stream stream);
        void PasteFromStream(Stream stream);
    }

    public interface ISVNode2 : ISVNode
    {
        void AddObject(Guid objectGuid, IObject obj, string stName, int nIndex, out Guid resultObjectGuid);
    }

    public interface IStructuredView
    {
        int ProjectHandle { get; }
        Guid StructuredViewGuid { get; }
        ISVNode[] Children { get; }
        ISVNode GetNode(Guid objectGuid);
        void AddObject(Guid objectGuid, IObject obj, string stName);
        void Remove(ISVNode[] nodes);
        void CopyToStream(ISVNode[] nodes, Stream stream, bool bRecursive);
        bool CanPasteFromStream(ISVNode destNode, Stream stream);
        void PasteFromStream(ISVNode destNode, Stream stream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler);
        void MergeFromStream(Stream stream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler);
        event SVNodeEventHandler NodeAdded;
        event SVNodeEventHandler NodeRemoved;
        event SVNodeEventHandler NodeLoaded;
        event SVNodeModifiedEventHandler NodeModified;
        event SVNodeRenamedEventHandler NodeRenamed;
        event SVNodeMovedEventHandler NodeMoved;
        event SVNodePropertyModifiedEventHandler NodePropertyModified;
    }

    public interface IStructuredView2 : IStructuredView
    {
        void CopyToStream(ISVNode[] nodes, Stream stream, Guid archiveWriterGuid, bool bRecursive, StructuredViewCopyNodeEventHandler progressHandler);
        bool CanPasteFromStream(ISVNode destNode, Stream stream, Guid archiveReaderGuid);
        void PasteFromStream(ISVNode destNode, Stream stream, Guid archiveReaderGuid, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler);
        void MergeFromStream(Stream stream, Guid archiveReaderGuid, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler);
    }

    public interface IStructuredView3 : IStructuredView2
    {
        void CopyToStream(ISVNode[] nodes, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, bool bRecursive, StructuredViewCopyNodeEventHandler progressHandler, IArchiveReporter archiveReporter);
        event SVNodeEventHandler NodeAddedAndFolderSet;
    }

    public interface IStructuredView4 : IStructuredView3
    {
        bool CanPasteFromStream(ISVNode destNode, ISVObjectStream objectStream);
        void PasteFromStream(ISVNode destNode, ISVObjectStream objectStream, StructuredViewPasteNodeEventHandler progressHandler, StructuredViewPasteConflictEventHandler conflictHandler, StructuredViewPasteSkipEventHandler skipHandler);
    }

    public interface IStructuredView5 : IStructuredView4
    {
        event EventHandler<SVNodeAddingEventArgs> NodeAdding;
    }

    public interface IStructuredView6 : IStructuredView5
    {
    }

    /// <summary>The structured view's events, raised before those of IStructuredView.</summary>
    public interface IEarlyStructuredViewEvents
    {
        event SVNodeEventHandler ENodeRemoved;
        event SVNodeEventHandler ENodeLoaded;
        event SVNodeModifiedEventHandler ENodeModified;
        event SVNodeRenamedEventHandler ENodeRenamed;
        event SVNodeMovedEventHandler ENodeMoved;
        event SVNodePropertyModifiedEventHandler ENodePropertyModified;
        event SVNodeEventHandler ENodeAddedAndFolderSet;
    }

    /// <summary>The folder assignment of an object per structured view.</summary>
    public interface ISVFoldersProperty : IObjectProperty
    {
        Guid GetParentObject(Guid structuredView);
        bool SetParentObject(Guid structuredView, Guid parentObject);
    }

    /// <summary>IsRoot and ParentSVNodeGuid are declared by IPSObjectStreamEntry.</summary>
    public interface ISVObjectStreamEntry : IPSObjectStreamEntry
    {
    }

    public interface ISVObjectStreamEntry2 : ISVObjectStreamEntry
    {
        int ChildIndex { get; }
    }

    public interface ISVObjectStream
    {
        int EntryCount { get; }
        ISVObjectStreamEntry GetEntry(int nIndex);
        void AddEntry(ISVObjectStreamEntry entry);
        ISVObjectStreamEntry CreateEntry(bool bIsRoot, IMetaObject metaObject, Guid parentSVNodeGuid, string[] path);
    }

    public class SVNodeEventArgs : EventArgs
    {
        public SVNodeEventArgs(ISVNode node, int nIndex) { Node = node; Index = nIndex; }
        public ISVNode Node { get; private set; }
        public int Index { get; private set; }
    }

    public class SVNodeModifiedEventArgs : SVNodeEventArgs
    {
        public SVNodeModifiedEventArgs(ISVNode node, object editor) : base(node, -1) { Editor = editor; }
        public object Editor { get; private set; }
    }

    public class SVNodeRenamedEventArgs : SVNodeEventArgs
    {
        public SVNodeRenamedEventArgs(ISVNode node, string stOldName, string stNewName) : base(node, -1) { OldName = stOldName; NewName = stNewName; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }
    }

    public class SVNodeMovedEventArgs : SVNodeEventArgs
    {
        public SVNodeMovedEventArgs(ISVNode node, ISVNode oldParent, ISVNode newParent, int nOldIndex, int nNewIndex) : base(node, nNewIndex)
        { OldParent = oldParent; NewParent = newParent; OldIndex = nOldIndex; NewIndex = nNewIndex; }
        public ISVNode OldParent { get; private set; }
        public ISVNode NewParent { get; private set; }
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
    }

    public class SVNodePropertyModifiedEventArgs : SVNodeEventArgs
    {
        public SVNodePropertyModifiedEventArgs(ISVNode node, IObjectProperty oldProperty, IObjectProperty newProperty) : base(node, -1)
        { OldProperty = oldProperty; NewProperty = newProperty; }
        public IObjectProperty OldProperty { get; private set; }
        public IObjectProperty NewProperty { get; private set; }
    }

    public class SVNodeAddingEventArgs : EventArgs
    {
        public SVNodeAddingEventArgs(int nProjectHandle, Guid parentObjectGuid, Guid finalParentObjectGuid, IObject obj, string stName, int nIndex, IPastedObject pastedObject, Exception exception)
        {
            ProjectHandle = nProjectHandle; ParentObjectGuid = parentObjectGuid; FinalParentObjectGuid = finalParentObjectGuid;
            Object = obj; Name = stName; Index = nIndex; PastedObject = pastedObject; Exception = exception;
        }
        public int ProjectHandle { get; private set; }
        public Guid ParentObjectGuid { get; private set; }
        public Guid FinalParentObjectGuid { get; private set; }
        public IObject Object { get; private set; }
        public string Name { get; private set; }
        public int Index { get; private set; }
        public IPastedObject PastedObject { get; private set; }
        public Exception Exception { get; set; }
    }

    public delegate void SVNodeEventHandler(object sender, SVNodeEventArgs e);
    public delegate void SVNodeModifiedEventHandler(object sender, SVNodeModifiedEventArgs e);
    public delegate void SVNodeRenamedEventHandler(object sender, SVNodeRenamedEventArgs e);
    public delegate void SVNodeMovedEventHandler(object sender, SVNodeMovedEventArgs e);
    public delegate void SVNodePropertyModifiedEventHandler(object sender, SVNodePropertyModifiedEventArgs e);

    public class StructuredViewCopyNodeEventArgs : EventArgs
    {
        public StructuredViewCopyNodeEventArgs(ISVNode node) { SVNode = node; }
        public ISVNode SVNode { get; private set; }
    }

    public class StructuredViewPasteNodeEventArgs : EventArgs
    {
        public StructuredViewPasteNodeEventArgs(string stName, Guid parentSVNodeGuid, Guid objectGuid, IObject obj, IObjectProperty[] properties, Exception exception)
        {
            Name = stName; ParentSVNodeGuid = parentSVNodeGuid; ObjectGuid = objectGuid; Object = obj; Properties = properties; Exception = exception;
        }
        public string Name { get; private set; }
        public Guid ParentSVNodeGuid { get; private set; }
        public Guid ObjectGuid { get; private set; }
        public IObject Object { get; private set; }
        public IObjectProperty[] Properties { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>The names in conflict; the handler sets per name whether the pasted object overwrites.</summary>
    /// <summary>A pasted object whose name is already taken by an existing object.</summary>
    public class PasteConflict
    {
        public PasteConflict(string stName, Guid existingObjectGuid, Guid newParentSVNodeGuid, Guid newObjectGuid, IObject newObject, IObjectProperty[] newProperties, object internalData)
        {
            Name = stName; ExistingObjectGuid = existingObjectGuid; NewParentSVNodeGuid = newParentSVNodeGuid;
            NewObjectGuid = newObjectGuid; NewObject = newObject; NewProperties = newProperties; InternalData = internalData;
        }
        public string Name { get; private set; }
        public Guid ExistingObjectGuid { get; private set; }
        public Guid NewParentSVNodeGuid { get; private set; }
        public Guid NewObjectGuid { get; private set; }
        public IObject NewObject { get; private set; }
        public IObjectProperty[] NewProperties { get; private set; }
        public object InternalData { get; private set; }
    }

    public class StructuredViewPasteConflictEventArgs : EventArgs
    {
        private readonly PasteConflict[] _conflicts;
        private readonly bool[] _overwrite;
        public StructuredViewPasteConflictEventArgs(PasteConflict[] conflicts)
        {
            _conflicts = conflicts ?? new PasteConflict[0];
            _overwrite = new bool[_conflicts.Length];
        }
        public PasteConflict[] Conflicts { get { return _conflicts; } }
        public bool Cancel { get; set; }
        public bool GetOverwriteFlag(int nIndex) { return _overwrite[nIndex]; }
        public void SetOverwriteFlag(int nIndex, bool bOverwrite) { _overwrite[nIndex] = bOverwrite; }
    }

    public class StructuredViewPasteSkipEventArgs : EventArgs
    {
        public StructuredViewPasteSkipEventArgs(string[] skippedObjectNames) { ObjectNames = skippedObjectNames; }
        public string[] ObjectNames { get; private set; }
    }

    public delegate void StructuredViewCopyNodeEventHandler(object sender, StructuredViewCopyNodeEventArgs e);
    public delegate void StructuredViewPasteNodeEventHandler(object sender, StructuredViewPasteNodeEventArgs e);
    public delegate void StructuredViewPasteConflictEventHandler(object sender, StructuredViewPasteConflictEventArgs e);
    public delegate void StructuredViewPasteSkipEventHandler(object sender, StructuredViewPasteSkipEventArgs e);

    public class SVNodesRemovingEventArgs : EventArgs
    {
        public SVNodesRemovingEventArgs(ArrayList nodes) { SVNodesToDelete = nodes; }
        /// <summary>The nodes to delete; handlers may take nodes out.</summary>
        public ArrayList SVNodesToDelete { get; private set; }
        public bool Cancel { get; set; }
    }

    public class SVNodesPastingEventArgs : EventArgs
    {
        public SVNodesPastingEventArgs(ArrayList pastedObjects, int nProjectHandle, Guid destNodeGuid)
        { ObjectsToPaste = pastedObjects; ProjectHandle = nProjectHandle; DestNodeGuid = destNodeGuid; }
        /// <summary>The objects to paste; handlers may add, remove or reorder them.</summary>
        public ArrayList ObjectsToPaste { get; set; }
        public int ProjectHandle { get; private set; }
        public Guid DestNodeGuid { get; private set; }
        /// <summary>The node selected for the paste: the destination.</summary>
        public Guid SelectedNodeGuid { get { return DestNodeGuid; } }
        public bool Cancel { get; set; }
    }

    public class SVNodesCopyingEventArgs : EventArgs
    {
        public SVNodesCopyingEventArgs(int nProjectHandle, Guid[] objectGuids) { ProjectHandle = nProjectHandle; ObjectGuids = objectGuids; }
        public SVNodesCopyingEventArgs(int nProjectHandle, System.Collections.Generic.IEnumerable<Guid> objectGuids) : this(nProjectHandle, System.Linq.Enumerable.ToArray(objectGuids)) { }
        public int ProjectHandle { get; private set; }
        public Guid[] ObjectGuids { get; private set; }
        public bool Cancel { get; set; }
    }

    public class SVNodesDragDropEventArgs : EventArgs
    {
        public SVNodesDragDropEventArgs(int nProjectHandle, Guid[] objectGuids, Guid targetGuid) { ProjectHandle = nProjectHandle; ObjectGuids = objectGuids; TargetGuid = targetGuid; }
        /// <summary>A drop of the data on the object (Guid.Empty: the top level); an interceptor may change Effects.</summary>
        public SVNodesDragDropEventArgs(int nProjectHandle, Guid destinationGuid, System.Windows.Forms.IDataObject dataObject, System.Windows.Forms.DragDropEffects effects) { ProjectHandle = nProjectHandle; DestinationGuid = destinationGuid; TargetGuid = destinationGuid; DataObject = dataObject; Effects = effects; }
        public Guid DestinationGuid { get; private set; }
        public System.Windows.Forms.IDataObject DataObject { get; private set; }
        public System.Windows.Forms.DragDropEffects Effects { get; set; }
        public int ProjectHandle { get; private set; }
        public Guid[] ObjectGuids { get; private set; }
        public Guid TargetGuid { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void SVNodesRemovingInterceptionHandler(IStructuredView sender, SVNodesRemovingEventArgs e);
    public delegate void SVNodesPastingInterceptionHandler(IStructuredView sender, SVNodesPastingEventArgs e);
    public delegate void SVNodesDragDropInterceptionHandler(IStructuredView sender, SVNodesDragDropEventArgs e);
}
