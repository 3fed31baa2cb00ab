// Part of the stand-in for the platform: a view that handles keys itself before the frame's
// shortcuts do.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IKeyHandlingView
    {
        bool InterceptKeys { get; }

        bool HandleKeyDown(KeyEventArgs e);

        bool HandleKeyUp(KeyEventArgs e);
    }
}
