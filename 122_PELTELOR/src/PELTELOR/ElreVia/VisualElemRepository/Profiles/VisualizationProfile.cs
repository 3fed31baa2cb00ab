using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{

	/// <summary>
	/// A visualization profile is a logical object holding all information about
	/// a certain visualization profile. Note that most of the information in here is not loaded
	/// into memory during load of the repository, but has to be loaded explicitly. Thus 
	/// virtually all methods require an explicit loading of this type of object.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F95BB426-5524-4b45-9400-FB0F2E77E51B}")]
	public class VisualizationProfile : GenericObject2, IVisualizationProfile3, IComparable<VisualizationProfile>
	{

		/// <summary>
		/// Name of this profile.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		protected string _stName;
        
        /// <summary>
		/// The collected profile information from the source this profile is associated to.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("ProfileData"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		protected ProfileInformation _profileInfo;

		/// <summary>
		/// Wether this is a compatibility-profile.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("Compatibility"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		protected bool _bCompatibilityMode;

		/// <summary>
		/// Repository profile to collect the information for this object from.
		/// </summary>
		private RepositoryProfile _reposProfile;

		/// <summary>
		/// Profile that is preloaded if this isn't real-loaded yet.
		/// </summary>
		private RepositoryProfile _preLoadedProfile;

		/// <summary>
		/// The source this profile is found in and needs to be loaded from.
		/// </summary>
		private RepositorySource _containingSource;

		/// <summary>
		/// Flag if this is newly created and hasn't profile information yet or not.
		/// </summary>
		private bool _bNewlyCreated;

		/// <summary>
		/// Creates a new profile instance with the specified name and source and project information.
		/// </summary>
		/// <param name="stName"></param>
		/// <param name="source"></param>
		/// <param name="profileInfo"></param>
		public VisualizationProfile(string stName, RepositorySource source, ProfileInformation profileInfo)
		{
			// The name must be non-empty. Invalid path characters are checked only by the debug
			// assertion below.
			if (stName == null)
			{
				throw new ArgumentNullException(nameof(stName));
			}
			if (stName == String.Empty)
			{
				throw new ArgumentException(nameof(stName));
			}
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (profileInfo == null)
			{
				throw new ArgumentNullException(nameof(profileInfo));
			}
			//no invalid path character in name!
			Debug.Assert(stName.IndexOfAny(Path.GetInvalidPathChars()) == -1);

			_containingSource = source;
			_profileInfo = profileInfo;

			_stName = stName;
		}

		/// <summary>
		/// Creates a standard empty profile information automatically.
		/// </summary>
		/// <param name="stName"></param>
		/// <param name="source"></param>
		public VisualizationProfile(string stName, RepositorySource source)
			: this(stName, source, ProfileInformation.CreateEmpty())
		{
		}

		/// <summary>
		/// Constructor for archivation.
		/// </summary>
		public VisualizationProfile()
		{
		}

		#region Public visu information

		/// <summary>
		/// Get the name of this profile.
		/// </summary>
		public virtual string Name
		{
			get
			{
				return _stName;
			}
		}

		/// <summary>
		/// The libraries this profile contains, i.e. which version of visu lib contains which version of visu elements
		/// in this profile.
		/// </summary>
		public virtual IVisualizationLibrary[] Libraries
		{
			get
			{
				return _profileInfo.Libraries.Libraries;
			}
		}

		/// <summary>
		/// Calculates a number for "compatibility", i.e. for updatability actions.
		/// 
		/// ACHTUNG! This requires loading the information of the profile.
		/// </summary>
		/// <returns>
		/// A non-negative number identifying the profile for updating purposes (i.e. checking compatibility between
		/// profiles).
		/// </returns>
		public long CalculateCompatibilityId()
		{
			// The sign is dropped so that the id is non-negative, e.g. -42 becomes 42.
			return Math.Abs(_profileInfo.UpdateInformation.CalculateId());
		}

		/// <summary>
		/// Return wether this profile is identical to another profile, without comparing the name.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual bool IsEqual(IVisualizationProfile other)
		{
			return IsEqual(other, false);
		}

		/// <summary>
		/// Check wether this profile equals another profile.
		/// </summary>
		/// <param name="other"></param>
		/// <param name="bCompareNameToo">Wether to perform comparison of name too.</param>
		/// <returns>true, if this profile is the same as the other, other wise false.</returns>
		/// <remarks>This compares the information of profile version constraints and profile information using IsEqual.</remarks>
		public virtual bool IsEqual(IVisualizationProfile other, bool bCompareNameToo)
		{
			// Only VisualizationProfile instances can be equal; any other implementation, or null,
			// gives false. Names compare case-insensitively.
			VisualizationProfile otherProfile = other as VisualizationProfile;
			if (otherProfile == null)
			{
				return false;
			}

			bool bEqual = _profileInfo.IsEqual(otherProfile._profileInfo);
			if (!bEqual)
			{
				return false;
			}

			if (!bCompareNameToo)
				return true;
			else
				return this._stName.Equals(otherProfile._stName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Return readable string of this profile. This is the name.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Returns a new profile object with exactly the same content as this profile,
		/// marking this object with a "compatibility" profile hint. Used for example to prevent
		/// the relocation of this profile during the project information update process.
		/// </summary>
		/// <returns></returns>
		internal VisualizationProfile DuplicateForCompatibility()
		{
			// These fields carry no DefaultDuplication attribute, so the clone would lack them.
			// They are copied by hand so that the duplicate loads from the same source.
			VisualizationProfile newProfile = (VisualizationProfile)Clone();
			newProfile._containingSource = this._containingSource;
			newProfile._reposProfile = this._reposProfile;
			newProfile._preLoadedProfile = this._preLoadedProfile;
			newProfile._bCompatibilityMode = true;

			return newProfile;
		}

		/// <summary>
		/// Wether this profile is a profile for compatibility purposes only.
		/// </summary>
		internal bool CompatibilityProfile
		{
			get
			{
				return _bCompatibilityMode;
			}

			
		}


		/// <summary>
		/// Easier access to profile loading info. Will be different class type for extensions.
		/// </summary>
		internal RepositoryProfile RepositoryProfileInternal
		{
			get
			{
				// Loads the profile on first access, without the visu profile information.
				AssureProfileLoaded(false);
				return _reposProfile;
			}
		}

		/// <summary>
		/// Returns wether the profile is loaded.
		/// </summary>
		internal bool IsProfileLoaded
		{
			get
			{
				return _reposProfile != null;
			}
		}

		/// <summary>
		/// The profile that is loaded during preload, in case it changes or is selected
		/// to be the profile to show.
		/// </summary>
		internal RepositoryProfile PreLoadedRepositoryProfile
		{
			get
			{
				// Prefers the fully loaded profile, then a cached preload. Otherwise the source
				// preloads once and the result is cached.
				if (_reposProfile != null)
				{
					return _reposProfile;
				}
				if (_preLoadedProfile != null)
				{
					return _preLoadedProfile;
				}
				_preLoadedProfile = _containingSource.PreLoadProfile(this);
				return _preLoadedProfile;
			}
		}

		/// <summary>
		/// The repository source that contains this profile.
		/// </summary>
		internal RepositorySource ContainingSource
		{
			get
			{
				return _containingSource;
			}
		}

		/// <summary>
		/// If this profile has recently been created, this flag is set.
		/// </summary>
		internal bool NewlyCreated
		{
			get
			{
				return _bNewlyCreated;
			}
			set
			{
				_bNewlyCreated = value;
			}
		}

		/// <summary>
		/// Associated version information to this profile (i.e. which version of visu elems, functions etc.).
		/// </summary>
		public IProfileInformation ProfileInfo2
		{
			get
			{
				return ProfileInfo;
			}
		}

		/// <summary>
		/// Associated version information to this profile (i.e. which version of visu elems, functions etc.).
		/// </summary>
		internal ProfileInformation ProfileInfo
		{
			get
			{
				return _profileInfo;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(ProfileInfo));
				}
				_profileInfo = value;
			}
		}
		#endregion

		#region Internal loading of profile information

        // internal methods

		/// <summary>
		/// Makes sure the profile is loaded (and will link the profile in the source to itself).
		/// </summary>
		internal RepositoryProfile AssureProfileLoaded(bool loadVisuProfileInformation)
		{
			// Only the first successful load asks the source. Later calls return the cached
			// profile even if they pass a different flag.
			if (_reposProfile == null)
			{
				//load the profile and the information from the source
				_reposProfile = _containingSource.AssureProfileLoaded(this, loadVisuProfileInformation);
				if (_reposProfile != null)
				{
					// Once the profile is fully loaded, the preload is dropped. If the source
					// returns null, the preload stays and the next call tries again.
					_preLoadedProfile = null;
				}
			}

			return _reposProfile;
		}

		internal RepositoryProfile LoadVisuProfileInformation()
		{
			// Requires a prior load; the source's result replaces the cached profile.
			Debug.Assert(_reposProfile != null);

			_reposProfile = _containingSource.LoadVisuProfileInformation(this);
			return _reposProfile;
		}


		#endregion

		#region Sorting
		/// <summary>
		/// Sorting for visu profiles based on libraries and name.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual int CompareTo(VisualizationProfile other)
		{
			if (other == null)
			{
				return 1;
			}
			// Legacy profiles always sort before all other profiles.
			if (other is LegacyProfile)
			{
				return 1;
			}


			IComparer<LibrariesInformation> libsComparer = LibrariesComparison.DefaultComparer;

			int comparisonRes = libsComparer.Compare(_profileInfo.Libraries, other._profileInfo.Libraries);
			if (comparisonRes != 0)
			{
				return comparisonRes;
			}

			//if every visu lib title & version & category test succeeds, sort profiles by name
			return string.Compare(other._stName, _stName, StringComparison.OrdinalIgnoreCase);
		}

		public override int CompareTo(object obj)
		{
			// Anything that is not a VisualizationProfile is treated as null and sorts first.
			return this.CompareTo(obj as VisualizationProfile);
		}

		#endregion

		#region IVisualizationProfile3 Members

		/// <summary>
		/// The associated repository profile to this profile.
		/// </summary>
		public IRepositoryProfile RepositoryProfile
		{
			get
			{
				return RepositoryProfileInternal;
			}
		}
		#endregion

		#region IVisualizationProfile3 Members


		public bool IsInterfaceVersionCompatible(IVisualizationExtension toCompare)
		{
			if (toCompare is VisualizationProfile)
			{
				VisualizationProfile compAgainst = (VisualizationProfile)toCompare;
				// The major version must be the same and the other's minor version must not be
				// above ours. E.g. ours 2.5 accepts 2.3 and 2.5 but not 2.6 or 3.0. Types that
				// don't derive from VisualizationProfile never match.
				if (compAgainst.ProfileInfo.InterfaceVersionInfo.MajorVersion
					 == ProfileInfo.InterfaceVersionInfo.MajorVersion && compAgainst.ProfileInfo.InterfaceVersionInfo.MinorVersion
					 <= ProfileInfo.InterfaceVersionInfo.MinorVersion)
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}

	/// <summary>
	/// A profile that is defined by hard-code legacy, i.e. a special collection of profiles for master profile
	/// purposes.
	/// </summary>
	[TypeGuid("{46AE4E99-77BD-4c16-84AC-A5709529516B}")]
	[StorageVersion("3.3.0.0")]
	public class LegacyProfile : VisualizationProfile
	{
		/// <summary>
		/// Constructor for archivation.
		/// </summary>
		public LegacyProfile()
		{ }

		/// <summary>
		/// Creates a legacy profile.
		/// </summary>
		/// <param name="srcParent"></param>
		public LegacyProfile(RepositorySource srcParent)
			: base(LegacyName, srcParent, ProfileInformation.CreateEmpty())
		{ }

		private static string LegacyName
		{
			get
			{
				return Strings.Legacy_Profile;
			}
		}

		/// <summary>
		/// Legacy profile never uses libraries.
		/// </summary>
		public override IVisualizationLibrary[] Libraries
		{
			get
			{
				return new IVisualizationLibrary[] { };
			}
		}

		/// <summary>
		/// Always returns -1 for legacy profile, because it's treated as an 
		/// unsorted object.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override int CompareTo(VisualizationProfile other)
		{
			// A legacy profile sorts before every non-legacy profile, null included, and ties with
			// another legacy profile.
			LegacyProfile lp = other as LegacyProfile;
			if (lp == null)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}

		public override int CompareTo(object obj)
		{
			// Only this object overload sorts a legacy profile after null.
			if (obj == null)
			{
				return 1;
			}
			return this.CompareTo(obj as VisualizationProfile);
		}

		public override bool IsEqual(IVisualizationProfile other)
		{
			// Libraries and names are not compared, so any two legacy profiles are equal.
			return other is LegacyProfile;
		}
	}
}
