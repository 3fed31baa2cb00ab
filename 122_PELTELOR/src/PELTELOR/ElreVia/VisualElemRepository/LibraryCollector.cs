namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows.Forms;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Device;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.TargetSettings;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.RepositoryElementsResolver;

	/// <summary>
	///	Helper class to collect all libraries that are needed.
	/// </summary>
	internal abstract class LibraryCollector {

		//---------------------------------------------------------//
		// Public Functions

		/// <summary>
		///	Collect all libraries that contain visual elements.
		/// </summary>
		/// <param name="bOnlyRecentVersions">
		///	true if only the most recent versions of the libraries should
		///	be returned, otherwise false.
		/// </param>
		/// <returns>
		///	All libraries that contain visual elements.
		/// </returns>
		public static IManagedLibrary[] CollectVisualElementLibraries(bool bOnlyRecentVersions)
		{
			return CollectVisualElementLibraries(Common.ManagedLibraryManager.GetAllLibraries(true), bOnlyRecentVersions);
		}

		/// <summary>
		///	Collect all libraries that contain visual elements from a given set 
		///	of libraries.
		/// </summary>
		/// <returns>
		///	All libraries that contain visual elements.
		/// </returns>
		/// <param name="libsToLoad">
		///	Libraries from which to select the ones with visual elements.
		/// </param>
		/// <param name="bOnlyRecentVersions">
		///	true if only the most recent versions of the libraries should
		///	be returned, otherwise false.
		/// </param>
		/// <returns>
		///	All libraries that contain visual elements.
		/// </returns>
		public static IManagedLibrary[] CollectVisualElementLibraries(IManagedLibrary[] libsToLoad, bool bOnlyRecentVersions)
		{
			ArrayList alLibs = new ArrayList();
			foreach (IManagedLibrary lib in libsToLoad)
			{
				// Matched against the values of ProjectInfo, not its keys.
				if (lib.ProjectInfo.ContainsValue("VisuElements"))
				{
					alLibs.Add(lib);
				}
			}

			IManagedLibrary[] retVal = new IManagedLibrary[alLibs.Count];
			alLibs.CopyTo(retVal);
			if (bOnlyRecentVersions)
			{
				return GetRecentLibVersions(retVal);
			}
			return retVal;
		}

		/// <summary>
		///	Collect all libraries that are dependent by the given libary list.
		/// </summary>
		/// <param name="libsToLoad">
		///	Libraries for which to collect the dependent libs.
		/// </param>
		/// <param name="errors">
		///	Summary of dependency errors that occurred.
		/// </param>
		/// <returns>
		///	All libraries that are dependent by libsToLoad.
		/// </returns>
		public static IManagedLibrary[] CollectDependantLibraries(IManagedLibrary[] libsToLoad, LibraryErrors errors)
		{
			// The overload without errors passes a fresh collector whose contents are never
			// checked.
			if (errors == null)
			{
				throw new ArgumentNullException("errors");
			}

			// Keyed by display name, so a library reached along several paths is collected once.
			Hashtable ht = new Hashtable();
			foreach (IManagedLibrary lib in libsToLoad)
			{
				CollectDependantLibrariesRec(lib, ht, errors);
			}

			IManagedLibrary[] retVal = new IManagedLibrary[ht.Count];
			ht.Values.CopyTo(retVal, 0);

			return retVal;
		}

		/// <summary>
		///	Collect all libraries that are dependent by the given libary list.
		/// </summary>
		/// <param name="libsToLoad">
		///	Libraries for which to collect the dependent libs.
		/// </param>
		/// <returns>
		///	All libraries that are dependent by libsToLoad.
		/// </returns>
		public static IManagedLibrary[] CollectDependantLibraries(IManagedLibrary[] libsToLoad)
		{
			return CollectDependantLibraries(libsToLoad, new LibraryErrors());
		}

		/// <summary>
		///	Determines the display name of the library described by a dependency.
		/// </summary>
		/// <param name="stDep">
		///	Dependency string, either a display name or a placeholder.
		/// </param>
		/// <returns>
		///	The library display name, or null if it could not be resolved.
		/// </returns>
		internal static string LibraryDisplayNameFromDependency(string stDep)
		{
			Debug.Assert(stDep != null);
			// "#Name#guid" goes to the resolver with that GUID, and "#Name" goes to the device
			// resolver. Anything not starting with '#' is returned unchanged as a display name.
			if (stDep.StartsWith("#"))
			{
				string[] parts = stDep.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length >= 2)
				{
					// Parts after the second are ignored. A second part that is not a GUID makes
					// the Guid constructor throw.
					Guid gdResolver = new Guid(parts[1]);
					string stResolved;
					if (gdResolver != Profiles.VisuLibraryResolver.Guid)
					{
						ILibraryPlaceholderResolution resolver = GetResolver(gdResolver);
						if (resolver != null)
						{
							ITargetSettings targetSettings = GetConversionDeviceTargetSettings();
							return resolver.ResolvePlaceholder(targetSettings, parts[0], null, out stResolved);
						}
						// An unknown resolver yields null, which the caller reports as an
						// unresolved placeholder.
						return null;
					}
					return new Profiles.VisuLibraryResolver().ResolvePlaceholder(null, parts[0], null, out stResolved);
				}
				if (parts.Length == 1)
				{
					ITargetSettings targetSettings = GetConversionDeviceTargetSettings();
					if (targetSettings != null)
					{
						ILibraryPlaceholderResolution deviceResolver = (ILibraryPlaceholderResolution)ComponentManager.Singleton.CreateInstance(Guids.DeviceLibraryPlaceholderResolver);
						string stResolved;
						return deviceResolver.ResolvePlaceholder(targetSettings, parts[0], null, out stResolved);
					}
					// Thrown rather than returning null, so it leaves collection directly instead
					// of being gathered in LibraryErrors.
					throw new Exception("VisuCodeConverter device is not installed");
				}
				// Reached for "#" or "##", which split into no parts.
				return null;
			}
			return stDep;
		}

		//---------------------------------------------------------//
		// Private Functions

		private static void CollectDependantLibrariesRec(IManagedLibrary libToAdd, Hashtable ht, LibraryErrors errors)
		{
			if (ht.ContainsKey(libToAdd.DisplayName))
			{
				return;
			}

			// Stored before recursing, so cyclic dependencies end at the ContainsKey check.
			ht[libToAdd.DisplayName] = libToAdd;

			bool bToIgnore;
			bool bUnresolved;
			string stDone;

			foreach (string stDep in libToAdd.Dependencies)
			{
				// Found means recurse. An empty name is skipped. A null name is unresolved. A name
				// with no installed library is reported as missing.
				IManagedLibrary depLib = LibraryFromDependency(stDep, out bToIgnore, out bUnresolved, out stDone);
				if (depLib != null)
				{
					CollectDependantLibrariesRec(depLib, ht, errors);
				}
				else if (!bToIgnore)
				{
					if (bUnresolved)
					{
						errors.AddUnresolvedLibrary(stDep);
					}
					else
					{
						errors.AddMissingLibrary(stDone);
					}
				}
			}
		}

		private static IManagedLibrary LibraryFromDependency(string stDep, out bool bToIgnore, out bool bUnresolved, out string stResolution)
		{
			Debug.Assert(stDep != null);
			stDep = LibraryDisplayNameFromDependency(stDep);
			bToIgnore = false;
			// Starts true, so a null resolution counts as unresolved.
			bUnresolved = true;
			stResolution = null;
			if (stDep == null)
			{
				return null;
			}
			// An empty resolution maps to no library and is skipped without error.
			if (stDep == string.Empty)
			{
				bToIgnore = true;
				return null;
			}
			stResolution = stDep;
			bUnresolved = false;
			return Utilities.FindLibraryByDisplayName(stDep);
		}

		private static ITargetSettings GetConversionDeviceTargetSettings()
		{
			IDeviceResolver deviceResolver = ResolverInstances.DeviceResolver;
			if (deviceResolver != null)
			{
				IDeviceIdentification deviceId = deviceResolver.GetDeviceIdentification("PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.ConverterDevice");
				ITargetSettings targetSettings = deviceId != null ? SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceId) : null;
				return targetSettings;
			}
			return null;
		}

		private static ILibraryPlaceholderResolution GetResolver(Guid gd)
		{
			try
			{
				return (ILibraryPlaceholderResolution)ComponentManager.Singleton.CreateInstance(gd);
			}
			catch
			{
				// Any failure to create the component yields null.
				return null;
			}
		}

		private static IManagedLibrary[] GetRecentLibVersions(IManagedLibrary[] libs)
		{
			List<IManagedLibrary> retVal = new List<IManagedLibrary>();
			retVal.AddRange(libs);

			// After sorting, libraries with the same title and company sit next to each other with
			// the highest version first. Keeping the first of each run keeps the newest. For
			// example, A 1.2, A 1.0, B 3.0 becomes A 1.2, B 3.0.
			retVal.Sort(CompareLibsByNameAndVersion);

			int i = 0;
			while (i < retVal.Count - 1)
			{
				while (i < retVal.Count - 1 && String.Equals(retVal[i].Company, retVal[i+1].Company, StringComparison.OrdinalIgnoreCase) && String.Equals(retVal[i].Title, retVal[i+1].Title, StringComparison.OrdinalIgnoreCase))
				{
					// i stays put while duplicates after it are removed.
					retVal.RemoveAt(i + 1);
				}
				i++;
			}

			return retVal.ToArray();
		}

		private static Int32 CompareLibsByNameAndVersion(IManagedLibrary lib1, IManagedLibrary lib2)
		{
			int i = String.Compare(lib1.Title, lib2.Title, StringComparison.OrdinalIgnoreCase);
			if (i != 0)
			{
				return i;
			}
			i = String.Compare(lib1.Company, lib2.Company, StringComparison.OrdinalIgnoreCase);
			if (i != 0)
			{
				return i;
			}
			// Reversed comparison, so higher versions sort first.
			if (lib1.Version < lib2.Version)
			{
				return 1;
			}
			if (lib1.Version > lib2.Version)
			{
				return -1;
			}
			return 0;
		}
	}
}
