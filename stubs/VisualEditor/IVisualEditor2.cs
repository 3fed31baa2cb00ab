// Part of the stand-in for the platform: the visual editor control's interface (part 137) that takes
// the name of the visualization it shows, as the paint commands of part 007 set it.
namespace PELTELOR.ElreVia.VisualEditor
{
    public interface IVisualEditor2 : IVisualEditor
    {
        string VisualizationName { get; set; }
    }
}
