// Part of the stand-in for the platform: what the compiler hands to a download (the code pieces of an
// application, its external references) and what a device reports of its application's content.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICodePiece
    {
        /// <summary>Where the code goes on the device.</summary>
        IDataLocation Destination { get; }

        byte[] Code { get; }
    }

    public interface ICodePiece2 : ICodePiece
    {
        /// <summary>The bytes of the code that are sent.</summary>
        int Length { get; }
    }

    /// <summary>A function of another application or of the runtime that the code calls.</summary>
    public interface IExternalReference
    {
        string Name { get; }

        /// <summary>Where the device puts the function's address.</summary>
        IDataLocation PointerLocation { get; }
    }

    public interface IExternalReference2 : IExternalReference
    {
        uint CRC { get; }

        ISignature Signature { get; }
    }

    public interface IDownloadInfo
    {
        Guid CodeId { get; }

        Guid DataId { get; }

        IArea[] Areas { get; }

        ICodePiece[] CodePieces { get; }

        IExternalReference[] ExternalReferences { get; }

        IDataLocation CodeInitLocation { get; }

        IDataLocation GlobalInitPointerLocation { get; }

        IDataLocation GlobalExitPointerLocation { get; }

        IDataLocation RelocCodeLocation { get; }

        IDataLocation DownloadPOUPointerLocation { get; }
    }

    public interface IDownloadInfo2 : IDownloadInfo
    {
        IDataLocation TargetInformationLocation { get; }
    }

    public interface IDownloadInfo3 : IDownloadInfo2
    {
        IDataLocation FunctionReferenceResolutionLocation { get; }

        IExternalReference[] SystemApplicationReferences { get; }
    }

    public interface IDownloadInfo4 : IDownloadInfo3
    {
        IDataLocation SegmentInfoLocation { get; }
    }

    public interface IDownloadInfo5 : IDownloadInfo4
    {
        IDataLocation OnlineChange1Concurrent { get; }

        IDataLocation OnlineChange2Repeatable { get; }
    }

    public interface IDownloadInfo6 : IDownloadInfo5
    {
        IDataLocation ApplicationInfoLocation { get; }
    }

    public interface IApplicationContent { }
}
