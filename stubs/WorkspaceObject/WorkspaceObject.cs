// Part of the stand-in for the platform: the workspace object {8753FE6F-...} that every project holds
// under the GUID {6470A90F-...} (the project manager adds it to a new project); it keeps the
// project's copy of the user options (Project Settings), saved with the project.
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.WorkspaceObject
{
    [TypeGuid("{8753FE6F-4A22-4320-8103-E553C4FC8E04}")]
    [StorageVersion("3.3.0.0")]
    public class WorkspaceObject : GenericObject2, IWorkspaceObject
    {
        /// <summary>The GUID of the workspace object within each project.</summary>
        public static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");

        private IMetaObject _metaObject;

        [DefaultSerialization("OptionData")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private byte[] _optionData;

        public byte[] OptionData
        {
            get { return _optionData; }
            set { _optionData = value; }
        }

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        /// <summary>Only at the top of a project, without children.</summary>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
                return -1;
            if (childObjects != null && childObjects.Length > 0)
                return 1;
            return 0;
        }

        public bool CanRename
        {
            get { return false; }
        }

        public bool CheckName(string stName)
        {
            return false;
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject == null;
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }

        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            return null;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return null; }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return null; }
        }
    }
}
