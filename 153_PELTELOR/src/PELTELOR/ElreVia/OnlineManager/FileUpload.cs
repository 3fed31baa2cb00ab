/*
 * Moves a runtime file's content from an online device into a local stream through a chain of
 * asynchronous service calls, resuming or overwriting as the stored data allows. BeginUpload names
 * the file, CBBeginUpload compares the device's answer with the stream and opens or continues a
 * session, CBExcecuteStart requests the first chunk, CBExecuteUpload writes each chunk and asks
 * for the next, and CBExecuteEnd checks the final size and CRC. Every step shares _dfi, the stream
 * and one UploadAsyncHandler, whose Complete ends the chain. EndUpload waits for that and rethrows
 * any stored exception.
 */
using PELTELOR.ElreVia.Core.Online;
using System.IO;
using PELTELOR.ElreVia.Core;
using System;
using System.Text;

namespace PELTELOR.ElreVia.OnlineManager
{
	public class FileUpload : IFileUpload3
	{
		private Stream _file;
		private string _stRuntimeFileName;
		private IOnlineDevice2 _device;
		/// <summary>
		/// Entry details reported by the device (name, CRC, size, session id). Each callback writes
		/// them and the next request reads them.
		/// </summary>
		private FileInfo _dfi;
		/// <summary>
		/// EndUpload deletes the file at this path when the transfer fails, so set it through
		/// SetHostPath before ending.
		/// </summary>
		private string _sHostPath;
		
		public FileUpload(Stream file, string stRuntimeFileName, IOnlineDevice2 onlineDevice)
		{
			_device = onlineDevice;
			_file = file;
			_stRuntimeFileName = stRuntimeFileName;
			_dfi = new FileInfo();
		}

		public void SetHostPath(string sHostPath)
		{
			_sHostPath = sHostPath;
		}
		
		/// <summary>
		/// Reads the handler returned by BeginUpload. Invalid and Started both report Started with
		/// nothing sent. The total is the handler's Size, which the callbacks fill from the
		/// device's answers.
		/// </summary>
		public void GetProgress(IAsyncResult asRes, out UploadProgress state, out long lBytesSent, out long lBytesTotal)
		{
			UploadAsyncHandler hdlr = (UploadAsyncHandler)asRes;
			state = UploadProgress.Invalid;
			lBytesSent = 0;
			lBytesTotal = (long)hdlr.Size;
			switch (hdlr.Progress)
			{
				case UploadProgress.Invalid:
				case UploadProgress.Started:
					state = UploadProgress.Started;
					lBytesSent = 0;					
					break;
				case UploadProgress.Sending:
					state = UploadProgress.Sending;
					int stateService;
					int nMsgCount;
					byte flags;
					int progressMsg;
					// While sending, asks the device for the status of the chunk request stored in
					// UploadAsyncResult, so the count can include part of the chunk in flight.
					_device.GetServiceStatus(hdlr.UploadAsyncResult, out stateService, out flags, out nMsgCount, out progressMsg);
					switch (stateService)
					{
						case 32:					
							lBytesSent = (long)hdlr.Position;
							break;
						// Adds the share of the last chunk given by the message counts. For
						// example, Position 4096, Bytes 1024, nMsgCount 1 and progressMsg 4 give
						// 4096 + 256 = 4352.
						case 16:						
							lBytesSent = (long)hdlr.Position + ((long)hdlr.Bytes * nMsgCount / progressMsg);
							break;
						// These statuses count the last chunk as fully sent. A status not listed
						// leaves lBytesSent at 0.
						case 0:
						case 17:
						case 33:					
						case 34:
						case 4096:						
							lBytesSent = (long)hdlr.Position + hdlr.Bytes;
							break;
					}
					break;
				case UploadProgress.Completed:
					state = UploadProgress.Completed;
					lBytesSent = (long)hdlr.Size;			
					break;
				default:
					lBytesSent = 0;
					break;
			}
		}
		
