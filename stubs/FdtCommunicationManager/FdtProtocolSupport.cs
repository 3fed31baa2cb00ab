// Part of the stand-in for the platform: how far a device description factory of the FDT communication manager supports
// the protocols that a DTM's device type needs, under the names of its versions.
namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public enum FdtProtocolSupport
    {
        NO_SUPPORT = 0,
        PARTIAL = 1,
        FULL = 2,

        // Further spelling used by the callers.
        Unsupported = NO_SUPPORT
    }
}
