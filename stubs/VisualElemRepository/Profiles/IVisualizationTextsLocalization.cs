// Part of the stand-in for the platform: the interface IVisualizationTextsLocalization of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationTextsLocalization
    {
        /// <summary>Makes the texts of the library (its id) the ones that are looked up.</summary>
        void Initialize(string stLibraryId);

        /// <summary>The text of the combined text id in the language; result tells why there is none (null).</summary>
        string GetLocalizedText(string combinedTextId, string stLanguageIdentifier, out LocalizationResult result);
    }
}
