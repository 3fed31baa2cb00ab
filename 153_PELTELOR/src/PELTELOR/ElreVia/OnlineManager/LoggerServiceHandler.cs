/*
 * Reads a device's log over the online connection: the list of logger names, the entries of one
 * logger page by page, and component names by numeric ID. Each operation is a Begin/End pair whose
 * result object is LoggerServiceAsyncHandler. Each Begin method builds a tagged request for
 * service group 5 (service 1 for entries, 2 for component names, 3 for logger names), starts it on
 * the device and names a private callback. That callback parses the reply and either sends a
 * follow-up request with the same result object or stores the data and calls Complete; the End
 * method then blocks, disposes the result object, rethrows any stored exception and returns the
 * data. LoggerEntries holds one parsed entry and turns raw timestamps and severity codes into
 * DateTime and LogSeverity values.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Progress of a pending request lives in instance fields that each Begin call resets, so an
    /// instance holds the progress of only one pending request of each kind.
    /// </summary>
    public class LoggerServiceHandler : ILoggerServiceHandler2
    {
        
        /// <summary>
        /// Result object shared by all three operations, each using only some members: Handle,
        /// TimeStamp, LoggerName and _leContainer for entries, Cmp for component names, loggerNames
        /// for logger names. It is passed as the async state of every device request so each
        /// callback finds it again.
        /// </summary>
        public class LoggerServiceAsyncHandler : IAsyncResult
        {
            private Exception _ex;

            private Hashtable _htCmp;
            /// <summary>
            /// uint.MaxValue marks no handle: GetNextEntries then leaves tag 2 out of the request.
            /// </summary>
            private uint _ulHandle = 0;
            /// <summary>
            /// Seconds since 1970-01-01, sent unchanged as tag 3 of every entries request,
            /// including follow-up pages.
            /// </summary>
            private uint _uiTimeStamp = 0;
            private string _stLoggerName;

            private object _state;
            private AsyncCallback _callback;
            private ManualResetEvent _waitHandle;
            internal string[] loggerNames;
            internal LoggerEntries[] _leContainer = null;
            

            /// <summary>
            /// Starts true and is cleared by the Begin methods only if the operation is still open
            /// when they return; while it is true, Complete does not run the caller's callback.
            /// </summary>
            bool _bCompletedSynchronously = true;
            /// <summary>
            /// Starts true, so CBGetLoggerEntries keeps asking for another page after any reply
            /// without end marker 21; the name and component callbacks clear it before reading and
            /// set it only on tag 27.
            /// </summary>
            bool _bEntriesRemaining = true;

            public LoggerServiceAsyncHandler(AsyncCallback callback, object state)
            {
                _callback = callback;
                _state = state;
                _waitHandle = new ManualResetEvent(false);
            }

            public bool Remaining
            {
                get
                {
                    return _bEntriesRemaining;
                }
                set
                {
                    _bEntriesRemaining = value;
                }
            }


            /// <summary>
            /// Filled by CBGetCmpNames, created on its first reply and kept across follow-up pages
            /// because the same result object is passed on.
            /// </summary>
            public Hashtable Cmp
            {
                get
                {
                    return _htCmp;
                }
                set
                {
                    _htCmp = value;
                }
            }


            public uint Handle
            {
                get
                {
                    return _ulHandle;
                }
                set
                {
                    _ulHandle = value;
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

            public string LoggerName
            {
                get
                {
                    return _stLoggerName;
                }
                set
                {
                    _stLoggerName = value;
                }
            }


            /// <summary>
            /// Called by the Begin methods when the first request has been started and the result
            /// is not yet complete, so the later Complete call runs the callback.
            /// </summary>
            public void ResetCompletedSynchronously()
            {
                _bCompletedSynchronously = false;
            }


            /// <summary>
            /// Sets the wait handle before running the callback, so a callback that calls End finds
            /// the handle signalled and does not block. Exceptions thrown by the callback are
            /// swallowed.
            /// </summary>
            public void Complete()
            {
                try
                {
                    _waitHandle.Set();
                    if (_callback != null && !_bCompletedSynchronously)
                        _callback(this);
                }
                catch
                {
                }
            }


            public Exception Exception
            {
                get
                {
                    return _ex;
                }
                set
                {
                    _ex = value;
                }
            }


            /// <summary>
            /// Called by every End method after the wait; clearing _waitHandle makes a second End
            /// call on the same result fail in Validate.
            /// </summary>
            public void Dispose()
            {
                if (_waitHandle != null)
                {
                    ((IDisposable)_waitHandle).Dispose();
                    _waitHandle = null;
                    _state = null;
                    _callback = null;
                }
            }


            /// <summary>
            /// Throws InvalidOperationException once Dispose has run, for example when End is
            /// called twice on one result.
            /// </summary>
            public void Validate()
            {
                if (_waitHandle == null)
                    throw new InvalidOperationException();
            }


            #region IAsyncResult Member

            public object AsyncState
            {
                get { return _state; }
            }

            public bool CompletedSynchronously
            {
                get { return _bCompletedSynchronously; }
            }

            /// <summary>
            /// Returns the concrete ManualResetEvent so the End methods can wait on it; the
            /// explicit IAsyncResult member below returns the same object.
            /// </summary>
            public ManualResetEvent AsyncWaitHandle
            {
                get { return _waitHandle; }
            }

            System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle
            {
                get
                {
                    return AsyncWaitHandle;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    // Polls with a zero timeout, so it never blocks; it becomes true once Complete
                    // has called Set.
                    return _waitHandle.WaitOne(0, false);
                }
            }
            #endregion
        }

        /// <summary>
        /// Component IDs of the current name request; names in the replies are matched to this
        /// array by position.
        /// </summary>
        private uint[] _nCmpIDs;
        /// <summary>
        /// Position in _nCmpIDs where the names of the next reply start; set to 0 by
        /// BeginGetComponentName and moved forward before each follow-up request.
        /// </summary>
        private int _nCmpIndex;
        private IOnlineDevice3 _onlineDevice;
        bool _bEndIsReached = true;
        /// <summary>
        /// Entries gathered over all pages of the current entries request; replaced by each
        /// BeginGetLoggerEntries call.
        /// </summary>
        private LList<LoggerEntries> _tempdir;
        /// <summary>
        /// Logger names gathered over all pages of the current names request; replaced by each
        /// BeginGetLoggerNames call.
        /// </summary>
        private LList<string> _alLoggerNames;

        public LoggerServiceHandler(IOnlineDevice3 device)
        {
            _alLoggerNames = new LList<string>();
            _onlineDevice = device;
            _tempdir = new LList<LoggerEntries>();
        }

        public bool EndIsReached
        {
            get { return _bEndIsReached; }
        }

        #region ILoggerServiceHandler Member

        /// <summary>
        /// Converts the DateTime to whole seconds since 1970-01-01, e.g. 1970-01-02 00:00 gives
        /// 86400; DateTime.MinValue means no timestamp and stays 0. With neither handle nor
        /// timestamp the handle becomes uint.MaxValue, so the request carries no handle tag.
        /// </summary>
        public IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, uint unHandle, DateTime timeStamp, string loggerName)
        {
            uint uiTimeStamp = 0;
            if (timeStamp != DateTime.MinValue)
                uiTimeStamp = (uint)timeStamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            if (unHandle == 0 && timeStamp == DateTime.MinValue)
                unHandle = uint.MaxValue;
            return BeginGetLoggerEntries(callback, state, unHandle, uiTimeStamp, loggerName);
        }

        /// <summary>
        /// Runs once per page reply. Each complex top-level tag becomes one LoggerEntries appended
        /// to _tempdir, while a plain data tag carries a status code instead. Unless the reply ends
        /// the listing, the handle of the last parsed entry is the start point of the next request.
        /// </summary>
        private void CBGetLoggerEntries(IAsyncResult result)
        {
            LoggerServiceAsyncHandler ownAsyncResult = result.AsyncState as LoggerServiceAsyncHandler;


            // Created before the loop, so after a reply with no tags at all the follow-up request
            // uses this empty entry's handle, 0.
            LoggerEntries entry = new LoggerEntries();
            try
            {
                IServiceReader reader;
                reader = ((IOnlineDevice)_onlineDevice).EndExecuteService(result);
                foreach (IServiceTagReader tagReader in reader)
                {
                    //get all data tags inside a complex tag
                    entry = new LoggerEntries();
                    if (!tagReader.IsDataTag) //complex tag
                    {
                        foreach (IServiceTagReader tagReader2 in (tagReader))
                        {
                            // Sub-tag 3 packs four uints read in this order: component ID,
                            // severity code, error ID, info ID. Sub-tags 2 and 6 to 9 carry the
                            // timestamp in different formats; only tag 9 is 64-bit.
                            switch (tagReader2.TagId)
                            {
                                case 1:
                                    entry.EntryHandle = tagReader2.ReadUInt();
                                    break;
                                case 2:
                                    entry.SetTimeStamp(tagReader2.ReadUInt(), TimeFormat.PlcDependentTime);
                                    break;
                                case 6:
                                    entry.SetTimeStamp(tagReader2.ReadUInt(), TimeFormat.TargetTimeOffset);
                                    break;
                                case 7:
                                    entry.SetTimeStamp(tagReader2.ReadUInt(), TimeFormat.DeviceTimeSeconds);
                                    break;
                                case 8:
                                    entry.SetTimeStamp(tagReader2.ReadUInt(), TimeFormat.DeviceTimeTicks);
                                    break;
                                case 9:
                                    entry.SetTimeStamp(tagReader2.ReadULong(), TimeFormat.DeviceTimeMs);
                                    break;
                                case 3:
                                    entry.CmpID = tagReader2.ReadUInt();
                                    entry.SetSeverity(tagReader2.ReadUInt());
                                    entry.ErrorID = tagReader2.ReadUInt();
                                    entry.InfoID = tagReader2.ReadUInt();
                                    break;
                                case 4:
                                    entry.Info = tagReader2.ReadString(Encoding.ASCII);
                                    break;
                                case 21:
                                    // Tag 21 ends the listing. Remaining is cleared so no further
                                    // page is requested, and every entry gathered is copied into
                                    // the result once the reply has been read.
                                    ownAsyncResult.Remaining = false;
                                    break;
                                case 5:
                                    break;
                                default:
                                    break;
                            }
                            // Called after every sub-tag, including the ids the switch ignores.
                            tagReader2.ReadBytes();
                        }
                        // Added even when this complex tag also held end marker 21.
                        _tempdir.Add(entry);
                    }
                    else
                    {
                        // A plain data tag holds a 16-bit status code rather than an entry; it is
                        // kept in ErrorID of the fresh entry.
                        entry.ErrorID = (uint)tagReader.ReadShort();
                        // Status 21 ends the listing at once: the entries gathered so far,
                        // including those earlier in this reply, become the result and the rest of
                        // the reply is not read.
                        if (entry.ErrorID == 21)
                        {
                            ownAsyncResult.Remaining = false;
                            ownAsyncResult._leContainer = new LoggerEntries[_tempdir.Count];
                            _tempdir.CopyTo(ownAsyncResult._leContainer);
                            ownAsyncResult.Complete();
                            return;
                        }
                        else if (entry.ErrorID == 14)//bufferoverflow
                        {
                            // The overflow status becomes a pseudo-entry with handle uint.MaxValue
                            // and fixed text, listed among the real entries; reading of the reply
                            // then continues.
                            entry.EntryHandle = uint.MaxValue;
                            entry.SetSeverity(uint.MaxValue);

                            entry.Info = "LOGGING BUFFER OVERFLOW; LOG MESSAGES DISMISSED";
                            _tempdir.Add(entry);
                        }
                        else
                        {
                            // Any other status aborts the whole request: _leContainer stays null
                            // and EndGetLoggerEntries throws this exception, so entries already
                            // gathered are not returned.
                            ownAsyncResult.Exception = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                            ownAsyncResult.Complete();
                            return;
                        }
                    }
                }
                // Remaining is still true unless tag 21 appeared, so a page without the end marker
                // always leads to another request.
                if (ownAsyncResult.Remaining)
                {
                    // If the last tag was the overflow status, this handle is uint.MaxValue and
                    // the next request goes out without a handle tag.
                    ownAsyncResult.Handle = entry.EntryHandle;
                    GetNextEntries(ownAsyncResult);
                }
                else
                {
                    ownAsyncResult._leContainer = new LoggerEntries[_tempdir.Count];
                    _tempdir.CopyTo(ownAsyncResult._leContainer);
                    ownAsyncResult.Complete();
                }
            }
            catch (Exception ex)
            {
                // A parse or transport error ends the request; entries already gathered are
                // dropped.
                ownAsyncResult.Exception = ex;
                ownAsyncResult.Complete();

            }
        }

        /// <summary>
        /// Builds one entries request from the state kept in the result object and starts it.
        /// BeginGetLoggerEntries calls it for the first page and CBGetLoggerEntries for each later
        /// one, so the state object and callback stay the same for the whole listing.
        /// </summary>
        private void GetNextEntries(LoggerServiceAsyncHandler uleAsyncResult)
        {
            ITaggedServiceWriter writer;
            IDataNodeWriter node;
            IAsyncResult tResult = null;
            try
            {
                writer = ((IOnlineDevice)_onlineDevice).CreateService(5, 1);
                node = writer.AddDataTag(1, ContentAlignment.Align40); // Name des LoggingDevice

                node.Write(uleAsyncResult.LoggerName, Encoding.ASCII);

                // Pads the name tag with zero bytes up to its alignment before the next tag is
                // added.
                node.AlignWithFillByte((byte)0);
                if (uleAsyncResult.Handle != uint.MaxValue)
                {
                    node = writer.AddDataTag(2, ContentAlignment.Align40); //  EntryHandle oder TimeStamp, welche diseses Eintrag hat
                    node.Write(uleAsyncResult.Handle);
                }

                node = writer.AddDataTag(3, ContentAlignment.Align40);//  TimeStamp der Eintrag
                node.Write(uleAsyncResult.TimeStamp);

                // The result object goes in as async state; CBGetLoggerEntries reads it back from
                // AsyncState.
                tResult = ((IOnlineDevice)_onlineDevice).BeginExecuteService((IServiceWriter)writer, new AsyncCallback(CBGetLoggerEntries), uleAsyncResult);


                // When the device finishes the call inline, the reply is processed here on the
                // caller's thread.
                if (tResult.CompletedSynchronously)
                {
                    CBGetLoggerEntries(tResult);
                }
            }
            catch (Exception ex)
            {
                // Failures while building or sending are stored and completed, so the caller's End
                // call rethrows them.
                uleAsyncResult.Exception = ex;
                uleAsyncResult.Complete();
            }
        }

        public void CancelGetLoggerEntries(IAsyncResult result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Validate runs before the wait so a result already ended is rejected instead of waiting
        /// on a closed handle. A listing that finishes with no entries returns an empty array.
        /// </summary>
        public ILoggerEntries[] EndGetLoggerEntries(IAsyncResult result)
        {
            if (result == null)
                throw new ArgumentNullException(string.Format("result==null"));

            LoggerServiceAsyncHandler localResult = result as LoggerServiceAsyncHandler;
            if (localResult == null)
                throw new ArgumentException(string.Format("result"));

            localResult.Validate();
            localResult.AsyncWaitHandle.WaitOne();
            localResult.Dispose();
            if (localResult.Exception != null)
            {
                throw localResult.Exception;
            }
            return localResult._leContainer;
        }

        /// <summary>
        /// Sends service 5/3 with no tags; later pages are requested by CBGetLoggerNames with the
        /// same empty request.
        /// </summary>
        public IAsyncResult BeginGetLoggerNames(AsyncCallback callback, object state)
        {
            LoggerServiceAsyncHandler asyncResult = new LoggerServiceAsyncHandler(callback, state);


            ITaggedServiceWriter writer;
            IAsyncResult tResult = null;
            try
            {

                _alLoggerNames = new LList<string>();
                writer = ((IOnlineDevice)_onlineDevice).CreateService(5, 3);


                tResult = ((IOnlineDevice)_onlineDevice).BeginExecuteService((IServiceWriter)writer, new AsyncCallback(CBGetLoggerNames), asyncResult);


                if (tResult.CompletedSynchronously)
                {
                    CBGetLoggerNames(tResult);
                }
            }
            catch (Exception ex)
            {
                asyncResult.Exception = ex;
                asyncResult.Complete();
            }
            if (!asyncResult.IsCompleted) //since CB is not synchronous, set marker to false!
                asyncResult.ResetCompletedSynchronously();

            return asyncResult;
        }

        /// <summary>
        /// Remaining is cleared first and set again only by tag 27, so a reply without tag 27 ends
        /// the listing. Tag 1 names accumulate in _alLoggerNames across pages.
        /// </summary>
        private void CBGetLoggerNames(IAsyncResult asRes)
        {
            LoggerServiceAsyncHandler handler = asRes.AsyncState as LoggerServiceAsyncHandler;
            handler.Remaining = false;
            try
            {
                IServiceReader reader;
                reader = ((IOnlineDevice)_onlineDevice).EndExecuteService(asRes);
                foreach (IServiceTagReader tagReader in reader)
                {
                    if (tagReader.IsDataTag)
                    {
                        switch (tagReader.TagId)
                        {
                            case 1:
                                _alLoggerNames.Add(tagReader.ReadString(Encoding.ASCII));
                                break;

                            case 27: //more coming
                                handler.Remaining = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else //error
                    {
                        // A non-data tag ends the request without setting Exception or
                        // loggerNames, so EndGetLoggerNames then returns null instead of throwing.
                        handler.Complete();

                        return;
                    }
                }
                // On tag 27 the same empty request is sent again and completion is left to the
                // callback of that request, hence the return without Complete.
                if (handler.Remaining)
                {
                    IAsyncResult tresult;
                    try
                    {
                        ITaggedServiceWriter  writer = ((IOnlineDevice)_onlineDevice).CreateService(5, 3);
                        tresult = ((IOnlineDevice)_onlineDevice).BeginExecuteService(writer, new AsyncCallback(CBGetLoggerNames), handler);

                        if (tresult.CompletedSynchronously)
                        {
                            CBGetLoggerNames(tresult);
                        }
                    }
                    catch (Exception ex)
                    {
                        handler.Exception = ex;
                        handler.Complete();
                    }
                    return;
                }
                else
                {
                    // Copies the names of all pages into the array that EndGetLoggerNames returns.
                    handler.loggerNames = new string[_alLoggerNames.Count];
                    _alLoggerNames.CopyTo(handler.loggerNames);

                }
            }
            catch (Exception ex)
            {
                handler.Exception = ex;
                handler.Complete();
                return;
            }
            // Reached only after the last page has been stored.
            handler.Complete();

        }

        /// <summary>
        /// Same wait, dispose and rethrow order as EndGetLoggerEntries; the result is the array
        /// built by CBGetLoggerNames.
        /// </summary>
        public string[] EndGetLoggerNames(IAsyncResult result)
        {
            if (result == null)
                throw new ArgumentNullException(string.Format("result==null"));

            LoggerServiceAsyncHandler localResult = result as LoggerServiceAsyncHandler;
            if (localResult == null)
                throw new ArgumentException(string.Format("result"));
            localResult.Validate();
            localResult.AsyncWaitHandle.WaitOne();
            localResult.Dispose();
            if (localResult.Exception != null)
            {
                throw localResult.Exception;
            }
            return localResult.loggerNames;
        }

        #endregion

        #region ILoggerServiceHandler2 Member
        /// <summary>
        /// Sends service 5/2 with one tag 5 per requested ID, in array order; an empty array sends
        /// a request with no tags. The array is kept in _nCmpIDs so replies can be matched against
        /// it.
        /// </summary>
        public IAsyncResult BeginGetComponentName(AsyncCallback callback, object state, uint[] nCmpIDs)
        {
            LoggerServiceAsyncHandler asyncResult = new LoggerServiceAsyncHandler(callback, state);
            
            ITaggedServiceWriter writer;
            
            IAsyncResult tResult = null;
            _nCmpIDs = nCmpIDs;
            _nCmpIndex = 0;
            try
            {
                writer = ((IOnlineDevice)_onlineDevice).CreateService(5, 2);
                
                for (int i = 0; i < _nCmpIDs.Length; i++)
                {
                    IDataNodeWriter node = writer.AddDataTag(5, ContentAlignment.Align40);
                    node.Write(nCmpIDs[i]);
                }


                tResult = ((IOnlineDevice)_onlineDevice).BeginExecuteService((IServiceWriter)writer, new AsyncCallback(CBGetCmpNames), asyncResult);

                if (tResult.CompletedSynchronously)
                {
                    CBGetCmpNames(tResult);
                }
            }
            catch (Exception ex)
            {
                asyncResult.Exception = ex;
                asyncResult.Complete();
            }
            if (!asyncResult.IsCompleted) //since CB is not synchronous, set marker to false!
                asyncResult.ResetCompletedSynchronously();

            return asyncResult;
        }

        /// <summary>
        /// Pairs names with IDs by position: the first data tag of a reply goes with
        /// _nCmpIDs[_nCmpIndex], and index advances after every data tag, whatever its id. The
        /// Hashtable keys are boxed uint values, so lookups in the returned table must use uint
        /// keys.
        /// </summary>
        private void CBGetCmpNames(IAsyncResult result)
        {

            LoggerServiceAsyncHandler ownAsyncResult = result.AsyncState as LoggerServiceAsyncHandler;
            ownAsyncResult.Remaining = false;
            if (ownAsyncResult.Cmp == null)
                ownAsyncResult.Cmp = new Hashtable();
            int index = _nCmpIndex;
            try
            {
                IServiceReader reader;
                reader = ((IOnlineDevice)_onlineDevice).EndExecuteService(result);
                foreach (IServiceTagReader tagReader in reader)
                {
                    if (tagReader.IsDataTag)
                    {
                        switch (tagReader.TagId)
                        {
                            case 5:
                                // Hashtable.Add throws on a repeated ID, and indexing throws when
                                // a reply holds more tags than IDs remain; both reach the catch
                                // below and become the stored exception.
                                ownAsyncResult.Cmp.Add(_nCmpIDs[index], tagReader.ReadString(Encoding.ASCII));
                                break;

                            case 27: //more coming
                                ownAsyncResult.Remaining = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else //error
                    {
                        // A non-data tag completes without an exception, so the table returned by
                        // EndGetComponentName holds only the names read before it.
                        ownAsyncResult.Complete();
                        return;
                    }

                    index++;
                }
            }
            catch (Exception ex)
            {
                ownAsyncResult.Exception = ex;
                ownAsyncResult.Complete();
            }
            // On tag 27 a new request lists only the IDs from index onward; names already in Cmp
            // stay.
            if (ownAsyncResult.Remaining)
            {
                IAsyncResult tResult = null;
                try
                {
                    ITaggedServiceWriter writer = ((IOnlineDevice)_onlineDevice).CreateService(5, 2);

                    // Saved so the next reply starts pairing names at this position.
                    _nCmpIndex = index;
                    for (int i = index; i < _nCmpIDs.Length; i++)
                    {
                        IDataNodeWriter node = writer.AddDataTag(5, ContentAlignment.Align40);
                        node.Write(_nCmpIDs[i]);
                    }
                    tResult = ((IOnlineDevice)_onlineDevice).BeginExecuteService(writer, new AsyncCallback(CBGetCmpNames), ownAsyncResult);


                    if (tResult.CompletedSynchronously)
                    {
                        CBGetCmpNames(tResult);
                    }
                }
                catch (Exception ex)
                {
                    ownAsyncResult.Exception = ex;
                    ownAsyncResult.Complete();
                }

            }
            else
            {
                ownAsyncResult.Complete();
            }
        }



        /// <summary>
        /// Same wait, dispose and rethrow order as the other End methods; the result maps each
        /// requested ID to the name the device sent for it.
        /// </summary>
        public Hashtable EndGetComponentName(IAsyncResult result)
        {
            if (result == null)
                throw new ArgumentNullException(string.Format("result==null"));

            LoggerServiceAsyncHandler localResult = result as LoggerServiceAsyncHandler;
            if (localResult == null)
                throw new ArgumentException(string.Format("result"));
            localResult.Validate();
            localResult.AsyncWaitHandle.WaitOne();
            localResult.Dispose();
            if (localResult.Exception != null)
            {
                throw localResult.Exception;
            }
            return localResult.Cmp;
        }
        #endregion

        #region ILoggerServiceHandler2 Member
        /// <summary>
        /// Both uiHandle and uiTimeStamp at 0 mean starting from the beginning: the handle becomes
        /// uint.MaxValue, so only the name and timestamp are sent. _tempdir is reset before the
        /// first page is requested through GetNextEntries.
        /// </summary>
        public IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, uint uiHandle, uint uiTimeStamp, string loggerName)
        {
            LoggerServiceAsyncHandler asyncResult = new LoggerServiceAsyncHandler(callback, state);
            asyncResult.LoggerName = loggerName;
            if (uiHandle == 0 && uiTimeStamp == 0)
            {
                asyncResult.Handle = uint.MaxValue;
            }
            else
            {
                asyncResult.Handle = uiHandle;
            }
            asyncResult.TimeStamp = uiTimeStamp;
            _tempdir = new LList<LoggerEntries>();

            try
            {
                GetNextEntries(asyncResult);
            }
            catch (Exception ex)
            {
                // The exception text is appended to the resource key passed to GetString.
                asyncResult.Exception = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GetLoggerEntriesFailed " + ex.Message));
            }
            if (!asyncResult.IsCompleted) //since CB is not synchronous, set marker to false!
                asyncResult.ResetCompletedSynchronously();

            return asyncResult;

        }
        #endregion

    }

    /// <summary>
    /// One parsed log entry, filled field by field by CBGetLoggerEntries; LoggerName is not set
    /// there.
    /// </summary>
    public class LoggerEntries : ILoggerEntries
    {
        /// <summary>
        /// Severity codes as the device sends them, one bit each; SetSeverity compares the low 16
        /// bits of the received value against them.
        /// </summary>
        public const uint SEVERITY_INFO = 1;
        public const uint SEVERITY_WARNING = 2;
        public const uint SEVERITY_ERROR = 4;
        public const uint SEVERITY_EXCEPTION = 8;
        public const uint SEVERITY_DEBUG = 16;
        public const uint SEVERITY_LOGGING_ERROR = 4294967295;

        private DateTime _dtTimeStamp;
        private ulong _ulTimestampTick;
        private string _stLoggerName;
        private uint _ulEntryHandle;
        private uint _ulCmpID;
        private LogSeverity _severity;
        private uint _uiErrorID;
        private uint _ulInfoID;
        private string _stInfo;
        private TimeFormat _timeFormat;

        /// <summary>
        /// Only PlcDependentTime, counted in seconds, and DeviceTimeMs, counted in milliseconds,
        /// are converted to a DateTime from 1970-01-01; for other formats TimeStamp keeps its
        /// previous value, DateTime.MinValue for a new entry. For example 86400 in PlcDependentTime
        /// gives 1970-01-02.
        /// </summary>
        public void SetTimeStamp(ulong ulTimeStamp, TimeFormat tfTime)
        {
            switch (tfTime)
            {
                case TimeFormat.PlcDependentTime:
                    _dtTimeStamp = new DateTime(1970, 1, 1);
                    try
                    {
                        // AddSeconds throws when the result leaves the DateTime range; the
                        // timestamp then stays at 1970-01-01.
                        _dtTimeStamp = _dtTimeStamp.AddSeconds(ulTimeStamp);
                    }
                    catch
                    {

                    }
                    break;
                case TimeFormat.DeviceTimeMs:
                    _dtTimeStamp = new DateTime(1970, 1, 1);
                    try
                    {
                        _dtTimeStamp = _dtTimeStamp.AddMilliseconds(Convert.ToDouble(ulTimeStamp));
                    }
                    catch
                    {

                    }
                    break;
                default:
                    break;

            }
            // The raw value and format are stored for every format, so callers can interpret the
            // ones left unconverted.
            _ulTimestampTick = ulTimeStamp;
            _timeFormat = tfTime;
        }

        public DateTime TimeStamp
        {
            get
            {
                return _dtTimeStamp;
            }
        }

        public TimeFormat TimeFormat
        {
            get
            {
                return _timeFormat;
            }
        }

        public UInt32 TimestampTick
        {
            get
            {
                // Keeps only the low 32 bits, e.g. a 64-bit millisecond value 0x100000005 reads as
                // 5.
                return (uint)_ulTimestampTick;
            }
        }

        public string LoggerName
        {
            get
            {
                return _stLoggerName;
            }
            set
            {
                _stLoggerName = value;
            }
        }

        public uint EntryHandle
        {
            get
            {
                return _ulEntryHandle;
            }
            set
            {
                _ulEntryHandle = value;
            }
        }

        public uint CmpID
        {
            get
            {
                return _ulCmpID;
            }
            set
            {
                _ulCmpID = value;
            }
        }

        /// <summary>
        /// Keeps only the low 16 bits, e.g. 0x00010004 becomes 4 and maps to Error. A value
        /// matching no case leaves the severity unchanged.
        /// </summary>
        public void SetSeverity(uint val)
        {
            val = val & 0xFFFF;
            switch (val)
            {
                case SEVERITY_ERROR:
                    _severity = LogSeverity.Error;
                    break;
                case SEVERITY_EXCEPTION:
                    _severity = LogSeverity.Fatal;
                    break;
                case SEVERITY_WARNING:
                    _severity = LogSeverity.Warning;
                    break;
                case SEVERITY_LOGGING_ERROR:
                    _severity = LogSeverity.Undefined;
                    break;
                case SEVERITY_DEBUG:
                    _severity = LogSeverity.Debug;
                    break;
                case SEVERITY_INFO:
                    _severity = LogSeverity.Information;
                    break;
            }
        }
        public LogSeverity GetSeverity()
        {
            return _severity;
        }
        public UInt32 ErrorID
        {
            get
            {
                return _uiErrorID;
            }
            set
            {
                _uiErrorID = value;
            }
        }
        public UInt32 InfoID
        {
            get
            {
                return _ulInfoID;
            }
            set
            {
                _ulInfoID = value;
            }
        }
        public string Info
        {
            get
            {
                return _stInfo;
            }
            set
            {
                _stInfo = value;
            }
        }
    }
}
