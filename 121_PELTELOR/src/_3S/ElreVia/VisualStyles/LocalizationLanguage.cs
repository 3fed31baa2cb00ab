/*
 * Holds the translated texts of a single language as a map from key to text. Texts are added,
 * renamed and removed by key through internal methods. A nested table object looks texts up for
 * display and falls back to the key itself when no entry exists.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
	public class LocalizationLanguage
	{
		private string _stLanguage;
		/// <summary>
		/// Keys are unique and never null or empty, because AddText and RenameKey reject such keys.
		/// </summary>
		private Dictionary<string, string> _dictKey2Localization = new Dictionary<string, string>();

		internal LocalizationLanguage(string stLanguage)
		{
			if (stLanguage == null)
			{
				throw new ArgumentNullException("stLanguage");
			}

			_stLanguage = stLanguage;
		}

		public string Language
		{
			get { return _stLanguage; }
		}

		public IEnumerable<KeyValuePair<string, string>> GetAllTexts()
		{
			// Copies the entries into a SortedList, so callers get them ordered by key and later
			// changes to the language do not reach this copy.
			return (new SortedList<string, string>(_dictKey2Localization));
		}

		/// <summary>
		/// Keeps a reference to its language and reads the live dictionary, so texts added after
		/// the table was created are still found.
		/// </summary>
		class StyleLocalizationTable : ILocalizationTable
		{
			private LocalizationLanguage _lang;

			public StyleLocalizationTable(LocalizationLanguage language)
			{
				_lang = language;
			}

			public string GetLocalizedText(string stKey, out bool bLocalized)
			{
				if (stKey == null)
				{
					throw new ArgumentNullException("stKey");
				}

				string stLocalizedText;
				// When the key is missing, bLocalized is false and the key itself is returned. For
				// example, looking up "Title" with no entry yields "Title".
				bLocalized = _lang._dictKey2Localization.TryGetValue(stKey, out stLocalizedText);
				if (!bLocalized)
				{
					stLocalizedText = stKey;
				}
				return stLocalizedText;
			}

			public string GetLocalizedText(string stKey)
			{
				bool bLocalized;
				return GetLocalizedText(stKey, out bLocalized);
			}
		}

		/// <summary>
		/// Each call makes a new wrapper over the same dictionary; the texts are not copied.
		/// </summary>
		internal ILocalizationTable GetLocalizationTable()
		{
			return new StyleLocalizationTable(this);
		}

		/// <summary>
		/// Rejects a null or empty key, a null text, and a key that already exists, which raises a
		/// VisualStylesRepositoryException instead of overwriting the text.
		/// </summary>
		internal void AddText(string stIdent, string stLocalization)
		{
			if (stIdent == null)
			{
				throw new ArgumentNullException("stIdent");
			}

			if (stIdent == String.Empty)
			{
				throw new ArgumentException(Resources.Strings.EmptyLanguageKeyNotAllowed);
			}

			if (stLocalization == null)
			{
				throw new ArgumentNullException("stLocalization");
			}

			if (_dictKey2Localization.ContainsKey(stIdent))
			{
				throw new VisualStylesRepositoryException(string.Format(Resources.Strings.DuplicateTexts, stIdent));
			}

			_dictKey2Localization.Add(stIdent, stLocalization);
		}

		/// <summary>
		/// Unlike the table lookup, this returns null for a missing key and does not fall back to
		/// the key.
		/// </summary>
		internal string GetText(string stKey)
		{
			if (stKey == null)
			{
				throw new ArgumentNullException("stKey");
			}

			string stLocalizedText;
			_dictKey2Localization.TryGetValue(stKey, out stLocalizedText);
			return stLocalizedText;
		}

		/// <summary>
		/// The new key is checked before the old one, so renaming a key to itself throws
		/// InvalidOperationException because it is already in use. If the old key is absent,
		/// nothing changes and no error is raised.
		/// </summary>
		internal void RenameKey(string newKey, string oldKey)
		{
			if (newKey == null)
			{
				throw new ArgumentNullException("newKey");
			}

			if (newKey == String.Empty)
			{
				throw new ArgumentException(Resources.Strings.EmptyLanguageKeyNotAllowed);
			}

			if (_dictKey2Localization.ContainsKey(newKey))
			{
				throw new InvalidOperationException("Renaming not possible because the new key is already used: " + newKey);
			}

			if (oldKey == null)
			{
				throw new ArgumentNullException("oldKey");
			}

			string stLocalization;
			if (_dictKey2Localization.TryGetValue(oldKey, out stLocalization))
			{
				// The entry is removed and then added again under the new key, which keeps the
				// same text.
				_dictKey2Localization.Remove(oldKey);
				_dictKey2Localization.Add(newKey, stLocalization);
			}
		}

		internal void RemoveByKey(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			// Removing a key that is not present does nothing.
			_dictKey2Localization.Remove(key);
		}
	}
}
