/*
 * Shared constants for the ladder code: fixed Guid values, reserved local ids and a data name
 * string.
 */
using System;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder
{
    public class Common
    {
        public static readonly Guid
            GUID_BOXTREEOPERAND = new Guid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}"),
            GUID_NETWORK = new Guid("{D9A99D73-B633-47db-B876-A752ACB25871}"),
            GUID_BOXTREEASSIGN = new Guid("{9873C309-1F09-4ebf-9078-42D8057EF11B}"),
            GUID_OPERAND = new Guid("{C9B2F165-48A2-4a45-8326-3952D8A3D708}"),
            GUID_ILSTATEMENT = new Guid("{6A53A656-0ED2-439d-9798-F11DA86E9F5E}"),
            GUID_BOXTREEBOX = new Guid("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}"),
            GUID_VARIABLE = new Guid("{1cf06df3-a230-4b74-89c8-47fcfa9aa3a2}"),
            GUID_NWLIMPLEMENTATIONOBJECT = new Guid("{25E509DE-33D4-4447-93F8-C9E4EA381C8B}"),
            GUID_DEMUX = new Guid("{B1D55618-017C-4bC5-990A-55C2F27D9D3A}"),
            GUID_TYPEPROVIDER = new Guid("{476E7A2E-5867-46DF-86B3-C12A944BCDDC}"),
            GUID_ELEMENTEXPLORER = new Guid("{16114A4A-45CC-4888-A6E3-858C45812C30}");

        # region Fields

        /// <summary>
        /// UniqueIdGenerator treats some of these ids specially. It never hands out
        /// ReservedIdLeftPowerRail (0), and it throws once its search reaches SubTreeTempNetworkId,
        /// so every id it returns is below 0x7FFFFFFF.
        /// </summary>
        public static readonly UInt64
            ReservedIdLeftPowerRail = 0x0,
            ReservedIdRightPowerRail = 0x7FFFFFFE,
            DummyContact = 0x7FFFFFFD,
            SubTreeTempNetworkId = 0x7FFFFFFF;

        public static readonly string DataNameBranchId = "http://www.3s-software.com/plcopenxml/ldbranchid";

        # endregion
    }
}
