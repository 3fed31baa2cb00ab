// Part of the stand-in for the platform: the source transfer of the online commands, the project's
// source archive uploaded from a device or downloaded to it (components by GUID, used by part 142).
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineCommands
{
    public interface ISourceUpload
    {
        /// <summary>Reads the source archive from the device into the file.</summary>
        void UploadWithParameters(IOnlineDevice onlineDevice, string stOutputPath);
    }

    public interface ISourceDownload
    {
    }

    public interface ISourceDownload2 : ISourceDownload
    {
        /// <summary>Writes the source archive of the device's project (with the extra categories) to the device.</summary>
        void DownloadWithParameters(IOnlineDevice onlineDevice, bool bCompact, bool bSilent, Guid deviceGuid, int nProjectHandle, Guid[] additionalCategories);
    }
}
