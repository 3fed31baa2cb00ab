/*
 * Works out and remembers a license state for packages, their plug-ins and their libraries.
 * GetLicenseState walks a package's plug-ins and libraries and keeps the highest enum value
 * returned by the per-item lookups. Plug-in lookups read CodeMeter codes from the plug-in cache's
 * LicenseProtectionData; library lookups find the library through a managed library manager
 * created from a fixed GUID and ask it for its required codes. Both then query a CodeMeter dongle.
 * Results go into one static dictionary guarded by a lock on that dictionary, where plug-ins are
 * keyed by "guid_version" and libraries by display name, and they stay there until ResetCache
 * swaps in a new dictionary.
 */
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PackageManagement;
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.LibManObject;


namespace PELTELOR.ElreVia.PackageManagementUI
{
    /// <summary>
    /// Temporarily cache for CodeMeter license dongle infos. The cache is useful to get the same
    /// license infos until the next host restart.
    /// </summary>
    internal class LicenseInfoCache
    {
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// Numeric order matters because GetLicenseState keeps the largest value:
        /// NoLicenseInfoAvailable -2, Unlicensed -1, Active 0, Inactive 1, Missing 2, Error 3.
        /// </summary>
        public enum LicenseInfo : int
        {
            NoLicenseInfoAvailable = -2,
            Unlicensed,
            Active,
            Inactive,
            Missing,
            Error
        }

        /// <summary>
        /// Static, so every caller shares the same cached states whatever instance they use.
        /// </summary>
        private static IDictionary<string, LicenseInfo> s_LicenseInfoDictionary = new Dictionary<string, LicenseInfo>();
        private static LicenseInfoCache s_instance = null;

        private LicenseInfoCache()
        {

        }

        /// <summary>
        /// Creates the single instance on first call; later calls return the same object.
        /// </summary>
        public static LicenseInfoCache Instance()
        {
            if (s_instance == null)
            {
                s_instance = new LicenseInfoCache();
            }

            return s_instance;
        }

        public LicenseInfo GetLicenseState(IPackageInstallationInfo2 packageInfo)
        {
            LicenseInfo currentState = LicenseInfo.NoLicenseInfoAvailable; // Default value: 'no license needed'.
            LicenseInfo newState;

            // A package with no plug-ins and no libraries keeps the default. With one Active
            // plug-in (0) and one Missing library (2), the result is Missing.
            foreach (IPluginInfo pi in packageInfo.PluginInfos)
            {
                newState = GetPluginLicenseInfo(pi.PluginGuid, pi.PluginVersion);
                if (newState > currentState)
                {
                    // Update currentState if new state is greater than current state
                    currentState = newState;
                }
            }

            foreach (ILibraryInfo li in packageInfo.LibraryInfos)
            {
                newState = GetLibraryLicenseInfo(li.DisplayName);
                if (newState > currentState)
                {
                    // Update currentState if new state is greater than current state
                    currentState = newState;
                }
            }

            return (currentState);
        }

