/*
 * Describes the feature-setting group "project-archive" with a localized name and description.
 * TypeGuid reads the GUID from the class's own TypeGuidAttribute by reflection, which lets setting
 * providers such as EnableAdvancedSettingsProvider refer to this group.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Options;
    using PELTELOR.ElreVia.ProjectArchive.Properties;
    using System;

    [TypeGuidAttribute("{675662B5-5AB6-49E7-8119-8D3343A48311}")]
    public class FeatureGroupProvider : IFeatureGroupProvider
    {
        #region IFeatureGroupProvider Members

        public string Id
        {
            get { return "project-archive"; }
        }

        public string Name
        {
            get
            {
                return Resources.FeatureGroupProvider_Name;
            }
        }

        public string Description
        {
            get
            {
                return Resources.FeatureGroupProvider_Description;
            }
        }

        #region internal
        internal static Guid TypeGuid
        {
            get
            {
                // Indexing [0] requires the attribute to be declared on this class itself; false
                // means inherited attributes are not searched.
                return ((TypeGuidAttribute)(typeof(FeatureGroupProvider)).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
        #endregion

        #endregion
    }
}
