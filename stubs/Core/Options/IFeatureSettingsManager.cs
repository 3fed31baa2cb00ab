// Part of the stand-in for the platform: the feature settings manager (a system instance where a part
// gives one): switches of the program's features by group and name.
namespace PELTELOR.ElreVia.Core.Options
{
    public interface IFeatureSettingsManager
    {
        /// <summary>The value of the feature setting, bDefault where it is not set.</summary>
        bool GetFeatureSettingValue(string stGroup, string stName, bool bDefault);
    }
}
