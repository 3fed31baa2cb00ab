// Part of the stand-in for the platform: a panel that shows one of its child controls at a time.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Utilities
{
    public class SwitchPanel : Panel
    {
        /// <summary>Shows the child control (filling the panel) and hides the others.</summary>
        public void Activate(Control control)
        {
            foreach (Control child in Controls)
            {
                bool bActive = child == control;
                if (bActive)
                    child.Dock = DockStyle.Fill;
                child.Visible = bActive;
            }
        }
    }
}
