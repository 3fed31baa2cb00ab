// Part of the stand-in for the platform: one page of a WizardControl (PELTELOR.ElreVia.Controls.Controls).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class WizardPage : Panel
    {
        /// <summary>True when the page covers the wizard's picture too.</summary>
        public bool FullPage { get; set; }

        /// <summary>True while the page is the one shown.</summary>
        public bool Selected { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
