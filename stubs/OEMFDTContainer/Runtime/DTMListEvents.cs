// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the events of the DTMs of an FDT project
// (state changes, transfer progress, end of an upload or download), named by the DTM's id.
namespace OEMFDTContainer.Runtime
{
    public delegate void DTMStateChangedEventHandler(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error);

    public delegate void DTMProgressEventHandler(object sender, string dtmID, int progress, string message, bool show);

    public delegate void DTMDownloadFinishedEventHandler(object sender, string dtmID, bool success);

    public delegate void DTMUploadFinishedEventHandler(object sender, string dtmID, bool success);

    public class DTMListEvents
    {
        public event DTMStateChangedEventHandler DTMStateChanged;

        public event DTMProgressEventHandler DTMProgress;

        public event DTMDownloadFinishedEventHandler DTMDownloadFinished;

        public event DTMUploadFinishedEventHandler DTMUploadFinished;

        public void OnStateChanged(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error)
        {
            DTMStateChanged?.Invoke(sender, dtmID, dtmState, error);
        }

        public void OnProgress(object sender, string dtmID, int progress, string message, bool show)
        {
            DTMProgress?.Invoke(sender, dtmID, progress, message, show);
        }

        public void OnDownloadFinished(object sender, string dtmID, bool success)
        {
            DTMDownloadFinished?.Invoke(sender, dtmID, success);
        }

        public void OnUploadFinished(object sender, string dtmID, bool success)
        {
            DTMUploadFinished?.Invoke(sender, dtmID, success);
        }
    }
}
