/*
 * Holds the numeric tag ids, transfer directions and error codes of a file-transfer exchange, a
 * FileInfo record of name, CRC, size and session id, and an IAsyncResult object. Several names
 * share a value, so Data and DataAck (5), DataSize and DataSizeAck (6) and End and EndAck (7)
 * cannot be told apart by number alone.
 */
using System;
using System.IO;

namespace PELTELOR.ElreVia.OnlineManager
{
    class FileTransferTags
    {
        /// <summary>
        /// Read under BinTag's rule, the ids with bit 0x80 set, such as 0x81, 0x84 and 0x8D, would
        /// be container tags and the others, including 0xFF7F, data tags.
        /// </summary>
        public const int FileInfoAck = 0x81;

        public FileTransferTags()
        {
        }

        public const int FileName = 1;
        public const int FileInfo = 2;
        public const int SessionId = 3;
        public const int StartInfo = 4;
        public const int StartInfoAck = 0x84;
        public const int Data = 5;
        public const int DataAck = 5;
        public const int DataSize = 6;
        public const int DataSizeAck = 6;
        public const int End = 7;
        public const int EndAck = 7;
        public const int Error = 8;
        public const int GetSafedSignatureAck = 9;
        public const int GetFileName = 10;
        public const int DirectoryName = 11;
        public const int DirectoryHandle = 12;
        public const int GetTagEntryName = 14;
        public const int GetDirectoryInfo = 15;
        public const int Type = 16;
        public const int GetFreeSpace = 17;
        public const int StartDirectoryAck = 0x8D;
        public const int ErrorPaket = 0xFF7F;
        public const int ReplayDirectoryHandle = 31;
    }

    class FileTransferType
    {
        public const int Download = 1;
        public const int Upload = 2;
    }

    class FileTransferErrors
    {
        /// <summary>
        /// The codes are not contiguous, running from 0 up to 2049, so they cannot serve as array
        /// indexes.
        /// </summary>
        public const int Ok = 0;
        public const int ErrFailed = 1;
        public const int ErrParameter = 2;
        public const int ErrNotImplemented = 12;
        public const int ErrInvalidResultPackage = 13;
        public const int ErrComunication = 14;
        public const int ErrFileRemaining = 27;
        public const int ErrFileNoObject = 16;
        public const int ErrFileTransferDuplicate = 18;
        public const int ErrEndOfObjectReached = 21;
        public const int ErrFileSizeMismatch = 2048;
        public const int ErrFileCRCMismatch = 2049;
        public const int ErrCmdGroupNotFound = 770;
        public const int ErrDiskFull = 41;
        public const int ErrServiceExec = 19;
    }

    public class FileInfo
    {
        private string stName;
        private uint uiCRCCheckSum;
        private ulong ulSize;
        private uint uiSessionID;

        public string Name
        {
            get { return stName; }
            set { stName = value; }
        }

        public uint CRCCheckSum
        {
            get { return uiCRCCheckSum; }
            set { uiCRCCheckSum = value; }
        }

        public ulong Size
        {
            get { return ulSize; }
            set { ulSize = value; }
        }

        public uint SessionID
        {
            get { return uiSessionID; }
            set { uiSessionID = value; }
        }
    }

    /// <summary>
    /// Every IAsyncResult member returns a constant, never completed, never synchronous and no wait
    /// handle, while AsyncState gives back the state passed to the constructor.
    /// </summary>
    public class FileTransferAsyncHandler : IAsyncResult
    {
        private AsyncCallback _callback;
        private object _state;

        #region Constructor

        public FileTransferAsyncHandler(AsyncCallback callback, object state)
        {
            _callback = callback;
            _state = state;
        }

        #endregion

        #region IAsyncResult Member

        public object AsyncState
        {
            get { return _state; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return null; }
        }

        public bool IsCompleted
        {
            get { return false; }
        }
        #endregion
    }
}
