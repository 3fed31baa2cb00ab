// Part of the stand-in for the third-party FDT 1.0 library Jigfdt.Fdt100 (not served): the callbacks of an FDT
// container through which a communication channel answers the requests of a DTM.
namespace Jigfdt.Fdt100
{
    public interface IFdtCommunicationEvents
    {
        void OnAbort(string communicationReference);

        void OnConnectResponse(string invokeId, string response);

        void OnDisconnectResponse(string invokeId, string response);

        void OnTransactionResponse(string invokeId, string response);
    }
}
