// Part of the stand-in for the platform: the controls that connector editor parts add to the status page of
// the device editor (a factory, marked by AdditionalControlFactoryAttribute, matched by device and connector).
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IStatusPageAdditionalControl
    {
        int ConnectorId { get; set; }

        IConnectorEditorFrame ConnectorEditorFrame { get; set; }

        UserControl GetControl();
    }

    public interface IStatusPageAdditionalControlFactory
    {
        bool GetMatch(IDeviceObject deviceObject, IConnector connector);

        IStatusPageAdditionalControl GetAddtionalControl(IDeviceObject deviceObject, IConnector connector);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AdditionalControlFactoryAttribute : Attribute
    {
    }
}
