// Part of the stand-in for the platform: the services that export objects to and import them from
// the native XML format (implemented by ObjectCommands), with their error handling and results.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>How a service handles the errors of an export or import.</summary>
    [Flags]
    public enum ErrorHandling
    {
        /// <summary>Stop at the first error, with no message.</summary>
        Abort = 0,
        /// <summary>Write each error to the message view.</summary>
        Message = 1,
        WriteMessages = Message,
        /// <summary>Tell the user at the end whether there were errors.</summary>
        Prompt = 2,
        ReportErrors = Prompt,
        /// <summary>Throw the error to the caller.</summary>
        Throw = 4,
        ThrowExceptions = Throw,
        ThrowError = Throw,
        /// <summary>Collect the errors and report them together at the end.</summary>
        CollectErrors = 8,
        /// <summary>Skip an object that fails and go on with the next.</summary>
        SkipObject = 16,
        /// <summary>Skip a file that fails; where that is not possible, ask whether to overwrite.</summary>
        SkipFileOnErrorFallbackToOverwriteDialog = 32
    }

    public enum NativeXmlImportResult
    {
        Complete,
        CompleteWithErrors,
        CompleteButSomeObjectsWereSkipped,
        CompleteWithRemainingAffectingProjectChanges,
        Cancel
    }

    /// <summary>Picks the entries of the read files that are imported.</summary>
    public delegate ISVObjectStreamEntry[] EntryFilter(ISVObjectStreamEntry[] entries);

    public interface INativeImportProgressReporter
    {
        void HandleProgress(object sender, StructuredViewPasteNodeEventArgs e);
        void HandleConflict(object sender, StructuredViewPasteConflictEventArgs e);
        void HandleSkip(object sender, StructuredViewPasteSkipEventArgs e);
    }

    public interface INativeXmlExportService
    {
        void Export(IEnumerable<IPSNode> psNodes, string stDestination, bool bOneFilePerSubtree, Profile profile, string stProfileName, IArchiveReporter archiveReporter);
        void Export(IEnumerable<ISVNode> nodes, string stDestination, bool bOneFilePerSubtree, Profile profile, string stProfileName, IArchiveReporter archiveReporter);
    }

    public interface INativeXmlExportService2 : INativeXmlExportService
    {
        ErrorHandling ErrorHandling { get; set; }
    }

    public interface INativeXmlImportService
    {
        NativeXmlImportResult Import(IPSNode rootNode, IEnumerable<string> fileNames, EntryFilter filterEntries, INativeImportProgressReporter reporter);
        NativeXmlImportResult Import(ISVNode rootNode, IEnumerable<string> fileNames, EntryFilter filterEntries, INativeImportProgressReporter reporter);
        NativeXmlImportResult Import(int nProjectHandle, IEnumerable<string> fileNames, EntryFilter filterEntries, INativeImportProgressReporter reporter);
    }

    public interface INativeXmlImportService2 : INativeXmlImportService
    {
        ErrorHandling ErrorHandling { get; set; }
    }
}
