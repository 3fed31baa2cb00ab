using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// Static helpers that read a device's entries from the "online" section of its target
    /// settings. A missing entry is a normal case and yields null or Guid.Empty, while a malformed
    /// entry throws OnlineSettingsException.
    /// </summary>
    abstract class OnlineSettings
    {
        internal static string SECTION = "online";
        internal static string ETC_SERVICE = "customized-etcservices";

        /// <returns>The instance of the Setting type, or NULL if none was specified in the
        /// Target Settings</returns>
        internal static object CreateCustomClassInstance(string stSettingToGet, IDeviceObject dev)
        {
            Guid settingGuid = GetOnlineSettingGuid(stSettingToGet, dev);

            // Guid.Empty means the setting is absent, so the caller gets null and can fall back to
            // its own default.
            if (settingGuid != Guid.Empty)
            {
                // Both lookup failures are rethrown as OnlineSettingsException, which carries the
                // device and setting name, so callers handle a single exception type.
                try
                {
                    return ComponentManager.Singleton.CreateInstance(settingGuid);
                }
                catch (TypeNotFoundException)
                {
                    throw new OnlineSettingsException(dev, stSettingToGet,
                        "Could not instantiate specified type (Guid " + settingGuid.ToString() + ") - Is your profile missing the plugin implementing it?");
                }
                catch (MissingVersionConstraintException)
                {
                    throw new OnlineSettingsException(dev, stSettingToGet,
                        "Could not instantiate specified type (Guid " + settingGuid.ToString() + ") - Is your profile missing the plugin implementing it?");
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Read guid name of online settings from target settings xml
        /// </summary>
        /// <returns>The GUID for the settings type</returns>
        /// <exception cref="OnlineSettingsException">Thrown when there was an error reading the setting type.</exception>
        internal static Guid GetOnlineSettingGuid(string stSettingToGet, IDeviceObject dev)
        {
            ITargetSetting setting = GetOnlineSetting(stSettingToGet, dev);

            if (setting != null)
            {
                // Only string-typed settings are accepted. Any other type throws instead of being
                // treated as absent.
                if (setting.Type != SettingType.String)
                {
                    throw new OnlineSettingsException(dev, stSettingToGet, "expected type 'string' but found '" + setting.TypeName + "'");
                }

                try
                {
                    // The GUID text is taken from the setting's DefaultValue. A string that does
                    // not parse as a GUID becomes an OnlineSettingsException.
                    Guid guid = new Guid(setting.DefaultValue as string);
                    return guid;
                }
                catch (FormatException)
                {
                    throw new OnlineSettingsException(dev, stSettingToGet, "expected a GUID string but found '" + setting.DefaultValue + "'");
                }
            }
            else
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns null if the settings list, the device's target settings or the online section is
        /// missing. Callers treat that as "not specified".
        /// </summary>
        internal static ITargetSetting GetOnlineSetting(string stSettingToGet, IDeviceObject dev)
        {
            ITargetSettingsList settingsList = PELTELOR.ElreVia.Core.SystemInstances.TargetSettingsMgr.Settings;
            if (settingsList == null)
            {
                return null;
            }

            IDeviceIdentification devId = dev.DeviceIdentification;
            ITargetSettings settings = settingsList.GetTargetSettingsById(devId);
            if (settings == null)
            {
                return null;
            }

            ITargetSection onlineSection = settings.Sections[OnlineSettings.SECTION];
            if (onlineSection == null)
            {
                return null; // no online data
            }

            return onlineSection.Settings[stSettingToGet];
        }
    }

    /// <summary>
    /// The message is prefixed with the setting name, e.g. "Setting 'x': expected type 'string' but
    /// found 'int'".
    /// </summary>
    class OnlineSettingsException : Exception
    {
        /// <summary>
        /// Identifier of device that could not be parsed.
        /// </summary>
        public IDeviceObject m_dev;

        /// <param name="dev">The device for which the settings exception occured</param>
        /// <param name="stSetting">The Online Setting for which the exception occured</param>
        /// <param name="message">Further information concerning the cause of the exception</param>
        public OnlineSettingsException(IDeviceObject dev, string stSetting, string message) 
            : base("Setting '" + stSetting + "': "  + message)
        {
            m_dev = dev;
        }
    }
}
