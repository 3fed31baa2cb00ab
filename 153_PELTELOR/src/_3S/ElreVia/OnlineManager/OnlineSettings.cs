/*
 * Resolves a named online setting for a device into a component instance. GetOnlineSetting walks
 * the global target settings list by device identification, then the online section, then the
 * named setting. GetOnlineSettingGuid requires that setting to be string-typed and to hold a GUID.
 * CreateCustomClassInstance asks the component manager to create the type with that GUID. A
 * missing list, entry, section or setting yields null or Guid.Empty, which means no custom class
 * is used. A wrong type, a malformed GUID or a type that cannot be created throws
 * OnlineSettingsException.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal abstract class OnlineSettings
    {
        internal static object CreateCustomClassInstance(string stSettingToGet, IDeviceObject dev)
        {
            Guid guid = GetOnlineSettingGuid(stSettingToGet, dev);
            // Guid.Empty means the lookup chain found no setting, so null is returned and no
            // creation is attempted.
            if (guid == Guid.Empty)
            {
                // no online classes are to be used for this device
                return null;
            }

            try
            {
                return ComponentManager.Singleton.CreateInstance(guid);
            }
            catch (TypeNotFoundException)
            {
                // Both catch blocks turn a missing type or a missing version constraint into the
                // same OnlineSettingsException, naming the device, the setting and the GUID.
                throw new OnlineSettingsException(dev, stSettingToGet, "Could not instantiate specified type (Guid " + guid.ToString() + ") - Is your profile missing the plugin implementing it?");
            }
            catch (MissingVersionConstraintException)
            {
                throw new OnlineSettingsException(dev, stSettingToGet, "Could not instantiate specified type (Guid " + guid.ToString() + ") - Is your profile missing the plugin implementing it?");
            }
        }

        internal static Guid GetOnlineSettingGuid(string stSettingToGet, IDeviceObject dev)
        {
            ITargetSetting setting = GetOnlineSetting(stSettingToGet, dev);
            if (setting == null)
            {
                // no online classes are to be used for this device
                return Guid.Empty;
            }

            // A setting that exists but is not string-typed is reported as an error rather than
            // treated as absent.
            if (setting.Type != SettingType.String)
            {
                throw new OnlineSettingsException(dev, stSettingToGet, "expected type 'string' but found '" + setting.TypeName + "'");
            }
            try
            {
                // The GUID is taken from the setting's DefaultValue; text not in GUID format
                // raises FormatException, which is rethrown with the offending value.
                return new Guid(setting.DefaultValue as string);
            }
            catch (FormatException)
            {
                throw new OnlineSettingsException(dev, stSettingToGet, "expected a GUID string but found '" + setting.DefaultValue + "'");
            }
        }

        internal static ITargetSetting GetOnlineSetting(string stSettingToGet, IDeviceObject dev)
        {
            ITargetSettingsList settings = SystemInstances.TargetSettingsMgr.Settings;

            // settings are somewhat optional for customers. they just want to get default online commands
            // so that they are not required to specify every setting if looking for default
            if (settings == null)
            {
                return null;
            }

            IDeviceIdentification id = dev.DeviceIdentification;

            ITargetSettings entry = settings.GetTargetSettingsById(id);
            if (entry == null)
            {
                return null;
            }
            ITargetSection section = entry.Sections[OnlineSettingsFormat.SECTION];
            if (section == null)
            {
                return null;
            }

            return section.Settings[stSettingToGet];
        }
    }
}
