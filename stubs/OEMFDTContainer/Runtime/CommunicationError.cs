// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the communication error that comes with a
// change of a DTM's state (null where there was none).
namespace OEMFDTContainer.Runtime
{
    public class CommunicationError
    {
        public CommunicationError(string stMessage)
        {
            Message = stMessage;
        }

        public string Message { get; private set; }
    }
}
