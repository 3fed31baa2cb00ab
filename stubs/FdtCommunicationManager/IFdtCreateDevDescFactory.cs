// Part of the stand-in for the platform: the factories of the FDT communication manager that make
// device descriptions from device type managers (the device repository imports their files anew),
// and what they know of their bus (its category, the bus address of a device and its place in the DTM's parameters).
using System;
using System.Xml;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtCreateDevDescFactory
    {
        /// <summary>The FDT category (protocol id) of the factory's bus.</summary>
        Guid GetBusCategory { get; }

        /// <summary>Whether the factory supports the protocols (a ProtocolInfo[] of the DTM catalogue).</summary>
        FdtProtocolSupport CheckRequiredProtocols(object info);

        /// <summary>Installs a description of the device type nIndex of the DTM (a DTMInfo of the catalogue); its identification, null where none was made.</summary>
        IDeviceIdentification AddDtmToDeviceRepository(object info, int nIndex, string stPath);
    }

    public interface IFdtCreateDevDescFactory2 : IFdtCreateDevDescFactory
    {
        string BusSpecificAddressName { get; }

        bool ProvidesOwnBusAddressParameter { get; }

        bool ValidateBusAddress(string stBusAddress);

        void SetBusAddressToDeviceObject(IParameterSet2 paramSet, string stBusAddress);

        string GetCurrentBusAddressFromDeviceObject(int nProjectHandle, Guid objectGuid);

        /// <summary>The DTM's parameter XML with the new bus address, empty where it holds none.</summary>
        string GetXmlForSettingNewBusAddress(XmlDocument dtmParameterXml, string stNewBusAddress);
    }

    public interface IFdtCreateDevDescFactory3 : IFdtCreateDevDescFactory2
    {
        bool IsPrimaryFactory { get; }

        bool UsesStandardFdtBusAddressMechanism { get; }
    }

    public interface IFdtCreateDevDescFactory4 : IFdtCreateDevDescFactory3
    {
        /// <summary>The bus's logo (an Image), null where there is none.</summary>
        object BusImage { get; }
    }
}
