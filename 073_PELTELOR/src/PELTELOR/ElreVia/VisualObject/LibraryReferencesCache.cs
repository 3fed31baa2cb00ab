/*
 * Caches the library reference list for each application GUID, so repeated lookups skip the
 * library loader call. The constructor registers the one instance. Once the object manager system
 * instance exists, it subscribes to project-load and object add, modify and remove events. If the
 * object manager is not there yet, it waits for SystemInstanceCreated and then unsubscribes. A
 * project load, or any of those object events on a library manager object, clears the whole cache.
 * A lookup with a different project handle than the previous lookup also clears it before
 * querying.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Cache for retrieving referenced libraries from the <see cref="ILibraryLoader8"/>
    /// </summary>
    [SystemInterface("PELTELOR.ElreVia.VisualObject.LibraryReferencesCache")]
    [TypeGuid("{8DD10C92-3DAB-4d26-98B6-B9152B8E43E9}")]
    public class LibraryReferencesCache
    {
        #region Private Fields
        /// <summary>
        /// Set by the constructor. Singleton returns null until an instance exists, and
        /// constructing a second instance throws.
        /// </summary>
        private static LibraryReferencesCache s_singleton;
        private ILibraryLoader8 _libLoader;
        /// <summary>
        /// Keyed by application GUID only, because the project handle is not part of the key. That
        /// is why a change of project must clear the dictionary.
        /// </summary>
        private Dictionary<Guid, string[]> _dictApp2LibReferences = new Dictionary<Guid, string[]>();
        /// <summary>
        /// Starts at -1, so the first lookup is treated as a project change.
        /// </summary>
        private int _nProjectHandleCached = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Ctor
        /// </summary> 
        public LibraryReferencesCache() 
        {
            if (s_singleton != null)
            {
                throw new InvalidOperationException("There must be only one instance of the LibraryReferencesCache");
            }

			s_singleton = this;

			if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            }
        }
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
                // Unsubscribes only after a successful attach. The event is watched until the
                // object manager appears, and the handlers are attached just once.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
            }
        }

        private void AttachToSystemInstances()
        {
            PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ProjectLoaded += OnProjectLoaded;
            PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
            PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
            PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
        }

        private void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub metaStub = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            // Tests the stub's declared type rather than a loaded object. A change to any library
            // manager object drops the entries of every application.
            if (typeof(ILibManObject).IsAssignableFrom(metaStub.ObjectType))
            {
                Invalidate();
            }
        }

        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            // Removal events carry the meta object itself, so the object is tested directly
            // instead of looking up a stub.
            if (e.MetaObject.Object as ILibManObject != null)
            {
                Invalidate();
            }
        }

        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            IMetaObjectStub metaStub = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(ILibManObject).IsAssignableFrom(metaStub.ObjectType))
            {
                Invalidate();
            }
        }
        
        private void OnProjectLoaded(object sender, ProjectLoadedEventArgs e)
        {
            Invalidate();
        }

        private bool NeededSystemInstancesAvailable()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
        }            
        #endregion
        
        #region Public Interface
        /// <summary>
        /// Instance of the singleton
        /// </summary>
        public static LibraryReferencesCache Singleton { get { return s_singleton; } }

        /// <summary>
        /// Get the complete list of referenced librariers for the specified application.
        /// </summary>
        public string[] GetReferencedLibraries (int nProjectHandle, Guid gdApp)
        {
            if (_libLoader == null)
            {
                // Resolved on first use and retried on every call until the loader implements
                // ILibraryLoader8. Until then callers get an empty array and nothing is cached.
                _libLoader = Common.LibraryLoader as ILibraryLoader8;            
            }
            if (_libLoader == null)
            {
                return new string[0];
            }
             
            // invalidate if project is another one                     
            if (nProjectHandle != _nProjectHandleCached)
            {
                // Example: calls for app A and then app B in project 5 each reach the loader once.
                // A following call for project 7 clears both entries before loading.
                Invalidate();
            }
            _nProjectHandleCached = nProjectHandle;
            
            string []stLib;
            if (!_dictApp2LibReferences.TryGetValue(gdApp, out stLib))
            {
                stLib = _libLoader.GetReferencedLibraries(nProjectHandle, gdApp, null, null, true, true);
                // The same array instance is returned on later hits until the next invalidation.
                _dictApp2LibReferences.Add (gdApp, stLib);
            }
        
            return stLib;
         }
        #endregion   
     
        #region Private Members
        private void Invalidate()
        {
            _dictApp2LibReferences.Clear();
        }
        #endregion
    }
}
