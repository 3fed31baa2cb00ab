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
        PLCopenXMLObjectType Type { get; }
    }

    /// <summary>An object read from a PLCopenXML file, with its subtree.</summary>
    public interface IPLCopenXMLImportObject
    {
        IPLCopenXMLImportObject Parent { get; }
        IPLCopenXMLImportObject[] Children { get; }
        string Name { get; }
        bool AcceptsParentObject(IObject obj);
    }

    public interface IPLCopenXMLFile
    {
        IPLCopenXMLImportObject[] Objects { get; }
        IPLCopenXMLContentHeader ContentHeader { get; }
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

namespace PELTELOR.ElreVia.PLCopenXML
{
    public interface IPLCopenXMLImportSettings
    {
        bool ImportFolderStructure { get; set; }
        bool ImportContentHeader { get; set; }
    }

    public interface IPLCopenXMLImportService3 : IPLCopenXMLImportService2
    {
        IPLCopenXMLImportSettings CreateImportSettings();
        void Import(int projectHandle, Guid parentObjectGuid, IPLCopenXMLFile file, IEnumerable<IPLCopenXMLImportObject> objects, IPLCopenXMLImportSettings settings, IPLCopenXMLImportReporter reporter);
    }

    /// <summary>The fileHeader of a PLCopenXML file.</summary>
    public interface IPLCopenXMLFileHeader
    {
        string CompanyName { get; }
        string CompanyURL { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        string ProductRelease { get; }
        DateTime CreationDateTime { get; }
        string ContentDescription { get; }
    }

    /// <summary>The contentHeader of a PLCopenXML file.</summary>
    public interface IPLCopenXMLContentHeader
    {
        string Name { get; }
        string Version { get; }
        DateTime? ModificationDateTime { get; }
        string Organization { get; }
        string Author { get; }
        string Language { get; }
        string Comment { get; }
    }

    public interface IPLCopenXMLContentHeader2 : IPLCopenXMLContentHeader
    {
        IData[] AddData { get; }
    }

    /// <summary>A file with project-level add data.</summary>
    public interface IPLCopenXMLFile3 : IPLCopenXMLFile2
    {
    }

    public interface IPLCopenXMLFile2 : IPLCopenXMLFile
    {
        IPLCopenXMLFileHeader FileHeader { get; }
        IData[] AddData { get; }
        string GetDataElement(string stName);
    }

    /// <summary>A configuration (device) read from a file, imported through the device model's importer.</summary>
    public interface IPLCopenXMLConfigImportObject : IPLCopenXMLImportObject
    {
        IPLCopenDeviceImporter PLCopenDeviceImporter { get; }
    }

    /// <summary>The device model's importer of one configuration's device data.</summary>
    public interface IPLCopenDeviceImporter
    {
        bool AcceptsParentObject(IObject parentObject);
        Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter);
    }

    public interface IPLCopenDeviceImporterFactory
    {
        IPLCopenDeviceImporter CreateImporter(IPLCopenXMLConfigImportObject configuration, int nIndex, System.Xml.XmlNode deviceData);
    }
}
