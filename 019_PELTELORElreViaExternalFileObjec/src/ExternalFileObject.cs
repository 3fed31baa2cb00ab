/*
 * Represents a project object that points to a file outside the project and holds no text,
 * children or identifiers of its own. A freshly created object keeps its path and modes in an
 * initializer. Once a metaobject is attached, InitFileReference resolves the file reference. The
 * Path, ReferenceMode and AutoUpdateMode getters read from the initializer first and from the
 * reference second. The object may only sit at the root, and an explicit Dispose releases the
 * reference under the metaobject's guid.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.ExternalFileObject
{
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{A56744FF-693F-4597-95F9-0E1C529FFFC2}")]
    public partial class ExternalFileObject : GenericObject2, IExternalFileObject3
    {
        /// <summary>
        /// Serialized under the key FileId and copied by reference on duplication, so duplicates
        /// share the same id string.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("FileId")]
        [StorageVersion("3.3.0.0")]
        private string _stFileId;
		/// <summary>
		/// Holds the parameters from Initialize and is cloned on duplication, so each copy gets its
		/// own. While it is set, it takes priority over the file reference in the
		/// IExternalFileObject3 getters.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ExternalFileObjectInitializer _initializer;
        private IMetaObject _metaObject;
        /// <summary>
        /// Filled by InitFileReference and set back to null after Dispose releases it.
        /// </summary>
        private IFileReference _fileReference;
        private bool _bDisposed;

        #region IExternalFileObject Members

        /// <summary>
        /// Only records the parameters and touches no file. A null path throws, while the two mode
        /// values are stored unchecked.
        /// </summary>
        public void Initialize(string stPath, ReferenceMode referenceMode, AutoUpdateMode autoUpdateMode)
        {
            if (stPath == null)
            {
                throw new ArgumentNullException("stPath");
            }

            _initializer = new ExternalFileObjectInitializer();
            _initializer.Path = stPath;
            _initializer.ReferenceMode = referenceMode;
            _initializer.AutoUpdateMode = autoUpdateMode;
        }

        #endregion

        #region Implementation of IObject

        /// <summary>
        /// The parent check comes first, so any parent gives -1 even when children are also passed.
        /// With no parent, any non-empty child array gives 1, and only the case with no parent and
        /// no children gives 0.
        /// </summary>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            //Check whether we may be a Child of the parent object
            if(parentObject != null)
				return -1;

			//Check whether we may be a Parent of the child objects
            if(childObjects != null && childObjects.Length > 0)
				return 1;

			return 0; //compatible
        }
        
        public bool CanRename
        {
            get
            {
                return true;
            }
        }

        public bool AcceptsChildObject(System.Type childObjectType)
        {
            return false; // does not accept any child object
        }

        public Guid Namespace
        {
            get
            {
                return NamespaceGuid;
            }
        }

        /// <summary>
        /// ExternalFileObjectFactory.Namespace returns this same value, so the objects and their
        /// factory report one namespace.
        /// </summary>
        public static Guid NamespaceGuid
        {
            get
            {
                //we need a fix namespace Guid in order to make the object factory wizard pages work 
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns a additional text to the scroll position of the avEditor
        /// </summary>
        /// <param name="nPosition">The scrollposition of the avEditor</param>
        public string GetPositionText(long nPosition)
        {
            return null; // no position
        }

        public IMetaObject MetaObject
        {
            get
            {
                return this._metaObject;
            }
            // The metaobject is stored before InitFileReference(false) runs, so that call sees the
            // new value; every assignment runs it again.
            set
            {
                this._metaObject = value;
                InitFileReference(false);
            }
        }

        /// <returns>true, if the name is allowed.</returns>
        public bool CheckName(string stName)
        {
            return true;
        }

        public void HandleRenamed()
        {
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return null;
            }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get
            {
                return null; // stores no identifiers
            }
        }

        #region avEditor

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null; // no text
        }

        #endregion

        #endregion

        #region Implementation of IOrganizerObject

        public bool AcceptsParentObject(IObject parentObject)
        {
            // always accept only root parents
            return parentObject == null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region IHasFileReferences Members

        /// <summary>
        /// Returns an empty array rather than null when no reference could be resolved, otherwise a
        /// one-element array.
        /// </summary>
        public IFileReference[] FileReferences
        {
            get
            {
                InitFileReference(false);

                if (_fileReference == null)
                    return new IFileReference[0];
                else
                    return new IFileReference[] { _fileReference };
            }
        }

        /// <summary>
        /// Unlike FileReferences, this passes true to InitFileReference and expects a non-null
        /// result; the assert only fires in debug builds.
        /// </summary>
        public IFileReference FileReference
        {
            get
            {
                InitFileReference(true);

                System.Diagnostics.Debug.Assert(_fileReference != null);

                return _fileReference;
            }
        }

        /// <summary>
        /// Whatever InitFileReference(false) returns goes out as ex, and the returned reference may
        /// be null.
        /// </summary>
        public IFileReference TryGetFileReference(out Exception ex)
        {
            ex = InitFileReference(false);

            return _fileReference;
        }

        #endregion

        /// <summary>
        /// Finalization takes the Dispose(false) path, which only sets the disposed flag and leaves
        /// the reference unreleased.
        /// </summary>
        ~ExternalFileObject()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _bDisposed turns repeated calls into no-ops. Only an explicit Dispose releases the
        /// reference, and only when both it and the metaobject exist, because the release is keyed
        /// by the metaobject's guid.
        /// </summary>
        private void Dispose(bool bDisposing)
        {
            if (!_bDisposed)
            {
                if (bDisposing)
                {
                    InitFileReference(false);

                    if (_fileReference != null && _metaObject != null)
                    {
                        _fileReference.Release(_metaObject.ObjectGuid);
                        _fileReference = null;
                    }
                }

                _bDisposed = true;
            }
        }

		#region IExternalFileObject3 Members

		/// <summary>
		/// The initializer's path wins; otherwise the reference's relative path is used; with
		/// neither, the getter throws InvalidOperationException.
		/// </summary>
		public string Path
        {
            get
            {
                if (_initializer != null)
                {
                    return _initializer.Path;
                }

                if (_fileReference != null)
                {
                    return _fileReference.RelativePath;
                }

                throw new InvalidOperationException("This file reference has not been initialized yet.");
            }
        }

        public ReferenceMode ReferenceMode
        {
            get
            {
                if (_initializer != null)
                {
                    return _initializer.ReferenceMode;
                }

                if (_fileReference != null)
                {
                    // Frozen plus embedded maps to Static and embedded alone maps to Embedded.
                    // Anything not embedded maps to Relative, so Frozen=true with Embedded=false
                    // still gives Relative.
                    if (_fileReference.Frozen && _fileReference.Embedded)
                    {
                        return ReferenceMode.Static;
                    }
                    else if (_fileReference.Embedded)
                    {
                        return ReferenceMode.Embedded;
                    }
                    else
                    {
                        return ReferenceMode.Relative;
                    }
                }

                throw new InvalidOperationException("This file reference has not been initialized yet.");
            }
        }

        public AutoUpdateMode AutoUpdateMode
        {
            get
            {
                if (_initializer != null)
                {
                    return _initializer.AutoUpdateMode;
                }

                if (_fileReference != null)
                {
                    return _fileReference.AutoUpdateMode;
                }

                throw new InvalidOperationException("This file reference has not been initialized yet.");
            }
        }

		#endregion
	}
}
