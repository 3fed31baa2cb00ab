// Part of the stand-in for the platform: the events of the object manager (project and object
// events) with their arguments. A handler of a cancelable event sets Exception to stop the change;
// the object manager then throws it.
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    #region Project events

    public class ProjectEventArgs : EventArgs
    {
        private readonly int _nProjectHandle;

        public ProjectEventArgs(int nProjectHandle)
        {
            _nProjectHandle = nProjectHandle;
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }
    }

    public class ProjectCreatingEventArgs : EventArgs
    {
        public ProjectCreatingEventArgs(string stWorkingFolder)
        {
            WorkingFolder = stWorkingFolder;
        }

        public string WorkingFolder { get; private set; }

        public Exception Exception { get; set; }
    }

    public class ProjectCreatedEventArgs : ProjectEventArgs
    {
        public ProjectCreatedEventArgs(int nProjectHandle, string stWorkingFolder)
            : base(nProjectHandle)
        {
            WorkingFolder = stWorkingFolder;
        }

        public string WorkingFolder { get; private set; }
    }

    public class ProjectLoadingEventArgs : EventArgs
    {
        public ProjectLoadingEventArgs(Stream stream, string stStreamName, string stWorkingFolder)
        {
            Stream = stream;
            StreamName = stStreamName;
            WorkingFolder = stWorkingFolder;
        }

        public Stream Stream { get; private set; }

        public string StreamName { get; private set; }

        public string WorkingFolder { get; private set; }

        public Exception Exception { get; set; }
    }

    public class ProjectLoadedEventArgs : ProjectEventArgs
    {
        public ProjectLoadedEventArgs(int nProjectHandle, Stream stream, string stStreamName, string stWorkingFolder)
            : base(nProjectHandle)
        {
            Stream = stream;
            StreamName = stStreamName;
            WorkingFolder = stWorkingFolder;
        }

        public Stream Stream { get; private set; }

        public string StreamName { get; private set; }

        public string WorkingFolder { get; private set; }
    }

    public class ProjectLoadFinishedEventArgs : ProjectEventArgs
    {
        public ProjectLoadFinishedEventArgs(int nProjectHandle)
            : base(nProjectHandle)
        {
        }
    }

    public class ProjectSavingEventArgs : ProjectLoadedEventArgs
    {
        public ProjectSavingEventArgs(int nProjectHandle, Stream stream, string stStreamName, string stWorkingFolder)
            : base(nProjectHandle, stream, stStreamName, stWorkingFolder)
        {
        }

        public Exception Exception { get; set; }
    }

    public class ProjectSavedEventArgs : ProjectLoadedEventArgs
    {
        public ProjectSavedEventArgs(int nProjectHandle, Stream stream, string stStreamName, string stWorkingFolder)
            : base(nProjectHandle, stream, stStreamName, stWorkingFolder)
        {
        }
    }

    /// <summary>A save for the versions of a storage profile.</summary>
    public class ProjectSavingEventArgs2 : ProjectSavingEventArgs
    {
        public ProjectSavingEventArgs2(int nProjectHandle, Stream stream, string stStreamName, string stWorkingFolder, Profile profile, string stProfileName)
            : base(nProjectHandle, stream, stStreamName, stWorkingFolder)
        {
            Profile = profile;
            ProfileName = stProfileName;
        }

        public Profile Profile { get; private set; }

        public string ProfileName { get; private set; }
    }

    public class ProjectSavedEventArgs2 : ProjectSavedEventArgs
    {
        public ProjectSavedEventArgs2(int nProjectHandle, Stream stream, string stStreamName, string stWorkingFolder, Profile profile, string stProfileName)
            : base(nProjectHandle, stream, stStreamName, stWorkingFolder)
        {
            Profile = profile;
            ProfileName = stProfileName;
        }

        public Profile Profile { get; private set; }

        public string ProfileName { get; private set; }
    }

    public class ProjectClosingEventArgs : ProjectEventArgs
    {
        public ProjectClosingEventArgs(int nProjectHandle)
            : base(nProjectHandle)
        {
        }

        public Exception Exception { get; set; }

        /// <summary>Stops the closing, with the reason.</summary>
        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }

    public class ProjectClosedEventArgs : ProjectEventArgs
    {
        public ProjectClosedEventArgs(int nProjectHandle)
            : base(nProjectHandle)
        {
        }
    }

    public class ProjectDirtyChangedEventArgs : ProjectEventArgs
    {
        public ProjectDirtyChangedEventArgs(int nProjectHandle)
            : base(nProjectHandle)
        {
        }
    }

    public class PromptEncryptionPasswordEventArgs : EventArgs
    {
        public PromptEncryptionPasswordEventArgs(Stream stream, string stStreamName, string stWorkingFolder)
        {
            Stream = stream;
            StreamName = stStreamName;
            WorkingFolder = stWorkingFolder;
        }

        public Stream Stream { get; private set; }

        public string StreamName { get; private set; }

        public string WorkingFolder { get; private set; }

        /// <summary>The password a handler gives; null if none.</summary>
        public string Password { get; set; }

        /// <summary>Gives the password to open the stream with.</summary>
        public void Proceed(string stPassword)
        {
            Password = stPassword;
        }

        /// <summary>Set by a handler that refuses to give a password.</summary>
        public Exception Exception { get; set; }

        public bool Cancel { get; set; }
    }

    public delegate void ProjectCreatingEventHandler(object sender, ProjectCreatingEventArgs e);
    public delegate void ProjectCreatedEventHandler(object sender, ProjectCreatedEventArgs e);
    public delegate void ProjectLoadingEventHandler(object sender, ProjectLoadingEventArgs e);
    public delegate void ProjectLoadedEventHandler(object sender, ProjectLoadedEventArgs e);
    public delegate void ProjectLoadFinishedEventHandler(object sender, ProjectLoadFinishedEventArgs e);
    public delegate void ProjectSavingEventHandler(object sender, ProjectSavingEventArgs e);
    public delegate void ProjectSavedEventHandler(object sender, ProjectSavedEventArgs e);
    public delegate void ProjectClosingEventHandler(object sender, ProjectClosingEventArgs e);
    public delegate void ProjectClosedEventHandler(object sender, ProjectClosedEventArgs e);
    public delegate void ProjectDirtyChangedEventHandler(object sender, ProjectDirtyChangedEventArgs e);
    public delegate void PromptEncryptionPasswordEventHandler(object sender, PromptEncryptionPasswordEventArgs e);

    #endregion

    #region Object events

    public class ObjectEventArgs : EventArgs
    {
        private readonly int _nProjectHandle;
        private readonly Guid _objectGuid;
        private readonly int _nIndex;

        public ObjectEventArgs(int nProjectHandle, Guid objectGuid, int nIndex)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _nIndex = nIndex;
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public int Index
        {
            get { return _nIndex; }
        }
    }

    public class ObjectCancelEventArgs : ObjectEventArgs
    {
        public ObjectCancelEventArgs(int nProjectHandle, Guid objectGuid, int nIndex)
            : base(nProjectHandle, objectGuid, nIndex)
        {
        }

        /// <summary>Set by a handler to refuse the change; the object manager throws it.</summary>
        public Exception Exception { get; set; }

        /// <summary>Refuses the change with the exception.</summary>
        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }

    public class ObjectAddingEventArgs : EventArgs
    {
        public ObjectAddingEventArgs(int nProjectHandle, Guid parentObjectGuid, IObject obj, string stName, int nIndex)
        {
            ProjectHandle = nProjectHandle;
            ParentObjectGuid = parentObjectGuid;
            Object = obj;
            Name = stName;
            Index = nIndex;
        }

        public int ProjectHandle { get; private set; }

        public Guid ParentObjectGuid { get; private set; }

        public IObject Object { get; private set; }

        public string Name { get; private set; }

        public int Index { get; private set; }

        public Exception Exception { get; set; }

        /// <summary>Vetoes the addition: the object manager throws the exception.</summary>
        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }

    public class ObjectAddingEventArgs2 : ObjectAddingEventArgs
    {
        public ObjectAddingEventArgs2(int nProjectHandle, Guid parentObjectGuid, IObject obj, string stName, int nIndex, IPastedObject pastedObject)
            : base(nProjectHandle, parentObjectGuid, obj, stName, nIndex)
        {
            PastedObject = pastedObject;
        }

        /// <summary>The pasted object this addition comes from, or null.</summary>
        public IPastedObject PastedObject { get; private set; }
    }

    public class ObjectAddedEventArgs : ObjectEventArgs
    {
        public ObjectAddedEventArgs(int nProjectHandle, Guid objectGuid, int nIndex, IPastedObject pastedObject)
            : base(nProjectHandle, objectGuid, nIndex)
        {
            PastedObject = pastedObject;
        }

        public IPastedObject PastedObject { get; private set; }
    }

    public class ObjectRemovingEventArgs : ObjectCancelEventArgs
    {
        public ObjectRemovingEventArgs(int nRootProjectHandle, Guid rootObjectGuid, int nProjectHandle, Guid objectGuid)
            : base(nProjectHandle, objectGuid, -1)
        {
            RootProjectHandle = nRootProjectHandle;
            RootObjectGuid = rootObjectGuid;
        }

        /// <summary>The object whose removal removes this one (itself or an ancestor).</summary>
        public int RootProjectHandle { get; private set; }

        public Guid RootObjectGuid { get; private set; }
    }

    public class ObjectRemovedEventArgs : EventArgs
    {
        public ObjectRemovedEventArgs(int nProjectHandle, IMetaObject metaObject)
        {
            ProjectHandle = nProjectHandle;
            MetaObject = metaObject;
        }

        public int ProjectHandle { get; private set; }

        /// <summary>The meta object of the removed object.</summary>
        public IMetaObject MetaObject { get; private set; }
    }

    public class ObjectRemovedEventArgs2 : ObjectRemovedEventArgs
    {
        public ObjectRemovedEventArgs2(int nRootProjectHandle, Guid rootObjectGuid, IMetaObject metaObject)
            : base(metaObject.ProjectHandle, metaObject)
        {
            RootProjectHandle = nRootProjectHandle;
            RootObjectGuid = rootObjectGuid;
        }

        public int RootProjectHandle { get; private set; }

        public Guid RootObjectGuid { get; private set; }
    }

    public class ObjectModifiedEventArgs : ObjectEventArgs
    {
        public ObjectModifiedEventArgs(int nProjectHandle, Guid objectGuid, object editor)
            : base(nProjectHandle, objectGuid, -1)
        {
            Editor = editor;
        }

        /// <summary>The editor that made the change, or null.</summary>
        public object Editor { get; private set; }
    }

    public class ObjectSetEventArgs : EventArgs
    {
        public ObjectSetEventArgs(IMetaObject metaObject, bool bCommit, long nNewTimestamp, bool bLosingDataWarningRaised, object editor)
        {
            MetaObject = metaObject;
            Commit = bCommit;
            NewTimestamp = nNewTimestamp;
            LosingDataWarningRaised = bLosingDataWarningRaised;
            Editor = editor;
        }

        public IMetaObject MetaObject { get; private set; }

        public bool Commit { get; private set; }

        public long NewTimestamp { get; private set; }

        public bool LosingDataWarningRaised { get; private set; }

        public object Editor { get; private set; }
    }

    public class ObjectMovingEventArgs : ObjectCancelEventArgs
    {
        public ObjectMovingEventArgs(int nProjectHandle, Guid objectGuid, Guid oldParentObjectGuid, Guid newParentObjectGuid, int nOldIndex, int nNewIndex)
            : base(nProjectHandle, objectGuid, nNewIndex)
        {
            OldParentObjectGuid = oldParentObjectGuid;
            NewParentObjectGuid = newParentObjectGuid;
            OldIndex = nOldIndex;
            NewIndex = nNewIndex;
        }

        public Guid OldParentObjectGuid { get; private set; }

        public Guid NewParentObjectGuid { get; private set; }

        public int OldIndex { get; private set; }

        public int NewIndex { get; private set; }
    }

    public class ObjectMovedEventArgs : ObjectEventArgs
    {
        public ObjectMovedEventArgs(int nProjectHandle, Guid objectGuid, Guid oldParentObjectGuid, Guid newParentObjectGuid, int nOldIndex, int nNewIndex)
            : base(nProjectHandle, objectGuid, nNewIndex)
        {
            OldParentObjectGuid = oldParentObjectGuid;
            NewParentObjectGuid = newParentObjectGuid;
            OldIndex = nOldIndex;
            NewIndex = nNewIndex;
        }

        public Guid OldParentObjectGuid { get; private set; }

        public Guid NewParentObjectGuid { get; private set; }

        public int OldIndex { get; private set; }

        public int NewIndex { get; private set; }
    }

    public class ObjectRenamingEventArgs : ObjectCancelEventArgs
    {
        public ObjectRenamingEventArgs(int nProjectHandle, Guid objectGuid, string stOldName, string stNewName)
            : base(nProjectHandle, objectGuid, -1)
        {
            OldName = stOldName;
            NewName = stNewName;
        }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }

    public class ObjectRenamedEventArgs : ObjectEventArgs
    {
        public ObjectRenamedEventArgs(int nProjectHandle, Guid objectGuid, string stOldName, string stNewName)
            : base(nProjectHandle, objectGuid, -1)
        {
            OldName = stOldName;
            NewName = stNewName;
        }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }

    public class ObjectPropertyEventArgs : ObjectEventArgs
    {
        public ObjectPropertyEventArgs(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
            : base(nProjectHandle, objectGuid, -1)
        {
            OldProperty = oldProperty;
            NewProperty = newProperty;
        }

        /// <summary>The property before; null if it was added.</summary>
        public IObjectProperty OldProperty { get; private set; }

        /// <summary>The property after; null if it was removed.</summary>
        public IObjectProperty NewProperty { get; private set; }
    }

    public class ObjectPropertyCancelEventArgs : ObjectPropertyEventArgs
    {
        public ObjectPropertyCancelEventArgs(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
            : base(nProjectHandle, objectGuid, oldProperty, newProperty)
        {
        }

        public Exception Exception { get; set; }

        /// <summary>Refuses the change with the exception.</summary>
        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }

    public class LossOfDataWarningEventArgs : EventArgs
    {
        public LossOfDataWarningEventArgs(int nProjectHandle, Guid objectGuid, string stMessage)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            Message = stMessage;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        public string Message { get; private set; }

        /// <summary>Set by a handler: store the object in the profile's newer format.</summary>
        public bool UpgradeProfile { get; set; }

        /// <summary>Set by a handler: undo the operation that would lose data.</summary>
        public bool UndoOperation { get; set; }
    }

    public class UnserializableDataErrorEventArgs : LossOfDataWarningEventArgs
    {
        public UnserializableDataErrorEventArgs(int nProjectHandle, Guid objectGuid, string stMessage)
            : base(nProjectHandle, objectGuid, stMessage)
        {
        }
    }

    /// <summary>The warning about the object of a type whose data the storage profile can't keep whole.</summary>
    public class LossOfDataWarningEventArgs2 : LossOfDataWarningEventArgs
    {
        public LossOfDataWarningEventArgs2(int nProjectHandle, Guid objectGuid, Type objectType)
            : base(nProjectHandle, objectGuid, objectType == null ? null : objectType.FullName)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; private set; }
    }

    public class UnserializableDataErrorEventArgs2 : UnserializableDataErrorEventArgs
    {
        public UnserializableDataErrorEventArgs2(int nProjectHandle, Guid objectGuid, Type objectType)
            : base(nProjectHandle, objectGuid, objectType == null ? null : objectType.FullName)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; private set; }
    }

    public class UnknownDataWarningEventArgs : EventArgs
    {
        public UnknownDataWarningEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectCancelEventHandler(object sender, ObjectCancelEventArgs e);
    public delegate void ObjectAddingEventHandler(object sender, ObjectAddingEventArgs e);
    public delegate void ObjectRemovingEventHandler(object sender, ObjectRemovingEventArgs e);
    public delegate void ObjectRemovedEventHandler(object sender, ObjectRemovedEventArgs e);
    public delegate void ObjectModifiedEventHandler(object sender, ObjectModifiedEventArgs e);
    public delegate void ObjectSetEventHandler(object sender, ObjectSetEventArgs e);
    public delegate void ObjectMovingEventHandler(object sender, ObjectMovingEventArgs e);
    public delegate void ObjectMovedEventHandler(object sender, ObjectMovedEventArgs e);
    public delegate void ObjectRenamingEventHandler(object sender, ObjectRenamingEventArgs e);
    public delegate void ObjectRenamedEventHandler(object sender, ObjectRenamedEventArgs e);
    public delegate void ObjectPropertyModifyingEventHandler(object sender, ObjectPropertyCancelEventArgs e);
    public delegate void ObjectPropertyModifiedEventHandler(object sender, ObjectPropertyEventArgs e);

    /// <summary>Asked when an undo would set an object again; false refuses the undo.</summary>
    public delegate bool UndoSetObjectNotificationHandler(int nProjectHandle, Guid objectGuid);

    #endregion
}
