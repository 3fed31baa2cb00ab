// Part of the stand-in for the platform: the PLCopenXML import and export services, their files,
// objects, settings and reporters (the services are PLCopenXMLImportService/PLCOpenXMLExportService
// of part 002).
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>How an import treats an object whose name is already taken.</summary>
    public enum ConflictResolve
    {
        Skip,
        Replace,
        Rename,
        Copy
    }

    public interface IPLCopenXMLImportReporter
    {
        void ReportError(string stMessage);
        void ReportWarning(string stMessage);
        ConflictResolve ResolveConflict(int nProjectHandle, Guid objectGuid);
        void ReportAdded(int nProjectHandle, Guid objectGuid);
        void ReportReplaced(int nProjectHandle, Guid objectGuid);
        void ReportSkipped(string stObjectName);
        bool Aborting { get; }
    }

    public interface IPLCopenXMLExportReporter
    {
        void ReportError(int nProjectHandle, Guid objectGuid, string stMessage);
        void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage);
    }

    /// <summary>An object of a project that can be exported, with its subtree.</summary>
    public interface IPLCopenXMLExportObject
    {
        IPLCopenXMLExportObject[] Children { get; }
        IPLCopenXMLExportObject Parent { get; }
        bool RequiresParentObject { get; }
        string Name { get; }
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        bool MarkedForExport { get; set; }
    }

    /// <summary>An object read from a PLCopenXML file, with its subtree.</summary>
    public interface IPLCopenXMLImportObject
    {
        IPLCopenXMLImportObject[] Children { get; }
        string Name { get; }
        bool AcceptsParentObject(IObject obj);
    }

    public interface IPLCopenXMLFile
    {
        IPLCopenXMLImportObject[] Objects { get; }
    }

    public interface IPLCopenXMLExportSettings
    {
        bool ExportDeclarationsAsPlainText { get; set; }
        bool ExportFolderStructure { get; set; }
    }

    public interface IPLCopenXMLExportService
    {
        IPLCopenXMLExportObject CreateExportObject(int nProjectHandle, Guid objectGuid);
        void Export(int nProjectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, IPLCopenXMLExportReporter reporter);
    }

    public interface IPLCopenXMLExportService2 : IPLCopenXMLExportService
    {
        void Export(int nProjectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, bool bExportFolderStructure, IPLCopenXMLExportReporter reporter);
    }

    public interface IPLCopenXMLExportService3 : IPLCopenXMLExportService2
    {
        IPLCopenXMLExportSettings CreateExportSettings();
        void Export(int projectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter);
    }

    public interface IPLCopenXMLImportService
    {
        IPLCopenXMLFile Open(Stream stream);
        void Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLFile file, IEnumerable<IPLCopenXMLImportObject> objects, bool bImportContentHeader, IPLCopenXMLImportReporter reporter);
    }

    public interface IPLCopenXMLImportService2 : IPLCopenXMLImportService
    {
        void Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLFile file, IEnumerable<IPLCopenXMLImportObject> objects, bool bImportContentHeader, bool bImportFolderStructure, IPLCopenXMLImportReporter reporter);
    }
}
