/*
 * Packs network variables into one packet up to a byte limit and builds the structured-text
 * initializer strings for that packet's send and receive function blocks. AddVariable appends each
 * variable that fits and tracks the bytes used and the item count. SetIndexInDataItems must be
 * called before GetTxInit or GetRxInit, because both embed that index along with the item count,
 * list id, sub-index and a checksum. ComputeCheckSum hashes the TypeClassV23 code of every stored
 * variable, so both the variable list and its order determine the value. NetVarVariable records
 * one variable's name, type and byte size.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Compression.Checksums;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public class NetVarPDO
    {
        /// <summary>
        /// Upper bound in bytes for the sum of variable sizes that AddVariable accepts.
        /// </summary>
        int _nPacketSize;
        int _iListIdentifier;
        int _iSubIndex;
        /// <summary>
        /// Bytes used by the accepted variables; this never exceeds _nPacketSize.
        /// </summary>
        int _nCurrentSize;
        /// <summary>
        /// Start of this packet's entries in the shared data-item array. It stays 0 until
        /// SetIndexInDataItems is called.
        /// </summary>
        int _iIndexInDataItems;
        /// <summary>
        /// Number of variables that fit. An oversized variable is stored in _alVars but is not
        /// counted here.
        /// </summary>
        int _nItems;

        /// <summary>
        /// NetVarVariable entries in insertion order; ComputeCheckSum reads all of them.
        /// </summary>
        ArrayList _alVars = new ArrayList();

        /// <summary>
        /// Only the list identifier, sub-index and packet size are kept; bSend and nwProps are not
        /// stored.
        /// </summary>
        public NetVarPDO(bool bSend, int iListIdentifier, int iSubIndex, INetVarProperties nwProps, int nPacketSize)
        {
            _iListIdentifier = iListIdentifier;
            _iSubIndex = iSubIndex;
            _nPacketSize = nPacketSize;
        }

        /// <summary>
        /// Returns the variable's byte size when it is added, otherwise -1. A null type or a
        /// non-positive size sets stError. If a variable would overflow the packet but is not
        /// larger than the packet, -1 is returned and stError stays null. For example, with a
        /// 256-byte packet, 250 bytes used and an 8-byte variable, 258 exceeds 256.
        /// </summary>
        public int AddVariable(string stVarName, IType type, IPrecompileScope scope, out string stError)
        {
            stError = null;
            if (type == null)
            {
                stError = Helper.I18N("NetVarsError", stVarName);
                return -1;
            }
            // Callers must pass only non-structured, non-array types; this is checked only in
            // debug builds.
            Debug.Assert(type.Class != TypeClass.T_USERDEF &&
                         type.Class != TypeClass.T_ARRAY, "NetVarPdo invalid variable");

            int nSize = NetVarLanguageModel.GetTypeSize(type, scope);
            if (nSize <= 0)
            {
                stError = Helper.I18N("NetVarsError", stVarName);
                return -1;
            }

            // A variable that fills the packet exactly still fits: 248 used plus 8 equals 256.
            if (_nCurrentSize + nSize <= _nPacketSize)
            {
                _alVars.Add(new NetVarVariable(stVarName, type, nSize));
                _nCurrentSize = _nCurrentSize + nSize;
                _nItems++;
                return nSize;
            }
            else if (nSize > _nPacketSize)
            {
                // The oversized variable is still recorded and so affects the checksum, but the
                // used size and item count do not change.
                _alVars.Add(new NetVarVariable(stVarName, type, nSize));
                stError = Helper.I18N("VariableGreaterThanPacketSizeNotSupported", stVarName);
                return -1;
            }
            return -1;
        }
        
        public int SubIndex
        {
            get { return _iSubIndex; }
        }

        /// <summary>
        /// Builds a parenthesised list of "name := value, " assignments for the send block. The
        /// list ends with the diagnosis address and no trailing comma; for example, stVarNameDiag
        /// "diag" with iIndex 3 ends in "ADR(diag[3]))".
        /// </summary>
        public string GetTxInit(INetVarProperties nwProps, INetVarLibrary netVarLib, ISignature signSendFB, 
                                string stVarNameDataItems, string stVarNameDiag, int iIndex)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("(");
            sb.Append(NetVarProtocol.COMPO_PDATAITEMS + " := ");
            sb.AppendFormat("ADR({0}[{1}]), ", stVarNameDataItems, _iIndexInDataItems);
            sb.Append(NetVarProtocol.COMPO_NDATAITEMS + " := ");
            sb.AppendFormat("{0}, ",_nItems);                                                // num data items
            sb.Append(NetVarProtocol.COMPO_NINDEX + " := ");
            sb.AppendFormat("{0}, ", _iListIdentifier);                                      // list identifier              
            sb.Append(NetVarProtocol.COMPO_NSUBINDEX + " := ");
            sb.AppendFormat("{0}, ", _iSubIndex);                                            // sub index
            sb.Append(NetVarProtocol.COMPO_BWITHCHECKSUM + " := ");
            // Boolean properties are written as TRUE or FALSE by upper-casing their ToString.
            sb.AppendFormat("{0}, ", nwProps.Checksum.ToString().ToUpperInvariant());     // checksum
            sb.Append(NetVarProtocol.COMPO_BYCHECKSUM + " := ");
            sb.AppendFormat("{0}, ", ComputeCheckSum());        // checksum value
            sb.Append(NetVarProtocol.COMPO_BWITHACKNOWLEDGE + " := ");
            sb.AppendFormat("{0}, ", nwProps.Acknowledge.ToString().ToUpperInvariant());     // acknowledge

            // The inhibit timer uses MinimumGap only when transmit-on-change is on; otherwise it
            // uses the fixed T#480h literal.
            string stTime = "T#480h";
            if (nwProps.TransmitOnChange)
            {
                stTime = nwProps.MinimumGap;
            }
            sb.Append(NetVarProtocol.COMPO_INHIBITTIMER + " := ");
            sb.AppendFormat("(PT := {0}), ", stTime);
            stTime = "T#480h";
            // In the same way, the repeat timer uses Interval only for cyclic transmission.
            if (nwProps.TransmitCyclic)
            {
                stTime = nwProps.Interval;
            }
            sb.Append(NetVarProtocol.COMPO_REPEATTIMER + " := ");
            sb.AppendFormat("(PT := {0}), ", stTime);
            // The event expression address is written only for event-triggered transmission;
            // otherwise that input is left out.
            if (nwProps.TransmitOnEvent)
            {
                sb.Append(NetVarProtocol.COMPO_PBEXPRESSION + " := ");
                sb.AppendFormat("ADR({0}), ", nwProps.EventVariable);
            }
            string stVal;

            // Only parameters declared on the given send block are written. A value set in the
            // properties overrides the library default, and either one goes through
            // FormatInitValue for the parameter's type.
            foreach (INetVarParameter param in netVarLib.Parameter)
            {
                // Interface == compares references, so signSendFB must be the same signature
                // instance that the library's Parameter list holds.
                if (signSendFB == param.Signature)
                {
                    stVal = string.Empty;
                    if (!nwProps.GetParameterValue(param.Name, out stVal))
                    {
                        stVal = param.DefaultValue;
                    }
                    stVal = NetVarLanguageModel.FormatInitValue(stVal, param.Type);
                    sb.AppendFormat("{0} := {1}, ", param.VariableName, stVal);
                }
            }

            sb.Append(NetVarProtocol.COMPO_DIAGNOSISTX + " := ");
            sb.AppendFormat("ADR({0}[{1}])", stVarNameDiag, iIndex);

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Receive counterpart of GetTxInit. It writes the checksum value but neither the checksum
        /// nor the acknowledge flag, and it sets a timeout instead of inhibit, repeat or event
        /// inputs.
        /// </summary>
        public string GetRxInit(INetVarProperties nwProps, INetVarLibrary netVarLib, ISignature signReceiveFB,
                                string stVarNameDataItems, string stVarNameDiag, int iIndex)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("(");
            sb.Append(NetVarProtocol.COMPO_PDATAITEMS + " := ");
            sb.AppendFormat("ADR({0}[{1}]), ", stVarNameDataItems, _iIndexInDataItems);
            sb.Append(NetVarProtocol.COMPO_NDATAITEMS + " := ");
            sb.AppendFormat("{0}, ",_nItems);                                                // num data items
            sb.Append(NetVarProtocol.COMPO_NINDEX + " := ");
            sb.AppendFormat("{0}, ", _iListIdentifier);                                      // list identifier              
            sb.Append(NetVarProtocol.COMPO_NSUBINDEX + " := ");
            sb.AppendFormat("{0}, ", _iSubIndex);                                            // sub index
            sb.Append(NetVarProtocol.COMPO_BYCHECKSUM + " := ");
            sb.AppendFormat("{0}, ", ComputeCheckSum());        // checksum value

            // With cyclic transmission the timeout is written as the sum of two intervals, so
            // Interval "T#100ms" gives "T#100ms + T#100ms". Without cyclic transmission it is
            // T#0ms.
            string stTime = "T#0ms";
            if (nwProps.TransmitCyclic)
            {
                stTime = nwProps.Interval + " + " + nwProps.Interval;
            }
            sb.Append(NetVarProtocol.COMPO_TIMEOUT + " := ");
            sb.AppendFormat("(PT := {0}), ", stTime);

            string stVal;

            foreach (INetVarParameter param in netVarLib.Parameter)
            {
                if (signReceiveFB == param.Signature)
                {
                    stVal = string.Empty;
                    if (!nwProps.GetParameterValue(param.Name, out stVal))
                    {
                        stVal = param.DefaultValue;
                    }
                    stVal = NetVarLanguageModel.FormatInitValue(stVal, param.Type);
                    sb.AppendFormat("{0} := {1}, ", param.VariableName, stVal);
                }
            }

            sb.Append(NetVarProtocol.COMPO_DIAGNOSISRX + " := ");
            sb.AppendFormat("ADR({0}[{1}])", stVarNameDiag, iIndex);

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Byte codes that ComputeCheckSum hashes; changing any value changes the checksums
        /// computed for variables of that class.
        /// </summary>
        enum TypeClassV23 : byte
        {
            TYPE_BOOL = 0,
            TYPE_INT = 1,
            TYPE_BYTE = 2,
            TYPE_WORD= 3,
            TYPE_DINT = 4,
            TYPE_DWORD = 5,
            TYPE_REAL = 6,
            TYPE_TIME = 7,
            TYPE_STRING = 8,
            TYPE_ARRAY = 9,
            TYPE_ENUM = 10,
            TYPE_USERDEF = 11,
            TYPE_BITORBYTE = 12,
            TYPE_POINTER = 13,
            TYPE_SINT = 14,
	        TYPE_USINT = 15,
	        TYPE_UINT = 16,
	        TYPE_UDINT = 17,
	        TYPE_DATE = 18,
	        TYPE_TOD = 19,
	        TYPE_DT = 20,
	        TYPE_VOID = 21,
	        TYPE_LREAL = 22,
	        TYPE_REF  = 23,
	        TYPE_SUBRANGE = 24,
	        TYPE_LBITORBYTE = 25,
	        TYPE_LINT = 26,
	        TYPE_ULINT = 27,
            TYPE_LWORD = 28,
            MAXNUMTYPES  = 29
        }

        /// <summary>
        /// Maps a language-model type class to its TypeClassV23 code. T_BAD maps to TYPE_BITORBYTE,
        /// and any class without a case falls back to TYPE_BOOL (0).
        /// </summary>
        static TypeClassV23 GetV32TypeClass(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.T_BIT:
                    return TypeClassV23.TYPE_BOOL;
                case TypeClass.T_BAD:
                    return TypeClassV23.TYPE_BITORBYTE;
                case TypeClass.T_BYTE:
                    return TypeClassV23.TYPE_BYTE;
                case TypeClass.T_WORD:
                    return TypeClassV23.TYPE_WORD;
                case TypeClass.T_DWORD:
                    return TypeClassV23.TYPE_DWORD;
                case TypeClass.T_LWORD:
                    return TypeClassV23.TYPE_LWORD;
                case TypeClass.T_SINT:
                    return TypeClassV23.TYPE_SINT;
                case TypeClass.T_INT:
                    return TypeClassV23.TYPE_INT;
                case TypeClass.T_DINT:
                    return TypeClassV23.TYPE_DINT;
                case TypeClass.T_LINT:
                    return TypeClassV23.TYPE_LINT;
                case TypeClass.T_USINT:
                    return TypeClassV23.TYPE_USINT;
                case TypeClass.T_UINT:
                    return TypeClassV23.TYPE_UINT;
                case TypeClass.T_UDINT:
                    return TypeClassV23.TYPE_UDINT;
                case TypeClass.T_ULINT:
                    return TypeClassV23.TYPE_ULINT;
                case TypeClass.T_REAL:
                    return TypeClassV23.TYPE_REAL;
                case TypeClass.T_LREAL:
                    return TypeClassV23.TYPE_LREAL;
                case TypeClass.T_STRING:
                    return TypeClassV23.TYPE_STRING;
                case TypeClass.T_TIME:
                    return TypeClassV23.TYPE_TIME;
                case TypeClass.T_DATE:
                    return TypeClassV23.TYPE_DATE;
                case TypeClass.T_DT:
                    return TypeClassV23.TYPE_DT;
                case TypeClass.T_TOD:
                    return TypeClassV23.TYPE_TOD;
                case TypeClass.T_POINTER:
                    return TypeClassV23.TYPE_POINTER;
                case TypeClass.T_SUBRANGE:
                    return TypeClassV23.TYPE_SUBRANGE;
                case TypeClass.T_ENUM:
                    return TypeClassV23.TYPE_ENUM;
                case TypeClass.T_ARRAY:
                    return TypeClassV23.TYPE_ARRAY;
                case TypeClass.T_USERDEF:
                    return TypeClassV23.TYPE_USERDEF;
                case TypeClass.T_VOID:
                    return TypeClassV23.TYPE_VOID;
                default:
                    return TypeClassV23.TYPE_BOOL;
            }
        }

        /// <summary>
        /// Hashes one byte per stored variable, in list order, with CRC-32 and reduces the result
        /// modulo 255, giving a value from 0 to 254. Swapping two variables of different type
        /// classes changes the result.
        /// </summary>
        public byte ComputeCheckSum()
        {
            byte[] bytes = new byte[_alVars.Count];
            for (int i = 0; i < _alVars.Count; i++)
            {
                NetVarVariable v = _alVars[i] as NetVarVariable;
                bytes[i] = (byte)GetV32TypeClass(v.VarType.Class);
            }
            Crc32 crc = new Crc32();
            crc.Update(bytes, 0, _alVars.Count);
            long nCRC = crc.Value;
            return (byte)(nCRC % 255);
        }

        /// <summary>
        /// Returns the list itself rather than a copy, so changes made through it also change the
        /// checksum.
        /// </summary>
        public ArrayList Variables
        {
            get { return _alVars; }
        }

        /// <summary>
        /// Both GetTxInit and GetRxInit emit ADR(items[index]) from this value, so it must be set
        /// before either is called.
        /// </summary>
        public void SetIndexInDataItems(int iIndex)
        {
            _iIndexInDataItems = iIndex;
        }

        public int PacketSize
        {
            get { return _nPacketSize; }
        }
    }

    /// <summary>
    /// Holds the name, type and byte size of one packed variable; all three are fixed at
    /// construction.
    /// </summary>
    public class NetVarVariable
    {
        IType _type;
        int _nTypeSize;
        string _stVarName = string.Empty;

        public NetVarVariable(string stVarName, IType type, int nTypeSize)
        {
            _stVarName = stVarName;
            _type = type;
            _nTypeSize = nTypeSize;
        }

        public string VarName
        {
            get { return _stVarName; }
        }
        public IType VarType
        {
            get { return _type; }
        }
        public int TypeSize
        {
            get { return _nTypeSize; }
        }
    }
}
