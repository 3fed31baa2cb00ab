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

        /// <summary>The changed data element (the parameter or one of its sub elements), where the sender gives it.</summary>
        public ParameterChangedEventArgs(IParameter parameter, IDataElement dataElement, int nConnectorId, string[] path)
            : this(parameter, nConnectorId, path)
        {
            DataElement = dataElement;
        }

        public IParameter Parameter { get; private set; }

        public IDataElement DataElement { get; private set; }

        public int ConnectorId { get; private set; }

        public string[] Path { get; private set; }
    }
}
