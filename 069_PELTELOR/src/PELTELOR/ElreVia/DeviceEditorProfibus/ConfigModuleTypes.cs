namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    /// <summary>
    /// Module type ids. DP_SUBMODULE is 0x10000 = 65536, well apart from the values 1 to 3.
    /// </summary>
    public class ConfigModuleTypes
    {
        /// <summary>
        /// id of device module that connect dp master station
        /// </summary>
        public const int DP_MASTER = 1;

        /// <summary>
        /// id of device module that connect dp wiring system
        /// </summary>
        public const int DP_SLAVE = 2;

        /// <summary>
        /// id of the GSD Device
        /// </summary>
        public const int DP_DEVICE = 3;
        
        /// <summary>
        /// id of a Sub Program module
        /// </summary>
        public const int DP_SUBMODULE = 0x10000;
    }
}
