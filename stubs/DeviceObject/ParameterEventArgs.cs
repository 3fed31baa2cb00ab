// Part of the stand-in for the platform: the event of a parameter added to or removed from a device (the
// parameter and the connector it belongs to, -1 for the device's own).
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public delegate void ParameterEventHandler(object sender, ParameterEventArgs e);

    public class ParameterEventArgs : EventArgs
    {
        public ParameterEventArgs(IParameter parameter, int nConnectorId)
        {
            Parameter = parameter;
            ConnectorId = nConnectorId;
        }

        public IParameter Parameter { get; private set; }

        public int ConnectorId { get; private set; }
    }
}
