using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Runs one shell command as a chain of requests (group 17, command 1). Each reply appends
	/// text, and the next request echoes the number of blocks received, until an End tag arrives.
	/// Command, args and block count live in fields, so an instance serves one command at a time.
	/// </summary>
	class PLCShellServiceHandler : IPLCShellServiceHandler
	{
		IOnlineDevice6 _onlineDevice;
		private String _stCommand = String.Empty;
		private String	_stArgs = String.Empty;	
		private UInt16 _usBlockId = 0;

        public PLCShellServiceHandler(IOnlineDevice6 device)
        {
            this._onlineDevice = device;
        }

        #region IPLCShellServiceHandler Members		
        
		public IAsyncResult BeginExecuteShellCommand(AsyncCallback callback, Object state, String stCommand)
        {
			ITaggedServiceWriter service = null;
			IDataNodeWriter dataTag = null;
			IAsyncResult ar = null;
			PLCShellServiceAsyncHandler handler = new PLCShellServiceAsyncHandler(callback, state);

			try
			{
				service = _onlineDevice.CreateService(17L, 1);
				//create first command
				String[] stCmdAndArgs = stCommand.Split(' ');
				if (stCmdAndArgs.Length < 1)
				{
					throw new ArgumentException();
				}
				_stCommand = stCmdAndArgs[0];
				_stArgs = String.Empty;
				if (stCmdAndArgs.Length > 1)
				{
					// Args are everything after the first space, kept verbatim: "ls -l /tmp" gives
					// command "ls" and args "-l /tmp".
					_stArgs = stCommand.Remove(0, stCmdAndArgs[0].Length + 1);
				}

				// send Session ID
				dataTag = service.AddDataTag(PLCShellTagIds.TagSessionId, ContentAlignment.Align40);
				dataTag.Write(_onlineDevice.SessionId);

				// Set block ID to 0, means starting execution
				_usBlockId = 0;
				dataTag = service.AddDataTag(PLCShellTagIds.TagNrReceivedBlocks, ContentAlignment.Align40);
				dataTag.Write((UInt32)_usBlockId);

				dataTag = service.AddDataTag(PLCShellTagIds.TagCommand, ContentAlignment.Align42);
				dataTag.Write(stCmdAndArgs[0], System.Text.Encoding.ASCII);	
				dataTag.AlignWithFillByte(0);

				if (_stArgs != null && _stArgs != String.Empty)
				{
					dataTag = service.AddDataTag(PLCShellTagIds.TagArgs, ContentAlignment.Align42);
					dataTag.Write(_stArgs, System.Text.Encoding.ASCII);
					dataTag.AlignWithFillByte(0);
				}						

				ar = _onlineDevice.BeginExecuteService(service, new AsyncCallback(CBExecuteShellCommand), handler);

				// A synchronous completion is processed here on the calling thread.
				if (ar.CompletedSynchronously)
				{
					CBExecuteShellCommand(ar);
				}
			}
			catch (Exception e) 
			{
				// Errors are stored rather than thrown. EndExecuteShellCommand rethrows them
				// before it waits, so the uncompleted handler does not block it.
				handler.Exception	= new System.Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExecuteBrowserCommandFailed") + " " + e.Message);
			}
			// If the chain already finished, CompletedSynchronously stays true and Complete
			// skipped the callback. Otherwise it is cleared so that a later Complete invokes the
			// callback.
			if (!handler.IsCompleted)
			{
				handler.ResetCompletedSynchronously();
			}
			return handler;
		}

		/// <summary>
		/// Synchronously sends command 2 with the same session, block count, command and args. It
		/// also flags the handler so that the next reply completes it with the canceled error. All
		/// failures are swallowed.
		/// </summary>
		public void CancelCommand(IAsyncResult result)
		{
			try
			{
				IDataNodeWriter dataTag;
				// Init ASync Service
				ITaggedServiceWriter oASyncWriter = _onlineDevice.CreateService(17L, 2);

				PLCShellServiceAsyncHandler handler = result as PLCShellServiceAsyncHandler;
				handler.Cancel =true;
				// send Session ID
				dataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagSessionId, ContentAlignment.Align40);
				dataTag.Write(_onlineDevice.SessionId);

				// Send block number
				dataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagNrReceivedBlocks, ContentAlignment.Align40);
				dataTag.Write((UInt32)_usBlockId);

				// send Mode								
				dataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagCommand, ContentAlignment.Align40);
				dataTag.Write(_stCommand, System.Text.Encoding.ASCII);
				dataTag.AlignWithFillByte(0);

				if (_stArgs != null && _stArgs != String.Empty)
				{
					dataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagArgs, ContentAlignment.Align42);
					dataTag.Write(_stArgs, System.Text.Encoding.ASCII);
					dataTag.AlignWithFillByte(0);
				}

				_onlineDevice.ExecuteService(oASyncWriter);

				_usBlockId = 0;	// Set block ID to 0, means finished execution
			}
			catch 
			{				
			}
		}

		/// <summary>
		/// A stored exception is thrown before any waiting. Otherwise this blocks until Complete,
		/// then disposes the handler, so a second call on the same handler fails in Validate.
		/// </summary>
		public String EndExecuteShellCommand(IAsyncResult result)
		{
			if (result == null)
			{
				throw new ArgumentNullException(String.Format("result==null"));
			}

			PLCShellServiceAsyncHandler handler = result as PLCShellServiceAsyncHandler;
			if (handler == null)
			{
				throw new ArgumentException(String.Format("result"));
			}

			if(handler.Exception !=null)
			{
				throw handler.Exception;
			}

			handler.Validate();
			handler.AsyncWaitHandle.WaitOne();
			handler.Dispose();

			_usBlockId = 0; //just in case that between the last communication reordering was 
							// suddenly erased --> but then we don't have 
							// to echo this back to the device - but just to be sure...

			return handler.Reply;
		}

		/// <summary>
		/// Handles one reply: collects text from Ack/End subtags, then completes on error, cancel
		/// or End, or requests the next block.
		/// </summary>
		private void CBExecuteShellCommand(IAsyncResult asRes)
		{
			PLCShellServiceAsyncHandler handler = asRes.AsyncState as PLCShellServiceAsyncHandler;
			Boolean bFinished = false;

			try
			{
				IServiceReader response = _onlineDevice.EndExecuteService(asRes);

				foreach (IServiceTagReader tag in response)
				{
					if (tag.TagId == PLCShellTagIds.PlcShellCommandAck ||
						tag.TagId == PLCShellTagIds.PlcShellCommandEnd)
					{
						foreach (IServiceTagReader subtag in tag)
						{
							switch (subtag.TagId)
							{
								case PLCShellTagIds.TagReply:
									handler.Reply	+= subtag.ReadString(System.Text.Encoding.ASCII);
									handler.Reply	+= Environment.NewLine;

									// Every TagReply subtag counts as one received block. The
									// UInt16 wraps to 0 after 65535.
									_usBlockId++;
									break;

								default:
									// Unknown subtags are read and discarded so that iteration can
									// continue.
									subtag.ReadBytes();
									break;
							}
						}

						if (tag.TagId == PLCShellTagIds.PlcShellCommandEnd) 
						{//this is the end of session
								bFinished = true;
						}
					}
					else if (tag.TagId == 65407)
					{
						UInt16 error = tag.ReadUShort();
						// Codes 769 and 770 map to the unknown-service message, any other to the failed one.
						handler.Exception = new System.Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), error == 770 || error == 769 ? "PlcShellErr_UnknownService" : "PlcShellErr_ExecuteCommandFailed"));
						handler.Complete();
						return;
					}
					else 
					{
						handler.Exception = new System.Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PlcShellErr_ExecuteCommandFailed"));
						handler.Complete();
						return;
					}
				}
			}
			catch (Exception e)
			{
				handler.Exception	= e;
				handler.Complete();
				return;
			}	

			// Cancel is only seen after a reply has been processed, so it takes effect at the next
			// reply.
			if(handler.Cancel == true)
			{
				handler.Exception = new System.Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PlcShellErr_CommandCanceled"));
				handler.Complete();
				return;
			}

			if(bFinished == true)
			{
				handler.Complete();
				return;
			}

			// Init ASync Service
			ITaggedServiceWriter oASyncWriter = null;
			IDataNodeWriter oDataTag	= null;
			IAsyncResult oASyncResult	= null;

			// Next request: same command and args, now carrying the updated block count.
			try
			{					
				oASyncWriter = _onlineDevice.CreateService(17L, 1);
				// send Session ID
				oDataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagSessionId, ContentAlignment.Align40);
				oDataTag.Write(_onlineDevice.SessionId);
				// Send block number
				oDataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagNrReceivedBlocks, ContentAlignment.Align40);
				oDataTag.Write((UInt32)_usBlockId);
				oDataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagCommand, ContentAlignment.Align42);
				oDataTag.Write(_stCommand, System.Text.Encoding.ASCII);
				oDataTag.AlignWithFillByte(0);
				if (_stArgs != null && _stArgs != String.Empty)
				{
					oDataTag = oASyncWriter.AddDataTag(PLCShellTagIds.TagArgs, ContentAlignment.Align42);
					oDataTag.Write(_stArgs, System.Text.Encoding.ASCII);
					oDataTag.AlignWithFillByte(0);
				}
				oASyncResult = _onlineDevice.BeginExecuteService(oASyncWriter, new AsyncCallback(CBExecuteShellCommand), handler);
				if (oASyncResult.CompletedSynchronously)
				{
					CBExecuteShellCommand(oASyncResult);
				}
			}
			catch
			{
				// This sets Exception without completing; EndExecuteShellCommand checks Exception
				// first.
				handler.Exception = new System.Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PlcShellErr_ExecuteCommandFailed"));
			}
			if(!handler.IsCompleted)
			{
				handler.ResetCompletedSynchronously();
			}
		}
		#endregion

		#region Handler
		/// <summary>
		/// This class implements a system.iasyncobject for asynchronous services to the device, as defined in .NET
		/// </summary>
		public class PLCShellServiceAsyncHandler : System.IAsyncResult
		{
			/// <summary>
			/// The event starts unsignaled and is set only by Complete.
			/// </summary>
			public PLCShellServiceAsyncHandler(AsyncCallback callback, Object state)
			{
				_callback	= callback;
				_state		= state;
				_waitHandle = new ManualResetEvent(false);
			}

			UInt32 _ulHandle;
			public UInt32 Handle
			{
				get { return _ulHandle; }
				set { _ulHandle = value; }
			}

			Exception _ex;
			public Exception Exception
			{
				get { return _ex; }
				set { _ex = value; }
			}

			public String _stReply =null;
			public String Reply
			{
				get { return _stReply; }
				set { _stReply = value; }
			}
			
			private bool _bCancel;
			public bool Cancel
			{
				get { return _bCancel; }
				set { _bCancel = value; }
			}

			/// <summary>
			/// Informs anyone who is waiting for the communication reply that it has happened.
			/// To the outside world the asynchronous operation will appear as completed at this point
			/// </summary>
			public void Complete()
			{
				// Signals before calling back, so a callback that calls EndExecuteShellCommand
				// does not block. The callback is skipped while CompletedSynchronously is still
				// true, and exceptions from it are swallowed.
				try
				{
					// first: we have to signal that the response is here. ("the message has arrived")
					_waitHandle.Set();

					// second: call the OperationCompleted delegate
					if (_callback != null && !_bCompletedSynchronously)
					{
						_callback(this);
					}
				}
				catch { }
			}

			/// <summary>
			/// Closes the event and nulls it, after which Validate throws. The guard makes a repeat
			/// call do nothing.
			/// </summary>
			public void Dispose()
			{
				if (_waitHandle != null)
				{
					_waitHandle.Close();
					_waitHandle = null;
					_state = null;
					_callback = null;
				}
			}

			public void Validate()
			{
				if (_waitHandle == null)
				{
					throw new InvalidOperationException();
				}
			}

			/// <summary>
			/// override the element of CompletedSynchronously, because we must be able to reset it, 
			/// for wb the calling code initially needs to know whether the operation has finished,
			/// which then it will have. In all other cases the operation will go on until cb is called
			/// </summary>
			public void ResetCompletedSynchronously()
			{
				_bCompletedSynchronously = false;
			}

			#region Implementation of IAsyncObject
			Object _state;
			public System.Object AsyncState
			{
				get { return _state; }
			}

			ManualResetEvent _waitHandle;       // will fire when the asynchronous operation ended
			public System.Threading.ManualResetEvent AsyncWaitHandle
			{
				get { return _waitHandle; }
			}

			WaitHandle System.IAsyncResult.AsyncWaitHandle
			{
				get { return this.AsyncWaitHandle; }
			}
			
			/// <summary>
			/// Starts true. The code that starts each request clears it once that request returns
			/// still pending.
			/// </summary>
			bool _bCompletedSynchronously = true;
			public bool CompletedSynchronously
			{
				get { return _bCompletedSynchronously; }
			}

			public bool IsCompleted
			{
				// Zero-timeout poll of the event; it does not block.
				get { return _waitHandle.WaitOne(0, false); }
			}

			AsyncCallback _callback;

			#endregion
		}
		#endregion
	}
}
