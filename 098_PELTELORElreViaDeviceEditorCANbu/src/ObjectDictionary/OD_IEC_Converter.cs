/*
 * Builds the IEC declaration strings that mirror a CAN object dictionary. It produces one
 * initializer per object (index and sub-object count) and one per sub-object (access flags, data
 * type, size, data location, default, subindex). Values wider than 4 bytes go into separate LWORD
 * arrays that the sub-object entries point into. GetIECDefinition is the entry point: it fills an
 * OD_IEC_Definition in a fixed order, then adds array types for PDO and heartbeat consumer
 * contexts. The object pass and the sub-object pass walk the dictionary in the same enumeration
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;

/// <summary>
/// Type names placed after "OF" in the generated array type strings.
/// </summary>
public static class IECConstants
{
    public static readonly String OBJECT_STRUCT_TYPE = "_3SCSS.OD_OBJECT_DATA";
    public static readonly String OBJECT_FB_TYPE = "_3SCSS.OD_Object";

    public static readonly String SUBOBJECT_STRUCT_TYPE = "_3SCSS.OD_SUBOBJECT_DATA";
    public static readonly String SUBOBJECT_FB_TYPE = "_3SCSS.OD_SubObject";

    public static readonly String RPDO_CTX_TYPE = "_3SCSS.RPDO_CTX";
    public static readonly String TPDO_CTX_TYPE = "_3SCSS.TPDO_CTX";
    public static readonly String HEARTBEATCONSUMER_CTX = "_3SCSS.HEARTBEAT_CONSUMER_CTX";
}

/// <summary>
/// Result container filled by GetIECDefinition. Each *_Type field holds an "ARRAY [0..n-1] OF ..."
/// declaration with an "external:" or "std:" prefix, or stays empty or null when there are no
/// elements. Each list holds one initializer string per array element.
/// </summary>
public class OD_IEC_Definition
{
    public string stObjectFBArray_Type;
    public string stObjectArray_Type;
    public List<string> lObjectArray_Values;

    public string stSubObjectFBArray_Type;
    public string stSubObjectArray_Type;
    public List<string> lSubObjectArray_Values;

    public string stLargeObjectDataImage_Type;
    public string stLargeObjectDefaultDataImage_Type;
    public List<string> lLargeObjectDefaultDataImage_Values;
    
    public string stRPDOCtx_Type;
    public string stRPDOCtx_Values;

    public string stTPDOCtx_Type;
    public string stTPDOCtx_Values;

    public string stHeartbeatConsumerCtx_Type;
    public string stHeartbeatConsumerCtx_Values;

    public string stODData_Type;
    public string stODData_Values;
}

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    class OD_IEC_Converter
    {
        /// <summary>
        /// Dictionary read by every method; it is set once in the constructor.
        /// </summary>
        CANObjectDictionary _OD;

        public OD_IEC_Converter(CANObjectDictionary OD)
        {
            _OD = OD;
        }

        /// <summary>
        /// Returns null when the dictionary has no objects or yields no sub-objects. With 3 objects
        /// the FB array type becomes "external:ARRAY [0..2] OF _3SCSS.OD_Object". The sub-object
        /// pass must run before the large-object types are set, because it produces
        /// uiLargeObjectCount and the large default list.
        /// </summary>
        public OD_IEC_Definition GetIECDefinition()
        {
            UInt32 uiLargeObjectCount = 0;
            OD_IEC_Definition tOD_Definition = new OD_IEC_Definition();

            GetArrayObjectDefinition(out tOD_Definition.stObjectArray_Type, out tOD_Definition.lObjectArray_Values);
            if (tOD_Definition.lObjectArray_Values.Count <= 0)
                return null;

            tOD_Definition.stObjectFBArray_Type = "external:ARRAY [0.." + (tOD_Definition.lObjectArray_Values.Count - 1).ToString() + "] OF " + IECConstants.OBJECT_FB_TYPE;


            GetArraySubObjectDefinition(out tOD_Definition.stSubObjectArray_Type, out tOD_Definition.lSubObjectArray_Values, out uiLargeObjectCount, out tOD_Definition.lLargeObjectDefaultDataImage_Values);
            if (tOD_Definition.lSubObjectArray_Values.Count <= 0)
                return null;

            // uiLargeObjectCount counts sub-objects wider than 4 bytes, and the data image gets
            // one LWORD per such sub-object. The default image is only declared when the list has
            // entries. Example: two large sub-objects, one with default 5, give defaults ["0","5"]
            // and both arrays declared as ARRAY [0..1].
            if (uiLargeObjectCount > 0)
            {
                if (tOD_Definition.lLargeObjectDefaultDataImage_Values.Count > 0)
                    tOD_Definition.stLargeObjectDefaultDataImage_Type = "std:ARRAY [0.." + (tOD_Definition.lLargeObjectDefaultDataImage_Values.Count - 1).ToString() + "] OF LWORD";

                tOD_Definition.stLargeObjectDataImage_Type = "std:ARRAY [0.." + (uiLargeObjectCount - 1).ToString() + "] OF LWORD";
            }

            tOD_Definition.stSubObjectFBArray_Type = "external:ARRAY [0.." + (tOD_Definition.lSubObjectArray_Values.Count - 1).ToString() + "] OF " + IECConstants.SUBOBJECT_FB_TYPE;

            SetPDOContextData(ref tOD_Definition);

            SetHeartbeatConsumerContextData(ref tOD_Definition);
            return tOD_Definition;
        }

        /// <summary>
        /// lInitValues gets one "(wIndex := ..., bySubCnt := ...)" string per dictionary object, in
        /// enumeration order. With no objects, stType stays empty and the list is empty.
        /// </summary>
        void GetArrayObjectDefinition(out String stType, out List<String> lInitValues)
        {
            stType = String.Empty;

            int iCount = _OD.ObjectCount;
            lInitValues = new List<string>();

            if (iCount > 0)
            {
                stType = "external:ARRAY [0.." + (iCount - 1).ToString() + "] OF " + IECConstants.OBJECT_STRUCT_TYPE;

                foreach (IODObject obj in _OD)
                {
                    lInitValues.Add(GetObjectIECValues(obj));
                }
            }
        }

        /// <summary>
        /// Flattens the dictionary: a structured object contributes each of its sub-objects, and a
        /// simple object contributes itself. stType keeps a {0} placeholder until the final count
        /// is known. The large-object counter and list are passed by reference so every sub-object
        /// can append to the shared large default image.
        /// </summary>
        void GetArraySubObjectDefinition(out String stType, out List<String> lInitValues, out UInt32 uiLargeObjects, out List<String> lLargeInitValues)
        {
            IConverterToIEC convToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            
            stType = String.Empty;
            uiLargeObjects = 0;
            lInitValues = new List<string>();
            lLargeInitValues = new List<string>();

            stType = "external:ARRAY [0..{0}] OF " + IECConstants.SUBOBJECT_STRUCT_TYPE;

            foreach (IODObject obj in _OD)
            {
                if (obj is IODStructuredObject)
                {
                    foreach (IODSimpleObject simpleobj in (obj as IODStructuredObject).SubObjectList)
                    {
                        lInitValues.Add(GetSubObjectIECValues(simpleobj, ref uiLargeObjects, ref lLargeInitValues));
                    }
                    continue;
                }
                else if (obj is IODSimpleObject)
                {
                    lInitValues.Add(GetSubObjectIECValues(obj as IODSimpleObject, ref uiLargeObjects, ref lLargeInitValues));
                }
                else
                {
                    // Any other IODObject kind aborts the whole conversion, and the exception
                    // propagates out of GetIECDefinition.
                    throw new Exception("Unknown OD Object Type!");
                }
            }

            if (lInitValues.Count > 0)
            {
                // For 10 sub-objects the placeholder becomes 9, giving "ARRAY [0..9] OF
                // _3SCSS.OD_SUBOBJECT_DATA".
                stType = String.Format(stType, lInitValues.Count - 1);
            }
            else
            {
                stType = String.Empty;
            }
        }

        /// <summary>
        /// bySubCnt for a structured object is the size of its SubObjectList. A simple object
        /// always reports 16#1, because it appears as a single entry in the sub-object array.
        /// </summary>
        String GetObjectIECValues(IODObject obj)
        {
            IConverterToIEC convToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            String stObject = "(";
            stObject += "wIndex := " + convToIEC.GetInteger(obj.Index, TypeClass.Word);
            stObject += ", ";
            stObject += "bySubCnt := ";

            if (obj is IODStructuredObject)
                stObject += convToIEC.GetInteger((obj as IODStructuredObject).SubObjectList.Count, TypeClass.Byte);
            else
                stObject += "16#1";

            stObject += ")";

            return stObject;
        }

        /// <summary>
        /// Builds one sub-object initializer. uiLargeObjectCount is incremented before xwData is
        /// written, so for a large sub-object xwData equals count-1, its zero-based slot in the
        /// LWORD data image. For example, the third large sub-object raises the count to 3 and gets
        /// xwData 2.
        /// </summary>
        String GetSubObjectIECValues(IODSimpleObject obj, ref UInt32 uiLargeObjectCount, ref List<string> lLargeObjectDefaultValues)
        {
            IConverterToIEC convToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            IConverterFromIEC convFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            ITypeInfo3 typeinfo = (SystemInstances.LanguageModelMgr as ILanguageModelManager3).TypeInfo as ITypeInfo3;
            TypeClass tc = obj.DataType.GetTypeClass();

            // obtain value from default, uint64 to allow storage of float value
            UInt64 ulValue = 0;

            #region Set Properties
            ObjectProperties eProperties = ObjectProperties.NONE;

            String stStringValue = String.Empty;

            // The 4-byte threshold decides whether a value fits inline in xwDefault or needs a
            // slot in the LWORD arrays.
            UInt32 uiRealSize = obj.DataType.GetDataTypeSize();
            if (uiRealSize > 4)
                uiLargeObjectCount++;

            Regex myRegex = new Regex("(?i)^(\\s)*\\$NODEID((\\s)*\\+(\\s)*((16#|0x)([a-f0-9]+)|([0-9]+)))?(\\s)*$");
            Match myMatch = myRegex.Match(obj.DefaultValue);

            // A linked IEC variable makes xwData the variable's address instead of an image slot.
            if (!String.IsNullOrEmpty(obj.IECVariable))
                eProperties |= ObjectProperties.EXTERNAL_MEMORY;

            if (obj.AccessType != AccessTypes.ACCESS_WO)
                eProperties |= ObjectProperties.READ_ACCESS;

            if (obj.AccessType != AccessTypes.ACCESS_RO && obj.AccessType != AccessTypes.ACCESS_CONST)
                eProperties |= ObjectProperties.WRITE_ACCESS;

            // Either refuse flag alone is enough to set REFUSE_SDO_ACCESS.
            if ((obj.ObjFlags & ObjectFlags.REFUSE_READ) != 0 || (obj.ObjFlags & ObjectFlags.REFUSE_WRITE) != 0)
                eProperties |= ObjectProperties.REFUSE_SDO_ACCESS;

            // As in ODValueConverter, a $NODEID formula keeps only its offset as the default and
            // marks the entry with FORMULA.
            if (myMatch.Success)
            {
                stStringValue = myMatch.Groups[7].Value + myMatch.Groups[8].Value;

                if (!String.IsNullOrEmpty(stStringValue))
                {
                    if (!String.IsNullOrEmpty(myMatch.Groups[6].Value))
                    {
                        //hex
                        stStringValue = "16#" + stStringValue;
                    }
                }
                else
                {
                    stStringValue = "0";
                }

                eProperties |= ObjectProperties.FORMULA;
            }
            else if (typeinfo.IsNumber(tc))
            {
                // Upper-casing turns both "0x" and "0X" into "0X" before the replace to the IEC
                // "16#" prefix.
                stStringValue = obj.DefaultValue.Trim().ToUpperInvariant().Replace("0X", "16#");
            }
            else if (typeinfo.IsReal(tc))
            {
                // A decimal comma is turned into a dot so the IEC real parser accepts it.
                stStringValue = obj.DefaultValue.Trim().Replace(',', '.');
            }
            else if (typeinfo.IsBoolean(tc))
            {
                // Only "0" and "1" are mapped. Any other boolean text leaves stStringValue empty,
                // so ulValue stays 0.
                if (obj.DefaultValue.Trim() == "0")
                    stStringValue = "FALSE";
                else if (obj.DefaultValue.Trim() == "1")
                    stStringValue = "TRUE";
            }
            
            // Types not matched above, and empty texts, skip conversion and keep a default of 0.
            if (!String.IsNullOrEmpty(stStringValue))
            {
                ulValue = GetULongValue(convFromIEC, typeinfo, tc, stStringValue);
            }
 
            #endregion


            String stObject = "(";
            // The flag set and data type are emitted as IEC hex literals through convToIEC, while
            // the data and default slots below are plain decimal.
            stObject += "eObjProperties := " + convToIEC.GetInteger((UInt32)eProperties, TypeClass.Word);
            stObject += ", ";
            stObject += "eDataType := " + convToIEC.GetInteger((UInt32)obj.DataType, TypeClass.Byte);
            stObject += ", ";
            stObject += "udiSize := " + convToIEC.GetInteger(uiRealSize, TypeClass.UDInt);
            stObject += ", ";

            stObject += "xwData := ";
            if ((eProperties & ObjectProperties.EXTERNAL_MEMORY) != 0)
            {
                stObject += String.Format("ADR({0})", obj.IECVariable);
            }
            else if (uiRealSize > 4)
            {
                stObject += (uiLargeObjectCount - 1).ToString();
            }
            else
            {
                stObject += "0";
            }

            stObject += ", ";
            stObject += "xwDefault := ";
            
            // Slot 0 of the large default image is reserved for "0", so zero defaults point there
            // without adding entries. A non-zero value gets the current list count as its slot and
            // is then appended. For example, with ["0"] and value 7, xwDefault becomes 1 and the
            // list becomes ["0","7"].
            if (uiRealSize > 4)
            {
                //check only values > 4 bytes

                if (lLargeObjectDefaultValues.Count == 0)
                {
                    lLargeObjectDefaultValues.Add("0");
                }
                
                if (ulValue != 0)
                {
                    stObject += lLargeObjectDefaultValues.Count.ToString();
                    lLargeObjectDefaultValues.Add(ulValue.ToString());
                }
                else
                {
                    stObject += "0";
                }
            }
            else
            {
                // Small values are inlined as the decimal form of ulValue. For a REAL of 1.0 this
                // is its IEEE 754 bit pattern, 1065353216.
                stObject += ulValue.ToString();
            }

            stObject += ", bySubIdx := ";
            stObject += convToIEC.GetInteger(obj.SubIndex, TypeClass.Byte);
            stObject += ")";

            return stObject;
        }

        /// <summary>
        /// Packs a default into 64 bits. REAL gives its 32-bit float pattern and LREAL its 64-bit
        /// double pattern. Signed integers give two's complement, so -1 becomes
        /// 18446744073709551615. Unsigned integers are converted directly. Parse or conversion
        /// failures yield 0.
        /// </summary>
        static UInt64 GetULongValue(IConverterFromIEC convIEC, ITypeInfo3 typeinfo, TypeClass tc, String stIECDefaultValue)
        {
            if (typeinfo.IsNumber(tc))
            {
                if (typeinfo.IsReal(tc))
                {
                    Single sValue;
                    Double dValue;
                    try
                    {
                        object oObjValue = null;
                        TypeClass tcResult = default(TypeClass);
                        convIEC.GetReal(stIECDefaultValue, ref oObjValue, ref tcResult);

                        // A real type that is neither Real nor LReal falls out of this branch and
                        // reaches the final return 0.
                        if (tc == TypeClass.Real)
                        {
                            sValue = Convert.ToSingle(oObjValue);
                            Byte[] bytes = BitConverter.GetBytes(sValue);
                            return BitConverter.ToUInt32(bytes, 0);
                        }
                        else if (tc == TypeClass.LReal)
                        {
                            dValue = Convert.ToDouble(oObjValue);
                            return (UInt64)BitConverter.DoubleToInt64Bits(dValue);
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else if (typeinfo.IsSigned(tc))
                {
                    long lValue;
                    try
                                        {
                        object oObjValue = null;
                        TypeClass tcResult = default(TypeClass);
                        convIEC.GetInteger(stIECDefaultValue, ref oObjValue, ref tcResult);

                        lValue = Convert.ToInt64(oObjValue);
                        // unchecked keeps the bit pattern of negative values instead of throwing
                        // on the cast.
                        return unchecked((UInt64)lValue);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                {
                    try
                    {
                        object oObjValue = null;
                        TypeClass tcResult = default(TypeClass);
                        convIEC.GetInteger(stIECDefaultValue, ref oObjValue, ref tcResult);

                        return Convert.ToUInt64(oObjValue);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }
            else if (typeinfo.IsBoolean(tc))
            {
                if (convIEC.GetBoolean(stIECDefaultValue) == true)
                    return 1;
                else
                    return 0;
            }

            return 0;
        }

        /// <summary>
        /// Context array types are sized by the number of PDOs PDOInfo actually read, not by the
        /// count with gaps. When a direction has none, its type is left empty.
        /// </summary>
        private void SetPDOContextData(ref OD_IEC_Definition definition)
        {
            PDOInfo pdoInfo = new PDOInfo(_OD);

            // RPDOs
            definition.stRPDOCtx_Values = String.Empty;
            definition.stRPDOCtx_Values = String.Empty;

            if (pdoInfo.uiNrOfRxPDOs > 0)
            {
                definition.stRPDOCtx_Type = "external:ARRAY [0.." + (pdoInfo.uiNrOfRxPDOs - 1).ToString() + "] OF " + IECConstants.RPDO_CTX_TYPE;
            }
            else
            {
                definition.stRPDOCtx_Type = String.Empty;
            }

            // TPDOs
            if (pdoInfo.uiNrOfTxPDOs > 0)
            {
                definition.stTPDOCtx_Type = "external:ARRAY [0.." + (pdoInfo.uiNrOfTxPDOs - 1).ToString() + "] OF " + IECConstants.TPDO_CTX_TYPE;
            }
            else
            {
                definition.stTPDOCtx_Type = String.Empty;
            }
        }

        /// <summary>
        /// Counts sub-objects of object 0x1016 whose SubIndex is above 0. Subindexes 0, 1, 2 and 3
        /// give 3 entries and "ARRAY [0..2] OF _3SCSS.HEARTBEAT_CONSUMER_CTX". A missing or
        /// non-structured 0x1016 gives an empty type.
        /// </summary>
        private void SetHeartbeatConsumerContextData(ref OD_IEC_Definition definition)
        {
            UInt32 uiHBConsumerNumber = 0;

            IODStructuredObject oHBConsumer = _OD.GetObject(0x1016) as IODStructuredObject;
            if (oHBConsumer != null)
            {
                foreach (IODSimpleObject obj in oHBConsumer.SubObjectList)
                {
                    if (obj.SubIndex > 0)
                        uiHBConsumerNumber++;
                }
            }

            if (uiHBConsumerNumber > 0)
            {
                definition.stHeartbeatConsumerCtx_Type = "external:ARRAY [0.." + (uiHBConsumerNumber - 1).ToString() + "] OF " + IECConstants.HEARTBEATCONSUMER_CTX;
                definition.stHeartbeatConsumerCtx_Values = String.Empty;
            }
            else
            {
                definition.stHeartbeatConsumerCtx_Type = String.Empty;
                definition.stHeartbeatConsumerCtx_Values = String.Empty;
            }
        }
    }
}