		/// <summary>
		/// Builds the first request: tag 1 holds the runtime file name, tag 2 holds the local CRC
		/// and length only when the stream has data, and tag 16 holds 2. The returned handler is
		/// the IAsyncResult that GetProgress, CancelUpload and EndUpload expect.
		/// </summary>
		public IAsyncResult BeginUpload(bool _bforceOverride, AsyncCallback callback, object state)
		{
			UploadAsyncHandler hdlr = new UploadAsyncHandler(callback, state);
			IAsyncResult asWriteFile = null;
			try
			{             
				//RuntimeFile : Write
				ITaggedServiceWriter sw = _device.CreateService(8, 1);
				IDataNodeWriter nw = sw.AddDataTag(1, ContentAlignment.Align40);
				nw.Write(_stRuntimeFileName, System.Text.Encoding.Default);
				nw.AlignWithFillByte(0);
				if (_file.Length > 0) 
				{
					nw = sw.AddDataTag(2, ContentAlignment.Align40);
					// BuildCRCSum reads from position 0, so this hashes all of the existing local
					// content.
					nw.Write(BuildCRCSum((ulong)_file.Length));
					nw.Write((uint)_file.Length);
				}
				nw = sw.AddDataTag(16, ContentAlignment.Align40);
				nw.Write(2);
				//GetFileInfo
				hdlr.Progress = UploadProgress.Invalid;
				if (!hdlr.Cancel)
					asWriteFile = _device.BeginExecuteService(sw, new AsyncCallback(CBBeginUpload), hdlr);
				else
				{
					hdlr.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UploadCancel"));
					hdlr.Complete();
				}
				// When the device reports a synchronous completion, the chain runs CBBeginUpload
				// directly. Each later request repeats this pattern.
				if (asWriteFile.CompletedSynchronously)
					CBBeginUpload(asWriteFile);
			} 
			catch (Exception ex) 
			{
				// A failure while building or sending is stored on the handler, which is then
				// marked synchronous and signalled, so EndUpload rethrows it.
				hdlr.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GetFileInfoFailed") + " " + ex.Message);
				hdlr.SetCompletedSynchronously = true;
				hdlr.Complete();
			}
			return hdlr;
		}
		
		/// <summary>
		/// Blocks until the chain signals the handler, disposes it and rethrows any stored
		/// exception. Validate throws once the handler is disposed, so a second call with the same
		/// result fails. On any failure the host path file is deleted before rethrowing.
		/// </summary>
		public void EndUpload(IAsyncResult result) 
		{
			try
			{
				if (result == null) 
					throw new System.ArgumentNullException(String.Format("AsyncResult == null", new object[0]));
				UploadAsyncHandler ar = (result as UploadAsyncHandler);
				if (ar == null) 
				{
					throw new System.ArgumentException(String.Format("IAsyncResult == null)", new object[0]));
				}
				ar.Validate();
				ar.AsyncWaitHandle.WaitOne();
				ar.Dispose();
				if (ar.Exception != null) 
				{
					throw ar.Exception;
				}
			}
			catch (Exception ex) 
			{
				File.Delete(_sHostPath);
				throw ex;
			}
		}
		
