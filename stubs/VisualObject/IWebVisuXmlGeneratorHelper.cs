// Part of the stand-in for the platform: the interface IWebVisuXmlGeneratorHelper of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IWebVisuXmlGeneratorHelper
    {
        /// <summary>The variables that the element needs in the web visualization besides its own.</summary>
        System.Collections.Generic.ICollection<string> GetAdditionalVariables(PELTELOR.ElreVia.VisualElem.IVisualElem visualElem, System.Guid gdOnlineApplication, int iProjectHandle, System.Collections.Generic.List<string> lstErrors);

        System.Collections.Generic.ICollection<string> GetAdditionalExpressions(PELTELOR.ElreVia.VisualElem.IVisualElem visualElem, System.Guid gdOnlineApplication, int iProjectHandle, System.Collections.Generic.List<string> lstErrors);
    }
}
