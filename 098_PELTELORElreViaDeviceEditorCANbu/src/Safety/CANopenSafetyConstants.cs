/*
 * Shared names and numbers for the CANopen safety device: a module type, a data type namespace,
 * and the type name and field names of the SRDO communication parameter structure.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Safety
{
    public abstract class CANopenSafetyConstants
    {
        /// <summary>
        /// The constructor is protected and the class is abstract, so the values are reached
        /// statically or through a subclass.
        /// </summary>
        protected CANopenSafetyConstants() { }

        public static readonly int CANOPENSAFETYDEVICE_MODULETYPE = 26;
        public static readonly string DATATYPE_NAMESPACE = "localTypes";
        public static readonly uint SRDO_DIRECTION_ID = 10;
        /// <summary>
        /// Field initializers run in textual order, so DATATYPE_NAMESPACE is already set here and
        /// the result is "localTypes:Struct_SRDOCommunicationParameter".
        /// </summary>
        public static readonly string SRDO_CONFIG_TYPE = DATATYPE_NAMESPACE + ":Struct_SRDOCommunicationParameter";
        public static readonly string SRDO_CONFIG_COBID1 = "COBID1";
        public static readonly string SRDO_CONFIG_COBID2 = "COBID2";
        public static readonly string SRDO_CONFIG_REFRESHTIME = "RefreshTime";
        public static readonly string SRDO_CONFIG_SCT = "SCT";
        public static readonly string SRDO_CONFIG_SRVT = "SRVT";
        public static readonly string SRDO_CONFIG_DIRECTION = "Direction";
        public static readonly string SRDO_CONFIG_CRC = "CRC";
        public static readonly string SRDO_CONFIG_CRCSUBINDEX = "CRCSubIndex";
        public static readonly string SRDO_CONFIG_LENGTH = "Length";
        public static readonly string SRDO_DIRECTION_TYPE = "std:ARRAY [0..1] OF DWORD";
    }
}
