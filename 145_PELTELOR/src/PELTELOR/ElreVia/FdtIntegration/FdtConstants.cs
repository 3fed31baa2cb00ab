using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Constants of the FDT frame: the command category, the ids of the device parameters and meta object
    /// properties that hold the FDT project's data, the bus address parameter.
    /// </summary>
    public static class FdtConstants
    {
        public static readonly Guid GUID_FDTCOMMANDCATEGORY = new Guid("{1260DD67-6E1D-4e7b-BB9F-351070E52587}");

        public static readonly Guid GUID_DTMOBJECTPROPERTY = new Guid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000001}");
        public static readonly Guid GUID_PROJECT_DATA_PROPERTY = new Guid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000002}");
        public static readonly Guid GUID_PROJECT_TOPOLOGY_PROPERTY = new Guid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000003}");

        /// <summary>The FDT category of a device description factory that handles any bus.</summary>
        public static readonly Guid FDTUUID_GENERIC = new Guid("{00000000-0000-0000-0000-000000000001}");

        public const long PARAM_ID_PROJECTATTRIBUTES = 0x7FFF0001;
        public const string PARAM_NAME_PROJECTATTRIBUTES = "FdtProjectAttributes";
        public const long PARAM_ID_PROJECTENGINEERINGDATA = 0x7FFF0002;

        public const long PARAM_ID_BUS_ADDRESS = 0x7FFF0010;
        public const string PARAM_NAME_BUS_ADDRESS = "BusAddress";
        public const string PARAM_TYPE_UINT16 = "std:UINT";

        /// <summary>The start of the links of a topology record: "Topology." + top-level device + "." + device.</summary>
        public const string IDSTR_TOPOLOGYRECORD = "Topology.";

        public const string OEM_NAME_SOMACHINE = "SoMachine";
    }
}
