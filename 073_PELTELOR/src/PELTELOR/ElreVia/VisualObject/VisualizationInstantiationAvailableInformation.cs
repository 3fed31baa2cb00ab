/*
 * Computes, for one visualization manager, which clients exist, which visualizations can be
 * instantiated, and which clients load each visualization by default. The constructor first builds
 * the client list: one combined reference for every client that requires a downloaded
 * visualization, then one reference per other client. Only then does it build the entries, because
 * the default-instance analysis in ByDefaultInstantiatedVisus needs that client list. Entries come
 * from three sources in order: the application's own visualizations, root visualizations of the
 * project pool whose names the application does not already use, and root visualizations of
 * referenced library projects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
    public class VisualizationInstantiationAvailableInformation : IVisualizationInstantiationAvailableObjects
    {
        public VisualizationInstantiationAvailableInformation( IMetaObjectStub mosVisuManager )
        {
            if( mosVisuManager == null )
            {
                throw new System.ArgumentNullException( "mosVisuManager" );
            }

            _mosVisuManager = mosVisuManager;

            FillAvailableClients();
            FillAvailableVisualizationEntries();
        }


        /// <summary>
        /// Reads each sub-object of the manager as a client and splits the clients by
        /// RequiresDownloadedVisualization. The combined downloading reference is created and added
        /// first even when no client requires download, so _targetClients is never null afterwards
        /// and always sits at index 0 of _currentlyAvailableClients.
        /// </summary>
        private void FillAvailableClients()
        {
            //avoid uneeded boxing -> build separate lists as shortcut
            List<IVisualizationClientObject> lstDownloadingClients = new List<IVisualizationClientObject>();
            List<IVisualizationClientObject> lstNonDownloadingClients = new List<IVisualizationClientObject>();

            foreach( Guid gdSub in _mosVisuManager.SubObjectGuids )
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead( _mosVisuManager.ProjectHandle, gdSub );
                var client = metaObject.Object as IVisualizationClientObject;

                if( client.RequiresDownloadedVisualization )
                {
                    lstDownloadingClients.Add( client );
                }
                else
                {
                    lstNonDownloadingClients.Add( client );
                }
            }

            _currentlyAvailableClients = new List<IVisualizationClientsReference>();

            {
                List<Guid> lstDownloadingGuids = new List<Guid>();
                foreach( IVisualizationClientObject client in lstDownloadingClients )
                {
                    lstDownloadingGuids.Add( client.MetaObject.ObjectGuid );
                }

                _targetClients = new VisualizationMainApplicationDownloadClientsReference( lstDownloadingGuids.ToArray() );
                _currentlyAvailableClients.Add( _targetClients );

                foreach( IVisualizationClientObject client in lstNonDownloadingClients )
                {
                    _currentlyAvailableClients.Add( new VisualizationClientsReference( client.MetaObject.ObjectGuid ) );
                }
            }
        }

        /// <summary>
        /// Order matters here. The application visualizations must be added before the pool ones,
        /// because they fill dictOverloadedVisus, which the pool pass uses to skip same-named
        /// visualizations. Name matching ignores case, so a pool visualization named "Main" is
        /// hidden by an application visualization named "main".
        /// </summary>
        private void FillAvailableVisualizationEntries()
        {
            Debug.Assert( _currentlyAvailableClients != null );
            Debug.Assert( _targetClients != null );


            ByDefaultInstantiatedVisus loadedByDefault = new ByDefaultInstantiatedVisus( _mosVisuManager.ProjectHandle, _mosVisuManager.ParentObjectGuid, _currentlyAvailableClients );

            _lstVisus = new List<IVisualizationClientInstantiationAvailableEntry>();

            Dictionary<string, object> dictOverloadedVisus = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );

            AddApplicationVisualizations( loadedByDefault, dictOverloadedVisus );
            AddPoolVisualizations( loadedByDefault, dictOverloadedVisus );


            // Library visualizations are only gathered when the library loader implements
            // ILibraryLoader8; otherwise the result holds only application and pool entries. A
            // library referenced both for the application and for Guid.Empty appears twice in the
            // list, and AddLibrariesVisualizations drops such duplicates by project handle.
            ILibraryLoader8 opaqueLibMan = Common.LibraryLoader as ILibraryLoader8;
            if( opaqueLibMan != null )
            {
                List<string> lstProjectIdsLibs = new List<string>();
                lstProjectIdsLibs.AddRange( LibraryReferencesCache.Singleton.GetReferencedLibraries( _mosVisuManager.ProjectHandle, _mosVisuManager.ParentObjectGuid ) );
                lstProjectIdsLibs.AddRange( LibraryReferencesCache.Singleton.GetReferencedLibraries( _mosVisuManager.ProjectHandle, Guid.Empty ) );
                AddLibrariesVisualizations( lstProjectIdsLibs, loadedByDefault );
            }
        }

        /// <summary>
        /// Scans every object of the manager's project and keeps only roots (empty parent guid)
        /// whose type is a visual object and whose name the application has not already claimed.
        /// </summary>
        private void AddPoolVisualizations( ByDefaultInstantiatedVisus loadedByDefault, Dictionary<string, object> dictOverloadedVisus )
        {
            Debug.Assert( _lstVisus != null );
            Debug.Assert( loadedByDefault != null );
            Debug.Assert( dictOverloadedVisus != null );


            foreach( Guid gdRoot in SystemInstances.ObjectMgr.GetAllObjects( _mosVisuManager.ProjectHandle ) )
            {
                IMetaObjectStub mosCand = SystemInstances.ObjectMgr.GetMetaObjectStub( _mosVisuManager.ProjectHandle, gdRoot );

                if( mosCand.ParentObjectGuid == Guid.Empty && typeof( IVisualObject ).IsAssignableFrom( mosCand.ObjectType ) && dictOverloadedVisus.ContainsKey( mosCand.Name ) == false )
                {
                    AddVisualization( loadedByDefault, mosCand );
                }
            }
        }

        /// <summary>
        /// Resolves library ids to project handles through a fresh LibraryIdProjectHandleTable. Ids
        /// with no open project are skipped, and dictLibHandles acts as a set, so each library
        /// project is scanned once even when it is referenced several times. Library roots are
        /// added without the name check used for the pool.
        /// </summary>
        private void AddLibrariesVisualizations( List<string> lstProjectIdsLibs, ByDefaultInstantiatedVisus loadedByDefault )
        {
            Debug.Assert( _lstVisus != null );
            Debug.Assert( loadedByDefault != null );

            LibraryIdProjectHandleTable projectIdLookup = new LibraryIdProjectHandleTable();

            Dictionary<int, object> dictLibHandles = new Dictionary<int, object>();
            foreach( string stLibId in lstProjectIdsLibs )
            {
                int hProject;
                if( projectIdLookup.TryGetHandle( stLibId, out hProject ) && dictLibHandles.ContainsKey( hProject ) == false )
                {
                    dictLibHandles.Add( hProject, null );
                }
            }

            foreach( int hLibProject in dictLibHandles.Keys )
            {
                foreach( Guid gdRoot in SystemInstances.ObjectMgr.GetAllObjects( hLibProject ) )
                {
                    IMetaObjectStub mosCand = SystemInstances.ObjectMgr.GetMetaObjectStub( hLibProject, gdRoot );

                    if( mosCand.ParentObjectGuid == Guid.Empty && typeof( IVisualObject ).IsAssignableFrom( mosCand.ObjectType ) )
                    {
                        AddVisualization( loadedByDefault, mosCand );
                    }
                }
            }
        }

        /// <summary>
        /// Walks the direct sub-objects of the manager's parent, which is the application. Every
        /// visual object's name is recorded in dictOverloadedVisus even when AddVisualization
        /// rejects it as not instantiatable, so such a visualization still hides a same-named pool
        /// visualization.
        /// </summary>
        private void AddApplicationVisualizations( ByDefaultInstantiatedVisus loadedByDefault, Dictionary<string, object> dictOverloadedVisus )
        {
            Debug.Assert( _lstVisus != null );
            Debug.Assert( loadedByDefault != null );
            Debug.Assert( dictOverloadedVisus != null );

            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub( _mosVisuManager.ProjectHandle, _mosVisuManager.ParentObjectGuid );

            //fill app visus
            foreach( Guid gdSub in mosApp.SubObjectGuids )
            {
                IMetaObjectStub mosVisu = SystemInstances.ObjectMgr.GetMetaObjectStub( mosApp.ProjectHandle, gdSub );
                if( typeof( IVisualObject ).IsAssignableFrom( mosVisu.ObjectType ) )
                {
                    AddVisualization( loadedByDefault, mosVisu );
                    dictOverloadedVisus[mosVisu.Name] = null;
                }
            }
        }


        /// <summary>
        /// Only visualizations that pass Utilities.IsInstantiatableVisualization become entries.
        /// The default-client array is null when no client loads the visualization by default. The
        /// standard input dialog flag is null when the visualization is missing from the by-default
        /// table, so an entry can carry unknown values.
        /// </summary>
        private void AddVisualization( ByDefaultInstantiatedVisus loadedByDefault, IMetaObjectStub mos )
        {
            Debug.Assert( loadedByDefault != null );
            Debug.Assert( mos != null );


            if( Utilities.IsInstantiatableVisualization( mos ) )
            {
                IVisualizationClientsReference[] lstDefaultClients = loadedByDefault.CheckForDefaultInstances( mos.ProjectHandle, mos.ObjectGuid );

                VisualizationInstantiationAvailableEntry entry =
                    new VisualizationInstantiationAvailableEntry(
                        lstDefaultClients,
                        mos,
                        loadedByDefault.GetStandardInputDialogReference( mos.ProjectHandle, mos.ObjectGuid )
                     );

                _lstVisus.Add( entry );
            }
        }


        #region IVisualizationInstantiationAvailableObjects interface

        /// <summary>
        /// Both properties return read-only wrappers over the internal lists rather than copies.
        /// </summary>
        public ICollection<IVisualizationClientInstantiationAvailableEntry> AvailableEntries
        {
            get { return _lstVisus.AsReadOnly(); }
        }

        public ICollection<IVisualizationClientsReference> CurrentlyAvailableClients
        {
            get { return _currentlyAvailableClients.AsReadOnly(); }
        }

        #endregion

        #region helper classes and members

        /// <summary>
        /// Builds, for each visualization key, the list of client references that instantiate it by
        /// default, plus each such visualization's standard input dialog flag. Worked example:
        /// clients [T, C1], application visualization A, and C1's start visualization S, which is
        /// not an application root and from which the collector reaches S and B. Result: A maps to
        /// [T, C1], and S and B map to [C1]. Had B also been an application visualization, it would
        /// map to [T, C1], since C1 is only appended when absent.
        /// </summary>
        private class ByDefaultInstantiatedVisus
        {
            public ByDefaultInstantiatedVisus( int nProjectHandle, Guid gdApplication, IEnumerable<IVisualizationClientsReference> clientsBehavingLikeTarget )
            {
                _dictActiveByDefault = new Dictionary<ProjectObjectKey, List<IVisualizationClientsReference>>();
                _visuId2ReferencingStandardInputDialogs = new Dictionary<ProjectObjectKey, bool>();

                //first: fill all visus from the visu frames of the application
                VisualizationCollector rootCollector = new VisualizationCollector( nProjectHandle, gdApplication, true );
                // dictRoots holds the collector's AllVisualizationsExceptFrameReferenced result,
                // keyed by project handle and guid. It only serves to skip client start
                // visualizations that are already roots.
                Dictionary<ProjectObjectKey, VisualizationReference> dictRoots = new Dictionary<ProjectObjectKey, VisualizationReference>();
                ICollection<VisualizationReference> lstVisusAppOwn = rootCollector.AllVisualizationsExceptFrameReferenced;
                foreach( VisualizationReference visu in lstVisusAppOwn )
                {
                    ProjectObjectKey key = new ProjectObjectKey( visu.ProjectHandle, visu.ObjectGuid );
                    dictRoots[key] = visu;
                }


                //first: the ones directly by the clients
                Dictionary<IVisualizationClientsReference, List<VisualizationReference>> dictLoadedByClients = new Dictionary<IVisualizationClientsReference, List<VisualizationReference>>();
                {
                    IVisualObjectSearchAlgorithms2 startVisuSearcher = new CachingVisualizationAlgorithmHelper();
                    foreach( IVisualizationClientsReference clientEntry in clientsBehavingLikeTarget )
                    {
                        List<VisualizationReference> lstRoot = new List<VisualizationReference>();
                        foreach( Guid gdClient in clientEntry.ClientObjectGuids )
                        {
                            // Client guids are looked up in the manager's project, and guids that
                            // do not exist there are ignored. A missing client object, missing
                            // view settings or an empty start visualization name each lead to that
                            // client being skipped.
                            if( SystemInstances.ObjectMgr.ExistsObject( nProjectHandle, gdClient ) )
                            {
                                //clients can also be in lib.
                                IVisualizationClientObject2 client = SystemInstances.ObjectMgr.GetObjectToRead( nProjectHandle, gdClient ).Object as IVisualizationClientObject2;
                                ICommonVisualizationClientViewSettings ccvs = client != null ? client.CommonViewSettings : null;
                                string stStartVisu = ccvs != null ? ccvs.StartVisu : null;

                                if( string.IsNullOrEmpty( stStartVisu ) == false )
                                {
                                    int hProjFindVisu = 0;
                                    Guid gdFindVisu = Guid.Empty;
                                    if( startVisuSearcher.FindVisualization( stStartVisu, nProjectHandle, gdApplication, out hProjFindVisu, out gdFindVisu ) )
                                    {
                                        // A start visualization that is already an application
                                        // root is skipped, because the merge below already
                                        // activates it for every client. Otherwise everything the
                                        // collector reaches from it is appended. Two clients of
                                        // one reference with the same start visualization give
                                        // duplicates in lstRoot, which the merge's Contains check
                                        // absorbs.
                                        if( dictRoots.ContainsKey( new ProjectObjectKey( hProjFindVisu, gdFindVisu ) ) == false )
                                        {
                                            VisualizationCollector collector = new VisualizationCollector( nProjectHandle, gdApplication, hProjFindVisu, gdFindVisu );
                                            lstRoot.AddRange( collector.AllVisualizations );
                                        }
                                    }
                                }
                            }
                        }

                        // Only client references that actually contributed visualizations are
                        // recorded, so the merge below never sees an empty list.
                        if( lstRoot.Count > 0 )
                        {
                            dictLoadedByClients[clientEntry] = lstRoot;
                        }
                    }


                    //merge both collections
                    foreach( VisualizationReference visu in lstVisusAppOwn )
                    {
                        if( IsExcludedFromBuild( visu ) == false )
                        {
                            ProjectObjectKey key = new ProjectObjectKey( visu.ProjectHandle, visu.ObjectGuid );
                            // Each key gets its own copy of the client list, because the merge
                            // step below appends to these lists, and a shared list would add a
                            // client to every application visualization at once. Visualizations
                            // excluded from build are left out entirely, so
                            // CheckForDefaultInstances returns null for them.
                            _dictActiveByDefault[key] = new List<IVisualizationClientsReference>( clientsBehavingLikeTarget );
                            _visuId2ReferencingStandardInputDialogs[key] = visu.ReferencesStandardInputDialogs;
                        }
                    }

                    foreach( KeyValuePair<IVisualizationClientsReference, List<VisualizationReference>> kvp in dictLoadedByClients )
                    {
                        foreach( VisualizationReference visu in kvp.Value )
                        {
                            if( IsExcludedFromBuild( visu ) == false )
                            {
                                ProjectObjectKey key = new ProjectObjectKey( visu.ProjectHandle, visu.ObjectGuid );

                                List<IVisualizationClientsReference> lstReferencing;
                                // For an application visualization, the flag recorded above is
                                // kept. Only visualizations first seen here take the flag from the
                                // client's collected reference.
                                if( _dictActiveByDefault.TryGetValue( key, out lstReferencing ) )
                                {
                                    //merge with other clients
                                    if( lstReferencing.Contains( kvp.Key ) == false )
                                    {
                                        lstReferencing.Add( kvp.Key );
                                    }
                                }
                                else
                                {
                                    //first client target
                                    _dictActiveByDefault.Add( key, new List<IVisualizationClientsReference>( new IVisualizationClientsReference[] { kvp.Key } ) );

                                    //this is a new visualization solely defined within the client
                                    //-> the standard input dialog flag must be set from the client 
                                    _visuId2ReferencingStandardInputDialogs.Add( key, visu.ReferencesStandardInputDialogs );
                                }
                            }
                        }
                    }
                }
            }

            private Dictionary<ProjectObjectKey, List<IVisualizationClientsReference>> _dictActiveByDefault;
            private Dictionary<ProjectObjectKey, bool> _visuId2ReferencingStandardInputDialogs;


            private bool IsExcludedFromBuild( VisualizationReference visu )
            {
                IMetaObjectStub mosVisu = SystemInstances.ObjectMgr.GetMetaObjectStub( visu.ProjectHandle, visu.ObjectGuid );
                bool bExcluded = Utilities.IsExcludedFromBuild( mosVisu );
                return bExcluded;
            }

            /// <summary>
            /// Returns a fresh array copy, or null when the visualization is not active by default
            /// for any client.
            /// </summary>
            public IVisualizationClientsReference[] CheckForDefaultInstances( int nProjectHandle, Guid gdVisualization )
            {
                List<IVisualizationClientsReference> lstClients;
                _dictActiveByDefault.TryGetValue( new ProjectObjectKey( nProjectHandle, gdVisualization ), out lstClients );
                if( lstClients == null )
                {
                    return null;
                }
                return lstClients.ToArray();
            }

            /// <summary>
            /// Returns null rather than false for an unknown visualization, so callers can tell it
            /// apart from one whose flag is false.
            /// </summary>
            public bool? GetStandardInputDialogReference( int projectHandle, Guid gdVisualization )
            {
                bool bRef;
                if( _visuId2ReferencingStandardInputDialogs.TryGetValue( new ProjectObjectKey( projectHandle, gdVisualization ), out bRef ) )
                {
                    return bRef;
                }
                return null;
            }
        }

        private List<IVisualizationClientInstantiationAvailableEntry> _lstVisus;
        private List<IVisualizationClientsReference> _currentlyAvailableClients;

        private IVisualizationClientsReference _targetClients;

        /// <summary>
        /// The manager stub supplies the project handle and, through ParentObjectGuid, the
        /// application whose visualizations are examined.
        /// </summary>
        private IMetaObjectStub _mosVisuManager;

        #endregion
    }
}
