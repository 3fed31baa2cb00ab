namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Constants of the Sercos III device editor: the identifiers of its editor pages
    /// (IEditorPageAppearance.PageIdentifier), which the OEM switch GetEditorPages lists, the module
    /// types of its connectors and the ids of the connector parameters it keeps its settings in.
    /// </summary>
    public static class Sercos3Constants
    {
        public const string SERCOSIIIMODULEPAGE = "SercosIIIModulePage";
        public const string SERCOSIIIMODULEREALTIMEDATAPAGE = "SercosIIIModuleRealTimeDataPage";
        public const string SERCOSIIIMODULEINITPAGE = "SercosIIIModuleInitPage";
        public const string SERCOSIIIMODULEREALTIMEDRIVEPAGE = "SercosIIIModuleRealTimeDrivePage";
        public const string SERCOSIIIMODULESAFETYPAGE = "SercosIIIModuleSafetyPage";
        public const string SERCOSIIIIOMAPPINGSAFETYPAGE = "SercosIIIIOMappingSafetyPage";

        /// <summary>Module type of a Sercos III slave (and device type of a slave device).</summary>
        public const int SERCOSSLAVE_TYPE = 0x1380;
        /// <summary>Module type of the connector of a module of a Sercos III slave.</summary>
        public const int SERCOSMODULE_TYPE = 0x1381;

        /// <summary>Host parameter of a slave connector: its FSP type (bit 0x20000: a drive).</summary>
        public const long SERCOS_SLAVEFSPTYPE = 0x13800001;
        /// <summary>Host parameters of a module connector: the startup IDNs of the phases CP2, CP3, CP4.</summary>
        public const long SERCOS_PARAMETERS_PHASE2 = 0x13800002;
        public const long SERCOS_PARAMETERS_PHASE3 = 0x13800003;
        public const long SERCOS_PARAMETERS_PHASE4 = 0x13800004;
    }
}
