// Part of the stand-in for the platform: the interface family of the object manager, the system
// service of part 132 (PELTELOR.ElreVia.ObjectManager.ObjectManager) behind SystemInstances.ObjectMgr.
// It owns the projects (handles) and their objects. The members are in IObjectManager; the
// versions IObjectManager2..15 extend it.
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObjectManager
    {
        bool ExistsObject(int nProjectHandle, Guid objectGuid);
        bool ExistsProject(int nProjectHandle);
        Guid[] GetAllObjects(int nProjectHandle, string[] namePath);
        Guid[] GetAllObjects(int nProjectHandle, string stName);
        Guid[] GetAllObjects(int nProjectHandle);
        string[] GetObjectNamePath(int nProjectHandle, Guid objectGuid);
        void MoveObject(int nProjectHandle, Guid objectGuid, Guid newParentObjectGuid, int nNewIndex);
        Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        Guid AddObjectUnchecked(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        void ImportObject(Stream metaObjectStream, Stream objectStream, Guid archiveReaderGuid, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties);
        void ImportObject(Stream stream, Guid archiveReaderGuid, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties, out Profile profile, out string stProfileName);
        void ImportObject(byte[] metaObjectData, byte[] objectData, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties);
        void ExportObject(int nProjectHandle, Guid objectGuid, Stream metaObjectStream, Stream objectStream, Guid archiveWriterGuid);
        void ExportObject(int nProjectHandle, Guid objectGuid, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, IArchiveReporter reporter);
        void ExportObject(int nProjectHandle, Guid objectGuid, out byte[] metaObjectData, out byte[] objectData);
        IObjectFactoryManager ObjectFactoryManager { get; }
        IProjectConverterFactoryManager ProjectConverterFactoryManager { get; }
        IObjectRelationshipChecker ObjectRelationshipChecker { get; }
        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead(int nProjectHandle, int nIndex);
        void CloseProject(int nProjectHandle);
        int CreateProject(string stWorkingFolder);
        int CreateProject(string stWorkingFolder, string stStorageProfileName, Profile storageProfile);
        int CreateProject(string stWorkingFolder, string stStorageProfileName, Profile storageProfile, IProjectSource projectSource);
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, int nIndex);
        void GetAuxiliaryFileEntry(int nProjectHandle, string stName, Stream writableStream);
        void PutAuxiliaryFileEntry(int nProjectHandle, string stName, Stream readableStream);
        string[] GetAuxiliaryFileEntries(int nProjectHandle);
        bool IsObjectToModify(IMetaObject metaObject);
        int GetObjectCount(int nProjectHandle);
        int LoadProject(Stream stream, string stStreamName, string stWorkingFolder);
        int ImportProject(IProjectConverter converter, Stream stream, string stStreamName, string stWorkingFolder);
        void FinishLoadProject(int nProjectHandle);
        bool IsLoadProjectFinished(int nProjectHandle, out int nObjectsRemaining);
        bool IsObjectLoaded(int nProjectHandle, Guid objectGuid);
        IUndoManager GetUndoManager(int nProjectHandle);
        string GetUniqueName(int nProjectHandle, Guid parentObjectGuid, Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid);
        string GetFullName(int nProjectHandle, Guid objectGuid);
        string GetDottedFullName(int nProjectHandle, Guid objectGuid);
        void RemoveObject(int nProjectHandle, Guid objectGuid);
        void RemoveObjectWithoutParentCheck(int nProjectHandle, Guid objectGuid);
        void RenameObject(int nProjectHandle, Guid objectGuid, string stNewName);
        void MergeObject(IObjectMerger merger, IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid);
        void SetObject(IMetaObject metaObject, bool bCommit, object editor);
        void SetObjectAndTweakTimestamp(IMetaObject metaObject, bool bCommit, long nNewTimestamp, object editor);
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToModify(IMetaObject metaObject);
        IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToModify(int nProjectHandle, int nIndex);
        bool ExistsAuxiliaryFileEntry(int nProjectHandle, string stName);
        void SaveProject(int nProjectHandle, Stream stream, string stStreamName);
        void SaveProject(int nProjectHandle, Stream stream, string stStreamName, Profile profile, string stProfileName, string stWorkingFolder);
        string GetWorkingFolder(int nProjectHandle);
        DateTime GetLastChange(int nProjectHandle);
        IStructuredView GetStructuredView(int nProjectHandle, Guid structuredViewGuid);
        void EnableEncryption(int nProjectHandle, string stPassword);
        void DisableEncryption(int nProjectHandle);
        string GetEncryptionPassword(int nProjectHandle);
        event ProjectCreatingEventHandler ProjectCreating;
        event ProjectCreatedEventHandler ProjectCreated;
        event ProjectLoadingEventHandler ProjectLoading;
        event ProjectLoadedEventHandler ProjectLoaded;
        event ProjectLoadFinishedEventHandler ProjectLoadFinished;
        event ProjectSavingEventHandler ProjectSaving;
        event ProjectSavedEventHandler ProjectSaved;
        event ProjectClosingEventHandler ProjectClosing;
        event ProjectClosedEventHandler ProjectClosed;
        event ProjectDirtyChangedEventHandler ProjectDirtyChanged;
        event ObjectAddingEventHandler ObjectAdding;
        event ObjectEventHandler ObjectAdded;
        event ObjectEventHandler ObjectLoaded;
        event ObjectCancelEventHandler ObjectRemoving;
        event ObjectRemovingEventHandler ObjectRemoving2;
        event ObjectRemovedEventHandler ObjectRemoved;
        event ObjectCancelEventHandler ObjectModificationRequested;
        event ObjectEventHandler ObjectModifying;
        event ObjectModifiedEventHandler ObjectModified;
        event ObjectSetEventHandler ObjectSet;
        event ObjectMovingEventHandler ObjectMoving;
        event ObjectMovedEventHandler ObjectMoved;
        event ObjectRenamingEventHandler ObjectRenaming;
        event ObjectRenamedEventHandler ObjectRenamed;
        event ObjectPropertyModifyingEventHandler ObjectPropertyModifying;
        event ObjectPropertyModifiedEventHandler ObjectPropertyModified;
        event PromptEncryptionPasswordEventHandler PromptEncryptionPassword;
        event PromptEncryptionPasswordEventHandler ProvideEncryptionPassword;
        event ObjectCancelEventHandler ObjectExporting;
        event ObjectEventHandler ObjectExported;
        event EventHandler<LossOfDataWarningEventArgs> LossOfDataWarning;
        event EventHandler<UnserializableDataErrorEventArgs> UnserializableDataError;
        event EventHandler<UnknownDataWarningEventArgs> UnknownDataWarning;
        void RaiseObjectExporting(object sender, ObjectCancelEventArgs e);
        void RaiseObjectExported(object sender, ObjectEventArgs e);
        bool GetObjectModificationRecording(int nProjectHandle);
        void SetObjectModificationRecording(int nProjectHandle, bool bRecord, UndoSetObjectNotificationHandler notificationHandler);
        ProjectCompressionLevel GetProjectCompressionLevel(int nProjectHandle);
        void SetProjectCompressionLevel(int nProjectHandle, ProjectCompressionLevel level);
        ISharedDataStorage GetSharedDataStorage(int nProjectHandle);
        bool GetProfile(int nProjectHandle, out Profile profile, out string stProfileName);
        IProjectStructure GetProjectStructure(int nProjectHandle);
        void EnableDongleEncryption(int nProjectHandle, IDongleEncryption dongleEncryption);
        IDongleEncryption CreateDongleEncryption();
        IDongleEncryption GetDongleEncryption(int nProjectHandle);
        void ForceUpgradeStorageProfile(int projectHandle);
        bool UpgradeStorageProfileWithUserInteraction(int projectHandle, Guid objectGuid);
    }

    public interface IObjectManager2 : IObjectManager { }
    public interface IObjectManager3 : IObjectManager2 { }
    public interface IObjectManager4 : IObjectManager3 { }
    public interface IObjectManager5 : IObjectManager4 { }
    public interface IObjectManager6 : IObjectManager5 { }
    public interface IObjectManager7 : IObjectManager6 { }
    public interface IObjectManager8 : IObjectManager7 { }
    public interface IObjectManager9 : IObjectManager8 { }
    public interface IObjectManager10 : IObjectManager9 { }
    public interface IObjectManager11 : IObjectManager10 { }
    public interface IObjectManager12 : IObjectManager11 { }
    public interface IObjectManager13 : IObjectManager12 { }
    public interface IObjectManager14 : IObjectManager13 { }
    public interface IObjectManager15 : IObjectManager14 { }

    /// <summary>The object manager's events, raised before those of IObjectManager.</summary>
    public interface IEarlyObjectManagerEvents
    {
        event ProjectLoadedEventHandler EProjectLoaded;
        event ProjectSavedEventHandler EProjectSaved;
        event ProjectCreatedEventHandler EProjectCreated;
        event ProjectClosedEventHandler EProjectClosed;
        event ProjectDirtyChangedEventHandler EProjectDirtyChanged;
        event ObjectEventHandler EObjectAdded;
        event ObjectEventHandler EObjectLoaded;
        event ObjectRemovedEventHandler EObjectRemoved;
        event ObjectModifiedEventHandler EObjectModified;
        event ObjectRenamedEventHandler EObjectRenamed;
        event ObjectMovedEventHandler EObjectMoved;
        event ObjectPropertyModifiedEventHandler EObjectPropertyModified;
        event PromptEncryptionPasswordEventHandler EPromptEncryptionPassword;
        event ObjectEventHandler EObjectExported;
        event ProjectLoadFinishedEventHandler EProjectLoadFinished;
        event EventHandler<LossOfDataWarningEventArgs> ELossOfDataWarning;
        event EventHandler<UnserializableDataErrorEventArgs> EUnserializableDataError;
        event PromptEncryptionPasswordEventHandler EProvideEncryptionPassword;
        event EventHandler<UnknownDataWarningEventArgs> EUnknownDataWarning;
    }

    /// <summary>Lets plug-ins intercept what a structured view is about to do with its nodes.</summary>
    public interface ISVInterceptionProvider
    {
        event SVNodesRemovingInterceptionHandler SVNodesRemovingInterception;
        event SVNodesPastingInterceptionHandler SVNodesPastingInterception;
        void RaiseNodesRemoving(IStructuredView sender, SVNodesRemovingEventArgs e);
        void RaiseNodesPasting(IStructuredView sender, SVNodesPastingEventArgs e);
    }

    public interface ISVInterceptionProvider2 : ISVInterceptionProvider
    {
        event EventHandler<SVNodesCopyingEventArgs> SVNodesCopyingInterception;
        void RaiseNodesCopying(IStructuredView sender, SVNodesCopyingEventArgs e);
    }

    public interface ISVInterceptionProvider3 : ISVInterceptionProvider2
    {
        event SVNodesDragDropInterceptionHandler SVNodesDragDropInterception;
        void RaiseNodesDragDrop(IStructuredView sender, SVNodesDragDropEventArgs e);
    }
}
