// Turns the expressions of the web visualization into reverse Polish notation for the XML description; the
// class was missing from the source. (Session 6: declared; members follow.)
namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
    internal class RPNGenerator
    {
    }
}
