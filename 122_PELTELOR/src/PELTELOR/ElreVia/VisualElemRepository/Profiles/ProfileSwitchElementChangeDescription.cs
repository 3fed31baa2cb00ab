/*
 * Describes a profile-switch change that targets elements of one type inside visualizations. The
 * base class resolves the library's updater provider and calls one of the two overrides here. Each
 * override asks that provider for an element updater and hands it every matching element of the
 * visualization. The element type is also appended to the compatibility string, so descriptions
 * that differ only in element type produce different update ids.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {
	[TypeGuid("{AEC47205-0567-48ab-8480-1E6D3C217E12}")]
	[StorageVersion("3.3.0.0")]
	public class ProfileSwitchElementChangeDescription : ProfileSwitchChangeDescriptionBase {
		/// <summary>
		/// Element type name, compared case-insensitively with each element's TypeName; the
		/// constructor rejects null but accepts an empty string.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ElementType")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		private string _stElementType;

		public ProfileSwitchElementChangeDescription() {
		}

		public ProfileSwitchElementChangeDescription(string stName, string stLibTitle, string stLibCompany, Version v,
				string stAffectedElementType)
			: base(stName, stLibTitle, stLibCompany, v, ProfileSwitchUpdaterType.UpdateVisualization) {
			if (stAffectedElementType == null)
				throw new ArgumentNullException("stAffectedElementType");
			_stElementType = stAffectedElementType;
		}

		/// <summary>
		/// The updater is created before the loop, so a missing updater throws even when the
		/// visualization holds no element of this type. Each match is passed the project handle and
		/// object guid of the visualization rather than the visualization object itself.
		/// </summary>
		protected override void ExecuteToNewerVersion(IVisualizationUpdaterProvider provider, IVisualObject vo) {
			IVisualizationElementUpdater updater = Updater(provider);
			foreach (IVisualElem elem in vo.VisualElemList) {
				if (elem.TypeName.Equals(_stElementType, StringComparison.OrdinalIgnoreCase)) {
					updater.ChangeToNewerVersion(((IObject)vo).MetaObject.ProjectHandle, ((IObject)vo).MetaObject.ObjectGuid, elem);
				}
			}
		}

		protected override void ExecuteToOlderVersion(IVisualizationUpdaterProvider provider, IVisualObject vo) {
			IVisualizationElementUpdater updater = Updater(provider);
			foreach (IVisualElem elem in vo.VisualElemList) {
				if (elem.TypeName.Equals(_stElementType, StringComparison.OrdinalIgnoreCase)) {
					updater.ChangeToOlderVersion(((IObject)vo).MetaObject.ProjectHandle, ((IObject)vo).MetaObject.ObjectGuid, elem);
				}
			}
		}

		public override string CompatibilityRelevantInfo {
			get {
				return base.CompatibilityRelevantInfo + "," + _stElementType;
			}
		}

		/// <summary>
		/// A null result from the provider becomes UpdaterInstanceNotCreatedException naming the
		/// key and version; the base Execute then wraps it in AutomaticVisuUpdateFailedException.
		/// </summary>
		private IVisualizationElementUpdater Updater(IVisualizationUpdaterProvider provider) {
			IVisualizationElementUpdater updater = provider.CreateElementUpdater(this.UpdaterKey, _stElementType, this.ChangeVersion);
			if (updater == null)
				throw new UpdaterInstanceNotCreatedException(string.Format(Strings.UpdaterInstanceNotCreated_Pattern, UpdaterKey, ChangeVersion));
			return updater;
		}
	}
}
