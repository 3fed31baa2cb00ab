/*
 * Holds one EDS parameter entry: its link path, descriptor, data type code, limits, scaling and
 * enumeration values, plus the offset and bit width that the assembly parser assigns.
 * ParseParamLine fills the EDS fields by position in the split line, and ParseEnumLine appends
 * value and text pairs. Clone and CloneOnlyEDSData copy another entry. The data type code drives
 * three parallel lookups: GetDataType, GetDataTypeClass and IsSignedTypeClass. DataType combines
 * that code with uiOffset and uiBitSize into either a whole-byte type or a bit range for
 * PrmDataUtil. The descriptor properties each test one bit of usDescriptor, and DataTypeHelper
 * turns an IEC type name into a bit count through the language model parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public class CIPParameter
    {
        /// <summary>
        /// The fields up to stComment are copied by Clone but not by CloneOnlyEDSData, and no
        /// parser in this class sets them.
        /// </summary>
        public bool bReadOnly = false;
        public uint uiLine;
        public bool bJumpLineWhenError = false;
        public bool bAbortWhenError = false;
        public uint uiJumpLine = 0;
        public string stValue = string.Empty;
        public string stComment = string.Empty;

        /// <summary>
        /// Display name; ParseParamLine sets it from entry 6 with the quotes removed.
        /// </summary>
        public string stParameterName = string.Empty;
        /// <summary>
        /// Bit offset within the assembly data, set by CIPAssembly.ParseAssemblyLine; DataType uses
        /// only its remainder modulo 8.
        /// </summary>
        public uint uiOffset = 0;
        /// <summary>
        /// Width in bits; it stays 0 unless the assembly parser or Clone sets it.
        /// </summary>
        public uint uiBitSize = 0;

        public byte byReserved;
        public byte byLinkPathSize;
        public EPath LinkPath;
        public ushort usDescriptor;
        /// <summary>
        /// Numeric type code from entry 4; the codes 193 to 213 listed in GetDataType are the only
        /// ones that map to names.
        /// </summary>
        public ushort usDataType;
        public byte byDataSize;
        public string stUnitString = string.Empty;
        public string stHelpString = string.Empty;
        public string stMinimum = string.Empty;
        public string stMaximum = string.Empty;
        public string stDefault = string.Empty;
        public uint uiScalingMultiplier = 0;
        public uint uiScalingDivider = 0;
        public uint uiScalingBase = 0;
        public int iScalingOffset = 0;
        public uint uiMultiplierLink = 0;
        public uint uiDevisorLink = 0;
        public uint uiBaseLink = 0;
        public uint uiOffsetLink = 0;
        public byte byDecimalPrecision;
        /// <summary>
        /// ParseEnumLine appends to this list, and CloneOnlyEDSData shares the same list object
        /// rather than copying it.
        /// </summary>
        public List<EnumType> enumtypelist = new List<EnumType>();
        /// <summary>
        /// Type name derived from usDataType; it is empty for unknown codes.
        /// </summary>
        public string stDatatype = string.Empty;

        /// <summary>
        /// Makes this a one-byte USINT parameter with value and default 0 and a fixed packed path;
        /// fields not named here keep their current values.
        /// </summary>
        public void GenericParameter()
        {
            stParameterName = "Generic Parameter";
            stDatatype = "USINT";
            byDataSize = 1;
            stDefault = "0";
            stValue = "0";
            LinkPath = new EPath(EPath.EPathType.PACKED);
            LinkPath.SetEPath("20 01 24 01 30 01", true);
        }

        /// <summary>
        /// Copies the runtime fields and the placement first, then the EDS description through
        /// CloneOnlyEDSData.
        /// </summary>
        public void Clone(CIPParameter original)
        {
            bReadOnly = original.bReadOnly;
            uiLine = original.uiLine;
            bJumpLineWhenError = original.bJumpLineWhenError;
            bAbortWhenError = original.bAbortWhenError;
            uiJumpLine = original.uiJumpLine;
            stValue = original.stValue;
            stComment = original.stComment;
            stParameterName = original.stParameterName;
            uiOffset = original.uiOffset;
            uiBitSize = original.uiBitSize;
            CloneOnlyEDSData(original);
        }

        public void CloneOnlyEDSData(CIPParameter original)
        {
            byReserved = original.byReserved;
            byLinkPathSize = original.byLinkPathSize;
            // When the source has no link path, this object's own LinkPath is left as it was
            // rather than cleared.
            if (original.LinkPath != null)
            {
                // A new EPath object is created here, so the two parameters do not hold the same
                // EPath instance.
                LinkPath = new EPath(EPath.EPathType.PACKED);
                LinkPath.Clone(original.LinkPath);
            }
            usDescriptor = original.usDescriptor;
            usDataType = original.usDataType;
            byDataSize = original.byDataSize;
            stUnitString = original.stUnitString;
            stHelpString = original.stHelpString;
            stMinimum = original.stMinimum;
            stMaximum = original.stMaximum;
            stDefault = original.stDefault;
            uiScalingMultiplier = original.uiScalingMultiplier;
            uiScalingDivider = original.uiScalingDivider;
            uiScalingBase = original.uiScalingBase;
            iScalingOffset = original.iScalingOffset;
            uiMultiplierLink = original.uiMultiplierLink;
            uiDevisorLink = original.uiDevisorLink;
            uiBaseLink = original.uiBaseLink;
            uiOffsetLink = original.uiOffsetLink;
            byDecimalPrecision = original.byDecimalPrecision;
            // This assigns a reference, so both parameters share one list, and ParseEnumLine on
            // either one adds to both.
            enumtypelist = original.enumtypelist;
            stDatatype = original.stDatatype;
        }

        /// <summary>
        /// Reads the split line as pairs of value and quoted text and appends one EnumType per
        /// pair, without clearing earlier entries. Example: the entries 0x1 and "On" add value 1
        /// with the text On.
        /// </summary>
        public void ParseEnumLine(string stLine)
        {
            string[] stSplitLine = CIPHelper.SplitLine(stLine);
            if (stSplitLine.Length > 0)
            {
                for (int j = 0; j < stSplitLine.Length; j += 2)
                {
                    EnumType enumtype = new EnumType();
                    // Decimal values use NumberStyles.Number; a value that fails to parse in
                    // either style becomes 0.
                    NumberStyles style = NumberStyles.Number;
                    if (stSplitLine[j].ToLowerInvariant().StartsWith("0x"))
                    {
                        style = NumberStyles.HexNumber;
                        stSplitLine[j] = stSplitLine[j].ToLowerInvariant().Replace("0x", "");
                    }
                    ushort.TryParse(stSplitLine[j], style,  null, out enumtype.usEnumValue);

                    // The quotes are removed and the surrounding spaces trimmed from the text.
                    enumtype.stEnumString = stSplitLine[j + 1].Replace("\"", "").Trim();
                    enumtypelist.Add(enumtype);
                }
            }
        }

        /// <summary>
        /// Assigns entries 0 to 20 of the split line to the EDS fields in order. Extra entries are
        /// ignored, and missing ones leave their fields unchanged. Returns true whenever the line
        /// has at least one entry.
        /// </summary>
        public bool ParseParamLine(string stLine)
        {
            string[] stSplitLine = CIPHelper.SplitLine(stLine);
            int nLinecount = 0;
            NumberStyles style = NumberStyles.None;
            foreach (string stEntry in stSplitLine)
            {
                // The numeric fields use this trimmed, lowercased text, while the text fields
                // below use stEntry so their case is kept.
                string readString = stEntry.Trim().ToLowerInvariant();
                // The style is picked per entry, so one field in hex does not affect the others.
                if (readString.StartsWith("0x"))
                {
                    style = NumberStyles.HexNumber;
                    readString = readString.Replace("0x", "");
                }
                else
                    style = NumberStyles.Integer;
                
                switch (nLinecount)
                {

                    // For each numeric field, a failed TryParse stores 0 and overwrites any
                    // earlier value.
                    case 0: byte.TryParse(readString, style,  null, out byReserved); break;
                    case 1: byte.TryParse(readString, style,  null, out byLinkPathSize); break;
                    case 2:
                        LinkPath = new EPath();
                        // The path text is passed untrimmed, with only the quotes removed.
                        LinkPath.SetEPath(stEntry.Replace("\"", ""), true);
                        break;
                    case 3: ushort.TryParse(readString, style,  null, out usDescriptor); break;
                    case 4:
                        ushort.TryParse(readString,style,  null, out usDataType);
                        // The name is refreshed together with the code, so an unknown code leaves
                        // stDatatype empty.
                        stDatatype = GetDataType(usDataType);
                        break;
                    case 5: byte.TryParse(readString, style,  null, out byDataSize); break;
                    case 6: stParameterName = stEntry.Replace("\"", ""); break;
                    case 7: stUnitString = stEntry.Replace("\"", ""); break;
                    case 8: stHelpString = stEntry.Replace("\"", ""); break;
                    // Limits and default stay as text: they are trimmed and lowercased, and 0x
                    // becomes 16#, so 0xFF is stored as 16#ff.
                    case 9: stMinimum = stEntry.Trim().ToLowerInvariant().Replace("0x", "16#"); break;
                    case 10: stMaximum = stEntry.Trim().ToLowerInvariant().Replace("0x", "16#"); break;
                    case 11: stDefault = stEntry.Trim().ToLowerInvariant().Replace("0x", "16#"); break;
                    case 12: uint.TryParse(readString, style,  null, out uiScalingMultiplier); break;
                    case 13: uint.TryParse(readString, style,  null, out uiScalingDivider); break;
                    case 14: uint.TryParse(readString, style,  null, out uiScalingBase); break;
                    // iScalingOffset is the only signed number here, so a decimal entry such as -5
                    // parses for it, while the unsigned fields store 0 for such text.
                    case 15: int.TryParse(readString, style,  null, out iScalingOffset); break;
                    case 16: uint.TryParse(readString, style,  null, out uiMultiplierLink); break;
                    case 17: uint.TryParse(readString, style,  null, out uiDevisorLink); break;
                    case 18: uint.TryParse(readString,style,  null, out uiBaseLink); break;
                    case 19: uint.TryParse(readString, style,  null, out uiOffsetLink); break;
                    case 20: byte.TryParse(readString, style,  null, out byDecimalPrecision); break;
                }
                nLinecount++;
            }
            if (stSplitLine.Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Switches over the same code list as GetDataTypeClass and IsSignedTypeClass, so a code
        /// added to one belongs in all three.
        /// </summary>
        private string GetDataType(ushort usDataType)
        {
            switch (usDataType)
            {
                case 193: return "BOOL";
                case 194: return "SINT";
                case 195: return "INT";
                case 196: return "DINT";
                case 197: return "LINT";
                case 198: return "USINT";
                case 199: return "UINT";
                case 200: return "UDINT";
                case 201: return "ULINT";
                case 202: return "REAL";
                case 203: return "LREAL";
                case 208: return "STRING";
                case 209: return "BYTE";
                case 210: return "WORD";
                case 211: return "DWORD";
                case 212: return "LWORD";
                case 213: return "WSTRING";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same codes as GetDataType and returns TypeClass.None for unknown codes.
        /// </summary>
        public TypeClass GetDataTypeClass
        {
            get
            {
                switch (usDataType)
                {
                    case 193: return TypeClass.Bool;
                    case 194: return TypeClass.SInt;
                    case 195: return TypeClass.Int;
                    case 196: return TypeClass.DInt;
                    case 197: return TypeClass.LInt;
                    case 198: return TypeClass.USInt;
                    case 199: return TypeClass.UInt;
                    case 200: return TypeClass.UDInt;
                    case 201: return TypeClass.ULInt;
                    case 202: return TypeClass.Real;
                    case 203: return TypeClass.LReal;
                    case 208: return TypeClass.String;
                    case 209: return TypeClass.Byte;
                    case 210: return TypeClass.Word;
                    case 211: return TypeClass.DWord;
                    case 212: return TypeClass.LWord;
                    case 213: return TypeClass.WString;
                    default: return TypeClass.None;
                }
            }
        }
        /// <summary>
        /// True for the signed integer codes 194 to 197 and for REAL and LREAL; booleans, unsigned
        /// types, bit strings, strings and unknown codes give false.
        /// </summary>
        public bool IsSignedTypeClass
        {
            get
            {
                switch (usDataType)
                {
                    case 193: // BOOL 
                        return false;
                    case 194: // SINT(S8)
                    case 195: // INT(S16)
                    case 196: // DINT(S32)
                    case 197: // LINT(S64)
                        return true;
                    case 201: return false; // ULINT(U64)
                    case 198: // USINT(U8)
                    case 199: // UINT(U16)
                    case 200: // UDINT(U32)
                        return false;
                    case 209: // BYTE 
                    case 210: // WORD 
                    case 211: // DWORD 
                    case 212: // LWORD 
                        return false;
                    case 202: return true; // REAL 
                    case 203: return true; // LREAL 
                    case 213: // WSTRING 
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Chooses between a bit range and a whole-byte type. Example: at uiOffset 10, a BOOL with
        /// uiBitSize 1 gives bits 2 to 2, and a UINT with uiBitSize 12 gives bits 2 to 13. A UINT
        /// with uiBitSize 16 gives a type of byDataSize bytes, and its empty name keeps IsBitfield
        /// false.
        /// </summary>
        public DataType DataType
        {
            get
            {
                DataType result;

                // Only the bit position within the byte is kept; the byte index is not stored in
                // the result.
                byte startoffset = (byte)(uiOffset % 8);
                TypeClass iectype = GetDataTypeClass;
                // A BOOL always becomes a bit range. Other types become one only when uiBitSize is
                // not a multiple of 8, and a uiBitSize of 0 counts as a multiple.
                if (iectype == TypeClass.Bool)
                {
                    result = new DataType(startoffset, startoffset + (int)this.uiBitSize - 1);
                }
                else
                {
                    // not 8 divisable -> has to be a bitmask (Conformance A-4.1: Each data element shall have a pre-defined data type, as shown in Table A4 – Additional CIP Services for Volatile Message Data)
                    if (this.uiBitSize % 8 != 0)
                        result = new DataType(startoffset, startoffset + (int)this.uiBitSize - 1);
                    else
                        result = new DataType("", byDataSize, IsSignedTypeClass);
                }

                return result;
            }
        }

        /// <summary>
        /// Each descriptor property tests one bit of usDescriptor, from bit 0 here to bit 8 in
        /// AllowEnumersAndValues. Example: usDescriptor 0x12 sets bits 1 and 4, so SupportEnums and
        /// IsReadonly are true and the others are false.
        /// </summary>
        public bool SupportSettablePath
        {
            get
            {
                if ((this.usDescriptor & (1 << 0)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool SupportEnums
        {
            get
            {
                if ((this.usDescriptor & (1 << 1)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool SupportScaling
        {
            get
            {
                if ((this.usDescriptor & (1 << 2)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool SupportScalingLinks
        {
            get
            {
                if ((this.usDescriptor & (1 << 3)) == 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Bit 4 of the descriptor; this class never derives the bReadOnly field from it.
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                if ((this.usDescriptor & (1 << 4)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool IsMonitor
        {
            get
            {
                if ((this.usDescriptor & (1 << 5)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool SupportExtendedScaling
        {
            get
            {
                if ((this.usDescriptor & (1 << 6)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool SupportNonConsecutiveEnums
        {
            get
            {
                if ((this.usDescriptor & (1 << 7)) == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool AllowEnumersAndValues
        {
            get
            {
                if ((this.usDescriptor & (1 << 8)) == 0)
                    return false;
                else
                    return true;
            }
        }
    }

    public static class DataTypeHelper
    {
        /// <summary>
        /// Parses the type name with the language model parser and multiplies the compiled type's
        /// Size, taken as bytes, by 8; a null or empty name gives 0.
        /// </summary>
        public static uint GetDataTypeBitSize(string stIECDataType)
        {
            if (!string.IsNullOrEmpty(stIECDataType))
            {
                IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(stIECDataType, false, false, false, false);

                IParser2 _OwnParser = SystemInstances.LanguageModelMgr.CreateParser(sc) as IParser2;
                ICompiledType compiltype = _OwnParser.ParseTypeDeclaration();

                return (uint)(compiltype.Size(null) * 8);
            }
            else
                return 0;
        }
    }
}
