// Part of the stand-in for the platform: a device as I/O provider (the platform's device object is one, as
// parts 143 and 157 take it): below it are its connectors at the top of its I/O tree, above it the
// provider its child connector hangs on; its type is the device type, its own parameters the device's.
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject : IIoProvider
    {
        /// <summary>The connectors by which the device hangs in the tree (child role); a device without
        /// one (the controller) has its parent connectors below it.</summary>
        IIoProvider[] IIoProvider.Children
        {
            get
            {
                DeviceConnector[] connectors = ((DeviceConnectorCollection)Connectors).Connectors.ToArray();
                DeviceConnector[] children = connectors.Where(c => c.ConnectorRole == ConnectorRole.Child).ToArray();
                return (children.Length > 0 ? children : connectors).Cast<IIoProvider>().ToArray();
            }
        }

        IIoProvider IIoProvider.Parent
        {
            get
            {
                IIoProvider child = ((DeviceConnectorCollection)Connectors).Connectors.FirstOrDefault(c => c.ConnectorRole == ConnectorRole.Child);
                return child == null ? null : child.Parent;
            }
        }

        int IIoProvider.TypeId
        {
            get { return _nType; }
        }

        IParameterSet IIoProvider.ParameterSet
        {
            get { return DeviceParameterSet; }
        }

        IMetaObject IIoProvider.GetMetaObject()
        {
            return MetaObject;
        }

        /// <summary>The device's own parameters are those of one module of the device type.</summary>
        void IIoProvider.GetModuleAddress(out uint uiModuleType, out uint uiInstance)
        {
            uiModuleType = (uint)_nType;
            uiInstance = 0;
        }
    }
}
