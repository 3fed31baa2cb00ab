namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>Whether the frame handles bus addresses of DTM devices on a bus (a device description factory for it is loaded).</summary>
    public enum FdtBusSupport
    {
        Off = 0,
        On = 1
    }
}
