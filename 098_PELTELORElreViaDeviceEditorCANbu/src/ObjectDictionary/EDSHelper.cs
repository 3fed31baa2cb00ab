/*
 * Turns object dictionary values into the text written to EDS entries: numbers become
 * "0x"-prefixed upper-case hex, access types become their short codes, and data types become
 * four-digit hex.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary {
  public class EDSHelper {
    #region Export-Helps
    public static string ConvertStringAsHex(ulong ulValue, int nWidth) {
      // PadLeft only widens, so ConvertStringAsHex(0x1A, 4) gives "0x001A" and wider values are
      // never cut.
      return "0x" + ulValue.ToString("X").PadLeft(nWidth, '0');
    }

    public static string ConvertAccessType(AccessTypes access) {
      switch (access) {
        case AccessTypes.ACCESS_RO:
          return "ro";
        case AccessTypes.ACCESS_WO:
          return "wo";
        case AccessTypes.ACCESS_RW:
          return "rw";
        case AccessTypes.ACCESS_RWR:
          return "rwr";
        case AccessTypes.ACCESS_RWW:
          return "rww";
        case AccessTypes.ACCESS_CONST:
          return "const";
        default:
          // Any access value not listed here is written as an empty string.
          return String.Empty;
      }
    }

    public static string ConvertDataTypeclass(DataTypes typeClass) {
      return ConvertStringAsHex((uint)typeClass, 4);
    }
    #endregion Export-Helps
  }
}
