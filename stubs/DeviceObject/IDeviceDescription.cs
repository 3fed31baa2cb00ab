// Part of the stand-in for the platform: an installed device description (DeviceDescription of part
// 154 implements the family), what it says about the device (IDeviceInfo), and a collection of
// descriptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceInfo
    {
        string Name { get; }

        string Description { get; }

        string Vendor { get; }

        string OrderNumber { get; }

        /// <summary>The device categories (numbers of IDeviceCategory.Category) the device is filed under.</summary>
        int[] Categories { get; }

        /// <summary>The families, each "VendorId:FamilyId".</summary>
        string[] Families { get; }

        /// <summary>The small icon of the device, null for none.</summary>
        Icon Icon { get; }

        /// <summary>The picture of the device, null for none.</summary>
        Image Image { get; }

        /// <summary>The files the description adds under their keys (e.g. the native description).</summary>
        IRepositoryFileReferenceCollection AdditionalFiles { get; }
    }

    public interface IDeviceInfo2 : IDeviceInfo
    {
        /// <summary>The name a new device object gets, null for none.</summary>
        string DefaultInstanceName { get; }
    }

    public interface IDeviceInfo3 : IDeviceInfo2
    {
        /// <summary>Releases the icon handed out by Icon.</summary>
        void DestroyIcon();
    }

    public interface IDeviceInfo4 : IDeviceInfo3
    {
        /// <summary>The vendor's own XML text of the description (its Custom element), null for none.</summary>
        string Custom { get; }
    }

    public interface IDeviceDescription
    {
        IDeviceIdentification DeviceIdentification { get; }

        IDeviceInfo DeviceInfo { get; }

        IRepositoryFileReferenceCollection FileReferences { get; }

        IConnectorCollection Connectors { get; }

        IParameterSet DeviceParameterSet { get; }

        IDeviceAttributesCollection Attributes { get; }

        /// <summary>Not offered in the device catalogue.</summary>
        bool HideInCatalogue { get; }

        /// <summary>May be added at the top of a project (it has no connector to a parent).</summary>
        bool AllowTopLevel { get; }

        ICustomItemList CustomItems { get; }

        /// <summary>The element of the name and namespace inside the device's &lt;ExtendedSettings&gt;, or null.</summary>
        XPathNavigator GetExtendedSettings(string name, string namespaceUri);
    }

    public interface IDeviceDescription2 : IDeviceDescription
    {
        IStringTable2 StringTable { get; }
    }

    public interface IDeviceDescription3 : IDeviceDescription2
    {
        IStringTable3 StringTable3 { get; }
    }

    public interface IDeviceDescription4 : IDeviceDescription3
    {
        /// <summary>The devices that the logical devices of this description stand for.</summary>
        IDeviceIdentification[] MatchingLogicalDevices { get; }
    }

    public interface IDeviceDescription5 : IDeviceDescription4
    {
        List<string> CompatibleVersions { get; }

        /// <summary>The version of the converter that made the description.</summary>
        Version ImportPluginVersion { get; set; }
    }

    public interface IDeviceDescription6 : IDeviceDescription5
    {
        /// <summary>The description must be imported again.</summary>
        bool DevDescInvalid { get; set; }
    }

    public interface IDeviceDescription7 : IDeviceDescription6
    {
        bool ExternalConverterPluginVersionSpecified { get; set; }

        Version ExternalConverterPluginVersion { get; set; }
    }

    public interface IDeviceDescription8 : IDeviceDescription7
    {
        bool ExternalConverterInvalid { get; set; }

        /// <summary>The devices inserted with this one (as the repository of part 154 reads them).</summary>
        IDeviceIdentification[] DependentDevices { get; }
    }

    public interface IDeviceDescription9 : IDeviceDescription8
    {
        /// <summary>The value of the functional attribute, null where the description has none.</summary>
        string GetFunctionalAttribute(string stKey);
    }

    /// <summary>The IDeviceDescription entries.</summary>
    public interface IDeviceCollection : IEnumerable
    {
        int Count { get; }
    }
}
