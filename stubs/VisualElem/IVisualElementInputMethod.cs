// Part of the stand-in for the platform: the interface IVisualElementInputMethod of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElementInputMethod
    {
        bool EventMethod { get; }
        string MethodName { get; }
        string ToCallInEvent { get; }
        IVisualElementInputVariable[] Variables { get; }
    }
}
