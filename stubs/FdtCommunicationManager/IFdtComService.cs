// Part of the stand-in for the platform: a communication channel of the FDT communication manager, through which
// a DTM reaches its device on a bus (requests and responses as FDT XML frames; the container's callback gets the
// responses), and the version that is given the online device to use.
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtComService
    {
        bool ConnectRequest(Object callBack, string invokeId, string fieldbusFrame);

        bool DisConnectRequest(string invokeId, string fieldbusFrame);

        bool TransactionRequest(string stInvokeId, string stFieldbusFrame);

        void Abort(string fieldbusFrame);
    }

    public interface IFdtComService2 : IFdtComService
    {
        bool ConnectRequest(Object callback, string invokeId, string fieldbusFrame, IOnlineDevice onlineDevice);
    }
}
