/*
 * Makes sure the HMI application's library manager references the libraries the analyzer requests,
 * removes those it marks for removal, and records which ones the build added.
 * CreateAndConfigureLibraryManager first adds the visual profile's libraries when a device is
 * being created, then returns early if there is nothing to add or remove. If the application has
 * no library manager, it creates one and loads the profile and dataserver libraries into it.
 * Finally it edits the manager inside a modification delegate. The ids of build-added libraries
 * are kept in an HMILibManBuildProperty on the manager's meta object, merged with any list stored
 * there earlier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.RepositoryElementsResolver;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class HMILibraryManagerBuilder
    {
        HMIProjectAnalyzer _analyzer;
        Guid _gdHMIApp;
        int _nProjectHandle;

        public HMILibraryManagerBuilder(HMIProjectAnalyzer analyzer, int nProjectHandle, Guid gdHMIApplication)
        {
            Debug.Assert(analyzer != null, "analyzer != null");
            _analyzer = analyzer;
            _nProjectHandle = nProjectHandle;
            _gdHMIApp = gdHMIApplication;
        }

        internal void CreateAndConfigureLibraryManager()
        {
            if (_analyzer.HaveToCreateDevice)
            {
                Common.VisualProfileManager.AddNecessaryLibraries(_gdHMIApp);
            }

            // Returns before the library manager is looked up, so a missing manager is not created
            // when there is nothing to change.
            if (_analyzer.LibrariesToAdd.Count + _analyzer.LibrariesToRemove.Count == 0)
                return; // nothing to do

            IMetaObjectStub mosLibMan = Utilities.FindFirstChildObjectStub<ILibManObject>(_nProjectHandle, _gdHMIApp);
            // A newly created manager gets the profile libraries and both dataserver libraries
            // before the requested additions below.
            if (mosLibMan == null)
            {
                // create missing library manager
                mosLibMan = CreateLibraryManager();

                // and now add necessary libraries
                Common.VisualProfileManager.AddNecessaryLibraries(_gdHMIApp);
                AddDataserverLibraries();
            }
            Debug.Assert(mosLibMan != null, "mosLibMan != null");

            // The currently referenced libraries are read once, before the modification, and used
            // to skip requested libraries that are already present by display name (ignoring
            // case).
            LibraryReferenceHelper curLibsHelper = new LibraryReferenceHelper(mosLibMan.ProjectHandle, mosLibMan.ObjectGuid, false);

			HMIUtilities.HelpModification<ILibManObject>(mosLibMan.ProjectHandle, mosLibMan.ObjectGuid, delegate(ILibManObject libMan)
            {
                Debug.Assert(libMan is ILibManObject2, "libMan is ILibManObject2");

                List<long> libraryIds = new List<long>();
                ILibManObject2 libMan2 = (ILibManObject2)libMan;
                foreach (string stLibName in _analyzer.LibrariesToAdd)
                {
                    bool bFound = false;
                    foreach (LibraryReferenceNode node in curLibsHelper.ReferencedLibraries)
                    {
                        if (node.LibraryDisplayName != null && node.LibraryDisplayName.Equals(stLibName, StringComparison.OrdinalIgnoreCase))
                        {
                            // oh, already there
                            bFound = true;
                            // A library that is both requested and already present is taken off
                            // the analyzer's removal list, so it survives the removal step; this
                            // changes the analyzer's own list.
                            if (_analyzer.LibrariesToRemove.Contains(node.LibManItemId))
                                _analyzer.LibrariesToRemove.Remove(node.LibManItemId);
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        // New items are created with -1 as the second argument, and their ids are
                        // collected for the build property.
                        ILibManItem newItem = libMan2.CreateManagedLibManItem(stLibName, -1);
                        libMan.Add(newItem);
                        libraryIds.Add(newItem.Id);
                    }
                }

                HMILibManBuildProperty buildProps = libMan2.MetaObject.GetProperty(HMILibManBuildProperty.TypeGuid) as HMILibManBuildProperty;
                if (buildProps == null)
                    buildProps = new HMILibManBuildProperty();
                // The dictionary serves as a set: ids added now plus ids recorded earlier, minus
                // any being removed. For example, new id 7 with recorded ids 3 and 5 while
                // removing 5 leaves 7 and 3.
                Dictionary<long, object> dict = new Dictionary<long, object>();
                foreach (long id in libraryIds)
                    dict[id] = null;
                foreach (long id in buildProps.AddedLibraries)
                    dict[id] = null;
                foreach (long id in _analyzer.LibrariesToRemove) {
                    libMan.Remove(id);
                    dict.Remove(id);
                }

                long[] aids = new long[dict.Keys.Count];
                dict.Keys.CopyTo(aids, 0);

                buildProps.AddedLibraries = aids;
                // The property is written back in every case, whether it was just created or its
                // list is unchanged.
                libMan2.MetaObject.AddProperty(buildProps);
            });
        }

        /// <summary>
        /// Loads both placeholder libraries into the HMI application. Any exception from either
        /// load is replaced by HMIBuildFatalException, so the first library may already be loaded
        /// when the second one fails.
        /// </summary>
        void AddDataserverLibraries()
        {
            // load the two dataserver libraries
            ILibraryLoader6 libLoader = Common.LibraryLoader as ILibraryLoader6;
            if (libLoader == null)
                throw new HMIBuildFatalException("Interface ILibraryLoader6 is not implemented");
            try
            {
                libLoader.LoadPlaceholderLibrary("StandardMonitoringDataServer",
                    ResolverInstances.LibraryResolver.GetLibraryDisplayName("PELTELOR.ElreVia.DataSourceObject.StandardDriverLibrary"),
                    _nProjectHandle, _gdHMIApp, Guid.Empty, true);
                libLoader.LoadPlaceholderLibrary("DataServer",
                    ResolverInstances.LibraryResolver.GetLibraryDisplayName("PELTELOR.ElreVia.DataSourceObject.DataServerLibrary"),
                    _nProjectHandle, _gdHMIApp, Guid.Empty, true);
            }
            catch
            {
                throw new HMIBuildFatalException("Adding implicit dataserver libraries failed");
            }
        }

        /// <summary>
        /// Creates the manager under the HMI application with a new guid, names it from the
        /// factory's base name or, when that is null, the factory's type name, and returns its
        /// stub.
        /// </summary>
        IMetaObjectStub CreateLibraryManager()
        {
            IObjectFactory factory = (IObjectFactory)(Core.Components.ComponentManager.Singleton.CreateInstance(Guids.LibManObjectFactory));
            IObject obj = factory.Create();

            string name = factory.ObjectBaseName ?? factory.GetType().Name;
            Guid gdLibMan = SystemInstances.ObjectMgr.AddObject(_nProjectHandle, _gdHMIApp, Guid.NewGuid(),
                obj, name, -1);

            return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdLibMan); ;
        }
    }
}
