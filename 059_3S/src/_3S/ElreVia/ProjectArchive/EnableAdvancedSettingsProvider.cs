/*
 * Declares an on/off feature setting, "enable-advanced-settings", that is off by default, can be
 * read and written, and belongs to the group identified by FeatureGroupProvider.TypeGuid. Its
 * three hooks let values pass through unchanged, so reading or setting it adds no checks or side
 * effects.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Options;
    using PELTELOR.ElreVia.ProjectArchive.Properties;
    using System;

    [TypeGuidAttribute("{6773D050-CA28-45FF-8CF1-2E51C64E49AD}")]
    public class EnableAdvancedSettingsProvider : IFeatureSettingProvider
    {
        #region IFeatureSettingProvider Members

        public string Id
        {
            get { return "enable-advanced-settings"; }
        }

        public Guid GroupProvider
        {
            // The group is linked by the GUID read from FeatureGroupProvider's own attribute, so
            // the two types stay in step without a repeated literal.
            get { return FeatureGroupProvider.TypeGuid; }
        }

        public string Name
        {
            get { return Resources.EnableAdvancedSettingsFeatureSettingsProvider_Name; }
        }

        public string Description
        {
            get { return Resources.EnableAdvancedSettingsFeatureProvider_Description; }
        }

        public bool DefaultValue
        {
            get { return false; }
        }

        public FeatureSettingAccess Access
        {
            get { return FeatureSettingAccess.ReadWrite; }
        }

        public bool HookBeforeSet(bool bValue)
        {
            return bValue;
        }

        public void HookAfterSet(bool bValue)
        {
        }
                
        public bool HookGet(bool bValue)
        {
            return bValue;
        }

        #endregion
    }
}
