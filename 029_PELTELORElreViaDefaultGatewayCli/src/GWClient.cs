/*
 * Turns native gateway results into managed form: Utils maps an ERROR code to an exception, and a
 * set of IAsyncResult classes carries the state of begin/end style gateway operations. Each async
 * result keeps the caller's state and callback, creates its ManualResetEvent only when
 * AsyncWaitHandle is first read, and offers SetWaitHandle so the completing side can signal a
 * waiter that already exists. Completion is tracked in different ways: AbstractAsyncResult
 * subclasses set flags through SetResult, ConnectAsyncResult derives it from Result not being
 * Pending, and DisconnectAsyncResult always reports synchronous completion. SendRequestAsyncResult
 * owns the native reply buffer until SetResult either wraps it in a stream or frees it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.PInvoke;
using System.ServiceProcess;
using System.Threading;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	/// <summary>
	/// Utility class that provides common constants.
	/// </summary>
	internal class Utils
	{
		/// <summary>
		/// The driver guid of the TCP/IP driver
		/// </summary>
		public static readonly Guid GUID_DRIVERTCPIP = new Guid(0x1A8061B1, 0xCBEF, 0x4374, 0x91, 0x0E, 0x34, 0x75, 0x8A, 0x8B, 0x91, 0x4C);

		/// <summary>
		/// Represents an invalid firmware handle.
		/// </summary>
		public static readonly uint INVALID_HANDLE = 0xFFFFFFFF;

		/// <summary>
		/// Every branch throws, so this never returns normally. Callers should pass only failure
		/// codes, because any value, ERROR.Success included, ends in an exception through the
		/// default branch.
		/// </summary>
		internal static void ThrowResultException(ERROR errResult)
		{
			switch(errResult)
			{
				// Most network codes share OnlineManagerException and differ only in message; lost
				// connections and channel limits get their own exception types so callers can
				// catch them separately.
				case ERROR.NetFailed: throw new OnlineManagerException(Strings.ErrNetFailed);
				case ERROR.NetMsgSize: throw new OnlineManagerException(Strings.ErrNetMsgSize);
				case ERROR.NetNoRoute: throw new OnlineManagerException(Strings.ErrNetNoRoute);
				case ERROR.NetNotConnected: throw new GWNotConnectedException(Strings.ErrNetNotConnected);
				case ERROR.NetPkgInvalid: throw new OnlineManagerException(Strings.ErrNetInvalidPkg);
				case ERROR.NetTimeout: throw new OnlineManagerException(Strings.ErrNetTimeout);
				case ERROR.NetProtocolid: throw new OnlineManagerException(Strings.ErrNetProtocolID);
				case ERROR.CHSNumChannels: throw new DeviceNoMoreChannelsException(Strings.ErrNumChannels);

				// Three channel-level codes fall through to one exception and message, so a caller
				// cannot tell an invalid channel from a timed-out or closed one.
				case ERROR.CHCChInvalid: 
				case ERROR.CHCTimeout: 
				case ERROR.CHCClosed: throw new DeviceNotConnectedException(Strings.ErrDeviceConnectionClosed);
				case ERROR.GWInvalidConn: throw new GWNotConnectedException(Strings.ErrGwConnectionClosed);

				// For any unmapped code, a named ERROR member is reported by its name; a value
				// outside the enum is reported by its number instead.
				default: 
					if (Enum.IsDefined(typeof(ERROR), (int)errResult))
						throw new OnlineManagerException(string.Format(Strings.ErrCommunicationErrorByName,errResult));
					else
						throw new OnlineManagerException(string.Format(Strings.ErrCommunicationErrorByNumber,(int)errResult));
			}
		}
	}

	/// <summary>
	/// Represents a async call result created by _nativeAsyncFunction methods.
	/// </summary>
	internal abstract class AbstractAsyncResult : IAsyncResult
	{
		private object _state;
		/// <summary>
		/// Stays null until someone reads AsyncWaitHandle; while it is null, SetWaitHandle does
		/// nothing.
		/// </summary>
		private System.Threading.ManualResetEvent _waitHandle;
		private AsyncCallback _callback;
		private bool _bCompletedSynchronously;
		private bool _bCompleted;

		/// <summary>
		/// The native async result struct.
		/// </summary>
		internal ASYNCRESULT _nativeAsyncResult;


		internal AbstractAsyncResult(object state, AsyncCallback callback)
		{
			_nativeAsyncResult = new ASYNCRESULT();
			_state = state;
			_callback = callback;
		}

		#region Implementation of IAsyncResult
		public object AsyncState
		{
			get
			{
				return _state;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// The lock stops two threads from each creating their own event, which would leave
				// one of them waiting on an event nobody signals.
				lock(this)
				{
					// The initial state copies IsCompleted, so a handle requested after completion
					// starts out signaled even though SetWaitHandle ran before the event existed.
					if (_waitHandle == null)
						_waitHandle = new ManualResetEvent(IsCompleted);
					return _waitHandle;
				}
			}
		}

		/// <summary>
		/// ThreadSafe.
		/// </summary>
		public bool CompletedSynchronously
		{
			get
			{
				lock(this)
				{
					return _bCompletedSynchronously;
				}
			}
			set
			{
				lock(this)
				{
					_bCompletedSynchronously = value;
				}
			}
		}

		/// <summary>
		/// ThreadSafe.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				lock(this)
				{
					return _bCompleted;
				}

			}
			set
			{
				lock(this)
				{
					_bCompleted = value;
				}
			}
		}
		#endregion
		

		/// <summary>
		/// Lets the completing code find out whether any waiter has asked for an event.
		/// </summary>
		internal bool HasWaitHandle
		{
			get
			{
				lock(this)
				{
					return _waitHandle!=null;
				}
			}
		}

		/// <summary>
		/// Only signals an event that already exists. IsCompleted must be set before this call:
		/// otherwise a handle created between the two steps would start unsignaled and never be
		/// set.
		/// </summary>
		internal void SetWaitHandle()
		{
			lock(this)
			{
				if (_waitHandle != null)
					_waitHandle.Set();
			}
		}

		internal AsyncCallback Callback
		{
			get
			{
				return _callback;
			}
		}
	}
	/// <summary>
	/// Represents a async call result created by BeginConnect.
	/// </summary>
	internal class ConnectAsyncResult : IAsyncResult
	{
		/// <summary>
		/// The native async result struct.
		/// </summary>
		internal ASYNCRESULT _nativeAsyncRes;

		private object _state;
		private System.Threading.ManualResetEvent _waitHandle;
		private bool _bCompletedSynchronously;

		private AsyncCallback _callback;
		private ERROR _nResult;
		private uint _hGateway;

		internal ConnectAsyncResult(object state, AsyncCallback callback)
		{
			_state = state;
			// Starts as Failed rather than Pending, so IsCompleted reads true until Result is set
			// to Pending.
			_nResult = ERROR.Failed;
			_callback = callback;
			_bCompletedSynchronously = false;
		}

		#region Implementation of IAsyncResult
		public object AsyncState
		{
			get
			{
				return _state;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock(this)
				{
					if (_waitHandle == null)
						_waitHandle = new ManualResetEvent(IsCompleted);
					return _waitHandle;
				}
			}
		}

		/// <summary>
		/// Unlike the other results, these accessors take no lock.
		/// </summary>
		public bool CompletedSynchronously
		{
			get
			{
				return _bCompletedSynchronously;
			}
			set
			{
				_bCompletedSynchronously = value;
			}
		}

		public bool IsCompleted
		{
			get
			{
				// Pending means still running; every other code counts as complete, the initial
				// Failed included.
				return _nResult != ERROR.Pending;
			}
		}
		#endregion

		internal AsyncCallback Callback
		{
			get
			{
				return _callback;
			}
		}

		/// <summary>
		/// The result (error code) of the connect operation.
		/// </summary>
		internal ERROR Result
		{
			get
			{
				return _nResult;
			}
			set
			{
				_nResult = value;
			}
		}

		/// <summary>
		/// The gateway handle. 
		/// <br/><b>Is valid only if Result==ERROR.Success.</b>
		/// </summary>
		internal uint GatewayHandle
		{
			get
			{
				return _hGateway;
			}
			set
			{
				_hGateway = value;
			}
		}

		internal bool HasWaitHandle
		{
			get
			{
				lock(this)
				{
					return _waitHandle!=null;
				}
			}
		}

		/// <summary>
		/// Same rule as the other results: set Result to a non-Pending value first, then call this.
		/// </summary>
		internal void SetWaitHandle()
		{
			lock(this)
			{
				if (_waitHandle != null)
					_waitHandle.Set();
			}
		}
	}

	/// <summary>
	/// Represents a async call result created by BeginDisconnect.
	/// </summary>
	internal class DisconnectAsyncResult : IAsyncResult
	{
		private object _state;

		internal DisconnectAsyncResult(object state)
		{
			_state = state;
		}

		#region Implementation of IAsyncResult
		public object AsyncState
		{
			get
			{
				return _state;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// No event is ever created for a disconnect; callers must check IsCompleted before
				// asking for a wait handle.
				throw new InvalidOperationException("Operation completed synchronously");
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return true;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return true;
			}
		}
		#endregion
	}

	/// <summary>
	/// Represents a async call result created by BeginEnumDevices.
	/// </summary>
	internal class EnumDevicesAsyncResult : IAsyncResult
	{
		/// <summary>
		/// The native async result struct.
		/// </summary>
		internal ASYNCRESULT _nativeAsyncRes;

		private object _state;
		private bool _bComplete;
		private bool _bCompletedSynchronously;
		private System.Threading.ManualResetEvent _waitHandle;

		private EnumDevicesCallback _deviceCallback;
		private AsyncCallback _asyncCallback;

		/// <summary>
		/// Storing the native callback delegates here keeps them referenced for as long as this
		/// object lives. Native code that calls a delegate after it has been collected would hit a
		/// dangling pointer.
		/// </summary>
		private GatewayClientDll.NodeInfoCallback _nativeNodeInfoCallback;
		private GatewayClientDll.NodeInfoCallback2 _nativeNodeInfoCallback2;

		internal EnumDevicesAsyncResult(object state, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback)
		{
			_state = state;
			_deviceCallback = deviceCallback;
			_asyncCallback = asyncCallback;
		}

		#region Implementation of IAsyncResult
		public object AsyncState
		{
			get
			{
				return _state;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock(this)
				{
					if (_waitHandle == null)
						_waitHandle = new ManualResetEvent(IsCompleted);
					return _waitHandle;
				}
			}
		}

		/// <summary>
		/// ThreadSafe.
		/// </summary>
		public bool CompletedSynchronously
		{
			get
			{
				lock(this)
				{
					return _bCompletedSynchronously;
				}
			}
			set
			{
				lock(this)
				{
					_bCompletedSynchronously = value;
				}
			}
		}

		/// <summary>
		/// ThreadSafe.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				lock(this)
				{
					return _bComplete;
				}
			}
			set
			{
				lock(this)
				{
					_bComplete = value;
				}
			}
		}
		#endregion

		internal EnumDevicesCallback DeviceCallback
		{
			get
			{
				return _deviceCallback;
			}
		}

		internal AsyncCallback AsyncCallback
		{
			get
			{
				return _asyncCallback;
			}
		}

		internal GatewayClientDll.NodeInfoCallback NativeNodeInfoCallback
		{
			get
			{
				return _nativeNodeInfoCallback;
			}
			set
			{
				_nativeNodeInfoCallback = value;
			}
		}

		internal GatewayClientDll.NodeInfoCallback2 NativeNodeInfoCallback2
		{
			get
			{
				return _nativeNodeInfoCallback2;
			}
			set
			{
				_nativeNodeInfoCallback2 = value;
			}
		}
		internal void SetWaitHandle()
		{
			lock(this)
			{
				if (_waitHandle != null)
					_waitHandle.Set();
			}
		}

		internal bool HasWaitHandle
		{
			get
			{
				lock(this)
				{
					return _waitHandle!=null;
				}
			}
		}
	}


	/// <summary>
	/// Represents a async call result created by BeginOpenChannel.
	/// </summary>
	internal class OpenChannelAsyncResult : AbstractAsyncResult
	{
		/// <summary>
		/// Channel values are filled only by the five-argument SetResult; after the two-argument
		/// overload they keep their default of zero.
		/// </summary>
		private ERROR _result;
		private uint _hChannel;
		private uint _dwCommBufferSize;
		private byte _byTargetByteOrder;

		internal OpenChannelAsyncResult(object state, AsyncCallback callback) : base(state, callback)
		{
		}

		/// <summary>
		/// Sets completion, the synchronous flag and the result under one lock, so a reader that
		/// locks this object sees all three together. It does not signal the wait handle;
		/// SetWaitHandle has to follow.
		/// </summary>
		internal void SetResult(ERROR result, bool bSynchrone)
		{
			lock(this)
			{
				IsCompleted = true;
				CompletedSynchronously = bSynchrone;
				_result = result;
			}
		}

		internal void SetResult(ERROR result, uint hChannel, uint dwCommBufferSize, byte byTargetByteOrder, bool bSynchrone)
		{
			// The channel data is stored before the flags are set, inside a lock that the nested
			// SetResult takes again (Monitor is reentrant). As a result, no reader sees
			// IsCompleted as true together with stale channel values.
			lock(this)
			{
				_hChannel = hChannel;
				_dwCommBufferSize = dwCommBufferSize;
				_byTargetByteOrder = byTargetByteOrder;
				SetResult(result, bSynchrone);
			}
		}

		internal uint ChannelHandle
		{
			get
			{
				return _hChannel;
			}
		}

		internal uint CommBufferSize
		{
			get
			{
				return _dwCommBufferSize;
			}
		}

		internal byte TargetByteOrder
		{
			get
			{
				return _byTargetByteOrder;
			}
		}

		internal ERROR Result
		{
			get
			{
				return _result;
			}
		}
	}


	/// <summary>
	/// Represents a async call result created by BeginCloseChannel.
	/// </summary>
	internal class CloseChannelAsyncResult : AbstractAsyncResult
	{
		internal CloseChannelAsyncResult(object state, AsyncCallback callback) : base(state, callback)
		{
		}
	}

	/// <summary>
	/// Represents a async call result created by BeginSendRequest.
	/// </summary>
	internal class SendRequestAsyncResult : AbstractAsyncResult
	{
		/// <summary>
		/// Native struct.
		/// </summary>
		internal PDU _pduRequest;
		/// <summary>
		/// Native struct.
		/// </summary>
		internal PDU _pduReply;

		private ERROR _result;
		private NativeHeapOutStream _request;
		private NativeHeapInStream _reply;

		internal SendRequestAsyncResult(object state, AsyncCallback callback, NativeHeapOutStream request, int nCommBufferSize) : base(state, callback)
		{
			_request = request;
			// Release builds drop the assert, so a null request then fails on the next line with a
			// NullReferenceException.
			System.Diagnostics.Debug.Assert(_request!=null);
			_pduRequest.data = request.Buffer;
			// The request length is Position, the number of bytes written, not the capacity of the
			// buffer.
			_pduRequest.nCount = (uint)request.Position;
			// nCount tells the native side how big the reply buffer is; for example,
			// nCommBufferSize 512 allocates 512 bytes of native heap.
			_pduReply.nCount = (uint)nCommBufferSize;
			_pduReply.data = Marshal.AllocHGlobal(nCommBufferSize);
		}

		/// <summary>
		/// Hands off ownership of the native buffers, so it should run exactly once per request.
		/// </summary>
		internal void SetResult(ERROR result, bool bSynchrone)
		{
			lock(this)
			{
				_result = result;
				CompletedSynchronously = bSynchrone;
				IsCompleted = true;
				if (result == ERROR.Success)
				{
					// The reply stream takes the buffer with _pduReply.nCount as its length, using
					// whatever count the PDU holds when this method runs.
					_reply = new NativeHeapInStream(_pduReply.data, (int)_pduReply.nCount);
				}
				else
				{
					// On failure the reply memory is released here, and Reply stays null.
					Marshal.FreeHGlobal(_pduReply.data);
				}
				// Both PDU pointers are cleared so that a later PDU.Dispose cannot free memory
				// that the reply stream now owns or that was already freed. The request memory
				// belongs to the request stream, which Close releases.
				_pduReply.data = IntPtr.Zero;
				_pduRequest.data = IntPtr.Zero;
				if (_request != null)
					_request.Close();
				_request = null;
			}
		}

		internal ERROR Result
		{
			get
			{
				return _result;
			}
		}

		/// <summary>
		/// Null unless SetResult was called with ERROR.Success.
		/// </summary>
		internal Stream Reply
		{
			get
			{
				return _reply;
			}
		}
	}
}
