/*
 * A modal dialog lets the user pick one command from a list. When the dialog is opened in fetch
 * mode, it asks the PLC for the list. In fetch mode, the Shown handler connects to the device if
 * it is not connected, then starts an asynchronous "getcmdlist" shell command. The callback splits
 * the reply into lines and fills the list box. The callback and FormClosed both disconnect, and
 * FormClosed cancels a command that is still pending. In the other mode, the caller supplies the
 * list through BrowserCommands or Initialize.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/plc_shell.htm")]
	public class SelectStandardCommandDialog : Form
	{
		#region fields

		private string[] _astCommands = null;
		private bool _bGetCommands;
		private IOnlineDevice9 _onlineDevice;
		private IAsyncResult _asyncResult;
		private String _stErrorMessage = String.Empty;
		private IPLCShellServiceHandler _plcShellServiceHandler;

        #endregion fields

        #region constructors

        /// <summary>
        /// OK stays disabled until the user selects an entry in the list.
        /// </summary>
        public SelectStandardCommandDialog(bool bGetCommands, IOnlineDevice9 onlineDevice)
        {
            InitializeComponent();
            _bGetCommands = bGetCommands;
            _onlineDevice = onlineDevice;
            _okButton.Enabled = false;
            Shown += OnDialogShown;

            FormClosed += OnDialogFormClosed;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Returns the commands of PLC
        /// </summary>
        public String[] BrowserCommands
        {
            get
            {
                return _astCommands;
            }
            set
            {
                _astCommands = value;
            }
        }

        public String ErrorMessage
		{
			get
			{
				return _stErrorMessage;
			}
		}

		#endregion properties

		#region methods

		private void OnDialogShown(object sender, System.EventArgs e)
		{
			// Without fetch mode or a device, the dialog only shows what Initialize added.
			if (_bGetCommands && _onlineDevice != null)
			{
				_standardCommandsListBox.Enabled = false;
				_okButton.Enabled = false;
				_cancelButton.Enabled = false;
				this.Cursor = Cursors.WaitCursor;
				if (!_onlineDevice.IsConnected)
				{
					try
					{
						_standardCommandsListBox.Items.Clear();
						_standardCommandsListBox.Items.Add(Strings.TryToConnect);
						// If connecting fails, the dialog closes with Abort and the exception
						// message is shown to the user.
						_onlineDevice.SharedConnect(this);
					}
					catch (Exception ex)
					{
                        this.Cursor = Cursors.Default;
                        this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                        this.Close();
                        SystemInstances.Engine.MessageService.Error(ex.Message);
						return;
					}
				}
				_plcShellServiceHandler = _onlineDevice.CreatePLCShellServiceHandler();
				_standardCommandsListBox.Items.Clear();
				_standardCommandsListBox.Items.Add(Strings.PlcShellInfo_ReadCommands);
                // The handler is passed as the async state so the callback can call
                // EndExecuteShellCommand on the same handler.
                _asyncResult = _plcShellServiceHandler.BeginExecuteShellCommand(new AsyncCallback(CBExecuteBrowserCommand), _plcShellServiceHandler, "getcmdlist");
                _cancelButton.Enabled = true;
                // A callback that runs inside Begin comes before _asyncResult is assigned, so it
                // returns early. This explicit call then handles the result.
                if (_asyncResult.CompletedSynchronously)
                {
                    CBExecuteBrowserCommand(_asyncResult);
                }
            }
        }

        private void OnDialogFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            this.Cursor = Cursors.Default;
            // Cancels the shell command only while its handler exists and the device is still
            // connected. The handlers are removed afterwards, so a reused form does not subscribe
            // twice.
            if (_bGetCommands && _onlineDevice != null && _onlineDevice.IsConnected && _plcShellServiceHandler != null)
            {
                _plcShellServiceHandler.CancelCommand(_asyncResult);
                _asyncResult = null;
            }
            if (_onlineDevice != null && _onlineDevice.IsConnected)
            {
                _onlineDevice.SharedDisconnect(this);
            }

            Shown -= OnDialogShown;
            FormClosed -= OnDialogFormClosed;
        }

        /// <summary>
        /// Fills the list from commands set earlier through BrowserCommands. The list is not
        /// cleared first.
        /// </summary>
        internal void Initialize()
        {
            if (_astCommands == null)
                return;
            _standardCommandsListBox.Items.AddRange(_astCommands);
        }

        /// <summary>
        /// A null array changes only the title and keeps any commands stored before.
        /// </summary>
        internal void Initialize(string stDialogTitel, string[] astCommands)
        {

            Text = stDialogTitel;
            if (astCommands == null)
                return;

            _astCommands = astCommands;
            if (_astCommands.Length > 0)
            {
                _standardCommandsListBox.Items.AddRange(_astCommands);
            }


        }

        /// <summary>
        /// Null when no entry is selected.
        /// </summary>
        internal string SelectedCommand
		{
			get
			{
				return (string)_standardCommandsListBox.SelectedItem;
			}
		}

		private void CBExecuteBrowserCommand(IAsyncResult asyncResult)
		{
			_standardCommandsListBox.Enabled = true;
			_cancelButton.Enabled = true;

            // A result that is not the current one is either a synchronous completion or one
            // received after close set _asyncResult to null. The non-synchronous case is ended
            // here so the operation finishes, and its output is discarded.
            if (!object.ReferenceEquals(asyncResult, _asyncResult))
            {
                // A request that finished during Begin is handled by the explicit call after Begin.
                if (asyncResult.CompletedSynchronously)
                    return;
                IPLCShellServiceHandler sh = asyncResult.AsyncState as IPLCShellServiceHandler;
                try
                {
                    string stResult = sh.EndExecuteShellCommand(asyncResult);
                }
                catch
                {
                }
                return;
            }
            try
            {
                string stOutput = string.Empty;
                IPLCShellServiceHandler sh = asyncResult.AsyncState as IPLCShellServiceHandler;
                try
                {
                    stOutput = sh.EndExecuteShellCommand(asyncResult);
                    // The reply is split on CRLF with empty entries kept, so "a\r\nb\r\n" gives
                    // "a", "b" and "". An empty reply leaves the reading message in the list and
                    // keeps _bGetCommands set.
                    if (stOutput != string.Empty)
                    {
                        ArrayList arrCommands = new ArrayList();
                        string[] vstrCommands = stOutput.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                        arrCommands.AddRange(vstrCommands);
                        _astCommands = new string[arrCommands.Count];
                        arrCommands.CopyTo(_astCommands);
                        _standardCommandsListBox.Items.Clear();
                        _standardCommandsListBox.Items.AddRange(BrowserCommands);
                        _standardCommandsListBox.Refresh();
                        _bGetCommands = false;
                    }
                    _asyncResult = null;
                }
                catch (Exception ex)
                {
                    // A failed read closes the dialog with Abort before the error is shown.
                    DialogResult = System.Windows.Forms.DialogResult.Abort;
                    this.Close();
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                    _asyncResult = null;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
                if (_onlineDevice != null && _onlineDevice.IsConnected)
                {
                    _onlineDevice.SharedDisconnect(this);
                }
            }
        }

		/// <summary>
		/// Enables OK on the first selection. Nothing disables it again.
		/// </summary>
		private void OnCommandListBoxSelectedValueChanged(object sender, System.EventArgs e)
		{
			if (!_okButton.Enabled)
			{
				_okButton.Enabled = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// OK and Cancel carry DialogResult values, so clicking either one closes a modal dialog
		/// with that result. Enter and Escape map to these buttons.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (SelectStandardCommandDialog));
			this._standardCommandsListBox = new System.Windows.Forms.ListBox();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// _standardCommandsListBox
			//
			this._standardCommandsListBox.FormattingEnabled = true;
			resources.ApplyResources(this._standardCommandsListBox, "_standardCommandsListBox");
			this._standardCommandsListBox.Name = "_standardCommandsListBox";
			this._standardCommandsListBox.SelectedValueChanged += new System.EventHandler(OnCommandListBoxSelectedValueChanged);
			//
			// _okButton
			//
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			//
			// _cancelButton
			//
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			//
			// SelectStandardCommandDialog
			//
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._standardCommandsListBox);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectStandardCommandDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}

		#endregion methods

		#region controls

		private System.ComponentModel.IContainer components;
		private ListBox _standardCommandsListBox;
		private Button _okButton;
		private Button _cancelButton;

		#endregion controls
	}
}
