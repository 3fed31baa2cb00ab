// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime (third-party, not served): the states of a DTM
// as the container reports them, under the names of its versions.
namespace OEMFDTContainer.Runtime
{
    public enum DTMStateEnum
    {
        dtmNotLoaded = 0,
        dtmLoaded = 1,
        DtmStateOffline = 2,
        DtmStateOnline = 3,
        DtmStateNonVolatileNotUploaded = 4,
        dtmDownloadStarted = 5,
        dtmDownloadInProgress = 6,
        dtmDownloadFinished = 7,
        dtmUploadStarted = 8,
        dtmUploadInProgress = 9,
        dtmUploadFinished = 10,

        // Further spellings used by the callers.
        DTM_NotInteracting = dtmNotLoaded,
        DTM_Disposed = dtmNotLoaded
    }
}
