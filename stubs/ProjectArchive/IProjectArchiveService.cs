// Part of the stand-in for the platform: the project archive service and its categories and items
// (the service is ProjectArchiveService of part 059; categories come from several parts).
using System;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.ProjectArchive
{
    public enum PromptOverwriteResult
    {
        Yes,
        YesToAll,
        No,
        Cancel
    }

    public enum PromptErrorResult
    {
        Retry,
        Ignore,
        Abort
    }

    /// <summary>Answers the questions of an archive extraction.</summary>
    public interface IExtractProjectArchiveNotifyHandler
    {
        PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText);
        PromptErrorResult PromptError(string stItemOrFile, string stReason);
    }

    /// <summary>A kind of content that a project archive can hold (libraries, devices, ...).</summary>
    public interface IProjectArchiveCategory
    {
        string Name { get; }
        string Description { get; }
        bool SelectByDefault { get; }
        IEnumerable<string> GetArchiveItemIds(int nProjectHandle);
    }

    /// <summary>A category that writes its items into the archive and restores them.</summary>
    public interface IProjectArchiveCategory2 : IProjectArchiveCategory
    {
        string GetArchiveItemDisplayName(string stArchiveItemId);

        void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream);

        bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);

        bool ExtractArchiveItem(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);

        /// <summary>Called once the items of an extraction are restored.</summary>
        void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds);

        void FinishArchiveItems(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string[] stArchiveItemIds);
    }

    public interface IProjectArchiveItem
    {
        IProjectArchiveCategory Category { get; }
        string Id { get; }
    }

    public interface IProjectArchiveService
    {
        bool CreateArchiveFile(int nProjectHandle, bool bIncludeProjectFile, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> additionalFiles, string stComment, Stream archiveStream);
        void LoadArchiveFile(Stream archiveStream, out string stProjectName, out IEnumerable<IProjectArchiveItem> items, out IEnumerable<string> additionalFiles, out string stComment);
        bool ExtractArchiveFile(Stream archiveStream, string stProjectFilePath, IEnumerable<IProjectArchiveItem> items, IDictionary<string, string> additionalFiles, IExtractProjectArchiveNotifyHandler notifyHandler);
    }
}
