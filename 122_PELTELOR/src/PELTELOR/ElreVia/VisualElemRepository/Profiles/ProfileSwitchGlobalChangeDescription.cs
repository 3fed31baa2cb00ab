/*
 * Describes a profile-switch change applied either to a whole visualization or to the library
 * manager object, depending on the updater type passed in. The base Execute uses that type to
 * choose between the library and visualization overloads. Each override here asks the matching
 * provider for an updater, keyed by name and change version, and calls it once on the whole
 * object.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{A5BD48C3-0D17-41b5-B164-5FC6AD2B96B7}")]
	public class ProfileSwitchGlobalChangeDescription : ProfileSwitchChangeDescriptionBase {

		public ProfileSwitchGlobalChangeDescription() {
		}

		/// <summary>
		/// Unlike the element description, the caller chooses the type here: UpdateLibraries routes
		/// to the library overrides and UpdateVisualization to the visualization ones.
		/// </summary>
		public ProfileSwitchGlobalChangeDescription(string stName, string stLibTitle, string stLibCompany, Version v, ProfileSwitchUpdaterType type)
			: base(stName, stLibTitle, stLibCompany, v, type) {
		}

		protected override void ExecuteToNewerVersion(IVisualizationUpdaterProvider provider, IVisualObject vo) {
			IVisualizationUpdater updater = Updater(provider);
			updater.ChangeToNewerVersion(vo);
		}

		protected override void ExecuteToOlderVersion(IVisualizationUpdaterProvider provider, IVisualObject vo) {
			IVisualizationUpdater updater = Updater(provider);
			updater.ChangeToOlderVersion(vo);
		}

		protected override void ExecuteToNewerVersion(ILibrariesUpdaterProvider provider, LibManObject.ILibManObject lmo) {
			ILibrariesUpdater updater = Updater(provider);
			updater.ChangeToNewerVersion(lmo);
		}

		protected override void ExecuteToOlderVersion(ILibrariesUpdaterProvider provider, LibManObject.ILibManObject lmo) {
			ILibrariesUpdater updater = Updater(provider);
			updater.ChangeToOlderVersion(lmo);
		}

		/// <summary>
		/// Both Updater overloads turn a null result into UpdaterInstanceNotCreatedException naming
		/// the key and version, so the overrides never receive a null updater.
		/// </summary>
		private IVisualizationUpdater Updater(IVisualizationUpdaterProvider provider) {
			IVisualizationUpdater updater = provider.CreateVisualizationUpdater(UpdaterKey, ChangeVersion);
			if (updater == null)
				throw new UpdaterInstanceNotCreatedException(string.Format(Strings.UpdaterInstanceNotCreated_Pattern, UpdaterKey, ChangeVersion));
			return updater;
		}

		private ILibrariesUpdater Updater(ILibrariesUpdaterProvider provider) {
			ILibrariesUpdater updater = provider.CreateUpdater(UpdaterKey, ChangeVersion);
			if (updater == null)
				throw new UpdaterInstanceNotCreatedException(string.Format(Strings.UpdaterInstanceNotCreated_Pattern, UpdaterKey, ChangeVersion));
			return updater;
		}

	}
}
