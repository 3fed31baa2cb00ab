// The instance names of the elements for the textual (old compiler) code generation; the class was missing
// from the source. (Session 6: declared; members follow.)
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    internal class ElementInstanceNameHelper_Textual
    {
    }
}
