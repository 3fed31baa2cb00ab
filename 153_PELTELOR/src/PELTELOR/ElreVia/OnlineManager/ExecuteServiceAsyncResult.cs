/*
 * Tracks one asynchronous service execution as an IAsyncResult. The constructor captures the
 * service writer, the user callback and the caller state, and the owner later attaches the
 * channel's own async result, the reply stream and the byte order through the setters. Completion
 * is reported once through SetComplete, which records the outcome, releases waiters on the
 * manual-reset handle and, for asynchronous completion only, invokes the callback.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using System.Threading;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// IAsyncResult, that will be returned by the BeginExecuteService function
	/// </summary>
	internal class ExecuteServiceAsyncResult : IAsyncResult
	{
		private IAsyncResult _channelAsyncResult = null;
		/// <summary>
		/// Created unsignaled; because it is manual-reset, once SetComplete signals it every
		/// current and later wait returns immediately.
		/// </summary>
		private ExecuteServiceWaitHandle _asyncWaitHandle = new ExecuteServiceWaitHandle(false);
		private object _asyncState = null;
		private bool _bCompletedSynchronously = false;
		private bool _bIsCompleted = false;
		private AsyncCallback _callback = null;
		private IServiceWriter _service = null;
		private SeekableInputStream _replyStream = null;
		private TargetByteOrder _byteOrder;
        private Exception _exception;

             
		internal ExecuteServiceAsyncResult(IServiceWriter service, AsyncCallback callback, object asyncState)
		{
			_service = service;
			_asyncState = asyncState;
			_callback = callback;
		}

		internal IAsyncResult ChannelAsyncResult
		{
			get
			{
				return _channelAsyncResult;
			}
			set
			{
				_channelAsyncResult = value;
			}
		}

		#region IAsyncResult Members

		public object AsyncState
		{
			get
			{
				return _asyncState;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				return _asyncWaitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return _bCompletedSynchronously;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return _bIsCompleted;
			}
		}

		#endregion

		internal IServiceWriter Service
		{
			get
			{
				return _service;
			}
		}

		internal SeekableInputStream ReplyStream
		{
			get
			{
				return _replyStream;
			}
			set
			{
				_replyStream = value;
			}
		}

		internal TargetByteOrder ByteOrder
		{
			get
			{
				return _byteOrder;
			}
			set
			{
				_byteOrder = value;
			}
		}

		internal Exception Exception
		{
			get
			{
				return _exception;
			}
		}

		/// <summary>
		/// Flags and exception are stored before the handle is set, so a thread woken by the wait
		/// already sees IsCompleted true and any Exception. A synchronous completion invokes no
		/// callback, and a null callback is skipped.
		/// </summary>
		internal void SetComplete(bool bCompletedSynchronously, Exception exception)
		{
			_bCompletedSynchronously = bCompletedSynchronously;
			_exception = exception;
			_bIsCompleted = true;
			_asyncWaitHandle.Set();
			if (!bCompletedSynchronously && _callback != null)
			{
				_callback(this);
			}
		}
	}
}
