/*
 * Resolves visualization library placeholders from the active visualization profile. When no
 * primary project is open, it uses the newest profile instead. Placeholders not found in the
 * profile are looked up in the active extensions. Before any lookup, a per-project cache decides
 * whether the primary project uses the integrated visualization; if so, every placeholder resolves
 * to an empty string. The cache is keyed by project handle. Object manager events for
 * visualization client objects mark it invalid, and switching the primary project drops the old
 * project's entry. The constructor subscribes to these events, so the object manager and engine
 * must exist before the first instance is made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	internal class VisuActiveProfileResolver : ILibraryPlaceholderResolution3
	{
		internal VisuActiveProfileResolver()
		{
			// Both services are used right below to subscribe to events, so they must already be
			// registered.
			Debug.Assert(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName));
			Debug.Assert(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName));

			SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectAdding);
			SystemInstances.ObjectMgr.ObjectModifying += new ObjectEventHandler(OnObjectModifying);
			SystemInstances.ObjectMgr.ObjectRemoving += new ObjectCancelEventHandler(OnObjectRemoving);

			// to re-evaluate profile after reassigning
			SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnBeforePrimaryProjectSwitched);
		}

		// forget cache at end of project
		private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			// The next query for that handle then creates a fresh cache that recomputes the mode.
			if (oldProject != null)
				_dictVisuModeCaches.Remove(oldProject.Handle);
		}

		private void OnObjectModifying(object sender, ObjectEventArgs e)
		{
			IMetaObjectStub mosChanged = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);

			// retest only on changes that are transported into the compiler
			if (typeof(IVisualizationClientObject).IsAssignableFrom(mosChanged.ObjectType))
				InvalidateCache(e.ProjectHandle);
		}

		private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			Debug.Assert(mos != null);
			// retest only on changes that are transported into the compiler
			if (typeof(IVisualizationClientObject).IsAssignableFrom(mos.ObjectType))
				InvalidateCache(e.ProjectHandle);
		}

		private void OnObjectAdding(object sender, ObjectAddingEventArgs e)
		{
			if (e.Object != null && e.Object is IVisualizationClientObject)
				InvalidateCache(e.ProjectHandle);
		}

		/// <summary>
		/// Lazily computes and keeps one project's visualization mode; Invalidate clears the valid
		/// flag, and the next read of UseIntegratedVisu recomputes it.
		/// </summary>
		private class VisualizationModeCache
		{
			private int _projectHandle;
			private bool _cacheValid = false;
			private bool _cachedUseIntegratedVisu;

			public VisualizationModeCache(int iProjectHandle)
			{
				_projectHandle = iProjectHandle;
			}

			public bool UseIntegratedVisu
			{
				get 
				{ 
					// A valid flag means a previous CheckVisualizationMode or SetVisuMode call
					// already stored the answer.
					if(_cacheValid)
						return _cachedUseIntegratedVisu;

					CheckVisualizationMode();
					return _cachedUseIntegratedVisu;
				}
			}

			private void CheckVisualizationMode()
			{
				IVisualInformationService infoSvc = GetInformationServiceIf();
				// The service is not available when installing or using a patch or when using compiler < 3.3.2.0
				if (infoSvc == null || Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 2, 0))
				{
					SetVisuMode(true); // enough evidence for target visu
					return;
				}

				bool applicationFound = false;
				// The first application that has a visual manager sub-object, and that the service
				// reports as not using the integrated visualization, decides target visu at once.
				foreach (Guid guid in PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetAllObjects(_projectHandle))
				{
					IMetaObjectStub mos = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_projectHandle, guid);
					if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						applicationFound = true;
						if (ContainsVisualization(mos) && !infoSvc.UsesIntegratedVisualization(_projectHandle, guid))
						{
							SetVisuMode(true); // enough evidence for target visu
							return;
						}
					}
				}
				// Integrated visu requires at least one application and a project that is not a
				// library. For example, a project with one application whose visu is integrated
				// reaches SetVisuMode(false), and UseIntegratedVisu becomes true.
				if (applicationFound && !IsProjectLibrary)
					SetVisuMode(false);		// enough evidence for integrated visu
				else
					SetVisuMode(true);		// assume compatibility with compiler < 3.3.2.0		
			}
			
			private bool IsProjectLibrary
			{
				get
				{
					IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_projectHandle);
					// ToLowerInvariant makes the check case-insensitive, so "X.LIBRARY" also
					// counts as a library.
					return Path.GetExtension(proj.Path).ToLowerInvariant() == ".library";
				}
			}

			private bool ContainsVisualization(IMetaObjectStub mos)
			{
				Debug.Assert(mos != null);
				if(mos == null)
					throw new ArgumentNullException("mos");

				// Only direct sub-objects of the application are inspected.
				foreach (Guid guid in mos.SubObjectGuids)
				{
					IMetaObjectStub mosSubObj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guid);
					if (typeof(IVisualManagerObject).IsAssignableFrom(mosSubObj.ObjectType))
						return true;
				}
				return false;
			}

			private void SetVisuMode(bool bTargetVisu)
			{
				_cacheValid = true;
				// The parameter means target visu, and the stored flag means integrated visu,
				// hence the negation.
				_cachedUseIntegratedVisu = ! bTargetVisu;
			}

			private IVisualInformationService GetInformationServiceIf()
			{
				try
				{
					// Any exception while creating the service is treated as the service being
					// unavailable.
					return (IVisualInformationService)ComponentManager.Singleton.CreateInstance(Guids.VisualInformationService);
				}
				catch
				{
					return null;
				}
			}

			public void Invalidate()
			{
				_cacheValid = false;
			}

		} // class VisualizationModeCache

		private void InvalidateCache(int iProjectHandle)
		{
			// Invalidating creates the cache if absent, so an event for a project not yet queried
			// still adds an entry.
			VisualizationModeCache cache = GetOrCreateCache(iProjectHandle);
			Debug.Assert(cache != null);
			cache.Invalidate();
		}

		private VisualizationModeCache GetOrCreateCache(int iProjectHandle)
		{
			VisualizationModeCache cache;
			if(_dictVisuModeCaches.TryGetValue(iProjectHandle, out cache))
				return cache;

			cache = new VisualizationModeCache(iProjectHandle);
			_dictVisuModeCaches.Add(iProjectHandle, cache);
			return cache;
		}
		
		/// <summary>
		/// One cache per project handle; entries are created on demand and removed only when the
		/// primary project switches away.
		/// </summary>
		private Dictionary<int, VisualizationModeCache> _dictVisuModeCaches = new Dictionary<int, VisualizationModeCache>();

		#region ILibraryPlaceholderResolution3 Members
		public string ResolvePlaceholder(ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			string stResolutionInfo;
			bool bHasBeenRedirected;
			// Delegates with an empty application Guid and no redirection; the extra out values
			// are discarded.
			return ResolvePlaceholder(tarset, Guid.Empty, stPlaceholderName, stDefaultLibrary, false, out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected);
		}

		public string[] GetPlaceholderNames(ITargetSettings tarset)
		{
			// Used as a set, because several libraries, for example differing only in version, can
			// share one placeholder name.
			Dictionary<string, string> dict = new Dictionary<string, string>();
			VisualizationProfile profile = null;
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
				profile = VisualProfileManager.Singleton._ActiveProfile;
			else
				profile = (VisualizationProfile)VisualProfileManager.Singleton.FindNewestProfile();

			if (profile != null)
			{
				// Only the profile's own libraries are listed; active extensions are not, unlike
				// in ResolvePlaceholder.
				foreach (SingleLibraryInformation sli in profile.ProfileInfo.Libraries._Libraries)
				{
					if (!string.IsNullOrEmpty(sli.PlaceholderName))
						dict[sli.PlaceholderName] = sli.PlaceholderName;
				}
			}
			return new List<string>(dict.Keys).ToArray();
		}

		public string ResolvePlaceholder(ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected)
		{
			stDefaultNamespace = string.Empty;
			stResolutionInfo = null;
			bHasBeenRedirected = false;
			
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				VisualizationModeCache cache = GetOrCreateCache(SystemInstances.Engine.Projects.PrimaryProject.Handle);
				Debug.Assert(cache != null);
				// Returns an empty string here, which is distinct from the null returned when no
				// library matches.
				if (cache.UseIntegratedVisu)
					return string.Empty;
			}

			VisualizationProfile profile = null;
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
				profile = (VisualizationProfile)VisualProfileManager.Singleton._ActiveProfile;
			else
				profile = (VisualizationProfile)VisualProfileManager.Singleton.FindNewestProfile();
			// This should NOT happen!
			if (profile == null)
				return null;

			// The first case-insensitive match in the profile wins, and extensions are searched
			// only if the profile has none. So a placeholder defined in both the profile and an
			// extension resolves to the profile's library.
			foreach(SingleLibraryInformation sli in profile.ProfileInfo.Libraries._Libraries)
			{
				if(sli.PlaceholderName.Equals(stPlaceholderName, StringComparison.OrdinalIgnoreCase))
				{
					stDefaultNamespace = Utilities.GetLibraryDefaultNamespace(sli.DisplayName);
					stResolutionInfo = Strings.ResolutionInfoActiveVisuProfile;
					return sli.DisplayName;
				}
			}

			IVisualizationProfileManager5 pm5 = VisualProfileManager.Singleton;
			if (pm5 != null && pm5.ActiveExtensions != null)
				foreach (IVisualizationProfile prof in pm5.ActiveExtensions)
				{
					// Every active extension must be a VisualizationExtension, or this cast throws
					// InvalidCastException.
					VisualizationExtension ext = (VisualizationExtension)prof;
					foreach (SingleLibraryInformation sli in ext.ProfileInfo.Libraries._Libraries)
					{
						if (sli.PlaceholderName.Equals(stPlaceholderName, StringComparison.OrdinalIgnoreCase))
						{
							stDefaultNamespace = Utilities.GetLibraryDefaultNamespace(sli.DisplayName);
							stResolutionInfo = Strings.ResolutionInfoActiveVisuProfile;
							return sli.DisplayName;
						}
					}
				}

			// Null means neither the profile nor any active extension defines the placeholder.
			return null;
		}

		#endregion
	} // class VisuActiveProfileResolver
}
