// Part of the stand-in for the platform: the source position of a message in a visualization, with the element it
// points at (part 073's VisualSourcePosition has it; part 122 sets it).
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualSourcePosition2 : IVisualSourcePosition
    {
        void SetElementNumber(short iElementIndexOrID);

        /// <summary>The type node (of the element) the position points at.</summary>
        void SetTypeNodeId(short id);

        /// <summary>Whether the position is one of the compiled code.</summary>
        void SetCompilePosition(bool bValue);

        /// <summary>Whether the position is one of a configured input (its event and action numbers).</summary>
        void SetConfiguredInput(bool bValue);

        int ConfiguredInputEventNr { get; set; }

        int ConfiguredInputActionNr { get; set; }

        long Position { get; }
    }
}
