using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    static class LibraryUtility
    {
		/// <summary>
        /// Try to insert the alarm manager library into the project.
        /// </summary>
        /// <param name="nProjectHandle">The project handle.</param>
        /// <param name="gdApplication">The instance path in which the new library should be inserted,
		/// or Guid.Empty if it should be referenced by the project and not by an application.</param>
        public static bool TryToInsertAlarmManagerLibrary(int nProjectHandle, Guid gdApplication)
        {
            bool bSuccess = false;
            // Any exception from lookup or loading is swallowed and reported as false.
            try
            {
                // The cast gives null if the instance does not implement ILibraryLoader6. In that
                // case nothing is loaded and false is returned.
                ILibraryLoader6 iLoader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader6;

                if (iLoader != null)
                {
                    LoadLibrary(iLoader, nProjectHandle, gdApplication, AlarmManagerLibraryPlaceholder, AlarmManagerLibraryDefaultResolution);
                    // True also when a matching library was already referenced and nothing was
                    // loaded.
                    bSuccess = true;
                }
            }
            catch 
            {
                // do nothing here
            }

            return bSuccess;
        }

        /// <summary>
        /// Load a library into specific project.
		/// If the placeholder should be loaded, but is already resolved (to something, not necessarily
		/// this library in the specified version), no library is loaded.
		/// If the placeholder cannot be loaded and the default resolution can be loaded, the default resolution will be loaded.
        /// </summary>
        /// <param name="loader">The ILibraryLoader to load the specific library.</param>
        /// <param name="nProjectHandle">The project handle.</param>
        /// <param name="gdApplication">The instance path in which the new library should be inserted,
        /// or Guid.Empty if it should be referenced by the project and not by an application.</param>
		/// <param name="stPlaceholderToLoad">The placeholder to load, or null if the default resolution should be loaded.</param>
        /// <param name="stDefaultResolutionDisplayNameToLoad">The displayname of the default resolution of the desired library.</param>
        /// <returns>No return value.</returns>     
		private static void LoadLibrary(ILibraryLoader6 loader, int nProjectHandle, Guid gdApplication, string stPlaceholderToLoad, string stDefaultResolutionDisplayNameToLoad)
        {
			// iterate through the libs in the project and check, if the desired library is already in the project
			List<string> stsCurrentlyReferencedLibs = new List<string>();
            // Project-level references are always checked. Application references are added only
            // for a non-empty application Guid, so a match at either level prevents a second load.
            stsCurrentlyReferencedLibs.AddRange(loader.GetReferencedLibraries(nProjectHandle, Guid.Empty, null, null));
            if (Guid.Empty != gdApplication)
            {
                stsCurrentlyReferencedLibs.AddRange(loader.GetReferencedLibraries(nProjectHandle, gdApplication, null, null));
            }

			// The search uses the default resolution's display name, even when a placeholder is
			// given.
			string stLoaded = FindCorrelatingLibIf(loader, stDefaultResolutionDisplayNameToLoad, stsCurrentlyReferencedLibs);

			if (stLoaded == null)
			{
				// A null placeholder loads the default resolution directly as a system library.
				if (stPlaceholderToLoad == null)
					loader.LoadSystemLibrary(stDefaultResolutionDisplayNameToLoad, nProjectHandle, gdApplication);
				else
					loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultResolutionDisplayNameToLoad, nProjectHandle, gdApplication, Guid.Empty, true);
			}
        }

		/// <summary>
		/// Returns the first referenced library whose parsed name, version and namespace equal those of
		/// stLibtoLoad. Entries that cannot be parsed are skipped. Returns null if stLibtoLoad does
		/// not parse or nothing matches.
		/// </summary>
		private static string FindCorrelatingLibIf(ILibraryLoader3 loader, string stLibtoLoad, IEnumerable<string> stsCurrentLibs)
		{
			string stLoaded = null;

			string stLibtoLoadName;
			string stLibtoLoadNamespace;
			string stLibtoLoadVersion;
			if (loader.ParseDisplayName(stLibtoLoad, out stLibtoLoadName, out stLibtoLoadNamespace, out stLibtoLoadVersion))
			{
				foreach (string stCurrent in stsCurrentLibs)
				{
					string stCurrentName;
					string stCurrentNamespace;
					string stCurrentVersion;
					if (loader.ParseDisplayName(stCurrent, out stCurrentName, out stCurrentNamespace, out stCurrentVersion))
					{
						// A null namespace on either side never matches, even when both are null.
						if (   stCurrentVersion   == stLibtoLoadVersion
							&& stCurrentName      == stLibtoLoadName
							&& stCurrentNamespace != null && stLibtoLoadNamespace != null 
							&& stCurrentNamespace == stLibtoLoadNamespace)
						{
							stLoaded = stCurrent;
							break;
						}
					}
				}
			}
			return stLoaded;
		}

		private const string AlarmManagerLibraryPlaceholder = "AlarmManager";
		private const string AlarmManagerLibraryDefaultResolution = "AlarmManager, 3.4.2.0 (System)";
	}

}
