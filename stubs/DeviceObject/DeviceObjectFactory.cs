// Part of the stand-in for the platform: the factory of the device objects. It creates a device from
// the identification of an installed description (batch arguments type, id, version, optional module
// id); once the device is in the project it adds the functional children that the description lists
// (by their object factories) and the slots of its Slot adapters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{84d12aa5-3225-473b-9df6-18af40889bdf}")]
    public class DeviceObjectFactory : IObjectFactory
    {
        public string Name
        {
            get { return "Device"; }
        }

        public string Description
        {
            get { return "A device made from an installed device description."; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        public Type ObjectType
        {
            get { return typeof(DeviceObject); }
        }

        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

        public string ObjectBaseName
        {
            get { return "Device"; }
        }

        public Control WizardPage
        {
            get { return null; }
        }

        public Control ObjectNameControl
        {
            get { return null; }
        }

        /// <summary>Devices are added by the device commands, not by Add Object.</summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return false;
        }

        public IObject Create()
        {
            throw new InvalidOperationException("A device is created from the identification of its description.");
        }

        /// <summary>Arguments: type, id, version, then optionally the module id (empty for none).</summary>
        public IObject Create(params string[] stBatchArguments)
        {
            if (stBatchArguments == null || stBatchArguments.Length < 3)
                throw new ArgumentException("A device needs the type, id and version of its description.");
            string stModuleId = stBatchArguments.Length > 3 ? stBatchArguments[3] : null;
            return new DeviceObject(Identify(int.Parse(stBatchArguments[0]), stBatchArguments[1], stBatchArguments[2], stModuleId));
        }

        /// <summary>The identification of an installed description; one that isn't installed throws.</summary>
        internal static IDeviceIdentification Identify(int nType, string stId, string stVersion, string stModuleId)
        {
            IDeviceRepository repository = DeviceObject.Repository;
            if (repository == null)
                throw new InvalidOperationException("No device repository is loaded.");
            IDeviceIdentification identification = string.IsNullOrEmpty(stModuleId)
                ? repository.CreateDeviceIdentification(nType, stId, stVersion)
                : repository.CreateModuleIdentification(nType, stId, stVersion, stModuleId);
            if (repository.GetDevice(identification) == null)
                throw new InvalidOperationException(string.Format("No device description is installed for type {0}, id '{1}', version '{2}'{3}.",
                    nType, stId, stVersion, string.IsNullOrEmpty(stModuleId) ? "" : ", module '" + stModuleId + "'"));
            return identification;
        }

        /// <summary>Adds the functional children and slots that the device doesn't have yet.</summary>
        public void ObjectCreated(int nProjectHandle, Guid objectGuid)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            DeviceObject device = (DeviceObject)mo.Object;
            List<Type> childTypes = mo.SubObjectGuids.Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g).ObjectType).ToList();
            foreach (KeyValuePair<Guid, string> child in device.FunctionalChildren)
            {
                if (ComponentManager.Singleton.GetPlugInType(child.Key) == null)
                    continue;
                IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(child.Key);
                if (childTypes.Any(t => factory.ObjectType.IsAssignableFrom(t)))
                    continue;
                Guid childGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, objectGuid, Guid.NewGuid(), factory.Create(), child.Value, -1);
                factory.ObjectCreated(nProjectHandle, childGuid);
            }
            if (childTypes.Contains(typeof(SlotDeviceObject)))
                return;
            int nSlot = 0;
            foreach (DeviceConnector connector in device.ParentConnectors)
            {
                for (int i = 0; i < connector.SlotCount; i++)
                {
                    string stName = "Slot" + (++nSlot);
                    SystemInstances.ObjectMgr.AddObject(nProjectHandle, objectGuid, Guid.NewGuid(), new SlotDeviceObject(connector.Interface, stName), stName, -1);
                }
            }
        }
    }
}
