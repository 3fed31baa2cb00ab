// Part of the stand-in for the platform: the interface IVisualObjectSearchAlgorithms3 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
using System;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObjectSearchAlgorithms3 : IVisualObjectSearchAlgorithms2
    {
        string GetObjectPathWithContext(int iProjectHandle, Guid gdObject, int iProjectHandleApp, Guid gdApp);
    }
}
