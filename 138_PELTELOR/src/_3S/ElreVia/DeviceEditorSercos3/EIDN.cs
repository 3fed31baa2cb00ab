using System;
using System.Globalization;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// An extended Sercos IDN: S or P parameter, parameter set, number (uiIDN, 16 bit), structure
    /// instance (uiSI) and structure element (uiSE); Bin holds all in 32 bit (SI in bits 24-31, SE in
    /// bits 16-23, IDN in bits 0-15). Written as "S-0-1050.0.8".
    /// </summary>
    public class EIDN
    {
        public uint uiIDN;
        public uint uiSI;
        public uint uiSE;

        public uint Bin
        {
            get { return ((uiSI & 0xFF) << 24) | ((uiSE & 0xFF) << 16) | (uiIDN & 0xFFFF); }
            set
            {
                uiSI = value >> 24;
                uiSE = (value >> 16) & 0xFF;
                uiIDN = value & 0xFFFF;
            }
        }

        /// <summary>Whether both name the same IDN and element, whatever their structure instances.</summary>
        public bool CompareWithoutSI(EIDN other)
        {
            return other != null && uiIDN == other.uiIDN && uiSE == other.uiSE;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2:0000}.{3}.{4}",
                (uiIDN & 0x8000) != 0 ? "P" : "S", (uiIDN >> 12) & 0x7, uiIDN & 0xFFF, uiSI, uiSE);
        }

        /// <summary>Reads "S-0-1050.0.8" (instance and element may be left out); null if the text is none.</summary>
        public static EIDN Parse(string stText)
        {
            string[] parts = (stText ?? string.Empty).Trim().Split('-', '.');
            uint uiSet, uiNumber, uiSI = 0, uiSE = 0;
            if (parts.Length < 3 || parts.Length > 5 || (parts[0] != "S" && parts[0] != "P")
                || !uint.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out uiSet) || uiSet > 7
                || !uint.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out uiNumber) || uiNumber > 0xFFF
                || (parts.Length > 3 && (!uint.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out uiSI) || uiSI > 0xFF))
                || (parts.Length > 4 && (!uint.TryParse(parts[4], NumberStyles.None, CultureInfo.InvariantCulture, out uiSE) || uiSE > 0xFF)))
                return null;
            EIDN eidn = new EIDN();
            eidn.uiIDN = (parts[0] == "P" ? 0x8000u : 0u) | (uiSet << 12) | uiNumber;
            eidn.uiSI = uiSI;
            eidn.uiSE = uiSE;
            return eidn;
        }
    }

    /// <summary>One startup IDN of a module: its line in its phase, IDN, name, value, in which phases
    /// it may be written, and what to do if writing it fails.</summary>
    public class IDNITEM
    {
        public uint uiLine;
        public EIDN EIDN = new EIDN();
        public string stName = string.Empty;
        public string stValue = string.Empty;
        public bool bPhase2Writeable = true;
        public bool bPhase3Writeable = true;
        public bool bPhase4Writeable = true;
        public bool bAbortIfError;
        public int iGotoIfError;
    }
}
