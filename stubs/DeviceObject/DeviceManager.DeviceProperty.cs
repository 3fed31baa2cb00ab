// Part of the stand-in for the platform: the device manager gives each device object that is added to a project
// its device property (the identification of its description), before the other parts hear of the new object.
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceManager
    {
        private bool _bObjectAddedHooked;

        public DeviceManager()
        {
            if (!HookObjectAdded())
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
        }

        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (HookObjectAdded())
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
        }

        private bool HookObjectAdded()
        {
            if (_bObjectAddedHooked)
                return true;
            if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
                return false;
            SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
            _bObjectAddedHooked = true;
            return true;
        }

        private static void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (mos == null || !typeof(DeviceObject).IsAssignableFrom(mos.ObjectType))
                return;
            foreach (IObjectProperty property in mos.Properties)
            {
                if (property is IDeviceProperty)
                    return;
            }
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.ObjectGuid);
            try
            {
                DeviceObject device = (DeviceObject)mo.Object;
                if (!device.IsEmpty)
                    mo.AddProperty(new DeviceProperty(device.DeviceIdentification));
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }
    }
}
