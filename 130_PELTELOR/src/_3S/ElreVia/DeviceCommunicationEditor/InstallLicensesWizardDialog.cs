/*
 * Runs a license wizard for one dongle. The radio buttons on the first page choose one of three
 * flows: online activation with a ticket, exporting a request file, or installing an update file.
 * CalculateVisibleWizardPages turns that choice into the page sequence. Initialize must be called
 * before the dialog is shown, because OnLoad fills the server and vendor lists from the stored
 * license infos and the button handlers use the stored manager and dongle. Each page entry
 * recomputes _previousPage, _nextPage and the button states; Back and Next cancel the base
 * navigation and jump to those fields. Activation runs in OnNextClick, while request and
 * installation run in OnFinishClick, which keeps the dialog open on failure by setting
 * DialogResult to None.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.CodeMeter;
    using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Controls.Forms;
    using PELTELOR.ElreVia.Controls.MessageBoxes;
    using PELTELOR.ElreVia.Core;

    public class InstallLicensesWizardDialog : WizardDialog
    {
        /// <summary>
        /// License descriptions copied in Initialize. They stay null when none were passed, and
        /// OnLoad then offers one default server and no vendors.
        /// </summary>
        private ILicenseInfo[] _licenseInfos;
        /// <summary>
        /// Created anew for each activation attempt in OnNextClick from the entered ticket id and
        /// server URL.
        /// </summary>
        private CmCommunicationManager _cm;
        private RTSCommunicationManager _rtsCm;
        private DongleItem _dongle;
        /// <summary>
        /// Device reachability, first set by Initialize and then overwritten by the out parameter
        /// of every call on _rtsCm. A false value makes the next activation attempt fail with the
        /// not-connected message without touching the device.
        /// </summary>
        private bool _bDeviceAvailable;

        /// <summary>
        /// Neighbours of the selected page within the visible sequence, set by UpdatePageSequence.
        /// Null at either end, which disables Back or Next and enables Finish.
        /// </summary>
        private WizardPage _previousPage;
        private WizardPage _nextPage;

        #region Wizard pages

        #region  designer visible fields

        private System.ComponentModel.IContainer components = null;
        private WizardPage _activationPage;
        private WizardPage _activationFinishPage;
        private ComboBox _licenseServerComboBox;
        private MaskedTextBox _ticketIdTextBox;
        private CheckedListBox _clbTickets;
        private Label label5;
        private WizardPage _whatToDoPage;
        private WizardPage _requestPage;
        private WizardPage _installationPage;
        private RadioButton _installLicenseRadioButton;
        private RadioButton _requestLicenseRadioButton;
        private Label label6;
        private RadioButton _activateLicenseRadioButton;
        private TextBox _contextFileTextBox;
        private ComboBox _vendorComboBox;
        private TextBox _installLicenseTextBox;
        private Button _contextFileButton;
        private SaveFileDialog _saveRequestFileDialog;
        private Button _installLicenseButton;
        private OpenFileDialog _installLicenseFileDialog;
        #endregion

        #endregion

        #region Constructor; Initialize()

        public InstallLicensesWizardDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// called externally before "show" action is performed.
        /// </summary>
        public void Initialize(IEnumerable<ILicenseInfo> licenseInfos, RTSCommunicationManager rtsCm, DongleItem dongle, bool  bDeviceAvailable)
        {
            // Only debug assertions guard these arguments; in release builds a null dongle first
            // fails in OnLoad when its handle builds the default file name.
            Debug.Assert(rtsCm != null);
            Debug.Assert(dongle != null);

            if (licenseInfos != null)
            {
                // Copies the sequence into an array so later loops do not depend on the caller's
                // collection. A null argument leaves any earlier array in place.
                _licenseInfos = new List<ILicenseInfo>(licenseInfos).ToArray();
            }
            _rtsCm = rtsCm;
            _dongle = dongle;
            _bDeviceAvailable = bDeviceAvailable;
        }

        #endregion

        #region Eventhandlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Passing true selects the first visible page, which is the choice page in every
            // sequence.
            UpdatePageSequence(true); // select first page

            // simulate OnEnterPage event
            OnWizardPageEnter(wizardControl.WizardPages[wizardControl.SelectedIndex], wizardControl);

            Activate();


            // server
            var serverList = new Dictionary<string, string>();
            // One server per company, and the first info with a non-empty activation URL wins. For
            // example, infos (A,url1), (A,url2), (B,"") give only A with url1. If no info has a
            // URL, the list stays empty and nothing is preselected.
            if (_licenseInfos != null)
            {
                foreach (var li in _licenseInfos)
                {
                    if (!serverList.ContainsKey(li.Company) && !string.IsNullOrEmpty(li.ActivationUrl))
                    {
                        serverList[li.Company] = li.ActivationUrl;
                    }
                }
            }
            else
            {
                // When no infos exist at all, a single default server entry is offered.
                serverList[Strings.CompanyString] = LicenseHelper.LICENSE_SERVER_3S;
            }
            foreach (var kv in serverList)
            {
                _licenseServerComboBox.Items.Add(new LicenseServer(kv.Key, kv.Value));
            }
            // The combo box is sorted, so index 0 is the alphabetically first entry, not the first
            // company seen.
            if (_licenseServerComboBox.Items.Count > 0)
            {
                _licenseServerComboBox.SelectedIndex = 0;
            }


            // ticket

            if (OptionsHelper.TicketStorage.Count == 0)
            {
                // The ticket list and its label are hidden when no stored tickets exist, leaving
                // only manual entry of the id.
                _clbTickets.Visible = label5.Visible = false;
            }
            else
            {
                _clbTickets.Visible = label5.Visible = true;
                foreach (ISingleLicenseStoreTicket t in OptionsHelper.TicketStorage)
                {
                    _clbTickets.Items.Add(t);
                }
            }

            // request

            {
                // Keyed by company, and the first info wins: its firm code and activation mail
                // form the vendor entry. Later infos of the same company are ignored even if their
                // firm code differs.
                var uniqueVendors = new Dictionary<string, KeyValuePair<uint, string>>();
                if (_licenseInfos != null)
                {
                    foreach (var li in _licenseInfos)
                    {
                        if (!uniqueVendors.ContainsKey(li.Company))
                        {
                            uniqueVendors[li.Company] = new KeyValuePair<uint, string>(li.FirmCode, li.ActivationMail);
                        }
                    }
                }
                foreach (var kv in uniqueVendors)
                {
                    _vendorComboBox.Items.Add(new SoftwareVendor(kv.Key, kv.Value.Key, kv.Value.Value));
                }
                if (_vendorComboBox.Items.Count > 0)
                {
                    _vendorComboBox.SelectedIndex = 0;
                }

                // Default request file path on the desktop, named after the dongle handle. The
                // user can change it through _saveRequestButton_Click.
                _contextFileTextBox.Text = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    string.Format("Dongle_{0}.WibuCmRaC", _dongle.Handle.ToString()));
            }
        }

        /// <summary>
        /// invoked by Next button click
        /// </summary>
        protected override void OnNextClick(object sender, CancelEventArgs e)
        {
            // Base navigation is cancelled up front. The method either returns and stays on the
            // page, or selects _nextPage itself at the end.
            e.Cancel = true;

            bool bResult;
            var page = GetSelectedPage();
            if (page == _activationPage)
            {
                var filename = string.Empty;
                IList<string> resultUpdateFiles = null;

                var ticketId = _ticketIdTextBox.Text;
                // An invalid ticket id stops here, before the device or server is contacted, so
                // the ticket stays in storage.
                if (!(bResult = StoreTicket.IsValidTicketId(ticketId)))
                {
                    DisplayMessage.Error(Strings.InvalidTicketId);
                    _ticketIdTextBox.Focus();
                    return; // !!! leave, because else ticket got lost !!!
                }

                var server = _licenseServerComboBox.SelectedItem as LicenseServer;
                string licenseServerUrl;
                // Typed text that matches no list item is taken as the URL as it stands.
                if (server != null)
                {
                    licenseServerUrl = server.Url;
                }
                else
                {
                    licenseServerUrl = _licenseServerComboBox.Text;
                }
                licenseServerUrl = (licenseServerUrl ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(licenseServerUrl))
                {
                    DisplayMessage.Error(Strings.LicenseServerRequired);
                    _licenseServerComboBox.Focus();
                    return; // !!! leave, because else ticket got lost !!!
                }
                try
                {
                    // The Uri is built only to validate the text. A relative or malformed URL
                    // throws, its message is shown, and the page is kept.
                    var url = new Uri(licenseServerUrl);
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    _licenseServerComboBox.Focus();
                    return; // !!! leave, because else ticket got lost !!!
                }

                // Distinct firm codes of all infos; for example, codes 10, 10, 20 give {10, 20}.
                // The set is empty when no infos were passed.
                var uniqueInfos = new HashSet<uint>();
                if (_licenseInfos != null)
                {
                    foreach (var li in _licenseInfos)
                    {
                        uniqueInfos.Add(li.FirmCode);
                    }
                }

                var errorMsg = string.Empty;

                if (_bDeviceAvailable)
                {
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        // Three steps in order: write the dongle's context to a file, send it with
                        // the ticket to the server, then write each returned update file back to
                        // the dongle. Each device call refreshes _bDeviceAvailable.
                        filename = _rtsCm.CreateContextFile(_dongle, uniqueInfos, out _bDeviceAvailable);
                        if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                        {
                            var context = File.ReadAllText(filename, Encoding.ASCII);

                            _cm = new CmCommunicationManager(ticketId, licenseServerUrl);


                            // The returned string is an error message and is empty on success.
                            // Update files can come back even when an error is reported, which
                            // selects the prompt path below.
                            errorMsg = _cm.CreateContextUpdateFile(uniqueInfos, context, out resultUpdateFiles);
                            if (resultUpdateFiles != null)
                            {
                                foreach (var f in resultUpdateFiles)
                                {
                                    _rtsCm.ActivateUpdatedContextFile(f, _dongle, out _bDeviceAvailable);
                                }
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(filename))
                            {
                                // An empty file name ends the handler without a message. The
                                // finally block still restores the cursor, and the page stays.
                                return;
                            }
                            if (!File.Exists(filename))
                            {
                                // Thrown so that the catch below turns it into errorMsg like any
                                // other failure.
                                throw new FileNotFoundException(Strings.FileNotFound + filename);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one raised while writing update files to the
                        // dongle, becomes errorMsg. resultUpdateFiles keeps whatever the server
                        // call had set.
                        errorMsg = ex.Message;
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }
                }
                else
                {
                    errorMsg = Strings.ErrNotConnected;
                }

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    // Without update files, nothing was consumed on the server side, so the ticket
                    // is kept and the page stays.
                    if (resultUpdateFiles == null)
                    {
                        DisplayMessage.Error(errorMsg);
                        _licenseServerComboBox.Focus();
                        return; // !!! leave, because else ticket got lost !!!
                    }
                    else
                    {
                        // When update files exist, the ticket counts as used. The user may save
                        // the update file, and the flow then goes on to delete the ticket and
                        // advance.
                        var saveOption = Strings.ErrorDuringLicenseActivation;
                        PromptResult result;
                        // The extended message service takes a caption and shows Yes/No; the plain
                        // one shows Yes/No/Cancel. In both cases only Yes leads to saving.
                        if (SystemInstances.Engine.MessageService is IMessageService3)
                        {
                            result = ((IMessageService3)SystemInstances.Engine.MessageService).Prompt(
                                saveOption, PromptChoice.YesNo, PromptResult.Yes, "Error during activation");
                        }
                        else
                        {
                            result = SystemInstances.Engine.MessageService.Prompt(
                                saveOption, PromptChoice.YesNoCancel, PromptResult.Yes);
                        }
                        if (result == PromptResult.Yes)
                        {
                            // show save file dialog
                            if (resultUpdateFiles.Count == 1)
                            {
                                // Saving is offered only when exactly one update file exists; with
                                // several, Yes does nothing. Errors while saving are swallowed.
                                try
                                {
                                    var dialog = new SaveFileDialog();
                                    dialog.DefaultExt = "WibuCmRaU";
                                    if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
                                    {
                                        if (File.Exists(resultUpdateFiles[0]))
                                        {
                                            File.Copy(resultUpdateFiles[0], dialog.FileName, true);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                // Reached on success and on the partial-failure path. The ticket is removed from
                // storage, then the temporary context file is deleted.
                RTSTicketStorageService.DeleteTicket(ticketId);
                if (!string.IsNullOrEmpty(filename))
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                if (resultUpdateFiles != null)
                {
                    // An update file is deleted here only when exactly one was returned.
                    if (resultUpdateFiles.Count == 1)
                    {
                        if (File.Exists(resultUpdateFiles[0]))
                        {
                            File.Delete(resultUpdateFiles[0]);
                        }
                    }
                }
            }

            // Neighbours are recomputed for the current page before moving, because the radio
            // choice may have changed since the page was entered.
            UpdatePageSequence(false);
            SelectPage(_nextPage);
            e.Cancel = true;
        }


        /// <summary>
        /// select the passed wizard page 
        /// </summary>
        private void SelectPage(WizardPage wizardPage)
        {
            // Selection uses the index in the wizard's full page list, not the index in the
            // visible sequence.
            wizardControl.SelectedIndex = wizardControl.WizardPages.IndexOf(wizardPage);
        }


        /// <summary>
        /// returns the selected page
        /// </summary>
        private WizardPage GetSelectedPage()
        {
            return wizardControl.WizardPages[wizardControl.SelectedIndex];
        }


        /// <summary>
        /// invoked by Finish button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnFinishClick(object sender, EventArgs e)
        {
            var page = GetSelectedPage();
            if (page == _requestPage)
            {
                // The firm code comes from the chosen vendor, or else from the combo text parsed
                // as an unsigned integer. For example, "1234" gives 1234, while "abc" or "-5"
                // leave it null.
                uint? firmCode = null;
                var vendor = _vendorComboBox.SelectedItem as SoftwareVendor;
                if (vendor != null)
                {
                    firmCode = vendor.FirmCode;
                }
                else
                {
                    uint tmp;
                    if (uint.TryParse(_vendorComboBox.Text, out tmp))
                    {
                        firmCode = tmp;
                    }
                }
                if (!firmCode.HasValue)
                {
                    DisplayMessage.Error(Strings.FirmCodeRequired);
                    _vendorComboBox.Focus();
                    // DialogResult None keeps the dialog open after the error.
                    DialogResult = DialogResult.None;
                    return;
                }

                var filename = string.Empty;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    var firmCodes = new HashSet<uint>();
                    firmCodes.Add(firmCode.Value);
                    // Creates the dongle's context for this single firm code as a temporary file,
                    // which is then copied to the chosen path.
                    filename = _rtsCm.CreateContextFile(_dongle, firmCodes, out _bDeviceAvailable);
                    // The path is checked only after the context file was created. On this return
                    // the finally block still deletes that file.
                    if (_contextFileTextBox.Text.Trim().Length == 0)
                    {
                        DisplayMessage.Error(Strings.FilePathRequired);
                        _contextFileTextBox.Focus();
                        DialogResult = DialogResult.None;
                        return;
                    }
                    // Overwrites any existing file at the target path.
                    File.Copy(filename, _contextFileTextBox.Text, true);
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    DialogResult = DialogResult.None;
                    return;
                }
                finally
                {
                    try
                    {
                        // Deletion errors are ignored. If creation failed, filename is still
                        // empty, File.Delete throws ArgumentException, and the empty catch
                        // swallows it.
                        File.Delete(filename);
                    }
                    catch
                    {
                    }
                    Cursor = Cursors.Default;
                }
            }
            else if (page == _installationPage)
            {
                // install license
                if (_installLicenseTextBox.Text.Trim().Length == 0)
                {
                    DisplayMessage.Error(Strings.FilePathRequired);
                    _installLicenseTextBox.Focus();
                    DialogResult = DialogResult.None;
                    return;
                }
                try
                {
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        // A failed activation gets its own message naming the dongle, while any
                        // other exception shows its own message. Both keep the dialog open.
                        _rtsCm.ActivateUpdatedContextFile(_installLicenseTextBox.Text, _dongle, out _bDeviceAvailable);
                        DisplayMessage.Information(string.Format(Strings.LicenseSuccessfullyInstalled, _dongle.InfoText));
                    }
                    catch (ActivationFailedException)
                    {
                        DisplayMessage.Error(string.Format(Strings.LicenseNotInstalled, _dongle.InfoText));
                        _installLicenseTextBox.Focus();
                        DialogResult = DialogResult.None;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    DisplayMessage.Error(ex.Message);
                    DialogResult = DialogResult.None;
                    return;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }

            // Reached after a successful request or install, or when Finish is pressed on any
            // other page such as the activation finish page. The dialog then closes with OK.
            DialogResult = DialogResult.OK;
        }


        /// <summary>
        /// invoked by Back button click
        /// </summary>
        protected override void OnBackClick(object sender, CancelEventArgs e)
        {
            // show previous page
            UpdatePageSequence(false);
            // Back cancels the base navigation and jumps to the neighbour just recomputed from the
            // current radio choice.
            SelectPage(_previousPage);
            e.Cancel = true;
        }


        protected override void OnWizardPageEnter(WizardPage wp, WizardControl wc)
        {
            base.OnWizardPageEnter(wp, wc);

            // Neighbours and button states are refreshed on every page entry, so the current radio
            // choice decides which buttons are enabled.
            UpdatePageSequence(false);

            // Focus goes to the ticket box whenever the activation flow is chosen, whichever page
            // was entered.
            if (_activateLicenseRadioButton.Checked)
            {
                _ticketIdTextBox.Focus();
            }
        }


        /// <summary>
        /// returns visible pages in correct order
        /// </summary>
        private WizardPage[] CalculateVisibleWizardPages()
        {
            // The radio buttons are tested in this order, and the first checked one decides. The
            // fallback contains only the choice page, so that page becomes the last one and Finish
            // is enabled there.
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
                return new WizardPage[] { _whatToDoPage, _requestPage};
            }
            else
            {
                return new WizardPage[] { _whatToDoPage };
            }
        }


        /// <summary>
        /// updates the members _previousPage, _nextPage and Wizard buttons state
        /// </summary>
        /// <param name="bInitialCall"> true, if method was invoked while wizard dialog is loaded</param>
        private void UpdatePageSequence(bool bInitialCall)
        {
            // The selected page must be in the visible sequence, and this is asserted only in
            // debug builds. Otherwise IndexOf gives -1, leaving _previousPage null and making
            // _nextPage the first visible page.
            WizardPage[] visiblePages = CalculateVisibleWizardPages();
            Debug.Assert(visiblePages != null && visiblePages.Length > 0);
            WizardPage selectedPage;
            if (bInitialCall)
            {
                SelectPage(visiblePages[0]);
                selectedPage = visiblePages[0];
            }
            else
            {
                selectedPage = GetSelectedPage();
            }
            Debug.Assert(selectedPage != null);
            // Example: in the three-page activation sequence with the activation page selected,
            // the index is 1. The previous page is the choice page and the next is the finish
            // page, so Back and Next are enabled and Finish is disabled.
            int pageIndex = System.Array.IndexOf(visiblePages, selectedPage);
            Debug.Assert(pageIndex >= 0);
            // previous page
            _previousPage = null;
            if (pageIndex > 0)
            {
                _previousPage = visiblePages[pageIndex - 1];
            }
            // next page
            _nextPage = null;
            if (pageIndex < visiblePages.Length - 1)
            {
                _nextPage = visiblePages[pageIndex + 1];
            }
            // update buttons: back
            wizardControl.EnableBackButton = _previousPage != null ? WizardControl.Status.Enabled : WizardControl.Status.Disabled;
            wizardControl.EnableCancelButton = WizardControl.Status.Enabled;
            wizardControl.EnableCloseButton = WizardControl.Status.Disabled;
            // Finish is enabled exactly when there is no next page, and Next exactly when there is
            // one.
            wizardControl.EnableFinishButton = _nextPage == null ? WizardControl.Status.Enabled : WizardControl.Status.Disabled;
            wizardControl.EnableHelpButton = WizardControl.Status.Disabled;
            wizardControl.EnableNextButton = _nextPage != null ? WizardControl.Status.Enabled : WizardControl.Status.Disabled;
            wizardControl.EnableUpdateButton = WizardControl.Status.Disabled;
        }

        #endregion

        /// <summary>
        /// Keeps at most one ticket checked: every checked entry except the selected one is
        /// unchecked. The ticket box then mirrors the selected entry, because CheckOnClick toggles
        /// the check before this handler runs.
        /// </summary>
        private void OnCheckedListBox1SelectedIndexChanged(object sender, EventArgs e)
        {
            // uncheck others
            foreach (int index2 in _clbTickets.CheckedIndices)
            {
                if (index2 != _clbTickets.SelectedIndex)
                {
                    _clbTickets.SetItemCheckState(index2, CheckState.Unchecked);
                }
            }

            // Checking an entry copies its ticket id into the text box, and unchecking it clears
            // the box, which also discards a typed id.
            if (_clbTickets.GetItemCheckState(_clbTickets.SelectedIndex) == CheckState.Checked)
            {
                _ticketIdTextBox.Text = (_clbTickets.Items[_clbTickets.SelectedIndex] as ISingleLicenseStoreTicket).TicketId;
            }
            else
            {
                _ticketIdTextBox.Text = string.Empty;
            }
        }

        private void _saveRequestButton_Click(object sender, EventArgs e)
        {
            // Opens the dialog on the current path. The text box changes only when the user
            // confirms with OK.
            _saveRequestFileDialog.FileName = _contextFileTextBox.Text;
            if (_saveRequestFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                _contextFileTextBox.Text = _saveRequestFileDialog.FileName;
            }
        }

        private void _installLicenseButton_Click(object sender, EventArgs e)
        {
            // Same pattern as the request file: opens on the current text, which is replaced only
            // on OK.
            _installLicenseFileDialog.FileName = _installLicenseTextBox.Text;
            if (_installLicenseFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                _installLicenseTextBox.Text = _installLicenseFileDialog.FileName;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when called from Dispose, not from a finalizer,
            // then lets the base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallLicensesWizardDialog));
            this._activationPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this.label5 = new System.Windows.Forms.Label();
            this._clbTickets = new System.Windows.Forms.CheckedListBox();
            this._licenseServerComboBox = new System.Windows.Forms.ComboBox();
            this._ticketIdTextBox = new System.Windows.Forms.MaskedTextBox();
            this._activationFinishPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._whatToDoPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._installLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this._requestLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this._activateLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this._requestPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._contextFileButton = new System.Windows.Forms.Button();
            this._contextFileTextBox = new System.Windows.Forms.TextBox();
            this._vendorComboBox = new System.Windows.Forms.ComboBox();
            this._installationPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._installLicenseButton = new System.Windows.Forms.Button();
            this._installLicenseTextBox = new System.Windows.Forms.TextBox();
            this._saveRequestFileDialog = new System.Windows.Forms.SaveFileDialog();
            this._installLicenseFileDialog = new System.Windows.Forms.OpenFileDialog();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label9 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label10 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label11 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label12 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label13 = new System.Windows.Forms.Label();
            this._activationPage.SuspendLayout();
            this._activationFinishPage.SuspendLayout();
            this._whatToDoPage.SuspendLayout();
            this._requestPage.SuspendLayout();
            this._installationPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.Picture = ((System.Drawing.Image)(resources.GetObject("wizardControl.Picture")));
            this.wizardControl.SelectedIndex = 0;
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
            resources.ApplyResources(label2, "label2");
            label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label7
            // 
            label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label7, "label7");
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
            label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(label12, "label12");
            label12.FlatStyle = System.Windows.Forms.FlatStyle.System;
            label12.Name = "label12";
            // 
            // label13
            // 
            label13.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(label13, "label13");
            label13.Name = "label13";
            // 
            // _activationPage
            // 
            resources.ApplyResources(this._activationPage, "_activationPage");
            this._activationPage.Controls.Add(this.label5);
            this._activationPage.Controls.Add(this._clbTickets);
            this._activationPage.Controls.Add(this._licenseServerComboBox);
            this._activationPage.Controls.Add(this._ticketIdTextBox);
            this._activationPage.Controls.Add(label3);
            this._activationPage.Controls.Add(label2);
            this._activationPage.Controls.Add(label1);
            this._activationPage.FullPage = false;
            this._activationPage.Name = "_activationPage";
            this._activationPage.Selected = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _clbTickets
            // 
            this._clbTickets.CheckOnClick = true;
            resources.ApplyResources(this._clbTickets, "_clbTickets");
            this._clbTickets.Name = "_clbTickets";
            this._clbTickets.SelectedIndexChanged += new System.EventHandler(this.OnCheckedListBox1SelectedIndexChanged);
            // 
            // _licenseServerComboBox
            // 
            resources.ApplyResources(this._licenseServerComboBox, "_licenseServerComboBox");
            this._licenseServerComboBox.FormattingEnabled = true;
            this._licenseServerComboBox.Name = "_licenseServerComboBox";
            this._licenseServerComboBox.Sorted = true;
            // 
            // _ticketIdTextBox
            // 
            resources.ApplyResources(this._ticketIdTextBox, "_ticketIdTextBox");
            this._ticketIdTextBox.Name = "_ticketIdTextBox";
            // 
            // _activationFinishPage
            // 
            resources.ApplyResources(this._activationFinishPage, "_activationFinishPage");
            this._activationFinishPage.Controls.Add(label4);
            this._activationFinishPage.FullPage = false;
            this._activationFinishPage.Name = "_activationFinishPage";
            this._activationFinishPage.Selected = false;
            // 
            // _whatToDoPage
            // 
            resources.ApplyResources(this._whatToDoPage, "_whatToDoPage");
            this._whatToDoPage.Controls.Add(label8);
            this._whatToDoPage.Controls.Add(this._installLicenseRadioButton);
            this._whatToDoPage.Controls.Add(label7);
            this._whatToDoPage.Controls.Add(this._requestLicenseRadioButton);
            this._whatToDoPage.Controls.Add(this.label6);
            this._whatToDoPage.Controls.Add(this._activateLicenseRadioButton);
            this._whatToDoPage.FullPage = false;
            this._whatToDoPage.Name = "_whatToDoPage";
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
            // label6
            // 
            this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // _activateLicenseRadioButton
            // 
            resources.ApplyResources(this._activateLicenseRadioButton, "_activateLicenseRadioButton");
            this._activateLicenseRadioButton.Checked = true;
            this._activateLicenseRadioButton.Name = "_activateLicenseRadioButton";
            this._activateLicenseRadioButton.TabStop = true;
            this._activateLicenseRadioButton.UseVisualStyleBackColor = true;
            // 
            // _requestPage
            // 
            resources.ApplyResources(this._requestPage, "_requestPage");
            this._requestPage.Controls.Add(this._contextFileButton);
            this._requestPage.Controls.Add(label11);
            this._requestPage.Controls.Add(this._contextFileTextBox);
            this._requestPage.Controls.Add(label12);
            this._requestPage.Controls.Add(this._vendorComboBox);
            this._requestPage.Controls.Add(label10);
            this._requestPage.Controls.Add(label9);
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
            this._installationPage.Controls.Add(label13);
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
            // InstallLicensesWizardDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallLicensesWizardDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._activationPage.ResumeLayout(false);
            this._activationPage.PerformLayout();
            this._activationFinishPage.ResumeLayout(false);
            this._activationFinishPage.PerformLayout();
            this._whatToDoPage.ResumeLayout(false);
            this._whatToDoPage.PerformLayout();
            this._requestPage.ResumeLayout(false);
            this._requestPage.PerformLayout();
            this._installationPage.ResumeLayout(false);
            this._installationPage.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
