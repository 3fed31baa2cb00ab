/*
 * Answers whether the target behind the primary project's active application supports an online
 * feature, keeping one cached flag per feature in static fields. The first OnlineFeatureSupported
 * call registers for primary-project switches and object modifications; a switch subscribes to the
 * new project's active-application changes, and each of those events re-reads the target settings
 * through UpdateFeatureSupport and ReadTargetSettings. Until a read succeeds every feature reports
 * supported. OnlineApplicationFeatureSupported bypasses the cache and reads settings for one given
 * application. Modifying a device object also clears or simplifies existing breakpoints when that
 * target does not support them.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// This static class is the "glue" between the online manager and the core.
    /// It can be used by the editors etc to check if a feature, such as source download or boot application 
    /// is supported by the target.
    /// 
    /// To get a reference to this value provider, you can use the following code:
    /// 
    /// IComponentManager componentManager = _workbench.ComponentManager;
    /// IPlugInCache plugInCache = componentManager.PlugInCache;
    /// IList typeList = plugInCache.GetTypesFast(typeof(IOnlineFeatureSupportValueProvider).FullName, VersionConstraint.VERSION_3_4);
    /// foreach (Guid iComponentID in typeList)
    /// {
    ///		 IOnlineFeatureSupportValueProvider _featureProvider = componentManager.CreateInstance(iComponentID) as IOnlineFeatureSupportValueProvider;
    /// 	_featureProvider.OnlineFeatureSupported...
    /// }
    /// </summary>
    public static class OnlineDeviceFeatureSupportProvider
    {
        /// <summary>
        /// Registration happens only when both the engine and the object manager system instances
        /// exist; otherwise _bEventsRegistered stays false and the next OnlineFeatureSupported call
        /// tries again.
        /// </summary>
        private static void AttachToEvents()
        {
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
            {
                SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
                SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);

                _bEventsRegistered = true;
            }
        }

        /// <summary>
        /// OnlineFeatureSupported provides the information, if the connected target device supports this feature.
        /// For reading the information from the current target, this function provides consistent results only if
        /// there is an primary project.
        /// </summary>
        /// <param name="feature">The feature for which support shall be determined.</param>
        public static bool OnlineFeatureSupported(OnlineFeatureEnum feature)
        {
            if (!_bEventsRegistered)
            {
                AttachToEvents();
            }

            // _bMakeThemAllVisible starts true and is set again whenever UpdateFeatureSupport
            // fails, so before target settings have been read successfully every feature,
            // including cycle-independent monitoring, reports true.
            if (_bMakeThemAllVisible)
            {
                return true;
            }

            // Each listed feature maps to its cached flag; any enum value without its own case
            // returns the unrestricted-mode flag.
            switch (feature)
            {
                case OnlineFeatureEnum.OnlineChange:
                    return _bOnlineChange;
                case OnlineFeatureEnum.SourceDownload:
                    return _bSourceDownload;
                case OnlineFeatureEnum.BootApplication:
                    return _bBootApplication;
                case OnlineFeatureEnum.BootApplicationWithOnlineCreate:
                    return _bBootApplicationOnlineCreate;
                case OnlineFeatureEnum.ConnectDevice:
                    return _bConnectDevice;
                case OnlineFeatureEnum.FileTransfer:
                    return _bFileTransfer;
                case OnlineFeatureEnum.ForceVariables:
                    return _bForceVars;
                case OnlineFeatureEnum.WriteVariables:
                    return _bWriteVars;
                case OnlineFeatureEnum.CoreApplicationHandling:
                    return _bCoreApplicationHandling;
                case OnlineFeatureEnum.Breakpoints:
                    return _bBreakpoints;
                case OnlineFeatureEnum.ConditionalBreakpoints:
                    return _bConditionalBps;
                case OnlineFeatureEnum.CycleIndependentMonitoring:
                    return _bCycleIndependentMonitoring;
                default:
                    return _bUnrestrictedMode;
            }
        }



        /// <summary>
        /// Determines if the given application of the primary project's active configuration supports a feature.
        /// This routine is safe to call in all situations and can be used by the editors, e.g. force or change could be
        /// enabled or disabled dependent onthe settings.
        /// </summary>
        /// <param name="feature">The feature for which support shall be determined.</param>
        public static bool OnlineApplicationFeatureSupported(OnlineFeatureEnum feature, IOnlineApplication onlineApplication)
        {
            // With no application or no current project the method skips all lookups and returns
            // true. _project is only checked for null; the handle used below comes from the
            // engine's primary project.
            if (onlineApplication != null && _project != null)
            {
                try
                {
                    int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    IObjectRead readObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, onlineApplication.ApplicationGuid);
                    IOnlineApplicationObject appObj = readObj.Object as IOnlineApplicationObject;
                    if (appObj != null)
                    {
                        DeviceObject.IDeviceObject deviceObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, appObj.DeviceGuid).Object as DeviceObject.IDeviceObject;
                        if (deviceObj != null)
                        {
                            PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings target = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObj.DeviceIdentification);
                            if (target != null)
                            {
                                // Unrestricted mode supplies the default for each feature key
                                // below. Example: a target that sets
                                // only_explicit_features_supported to true and lacks
                                // force_variables_supported gives ForceVariables false, while
                                // without that setting the same missing key gives true.
                                bool unrestricted = !target.GetBoolValue("runtime_features\\only_explicit_features_supported", false);

                                switch (feature)
                                {
                                    case OnlineFeatureEnum.CoreApplicationHandling:
                                        return target.GetBoolValue("runtime_features\\core_application_handling_supported", unrestricted);

                                    case OnlineFeatureEnum.SourceDownload:
                                        return target.GetBoolValue("runtime_features\\source_download_allowed", unrestricted);

                                    case OnlineFeatureEnum.OnlineChange:
                                        return target.GetBoolValue("runtime_features\\online_change_supported", unrestricted);

                                    case OnlineFeatureEnum.BootApplication:
                                        return target.GetBoolValue("runtime_features\\boot_application_supported", unrestricted);

                                    case OnlineFeatureEnum.BootApplicationWithOnlineCreate:
                                        return target.GetBoolValue("runtime_features\\boot_application_online_create_supported", unrestricted);

                                    case OnlineFeatureEnum.ForceVariables:
                                        return target.GetBoolValue("runtime_features\\force_variables_supported", unrestricted);

                                    case OnlineFeatureEnum.WriteVariables:
                                        return target.GetBoolValue("runtime_features\\write_variables_supported", unrestricted);

                                    case OnlineFeatureEnum.ConnectDevice:
                                        return target.GetBoolValue("runtime_features\\connect_device_supported", unrestricted);

                                    case OnlineFeatureEnum.FileTransfer:
                                        return target.GetBoolValue("runtime_features\\file_transfer_supported", unrestricted);

                                    case OnlineFeatureEnum.Breakpoints:
                                        return target.GetBoolValue("runtime_features\\breakpoints_supported", unrestricted);

                                    case OnlineFeatureEnum.ConditionalBreakpoints:
                                        return target.GetBoolValue("runtime_features\\conditional_breakpoints_supported", unrestricted);

                                    case OnlineFeatureEnum.CycleIndependentMonitoring:
                                        // Cycle-independent monitoring defaults to false whatever
                                        // the unrestricted mode.
                                        return target.GetBoolValue("runtime_features\\cycle_independent_monitoring_supported", false);

                                    default:
                                        return unrestricted; // Warning - this is special!
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Reached whenever the application object, the device object or its target settings
            // cannot be resolved, or a lookup throws, so unresolvable cases report the feature as
            // supported.
            return true;
        }

        /// <summary>
        /// Reacts only to changes in the current project, and only when the changed object is a
        /// device. For other objects, a project mismatch or a swallowed exception, breakpoints are
        /// left untouched.
        /// </summary>
        private static void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            if (_project != null && e.ProjectHandle == _project.Handle)
            {
                try
                {
                    IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                    if (meta != null && typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(meta.ObjectType))
                    {
                        PELTELOR.ElreVia.DeviceObject.IDeviceObject devObj = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, e.ObjectGuid).Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
                        if (devObj != null)
                        {
                            bool bpSupported = true;
                            bool conditionalsSupported = true;
                            // For the active device the whole feature cache is refreshed first and
                            // its breakpoint flags are used; if the target settings are null,
                            // ReadTargetSettings leaves the cache as it was and the previously
                            // cached values decide.
                            if (e.ObjectGuid == _activeDeviceGuid)
                            {
                                ReadTargetSettings(SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devObj.DeviceIdentification));
                                bpSupported = _bBreakpoints;
                                conditionalsSupported = _bConditionalBps;
                            }
                            else
                            {
                                PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings target = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devObj.DeviceIdentification);
                                if (target == null)
                                {
                                    return;
                                }
                                // For a device that is not active, missing keys default to true
                                // here, not to the unrestricted mode, and the cache is not
                                // changed.
                                bpSupported = target.GetBoolValue("runtime_features\\breakpoints_supported", true);
                                conditionalsSupported = target.GetBoolValue("runtime_features\\conditional_breakpoints_supported", true);
                            }

                            if (!bpSupported || !conditionalsSupported)
                            {
                                // Without a breakpoint manager system instance nothing is cleared
                                // even when support is missing.
                                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Breakpoints.IBPManager).FullName))
                                {
                                    PELTELOR.ElreVia.Breakpoints.IBPManager _bpMgr =
                                                    (PELTELOR.ElreVia.Breakpoints.IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Breakpoints.IBPManager).FullName);

                                    // Breakpoints of every application under the device are
                                    // gathered first and then processed in a second pass.
                                    LList<PELTELOR.ElreVia.Breakpoints.IBP> bpList = new LList<PELTELOR.ElreVia.Breakpoints.IBP>();
                                    foreach (Guid appGuid in GetApplicationGuids(devObj.MetaObject))
                                    {
                                        bpList.AddRange(_bpMgr.GetBreakpoints(appGuid));
                                    }

                                    foreach (PELTELOR.ElreVia.Breakpoints.IBP bp in bpList)
                                    {
                                        // No breakpoint support removes every gathered breakpoint;
                                        // only missing conditional support keeps the positions
                                        // instead.
                                        if (!bpSupported)
                                        {
                                            _bpMgr.ClearBreakpoint(bp);
                                        }
                                        else if (!conditionalsSupported)
                                        {
                                            _bpMgr.ClearBreakpoint(bp);
                                            // The replacement keeps application, project, object,
                                            // position and instance path but passes a null
                                            // condition, HitCountCondition.Disabled and a count of
                                            // 0, dropping any condition; this happens to every
                                            // breakpoint, whether or not it had one.
                                            PELTELOR.ElreVia.Breakpoints.IBP newBP = _bpMgr.CreateBreakpoint(bp.ApplicationGuid, bp.ProjectHandle, bp.ObjectGuid, bp.Position,
                                                bp.InstancePath, null, HitCountCondition.Disabled, 0);
                                            _bpMgr.SetBreakpoint(newBP);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// A null project is ignored and the cache keeps its current values.
        /// </summary>
        private static void OnActiveApplicationChanged(IProject project)
        {
            if (project != null)
            {
                _project = project;
                UpdateFeatureSupport();
            }
        }

        /// <summary>
        /// The old project is unsubscribed before the new one is subscribed, so only one project's
        /// active-application changes update the cache. A null new project leaves both _project and
        /// its subscription unchanged.
        /// </summary>
        private static void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if (newProject != null) // use newProject instead of oldProject to handle ActiveApplicationHandling if first project is opened
            {
                if (_project != null)
                {
                    _project.ActiveApplicationChanged -= OnActiveApplicationChanged;
                }
                _project = newProject;
                _project.ActiveApplicationChanged += OnActiveApplicationChanged;
                UpdateFeatureSupport();
            }
        }

        /// <summary>
        /// Collects the GUIDs of application objects below a device by first picking its PLC logic
        /// sub-object and then walking all of that object's descendants.
        /// </summary>
        private static LList<Guid> GetApplicationGuids(IMetaObject topLevelDeviceMeta)
        {
            LList<Guid> appGuidList = new LList<Guid>();
            IMetaObjectStub plcLogicMeta = null;
            foreach (Guid subGuid in topLevelDeviceMeta.SubObjectGuids)
            {
                plcLogicMeta = SystemInstances.ObjectMgr.GetMetaObjectStub(topLevelDeviceMeta.ProjectHandle, subGuid);
                if (plcLogicMeta != null && typeof(PELTELOR.ElreVia.PlcLogicObject.IPlcLogicObject).IsAssignableFrom(plcLogicMeta.ObjectType))
                {
                    break;
                }
            }
            // A device with no sub-objects leaves plcLogicMeta null and yields an empty list.
            if (plcLogicMeta == null)
            {
                return appGuidList;
            }

            LList<Guid> guidList = new LList<Guid>();
            foreach (Guid subGuid in plcLogicMeta.SubObjectGuids)
            {
                guidList.Add(subGuid);
            }

            // Walks the tree one level per pass: each pass copies the current level, clears
            // guidList and queues every child found. bLoop turns true only if some node had
            // children. Example: PLC logic → App A → App B: pass one adds A and queues B, pass two
            // adds B and finds no children, so the loop ends with both; applications nested under
            // applications are therefore included.
            bool bLoop = true;
            while (bLoop)
            {
                LList<Guid> originalList = new LList<Guid>(guidList);
                guidList.Clear();
                bLoop = false;
                {
                    IMetaObjectStub plcStub;
                    foreach (Guid subGuid in originalList)
                    {
                        plcStub = SystemInstances.ObjectMgr.GetMetaObjectStub(topLevelDeviceMeta.ProjectHandle, subGuid);
                        // An unresolvable stub is skipped together with its whole subtree.
                        if (plcStub == null)
                            continue;

                        if (plcStub != null && typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(plcStub.ObjectType))
                        {
                            appGuidList.Add(subGuid);
                        }

                        foreach (Guid _subGuid in plcStub.SubObjectGuids)
                        {
                            bLoop = true;
                            guidList.Add(_subGuid);
                        }
                    }
                }
            }
            return appGuidList;
        }

        /// <summary>
        /// Reads unrestricted mode before the other keys because it is their default, then clears
        /// _bMakeThemAllVisible so OnlineFeatureSupported answers from these flags. A null target
        /// changes nothing and returns false.
        /// </summary>
        private static bool ReadTargetSettings(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings target)
        {
            if (target != null)
            {
                _bCycleIndependentMonitoring = target.GetBoolValue("runtime_features\\cycle_independent_monitoring_supported", false);

                _bUnrestrictedMode = !target.GetBoolValue("runtime_features\\only_explicit_features_supported", false);

                _bSourceDownload = target.GetBoolValue("runtime_features\\source_download_allowed", _bUnrestrictedMode);
                _bOnlineChange = target.GetBoolValue("runtime_features\\online_change_supported", _bUnrestrictedMode);
                _bBootApplication = target.GetBoolValue("runtime_features\\boot_application_supported", _bUnrestrictedMode);
                _bBootApplicationOnlineCreate = target.GetBoolValue("runtime_features\\boot_application_online_create_supported", _bUnrestrictedMode);
                _bForceVars = target.GetBoolValue("runtime_features\\force_variables_supported", _bUnrestrictedMode);
                _bWriteVars = target.GetBoolValue("runtime_features\\write_variables_supported", _bUnrestrictedMode);
                _bConnectDevice = target.GetBoolValue("runtime_features\\connect_device_supported", _bUnrestrictedMode);
                _bFileTransfer = target.GetBoolValue("runtime_features\\file_transfer_supported", _bUnrestrictedMode);
                _bCoreApplicationHandling = target.GetBoolValue("runtime_features\\core_application_handling_supported", _bUnrestrictedMode);
                _bBreakpoints = target.GetBoolValue("runtime_features\\breakpoints_supported", _bUnrestrictedMode);
                _bConditionalBps = target.GetBoolValue("runtime_features\\conditional_breakpoints_supported", _bUnrestrictedMode);
                _bMakeThemAllVisible = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves active application, application object and device in turn, records the device
        /// GUID that OnObjectModified compares against, and reloads the cache from that device's
        /// target settings. If any step yields null the cache keeps its values.
        /// </summary>
        public static void UpdateFeatureSupport()
        {
            try
            {
                IOnlineApplication _activeApplication = SystemInstances.OnlineMgr.GetApplication(_project.ActiveApplication);
                if (_activeApplication != null)
                {
                    IOnlineApplicationObject appObj = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _activeApplication.ApplicationGuid).Object as IOnlineApplicationObject;
                    if (appObj != null)
                    {
                        DeviceObject.IDeviceObject devObj = SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, appObj.DeviceGuid).Object as DeviceObject.IDeviceObject;
                        if (devObj != null)
                        {
                            _activeDeviceGuid = appObj.DeviceGuid;
                            ReadTargetSettings(SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devObj.DeviceIdentification));
                        }
                    }
                }
            }
            catch
            {
                // Any exception, for example a null _project before a primary project has been
                // switched to, puts the provider back into report-everything mode until the next
                // successful read.
                _bMakeThemAllVisible = true;
            }
        }

        static bool _bEventsRegistered = false;

        static IProject _project = null;
        /// <summary>
        /// GUID of the device whose settings fill the cache; Guid.Empty until UpdateFeatureSupport
        /// resolves one.
        /// </summary>
        static Guid _activeDeviceGuid = Guid.Empty;

        static bool _bMakeThemAllVisible = true;
        /// <summary>
        /// Starts true, so features without their own case also report supported before settings
        /// are read.
        /// </summary>
        static bool _bUnrestrictedMode = true;

        static bool _bOnlineChange = true;
        static bool _bSourceDownload = true;
        static bool _bBootApplication = true;
        static bool _bBootApplicationOnlineCreate = true;
        static bool _bForceVars = true;
        static bool _bWriteVars = true;
        static bool _bConnectDevice = true;
        static bool _bFileTransfer = true;
        static bool _bCoreApplicationHandling = true;
        static bool _bBreakpoints = true;
        static bool _bConditionalBps = true;
        /// <summary>
        /// The only feature flag that starts false, matching its false default in every settings
        /// read.
        /// </summary>
        static bool _bCycleIndependentMonitoring = false;
    }
}
