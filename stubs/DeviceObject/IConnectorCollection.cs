// Part of the stand-in for the platform: the connectors of a device (IDeviceObject.Connectors).
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>The IConnector entries, in their order.</summary>
    public interface IConnectorCollection : IEnumerable
    {
        int Count { get; }

        IConnector this[int nIndex] { get; }
    }

    public interface IConnectorCollection2 : IConnectorCollection
    {
        /// <summary>The connector of the id; a missing id throws.</summary>
        IConnector GetById(int nConnectorId);

        bool ContainsConnectorId(int nConnectorId);
    }
}
