// Part of the stand-in for the platform: the instance factory's accessors of well-known system
// instances (the engine, the device repository of part 154, the visualization element and style
// repositories).
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.Core.Components
{
    public static class InstanceFactoryExtensions
    {
        public static bool IsSystemInstanceEngineAvailable(this IInstanceFactory factory)
        {
            return factory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
        }

        public static IDeviceRepository GetSystemInstanceDeviceRepository(this IInstanceFactory factory)
        {
            return factory.GetSystemInstance(typeof(IDeviceRepository).FullName) as IDeviceRepository;
        }

        public static IVisualElementRepository GetSystemInstanceVisualElemRepository(this IInstanceFactory factory)
        {
            return factory.GetSystemInstance(typeof(IVisualElementRepository).FullName) as IVisualElementRepository;
        }

        public static IVisualizationStylesRepository GetSystemInstanceVisualStylesRepository(this IInstanceFactory factory)
        {
            return factory.GetSystemInstance(typeof(IVisualizationStylesRepository).FullName) as IVisualizationStylesRepository;
        }
    }
}
