/*
 * Reads and writes library categories as XML. The internal constructor builds a category from a
 * LibraryCategory element, and the static Save writes any ILibraryCategory back in the same shape,
 * so a saved category can be reloaded. Localized names are kept per culture and fall back to the
 * default name only on request. DisplayNameComparer is a shared comparer that treats strings as
 * equal when they match after trimming, ignoring case.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
	class DisplayNameComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			// Both arguments must be non-null, since Trim is called on each; for example " Core "
			// and "core" compare equal.
			return string.Equals(x.Trim(), y.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(string obj)
		{
			return obj.Trim().ToLowerInvariant().GetHashCode();
		}

		internal static readonly DisplayNameComparer Singleton = new DisplayNameComparer();
	}

	class CachedLibraryCategory: ILibraryCategory
	{
		Guid _id;
		Guid _parentCategoryId;
		string _stDefaultName;
		LDictionary<CultureInfo,string> _localizedNames;
		/// <summary>
		/// Created through the component manager from the implementation GUID below; the static
		/// GUID is set before any instance exists, so this initializer can use it.
		/// </summary>
		IVersion _version = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSIONIMPL);
		
		static readonly CultureInfo[] ALL_CULTURES = CultureInfo.GetCultures(CultureTypes.AllCultures);
		static readonly Guid GUID_VERSIONIMPL = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

		internal CachedLibraryCategory(XmlElement xmlElement)
		{
			System.Diagnostics.Debug.Assert(xmlElement != null);

			// Id and ParentCategoryId must parse as GUIDs; a parse failure here is outside the try
			// below and escapes the constructor.
			_id = new Guid(xmlElement.GetAttribute("Id"));
			_parentCategoryId = new Guid(xmlElement.GetAttribute("ParentCategoryId"));
			_stDefaultName = xmlElement.GetAttribute("DefaultName");
			_version.FromString(xmlElement.GetAttribute("Version"));
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				// Each LocalizedName child is parsed on its own, so one with an unknown culture is
				// skipped without losing the others; a later entry for the same culture replaces
				// an earlier one.
				try
				{
					if (node is XmlElement && node.Name == "LocalizedName")
					{
						CultureInfo culture = new CultureInfo(((XmlElement)node).GetAttribute("Culture"));
						string stValue = ((XmlElement)node).GetAttribute("Value");
						// The dictionary is created only when the first name is parsed, so it
						// stays null for a category without localized names.
						if (_localizedNames == null)
							_localizedNames = new LDictionary<CultureInfo,string>();
						_localizedNames[culture] = stValue;
					}
				}
				catch
				{ }
			}
		}

		#region ILibraryCategory Members

		public Guid Id
		{
	        get
	        {
		        return _id;
	        }
        }

		public Guid ParentCategoryId
		{
			get
			{
				return _parentCategoryId;
			}
		}

		public string DefaultName
		{
			get
			{
				return _stDefaultName;
			}
		}

		/// <summary>
		/// Looks up the exact culture only, with no parent-culture fallback. Without an entry it
		/// returns DefaultName if the flag is set, else null; for example, with names only for
		/// de-DE, asking for fr-FR gives DefaultName or null.
		/// </summary>
		public string GetLocalizedName(CultureInfo cultureInfo, bool bReturnDefaultNameIfNotPresent)
		{
			if (cultureInfo == null)
				throw new ArgumentNullException("cultureInfo");

			if (_localizedNames != null)
			{
				string stResult;
				_localizedNames.TryGetValue(cultureInfo, out stResult);
				if (stResult == null)
				{
					if (!bReturnDefaultNameIfNotPresent)
						return null;
					return _stDefaultName;
				}
				return stResult;
			}
			else
			{
				if (!bReturnDefaultNameIfNotPresent)
					return null;
				return _stDefaultName;
			}
		}

		public IVersion Version
		{
			get
			{
				return _version;
			}
		}
		#endregion

		internal static void Save(XmlWriter writer, ILibraryCategory libraryCategory)
		{
			System.Diagnostics.Debug.Assert(writer != null);
			System.Diagnostics.Debug.Assert(libraryCategory != null);

			writer.WriteStartElement("LibraryCategory");
			writer.WriteAttributeString("Id", libraryCategory.Id.ToString("B"));
			writer.WriteAttributeString("ParentCategoryId", libraryCategory.ParentCategoryId.ToString("B"));
			writer.WriteAttributeString("DefaultName", libraryCategory.DefaultName);
			writer.WriteAttributeString("Version", libraryCategory.Version + "");
			// Probes every culture known to the system and writes a LocalizedName element for each
			// one the category answers without fallback, which is the form the constructor reads
			// back.
			foreach (CultureInfo ci in ALL_CULTURES)
			{
				string value = libraryCategory.GetLocalizedName(ci, false);
				if (value != null)
				{
					writer.WriteStartElement("LocalizedName");
					writer.WriteAttributeString("Culture", ci.Name);
					writer.WriteAttributeString("Value", value);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}
	}
}
