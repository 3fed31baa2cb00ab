/*
 * Shows log entries in a tree table inside the device communication editor, backed by one of two
 * models: an OnlineLoggerModel built from the communication editor and the view, or an
 * ElreViaLoggerModel over the shared ILogging service when the ElreVia checkbox is ticked.
 * Initialize must run before the control handle exists, because OnHandleCreated builds the online
 * model from the editor's device object. Every model swap detaches the old model's events, stops
 * it, attaches the same handlers to the new one and rebinds the view. The handlers keep the
 * component and logger combos, the severity counters and the export and clear buttons in step with
 * the model. A one-second timer calls the model's Timer once the model raises EnableTimer, and
 * visibility and device-login events can start polling automatically.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceCommunicationEditor.Properties;
using PELTELOR.ElreVia.Logging;
using LogSeverity = PELTELOR.ElreVia.Core.Online.LogSeverity;
using TD.SandBar;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Log_device.htm")]
	public class LoggerPage : UserControl, IEditorPage, IEditorPageAppearance2, IEditorPageAppearance, IVisibleEditor
	{
		/// <summary>
		/// Owning editor, set by Initialize and read by ReInitialize, OnHandleDestroyed and both
		/// model constructors.
		/// </summary>
		private DeviceCommunicationEditor _comEditor;
		/// <summary>
		/// Object GUID of the device, taken in ReInitialize and reset to Empty on a path change;
		/// OnVisibilityChanged looks up an online device only when it is not Empty, and Import
		/// passes it to its dialog.
		/// </summary>
		private Guid _PLCGuid = Guid.Empty;
		private AbstractLoggerModel _loggerModel;
		/// <summary>
		/// Re-entrancy guards: while one is set, the matching combo or button handler returns
		/// without acting, so refilling a combo or unchecking the update button in code does not
		/// restart or reconfigure the logger.
		/// </summary>
		private bool _bInUpdateComponents;
		private bool _bInUpdateLoggers;
		private bool _bInSetUpdateButton;
		/// <summary>
		/// Last UTC checkbox state, copied into every new OnlineLoggerModel.
		/// </summary>
		private bool _bUTCTime;
		/// <summary>
		/// True while the tab is shown; IsHidden returns its negation.
		/// </summary>
		private bool _bTabIsVisible;
		/// <summary>
		/// Static, so all pages share one reference; each constructor overwrites it, and it stays
		/// null when the service lookup throws.
		/// </summary>
		private static ILogging _elreviaLogging = null;
		/// <summary>
		/// Device whose AfterDeviceLogin this page is subscribed to while visible, or null.
		/// </summary>
		private IOnlineDevice _curOnlineDevice = null;
		private ExceptionLogEntryCommonEventHandlers _exceptionLogentryEventHandler;

		private IContainer components;
		private TD.SandBar.ToolBar _toolBar;
		private TreeTableView _loggerTreeTableView;
		private Panel _loggerTreeTablePanel;
		private ButtonItem _LoggerUpdateButton;
		private ButtonItem _showErrorsButton;
		private ButtonItem _showWarningsButton;
		private ButtonItem _showExceptionButton;
		private ButtonItem _showMessagesButton;
		private ButtonItem _showDebugButton;
		private ButtonItem _exportLogEntries;
		private ButtonItem _importLogEntries;
		private ButtonItem _clearLogEntries;
		private System.Windows.Forms.Timer _timerLogger;
		private ComboBoxItem _cmpIdComboBox;
		private ComboBoxItem _loggerComboBox;
		private LabelItem _LoggerComboLabel;
		private CheckBox _cbElreviaLogging;
		private CheckBox _chkUTC;
		
		/// <summary>
		/// Read once from resources; UpdateShowButtons formats each with one count argument.
		/// </summary>
		private static readonly string ERROR_COUNT_PATTERN = Strings.ErrorCount;
		private static readonly string WARNING_COUNT_PATTERN = Strings.WarningCount;
		private static readonly string INFORMATION_COUNT_PATTERN = Strings.InformationCount;
		private static readonly string EXCEPTION_COUNT_PATTERN = Strings.ExceptionCount;		
		private static readonly string DEBUG_COUNT_PATTERN = Strings.DebugCount;

#region IEditorPage Members

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public Icon Icon
		{
			get
			{
				return null; 
			}
		}

		public string PageName
		{
			get
			{
				// Looked up on every read rather than cached.
				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoggerPageName");
			}
		}

#endregion

		public LoggerPage()
		{
			InitializeComponent();
			
			_cmpIdComboBox.ComboBox.SelectedValueChanged += new EventHandler(OnCmpIDComboBoxSelectedItemChanged);
			_loggerComboBox.ComboBox.SelectedValueChanged += new EventHandler(OnLoggerNameComboBoxSelectedItemChanged);
			// When the ElreVia box starts unchecked, the logger combo that InitializeComponent
			// disabled is enabled.
			if (!_cbElreviaLogging.Checked)
				_loggerComboBox.Enabled = true;
					
			#region Get LoggerService
			// If the logging service cannot be obtained, the ElreVia option is hidden and the log
			// panel takes the whole page.
			try
			{
				_elreviaLogging = (ILogging)(Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILogging).FullName));
			}
	    	catch
	    	{
	    		_cbElreviaLogging.Visible = false;
	    		_loggerTreeTablePanel.Dock = DockStyle.Fill;
	    	}
			#endregion
			
			// Mouse-up and double-click on rows go to the exception handler, whose PLCGuid is set
			// in ReInitialize.
			_exceptionLogentryEventHandler = new ExceptionLogEntryCommonEventHandlers();
			_loggerTreeTableView.MouseUp += new MouseEventHandler(_exceptionLogentryEventHandler.OnTreeTableViewMouseUp);
			_loggerTreeTableView.DoubleClick += new EventHandler(_exceptionLogentryEventHandler.OnOpenSourcePositionForException);
		}

		#region IEditorPage Members
		
		private void ExportCurrentLogEntries()
		{
		}

		/////////////////////////////////////////////////////////////////////////
		// Events

		private void OnLoggerNameComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			// Ignored while OnLoggerModelLoggerNamesUpdated or the update button handler refill
			// this combo.
			if (!_bInUpdateLoggers)
			{
				LoggerInfo llo = (LoggerInfo)_loggerComboBox.ComboBox.SelectedItem;
				// The current logger is stopped first. The online model then drops its components,
				// switches logger and is left stopped with the button unchecked; selecting index 0
				// requires SetLogger to have put at least one component in the combo. Any other
				// model is restarted at once.
				_loggerModel.StopLogger();				
				if (_loggerModel is OnlineLoggerModel)
				{
					_cmpIdComboBox.ComboBox.Items.Clear();
					((OnlineLoggerModel)_loggerModel).SetLogger(llo);	
					_LoggerUpdateButton.Checked = false;
					_cmpIdComboBox.ComboBox.SelectedIndex = 0;
				}
				else
				{
					_loggerModel.StartLogger();
					_LoggerUpdateButton.Checked = true;
				}
			}
		}

		private void OnCmpIDComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			if (!_bInUpdateComponents)
			{
				AbstractCategory componentInfo = _cmpIdComboBox.ComboBox.SelectedItem as AbstractCategory;
				// Null when nothing, or an item that is not an AbstractCategory, is selected; then
				// nothing reaches the model.
				if (componentInfo != null && _loggerModel != null)
				{
					_loggerModel.SetComponent(componentInfo);
				}
			}
		}
		
		/// <summary>
		/// Must run before the handle is created. Subscribes to whichever communication page
		/// exists, the classic one first, so a path change resets the log; OnHandleDestroyed
		/// removes the same subscription.
		/// </summary>
		public void Initialize(DeviceCommunicationEditor comEditor)
		{
			_comEditor = comEditor;
			if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.ActivePathChanged += new ActivePathChangedEventHandler(OnActivePathChanged);
			}
			else if (_comEditor.SimpleComPage != null)
				_comEditor.SimpleComPage.ActivePathChanged += new ActivePathChangedEventHandler(OnActivePathChanged);
		}

		/// <summary>
		/// Resets the page for a new communication path: timer stopped, model events detached,
		/// entries and counters cleared, login subscription dropped and the GUID emptied so
		/// OnVisibilityChanged finds no device until ReInitialize runs again.
		/// </summary>
		private void OnActivePathChanged(object sender, EventArgs e)
		{
			if (_timerLogger != null)
			{
				_timerLogger.Stop();	
			}

			if (_loggerModel != null)
			{
				RemoveEventCallbacks();
				_loggerModel.StopLogger();
				_loggerModel.Clear();
				// ClearView unchecks the ElreVia box; if it was checked, that swaps in a fresh
				// OnlineLoggerModel with callbacks attached, and the Clear and UpdateShowButtons
				// that follow act on that new model.
				ClearView();
				UpdateShowButtons();
			}
			
			if (_curOnlineDevice != null)
			{
				_curOnlineDevice.AfterDeviceLogin -= onlineDevice_AfterDeviceLogin;
				_curOnlineDevice = null;
			}
			_PLCGuid = Guid.Empty;
		}
		
		/// <summary>
		/// Must mirror SetEventCallbacks; removing with a new delegate works because delegates to
		/// the same method and target compare equal.
		/// </summary>
		private void RemoveEventCallbacks()
		{
			if (_loggerModel != null)
			{
				_loggerModel.BeginUpdateTreeNodes -= new EventHandler(OnLoggerModelBeginUpdateTreeNodes);
				_loggerModel.EndUpdateTreeNodes -= new EventHandler(OnLoggerModelEndUpdateTreeNodes);
				_loggerModel.LoggerNamesUpdated -= new LoggerNamesUpdatedHandler(OnLoggerModelLoggerNamesUpdated);
				_loggerModel.ComponentInfoAdded -= new ComponentHandler(OnLoggerModelComponentInfoAdded);
				_loggerModel.ComponentInfoChanged -= new ComponentHandler(OnLoggerModelComponentInfoChanged);
				_loggerModel.SeverityCounterChanged -= new EventHandler(OnLoggerModelSeverityCounterChanged);
				_loggerModel.Disconnected -= new EventHandler(OnLoggerModelDisconnected);
				_loggerModel.RemoveItems -= new RemoveCategoryItems(OnLoggerModelRemoveItems);
				_loggerModel.Inserted -= new TreeTableModelEventHandler(OnLogEntryInserted);
				_loggerModel.EnableTimer -= new EventHandler(OnLoggerModelEnableTimer);
				_loggerModel.LoggerConnectionStarted -= new EventHandler(OnLoggerModelLoggerGetLoggerEntriesStarted);
				_loggerModel.LoggerConnectionStopped -= new EventHandler(OnLoggerModelLoggerGetLoggerEntriesStopped);
			}
		}

		/// <summary>
		/// Attaches to the current _loggerModel; callers detach the previous model first so no
		/// handler fires twice.
		/// </summary>
		private void SetEventCallbacks()
		{
			_loggerModel.BeginUpdateTreeNodes += new EventHandler(OnLoggerModelBeginUpdateTreeNodes);
			_loggerModel.EndUpdateTreeNodes += new EventHandler(OnLoggerModelEndUpdateTreeNodes);
			_loggerModel.LoggerNamesUpdated += new LoggerNamesUpdatedHandler(OnLoggerModelLoggerNamesUpdated);
			_loggerModel.ComponentInfoAdded += new ComponentHandler(OnLoggerModelComponentInfoAdded);
			_loggerModel.ComponentInfoChanged += new ComponentHandler(OnLoggerModelComponentInfoChanged);
			_loggerModel.SeverityCounterChanged += new EventHandler(OnLoggerModelSeverityCounterChanged);
			_loggerModel.Disconnected += new EventHandler(OnLoggerModelDisconnected);
			_loggerModel.RemoveItems += new RemoveCategoryItems(OnLoggerModelRemoveItems);
			_loggerModel.Inserted += new TreeTableModelEventHandler(OnLogEntryInserted);
			_loggerModel.EnableTimer += new EventHandler(OnLoggerModelEnableTimer);
			_loggerModel.LoggerConnectionStarted += new EventHandler(OnLoggerModelLoggerGetLoggerEntriesStarted);
			_loggerModel.LoggerConnectionStopped += new EventHandler(OnLoggerModelLoggerGetLoggerEntriesStopped);
		}

		/// <summary>
		/// The update button is disabled while the model reports a connection in progress and
		/// re-enabled when it stops.
		/// </summary>
		private void OnLoggerModelLoggerGetLoggerEntriesStopped(object sender, EventArgs e)
		{
			_LoggerUpdateButton.Enabled = true;
		}

		private void OnLoggerModelLoggerGetLoggerEntriesStarted(object sender, EventArgs e)
		{
			_LoggerUpdateButton.Enabled = false;
		}

		/// <summary>
		/// Only this event starts the timer; unchecking the update button stops it.
		/// </summary>
		private void OnLoggerModelEnableTimer(object sender, EventArgs e)
		{
			_timerLogger.Enabled = true;
		}

		///////////////////////////////////
		// Event that a LogEntry is inserted
		private void OnLogEntryInserted(object sender, TreeTableModelEventArgs e)
		{
			// Export and clear are enabled only when the first top-level row is not a
			// LoggerErrorNode with a nonzero ErrorType; an empty tree disables both.
			if(_loggerModel.Sentinel.ChildCount > 0)
			{
				LoggerErrorNode LEErrorNode = _loggerModel.Sentinel.GetChild(0) as LoggerErrorNode;
				if(LEErrorNode != null && LEErrorNode.ErrorType != 0)
				{
					_exportLogEntries.Enabled = false;
					_clearLogEntries.Enabled = false;
				}else{
					_exportLogEntries.Enabled = true;
					_clearLogEntries.Enabled = true;
				}
			}
			else
			{
				_exportLogEntries.Enabled = false;
				_clearLogEntries.Enabled = false;
			}
		}
		
		///////////////////////////////////
		// Remove all ComponentIDs
		private void OnLoggerModelRemoveItems(object sender, EventArgs arg)
		{
			_cmpIdComboBox.ComboBox.Items.Clear();	
		}
		
		/// <summary>
		/// ReInitialize needs _comEditor, so Initialize must precede handle creation; recreating
		/// the handle rebuilds the model.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			ReInitialize();
		}
		
		private void ReInitialize()
		{
			IDeviceObject iDevice = _comEditor.GetDeviceObject(false);
			// Without a device or meta object the GUID keeps its previous value.
			if (iDevice != null && iDevice.MetaObject != null)
				_PLCGuid = iDevice.MetaObject.ObjectGuid;
			
			// The old model is detached and stopped before replacement so its events no longer
			// reach this page.
			if (_loggerModel != null)
			{
				RemoveEventCallbacks();
				_loggerModel.StopLogger();
			}
			_loggerModel = new OnlineLoggerModel(_comEditor, _loggerTreeTableView);
			((OnlineLoggerModel)_loggerModel).UTCTimeFormat = _bUTCTime;
			// Callbacks are attached before InitializeLogger, so combo and counter events it
			// raises are handled.
			SetEventCallbacks();
			((OnlineLoggerModel)_loggerModel).InitializeLogger(new LoggerInfo("", Strings.Logger_StandardLogger, false));
			UpdateShowButtons();
			// Assumes InitializeLogger left at least one component item.
			_cmpIdComboBox.ComboBox.SelectedIndex = 0;
			_exceptionLogentryEventHandler.PLCGuid = _PLCGuid;
			_loggerTreeTableView.Model = _loggerModel;
			// The timer is recreated but not started; OnLoggerModelEnableTimer starts it and each
			// one-second tick calls the model's Timer.
			if (_timerLogger != null)
				_timerLogger.Dispose();
			_timerLogger = new System.Windows.Forms.Timer();		    
		    _timerLogger.Interval = 1000; 
		    _timerLogger.Tick += new EventHandler(OnTimerTick);
		    // Unchecking raises OncheckBoxCheckedChanged only if the box was checked, which would
		    // replace this model again with a fresh OnlineLoggerModel.
		    _cbElreviaLogging.Checked = false;
		    SetTreeTableColums();
		}
		
		/// <summary>
		/// Splits the view width among columns by fractions summing to one. With 5 columns and
		/// width 1200: 100, 200, 500, 300, 100. With 4 columns the text column takes half: 100,
		/// 200, 600, 300. Integer division can leave a few pixels unused.
		/// </summary>
		private void SetTreeTableColums()
		{
			if (_loggerTreeTableView.Columns.Count != 0)
			{
				bool TBVC5 = _loggerTreeTableView.Columns.Count == 5;
				_loggerTreeTableView.Columns[0].Width = _loggerTreeTableView.Width / 12;//Errortype
				_loggerTreeTableView.Columns[1].Width = _loggerTreeTableView.Width / 6;//ComponentName
				_loggerTreeTableView.Columns[2].Width = TBVC5 ? 5 * _loggerTreeTableView.Width / 12 : _loggerTreeTableView.Width / 2;//ErrorText
				_loggerTreeTableView.Columns[3].Width = _loggerTreeTableView.Width / 4;//Datetime
				if(TBVC5)
					_loggerTreeTableView.Columns[4].Width = _loggerTreeTableView.Width / 12;//TBVC
			}
		}
		
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			SetTreeTableColums();
		}

		/// <summary>
		/// Undoes the subscriptions made in Initialize and OnVisibilityChanged; _loggerModel is
		/// used without a null check, relying on OnHandleCreated having built it.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			if (_timerLogger != null)
			{
				_timerLogger.Dispose();	
			}

			_loggerModel.StopLogger();
			
			if (_curOnlineDevice != null)
			{
				_curOnlineDevice.AfterDeviceLogin -= onlineDevice_AfterDeviceLogin;
			}
			_curOnlineDevice = null;
			
			if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.ActivePathChanged -= new ActivePathChangedEventHandler(OnActivePathChanged);
			}
			else if (_comEditor.SimpleComPage != null)
				_comEditor.SimpleComPage.ActivePathChanged -= new ActivePathChangedEventHandler(OnActivePathChanged);
		}

		private void OnLoggerModelDisconnected(object sender, EventArgs e)
		{
			// The flag makes OnLoggerUpdateButtonActivate ignore any Activate raised while the
			// button is unchecked here, so a disconnect only updates the button state.
			_bInSetUpdateButton = true;
			try
			{
				_LoggerUpdateButton.Checked = false;			
			}
			finally
			{
				_bInSetUpdateButton = false;
			}
		}

		/// <summary>
		/// Replaces every combo item whose CmpId matches the changed component in place and
		/// restores the prior selected index. Example: items with CmpId 1, 2, 3 and index 1
		/// selected; a change for CmpId 2 swaps the item at 1 and index 1 is reselected. The guard
		/// keeps the removal and reselection from reaching the model.
		/// </summary>
		private void OnLoggerModelComponentInfoChanged(object sender, ComponentEventArgs args)
		{
			_bInUpdateComponents = true;
			try
			{
				int selected = _cmpIdComboBox.ComboBox.SelectedIndex;
				for (int i = 0; i < _cmpIdComboBox.Items.Count; i++)
				{
					ComponentInfo ci = (ComponentInfo)_cmpIdComboBox.Items[i];
					if (ci.CmpId == ((ComponentInfo)args.ComponentInfo).CmpId)
					{
						_cmpIdComboBox.Items.RemoveAt(i);
						_cmpIdComboBox.Items.Insert(i, args.ComponentInfo);
					}
				}

				_cmpIdComboBox.ComboBox.SelectedIndex = selected;
			}
			finally
			{
				_bInUpdateComponents = false;
			}
		}
		
		private void OnLoggerModelComponentInfoAdded(object sender, ComponentEventArgs e)
		{
			// Each model adds its own category type; a model of any other type adds nothing.
			if (_loggerModel is ElreViaLoggerModel)
				_cmpIdComboBox.Items.Add((ElreViaCategoryInfo)e.ComponentInfo);
			else if (_loggerModel is OnlineLoggerModel)
				_cmpIdComboBox.Items.Add((ComponentInfo)e.ComponentInfo);
		}
		
		/// <summary>
		/// Refills the logger combo and selects the model's current logger, or the first entry when
		/// it is null or not listed; e.Loggers must not be empty for index 0. The guard stops these
		/// selections from switching the logger.
		/// </summary>
		private void OnLoggerModelLoggerNamesUpdated(object sender, LoggerUpdatedEventArgs e)
		{
			_bInUpdateLoggers = true;
			try
			{
				_loggerComboBox.ComboBox.Items.Clear();
				foreach (LoggerInfo loggerInfo in e.Loggers)
				{
					_loggerComboBox.ComboBox.Items.Add(loggerInfo);
				}

				if (e.CurrentLogger != null && _loggerComboBox.Items.Contains(e.CurrentLogger))
				{
					_loggerComboBox.ComboBox.SelectedItem = e.CurrentLogger;
				}
				else
				{
					_loggerComboBox.ComboBox.SelectedIndex = 0; //DefaultLogger
				}
			}
			finally
			{
				_bInUpdateLoggers = false;
			}
		}
		
		private void OnLoggerModelBeginUpdateTreeNodes(object sender, EventArgs e)
		{
			// Brackets bulk node changes from the model so the view is not redrawn per node.
			_loggerTreeTableView.BeginUpdate();
		}

		private void OnLoggerModelEndUpdateTreeNodes(object sender, EventArgs e)
		{
			_loggerTreeTableView.EndUpdate();
		}

		private void OnLoggerModelSeverityCounterChanged(object sender, EventArgs e)
		{
			UpdateShowButtons();
		}

		/// <summary>
		/// Reads each severity count from the model and writes it into the matching toggle button
		/// caption.
		/// </summary>
		private void UpdateShowButtons()
		{
			int exceptions = 0;
			int messages = 0;
			int warnings = 0;
			int errors = 0;
			int debugInfos = 0;
			errors = _loggerModel.GetMessageCount(LogSeverity.Error);
			warnings = _loggerModel.GetMessageCount(LogSeverity.Warning);
			messages = _loggerModel.GetMessageCount(LogSeverity.Information);
			exceptions = _loggerModel.GetMessageCount(LogSeverity.Exception);
			debugInfos = _loggerModel.GetMessageCount(LogSeverity.DebugInfo);
			
			_showErrorsButton.Text =  String.Format(ERROR_COUNT_PATTERN, errors);
			_showWarningsButton.Text =  String.Format(WARNING_COUNT_PATTERN, warnings);
			_showMessagesButton.Text =  String.Format(INFORMATION_COUNT_PATTERN, messages);
			_showExceptionButton.Text =  String.Format(EXCEPTION_COUNT_PATTERN, exceptions);
			_showDebugButton.Text = String.Format(DEBUG_COUNT_PATTERN, debugInfos);
		}

		private void OnExportLoggerButtonActivate(object sender, System.EventArgs e)
		{
			Export();
		}

		private void OnClearLoggerButtonActivate(object sender, System.EventArgs e)
		{
			ClearView();
			// After ClearView the clear button stays enabled only if the view still has nodes.
			_clearLogEntries.Enabled = _loggerTreeTableView.Nodes.Count > 0;
		}
		
		/// <summary>
		/// Stops polling, empties the model and leaves one ComponentInfo built from 0xFFFFFFFF as
		/// the only component, so index 0 can be selected.
		/// </summary>
		private void ClearView()
		{
			_LoggerUpdateButton.Checked = false;
			DisableLogger();
			_loggerModel.Clear();
			_cmpIdComboBox.Items.Clear();
			_cmpIdComboBox.Items.Add(new ComponentInfo((uint)0xFFFFFFFF));
			_cmpIdComboBox.ComboBox.SelectedIndex = 0;
		}
		
		private void DisableLogger()
		{
			// Unchecking the ElreVia box may swap the model back to an online one; see
			// OncheckBoxCheckedChanged.
			_cbElreviaLogging.Checked = false;
			_LoggerUpdateButton.Checked = false;
		}

		private void OnImportLoggerButtonActivate(object sender, EventArgs e)
		{
			Import();	
		}

		/// <summary>
		/// Returns true whenever a file was chosen, even if reading or the dialog failed; failures
		/// go to the message service and the cursor is restored in every case.
		/// </summary>
		private bool Import()
		{	
			OpenFileDialog importFileDialog = new OpenFileDialog();
			importFileDialog.Filter = "xml files (*.xml) | *.xml";
			
			if (importFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;			
					FileInfo fileInfo = new FileInfo(importFileDialog.FileName);
					// A null result from DeserializeXml is handed to the dialog as is.
					LoggerEntries loggerEntries = DeserializeXml(fileInfo);
					ImportedLoggerEntriesDialog importedLoggerEntriesDialog = new ImportedLoggerEntriesDialog(loggerEntries, this._PLCGuid);
					importedLoggerEntriesDialog.ShowDialog(this);
					
				}
				catch(Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Information(Strings.ImportFailed + " " + ex.Message);
				}
				finally
				{
					this.Cursor = Cursors.Default;					
				}
				
			
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Returns the entries, or null when the root does not match LoggerEntries or opening or
		/// parsing throws; errors are reported here, not rethrown. A null XmlResolver keeps the
		/// reader from resolving external resources such as DTDs.
		/// </summary>
		private LoggerEntries DeserializeXml(FileInfo fileInfo)
		{
			XmlTextReader reader = null;
			Stream stream = null;
			
			try
			{
				stream = fileInfo.Open(FileMode.Open,FileAccess.Read);				
						
				if(stream != null)
				{
					reader = new XmlTextReader(stream);
					reader.XmlResolver = null;
					XmlSerializer serializer = new XmlSerializer(typeof(LoggerEntries));						
						
					if (serializer.CanDeserialize(reader))
					{
						return (LoggerEntries)serializer.Deserialize(reader);
					}					
				}
			}
			catch (Exception ex)
			{
				Core.SystemInstances.Engine.MessageService.Information(Strings.OpenFailed + " " + ex.Message);
			}
			finally
			{	
				if (stream != null)
					stream.Close();
				if (reader != null)
					reader.Close();
			}
			return null;
		}

		/// <summary>
		/// Refuses when OnlineLogger reports memory running short, then serializes the model's
		/// entries to the chosen file in ISO 8859-1 with indentation. Returns true once the writer
		/// was created, even if serialization then failed.
		/// </summary>
		private bool Export()
		{
			// Estimate in MB with integer arithmetic: 64 plus about 256 bytes per top-level entry.
			// 10000 entries give 64 + 2560000 / 1000000 = 66.
			int iReqiuredMB = 64 + _loggerModel.Sentinel.ChildCount * 256 / 1000000;
			if(OnlineLogger.MemoryIsExhausting(iReqiuredMB))
			{
				PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.MessageService.Error(Strings.Error_OutOfMemory);
				return false;		
			}
	
			SaveFileDialog exportFileDialog = new SaveFileDialog();
			exportFileDialog.Filter = "xml files (*.xml) | *.xml";
			if(exportFileDialog.ShowDialog(this) != DialogResult.OK)
			{
				return false;
			}
			
			try
			{
				LoggerEntries loggerEntries = _loggerModel.GetLoggerEntries();
			
				this.Cursor = Cursors.WaitCursor;
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO8859-1");
				XmlTextWriter writer = new XmlTextWriter(exportFileDialog.FileName, enc);
				writer.Formatting = Formatting.Indented;
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(LoggerEntries));
					serializer.Serialize(writer, loggerEntries);
				}
				catch(Exception ex)
				{
					MessageBox.Show(Strings.ErrorExportXml, Strings.Error + ": " + ex.Message);
				}
				finally
				{
					// Closing in finally releases the file even when serialization throws.
					writer.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(Strings.ErrorExportXml, Strings.Error + ": " + ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			return false;
		}

		/// <summary>
		/// Checked starts polling: the model is rebuilt when no online device is held, the logger
		/// combo is emptied under both guards so clearing it does not switch loggers, then the
		/// model starts and the combo is enabled. Unchecked stops the model and the timer.
		/// </summary>
		private void OnLoggerUpdateButtonActivate(object sender, System.EventArgs e)
		{
			if (_bInSetUpdateButton)
				return;

			if (_LoggerUpdateButton.Checked)
			{
				if (_curOnlineDevice == null)
					ReInitialize();
				
				_bInUpdateComponents = true;
				_bInUpdateLoggers = true;
				try
				{
					_loggerComboBox.Items.Clear();
					_loggerComboBox.ComboBox.SelectedIndex = -1;
				}
				finally
				{
					_bInUpdateComponents = false;
					_bInUpdateLoggers = false;
				}

				_loggerModel.StartLogger();
				_loggerComboBox.Enabled = true;
			}
			else
			{
				_loggerModel.StopLogger();
				_timerLogger.Enabled = false;
			}
			this.UpdateDefaultButton();
		}

		/// <summary>
		/// Each severity toggle passes its Checked state to the model; OncheckBoxCheckedChanged
		/// reapplies all five to a new model.
		/// </summary>
		private void OnWarningButtonClick(object sender, System.EventArgs e)
		{
			if (_loggerModel != null)
			{
				_loggerModel.SetVisibility(LogSeverity.Warning, _showWarningsButton.Checked);
			}
		}

		private void OnExceptionsButtonClick(object sender, System.EventArgs e)
		{
			if (_loggerModel != null)
			{
				_loggerModel.SetVisibility(LogSeverity.Exception, _showExceptionButton.Checked);
			}
		}

		private void OnErrorsButtonClick(object sender, System.EventArgs e)
		{
			if (_loggerModel != null)
			{
				_loggerModel.SetVisibility(LogSeverity.Error, _showErrorsButton.Checked);
			}
		}

		private void OnInformationsButtonClick(object sender, System.EventArgs e)
		{
			if (_loggerModel != null)
			{
				_loggerModel.SetVisibility(LogSeverity.Information, _showMessagesButton.Checked);
			}
		}
		
		private void OnDebugButtonClick(object sender, System.EventArgs e)
		{
			if (_loggerModel != null)
			{
				_loggerModel.SetVisibility(LogSeverity.DebugInfo, _showDebugButton.Checked);
			}
		}
		
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			// Ticks before a model exists are ignored.
			if(_loggerModel != null)
				_loggerModel.Timer();
		}

		/// <summary>
		/// Checked: replaces the online model with an ElreViaLoggerModel over the shared logging
		/// service, disables logger choice and the update button, and starts it at once. Unchecked:
		/// builds a fresh OnlineLoggerModel as ReInitialize does, left stopped, and re-enables
		/// those controls.
		/// </summary>
		private void OncheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				if (_cbElreviaLogging.Checked)
				{
					
					RemoveEventCallbacks();
					if (_loggerModel is OnlineLoggerModel)
					{
						_loggerModel.StopLogger();
					}
					
					_loggerModel = new ElreViaLoggerModel(_comEditor, (ILogging)_elreviaLogging);
					_loggerComboBox.Enabled = false;
					_LoggerUpdateButton.Checked = false;
					_LoggerUpdateButton.Enabled = false;
					SetEventCallbacks();
					_loggerModel.StartLogger();
					// A ElreViaCategoryInfo built from null is the only component entry, so index
					// 0 exists.
					_cmpIdComboBox.Items.Add(new ElreViaCategoryInfo(null));
					_cmpIdComboBox.ComboBox.SelectedIndex = 0;
				}
				else
				{
					RemoveEventCallbacks();
					if (_loggerModel != null)
						_loggerModel.StopLogger();
					_loggerModel = new OnlineLoggerModel(_comEditor, _loggerTreeTableView);
					((OnlineLoggerModel)_loggerModel).UTCTimeFormat = _bUTCTime;
					_cmpIdComboBox.ComboBox.Items.Clear();
					SetEventCallbacks();
					((OnlineLoggerModel)_loggerModel).InitializeLogger(new LoggerInfo("", Strings.Logger_StandardLogger, false));
					UpdateShowButtons();
					_loggerComboBox.ComboBox.SelectedIndex = 0;
					_cmpIdComboBox.ComboBox.SelectedIndex = 0;
					_LoggerUpdateButton.Enabled = true;
					_loggerComboBox.Enabled = true;
				}

				// The new model gets the severity filters currently set on the toggle buttons.
				_loggerModel.SetVisibility(LogSeverity.Error, _showErrorsButton.Checked);
				_loggerModel.SetVisibility(LogSeverity.Warning, _showWarningsButton.Checked);
				_loggerModel.SetVisibility(LogSeverity.Exception, _showExceptionButton.Checked);
				_loggerModel.SetVisibility(LogSeverity.Information, _showMessagesButton.Checked);
				_loggerModel.SetVisibility(LogSeverity.DebugInfo, _showDebugButton.Checked);
			}
			catch{}
			finally
			{
				_loggerTreeTableView.Model = _loggerModel;
				_clearLogEntries.Enabled = _loggerTreeTableView.Nodes.Count > 0;
				SetTreeTableColums();
				Cursor = Cursors.Default;
			}
		}
		
		#endregion

		#region IEditorPageAppearance Members

		public string PageIdentifier
		{
			get
			{
				return "LoggerPage";
			}
		}

		public bool HasOnlineMode
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Stored so later OnlineLoggerModels get it; an ElreVia model is left unchanged.
		/// </summary>
		private void _chkUTC_CheckedChanged(object sender, EventArgs e)
		{
			_bUTCTime = _chkUTC.Checked;
			if (_loggerModel != null && _loggerModel is OnlineLoggerModel)
			{
				(_loggerModel as OnlineLoggerModel).UTCTimeFormat = _bUTCTime;
			}
		}

#region IVisibleEditor Members
		/// <summary>
		/// Drops the login subscription when hidden, looks the device up again from _PLCGuid, and
		/// when visible subscribes to its login and starts polling if it is already connected and
		/// polling is off. Exceptions are swallowed.
		/// </summary>
		public void OnVisibilityChanged()
		{
			try
			{
				if (!_bTabIsVisible && _curOnlineDevice != null)
				{
					_curOnlineDevice.AfterDeviceLogin -= onlineDevice_AfterDeviceLogin;
				}
				_curOnlineDevice = null;
				
				if (_PLCGuid != Guid.Empty)
				{
					_curOnlineDevice = Core.SystemInstances.OnlineMgr.GetOnlineDevice(this._PLCGuid);
				}
				if (_bTabIsVisible)
				{
					_curOnlineDevice.AfterDeviceLogin += onlineDevice_AfterDeviceLogin;
				}
				
				if (_bTabIsVisible && !_LoggerUpdateButton.Checked && _curOnlineDevice != null && _curOnlineDevice.IsConnected)
				{
					_LoggerUpdateButton.PerformActivate();
				}
			}
			catch{}
		}
		
		/// <summary>
		/// Starts polling after a device login unless it is already running.
		/// </summary>
		private void onlineDevice_AfterDeviceLogin(object sender, OnlineEventArgs e)
		{
			if (!_LoggerUpdateButton.Checked)
			{
				_LoggerUpdateButton.PerformActivate();
			}
		}
		
		/// <summary>
		/// The setter acts only on a real change: with the tab visible, IsHidden = true sets
		/// visible to false and calls OnVisibilityChanged, while IsHidden = false changes nothing.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				return !_bTabIsVisible;
			}
			set
			{
				if (_bTabIsVisible == value)
				{
					_bTabIsVisible = !value;
					OnVisibilityChanged();
				}
			}
		}
#endregion
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// All severity toggles start checked except debug, the logger combo and the export and
		/// clear buttons start disabled, and the combo selection handlers are attached in the
		/// constructor rather than here.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LoggerPage));
			_toolBar = new TD.SandBar.ToolBar();
			_showWarningsButton = new ButtonItem();
			_showErrorsButton = new ButtonItem();
			_showExceptionButton = new ButtonItem();
			_showMessagesButton = new ButtonItem();
			_showDebugButton = new ButtonItem();
			_cmpIdComboBox = new ComboBoxItem();
			_LoggerComboLabel = new LabelItem();
			_loggerComboBox = new ComboBoxItem();
			_LoggerUpdateButton = new ButtonItem();
			_exportLogEntries = new ButtonItem();
			_importLogEntries = new ButtonItem();
			_clearLogEntries = new ButtonItem();
			_loggerTreeTableView = new TreeTableView();
			_loggerTreeTablePanel = new Panel();
			_cbElreviaLogging = new CheckBox();
			_chkUTC = new CheckBox();
			_loggerTreeTablePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _toolBar
			// 
			resources.ApplyResources(_toolBar, "_toolBar");
			_toolBar.Guid = new Guid("16f8577b-31b8-401d-8272-bb4048ceb070");
			_toolBar.Items.AddRange(new ToolbarItemBase[] {
				_showWarningsButton,
				_showErrorsButton,
				_showExceptionButton,
				_showMessagesButton,
				_showDebugButton,
				_cmpIdComboBox,
				_LoggerComboLabel,
				_loggerComboBox,
				_LoggerUpdateButton,
				_exportLogEntries,
				_importLogEntries,
				_clearLogEntries});
			_toolBar.Name = "_toolBar";
			_toolBar.Overflow = ToolBarOverflow.Hide;
			_toolBar.Renderer = new WhidbeyRenderer();
			// 
			// _showWarningsButton
			// 
			_showWarningsButton.AutoToggle = AutoToggleType.Toggle;
			_showWarningsButton.BeginGroup = true;
			_showWarningsButton.Checked = true;
			_showWarningsButton.Icon = (Icon)resources.GetObject("_showWarningsButton.Icon");
			resources.ApplyResources(_showWarningsButton, "_showWarningsButton");
			_showWarningsButton.Activate += new EventHandler(OnWarningButtonClick);
			// 
			// _showErrorsButton
			// 
			_showErrorsButton.AutoToggle = AutoToggleType.Toggle;
			_showErrorsButton.Checked = true;
			_showErrorsButton.Icon = (Icon)resources.GetObject("_showErrorsButton.Icon");
			resources.ApplyResources(_showErrorsButton, "_showErrorsButton");
			_showErrorsButton.Activate += new EventHandler(OnErrorsButtonClick);
			// 
			// _showExceptionButton
			// 
			_showExceptionButton.AutoToggle = AutoToggleType.Toggle;
			_showExceptionButton.Checked = true;
			_showExceptionButton.Icon = (Icon)resources.GetObject("_showExceptionButton.Icon");
			resources.ApplyResources(_showExceptionButton, "_showExceptionButton");
			_showExceptionButton.Activate += new EventHandler(OnExceptionsButtonClick);
			// 
			// _showMessagesButton
			// 
			_showMessagesButton.AutoToggle = AutoToggleType.Toggle;
			_showMessagesButton.Checked = true;
			_showMessagesButton.Icon = (Icon)resources.GetObject("_showMessagesButton.Icon");
			resources.ApplyResources(_showMessagesButton, "_showMessagesButton");
			_showMessagesButton.Activate += new EventHandler(OnInformationsButtonClick);
			// 
			// _showDebugButton
			// 
			_showDebugButton.AutoToggle = AutoToggleType.Toggle;
			_showDebugButton.Checked = false;
			_showDebugButton.Icon = (Icon)resources.GetObject("_showDebugButton.Icon");
			resources.ApplyResources(_showDebugButton, "_showDebugButton");
			_showDebugButton.Activate += new EventHandler(OnDebugButtonClick);
			// 
			// _cmpIdComboBox
			// 
			_cmpIdComboBox.ControlHeight = 21;
			_cmpIdComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_cmpIdComboBox.MinimumControlWidth = 50;
			_cmpIdComboBox.Stretch = true;
			// 
			// _LoggerComboLabel
			// 
			_LoggerComboLabel.BeginGroup = true;
			_LoggerComboLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			resources.ApplyResources(_LoggerComboLabel, "_LoggerComboLabel");
			// 
			// _loggerComboBox
			// 
			_loggerComboBox.ControlHeight = 21;
			_loggerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_loggerComboBox.Enabled = false;
			_loggerComboBox.MinimumControlWidth = 50;
			_loggerComboBox.Stretch = true;
			// 
			// _LoggerUpdateButton
			// 
			_LoggerUpdateButton.AutoToggle = AutoToggleType.Toggle;
			_LoggerUpdateButton.Icon = (Icon)resources.GetObject("_LoggerUpdateButton.Icon");
			_LoggerUpdateButton.Activate += new EventHandler(OnLoggerUpdateButtonActivate);
			// 
			// _exportLogEntries
			// 
			_exportLogEntries.BeginGroup = true;
			_exportLogEntries.Enabled = false;
			_exportLogEntries.Icon = Resources.ExportXml;
			_exportLogEntries.ToolTipText = Strings.ToolTipExportButton;
			_exportLogEntries.Activate += new EventHandler(OnExportLoggerButtonActivate);
			// 
			// _importLogEntries
			// 
			_importLogEntries.Icon = Resources.ImportXml;
			_importLogEntries.ToolTipText = Strings.ToolTipImportButton;
			_importLogEntries.Activate += new EventHandler(OnImportLoggerButtonActivate);
			// 
			// _clearLogEntries
			// 
			_clearLogEntries.BeginGroup = true;
			_clearLogEntries.Enabled = false;
			_clearLogEntries.Icon = Resources.DelItemSmall;
			_clearLogEntries.ToolTipText = Strings.ToolTipClearLoggerEntries;
			_clearLogEntries.Activate += new EventHandler(OnClearLoggerButtonActivate);
			// 
			// _loggerTreeTableView
			// 
			resources.ApplyResources(_loggerTreeTableView, "_loggerTreeTableView");
			_loggerTreeTableView.BackColor = SystemColors.Window;
			_loggerTreeTableView.BorderStyle = BorderStyle.Fixed3D;
			_loggerTreeTableView.DoNotShrinkColumnsAutomatically = false;
			_loggerTreeTableView.ForceFocusOnClick = false;
			_loggerTreeTableView.GridLines = true;
			_loggerTreeTableView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			_loggerTreeTableView.HideSelection = true;
			_loggerTreeTableView.ImmediateEdit = false;
			_loggerTreeTableView.Indent = 20;
			_loggerTreeTableView.KeepColumnWidthsAdjusted = false;
			_loggerTreeTableView.Model = null;
			_loggerTreeTableView.MultiSelect = true;
			_loggerTreeTableView.Name = "_loggerTreeTableView";
			_loggerTreeTableView.OpenEditOnDblClk = false;
			_loggerTreeTableView.ReadOnly = false;
			_loggerTreeTableView.Scrollable = true;
			_loggerTreeTableView.ShowLines = true;
			_loggerTreeTableView.ShowPlusMinus = false;
			_loggerTreeTableView.ShowRootLines = true;
			// 
			// _loggerTreeTablePanel
			// 
			resources.ApplyResources(_loggerTreeTablePanel, "_loggerTreeTablePanel");
			_loggerTreeTablePanel.Controls.Add(_loggerTreeTableView);
			_loggerTreeTablePanel.Controls.Add(_toolBar);
			_loggerTreeTablePanel.Name = "_loggerTreeTablePanel";
			// 
			// _cbElreviaLogging
			// 
			resources.ApplyResources(_cbElreviaLogging, "_cbElreviaLogging");
			_cbElreviaLogging.Name = "_cbElreviaLogging";
			_cbElreviaLogging.UseVisualStyleBackColor = true;
			_cbElreviaLogging.CheckedChanged += new EventHandler(OncheckBoxCheckedChanged);
			// 
			// _chkUTC
			// 
			resources.ApplyResources(_chkUTC, "_chkUTC");
			_chkUTC.Name = "_chkUTC";
			_chkUTC.UseVisualStyleBackColor = true;
			_chkUTC.CheckedChanged += new EventHandler(_chkUTC_CheckedChanged);
			// 
			// LoggerPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(_chkUTC);
			this.Controls.Add(_loggerTreeTablePanel);
			this.Controls.Add(_cbElreviaLogging);
			this.Name = "LoggerPage";
			_loggerTreeTablePanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
	}
}
