// Part of the stand-in for the platform: a device manager that keeps messages per I/O application, host
// device and message type (part 157 asks for it); the stand-in device manager is none.
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManagerMessageStorage
    {
        void AddMessage(Guid ioApplication, Guid hostGuid, Guid typeGuid, IMessage message);

        void ClearMessages(Guid ioApplication, Guid hostGuid, Guid typeGuid);
    }
}
