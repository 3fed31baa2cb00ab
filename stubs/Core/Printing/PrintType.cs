// Part of the stand-in for the platform: what a print run is for, handed to the painters in the print
// context (the print engine of part 102 sets it).
namespace PELTELOR.ElreVia.Core.Printing
{
    public enum PrintType
    {
        SingleEditor,
        DocumentProject,
        PreviewPage,
        Print,
        /// <summary>The trace editor's (part 143) names: the editor printed alone, the project's documentation.</summary>
        prtFile = SingleEditor,
        prtDocumentation = DocumentProject
    }
}
