// Part of the stand-in for the platform: the exceptions that the object manager (part 132) throws
// for bad handles, guids, names, read-only objects, constraints, save/load and conversion problems.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public class InvalidProjectHandleException : Exception
    {
        public InvalidProjectHandleException() : base("Invalid project handle.") { }
        public InvalidProjectHandleException(int nProjectHandle) : base("Invalid project handle " + nProjectHandle + ".") { ProjectHandle = nProjectHandle; }
        public int ProjectHandle { get; private set; }
    }

    /// <summary>Base of the exceptions about one object of a project.</summary>
    public class ObjectException : Exception
    {
        public ObjectException(int nProjectHandle, Guid objectGuid, string stMessage) : base(stMessage) { ProjectHandle = nProjectHandle; ObjectGuid = objectGuid; }
        public int ProjectHandle { get; private set; }
        public Guid ObjectGuid { get; private set; }
    }

    public class InvalidObjectGuidException : ObjectException
    {
        public InvalidObjectGuidException(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid, "No object " + objectGuid + " in project " + nProjectHandle + ".") { }
    }

    public class ObjectReadOnlyException : ObjectException
    {
        public ObjectReadOnlyException(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid, "The object " + objectGuid + " is read-only.") { }
    }

    public class ObjectAlreadyInUseException : ObjectException
    {
        public ObjectAlreadyInUseException(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid, "The object " + objectGuid + " is already in use.") { }
    }

    public class ChildObjectIsAncestorException : ObjectException
    {
        public ChildObjectIsAncestorException(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid, "The object " + objectGuid + " can't be moved below itself.") { }
    }

    public class ObjectNameInvalidException : ObjectException
    {
        public ObjectNameInvalidException(int nProjectHandle, Guid objectGuid, string stName) : this(nProjectHandle, objectGuid, stName, null) { }
        public ObjectNameInvalidException(int nProjectHandle, Guid objectGuid, string stName, string stReason)
            : base(nProjectHandle, objectGuid, "The name '" + stName + "' is invalid." + (string.IsNullOrEmpty(stReason) ? "" : " " + stReason)) { Name = stName; }
        public string Name { get; private set; }
    }

    public class ObjectNameNotUniqueException : ObjectException
    {
        public ObjectNameNotUniqueException(int nProjectHandle, Guid objectGuid, string stName) : base(nProjectHandle, objectGuid, "The name '" + stName + "' is already used.") { Name = stName; }
        public string Name { get; private set; }
    }

    public class ObjectSaveException : ObjectException
    {
        public ObjectSaveException(int nProjectHandle, Guid objectGuid, string stReason) : base(nProjectHandle, objectGuid, "The object " + objectGuid + " could not be saved. " + stReason) { }
    }

    public class AddObjectConstraintException : Exception
    {
        public AddObjectConstraintException(int nProjectHandle, string stName, Guid parentObjectGuid) : base("The object '" + stName + "' can't be added below " + parentObjectGuid + ".")
        { ProjectHandle = nProjectHandle; Name = stName; ParentObjectGuid = parentObjectGuid; }
        public int ProjectHandle { get; private set; }
        public string Name { get; private set; }
        public Guid ParentObjectGuid { get; private set; }
    }

    public class DeleteObjectConstraintException : ObjectException
    {
        public DeleteObjectConstraintException(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid, "The object " + objectGuid + " can't be deleted.") { }
    }

    public class MoveObjectConstraintException : ObjectException
    {
        public MoveObjectConstraintException(int nProjectHandle, Guid objectGuid, Guid oldParentObjectGuid, Guid newParentObjectGuid)
            : base(nProjectHandle, objectGuid, "The object " + objectGuid + " can't be moved below " + newParentObjectGuid + ".")
        { OldParentObjectGuid = oldParentObjectGuid; NewParentObjectGuid = newParentObjectGuid; }
        public Guid OldParentObjectGuid { get; private set; }
        public Guid NewParentObjectGuid { get; private set; }
        /// <summary>Names the objects when read, after the refused move was rolled back (the top by the project's name, as the tree shows it).</summary>
        public override string Message { get { return "The object " + NameOf(ObjectGuid) + " can't be moved below " + NameOf(NewParentObjectGuid) + "."; } }
        private string NameOf(Guid guid) { IObjectManager om = SystemInstances.ObjectMgr; IProject project = guid == Guid.Empty ? SystemInstances.Engine.Projects.GetProjectByHandle(ProjectHandle) : null;
            return project != null ? "'" + System.IO.Path.GetFileNameWithoutExtension(project.Path) + "'" : om != null && om.ExistsObject(ProjectHandle, guid) ? "'" + om.GetMetaObjectStub(ProjectHandle, guid).Name + "'" : guid.ToString(); }
    }

    public class AuxiliaryFileException : Exception
    {
        public AuxiliaryFileException() : base("Auxiliary file error.") { }
        public AuxiliaryFileException(Exception inner) : base("Auxiliary file error: " + inner.Message, inner) { }
    }

    /// <summary>An operation that was cancelled and needs no message.</summary>
    public class SilentOperationCancelledException : Exception
    {
        public SilentOperationCancelledException() : base("The operation was cancelled.") { }
        public SilentOperationCancelledException(string stMessage) : base(stMessage ?? "The operation was cancelled.") { }
    }

    public class DongleRequiredException : Exception
    {
        public DongleRequiredException(string stStreamName, IDongleEncryption dongleEncryption) : base("The project '" + stStreamName + "' needs a registered dongle.")
        { StreamName = stStreamName; DongleEncryption = dongleEncryption; }
        public string StreamName { get; private set; }
        public IDongleEncryption DongleEncryption { get; private set; }
    }

    public class WrongEncryptionPasswordException : Exception
    {
        public WrongEncryptionPasswordException(string stStreamName) : base("Wrong password for '" + stStreamName + "'.") { StreamName = stStreamName; }
        public string StreamName { get; private set; }
    }

    public class ProjectLoadException : Exception
    {
        public ProjectLoadException(string stMessage) : base(stMessage) { }
    }

    public class ProjectConversionFailedException : Exception
    {
        public ProjectConversionFailedException() : base("The project conversion failed.") { }
        public ProjectConversionFailedException(bool bCanceled) : base(bCanceled ? "The project conversion was canceled." : "The project conversion failed.") { Canceled = bCanceled; }
        public ProjectConversionFailedException(Exception inner) : base("The project conversion failed: " + inner.Message, inner) { }
        public bool Canceled { get; private set; }
        /// <summary>True where part of the project was converted before the failure.</summary>
        public bool Partially { get; set; }
    }
}
