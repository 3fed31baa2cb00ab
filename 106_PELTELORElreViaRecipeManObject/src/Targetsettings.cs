/*
 * Looks up the target settings for a device and reads whether recipe management is supported by
 * the PLC. Each constructor reduces its argument to a device identification and passes it to
 * Initialize, which stores the matching settings. If that lookup yields null, SupportedByPlc falls
 * back to true.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.RecipeManObject
{
  internal class Targetsettings
  {
    #region C'tors

    public Targetsettings(IDeviceIdentification devIdent)
    {
      if (devIdent == null)
      {
        throw new ArgumentNullException("devIdent");
      }

      Initialize(devIdent);
    }

    public Targetsettings(IDeviceObject devObject)
    {
      if (devObject == null)
      {
        throw new ArgumentNullException("devObject");
      }

      Initialize(devObject.DeviceIdentification);
    }

    /// <summary>
    /// Rejects stubs whose object type is not a device type before looking up the identification.
    /// </summary>
    public Targetsettings(IMetaObjectStub mosDevice)
    {
      if (mosDevice == null)
      {
        throw new ArgumentNullException("mosDevice");
      }

      if (!typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType))
      {
        throw new ArgumentException("No device object passed", "mosDevice");
      }

      Initialize(GetDeviceIdentification(mosDevice));
    }

    #endregion


    #region Internals

    public bool SupportedByPlc
    {
      get
      {
        // True is passed to the settings as the fallback value and is also returned when no
        // settings were found.
        bool fDefault = true;

        if (_ts != null)
        {
          string stKey = GetKey(SupportedByPlcKey);

          return _ts.GetBoolValue(stKey, fDefault);
        }

        return fDefault;
      }
    }

    #endregion


    #region Helpers

    private void Initialize(IDeviceIdentification devIdent)
    {
      System.Diagnostics.Debug.Assert(devIdent != null, "devIdent != null");

      _ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
    }

    /// <summary>
    /// Builds a section-qualified key; for example, "supportedbydevice" becomes
    /// "recipemanagement\supportedbydevice".
    /// </summary>
    private string GetKey(string stKey)
    {
      return string.Format("{0}\\{1}", RecipeManagementSection, stKey);
    }

    /// <summary>
    /// Prefers the device identification held in the stub's properties, which avoids loading the
    /// object; the device object is read from the object manager only when no property carries one.
    /// </summary>
    private static IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mosDevice)
    {
      System.Diagnostics.Debug.Assert(mosDevice != null, "mosDevice != null");
      System.Diagnostics.Debug.Assert(typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType), "typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType)");

      // The first IDeviceProperty found in the property list wins.
      foreach (IObjectProperty op in mosDevice.Properties)
      {
        IDeviceProperty devProp = op as IDeviceProperty;

        if (devProp != null)
        {
          return devProp.DeviceIdentification;
        }
      }

      IDeviceObject devObject = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(mosDevice.ProjectHandle, mosDevice.ObjectGuid).Object;
      System.Diagnostics.Debug.Assert(devObject != null);

      return devObject.DeviceIdentification;
    }

    #endregion


    #region Constants

    private const string RecipeManagementSection = "recipemanagement";
    private const string SupportedByPlcKey = "supportedbydevice";

    #endregion


    ITargetSettings _ts;
  }
}
