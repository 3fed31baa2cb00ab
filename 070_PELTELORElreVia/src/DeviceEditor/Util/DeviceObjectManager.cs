/*
 * Defers hooking object-manager events until the object manager system instance exists, and turns
 * object events into device objects. The constructor either initializes at once or waits on
 * SystemInstanceCreated and rechecks each time an instance is created. Init then passes the object
 * manager to the subclass's RegisterObjectEvents once.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
  public abstract class DeviceObjectManager
  {
    /// <summary>
    /// Guards Init so RegisterObjectEvents runs only once, whichever path reaches it first.
    /// </summary>
    private bool _bInitialized = false;

    public DeviceObjectManager()
    {
      if (CheckForObjectManager())
      {
        Init();
      }
      else
      {
        ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
      }
    }

    private void OnSystemInstanceCreated(object sender, EventArgs e)
    {
      if (CheckForObjectManager())
      {
        Init();
        // Unsubscribes only after a successful check, so system instances created earlier leave
        // the handler attached and waiting.
        ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
      }
    }

    private bool CheckForObjectManager()
    {
      return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
    }

    private void Init()
    {
      if (!_bInitialized)
      {
        _bInitialized = true;
        RegisterObjectEvents(SystemInstances.ObjectMgr);
      }
    }

    protected abstract void RegisterObjectEvents(IObjectManager objectManager);

    public static IDeviceObject GetDevice(ObjectEventArgs e)
    {
      IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
      // Checking the stub's type first avoids reading non-device objects; null is returned for
      // them and when the read returns nothing.
      if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
      {
        // Copy case of device -> ObjectAdded event
        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
        if(null != mo && typeof(IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
        {
          return mo.Object as IDeviceObject;
        }
      }
      return null;
    }
  }
}
