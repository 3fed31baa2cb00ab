/*
 * Gives the editor typed access to two shared services: the styles repository and the
 * visualization profile manager. Each is fetched by asking the component manager's instance
 * factory for the system instance registered under the interface's full type name, then casting
 * the result.
 */
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.VisualStylesEditor
{
    static class Common
    {
        /// <summary>
        /// The lookup runs again on every read, because nothing is cached here.
        /// </summary>
        internal static IVisualizationStylesRepository StylesRepository
        {
            get
            {
                return (IVisualizationStylesRepository)
                    PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
                        typeof(IVisualizationStylesRepository).FullName);
            }
        }

		public static PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager VisualProfileManager
		{
			get
			{
				return (PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager)
					PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
						typeof(PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager).FullName);
			}
		}
    }
}
