/*
 * Turns an object dictionary entry's DefaultValue text into a UInt32 or Int32 with the shared IEC
 * converter, and falls back to the caller's default when the text is empty or conversion throws.
 * On the UInt32 path, a "$NODEID" or "$NODEID + offset" value is reduced to its offset and
 * reported through bIsFormula. Callers therefore get only the added constant, not a node-specific
 * result.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public class ODValueConverter
    {
        /// <summary>
        /// Obtained once, when the class is first used, and shared by every call below.
        /// </summary>
        static IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

        public static UInt32 GetUIntValue(IODSimpleObject obj, UInt32 uiDefaultValue, out bool bIsFormula)
        {
            // Group 6 is a 16# or 0x prefix and group 7 the hex digits after it, group 8 a decimal
            // offset. When both are empty the offset is taken as 0.
            Regex myRegex = new Regex("(?i)^(\\s)*\\$NODEID((\\s)*\\+(\\s)*((16#|0x)([a-f0-9]+)|([0-9]+)))?(\\s)*$");

            Match myMatch = myRegex.Match(obj.DefaultValue);

            String stValue = "0";
            bIsFormula = false;

            if (myMatch.Success)
            {
                bIsFormula = true;

                // At most one of groups 7 and 8 can be non-empty, so joining them yields the
                // offset digits. For "$NODEID + 0x180" this gives "180", then "16#180", which
                // converts to 384.
                stValue = myMatch.Groups[7].Value + myMatch.Groups[8].Value;

                if (!String.IsNullOrEmpty(stValue))
                {
                    if (!String.IsNullOrEmpty(myMatch.Groups[6].Value))
                    {
                        //hex, format it to IEC hex number
                        stValue = "16#" + stValue;
                    }
                }
                else
                {
                    stValue = "0";
                }
            }
            else
            {
                stValue = obj.DefaultValue;
            }

            return ConvertUintValue(stValue, uiDefaultValue);
        }

        static UInt32 ConvertUintValue(String stValue, UInt32 uiDefaultValue)
        {
            try
            {
                // Lower-casing first lets both "0x" and "0X" become the IEC "16#" prefix.
                stValue = stValue.ToLowerInvariant().Replace("0x", "16#");

                if (String.IsNullOrEmpty(stValue))
                    return uiDefaultValue;

                object oVal = null;
                TypeClass tcValue = default(TypeClass);
                conv.GetInteger(stValue, ref oVal, ref tcValue);

                // A negative or too-large parsed value makes Convert.ToUInt32 throw, which the
                // catch turns into uiDefaultValue.
                return Convert.ToUInt32(oVal);
            }
            catch
            {
                return uiDefaultValue;
            }
        }

        public static UInt32 GetUIntValue(IODSimpleObject obj, UInt32 uiDefaultValue)
        {
            bool bIsFormula;
            return GetUIntValue(obj, uiDefaultValue, out bIsFormula);
        }

        public static Int32 GetIntValue(IODSimpleObject obj, Int32 iDefaultValue)
        {
            try
            {
                // Unlike GetUIntValue, there is no $NODEID handling here; the raw text only gets
                // the hex prefix rewrite before parsing.
                string stValue = obj.DefaultValue.ToLowerInvariant().Replace("0x", "16#");
                object oVal = null;
                TypeClass tcValue = default(TypeClass);
                conv.GetInteger(stValue, ref oVal, ref tcValue);

                return Convert.ToInt32(oVal);
            }
            catch
            {
                return iDefaultValue;
            }
        }
    }
}
