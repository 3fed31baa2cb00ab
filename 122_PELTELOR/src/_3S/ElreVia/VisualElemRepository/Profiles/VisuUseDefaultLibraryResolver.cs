/*
 * Resolves every placeholder to the default library supplied by the caller, ignoring the
 * placeholder name, target settings and any profile; it lists no placeholder names.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	internal class VisuUseDefaultLibraryResolver : ILibraryPlaceholderResolution3
	{
		public string ResolvePlaceholder(ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			string stResolutionInfo;
			bool bHasBeenRedirected;
			return ResolvePlaceholder(tarset, Guid.Empty, stPlaceholderName, stDefaultLibrary, false, out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected);
		}

		public string[] GetPlaceholderNames(ITargetSettings tarset)
		{
			// It keeps no placeholder table, so there is nothing to list.
			return new string[]{};
		}

		public string ResolvePlaceholder(ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected)
		{
			stDefaultNamespace = string.Empty;
			bHasBeenRedirected = false;

			// With no default library, the result is null, with no resolution info and an empty
			// namespace.
			if (stDefaultLibrary == null)
			{
				stResolutionInfo = null;
				return null;
			}

			// The namespace is derived from the default library's display name.
			stDefaultNamespace = Utilities.GetLibraryDefaultNamespace(stDefaultLibrary);
			stResolutionInfo = Strings.ResolutionInfoVisuProfileDefault;
			return stDefaultLibrary;
		}
	}
}
