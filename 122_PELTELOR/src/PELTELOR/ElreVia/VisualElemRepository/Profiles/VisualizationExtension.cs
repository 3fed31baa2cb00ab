using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// A visu profile extension is a special kind of visu profile, with a associated
	/// version and author name, contained in a visu lib or of a repository profile
	/// fetched from a representive location.
	/// </summary>
	/// <remarks>
	/// For this version, profiles are enumerated within visu libs.
	/// </remarks>
	[StorageVersion("3.4.1.0")]
	[TypeGuid("{6D42E918-E6A5-4b2c-917B-E0731B766B1F}")]
	public class VisualizationExtension : VisualizationProfile, IVisualizationExtension
	{
		/// <summary>
		/// Company name of the author.
		/// </summary>
		[StorageVersion("3.4.1.0"), DefaultDuplication(DuplicationMethod.ByValue), DefaultSerialization("Company")]
		protected string _stCompany;

		/// <summary>
		/// Version of the profile or lib.
		/// </summary>
		[StorageVersion("3.4.1.0"), DefaultDuplication(DuplicationMethod.ByValue), DefaultSerialization("Version")]
		protected string _stVersion;

		/// <summary>
		/// Wether this lib or profile is marked for usage, i.e. should be displayed in lists of
		/// available libs for the engineering and user interface, or not.
		/// </summary>
		[StorageVersion("3.4.1.0"), DefaultDuplication(DuplicationMethod.ByValue), DefaultSerialization("Active")]
		protected bool _bActive;

		/// <summary>
		/// Path of a profile in this LMO, used *temporarily* during ECF-file import only.
		/// </summary>
		protected string _stProfilePathToLink;
		
		/// <summary>
		/// Constructor for the archivation layer to create this object.
		/// </summary>
		public VisualizationExtension()
		{ }


		/// <summary>
		/// Creates a visu profile extension with the specified name.
		/// </summary>
		/// <param name="stCompany"></param>
		/// <param name="stName"></param>		
		/// <param name="stVersion"></param>
		/// <param name="source"></param>
		public VisualizationExtension(string stCompany, string stName, string stVersion, 
			RepositorySource source)
			: base(stName, source)
		{
			_stCompany = stCompany;
			_stVersion = stVersion;
			// New extensions start inactive and are not shown in selection lists until activated.
			_bActive = false;
		}


		/// <summary>
		/// Creates a profile with the specified information from a standard name, company & version & source.
		/// </summary>
		/// <param name="stCompany"></param>
		/// <param name="stName"></param>		
		/// <param name="stVersion"></param>
		/// <param name="source"></param>
		/// <param name="profileInfo"></param>
		public VisualizationExtension(string stCompany, string stName, string stVersion, 
			RepositorySource source, ProfileInformation profileInfo)
			: base(stName, source, profileInfo)
		{
			_stCompany = stCompany;
			_stVersion = stVersion;
			_bActive = false;
		}

		#region Public visu information

		/// <summary>
		/// Company name.
		/// </summary>
		public string Company
		{
			get
			{
				return _stCompany;
			}
		}

		/// <summary>
		/// Version information.
		/// </summary>
		public string Version
		{
			get
			{
				return _stVersion;
			}
		}

		/// <summary>
		/// Wether this profile is active (i.e. shown in lists of possible profiles to select)
		/// or inactive and not shown.
		/// </summary>
		public bool Active
		{
			get
			{
				return _bActive;
			}
			set
			{
				_bActive = value;
			}
		}

		/// <summary>
		/// Returns a more readable name, including profile name, version and company name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.ToString();
			}
		}


		/// <summary>
		/// Return a more localizable, system legal "archiving" name of the profile, i.e. the name
		/// of the visu profile file in the output folder.
		/// </summary>
		public string FileName
		{
			get
			{
				// Version and company must be non-null here; the constructors don't check them.
				// E.g. name "Base Set", version "1.2", company "Dev Team" gives
				// "Base_Set1_2Dev_Team".
				return Name.Replace(' ', '_') + Version.Replace('.', '_') + Company.Replace(' ', '_');
			}
		}

		/// <summary>
		/// Use this property in order to link the profile to its LMO.
		/// </summary>
		public string ProfilePathToLink
		{
			get
			{
				return this._stProfilePathToLink;
			}
			set
			{
				_stProfilePathToLink = value;
			}
		}
		#endregion


		#region Sorting
		/// <summary>
		/// Sorting for visu profiles based on libraries, company, name and version.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual int CompareTo(VisualizationExtension other)
		{
			if (other == null)
			{
				return 1;
			}

			//sort also by the ordering of the included libraries in the visu libs.
			IComparer<LibrariesInformation> libsComparer = LibrariesComparison.DefaultComparer;
			int comparisonRes = libsComparer.Compare(_profileInfo.Libraries, other._profileInfo.Libraries);
			if (comparisonRes != 0)
			{
				return comparisonRes;
			}
			
			//otherwise, sort by company, name and version
			return (String.Compare(_stCompany + _stName + _stVersion, other._stCompany + other._stName + other._stVersion, StringComparison.OrdinalIgnoreCase));
		}

		public override int CompareTo(object obj)
		{
			// Anything that is not an extension, including plain profiles, becomes null and sorts
			// first.
			return this.CompareTo(obj as VisualizationExtension);
		}

		#endregion

		public override bool IsEqual(IVisualizationProfile other)
		{
			// Unlike the base class, names are compared by default.
			return IsEqual(other, true);
		}

		public override bool IsEqual(IVisualizationProfile other, bool bCompareNameToo)
		{
			VisualizationExtension otherProfile = other as VisualizationExtension;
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
				return this.DisplayName.Equals(otherProfile.DisplayName, StringComparison.OrdinalIgnoreCase);


		}

		public override string ToString()
		{
			// E.g. "Base Set, 1.2 (Dev Team)".
			return Name + ", " + Version + " (" + Company + ")";
		}
	}

}
