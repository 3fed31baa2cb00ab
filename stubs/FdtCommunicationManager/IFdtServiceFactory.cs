// Part of the stand-in for the platform: the factories of the FDT communication manager's services of a bus: which
// devices they serve, the bus's FDT protocol and a new communication channel of a device.
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtServiceFactory
    {
        bool GetMatch(IDeviceObject device);

        /// <summary>The FDT protocol id of the factory's bus.</summary>
        Guid GetBusCategory { get; }

        void GetSupportedProtocol(out Guid busCategory, out string busCategoryName, out string communicationType);

        IFdtComService CreateFdtService(IDeviceObject device);
    }
}
