// Part of the stand-in for the platform: the result of looking up a localized text of a visualization library
// (LocalizationResult; part 122's text localization helpers give it), as far as the visualization parts use it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public enum LocalizationResult
    {
        Success,
        /// <summary>The text list has the text id, but no text in the language asked for.</summary>
        NoTextToDisplayForGivenLanguage,
        InvalidHandle,
        CannotDecodeTextId,
        TextListObjectNotFound,
        TextIdNotFound,
        // The element repository's (part 122) names of the results.
        Ok = Success, TextListNotFound = TextListObjectNotFound, TextIdNotFoundInTextList = TextIdNotFound,
        LanguageIdNotFound = NoTextToDisplayForGivenLanguage, MissingTextId = CannotDecodeTextId,
        LibraryTextsNotFound = 6, EmptyTranslation = 7
    }
}
