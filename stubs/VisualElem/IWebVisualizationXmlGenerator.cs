// Part of the stand-in for the platform: the visual elements' interface of the web visualization's
// XML generator (implemented by part 073), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IWebVisualizationXmlGenerator
    {
        System.Guid OnlineApplication { get; }

        System.Collections.Generic.ICollection<IXmlSnippet> GetRPN(string stExpression);

        void AddError(string stMsg);

        void AddWarning(string stMsg);

        string GetJavaTypeForIECType(string stIecType, System.Guid gdApplication);
    }

    public interface IWebVisualizationXmlGenerator2 : IWebVisualizationXmlGenerator
    {
        PELTELOR.ElreVia.Core.LanguageModel.ICompiledType DetermineResultType(string stExpression);

        string AddNormalizedComplexVariable(string stVariable);
    }

    /// <summary>A piece of the web visualization's XML.</summary>
    public interface IXmlSnippet
    {
        void AppendXmlSnippet(System.Xml.XmlTextWriter xmlwriter);
    }
}
