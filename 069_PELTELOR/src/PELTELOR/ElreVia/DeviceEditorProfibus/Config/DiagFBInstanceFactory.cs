/*
 * Works out which diagnostic function block name and library item belong to a Profibus DP slave
 * connector. FBInstanceDiagnosis climbs from the slave to the nearest DP master whose driver lists
 * required libraries. It then checks a cache keyed by project handle, master object GUID and
 * connector ID. On a miss, TryFindDiagFB3 resolves the master's required library, placeholder
 * first and then by display key, and GetLibManItem turns it into an item through the library
 * managers below the application. ReInit must set the project handle and application first,
 * because GetLibManagers reads both.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;

using System.Diagnostics;



namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    /// <summary>
    /// Diag-FB Factory
    /// </summary>
    [TypeGuid("{17340BAF-53EC-4783-AC3E-F31322B86E5B}")]
    class DiagFBInstanceFactory : IFbInstanceFactory
    {
        /// <summary>
        /// Decides whether a library manager item stands for one required library, holding the
        /// loader, the required-library entry and its resolved managed library so that Match needs
        /// only the item.
        /// </summary>
        class LibMatch
        {
            #region private data

            private ILibraryLoader4 libLoader;
            private IRequiredLib reqLib;
            private IManagedLibrary managedLib;

            #endregion // private data


            internal LibMatch(ILibraryLoader4 libLoader, IRequiredLib reqLib, IManagedLibrary managedLib)
            {
                this.libLoader = libLoader;
                this.reqLib = reqLib;
                this.managedLib = managedLib;
            }

            /// <summary>
            /// With a placeholder, a placeholder item matches on "#" plus the placeholder name,
            /// e.g. placeholder "DiagPH" matches item "#diagph". A plain item matches on the
            /// managed library's display name, and both comparisons ignore case. Without a
            /// placeholder, the parsed name, vendor and version must all equal the required entry
            /// exactly.
            /// </summary>
            public bool Match(ILibManItem libItem)
            {
                IRequiredLib3 reqLib3 = reqLib as IRequiredLib3;

                if( ( reqLib3 != null ) && !string.IsNullOrEmpty( reqLib3.PlaceHolderLib ) )
                {
                    IPlaceholderLibManItem placeHolderLibManItem = libItem as IPlaceholderLibManItem;

                    // A placeholder item whose name differs does not fall back to the display-name
                    // comparison; the method ends with false.
                    if( placeHolderLibManItem != null )
                    {
                        if( string.Compare( placeHolderLibManItem.Name, "#" + reqLib3.PlaceHolderLib, StringComparison.OrdinalIgnoreCase ) == 0 )
                        {
                            return true;
                        }
                    }
                    else if( ( managedLib != null ) && ( string.Compare( libItem.Name, managedLib.DisplayName, StringComparison.OrdinalIgnoreCase ) == 0 ) )
                    {
                        return true;
                    }
                }
                else
                {
                    string libName;
                    string libVersionStr;
                    string libVendor;
                    // An item name the loader cannot split into name, version and vendor matches
                    // nothing.
                    if (libLoader.ParseDisplayName(libItem.Name, out libName, out libVersionStr, out libVendor))
                    {
#pragma warning disable 219 // variable assigned but never used
                        Version libVersion = new Version(libVersionStr);
#pragma warning restore
                        if ((reqLib.LibName == libName) && (reqLib.Vendor == libVendor) && (reqLib.Version == libVersionStr))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cache entry: the master connector key (project handle, master object GUID, connector ID)
        /// and the FB name and library item found for it.
        /// </summary>
        class DiagInstanceFB
        {
            internal int projectHandle;
            internal Guid masterGuid;
            internal int connectorID;
            internal string diagFBName;
            internal ILibManItem libItem;
        }


        #region private data

        /// <summary>
        /// Application object whose direct sub-objects are searched for library managers; set by
        /// ReInit and emptied by CleanUp.
        /// </summary>
        private Guid appGuid = Guid.Empty;
        private int nProjectHandle;
        /// <summary>
        /// Component type GUIDs handed to ComponentManager.CreateInstance to obtain the managed
        /// library manager and the placeholder resolver.
        /// </summary>
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
        private static readonly Guid GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");
        /// <summary>
        /// Static, so one manager created on first use by ManagedLibraryMgr serves every factory
        /// instance.
        /// </summary>
        private static PELTELOR.ElreVia.LibManObject.IManagedLibraryManager s_managedLibraryMgr = null;

        /// <summary>
        /// Results kept across FBInstanceDiagnosis calls until ReInit or CleanUp clears them;
        /// slaves under the same master share one entry.
        /// </summary>
        private List<DiagInstanceFB> instances = new List<DiagInstanceFB>();
        /// <summary>
        /// Device GUIDs whose language model is refreshed, and then dropped, when
        /// AfterLazyLibraryLoadEvent runs.
        /// </summary>
        private List<Guid> unresolvedDevices = new List<Guid>();

        #endregion // private data


        #region implement IFbInstanceFactory

        /// <summary>
        /// Clears the cache because its entries may belong to a previous project or application.
        /// </summary>
        public void ReInit(int nProjectHandle, Guid appGuid)
        {
            this.nProjectHandle = nProjectHandle;
            this.appGuid = appGuid;
            instances.Clear();
        }


        /// <summary>
        /// Clean-up cached data
        /// </summary>
        public void CleanUp()
        {
            // nProjectHandle keeps its value; only the application and the cache are reset.
            appGuid = Guid.Empty;
            instances.Clear();
        }


        /// <summary>
        /// Updates the language model of the unresolved devices after a lazy library load
        /// </summary>
        private void AfterLazyLibraryLoadEvent(object sender, EventArgs e)
        {
            // An exception on any device stops the loop and is reported once. The finally block
            // still clears the pending list and detaches the handler, so one subscription triggers
            // at most one update pass.
            try
            {
                foreach (Guid deviceGuid in unresolvedDevices)
                {
                    // Engines that do not implement IEngine2 are skipped without a message.
                    IEngine2 engine = Core.SystemInstances.Engine as IEngine2;
                    if (engine != null)
                        engine.UpdateLanguageModel(nProjectHandle, deviceGuid);
                }
            }
            catch (Exception x)
            {
                Core.SystemInstances.Engine.MessageService.Error("Error creating Diag-FB:\n" + x.Message);
            }
            finally
            {
                unresolvedDevices.Clear();
                if (Core.SystemInstances.LanguageModelMgr is ILanguageModelManager10)
                    (Core.SystemInstances.LanguageModelMgr as ILanguageModelManager10).AfterLazyLibraryLoad -= new EventHandler(AfterLazyLibraryLoadEvent);
            }
        }

        static IManagedLibraryManager ManagedLibraryMgr
        {
            get
            {
                if( s_managedLibraryMgr == null )
                {
                    s_managedLibraryMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance( GUID_MANAGEDLIBRARYMANAGER );
                }

                return s_managedLibraryMgr;
            }
        }

        /// <summary>
        /// With a placeholder name, the method walks from the given provider up through its
        /// parents. The first device with target settings that yields replacement text decides the
        /// lookup, and that lookup's result is returned even if it is null. Without a placeholder,
        /// or when no ancestor yields text, the library is looked up by its name, version and
        /// vendor.
        /// </summary>
        private static IManagedLibrary ResolveRequiredLib( PELTELOR.ElreVia.DeviceObject.IIoProvider ioProvider, PELTELOR.ElreVia.DeviceObject.IRequiredLib lib )
        {
            PELTELOR.ElreVia.DeviceObject.IIoProvider hostProvider = ioProvider;
            string strLibTitle = lib.LibName;
            string version = lib.Version;
            string vendor = lib.Vendor;

            string strPlaceholderName = string.Empty;
            PELTELOR.ElreVia.DeviceObject.IRequiredLib3 lib3 = lib as PELTELOR.ElreVia.DeviceObject.IRequiredLib3;
            if( ( lib3 != null ) && !string.IsNullOrEmpty( lib3.PlaceHolderLib ) ) {
                strPlaceholderName = lib3.PlaceHolderLib;

            }

            if( strPlaceholderName != string.Empty ) {
                ILibraryPlaceholderResolution libraryPlaceholderResolution = ComponentManager.Singleton.CreateInstance( GUID_PLACEHOLDERRESOLUTION ) as ILibraryPlaceholderResolution;

                for( ; hostProvider != null; hostProvider = hostProvider.Parent ) {
                    IMetaObject hostProviderMetaObject = hostProvider.GetMetaObject();

                    if( ( hostProviderMetaObject != null ) && ( hostProviderMetaObject.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject ) ) {
                        PELTELOR.ElreVia.DeviceObject.IDeviceObject hostDeviceObject = (PELTELOR.ElreVia.DeviceObject.IDeviceObject)hostProviderMetaObject.Object;

                        IDeviceIdentification devIdentification = null;

                        // The identification without simulation is preferred where the device
                        // object offers it.
                        if( hostDeviceObject is PELTELOR.ElreVia.DeviceObject.IDeviceObject5 ) {
                            devIdentification = ( hostDeviceObject as PELTELOR.ElreVia.DeviceObject.IDeviceObject5 ).DeviceIdentificationNoSimulation;
                        }
                        else {
                            devIdentification = hostDeviceObject.DeviceIdentification;
                        }


                        if( !( devIdentification is IModuleIdentification ) ) // only DeviceIdentifications but not ModuleIdentifications are supported by "GetTargetSettingsById"
                        {
                            ITargetSettings targetSettings = Core.SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById( devIdentification );
                            if( targetSettings != null ) {
                                string realRequiredLibText = null;

                                // When the resolver component is unavailable, only the
                                // target-settings fallback below is tried.
                                if( libraryPlaceholderResolution != null ) {
                                    string displayName = string.Format( "{0}, {1} ({2})", strLibTitle, version, vendor );
                                    string error = null;

                                    realRequiredLibText = libraryPlaceholderResolution.ResolvePlaceholder( targetSettings, strPlaceholderName, displayName, out error );
                                }

                                if( string.IsNullOrEmpty( realRequiredLibText ) ) // fall back trying to find placeholder lib in settings
                                {
                                    // For placeholder "DiagPH" the key read is
                                    // library-management\placeholder-libraries\DiagPH; an absent
                                    // key yields null and the walk continues with the parent
                                    // provider.
                                    string key = string.Format( @"library-management\placeholder-libraries\{0}", strPlaceholderName );
                                    realRequiredLibText = targetSettings.GetStringValue( key, null );
                                }

                                if( !string.IsNullOrEmpty( realRequiredLibText ) ) {
                                    return ManagedLibraryMgr.FindLibrary( realRequiredLibText, out IManagedLibraryRepository repository );
                                }
                            }
                        }
                    }
                }
            }

            string keyref = string.Format( "{0}, {1} ({2})", strLibTitle, version, vendor );

            IManagedLibraryRepository rep = null;
            return ManagedLibraryMgr.FindLibrary( keyref, out rep );
        }


        /// <summary>
        /// Ermittelt den Namen des Diag-FB-Instanz aus der Device-Beschreibung
        /// </summary>
        /// <param name="ioProvider"></param>
        /// <returns></returns>
        public string FBInstanceDiagnosis(IMetaObject mo, IIoProvider ioProvider, out ILibManItem outlibItem)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Only DP slave connectors get a name; every other provider returns an empty name and
            // a null library item.
            if (ioProvider.TypeId == ModuleTypeIds.DpSlave)
            {
                if (ioProvider is IConnector)
                {
                    IConnector con = ioProvider as IConnector;

                    IConnector masterCon = GetPBMasterConnector(con);
                    if (masterCon != null)
                    {
                        IIoProvider ioProv = masterCon as IIoProvider;
                        IMetaObject mobj = ioProv.GetMetaObject();

                        // Linear search over the cached entries; all three key parts must match.
                        foreach (DiagInstanceFB fb in instances)
                        {
                            if ((fb.connectorID == masterCon.ConnectorId) 
                                && (fb.masterGuid == mobj.ObjectGuid)
                                && (fb.projectHandle == mobj.ProjectHandle))
                            {
                                outlibItem = fb.libItem;
                                return fb.diagFBName;
                            }
                        }

                        string diagFBName = string.Empty;
                        ILibManItem libItem = null;

                        // TryFindDiagFB3 can report success with an empty name and a null item.
                        // That result is cached too, so later slaves of the same master receive it
                        // without another lookup.
                        if (TryFindDiagFB3(masterCon as IConnector2, out diagFBName, out libItem))
                        {
                            DiagInstanceFB fb = new DiagInstanceFB();
                            fb.connectorID = masterCon.ConnectorId;
                            fb.masterGuid = mobj.ObjectGuid;
                            fb.projectHandle = mobj.ProjectHandle;
                            fb.diagFBName = diagFBName;
                            fb.libItem = libItem;
                            instances.Add(fb);

                            outlibItem = fb.libItem;
                            return fb.diagFBName;
                        }
                    }
                }

                // The elapsed time is logged only on the path that returns no name, and
                // Debug.WriteLine writes only in debug builds.
                stopWatch.Stop();

                System.Diagnostics.Debug.WriteLine("Elapsed time: {0}", stopWatch.Elapsed);
            }

            outlibItem = null;
            return string.Empty;
        }

        //--------------------------------------------------------
        // V3.3 - Tactic

        private bool TryFindDiagFB3(IConnector2 masterCon, out string diagFBName, out ILibManItem outlibItem )
        {
            // Only the first required library is examined. If it resolves, its library item and
            // the parameter text are returned with true; if it does not, false is returned. A
            // driver that lacks IDriverInfo8, or whose list is empty, yields true with empty
            // outputs.
            IDriverInfo8 driverInfo = masterCon.DriverInfo as IDriverInfo8;
            if (driverInfo != null)
            {
                // seems to be a 3.2 device, so try to find diag-function-block
                IRequiredLibsList reqLibs = driverInfo.RequiredLibs;
                foreach (IRequiredLib requiredLib in reqLibs)
                {
                    // resolve library
                    IManagedLibrary managedLib = ResolveRequiredLib( masterCon as IIoProvider, requiredLib);
                    if (managedLib != null)
                    {
                        // get diag-name parameter
                        outlibItem = GetLibManItem(managedLib);

                        // The value of host parameter 262144 becomes the FB name; a missing
                        // parameter gives an empty name but still counts as success.
                        IParameter param = masterCon.HostParameterSet.GetParameter(262144L);
                        if (param != null)
                        {
                            diagFBName = param.Value;
                        }
                        else
                        {
                            diagFBName = string.Empty;
                        }
                        return true;
                    }
                    else
                    {
                        outlibItem = null;
                        diagFBName = string.Empty;
                        return false;
                    }
                }
            }
            outlibItem = null;
            diagFBName = string.Empty;
            return true;
        }


        /// <summary>
        /// ILibManItem-Scan
        /// </summary>
        /// <param name="managedLib"></param>
        /// <returns></returns>
        private ILibManItem GetLibManItem(IManagedLibrary managedLib)
        {
            // Returns the first item any library manager below the application can create for the
            // managed library, or null when none can.
            foreach ( ILibManObject libMgr in GetLibManagers( nProjectHandle, appGuid ) )
            {
                ILibManItem libItem = libMgr.CreateManagedLibManItem(managedLib);
                if (libItem != null)
                    return libItem;
            }
            return null;
        }

        /// <summary>
        /// True only when the signature's interfaces include both IDEVICE and IPBSLAVEDIAG,
        /// compared by exact, case-sensitive name.
        /// </summary>
        private bool CheckSlaveDiagFB(ILanguageModelManager4 lmm, ISignature signature)
        {
            ISignature2[] signatures = lmm.GetInterfaceSignatures(signature as ISignature2) as ISignature2[];
            bool hasDevice = false;
            bool hasDiag = false;
            foreach (ISignature2 sig in signatures)
            {
                if (sig.Name == "IDEVICE")
                    hasDevice = true;
                else if (sig.Name == "IPBSLAVEDIAG")
                    hasDiag = true;
            }
            if (hasDevice)
            {
                return hasDiag;
            }
            return false;
        }

        #endregion // implement IFbInstanceFactory



        /// <summary>
        /// Yields lazily and checks each stub's type first, so only library manager objects among
        /// the application's direct sub-objects are opened for reading.
        /// </summary>
        private IEnumerable<ILibManObject> GetLibManagers( Int32 projectHandle, Guid appGuid )
        {
            IMetaObjectStub appObjectStub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, appGuid);
            Guid[] objectGuids = appObjectStub.SubObjectGuids;

            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub subObjectStub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
                if (typeof(ILibManObject).IsAssignableFrom(subObjectStub.ObjectType))
                {
                    IMetaObject subMetaObj = Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, objectGuid);
                    yield return subMetaObj.Object as ILibManObject;
                }
            }
        }


        /// <summary>
        /// Climbs past DP slaves to the nearest DP master whose driver has required libraries.
        /// Masters without such a driver are passed over, and any other module type ends the search
        /// with null.
        /// </summary>
        private IRequiredLibsList GetPBMasterRequiredLibs(IConnector con)
        {
            IConnector2 parent = GetParentConnector(con) as IConnector2;
            while (parent != null)
            {
                if (parent.ModuleType == ModuleTypeIds.DpMaster)
                {
                    IDriverInfo8 drv = parent.DriverInfo as IDriverInfo8;
                    if ((drv != null) && (drv.RequiredLibs != null))
                    {
                        return drv.RequiredLibs;
                    }
                    else
                    {
                        parent = GetParentConnector(parent) as IConnector2;
                    }
                }
                else if (parent.ModuleType == ModuleTypeIds.DpSlave)
                {
                    parent = GetParentConnector(parent) as IConnector2;
                }
                else
                    break; // not found
            }
            return null;
        }

        /// <summary>
        /// Same climb as GetPBMasterRequiredLibs, but returns the master connector itself, whose ID
        /// and object serve as the cache key.
        /// </summary>
        private IConnector GetPBMasterConnector(IConnector con)
        {
            IConnector2 parent = GetParentConnector(con) as IConnector2;
            while (parent != null)
            {
                if (parent.ModuleType == ModuleTypeIds.DpMaster)
                {
                    IDriverInfo8 drv = parent.DriverInfo as IDriverInfo8;
                    if ((drv != null) && (drv.RequiredLibs != null))
                    {
                        return parent;
                    }
                    else
                    {
                        parent = GetParentConnector(parent) as IConnector2;
                    }
                }
                else if (parent.ModuleType == ModuleTypeIds.DpSlave)
                {
                    parent = GetParentConnector(parent) as IConnector2;
                }
                else
                    break; // not found
            }
            return null;
        }

        /// <summary>
        /// Get the parent connector
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        private IConnector GetParentConnector(IConnector connector)
        {
            // Moves a module iterator one level up and returns the parent as a connector through
            // an editor helper, disposing both. Returns null at the root or when the parent node
            // is not a connector.
            IConnector5 con = connector as IConnector5;
            using (IIoModuleIterator it = con.CreateModuleIterator())
            {
                if (it.MoveToParent() && it.Current.IsConnector)
                {
                    using (IIoModuleEditorHelper ioHelper = it.Current.CreateEditorHelper())
                    {
                        return ioHelper.GetConnector(false);
                    }
                }
            }
            return null;
        }

    }
}
