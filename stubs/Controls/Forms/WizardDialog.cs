// Part of the stand-in for the platform: the base of the wizard dialogs, a form filled by a
// WizardControl whose button clicks come to the overridable On...Click methods
// (PELTELOR.ElreVia.Controls.Forms).
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Controls.Forms
{
    public class WizardDialog : Form
    {
        public enum TitleModes
        {
            None,
            PageTitle,
            DialogTitle
        }

        protected WizardControl wizardControl;

        public WizardDialog()
        {
            wizardControl = new WizardControl();
            wizardControl.Dock = DockStyle.Fill;
            wizardControl.BackClick += (s, e) => OnBackClick(s, e);
            wizardControl.NextClick += (s, e) => OnNextClick(s, e);
            wizardControl.FinishClick += (s, e) => OnFinishClick(s, e);
            wizardControl.CancelClick += (s, e) => OnCancelClick(s, e);
            wizardControl.CloseClick += (s, e) => OnCloseClick(s, e);
            wizardControl.WizardPageEnter += (wp, wc) => OnWizardPageEnter(wp, wc);
            Controls.Add(wizardControl);
            StartPosition = FormStartPosition.CenterParent;
        }

        public TitleModes TitleMode { get; set; }

        protected virtual void OnBackClick(object sender, CancelEventArgs e)
        {
        }

        protected virtual void OnNextClick(object sender, CancelEventArgs e)
        {
        }

        /// <summary>Closes the dialog with OK.</summary>
        protected virtual void OnFinishClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>Closes the dialog with Cancel.</summary>
        protected virtual void OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected virtual void OnCloseClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>Shows the page's title when TitleMode asks for it.</summary>
        protected virtual void OnWizardPageEnter(WizardPage wp, WizardControl wc)
        {
            if (TitleMode == TitleModes.PageTitle)
                wc.Title = wp.Title;
        }
    }
}
