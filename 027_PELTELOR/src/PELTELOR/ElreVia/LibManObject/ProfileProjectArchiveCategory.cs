/*
 * Works out which library profile placeholders a project archive should carry, and writes or reads
 * them as archive items. GetArchiveItemIds first gathers the lowercased ids of every loaded
 * library or compiled-library project. It then asks CollectPlaceholders about each device object
 * in the project, plus once with no device. A placeholder is kept when its profile resolution
 * names one of those loaded libraries. SaveArchiveItem exports the single profile entry behind an
 * id, and ExtractArchiveItem imports one, asking the notify handler how to handle a clash.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.LibManObject
{
	[TypeGuid("{AC6D1E35-07F7-433f-83E9-CC687D41A74D}")]
	public class ProfileProjectArchiveCategory : IProjectArchiveCategory
	{

		#region IProjectArchiveCategory Members

		public string Name
		{
			get { return Strings.ProfileProjectArchiveCategoryName; }
		}

		public string Description
		{
			get { return Strings.ProfileProjectArchiveCategoryDescription; }
		}

		public bool SelectByDefault
		{
			get { return true; }
		}

		public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
		{
			var loadedLibraries = new LHashSet<string>();
			// Ids are lowercased here so the lookup in CollectPlaceholders, which lowercases its
			// side too, ignores case.
			foreach (var project in SystemInstances.Engine.Projects.Projects)
				if (project.HasAttribute(ProjectAttributes.Library) || project.HasAttribute(ProjectAttributes.CompiledLibrary))
					loadedLibraries.Add(project.Id.ToLowerInvariant());

			// A set, so a placeholder reported by several devices appears once.
			var result = new LHashSet<string>();
			var resolution = new PlaceholderResolution();
			foreach (var objectId in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				var metaData = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectId);
				// Only device objects are loaded and checked, since only they give a device
				// identification for target settings.
				if (typeof(IDeviceObject).IsAssignableFrom(metaData.ObjectType))
				{
					var obj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectId);
					CollectPlaceholders((IDeviceObject)obj.Object, loadedLibraries, result);
				}
			}
			// With no device, settings are null, so placeholders not tied to any device's target
			// settings are gathered as well.
			CollectPlaceholders(null, loadedLibraries, result);
			return result;
		}

		private void CollectPlaceholders(IDeviceObject deviceObject, ISet<string> loadedLibraries, ISet<string> usedPlaceholders)
		{
			var resolution = new PlaceholderResolution();
			ITargetSettings settings = deviceObject != null ? SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification) :  null;
			string[] placeholders = resolution.GetPlaceholderNames(settings);
			foreach (string placeholder in placeholders)
			{
				ILibraryProfileEntry profileEntry = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Resolve(placeholder);
				if (profileEntry != null)
				{
					var resolutionString = profileEntry.Resolution;
					string libName, company;
					AbstractVersion version;
					// When the resolution parses as a display name, it is rebuilt as "libName,
					// version (company)" to match the project id form; otherwise the raw
					// resolution string is compared.
					if (Common.ParseDisplayName(profileEntry.Resolution, out libName, out version, out company))
						resolutionString = $"{libName}, {version} ({company})";
					// Placeholders whose resolved library is not loaded as a library project are
					// dropped.
					if (loadedLibraries.Contains(resolutionString.ToLowerInvariant()))
						usedPlaceholders.Add(placeholder);
				}
			}
		}

		public string GetArchiveItemDisplayName(string stArchiveItemId)
		{
			return stArchiveItemId;
		}

		public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
		{
			// Exports only the entry the id resolves to, as a one-element array.
			var mgr = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr;
			var entry = mgr.Resolve(stArchiveItemId);
			mgr.Export(stream, new[] { entry });
		}

		public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
		{
			// Stays true if the import never calls the delegate.
			var bResult = true;
			((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Import(stream, delegate (ILibraryProfileEntry existingEntry, ILibraryProfileEntry newEntry)
			 {
				 // Yes and No both keep the result true; any other answer turns it false, and that
				 // false is what ExtractArchiveItem returns.
				 switch (notifyHandler.PromptOverwrite(stArchiveItemId, null))
				 {
					 case PromptOverwriteResult.Yes:
						 bResult = true;
						 return true;
					 case PromptOverwriteResult.No:
						 bResult = true;
						 return false;
					 default:
						 bResult = false;
						 return false;
				 }
			 });
			return bResult;
		}

		/// <summary>
		/// Nothing is left to do here, because each item is imported as it is extracted.
		/// </summary>
		public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
		{
		}

		#endregion
	}
}
