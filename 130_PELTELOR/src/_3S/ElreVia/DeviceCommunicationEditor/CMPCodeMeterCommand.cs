using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Summary description for CMPCodemeterCommand.
    /// </summary>
    internal abstract class CMPCodeMeterCommand
    {
        /// <summary>
        /// CmpCodeMeter command to read a list of licenses per dongle
        /// </summary>
        public const UInt16 SRV_READ_LIST_OF_DONGLES = 1;
        /// <summary>
        /// CmpCodeMeter command to read a set a set of licenses
        /// </summary>
        public const UInt16 SRV_READ_LICENSE_PER_DONGLE = 2;

        public const UInt16 SRV_READ_CREATE_CONTEXT_FILE                 = 3;
        public const UInt16 SRV_READ_ACTIVATE_UPDATED_CONTEXT_FILE       = 4;        
    }

    /// <summary>
    /// Tags for results
    /// </summary>
    internal abstract class CMPCodeMeterResultTags
    {
        /// <summary>
        /// Tag numbers are only unique within one reply, which is why several tags here share the
        /// value 1 or 2.
        /// </summary>
        public const UInt16 TAG_NUMBER_OF_LICENSES = 1;
        public const UInt16 TAG_NUMBER_OF_DONGLES  = 1;
        public const UInt16 TAG_DONGLE_HANDLE      = 1;
        public const UInt16 TAG_DONGLE_INFO_STRING = 2;              
        public const UInt16 TAG_LICENSE_NAME        = 1;
        public const UInt16 TAG_LICENSE_COMPANY     = 2;
        public const UInt16 TAG_LICENSE_FIRMCODE    = 3;
        public const UInt16 TAG_LICENSE_PRODUCTCODE = 4;
        public const UInt16 TAG_LICENSE_FEATUREMAP  = 5;
        public const UInt16 TAG_LICENSE_STATE       = 6;
        public const UInt16 TAG_LICENSE_ACTIVATION_URL = 7;
        public const UInt16 TAG_LICENSE_DESCRIPTION = 8;

        public const UInt16 TAG_CONTEXT_FILE_NAME = 1;
        public const UInt16 TAG_UPDATE_RTS_ERRORCODE = 1;
        public const UInt16 TAG_UPDATE_CM_ERRORCODE  = 2;        
        public const UInt16 TAG_UPDATE_CM_ERRORTEXT  = 3;        

        /// <summary>
        /// Each maximum equals the highest tag of its group: 8 for TAG_LICENSE_DESCRIPTION and 2
        /// for TAG_DONGLE_INFO_STRING.
        /// </summary>
        public const UInt16 MAX_TAGS_LICENSE       = 8;
        public const UInt16 MAX_TAGS_DONGLE        = 2;        
    }
}
