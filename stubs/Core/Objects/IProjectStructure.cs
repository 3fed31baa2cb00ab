// Part of the stand-in for the platform: the project structure (the physical object tree of a
// project, without folders), its nodes, changes, object streams, paste and transaction events;
// the implementation is ProjectStructure/AbstractPSNode of part 132 (ObjectManager).
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IPSNode
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Type ObjectType { get; }
        Type[] EmbeddedObjectTypes { get; }
        string GetName(bool bResolveLocalizedDisplayName);
        string[] GetNamePath();
        string GetFullName();
        string GetDottedFullName();
        void Rename(string stNewName);
        bool OrderedSubObjects { get; }
        int Index { get; }
        int GetLevel();
        bool IsFolder { get; }
        IPSNode ParentNode { get; }
        IPSNode[] GetNodes();
        IPSNode FindNode(Guid objectGuid, bool bRecursive);
        IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex);
        IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName, int nIndex);
        IObject GetObject(bool bToModify);
        void Export(out byte[] metaObjectData, out byte[] objectData);
        void Export(Stream metaObjectStream, Stream objectStream, Guid archiveWriterGuid);
        void Remove();
        void RemoveWithoutParentCheck();
        string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid);
        void Move(IPSNode newParentNode, int nNewIndex);
        bool CanPasteFromStream(Stream stream);
        void PasteFromStream(Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler);
    }

    public interface IPSNode2 : IPSNode
    {
        bool CanPasteFromStream(Stream stream, Guid archiveReaderGuid);
        bool CanPasteFromStream(IPSObjectStream objectStream);
        void PasteFromStream(Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);
        void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);
    }

    public interface IProjectStructure
    {
        int ProjectHandle { get; }
        /// <summary>The top-level nodes of the project.</summary>
        IPSNode[] GetNodes();
        IPSNode FindNode(Guid objectGuid, bool bRecursive);
        IPSNode AddNode(Guid objectGuid, IObject obj, string stName);
        IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName);
        string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid);
        IPSNode[] GetAllNodes();
        void RemoveNodes(IPSNode[] nodes);
        void CopyToStream(IPSNode[] nodes, Stream stream, bool bRecursive);
        bool CanPasteFromStream(Stream stream);
        void PasteFromStream(Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler);
        event EventHandler<PSChangedEventArgs> Changed;
    }

    public interface IProjectStructure2 : IProjectStructure
    {
        void CopyToStream(IPSNode[] nodes, Stream stream, Guid archiveWriterGuid, bool bRecursive, EventHandler<PSNodeEventArgs> progressHandler);
        bool CanPasteFromStream(Stream stream, Guid archiveReaderGuid);
        void PasteFromStream(Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);
        /// <summary>A transaction of changes has ended (find and replace reads it through IProjectStructure2).</summary>
        event EventHandler<PSChangedEventArgs> TransactionCompleted;
    }

    public interface IProjectStructure3 : IProjectStructure2
    {
        void CopyToStream(IPSNode[] nodes, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, bool bRecursive, EventHandler<PSNodeEventArgs> progressHandler, IArchiveReporter archiveReporter);
        event EventHandler<PSStartEventArgs> ChangeStarted;
        event EventHandler<PSStartEventArgs> TransactionStarted;
        event EventHandler<PSQueryRollbackEventArgs> QueryRollback;
        event EventHandler<PSAbortEventArgs> TransactionAborted;
    }

    public interface IProjectStructure4 : IProjectStructure3
    {
        IEnumerable<IVirtualPSNodeAdditionResult<TVirtualPSNode>> AddMultipleObjects<TVirtualPSNode>(IEnumerable<IVirtualPSRoot<TVirtualPSNode>> roots, ObjectWasAddedHandler<TVirtualPSNode> creationHandler) where TVirtualPSNode : IVirtualPSNode;
        IVirtualPSRoot<TVirtualPSNode> CreateVirtualPSRoot<TVirtualPSNode>(IPSNode parent, TVirtualPSNode node) where TVirtualPSNode : IVirtualPSNode;
        IVirtualPSNode CreateVirtualPSNode(Guid objectGuid, Type objectType, string stName, IEnumerable<IVirtualPSNode> childNodes, IObject obj, IObjectProperty[] properties);
    }

    public interface IProjectStructure5 : IProjectStructure4
    {
        IPSObjectStream CreateObjectStream();
        bool CanPasteFromStream(IPSObjectStream objectStream);
        void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);
    }

    public interface IProjectStructure6 : IProjectStructure5
    {
        /// <summary>Adds the virtual trees and tells each step of each object to the progress handler.</summary>
        IEnumerable<IVirtualPSNodeAdditionResult<TVirtualPSNode>> AddMultipleObjects<TVirtualPSNode>(IEnumerable<IVirtualPSRoot<TVirtualPSNode>> roots, ObjectAdditionProgressHandler<TVirtualPSNode> progressHandler) where TVirtualPSNode : IVirtualPSNode;
    }

    /// <summary>An object to add, with its children, before it exists in the project.</summary>
    public interface IVirtualPSNode
    {
        Guid ObjectGuid { get; }
        Type ObjectType { get; }
        string Name { get; }
        IEnumerable<IVirtualPSNode> ChildNodes { get; }
        IObject Object { get; }
        IObjectProperty[] Properties { get; }
    }

    public interface IVirtualPSRoot<TVirtualPSNode> where TVirtualPSNode : IVirtualPSNode
    {
        IPSNode Parent { get; }
        TVirtualPSNode Node { get; }
    }

    public interface IVirtualPSNodeAdditionResult<TVirtualPSNode> where TVirtualPSNode : IVirtualPSNode
    {
        TVirtualPSNode VirtualNode { get; }
        Guid ParentGuid { get; }
        Guid NewGuid { get; }
        Exception Exception { get; }
    }

    public enum ObjectAdditionProgressType
    {
        Added,
        Merged,
        DoneForSingleObject,
        ChildrenAdded,
        Loaded,
        EventsCalled
    }

    public delegate void ObjectWasAddedHandler<TVirtualPSNode>(TVirtualPSNode virtualPSNode, Guid parentGuid, Guid newGuid);
    public delegate void ObjectAdditionProgressHandler<TVirtualPSNode>(TVirtualPSNode virtualPSNode, Guid parentGuid, Guid newGuid, ObjectAdditionProgressType type);

    public interface IPSObjectStreamEntry
    {
        IMetaObject MetaObject { get; }
        IObject Object { get; }
        string[] Path { get; }
        bool IsRoot { get; }
        Guid ParentSVNodeGuid { get; }
    }

    public interface IPSObjectStream
    {
        int EntryCount { get; }
        IPSObjectStreamEntry GetEntry(int index);
        void AddEntry(IPSObjectStreamEntry entry);
        IPSObjectStreamEntry CreateEntry(bool isRoot, IMetaObject metaObject, Guid parentPSNodeGuid, string[] path);
        void Read(Stream stream, Guid archiveReaderGuid);
    }

    public enum PSChangeAction
    {
        Add,
        Remove,
        Modify,
        Move,
        Rename,
        /// <summary>An object was replaced by another (its children are not reported apart).</summary>
        Replace,
        Added = Add,
        Moved = Move,
        Created = Add,
        Replaced = Replace,
        Modified = Modify,
        Inserted = Add,
        Removed = Remove,
        Changed = Modify,
        New = Add,
        Exchanged = Replace,
        /// <summary>An object was downloaded (the stand-in's project structure reports no such change).</summary>
        Downloaded = 101,
        /// <summary>The references of an object were brought up to date (the stand-in's project structure
        /// reports no such change).</summary>
        RelationsUpdated = 100,
        /// <summary>An object was cut to the clipboard (part 073's HMI controller tells it from a deletion; the
        /// stand-in's project structure reports no such change); Delete is its spelling of Remove.</summary>
        Cut = 102,
        Delete = Remove
    }

    public interface IPSChange
    {
        PSChangeAction Action { get; }
        IPSNode AffectedNode { get; }
    }

    public interface IPSAdd : IPSChange
    {
        IPastedObject PastedObject { get; }
    }

    public interface IPSRemove : IPSChange
    {
        IObject RemovedObject { get; }
    }

    public interface IPSModify : IPSChange
    {
        object Editor { get; }
    }

    public interface IPSMove : IPSChange
    {
        IPSNode OldParentNode { get; }
        int OldIndex { get; }
        IPSNode NewParentNode { get; }
        int NewIndex { get; }
    }

    public interface IPSRename : IPSChange
    {
        string OldName { get; }
        string NewName { get; }
    }

    /// <summary>What a transaction of the project structure was started for; set by the caller that opens it.</summary>
    public class TransactionContext
    {
        public TransactionContext(string stName) { Name = stName; }
        public string Name { get; private set; }
    }

    /// <summary>Saved object data of a transaction, restored on rollback.</summary>
    public interface ITransactionObjectData
    {
        void Store(Guid objectGuid);
        void RestoreAll();
        void CommitAll();
    }

    public class PSStartEventArgs : EventArgs
    {
        public PSStartEventArgs(int nProjectHandle) { ProjectHandle = nProjectHandle; }
        public int ProjectHandle { get; private set; }
    }

    public class PSStartEventArgs2 : PSStartEventArgs
    {
        public PSStartEventArgs2(int nProjectHandle, TransactionContext context) : base(nProjectHandle) { TransactionContext = context; }
        public TransactionContext TransactionContext { get; private set; }
    }

    public class PSChangedEventArgs : EventArgs
    {
        public PSChangedEventArgs(int nProjectHandle, IPSChange[] changes) { ProjectHandle = nProjectHandle; Changes = changes; }
        public int ProjectHandle { get; private set; }
        public IPSChange[] Changes { get; private set; }

        /// <summary>The indexes of the changes of that action made to the node's parent nodes (the changes
        /// of a node whose parent is changed alike come with the parent's; part 069 skips them).</summary>
        public int[] FindChanges(IPSNode node, FindChangesFlags flags, PSChangeAction action)
        {
            System.Collections.Generic.List<int> found = new System.Collections.Generic.List<int>();
            for (IPSNode parent = node == null ? null : node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                for (int i = 0; i < Changes.Length; i++)
                {
                    if (Changes[i].Action == action && Changes[i].AffectedNode != null && Changes[i].AffectedNode.ObjectGuid == parent.ObjectGuid)
                        found.Add(i);
                }
            }
            return found.ToArray();
        }
    }

    [Flags]
    public enum FindChangesFlags
    {
        None = 0,
        CheckObjectChanges = 1,
        IncludeAfterChange = 2,
        /// <summary>Compare with the node's state before the change (part 157).</summary>
        Old = 4
    }

    public class PSChangedEventArgs2 : PSChangedEventArgs
    {
        public PSChangedEventArgs2(int nProjectHandle, IPSChange[] changes) : base(nProjectHandle, changes) { }
    }

    public class PSChangedEventArgs3 : PSChangedEventArgs2
    {
        public PSChangedEventArgs3(int nProjectHandle, IPSChange[] changes, TransactionContext context) : base(nProjectHandle, changes) { TransactionContext = context; }
        public TransactionContext TransactionContext { get; private set; }
    }

    public class PSQueryRollbackEventArgs : EventArgs
    {
        public PSQueryRollbackEventArgs(PSChangedEventArgs2 changes) { ChangedEventArgs = changes; }
        public PSChangedEventArgs2 ChangedEventArgs { get; private set; }
        public bool Rollback { get; private set; }
        public void DoRollback() { Rollback = true; }
    }

    public class PSAbortEventArgs : EventArgs
    {
        public PSAbortEventArgs(int nProjectHandle, bool bRollback) { ProjectHandle = nProjectHandle; Rollback = bRollback; }
        public int ProjectHandle { get; private set; }
        public bool Rollback { get; private set; }
    }

    public class PSNodeEventArgs : EventArgs
    {
        public PSNodeEventArgs(IPSNode node) { Node = node; }
        public IPSNode Node { get; private set; }
    }

    public class PSPasteEventArgs : EventArgs
    {
        public PSPasteEventArgs(string stName, IPSNode parentNode, Guid objectGuid, IObject obj, IObjectProperty[] properties, Exception exception)
        { Name = stName; ParentNode = parentNode; ObjectGuid = objectGuid; Object = obj; Properties = properties; Exception = exception; }
        public string Name { get; private set; }
        public IPSNode ParentNode { get; private set; }
        public Guid ObjectGuid { get; private set; }
        public IObject Object { get; private set; }
        public IObjectProperty[] Properties { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class PSPasteSkipEventArgs : EventArgs
    {
        public PSPasteSkipEventArgs(string[] objectNames) { ObjectNames = objectNames; }
        public string[] ObjectNames { get; private set; }
    }

    public class PSPasteConflict
    {
        public PSPasteConflict(string stName, IPSNode existingNode, IPSNode newParentNode, Guid newObjectGuid, IObject newObject, IObjectProperty[] newProperties, object internalData)
        {
            Name = stName; ExistingNode = existingNode; NewParentNode = newParentNode; NewObjectGuid = newObjectGuid;
            NewObject = newObject; NewProperties = newProperties; InternalData = internalData;
        }
        public string Name { get; private set; }
        public IPSNode ExistingNode { get; private set; }
        public IPSNode NewParentNode { get; private set; }
        public Guid NewObjectGuid { get; private set; }
        public IObject NewObject { get; private set; }
        public IObjectProperty[] NewProperties { get; private set; }
        public object InternalData { get; private set; }
        public bool Overwrite { get; set; }
    }

    public class PSPasteConflictEventArgs : EventArgs
    {
        public PSPasteConflictEventArgs(PSPasteConflict[] conflicts) { Conflicts = conflicts ?? new PSPasteConflict[0]; }
        public PSPasteConflict[] Conflicts { get; private set; }
        public bool Cancel { get; set; }
        public bool GetOverwriteFlag(int nIndex) { return Conflicts[nIndex].Overwrite; }
        public void SetOverwriteFlag(int nIndex, bool bOverwrite) { Conflicts[nIndex].Overwrite = bOverwrite; }
    }
}
