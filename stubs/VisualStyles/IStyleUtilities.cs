// Part of the stand-in for the platform: the interface IStyleUtilities of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IStyleUtilities
    {
        IVisualizationStyle DeriveStyle(int nProjectHandle, System.Guid gdObject, out string stStyleNotInstalled);

        System.Collections.Generic.ICollection<IVisualizationStyleEntry> FilterStyleEntries(IVisualizationStyle style, VisualizationStyleEntryType typeToFilterFor);

        /// <summary>The installed style of the name and company with the highest version; null where none is.</summary>
        IVisualizationStyle FindNewestInstalledStyle(string stName, string stCompany);
        string GetDefaultStyleDisplayName();
    }
}
