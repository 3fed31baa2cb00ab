/*
 * Shared helpers for the archive module: counting a sequence, reading the advanced-settings
 * feature flag, and reaching the managed library manager and the device repository. Each service
 * is looked up on first access and cached in a static field. The feature settings manager is
 * fetched only once its system instance is available. Until then EnableAdvancedSettings returns
 * false and retries on the next call. The command category GUID, the persistence GUID and the
 * check-box images are fixed values made when the type is initialised.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Options;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.LibManObject;

    using PELTELOR.ElreVia.ProjectArchive.Properties;

    internal static class Common
    {
        /// <summary>
        /// Uses Count for collections without enumerating, walks any other sequence (a three-item
        /// iterator gives 3), and returns 0 for null.
        /// </summary>
        internal static int EnumerableCount<T>(IEnumerable<T> enumerable)
        {
            if (enumerable is ICollection<T>)
            {
                return ((ICollection<T>)enumerable).Count;
            }

            int nCount = 0;
            if (null != enumerable)
            {
                foreach (T item in enumerable)
                    nCount++;
            }

            return nCount;
        }

        private static IFeatureSettingsManager FeatureSettingsMgr
        {
            get
            {
                // The manager is stored only after it is available, so an early call returns null
                // without caching that null.
                if ((null == s_featureSettingsMgr) && (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName)))
                {
                    s_featureSettingsMgr = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
                }

                return s_featureSettingsMgr;
            }
        }

        public static bool EnableAdvancedSettings
        {
            get
            {
                IFeatureSettingsManager mgr = FeatureSettingsMgr;
                // Reads the "enable-advanced-settings" flag of the "project-archive" feature,
                // defaulting to false when either the manager or the setting is absent.
                return (null != mgr) ? mgr.GetFeatureSettingValue("project-archive", "enable-advanced-settings", false) : false;
            }
        }

        public static IManagedLibraryManager ManagedLibraryMgr
        {
            get
            {
                if (null == s_managedLibraryMgr)
                {
                    // Created through the component manager by GUID on first use and reused
                    // afterwards.
                    s_managedLibraryMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);
                }
                return s_managedLibraryMgr;
            }
        }

        public static IDeviceRepository DeviceRepository
        {
            get
            {
                if (null == s_deviceRepository)
                {
                    // Fetched as a system instance on first use and reused afterwards.
                    s_deviceRepository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
                }
                return s_deviceRepository;
            }
        }

        internal static readonly Guid GUID_FILECOMMANDCATEGORY = new Guid("{933FD0D8-81EA-4955-B480-24146F7DDD40}");
        internal static readonly Guid GUID_PERSISTENCE = new Guid("{0A0C8E65-2576-4a67-AE16-E945C4B9DD75}");
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// Check-box state images converted once from the icon resources.
        /// </summary>
        internal static Image IMAGE_CHECKED = Bitmap.FromHicon(Resources.Checked.Handle);
        internal static Image IMAGE_UNCHECKED = Bitmap.FromHicon(Resources.Unchecked.Handle);
        internal static Image IMAGE_INDETERMINATE = Bitmap.FromHicon(Resources.Indeterminate.Handle);

        private static IFeatureSettingsManager s_featureSettingsMgr;
        private static IManagedLibraryManager s_managedLibraryMgr;
        private static IDeviceRepository s_deviceRepository;
    }
}
