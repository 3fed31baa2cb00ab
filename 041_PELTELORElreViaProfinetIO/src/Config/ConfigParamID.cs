/*
 * Holds three fixed integer IDs, 514 to 516, as static readonly fields; instances carry no state.
 */
namespace PELTELOR.ElreVia.ProfinetIO.Config
{
    internal class ConfigParamID
    {        
        internal static readonly int slotsID = 514;
        internal static readonly int subslotsID = 515;
        internal static readonly int moduleStateID = 516;
        public ConfigParamID()
        {
        }
    }
}
