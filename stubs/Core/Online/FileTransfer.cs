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
        Ended
    }

    public enum UploadProgress
    {
        Invalid,
        Started,
        Sending,
        Completed
    }

    public interface IDirInfo { }

    public interface IDirectoryFunctionService { }

    public interface IDirectoryFunctionService2 : IDirectoryFunctionService { }

    public interface IDirectoryFunctionService3 : IDirectoryFunctionService2 { }

    public interface IFileDownload { }

    public interface IFileDownload2 : IFileDownload { }

    public interface IFileUpload { }

    public interface IFileUpload2 : IFileUpload { }

    public interface IFileUpload3 : IFileUpload2 { }
}
