// Part of the stand-in for the platform: the main frame (the stand-in is
// PELTELOR.ElreVia.Core.Views.MainFrame).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IFrame
    {
        Form Form { get; }
    }
}
