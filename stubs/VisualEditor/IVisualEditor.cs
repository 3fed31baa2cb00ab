// Part of the stand-in for the platform: the visualization editors (part 137, not built), as far
// as the text list commands (part 034) ask whether one is the active view.
namespace PELTELOR.ElreVia.VisualEditor
{
    public interface IVisualEditor
    {
        /// <summary>The visualization object that the editor shows.</summary>
        System.Guid ObjectGuid { get; }

        int ProjectHandle { get; }
    }

    public interface ICompoundVisualEditor
    {
    }
}
