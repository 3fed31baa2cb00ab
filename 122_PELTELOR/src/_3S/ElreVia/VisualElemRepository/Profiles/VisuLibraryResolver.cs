/*
 * Public placeholder resolver that forwards each call to one of three shared strategies. On every
 * call it picks the strategy from two static flags: the default-library resolver, the installation
 * resolver or the active-profile resolver. The strategies are static fields set up during type
 * initialization. So the first use of this type constructs VisuActiveProfileResolver, which
 * subscribes to object manager and engine events. DuringInstallation is switched on by
 * VisuRepositoryInstallationResolver.DefinePlaceholders and off by its Reset.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Components;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// Resolves the visualization library placeholders respecting the active visualization profile.
	/// </summary>
	[TypeGuid("{2717EB6A-DD07-4c66-8D8D-CACEBD7B18AE}")]
	public class VisuLibraryResolver : ILibraryPlaceholderResolution3
	{
		internal static Guid Guid
		{
			get
			{
				// Reads the TypeGuid attribute declared on this class, so index 0 always exists.
				return ((TypeGuidAttribute)(typeof(VisuLibraryResolver).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;
			}
		}

		#region ILibraryPlaceholderResolution3 Members

		public string ResolvePlaceholder(ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			return EffectiveResolution.ResolvePlaceholder(tarset, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace);
		}

		public string ResolvePlaceholder(ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected)
		{
			// Strategies without the extended interface fall back to the basic call, reporting the
			// profile as unknown and no redirection.
			if (EffectiveResolution is ILibraryPlaceholderResolution3)
				return ((ILibraryPlaceholderResolution3)EffectiveResolution).ResolvePlaceholder(tarset, appObjectGuid, stPlaceholderName, stDefaultLibrary, bConsiderRedirection, out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected);
			stResolutionInfo = Strings.ResolutionInfoVisuProfileUnknown;
			bHasBeenRedirected = false;
			return EffectiveResolution.ResolvePlaceholder(tarset, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace);
		}

		public string[] GetPlaceholderNames(ITargetSettings tarset)
		{
			// A strategy without placeholder listing yields an empty array rather than null.
			if (EffectiveResolution is ILibraryPlaceholderResolution2)
				return ((ILibraryPlaceholderResolution2)EffectiveResolution).GetPlaceholderNames(tarset);
			return new string[] { };
		}

		#endregion

		/// <summary>
		/// Creating this resolver subscribes to object manager and engine events, so this type must
		/// first be used after those services exist.
		/// </summary>
		private static ILibraryPlaceholderResolution s_profileResolution = new VisuActiveProfileResolver();
		private static ILibraryPlaceholderResolution s_defaultResolution = new VisuUseDefaultLibraryResolver();
		private static ILibraryPlaceholderResolution s_repositoryInstallationResolution = VisuRepositoryInstallationResolver.Singleton;

		private static bool s_bDuringInstallation = false;
		internal static bool DuringInstallation
		{
			get { return s_bDuringInstallation; }
			set { s_bDuringInstallation = value; }
		}

		private static bool s_bUseDefaultResolution = false;
		internal static bool UseDefaultLibraryResolution
		{
			get { return s_bUseDefaultResolution; }
			set { s_bUseDefaultResolution = value; }
		}

		/// <summary>
		/// Gets the resolution strategy that is effective under the current circumstances.
		/// </summary>
		private ILibraryPlaceholderResolution EffectiveResolution
		{
			get
			{
				// The default flag takes precedence; with both flags set, the default-library
				// resolver is used.
				if (s_bUseDefaultResolution)
					return s_defaultResolution;
				if (s_bDuringInstallation)
					return s_repositoryInstallationResolution;
				return s_profileResolution;
			}
		}
	}
}
