// Part of the stand-in for the platform: the kinds of service that the FDT communication manager sends
// to a device (a fieldbus service of a master module).
namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public enum FdtServiceTypes : byte
    {
        Fieldbus = 0
    }
}
