// Part of the stand-in for the platform: the states of a device's DTM that the FDT integration service reports as text.
namespace PELTELOR.ElreVia.FdtIntegration
{
    public enum DtmState
    {
        Unknown,
        Offline,
        Online
    }
}
