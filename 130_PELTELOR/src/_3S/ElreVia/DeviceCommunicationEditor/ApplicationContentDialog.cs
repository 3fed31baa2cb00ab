/*
 * Dialog showing an application name and an embedded ApplicationContentDiffView that compares the
 * project's application content with the appContent passed in. The left side is labelled for the
 * IDE and the right side for the PLC. Initialize fills it after construction.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopicAttribute("core.deviceeditor.editor.chm::/applications.htm")]
	public partial class ApplicationContentDialog : Form
	{
		public ApplicationContentDialog()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Replaces the panel's contents with the view's control, fills the panel with it,
        /// refreshes it and focuses it; returns true in every case, including a null view.
        /// </summary>
        bool SetEmbeddedDiffViewer(ApplicationContentDiffView pdv)
        {
            if (pdv != null)
            {
                pdv.EmbeddedControl.Dock = DockStyle.Fill;
                _panel.Controls.Clear();
                _panel.Controls.Add(pdv.EmbeddedControl);
                pdv.UpdateContents(true);
                pdv.EmbeddedControl.Focus();
            }
            return true;
        }

        internal void Initialize(string stAppName, IApplicationContent appContent, IApplicationContent appContentProject)
        {
            _applicationNameIDETextBox.Text = stAppName;
            ApplicationContentDiffView pdv = new ApplicationContentDiffView();
            pdv.Initialize(appContentProject, appContent);
            if (!SetEmbeddedDiffViewer(pdv))
            {
               return;
            }
            _leftLabel.Text = Strings.ApplicationContent_Title_IDE;
            _rightLabel.Text = Strings.ApplicationContent_Title_PLC;

            // adapt the side panels
            _leftLabel.Width = (_panel.Width / 2) - 6;
            // Each label gets half the panel width minus 6, and the right label starts 3 pixels
            // after the left one ends; a 400-pixel panel gives two 194-pixel labels.
            _rightLabel.Width = (_panel.Width / 2) - 6;
            _rightLabel.Left = _leftLabel.Right + 3;
        }

        
        private void label3_Click(object sender, EventArgs e)
        {

        }
	}
}
