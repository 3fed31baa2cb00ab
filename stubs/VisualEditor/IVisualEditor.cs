// Part of the stand-in for the platform: the visualization editors (part 137, not built), as far
// as the text list commands (part 034) ask whether one is the active view.
namespace PELTELOR.ElreVia.VisualEditor
{
    public interface IVisualEditor
    {
    }

    public interface ICompoundVisualEditor
    {
    }
}
