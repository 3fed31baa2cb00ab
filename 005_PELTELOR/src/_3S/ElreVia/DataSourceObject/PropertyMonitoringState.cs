/*
 * Storage-attributed enum of four property states: no property, not monitored, monitored by call,
 * or monitored by var.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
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
