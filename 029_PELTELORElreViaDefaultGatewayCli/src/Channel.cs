/*
 * Wraps one native gateway channel for a device address behind the begin/end async pattern:
 * connect, send requests, query request status and disconnect. Each Begin method fills a native
 * ASYNCRESULT and calls into GatewayClientDll. A Pending return means the result arrives later
 * through a Native…Callback method. Any other return completes the result at once. Each End method
 * checks that the result belongs to this channel, waits for it, then applies or throws the
 * outcome. All shared state sits behind lock(this), which the native callbacks also take. The
 * channel must be opened with BeginConnect/EndConnect before requests are sent.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	public class Channel:
        PELTELOR.ElreVia.Core.Online.GwClient.IChannel4
	{
		/// <summary>
		/// One close delegate serves every BeginDisconnect; GCHandle.Alloc keeps it from being
		/// collected while native code holds it, and Dispose frees the handle.
		/// </summary>
		private PFASYNCCALLBACK _cbDisconnect;
        private GCHandle _gcHandleDisconnect = new GCHandle();

        private PELTELOR.ElreVia.Core.Online.IDeviceAddress  _address;
        /// <summary>
        /// INVALID_HANDLE means "not connected"; only a successful EndConnect sets a real handle
        /// and EndDisconnect puts INVALID_HANDLE back.
        /// </summary>
        uint                                            _hChannel = Utils.INVALID_HANDLE;
        /// <summary>
        /// Buffer size and byte order are 0 and Undefined until EndConnect succeeds, and keep their
        /// last values after a disconnect.
        /// </summary>
        int                                             _nCommBufferSize = 0;
        PELTELOR.ElreVia.Core.Online.TargetByteOrder         _targetByteOrder =
            PELTELOR.ElreVia.Core.Online.TargetByteOrder.Undefined;
        DefaultGatewayConnection                        _connection = null;

        // Open State
        OpenChannelAsyncResult                          _openChannelAsyncResult = null;

        // Close State
        CloseChannelAsyncResult                         _closeChannelAsyncResult = null;

        // SendRequest State
        Hashtable                                       _htSendRequestAsyncResults = new Hashtable();
        
        /// <summary>
        /// The channel starts closed; nothing can be sent until BeginConnect and EndConnect have
        /// run.
        /// </summary>
        internal Channel(DefaultGatewayConnection connection, PELTELOR.ElreVia.Core.Online.IDeviceAddress address)
		{
            _connection = connection;
            _address = address;
		}

        public PELTELOR.ElreVia.Core.Online.IDeviceAddress Address
        {
            get { return _address; }
        }

        //
        // Implementation of Connect pattern with the BeginOpenChannel API 
        //
        public System.IAsyncResult BeginConnect(System.AsyncCallback asyncCallback, object state)
        {
            // The same lock is taken by NativeOpenChannelCallback, so the callback cannot store
            // its result before _openChannelAsyncResult is assigned below.
            lock( this)
            {
                if ( !_connection.IsConnected)
                {
                    throw new PELTELOR.ElreVia.Core.Online.GWNotConnectedException("No connection to gateway");
                }

                // Create native async result structure.
                uint uiCommBufferSize, uiChannelId;
                byte byConnectionType;
                PEERADDR peerAddr = new PEERADDR( _address);
                CHANNELQOS channelQos = new CHANNELQOS();
                channelQos.dwCommBufferSize = 2048000;
                channelQos.stChannelName = "";
                // The native structure lives inside the managed result and is passed by ref, so
                // its callback field routes completion back to this channel.
                OpenChannelAsyncResult asyncResult = new OpenChannelAsyncResult(state, asyncCallback);
                asyncResult._nativeAsyncResult.pfCallback = new PFASYNCCALLBACK(this.NativeOpenChannelCallback);
                asyncResult._nativeAsyncResult.pUser = IntPtr.Zero;
                // Pending means NativeOpenChannelCallback will deliver the outcome; any other
                // code, including errors, is final and stored now with the synchronous flag set.
                ERROR result = (ERROR)GatewayClientDll.BeginOpenChannel2(
                    _connection.Handle, peerAddr, channelQos, out uiCommBufferSize, out uiChannelId, out byConnectionType,
                    ref asyncResult._nativeAsyncResult);
                if( result != ERROR.Pending)
                {
                    // We are done...
                    asyncResult.SetResult(
                        result, uiCommBufferSize, uiChannelId, byConnectionType, true);
                }
                // NativeOpenChannelCallback releases this registration through DeRegisterGcHandle
                // on the same delegate.
                CallbackAdministrator.RegisterCallback(asyncResult._nativeAsyncResult.pfCallback);
    
                // Only the latest open is tracked: a second BeginConnect replaces this, and
                // EndConnect for the earlier result then throws ArgumentException.
                _openChannelAsyncResult = asyncResult;
                return asyncResult;
            }
        }

        public void EndConnect(System.IAsyncResult result)
        {
            lock( this)
            {
                // The result must be the exact object returned by the latest BeginConnect.
                if( !Object.Equals(result, _openChannelAsyncResult))
                {
                    throw new ArgumentException("Invalid IAsyncResult");
                }
            }

            // Wait for the open.
            if( !result.IsCompleted &&
                !DefaultGatewayConnection.ActiveWaitWithTimeout( result, 40))
            {
                // A false return from the timed wait is reported as CHSTimeout through
                // ThrowResultException, which may also start a gateway disconnect.
                ThrowResultException(ERROR.CHSTimeout);
            }

            // The wait above runs outside the lock, leaving the callback free to take it and store
            // its outcome.
            lock( this)
            {
                ERROR gwResult = _openChannelAsyncResult.Result;
                if( gwResult != ERROR.OK)
                {
                    ThrowResultException(gwResult);
                }
                else
                {
                    _hChannel               = _openChannelAsyncResult.ChannelHandle;
                    _nCommBufferSize        = (int)_openChannelAsyncResult.CommBufferSize;
                    // Only the value 1 maps to LittleEndian; 0, 2 or any other value yields
                    // BigEndian.
                    if( _openChannelAsyncResult.TargetByteOrder == 1)
                    {
                        _targetByteOrder    = PELTELOR.ElreVia.Core.Online.TargetByteOrder.LittleEndian;
                    }
                    else
                    {
                        _targetByteOrder    = PELTELOR.ElreVia.Core.Online.TargetByteOrder.BigEndian;
                    }
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                lock( this)
                {
                    return _hChannel != Utils.INVALID_HANDLE;
                }
            }
        }

        //
        // Implementation of Async Disconnect Pattern
        //
        public System.IAsyncResult BeginDisconnect(System.AsyncCallback asyncCallback, object state)
        {
            lock( this)
            {
                // Prepare the result before checking for ongoing disconnect.
                CloseChannelAsyncResult asyncResult = new CloseChannelAsyncResult(state, asyncCallback);

                // A close already in progress, or a channel that is not open, yields a finished
                // result that is not stored, so EndDisconnect returns at once for it.
                if( (_closeChannelAsyncResult != null) || (!IsConnected))
                {
                    // No real disconnect is ongoing... - done synchronously.
                    asyncResult.CompletedSynchronously = true;
                    asyncResult.IsCompleted = true;
                    return asyncResult;
                }

                // Create native async result structure.
                if( IsConnected)
                {
                    // The delegate and its GCHandle are created on the first real close and reused
                    // afterwards.
                    if(_cbDisconnect == null)
                    {
					    _cbDisconnect = new PFASYNCCALLBACK(this.NativeCloseChannelCallback);
                        _gcHandleDisconnect = GCHandle.Alloc(_cbDisconnect);
                    }
                    asyncResult._nativeAsyncResult.pfCallback = _cbDisconnect;
                    asyncResult._nativeAsyncResult.pUser = IntPtr.Zero;
                    // Unlike open and send, the code is compared with OK: any other code, Pending
                    // included, marks the result as finished synchronously.
                    ERROR result = (ERROR)GatewayClientDll.BeginCloseChannel(
                       _connection.Handle, _hChannel, ref asyncResult._nativeAsyncResult);
                    if( result != ERROR.OK)
                    {
                        // We are done...
                        asyncResult.CompletedSynchronously = true;
                        asyncResult.IsCompleted = true;

                    }
                    // Stored even when finished synchronously, so EndDisconnect can match it and
                    // reset the handle.
                    _closeChannelAsyncResult = asyncResult;
                }
                return asyncResult;
            }
        }

        public void EndDisconnect(System.IAsyncResult result)
        {
            CloseChannelAsyncResult closeChannelAsyncResult = result as CloseChannelAsyncResult;
            if( closeChannelAsyncResult == null)
            {
                throw new ArgumentException("Invalid IAsyncResult");
            }

            // Synchronous completions need no wait. A close this channel started resets its handle
            // here; other synchronous results return at once.
            if( closeChannelAsyncResult.CompletedSynchronously)
            {
                lock( this)
                {
                    // Only a stored close reaches the reset; the early-return result from
                    // BeginDisconnect fails this check and changes nothing.
                    if( Object.Equals(result, _closeChannelAsyncResult))
                    {
                        _closeChannelAsyncResult = null;
                        _hChannel = Utils.INVALID_HANDLE;
                    }
                }
                return;
            }

            lock( this)
            {
                if( !Object.Equals(result, _closeChannelAsyncResult))
                {
                    throw new ArgumentException("Invalid IAsyncResult");
                }
        
            }

            // Wait for the close.
            if( !result.IsCompleted)
            {
                // The outcome of the timed wait is not checked; the handle is reset below either
                // way.
                DefaultGatewayConnection.ActiveWaitWithTimeout(result, 40);
            }

            // Reset internal handles.
            lock( this)
            {
                _closeChannelAsyncResult = null;
                _hChannel = Utils.INVALID_HANDLE;
            }
        }

        public int CommunicationBufferSize
        {
            get
            {
                lock( this)
                {
                    return _nCommBufferSize;
                }
            }
        }

        public PELTELOR.ElreVia.Core.Online.TargetByteOrder ByteOrder
        {
            get
            {
                lock( this)
                {
                    return _targetByteOrder;
                }
            }
        }

        public System.IO.Stream CreateRequestStream()
        {
            lock( this)
            {
                if( !IsConnected)
                {
                    throw new Core.Online.OnlineManagerException("Channel not connected");
                }
                // The stream's capacity is the buffer size negotiated in EndConnect.
                return new NativeHeapOutStream(CommunicationBufferSize);
            }
        }

        public System.IAsyncResult BeginSendRequest(System.AsyncCallback asyncCallback, object state, System.IO.Stream request)
        {
            lock( this)
            {
                if( !IsConnected)
                {
                    throw new Core.Online.OnlineManagerException("Channel not connected");
                }
                // Only streams from CreateRequestStream are accepted, since their native buffer is
                // handed directly to the request.
                NativeHeapOutStream nhRequest = request as NativeHeapOutStream;
                if( nhRequest == null)
                {
                    throw new ArgumentException("'request' must be a stream created by CreateRequestStream()");
                }
                nhRequest.Flush();  // No extra copy will be made...

                // Create native async result structure.
                SendRequestAsyncResult asyncResult = new SendRequestAsyncResult(
                    state, asyncCallback, nhRequest, CommunicationBufferSize);
                // Each request gets its own delegate, registered before the native call;
                // NativeSendRequestCallback deregisters it.
                asyncResult._nativeAsyncResult.pfCallback = new PFASYNCCALLBACK(this.NativeSendRequestCallback);
                CallbackAdministrator.RegisterCallback(asyncResult._nativeAsyncResult.pfCallback);
                ERROR result = (ERROR)GatewayClientDll.BeginSendRequest(
                    _connection.Handle, _hChannel, 
                    asyncResult._pduRequest, ref asyncResult._pduReply, ref asyncResult._nativeAsyncResult);
                // As with open, Pending defers to the callback; any other code completes the
                // request immediately with the synchronous flag set.
                if( result != ERROR.Pending)
                {
                    // We are done...
                    asyncResult.SetResult(result, true);
                }
                // Keyed by the request id read from the native structure after the call; the End
                // methods and callbacks find the request by this id.
                _htSendRequestAsyncResults[asyncResult._nativeAsyncResult.ulRequestId] = asyncResult;
                return asyncResult;
            }
        }

        public System.IO.Stream EndSendRequest(System.IAsyncResult result)
        {
            SendRequestAsyncResult asyncResult = result as SendRequestAsyncResult;
            lock( this)
            {
                // A result that is not a SendRequestAsyncResult, or whose id is no longer
                // registered (for example, ended twice), is rejected.
                if(asyncResult == null ||
                    !_htSendRequestAsyncResults.ContainsKey(asyncResult._nativeAsyncResult.ulRequestId))
                {
                    throw new ArgumentException("Invalid IAsyncResult");
                }
            }

            // Wait for the send request & reply.
            if( !result.IsCompleted)
            {
                // ActiveWait has no timeout, unlike the connect and close waits.
                DefaultGatewayConnection.ActiveWait(result);
            }

            lock( this)
            {
                // The entry is removed before the outcome is checked, so failed requests also
                // leave the table.
                _htSendRequestAsyncResults.Remove( asyncResult._nativeAsyncResult.ulRequestId);
                if( asyncResult.Result !=  ERROR.OK)
                {
                    // These four codes close the channel itself before the error is thrown; the
                    // nested lock in BeginDisconnect/EndDisconnect succeeds because Monitor locks
                    // are reentrant.
                    if( asyncResult.Result == ERROR.CHCChInvalid ||
                        asyncResult.Result == ERROR.CHCTimeout ||
                        asyncResult.Result == ERROR.CHCClosed ||
                        asyncResult.Result == ERROR.GWInvalidConn)
                    {
                        // Native connection object is no longer valid.
                        EndDisconnect(BeginDisconnect(null, null));
                    }
                    ThrowResultException(asyncResult.Result);
                }
                return asyncResult.Reply;
            }
        }

        #region IChannel3 Members

        public void GetRequestStatus(IAsyncResult result, out int nStatus, out byte byScalingFactor, out int nItemsComplete, out int nTotalItems)
        {
                // Status is only queried from clients passing CheckVersion(1,5); otherwise the
                // defaults below apply and the argument is never checked.
                if( _connection.Client.CheckVersion(1,5))
                {
                    ushort stat;
                    SendRequestAsyncResult asyncResult = result as SendRequestAsyncResult;
                    if (asyncResult == null)
                    {
                        throw new ArgumentException("result");
                    }
                    // A non-OK native result also falls through to the defaults.
                    ERROR gwresult = (ERROR)GatewayClientDll.GetRequestStatus(ref asyncResult._nativeAsyncResult, out stat, out byScalingFactor, out nItemsComplete, out nTotalItems);
                    if (gwresult == ERROR.OK)
                    {
                        nStatus = stat;
                        return;
                    }
                }
            // not implemented!
            nStatus = 0;
            byScalingFactor = 0;
            nItemsComplete = 0;
            nTotalItems = -1;

        }
        

#endregion

        #region IChannel4 Members

        /// <summary>
        /// Same flow as BeginSendRequest, except the completion callback hands the user callback to
        /// the thread pool.
        /// </summary>
        public IAsyncResult BeginThreadedSendRequest(AsyncCallback asyncCallback, object state, Stream request)
        {
            lock( this)
            {
                if( !IsConnected)
                {
                    throw new Core.Online.OnlineManagerException("Channel not connected");
                }
                NativeHeapOutStream nhRequest = request as NativeHeapOutStream;
                if( nhRequest == null)
                {
                    throw new ArgumentException("'request' must be a stream created by CreateRequestStream()");
                }
                nhRequest.Flush();  // No extra copy will be made...
                // Create native async result structure.
                SendRequestAsyncResult asyncResult = new SendRequestAsyncResult(
                    state, asyncCallback, nhRequest, CommunicationBufferSize);
                PFASYNCCALLBACK ppff = new PFASYNCCALLBACK(this.NativeSendRequestThreadedCallback);

                asyncResult._nativeAsyncResult.pfCallback = ppff;
                CallbackAdministrator.RegisterCallback(asyncResult._nativeAsyncResult.pfCallback);
                ERROR result = (ERROR)GatewayClientDll.BeginSendRequest(
                    _connection.Handle, _hChannel,
                    asyncResult._pduRequest, ref asyncResult._pduReply, ref asyncResult._nativeAsyncResult);

                if (result != ERROR.Pending)
                {
                    // We are done...
                    asyncResult.SetResult(result, true);
                }
                _htSendRequestAsyncResults[asyncResult._nativeAsyncResult.ulRequestId] = asyncResult;
                return asyncResult;

            }

        }


        /// <summary>
        /// Invalid results, unknown ids and timeouts under 10 seconds return null instead of
        /// throwing.
        /// </summary>
        public Stream EndSendRequestWithoutActiveWait(IAsyncResult result, int nTimeoutSeconds)
        {
            SendRequestAsyncResult asyncResult = result as SendRequestAsyncResult;

            lock (this)
            {
                if (asyncResult == null ||
                    !_htSendRequestAsyncResults.ContainsKey(asyncResult._nativeAsyncResult.ulRequestId) || nTimeoutSeconds<10)
                {
                    return null;
                }
            }

            // wait for the request to have returned; timeout after 'nTimeoutSeconds'
            TimeSpan timeout = new TimeSpan(0, 0, nTimeoutSeconds);
            // Polls every 10 ms; with nTimeoutSeconds 15, NetTimeout is thrown once more than 15 s
            // have passed without completion.
            DateTime start =  DateTime.Now; DateTime end;

            while (!result.IsCompleted)
			{
                Thread.Sleep(10);
                end =  DateTime.Now;
                if ((end - start) > timeout)
				{
                    // This calls Utils.ThrowResultException directly, so no gateway disconnect is
                    // started for a GWInvalidConn code here.
                    Utils.ThrowResultException(ERROR.NetTimeout);
				}
			}

            lock (this)
            {
                _htSendRequestAsyncResults.Remove(asyncResult._nativeAsyncResult.ulRequestId);

                if (asyncResult.Result != ERROR.OK)
                {
                    Utils.ThrowResultException(asyncResult.Result);
                }
                return asyncResult.Reply;
            }
        }


#endregion

		/// <summary>
		/// Runs when a threaded request finishes natively; it collects the reply, marks completion
		/// and queues the user callback.
		/// </summary>
		internal void NativeSendRequestThreadedCallback(ref ASYNCRESULT pAsyncRes)
		{
			SendRequestAsyncResult  sendRequestAsyncResult = null;

			lock( this)
			{
				CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);

				// If no entry matches the id, the callback only deregisters its delegate.
				sendRequestAsyncResult = (SendRequestAsyncResult)_htSendRequestAsyncResults[pAsyncRes.ulRequestId];
			}
			if( sendRequestAsyncResult != null)
			{
				// EndSendRequest on the native side fills the reply PDU owned by the managed
				// result; this runs outside the lock.
				ERROR result = (ERROR)GatewayClientDll.EndSendRequest(ref pAsyncRes, ref sendRequestAsyncResult._pduReply);
				sendRequestAsyncResult.SetResult(result, false);
				sendRequestAsyncResult.SetWaitHandle();
				if( sendRequestAsyncResult.Callback != null)
				{
                    // The user callback runs on a thread-pool thread through Worker, not on the
                    // thread delivering the native callback.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Worker), sendRequestAsyncResult);

				}
			}
		}

        /// <summary>
        /// Invokes the stored callback with the result itself as its IAsyncResult; other state
        /// objects are ignored.
        /// </summary>
        public void Worker(Object state)
        {
            SendRequestAsyncResult sendRequestAsyncResult = state as SendRequestAsyncResult;
            if (sendRequestAsyncResult != null)
                sendRequestAsyncResult.Callback(sendRequestAsyncResult);
        }
 
        /// <summary>
        /// Stores the native open outcome, signals waiters and runs the user callback, all while
        /// holding the channel lock.
        /// </summary>
        internal void NativeOpenChannelCallback(ref ASYNCRESULT pAsyncRes)
        {
            lock( this)
            {
                CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);

                if( _openChannelAsyncResult != null)
                {
                    uint uiCommBufferSize, uiChannelId;
                    byte byConnectionType;
                    ERROR result = (ERROR)GatewayClientDll.EndOpenChannel(
                        ref pAsyncRes, out uiCommBufferSize, out uiChannelId, out byConnectionType);
                    _openChannelAsyncResult.SetResult(
                        result, uiCommBufferSize, uiChannelId, byConnectionType, false);
	                _openChannelAsyncResult.SetWaitHandle();
                    if( _openChannelAsyncResult.Callback != null)
                    {
                        _openChannelAsyncResult.Callback(_openChannelAsyncResult);
                    }
                }
            }
        }

	    /// <summary>
	    /// Unlike the other callbacks, this one deregisters nothing, because the close delegate is
	    /// pinned by the field's GCHandle.
	    /// </summary>
	    internal void NativeCloseChannelCallback(ref ASYNCRESULT pAsyncRes)
		{
			lock( this)
			{
				// Without a stored close result, the native completion is not ended here.
				if( _closeChannelAsyncResult != null)
				{
					GatewayClientDll.EndCloseChannel(ref pAsyncRes);

					// We are done...
					_closeChannelAsyncResult.IsCompleted = true;
					_closeChannelAsyncResult.SetWaitHandle();
						
					// Signal the user.
					if( _closeChannelAsyncResult.Callback != null)
					{
						_closeChannelAsyncResult.Callback(_closeChannelAsyncResult);
					}
				}
			}
		}
       
        /// <summary>
        /// Non-threaded counterpart of NativeSendRequestThreadedCallback; it differs only in how
        /// the user callback is dispatched.
        /// </summary>
        internal void NativeSendRequestCallback(ref ASYNCRESULT pAsyncRes)
        {
            SendRequestAsyncResult sendRequestAsyncResult = null;

            lock( this)
            {
                CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);
                
                sendRequestAsyncResult = (SendRequestAsyncResult) _htSendRequestAsyncResults[pAsyncRes.ulRequestId];
            }
            if( sendRequestAsyncResult != null)
            {
                ERROR result = (ERROR)GatewayClientDll.EndSendRequest( 
                    ref pAsyncRes, ref sendRequestAsyncResult._pduReply);
                sendRequestAsyncResult.SetResult(result, false);
                sendRequestAsyncResult.SetWaitHandle();
                if( sendRequestAsyncResult.Callback != null)
                {
                    // The user callback is passed to Engine.InvokeInPrimaryThread instead of being
                    // called directly.
                    PELTELOR.ElreVia.Core.SystemInstances.Engine.InvokeInPrimaryThread(
                        sendRequestAsyncResult.Callback, new object[]{sendRequestAsyncResult}, true);
                }
            }
            
        }

        /// <summary>
        /// For GWInvalidConn, a disconnect of the whole gateway connection is started but not
        /// awaited before the exception is thrown.
        /// </summary>
        protected void ThrowResultException(ERROR result)
        {
            if( result == ERROR.GWInvalidConn)
            {
                _connection.BeginDisconnect(null, null);
            }
			Utils.ThrowResultException(result);
        }

        #region IDisposable Members

        /// <summary>
        /// If no close ever allocated the handle, Free throws and the empty catch absorbs it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _gcHandleDisconnect.Free();
            }
            catch
            {

            }
        }

        #endregion
    }
}
