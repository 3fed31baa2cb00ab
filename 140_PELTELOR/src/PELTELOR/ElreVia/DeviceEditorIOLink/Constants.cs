namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
    /// <summary>
    /// Static class for common Parameter values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// IO-Link Connector Type Of Master.
        /// </summary>
        public static readonly int CT_IOLINK_MASTER = 0xA0;
        /// <summary>
        /// IO-Link Connector Type Of Device 1.0/1.1.
        /// </summary>
        public static readonly int CT_IOLINK_DEVICE_101 = 0xA2;
        /// <summary>
        /// Second device connector type. When a device has both, the plug service uses this one
        /// over CT_IOLINK_DEVICE_101, and CT_IOLINK_SIO over both.
        /// </summary>
        public static readonly int CT_IOLINK_DEVICE_11 = 0xA3;
        /// <summary>
        /// IO-Link Connector Type Of a modular master SIO-Port.
        /// </summary>
        public static readonly int CT_IOLINK_SIO = 0xB0;
        public static readonly int IODD_TIME = 1;
        public static readonly int IODD_TIMESPAN = 2;
        /// <summary>
        /// Variable_Id of Parameter LastEvent.
        /// </summary>
        public static readonly int LASTEVENT = 1000;
        /// <summary>
        /// Variable_Id of Parameter PortNumber.
        /// </summary>
        public static readonly int PORTNUMBER = 1002;
        /// <summary>
        /// Variable_Id of Parameter DeviceInfo.
        /// </summary>
        public static readonly int DEVICEINFO = 1003;
        /// <summary>
        /// Variable_Id of Parameter Acknowledge.
        /// </summary>
        public static readonly int ACKNOWLEDGE = 1004;
        /// <summary>
        /// Variable_Id of Parameter ProcessDataId.
        /// </summary>
        public static readonly int PROCESSDATAID = 1010;
        /// <summary>
        /// Variable_Id of Parameter ProcessDataIn.Length.
        /// </summary>
        public static readonly int PROCESSDATAINLENGTH = 1011;
        /// <summary>
        /// Variable_Id of Parameter ProcessDataOut.Length.
        /// </summary>
        public static readonly int PROCESSDATAOUTLENGTH = 1012;

        /// <summary>
        /// The id ranges follow one another without gap or overlap: 3000-3999, 4000-9999, then
        /// 10000-20000000.
        /// </summary>
        public static readonly long PROCESSDATA_MIN_ID = 3000;
        public static readonly long PROCESSDATA_MAX_ID = 3999;

        public static readonly long GENERICPARAM_MIN_ID = 4000;
        public static readonly long GENERICPARAM_MAX_ID = 9999;

        public static readonly long VARIABLESTORAGE_MIN_ID = 10000;
        public static readonly long VARIABLESTORAGE_MAX_ID = 20000000;

        /// <summary>
        /// 0xFFFF is the largest ushort value.
        /// </summary>
        public static readonly ushort GENERIC_VENDOR = 0xFFFF;
        public static readonly uint GENERIC_DEVICE = 5000;
    }
}
