// Part of the stand-in for the platform: the service channel of the FDT communication manager, which
// sends the services of fieldbus parts to a master module (type and instance) of a device.
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtAsyncService
    {
        IFdtService CreateService(uint uiModuleType, uint uiModuleInstance, Guid guidInvokeId, FdtServiceTypes serviceType,
            FdtWriterCallback writerCallback, FdtReaderCallback readerCallback, AsyncCallback serviceEndCallback);

        /// <summary>Sends the service; its end callback gets an IAsyncResult whose AsyncState is the service
        /// (null instead where the device could not be reached or refused it).</summary>
        void SendAsyncService(IOnlineDevice onlineDevice, IFdtService service);

        void CloseService();
    }
}
