// Part of the stand-in for the platform: the generic functions of the device object. "AddConnector"
// gives the device one more connector (its XML as in a description, kept with the device's values);
// each slot of its Slot adapter becomes a child slot, holding the slot's DefaultModule where that
// description is installed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject : IGenericInterfaceExtensionProvider
    {
        private const string ADDED_CONNECTOR = "connector:";

        [DefaultDuplication(DuplicationMethod.None)]
        private Dictionary<string, GenericEventDelegate> _events;

        private Dictionary<string, GenericEventDelegate> Events
        {
            get { return _events ?? (_events = new Dictionary<string, GenericEventDelegate>()); }
        }

        /// <summary>The connectors added by AddConnector, after those of the description.</summary>
        private DeviceConnectorCollection AddAddedConnectors(DeviceConnectorCollection connectors)
        {
            foreach (KeyValuePair<string, string> added in GetValues(ADDED_CONNECTOR))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(added.Value);
                connectors.Add(new DeviceConnector(doc.DocumentElement, this));
            }
            return connectors;
        }

        public bool IsFunctionAvailable(string stFunction)
        {
            return stFunction == "AddConnector";
        }

        public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            if (stFunction != "AddConnector")
                throw new NotSupportedException("The device has no function '" + stFunction + "'.");
            AddConnector(functionData.DocumentElement);
            return null;
        }

        /// <summary>Adds the connector to the device in the project and its slots as children; a connector
        /// of the same id throws.</summary>
        private void AddConnector(XmlElement connector)
        {
            int nProjectHandle = _metaObject.ProjectHandle;
            Guid objectGuid = _metaObject.ObjectGuid;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
            DeviceObject device = (DeviceObject)mo.Object;
            DeviceConnector added = new DeviceConnector(connector, device);
            if (((DeviceConnectorCollection)device.Connectors).ContainsConnectorId(added.ConnectorId))
            {
                SystemInstances.ObjectMgr.SetObject(mo, false, null);
                throw new ArgumentException("The device has a connector of the id " + added.ConnectorId + " already.");
            }
            device.SetValue(ADDED_CONNECTOR + added.ConnectorId, connector.OuterXml);
            device._connectors = null;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            XmlElement slot = Child(connector, "Slot");
            for (int i = 0; i < added.SlotCount; i++)
            {
                SlotDeviceObject child = new SlotDeviceObject(added.Interface, "Slot");
                string stName = "Slot";
                XmlElement module = Child(Child(slot, "DefaultModule"), "DeviceIdentification");
                IDeviceIdentification identification = module == null || Repository == null ? null
                    : Repository.CreateDeviceIdentification(int.Parse(module.GetAttribute("deviceType")), module.GetAttribute("deviceId"), module.GetAttribute("version"));
                if (identification != null && Repository.GetDevice(identification) != null)
                {
                    child.SetIdentification(identification);
                    stName = Regex.Replace(Repository.GetDevice(identification).DeviceInfo.Name, "[^A-Za-z0-9_]", "_");
                }
                Guid childGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, objectGuid, Guid.NewGuid(), child, stName, -1);
                if (!child.IsEmpty)
                    new DeviceObjectFactory().ObjectCreated(nProjectHandle, childGuid);
            }
            // The caller's instance, which the object manager replaced, shows the connector too and
            // stays attached to the device.
            SetValue(ADDED_CONNECTOR + added.ConnectorId, connector.OuterXml);
            _connectors = null;
            _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
        }

        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            GenericEventDelegate callback;
            if (Events.TryGetValue(stEvent, out callback) && callback != null)
                callback(eventData);
        }

        public void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            GenericEventDelegate existing;
            Events.TryGetValue(stEvent, out existing);
            Events[stEvent] = existing + callback;
        }

        public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            GenericEventDelegate existing;
            if (Events.TryGetValue(stEvent, out existing))
                Events[stEvent] = existing - callback;
        }
    }
}
