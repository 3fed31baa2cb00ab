// Part of the stand-in for the platform: the target settings of the installed devices
// (SystemInstances.TargetSettingsMgr): the settings of one device, read by their paths
// ("runtime_features\max_number_of_apps"), with the value given where a setting is missing.
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public interface ITargetSettings
    {
        int GetIntValue(string stPath, int nDefault);

        string GetStringValue(string stPath, string stDefault);

        bool GetBoolValue(string stPath, bool bDefault);

        /// <summary>The top sections of the settings.</summary>
        ITargetSectionList Sections { get; }

        /// <summary>The text of the setting at the path (a CDATA section among it), null where there is none.</summary>
        string GetCDATAValue(string stPath);
    }

    public interface ITargetSettingsList
    {
        /// <summary>The settings of the device's description, null where none is installed.</summary>
        ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsList Settings { get; }

        /// <summary>Forgets the settings read, so they are read again from the repository.</summary>
        void Reload();
    }
}
