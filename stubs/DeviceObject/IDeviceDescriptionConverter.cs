// Part of the stand-in for the platform: a converter plug-in that turns a device description file of
// another format into device descriptions of the repository, and its factory; the messages and
// notifications of an import; plug-ins that name the files or XML roots they convert, and
// customizations of a description before it is installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceDescriptionConverter
    {
        /// <summary>Reads the file; false where it isn't of the converter's format.</summary>
        bool Import(Stream stream, string stStreamName);

        int DeviceDescriptionCount { get; }

        /// <summary>Writes the description with the index to the stream.</summary>
        string GetDeviceDescription(int nIndex, Stream stream);
    }

    public interface IDeviceDescriptionConverterFactory
    {
        string Name { get; }

        IDeviceDescriptionConverter Create();

        /// <summary>The open file dialog filter of the files the converter reads ("Name|*.ext").</summary>
        string FileFilter { get; }
    }

    public enum DeviceDescriptionMessageSeverity
    {
        Error,
        Warning,
        Information,
        ERROR = Error,
        Info = Information,
        INFORMATION = Information
    }

    /// <summary>A message of a converter about the file it imports.</summary>
    public class ConverterMessage
    {
        public ConverterMessage(DeviceDescriptionMessageSeverity severity, string stMessage, string stTooltip)
        {
            Severity = severity;
            Message = stMessage;
            Tooltip = stTooltip;
        }

        public DeviceDescriptionMessageSeverity Severity { get; private set; }

        public string Message { get; private set; }

        public string Tooltip { get; private set; }
    }

    public interface IDeviceDescriptionConverterMessages
    {
        List<ConverterMessage> Messages { get; }
    }

    public class DeviceConverterNotificationEventArgs : EventArgs
    {
        public DeviceConverterNotificationEventArgs(string stFileName, string stMessage)
        {
            FileName = stFileName;
            Message = stMessage;
        }

        public string FileName { get; private set; }

        public string Message { get; private set; }
    }

    public delegate void DeviceConverterNotificationHandler(object sender, DeviceConverterNotificationEventArgs e);

    public interface IDeviceDescriptionConverter2 : IDeviceDescriptionConverter
    {
        /// <summary>As Import; the handler is told what the user should know.</summary>
        bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler);

        /// <summary>Releases what the imports left (temporary files).</summary>
        void CleanUp();
    }

    /// <summary>A converter that imports its installed descriptions again when it is newer.</summary>
    public interface IDeviceDescriptionConverter3 : IDeviceDescriptionConverter2
    {
        uint[] ResponsibleDeviceTypes { get; }

        /// <summary>True where the description made by the converter version must be imported again.</summary>
        bool CheckUpdateImportFile(Version pluginVersionInstalled, IDeviceDescription devdesc);

        Version GetImportPluginVersion(IDeviceDescription devdesc);

        void StartReImport();

        bool ReImport(Stream stream, string stStreamName, IDeviceDescription devdesc);

        void EndReImport();
    }

    public interface IDeviceDescriptionConverter4 : IDeviceDescriptionConverter3
    {
        bool CheckUpdateExternalConverterFile(Version pluginVersionInstalled, IDeviceDescription devdesc);

        Version GetExternalConverterPluginVersion(IDeviceDescription devdesc);
    }

    /// <summary>A converter of the files with these extensions (".eds").</summary>
    public interface IFileDescriptionConverter
    {
        string[] FileExtensions { get; }
    }

    /// <summary>A converter of the XML files with these root elements.</summary>
    public interface IXmlDescriptionConverter
    {
        string[] XmlRootElements { get; }
    }

    /// <summary>Changes a description before it is installed.</summary>
    public interface IDevdescBuilderCustomizationFactory
    {
        /// <summary>True where the customization applies to descriptions of the converter factory and device.</summary>
        bool GetMatch(Guid converterFactoryGuid, IDeviceIdentification deviceId);

        /// <summary>Writes the changed description to the stream; false where nothing changed.</summary>
        bool CustomizeDevdesc(XmlDocument xmlDoc, Stream stream);
    }
}
