// Part of the stand-in for the platform: the states of a device's DTM that the FDT integration service reports as text.
namespace PELTELOR.ElreVia.FdtIntegration
{
    public enum DtmState
    {
        Unknown,
        Offline,
        Online,
        // The states of a connection and transfer that part 032's CANopen online page tells apart.
        Connected,
        ConnectPending,
        DisconnectPending,
        DownloadPending,
        UploadPending
    }
}
