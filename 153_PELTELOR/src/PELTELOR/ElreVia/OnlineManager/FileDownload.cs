/*
 * Uploads a local stream to a named file on an online device through a chain of asynchronous
 * tagged service calls, exposed through the Begin/End pattern. BeginDownload asks the device about
 * the target file. CBExecuteDownloadData then compares size and CRC to skip an identical file,
 * resume a matching prefix or start over, and CBExecuteStartDownload obtains a session ID.
 * SendNextBytes and CBExecuteDownload then alternate, sending one chunk per request until the
 * stream is used up, and CBEnd closes the transfer. A single DownloadAsyncHandler travels as the
 * async state through every step, carrying position, chunk length, the cancel flag and the first
 * error, and its wait handle is signaled when the chain stops. EndDownload waits on that handle
 * and rethrows the stored error, while GetProgress and CancelDownload may be called meanwhile.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.OnlineManager
{
    public class FileDownload : IFileDownload2
    {
		/// <summary>
		/// Completion object returned by BeginDownload and passed as async state to each device
		/// call of one download. It is signaled through Complete or SetCompletedSynchronously, and
		/// after Dispose IsCompleted reports true while Validate throws.
		/// </summary>
		private class DownloadAsyncHandler : IAsyncResult
		{
			private AsyncCallback       _callback;
			private object				_state;
			private bool				_bCompletedSynchronously;
			private Exception			_ex;
            private bool                _bIdentical;
            private bool                _bContinue;
            private bool                _bCancel;
            /// <summary>
            /// Bytes the device has acknowledged. It starts at the resume offset and grows by Bytes
            /// only after a successful PutData reply.
            /// </summary>
            private ulong               _ulPosition;
            /// <summary>
            /// Length of the chunk currently in flight, set by SendNextBytes.
            /// </summary>
            private uint                _uiBytes;
            /// <summary>
            /// Total length of the local stream, set once the device has accepted the start
            /// request; zero before that.
            /// </summary>
            private ulong               _ulSize;
			/// <summary>
			/// Async result of the PutData call in flight, which GetProgress queries for partial
			/// status.
			/// </summary>
			private IAsyncResult		_asResultDownload;

			private ManualResetEvent	_waitHandle;
			private DownloadProgress    _progress;

            public DownloadProgress     Progress { get { return _progress;} set { _progress = value;} }
			public					    DownloadAsyncHandler(AsyncCallback callback, object state)
			{
				_callback           = callback;
				_state		        = state;
				_waitHandle         = new ManualResetEvent(false);
			}
			public IAsyncResult			DownloadAsyncResult { get { return _asResultDownload; } set { _asResultDownload = value; } }
			public bool					Cancel              { get { return _bCancel; } set { _bCancel = value; } }
			public ulong				Size                { get { return _ulSize; } set { _ulSize = value; } }
			public uint				    Bytes               { get { return _uiBytes; } set { _uiBytes = value; } }
			/// <summary>
			/// Bytes still to send. SendNextBytes caps each chunk by it, and CBExecuteDownload
			/// stops the loop when it reaches zero. Example: Size 5000 and Position 3000 give 2000.
			/// </summary>
			public ulong				RemainingBytes      { get { return _ulSize - _ulPosition; } }
            public bool				    Identical           { get { return _bIdentical; } set { _bIdentical = value; } }
            public ulong                Position            { get { return _ulPosition; } set { _ulPosition = value; } }
            public bool				    Continue            { get { return _bContinue; } set { _bContinue = value; } }
			/// <summary>
			/// Only the first error sticks: later assignments are ignored while one is stored, so
			/// the earliest failure is what EndDownload throws. For example, a reply error set in
			/// CBEnd wins over the DownloadCancel set after it.
			/// </summary>
			public Exception			Exception
			{
				get { return _ex; }
				set
				{
					if(_ex == null)
						_ex = value;
				}
			}
            /// <summary>
            /// Signals completion without invoking the callback. BeginDownload uses it when the
            /// first request cannot even be sent, so the caller sees CompletedSynchronously true
            /// and a signaled handle.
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
			/// Signals the wait handle before running the callback, so a callback that calls
			/// EndDownload does not block. Any exception thrown by the callback is swallowed.
			/// </summary>
			public void Complete()
			{
				try
				{
                    _waitHandle.Set();
					if(_callback != null)
						_callback(this);
				}
				catch
				{
				}
			}
			/// <summary>
			/// Releases the wait handle. Afterwards IsCompleted reports true and Validate throws,
			/// so a second EndDownload on a handler without a stored error gets
			/// InvalidOperationException.
			/// </summary>
			public void Dispose()
			{
				if(_waitHandle != null)
				{
					_waitHandle.Close();
					_waitHandle = null;
					_state		= null;
					_callback	= null;
				}
			}
			public void Validate()
			{
				if(_waitHandle == null)
					throw new  InvalidOperationException();   
			}
			#region IAsyncResult Members
			public object				AsyncState
			{
				get {return _state;}
			}
			public bool					CompletedSynchronously
			{
				get { return _bCompletedSynchronously; }
			}
			public ManualResetEvent     AsyncWaitHandle
			{
				get { return _waitHandle; }
			}
			WaitHandle					IAsyncResult.AsyncWaitHandle
			{
				get { return AsyncWaitHandle; }
			}
			public bool					IsCompleted 
			{
				// True once the handle is signaled or after Dispose; the zero timeout makes this a
				// non-blocking poll.
				get { return _waitHandle == null || _waitHandle.WaitOne(0, false); }
			}
			#endregion
		}
		/// <summary>
		/// Protocol constants of the file transfer service group. IID selects the group, Invoke the
		/// service, and TagInvokeSrv the request tags; the remaining classes hold the reply tags
		/// and status codes compared with what the device returns.
		/// </summary>
		private static class CmpFileTransfer
		{
			public const long IID = 8;

			public static class Invoke
			{
				public const int GetFileInfo          = 1;
				public const int CheckAndStart        = 2;
				public const int CheckAndRestart      = 3;
				public const int PutData              = 4;
				public const int EndTransfer          = 8;
				public const int CancelTransfer       = 9;
				public const int SaveSafeFile         = 10;
				public const int GetSafeFileSignature = 11;
			}
			public static class TagInvokeSrv
			{
				public const int FileName  = 1;
				public const int FileInfo  = 2;
				public const int Data      = 5;
				public const int DataSize  = 6;
				public const int SessionID = 7;
				public const int Overwrite = 16;
			}
			public static class OUTSrvTag
			{
				public const int DataResult            = 5;
				public const int TransferAckEnd        = 7;
				public const int SrvResult             = 8;
				public const int SafeFileSignatureOut  = 9;
				public const int GetFileInfoOut        = 129;
				public const int FileTransferResultOut = 132;
			}
			public static class TagGetFileInfoOut
			{
				public const int FileName = 1;
				public const int FileInfo = 2;
				public const int Status   = 8;
			}
			public static class TagFileTransferResultOut
			{
				public const int FileName  = 1;
				public const int FileInfo  = 2;
				public const int SessionID = 3;
				public const int Status    = 8;
			}
			public static class ErrorCode
			{
				public const int NoError                 = 0;
				public const int InvalidFile             = 1;
				public const int NotImplemented          = 12;
				public const int InvalidResultPacket     = 13;
				public const int CommunicationError      = 14;
				public const int FileNotFound            = 16;
				public const int FileTransferDuplicate   = 18;
				public const int FileWriteError          = 41;
				public const int FileInfoInvalidSize     = 2048;
				public const int FileInfoInvalidCheckSum = 2049;
			}
		}
        /// <summary>
        /// Device through which every request goes; the signature methods throw
        /// DeviceNotConnectedException when it is null.
        /// </summary>
        private IOnlineDevice2 _onlineDevice = null;
        /// <summary>
        /// Local data to upload. Its Position is shared: BuildCRCSum rewinds and reads it, and
        /// SendNextBytes reads chunks from wherever it stands.
        /// </summary>
        private Stream _file = null;
		private string _stTargetFileName;
        /// <summary>
        /// Session data from the start or restart reply. Its SessionID is written into each
        /// PutData, EndTransfer and CancelTransfer request.
        /// </summary>
        private FileInfo _dfi;
		/// <summary>
		/// Handler of the latest BeginDownload. GetProgress reads this field, so starting another
		/// download on the same instance redirects progress reports.
		/// </summary>
		DownloadAsyncHandler _bdAsyncHandler;

        /// <summary>
        /// Only stores the stream, target name and device; nothing is sent until BeginDownload.
        /// </summary>
        public FileDownload(Stream file, string stTargetFileName, IOnlineDevice2 onlineDevice)
        {
            _onlineDevice = onlineDevice;
            _file = file;
            _stTargetFileName = stTargetFileName;
            _dfi = new FileInfo();
        }

        /// <summary>
        /// Reports the state, bytes sent and total for the latest download. Values come from
        /// _bdAsyncHandler, and lBytesTotal stays zero until the start reply has set Size.
        /// </summary>
        public void GetProgress(IAsyncResult asRes, out DownloadProgress state, out long lBytesSent, out long lBytesTotal)
        {
            DownloadAsyncHandler handler = (DownloadAsyncHandler)asRes;
            state = DownloadProgress.NotStarted;
            lBytesSent = 0;
            lBytesTotal = (long)_bdAsyncHandler.Size;
            switch (_bdAsyncHandler.Progress)
            {
                // Both early states are reported as PreparingTransfer with nothing sent.
                case DownloadProgress.NotStarted:
                case DownloadProgress.PreparingTransfer:
                    state = DownloadProgress.PreparingTransfer;
                    lBytesSent = 0;
                    break;

                case DownloadProgress.ReceivingData:
                {
                    int state_old, na, d;
                    byte flags;
                    state = DownloadProgress.ReceivingData;
                    // Asks the device layer for the status of the PutData request in flight. That
                    // status decides how much of the current chunk is counted.
                    _onlineDevice.GetServiceStatus(_bdAsyncHandler.DownloadAsyncResult, out state_old, out flags, out na, out d);
                    switch(state_old)
                    {
                        // For these status values the whole chunk in flight is added to the
                        // acknowledged Position.
                        case 0x0000:
                        case 0x0011:
                        case 0x0021:
                        case 0x0022:
                        case 0x1000:
                            lBytesSent = (long)_bdAsyncHandler.Position + (long)_bdAsyncHandler.Bytes;
                            break;
                        case 0x0010:
                            // The chunk is scaled by na/d, multiplying before dividing in long
                            // arithmetic. Example: Position 1000, Bytes 400, na 1 and d 4 give
                            // 1000 + 400 * 1 / 4 = 1100.
                            lBytesSent = (long)_bdAsyncHandler.Position + (long)_bdAsyncHandler.Bytes * na / d;
                            break;
                        case 0x20:
                            // Only acknowledged bytes count here. Any status not listed leaves
                            // lBytesSent at zero.
                            lBytesSent = (long)_bdAsyncHandler.Position;
                            break;
                    }
                    break;
                }
                case DownloadProgress.Ended:
                    state = DownloadProgress.Ended;
                    // Reported as soon as EndTransfer has been issued, even before its reply
                    // arrives.
                    lBytesSent = (long)_bdAsyncHandler.Size;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Starts the upload and returns the handler at once, while the remaining steps run in the
        /// device callbacks. The first request asks what the device holds under the target name, so
        /// the next step can choose between skipping, resuming and restarting.
        /// </summary>
        public IAsyncResult     BeginDownload           (bool bForceOverwrite, AsyncCallback callback, object state)
        {
           	// The new handler replaces the one GetProgress reads.
           	_bdAsyncHandler	    = new DownloadAsyncHandler(callback, state);

            IAsyncResult asResult = null;
            try
            {
                ITaggedServiceWriter asWriter = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.GetFileInfo);
				IDataNodeWriter datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileName, ContentAlignment.Align40);
                datatag.Write(_stTargetFileName, Encoding.Default);
				datatag.AlignWithFillByte((byte)0);
                // An empty stream sends no FileInfo tag, only the name and the overwrite flag.
                if(_file.Length > 0)
                {
                    datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileInfo, ContentAlignment.Align40);
                    // CRC over the whole stream; BuildCRCSum rewinds the stream and leaves it at
                    // its end.
                    datatag.Write((uint)BuildCRCSum((ulong)_file.Length));
                    datatag.Write((uint)_file.Length);
                }
				datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.Overwrite, ContentAlignment.Align40);
                datatag.Write(bForceOverwrite ? 1 : 0);
                _bdAsyncHandler.Progress = DownloadProgress.NotStarted;
                asResult = _onlineDevice.BeginExecuteService(asWriter, new AsyncCallback(CBExecuteDownloadData), _bdAsyncHandler);
                // When the device reports synchronous completion, the next step is run directly
                // here. The same pattern follows each later BeginExecuteService call.
                if (asResult.CompletedSynchronously)
                    CBExecuteDownloadData(asResult);
            }
            catch(Exception exc2)
            {
                // If the first request cannot be sent, the handler completes without invoking the
                // callback, and the error surfaces through EndDownload.
                _bdAsyncHandler.Exception = new Exception(Strings.GetFileInfoFailed + exc2.Message);
                _bdAsyncHandler.SetCompletedSynchronously = true;
            }
            return _bdAsyncHandler;
        }
        /// <summary>
        /// Handles the GetFileInfo reply by reading the remote name, CRC, size and status. It then
        /// either completes (identical file, cancel or error) or sends CheckAndStart or
        /// CheckAndRestart.
        /// </summary>
        private void            CBExecuteDownloadData   (IAsyncResult result)
		{
		    DownloadAsyncHandler asResultDownload    = result.AsyncState as DownloadAsyncHandler;
            ITaggedServiceWriter service;
            IDataNodeWriter datatag;
            FileInfo fi = new FileInfo();
            IServiceReader asService = null;
	        try
		    {
                    // A failure to end the call completes the handler with that exception.
                    asService = _onlineDevice.EndExecuteService(result);
			}
		    catch(Exception exc)
		    {
                asResultDownload.Exception  = exc;
                asResultDownload.Complete();
                return;
			}
            int state = 0;

		    try
		    {
                // Only GetFileInfoOut tags are accepted, and any other top-level tag completes
                // with a communication error. Unknown inner tags are consumed with ReadBytes so
                // reading can go on.
                foreach(IServiceTagReader serviceTagReader in asService)
                {
                    if(serviceTagReader.TagId == (int)CmpFileTransfer.OUTSrvTag.GetFileInfoOut)
                    {
                        foreach(IServiceTagReader dataTag in serviceTagReader)
                        {
                            switch(dataTag.TagId)
                            {
                                case (int)CmpFileTransfer.TagGetFileInfoOut.FileName:
                                    fi.Name = dataTag.ReadString(Encoding.Default);
                                    break;
                                case (int)CmpFileTransfer.TagGetFileInfoOut.FileInfo:
                                    fi.CRCCheckSum = dataTag.ReadUInt();
                                    fi.Size = dataTag.ReadUInt();
                                    break;
                                case (int)CmpFileTransfer.TagGetFileInfoOut.Status:
                                    state = dataTag.ReadUShort();
                                    break;
                                default:
                                    dataTag.ReadBytes();
                                    break;
                            }
                        }
                        continue;
                    }
                    asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                    asResultDownload.Complete();
                    state = 0x0000E;
                    return;
                }
                // A cancel requested during the first round trip stops here, before a session is
                // opened.
                if(asResultDownload.Cancel)
                {
                    asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DownloadCancel"));
                    asResultDownload.Complete();
                    return;
                }
                // A remote file with a size and a name counts as identical only when size and full
                // CRC both match, e.g. 5000 bytes on both sides with equal CRC. Otherwise the
                // status must be NoError, FileNotFound or InvalidFile to continue, and anything
                // else fails with FileNotValid.
                if(fi.Size != 0 && fi.Name.Length != 0)
                {
                    asResultDownload.Identical  = fi.Size == (ulong)_file.Length && fi.CRCCheckSum == BuildCRCSum((ulong)_file.Length);
                }
                else
                {
                    switch(state)
                    {
                        case (int)CmpFileTransfer.ErrorCode.NoError:
                        case (int)CmpFileTransfer.ErrorCode.FileNotFound:
                        case (int)CmpFileTransfer.ErrorCode.InvalidFile:
                            break;
                        default:
                            asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotValid"));
                            asResultDownload.Complete();
                            return;
                    }
                }

                if(!asResultDownload.Identical)
                {
                    // Resumes when the remote file is shorter and its CRC equals the CRC of the
                    // same number of local bytes. Example: a remote 3000 bytes, a local 5000 and
                    // equal CRC over the first 3000 give a restart at Position 3000 with only 2000
                    // bytes sent. A longer remote file or a mismatch starts from zero.
                    if(fi.Size > 0 && fi.Size < (ulong)_file.Length && fi.CRCCheckSum == BuildCRCSum(fi.Size))
                    {
                        asResultDownload.Position = fi.Size;
                        asResultDownload.Continue = (asResultDownload.Position != 0);
                        service = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.CheckAndRestart);
                    }
                    else
                        service = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.CheckAndStart);

                    datatag = service.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileName, ContentAlignment.Align40);
                    datatag.Write(_stTargetFileName, Encoding.Default);
                    datatag.AlignWithFillByte((byte)0);
                    // Both start variants send the full local size and CRC.
                    datatag = service.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileInfo, ContentAlignment.Align40);
                    datatag.Write((uint)BuildCRCSum((ulong)_file.Length));
                    datatag.Write((uint)_file.Length);
                    asResultDownload.Progress = DownloadProgress.PreparingTransfer;
                    // CBExecuteStartDownload handles the reply and opens the data phase.
                    IAsyncResult asResult = _onlineDevice.BeginExecuteService(service, new AsyncCallback(CBExecuteStartDownload), asResultDownload);
                    if(asResult.CompletedSynchronously)
                        CBExecuteStartDownload(asResult);
                }
                else
                    asResultDownload.Complete();
            }
		    catch(Exception exc)
		    {
                asResultDownload.Exception  = exc;
                asResultDownload.Complete();
		    }

        }
        /// <summary>
        /// Handles the start or restart reply. It stores name, CRC, size and SessionID in _dfi,
        /// then begins sending chunks on NoError. Any other status becomes an exception whose
        /// message is picked by the status code, with a generic transfer error for unknown codes.
        /// </summary>
        private void            CBExecuteStartDownload  (IAsyncResult result)
		{
            int state = 0;
		    DownloadAsyncHandler    asResultDownload    = result.AsyncState as DownloadAsyncHandler;
		    
		    try
		    {
			    IServiceReader service = _onlineDevice.EndExecuteService(result);
                foreach(IServiceTagReader tagService in service)
                {
                    if(tagService.TagId == (int)CmpFileTransfer.OUTSrvTag.FileTransferResultOut)
                    {
                        foreach(IServiceTagReader dataTag in tagService)
                        {
                            switch(dataTag.TagId)
                            {
                                case (int)CmpFileTransfer.TagFileTransferResultOut.FileName:
                                    _dfi.Name = dataTag.ReadString(Encoding.Default);
                                    break;
                                case (int)CmpFileTransfer.TagFileTransferResultOut.FileInfo:
                                    _dfi.CRCCheckSum = dataTag.ReadUInt();
                                    _dfi.Size = dataTag.ReadUInt();
                                    break;
                                case (int)CmpFileTransfer.TagFileTransferResultOut.SessionID:
                                    _dfi.SessionID = dataTag.ReadUInt();
                                    break;
                                case (int)CmpFileTransfer.TagFileTransferResultOut.Status:
                                    state = dataTag.ReadUShort();
                                    break;
                                default:
                                    dataTag.ReadBytes();
                                    break;
                            }
                        }
                        continue;
                    }
                    // A reply tag other than FileTransferResultOut ends the download with a
                    // communication error.
                    asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                    asResultDownload.Complete();
                    state = 0x0000E;
                    return;
                }
                if(state == (int)CmpFileTransfer.ErrorCode.NoError)
                {
                    asResultDownload.Size = (ulong)_file.Length;
                    ulong ul_pos = asResultDownload.Position;

                    // The CRC computations moved the stream, so it is sought back to the first
                    // unsent byte (zero or the resume offset) before any chunk is read.
                    _file.Position = (long)ul_pos;
                    asResultDownload.Progress = DownloadProgress.PreparingTransfer;
			        SendNextBytes(asResultDownload);
                }
                else
                {
                    string stError = "";
                    switch(state)
                    {
                        case (int)CmpFileTransfer.ErrorCode.InvalidFile:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                            break;
                        case (int)CmpFileTransfer.ErrorCode.InvalidResultPacket:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                            break;
                        case (int)CmpFileTransfer.ErrorCode.CommunicationError:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                            break;
                        case (int)CmpFileTransfer.ErrorCode.FileInfoInvalidSize:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                            break;
                        case (int)CmpFileTransfer.ErrorCode.FileInfoInvalidCheckSum:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                            break;
                        case (int)CmpFileTransfer.ErrorCode.FileTransferDuplicate:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                            break;
                        default:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileTransferError");
                            break;
                    }
                    asResultDownload.Exception  = new Exception(stError);
                    asResultDownload.Complete();
                }
            }
            catch(Exception exc1)
            {
                asResultDownload.Exception  = exc1;
                asResultDownload.Complete();
            }

        }
        /// <summary>
        /// Sends one PutData request holding the session ID and the next chunk, read from the
        /// stream's current position. The reply is handled by CBExecuteDownload.
        /// </summary>
        private void            SendNextBytes           (DownloadAsyncHandler bdAsyncResult)
        {
            ITaggedServiceWriter asWriter;
            IDataNodeWriter datatag, dtSize;
            IAsyncResult asResult = null;
            try
            {
                asWriter = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.PutData);
				// The DataSize tag is added before the Data tag so it precedes the data in the
				// request. It is filled in afterwards, once the chunk length is known.
				dtSize = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.DataSize, ContentAlignment.Align40);
				datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.Data, ContentAlignment.Align40);
				
				datatag.Write(_dfi.SessionID);

				// The chunk length is the room left in the data tag minus 7, capped by the bytes
				// still to send. Example: 1000 bytes of room and 300 remaining give 300; with 5000
				// remaining it gives 993.
				bdAsyncResult.Bytes = (uint) Math.Min((ulong)datatag.AvailableBytes - 7, bdAsyncResult.RemainingBytes);
				byte[] buffer = new byte[bdAsyncResult.Bytes];
				_file.Read(buffer, 0, (int)bdAsyncResult.Bytes);
				datatag.Write(buffer);
				datatag.AlignWithFillByte((byte)0);
				
				dtSize.Write((uint)bdAsyncResult.Bytes);
				
				bdAsyncResult.Progress = DownloadProgress.ReceivingData;
                asResult = _onlineDevice.BeginExecuteService(asWriter, new AsyncCallback(CBExecuteDownload), bdAsyncResult);
                // Kept so GetProgress can ask for the status of this request.
                bdAsyncResult.DownloadAsyncResult = asResult;
                if(asResult.CompletedSynchronously)
                    CBExecuteDownload(asResult);
            }
            catch(Exception exc1)
            {
                bdAsyncResult.Exception  = exc1;
                bdAsyncResult.Complete();
            }
        }
		/// <summary>
		/// Handles a PutData reply. A DataResult status of NoError advances Position by the chunk
		/// length, FileWriteError becomes a disk-full error, and any other status or tag is a wrong
		/// answer. The loop then sends the next chunk while bytes remain and the handler is not
		/// completed; otherwise it issues EndTransfer.
		/// </summary>
		private void			CBExecuteDownload		(IAsyncResult result)
		{
		    DownloadAsyncHandler    asResultDownload    = result.AsyncState as DownloadAsyncHandler;
            int state = 0;
		    try
		    {
			    IServiceReader asService = _onlineDevice.EndExecuteService(result);
                foreach(IServiceTagReader tag in asService)
                {
                    if(tag.TagId == (int)CmpFileTransfer.OUTSrvTag.DataResult)
                    {
                        state = tag.ReadUShort();
                        if(state == (int) CmpFileTransfer.ErrorCode.FileWriteError)
                        {					
                            asResultDownload.Exception  = new Exception(Strings.ErrDiskFull);
                            asResultDownload.Complete();
                            return;
                        }
                        if(state == (int)CmpFileTransfer.ErrorCode.NoError)
                            continue;                        
                        asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongAnswer"));
                        asResultDownload.Complete();
                        return;
                    }
                    asResultDownload.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongAnswer"));
                    asResultDownload.Complete();
			        return;
                }
		    }
		    catch(Exception exc)
		    {
			    asResultDownload.Exception  = exc;
                asResultDownload.Complete();
			    return;
		    }
			// Position moves only after the device accepted the chunk, so progress and resume
			// offsets count confirmed bytes.
			asResultDownload.Position += asResultDownload.Bytes;

		    // A cancel completes the handler here, and the IsCompleted check below then stops
		    // further chunks.
		    if(asResultDownload.Cancel)
		    {
                asResultDownload.Exception  = new Exception(Strings.DownloadCancel);
                asResultDownload.Complete();
            }

		    // When replies complete synchronously, SendNextBytes and this method call each other
		    // directly for each chunk.
		    if(asResultDownload.RemainingBytes > 0 && !asResultDownload.IsCompleted)
		    {				
		        SendNextBytes(asResultDownload);
		        return;
		    }
	        try
	        {
                // After a cancel nothing more is sent, since the handler is already complete.
                if(!asResultDownload.Cancel)
                {
                    IDataNodeWriter datatag;
                    ITaggedServiceWriter asWriter = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.EndTransfer);
                    datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.SessionID, ContentAlignment.Align40);
                    datatag.Write(_dfi.SessionID);
                    datatag.Write(_stTargetFileName, Encoding.Default);
                    datatag.AlignWithFillByte((byte)0);
                    IAsyncResult asResult = _onlineDevice.BeginExecuteService(asWriter, new AsyncCallback(CBEnd), asResultDownload);
                    // Progress is set to Ended right after EndTransfer is issued, before its
                    // reply.
                    asResultDownload.Progress = DownloadProgress.Ended;
                    if(asResult.CompletedSynchronously)
                        CBEnd(asResult);
                }
            }
	        catch(Exception exc)
	        {
                asResultDownload.Exception  = exc;
                asResultDownload.Complete();
            }
		}
        /// <summary>
        /// Handles the EndTransfer reply. A TransferAckEnd status other than NoError maps to a
        /// size, CRC or generic error, and any other tag is a wrong answer. Cancel is reported only
        /// if no error is stored yet, because the Exception setter keeps the first one.
        /// </summary>
        private void            CBEnd                   (IAsyncResult result)
		{
            DownloadAsyncHandler asyncHandler = result.AsyncState as DownloadAsyncHandler;
            IServiceReader reader = null;
            try
            {
                reader = _onlineDevice.EndExecuteService(result);
                foreach(IServiceTagReader tag in reader)
                {
                    if(tag.TagId == (int)CmpFileTransfer.OUTSrvTag.TransferAckEnd)
                    {
                        int state = tag.ReadUShort();
                        if(state != (int)CmpFileTransfer.ErrorCode.NoError)
                        {
                            if(state == (int)CmpFileTransfer.ErrorCode.FileInfoInvalidSize)
                                asyncHandler.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError"));
                            else if(state == (int)CmpFileTransfer.ErrorCode.FileInfoInvalidCheckSum)
                                asyncHandler.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError"));
                            else
                                asyncHandler.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongAnswer"));
                        }
                            
                    }
                    else
                        asyncHandler.Exception  = new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongAnswer"));
                }
                if(asyncHandler.Cancel)
                {
                    asyncHandler.Exception  = new Exception(Strings.DownloadCancel);
                    asyncHandler.Complete();
                    return;
                }
                asyncHandler.Complete();
            }
            catch(Exception exc)
            {
                asyncHandler.Exception  = exc;
                asyncHandler.Complete();
            }
		}
        /// <summary>
        /// Ends the actual filetransfer: waits for its completion, then throws its error, if any
        /// </summary>
        /// <param name="result">Associated Result</param>
		public void EndDownload(IAsyncResult result)
        {
            if(result == null)
                throw new ArgumentNullException(String.Format("IAsyncResult == null"));
            // Only handlers returned by BeginDownload are accepted. Validate below rejects a
            // handler already ended without an error.
            DownloadAsyncHandler asyncHandler = result as DownloadAsyncHandler;
            if(asyncHandler == null)
                throw new ArgumentException(String.Format("IAsyncResult == null"));

            // The handler is waited for and disposed first; a stored error is thrown afterwards.
            if(asyncHandler.Exception == null)
                asyncHandler.Validate();
            if(!asyncHandler.IsCompleted)
                asyncHandler.AsyncWaitHandle.WaitOne();
            Exception exc = asyncHandler.Exception;
            asyncHandler.Dispose();
            if(exc != null)
                throw exc;
        }
        /// <summary>
        /// Calculates the CRCCheckSum of this.file. It uses the CRC32 Checksum
        /// </summary>
        /// <param name="ulSize">Number of bytes, that should be used for the CheckSum</param>
        /// <returns>CRC32 CheckSum</returns>
        private uint            BuildCRCSum             (ulong ulSize)
        {
            // Rewinds the stream and feeds its first ulSize bytes to CRCSum in 256-byte blocks,
            // passing the remainder to CRC32Finish. The stream is left at offset ulSize, so chunk
            // reading must seek afterwards.
            CRCSum crc32 = new CRCSum();
	        const int uiMaxBuffer = 256;
            int iCounter;
		    byte[] arBuffer = new byte[uiMaxBuffer];
		    uint uiRetValue;
	        // Example: ulSize 600 gives two full blocks covering 512 bytes.
	        int iEinsDurchlaeufe = (int)(ulSize/uiMaxBuffer);
            _file.Position = 0;
	        for(iCounter = 0; iCounter < iEinsDurchlaeufe; iCounter++)
	        {
                _file.Read(arBuffer, 0, uiMaxBuffer);
		        crc32.CRC32Update(arBuffer, uiMaxBuffer);
	        }
	        // Continuing the example, the rest is 88 bytes. A size that is a multiple of 256
	        // passes zero bytes to CRC32Finish.
	        int iRest = (int)ulSize % uiMaxBuffer;
            _file.Read(arBuffer, 0, iRest);
	        uiRetValue = crc32.CRC32Finish(arBuffer, iRest);
	        return uiRetValue;
        }
        /// <summary>
        /// Sets Cancel first so the running chain stops at its next check, then synchronously asks
        /// the device to cancel the session. Errors from that request are swallowed, so the outcome
        /// shows only through EndDownload.
        /// </summary>
        public void             CancelDownload          (IAsyncResult result)
        {
            DownloadAsyncHandler    dADResult       = (DownloadAsyncHandler)result;
            dADResult.Cancel    = true;		
            ITaggedServiceWriter asWriter = null;
            try
            {
                asWriter = _onlineDevice.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.CancelTransfer);
                IDataNodeWriter datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.SessionID, ContentAlignment.Align40);
                datatag.Write((uint)_dfi.SessionID);
                datatag.Write(_stTargetFileName, Encoding.Default);
                datatag.AlignWithFillByte((byte)0);
                _onlineDevice.ExecuteService(asWriter);
            }
            catch
            {
            }
        }
        /// <summary>
        /// .safe-file signing (signs the file) synchronous remote method
        /// </summary>
        public void             SafeSignature           ()
        {
            // The same device is used through its IOnlineDevice view for these synchronous calls.
            IOnlineDevice ido = _onlineDevice;
            if(ido == null)
                throw new DeviceNotConnectedException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoConnection"));

            ITaggedServiceWriter asWriter = null;
            try
            {
                asWriter = ido.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.SaveSafeFile);
                IDataNodeWriter datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileName, ContentAlignment.Align40);
                datatag.Write(_stTargetFileName, Encoding.Default);
                datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileInfo, ContentAlignment.Align40);
                datatag.Write((uint)0);						// Checksum
                datatag.Write((uint)_file.Length);			// Size
                IServiceReader asService = ido.ExecuteService(asWriter);
                foreach(IServiceTagReader tag in asService)
                {
                    // Each reply tag must be SrvResult. NotImplemented and other non-zero statuses
                    // raise different errors, and any other tag is a communication error.
                    if(tag.TagId == (int)CmpFileTransfer.OUTSrvTag.SrvResult)
                    {
                        int state = (int)tag.ReadUShort();
                        if(state == (int)CmpFileTransfer.ErrorCode.NotImplemented)
                            throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SignatureNotImplemented"));
                        if(state != (int)CmpFileTransfer.ErrorCode.NoError)
                            throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SafeingSignatureFailed"));
                    }
                    else
                        throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));

                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// .safe-file signing (returns the signature) synchronous remote method
        /// </summary>
        public uint             GetSafedSignature       ()
        {
            // Stays 0 when the reply has no signature tag.
            uint uiS = 0;
            IOnlineDevice ido = _onlineDevice;
            if(ido == null)
                throw new DeviceNotConnectedException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoConnection"));

            try
            {
                ITaggedServiceWriter asWriter = ido.CreateService((long)CmpFileTransfer.IID, (int)CmpFileTransfer.Invoke.GetSafeFileSignature);
                IDataNodeWriter datatag = asWriter.AddDataTag((int)CmpFileTransfer.TagInvokeSrv.FileName, ContentAlignment.Align40);
                datatag.Write(_stTargetFileName, Encoding.Default);
                IServiceReader asService = ido.ExecuteService(asWriter);
                foreach(IServiceTagReader tag in asService)
                {
                    // Signature and status tags are accepted in any order. A non-zero status
                    // throws even after a signature was read.
                    if(tag.TagId == (int)CmpFileTransfer.OUTSrvTag.SafeFileSignatureOut)
                        uiS = tag.ReadUInt();
                    else if(tag.TagId == (int)CmpFileTransfer.OUTSrvTag.SrvResult)
                    {
                        int state = (int)tag.ReadUShort();
                        if(state == (int)CmpFileTransfer.ErrorCode.NotImplemented)
                            throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SignatureNotImplemented"));
                        if(state != (int)CmpFileTransfer.ErrorCode.NoError)
                            throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoSignature"));
                    }
                    else
                        throw new Exception(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                }
            }
            catch
            {
                throw;
            }
            return uiS;
        }
    }
}
