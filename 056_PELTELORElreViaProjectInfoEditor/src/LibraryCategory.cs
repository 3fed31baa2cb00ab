/*
 * Holds one library category: an id, a parent id, a default name, optional names per culture and a
 * version, all persisted through the storage attributes on its fields. The full constructor checks
 * the name and version and converts the System.Version into an IVersion created by the component
 * manager. The parameterless constructor leaves every field at its default.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// Instances of this class are stored in a special xml file. Not all information of 
	/// this class are actually used... (e.g. the parent id).
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{AECB3560-8A8A-40ab-9E88-42F4B333AF8B}")]
	public class LibraryCategory : GenericObject2, ILibraryCategory
	{
		#region ctors

		public LibraryCategory() {}

		/// <summary>
		/// localizedNames may be null; GetLocalizedName then falls back to the default name, or
		/// returns null if asked not to.
		/// </summary>
		public LibraryCategory(Guid id, Guid parentCategoryId, string stDefaultName, Hashtable localizedNames, Version version)
		{
			if (stDefaultName == null)
			{ throw new ArgumentNullException("stDefaultName"); }

			if (version == null)
			{ throw new ArgumentNullException("version"); }

			_id = id;
			_parentCategoryId = parentCategoryId;
			_stDefaultName = stDefaultName;
			_localizedNames = localizedNames;
			// The IVersion implementation is created through the component manager from a fixed
			// type id, then filled from the given System.Version.
			_version = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSIONIMPL);
			Debug.Assert(_version != null);
			_version.FromVersion(version);
		}

		#endregion

		#region properties

		public Guid Id
		{
			get { return _id; }
		}

		public Guid ParentCategoryId
		{
			get { return _parentCategoryId; }
		}

		public string DefaultName
		{
			get { return _stDefaultName; }
		}

		#endregion

		#region methods

		public string GetLocalizedName(CultureInfo cultureInfo, bool bReturnDefaultNameIfNotPresent)
		{
			if (cultureInfo == null)
			{ throw new ArgumentNullException("cultureInfo"); }

			if (_localizedNames != null)
			{
				// The lookup uses the exact culture name, for example "de-DE", with no fallback to
				// a parent culture such as "de". A missing or non-string entry falls through to
				// the flag check.
				string stLocalizedName = _localizedNames[cultureInfo.Name] as string;
				if (stLocalizedName != null)
				{ return stLocalizedName; }
			}

			if (!bReturnDefaultNameIfNotPresent)
			{ return null; }

			return _stDefaultName;
		}

		public IVersion Version
		{
			get { return _version; }
		}

		#endregion

		#region fields

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Id")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		Guid _id;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ParentCategoryId")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		Guid _parentCategoryId;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("DefaultName")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		string _stDefaultName;

		/// <summary>
		/// Marked for Dereference duplication, unlike the id and name fields, which are marked
		/// Reference.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LocalizedNames")]
		[DefaultDuplication(DuplicationMethod.Dereference)]
		Hashtable _localizedNames;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Version")]
		[DefaultDuplication(DuplicationMethod.Dereference)]
		IVersion _version;

		#endregion

		#region consts

		private static readonly Guid GUID_VERSIONIMPL = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

		#endregion
	}
}
