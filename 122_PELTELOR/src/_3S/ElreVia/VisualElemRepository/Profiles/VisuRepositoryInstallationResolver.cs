/*
 * Installation-time resolver that holds a case-insensitive map from placeholder name to library
 * display name. DefinePlaceholders fills the map and makes VisuLibraryResolver use this strategy.
 * Reset empties the map, clears the failure state and switches back. During resolution, the last
 * placeholder missing from the map is recorded so the installer can check for failures afterwards.
 * The single instance is obtained through Singleton.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	internal class VisuRepositoryInstallationResolver : ILibraryPlaceholderResolution3
	{
		private static VisuRepositoryInstallationResolver s_Singleton;
		private Dictionary<string, string> _dictPlaceHolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		// internal: register installer access to the singleton
		private VisuRepositoryInstallationResolver()
		{
			// The constructor is private and reached only through Singleton; a second construction
			// throws.
			if (s_Singleton != null)
				throw new InvalidOperationException("There must be only one instance of VisuRepositoryInstallationResolver");
			s_Singleton = this;
		}
	
		public void Reset()
		{
			// Switching back to the previous strategy comes first, then the map and failure state
			// are cleared.
			VisuLibraryResolver.DuringInstallation = false;
			_dictPlaceHolders.Clear();
			_stFailedLib = null;
			_bResolutionFailed = false;
		}

		private bool _bResolutionFailed;

		public bool AnyResolutionFailed
		{
			get { return _bResolutionFailed; }
		}

		private string _stFailedLib;

		public string FailedPlaceholderResolution
		{
			get { return _stFailedLib; }
		}

		// internal: register installer access to the singleton
		public static VisuRepositoryInstallationResolver Singleton
		{
			get
			{
				if (s_Singleton != null)
					return s_Singleton;
				return s_Singleton = new VisuRepositoryInstallationResolver();
			}
		}

		// internal: register installer access to the singleton
		public void DefinePlaceholders(LibraryPlaceholderDefinitions placeHolderDefs)
		{
			if (placeHolderDefs == null)
				throw new ArgumentNullException("placeHolderDefs");
			foreach (LibraryPlaceholderDefinition def in placeHolderDefs)
			{
				// A later definition for the same placeholder, in any letter case, overwrites the
				// earlier resolution but keeps the first key's casing.
				_dictPlaceHolders[def.Placeholder] = def.Resolution;
			}
			// Set only after all definitions have been stored.
			VisuLibraryResolver.DuringInstallation = true;
		}

		#region ILibraryPlaceholderResolution3 Members

		public string ResolvePlaceholder(ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			string stResolutionInfo;
			bool bHasBeenRedirected;
			return ResolvePlaceholder(tarset, Guid.Empty, stPlaceholderName, stDefaultLibrary, false, out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected);
		}

		public string[] GetPlaceholderNames(ITargetSettings tarset)
		{
			// Keys appear in the casing of their first definition.
			return new List<string>(_dictPlaceHolders.Keys).ToArray();
		}

		public string ResolvePlaceholder(ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected)
		{
			stDefaultNamespace = null;
			stResolutionInfo = null;
			bHasBeenRedirected = false;

			LibManObject.ILibraryLoader3 ll = Common.LibraryLoader3;
			// Without the loader the result is null, and no failure is recorded.
			if (ll == null)
				return null;

			// find by placeholder name
			string stRepoResolution;
			if (!_dictPlaceHolders.TryGetValue(stPlaceholderName, out stRepoResolution))
			{
				// The failure flag stays set until Reset, and only the most recent failing
				// placeholder is kept.
				_bResolutionFailed = true;
				_stFailedLib = stPlaceholderName;
				return null;
			}

			string placeholder, version, company;
			// Parsing only validates the display name, and the parts are discarded. An unparsable
			// resolution returns null without being recorded as a failure.
			if(! ll.ParseDisplayName(stRepoResolution, out placeholder, out company, out version))
				return null;
			
			stDefaultNamespace = Utilities.GetLibraryDefaultNamespace(stRepoResolution);
			stResolutionInfo = Strings.ResolutionInfoActiveVisuProfile;
			return stRepoResolution;
		}

		#endregion
	} // class VisuRepositoryInstallationResolver
}
