// Part of the stand-in for the platform: the project archive service and its categories and items
// (the service is ProjectArchiveService of part 059; categories come from several parts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ProjectArchive
{
    public enum PromptOverwriteResult
    {
        Yes,
        YesToAll,
        No,
        Cancel,
        /// <summary>The answers of the library archive category (part 027): ask, overwrite, skip.</summary>
        Ask,
        Overwrite,
        Skip
    }

    public enum PromptErrorResult
    {
        Retry,
        Ignore,
        Abort,
        Cancel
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

        string GetArchiveItemDisplayName(string stArchiveItemId);

        void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream);

        bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);

        void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds);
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

    /// <summary>The service with its dialogs: choosing what to save and what to extract.</summary>
    public interface IProjectArchiveService2 : IProjectArchiveService
    {
        DialogResult SelectArchiveContentsToSave(IWin32Window owner, int nProjectHandle, Guid persistenceGuid, out bool bIncludeProjectFile, out IEnumerable<IProjectArchiveItem> items, out IEnumerable<string> additionalFiles, out string stComment, out string stArchiveFileName, out bool bSendMail);
        DialogResult SelectArchiveContentsToExtract(IWin32Window owner, string stProjectName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> additionalFiles, string stComment, out string stProjectFilePathToExtract, out IEnumerable<IProjectArchiveItem> itemsToExtract, out IDictionary<string, string> additionalFilesToExtract);
        void GetArchiveItemContent(IProjectArchiveItem item, Stream archiveStream, out Stream dataStream);
    }

    /// <summary>Adds the compact archive of one PLC.</summary>
    public interface IProjectArchiveService3 : IProjectArchiveService2
    {
        bool CreateCompactPlcArchiveFile(int nProjectHandle, Guid guidPlcToArchive, List<Guid> objectsToRemove, bool bIncludeProjectFile, IEnumerable<IProjectArchiveItem> items, string stComment, Stream archiveStream);
    }

    /// <summary>Adds the device and library repositories that an extraction writes into.</summary>
    public interface IProjectArchiveService4 : IProjectArchiveService3
    {
        DialogResult SelectArchiveContentsToExtract(IWin32Window owner, string stProjectName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> additionalFiles, string stComment, out string stProjectFilePathToExtract, out string stDeviceRepositoryPath, out string stLibraryRepositoryPath, out IEnumerable<IProjectArchiveItem> itemsToExtract, out IDictionary<string, string> additionalFilesToExtract);
        bool ExtractArchiveFile(Stream archiveStream, string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, IEnumerable<IProjectArchiveItem> items, IDictionary<string, string> additionalFiles, IExtractProjectArchiveNotifyHandler notifyHandler);
    }

    /// <summary>Adds the archive file's name to the extraction dialog.</summary>
    public interface IProjectArchiveService5 : IProjectArchiveService4
    {
        DialogResult SelectArchiveContentsToExtract(IWin32Window owner, string archiveFile, string stProjectName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> additionalFiles, string stComment, out string stProjectFilePathToExtract, out string stDeviceRepositoryPath, out string stLibraryRepositoryPath, out IEnumerable<IProjectArchiveItem> itemsToExtract, out IDictionary<string, string> additionalFilesToExtract);
    }
}
