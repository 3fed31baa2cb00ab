// Part of the stand-in for the platform: the event of a changed device parameter (the parameter, the
// connector it belongs to, -1 for the device's own, and the path of the changed sub element).
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public delegate void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs e);

    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(IParameter parameter, int nConnectorId, string[] path)
        {
            Parameter = parameter;
            ConnectorId = nConnectorId;
            Path = path;
        }

        public IParameter Parameter { get; private set; }

        public int ConnectorId { get; private set; }

        public string[] Path { get; private set; }
    }
}
