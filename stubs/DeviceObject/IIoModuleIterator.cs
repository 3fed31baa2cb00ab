// Part of the stand-in for the platform: walks the module tree of a device (the device, its connectors
// that host devices, the devices plugged into them, and so on), and the helper of one connector.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IIoModuleEditorHelper : IDisposable
    {
        /// <summary>The object that holds the connector (its device).</summary>
        Guid ObjectGuid { get; }

        IConnector GetConnector(bool bToModify);
    }

    /// <summary>A device or one of its connectors in the module tree.</summary>
    /// <summary>A module of the module tree: a device, or a connector of one (with its device's guid).</summary>
    public interface IIoModuleReference
    {
        Guid ObjectGuid { get; }

        bool IsConnector { get; }

        IIoModuleEditorHelper CreateEditorHelper();

        /// <summary>The module is an explicit connector (one that the device tree shows as an object of its own).</summary>
        bool IsExplicitConnector { get; }
    }

    public interface IIoModule : IIoModuleReference
    {
        bool IsConnector { get; }

        IIoModuleEditorHelper CreateEditorHelper();
    }

    public interface IIoModuleIterator : IDisposable
    {
        IIoModule Current { get; }

        bool MoveToFirstChild();

        bool MoveToNextSibling();

        bool MoveToParent();
    }

    public interface IIoModuleIterator2 : IIoModuleIterator
    {
    }

    /// <summary>The module tree below a device, built as it is walked: a device's children are its
    /// connectors that host devices, a connector's children the devices in its adapters.</summary>
    public class DeviceModuleIterator : IIoModuleIterator2
    {
        private class Module : IIoModule, IIoModuleEditorHelper
        {
            internal IDeviceObject Device;
            internal IConnector Connector;
            internal Module Parent;
            internal int Index;

            public bool IsConnector
            {
                get { return Connector != null; }
            }

            public bool IsExplicitConnector
            {
                get { return Connector is DeviceConnector && ((DeviceConnector)Connector).IsExplicit; }
            }

            public IIoModuleEditorHelper CreateEditorHelper()
            {
                return this;
            }

            public Guid ObjectGuid
            {
                get { return Device.MetaObject.ObjectGuid; }
            }

            public IConnector GetConnector(bool bToModify)
            {
                return Connector;
            }

            public void Dispose()
            {
            }

            internal List<Module> GetChildren()
            {
                List<Module> children = new List<Module>();
                if (Connector == null)
                {
                    foreach (IConnector connector in Device.Connectors)
                    {
                        if (connector.ConnectorRole == ConnectorRole.Parent)
                            children.Add(new Module { Device = Device, Connector = connector, Parent = this });
                    }
                }
                else if (Connector.Adapters != null)
                {
                    int nProjectHandle = Device.MetaObject.ProjectHandle;
                    foreach (IAdapter adapter in Connector.Adapters)
                    {
                        foreach (Guid guid in adapter.Modules)
                        {
                            if (guid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid))
                                continue;
                            IDeviceObject device = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid).Object as IDeviceObject;
                            if (device != null)
                                children.Add(new Module { Device = device, Parent = this });
                        }
                    }
                }
                for (int i = 0; i < children.Count; i++)
                    children[i].Index = i;
                return children;
            }
        }

        private Module _current;

        public DeviceModuleIterator(IDeviceObject device)
        {
            _current = new Module { Device = device };
        }

        /// <summary>An iterator that starts at a connector of the device (its children are the devices plugged into it).</summary>
        public DeviceModuleIterator(IDeviceObject device, IConnector connector)
        {
            _current = new Module { Device = device, Connector = connector };
            // Above a child connector in use is the parent device's connector that hosts it.
            DeviceConnector child = connector as DeviceConnector;
            DeviceConnector host = child != null && child.ConnectorRole == ConnectorRole.Child ? ((IIoProvider)child).Parent as DeviceConnector : null;
            if (host != null)
                _current.Parent = new Module { Device = host.GetDeviceObject(), Connector = host };
        }

        public IIoModule Current
        {
            get { return _current; }
        }

        public bool MoveToFirstChild()
        {
            List<Module> children = _current.GetChildren();
            if (children.Count == 0)
                return false;
            _current = children[0];
            return true;
        }

        public bool MoveToNextSibling()
        {
            if (_current.Parent == null)
                return false;
            List<Module> siblings = _current.Parent.GetChildren();
            if (_current.Index + 1 >= siblings.Count)
                return false;
            _current = siblings[_current.Index + 1];
            return true;
        }

        public bool MoveToParent()
        {
            if (_current.Parent == null)
                return false;
            _current = _current.Parent;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
