using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// Stores the information about the extra information for a profile (C3080/CAA file)
	/// as well as other information like versions.
	/// 
	/// All items marked with DefaultSerialization and DefaultDuplication are serialized/duplicated by ObjectManager.
	/// </summary>
	[StorageVersion("3.3.0.0"), TypeGuid("{16E55B60-7043-4a63-B65B-614713878D42}")]
	public class ProfileInformation : GenericObject2, IProfileInformation
	{
		/// <summary>
		/// List of libraries this profile uses.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("Libraries"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		private LibrariesInformation _usedLibraries;
		
		/// <summary>
		/// Wether the project using this profile uses device placeholders objects.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("DevPlaceholdersUsed"), 
			DefaultDuplication(DuplicationMethod.ByValue)]
		private bool _bDevicePlaceholdersUsed;

		/// <summary>
		/// List of version constraints that define which versions of other plugins 
		/// must be installed so that this profile information can be switched in without 
		/// causing errors.
		/// <para>
		/// The list is calculated during validate in localized visualization - therefore not contained in updates -,
		/// and during the switch-process.
		/// </para>
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("PluginConstraints"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		private PluginVersionConstraint[] _versionConstraints;

		/// <summary>
		/// Contains information which is necessary for the Update-/Switch-Process.
		/// 
		/// Is being calculated by <see cref="VisualizationProfile.CalculateCompatibilityId"/>.
		/// </summary>
		[StorageVersion("3.3.0.0"),
			DefaultSerialization("UpdateInfo"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		private ProfileSwitchUpdateInformation _updateInformation;

		/// <summary>
		/// Version information of the visu interface.
		/// </summary>
		[StorageVersion("3.4.1.0"), DefaultSerialization("InterfaceVersionInfo"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		private IVersionInfo _interfaceVersionInfo = new VersionInfo();

		/// <summary>
		/// Version information of the visu language model.
		/// </summary>
		[StorageVersion("3.4.1.0"), DefaultSerialization("LanguageModelVersionInfo"),
			DefaultDuplication(DuplicationMethod.ByValue)]
		private IVersionInfo _languageModelVersionInfo = new VersionInfo();

		/// <summary>
		/// Default serialization constructor.
		/// </summary>
		public ProfileInformation() { }

		/// <summary>
		/// Empty creation of the information.
		/// </summary>
		/// <returns>newly created class, for the profile with no libraries, no plugin constraints,
		/// or an otherwise empty version.</returns>
		public static ProfileInformation CreateEmpty()
		{
			// Every part is a non-null empty object, so IsEqual, Libraries and
			// CalculateCompatibilityId can dereference them without checks.
			return new ProfileInformation(new LibrariesInformation(), new ProfileSwitchUpdateInformation(), new PluginVersionConstraint[0]);
		}

		/// <summary>
		/// Standard inited constructor.
		/// </summary>
		/// <param name="libsInfo"></param>
		public ProfileInformation(LibrariesInformation libsInfo, ProfileSwitchUpdateInformation updateInfo, PluginVersionConstraint[] versionConstraints)
		{
			// All three parts must be non-null; IsEqual and the accessors dereference them without
			// checking.
			if (libsInfo == null)
			{
				throw new ArgumentNullException(nameof(libsInfo));
			}
			if (updateInfo == null)
			{
				throw new ArgumentNullException(nameof(updateInfo));
			}
			if (versionConstraints == null)
			{
				throw new ArgumentNullException(nameof(versionConstraints));
			}
			_usedLibraries = libsInfo;
			_updateInformation = updateInfo;
			_versionConstraints = versionConstraints;
		}

		/// <summary>
		/// Get the libraries this profile uses.
		/// (i.e. all libraries the user has selected to be a part of this).
		/// </summary>
		public LibrariesInformation Libraries
		{
			get
			{
				return _usedLibraries;
			}
		}

		/// <summary>
		/// Get the constraints that define the minimal version required for any plugin that's used by 
		/// the profile.
		/// </summary>
		/// <returns>For each plugin that defines types used by the profile's information,
		/// at least one entry (if only one plugin type is defined by it, there will only be one, if more than one plugin is defined, there will be one entry for each).</returns>
		public PluginVersionConstraint[] Constraints
		{
			get
			{
				return _versionConstraints;
			}
		}

		/// <summary>
		/// Constraints for switching.
		/// 
		/// Another word for constraints...
		/// </summary>
		public ProfileSwitchUpdateInformation UpdateInformation
		{
			get
			{
				return _updateInformation;
			}
		}
		
		/// <summary>
		/// If the profile explicitly defines the visualization interface version it uses, this will 
		/// contain the version information, otherwise a version info setup like the engine one.
		/// </summary>
		public IVersionInfo InterfaceVersionInfo
		{
			get
			{
				return _interfaceVersionInfo;
			}
			set
			{
				_interfaceVersionInfo = value;
			}
		}

		/// <summary>
		/// If the profile explicitly defines the language model it uses, this will 
		/// contain the version information, otherwise a version info setup for the engine language model.
		/// </summary>
		public IVersionInfo LanguageModelVersionInfo
		{
			get
			{
				return _languageModelVersionInfo;
			}
			set
			{
				_languageModelVersionInfo = value;
			}
		}

		/// <summary>
		/// Check wether this profile information object equals another.
		/// </summary>
		/// <param name="other">Other profile information to compare to. Doesn't need to be "non-"null, returns false for null.</param>
		/// <returns>
		/// Wether this object is identical to the other given, or not.
		/// 
		/// True, if 
		///  the set of libraries used in this project information is identical with the one in the given profile information object,
		///  the same set of constraints for plugins is defined,
		///  the profiles in the given and this information object use the same set of interface and language model information.
		/// </returns>
		/// <remarks>Does NOT compare the information needed for update/switch (i.e. UpdateInformation / <see cref="VisualizationProfile.CalculateCompatibilityId"/>).</remarks>
		internal bool IsEqual(ProfileInformation other)
		{
			if (other == null)
			{
				return false;
			}
			// The flag and constraint checks run before the library set comparison, which builds
			// two hash tables.
			return 
				_bDevicePlaceholdersUsed == other._bDevicePlaceholdersUsed &&
				AreVersionConstraintsEqual(_versionConstraints, other._versionConstraints) &&
				_usedLibraries.IsEqual(other._usedLibraries) &&
				_interfaceVersionInfo.IsEqual(other._interfaceVersionInfo) &&
				_languageModelVersionInfo.IsEqual(other._languageModelVersionInfo);
		}

		private bool AreVersionConstraintsEqual(PluginVersionConstraint[] constraints1, PluginVersionConstraint[] constraints2)
		{
			// Arrays of different length are unequal, even when their duplicates would collapse to
			// the same map.
			if (constraints1.Length != constraints2.Length)
				return false;

			// Entries are keyed by plugin guid. A guid listed twice keeps its last minimum
			// version, and the order within the arrays does not matter.
			Dictionary<Guid, Version> constraintsFrom1 = new Dictionary<Guid, Version>();
			Dictionary<Guid, Version> constraintsFrom2 = new Dictionary<Guid, Version>();

			foreach (PluginVersionConstraint constraint1 in constraints1)
				constraintsFrom1[constraint1.PluginGuid] = constraint1.MinimumVersion;

			foreach (PluginVersionConstraint constraint2 in constraints2)
				constraintsFrom2[constraint2.PluginGuid] = constraint2.MinimumVersion;

			if (constraintsFrom1.Count != constraintsFrom2.Count)
				return false;

			Version versionBuffer;
			// Every guid of the first map must exist in the second with the same version.
			// System.Version's != compares values, not references, and treats two nulls as equal.
			foreach (KeyValuePair<Guid, Version> constraint1 in constraintsFrom1)
			{
				if (!constraintsFrom2.TryGetValue(constraint1.Key, out versionBuffer))
					return false;
				if (versionBuffer != constraint1.Value)
					return false;
			}

			return true;
		}


		// internal stuff
		/// <summary>
		/// Wether the profile this information belongs to uses device placeholders,
		/// and a device placeholder data factory must thus be used during visu self load
		/// and switch to instantiate visu data format reader information.
		/// </summary>
		internal bool DevicePlaceholdersUsed {
			get
			{
				return _bDevicePlaceholdersUsed;
			}
			set
			{
				_bDevicePlaceholdersUsed = value;
			}
		}
	}

	
	/// <summary>
	/// Class that stores a list of libraries used by a certain profile.
	/// </summary>
	[TypeGuid("{3BFD5459-B07F-4d6e-AE1A-A83356A55142}"), StorageVersion("3.3.0.0")]
	public class LibrariesInformation : GenericObject2
	{
		/// <summary>
		/// Empty serialization constructor.
		/// </summary>
		public LibrariesInformation() { }

		/// <summary>
		/// Create libraries information from the given array of libraries.
		/// </summary>
		/// <param name="libraries"></param>
		public LibrariesInformation(SingleLibraryInformation[] libraries) 
		{
			if (libraries == null)
				throw new ArgumentNullException(nameof(libraries));
			
			// The array's entries are copied into the internal list, so later changes to the array
			// don't affect this object.
			_libraries.AddRange(libraries);
		}


		/// <summary>
		/// Serialized form of the library list. The getter returns a fresh array; the setter
		/// appends to whatever the list already holds rather than replacing it.
		/// </summary>
		[StorageVersion("3.3.0.0"), DefaultSerialization("Libraries"), DefaultDuplication(DuplicationMethod.ByValue)]
		private SingleLibraryInformation[] LibrariesForSave
		{
			get 
			{
				return _libraries.ToArray();
			}
			set
			{
				_libraries.AddRange(value);
			}
		}

		/// <summary>
		/// List of libraries.
		/// </summary>
		private List<SingleLibraryInformation> _libraries = new List<SingleLibraryInformation>();

		/// <summary>
		/// Exposes the live list, so internal callers that add or remove through it change this
		/// object directly.
		/// </summary>
		internal ICollection<SingleLibraryInformation> _Libraries
		{
			get
			{
				return _libraries;
			}
		}
		
		/// <summary>
		/// The list of libraries, in a more standard format.
		/// 
		/// Gets an array with all objects of type <c>SingleLibraryInformation</c>
		/// that are contained in this object, cast to <see cref="IVisualizationLibrary"/>.
		/// </summary>
		public IVisualizationLibrary[] Libraries
		{
			get
			{
				// A new array is built on every call, so callers may sort or modify it.
				// CompareLibraryArrays relies on this when it sorts in place.
				IVisualizationLibrary[] ret = new IVisualizationLibrary[_libraries.Count];
				for (int i = 0; i < _libraries.Count; i++)
				{
					ret[i] = _libraries[i];
				}
				return ret;
			}
		}

		/// <summary>
		/// Adds the passed library to this collection.
		/// </summary>
		/// <param name="lib">Library to add.</param>
		public void Add(SingleLibraryInformation lib)
		{
			if (lib == null) throw new ArgumentNullException(nameof(lib));

			_libraries.Add(lib);
		}

		/// <summary>
		/// Removes the libraries with the specified info from the list, in case of existance.
		/// </summary>
		/// <param name="stTitle"></param>
		/// <param name="stCompany"></param>
		/// <param name="version"></param>
		/// <param name="usage"></param>
		public void Remove(string stTitle, string stCompany, Version version, VisuLibraryUsage usage)
		{
			// Title and company match case-insensitively, and version by Equals and usage exactly.
			// Every matching entry is removed, and nothing happens when none matches.
			_libraries.RemoveAll(
				delegate(SingleLibraryInformation lib) 
				{
					return 
						lib.Company.Equals(
						stCompany, StringComparison.OrdinalIgnoreCase) &&
						lib.Title.Equals(stTitle, StringComparison.OrdinalIgnoreCase) &&
						lib.Version.Equals(version) &&
						lib.UsageType == usage; 
				}
			);
		}

		/// <summary>
		/// Checks wether this instance is equal to another libraries information instance.
		/// This means, both contain the same set of libraries.
		/// </summary>
		/// <param name="libsOther"></param>
		/// <returns></returns>
		public bool IsEqual(LibrariesInformation libsOther)
		{
			// Both sides are reduced to sets, so duplicates and order don't matter; membership
			// relies on SingleLibraryInformation's Equals and GetHashCode. libsOther must not be
			// null.
			Hashtable ourLibs = new Hashtable();
			foreach (SingleLibraryInformation lib in _Libraries)
			{
				ourLibs[lib] = null;
			}			
			Hashtable foreignLibs = new Hashtable();
			foreach (SingleLibraryInformation lib in libsOther._Libraries)
			{
				foreignLibs[lib] = null;
			}
			// When the set sizes are equal, checking that each of our libraries is in the other
			// set is enough to prove both sets are the same.
			if (ourLibs.Count != foreignLibs.Count)
			{
				return false;
			}

			foreach (SingleLibraryInformation lib in ourLibs.Keys)
			{
				if (!foreignLibs.ContainsKey(lib))
				{
					return false;
				}
			}
			return true;
		}
	}


	internal static class LibrariesComparison
	{
		/// <summary>
		/// Comparer for sorting libraries information into a logical order.
		/// 
		/// First compare the libraries of the main customers, then the placeholder replacement libraries,
		/// then all libraries (by title, company and version).
		/// </summary>
		public static IComparer<LibrariesInformation> DefaultComparer
		{
			get
			{
				return new LibrariesInfoComparer();
			}
		}

		private class LibrariesInfoComparer : IComparer<LibrariesInformation>
		{
			/// <summary>
			/// Comparer methods for libraries info.
			/// 
			/// C.f. documentation of the type.
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <returns></returns>
			public int Compare(LibrariesInformation x, LibrariesInformation y)
			{
				// A null libraries information sorts before any non-null one, and two nulls are
				// equal.
				if (x == null && y != null)
				{
					return -1;
				}
				if (x != null && y == null)
				{
					return 1;
				}
				if (x == null && y == null)
				{
					return 0;
				}
				Debug.Assert(x != null && y != null);

				//first step, compare the libraries of the main customers
				bool bXContainsMain = false;
				bool bYContainsMain = false;
				// Main customers are compared in configured order, and the first customer whose
				// element libraries differ by version decides. The flags record whether either
				// side has an element library from any main customer.
				foreach (string stMainCustomer in MainCustomersForSorting)
				{
					FindLibraryByConstraint usermatch = new FindLibraryByConstraint(stMainCustomer, VisuLibraryUsage.ElementLibrary);
					IVisualizationLibrary[] mainCustomerUserLibrariesFromX = FindLibrariesByConstraint(x, new Predicate<IVisualizationLibrary>(usermatch.CustomerMatches));
					IVisualizationLibrary[] mainCustomerUserLibrariesFromY = FindLibrariesByConstraint(y, new Predicate<IVisualizationLibrary>(usermatch.CustomerMatches));
					if (!bXContainsMain)
					{
						bXContainsMain = mainCustomerUserLibrariesFromX.Length > 0;
					}
					if (!bYContainsMain)
					{
						bYContainsMain = mainCustomerUserLibrariesFromY.Length > 0;
					}

					int iMainCustomerUserSort = CompareLibraryArrays(mainCustomerUserLibrariesFromX, mainCustomerUserLibrariesFromY);
					if (iMainCustomerUserSort != 0)
					{
						return iMainCustomerUserSort; 
					}
				}

				//second step, we're comparing replacement libraries
				FindLibraryByConstraint placeholderUsageFilter = new FindLibraryByConstraint(VisuLibraryUsage.PlaceholderReplacementLibrary);
				// Next, the placeholder replacement libraries of any company are compared the same
				// way.
				IVisualizationLibrary[] placeholderUsageLibraries1 = FindLibrariesByConstraint(x, new Predicate<IVisualizationLibrary>(placeholderUsageFilter.UsageMatches));
				IVisualizationLibrary[] placeholderUsageLibraries2 = FindLibrariesByConstraint(y, new Predicate<IVisualizationLibrary>(placeholderUsageFilter.UsageMatches));
				int iUsageSortResult = CompareLibraryArrays(placeholderUsageLibraries1, placeholderUsageLibraries2);
				if (iUsageSortResult != 0)
				{
					return iUsageSortResult;
				}
				
				// This is reached only when those steps tie. A side holding main-customer
				// libraries then sorts after a side without any.
				if (bXContainsMain && !bYContainsMain)
				{
					return 1;
				}

				if (!bXContainsMain && bYContainsMain)
				{
					return -1;
				}

				// Finally all libraries are compared. If no matched pair differs, the side with
				// fewer libraries sorts first, e.g. 2 against 3 libraries gives -1.
				int iSortResult = CompareLibraryArrays(x.Libraries, y.Libraries);
				if (iSortResult == 0)
				{
					//if we ever come here, differentiate sort method for two libraries
					//that are not identical on first sight.
					if (x._Libraries.Count != y._Libraries.Count)
					{
						return x._Libraries.Count - y._Libraries.Count;
					}
				}
				return iSortResult;
			}

			/// <summary>
			/// Array of customers to sort after first.
			/// </summary>
			private static string[] MainCustomersForSorting
			{
				get
				{
					string[] mainCustomers = null;
					// A missing engine instance is ignored so that sorting still works; the
					// fallback list is then used.
					try
					{
						if (SystemInstances.Engine is IEngine3)
						{
							string stMainCustomers = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("VisualElemRepository", "MainCustomersForProfileSorting");
							if (stMainCustomers != null)
							{
								// The configured value is split on ';', e.g. "A;B" gives two
								// customers, compared in that order.
								mainCustomers = stMainCustomers.Split(';');
							}
						}
					}
					catch (SystemInstanceNotFound)
					{ }

					if (mainCustomers != null &&
						mainCustomers.Length > 0)
						return mainCustomers;

					// Used whenever there is no engine, the engine is not an IEngine3, or no value
					// is configured.
					return new string[1] {"System"};
				}
			}

			private static IVisualizationLibrary[] FindLibrariesByConstraint(LibrariesInformation libs, Predicate<IVisualizationLibrary> constraint)
			{
				Debug.Assert(constraint != null);
				Debug.Assert(libs != null);

				List<IVisualizationLibrary> list = new List<IVisualizationLibrary>();
				// Filters the live list and returns a new array, which the caller may sort.
				foreach (IVisualizationLibrary lib in libs._Libraries)
				{
					if (constraint(lib))
					{
						list.Add(lib);
					}
				}
				
				return list.ToArray();
			}

			/// <summary>
			/// Compare method for libraries.
			/// 
			/// Sorting order: first title and then company.
			/// </summary>
			/// <param name="lib1"></param>
			/// <param name="lib2"></param>
			/// <returns></returns>
			/// <remarks>
			/// 1 if lib1 is bigger than lib2, -1 if lib1 is smaller than lib2, 0 if both are equal.
			/// </remarks>
			private static int SortLibrariesByTitleAndCustomer(IVisualizationLibrary lib1, IVisualizationLibrary lib2)
			{
				Debug.Assert(lib1 != null);
				Debug.Assert(lib2 != null);

				//title
				int iTitleMatchResult = String.Compare(lib1.Title, lib2.Title, StringComparison.OrdinalIgnoreCase);
				if (iTitleMatchResult != 0)
				{
					return iTitleMatchResult;
				}

				//...then company name
				return String.Compare(lib1.Company, lib2.Company, StringComparison.OrdinalIgnoreCase);
			}


			/// <summary>
			/// Helper method for comparing two arrays of libraries. The arrays are sorted after title and company name automatically, and 
			/// thus change order.
			/// </summary>
			/// <param name="libs1"></param>
			/// <param name="libs2"></param>
			/// <returns>
			/// 1 if lib1 is bigger than lib2, -1 if lib1 is smaller than lib2, 0 if both are equal.
			/// </returns>
			private static int CompareLibraryArrays(IVisualizationLibrary[] libs1, IVisualizationLibrary[] libs2)
			{
				Debug.Assert(libs1 != null);
				Debug.Assert(libs2 != null);

				// Sorting changes the order of the passed arrays; every caller passes freshly
				// built arrays.
				Array.Sort(libs1, new Comparison<IVisualizationLibrary>(SortLibrariesByTitleAndCustomer));
				Array.Sort(libs2, new Comparison<IVisualizationLibrary>(SortLibrariesByTitleAndCustomer));


				//compare every lib of the first array with its counterpart in the second one.
				for (int i = 0; i < libs1.Length; i++)
				{
					FindLibraryByConstraint match1 = new FindLibraryByConstraint(libs1[i].Title, libs1[i].Company);
					IVisualizationLibrary secondInOne = Array.Find(libs2, new Predicate<IVisualizationLibrary>(match1.TitleAndCustomerMatches));

					if (secondInOne != null)
					{
						//we found the corresponding visu lib, 
						//if they have a different version inside the visu lib, compare against that
						//this is the inner most constraint for the sorting.
						int versionCompareResult = libs1[i].Version.CompareTo(secondInOne.Version);
						if (versionCompareResult != 0)
						{
							return versionCompareResult;
						}
					}
				}

				//we found no difference.
				return 0;
			}



			/// <summary>
			/// Helper  object for predicates, that searches for a visu lib that conforms to the constraints of this class.
			/// </summary>
			private class FindLibraryByConstraint
			{
				private string _stComparison;
				private string _stComparison2;
				private VisuLibraryUsage _usageType;

				/// <summary>
				/// One class serves several predicates, and each predicate needs only the fields
				/// its constructor set. The usage-only constructor leaves the strings null, so only
				/// UsageMatches may be used with it.
				/// </summary>
				public FindLibraryByConstraint(string stComparison, VisuLibraryUsage usage)
				{
					this._stComparison = stComparison;
					this._usageType = usage;
				}

				public FindLibraryByConstraint(string stComparison)
					: this(stComparison, VisuLibraryUsage.None)
				{
				}

				public FindLibraryByConstraint(string stComparison, string stComparison2)
					: this(stComparison, VisuLibraryUsage.None)
				{
					this._stComparison2 = stComparison2;
				}

				public FindLibraryByConstraint(VisuLibraryUsage usage)
					: this(null, usage)
				{
				}



				public bool CustomerMatches(IVisualizationLibrary lib)
				{
					Debug.Assert(lib != null);
					Debug.Assert(_stComparison != null);

					return lib.Company.Equals(this._stComparison, StringComparison.OrdinalIgnoreCase) &&
						AllowedByUsage(lib);
				}

				public bool TitleMatches(IVisualizationLibrary lib)
				{
					Debug.Assert(lib != null);
					Debug.Assert(_stComparison != null);
						return lib.Title.Equals(this._stComparison, StringComparison.OrdinalIgnoreCase);
				}

				public bool TitleAndCustomerMatches(IVisualizationLibrary lib)
				{
						Debug.Assert(lib != null);
						Debug.Assert(_stComparison != null);
						Debug.Assert(_stComparison2 != null);
						return lib.Title.Equals(this._stComparison, StringComparison.OrdinalIgnoreCase) &&
							lib.Company.Equals(this._stComparison2, StringComparison.OrdinalIgnoreCase);
				}

				public bool UsageMatches(IVisualizationLibrary lib)
				{
					Debug.Assert(lib != null);

					return AllowedByUsage(lib);
				}

				private bool AllowedByUsage(IVisualizationLibrary lib)
				{
					// None matches every library. Any other usage matches only
					// SingleLibraryInformation entries of that usage type.
					if (_usageType == VisuLibraryUsage.None)
						return true;

					SingleLibraryInformation sli = lib as SingleLibraryInformation;
					if (sli == null)
					{
						return false;
					}
					return sli.UsageType == _usageType;
				}
			}
		}
	}
}