		/// <summary>
		/// Parses the reply to the first request. Every top-level tag must be 129, whose items give
		/// the stored name, CRC, size and an error code. Any other tag ends the transfer with
		/// CommunicationError.
		/// </summary>
		private void CBBeginUpload(IAsyncResult writeFileResult)
		{
			UploadAsyncHandler handlerUpload = (writeFileResult.AsyncState as UploadAsyncHandler);
			IDataNodeWriter nw;
			ITaggedServiceWriter sw;
			int usError = 0;
			try
			{
				IServiceReader sr = _device.EndExecuteService(writeFileResult);
				foreach (IServiceTagReader tr in sr)	
				{
					if (tr.TagId == 129)
					{
						foreach(IServiceTagReader itemTR in tr)
						{
							switch (itemTR.TagId)
							{
								case 1:
									_dfi.Name = itemTR.ReadString(System.Text.Encoding.Default);
									break;
								case 2:
									_dfi.CRCCheckSum = itemTR.ReadUInt();
									_dfi.Size = itemTR.ReadUInt();
									handlerUpload.Size = _dfi.Size;
									break;
								case 8:
									usError = itemTR.ReadUShort();
									break;
								default:
									itemTR.ReadBytes();
									break;
							}
						}
					} 
					else
					{
						handlerUpload.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
						handlerUpload.Complete();
						usError = 14;
						return;
					}
				}
				if (handlerUpload.Cancel)
				{
					handlerUpload.Exception = new Exception("Upload has been canceled");
					handlerUpload.Complete();
				}
				else
				{
					if (usError == 0)	//no error
					{
						// The device must report a non-zero size, a non-zero CRC and a non-empty
						// name; otherwise the file counts as not valid.
						if(_dfi.Size != 0 && _dfi.CRCCheckSum != 0 && _dfi.Name.Length != 0)
						{
							// Identical means the size equals the local length and the CRC matches
							// the local content. The handler then completes without any further
							// request.
							handlerUpload.Identical = ((long)_dfi.Size == _file.Length && _dfi.CRCCheckSum == BuildCRCSum((ulong)_file.Length));
							if (!handlerUpload.Identical)
							{
								uint CRCSum = BuildCRCSum((ulong)_file.Length);
								// If the device's CRC matches the local content but the sizes
								// differ, service 6 continues and resends the local CRC and
								// length. Otherwise service 5 starts from scratch.
								handlerUpload.Continue = _file.Length > 0 && CRCSum == _dfi.CRCCheckSum; //file exists and has identical crc sum that can be continued
																
								if (handlerUpload.Continue)
									sw = _device.CreateService(8, 6);	//continue runtime file
								else
									sw = _device.CreateService(8, 5); //create runtime file

								nw = sw.AddDataTag(1, ContentAlignment.Align40);
								nw.Write(_stRuntimeFileName, System.Text.Encoding.Default);
								nw.AlignWithFillByte(0);
								nw = sw.AddDataTag(2, ContentAlignment.Align40);
								PromptResult res = PromptResult.Yes;
								
								if (handlerUpload.Continue)
								{
									nw.Write(BuildCRCSum((ulong)_file.Length));
									nw.Write((uint)_file.Length);
								} 
								else
								{								
									// A non-empty stream that cannot be continued is discarded
									// only after the user confirms the override prompt. Answering
									// No completes the handler with no exception.
									if (_file.Length > 0)
									{
										string sResult = string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OverrideFile"), _dfi.Name);
										res = PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Prompt(sResult, PromptChoice.YesNo, PromptResult.Yes);
									}
									if (res == PromptResult.Yes)
									{
										try
										{
											// Truncation failures are swallowed, and the request
											// still announces a zero CRC and zero length.
											if (_file.Length > 0 && _file.CanWrite && _file.CanSeek)
												_file.SetLength(0);
										}
										catch{}
										nw.Write((uint)0);
										nw.Write((uint)0);
									} 
								}
								if (res == PromptResult.Yes)
								{
									IAsyncResult asExecStart = _device.BeginExecuteService(sw, new AsyncCallback(CBExcecuteStart), handlerUpload);
									if (asExecStart.CompletedSynchronously)
										CBExcecuteStart(asExecStart);
								}
								else
								{
									handlerUpload.Complete();
								}
							}
							else 
							{
								handlerUpload.Complete();
							}
						} 
						else
						{
							handlerUpload.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotValid"));
							handlerUpload.Complete();
						}
					} 
					else
					{
						handlerUpload.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotValid"));
						handlerUpload.Complete();
					}	
				}
			} 
			catch (Exception e) 
			{
				handlerUpload.Exception = e;
				handlerUpload.Complete();
			}
		}
		
