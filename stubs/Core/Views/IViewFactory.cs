// Part of the stand-in for the platform: a factory of views; the frame creates it by its TypeGuid
// and opens the view it creates (IFrame.OpenView).
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IViewFactory
    {
        string Name { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        IView Create();
    }
}
