// Part of the stand-in for the platform: shows the common dialogs for their owner (the platform scales them
// on high-DPI screens; Windows Forms under Mono shows them as they are) (PELTELOR.ElreVia.Controls.Controls).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public static class HighDpiHelper
    {
        public static DialogResult ShowDialog(CommonDialog dialog, IWin32Window owner)
        {
            return dialog.ShowDialog(owner);
        }
    }
}
