/*
 * Fetches log entries and component names from an online device through asynchronous
 * logger-service calls and keeps them for listeners. BeginGetNewLogEntries starts a fetch from the
 * last seen handle and timestamp. Its callback merges the batch through AddLogMessages, which
 * raises EntriesAdded and collects component IDs not seen before; BeginGetComponentNames and its
 * callback then resolve those IDs to names. State, _asyncResult and bGetEntriesRunning tie these
 * steps together, and a callback processes only the result stored in _asyncResult. Failures in the
 * service calls and their callbacks call Clear and raise ErrorCaused. _entries is stored
 * newest-first, while Entries and the EntriesAdded batches give entries in the order received.
 */
using System;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal class OnlineLogger
    {

        #region Fields & Events
        public event ComponentHandler ComponentInfoAdded;
        public event EntriesEventHandler EntriesAdded;
        public event ComponentHandler ComponentInfoChanged;
        public event ErrorEventHandler ErrorCaused;
        public event EventHandler ConnectionStarted;
        public event EventHandler ConnectionStopped;
        /// <summary>
        /// Idle, GetMessages while an entry fetch runs, or GetComponents while component names are
        /// queried.
        /// </summary>
        private ModelState _state;
        private IOnlineDevice3 _onlineDevice;
        /// <summary>
        /// Result of the pending call; callbacks compare their argument to it by reference and
        /// discard any other result.
        /// </summary>
        private IAsyncResult _asyncResult;
		/// <summary>
		/// Newest entry first; AddLogMessages shows how each batch is inserted.
		/// </summary>
		private List<ILoggerEntries> _entries = new List<ILoggerEntries>();
        private ComponentList _components = new ComponentList();	
        private LoggerInfo _loggerInfo;
        /// <summary>
        /// _uiHandle and _uiTimeStamp hold the handle and tick timestamp of the latest non-marker
        /// entry, sent as the start point of the next fetch.
        /// </summary>
        private uint _uiHandle;
        private uint _uiTimeStamp;
        /// <summary>
        /// DateTime of that same entry, sent instead of the tick value to handlers that are not
        /// ILoggerServiceHandler2.
        /// </summary>
        private DateTime _oldTimeStamp;
        private IDeviceAddress _deviceAddress;
        /// <summary>
        /// -1 means the limit has not yet been read; GetMaximumLoggerSize fills it in once.
        /// </summary>
        private int _nMaximumEntries = -1;
        /// <summary>
        /// Guards Clear and the start checks in BeginGetNewLogEntries.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Once set, BeginGetNewLogEntries starts no fetch until Clear or Reset clears it.
        /// </summary>
        private bool _bOutOfMemory = false;
        /// <summary>
        /// Set when a fetch starts and cleared by its callback, so a second fetch does not start
        /// while one is running.
        /// </summary>
        private bool bGetEntriesRunning = false;
        #endregion
		
        #region Constructor / Destructor
		
        public OnlineLogger(IDeviceAddress deviceAddress)
        {
            _deviceAddress = deviceAddress;
        }
		
        #endregion

        /// <summary>
        /// gets the IDeviceAddress object needed for this object to work.
        /// </summary> 
        public IDeviceAddress DeviceAddress
        {
            get { return _deviceAddress; }
        }

        /// <summary>
        /// Drops entries, components and the handle and tick position, so the next fetch starts
        /// from handle 0 and tick 0. New collections are assigned, so lists already given to
        /// listeners keep their contents.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _asyncResult = null;
                State = ModelState.Idle;
                _entries = new List<ILoggerEntries>();
                _components = new ComponentList();
                _uiHandle = 0;
                _uiTimeStamp = 0;
                _bOutOfMemory = false;
                bGetEntriesRunning = false;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy; Clear replaces it instead of emptying it.
        /// </summary>
        public ComponentList Components
        {
            get { return _components; }
        }
		
        /// <summary>
        /// Returns a copy in received order: _entries is newest-first, so reversing a copy of
        /// [D,C,B,A] gives [A,B,C,D].
        /// </summary>
        public List<ILoggerEntries> Entries
        {
            get
            {
                List<ILoggerEntries> entriesList = new List<ILoggerEntries>();
                entriesList.AddRange(_entries);
                entriesList.Reverse(0, entriesList.Count);
                return entriesList;
            }
        }
		
        public LoggerInfo Info
        {
            get { return _loggerInfo; }
        }
		
        public uint Handle
        {
            get
            {
                return _uiHandle;
            }
            set
            {
                _uiHandle = value;
            }
        }
		
        public uint TimeStamp
        {
            get
            {
                return _uiTimeStamp;
            }
            set
            {
                _uiTimeStamp = value;
            }
        }
		
        /// <summary>
        /// Binds the logger to loggerInfo and restarts fetching from handle 0 and tick 0. Stored
        /// entries, components and _oldTimeStamp are kept.
        /// </summary>
        public void Reset(LoggerInfo loggerInfo)
        {
            _loggerInfo = loggerInfo;
            _uiHandle = 0;
            _uiTimeStamp = 0;
            _bOutOfMemory = false;
        }

        internal ModelState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Replays the stored entries to listeners. It reports each component ID not yet in
        /// _components and sends all entries in received order through one EntriesAdded event. It
        /// then takes the fetch position from the newest non-marker entry, queries names for new
        /// components and raises ComponentInfoChanged for every component seen.
        /// </summary>
        internal void GetOldLogEntries()
        {
            ArrayList components = new ArrayList();
            List<uint> changedComponentIds = new List<uint>();
            try
            {
                if (_entries.Count > 0)
                {
                    ILoggerEntries latestLogEntry = null;
                    foreach (ILoggerEntries log in _entries)
                    {
                    	//Skip markers
                        if (log.GetSeverity() == (LogSeverity)(-1))
                            continue;
                        if (!changedComponentIds.Contains(log.CmpID))
                            changedComponentIds.Add(log.CmpID);
                        if (!_components.Contains(log.CmpID))
                        {
                            ComponentInfo comp = _components.Add(log.CmpID);
                            if (ComponentInfoAdded != null)
                                ComponentInfoAdded(this, new ComponentEventArgs(comp));
                            components.Add(log.CmpID);
                        }
                        // The loop runs over the newest-first list, so the first non-marker entry
                        // is the newest one.
                        if (latestLogEntry == null)
                            latestLogEntry = log;
                    }
                    // Puts _entries into received order for the event.
                    _entries.Reverse(0, _entries.Count);
                    if (EntriesAdded != null)
                        EntriesAdded(this, new EntriesAddedEventArgs(_entries));
                    if (latestLogEntry != null)
                    {
                        Handle = latestLogEntry.EntryHandle;
                        TimeStamp = latestLogEntry.TimestampTick;
                        _oldTimeStamp = latestLogEntry.TimeStamp;
                    }
                }
            }
            finally
            {
                // Turns _entries back to newest-first after the event, because AddLogMessages
                // looks at index 0 for a trailing marker.
                _entries.Reverse(0, _entries.Count);
                State = ModelState.Idle;
                _asyncResult = null;
                // Fetching names needs _onlineDevice, which only BeginGetNewLogEntries sets.
                if (components.Count > 0)
                    BeginGetComponentNames(components);
                if (changedComponentIds != null)
                {
                    foreach (uint componentId in changedComponentIds)
                    {
                        if (ComponentInfoChanged != null)
                            ComponentInfoChanged(this, new ComponentEventArgs(_components[componentId]));
                    }
                }
            }
        }
		
        /// <summary>
        /// Starts one asynchronous fetch of entries newer than Handle and TimeStamp. The start
        /// checks run under _lock, and the service call runs outside it.
        /// </summary>
        internal void BeginGetNewLogEntries(IOnlineDevice3 onlineDevice, IAsyncResult asyncResult)
        {
            bool success = false;
            lock (_lock)
            {
                // A running flag seen together with Idle state does not block a new fetch; the
                // flag is cleared so the request can proceed.
                if (this.bGetEntriesRunning == true && this._state == ModelState.Idle)
                    this.bGetEntriesRunning = false;
                if (this.bGetEntriesRunning == false && this._bOutOfMemory == false)
                {
                    // With the default limit of 5000, the check becomes true once 5001 entries are
                    // stored. The error message is then shown once, and no further fetch starts
                    // until Clear or Reset.
                    if (this.ResourcesAreExhausting(64))
                    {
                        this._bOutOfMemory = true;
                        SystemInstances.Engine.Frame.MessageService.Error(Strings.Error_OutOfMemory);
                    }
                    else
                    {
                        success = true;
                        this.bGetEntriesRunning = true;
                        this._asyncResult = asyncResult;
                        this._onlineDevice = onlineDevice;
                        // A fetch started while names are being queried leaves State at
                        // GetComponents.
                        if (this._state == ModelState.Idle && (_onlineDevice != null))
                        {
                            Debug.Assert(_state == ModelState.Idle);
                            _state = ModelState.GetMessages;
                        }
                    }
                }
            }
            if (success == true && onlineDevice != null)
            {
                Debug.Assert(_asyncResult == null);
                Debug.Assert(onlineDevice != null);
                if (ConnectionStarted != null)
                    ConnectionStarted(this, new EventArgs());
                try
                {
                    // Handlers implementing ILoggerServiceHandler2 get the tick timestamp, and
                    // others get _oldTimeStamp. The handler is passed as the async state so the
                    // callback can end the call on it.
                    if (onlineDevice.CreateLoggerServiceHandler() is ILoggerServiceHandler2)
                    {
                        ILoggerServiceHandler2 logHandler2 = onlineDevice.CreateLoggerServiceHandler() as ILoggerServiceHandler2;
                        _asyncResult = logHandler2.BeginGetLoggerEntries(new AsyncCallback(CBGetNewLogEntries), logHandler2, Handle, TimeStamp, _loggerInfo.Identifier);
                    }
                    else
                    {
                        ILoggerServiceHandler logHandler = onlineDevice.CreateLoggerServiceHandler();
                        _asyncResult = logHandler.BeginGetLoggerEntries(new AsyncCallback(CBGetNewLogEntries), logHandler, Handle, _oldTimeStamp, _loggerInfo.Identifier);
                    }
                    // For a call that finished synchronously, the callback runs here with the
                    // stored result.
                    if (_asyncResult.CompletedSynchronously == true)
                        CBGetNewLogEntries(_asyncResult);
                }
                catch (Exception exception)
                {
                    // A failure to start the fetch resets the logger and reports the message
                    // through ErrorCaused.
                    Clear();
                    string errorText = String.Format(Strings.LoggerErr_GetLogEntries, exception.Message);
                    if (ErrorCaused != null)
                        ErrorCaused(this, new ErrorEventArgs(errorText));
                }
            }
        }

        /// <summary>
        /// A positive entry limit decides by count alone; for example, a limit of 5000 with 5001
        /// entries returns true. A limit of 0 falls back to a memory probe of nSizeInMB megabytes.
        /// </summary>
        internal bool ResourcesAreExhausting(int nSizeInMB)
        {
            if (_nMaximumEntries == -1)
                GetMaximumLoggerSize();
            if (_nMaximumEntries > 0)
            {
                if (_entries.Count > _nMaximumEntries)
                    return true;
                return false;
            }
            return MemoryIsExhausting(nSizeInMB);
        }

        /// <summary>
        /// Asks whether nSizeInMB megabytes could be reserved. MemoryFailPoint throws
        /// InsufficientMemoryException when they cannot, and a successful reservation is released
        /// right away in finally.
        /// </summary>
        internal static bool MemoryIsExhausting(int nSizeInMB)
        {
            System.Runtime.MemoryFailPoint memoryFailPoint = null;
            try
            {
                memoryFailPoint = new System.Runtime.MemoryFailPoint(nSizeInMB);
                return false;
            }
            catch (System.InsufficientMemoryException)
            {
                return true;
            }
            catch (System.NotImplementedException) // Mono has no MemoryFailPoint: nothing to probe
            {
                return false;
            }
            finally
            {
                if (memoryFailPoint != null)
                    memoryFailPoint.Dispose();
            }
        }

        /// <summary>
        /// Reads the customization value OnlineLogger/MaximumLogEntries once per logger. A value
        /// that is missing, not an integer or negative (for example "abc" or "-3") yields 5000, as
        /// does an engine that is not IEngine3. A value of "0" is kept and makes
        /// ResourcesAreExhausting use the memory probe.
        /// </summary>
        private void GetMaximumLoggerSize()
        {
            if (_nMaximumEntries > -1)
                return;
            if ((SystemInstances.Engine is IEngine3) &&
              ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("OnlineLogger", "MaximumLogEntries"))
            {
                string customVal = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("OnlineLogger", "MaximumLogEntries") as string;
                int nCheckNumber;
                if ((customVal != null) && (Int32.TryParse(customVal, out nCheckNumber) == true) && (nCheckNumber > -1))
                {
                    _nMaximumEntries = nCheckNumber;
                    return;
                }
            }
            _nMaximumEntries = 5000;
        }
		
        /// <summary>
        /// Completes an entry fetch. For the current result, the batch is merged only when
        /// EntriesAdded has a listener and the batch is not empty. Without listeners, Handle and
        /// TimeStamp do not move, so the next fetch asks from the same position.
        /// </summary>
        private void CBGetNewLogEntries(IAsyncResult asyncResult)
        {
            if (!object.ReferenceEquals(asyncResult, _asyncResult))
            {
                //a new async call to get log entries was started while this one was still running
                try
                {
                    ILoggerServiceHandler handler = asyncResult.AsyncState as ILoggerServiceHandler;
                    handler.EndGetLoggerEntries(asyncResult);
                    bGetEntriesRunning = false;
                }
                catch
                {
                    //ignore exceptions, this async result will be discarded
                }
                return;
            }
            try
            {
                ILoggerServiceHandler logHandler = asyncResult.AsyncState as ILoggerServiceHandler;
                List<ILoggerEntries> newEntries = new List<ILoggerEntries>();
                newEntries.AddRange(logHandler.EndGetLoggerEntries(asyncResult));
                ArrayList components = new ArrayList();
                if (EntriesAdded != null)
                {
                    if (newEntries.Count > 0)
                    {
                        components = AddLogMessages(newEntries);
                    }
                }
                // Idle state and a null _asyncResult must be set before BeginGetComponentNames,
                // whose asserts expect both.
                _asyncResult = null;
                _state = ModelState.Idle;
                if (components.Count > 0)
                    BeginGetComponentNames(components);
            }
            catch (Exception exception)
            {
                Clear();
                string errorText = String.Format(Strings.LoggerErr_GetLogEntries, exception.Message);
                if (ErrorCaused != null)
                    ErrorCaused(this, new ErrorEventArgs(errorText));
            }
            finally
            {
                // ConnectionStopped is raised and the running flag cleared whether merging
                // succeeded or failed.
                if (ConnectionStopped != null)
                    ConnectionStopped(this, new EventArgs());
                bGetEntriesRunning = false;
            }
        }
		
        /// <summary>
        /// Requires Idle state, no pending call and a known device. The boxed uint IDs are copied
        /// into an array for the service call, and State stays GetComponents until the callback
        /// finishes.
        /// </summary>
        private void BeginGetComponentNames(ArrayList alComponentIds)
        {
            Debug.Assert(State == ModelState.Idle);
            Debug.Assert(_asyncResult == null);
            Debug.Assert(_onlineDevice != null);		
            if (ConnectionStarted != null)
                ConnectionStarted(this, new EventArgs());
			
            uint[] componentIds = new uint[alComponentIds.Count];
            alComponentIds.CopyTo(componentIds);
			
            State = ModelState.GetComponents;
            try
            {
                ILoggerServiceHandler logHandler = _onlineDevice.CreateLoggerServiceHandler();
                _asyncResult = logHandler.BeginGetComponentName(new AsyncCallback(CBGetComponentNames), logHandler, componentIds);
                if (_asyncResult.CompletedSynchronously == true)
                    CBGetComponentNames(_asyncResult);
            }
            catch (Exception exception)
            {
                Clear();
                string errorText = String.Format(Strings.LoggerErr_GetComponentNames, exception.Message);
                if (ErrorCaused != null)
                    ErrorCaused(this, new ErrorEventArgs(errorText));
            }
        }
		
        /// <summary>
        /// Completes a name query; the returned table maps component ID to name. IDs with no
        /// ComponentInfo, for example after Clear, are skipped. ConnectionStopped is raised for the
        /// current result whether it succeeds or fails, but not for discarded results.
        /// </summary>
        private void CBGetComponentNames(IAsyncResult asyncResult)
        {
            if (!object.ReferenceEquals(asyncResult, _asyncResult))
            {
                //a new async call to get component names was started while this one was still running
                try
                {
                    ILoggerServiceHandler handler = asyncResult.AsyncState as ILoggerServiceHandler;
                    handler.EndGetComponentName(asyncResult);
                }
                catch
                {
                    //ignore exceptions, this async result will be discarded
                }
                return;
            }
            try
            {
                ILoggerServiceHandler logHandler;
                Hashtable table;
                logHandler = asyncResult.AsyncState as ILoggerServiceHandler;
                table = logHandler.EndGetComponentName(asyncResult);
                foreach (DictionaryEntry entry in table)
                {
                    ComponentInfo comp = _components[(uint)entry.Key];
                    if (comp != null)
                    {
                        comp.Name = (string)entry.Value;
                        if (ComponentInfoChanged != null)
                            ComponentInfoChanged(this, new ComponentEventArgs(comp));
                    }			
                }
                State = ModelState.Idle;		
                _asyncResult = null;
            }
            catch (Exception exception)
            {
                Clear();
                string errorText = String.Format(Strings.LoggerErr_GetComponentNames, exception.Message);
                if (ErrorCaused != null)
                    ErrorCaused(this, new ErrorEventArgs(errorText));
            }
            finally
            {
                if (ConnectionStopped != null)
                    ConnectionStopped(this, new EventArgs());
            }
        }
		
        /// <summary>
        /// Merges one batch into _entries and returns the component IDs first seen in it. A marker
        /// (severity -1) directly after another marker is dropped, also across batches. For
        /// example, if the previous batch ended in a marker, a new batch [M, X] loses M.
        /// </summary>
        private ArrayList AddLogMessages(List<ILoggerEntries> newEntries)
        {
            ArrayList components = new ArrayList();
            try
            {
                if (newEntries != null && newEntries.Count != 0)
                {
                    bool LastEntryWasMarker = false;
                    if (_entries.Count > 0 && _entries[0].GetSeverity() == (LogSeverity)(-1))
                        LastEntryWasMarker = true;
                    ILoggerEntries latestLogEntry = null;
                    List<ILoggerEntries> removeEntryList = new List<ILoggerEntries>();
                    foreach (ILoggerEntries oEntry in newEntries)
                    {
                        if (oEntry.GetSeverity() == (LogSeverity)(-1))
                        {
                            if (LastEntryWasMarker == true)
                                removeEntryList.Add(oEntry);
                            LastEntryWasMarker = true;
                            continue;
                        }
                        LastEntryWasMarker = false;
                        if (!_components.Contains(oEntry.CmpID))
                        {
                            ComponentInfo comp = _components.Add(oEntry.CmpID);
                            if (ComponentInfoAdded != null)
                                ComponentInfoAdded(this, new ComponentEventArgs(comp));
                            components.Add(oEntry.CmpID);
                        }
                        latestLogEntry = oEntry;
                    }
                    foreach (ILoggerEntries removeEntry in removeEntryList)
                        newEntries.Remove(removeEntry);
                    // Puts the batch in front and reverses only that part, keeping _entries
                    // newest-first: [B,A] plus [C,D] becomes [C,D,B,A], then [D,C,B,A].
                    _entries.InsertRange(0, newEntries);
                    _entries.Reverse(0, newEntries.Count);
                    // The fetch position moves to the last non-marker entry of the batch; a batch
                    // of only markers leaves it unchanged.
                    if (latestLogEntry != null)
                    {
                        Handle = latestLogEntry.EntryHandle;
                        TimeStamp = latestLogEntry.TimestampTick;
                        _oldTimeStamp = latestLogEntry.TimeStamp;
                    }
                    // Listeners get the batch in received order, minus the dropped markers. There
                    // is no null check here; CBGetNewLogEntries calls this method only when
                    // EntriesAdded has a listener.
                    EntriesAdded(this, new EntriesAddedEventArgs(newEntries));
                }
            }
            catch (Exception e)
            {
                // Errors while merging are not passed on, and the component IDs collected so far
                // are still returned.
                Debug.Fail("Unexpected exception", e.ToString());
            }
            return components;
        }

    }
}
