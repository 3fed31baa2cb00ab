// Part of the stand-in for the platform: the locator of a device parameter that an I/O of a module
// instance of the application composer is mapped to (written "devicepath|connector|parameter|subelements|name").
using System;
using System.Globalization;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Composer
{
    public class ParamLoc
    {
        public ParamLoc(DPath devicePath, int? nConnectorId, uint nParameterId, DPath subElemPath, string stVisibleParamName)
        {
            DevicePath = devicePath;
            ConnectorId = nConnectorId;
            ParameterId = nParameterId;
            SubElemPath = subElemPath;
            VisibleParamName = stVisibleParamName;
        }

        public DPath DevicePath { get; private set; }
        public int? ConnectorId { get; private set; }
        public uint ParameterId { get; private set; }
        public DPath SubElemPath { get; private set; }
        public string VisibleParamName { get; private set; }

        public override string ToString()
        {
            return string.Join("|", DevicePath.ToString("."), ConnectorId.HasValue ? ConnectorId.Value.ToString(CultureInfo.InvariantCulture) : "",
                ParameterId.ToString(CultureInfo.InvariantCulture), SubElemPath.ToString("."), VisibleParamName);
        }

        /// <summary>Reads what ToString writes; FormatException for other texts.</summary>
        public static ParamLoc Parse(string stValue)
        {
            string[] parts = (stValue ?? "").Split('|');
            if (parts.Length != 5)
                throw new FormatException("Invalid ParamLoc: " + stValue);
            return new ParamLoc(new DPath(parts[0], '.'), parts[1] == "" ? (int?)null : int.Parse(parts[1], CultureInfo.InvariantCulture),
                uint.Parse(parts[2], CultureInfo.InvariantCulture), new DPath(parts[3], '.'), parts[4]);
        }
    }
}
