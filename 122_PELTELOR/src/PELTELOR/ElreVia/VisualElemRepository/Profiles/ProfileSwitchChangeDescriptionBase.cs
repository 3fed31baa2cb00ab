using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {
	/// <summary>
	/// ProfileSwitchInformations are vital part of the profile switch process
	/// 
	/// Updaters know how to change a certain visualization when switching between 2 versions.
	/// There are two versions:
	/// * Changing to a newer profile version, e. g. because user edited inside the newer profile
	/// * Changing to an older profile version like when switching to the Target Version or profile switching takes place and the project only contains visualizations compatible with the older profile version.
	/// For each version, it must be known which updater to use. We store this information for each library, as updaters usually are provided by libraries.
	/// 
	/// The necessary updaters are associated with a certain library. As it is most probable, that the library containing the visualoelements also contains the
	/// updatable visualizations, library is the first key to updaters.
	/// 
	/// Additional property is the the Version of the library, in which the visualization/elem has changed. This is necessary, as a profile might contain two different
	/// versions of the same library, and the change might just affect one of them. All visualizations using this library in the other version must be kept untouched.
	/// 
	/// Another property is the name or key of the visualization itself that is marked for changes.
	/// 
	/// All this info is used to find the updater factory and request updaters of a specific type. Then the updaters get called.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{1868FFC9-E4FC-4532-AC06-1E39BB557B69}")]
	public abstract class ProfileSwitchChangeDescriptionBase : GenericObject2 {
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		protected string _stName = null;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LibTitle")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		protected string _stLibraryTitle = null;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LibCompany")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		protected string _stLibraryCompany = null;

		/// <summary>
		/// Not serialized itself; VersionForSerialize stores it as an int array.
		/// </summary>
		private Version _decidingVersion = null;

		/// <summary>
		/// Stored as its int value through UpdaterTypeForSerialize.
		/// </summary>
		private ProfileSwitchUpdaterType _type;

		/// <summary>
		/// Leaves every field unset; they stay null until filled through the serialized members.
		/// </summary>
		protected ProfileSwitchChangeDescriptionBase() {
		}
		
		/// <summary>
		/// Strings must be non-empty and the version non-null; the type is stored unchecked.
		/// </summary>
		protected ProfileSwitchChangeDescriptionBase(string stName, string stLibTitle, string stLibCompany, Version v, ProfileSwitchUpdaterType type) {
			if (stName == null)
				throw new ArgumentNullException("stName");
			if (stName.Length == 0)
				throw new ArgumentException("stName");
			if (stLibTitle == null)
				throw new ArgumentNullException("stLibTitle");
			if (stLibTitle.Length == 0)
				throw new ArgumentException("stLibTitle");
			if (stLibCompany == null)
				throw new ArgumentNullException("stLibCompany");
			if (stLibCompany.Length == 0)
				throw new ArgumentException("stLibCompany");
			if (v == null)
				throw new ArgumentNullException("v");
			_stName = stName;
			_decidingVersion = v;
			_stLibraryTitle = stLibTitle;
			_stLibraryCompany = stLibCompany;
			_type = type;
		}

		public Version ChangeVersion {
			get { return _decidingVersion; }
		}

		public string LibraryTitle {
			get { return _stLibraryTitle; }
		}

		public string LibraryCompany {
			get { return _stLibraryCompany; }
		}


		/// <summary>
		/// Looks up the provider registered for this description's library, creates it through
		/// ComponentManager and dispatches on the updater type. Every failure, from a missing
		/// provider to a failing updater, leaves as AutomaticVisuUpdateFailedException.
		/// </summary>
		public void Execute(ProfileSwitchUpdateInformation updateInfo, IObject obj, bool bToNewer) {
			if (updateInfo == null)
				throw new ArgumentNullException("updateInfo");
			if (obj == null)
				throw new ArgumentNullException("obj");
			Guid gdUpdater = Guid.Empty;
			try {
				// Assigned before CreateInstance so the type-not-found message below can name the
				// guid that was requested.
				gdUpdater = updateInfo.GetProviderGuid(_stLibraryTitle, _stLibraryCompany);
				object oProvider = ComponentManager.Singleton.CreateInstance(gdUpdater);
				Debug.Assert(null != oProvider);
				if (ProfileSwitchUpdaterType.UpdateLibraries == _type) {
					ExecuteForLibraries(obj, oProvider, bToNewer);
				} else if (ProfileSwitchUpdaterType.UpdateVisualization == _type) {
					ExecuteForVisualizations(obj, oProvider, bToNewer);
				} else {
					throw new AutomaticVisuUpdateFailedException(string.Format(Strings.UnknownProviderType_Pattern, (int)_type));
				}
			} catch (TypeNotFoundException) {
				throw new AutomaticVisuUpdateFailedException(string.Format(Strings.UpdateProviderTypeNotFound_Pattern, gdUpdater.ToString()));
			} catch (Exception ex) {
				throw new AutomaticVisuUpdateFailedException(ex);
			}
		}


		internal bool AffectsLibraries {
			get {
				return _type == ProfileSwitchUpdaterType.UpdateLibraries;
			}
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Version")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		protected int[] VersionForSerialize {
			get { return VerisionSerialization.VersionAsIntArray(_decidingVersion); }
			set { _decidingVersion = VerisionSerialization.VersionFromIntArray(value); }
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ObjectsType")]
		[DefaultDuplication(DuplicationMethod.ByReference)]
		protected int UpdaterTypeForSerialize {
			get { return (int)_type; }
			set { _type = (ProfileSwitchUpdaterType)value; }
		}

		private void ExecuteForLibraries(IObject obj, object providerObject, bool bToNewer) {
			// The provider cast below throws InvalidCastException when the component lacks the
			// expected interface; Execute wraps that too.
			if (!(obj is ILibManObject))
				throw new ArgumentException("no library manager", "obj");
			ILibrariesUpdaterProvider provider = (ILibrariesUpdaterProvider)providerObject;
			if (bToNewer) {
				ExecuteToNewerVersion(provider, (ILibManObject)obj);
			} else {
				ExecuteToOlderVersion(provider, (ILibManObject)obj);
			}
		}

		private void ExecuteForVisualizations(IObject obj, object providerObject, bool bToNewer) {
			if (!(obj is IVisualObject))
				throw new ArgumentException("no visualization", "obj");
			IVisualizationUpdaterProvider provider = (IVisualizationUpdaterProvider)providerObject;
			if (bToNewer) {
				ExecuteToNewerVersion(provider, (IVisualObject)obj);
			} else {
				ExecuteToOlderVersion(provider, (IVisualObject)obj);
			}
		}

		public virtual string CompatibilityRelevantInfo {
			get {
				// factor provider type into key only if it is not 0:
				// This is done to keep compatibility with 3.5.1.40 and older, in which only visualizations existed and this value was not set.
				// [because the type value replaced a bool "_bAffectsVisualizations", the counted value had been 0 for visualizations and 1 for libararies in the older code.]
				string stType = (int)_type == 0 ? "" : _type.ToString();
				return string.Format("{4}{0},{1},{2},{3}", _stName, _stLibraryTitle, _stLibraryCompany, _decidingVersion, stType);
			}
		}

		/// <summary>
		/// The description's name is the key by which providers choose an updater.
		/// </summary>
		protected string UpdaterKey {
			get { return _stName; }
		}

		/// <summary>
		/// No-ops by default, so subclasses that only update visualizations need not override them.
		/// </summary>
		protected virtual void ExecuteToNewerVersion(ILibrariesUpdaterProvider provider, ILibManObject lmo) {
		}

		protected virtual void ExecuteToOlderVersion(ILibrariesUpdaterProvider provider, ILibManObject lmo) {
		}

		protected abstract void ExecuteToNewerVersion(IVisualizationUpdaterProvider provider, IVisualObject vo);

		protected abstract void ExecuteToOlderVersion(IVisualizationUpdaterProvider provider, IVisualObject vo);

	}
}
