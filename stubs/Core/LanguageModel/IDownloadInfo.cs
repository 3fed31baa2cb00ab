// Part of the stand-in for the platform: what the compiler hands to a download (the code pieces of an
// application, its external references) and what a device reports of its application's content.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICodePiece { }

    public interface ICodePiece2 : ICodePiece { }

    public interface IExternalReference { }

    public interface IDownloadInfo { }

    public interface IDownloadInfo2 : IDownloadInfo { }

    public interface IDownloadInfo3 : IDownloadInfo2 { }

    public interface IDownloadInfo4 : IDownloadInfo3 { }

    public interface IDownloadInfo5 : IDownloadInfo4 { }

    public interface IDownloadInfo6 : IDownloadInfo5 { }

    public interface IApplicationContent { }
}
