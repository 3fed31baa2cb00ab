// Part of the stand-in for the platform: the additional controls that fieldbus parts put on the main page of the DTM
// editor of a device (their own parameters beside the DTM's), and the factories that make them.
using System;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public delegate void FdtAdditionalControlIsModifed(object sender, EventArgs e);

    /// <summary>A value that the DTM editor hands on to the additional control.</summary>
    public enum CustomParameterType
    {
        BusAddress
    }

    public interface IFdtAdditionalControl
    {
        UserControl GetControl();
    }

    public interface IFdtAdditionalControl2 : IFdtAdditionalControl
    {
        event FdtAdditionalControlIsModifed IsModified;

        void UpdateControlStates(bool bEnable);

        /// <summary>Saves the control's parameters into the connector; the DTM's parameter XML as the control changed it.</summary>
        XmlDocument SaveCustomParameter(IConnector con, XmlDocument dtmParameterXml);

        void ReloadCustomParameter();
    }

    public interface IFdtAdditionalControl3 : IFdtAdditionalControl2
    {
        void SetCustomParameter(CustomParameterType paramType, string value);
    }

    public interface IFdtAdditionalControlFactory
    {
        /// <summary>How well the factory fits the device's connector: 200 fits, -1 not at all.</summary>
        int GetMatch(IDeviceObject deviceObject, IConnector connector);

        IFdtAdditionalControl GetAdditionalControl(IConnector connector, IConnectorEditorFrame connEditorFrame);
    }
}
