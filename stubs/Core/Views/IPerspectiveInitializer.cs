// Part of the stand-in for the platform: the perspectives (arrangements of views) of the frame and
// the initializers that the parts give to choose which views a perspective opens and keeps.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IPerspective
    {
        string Name { get; }
    }

    public interface IPerspectiveInitializer
    {
        IEnumerable<IView> OpenViews(IPerspective perspective);
        bool ShouldRemainOpen(IPerspective perspective, IView view);
    }
}
