/*
 * Defines the data the CAN device editor reads and writes, and the keys that address it. IORange
 * and SDOParameter each describe one named range of objects with data type, count and object
 * dictionary index. CANSlaveParams gathers node identity, access rights, both range lists, a
 * change flag and the object dictionary. CANConstants gives numeric parameter IDs, with range IDs
 * laid out in four consecutive blocks of 0x8000 from 0x30000000 up to 0x3001FFFF, and
 * CANConfigTypes gives the structured type names and member names those parameters use.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    /// <summary>
    /// Equals compares name, data type, count, force flag and I/O type but not uiIndex, so two
    /// ranges at different indexes count as equal.
    /// </summary>
    public class IORange
    {
        public IORangeEnum IOType;

        public string stRangeName;
        public int nCount;
        public string stDatatype;
        public Boolean bForceNewPdo;
        public uint uiIndex;

        /// <summary>
        /// Both strings start empty rather than null because GetHashCode calls methods on them.
        /// </summary>
        public IORange()
        {
            this.nCount = 0;
            // New ranges default to forcing a new PDO.
            this.bForceNewPdo = true;
            this.stRangeName = string.Empty;
            this.stDatatype = string.Empty;
        }

        /// <summary>
        /// Copies every field, including uiIndex, which Equals ignores; a null argument throws.
        /// </summary>
        public IORange(IORange orig)
        {
            this.IOType = orig.IOType;
            this.stRangeName = orig.stRangeName;
            this.nCount = orig.nCount;
            this.stDatatype = orig.stDatatype;
            this.bForceNewPdo = orig.bForceNewPdo;
            this.uiIndex = orig.uiIndex;
        }

        public override bool Equals(object obj)
        {
            IORange other = obj as IORange;
            return other != null &&
                this.stRangeName == other.stRangeName &&
                this.stDatatype == other.stDatatype &&
                this.nCount == other.nCount &&
                this.bForceNewPdo == other.bForceNewPdo &&
                this.IOType == other.IOType;
        }

        /// <summary>
        /// Uses only the two strings, which equal objects always share, so the hash agrees with
        /// Equals; ranges that differ only in count or type share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.stRangeName.GetHashCode() ^ this.stDatatype.GetHashCode();
        }
    }

    /// <summary>
    /// Same shape as IORange, but with an SDO access type in place of the I/O type and force flag;
    /// Equals likewise leaves out uiIndex.
    /// </summary>
    public class SDOParameter
    {
        public SDOAccessType accessType;

        public string stRangeName;
        public int nCount;
        public string stDatatype;
        public uint uiIndex;

        /// <summary>
        /// Strings start empty so GetHashCode works on a new instance.
        /// </summary>
        public SDOParameter()
        {
            this.nCount = 0;
            this.stRangeName = string.Empty;
            this.stDatatype = string.Empty;
        }

        public SDOParameter(SDOParameter orig)
        {
            this.accessType = orig.accessType;
            this.stRangeName = orig.stRangeName;
            this.nCount = orig.nCount;
            this.stDatatype = orig.stDatatype;
            this.uiIndex = orig.uiIndex;
        }

        public override bool Equals(object obj)
        {
            SDOParameter other = obj as SDOParameter;
            return other != null &&
                this.stRangeName == other.stRangeName &&
                this.stDatatype == other.stDatatype &&
                this.nCount == other.nCount &&
                this.accessType == other.accessType;
        }

        public override int GetHashCode()
        {
            // Hashes only name and data type, so it stays consistent with Equals.
            return this.stRangeName.GetHashCode() ^ this.stDatatype.GetHashCode();
        }
    }

    /// <summary>
    /// Shared by the editor and its pages. The lists start empty, OD stays null until something
    /// assigns it, and bChanged decides whether Save writes anything.
    /// </summary>
    public class CANSlaveParams
    {
        
        public uint uiDeviceType;
        
        public uint uiNodeID;
        public AccessRight nodeIdAccess;

        public string stVendorName;
        public AccessRight vendorNameAccess;
        public string stProductName;
        public AccessRight ProductNameAccess;

        public AccessRight VendorNumberAccess;
        public AccessRight ProductNumberAccess;
        public AccessRight RevisionNumberAccess;

        /// <summary>
        /// Holds the I/O ranges, whose parameters are addressed from the input and output ID
        /// blocks.
        /// </summary>
        public List<IORange> liIoRange = new List<IORange>();
        /// <summary>
        /// Holds the SDO parameter ranges, addressed from the read and write parameter ID blocks.
        /// </summary>
        public List<SDOParameter> liSdoRange = new List<SDOParameter>();
        public Boolean bChanged;

        public CANObjectDictionary OD;
    }

/// <summary>
/// Its only constructor is protected and the class is abstract, so it is never instantiated and
/// serves as a holder for static values.
/// </summary>
public abstract class CANConstants
{
    protected CANConstants() { }

    public static readonly int CAN_LOCALDEVICE_MODULETYPE = 17;

    public static readonly uint CAN_DEVICE_NODEID = 1;
    public static readonly uint CAN_DEVICE_CONFIGURATOROPTIONS = 2;
    public static readonly uint CAN_DEVICE_VENDORDNAME = 20;
    public static readonly uint CAN_DEVICE_PRODUCTNAME = 21;
    public static readonly uint CAN_DEVICE_UPDATEIOWHILEINSTOP = 24;
    
    /// <summary>
    /// Parameter IDs of the object dictionary arrays, numbered consecutively from 0x100 to 0x108.
    /// </summary>
    public static readonly uint  CAN_DEVICE_OD_NUMBER_OBJECTS                =0x100;
    public static readonly uint  CAN_DEVICE_OD_OBJECT_ARRAY                   =0x101;
    public static readonly uint  CAN_DEVICE_OD_OBJECT_FB_ARRAY                =0x102;
    public static readonly uint  CAN_DEVICE_OD_SUBOBJECT_ARRAY                =0x103;
    public static readonly uint  CAN_DEVICE_OD_SUBOBJECT_FB_ARRAY             =0x104;
    public static readonly uint  CAN_DEVICE_OD_OBJECT_OFFLINEINFO_ARRAY       =0x105;
    public static readonly uint  CAN_DEVICE_OD_SUBOBJECT_OFFLINEINFO_ARRAY    =0x106;
    public static readonly uint  CAN_DEVICE_OD_LARGEOBJECTDATA_ARRAY          =0x107;
    public static readonly uint  CAN_DEVICE_OD_LARGEOBJECTDEFAULTDATA_ARRAY   =0x108;
        
    /// <summary>
    /// The PDO and heartbeat context array IDs continue after the dictionary arrays at 0x10A to
    /// 0x10C.
    /// </summary>
    public static readonly uint CAN_DEVICE_RPDO_CTX_ARRAY           = 0x10A;
    public static readonly uint CAN_DEVICE_TPDO_CTX_ARRAY           = 0x10B;
    public static readonly uint CAN_DEVICE_HEARTBEATCONSUMING_CTX_ARRAY  = 0x10C;



    
    /// <summary>
    /// Each block starts 0x8000 after the previous one; example: output 0x30008000 − input
    /// 0x30000000 = 0x8000, which is 32768 IDs per block.
    /// </summary>
    public static readonly uint CAN_DEVICE_INPUTIORANGESTARTID  = 0x30000000;
    public static readonly uint CAN_DEVICE_OUTPUTIORANGESTARTID = 0x30008000;
    public static readonly uint CAN_DEVICE_READPARAMRANGESTARTID  = 0x30010000;
    public static readonly uint CAN_DEVICE_WRITEPARAMRANGESTARTID = 0x30018000;
    /// <summary>
    /// Equals the write block start plus 0x7FFF, so it is the last ID of the write block.
    /// </summary>
    public static readonly uint CAN_DEVICE_LASTWRITEPARAMRANGEID = 0x3001ffff;

    /// <summary>
    /// The number of range parameters a kind of range can have, the width of its ID block; and the
    /// members of a range parameter (Struct_IoRange, Struct_ParameterRange).
    /// </summary>
    public static readonly uint CAN_DEVICE_MAXNUMIORANGES = CAN_DEVICE_OUTPUTIORANGESTARTID - CAN_DEVICE_INPUTIORANGESTARTID;
    /// <summary>
    /// Each alias refers to the IoRange member name, and these match the ParameterRange member
    /// names except ForceNewPDO, which only the I/O range has.
    /// </summary>
    public static readonly String CAN_DEVICE_RANGENAME = CANConfigTypes.STRUCT_IORANGE_RANGENAME;
    public static readonly String CAN_DEVICE_DATATYPE = CANConfigTypes.STRUCT_IORANGE_DATATYPE;
    public static readonly String CAN_DEVICE_RANGECOUNT = CANConfigTypes.STRUCT_IORANGE_COUNT;
    public static readonly String CAN_DEVICE_FORCENEWPDO = CANConfigTypes.STRUCT_IORANGE_FORCENEWPDO;
    public static readonly String CAN_DEVICE_ODINDEX = CANConfigTypes.STRUCT_IORANGE_ODINDEX;

    /// <summary>
    /// MAXPDOCOUNT is 0x200, which is 512.
    /// </summary>
    public static readonly uint CAN_CONFIG_VERSION = 0x70000100;
    public static readonly uint MAXPDOCOUNT = 0x200;

    

  
}

/// <summary>
/// Type names are qualified with TYPES_NAMESPACE plus a colon; member names stand alone and are
/// looked up inside the struct type named before them.
/// </summary>
public abstract class CANConfigTypes
{
    protected CANConfigTypes() { }

    public const String TYPES_NAMESPACE = "localTypes";

    /// <summary>
    /// Members of one dictionary object entry; the sub-object structure reuses the names Index,
    /// ObjectType, ObjectOwner and ObjectFlags.
    /// </summary>
    public const String OD_OFFLINE_OBJECT_PARAM_TYPE         = "localTypes:Struct_ODObjectInfo";
    public const String OD_OFFLINE_OBJECT_PARAM_INDEX        = "Index";
    public const String OD_OFFLINE_OBJECT_PARAM_OBJECTTYPE   = "ObjectType";
    public const String OD_OFFLINE_OBJECT_PARAM_OBJECTOWNER  = "ObjectOwner";
    public const String OD_OFFLINE_OBJECT_PARAM_OBJECTFLAGS  = "ObjectFlags";

    public const String OD_OFFLINE_SUBOBJECT_PARAM_TYPE          = "localTypes:Struct_ODSubObjectInfo";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_INDEX         = "Index";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_SUBINDEX      = "SubIndex";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_PDOMAPPING    = "PDOMapping";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_OBJECTTYPE    = "ObjectType";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_DEFAULTVALUE  = "DefaultValue";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_MINVALUE      = "MinValue";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_MAXVALUE      = "MaxValue";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_IECVAR        = "IECVariable";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_ACCESSTYPE    = "AccessType";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_OBJECTOWNER   = "ObjectOwner";
    public const String OD_OFFLINE_SUBOBJECT_PARAM_OBJECTFLAGS   = "ObjectFlags";

    public const String IORANGE_TYPE                 = "localTypes:Struct_IoRange";
    public const String STRUCT_IORANGE_RANGENAME     = "RangeName";
    public const String STRUCT_IORANGE_DATATYPE      = "DataType";
    public const String STRUCT_IORANGE_ODINDEX       = "ODIndex";
    public const String STRUCT_IORANGE_COUNT         = "Count";
    public const String STRUCT_IORANGE_FORCENEWPDO   = "ForceNewPDO";

    /// <summary>
    /// Its three flags pair with the VendorNumberAccess, ProductNumberAccess and
    /// RevisionNumberAccess fields of CANSlaveParams.
    /// </summary>
    public const String STRUCT_CONFIGURATOROPTIONS_TYPE                  = "localTypes:Struct_ConfiguratorOptions";
    public const String STRUCT_CONFIGURATOROPTIONS_VENDORNUMBERREADONLY  = "VendorNumberReadOnly";
    public const String STRUCT_CONFIGURATOROPTIONS_PRODUCTNUMBERREADONLY = "ProductNumberReadOnly";
    public const String STRUCT_CONFIGURATOROPTIONS_REVISIONNUMBERREADONLY= "RevisionNumberReadOnly";

    public const String PARAMRANGE_TYPE = "localTypes:Struct_ParameterRange";
    public const String STRUCT_PARAMETERRANGE_RANGENAME   = "RangeName";
    public const String STRUCT_PARAMETERRANGE_DATATYPE    = "DataType";
    public const String STRUCT_PARAMETERRANGE_ODINDEX     = "ODIndex";
    public const String STRUCT_PARAMETERRANGE_COUNT       = "Count";
}

}
