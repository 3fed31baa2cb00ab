// Part of the stand-in for the platform: the source position of a message in a visualization, as one number (part
// 073's VisualSourcePosition gives it; 022 reads it).
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualSourcePosition
    {
        long Position { get; }
    }
}
