// Part of the stand-in for the platform: the result of a service of the FDT communication manager
// (IFdtService.ServiceResult), under the names of its versions.
namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public enum FdtServiceResults
    {
        OK = 0,
        UnknownService = 1,
        NoLicense = 2,
        Blocked = 3,
        Busy = 4,

        // Further spellings used by the parts.
        Noerror = OK,
        ServiceNotSupported = UnknownService,
        UnknownService_Or_NoLicense = NoLicense,
        CommunicationBlocked = Blocked,
        CommunicationBusy = Busy
    }
}
