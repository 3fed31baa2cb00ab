/*
 * Maps language names to LocalizationLanguage objects and answers text lookups for a named
 * language or for the current culture. A current-culture lookup tries the specific culture name
 * first and then the neutral one. The table used for display returns the keys themselves when
 * neither language exists.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	public class LocalizationTable
	{

		#region Fields

		private Dictionary<string, LocalizationLanguage> _dictLang2LocalizationTable = new Dictionary<string, LocalizationLanguage>();

		#endregion

		#region Language table stuff

		internal LocalizationLanguage AddLanguage(string stLang)
		{
			if (stLang == null)
			{
				throw new ArgumentNullException("stLang");
			}

			// A language name may be added only once; a second attempt throws
			// VisualStylesRepositoryException.
			if (_dictLang2LocalizationTable.ContainsKey(stLang))
			{
				throw new VisualStylesRepositoryException(string.Format(Resources.Strings.DuplicateLanguage, stLang));
			}

			LocalizationLanguage language = new LocalizationLanguage(stLang);
			_dictLang2LocalizationTable.Add(stLang, language);

			return language;
		}

		internal string GetLocalizedText(string stLang, string stKey)
		{
			if (stLang == null)
			{
				throw new ArgumentNullException("stLang");
			}
			if (stKey == null)
			{
				throw new ArgumentNullException("stKey");
			}

			LocalizationLanguage language;
			if (!_dictLang2LocalizationTable.TryGetValue(stLang, out language))
			{
				// Returns null both when the language is unknown and, through GetText, when the
				// key is missing.
				return null;
			}

			return language.GetText(stKey);
		}

		/// <summary>
		/// Used when no language fits the current culture, so keys are returned unchanged and
		/// marked as not localized.
		/// </summary>
		class EmptyLocalizationTable : ILocalizationTable
		{
			public string GetLocalizedText(string stKey, out bool bLocalized)
			{
				if (stKey == null)
				{
					throw new ArgumentNullException("stKey");
				}

				bLocalized = false;
				return stKey;
			}

			public string GetLocalizedText(string stKey)
			{
				bool bLocalized;
				return GetLocalizedText(stKey, out bLocalized);
			}
		}

		internal string GetLocalizedTextForCurrentCulture(string stKey)
		{
			if (stKey == null)
			{
				throw new ArgumentNullException("stKey");
			}

			LocalizationLanguage language = GetLanguageForCurrentCulture();
			if(language == null)
			{
				return null;
			}

			return language.GetText(stKey);
		}

		public IEnumerable<LocalizationLanguage> GetAllLanguages()
		{
			// The copy is sorted by language name, so the order is the same on every call and does
			// not follow insertion order.
			return (new SortedList<string, LocalizationLanguage>(_dictLang2LocalizationTable)).Values;
		}

		LocalizationLanguage GetLanguageForCurrentCulture()
		{
			LocalizationLanguage language;
			// For the culture "de-DE", a "de-DE" entry is used first; if it is missing, "de" is
			// tried, and if that is missing too, the result is null.
			if (!_dictLang2LocalizationTable.TryGetValue(LocalizationLanguages.SpecificLanguage, out language))
			{
				_dictLang2LocalizationTable.TryGetValue(LocalizationLanguages.NeutralLanguage, out language);
			}
			return language;
		}

		internal ILocalizationTable GetLocalizationTableForCurrentCulture()
		{
			LocalizationLanguage language = GetLanguageForCurrentCulture();
			if (language != null)
			{
				return language.GetLocalizationTable();
			}

			// Callers always get a table, even when no language matches.
			return new EmptyLocalizationTable();
		}

		internal void RemoveLanguage(string name)
		{
			// Removing an unknown name does nothing; a null name makes the Dictionary throw
			// ArgumentNullException.
			_dictLang2LocalizationTable.Remove(name);
		}

		#endregion
	}
}
