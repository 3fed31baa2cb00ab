/*
 * Module type ids that are passed to FindConnectors to select device and module connectors.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    internal static class ModuleTypeID
    {
        internal static readonly int Device = 34;
        internal static readonly int Module = 37;
    }
}
