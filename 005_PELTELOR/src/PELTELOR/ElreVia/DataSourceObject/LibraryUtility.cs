using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// This class provides functionality for allow to add driver or data server libraries to an application
    /// </summary>
    public static class LibraryUtility
    {
        /// <summary>
        /// Tries the insert driver library.
        /// </summary>
        /// <param name="nProjectHandle">project handle</param>
        /// <param name="gdApplication">guid of the application</param>
        /// <param name="stPlaceholder">placeholder for the 3.4 case</param>
        /// <param name="stDefaultDisplayName">library display name for the 3.3 case</param>
        public static bool TryToInsertDriverLibrary(int nProjectHandle, Guid gdApplication, string stPlaceholder, string stDefaultDisplayName)
        {
            // Null arguments are rejected before the try block in TryLoadLibrary, so they surface
            // as ArgumentNullException rather than as a false result.
            return TryLoadLibrary(nProjectHandle, gdApplication, stPlaceholder, stDefaultDisplayName);
        }

        /// <summary>
        /// Tries to insert data server library.
        /// </summary>
        /// <param name="nProjectHandle">project handle</param>
        /// <param name="gdApplication">guid of the application</param>
        public static bool TryToInsertDataServerLibrary(int nProjectHandle, Guid gdApplication)
        {
            return TryLoadLibrary(nProjectHandle, gdApplication, "DataServer", Common.DataServerLibraryToUse);
        }

        /// <summary>
        /// Returns false when no loader of the required interface level exists or when reading
        /// references or loading throws. Returns true when the library was already referenced or
        /// has been added.
        /// </summary>
        private static bool TryLoadLibrary(int nProjectHandle, Guid gdApplication, string stPlaceholder, string stDefaultDisplayName)
        {
            if (stPlaceholder == null)
            {
                throw new ArgumentNullException("stPlaceholder");
            }
            if (stDefaultDisplayName == null)
            {
                throw new ArgumentNullException("stDefaultDisplayName");
            }
            try
            {
                // The instance is registered under the ILibraryLoader name but must also implement
                // ILibraryLoader6. Otherwise the as-cast yields null and the call reports false.
                ILibraryLoader6 loader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader6;
                if (null != loader)
                {
                    LoadLibrary(loader, nProjectHandle, gdApplication, stPlaceholder, stDefaultDisplayName);
                    return true;
                }                
                return false;
            }
            catch
            {
                // Any failure while reading references or loading is swallowed and reported as
                // false.
                return false;
            }
        }

        private static void LoadLibrary(ILibraryLoader6 loader, int nProjectHandle, Guid gdApplication, string stPlaceholderToLoad, string stDefaultDisplayNameToLoad)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            if (stDefaultDisplayNameToLoad == null)
            {
                throw new ArgumentNullException("stsLibsToLoad");
            } 

            // Project-level references (empty guid) and, for a real application, the application's
            // own references are both searched. A library already present in either scope is
            // therefore not added again.
            List<string> libs = new List<string>();
            libs.AddRange(loader.GetReferencedLibraries(nProjectHandle, Guid.Empty, null, null));
            if (gdApplication != Guid.Empty)
            {
                libs.AddRange(loader.GetReferencedLibraries(nProjectHandle, gdApplication, null, null));
            }
            string stFound = FindCorrelatingLibIf(loader, stDefaultDisplayNameToLoad, libs);
            if (null == stFound)
            {
                // From compiler 3.4 on, the library is added through its placeholder, with the
                // display name as its default resolution. Older versions load the system library
                // directly by display name.
                if (CompilerVersions.GE_V34 && stPlaceholderToLoad != null)
                {
                    loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultDisplayNameToLoad, nProjectHandle, gdApplication, Guid.Empty, true);
                    return;
                }
                loader.LoadSystemLibrary(stDefaultDisplayNameToLoad, nProjectHandle, gdApplication);
            }
        }

        /// <summary>
        /// Search for 'stLibToLoad' in 'stsCurrenLibs'. Only the library names of both are used for the comparison
        /// </summary>
        /// <param name="loader">loader</param>
        /// <param name="stLibtoLoad">display name of library to be loaded</param>
        /// <param name="stsCurrentLibs">libraries already loaded</param>
        /// <returns>corresponding library already loaded, null if not found</returns>
        private static string FindCorrelatingLibIf(ILibraryLoader3 loader, string stLibtoLoad, IEnumerable<string> stsCurrentLibs)
        {
            Debug.Assert(loader != null);
            Debug.Assert(stLibtoLoad != null);
            Debug.Assert(stsCurrentLibs != null);
            string stName, stCompany, stVersion;
            // A display name that cannot be parsed counts as not loaded, so the caller goes on to
            // load it.
            if (!loader.ParseDisplayName(stLibtoLoad, out stName, out stCompany, out stVersion))
            {
                return null;
            }
            string stInterName, stInterCompany, stInterVersion;
            foreach (string stCurrent in stsCurrentLibs)
            {
                if (loader.ParseDisplayName(stCurrent, out stInterName, out stInterCompany, out stInterVersion))
                {
                    // Company is ignored: the same name and version from another company counts as
                    // already loaded. Entries whose display name cannot be parsed are skipped.
                    if (stInterVersion == stVersion && stInterName == stName)
                        return stCurrent;
                }
            }
            return null;
        }

    }
}
