/*
 * Holds a fixed description of one property's monitoring: its PropertyMonitoringState plus an area
 * code and getter and setter offsets, all set in the constructor and exposed read-only.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
    public class PropertyInformation
    {
        private int _iAreaCode;
        private int _iOffsetGetter;
        private int _iOffsetSetter;
        private PropertyMonitoringState _monitoringType;

        /// <summary>
        /// Shared instances for states that need no location; -1 fills the area code and both
        /// offsets.
        /// </summary>
        public static readonly PropertyInformation NoProperty = new PropertyInformation(PropertyMonitoringState.NoProperty, -1, -1, -1);
        public static readonly PropertyInformation MonitoredByVar = new PropertyInformation(PropertyMonitoringState.PropertyMonitoredByVar, -1, -1, -1);
        public static readonly PropertyInformation NotMonitoredProperty = new PropertyInformation(PropertyMonitoringState.PropertyNotMonitored, -1, -1, -1);
       
        public PropertyInformation(PropertyMonitoringState monitoringType, int iAreaCode, int iOffsetGetter, int iOffsetSetter)
        {
            _monitoringType = monitoringType;
            _iAreaCode = iAreaCode;
            _iOffsetGetter = iOffsetGetter;
            _iOffsetSetter = iOffsetSetter;
        }

        /// <summary>
        /// True for both monitored states, by call and by variable; NoProperty and
        /// PropertyNotMonitored give false.
        /// </summary>
        public bool IsMonitoredProperty
        {
            get { return _monitoringType == PropertyMonitoringState.PropertyMonitoredByCall || _monitoringType == PropertyMonitoringState.PropertyMonitoredByVar;}
        }

        public PropertyMonitoringState MonitoringType
        {
            get { return _monitoringType; }
        }

        public int AreaCode
        {
            get { return _iAreaCode; }
        }
        public int OffsetGetter
        {
            get { return _iOffsetGetter; }
        }
        public int OffsetSetter
        {
            get { return _iOffsetSetter; }
        }
    }
}
