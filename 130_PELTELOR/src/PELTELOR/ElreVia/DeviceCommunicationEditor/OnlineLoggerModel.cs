/*
 * Connects one OnlineLogger, taken from the shared LoggerOrganizer, to a tree-table view, and
 * keeps the rows, the per-severity counters and the component filter in step with it.
 * InitializeLogger must run first: it chooses the logger, publishes the logger names and
 * components, and fills the rows. StartLogger then subscribes to the logger's events and calls
 * Connect, which shares the device connection and starts an asynchronous logger-name query. That
 * query's callback sets the state back to Idle and enables the timer, and Timer then polls for new
 * entries only while the logger is Idle and no query is pending. Entries that arrive through
 * EntriesAdded go through AddTreeNodeFiltered, which inserts them at the top. StopLogger, error
 * events and device logout all end by clearing OnlineDevice.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Logging;
using LogSeverity = PELTELOR.ElreVia.Core.Online.LogSeverity;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Provides a treetable model of an online logger.
	/// </summary>
	internal class OnlineLoggerModel : AbstractLoggerModel
	{
		#region Constants
		/// <summary>
		/// Indicates that logger entries from all components are displayed
		/// </summary>
		public const uint ALL_COMPONENTS = 0xFFFFFFFF;
		#endregion //Constants

		#region Fields
		/// <summary>
		/// Null until InitializeLogger assigns the singleton organizer, and Connect asserts that it
		/// has been set.
		/// </summary>
		private LoggerOrganizer _entryOrganizer;
		private System.Guid _deviceGuid;
		private IDeviceObject4 _device;
		private IOnlineDevice3 _onlineDevice;
		private OnlineLogger _logger;
		private ILoggerTextTranslator _LoggerTextTranslator;
		private TreeTableView _view;
		/// <summary>
		/// The pending logger-name query. While it is non-null, Timer does not poll.
		/// CBGetLoggerNames compares it by reference to reject stale callbacks, and Disconnect,
		/// logout and query completion set it back to null.
		/// </summary>
		private System.IAsyncResult _asyncResult;
		#endregion //Fields

		#region Properties
		private bool _bUTCTime = false;
		/// <summary>
		/// Changing the value raises a Changed event for every root row so the view redraws the
		/// timestamps. The loop sits inside BeginUpdate/EndUpdate, and nothing is raised if the
		/// value is unchanged or there are no rows.
		/// </summary>
		public bool UTCTimeFormat
		{
			get
			{
				return _bUTCTime;
			}
			set
			{
				if (value != _bUTCTime)
				{
					_bUTCTime = value;
					if (UnderlyingModel.Sentinel.HasChildren)
					{
						try
						{
							_view.BeginUpdate();
							for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
							{
								ITreeTableNode node = UnderlyingModel.Sentinel.GetChild(i);
								// Root rows may have no Parent, so their index is taken from the
								// sentinel.
								int index = node.Parent != null ? node.Parent.GetIndex(node) : UnderlyingModel.Sentinel.GetIndex(node);
								RaiseChanged(new TreeTableModelEventArgs(null, index, node));
							}
						}
						finally
						{
							_view.EndUpdate();
						}
					}
				}
			}
		}

		/// <summary>
		/// id of the actually displayed loggercomponent.
		/// </summary>
		private uint _uiSelectedComponentId = ALL_COMPONENTS;

		#endregion //Properties
		#region Constructors
		/// <summary>
		/// Hooks HandleDestroyed on only one page: the simple page if it exists, otherwise the
		/// classic page. That event disposes the text translator.
		/// </summary>
		public OnlineLoggerModel(DeviceCommunicationEditor comEditor, TreeTableView view)
			: base(comEditor)
		{
			_device = comEditor.GetDeviceObject(false) as IDeviceObject4;
			_view = view;

			_LoggerTextTranslator = new LoggerTextTranslator(_device);

			if (_comEditor.SimpleComPage != null)
			{
				_comEditor.SimpleComPage.HandleDestroyed += new System.EventHandler(OnCommunicationPageHandleDestroyed);
			}
			else if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.HandleDestroyed += new System.EventHandler(OnCommunicationPageHandleDestroyed);
			}
		}

		/// <summary>
		/// Unhooks with the same precedence the constructor used, then disposes the translator and
		/// sets it to null.
		/// </summary>
		void OnCommunicationPageHandleDestroyed(object sender, System.EventArgs e)
		{
			if (_comEditor.SimpleComPage != null)
			{
				_comEditor.SimpleComPage.HandleDestroyed -= new System.EventHandler(OnCommunicationPageHandleDestroyed);
			}
			else if (_comEditor.ClassicComPage != null)
			{
				_comEditor.ClassicComPage.HandleDestroyed -= new System.EventHandler(OnCommunicationPageHandleDestroyed);
			}

			_LoggerTextTranslator.Dispose();
			_LoggerTextTranslator = null;
		}
		
		#endregion //Constructors
		#region Methods
		#region Public
		/// <summary>
		/// A null logger info or an empty identifier selects the standard logger, whose identifier
		/// is empty. The counters are reset before the rows are rebuilt. The names list puts the
		/// current logger first and then adds the device's other loggers. The ALL_COMPONENTS
		/// pseudo-component is announced before the real ones.
		/// </summary>
		public void InitializeLogger(LoggerInfo li)
		{
			_entryOrganizer = LoggerOrganizer.Instance;
			IDeviceAddress address = _device.CommunicationSettings.Address;
			_deviceGuid = _device.MetaObject.ObjectGuid;
			if (li == null || li.Identifier == string.Empty)
			{
				_logger = _entryOrganizer.GetLogger(_deviceGuid, address, new LoggerInfo("", Strings.Logger_StandardLogger, false));
			}
			else
			{
				_logger = _entryOrganizer.GetLogger(DeviceGuid, address, li);
			}

			for (int i = 0; i < _severityCounter.Length; i++)
			{
				_severityCounter[i] = 0;
			}

			LoggerInfo actLoggerInfo = _logger.Info;
			List<LoggerInfo> loggerNames = new List<LoggerInfo>();
			loggerNames.Add(actLoggerInfo);
			foreach (OnlineLogger ol in _entryOrganizer.GetLoggers(DeviceGuid))
			{
				if (ol.Info != actLoggerInfo)
				{
					loggerNames.Add(ol.Info);
				}
			}
			LoggerInfo[] loggerInfoArray = new LoggerInfo[loggerNames.Count];
			loggerNames.CopyTo(loggerInfoArray);
			RaiseLoggerNamesUpdated(new LoggerUpdatedEventArgs(loggerInfoArray, actLoggerInfo));
			RaiseComponentInfoAdded(new ComponentEventArgs(new ComponentInfo(ALL_COMPONENTS)));

			UnderlyingModel.ClearRootNodes();

			// Each stored entry is inserted at row 0, so stored entries A, B, C show as C, B, A.
			foreach (ILoggerEntries loggerevent in _logger.Entries)
			{
				AddTreeNodeFiltered(loggerevent, true);
			}

			foreach (uint cmpid in _logger.Components.Keys)
			{
				RaiseComponentInfoAdded(new ComponentEventArgs(_logger.Components[cmpid]));
			}

			OnSeverityCounterChanged();
		}

		/// <summary>
		/// Replaces all rows with a single error row and zeroes the counters. StopLogger then
		/// disconnects and detaches this model's logger handlers.
		/// </summary>
		void OnLoggerErrorCaused(object sender, ErrorEventArgs args)
		{
			UnderlyingModel.ClearRootNodes();
			for (int i = 0; i < _severityCounter.Length; i++)
			{
				_severityCounter[i] = 0;
			}
			OnSeverityCounterChanged();
			OnLoggerConnectionStopped(this, new System.EventArgs());
			LoggerErrorNode model = new LoggerErrorNode(args.Message);
			UnderlyingModel.AddRootNode(model);
			StopLogger();
		}
		#endregion //Public

		#region Private
		private System.Guid DeviceGuid
		{
			get
			{
				return _deviceGuid;
			}
			set
			{
				_deviceGuid = value;
			}
		}

		/// <summary>
		/// Connects the model
		/// </summary>
		/// <param name="device">online device</param>
		void Connect(IOnlineDevice3 device)
		{
			Debug.Assert(_onlineDevice == null, "Model is already connected");
			Debug.Assert(_asyncResult == null);
			Debug.Assert(_entryOrganizer != null);

			// Every new connection starts with the filter set to all components. The severity
			// counters are not reset here.
			_uiSelectedComponentId = ALL_COMPONENTS;
			_logger.State = ModelState.Idle;
			OnSeverityCounterChanged();
			// Set new online device
			OnlineDevice = device;
			// Initialize logger
			if (device == null)
			{
				// Logging not supported
                LoggerErrorNode model = new LoggerErrorNode(LoggerError.LOGGING_NOT_SUPPORTED);
				UnderlyingModel.AddRootNode(model);
				return;
			}

			// The state is Connecting only while SharedConnect runs. It goes back to Idle before
			// BeginGetLoggerNames, which asserts Idle.
			_logger.State = ModelState.Connecting;
			try
			{
				_onlineDevice.SharedConnect(this);
				if (_onlineDevice != null && _onlineDevice.IsConnected)
				{
					_logger.State = ModelState.Idle;
					// Connected successfully
					// Begin to read the logger names
					BeginGetLoggerNames();
				}
				else
				{
					// The connection did not come up, so no name query is started and the timer is
					// not enabled by this path. OnlineDevice is left as it was.
					OnLoggerConnectionStopped(this, new System.EventArgs());
					// Connection failed: OnlineDevice is null
					_logger.State = ModelState.Idle;
					_asyncResult = null;
					// we have to leave because the timer start the receiving of the entries!
				}
			}
			catch (System.Exception excep)
			{
				// SharedConnect threw. An error row is added, and clearing OnlineDevice detaches
				// the logout handler and raises Disconnected.
				OnLoggerConnectionStopped(this, new System.EventArgs());
				// Connection failed
				_logger.State = ModelState.Idle;
				LoggerErrorNode model = new LoggerErrorNode(LoggerError.CONNECTION_FAILED, excep.Message);
				UnderlyingModel.AddRootNode(model);
				_asyncResult = null;
				OnlineDevice = null;
				return;
			}
		}

		void OnLoggerComponentInfoChanged(object sender, ComponentEventArgs args)
		{
			RaiseComponentInfoChanged(args);
		}

		void OnLoggerComponentInfoAdded(object sender, ComponentEventArgs args)
		{
			RaiseComponentInfoAdded(args);
		}

		/// <summary>
		/// Handles a batch as one view update. Each entry is inserted at the top, so the last entry
		/// of a batch becomes the first row.
		/// </summary>
		void OnLoggerEntryAdded(object sender, EntriesAddedEventArgs args)
		{
			OnBeginUpdateTreeNodes();
			try
			{
				foreach (ILoggerEntries e in args.Entries)
				{
					AddTreeNodeFiltered(e, true);
				}

				OnSeverityCounterChanged();
			}
			finally
			{
				OnEndUpdateTreeNodes();
			}
		}

		/// <summary>
		/// Reads the logger names from the target.
		/// </summary>
		/// <remarks>
		/// This method is asynchronous. It must be called if the model is connecting and cannot be called if the model is disconnecting.
		/// The method returns immediately. If the found matches to the actually logger then connecting is finished by calling <see cref="CBGetLoggerNames"/>
		/// </remarks>
		void BeginGetLoggerNames()
		{
			Debug.Assert(_logger.State == ModelState.Idle);
			Debug.Assert(OnlineDevice != null);
			Debug.Assert(_asyncResult == null);

			// The state stays GetLoggers until CBGetLoggerNames sets it back to Idle in its
			// finally block, so Timer cannot poll during the query.
			_logger.State = ModelState.GetLoggers;
			try
			{
				// The handler is passed as the async state so the callback can call
				// EndGetLoggerNames on the same handler.
				ILoggerServiceHandler loggerHandler = OnlineDevice.CreateLoggerServiceHandler();
				_asyncResult = loggerHandler.BeginGetLoggerNames(new System.AsyncCallback(CBGetLoggerNames), loggerHandler);
				if (_asyncResult.CompletedSynchronously)
				{
					CBGetLoggerNames(_asyncResult);
				}
			}
			catch (System.Exception excep)
			{
				// Begin failed, so the timer is not enabled here. The device is dropped only if it
				// no longer reports a connection.
				_logger.State = ModelState.Idle;
				LoggerErrorNode model = new LoggerErrorNode(LoggerError.GETTING_LOGGERNAMES_FAILED, excep.Message);
				UnderlyingModel.AddRootNode(model);
				if (OnlineDevice != null && !OnlineDevice.IsConnected)
				{
					OnlineDevice = null;
				}
			}
		}

		/// <summary>
		/// Processes the logger names if the current logger can be identified.
		/// </summary>
		/// <param name="asRes">Async Result of <see cref="BeginGetLoggerNames"/></param>
		void CBGetLoggerNames(System.IAsyncResult asRes)
		{
			// A result that is not the current _asyncResult, for example after Disconnect cleared
			// it, is only ended; its exceptions are swallowed and its names are ignored.
			if (!object.ReferenceEquals(asRes, _asyncResult))
			{
				// Dispose result
				try
				{
					ILoggerServiceHandler handler = asRes.AsyncState as ILoggerServiceHandler;
					handler.EndGetLoggerNames(asRes);
				}
				catch
				{
				}
				return;
			}

			LoggerInfo[] loggerInfoArray = null;
			try
			{
				ILoggerServiceHandler handler = (ILoggerServiceHandler)asRes.AsyncState;
				string[] loggerNames = handler.EndGetLoggerNames(asRes);
				// Slot 0 holds the standard logger and the target's names follow it. For example,
				// 2 names give 3 entries. Each named logger is fetched or created through the
				// organizer, so the stored Info is the shared one.
				loggerInfoArray = new LoggerInfo[loggerNames.Length+1];
				loggerInfoArray[0] = new LoggerInfo("", Strings.Logger_StandardLogger, false);
				IDeviceObject3 device = _comEditor.GetDeviceObject(false) as IDeviceObject3;
				IDeviceAddress address = device.CommunicationSettings.Address;
				for (int i = 0; i < loggerNames.Length; i++)
				{
					LoggerInfo li = new LoggerInfo(loggerNames[i], loggerNames[i], false);
					loggerInfoArray[i+1] = _entryOrganizer.GetLogger(DeviceGuid, address, li).Info;
				}
			}
			catch (System.Exception excep)
			{
				LoggerErrorNode model = new LoggerErrorNode(LoggerError.GETTING_LOGGERNAMES_FAILED, excep.Message);
				UnderlyingModel.AddRootNode(model);
				loggerInfoArray = null;
				// On failure the array becomes null and the device connection is released.
				InternalDisconnect();
			}
			finally
			{
				// Runs on success and on failure. Clearing the pending query, enabling the timer
				// and returning to Idle together let Timer start polling.
				_asyncResult = null;
				OnTimerEnable();
				_logger.State = ModelState.Idle;
			}
			// Raised even when the query failed, in which case the name array is null.
			RaiseLoggerNamesUpdated(new LoggerUpdatedEventArgs(loggerInfoArray, _logger.Info));
		}

		/// <summary>
		/// The pending query is forgotten first, so any callback that arrives later is treated as
		/// stale.
		/// </summary>
		void Disconnect()
		{

			_asyncResult = null;
			if (_logger != null)
			{
				_logger.State = ModelState.Idle;
			}
			InternalDisconnect();
		}

		/// <summary>
		/// Removes the same six handlers that StartLogger adds. Delegate removal matches on target
		/// and method, so newly created delegates remove the earlier subscriptions.
		/// </summary>
		public override void StopLogger()
		{
			Disconnect();
			OnConnectionStopped(this, new System.EventArgs());
			if (_logger != null)
			{
				_logger.ComponentInfoAdded -= new ComponentHandler(OnLoggerComponentInfoAdded);
				_logger.EntriesAdded -= new EntriesEventHandler(OnLoggerEntryAdded);
				_logger.ComponentInfoChanged -= new ComponentHandler(OnLoggerComponentInfoChanged);
				_logger.ErrorCaused -= new ErrorEventHandler(OnLoggerErrorCaused);
				_logger.ConnectionStarted -= new System.EventHandler(OnLoggerConnectionStarted);
				_logger.ConnectionStopped -= new System.EventHandler(OnLoggerConnectionStopped);
			}


		}

		/// <summary>
		/// If the logger was made for a different device address, all of the organizer's loggers
		/// are cleared and the standard logger is initialised again for the current device. The
		/// device may be null; Connect then shows a "not supported" row.
		/// </summary>
		public override void StartLogger()
		{
			base.StartLogger();
			OnConnectionStarted(this, new System.EventArgs());
			IDeviceObject6 device = _comEditor.GetDeviceObject(false) as IDeviceObject6;
			if (_logger.DeviceAddress != device.CommunicationSettings.Address)
			{
				DeviceGuid = device.MetaObject.ObjectGuid;
				_entryOrganizer.ClaerLoggers();
				for (int i = 0; i < _severityCounter.Length; i++)
				{
					_severityCounter[i] = 0;
				}
				OnSeverityCounterChanged();
				InitializeLogger(new LoggerInfo("", Strings.Logger_StandardLogger, false));
			}
			IOnlineDevice3 devStatus = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetOnlineDevice(DeviceGuid) as IOnlineDevice3;

			_logger.ComponentInfoAdded += new ComponentHandler(OnLoggerComponentInfoAdded);
			_logger.EntriesAdded += new EntriesEventHandler(OnLoggerEntryAdded);
			_logger.ComponentInfoChanged += new ComponentHandler(OnLoggerComponentInfoChanged);
			_logger.ErrorCaused += new ErrorEventHandler(OnLoggerErrorCaused);
			_logger.ConnectionStarted += new System.EventHandler(OnLoggerConnectionStarted);
			_logger.ConnectionStopped += new System.EventHandler(OnLoggerConnectionStopped);

			Connect(devStatus);
			
		}

		private void OnLoggerConnectionStopped(object sender, System.EventArgs e)
		{
			OnConnectionStopped(sender, e);
		}

		private void OnLoggerConnectionStarted(object sender, System.EventArgs e)
		{
			OnConnectionStarted(sender, e);
		}
		
		/// <summary>
		/// Moves the AfterDeviceLogout subscription from the old device to the new one. Assigning
		/// null raises Disconnected, even when no device was set.
		/// </summary>
		IOnlineDevice3 OnlineDevice
		{
			get
			{
				return _onlineDevice;
			}
			set
			{
				if (_onlineDevice != null)
				{
					_onlineDevice.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(OnAfterDeviceLogout);
				}

				if (value != null)
				{
					value.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnAfterDeviceLogout);
				}
				else
				{
					RaiseDisconnected();
				}
				_onlineDevice = value;
			}
		}

		/// <summary>
		/// Forgets the current online device.
		/// </summary>
		private void InternalDisconnect()
		{
			// The property is cleared before SharedDisconnect, so the logout handler is already
			// detached during disconnection. Exceptions are swallowed.
			try
			{
				IOnlineDevice3 onlineDevice = OnlineDevice;
				OnlineDevice = null;
				if (onlineDevice != null && onlineDevice.IsConnected)
				{
					onlineDevice.SharedDisconnect(this);
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// An entry with severity -1 and ErrorID 14 becomes an overflow row counted as a warning.
		/// Other markers (severity -1) and severities at or beyond the _showSeverity range are dropped
		/// without being counted.
		/// Only the selected component is counted, but hidden severities are still counted.
		/// </summary>
		void AddTreeNodeFiltered(ILoggerEntries entry, bool bInsertOnTop)
		{
			// count the number of logger entries too if the component has been filtered.
			int iseverity = (int)entry.GetSeverity();

			bool ofw = false;
			if (iseverity == -1 && entry.ErrorID == 14u)
			{
				ofw = true;
				iseverity = (int)LogSeverity.Warning;
			}

			// An overflow marker is kept even though its original severity is -1. Example: if
			// _showSeverity has 5 flags, severity 5 is dropped.
			if ((iseverity < 0 || iseverity >= _showSeverity.Length) && !ofw)
			{
				return;
			}

			// The counter is raised before the visibility check, so hidden severities still add to
			// the totals.
			if (ALL_COMPONENTS == _uiSelectedComponentId || _uiSelectedComponentId == entry.CmpID)
			{
				_severityCounter[iseverity]++;
				if (_showSeverity[iseverity])
				{
					if (ofw)
					{
						if (bInsertOnTop)
						{
							UnderlyingModel.InsertRootNode(0, new LoggerErrorNode(LoggerError.OVERFLOW));
						}
						else
						{
							UnderlyingModel.AddRootNode(new LoggerErrorNode(LoggerError.OVERFLOW));
						}
					}
					else
					{
						if (bInsertOnTop)
						{
							// The row carries the component info looked up by the entry's CmpID in
							// the logger's component table.
							UnderlyingModel.InsertRootNode(0, new LoggerOnlineDataNode(this, entry, _logger.Components[entry.CmpID]));
						}
						else
						{
							UnderlyingModel.AddRootNode(new LoggerOnlineDataNode(this, entry, _logger.Components[entry.CmpID]));
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every row from the logger's full entry list and recounts the severities. The
		/// counter event is raised after the view update has ended.
		/// </summary>
		public override void UpdateTree()
		{
			OnBeginUpdateTreeNodes();
			try
			{
				UnderlyingModel.ClearRootNodes();
				for (int i = 0; i < _severityCounter.Length; i++)
				{
					_severityCounter[i] = 0;
				}

				List<ILoggerEntries> entrySource = _logger.Entries;

				foreach (ILoggerEntries log in entrySource)
				{
					AddTreeNodeFiltered(log, true);
				}

			}
			finally
			{
				OnEndUpdateTreeNodes();
			}
			OnSeverityCounterChanged();
		}

		/// <summary>
		/// The tree is rebuilt only when the component id actually changes. Passing the
		/// ALL_COMPONENTS pseudo-component removes the filter.
		/// </summary>
		public override void SetComponent(AbstractCategory component)
		{
			ComponentInfo sc = component as ComponentInfo;
			uint componentId = sc.CmpId;
			if (_uiSelectedComponentId != componentId)
			{
				_uiSelectedComponentId = componentId;
				UpdateTree();
			}
		}

		public override void Timer()
		{
			IDeviceObject3 device = _comEditor.GetDeviceObject(false) as IDeviceObject3;
			IDeviceAddress address = device.CommunicationSettings.Address;

			// Polls only when the logger is Idle, no name query is pending and the device is
			// connected. Because of this check, _asyncResult is always null when it is passed on.
			if (_logger != null && OnlineDevice != null && _logger.State == ModelState.Idle && _asyncResult == null && OnlineDevice.IsConnected)
			{
				_logger.BeginGetNewLogEntries(OnlineDevice, _asyncResult);
			}
		}

		/// <summary>
		/// After logout the model returns to Idle with no device, and Disconnected is raised.
		/// Existing rows stay and a "disconnected" row is appended.
		/// </summary>
		void OnAfterDeviceLogout(object sender, OnlineEventArgs e)
		{
			_asyncResult = null;
			_logger.State = ModelState.Idle;
			OnlineDevice = null;
			LoggerErrorNode model = new LoggerErrorNode(LoggerError.DEVICE_DISCONNECTED);
			UnderlyingModel.AddRootNode(model);
		}

		private void RaiseLoggerNamesUpdated(LoggerUpdatedEventArgs args)
		{
			OnLoggerNamesUpdateHandler(args);
		}

		private void RaiseDisconnected()
		{
			OnDisconnected();
		}

		/// <summary>
		/// Exceptions thrown by subscribers are reported through Debug.Fail and then swallowed.
		/// </summary>
		private void RaiseComponentInfoChanged(ComponentEventArgs componentEventArgs)
		{
			try
			{
				OnComponentInfoChanged(componentEventArgs);
			}
			catch (System.Exception excep)
			{
				Debug.Fail("Unexpected exception in RaiseComponentInfoChanged", excep.ToString());
			}
		}

		/// <summary>
		/// Switches to another logger; InitializeLogger raises the name and component events again
		/// and refills the rows.
		/// </summary>
		public void SetLogger(LoggerInfo loggerInfo)
		{
			UnderlyingModel.ClearRootNodes();
			InitializeLogger(loggerInfo);
		}

		/// <summary>
		/// Exports the root rows in their view order, so it reflects the current filters. Data rows
		/// keep their severity, component, timestamp and text. Overflow rows get "information",
		/// other error rows get an empty severity, and rows of any other type are skipped.
		/// </summary>
		protected override LoggerEntries GetLoggerEntriesImpl()
		{
			int count = Sentinel.ChildCount;
			LoggerEntries entries = new LoggerEntries();
			LoggerEntriesLogger logger = new LoggerEntriesLogger();

			logger.name = _logger.Info.VisibleName;
			List<LoggerEntriesLoggerEntry> entryList = new List<LoggerEntriesLoggerEntry>();
			for (int count_index = 0; count_index < count; count_index++)
			{
				ITreeTableNode tableNode = Sentinel.GetChild(count_index);

				if (tableNode != null)
				{
					LoggerEntriesLoggerEntry logEntry = new LoggerEntriesLoggerEntry();

					if (tableNode is LoggerOnlineDataNode)
					{
						LoggerOnlineDataNode log = tableNode as LoggerOnlineDataNode;
						logEntry.severity = log.Severity;
						logEntry.component = log.component.Name;
						logEntry.timestamp = log.TimeStamp.ToString();
						logEntry.user = "nobody";
						logEntry.Value = log.Description;
					}
					else if (tableNode is LoggerErrorNode)
					{
						LoggerErrorNode log = tableNode as LoggerErrorNode;
						if ((int)log.ErrorType == (int)LoggerError.OVERFLOW)
						{
							logEntry.severity = "information";
						}
						else
						{
							logEntry.severity = "";
						}
						logEntry.component = "";
						logEntry.timestamp = "";
						logEntry.user = "nobody";
						logEntry.Value = log.Description;
					}
					else
					{
						continue; //unknown node
					}
					entryList.Add(logEntry);
				}
			}

			logger.Entry = new LoggerEntriesLoggerEntry[entryList.Count];
			entryList.CopyTo(logger.Entry);

			entries.Logger = logger;

			return entries;
		}

		/// <summary>
		/// Unlike UpdateTree, this clears the logger's stored entries as well as the rows, and then
		/// stops the logger.
		/// </summary>
		public override void ClearModelImpl()
		{
			_logger.Clear();
			UnderlyingModel.ClearRootNodes();
			for (int i = 0; i < _severityCounter.Length; i++)
			{
				_severityCounter[i] = 0;
			}
			OnSeverityCounterChanged();
			OnLoggerConnectionStopped(this, new System.EventArgs());
			StopLogger();
		}

		/// <summary>
		/// Uses the extended translator interface when it is available, passing a fixed culture
		/// string, and otherwise uses the basic overload.
		/// </summary>
		public string GetTranslatedString(LoggerOnlineDataNode LoggerOnlineNode)
		{
			if (_LoggerTextTranslator is ILoggerTextTranslator2)
			{
				return ((_LoggerTextTranslator) as ILoggerTextTranslator2).GetTranslatedLoggerText(LoggerOnlineNode.component.Name, LoggerOnlineNode.InfoID, LoggerOnlineNode.Description, "en-en");
			}
			else
			{
				return _LoggerTextTranslator.GetTranslatedLoggerText(LoggerOnlineNode.component.Name, LoggerOnlineNode.InfoID, LoggerOnlineNode.Description);
			}
		}
		#endregion //Private
		#endregion //Methods
	}

}
