// Part of the stand-in for the platform: the look of the parts' tool strips (Windows Forms' professional
// renderer, without rounded edges).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Common
{
    public class ProfessionalToolStripRenderer : ToolStripProfessionalRenderer
    {
        public ProfessionalToolStripRenderer()
        {
            RoundedEdges = false;
        }
    }
}
