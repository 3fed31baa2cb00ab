// Part of the stand-in for the platform: what a print run is for, handed to the painters in the print
// context (the print engine of part 102 sets it).
namespace PELTELOR.ElreVia.Core.Printing
{
    public enum PrintType
    {
        SingleEditor,
        DocumentProject,
        PreviewPage,
        Print
    }
}
