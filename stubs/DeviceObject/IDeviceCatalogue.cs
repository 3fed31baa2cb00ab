// Part of the stand-in for the platform: the device catalogue (the control of part 154 that Add
// Device shows), its filters, and the factories that decide which devices it offers.
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>The device command the catalogue is shown for.</summary>
    public enum AddDeviceContext
    {
        Add,
        Insert,
        Plug,
        Update
    }

    public interface IDeviceCatalogueFilter
    {
        bool Match(IDeviceDescription device);
    }

    public interface IDeviceCatalogueFilter2 : IDeviceCatalogueFilter
    {
        /// <summary>As Match; bError tells that the filter could not decide.</summary>
        bool Match(IDeviceDescription device, out bool bError);
    }

    /// <summary>Decides on the devices the catalogue offers under the selected object.</summary>
    public interface IDeviceCatalogueFactory
    {
        /// <summary>True where the factory decides on the device; bDoNotShowDevice hides it.</summary>
        bool Match(IMetaObjectStub mos, IDeviceDescription devdesc, IRepositorySource source, out bool bDoNotShowDevice);
    }

    public interface IDeviceCatalogueFactory2 : IDeviceCatalogueFactory
    {
        bool Match(IMetaObjectStub mos, IDeviceDescription devdesc, IRepositorySource source, out bool bDoNotShowDevice, AddDeviceContext context);
    }

    public interface IDeviceCatalogue
    {
        /// <summary>The control to place in a dialog.</summary>
        Control Control { get; }

        /// <summary>The selected device, null for none.</summary>
        IDeviceDescription SelectedDevice { get; }

        /// <summary>A filter that matches the devices that fit a connector with one of the interfaces.</summary>
        IDeviceCatalogueFilter CreateChildConnectorFilter(string[] interfaces);

        /// <summary>A filter that matches the controllers.</summary>
        IDeviceCatalogueFilter CreatePLCFilter();

        IDeviceCatalogueFilter Filter { get; set; }

        /// <summary>The device whose modules are offered too, null for none.</summary>
        IDeviceIdentification Context { get; set; }

        void BeginUpdate();

        void EndUpdate();

        event EventHandler SelectionChanged;
    }

    public interface IDeviceCatalogue2 : IDeviceCatalogue
    {
        /// <summary>The devices grouped by vendor families instead of categories.</summary>
        bool VendorSpecificStructure { get; set; }

        event EventHandler CatalogueTreeDoubleClick;
    }

    public interface IDeviceCatalogue3 : IDeviceCatalogue2
    {
        /// <summary>Only the versions of this device are offered, null for all devices.</summary>
        IDeviceIdentification VersionMatch { get; set; }
    }

    public interface IDeviceCatalogue4 : IDeviceCatalogue3
    {
        IDeviceIdentification[] SelectedDeviceIds { get; set; }

        bool MultiSelect { get; set; }
    }

    public interface IDeviceCatalogue5 : IDeviceCatalogue4
    {
        /// <summary>Only these devices are offered (from the next refill), null for all.</summary>
        IDeviceIdentification[] AllowOnly { get; set; }
    }

    public interface IDeviceCatalogue6 : IDeviceCatalogue5
    {
        AddDeviceContext AddDeviceContext { get; set; }
    }
}
