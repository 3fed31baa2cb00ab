// Part of the stand-in for the platform: the source position of a message in a visualization, with the element it
// points at (part 073's VisualSourcePosition has it; part 122 sets it).
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualSourcePosition2
    {
        void SetElementNumber(short iElementIndexOrID);

        long Position { get; }
    }
}
