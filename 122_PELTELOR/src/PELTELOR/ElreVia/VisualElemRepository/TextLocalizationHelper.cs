/*
 * Resolves localized texts from the text lists of a project and builds serializable snapshots of
 * text lists. TextLocalizationHelper must be initialized with a library ID, which it turns into a
 * project handle. Each lookup splits the combined text ID into an optional text list name and a
 * text ID, then picks a searcher. The qualified searcher finds the named list and caches
 * name-to-GUID results in a dictionary shared by the helper; the unqualified searcher scans all
 * text lists for the ID. LocalizationLanguages exposes the effective culture's names and keeps
 * them current through a culture-change event. The Persistant classes form a table from library ID
 * to text list name to entry ID to per-language text, filled from references collected beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	[TypeGuid("{38ED1B50-984D-45e9-AFD2-BAFE6D421D21}")]
	public class TextLocalizationHelper : LocalizationHelperBase, IVisualizationTextsLocalization
	{
		#region private fields

		/// <summary>
		/// -2 marks an instance that was never initialized, and GetLocalizedText throws for it; any
		/// other negative handle from GetProjectById is reported as InvalidHandle.
		/// GetAllLanguageTexts returns null for both.
		/// </summary>
		private int _nProjectHandle = -2;

		/// <summary>
		/// Case-insensitive cache shared with every QualifiedTextSearcher this helper creates, so a
		/// text list name is resolved by scanning the project at most once per helper, including
		/// names that were not found.
		/// </summary>
		private Dictionary<string, Guid> _dictTextListsName2ObjectGuid
			= new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

		#endregion

		#region construction

		/// <summary>
		/// Leaves the handle at -2, so Initialize must be called before GetLocalizedText.
		/// </summary>
		public TextLocalizationHelper()
		{
		}

		public TextLocalizationHelper(string stLibraryId) 
		{
			Initialize(stLibraryId);
		}

		#endregion

		#region IVisualizationTextsLocalization Members

		public void Initialize(string stLibraryId)
		{
			if (stLibraryId == null)
				throw new ArgumentNullException("stLibraryId");

			_nProjectHandle = Utilities.GetProjectById(stLibraryId);
		}

		/// <summary>
		/// Convenience overload that discards the text list in which the text was found.
		/// </summary>
		public string GetLocalizedText(string combinedTextId, string stLanguageIdentifier, out LocalizationResult result)
		{
			ITextListObject tlo;
			return GetLocalizedText(combinedTextId, stLanguageIdentifier, out tlo, out result);
		}

		/// <summary>
		/// Argument checks run before the handle check, so null arguments throw even when the
		/// handle is invalid. A new searcher is created per call; only the name cache outlives it.
		/// </summary>
		public string GetLocalizedText(string combinedTextId, string stLanguageIdentifier, out ITextListObject textList, out LocalizationResult result)
		{
			if (_nProjectHandle == -2)
				throw new InvalidOperationException("TextLocalizationHelper was not initialized");

			if (combinedTextId == null)
				throw new ArgumentNullException("combinedTextId");

			if (stLanguageIdentifier == null)
				throw new ArgumentNullException("stLanguageIdentifier");

			if (_nProjectHandle < 0)
			{
				textList = null;
				result = LocalizationResult.InvalidHandle;
				return null;
			}

			string stTextListName;
			string stTextId;
			// If the combined ID cannot be split, nothing is searched and CannotDecodeTextId is
			// returned with a null text.
			if (!SplitTextListId(combinedTextId, out stTextListName, out stTextId))
			{
				textList = null;
				result = LocalizationResult.CannotDecodeTextId;
				return null;
			}

			TextListTextSearcher searcher = GetSearcher(stTextListName);
			Debug.Assert(searcher != null, "searcher != null");

			return searcher.GetLocalizedText(stTextId, stLanguageIdentifier, out textList, out result);
		}

		/// <summary>
		/// Unlike GetLocalizedText, this reports no result code: an invalid handle, an undecodable
		/// ID, a missing list or a missing ID all return null.
		/// </summary>
		internal Dictionary<string, string> GetAllLanguageTexts(string combinedTextId, out string stDefaultLanguageText)
		{
			stDefaultLanguageText = null;

			if (_nProjectHandle < 0)
				return null;

			string stTextListName;
			string stTextId;
			if (!SplitTextListId(combinedTextId, out stTextListName, out stTextId))
				return null;

			TextListTextSearcher searcher = GetSearcher(stTextListName);
			Debug.Assert(searcher != null, "textSearcher != null");

			return searcher.GetAllLanguageTexts(stTextId, out stDefaultLanguageText);
		}

		#endregion

		private TextListTextSearcher GetSearcher(string stTextListName)
		{
			if (stTextListName == null)
			{
				// No library name given: invoke the variation where just any referenced library 
				// is asked for the matching text list
				return new UnqualifiedTextSearcher(_nProjectHandle);
			}
			
			return new QualifiedTextSearcher(_nProjectHandle, stTextListName, _dictTextListsName2ObjectGuid);
		}

		#region helper classes

		/// <summary>
		/// Base for both lookup strategies: subclasses only decide which text list object holds a
		/// text ID, and the shared methods then read the row and its language columns.
		/// </summary>
		private abstract class TextListTextSearcher
		{
			protected int _nProjectHandle;

			protected abstract ITextListObject GetTextListObject(string stText);

			protected TextListTextSearcher(int nProjectHandle)
			{
				// Only a non-negative handle reaches a searcher, because both callers return early
				// on negative handles.
				Debug.Assert(nProjectHandle >= 0, "nProjectHandle >= 0");
				_nProjectHandle = nProjectHandle;
			}

			public virtual string GetLocalizedText(string stTextId, string stLanguageIdentifier, 
				out ITextListObject textList, out LocalizationResult result)
			{
				Debug.Assert(stTextId != null, "stTextId != null");

				textList = GetTextListObject(stTextId);

				if (textList == null)
				{
					result = LocalizationResult.TextListObjectNotFound;
					return null;
				}

				int nTextIndex;
				// The text is looked up again in the chosen list; for the unqualified searcher
				// this repeats the match that selected the list.
				if (!textList.ContainsText(stTextId, 0, out nTextIndex))
				{
					result = LocalizationResult.TextIdNotFound;
					return null;
				}

				ITextListRow row = textList.GetTextListRowAt(nTextIndex);
				Debug.Assert(row != null);
	
				// find the respective language
				int nLanguageIndex = -1;
				// Language names are compared by their string form, ignoring case. Example: with
				// Languages = [en, de], the identifier DE gives index 1.
				for (int i = 0; i < textList.Languages.Count; i++)
				{
					if (textList.Languages[i].ToString().Equals(stLanguageIdentifier, StringComparison.OrdinalIgnoreCase))
					{
						nLanguageIndex = i;
						break;
					}
				}

				// A language that is missing or has an empty text falls back to the row's default
				// text, and the result is LanguageIdNotFound rather than Ok, so callers can tell a
				// fallback from a real translation.
				if (nLanguageIndex == -1 || string.IsNullOrEmpty((string)row.LanguageTexts[nLanguageIndex]))
				{ // no matching language or no language text available
					result = LocalizationResult.LanguageIdNotFound;
					return row.Default;
				}

				result = LocalizationResult.Ok;
				return (string)row.LanguageTexts[nLanguageIndex];
			}

			/// <summary>
			/// Returns only languages with a non-empty text, keyed case-insensitively by language
			/// name; the default text is passed out separately and is set only when the ID is
			/// found.
			/// </summary>
			public virtual Dictionary<string, string> GetAllLanguageTexts(string stTextId, out string stDefaultLanguageText)
			{
				stDefaultLanguageText = null;

				ITextListObject textList = GetTextListObject(stTextId);

				if (textList == null)
					return null;
				
				int nTextIndex;
				if (textList.ContainsText(stTextId, 0, out nTextIndex))
				{
					ITextListRow row = textList.GetTextListRowAt(nTextIndex);
					stDefaultLanguageText = row.Default;

					Debug.Assert(row != null);
	
					Dictionary<string, string> languages = new Dictionary<string, string>(LocalizationLanguages.LanguageComparer);
					for (int i = 0; i < textList.Languages.Count; i++)
					{
						// Language columns of the row are read by the same index as the list's
						// Languages, so both are expected to line up.
						string stValue = (string)row.LanguageTexts[i];
						if (!String.IsNullOrEmpty(stValue))
							languages[(string)textList.Languages[i]] = stValue;
					}

					return languages;
				}
				else
					return null;
			}
		}

		private class QualifiedTextSearcher : TextListTextSearcher
		{
			public QualifiedTextSearcher(int nProjectHandle, string stTextList, Dictionary<string, Guid> dictTextListName2ObjectGuid)
				: base(nProjectHandle)
			{
				Debug.Assert(stTextList != null, "stTextList != null");
				Debug.Assert(dictTextListName2ObjectGuid != null, "dictTextListName2ObjectGuid != null");

				_stTextList = stTextList;
				_dictTextListName2ObjectGuid = dictTextListName2ObjectGuid;

			}


			/// <summary>
			/// The stText argument is not used here; the list is chosen by name alone, and the base
			/// class then checks the ID.
			/// </summary>
			protected override ITextListObject GetTextListObject(string stText)
			{
				Guid gdTextList;
				if (!_dictTextListName2ObjectGuid.TryGetValue(_stTextList, out gdTextList))
				{
					// search the text list once and remember the result for later accesses
					gdTextList = FindTextListByName(_stTextList);
					// A name that was not found is cached as Guid.Empty too, so later lookups for
					// it return null without rescanning the project.
					_dictTextListName2ObjectGuid.Add(_stTextList, gdTextList);
				}

				if (gdTextList == Guid.Empty)
				{
					// couldn't find any object for the given name
					return null;
				}

				return (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, gdTextList).Object;
			}

			/// <summary>
			/// Scans every object of the project in turn and returns the first text list whose name
			/// matches without regard to case; Guid.Empty means no match.
			/// </summary>
			private Guid FindTextListByName(string stObjName)
			{
				foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(_nProjectHandle))
				{
					IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gd);

					if (typeof(ITextListObject).IsAssignableFrom(moStub.ObjectType) && moStub.Name.Equals(stObjName, StringComparison.OrdinalIgnoreCase))
					{
						return gd;
					}
				}
				return Guid.Empty;
			}

			private string _stTextList;
			private Dictionary<string, Guid> _dictTextListName2ObjectGuid;
        }

        private class UnqualifiedTextSearcher : TextListTextSearcher
        {
			public UnqualifiedTextSearcher(int nProjectHandle)
				: base(nProjectHandle)
			{
            }


            /// <summary>
            /// Returns the first text list that contains the text ID, in the order the utilities
            /// return them. If the utilities component cannot be created, any exception is caught
            /// and the lookup ends as TextListObjectNotFound.
            /// </summary>
            protected override ITextListObject GetTextListObject(string stText)
            {
				IObjectManagerUtilities objectUtilities;
                try
                {
					objectUtilities = (IObjectManagerUtilities) ComponentManager.Singleton.CreateInstance(Guids.ObjectManagerUtilities);
                }
                catch
                {
                    return null;
                }

                List<IObject> textLists = objectUtilities.GetAllObjects(_nProjectHandle, typeof(ITextListObject), Guid.Empty);

                foreach (IObject textList in textLists)
                {
                    ITextListObject tlo = textList as ITextListObject;
                    Debug.Assert(tlo != null, "tlo != null");

                    int nDummy;
                    if (tlo.ContainsText(stText, 0, out nDummy))
                        return tlo;
                }
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Language names of the effective culture, computed on first access and refreshed whenever the
    /// component manager reports a culture change.
    /// </summary>
    internal static class LocalizationLanguages
    {
        internal static StringComparer LanguageComparer
        {
            get
            {
                return StringComparer.OrdinalIgnoreCase;
            }
        }

        /// <summary>
        /// Example: an effective culture named de-DE gives SpecificLanguage de-DE and
        /// NeutralLanguage de.
        /// </summary>
        internal static string SpecificLanguage
        {
            get 
            {
                Initialize();
                return s_stSpecificLanguage;
            }
        }

        internal static string NeutralLanguage
        {
            get 
            {
                Initialize();
                return s_stNeutralLanguage;
            }
        }

        /// <summary>
        /// The s_attached flag makes the event subscription happen once; later calls only read the
        /// cached names.
        /// </summary>
        private static void Initialize()
        {
            if (s_attached)
                return;

            AssignLanguageNames();
            ComponentManager cm = ComponentManager.Singleton;
            cm.EffectiveCultureChanged += EffectiveCultureChanged;
            s_attached = true;
        }

        private static void AssignLanguageNames()
        {
            s_stSpecificLanguage = ComponentManager.Singleton.EffectiveCulture.Name;
            s_stNeutralLanguage = ComponentManager.Singleton.EffectiveCulture.TwoLetterISOLanguageName;
        }

        private static void EffectiveCultureChanged(object sender, EventArgs e)
        {
            AssignLanguageNames();
        }

        private static string s_stSpecificLanguage;
        private static string s_stNeutralLanguage;
        private static bool s_attached = false;
    }



	/// <summary>
	/// Serializable table from library ID to the text list snapshots for that library. References
	/// are first collected with AddReference and then turned into snapshots by FillTable.
	/// </summary>
	[TypeGuid("{3745422F-11E7-439b-B975-8A95C0739E7C}")]
	[StorageVersion("3.4.3.0")]
	public class PersistantTextsTable : GenericObject2
	{
		/// <summary>
		/// Text lists stored by library ID
		/// </summary>
		[DefaultSerialization("Libraries")]
		[StorageVersion("3.4.3.0")]
		private Hashtable _htLibId2Textlist = new CaseInsensitiveHashtable();


		/// <summary>
		/// Pending references, used as a set whose values are always null. Unlike the library
		/// table, this field has no serialization attribute.
		/// </summary>
		private Dictionary<ReferenceEntry, object> _dictReferences;

		private class ReferenceEntry
		{
			private int _nProjectHandle;
			private Guid _gdObject;
			private string _stLibId;

			public ReferenceEntry(string stLibId, int nProjectHandle, Guid gdObject)
			{
				_stLibId = stLibId;
				_nProjectHandle = nProjectHandle;
				_gdObject = gdObject;
			}

			public int ProjectHandle
			{
				get { return _nProjectHandle; }
			}

			public Guid ObjectGuid
			{
				get { return _gdObject; }
			}

			public string LibraryId
			{
				get { return _stLibId; }
			}

			/// <summary>
			/// Equality and hash ignore the library ID, so adding the same text list again under a
			/// different library ID does not create a second entry.
			/// </summary>
			public override bool Equals(object obj)
			{
				ReferenceEntry re = obj as ReferenceEntry;
				if (re == null)
					return false;

				return re._gdObject == _gdObject && re._nProjectHandle == _nProjectHandle;
			}

			public override int GetHashCode()
			{
				return _gdObject.GetHashCode() ^ _nProjectHandle.GetHashCode();
			}
		}

		/// <summary>
		/// Adds a reference to the table once
		/// </summary>
		public void AddReference(string stLibraryId, int nProjectHandleTextList, Guid gdTextList)
		{
			if (_dictReferences == null)
				_dictReferences = new Dictionary<ReferenceEntry, object>();

			_dictReferences[new ReferenceEntry(stLibraryId, nProjectHandleTextList, gdTextList)] = null;
		}

		/// <summary>
		/// Fill the table using the previously added references
		/// </summary>
		public void FillTable()
		{
			if (_dictReferences != null)
			{
				// Each reference opens its text list for reading and adds it under its library ID,
				// creating the per-library collection on first use.
				foreach (ReferenceEntry re in _dictReferences.Keys)
				{
					IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(re.ProjectHandle, re.ObjectGuid);
					ITextListObject tlo = (ITextListObject)mo.Object;

					PersistantTextListObjects entries;
					if (!TryGetValue(re.LibraryId, out entries))
					{
						entries = new PersistantTextListObjects();
						_htLibId2Textlist[re.LibraryId] = entries;
					}

					entries.AddTextList(tlo);
				}
			}
		}


		/// <summary>
		/// A null or empty library ID throws instead of returning false; the lookup itself ignores
		/// case.
		/// </summary>
		public bool TryGetValue(string stLibId, out PersistantTextListObjects textlists)
		{
			if (stLibId == null)
				throw new ArgumentNullException("stLibId");
			if (stLibId == string.Empty)
				throw new ArgumentException("stLibId");

			textlists = (PELTELOR.ElreVia.VisualElemRepository.PersistantTextListObjects)_htLibId2Textlist[stLibId];
			if (textlists == null)
				return false;

			return true;
		}
	}

	[TypeGuid("{2BCDB501-7A42-4967-A6BE-31D93CA6BC51}")]
	[StorageVersion("3.4.3.0")]
	public class PersistantTextListObjects : GenericObject2
	{
		/// <summary>
		/// Text lists stored by text list name
		/// </summary>
		[DefaultSerialization("TextLists")]
		[StorageVersion("3.4.3.0")]
		private Hashtable _htName2TextList = new CaseInsensitiveHashtable();

		public bool TryGetValue(string stTextListName, out PersistantTextListObject textlist)
		{
			if (stTextListName == null)
				throw new ArgumentNullException("stTextListName");
			if (stTextListName == string.Empty)
				throw new ArgumentException("stTextListName");

			textlist = (PersistantTextListObject)_htName2TextList[stTextListName];
			if (textlist == null)
				return false;

			return true;
		}

		/// <summary>
		/// Copies the values into a new list, so the returned sequence is not affected by later
		/// additions.
		/// </summary>
		public IEnumerable<PersistantTextListObject> AllTextLists
		{
			get
			{
				List<PersistantTextListObject> textLists = new List<PersistantTextListObject>();
				foreach (PersistantTextListObject textList in _htName2TextList.Values)
					textLists.Add(textList);
				return textLists;
			}
		}

		/// <summary>
		/// A list whose name is already present, compared without regard to case, keeps its first
		/// snapshot and is not refreshed.
		/// </summary>
		public void AddTextList(ITextListObject textList)
		{
			if (textList == null)
				throw new ArgumentNullException("textList");

			PersistantTextListObject persTextList;
			if (!TryGetValue(textList.MetaObject.Name, out persTextList))
			{
				persTextList = new PersistantTextListObject(textList);
				_htName2TextList.Add(textList.MetaObject.Name, persTextList);
			}
		}

#region constructors

		public PersistantTextListObjects()
		{

		}

#endregion
	}


	[TypeGuid("{71434D8A-DE76-44ed-AB09-C38352484266}")]
	[StorageVersion("3.4.3.0")]
	public class PersistantTextListObject : GenericObject2
	{
		/// <summary>
		/// Name of the text list
		/// </summary>
		[DefaultSerialization("Name")]
		[StorageVersion("3.4.3.0")]
		private string _stName;
		/// <summary>
		/// Text list entries stored by ID
		/// </summary>
		[DefaultSerialization("Entries")]
		[StorageVersion("3.4.3.0")]
		private Hashtable _htId2Entry = new CaseInsensitiveHashtable();

		#region construction

		public PersistantTextListObject()
		{
		}

		/// <summary>
		/// Snapshots every row keyed by its ID; among rows whose IDs differ only in case, only the
		/// last one is kept.
		/// </summary>
		public PersistantTextListObject(ITextListObject textList)
		{
			if (textList == null)
				throw new ArgumentNullException("textList");

			_stName = textList.MetaObject.Name;
			for (int i = 0; i < textList.Count; i++)
			{
				ITextListRow row = textList.GetTextListRowAt(i);
				_htId2Entry[row.ID] = new PersistantTextListEntry(row, textList.Languages);
			}
		}

		#endregion

		#region public methods

		public bool TryGetValue(string stId, out PersistantTextListEntry entry)
		{
			if (stId == null)
				throw new ArgumentNullException("stId");
			if (stId == string.Empty)
				throw new ArgumentException("stId");

			entry = (PersistantTextListEntry)_htId2Entry[stId];
			if (entry == null)
				return false;

			return true;
		}

		#endregion
	}

	[TypeGuid("{CDEEC69A-4922-427c-8588-064F2AD8AC29}")]
	[StorageVersion("3.4.3.0")]
	public class PersistantTextListEntry : GenericObject2
	{
		/// <summary>
		/// ID of the text list entry
		/// </summary>
		[DefaultSerialization("Id")]
		[StorageVersion("3.4.3.0")]
		private string _stId;
		/// <summary>
		/// Default text
		/// </summary>
		[DefaultSerialization("Default")]
		[StorageVersion("3.4.3.0")]
		private string _stDefault;
		/// <summary>
		/// Text entries stored by language
		/// </summary>
		[DefaultSerialization("LanguageTexts")]
		[StorageVersion("3.4.3.0")]
		private Hashtable _htLang2Text = new CaseInsensitiveHashtable();

		#region construction

		public PersistantTextListEntry()
		{
		}

		public PersistantTextListEntry(ITextListRow row, ArrayList languages)
		{
			if (row == null)
				throw new ArgumentNullException("row");
			if (languages == null)
				throw new ArgumentNullException("languages");
			// Rejects a row whose Count differs from its number of language texts before anything
			// is copied.
			if (row.Count != row.LanguageTexts.Count)
				throw new ArgumentNullException("inconsistent sizes", "row, languages");

			_stDefault = row.Default;
			_stId = row.ID;
			// Pairs language names with the row's texts by index, so languages must be ordered
			// like the row's LanguageTexts.
			for (int i = 0; i < languages.Count; i++)
			{
				_htLang2Text[(string)languages[i]] = (string)row.LanguageTexts[i];
			}
		}
		#endregion

		#region public methods

		public string DefaultText
		{
			get { return _stDefault; }
		}

		public string Id
		{
			get { return _stId; }
		}

		/// <summary>
		/// Returns null for a language that was not stored; the default text is not substituted
		/// here.
		/// </summary>
		public string GetLanguageText(string stLanguage)
		{
			if (stLanguage == null)
				throw new ArgumentNullException("stLanguage");
			if (stLanguage == string.Empty)
				throw new ArgumentException("stLanguage");

			return (string)_htLang2Text[stLanguage];
		}

		#endregion
	}
}
