/*
 * Gives the visual styles code static access to services held by the component manager and turns
 * two "visualization-styles" feature settings into boolean switches. Only the feature settings
 * manager is cached. The other members ask the component manager again on each read.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles.Resources;
using System.Resources;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
    public static class Common
    {
        #region Caching Elements

        public static IVisualizationProfileManager VisuProfileMgr
        {
            // The instance factory is asked again on every read and the result is not cached, so
            // each access repeats the lookup.
            get { return (IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationProfileManager).FullName); }
        }

        /// <summary>
        /// Cache for the feature settings manager; it stays null until the instance factory reports
        /// the manager as available.
        /// </summary>
        private static IFeatureSettingsManager s_featureSettingsMgr;
        private static IFeatureSettingsManager FeatureSettingsMgr
        {
            get
            {
                // While the cache is null, the availability check runs on each read, so a manager
                // registered later is still picked up. Once cached, the manager is never looked up
                // again.
                if (s_featureSettingsMgr == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
                    s_featureSettingsMgr = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);

                return s_featureSettingsMgr;
            }
        }

        public static bool EnableRepositoryDialog
        {
            get
            {
                IFeatureSettingsManager mgr = FeatureSettingsMgr;

                // With no feature settings manager the dialog counts as enabled. Otherwise the
                // setting decides, with false passed as its default.
                return mgr == null || mgr.GetFeatureSettingValue("visualization-styles", "enable-repository-dialog", false);
            }
        }

        public static bool EnableSimplifiedStylesHandling
        {
            get
            {
                IFeatureSettingsManager mgr = FeatureSettingsMgr;

                // Unlike the dialog flag, a missing manager turns simplified handling off.
                return mgr != null && mgr.GetFeatureSettingValue("visualization-styles", "enable-simplified-visualization-styles-handling", false);
            }
        }

        public static IVisualElementRepository VisualElementRepository
        {
            get { return (IVisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName); }
        }

        public static IVectorbasedImageConversionService VectorbasedImageConverter
        {
            // CreateInstance is called with the converter Guid on every read.
            get { return (IVectorbasedImageConversionService)ComponentManager.Singleton.CreateInstance(Guids.VectorBasedConverter); }
        }

        #endregion
    }
}
