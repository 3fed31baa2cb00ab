// Part of the stand-in for the platform: the device manager's infos of project objects and its device
// buffers (the devices of the primary project that a predicate picks, found when read).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceManager
    {
        public IDeviceManagerBuffer CreateDeviceBuffer(Predicate<IDeviceManagerInfo> predicate)
        {
            return new DeviceManagerBuffer(this, predicate);
        }

        public IDeviceManagerInfo CreateInfo(int nProjectHandle, Guid objectGuid)
        {
            return new DeviceManagerInfo(nProjectHandle, objectGuid);
        }

        public IDeviceManagerInfo CreateInfo(IDeviceObject device)
        {
            return new DeviceManagerInfo(device);
        }

        public IEnumerable<IDeviceManagerInfo> GetChildDevices(IConnector connector)
        {
            List<IDeviceManagerInfo> children = new List<IDeviceManagerInfo>();
            IDeviceObject device = connector.GetDeviceObject();
            IMetaObject mo = device != null ? device.MetaObject : null;
            if (mo == null)
                return children;
            foreach (Guid child in mo.SubObjectGuids)
            {
                IDeviceManagerInfo info = new DeviceManagerInfo(mo.ProjectHandle, child);
                if (info.IsDevice)
                    children.Add(info);
            }
            return children;
        }

        private class DeviceManagerInfo : IDeviceManagerInfo
        {
            private readonly IObject _object;

            internal DeviceManagerInfo(int nProjectHandle, Guid objectGuid)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
                if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                    _object = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object;
            }

            public bool IsDevice
            {
                get { return _object is IDeviceObject; }
            }

            public IObject Object
            {
                get { return _object; }
            }

            /// <summary>The info of the device object itself (e.g. one taken for change).</summary>
            internal DeviceManagerInfo(IDeviceObject device)
            {
                _object = device;
                ProjectHandle = device.MetaObject.ProjectHandle;
                ObjectGuid = device.MetaObject.ObjectGuid;
            }

            public int ProjectHandle { get; private set; }

            public Guid ObjectGuid { get; private set; }

            public IList<IConnector> FindConnectors(int nModuleType, ConnectorRole role)
            {
                return FindConnectors(nModuleType, (ConnectorRole?)role);
            }

            public IList<IConnector> FindConnectors(int nModuleType, ConnectorRole? role)
            {
                List<IConnector> connectors = new List<IConnector>();
                IDeviceObject device = _object as IDeviceObject;
                if (device != null)
                {
                    foreach (IConnector connector in device.Connectors)
                    {
                        if (connector.ModuleType == nModuleType && (role == null || connector.ConnectorRole == role.Value))
                            connectors.Add(connector);
                    }
                }
                return connectors;
            }
        }

        private class DeviceManagerBuffer : IDeviceManagerBuffer
        {
            private readonly DeviceManager _manager;
            private readonly Predicate<IDeviceManagerInfo> _predicate;

            internal DeviceManagerBuffer(DeviceManager manager, Predicate<IDeviceManagerInfo> predicate)
            {
                _manager = manager;
                _predicate = predicate;
            }

            public Guid[] DeviceGuids
            {
                get
                {
                    List<Guid> guids = new List<Guid>();
                    IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                    if (project == null)
                        return guids.ToArray();
                    foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(project.Handle))
                    {
                        IDeviceManagerInfo info = _manager.CreateInfo(project.Handle, guid);
                        if (info.IsDevice && _predicate(info))
                            guids.Add(guid);
                    }
                    return guids.ToArray();
                }
            }
        }
    }
}
