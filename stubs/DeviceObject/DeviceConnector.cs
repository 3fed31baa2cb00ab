// Part of the stand-in for the platform: the connectors of a device, read from its description
// (Device > Connector moduleType, interface, role, explicit, connectorId, hostpath; InterfaceName; one
// adapter Slot count/allowEmpty, Var max or Fixed; HostParameterSet).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceConnector : IConnector5
    {
        /// <summary>The device that the connector belongs to.</summary>
        public IDeviceObject GetDeviceObject()
        {
            return _owner;
        }

        private readonly XmlElement _element;
        private readonly DeviceParameterList _hostParameters;
        private readonly DeviceObject _owner;

        internal DeviceConnector(XmlElement element, DeviceObject owner)
        {
            _element = element;
            _owner = owner;
            _hostParameters = new DeviceParameterList(DeviceObject.Child(element, "HostParameterSet"), owner, "c" + ConnectorId + ":");
        }

        private int IntAttribute(string stName, int nDefault)
        {
            int nValue;
            return int.TryParse(_element.GetAttribute(stName), out nValue) ? nValue : nDefault;
        }

        public string Interface
        {
            get { return _element.GetAttribute("interface"); }
        }

        public string VisibleInterfaceName
        {
            get { return DeviceObject.ChildText(_element, "InterfaceName"); }
        }

        public int ModuleType
        {
            get { return IntAttribute("moduleType", 0); }
        }

        public int ConnectorId
        {
            get { return IntAttribute("connectorId", 0); }
        }

        public int HostPath
        {
            get { return IntAttribute("hostpath", -1); }
        }

        public ConnectorRole ConnectorRole
        {
            get { return _element.GetAttribute("role") == "child" ? ConnectorRole.Child : ConnectorRole.Parent; }
        }

        public bool IsExplicit
        {
            get { return _element.GetAttribute("explicit") == "true"; }
        }

        public IParameterSet HostParameterSet
        {
            get { return _hostParameters; }
        }

        /// <summary>From the connector's DriverInfo, else the device's.</summary>
        public bool NeedsBusCycle
        {
            get { return new DeviceDriverInfo(DeviceObject.Child(_element, "DriverInfo") ?? DeviceObject.Child(_owner.DeviceNode, "DriverInfo")).NeedsBusCycle; }
        }

        /// <summary>The driver settings of the connector's own DriverInfo (none set where it has none).</summary>
        public IDriverInfo DriverInfo
        {
            get { return new DeviceDriverInfo(DeviceObject.Child(_element, "DriverInfo")); }
        }

        /// <summary>The host of the connector, the device through which it is reached (and goes online): a
        /// parent connector with a host path reaches it through that connector of its device, a child connector
        /// through the parent connector of the device it is attached to; where the path ends (host path -1, no
        /// device above), its own device.</summary>
        public IDeviceObject GetHost()
        {
            DeviceConnector next = null;
            if (ConnectorRole == ConnectorRole.Parent)
            {
                if (HostPath >= 0)
                    next = ((DeviceConnectorCollection)_owner.Connectors).Connectors.FirstOrDefault(c => c.ConnectorId == HostPath && c != this);
            }
            else if (_owner.MetaObject != null && _owner.MetaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(_owner.MetaObject.ProjectHandle, _owner.MetaObject.ParentObjectGuid);
                DeviceObject device = parent == null ? null : parent.Object as DeviceObject;
                if (device != null)
                    next = device.ParentConnectors.FirstOrDefault(c => c.Interface == Interface);
            }
            return next == null ? _owner : next.GetHost();
        }

        /// <summary>Whether the connector's description names the editor page (ShowEditor; the name in any case).</summary>
        internal bool ShowsEditor(string stEditor)
        {
            return _element.ChildNodes.OfType<XmlElement>().Any(e => e.LocalName == "ShowEditor" && string.Equals(e.GetAttribute("name"), stEditor, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The connector's Slot or Var adapter with the device's children in it.</summary>
        public IAdapterList Adapters
        {
            get
            {
                DeviceAdapterList adapters = new DeviceAdapterList();
                if (SlotCount > 0)
                    adapters.Add(new SlotAdapter(_owner.GetAttachedChildren(Interface, true)));
                else if (DeviceObject.Child(_element, "Var") != null)
                    adapters.Add(new VarAdapter(_owner.GetAttachedChildren(Interface, false)));
                return adapters;
            }
        }

        /// <summary>How many devices the connector takes in its Var adapter (max), 0 where it has none.</summary>
        internal int VarMax
        {
            get
            {
                XmlElement var = DeviceObject.Child(_element, "Var");
                int nMax;
                return var != null && int.TryParse(var.GetAttribute("max"), out nMax) ? nMax : 0;
            }
        }

        /// <summary>The number of slots of its Slot adapter, 0 where it has none.</summary>
        internal int SlotCount
        {
            get
            {
                XmlElement slot = DeviceObject.Child(_element, "Slot");
                int nCount;
                return slot != null && int.TryParse(slot.GetAttribute("count"), out nCount) ? nCount : 0;
            }
        }
    }

    public class DeviceConnectorCollection : IConnectorCollection2
    {
        private readonly List<DeviceConnector> _connectors = new List<DeviceConnector>();

        internal DeviceConnectorCollection(XmlNode device, DeviceObject owner)
        {
            if (device == null)
                return;
            foreach (XmlNode node in device.ChildNodes)
            {
                if (node.LocalName == "Connector")
                    _connectors.Add(new DeviceConnector((XmlElement)node, owner));
            }
        }

        public int Count
        {
            get { return _connectors.Count; }
        }

        public IConnector this[int nIndex]
        {
            get { return _connectors[nIndex]; }
        }

        public IConnector GetById(int nConnectorId)
        {
            DeviceConnector connector = _connectors.Find(c => c.ConnectorId == nConnectorId);
            if (connector == null)
                throw new KeyNotFoundException("No connector has the id " + nConnectorId + ".");
            return connector;
        }

        public bool ContainsConnectorId(int nConnectorId)
        {
            return _connectors.Exists(c => c.ConnectorId == nConnectorId);
        }

        public IEnumerator GetEnumerator()
        {
            return _connectors.GetEnumerator();
        }

        internal IEnumerable<DeviceConnector> Connectors
        {
            get { return _connectors; }
        }

        /// <summary>Adds a connector that the device got besides those of its description.</summary>
        internal void Add(DeviceConnector connector)
        {
            _connectors.Add(connector);
        }
    }

    public class DeviceAdapterList : List<IAdapter>, IAdapterList
    {
    }

    public class SlotAdapter : ISlotAdapter
    {
        internal SlotAdapter(Guid[] modules)
        {
            Modules = modules;
        }

        public Guid[] Modules { get; private set; }
    }

    public class VarAdapter : IVarAdapter
    {
        internal VarAdapter(Guid[] modules)
        {
            Modules = modules;
        }

        public Guid[] Modules { get; private set; }
    }
}
