// Part of the stand-in for the platform: a device's connector as I/O provider. Below a parent connector
// are the child connectors (of its interface) of the devices attached to it; below a child connector
// are the parent connectors of its own device.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceConnector : IIoProvider
    {
        public IIoProvider[] Children
        {
            get
            {
                if (ConnectorRole == ConnectorRole.Child)
                    return _owner.ParentConnectors.Cast<IIoProvider>().ToArray();
                List<IIoProvider> children = new List<IIoProvider>();
                IMetaObject mo = _owner.MetaObject;
                if (mo == null)
                    return children.ToArray();
                foreach (Guid guid in _owner.GetAttachedChildren(Interface, SlotCount > 0))
                {
                    DeviceObject child = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, guid).Object as DeviceObject;
                    if (child != null)
                        children.AddRange(child.Connectors.Cast<DeviceConnector>().Where(c => c.ConnectorRole == ConnectorRole.Child && c.Interface == Interface));
                }
                return children.ToArray();
            }
        }

        public IIoProvider Parent
        {
            get
            {
                if (ConnectorRole == ConnectorRole.Parent)
                    return _owner.Connectors.Cast<DeviceConnector>().FirstOrDefault(c => c.ConnectorRole == ConnectorRole.Child);
                IMetaObject mo = _owner.MetaObject;
                if (mo == null || mo.ParentObjectGuid == Guid.Empty)
                    return null;
                DeviceObject parent = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid).Object as DeviceObject;
                if (parent == null)
                    return null;
                return parent.Connectors.Cast<DeviceConnector>().FirstOrDefault(c => c.ConnectorRole == ConnectorRole.Parent && c.Interface == Interface);
            }
        }

        public int TypeId
        {
            get { return ModuleType; }
        }

        public IParameterSet ParameterSet
        {
            get { return HostParameterSet; }
        }

        public IMetaObject GetMetaObject()
        {
            return _owner.MetaObject;
        }

        /// <summary>The connector's module type, and its id as the instance on its device.</summary>
        public void GetModuleAddress(out uint uiModuleType, out uint uiInstance)
        {
            uiModuleType = (uint)ModuleType;
            uiInstance = (uint)ConnectorId;
        }
    }
}
