/*
 * Hosts a command shell for a PLC. The user types a command and presses Enter, or picks one from a
 * dialog, and the response is appended to a read-only output box that keeps only its newest lines.
 * Initialize must run first: it stores the communication editor and subscribes to its active-path
 * change, which clears the cached device, the browsed command list and the browse flag. Every
 * command runs through ExecuteBrowserCommand. It looks up the online device when none is cached,
 * connects to it in shared mode if needed, and starts the command asynchronously while polling for
 * a user abort. Leaving the page and destroying its handle both release the shared connection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region class PlcShellPage

	/// <summary>
	/// PlcShellPage
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/plc_shell.htm")]
	public class PLCShellPage : UserControl, IEditorPage, IEditorPageAppearance2, IEditorPageAppearance
	{
		
		#region constructor

		/// <summary>
		/// constructor
		/// </summary>
		public PLCShellPage ()
		{
			// required because of designer
			InitializeComponent();

			_commandOutputTextBox.TextChanged += new EventHandler(OnCommandOutputTextBoxTextChanged);
		}
		#endregion
		
		#region methods

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="comEditor">DeviceCommunicationEditor</param>
		public void Initialize(DeviceCommunicationEditor comEditor)
		{
			// Initialize must get a non-null editor, because later handlers read _comEditor
			// without checking it.
			if (comEditor == null)
			{
				throw new ArgumentNullException("comEditor");
			}
			_comEditor = comEditor;
				
            // When the editor has no classic communication page, nothing resets the cached device
            // or commands if the target path changes.
            if (_comEditor.ClassicComPage != null)
                _comEditor.ClassicComPage.ActivePathChanged += OnCommunicationPageActivePathChanged;

            // Leaving the page drops the shared connection, so it is only held while the page has
            // focus or a command runs.
            this.Leave += OnPlcShellPageLeave;

			// set focus to combo box
			this.ActiveControl = _commandComboBox;
		}
		
		#endregion
		#region overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			_commandComboBox.KeyPress -= new KeyPressEventHandler(OnEditCommand);

			if( disposing && components != null )
				components.Dispose();
			// The dialog outlives each click so its results can be read after ShowDialog returns,
			// and it is freed here.
			if( disposing && _dialog != null )
				_dialog.Dispose();
			base.Dispose( disposing );
		}

		/// <seealso cref="System.Windows.Forms.Control.OnHandleDestroyed"/>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
            // This uses _comEditor without a check, so Initialize must have run before the handle
            // is destroyed.
            if (_comEditor.ClassicComPage != null)
                _comEditor.ClassicComPage.ActivePathChanged -= OnCommunicationPageActivePathChanged;
            this.Leave -= OnPlcShellPageLeave;
			// Release the reference to the online device
			if (_onlineDevice != null && _onlineDevice.IsConnected)
			{
				// The page passes itself as owner, matching SharedConnect(this), so only this
				// page's share is released.
				_onlineDevice.SharedDisconnect(this);
			}
			// Clearing the reference makes the next command look the device up again.
			_onlineDevice = null;
		}
		
		#endregion
		#region event methods
		
		/// <summary>
		/// OnPlcShellPageLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">EventArgs</param>
		private void OnPlcShellPageLeave(object sender, EventArgs args)
		{
			// Release the reference to the online device
			if (_onlineDevice != null && _onlineDevice.IsConnected)
			{
				_onlineDevice.SharedDisconnect(this);
			}
		}

		/// <summary>
		/// OnCommunicationPageActivePathChanged
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">EventArgs</param>
		private void OnCommunicationPageActivePathChanged(object sender, EventArgs args)
		{
			// Active path changed. Reset everything
			_onlineDevice = null;
			// With the flag false, the next dialog is created in browse mode and fetches the
			// command list again from the new target.
			_bInitialized = false;
			// An empty array rather than null is handed to the dialog until a new browse fills it.
			_astCommands = new string[0];
		}
		
		/// <summary>
		/// OnCommandOutputTextBoxTextChanged
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">EventArgs</param>
		private void OnCommandOutputTextBoxTextChanged(object sender, EventArgs args)
		{
			
			// the output should not exceed a specific line count
			if (_commandOutputTextBox.Lines.Length > MAX_LINES)
            {
                string[] lines = new string[MAX_LINES];
                Array.Copy(_commandOutputTextBox.Lines, _commandOutputTextBox.Lines.Length - MAX_LINES, lines, 0, MAX_LINES);
                // Assigning Lines raises TextChanged again, but the count is now at most
                // MAX_LINES, so no further trimming happens.
                _commandOutputTextBox.Lines = lines;
            }
			
			// Moving the caret to the end and scrolling keeps the newest output in view.
			_commandOutputTextBox.SelectionStart = _commandOutputTextBox.Text.Length;
			_commandOutputTextBox.ScrollToCaret();
		}
		
		#endregion
		#region Component Designer generated code

		/// <summary>
		/// Required method for designer support
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PLCShellPage));
			this._commandComboBox = new AutoCompleteComboBox();
			this._selectStandardCommandButton = new System.Windows.Forms.Button();
			this._commandOutputTextBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// _commandComboBox
			// 
			resources.ApplyResources(this._commandComboBox, "_commandComboBox");
			this._commandComboBox.Name = "_commandComboBox";
			this._commandComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnEditCommand);
			// 
			// _selectStandardCommandButton
			// 
			resources.ApplyResources(this._selectStandardCommandButton, "_selectStandardCommandButton");
			this._selectStandardCommandButton.Name = "_selectStandardCommandButton";
			this._selectStandardCommandButton.UseVisualStyleBackColor = true;
			this._selectStandardCommandButton.Click += new System.EventHandler(this.OnCommandButtonClick);
			// 
			// _commandOutputTextBox
			// 
			resources.ApplyResources(this._commandOutputTextBox, "_commandOutputTextBox");
			this._commandOutputTextBox.BackColor = System.Drawing.SystemColors.Control;
			this._commandOutputTextBox.Name = "_commandOutputTextBox";
			this._commandOutputTextBox.ReadOnly = true;
			this._commandOutputTextBox.Text = string.Empty;
			this._commandOutputTextBox.TextChanged += new System.EventHandler(this.OnCommandOutputTextBoxTextChanged);
			// 
			// PLCShellPage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this._commandOutputTextBox);
			this.Controls.Add(this._selectStandardCommandButton);
			this.Controls.Add(this._commandComboBox);
			this.Name = "PLCShellPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

		#endregion
		#region IEditorPage members

		/// <seealso cref="IEditorPage.PageName"/>
		public string PageName
		{
			get
			{
				return Strings.PlcShellPageName;
			}
		}
		
		/// <seealso cref="IEditorPage.Icon"/>
		public Icon Icon
		{
			get
			{
				return null;
			}
		}

		/// <seealso cref="IEditorPage.Control"/>
		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Page identifier
		/// </summary>
		public string PageIdentifier 
		{
			get
			{
				return "PLCShellPage";
			}
		}
		
		/// <seealso cref="IEditorPageAppearance.HasOnlineMode"/>
		public bool HasOnlineMode { get { return true; } }
		
		#endregion

		#region protected members

		private void OnCommandButtonClick(object sender, EventArgs e)
		{
			if(_onlineDevice==null)
			{
				// The online device is found by the GUID of the device object. If the result does
				// not implement IOnlineDevice9, the cast yields null, which is handled below.
				IDeviceObject6 deviceObject = _comEditor.GetDeviceObject(false) as IDeviceObject6;
				_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(deviceObject.MetaObject.ObjectGuid) as IOnlineDevice9;
			}
			
			if(_onlineDevice==null)
			{
				SystemInstances.Engine.MessageService.Information(Strings.PlcShellErr_NotConnected);
				return;
			}
			if (_dialog != null)
				_dialog.Dispose();
			// The first argument is true while no command list is cached, so the dialog browses
			// the device for commands.
			_dialog = new SelectStandardCommandDialog(!_bInitialized, _onlineDevice);
			_dialog.Initialize(Strings.PlcShellInsertStandardCommand, _astCommands);
			DialogResult result = _dialog.ShowDialog(this);
			
			if(result == DialogResult.Cancel)
				return;

			// Abort clears the flag so the next dialog browses again.
			if (result == DialogResult.Abort)
			{
				// Browsing was aborted -> End shell session and the list will be empty on next dialog open
				_bInitialized = false;
				return;
			}
			
			if (!_bInitialized)
			{
				// The browsed list is cached once and passed to later dialogs instead of browsing
				// again.
				_astCommands = _dialog.BrowserCommands;
				_bInitialized = true;
			}

			if (_dialog.SelectedCommand == null || _dialog.SelectedCommand == string.Empty)
				return;

			// New commands are added to the top of the history, and repeated ones are not
			// duplicated.
			if(!_commandComboBox.Items.Contains(_dialog.SelectedCommand))
				_commandComboBox.Items.Insert (0, _dialog.SelectedCommand);

			_commandComboBox.Text = _dialog.SelectedCommand;
			// Tells OnSelectedValueChanged to skip its next call once, because the command runs
			// directly below.
			_bInsertedByDialog = true;
			
			ExecuteBrowserCommand(_commandComboBox.Text);
		}
		
		private void OnEditCommand(object sender, KeyPressEventArgs e)
		{
			// Only the Return key runs a command; every other key just edits the text.
			if (e.KeyChar.Equals(Convert.ToChar(Keys.Return)))
			{
				if(!_commandComboBox.Items.Contains(_commandComboBox.Text))
					_commandComboBox.Items.Insert(0, _commandComboBox.Text);
				
				ExecuteBrowserCommand(_commandComboBox.Text);
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			// The flag is used up by one call, so later selections run normally.
			if(!_bInsertedByDialog)
			{
				ExecuteBrowserCommand(_commandComboBox.Text);
			}
			else
			{
				_bInsertedByDialog = false;
			}
		}

		/// <summary>
		/// ExecuteBrowserCommand
		/// </summary>
		/// <param name="stCommand">Command</param>
		public void ExecuteBrowserCommand(string stCommand)
		{
			if (stCommand == null || stCommand == string.Empty)
				return;

			IProgressCallback progress = null;
			bool bAbort = false;
			IAsyncResult res = null;

			// Every exit path below restores the default cursor: the not-connected return, the
			// connect finally block and the main finally block.
			this.Cursor = Cursors.WaitCursor;

			if(_onlineDevice==null)
			{
				IDeviceObject6 deviceObject = _comEditor.GetDeviceObject(false) as IDeviceObject6;
				_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(deviceObject.MetaObject.ObjectGuid) as IOnlineDevice9;
			}
			
			if(_onlineDevice==null)
			{
				this.Cursor = Cursors.Default;
				SystemInstances.Engine.MessageService.Error(Strings.PlcShellErr_NotConnected);
				return;
			}
			
         
			// Connect our page to the communication page (we share the same online device)
			if (! _onlineDevice.IsConnected)
			{
				// The controls are disabled while connecting and re-enabled in finally, whether
				// the connect succeeds or fails. If it throws, the error is shown and the command
				// is not sent.
				try
				{
					_selectStandardCommandButton.Enabled = false;
					_commandComboBox.Enabled = false;

					_onlineDevice.SharedConnect (this);
				}
				catch(Exception e)
				{
					SystemInstances.Engine.MessageService.Error(e.Message);
                    return;
				}
				finally
				{
					_selectStandardCommandButton.Enabled = true;
					_commandComboBox.Enabled = true;
					this.ActiveControl = _commandComboBox;
					this.Cursor = Cursors.Default;
				}
			}
			
			try
			{
				// A new shell service handler is created for each command.
				IPLCShellServiceHandler pPLCShell = _onlineDevice.CreatePLCShellServiceHandler();
			
				progress = SystemInstances.Engine.StartLengthyOperation();
				progress.Abortable = true;
				progress.NextTask("Execute command", 1, "");
				progress.TaskProgress("", 0);
				
								
				// The command is started asynchronously, then polled every 100 ms on the UI
				// thread. On abort, CancelCommand is called once and the loop ends without waiting
				// for completion.
				res = pPLCShell.BeginExecuteShellCommand(null, pPLCShell, stCommand);
				while (!res.IsCompleted && ! bAbort)
				{
					if (progress.Aborting)
					{
						bAbort = true;
						progress.NextTask("Cancel command", 1, "");
						progress.TaskProgress("", 0);
						
						pPLCShell.CancelCommand(res);
					}
					
					// wait a little bit and check again
					System.Threading.Thread.Sleep(100);
				}

				// The progress bar reaches full only when the command completed without an abort.
				if (!bAbort)
					progress.TaskProgress("", 1);
				
				string stResponse = string.Empty;
				// This is also reached after an abort. If it throws then, the catch below shows
				// the plain exception message.
				stResponse = pPLCShell.EndExecuteShellCommand(res);
				

				// Write result to output textbox
				if (_commandOutputTextBox.Text != null && _commandOutputTextBox.Text != string.Empty)
					_commandOutputTextBox.AppendText (Environment.NewLine + "----" + Environment.NewLine);

				_commandOutputTextBox.AppendText(_commandComboBox.Text + Environment.NewLine + Environment.NewLine);
				
				// An empty reply is replaced by a generic confirmation so each command leaves
				// visible output.
				if (stResponse != string.Empty)
					_commandOutputTextBox.AppendText(stResponse + Environment.NewLine);
				else
					_commandOutputTextBox.AppendText(Strings.PlcShell_CommandExecuted + Environment.NewLine);

			}	
			catch (OnlineManagerException)
			{
				// do nothing
			}
			catch (Exception e)
			{
				// show the plain message when the command was aborted by the user
				if (bAbort)
					SystemInstances.Engine.MessageService.Error(e.Message);
				else
					SystemInstances.Engine.MessageService.Error(string.Format(Strings.PlcShellErr_ExecuteCommandFailed, e.Message));
			}
			finally
			{
				// Don't release our reference to the online device since 
				// we are just sharing it with the device communication editor
				this.Cursor = Cursors.Default;
				this.ActiveControl = _commandComboBox;
				// Progress is null if creating the shell handler threw before
				// StartLengthyOperation ran.
				if (progress != null)
					progress.Finish();
			}
		}

		#endregion

		#region fields

		private string _stReply = string.Empty;
		/// <summary>
		/// The last dialog is kept so its selection and browsed commands can be read after it
		/// closes.
		/// </summary>
		private SelectStandardCommandDialog _dialog;
		/// <summary>
		/// Holds the command list from the last browse. It is null until a browse or a path change
		/// sets it.
		/// </summary>
		private string[] _astCommands;
		private bool _bInsertedByDialog = false;

		/// <summary>
        /// Variable indicating the maximum amount of lines displayed in the output window before it is cut off
        /// </summary>
        private static int MAX_LINES = 5000;

		/// <summary>
        /// Variable for designer for the components contained in this control
        /// </summary>
        private System.ComponentModel.IContainer components;

		private AutoCompleteComboBox _commandComboBox;
		private Button _selectStandardCommandButton;
		private DeviceCommunicationEditor _comEditor = null;
		private string _stPreviousCommand = string.Empty;

		/// <summary>
		/// True once a browse has succeeded and its command list is cached in _astCommands.
		/// </summary>
		private bool _bInitialized = false;

		#region online members

		/// <summary>
		/// The online device is shared with the communication editor. It is looked up when first
		/// needed and cleared on a path change or when the handle is destroyed.
		/// </summary>
		private IOnlineDevice9 _onlineDevice;
		private RichTextBox _commandOutputTextBox;

		#endregion
		#endregion

	}

	#endregion
}
