using System;

namespace PELTELOR.ElreVia.DeviceEditorEthercat
{
    /// <summary>Writes the mailbox request of an online service.</summary>
    public delegate void EtcWriterCallback(PELTELOR.ElreVia.Core.Online.IDataNodeWriter writer, IETCOnlineService etcService);

    /// <summary>Reads the mailbox response of an online service; true ends the service.</summary>
    public delegate bool EtcReaderCallback(PELTELOR.ElreVia.Core.Online.IServiceTagReader reader, IETCOnlineService etcService);

    /// <summary>The service type byte of the request's instance key.</summary>
    public enum ETCOnlineServiceType : byte
    {
        ETC_CoERequestResponse = 1,
        opMode = 2,
        AliasAddressCommand = 3,
        CoEState = 4,
        UPLOAD_REQUEST = 5,
        DOWNLOAD_REQUEST = 6,
        EEPROM_READ_REQUEST = 7,
        EEPROM_WRITE_REQUEST = 8
    }

    /// <summary>One service sent through the EtherCAT master of the online device.</summary>
    public interface IETCOnlineService
    {
        IETCServices EtcService { get; }
        Guid ReferenceNumber { get; }
        uint ModuleInstance { get; }
        ushort SlaveAddress { get; }
        ETCOnlineServiceType ServiceType { get; }
        object Service { get; }
        EtcWriterCallback WriterCallback { get; }
    }

    /// <summary>Sends mailbox services of one master and slave.</summary>
    public interface IETCServices
    {
        Guid MasterGuid { get; set; }
        Guid SlaveGuid { get; set; }
        ushort SlaveAddress { get; set; }
        void CloseService();
        bool SendETCService(ETCOnlineServiceType serviceType, object service, EtcWriterCallback writercallback, EtcReaderCallback readercallback, AsyncCallback ServiceEndCallback);
        bool SendAsyncService(IETCOnlineService etcservice);
    }
}

namespace PELTELOR.ElreVia.DeviceEditorEthercat
{
    /// <summary>Blocking CoE SDO read and write of a slave (by its device, or by master and physical address).</summary>
    public interface IEtherCATCoEServices
    {
        bool CoE_SdoRead(PELTELOR.ElreVia.DeviceObject.IDeviceObject slaveDevice, ushort usIndex, byte bySubIndex, out byte[] byData, out uint uiAbortCode);
        bool CoE_SdoRead(Guid masterGuid, ushort usPhysicalSlaveAddress, ushort usIndex, byte bySubIndex, out byte[] byData, out uint uiAbortCode);
        bool CoE_SdoWrite(PELTELOR.ElreVia.DeviceObject.IDeviceObject slaveDevice, ushort usIndex, byte bySubIndex, byte[] byData, out uint uiAbortCode);
        bool CoE_SdoWrite(Guid masterGuid, ushort usPhysicalSlaveAddress, ushort usIndex, byte bySubIndex, byte[] byData, out uint uiAbortCode);
    }
}
