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

        /// <summary>The number of the settings in the manager's list (1, 2, ... in the order they were read).</summary>
        int Id { get; }

        /// <summary>The name that the settings are listed under.</summary>
        string Name { get; }

        /// <summary>The value names of the enumeration type of that name, null where the settings declare none.</summary>
        string[] GetEnumType(string stTypeName);
    }

    public interface ITargetSettingsList : System.Collections.IEnumerable
    {
        /// <summary>The settings read so far.</summary>
        int Count { get; }

        ITargetSettings this[int nIndex] { get; }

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
