// Part of the stand-in for the platform: the device model's PLCopenXML exporter {034EF58E-...} and
// importer {BA96D5DF-...}, used by part 002 for configurations: they write and read a device's
// identification and parameter values in the configuration's vendor data (<Device>).
using System;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>
    /// Writes a device's identification (type, id, version) and each parameter's id and value as a
    /// Device element, and reads that same layout back. Import adds a device named after the
    /// configuration under the parent, sets the value of each parameter whose id it finds, and
    /// hands the modified object back to the object manager in a finally block.
    /// </summary>
    public interface IDeviceExporter
    {
        void Export(XmlWriter writer, IDeviceObject device);
    }

    public interface IDeviceExporterFactory
    {
        IDeviceExporter CreateExporter(string stFormat);
    }

    [TypeGuid("{034EF58E-3556-48c3-A4FF-38B0B25125C0}")]
    public class PLCopenDeviceExporterFactory : IDeviceExporterFactory
    {
        public IDeviceExporter CreateExporter(string stFormat)
        {
            return new PLCopenDeviceExporter();
        }

        private class PLCopenDeviceExporter : IDeviceExporter
        {
            /// <example><Device><DeviceType><DeviceIdentification><Type/><Id/><Version/></DeviceIdentification></DeviceType><Parameter ParameterId="" Value=""/>*</Device></example>
            public void Export(XmlWriter writer, IDeviceObject device)
            {
                writer.WriteStartElement("Device");
                writer.WriteStartElement("DeviceType");
                writer.WriteStartElement("DeviceIdentification");
                writer.WriteElementString("Type", device.DeviceIdentification.Type.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Id", device.DeviceIdentification.Id);
                writer.WriteElementString("Version", device.DeviceIdentification.Version);
                writer.WriteEndElement();
                writer.WriteEndElement();
                if (device.DeviceParameterSet != null)
                {
                    foreach (IParameter parameter in device.DeviceParameterSet)
                    {
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("ParameterId", parameter.Id.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Value", parameter.Value ?? string.Empty);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
        }
    }

    [TypeGuid("{BA96D5DF-9F29-43F3-B5BD-4C613474D548}")]
    public class PLCopenDeviceImporterFactory : IPLCopenDeviceImporterFactory
    {
        public IPLCopenDeviceImporter CreateImporter(IPLCopenXMLConfigImportObject configuration, int nIndex, XmlNode deviceData)
        {
            return new PLCopenDeviceImporter(configuration, nIndex, deviceData as XmlElement);
        }

        private class PLCopenDeviceImporter : IPLCopenDeviceImporter
        {
            private readonly IPLCopenXMLConfigImportObject _configuration;
            private readonly int _nIndex;
            private readonly XmlElement _deviceData;

            internal PLCopenDeviceImporter(IPLCopenXMLConfigImportObject configuration, int nIndex, XmlElement deviceData)
            {
                _configuration = configuration;
                _nIndex = nIndex;
                _deviceData = deviceData;
            }

            /// <summary>Devices go at the top of a project or under a device; without device data nothing is made.</summary>
            public bool AcceptsParentObject(IObject parentObject)
            {
                return _deviceData != null && _deviceData.Name == "Device" && (parentObject == null || parentObject is IDeviceObject);
            }

            public Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
            {
                XmlElement identificationElement = _deviceData != null && _deviceData["DeviceType"] != null ? _deviceData["DeviceType"]["DeviceIdentification"] : null;
                if (identificationElement == null)
                {
                    reporter.ReportError(string.Format("Configuration {0}: no device identification.", _configuration.Name));
                    return Guid.Empty;
                }
                IDeviceIdentification identification = DeviceObjectFactory.Identify(
                    int.Parse(identificationElement["Type"].InnerText, CultureInfo.InvariantCulture),
                    identificationElement["Id"].InnerText, identificationElement["Version"].InnerText, null);
                Guid guid = DeviceCommand.AddDevice(nProjectHandle, parentObjectGuid, -1, identification, _configuration.Name);
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
                try
                {
                    IParameterSet parameters = ((IDeviceObject)meta.Object).DeviceParameterSet;
                    foreach (XmlNode node in _deviceData.ChildNodes)
                    {
                        XmlElement parameterElement = node as XmlElement;
                        if (parameterElement == null || parameterElement.Name != "Parameter" || parameters == null)
                            continue;
                        IParameter parameter = parameters.GetParameter(long.Parse(parameterElement.GetAttribute("ParameterId"), CultureInfo.InvariantCulture));
                        if (parameter != null)
                            parameter.Value = parameterElement.GetAttribute("Value");
                    }
                }
                finally
                {
                    SystemInstances.ObjectMgr.SetObject(meta, true, null);
                }
                return guid;
            }
        }
    }
}
