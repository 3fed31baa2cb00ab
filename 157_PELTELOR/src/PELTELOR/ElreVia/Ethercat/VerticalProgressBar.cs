/*
 * A WinForms ProgressBar that draws itself vertically.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ethercat
{
    public class VerticalProgressBar:ProgressBar
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // OR-ing keeps the styles already set by the base class.
                cp.Style |= 0x04; // PBS_VERTICAL
                return cp;
            }
        }
    }
}