        public LicenseInfo GetPluginLicenseInfo(System.Guid plugInGuid, System.Version plugInVersion)
        {
            lock (s_LicenseInfoDictionary)
            {
                // Each plug-in version gets its own entry, so two versions of the same GUID are
                // looked up and cached separately.
                string key = plugInGuid.ToString() + "_" + plugInVersion.ToString();
                if (s_LicenseInfoDictionary.ContainsKey(key) == false)
                {
                    PlugInName pluginName = new PlugInName(plugInGuid, plugInVersion);

                    PlugInInformation plugInInformation = null;
                    // Starts as Missing; every path below assigns its own value before the result
                    // is cached.
                    LicenseInfo result = LicenseInfo.Missing;
                    try
                    {
                        plugInInformation = ComponentManager.Singleton.PlugInCache.GetPlugInInformationFromCacheFile(pluginName);
                    }
                    catch (Exception)
                    {
                        result = LicenseInfo.Error;
                    }

                    // LicenseProtectionData is read as [0] "CodeMeter", [1] company code, [2]
                    // product code, with optional flags from index 5 onward. Indices 3 and 4 are
                    // not read here.
                    if (plugInInformation != null && plugInInformation.LicenseProtectionData != null &&
                        plugInInformation.LicenseProtectionData.Length > 0 && plugInInformation.LicenseProtectionData[0] == "CodeMeter")
                    {
                        try
                        {
                            // A short array or non-numeric text throws inside this try, and the
                            // catch records Missing.
                            uint companyCode = uint.Parse(plugInInformation.LicenseProtectionData[1]);
                            uint productCode = uint.Parse(plugInInformation.LicenseProtectionData[2]);
                            bool allowNetwork = false;
                            // Any entry equal to "AllowNetwork" from index 5 onward lets the
                            // dongle search include network dongles.
                            for (int IDataDes = 5; IDataDes < plugInInformation.LicenseProtectionData.Length; IDataDes++)
                            {
                                if (plugInInformation.LicenseProtectionData[IDataDes].Equals("AllowNetwork"))
                                {
                                    allowNetwork = true;
                                }
                            }

                            // The dongle is disposed when the using block ends, even after the
                            // early break.
                            using (CodeMeterDongle codeMeterDongle = CodeMeterDongle.FindByProductCode(companyCode, productCode, allowNetwork))
                            {
                                if (codeMeterDongle != null)
                                {
                                    // A found dongle counts as Active unless one of its license
                                    // entries has the same product code. The first such entry
                                    // decides the state.
                                    result = LicenseInfo.Active;

                                    foreach (CodeMeterLicenseInfo licenseInfo in codeMeterDongle.GetLicenses(companyCode))
                                    {
                                        if (licenseInfo.ProductCode == productCode)
                                        {
                                            result = ConvertToLicenseInfo(licenseInfo.State);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            result = LicenseInfo.Missing;
                        }
                    }
                    else
                    {
                        result = LicenseInfo.Unlicensed;
                    }

                    // Error and Missing results are cached too, so a dongle plugged in later is
                    // not seen until ResetCache runs.
                    s_LicenseInfoDictionary.Add(key, result);
                    return (result);
                }
                else
                {
                    return (s_LicenseInfoDictionary[key]);
                }
            }
        }


        public LicenseInfo GetLibraryLicenseInfo(string dislpayName)
        {
            lock (s_LicenseInfoDictionary)
            {
                if (!s_LicenseInfoDictionary.ContainsKey(dislpayName))
                {
                    // If the manager cannot be created, this returns Error without caching, so the
                    // next call tries again.
                    IManagedLibraryManager libraryManager = ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER) as IManagedLibraryManager;
                    if (libraryManager == null)
                        return LicenseInfo.Error;

                    IManagedLibraryRepository repository;
                    IManagedLibrary managedLibrary = null;
                    LicenseInfo result = LicenseInfo.Missing;
                    try
                    {
                        managedLibrary = libraryManager.FindLibrary(dislpayName, out repository);
                    }
                    catch (Exception)
                    {
                        result = LicenseInfo.Error;
                    }
                    if (managedLibrary == null)
                    {
                        result = LicenseInfo.Error;
                    }

                    uint companyCode;
                    uint productCode;
                    // Only IManagedLibrary3 can report required codes; when the library is of
                    // another type or reports none, the library is treated as Unlicensed.
                    if ((managedLibrary is IManagedLibrary3) && ((IManagedLibrary3)managedLibrary).GetRequiredLicenseInfo(out companyCode, out productCode))
                    {
                        try
                        {
                            // Network dongles are never searched for libraries, unlike plug-ins
                            // with the AllowNetwork flag.
                            using (CodeMeterDongle codeMeterDongle = CodeMeterDongle.FindByProductCode(companyCode, productCode, false))
                            {
                                if (codeMeterDongle != null)
                                {
                                    // With no break, the last matching entry wins. If no dongle is
                                    // found or no entry matches, the result stays Missing, whereas
                                    // a plug-in with a found dongle defaults to Active.
                                    foreach (CodeMeterLicenseInfo licenseInfo in codeMeterDongle.GetLicenses(companyCode))
                                    {
                                        if (licenseInfo.ProductCode == productCode)
                                        {
                                            result = ConvertToLicenseInfo(licenseInfo.State);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            result = LicenseInfo.Missing;
                        }
                    }
                    else
                    {
                        // no license info
                        result = LicenseInfo.Unlicensed;
                    }

                    // Shares the dictionary with plug-in keys; a display name is stored as given.
                    s_LicenseInfoDictionary.Add(dislpayName, result);
                    return (result);
                }
                else
                {
                    return (s_LicenseInfoDictionary[dislpayName]);
                }
            }
        }

        /// <summary>
        /// Replacing the dictionary rather than clearing it makes every later lookup query the
        /// plug-in cache, library manager and dongles again.
        /// </summary>
        public void ResetCache()
        {
            lock (s_LicenseInfoDictionary)
            {
                s_LicenseInfoDictionary = new Dictionary<string, LicenseInfo>();
            }
        }

        /// <summary>
        /// Any LicenseState other than Active, Inactive or Missing maps to Error, the highest rank.
        /// </summary>
        private LicenseInfo ConvertToLicenseInfo(LicenseState licenseState)
        {
            switch (licenseState)
            {
                case LicenseState.Active:
                    return LicenseInfo.Active;
                case LicenseState.Inactive:
                    return LicenseInfo.Inactive;
                case LicenseState.Missing:
                    return LicenseInfo.Missing;
                default:
                    return LicenseInfo.Error;
            }
        }
    }
}
