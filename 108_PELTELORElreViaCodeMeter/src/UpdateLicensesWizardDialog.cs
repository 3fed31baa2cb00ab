/*
 * Drives a wizard for one CodeMeter dongle with three tasks. The user can activate a license with
 * a ticket ID at a license server, write a license request (context) file, or install a license
 * update file. Initialize must run before the dialog is shown, because OnLoad and the finish
 * handlers read _dongleInfo. The chosen radio button fixes the page list in
 * CalculateVisibleWizardPages, and UpdatePageSequence turns that list into the previous and next
 * pages and the button states that OnNextClick and OnBackClick navigate by. Activation runs when
 * leaving the activation page, while request and installation run in OnFinishClick, which keeps
 * the dialog open on any failure.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.MessageBoxes;
using PELTELOR.ElreVia.Controls.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CodeMeter.Properties;

#endregion

namespace PELTELOR.ElreVia.CodeMeter
{
    #region LicenseServer
    
    /// <summary>
    /// Item shown in the license server combo box; OnNextClick reads Url when this item is the
    /// selection, and ToString gives the text the sorted combo box displays and orders by.
    /// </summary>
    internal class LicenseServer
    {
        internal LicenseServer(string stCompany, string stUrl)
        {
            Company = stCompany;
            Url = stUrl;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Company, Url);
        }

        internal readonly string Company;
        internal readonly string Url;
    }

    #endregion // LicenseServer

    #region SoftwareVendor

    /// <summary>
    /// Item shown in the vendor combo box; a vendor with firm code 10 is displayed as its company
    /// name followed by "(Firm Code=10)", and OnFinishClick takes FirmCode from the selected item.
    /// </summary>
    internal class SoftwareVendor
    {
        internal SoftwareVendor(string stCompany, uint nFirmCode, string stActivationMail)
        {
            Company = stCompany;
            FirmCode = nFirmCode;
            ActivationMail = stActivationMail;
        }

        public override string ToString()
        {
            return string.Format("{0} (Firm Code={1})", Company, FirmCode);
        }

        internal readonly string Company;
        internal readonly uint FirmCode;
        internal readonly string ActivationMail;
    }

    #endregion // SoftwareVendor

    #region UpdateLicensesWizardDialog
    
    /// <summary>
    /// This class provides a wizard dialog to activate or request and install licenses.
    /// </summary>
    public class UpdateLicensesWizardDialog : WizardDialog
    {
        #region Attributes

        /// <summary>
        /// Container for required designer variables.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WizardPage _whatToDoPage;
        private RadioButton _activateLicenseRadioButton;
        private RadioButton _requestLicenseRadioButton;
        private RadioButton _installLicenseRadioButton;
        private WizardPage _activationPage;
        private MaskedTextBox _ticketIdTextBox;
        private ComboBox _licenseServerComboBox;
        private WizardPage _requestPage;
        private ComboBox _vendorComboBox;
        private Button _contextFileButton;
        private TextBox _contextFileTextBox;
        private WizardPage _installationPage;
        private Button _installLicenseButton;
        private TextBox _installLicenseTextBox;
        /// <summary>
        /// Page before the selected one in the current visible sequence, or null on the first page;
        /// recomputed by UpdatePageSequence and used by OnBackClick.
        /// </summary>
        private WizardPage _previousPage;
        /// <summary>
        /// Page after the selected one in the current visible sequence, or null on the last page,
        /// which is when Finish replaces Next.
        /// </summary>
        private WizardPage _nextPage;
        private WizardPage _activationFinishPage;
        private SaveFileDialog _saveRequestFileDialog;
        private OpenFileDialog _installLicenseFileDialog;
        /// <summary>
        /// Snapshot of the license list passed to Initialize, or null when none was given; every
        /// reader checks for null.
        /// </summary>
        private ILicenseInfo[] _licenseInfos;
        /// <summary>
        /// Dongle the wizard works on; Initialize rejects null, so after Initialize this is set.
        /// </summary>
        private CodeMeterDongleInfo _dongleInfo;

        #endregion // Attributes

        /// <summary>
        /// Constructor of the wizard dialog.
        /// </summary>
        public UpdateLicensesWizardDialog()
        {
            // The designer code sets SelectedIndex to 4, but OnLoad moves the selection to the
            // first visible page before the user sees it.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes this wizard dialog with a set of license information.
        /// </summary>
        /// <param name="licenseInfos">Further information about some licenses of the dongle.</param>
        /// <param name="dongleInfo">Contains various information about the selected CodeMeter dongle.</param>
        public void Initialize(IEnumerable<ILicenseInfo> licenseInfos, CodeMeterDongleInfo dongleInfo)
        {
            // Checked here rather than later, because OnLoad builds the default file path from
            // dongleInfo.DisplayName and both finish branches use its serial number.
            if (dongleInfo == null)
            {
                throw new ArgumentNullException("dongleInfo");
            }
            // Cleared first so that a second call with null does not keep the list from an earlier
            // call.
            _licenseInfos = null;
            if (licenseInfos != null)
            {
                // Enumerates the sequence once into an array, so later changes to the caller's
                // collection do not alter the combo boxes or the firm code set.
                _licenseInfos = new List<ILicenseInfo>(licenseInfos).ToArray();
            }
            _dongleInfo = dongleInfo;
        }

        /// <summary>
        /// This method is executed while the dialog is shown and is used to initialize some fields of this dialog.
        /// </summary>
        /// <param name="e">Contains no event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Base loading runs first so the wizard control is ready before pages are selected.
            base.OnLoad(e);

            // The initial call selects the first visible page, which is always _whatToDoPage, and
            // sets the buttons for it.
            UpdatePageSequence(true);
            // Runs the page-enter logic for the starting page, since selecting it in code above
            // does not go through the user's navigation path.
            OnWizardPageEnter(wizardControl.WizardPages[wizardControl.SelectedIndex], wizardControl);

            Activate();
            
            // Initialize license server combo box:
            Dictionary<string, string> companyUrl = new Dictionary<string, string>();
            if (_licenseInfos != null)
            {
                foreach (ILicenseInfo licenseInfo in _licenseInfos)
                {
                    // Keeps the first non-empty URL per company; entries without a URL are
                    // skipped, so for (A, ""), (A, "u1"), (A, "u2") the server for A is "u1".
                    if (!companyUrl.ContainsKey(licenseInfo.Company) && !string.IsNullOrEmpty(licenseInfo.ActivationUrl))
                    {
                        companyUrl[licenseInfo.Company] = licenseInfo.ActivationUrl;
                    }
                }
            }
            // Dictionary order does not matter here because the combo box is sorted by each item's
            // displayed text.
            foreach (KeyValuePair<string, string> pair in companyUrl)
            {
                _licenseServerComboBox.Items.Add(new LicenseServer(pair.Key, pair.Value));
            }
            // With no licenses the list stays empty and nothing is selected, so the user must type
            // a server URL.
            if (_licenseServerComboBox.Items.Count > 0)
            {
                _licenseServerComboBox.SelectedIndex = 0;
            }

            // Initialize software vendor combo box:
            {
                Dictionary<string, KeyValuePair<uint, string>> companyFirmCode = new Dictionary<string, KeyValuePair<uint, string>>();
                if (_licenseInfos != null)
                {
                    foreach (ILicenseInfo licenseInfo in _licenseInfos)
                    {
                        // Unlike the server list, the first entry per company is taken whether or
                        // not it has a mail address, so later firm codes for the same company are
                        // not listed.
                        if (!companyFirmCode.ContainsKey(licenseInfo.Company))
                        {
                            companyFirmCode[licenseInfo.Company] = new KeyValuePair<uint, string>(licenseInfo.FirmCode, licenseInfo.ActivationMail);
                        }
                    }
                }
                foreach (KeyValuePair<string, KeyValuePair<uint, string>> pair in companyFirmCode)
                {
                    _vendorComboBox.Items.Add(new SoftwareVendor(pair.Key, pair.Value.Key, pair.Value.Value));
                }
                if (_vendorComboBox.Items.Count > 0)
                {
                    _vendorComboBox.SelectedIndex = 0;
                }

                // Initialize context file path text box:
                _contextFileTextBox.Text = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), _dongleInfo.DisplayName + ".WibuCmRaC");
            }
        }

        /// <summary>
        /// This method is executed when the user wants to move to the next wizard page and checks the input since the last button click. 
        /// </summary>
        /// <param name="sender">The sender of the calling event.</param>
        /// <param name="e">Contains no further data.</param>
        protected override void OnNextClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Navigation is always cancelled for the base wizard; this method moves to _nextPage
            // itself, and each validation failure returns early so the user stays on the page.
            e.Cancel = true;
            WizardPage selectedPage = GetSelectedPage();
            if (selectedPage == _activationPage)
            {
                // Check input for ticket id:
                string stTicketId = _ticketIdTextBox.Text;
                // Accepts exactly five groups of five letters or digits joined by hyphens at
                // positions 5, 11, 17 and 23, such as "ABCDE-12345-FGHIJ-67890-KLMNO"; the length
                // test comes first so the short-circuit never indexes past a shorter string.
                bool bIsValid =
                    (stTicketId.Length == 29)
                    && char.IsLetterOrDigit(stTicketId[0])
                    && char.IsLetterOrDigit(stTicketId[1])
                    && char.IsLetterOrDigit(stTicketId[2])
                    && char.IsLetterOrDigit(stTicketId[3])
                    && char.IsLetterOrDigit(stTicketId[4])
                    && stTicketId[5] == '-'
                    && char.IsLetterOrDigit(stTicketId[6])
                    && char.IsLetterOrDigit(stTicketId[7])
                    && char.IsLetterOrDigit(stTicketId[8])
                    && char.IsLetterOrDigit(stTicketId[9])
                    && char.IsLetterOrDigit(stTicketId[10])
                    && stTicketId[11] == '-'
                    && char.IsLetterOrDigit(stTicketId[12])
                    && char.IsLetterOrDigit(stTicketId[13])
                    && char.IsLetterOrDigit(stTicketId[14])
                    && char.IsLetterOrDigit(stTicketId[15])
                    && char.IsLetterOrDigit(stTicketId[16])
                    && stTicketId[17] == '-'
                    && char.IsLetterOrDigit(stTicketId[18])
                    && char.IsLetterOrDigit(stTicketId[19])
                    && char.IsLetterOrDigit(stTicketId[20])
                    && char.IsLetterOrDigit(stTicketId[21])
                    && char.IsLetterOrDigit(stTicketId[22])
                    && stTicketId[23] == '-'
                    && char.IsLetterOrDigit(stTicketId[24])
                    && char.IsLetterOrDigit(stTicketId[25])
                    && char.IsLetterOrDigit(stTicketId[26])
                    && char.IsLetterOrDigit(stTicketId[27])
                    && char.IsLetterOrDigit(stTicketId[28])
                    ;
                if (!bIsValid)
                {
                    DisplayMessage.Error(Resources.InvalidTicketId);
                    _ticketIdTextBox.Focus();
                    return;
                }

                // Check input for license server:
                LicenseServer licenseServer = _licenseServerComboBox.SelectedItem as LicenseServer;
                string stLicenseServer;
                if (licenseServer != null)
                {
                    stLicenseServer = licenseServer.Url;
                }
                else
                {
                    stLicenseServer = _licenseServerComboBox.Text;
                }
                // Trimmed so that a value of only spaces counts as empty below.
                stLicenseServer = stLicenseServer != null ? stLicenseServer.Trim() : null;
                if (string.IsNullOrEmpty(stLicenseServer))
                {
                    DisplayMessage.Error(Resources.LicenseServerRequired);
                    _licenseServerComboBox.Focus();
                    return;
                }
                try
                {
                    // The Uri constructor accepts only absolute URIs and throws for malformed or
                    // relative text such as "server/path"; its message is shown to the user.
                    new Uri(stLicenseServer);
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    _licenseServerComboBox.Focus();
                    return;
                }

                // Try to activate the license:
                HashSet<uint> firmCodes = new HashSet<uint>();
                if (_licenseInfos != null)
                {
                    foreach (ILicenseInfo licenseInfo in _licenseInfos)
                    {
                        firmCodes.Add(licenseInfo.FirmCode);
                    }
                }
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                // The update reports failure as returned text rather than an exception; null or
                // empty means the activation succeeded.
                string stError = CodeMeterDongle.Update(stTicketId, stLicenseServer, firmCodes, _dongleInfo);
                this.Cursor = System.Windows.Forms.Cursors.Default;
                if (!string.IsNullOrEmpty(stError))
                {
                    DisplayMessage.Error(stError);
                    _licenseServerComboBox.Focus();
                    return;
                }
            }
            // Recomputed before moving, so that leaving _whatToDoPage goes to the first page of
            // the task the radio buttons now select.
            UpdatePageSequence(false);
            SelectPage(_nextPage);
            e.Cancel = true;
        }

        /// <summary>
        /// This method is executed when the user wants to move to the previous wizard page and checks the input since the last button click. 
        /// </summary>
        /// <param name="sender">The sender of the calling event.</param>
        /// <param name="e">Contains no further data.</param>
        protected override void OnBackClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same pattern as Next: the base navigation is cancelled and _previousPage from the
            // freshly computed sequence is selected.
            UpdatePageSequence(false);
            SelectPage(_previousPage);
            e.Cancel = true;
        }

        /// <summary>
        /// This method is executed when the user wants to leave this wizard dialog and checks the input since the last button click. 
        /// </summary>
        /// <param name="sender">The sender of the calling event.</param>
        /// <param name="e">Contains no further data.</param>
        protected override void OnFinishClick(object sender, EventArgs e)
        {
            // Finish is visible only on the last visible page, so this branches on which task's
            // last page is showing; the activation finish page needs no work and falls through to
            // OK.
            WizardPage selectedPage = GetSelectedPage();
            if (selectedPage == _requestPage)
            {
                // Check input for firm code and license server:
                SoftwareVendor vendor = _vendorComboBox.SelectedItem as SoftwareVendor;
                // Taken from the selected vendor, or else parsed from typed text; uint.TryParse
                // rejects text such as "abc" or "-5", leaving the value empty.
                uint? firmCode = null;
                if (vendor != null)
                {
                    firmCode = vendor.FirmCode;
                }
                else
                {
                    uint value;
                    if (uint.TryParse(_vendorComboBox.Text, out value))
                    {
                        firmCode = value;
                    }
                }
                if (!firmCode.HasValue)
                {
                    DisplayMessage.Error(Resources.FirmCodeRequired);
                    _vendorComboBox.Focus();
                    // Setting DialogResult to None keeps the modal dialog open so the user can
                    // correct the input.
                    DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }

                // Try to create file:
                string pathCtx = Path.Combine(Path.GetTempPath(), _dongleInfo.DisplayName + ".WibuCmRaC");
                try
                {
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    using (CodeMeterDongle codeMeter = CodeMeterDongle.CreateBySerialNumber(_dongleInfo.SerialNumber))
                    {
                        codeMeter.CreateContextFile(new uint[] { firmCode.Value }, pathCtx);
                    }
                    // The target path is checked only after the context file was created, so an
                    // empty path still runs the creation and then reports the error.
                    if (_contextFileTextBox.Text.Trim().Length == 0)
                    {
                        DisplayMessage.Error(Resources.FilePathRequired);
                        _contextFileTextBox.Focus();
                        DialogResult = System.Windows.Forms.DialogResult.None;
                        return;
                    }
                    File.Copy(pathCtx, _contextFileTextBox.Text, true);
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
                finally
                {
                    try
                    {
                        // Delete errors are ignored so they cannot replace the success or the
                        // error already shown; File.Delete does not throw when the file does not
                        // exist.
                        File.Delete(pathCtx);
                    }
                    catch
                    {
                        // do nothing
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
            else if (selectedPage == _installationPage)
            {
                // Check input for license file:
                if (_installLicenseTextBox.Text.Trim().Length == 0)
                {
                    DisplayMessage.Error(Resources.FilePathRequired);
                    _installLicenseTextBox.Focus();
                    DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }

                // Try to activate license:
                try
                {
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    using (CodeMeterDongle codeMeter = CodeMeterDongle.CreateBySerialNumber(_dongleInfo.SerialNumber))
                    {
                        // A false result means the dongle did not accept the update file; the user
                        // is told and the dialog stays open with the path box focused.
                        if (codeMeter.InstallUpdateFile(_installLicenseTextBox.Text))
                        {
                            DisplayMessage.Information(string.Format(Resources.LicenseSuccessfullyInstalled, _dongleInfo.DisplayName));
                        }
                        else
                        {
                            DisplayMessage.Error(string.Format(Resources.LicenseNotInstalled, _dongleInfo.DisplayName));
                            _installLicenseTextBox.Focus();
                            DialogResult = System.Windows.Forms.DialogResult.None;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
                finally
                {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
            // Reached only when the current task succeeded or the page needed no action, which
            // closes the modal dialog.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// This method is executed while the user enters a wizard page.
        /// </summary>
        /// <param name="wp">The wizard page that the user has entered.</param>
        /// <param name="wc">The wizard control containing the wizard page.</param>
        protected override void OnWizardPageEnter(WizardPage wp, WizardControl wc)
        {
            base.OnWizardPageEnter(wp, wc);

            // Button states are refreshed on each page entry because the radio button choice may
            // have changed the sequence.
            UpdatePageSequence(false);
            // The ticket box gets focus whenever activation is the chosen task, whichever page was
            // entered.
            if (_activateLicenseRadioButton.Checked)
            {
                _ticketIdTextBox.Focus();
            }
        }

        /// <summary>
        /// Updates the enabled or disabled state of the wizard buttons on every wizard page.
        /// </summary>
        /// <param name="bInitialCall">True if this method is called in the OnLoad() event.</param>
        private void UpdatePageSequence(bool bInitialCall)
        {
            // The list always begins with _whatToDoPage, so index 0 exists on the initial call.
            WizardPage[] visibleWizardPages = CalculateVisibleWizardPages();

            // Select first page of the wizard if this method is the first one called after the dialog was loaded:
            WizardPage selectedPage;
            if (bInitialCall)
            {
                SelectPage(visibleWizardPages[0]);
                selectedPage = visibleWizardPages[0];
            }
            else
            {
                selectedPage = GetSelectedPage();
            }
            // For the activation sequence of three pages with _activationPage selected, the index
            // is 1, giving _whatToDoPage as previous and _activationFinishPage as next.
            int nSelectedIndex = Array.IndexOf(visibleWizardPages, selectedPage);
            _previousPage = null;
            if (nSelectedIndex > 0)
            {
                _previousPage = visibleWizardPages[nSelectedIndex-1];
            }
            _nextPage = null;
            if (nSelectedIndex < visibleWizardPages.Length - 1)
            {
                _nextPage = visibleWizardPages[nSelectedIndex+1];
            }

            // Update buttons:
            wizardControl.EnableBackButton = _previousPage != null ? WizardControl.Status.Enabled : WizardControl.Status.Invisible;
            wizardControl.EnableCancelButton = WizardControl.Status.Enabled;
            wizardControl.EnableCloseButton = WizardControl.Status.Invisible;
            // Finish appears only where there is no next page, and Next only where there is one,
            // so exactly one of them is shown.
            wizardControl.EnableFinishButton = _nextPage == null ? WizardControl.Status.Enabled : WizardControl.Status.Invisible;
            wizardControl.EnableHelpButton = WizardControl.Status.Invisible;
            wizardControl.EnableNextButton = _nextPage != null ? WizardControl.Status.Enabled : WizardControl.Status.Invisible;
            wizardControl.EnableUpdateButton = WizardControl.Status.Invisible;
        }

        /// <summary>
        /// Calculate all necessary wizard pages depended on the user's choice.
        /// </summary>
        /// <returns>List of visible wizard pages.</returns>
        private WizardPage[] CalculateVisibleWizardPages()
        {
            // Activation is checked first; the designer starts with it checked. The page order in
            // each array is the order the wizard walks.
            if (_activateLicenseRadioButton.Checked)
            {
                return new WizardPage[] { _whatToDoPage, _activationPage, _activationFinishPage };
            }
            else if (_installLicenseRadioButton.Checked)
            {
                return new WizardPage[] { _whatToDoPage, _installationPage };
            }
            else if (_requestLicenseRadioButton.Checked)
            {
                return new WizardPage[] { _whatToDoPage, _requestPage };
            }
            else
            {
                // Reached only when no task radio button is checked, leaving a single page on
                // which Finish closes the dialog.
                return new WizardPage[] { _whatToDoPage };
            }
        }

        /// <summary>
        /// Selects the wizard page.
        /// </summary>
        /// <param name="wizardPage">The wizard page to be selected.</param>
        private void SelectPage(WizardPage wizardPage)
        {
            // The page must be one of the control's pages, since the index comes straight from
            // IndexOf.
            wizardControl.SelectedIndex = wizardControl.WizardPages.IndexOf(wizardPage);
        }

        /// <summary>
        /// Returns the currently selected wizard page.
        /// </summary>
        /// <returns>The currently selected wizard page.</returns>
        private WizardPage GetSelectedPage()
        {
            // Reads the page through the control's selected index, so it reflects selections made
            // by SelectPage.
            return wizardControl.WizardPages[wizardControl.SelectedIndex];
        }

        /// <summary>
        /// Shows the save file dialog to define the path of the context file to be saved.
        /// </summary>
        /// <param name="sender">The object invoking this method.</param>
        /// <param name="e">The event args.</param>
        private void _saveRequestButton_Click(object sender, System.EventArgs e)
        {
            // The dialog opens with the current path, so the default desktop path or the previous
            // choice is preselected.
            _saveRequestFileDialog.FileName = _contextFileTextBox.Text;
            if (_saveRequestFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen path is only stored here; the request file is written when Finish is
                // clicked.
                _contextFileTextBox.Text = _saveRequestFileDialog.FileName;
            }
        }

        /// <summary>
        /// Shows the open file dialog to define the path of the update file that should be installed.
        /// </summary>
        /// <param name="sender">The object invoking this method.</param>
        /// <param name="e">The event args.</param>
        private void _installLicenseButton_Click(object sender, System.EventArgs e)
        {
            // Overwrites the placeholder file name set by the designer with the current text box
            // value.
            _installLicenseFileDialog.FileName = _installLicenseTextBox.Text;
            if (_installLicenseFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                _installLicenseTextBox.Text = _installLicenseFileDialog.FileName;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Value to indicate, if the resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases components created by the designer before the base form disposes its
            // controls.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateLicensesWizardDialog));
            this._whatToDoPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._installLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this._requestLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this._activateLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this._activationPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._licenseServerComboBox = new System.Windows.Forms.ComboBox();
            this._ticketIdTextBox = new System.Windows.Forms.MaskedTextBox();
            this._requestPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._contextFileButton = new System.Windows.Forms.Button();
            this._contextFileTextBox = new System.Windows.Forms.TextBox();
            this._vendorComboBox = new System.Windows.Forms.ComboBox();
            this._installationPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._installLicenseButton = new System.Windows.Forms.Button();
            this._installLicenseTextBox = new System.Windows.Forms.TextBox();
            this._activationFinishPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._saveRequestFileDialog = new System.Windows.Forms.SaveFileDialog();
            this._installLicenseFileDialog = new System.Windows.Forms.OpenFileDialog();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label9 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label10 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label11 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label5 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label15 = new System.Windows.Forms.Label();
            this._whatToDoPage.SuspendLayout();
            this._activationPage.SuspendLayout();
            this._requestPage.SuspendLayout();
            this._installationPage.SuspendLayout();
            this._activationFinishPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.Picture = ((System.Drawing.Image)(resources.GetObject("wizardControl.Picture")));
            this.wizardControl.SelectedIndex = 4;
            resources.ApplyResources(this.wizardControl, "wizardControl");
            this.wizardControl.WizardPages.AddRange(new PELTELOR.ElreVia.Controls.Controls.WizardPage[] {
            this._whatToDoPage,
            this._activationPage,
            this._requestPage,
            this._installationPage,
            this._activationFinishPage});
            // 
            // label1
            // 
            label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label7.Name = "label7";
            // 
            // label8
            // 
            label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label9
            // 
            label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label10.Name = "label10";
            // 
            // label11
            // 
            label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label5.Name = "label5";
            // 
            // label15
            // 
            resources.ApplyResources(label15, "label15");
            label15.Name = "label15";
            // 
            // _whatToDoPage
            // 
            resources.ApplyResources(this._whatToDoPage, "_whatToDoPage");
            this._whatToDoPage.Controls.Add(label3);
            this._whatToDoPage.Controls.Add(this._installLicenseRadioButton);
            this._whatToDoPage.Controls.Add(label2);
            this._whatToDoPage.Controls.Add(this._requestLicenseRadioButton);
            this._whatToDoPage.Controls.Add(label1);
            this._whatToDoPage.Controls.Add(this._activateLicenseRadioButton);
            this._whatToDoPage.FullPage = false;
            this._whatToDoPage.Name = "_whatToDoPage";
            this._whatToDoPage.Selected = false;
            // 
            // _installLicenseRadioButton
            // 
            resources.ApplyResources(this._installLicenseRadioButton, "_installLicenseRadioButton");
            this._installLicenseRadioButton.Name = "_installLicenseRadioButton";
            this._installLicenseRadioButton.UseVisualStyleBackColor = true;
            // 
            // _requestLicenseRadioButton
            // 
            resources.ApplyResources(this._requestLicenseRadioButton, "_requestLicenseRadioButton");
            this._requestLicenseRadioButton.Name = "_requestLicenseRadioButton";
            this._requestLicenseRadioButton.UseVisualStyleBackColor = true;
            // 
            // _activateLicenseRadioButton
            // 
            resources.ApplyResources(this._activateLicenseRadioButton, "_activateLicenseRadioButton");
            this._activateLicenseRadioButton.Checked = true;
            this._activateLicenseRadioButton.Name = "_activateLicenseRadioButton";
            this._activateLicenseRadioButton.TabStop = true;
            this._activateLicenseRadioButton.UseVisualStyleBackColor = true;
            // 
            // _activationPage
            // 
            resources.ApplyResources(this._activationPage, "_activationPage");
            this._activationPage.Controls.Add(label7);
            this._activationPage.Controls.Add(this._licenseServerComboBox);
            this._activationPage.Controls.Add(label6);
            this._activationPage.Controls.Add(this._ticketIdTextBox);
            this._activationPage.Controls.Add(label4);
            this._activationPage.FullPage = false;
            this._activationPage.Name = "_activationPage";
            this._activationPage.Selected = false;
            // 
            // _licenseServerComboBox
            // 
            this._licenseServerComboBox.FormattingEnabled = true;
            resources.ApplyResources(this._licenseServerComboBox, "_licenseServerComboBox");
            this._licenseServerComboBox.Name = "_licenseServerComboBox";
            this._licenseServerComboBox.Sorted = true;
            // 
            // _ticketIdTextBox
            // 
            resources.ApplyResources(this._ticketIdTextBox, "_ticketIdTextBox");
            this._ticketIdTextBox.Name = "_ticketIdTextBox";
            // 
            // _requestPage
            // 
            resources.ApplyResources(this._requestPage, "_requestPage");
            this._requestPage.Controls.Add(label5);
            this._requestPage.Controls.Add(this._contextFileButton);
            this._requestPage.Controls.Add(this._contextFileTextBox);
            this._requestPage.Controls.Add(label10);
            this._requestPage.Controls.Add(this._vendorComboBox);
            this._requestPage.Controls.Add(label9);
            this._requestPage.Controls.Add(label8);
            this._requestPage.FullPage = false;
            this._requestPage.Name = "_requestPage";
            this._requestPage.Selected = false;
            // 
            // _contextFileButton
            // 
            resources.ApplyResources(this._contextFileButton, "_contextFileButton");
            this._contextFileButton.Name = "_contextFileButton";
            this._contextFileButton.UseVisualStyleBackColor = true;
            this._contextFileButton.Click += new System.EventHandler(this._saveRequestButton_Click);
            // 
            // _contextFileTextBox
            // 
            resources.ApplyResources(this._contextFileTextBox, "_contextFileTextBox");
            this._contextFileTextBox.Name = "_contextFileTextBox";
            // 
            // _vendorComboBox
            // 
            this._vendorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this._vendorComboBox, "_vendorComboBox");
            this._vendorComboBox.Name = "_vendorComboBox";
            this._vendorComboBox.Sorted = true;
            // 
            // _installationPage
            // 
            resources.ApplyResources(this._installationPage, "_installationPage");
            this._installationPage.Controls.Add(this._installLicenseButton);
            this._installationPage.Controls.Add(this._installLicenseTextBox);
            this._installationPage.Controls.Add(label11);
            this._installationPage.FullPage = false;
            this._installationPage.Name = "_installationPage";
            this._installationPage.Selected = false;
            // 
            // _installLicenseButton
            // 
            resources.ApplyResources(this._installLicenseButton, "_installLicenseButton");
            this._installLicenseButton.Name = "_installLicenseButton";
            this._installLicenseButton.UseVisualStyleBackColor = true;
            this._installLicenseButton.Click += new System.EventHandler(this._installLicenseButton_Click);
            // 
            // _installLicenseTextBox
            // 
            resources.ApplyResources(this._installLicenseTextBox, "_installLicenseTextBox");
            this._installLicenseTextBox.Name = "_installLicenseTextBox";
            // 
            // _activationFinishPage
            // 
            resources.ApplyResources(this._activationFinishPage, "_activationFinishPage");
            this._activationFinishPage.Controls.Add(label15);
            this._activationFinishPage.FullPage = false;
            this._activationFinishPage.Name = "_activationFinishPage";
            // 
            // _saveRequestFileDialog
            // 
            this._saveRequestFileDialog.DefaultExt = "WibuCmRaC";
            resources.ApplyResources(this._saveRequestFileDialog, "_saveRequestFileDialog");
            // 
            // _installLicenseFileDialog
            // 
            this._installLicenseFileDialog.DefaultExt = "WibuCmRaU";
            this._installLicenseFileDialog.FileName = "openFileDialog1";
            resources.ApplyResources(this._installLicenseFileDialog, "_installLicenseFileDialog");
            // 
            // UpdateLicensesWizardDialog
            // 
            resources.ApplyResources(this, "$this");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateLicensesWizardDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._whatToDoPage.ResumeLayout(false);
            this._whatToDoPage.PerformLayout();
            this._activationPage.ResumeLayout(false);
            this._activationPage.PerformLayout();
            this._requestPage.ResumeLayout(false);
            this._requestPage.PerformLayout();
            this._installationPage.ResumeLayout(false);
            this._installationPage.PerformLayout();
            this._activationFinishPage.ResumeLayout(false);
            this._activationFinishPage.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion Windows Component Designer generated code
    }

    #endregion // UpdateLicensesWizardDialog
}
