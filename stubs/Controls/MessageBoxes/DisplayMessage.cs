// Part of the stand-in for the platform: message boxes shown before the engine's message service exists.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.MessageBoxes
{
    public static class DisplayMessage
    {
        public static void Error(string stMessage)
        {
            MessageBox.Show(stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Information(string stMessage)
        {
            MessageBox.Show(stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
