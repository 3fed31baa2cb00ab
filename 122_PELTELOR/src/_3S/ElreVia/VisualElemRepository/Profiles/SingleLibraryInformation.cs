/*
 * Describes one library by title, company, version and usage kind, and derives a placeholder name,
 * a display name and an identifier-style namespace from those values. Title and company are
 * persisted directly, while the version is stored as an int array and the usage as an int, each
 * through a private property. Equality and hashing use all four values, so two instances
 * describing the same library compare equal. Instances come from explicit parts or from parsing a
 * display name with the library loader service, and both constructors reject empty input.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// Represents a library used by the visualization or repository, resp., mainly consisting of a title, version and company.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{9C958968-2C85-41bb-8871-895FF1FEDE1A}")]
	public class SingleLibraryInformation : GenericObject2, IVisualizationLibrary
	{
		#region culture-dependent

		public string PlaceholderName
		{
			get
			{
				// Built from title and company only, so entries that differ only in version share
				// one placeholder name; the resolvers match this name case-insensitively.
				return LibrariesInformationUtil.VisuLibraryPlaceholderName(_stTitle, _stCompany);
			}
		}


		#endregion

		#region reuse

		public string DisplayName
		{
			get
			{
				return LibraryUtils.BuildLibraryDisplayName(_stTitle, _version.ToString(), _stCompany);
			}
		}

		public string Namespace
		{
			get
			{
				return MakeValidIdentifier(_stTitle);
			}
		}

		/// <summary>
		/// Example: "PELTELOR Lib-2" becomes "_3S_Lib_2". Non-alphanumerics turn into underscores
		/// and a leading digit gets an underscore prefix. An empty title gives an empty string.
		/// </summary>
		private string MakeValidIdentifier(string st)
		{
			// A null title gives a null namespace rather than an empty string.
			if (st == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (char c in st)
			{
				if (char.IsLetterOrDigit(c))
					sb.Append(c);
				else
					sb.Append('_');
			}
			// Only the first character is checked, e.g. "2D Lib" becomes "2D_Lib" in the loop and
			// then "_2D_Lib".
			if (sb.Length > 0 && char.IsDigit(sb[0]))
				sb.Insert(0, "_");
			return sb.ToString();
		}

		public override bool Equals(object obj)
		{
			SingleLibraryInformation sli = obj as SingleLibraryInformation;
			if (sli == null)
				return false;

			// String and System.Version == compare by value, so equal parts make equal objects.
			return sli._stCompany == _stCompany && sli._stTitle == _stTitle && sli._version == _version && sli._usageType == _usageType;
		}

		public override int GetHashCode()
		{
			// Uses the same four values as Equals, so equal objects hash alike; title, company and
			// version must be non-null, as both validating constructors ensure.
			return _stTitle.GetHashCode() ^ _stCompany.GetHashCode() ^ _version.GetHashCode() ^ _usageType.GetHashCode();
		}

		#endregion

		#region serialization

		[DefaultSerialization("Title"),
		DefaultDuplication(DuplicationMethod.Copy),
		StorageVersion("3.3.0.0")]
		private string _stTitle;

		[DefaultSerialization("Company"),
		DefaultDuplication(DuplicationMethod.Copy),
		StorageVersion("3.3.0.0")]
		private string _stCompany;

		/// <summary>
		/// Not serialized itself; VersionForSerialize carries it to storage.
		/// </summary>
		private Version _version;

		[DefaultSerialization("Version"),
		DefaultDuplication(DuplicationMethod.Copy),
		StorageVersion("3.3.0.0")]
		int[] VersionForSerialize
		{
			get
			{
				return VerisionSerialization.VersionAsIntArray(_version);
			}
			set
			{
				_version = VerisionSerialization.VersionFromIntArray(value);
			}
		}

		private VisuLibraryUsage _usageType;

		[DefaultSerialization("Usage"),
		StorageVersion("3.3.0.0"),
		DefaultDuplication(DuplicationMethod.Copy)]
		int UsageTypeForSerialize
		{
			get
			{
				return (int)_usageType;
			}
			set
			{
				// The stored int is cast back without a range check, so any value is accepted.
				_usageType = (VisuLibraryUsage)value;
			}
		}

		/// <summary>
		/// Creates an instance with empty values for serialization.
		/// </summary>
		public SingleLibraryInformation()
		{ }

		public SingleLibraryInformation(string stTitle, string stCompany, Version version, VisuLibraryUsage usageType)
		{
			if (string.IsNullOrEmpty(stTitle))
				throw new ArgumentException("stTitle");
			if (string.IsNullOrEmpty(stCompany))
				throw new ArgumentException("stCompany");
			if (version == null)
				throw new ArgumentNullException("version");
			_stTitle = stTitle;
			_stCompany = stCompany;
			_version = version;
			_usageType = usageType;
		}

		public SingleLibraryInformation(string stDisplayName, VisuLibraryUsage usageType)
		{
			if (string.IsNullOrEmpty(stDisplayName))
				throw new ArgumentException("stDisplayName");

			// Parsing a display name needs the library loader service; without it construction
			// fails with InvalidOperationException.
			LibManObject.ILibraryLoader3 ll3 = Common.LibraryLoader3;
			if (ll3 == null)
				throw new InvalidOperationException("ILibraryLoader3 needed");

			string stTitle, stCompany, stVersion;
			// A display name the loader cannot split is rejected with ArgumentException.
			if (! ll3.ParseDisplayName(stDisplayName, out stTitle, out stVersion, out stCompany))
				throw new ArgumentException("stDisplayName");
			_stTitle = stTitle;
			_stCompany = stCompany;
			// The Version(string) constructor throws if the parsed version text is malformed.
			_version = new Version(stVersion);
			_usageType = usageType;
		}

		#endregion

		#region IVisualizationLibrary Members

		public string Title
		{
			get { return _stTitle; }
		}

		public string Company
		{
			get { return _stCompany; }
		}

		public Version Version
		{
			get { return _version; }
		}

		public VisuLibraryUsage UsageType
		{
			get { return _usageType; }
		}

		#endregion
	}
}
