// Part of the stand-in for the platform: the view settings of the visualization manager (part 073 implements them;
// 121 and 122 read the style name through IVisualManagerViewSettings5), as 073's contracts declare them.
namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>Stored with the view settings, hence its TypeGuid (a new one: the original's is not in the source).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{970A7F35-EF57-40D2-9A5B-F4A95FD7769A}")]
    public enum VisualClientSizeMode
    {
        BestFit,
        Fixed,
        UserdefinedSize
    }

    public interface IVisualManagerViewSettings
    {
        bool BestFit { get; set; }
        System.Drawing.Size ClientSize { get; set; }
        VisualClientSizeMode ClientSizeMode { get; set; }
        int MemoryBufferSize { get; set; }
        bool OpenTargetvisu { get; }
        int PaintBufferSize { get; set; }
        string StartVisu { get; set; }
    }

    public interface IVisualManagerViewSettings2 : IVisualManagerViewSettings
    {
        bool InternalVisualization { get; }
    }

    public interface IVisualManagerViewSettings3 : IVisualManagerViewSettings2
    {
        bool UseCurrentVisuGlobally { get; set; }
    }

    public interface IVisualManagerViewSettings4 : IVisualManagerViewSettings3
    {
    }

    public interface IVisualManagerViewSettings5 : IVisualManagerViewSettings4
    {
        string VisualizationStyle { get; set; }
    }
}
