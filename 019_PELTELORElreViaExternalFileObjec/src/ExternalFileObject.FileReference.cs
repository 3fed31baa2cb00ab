using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.ExternalFileObject
{
    public partial class ExternalFileObject
    {
        /// <summary>
        /// Makes the file reference once the object belongs to a project: the first time from the
        /// wizard's values (the new file id is stored, and the initializer is dropped), later from
        /// the stored file id. Without a meta object, or with a reference already made, nothing
        /// happens. A failure is thrown with bThrow, else returned.
        /// </summary>
        private Exception InitFileReference(bool bThrow)
        {
            if (_fileReference != null || _metaObject == null)
            {
                return null;
            }

            try
            {
                IFileReferenceManager frm = SystemInstances.Engine.FileReferenceManager;
                if (_initializer != null)
                {
                    _fileReference = frm.CreateExternalFile(null, _metaObject.ProjectHandle, _metaObject.ObjectGuid, false, Guid.Empty, _initializer.Path);
                    _fileReference.Embedded = (_initializer.ReferenceMode != ReferenceMode.Relative);
                    _fileReference.Frozen = (_initializer.ReferenceMode == ReferenceMode.Static);
                    _fileReference.AutoUpdateMode = _initializer.AutoUpdateMode;
                    _stFileId = _fileReference.Id;
                    _initializer = null;
                }
                else if (_stFileId != null)
                {
                    _fileReference = frm.CreateExternalFile(_stFileId, _metaObject.ProjectHandle, _metaObject.ObjectGuid, false, Guid.Empty, null);
                }
            }
            catch (Exception ex)
            {
                if (bThrow)
                {
                    throw;
                }
                return ex;
            }
            return null;
        }
    }
}
