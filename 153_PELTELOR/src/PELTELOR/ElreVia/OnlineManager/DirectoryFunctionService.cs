/*
 * Runs file-system requests on an online device over its file transfer channel: reading a
 * directory listing, deleting files and directories, renaming them and creating a directory. The
 * Begin methods, apart from BeginRename, write the names into a tagged service request, start it
 * on the device with a private callback, and return a FunctionServiceAsyncHandler. That callback
 * parses the reply, stores results or an exception in the handler and completes it. The matching
 * End method blocks on the handler's event, rethrows any stored exception and disposes the handler
 * on success. A directory listing can arrive in parts, which the callback chains with follow-up
 * requests on the same handler; CreateDirectory alone runs synchronously.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using System.Threading;

using System.Diagnostics;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Holds no per-request state of its own: everything a request needs travels in its
    /// FunctionServiceAsyncHandler, passed as the device call's state and read back from AsyncState
    /// in the callbacks.
    /// </summary>
    public class DirectoryFunctionService : IDirectoryFunctionService3
    {
        /// <summary>
        /// The IAsyncResult returned by every Begin method here. It is created unsignalled, filled
        /// by a device callback and signalled once by Complete or SetCompletedSynchronously. After
        /// Dispose, Validate throws and AsyncWaitHandle returns null, so it must not be used again.
        /// </summary>
        class FunctionServiceAsyncHandler : IAsyncResult
        {
            /// <summary>
            /// Directory entries gathered so far; ReadDirInfoCallback replaces it with a longer
            /// array after each part of a multi-part listing.
            /// </summary>
            internal DirInfo[] _dir;
            /// <summary>
            /// Result code from the device; ReadDirInfoCallback reads it after each part to choose
            /// between a follow-up request, success and failure.
            /// </summary>
            int _nError = 0;

            /// <summary>
            /// The path or name the operation was started with; for renames it is the old name.
            /// </summary>
            internal readonly string _strPath;
            bool _bErrorDirectory;
            AsyncCallback _callback;
            object _state;
            bool _bCompletedSynchronously;
            Exception _ex;
            /// <summary>
            /// Manual reset, so once set it stays signalled and any number of waiters, End
            /// included, return at once.
            /// </summary>
            ManualResetEvent _waitHandle;

            /// <summary>
            /// The event starts unsignalled, so End blocks until a callback or an error path
            /// completes the handler.
            /// </summary>
            public FunctionServiceAsyncHandler(string path, AsyncCallback callback, object state)
            {
                this._callback = callback;
                this._state = state;
                this._strPath = path;
                this._waitHandle = new ManualResetEvent(false);
            }

            // read only
            public string Path
            {
                get { return _strPath; }
            }

            public bool SetErrorDir
            {
                set { _bErrorDirectory = value; }
            }

            public int Error
            {
                get { return _nError; }
                set { _nError = value; }
            }

            public Exception Exception
            {
                get { return _ex; }
                set { _ex = value; }
            }

            /// <summary>
            /// Used only by BeginGetDirectoryInfos. Any assignment signals the event, even false.
            /// </summary>
            public bool SetCompletedSynchronously
            {

                set
                {
                    // invoke me if you are sure we are done
                    _waitHandle.Set();
                    // The flag must be set before Complete runs, because Complete reads it to
                    // decide whether to call the caller's callback.
                    _bCompletedSynchronously = value;
                }
            }

            public void Complete()
            {
                // The empty catch swallows exceptions thrown by the caller's callback, so they
                // never reach the thread that completed the request or the Begin method that
                // called Complete.
                try
                {
                    // The handle is signalled before the callback runs, so a callback that calls
                    // the matching End method returns at once instead of blocking. A result that
                    // completed synchronously runs no callback: its callers see CompletedSynchronously
                    // and call their callback themselves (a second run found the result disposed).
                    _waitHandle.Set();
                    if (_callback != null && !_bCompletedSynchronously)
                    {
                        _callback(this); // Call asynchronous callback function
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// A second call finds the handle null and does nothing. The state and callback
            /// references are cleared together with the handle.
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

            /// <summary>
            /// Called by End methods to reject a handler that has already been disposed by an
            /// earlier End.
            /// </summary>
            public void Validate()
            {
                if (_waitHandle == null)
                {
                    throw new InvalidOperationException();
                }
            }
            #region IAsyncResult Members

            public object AsyncState
            {
                get { return _state; }
            }

            public bool CompletedSynchronously
            {
                get { return _bCompletedSynchronously; }
            }

            /// <summary>
            /// Exposed as ManualResetEvent so End methods can call WaitOne on it directly; the
            /// explicit interface member below returns the same object as a WaitHandle.
            /// </summary>
            public ManualResetEvent AsyncWaitHandle
            {
                get { return _waitHandle; }
            }

            System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle
            {
                get { return this.AsyncWaitHandle; }
            }

            /// <summary>
            /// Polls the event with a zero timeout, so it never blocks; true once the event has
            /// been set.
            /// </summary>
            public bool IsCompleted
            {
                get { return _waitHandle.WaitOne(0, false); }
            }
            #endregion








        }

        /// <summary>
        /// Tag id read from each result object in the delete and rename replies to get that
        /// object's error code.
        /// </summary>
        private const int ResultErrorTag = 8;
        /// <summary>
        /// Tag id of the follow-up GetInfo request that asks for the listing to continue from a
        /// given object index.
        /// </summary>
        private const int NextObjIndexTag = 12;
        /// <summary>
        /// Tag id used twice in a file rename request, once for the old name and once for the new
        /// one.
        /// </summary>
        private const int FileNameTag = 1;
        /// <summary>
        /// Tag id used twice in a directory rename request, old name first, new name second.
        /// </summary>
        private const int DirNameTag = 11;

        private bool _bWasAlreadyConnected = false;
        /// <summary>
        /// Every request here is created with CreateService and run through this device,
        /// asynchronously by the Begin methods and synchronously by CreateDirectory.
        /// </summary>
        IOnlineDevice3 _onlineDevice;
        public DirectoryFunctionService(IOnlineDevice3 onlineDevice)
        {
            _onlineDevice = onlineDevice;
        }

        #region IDirectoryFunctionService Members
        /// <summary>
        /// Request several informations about the specified directory.
        /// </summary>
        /// <param name="path">directory informations are requested</param>
        /// <param name="bWasAlreadyConnected">is the device already connected</param>
        /// <returns>handle for handling asynchrounous communication</returns>
        public IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string path, bool bWasAlreadyConnected)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IAsyncResult res = null;
            _bWasAlreadyConnected = bWasAlreadyConnected;

            // This handler, not the device's own result, is both the value returned to the caller
            // and the state handed to the device, so ReadDirInfoCallback finds it again through
            // AsyncState.
            FunctionServiceAsyncHandler syncHandle = new FunctionServiceAsyncHandler(path, callback, state);
            try
            {
                // Get a ServiceWriter for GetInfo.ST_FILE_GET_DIR_INFO_ALL.Std66ServiceID (0x0C)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.GetInfo);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(GetInfoTags.NameDir, ContentAlignment.Align40);

                // add the directory name to the tag we created before
                dataWriter.Write(path, System.Text.Encoding.Default);
                // Pads the tag's content with zero bytes up to the alignment chosen in AddDataTag.
                dataWriter.AlignWithFillByte((byte)0);

                // start the whole querying...
                res = _onlineDevice.BeginExecuteService(serviceWriter
                    , new AsyncCallback(ReadDirInfoCallback), syncHandle);
                // On synchronous completion the handler is marked first, which sets its event and
                // stops Complete from running the caller's callback. The caller sees
                // CompletedSynchronously as true and must handle the result itself.
                if (res.CompletedSynchronously)
                {
                    syncHandle.SetCompletedSynchronously = true;
                    ReadDirInfoCallback(res); // Call asynchronous callback function
                }
            }
            catch (Exception ex)
            {
                // A failure while building or starting the request is stored rather than thrown,
                // so it surfaces when EndGetDirectoryInfo is called; Complete here also runs the
                // caller's callback.
                syncHandle.Exception = ex;
                syncHandle.Complete();
            }
            // Returned even when the request failed to start; the failure is then held in the
            // handler's Exception.
            return syncHandle;
        }


        public void CancelGetDirectoryInfo(IAsyncResult result)
        {
        }

        /// <summary>
        /// Blocks until the listing is complete, then returns all gathered entries, earlier parts
        /// first.
        /// </summary>
        public IDirInfo[] EndGetDirectoryInfo(IAsyncResult result)
        {

            if (result == null) throw new ArgumentNullException(string.Format("result==null"));

            FunctionServiceAsyncHandler handler = result as FunctionServiceAsyncHandler;
            if (handler == null) throw new ArgumentException(string.Format("result"));

            // Validate comes before the wait: a previous End has disposed the handler and nulled
            // its event, so a second End throws InvalidOperationException here instead of calling
            // WaitOne on null.
            handler.Validate();

            handler.AsyncWaitHandle.WaitOne();

            // On failure the handler is not disposed, and any entries already gathered in _dir are
            // not returned to the caller.
            if (handler.Exception != null)
            {
                throw handler.Exception;
            }

            handler.Dispose();
            return handler._dir;
        }

        // directory info is an array.... need to be catched
        private void ReadDirInfoCallback(IAsyncResult asRes)
        {
            // A fresh list for each reply part; entries from earlier parts are already in
            // handler._dir and are merged below.
            LList<DirInfo> dirInfos = new LList<DirInfo>();
            DirInfo info = new DirInfo();

            // The device returns the state given to BeginExecuteService, which is always a
            // FunctionServiceAsyncHandler in this class, for both the first request and the
            // follow-ups.
            FunctionServiceAsyncHandler handler = asRes.AsyncState as FunctionServiceAsyncHandler;
            Debug.Assert(!(handler == null));
            try
            {
                // Stays 0 unless the reply has an ObjIndex tag; its value is sent back in the
                // follow-up request.
                uint nStartIndex = 0;

                IServiceReader response = _onlineDevice.EndExecuteService(asRes);

                // Decides whether the current object is added to the list. It is not reset between
                // objects: the last of the FileName, Attributes, ObjIndex or Error tags read sets
                // it, and an object with none of them inherits the previous object's value.
                bool bValidResponse = true;
                // read all available tags
                foreach (IServiceTagReader tag1 in response)
                {
                    // The Result tag holds one child per result object, and each of those holds
                    // the tags describing it.
                    if (tag1.TagId == GetInfoTags.Result)
                    {
                        // and now, we are going to read all of the tags belonging to the result objects...
                        foreach (IServiceTagReader resultTag in tag1)
                        {
                            // reading internal tags here
                            foreach (IServiceTagReader objTag in resultTag)
                            {
                                switch (objTag.TagId)
                                {
                                    case GetInfoTags.FileName:
                                        bValidResponse = true;
                                        info.Name = objTag.ReadString(System.Text.Encoding.Default);
                                        break;
                                    // The five values are read in a fixed order from one tag:
                                    // creation, last access and last modification times, then size
                                    // and flags. Changing the order would shift every field.
                                    case GetInfoTags.Attibutes:
                                        bValidResponse = true;
                                        info.setCreation(objTag.ReadUInt());
                                        info.setLastAccess(objTag.ReadUInt());
                                        info.setLastModification(objTag.ReadUInt());
                                        info.Size = objTag.ReadUInt();
                                        info.Flag = objTag.ReadUInt();
                                        break;
                                    // An object carrying an index marks where the next part must
                                    // start and is not a directory entry, so it is not added
                                    // unless a later name or attribute tag in the same object sets
                                    // the flag again.
                                    case GetInfoTags.ObjIndex:
                                        nStartIndex = objTag.ReadUInt();
                                        bValidResponse = false;
                                        break;
                                    // The error code becomes the handler's result; it is checked
                                    // after all tags are read.
                                    case GetInfoTags.Error:
                                        handler.Error = objTag.ReadUShort();
                                        bValidResponse = false;
                                        break;
                                    case GetInfoTags.NameDrive:
                                        break;
                                    case GetInfoTags.PathInfo:
                                        break;
                                    case GetInfoTags.PathMapping:
                                        break;
                                    case GetInfoTags.StorageInfo:
                                        break;
                                }
                                // Runs for every inner tag, including those the switch ignores, so
                                // each tag is fully consumed before the next one is read.
                                objTag.ReadBytes();
                            }

                            // Example: an object with FileName and Attributes is added; an object
                            // with only ObjIndex is not; an object with ObjIndex followed by
                            // FileName is added.
                            if (bValidResponse) dirInfos.Add(info);
                            // A new object for each result entry, so the instance just added is
                            // never changed afterwards.
                            info = new DirInfo();
                        }
                    }
                    else // switch between result and other tags...
                        if (tag1.TagId == Std66ServiceTags.GroupError)
                        {
                            // An error at group level is stored the same way as an error inside
                            // the result objects; whichever is read last decides.
                            handler.Error = tag1.ReadShort();
                        }
                }

                    // The first part creates the array directly. Later parts go to the else
                    // branch, which puts the earlier entries in front.
                    if (handler._dir == null || handler._dir.Length == 0)
                    {
                        handler._dir = new DirInfo[dirInfos.Count];
                        dirInfos.CopyTo(handler._dir);
                    }
                    else
                    {
                        // Example: a first part with 3 entries and a second with 2 gives a list of
                        // 5, with the first part's 3 entries at indexes 0 to 2.
                        dirInfos.InsertRange(0, handler._dir);
                        int j = dirInfos.Count;
                        handler._dir = new DirInfo[j];
                        dirInfos.CopyTo(handler._dir);
                    }

                    // This result code asks for the rest of the listing: a new GetInfo request
                    // carries nStartIndex under NextObjIndexTag and reuses this callback and
                    // handler, so its entries are appended to _dir.
                    if (handler.Error == Std66Result.Nmo_DcFileToManyData)
                    {
                        #region GetNextInfo
                        try
                        {
                            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.GetInfo);
                            IDataNodeWriter dataWriter = serviceWriter.AddDataTag(NextObjIndexTag, ContentAlignment.Align40);
                            dataWriter.Write(nStartIndex);	// index of next result obj

                            asRes = _onlineDevice.BeginExecuteService(serviceWriter, new AsyncCallback(this.ReadDirInfoCallback), handler);
                            if (asRes.CompletedSynchronously)
                            {
                                // On synchronous completion this method runs again on the same
                                // thread, once per further part, before the current call returns.
                                ReadDirInfoCallback(asRes);
                            }
                        }
                        catch (Exception ex)
                        {
                            handler.Exception = ex;
                            handler.Complete();
                        }
                        // Skips the error mapping and Complete below. The handler is completed by
                        // the callback for the next part, or by the catch above.
                        return;
                        #endregion
                    }

                    // Ok and Nmo_LastDir both end the listing successfully; any other code becomes
                    // an exception with a localized message, and unlisted codes fall to the
                    // default message.
                    if (handler.Error != Std66Result.Ok && handler.Error != Std66Result.Nmo_LastDir)
                    {
                        string stError = "";
                        switch (handler.Error)
                        {
                            case ErrorCodes.Nmo_DcAccessError:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                                break;
                            case ErrorCodes.Nmo_DcInvalidId:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                                break;
                            case ErrorCodes.Nmo_DcInvalidResult:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                                break;
                            case ErrorCodes.Nmo_DcDuplicateFileTransfer:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                                break;
                            case ErrorCodes.Nmp_DcFileSize:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                                break;
                            case ErrorCodes.Nmp_DcFileCrc:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                                break;
                            case 770:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrCmdGroupNotFound");
                                break;
                            default:
                                stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DirectoryInfoFailed");
                                break;
                        }
                        // The entries gathered so far stay in _dir, but EndGetDirectoryInfo throws
                        // this exception instead of returning them.
                        handler.Exception = new Exception(stError);
                    }

                    // Reached once per listing, after the last part, whether it succeeded or
                    // failed.
                    handler.Complete();
            }
            catch (Exception ex)
            {
                // The exception is stored, so EndGetDirectoryInfo rethrows it instead of
                // returning _dir.
                handler.Exception = ex;
                handler.SetErrorDir = true;
                handler.Complete();
            }
        }

        #endregion




        public IAsyncResult BeginRename(IAsyncResult callback, object state, string fileNameNew, string fileNameOld)
        {
            throw new InvalidOperationException("This operation is not supported. Please use BeginRenameFile or BeginRenameDir instead");
        }

        public void EndRename(IAsyncResult result)
        {
            throw new InvalidOperationException("This operation is not supported. Please use EndRenameFile or EndRenameDir instead");
        }

        #region IDirectoryFunctionService2 Members
        /// <summary>
        /// Sends a delete request holding the file name and returns a handler that EndDeleteFile
        /// waits on.
        /// </summary>
        public IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string fileName)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IAsyncResult res = null;
            // The handler is also the state passed to the device, so CBExecuteDelete finds it
            // through AsyncState.
            FunctionServiceAsyncHandler syncHandle = new FunctionServiceAsyncHandler(fileName, callback, state);

            try
            {
                // Get a ServiceWriter for DeleteFile.ST_FILE_DEL.Std66ServiceID (0x0E)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.DeleteFile);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(DeleteFileTags.FileName, ContentAlignment.Align40);
                // add the file name to the tag we created before
                dataWriter.Write(fileName, System.Text.Encoding.Default);
                dataWriter.AlignWithFillByte((byte)0);

                // start the whole querying...
                res = _onlineDevice.BeginExecuteService(serviceWriter, new AsyncCallback(CBExecuteDelete), syncHandle);
                // Unlike BeginGetDirectoryInfos, the handler is not marked as synchronous here, so
                // the Complete call in CBExecuteDelete still runs the caller's callback and
                // CompletedSynchronously reports false.
                if (res.CompletedSynchronously)
                {
                    CBExecuteDelete(res);
                }
            }
            catch (Exception ex)
            {
                // Build or start failures are stored and surface from EndDeleteFile; Complete also
                // runs the caller's callback.
                syncHandle.Exception = ex;
                syncHandle.Complete();
            }
            return syncHandle;
        }
        /// <summary>
        /// Shared by BeginDeleteFile and BeginDeleteDir. It reduces the reply to a single error
        /// code and completes the handler in every case, with an exception attached when that code
        /// is not 0.
        /// </summary>
        private void CBExecuteDelete(IAsyncResult result)
        {
            FunctionServiceAsyncHandler _handler = result.AsyncState as FunctionServiceAsyncHandler;
            int nError = 0;

            try
            {
                IServiceReader response = _onlineDevice.EndExecuteService(result);

                // read all available tags
                foreach (IServiceTagReader tag in response)
                {
                    // Every top-level tag other than GroupResult is read as a ushort error code.
                    if (tag.TagId == Std66ServiceTags.GroupResult)
                    {
                        foreach (IServiceTagReader resultTag in tag)
                        {
                            foreach (IServiceTagReader objTag in resultTag)
                            {
                                // Each result object is scanned until its first error tag; the
                                // break leaves only that object's loop, so later objects are still
                                // read and the last error value read wins, including a 0.
                                if (objTag.TagId == ResultErrorTag)
                                {
                                    nError = objTag.ReadUShort();
                                    break;
                                }
                                else
                                {
                                    // Tags before the error tag are read in full so the reader
                                    // moves on to the next one.
                                    objTag.ReadBytes();
                                }
                            }
                        }
                    }
                    else
                    {
                        nError = tag.ReadUShort();
                    }
                }

                // A 0 means success and leaves Exception null; any other code becomes an exception
                // with a localized message, and unlisted codes fall to the default message.
                if (nError != 0)
                {
                    string stError = "";
                    switch (nError)
                    {
                        case ErrorCodes.Nmo_DcAccessError:
                            stError = Strings.FileOperationFailed;
                            break;
                        case ErrorCodes.Nmo_DcInvalidId:
                            stError = Strings.CommunicationError;
                            break;
                        case ErrorCodes.Nmp_DcFileSize:
                            stError = Strings.FileSizeError;
                            break;
                        case ErrorCodes.Nmp_DcFileCrc:
                            stError = Strings.FileCRCError;
                            break;
                        case ErrorCodes.Nmo_DcDuplicateFileTransfer:
                            stError = Strings.ErrFileTransferDuplicate;
                            break;
                        case ErrorCodes.Nmo_DcInvalidResult:
                            stError = Strings.ErrInvalidResultPackage;
                            break;
                        default:
                            stError = Strings.FileOperationFailed;
                            break;
                    }
                    _handler.Exception = new Exception(stError);
                }
            }
            catch (Exception ex)
            {
                _handler.Exception = ex;
            }
            // Outside the try, so the handler is signalled whether parsing succeeded or threw;
            // otherwise End would wait forever.
            _handler.Complete();
        }
        /// <summary>
        /// Blocks until the delete has finished and rethrows a device or parsing error.
        /// </summary>
        public void EndDeleteFile(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");

            FunctionServiceAsyncHandler handler = result as FunctionServiceAsyncHandler;
            if (handler == null) throw new ArgumentException(string.Empty, "result");

            // Waits before Validate. On failure the handler is not disposed, so calling End again
            // rethrows the same stored exception.
            handler.AsyncWaitHandle.WaitOne();

            if (handler.Exception != null)
            {
                throw handler.Exception;
            }
            // Reached only on success; Dispose then nulls the event, so a later End on the same
            // handler fails at WaitOne.
            handler.Validate();

            handler.Dispose();
        }
        #endregion



        #region IDirectoryFunctionService3 Members

        /// <summary>
        /// Sends a directory delete request and reuses CBExecuteDelete, so the reply is parsed
        /// exactly as for a file delete.
        /// </summary>
        public IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string dirName)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IAsyncResult res = null;
            FunctionServiceAsyncHandler syncHandle = new FunctionServiceAsyncHandler(dirName, callback, state);

            try
            {
                // Get a ServiceWriter for CmdGrp.ST_FILE_DEL_DIR.Std66ServiceID (0x11)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.DeleteDir);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(DeleteDirTags.NameDir, ContentAlignment.Align40);
                // add the file name to the tag we created before
                dataWriter.Write(dirName, System.Text.Encoding.Default);
                dataWriter.AlignWithFillByte((byte)0);

                // start the whole querying...
                res = _onlineDevice.BeginExecuteService(serviceWriter, new AsyncCallback(CBExecuteDelete), syncHandle);
                if (res.CompletedSynchronously)
                {
                    // As in BeginDeleteFile, the handler is not marked synchronous, so Complete
                    // still runs the caller's callback.
                    CBExecuteDelete(res);
                }
            }
            catch (Exception ex)
            {
                // Build or start failures are stored and surface from EndDeleteDir.
                syncHandle.Exception = ex;
                syncHandle.Complete();
            }

            return syncHandle;
        }
        /// <summary>
        /// Same as EndDeleteFile, except that Validate runs before the wait, so a second End after
        /// a success throws InvalidOperationException.
        /// </summary>
        public void EndDeleteDir(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");

            FunctionServiceAsyncHandler handler = result as FunctionServiceAsyncHandler;
            if (handler == null) throw new ArgumentException(string.Empty, "result");

            handler.Validate();

            handler.AsyncWaitHandle.WaitOne();

            if (handler.Exception != null)
            {
                throw handler.Exception;
            }

            handler.Dispose();
        }

        /// <summary>
        /// Sends a rename request with two name tags; the handler keeps the old name as its path.
        /// </summary>
        public IAsyncResult BeginRenameDir(AsyncCallback callback, object state, string dirNameNew, string dirNameOld)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IAsyncResult res = null;
            FunctionServiceAsyncHandler syncHandle = new FunctionServiceAsyncHandler(dirNameOld, callback, state);
            try
            {
                // Get a ServiceWriter for CmdGrp.ST_FILE_RENAME_DIR.Std66ServiceID (0x12)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.RenameDir);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(DirNameTag, ContentAlignment.Align40);
                // add the file name to the tag we created before
                dataWriter.Write(dirNameOld, System.Text.Encoding.Default);
                // The old name goes into the first tag and the new name into the second, so
                // swapping these blocks would reverse the rename.
                dataWriter.AlignWithFillByte((byte)0);

                // AddDataTag returns a new writer for the second tag, which replaces the first
                // writer in this variable.
                dataWriter = serviceWriter.AddDataTag(DirNameTag, ContentAlignment.Align40);
                dataWriter.Write(dirNameNew, System.Text.Encoding.Default);
                dataWriter.AlignWithFillByte((byte)0);

                // start the whole querying...
                res = _onlineDevice.BeginExecuteService(serviceWriter, new AsyncCallback(CBExecuteRenameDir), syncHandle);
                if (res.CompletedSynchronously)
                {
                    // The handler is not marked synchronous, so CBExecuteRenameDir's Complete
                    // still runs the caller's callback.
                    CBExecuteRenameDir(res);
                }
            }
            catch (Exception ex)
            {
                syncHandle.Exception = ex;
                syncHandle.Complete();
            }
            return syncHandle;
        }

        /// <summary>
        /// Parses the reply the same way as CBExecuteDelete: the last error value read wins, and a
        /// non-zero code becomes an exception whose default message is the rename failure.
        /// </summary>
        public void CBExecuteRenameDir(IAsyncResult result)
        {
            FunctionServiceAsyncHandler _handler = result.AsyncState as FunctionServiceAsyncHandler;
            int nError = 0;
            try
            {
                IServiceReader response = _onlineDevice.EndExecuteService(result);

                // read all available tags
                foreach (IServiceTagReader tag in response)
                {
                    if (tag.TagId == Std66ServiceTags.GroupResult)
                    {
                        foreach (IServiceTagReader resultTag in tag)
                        {
                            foreach (IServiceTagReader objTag in resultTag)
                            {
                                if (objTag.TagId == ResultErrorTag)
                                {
                                    nError = objTag.ReadUShort();
                                    break;
                                }
                                else
                                {
                                    objTag.ReadBytes();
                                }
                            }
                        }
                    }
                    else
                    {
                        nError = tag.ReadUShort();
                    }
                }

                if (nError != 0)
                {
                    string stError = "";
                    switch (nError)
                    {
                        case ErrorCodes.Nmo_DcAccessError:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                            break;
                        case ErrorCodes.Nmo_DcInvalidId:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                            break;
                        case ErrorCodes.Nmo_DcInvalidResult:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                            break;
                        case ErrorCodes.Nmo_DcDuplicateFileTransfer:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                            break;
                        case ErrorCodes.Nmp_DcFileSize:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                            break;
                        case ErrorCodes.Nmp_DcFileCrc:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                            break;
                        default:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenameFailed");
                            break;
                    }
                    _handler.Exception = new Exception(stError);
                }
                
            }
            catch (Exception ex)
            {
                _handler.Exception = ex;
            }
            // Runs after both success and failure, so EndRenameDir always wakes.
            _handler.Complete();
        }

        /// <summary>
        /// Waits, rethrows a stored error, then validates and disposes on success; a failed handler
        /// stays undisposed, so a repeated End rethrows the same exception.
        /// </summary>
        public void EndRenameDir(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");

            FunctionServiceAsyncHandler handler = result as FunctionServiceAsyncHandler;
            if (handler == null) throw new ArgumentException(string.Empty, "result");

            handler.AsyncWaitHandle.WaitOne();

            if (handler.Exception != null)
            {
                throw handler.Exception;
            }
            handler.Validate();

            handler.Dispose();
        }



        /// <summary>
        /// Blocks until the device answers; failures are thrown directly rather than stored in a
        /// handler.
        /// </summary>
        public void CreateDirectory(string stDirName)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IServiceReader response = null;
            int nError = 0;

            try
            {
                // Get a ServiceWriter for ST_FILE_MAKE_DIR (0x10)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.CreateDir);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(CreateDir.NameDir, ContentAlignment.Align40);
                // add the file name to the tag we created before
                dataWriter.Write(stDirName, System.Text.Encoding.Default);
                dataWriter.AlignWithFillByte((byte)0);

                // start the whole querying...
                response = _onlineDevice.ExecuteService(serviceWriter);
                    
                // read all available tags
                foreach (IServiceTagReader tag in response)
                {
                    // Every data tag is read as a short error code and later ones overwrite
                    // earlier ones, so the last data tag in the reply decides the outcome.
                    if (tag.IsDataTag)
                    {
                        nError = tag.ReadShort();
                    }
                }

                // A 0 code means the directory was created; any other code becomes an exception
                // with a localized message, and unlisted codes fall to the default message.
                if (nError != 0)
                {
                    string stError = "";
                    switch (nError)
                    {
                        case ErrorCodes.Nmo_DcAccessError:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                            break;
                        case ErrorCodes.Nmo_DcInvalidId:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                            break;
                        case ErrorCodes.Nmo_DcInvalidResult:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                            break;
                        case ErrorCodes.Nmo_DcDuplicateFileTransfer:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                            break;
                        case ErrorCodes.Nmp_DcFileSize:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                            break;
                        case ErrorCodes.Nmp_DcFileCrc:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                            break;
                        default:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CreateDirectoryFailed");
                            break;
                    }
                    // This exception is caught by the general catch below and thrown again from
                    // there.
                    throw new Exception(stError);
                }
            }
            catch (CancelledByUserException)
            {
                // do not display an error message
            }
            catch (OperationCanceledException)
            {
                // do not display an error message
            }
            catch (Exception e)
            {
                // The two cancellation types caught above return normally, as on success, so a
                // caller cannot tell a cancelled request from a completed one; every other
                // exception reaches the caller.
                throw e;
            }
        }

        /// <summary>
        /// Same shape as BeginRenameDir but with the file rename service and FileNameTag; the
        /// handler's path is the old name.
        /// </summary>
        public IAsyncResult BeginRenameFile(AsyncCallback callback, object state, string fileNameNew, string fileNameOld)
        {
            ITaggedServiceWriter serviceWriter;
            IDataNodeWriter dataWriter;
            IAsyncResult res = null;

            FunctionServiceAsyncHandler syncHandle = new FunctionServiceAsyncHandler(fileNameOld, callback, state);
            try
            {
                // Get a ServiceWriter for CmdGrp.ST_FILE_RENAME.Std66ServiceID (0x0F)
                serviceWriter = this._onlineDevice.CreateService(Std66ServiceChannel.FileTransfer, Std66ServiceID.RenameFile);
                // and a writer for the next tag
                dataWriter = serviceWriter.AddDataTag(FileNameTag, ContentAlignment.Align40);
                // add the file name to the tag we created before
                dataWriter.Write(fileNameOld, System.Text.Encoding.Default);
                // The old name must be in the first tag and the new name in the second.
                dataWriter.AlignWithFillByte((byte)0);

                dataWriter = serviceWriter.AddDataTag(FileNameTag, ContentAlignment.Align40);
                dataWriter.Write(fileNameNew, System.Text.Encoding.Default);
                dataWriter.AlignWithFillByte((byte)0);
                // start the whole querying...

                res = _onlineDevice.BeginExecuteService(serviceWriter, new AsyncCallback(CBExecuteRenameFile), syncHandle);
                if (res.CompletedSynchronously)
                {
                    // The handler is not marked synchronous, so Complete in CBExecuteRenameFile
                    // still runs the caller's callback.
                    CBExecuteRenameFile(res);
                }
            }
            catch (Exception ex)
            {
                // Build or start failures are stored and surface from EndRenameFile.
                syncHandle.Exception = ex;
                syncHandle.Complete();
            }
            return syncHandle;
        }

        /// <summary>
        /// Parses the reply like CBExecuteRenameDir and maps the codes to the same messages, then
        /// always completes the handler so EndRenameFile can return.
        /// </summary>
        public void CBExecuteRenameFile(IAsyncResult result)
        {
            FunctionServiceAsyncHandler _handler = result.AsyncState as FunctionServiceAsyncHandler;
            int nError = 0;
            try
            {
                IServiceReader response = _onlineDevice.EndExecuteService(result);

                // read all available tags
                foreach (IServiceTagReader tag in response)
                {
                    if (tag.TagId == Std66ServiceTags.GroupResult)
                    {
                        foreach (IServiceTagReader resultTag in tag)
                        {
                            foreach (IServiceTagReader objTag in resultTag)
                            {
                                if (objTag.TagId == ResultErrorTag)
                                {
                                    nError = objTag.ReadUShort();
                                    break;
                                }
                                else
                                {
                                    objTag.ReadBytes();
                                }
                            }
                        }
                    }
                    else
                    {
                        nError = tag.ReadUShort();
                    }
                }

                if (nError != 0)
                {
                    string stError = "";
                    switch (nError)
                    {
                        case ErrorCodes.Nmo_DcAccessError:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidFile");
                            break;
                        case ErrorCodes.Nmo_DcInvalidId:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError");
                            break;
                        case ErrorCodes.Nmo_DcInvalidResult:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidResultPackage");
                            break;
                        case ErrorCodes.Nmo_DcDuplicateFileTransfer:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrFileTransferDuplicate");
                            break;
                        case ErrorCodes.Nmp_DcFileSize:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileSizeError");
                            break;
                        case ErrorCodes.Nmp_DcFileCrc:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileCRCError");
                            break;
                        default:
                            stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenameFailed");
                            break;
                    }
                    _handler.Exception = new Exception(stError);
                }
                
            }
            catch (Exception ex)
            {
                _handler.Exception = ex;
            }
            _handler.Complete();
        }

        /// <summary>
        /// Same order as EndRenameDir: wait, rethrow a stored error, then validate and dispose only
        /// on success.
        /// </summary>
        public void EndRenameFile(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");

            FunctionServiceAsyncHandler handler = result as FunctionServiceAsyncHandler;
            if (handler == null) throw new ArgumentException(string.Empty, "result");

            handler.AsyncWaitHandle.WaitOne();

            if (handler.Exception != null)
            {
                throw handler.Exception;
            }
            handler.Validate();

            handler.Dispose();
        }

        public bool GetFreeDiskSpace(string stDirectory, out ulong uiFreeBytes)
        {
            uiFreeBytes = 0;
            return false;
        }

        #endregion
    }
}
