using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Base class of the private helper classes, which handle localization of signatures during compilation.
    /// </summary>
    public abstract class LocalizationHelperBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected LocalizationHelperBase()
        {
        }

        /// <summary>
        /// Gets a text list id / text id pair from combined text id
        /// </summary>
        /// <param name="combinedTextId">combined id</param>
        /// <param name="stTextList">Receives TextListId if there was one.</param>
        /// <param name="stTextId">Receives TextId</param>
        /// <returns>true on success, else false.</returns>
        protected bool SplitTextListId(string combinedTextId, out string stTextList, out string stTextId)
        {
            Debug.Assert(combinedTextId != null);
            stTextList = stTextId = null;
            // Empty parts are dropped: "List.Id" gives list "List" and id "Id", and "Id" gives the
            // id only. ".Id" and "Id." also count as a bare id. "a.b.c", "" and "." give false,
            // with both outputs null.
            string[] astSplits = combinedTextId.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (astSplits.Length == 1)
            {
                stTextId = astSplits[0];
                return true;
            }
            if (astSplits.Length == 2)
            {
                stTextList = astSplits[0];
                stTextId = astSplits[1];
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Helper class for text localization during compilation. 
    /// This class provides access to localized texts in the active profile.
    /// </summary>
    [TypeGuid("{F5389F6F-27D7-497b-94D3-811B8CE5DA53}")]
    public class ActiveProfileLocalizationHelper : LocalizationHelperBase, IVisualizationTextsLocalization
    {
        #region IVisualizationTextsLocalization Members

        PersistantTextListObjects _textLists;

        /// <summary>
        /// Initializie this localization helper.
        /// </summary>
        /// <param name="stLibraryId">
        /// LibraryId or VisualizationElement.CurrentProjectElementsGuid.ToString("B")
        /// </param>
        public void Initialize(string stLibraryId)
        {
            // The active profile's texts take precedence. Extensions are searched only when it
            // lacks the library, in the order ActiveExtensions yields them, and the first one
            // holding the library ends the search.
            if (!VisualProfileManager.Singleton._ActiveProfile.RepositoryProfileInternal._Content.PersistantTexts.TryGetValue(
                                                            stLibraryId, out this._textLists))
            {
                if (VisualProfileManager.Singleton.ActiveExtensions != null)
                {
                    foreach (IVisualizationProfile profile in VisualProfileManager.Singleton.ActiveExtensions)
                    {
                        IVisualizationExtension vep = profile as IVisualizationExtension;

                        if (vep != null)
                        {
                            RepositoryContent repcont = ((IVisualizationProfile2)vep).RepositoryProfile.Content as RepositoryContent;
                            if (repcont != null && repcont.PersistantTexts.TryGetValue(stLibraryId, out this._textLists))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get localized text for id
        /// </summary>
        /// <param name="combinedTextId">
        /// Combined text id of the form "&lt;TextListId&gt;.&lt;TextId&gt;" or the text id itself
        /// </param>
        /// <param name="stLanguageIdentifier">Language id</param>
        /// <param name="result">
        /// Receives information about the search result.
        /// Check this ALWAYS, since the returned string might be not null in case of failure!
        /// Check before you use, and if the returned string IS null, YOU HAVE TO USE the old text 
        /// id as display name!
        /// </param>
        /// <returns>
        /// The localized string, or the default translation or possibly null,
        /// If translation fails. Always check result, since this string
        /// might be not null also for a failing translation!
        /// </returns>
        public string GetLocalizedText(string combinedTextId, string stLanguageIdentifier, out LocalizationResult result)
        {
            // Without Initialize, or when no profile held the library, every lookup fails with
            // LibraryTextsNotFound.
            if (this._textLists == null)
            {
                result = LocalizationResult.LibraryTextsNotFound;
                return null;
            }
            string stTextListId, stTextId;
            if (!SplitTextListId(combinedTextId, out stTextListId, out stTextId))
            {
                result = LocalizationResult.MissingTextId;
                return null;
            }
            PersistantTextListObject textList = this.GetTextList(stTextListId, stTextId);
            if (textList == null)
            {
                result = LocalizationResult.TextListNotFound;
                return null;
            }
            PersistantTextListEntry textEntry;
            if (!textList.TryGetValue(stTextId, out textEntry))
            {
                result = LocalizationResult.TextIdNotFoundInTextList;
                return null;
            }
            string stLocalized = textEntry.GetLanguageText(stLanguageIdentifier);
            // A null or empty translation falls back to the entry's default text, returned with
            // EmptyTranslation. Callers must check the result, not the string.
            if (String.IsNullOrEmpty(stLocalized))
            {
                result = LocalizationResult.EmptyTranslation;
                return textEntry.DefaultText;
            }
            result = LocalizationResult.Success;
            return stLocalized;
        }

        /// <summary>
        /// Gets a text list object by text list id. 
        /// If text list id is null, then all text lists are queried 
        /// for text id and the first corresponding object is taken.
        /// If no object was found, null is returned.
        /// </summary>
        /// <param name="stTextListId">text list id or null</param>
        /// <param name="stTextId">text id</param>
        /// <returns>text list object or null</returns>
        private PersistantTextListObject GetTextList(string stTextListId, string stTextId)
        {
            // Without a list prefix the first list containing the id wins. An id present in
            // several lists resolves to whichever list AllTextLists yields first.
            if (stTextListId == null)
            {
                return FindFirstTextListWithText(stTextId);
            }
            else
            {
                PersistantTextListObject textList;
                this._textLists.TryGetValue(stTextListId, out textList);
                return textList;
            }
        }

        private PersistantTextListObject FindFirstTextListWithText(string stTextId)
        {
            PersistantTextListEntry tle;
            foreach (PersistantTextListObject textList in this._textLists.AllTextLists)
            {
                if (textList.TryGetValue(stTextId, out tle))
                {
                    return textList;
                }
            }
            return null;
        }

        #endregion
    }
}
