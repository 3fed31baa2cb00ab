/*
 * Maps values of a bit range in unit diagnosis to display texts and help strings. Entries are set
 * one value at a time and read back as null when missing.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    // "area" (for enumeration) of bits related to unit related diagnosis of GSD
    public class DiagArea
    {
        public DiagArea(UInt16 lFirstBit, UInt16 lLastBit)
        {
            this.lFirstBit = lFirstBit;
            this.lLastBit = lLastBit;
        }

        public string GetText(UInt16 lValue)
        {
            string stValue = null;
            if (_htValueText.TryGetValue(lValue, out stValue))
            {
                return stValue;
            }
            return null;
        }

        public void SetText(UInt16 lValue, string stText)
        {
            // Null or empty text is ignored, so an existing entry cannot be cleared this way. A
            // repeated value overwrites the earlier text.
            if (!String.IsNullOrEmpty(stText))
            {
                _htValueText[lValue] = stText;
            }
        }

        public string GetHelp(UInt16 lValue)
        {
            string stValue;
            if (_htValueHelp.TryGetValue(lValue, out stValue))
            {
                return stValue;
            }
            return null;
        }

        public void SetHelp(UInt16 lValue, string stHelp)
        {
            // Follows the same rule as SetText: empty help is skipped and a repeated value
            // overwrites.
            if (!String.IsNullOrEmpty(stHelp))
            {
                _htValueHelp[lValue] = stHelp;
            }
        }

        public UInt16 lFirstBit;
        public UInt16 lLastBit;
        Dictionary<UInt16, string> _htValueText = new Dictionary<ushort, string>();
        Dictionary<UInt16, string> _htValueHelp = new Dictionary<ushort, string>();
    }
}
