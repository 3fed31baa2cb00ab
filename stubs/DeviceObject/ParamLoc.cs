// Part of the stand-in for the platform: the address of a device parameter that the trace (part 143) records
// or triggers on (written "devicepath|connector|parameter|subelements|name"); Parse gives null for other texts.
using System;
using System.Globalization;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceObject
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

        /// <summary>Reads what ToString writes; null for other texts (such as plain variable names).</summary>
        public static ParamLoc Parse(string stValue)
        {
            string[] parts = (stValue ?? "").Split('|');
            int nConnectorId;
            uint nParameterId;
            if (parts.Length != 5 || parts[0] == "" || !uint.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out nParameterId))
                return null;
            if (parts[1] != "" && !int.TryParse(parts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nConnectorId))
                return null;
            return new ParamLoc(new DPath(parts[0], '.'), parts[1] == "" ? (int?)null : int.Parse(parts[1], CultureInfo.InvariantCulture),
                nParameterId, new DPath(parts[3], '.'), parts[4]);
        }
    }
}
