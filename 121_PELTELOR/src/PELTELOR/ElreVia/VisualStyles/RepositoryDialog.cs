/*
 * Shows a RepositoryControl inside a dialog form and sets the control's modes before it loads its
 * content.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualStyles.Resources;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.ElreVia.VisualStyles
{
    public partial class RepositoryDialog : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RepositoryDialog()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the control, and precede its OnLoad,
            // which passes these values on; false, false disables select and simple mode.
            _repositoryControl.Initialize(false, false, new Guid("{A1938F4B-56A9-4254-BACE-06A7D9F243B9}"));
        }
    }
}
