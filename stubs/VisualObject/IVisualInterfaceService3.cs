// Part of the stand-in for the platform: the interface IVisualInterfaceService3 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualInterfaceService3 : IVisualInterfaceService2
    {
        /// <summary>The errors found in the interface's declaration.</summary>
        IVisualInterfaceErrorMessage[] GetErrorMessages();
    }
}
