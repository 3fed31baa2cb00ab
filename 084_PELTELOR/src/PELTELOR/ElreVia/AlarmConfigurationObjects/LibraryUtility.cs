/*
 * Inserts the AlarmManager placeholder library into a project only when no library with the same
 * name and company is already referenced. TryToInsertAlarmManagerLibrary obtains the library
 * loader. LoadLibrary collects the project-wide references and, for a non-empty application GUID,
 * that application's references as well. FindCorrelatingLibIf then matches parsed display names
 * against these references before anything is loaded.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	internal static class LibraryUtility
    {
        private const string AlarmManagerLibraryPlaceholder = "AlarmManager";
        /// <summary>
        /// The loader parses this display name into a name, a version and a company, but only the
        /// name and company take part in the match.
        /// </summary>
        private const string AlarmManagerLibraryDefaultResolution = "AlarmManager, 3.4.2.0 (System)";

        public static bool TryToInsertAlarmManagerLibrary(int nProjectHandle, Guid gdApplication)
        {
            bool bAlarmManagerLibraryInserted = false;
            try
            {
                // When the system instance is not an ILibraryLoader6, the method returns false
                // without loading anything. Any exception from the lookup or the load is swallowed
                // and likewise yields false.
                ILibraryLoader6 iLibMan = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader6;
                if (null != iLibMan)
                {
					LoadLibrary(iLibMan, nProjectHandle, gdApplication, AlarmManagerLibraryPlaceholder, AlarmManagerLibraryDefaultResolution);
                    // Also set to true when the library was already referenced and nothing new was
                    // loaded.
                    bAlarmManagerLibraryInserted = true;
                }
            }
            catch {/*ignore*/}
            return bAlarmManagerLibraryInserted;
        }

		private static void LoadLibrary(ILibraryLoader6 loader, int nProjectHandle, Guid gdApplication, string stPlaceholderToLoad, string stDefaultResolutionDisplayNameToLoad)
		{
			List<string> currentlyReferencedLibs = new List<string>();
			// Guid.Empty asks for the project-wide references; an application's own references are
			// added only when a real application GUID is given.
			currentlyReferencedLibs.AddRange(loader.GetReferencedLibraries(nProjectHandle, Guid.Empty, null, null));
			if (Guid.Empty != gdApplication)
			{
				currentlyReferencedLibs.AddRange(loader.GetReferencedLibraries(nProjectHandle, gdApplication, null, null));
			}

			string stLoadedLibDefaultResolution = FindCorrelatingLibIf(loader, stDefaultResolutionDisplayNameToLoad, currentlyReferencedLibs);
			if (null == stLoadedLibDefaultResolution)
			{
				// The caller above always passes a placeholder; a null placeholder would instead
				// load the display name as a plain system library.
				if (null == stPlaceholderToLoad)
				{
					loader.LoadSystemLibrary(stDefaultResolutionDisplayNameToLoad, nProjectHandle, gdApplication);
				}
				else
				{
					loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultResolutionDisplayNameToLoad, nProjectHandle, gdApplication, Guid.Empty, true);
				}
			}
		}

		private static string FindCorrelatingLibIf(ILibraryLoader3 loader, string stLibtoLoad, IEnumerable<string> stsCurrentLibs)
		{
			string stLibToLoadName;
			string stLibToLoadVersion;
			string stLibToLoadCompany;
			string stRetVal = null;
			// When the requested display name cannot be parsed, null is returned, so LoadLibrary
			// goes on and loads the library.
			if (loader.ParseDisplayName(stLibtoLoad, out stLibToLoadName, out stLibToLoadVersion, out stLibToLoadCompany))
			{
                foreach (string stCurrentLib in stsCurrentLibs)
				{
					string stCurLibName;
					string stCurLibVersion;
					string stCurLibCompany;
					if (loader.ParseDisplayName(stCurrentLib, out stCurLibName, out stCurLibVersion, out stCurLibCompany))
					{
						// The version is ignored, so a referenced library with the same name and
						// company but another version counts as a match, and its display name is
						// returned.
						if (stCurLibCompany == stLibToLoadCompany && stCurLibName == stLibToLoadName)
						{
							stRetVal = stCurrentLib;
							break;
						}
					}
				}
			}
			return stRetVal;
		}
	}
}
