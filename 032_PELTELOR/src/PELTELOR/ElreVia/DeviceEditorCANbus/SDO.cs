/*
 * Holds one dictionary entry addressed by index and subindex, with its name, data type, bit size,
 * access rights and its value, default and limits kept as text. The data type is stored as a
 * string. Setting it through the enum writes the canonical name and the matching bit size, while
 * reading it maps the string back case-insensitively. The typed getters parse the text fields
 * through the IEC converter and fall back to a caller-given default. An entry can also carry
 * module bit ranges, whose lengths add up to its current bit size.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.EdsFiles;

using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class SDO : ICloneable
    {
        public uint uiLine;
        public uint uiIndex;
        public UInt16 usSubIndex;
        public uint uiBitSize;
        public String sName;
        public String sGroupName;
        /// <summary>
        /// Shared backing field for both type properties; writing through sDataType stores the text
        /// as given and leaves uiBitSize untouched, unlike the eDataType setter.
        /// </summary>
        private string _sDataType;
        public string sDataType
        {
            set
            {
                _sDataType = value;
            }
            get
            {
                return _sDataType;
            }
        }
        /// <summary>
        /// Setter fills name and bit size together, e.g. UDINT gives "UDINT" and 32; ARRAY changes
        /// only the name and keeps the previous bit size, and enum values without a case (such as
        /// UNKNOWN) change nothing.
        /// </summary>
        public TypeClass eDataType
        {
            set
            {
                switch (value)
                {
                    case TypeClass.BIT:
                        _sDataType = "BIT";
                        uiBitSize = 1;
                        break;
                    case TypeClass.SINT:
                        _sDataType = "SINT";
                        uiBitSize = 8;                 
                        break;
                    case TypeClass.INT:
                        _sDataType = "INT";
                        uiBitSize = 16;
                        break;
                    case TypeClass.DINT:
                        _sDataType = "DINT";
                        uiBitSize = 32;
                        break;
                    case TypeClass.USINT:
                        _sDataType = "USINT";
                        uiBitSize = 8;                      
                        break;
                    case TypeClass.UINT:
                        _sDataType = "UINT";
                        uiBitSize = 16;
                        break;
                    case TypeClass.UDINT:
                        _sDataType = "UDINT";
                        uiBitSize = 32;
                        break;
                    case TypeClass.REAL:
                        _sDataType = "REAL";
                        uiBitSize = 32;
                        break;
                    case TypeClass.LREAL:
                        _sDataType = "LREAL";
                        uiBitSize = 64;
                        break;

                    case TypeClass.LINT:
                        _sDataType = "LINT";
                        uiBitSize = 64;
                        break;
                    case TypeClass.LWORD:
                        _sDataType = "LWORD";
                        uiBitSize = 64;
                        break;
                    case TypeClass.TIME_OF_DAY:
                        _sDataType = "TIME_OF_DAY";
                        uiBitSize = 48;
                        break;
                    case TypeClass.ARRAY:
                        _sDataType = "ARRAY";
                        break;
                }
            }
            get
            {
                // The prefix test runs before the exact-match switch so declarations with bounds
                // or element types after the word ARRAY still map to ARRAY; e.g. "dint" maps to
                // DINT and "" to UNKNOWN.
                if (_sDataType.ToUpperInvariant().StartsWith("ARRAY"))
                {
                    return TypeClass.ARRAY;
                }
                else
                {
                    switch (_sDataType.ToUpperInvariant())
                    {
                        case "BIT":
                            return TypeClass.BIT;
                        case "SINT":
                            return TypeClass.SINT;
                        case "INT":
                            return TypeClass.INT;                        
                        case "DINT":
                            return TypeClass.DINT;
                        case "USINT":
                            return TypeClass.USINT;
                        case "UINT":
                            return TypeClass.UINT;                        
                        case "UDINT":
                            return TypeClass.UDINT;
                        case "REAL":
                            return TypeClass.REAL;                       
                        case "LREAL":
                            return TypeClass.LREAL;
                        case "LINT":
                            return TypeClass.LINT;                     
                        case "LWORD":
                            return TypeClass.LWORD;
                        case "TIME_OF_DAY":
                            return TypeClass.TIME_OF_DAY;
                        default:
                            return TypeClass.UNKNOWN;
                    }
                }	
                
            }
        }

        /// <summary>
        /// Only SINT, INT, DINT and LINT count as signed; REAL and LREAL report false here, and the
        /// check uses the case-insensitive eDataType getter.
        /// </summary>
        public bool IsSignedType
        {
            get
            {
                if (     (this.eDataType == TypeClass.SINT)
                      || (this.eDataType == TypeClass.INT)
                      || (this.eDataType == TypeClass.DINT)
                      || (this.eDataType == TypeClass.LINT))
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Upper-cases the text and rewrites "0X" to the IEC radix form "16#", so "0x1a" becomes
        /// "16#1A" and yields 26; empty or whitespace input, and any exception from parsing or from
        /// the UInt32 conversion (e.g. a negative number), return uiDefault.
        /// </summary>
        static UInt32 GetUint(String s, UInt32 uiDefault)
        {
            if (String.IsNullOrWhiteSpace(s))
            {
                return uiDefault;
            }
            else
            {
                try
                {                   
                    // The converter is fetched from the shared language model manager on every
                    // call rather than cached.
                    IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    Object objValue = null;
                    TypeClass valueType = default(TypeClass);
                    String sTemp = s.ToUpperInvariant().Replace("0X", "16#");
                    converter.GetInteger(sTemp, ref objValue, ref valueType);

                    return Convert.ToUInt32(objValue); 
                }
                catch
                {
                    return uiDefault;
                }
            }
        }

        /// <summary>
        /// Same parsing path as GetUint but converts to Int32, so "-5" yields -5 while a value
        /// above Int32.MaxValue throws inside the try and returns iDefault.
        /// </summary>
        static Int32 GetInt(String s, Int32 iDefault)
        {
            if (String.IsNullOrWhiteSpace(s))
            {
                return iDefault;
            }
            else
            {
                try
                {
                    IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    Object objValue = null;
                    TypeClass valueType = default(TypeClass);
                    String sTemp = s.ToUpperInvariant().Replace("0X", "16#");
                    converter.GetInteger(sTemp, ref objValue, ref valueType); 
                    return Convert.ToInt32(objValue); 
                }
                catch
                {
                    return iDefault;
                }
            }
        }

        /// <summary>
        /// Each Get*Value, Get*DefaultValue and Get*Limit accessor pairs one text field with the
        /// signed or unsigned parser; the caller picks the variant matching the entry's signedness
        /// (see IsSignedType).
        /// </summary>
        public Int32 GetIntValue(Int32 iDefault)
        {
            return GetInt(this.sValue, iDefault);
        }

        public UInt32 GetUintValue(UInt32 uiDefault)
        {
            return GetUint(this.sValue, uiDefault);
        }

        public Int32 GetIntDefaultValue(Int32 iDefault)
        {
            return GetInt(this.sDefault, iDefault);
        }

        public UInt32 GetUintDefaultValue(UInt32 uiDefault)
        {
            return GetUint(this.sDefault, uiDefault);
        }

        /// <summary>
        /// sHighLimit and sLowLimit are not set by the constructor, so they start null and these
        /// calls return the supplied default until limits are assigned.
        /// </summary>
        public Int32 GetIntHighLimit(Int32 iDefault)
        {
            return GetInt(this.sHighLimit, iDefault);
        }

        public UInt32 GetUintHighLimit(UInt32 uiDefault)
        {
            return GetUint(this.sHighLimit, uiDefault);
        }

        public Int32 GetIntLowLimit(Int32 iDefault)
        {
            return GetInt(this.sLowLimit, iDefault);
        }

        public UInt32 GetUintLowLimit(UInt32 uiDefault)
        {
            return GetUint(this.sLowLimit, uiDefault);
        }

        /// <summary>
        /// True only when extended info exists and holds at least one module range; an empty list
        /// counts as not extended.
        /// </summary>
        public bool IsExtendedObject
        {
            get
            {
                if (this.ExtendedObjectInfo != null)
                {
                    if (this.ExtendedObjectInfo.ModuleInfo != null)
                    {
                        if (this.ExtendedObjectInfo.ModuleInfo.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool bAbortWhenError;

        public bool bJumpLineWhenError;

        public uint uiJumpLine;

        public bool bIsMappable;
        public ExtendedObject ExtendedObjectInfo;

        public AccessType eAccessRights;

        /// <summary>
        /// Upper-case text form of the access rights; any enum value without a case falls back to
        /// "RO".
        /// </summary>
        public string sAccessType
        {
            get
            {
                switch (eAccessRights)
                {
                    case AccessType.const_:
                        return "CONST";
                    case AccessType.ro:
                        return "RO";
                    case AccessType.rw:
                        return "RW";
                    case AccessType.rwr:
                        return "RWR";
                    case AccessType.rww:
                        return "RWW";
                    case AccessType.wo:
                        return "WO";
                }
                return "RO";
            }
        }

        /// <summary>
        /// Only const and ro count as read-only, so wo, rw, rwr and rww all report writable.
        /// </summary>
        public bool bReadOnly
        {
            get
            {
                return (eAccessRights == AccessType.const_ || eAccessRights == AccessType.ro);
            }
        }

        public bool bIsWritable
        {
            get
            {
                return !bReadOnly;
            }
        }
        public SDOType eSDOType;

        public string sValue;
        public string sDefault;
        public string sHighLimit;
        public string sLowLimit;
        public string sComment;

        /// <summary>
        /// New entries default to rw access, not mappable and UserSDO type, with empty strings for
        /// name, type, value, default and comment; "" as the type makes eDataType read back as
        /// UNKNOWN.
        /// </summary>
        public SDO()
        {
            this.uiLine = 0;
            this.uiIndex = 0;
            this.usSubIndex = 0;
            this.uiBitSize = 0;
            this.sName = "";
            this.sDataType = "";

            this.sValue = "";
            this.sDefault = "";
            this.sComment = "";

            this.bAbortWhenError = false;
            this.bJumpLineWhenError = false;
            this.uiJumpLine = 0;

            this.eAccessRights = AccessType.rw;
            this.bIsMappable = false;
            this.ExtendedObjectInfo = null;
            this.eSDOType = SDOType.UserSDO;
        }

        /// <summary>
        /// Shallow copy: strings and value fields are independent, but ExtendedObjectInfo is the
        /// same instance, so changing its ModuleInfo through the copy also changes the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class ExtendedObject
    {
        public List<ModuleMappingInfo> ModuleInfo = new List<ModuleMappingInfo>();

        /// <summary>
        /// Sums the length of every range and returns 0 for a null or empty list; e.g. ranges 0–7
        /// and 8–15 give 8 + 8 = 16 bits.
        /// </summary>
        public UInt32 uiCurrentBitSize
        {
            get
            {
                UInt32 uiCurrentTotalBitSize = 0;
                if (this.ModuleInfo != null)
                {
                    foreach (ModuleMappingInfo ModuleInf in ModuleInfo)
                    {
                        uiCurrentTotalBitSize += ModuleInf.uiBitLength;
                    }
                }
                return uiCurrentTotalBitSize;
            }
        }

    }

    /// <summary>
    /// Value type, so an element read from ModuleInfo is a copy; changing its fields requires
    /// writing it back into the list.
    /// </summary>
    public struct ModuleMappingInfo
    {
        public uint uiStartBit;

        public uint uiEndBit;

        public RemoteModules module;

        public UInt32 uiBitLength
        {
            get
            {
                // Both ends count, so start 4 and end 11 give 8 bits, and a single bit has equal
                // start and end.
                return (uiEndBit - uiStartBit) + 1;
            }
        }
    }

    
}
