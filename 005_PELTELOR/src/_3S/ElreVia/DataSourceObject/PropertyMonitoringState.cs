using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DataSourceObject
{
    [TypeGuid("{F8962D40-B17E-4bf0-9C26-BD310B2052E3}")]
    [StorageVersion("3.4.1.0")]
    public enum PropertyMonitoringState
    {
        NoProperty,
        PropertyNotMonitored,
        PropertyMonitoredByCall,
        PropertyMonitoredByVar,
    }
}
