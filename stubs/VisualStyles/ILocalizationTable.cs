// Part of the stand-in for the platform: the localization table of a visualization style (121 implements it,
// 064 reads it through IVisualizationStyle.Localization), as far as the parts use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface ILocalizationTable
    {
        string GetLocalizedText(string stKey, out bool bLocalized);

        string GetLocalizedText(string stKey);
    }
}
