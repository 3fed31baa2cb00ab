// Part of the stand-in for the platform: the interface IVisualInterfaceErrorMessage of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
using PELTELOR.ElreVia.Core.Messages;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualInterfaceErrorMessage
    {
        string Message { get; }
        Severity Severity { get; }
        long SourcePosition { get; }
    }
}
