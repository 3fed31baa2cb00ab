// Part of the stand-in for the platform: file transfer to and from a device and its directory
// functions.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum DownloadProgress
    {
        NotStarted,
        PreparingTransfer,
        ReceivingData,
        Ended,
        // The symbol configuration's (part 133) names of the states.
        INITIALIZE = PreparingTransfer, RUNNING = ReceivingData, FINISH = Ended,
        Download,
        Finish,
        Finished,
        Idle,
        Initialize,
        Preparing,
        // Part 073's (trend recording, visu download) names: reading the file information, and aliases.
        ReadingFileInfo,
        Initializing = PreparingTransfer,
        Downloading = ReceivingData
    }

    public enum UploadProgress
    {
        Invalid,
        Started,
        Sending,
        Completed,
        Finish,
        Finished,
        Initialize,
        Preparing,
        Upload,
        // Part 073's (trend recording) names: reading the file information, and aliases.
        ReadingFileInfo,
        Initializing = Started,
        Uploading = Sending
    }

    public interface IDirInfo {
        uint Flag { get; set; }

        string GetFileSize();

        DateTime LastModification { get; }

        string Name { get; set; }
    }

    public interface IDirectoryFunctionService {
        IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string dirName);

        IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string fileName);

        IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string path, bool bWasAlreadyConnected);

        void CancelGetDirectoryInfo(IAsyncResult result);

        void CreateDirectory(string stDirName);

        void EndDeleteFile(IAsyncResult result);

        IDirInfo[] EndGetDirectoryInfo(IAsyncResult result);
    }

    public interface IDirectoryFunctionService2 : IDirectoryFunctionService {
        IAsyncResult BeginRenameDir(AsyncCallback callback, object state, string dirNameNew, string dirNameOld);

        IAsyncResult BeginRenameFile(AsyncCallback callback, object state, string fileNameNew, string fileNameOld);

        void EndRenameDir(IAsyncResult result);

        void EndRenameFile(IAsyncResult result);
    }

    public interface IDirectoryFunctionService3 : IDirectoryFunctionService2 { }

    public interface IFileDownload
    {
        IAsyncResult BeginDownload(bool bForceOverwrite, AsyncCallback callback, object state);
    }

    public interface IFileDownload2 : IFileDownload
    {
        /// <summary>The state of the download and the bytes sent of all.</summary>
        void GetProgress(IAsyncResult asRes, out DownloadProgress state, out long lBytesSent, out long lBytesTotal);

        void EndDownload(IAsyncResult result);

        void CancelDownload(IAsyncResult result);
    }

    public interface IFileUpload { }

    public interface IFileUpload2 : IFileUpload {
        IAsyncResult BeginUpload(bool _bforceOverride, AsyncCallback callback, object state);

        void CancelUpload(IAsyncResult result);

        void EndUpload(IAsyncResult result);

        void GetProgress(IAsyncResult asRes, out UploadProgress state, out long lBytesSent, out long lBytesTotal);
    }

    public interface IFileUpload3 : IFileUpload2 {
        void SetHostPath(string sHostPath);
    }
}