		/// <summary>
		/// Parses the reply to the create or continue request from tag 132: name, CRC, size, the
		/// session id carried by every later request, and an error code.
		/// </summary>
		private void CBExcecuteStart(IAsyncResult result)
		{
			int nError = 0;
			UploadAsyncHandler handler = result.AsyncState as UploadAsyncHandler;			
			try
			{
				IServiceReader readerService = _device.EndExecuteService(result);
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 132)
					{
						foreach(IServiceTagReader itemTR in tagReader)
						{
							switch (itemTR.TagId)
							{
								case 1:
									_dfi.Name = itemTR.ReadString(System.Text.Encoding.Default);
									break;
								case 2:
									uint sumCC = itemTR.ReadUInt();	//crc of file which has been transmitted before or 0
									// A CRC already known from the first reply is kept. The
									// device's value is taken only when none was stored.
									if (_dfi.CRCCheckSum == 0)
										_dfi.CRCCheckSum = sumCC;//crc of file which has been transmitted before or 0
									_dfi.Size = itemTR.ReadUInt();
									break;
								case 3:
									_dfi.SessionID = itemTR.ReadUInt();
									break;
								case 8:
									nError = itemTR.ReadUShort();
									break;
								default:
									itemTR.ReadBytes();
									break;
							}
						}
					} 
					else
					{
						handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
						handler.Complete();
						nError = 14;
						return;
					}
				}
				if (handler.Cancel)
				{
					handler.Exception = new Exception("Upload has been canceled");
					handler.Complete();
				}
				else
				{
					if (nError == 0)
					{
						//BeginUpload
						IAsyncResult ar = null;
						// The first chunk request carries the session id and a zero. Progress
						// switches to Sending, and the pending request is kept in
						// UploadAsyncResult for GetProgress.
						uint bytes = 0;
						try
						{
							ITaggedServiceWriter sw = _device.CreateService(8, 7);
							IDataNodeWriter nw = sw.AddDataTag(5, ContentAlignment.Align40);
							nw.Write((uint)_dfi.SessionID);
							nw.Write((uint)bytes);  // Speicherfortschritt
							handler.Progress = UploadProgress.Sending;
							ar = _device.BeginExecuteService(sw, new AsyncCallback(CBExecuteUpload), handler);
							handler.UploadAsyncResult = ar;
							if (ar.CompletedSynchronously)
                                CBExecuteUpload(ar);
						} 
						catch (Exception e)
						{
							handler.Exception = e;
                            handler.Complete();
						}
					} 
					else 
					{
                        string err = "";
                        // Maps the device's error code to a resource message. Codes not listed
                        // fall back to FileTransferError.
                        switch (nError)
                        {
                            case 1:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                                break;
                            case 14:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                                break;
                            case 2048:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                                break;
                            case 2049:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                                break;
                            case 18:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                                break;
                            case 13:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                                break;
                            default:
                                err = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileTransferError");
                                break;
                        }
                        handler.Exception = new Exception(err);
						handler.Complete();
					}
				}
			} 
			catch (Exception ex)
			{
				handler.Exception = ex;
				handler.Complete();
			}
		}

		/// <summary>
		/// Handles the reply to the closing request. A non-zero status in tag 7 becomes a size, CRC
		/// or general transfer error, and tag 2 updates the stored CRC and size.
		/// </summary>
		private void CBExecuteEnd(IAsyncResult result)
		{
			IServiceReader readerService;
			UploadAsyncHandler handler = result.AsyncState as UploadAsyncHandler;
			try
			{
				readerService = _device.EndExecuteService(result);
				ushort status;
				foreach (IServiceTagReader tagReader in readerService)
				{
					if(tagReader.TagId == 7)
					{
						status = tagReader.ReadUShort();
						if (status != 0)
						{
							if (status == 2048)
								handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError"));
							else
								if (status == 2049)
									handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError"));
								else
									handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileTransferError"));
						}
					} 
					else
						if (tagReader.TagId == 2)
					{
						_dfi.CRCCheckSum = tagReader.ReadUInt();
						_dfi.Size = tagReader.ReadUInt();
					}
					if (handler.Cancel)
					{
						handler.Exception = new Exception("Upload has been canceled");
						handler.Complete();
						return;
					}
				}
				// Compares the device's size and CRC with the whole local stream. A mismatch sets
				// FileCRCError, replacing any status error, and the handler completes either way.
				if ((long)_dfi.Size != _file.Length || _dfi.CRCCheckSum != BuildCRCSum((ulong)_file.Length))
				{
					handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError"));
				}
				handler.Complete();
			} 
			catch (Exception ex)
			{
				handler.Exception = ex;
				handler.Complete();
			}
		}

		/// <summary>
		/// Handles one chunk reply. Tag 5 or 7 carries data and tag 6 the byte count to write; tag
		/// 7 marks the last chunk, and any other tag stores an error and also ends the chunk loop.
		/// </summary>
		private void CBExecuteUpload(IAsyncResult result)
		{
			uint uiBytes = 0;
			bool bError = false;
			byte[] byRead = new byte[1];
			uint uiCount = 0;
			UploadAsyncHandler handler = result.AsyncState as UploadAsyncHandler;
			IDataNodeWriter nw;
			ITaggedServiceWriter sw;
			IAsyncResult ar = null;
			
			try
			{
				handler.Size = _dfi.Size;
				IServiceReader readerService = _device.EndExecuteService(result);
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 5 || tagReader.TagId == 7)
					{
						byRead = tagReader.ReadBytes();
						if (tagReader.TagId == 7)
							bError = true;
					} 
					else
						if (tagReader.TagId == 6)
					{
						uiCount = tagReader.ReadUInt();
					} 
					else 
					{
						bError = true;
						if (tagReader.TagId == 8)
							handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileTransferError"));
						else	
							handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongAnswer"));
					}
				}
				if (handler.Cancel)
				{
					handler.Exception = new Exception("Upload has been canceled");
					handler.Complete();
				}
				else
				{
					handler.Bytes = uiCount;
					// Only uiCount bytes of the buffer are written; without tag 6 nothing is.
					// Writes go to the current position, which BuildCRCSum leaves at the end of
					// the hashed content, so continued data is appended.
					_file.Write(byRead, 0, (int)uiCount);
					handler.Position = (ulong)_file.Position;
					// Without that flag, another chunk is requested with the same session id.
					// Otherwise service 8 closes the session with the name and the CRC and size
					// last reported, and CBExecuteEnd finishes.
					if (!bError)//EOF
					{
					
						sw = _device.CreateService(8, 7);
						nw = sw.AddDataTag(5, ContentAlignment.Align40);
						nw.Write((uint)_dfi.SessionID);
						nw.Write((uint)uiBytes);  // Speicherfortschritt

						ar = _device.BeginExecuteService(sw, new AsyncCallback(CBExecuteUpload), handler);
						if (ar.CompletedSynchronously)
							CBExecuteUpload(ar);
					} 
					else
					{
						sw = _device.CreateService(8, 8);
						nw = sw.AddDataTag(7, ContentAlignment.Align40);
						nw.Write((uint)_dfi.SessionID);
						nw.Write(_stRuntimeFileName, System.Text.Encoding.Default);
						nw.AlignWithFillByte(0);
						nw = sw.AddDataTag(2, ContentAlignment.Align40);
						nw.Write((uint)_dfi.CRCCheckSum);
						nw.Write(_dfi.Size);
						
						ar = _device.BeginExecuteService(sw, new AsyncCallback(CBExecuteEnd), handler);
						if (ar.CompletedSynchronously)
							CBExecuteEnd(ar);		
					}
				}
			} 
			catch
			{
				// Any exception here, including a failed write, replaces the handler's exception
				// with DownloadFailed.
				handler.Exception = new Exception(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DownloadFailed"));
                handler.Complete();
			}
		}
		
		/// <summary>
		/// Computes the CRC of the first ulSize bytes from position 0 in 256-byte blocks, finished
		/// with the remainder. For example, 600 bytes gives two full blocks and an 88-byte tail. It
		/// moves the stream position, which later writes depend on.
		/// </summary>
		private uint BuildCRCSum(ulong ulSize)
		{
			CRCSum cc = new CRCSum();
			uint CRC32;
			int MAX_BUFFER_SIZE = 256;
			byte[] buffer;
			buffer = new byte[MAX_BUFFER_SIZE]; //Max Size of Buffer
			
			int cur = (int)(ulSize / (ulong)MAX_BUFFER_SIZE); //count blocks of MAX_BUFFER_SIZE
			int rest = (int)ulSize % MAX_BUFFER_SIZE; //"rest"
			_file.Position = 0;
			int i;
			for (i = 0; i < cur; i++)
			{
				_file.Read(buffer, 0, MAX_BUFFER_SIZE);
				cc.CRC32Update(buffer, MAX_BUFFER_SIZE);
			}
			
			_file.Read(buffer, 0, rest);
			CRC32 = cc.CRC32Finish(buffer, rest);
			return CRC32;
		}
		
		/// <summary>
		/// Marks the handler cancelled so each callback stops at its next check. It then sends
		/// service 9 with the session id and name synchronously, and completes the handler if it is
		/// not yet signalled. Exceptions are swallowed, so cancelling never throws.
		/// </summary>
		public void CancelUpload(IAsyncResult result)
		{
			try{
			UploadAsyncHandler ar = (UploadAsyncHandler)result;
			IDataNodeWriter nw;
			ITaggedServiceWriter sw = _device.CreateService(8, 9);
			UploadAsyncHandler handler = (result as UploadAsyncHandler);
			handler.Cancel = true;
			nw = sw.AddDataTag(7, ContentAlignment.Align40);
			nw.Write((uint)_dfi.SessionID);
			nw.Write(_stRuntimeFileName, System.Text.Encoding.Default);
			nw.AlignWithFillByte(0);
			
			_device.ExecuteService(sw);
			if (!ar.IsCompleted)
			{
				ar.Complete();
			}
            }
            catch
            {}
		}

		/// <summary>
		/// IAsyncResult shared by every step of one transfer. It carries the cancel flag, progress
		/// state, position, last chunk size, total size, comparison results and stored exception,
		/// and is signalled through a ManualResetEvent that starts unset.
		/// </summary>
		class UploadAsyncHandler : IAsyncResult
		{
			private AsyncCallback _callback;
			private object _state;
			private bool _bCompletedSynchronously;
			private Exception _ex;
			private bool _bIdentical;
			private bool _bContinue;
			private bool _bCancel;
			private ulong _ulPosition;
			private uint _uiBytes;
			private ulong _ulSize;
			IAsyncResult _asResultUpload;
			System.Threading.ManualResetEvent _waitHandle;
			UploadProgress _progress;

			public UploadAsyncHandler(AsyncCallback callback, object state)
			{
				_callback = callback;
				_state = state;
				_waitHandle = new System.Threading.ManualResetEvent(false);
			}

			public bool Cancel
			{
				get { return _bCancel; }
				set { _bCancel = value; }
			}
			
			public ulong Position
			{
				get { return _ulPosition; }
				set { _ulPosition = value; }
			}

			public UploadProgress Progress
			{
				get { return _progress; }
				set { _progress = value; }
			}

			public IAsyncResult UploadAsyncResult
			{
				get { return _asResultUpload; }
				set { _asResultUpload = value; }
			}

			public ulong Size
			{
				get { return _ulSize; }
                set {
                        _ulSize = value;
                    }
			}

			public uint Bytes
			{
				get { return _uiBytes; }
				set { _uiBytes = value; }
			}

			public ulong RemainingBytes
			{
				get { return _ulSize - _ulPosition; }
			}

			public bool Identical
			{
				get { return _bIdentical; }
				set { _bIdentical = value;  }
			}

			public bool Continue
			{
				get { return _bContinue; }
				set { _bContinue = value;  }
			}

			public Exception Exception
			{
				get { return _ex; }
				set { _ex = value; }
			}

			/// <summary>
			/// Also signals the wait handle, so setting this marks the operation done without
			/// invoking the callback.
			/// </summary>
			public bool SetCompletedSynchronously
			{
				set 
				{
					_waitHandle.Set();
					_bCompletedSynchronously = value;
				}
			}

			/// <summary>
			/// Sets the event before invoking the callback, so a callback that calls EndUpload does
			/// not block. Callback exceptions are swallowed, and each call invokes the callback
			/// again.
			/// </summary>
			public void Complete()
			{
				try
				{
					_waitHandle.Set();
					if (_callback != null)
						_callback(this);
				} 
				catch 
				{
				}
			}

			/// <summary>
			/// After Dispose the wait handle is gone, so Validate throws and IsCompleted cannot be
			/// queried.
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
					throw new System.InvalidOperationException();
			}

			#region IAsyncResult
			public object AsyncState
			{
				get { return _state; }
			}

			#endregion

			#region IAsyncResult Members

			public bool CompletedSynchronously
			{
				get { return _bCompletedSynchronously; }
			}

			#endregion

			public System.Threading.ManualResetEvent AsyncWaitHandle
			{
				get { return _waitHandle; }
			}

			#region IAsyncResult Members

			System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle
			{
				get { return this.AsyncWaitHandle; }
			}

			#endregion

			#region IAsyncResult Members


			public bool IsCompleted
			{
				// Polls the event with a zero timeout, so it never blocks.
				get { return _waitHandle.WaitOne(0, false); }
			}

			#endregion
		}
    }
}
