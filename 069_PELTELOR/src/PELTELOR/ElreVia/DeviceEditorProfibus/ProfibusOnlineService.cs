/*
 * Sends acyclic PROFIBUS read, write, diagnosis and master-state requests to a device through an
 * FDT async service component. The constructor records the device's project handle and object
 * guid, works out the device's module instance number and creates the async service. Each request
 * method fills a service object, finds the online device on first use, creates an FDT service
 * paired with a writer and a reader callback, and sends it. The writer serializes the request and
 * the reader parses the response. For data longer than one packet, the reader itself sends the
 * next packet over the same FDT service and returns false, so one request can take several round
 * trips.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class ProfibusOnlineService
    {
        /// <summary>
        /// Stays null if the constructor could not create the component. In that case every request
        /// method throws SystemException once it gets past the online-device lookup.
        /// </summary>
        private IFdtAsyncService _asyncservice;

        private Guid _guidRootDevice = Guid.Empty;

        /// <summary>
        /// Found lazily by GetOnlineService. Assigning it through OnlineDevice lets requests skip
        /// the lookup, because they only resolve when it is null.
        /// </summary>
        private IOnlineDevice _onlineDevice;

        /// <summary>
        /// Set by GetGatewayGuid to the identification of the device where its upward walk stopped.
        /// </summary>
        private IDeviceIdentification _plcidentification;

        private int _nProjectHandle;

        /// <summary>
        /// The position computed by GetModuleInstance, passed to every CreateService call.
        /// </summary>
        private uint _uiModuleInstance;

        public IOnlineDevice OnlineDevice
        {
            get
            {
                return this._onlineDevice;
            }
            set
            {
                this._onlineDevice = value;
            }
        }

        /// <summary>
        /// Walks from the given object up through its parents until it reaches a device whose
        /// communication settings name a gateway. It returns that device's own guid, not the
        /// gateway's, and records that device's identification. If the walk reaches an object with
        /// no parent, guid is already Guid.Empty when the loop ends, so Empty is returned. Empty is
        /// also returned when the start object is not a device.
        /// </summary>
        private Guid GetGatewayGuid(Guid guidRootDevice, int nProjectHandle)
        {
            Guid guid = guidRootDevice;
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
            if (typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
            {
                bool done = false;
                do
                {
                    IMetaObject objectToRead = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
                    if (objectToRead != null && objectToRead.Object is IDeviceObject)
                    {
                        IDeviceObject deviceObject = (IDeviceObject)objectToRead.Object;
                        if (deviceObject.CommunicationSettings.Gateway != Guid.Empty)
                        {
                            this._plcidentification = deviceObject.DeviceIdentification;
                            done = true;
                        }
                    }
                    if (!done)
                    {
                        guid = objectToRead.ParentObjectGuid;
                        if (guid == Guid.Empty)
                        {
                            done = true;
                        }
                    }
                }
                while (!done);
                // The loop only exits with done set, so this branch always returns the guid
                // reached by the walk.
                if (done)
                {
                    return guid;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// GetModuleInstance runs here, once. A device moved in the tree later keeps the instance
        /// number computed at construction.
        /// </summary>
        public ProfibusOnlineService(IDeviceObject device)
        {
            this._nProjectHandle = device.MetaObject.ProjectHandle;
            this._guidRootDevice = device.MetaObject.ObjectGuid;
            this._uiModuleInstance = this.GetModuleInstance(device);
            // A creation failure is reported to the user instead of thrown, so the service object
            // is still built, with _asyncservice left null.
            try
            {
                this._asyncservice = (ComponentManager.Singleton.CreateInstance(ProfibusFDTConstants.FTD_GUID) as IFdtAsyncService);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.Error_Plugin_Missing);
            }
        }

        /// <summary>
        /// Returns false only when the online manager throws. If no gateway-bearing ancestor
        /// exists, it reports the error and throws ArgumentException instead, so request methods
        /// can end in an exception rather than a false return.
        /// </summary>
        private bool GetOnlineService()
        {
            Guid gatewayGuid = this.GetGatewayGuid(this._guidRootDevice, this._nProjectHandle);
            if (gatewayGuid != Guid.Empty)
            {
                // Even with a device already held, the tree walk above still runs, so a lost
                // gateway still raises the exception.
                if (this._onlineDevice == null)
                {
                    try
                    {
                        this._onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(gatewayGuid);
                    }
                    catch
                    {
                        return false;
                    }
                }
                return true;
            }
            SystemInstances.Engine.MessageService.Error(Strings.No_Gateway);
            throw new ArgumentException(Strings.No_Gateway);
        }

        /// <summary>
        /// CloseService runs only when an online device had been obtained, but the async service
        /// reference is cleared in either case. It is never recreated, so later requests end in
        /// SystemException.
        /// </summary>
        public void Disconnect()
        {
            if (this._onlineDevice != null)
            {
                if (this._asyncservice != null)
                {
                    this._asyncservice.CloseService();
                }
                this._onlineDevice = null;
            }
            this._asyncservice = null;
        }

        /// <summary>
        /// Returns how many connector modules of the same module type as rootDevice come before
        /// rootDevice's own connector in a depth-first walk of the module tree. The walk starts at
        /// the nearest device upward that has a gateway. Example: if rootDevice owns the third
        /// matching connector in walk order, the result is 2. If its connector is never met, the
        /// total count of matching connectors is returned, and 0 is returned when the start object
        /// is not a device.
        /// </summary>
        private uint GetModuleInstance(IDeviceObject rootDevice)
        {
            bool done = false;
            uint instance = 0u;
            Guid gatewayGuid = rootDevice.MetaObject.ObjectGuid;
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(rootDevice.MetaObject.ProjectHandle, gatewayGuid);
            IDeviceObject3 deviceObject = null;
            if (typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
            {
                do
                {
                    IMetaObject objectToRead = SystemInstances.ObjectMgr.GetObjectToRead(rootDevice.MetaObject.ProjectHandle, gatewayGuid);
                    IDeviceObject currentDevice = null;
                    if (objectToRead.Object is IDeviceObject)
                    {
                        currentDevice = (IDeviceObject)objectToRead.Object;
                    }
                    // An explicit connector stands in for the device it belongs to, and the walk
                    // continues from that device's guid.
                    if (objectToRead.Object is IExplicitConnector)
                    {
                        IExplicitConnector explicitConnector = objectToRead.Object as IExplicitConnector;
                        currentDevice = explicitConnector.GetDeviceObject();
                        if (currentDevice != null)
                        {
                            gatewayGuid = currentDevice.MetaObject.ObjectGuid;
                        }
                    }
                    if (currentDevice != null && currentDevice.CommunicationSettings.Gateway != Guid.Empty)
                    {
                        done = true;
                        deviceObject = (IDeviceObject3)currentDevice;
                    }
                    else
                    {
                        // With no gateway on this object, the walk moves to the parent. At the top
                        // of the tree, the last device read is used as the root of the module
                        // walk.
                        gatewayGuid = objectToRead.ParentObjectGuid;
                        if (gatewayGuid == Guid.Empty)
                        {
                            done = true;
                            deviceObject = (IDeviceObject3)currentDevice;
                        }
                    }
                }
                while (!done);
            }
            if (done)
            {
                IIoModuleIterator ioModuleIterator = deviceObject.CreateModuleIterator();
                int depth = 0;
                do
                {
                    if (ioModuleIterator.Current.IsConnector)
                    {
                        IIoModuleEditorHelper ioModuleEditorHelper = ioModuleIterator.Current.CreateEditorHelper();
                        IConnector connector = ioModuleEditorHelper.GetConnector(false);
                        // Only connectors of this device's module type are counted, so other kinds
                        // of modules do not shift the instance number.
                        if (connector.ModuleType == rootDevice.DeviceIdentification.Type)
                        {
                            if (ioModuleEditorHelper.ObjectGuid == rootDevice.MetaObject.ObjectGuid)
                            {
                                // The editor helper is disposed on both the early return and the
                                // normal path.
                                ioModuleEditorHelper.Dispose();
                                return instance;
                            }
                            instance += 1u;
                        }
                        ioModuleEditorHelper.Dispose();
                    }
                    // Depth-first walk. depth counts levels below the start node, and the walk ends
                    // once it climbs back to depth 0 with no more siblings.
                    if (ioModuleIterator.MoveToFirstChild())
                    {
                        depth++;
                        // In a do-while, continue jumps to the depth > 0 test, which passes
                        // because depth was just raised.
                        continue;
                    }
                    while (!ioModuleIterator.MoveToNextSibling() && depth > 0)
                    {
                        ioModuleIterator.MoveToParent();
                        depth--;
                    }
                }
                while (depth > 0);
            }
            return instance;
        }

        /// <summary>
        /// Request layout: service type, bus address, api, slot, index and one zero byte. For types
        /// 0 and 2, set by the read and write requests, it adds the total size, the packet offset,
        /// the packet size and then the slice of abyData starting at that offset, before padding
        /// with fill bytes. Reader only overwrites byServiceType after the last packet, so repeated
        /// sends keep the original request type.
        /// </summary>
        public void Writer(IDataNodeWriter writer, IFdtService fdtservice)
        {
            ProfibusService profibusService = fdtservice.FieldbusService as ProfibusService;
            if (profibusService != null)
            {
                writer.Write(profibusService.byServiceType);
                writer.Write(profibusService.byBusAddress);
                writer.Write(profibusService.byApi);
                writer.Write(profibusService.bySlot);
                writer.Write(profibusService.byIndex);
                writer.Write((byte)0);
                if (profibusService.byServiceType == 2 || profibusService.byServiceType == 0)
                {
                    writer.Write(profibusService.uiCompleteDataSize);
                    writer.Write(profibusService.uiPacketOffset);
                    writer.Write(profibusService.byPacketSize);
                    // A read request carries a packet size of 0, so it sends no payload and
                    // abyData may still be null here.
                    if (profibusService.byPacketSize > 0)
                    {
                        byte[] packet = new byte[profibusService.byPacketSize];
                        Buffer.BlockCopy(profibusService.abyData, profibusService.uiPacketOffset, packet, 0, profibusService.byPacketSize);
                        writer.Write(packet);
                    }
                    writer.AlignWithFillByte(0);
                }
            }
        }

        /// <summary>
        /// Response layout: service type, the four address bytes, a 4-byte error code, one skipped
        /// byte, total size, packet offset, packet length and then the packet bytes. It returns
        /// false right after sending the next packet of a multi-packet transfer, and true when it
        /// sends nothing further.
        /// </summary>
        public bool Reader(IServiceTagReader reader, IFdtService fdtservice)
        {
            ProfibusService profibusService = fdtservice.FieldbusService as ProfibusService;
            try
            {
                if (profibusService != null)
                {
                    ProfibusServices profibusServices = (ProfibusServices)reader.ReadByte();
                    profibusService.byBusAddress = reader.ReadByte();
                    profibusService.byApi = reader.ReadByte();
                    profibusService.bySlot = reader.ReadByte();
                    profibusService.byIndex = reader.ReadByte();
                    profibusService.abyErrorCode = reader.ReadBytes(4);
                    reader.ReadByte();
                    uint completeSize = reader.ReadUShort();
                    ushort packetOffset = reader.ReadUShort();
                    byte packetLength = reader.ReadByte();
                    byte[] packet = reader.ReadBytes();
                    if (profibusServices == ProfibusServices.READRESPONSE)
                    {
                        // The receive buffer is allocated when the first packet, at offset 0,
                        // arrives, sized to the total the device reports. Later packets must
                        // report the same total or the checks below fail.
                        if (packetOffset == 0)
                        {
                            profibusService.abyData = new byte[completeSize];
                        }
                        // Any mismatch between the reported sizes and the buffers throws into the
                        // catch below instead of copying out of range.
                        if (profibusService.abyData == null || (ulong)profibusService.abyData.Length != (ulong)completeSize || packet == null || packet.Length < packetLength || profibusService.abyData.Length < packetOffset + packetLength)
                        {
                            throw new InvalidOperationException();
                        }
                        Buffer.BlockCopy(packet, 0, profibusService.abyData, packetOffset, packetLength);
                        // The packetLength > 0 test stops endless resending of empty packets. Example: a
                        // 600-byte record arrives as 255 at 0, 255 at 255 and 90 at 510. Since 510
                        // + 90 is not below 600, the third packet ends the read.
                        if (packetLength > 0 && (ulong)completeSize > (ulong)packetOffset + (ulong)packetLength)
                        {
                            profibusService.uiPacketOffset += packetLength;
                            this._asyncservice.SendAsyncService(this._onlineDevice, fdtservice);
                            return false;
                        }
                    }
                    // Example for a 600-byte write: the first packet is 255 bytes at 0. Since 0 +
                    // 255 < 600, the offset becomes 255 and the next size is min(345, 255) = 255.
                    // Since 510 < 600, the offset becomes 510 and the size 90. Then 510 + 90 is
                    // not below 600, so the write ends.
                    if (profibusServices == ProfibusServices.WRITERESPONSE && profibusService.uiPacketOffset + (uint)profibusService.byPacketSize < (uint)profibusService.uiCompleteDataSize)
                    {
                        profibusService.uiPacketOffset += profibusService.byPacketSize;
                        ushort nextPacketSize = (ushort)((uint)profibusService.uiCompleteDataSize - profibusService.uiPacketOffset);
                        if (nextPacketSize > 255)
                        {
                            nextPacketSize = 255;
                        }
                        profibusService.byPacketSize = (byte)nextPacketSize;
                        this._asyncservice.SendAsyncService(this._onlineDevice, fdtservice);
                        return false;
                    }
                    // Reached once no further packet is needed. It stores the reported total and
                    // replaces the request type with the response type.
                    profibusService.uiCompleteDataSize = (ushort)completeSize;
                    profibusService.byServiceType = (byte)profibusServices;
                }
            }
            catch
            {
                // Any failure clears the total size and service type and still returns true, the
                // same return as a finished transfer.
                profibusService.uiCompleteDataSize = 0;
                profibusService.byServiceType = 0;
            }
            return true;
        }

        /// <summary>
        /// The request starts with size, offset and packet size at 0, so the first packet asks from
        /// offset 0 and carries no data. Reader allocates and fills abyData from the responses.
        /// </summary>
        public bool ProfibusReadRequest(byte byBusAddress, byte byApi, Guid guidInvokeId, byte bySlot, byte byIndex, AsyncCallback ServiceEndCallback)
        {
            ProfibusService profibusService = new ProfibusService();
            profibusService.byServiceType = 0;
            profibusService.byBusAddress = byBusAddress;
            profibusService.byApi = byApi;
            profibusService.bySlot = bySlot;
            profibusService.byIndex = byIndex;
            profibusService.uiCompleteDataSize = 0;
            profibusService.uiPacketOffset = 0;
            profibusService.byPacketSize = 0;
            if (this._onlineDevice == null)
            {
                if (!this.GetOnlineService())
                {
                    return false;
                }
            }
            if (this._asyncservice != null)
            {
                IFdtService fdtService = this._asyncservice.CreateService(32u, this._uiModuleInstance, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.Writer), new FdtReaderCallback(this.Reader), ServiceEndCallback);
                fdtService.FieldbusService = profibusService;
                this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
                return true;
            }
            throw new SystemException(Strings.Error_Unkown_service);
        }

        public bool ProfibusWriteRequest(byte byBusAddress, byte byApi, Guid guidInvokeId, byte bySlot, byte byIndex, byte[] byData, AsyncCallback ServiceEndCallback)
        {
            bool result;
            // Empty data returns false before any connection attempt.
            if (byData.Length == 0)
            {
                result = false;
            }
            else
            {
                ProfibusService profibusService = new ProfibusService();
                profibusService.byServiceType = 2;
                profibusService.byBusAddress = byBusAddress;
                profibusService.byApi = byApi;
                profibusService.bySlot = bySlot;
                profibusService.byIndex = byIndex;
                profibusService.uiCompleteDataSize = (ushort)byData.Length;
                profibusService.uiPacketOffset = 0;
                profibusService.byPacketSize = 0;
                // The first packet is the whole array when it is at most 255 bytes, otherwise 255.
                // For example, 100 bytes gives 100, and 600 gives 255.
                if (byData.Length < 255)
                {
                    profibusService.byPacketSize = (byte)byData.Length;
                }
                else
                {
                    profibusService.byPacketSize = 255;
                }
                // The caller's array is stored by reference, so changing it before the write
                // finishes changes the bytes sent.
                profibusService.abyData = byData;
                if (this._onlineDevice == null)
                {
                    if (!this.GetOnlineService())
                    {
                        return false;
                    }
                }
                if (this._asyncservice != null)
                {
                    IFdtService fdtService = this._asyncservice.CreateService(32u, this._uiModuleInstance, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.Writer), new FdtReaderCallback(this.Reader), ServiceEndCallback);
                    fdtService.FieldbusService = profibusService;
                    this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
                    result = true;
                }
                else
                {
                    throw new SystemException(Strings.Error_Unkown_service);
                }
            }
            return result;
        }

        /// <summary>
        /// A diagnosis request carries only the service type and the bus address.
        /// </summary>
        public void DiagnosisWriter(IDataNodeWriter writer, IFdtService fdtservice)
        {
            ProfibusService profibusService = fdtservice.FieldbusService as ProfibusService;
            if (profibusService != null)
            {
                writer.Write(profibusService.byServiceType);
                writer.Write(profibusService.byBusAddress);
                writer.AlignWithFillByte(0);
            }
        }

        /// <summary>
        /// Reads exactly byPacketSize bytes of diagnosis data after the header. It returns false
        /// when the service object is of another type or when any read throws.
        /// </summary>
        public bool DiagnosisReader(IServiceTagReader reader, IFdtService fdtservice)
        {
            ProfibusService profibusService = fdtservice.FieldbusService as ProfibusService;
            try
            {
                if (profibusService != null)
                {
                    profibusService.byServiceType = reader.ReadByte();
                    profibusService.byBusAddress = reader.ReadByte();
                    profibusService.abyErrorCode = reader.ReadBytes(4);
                    profibusService.uiCompleteDataSize = reader.ReadUShort();
                    profibusService.uiPacketOffset = reader.ReadUShort();
                    profibusService.byPacketSize = reader.ReadByte();
                    profibusService.abyData = reader.ReadBytes((int)profibusService.byPacketSize);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool ProfibusReadRequestDiagnosis(byte byBusAddress, Guid guidInvokeId, AsyncCallback ServiceEndCallback)
        {
            ProfibusService profibusService = new ProfibusService();
            // Type 4 selects the diagnosis path. Unlike data reads, this reply is a single packet;
            // DiagnosisReader sends nothing further.
            profibusService.byServiceType = 4;
            profibusService.byBusAddress = byBusAddress;
            profibusService.uiCompleteDataSize = 0;
            profibusService.uiPacketOffset = 0;
            profibusService.byPacketSize = 0;
            if (this._onlineDevice == null)
            {
                if (!this.GetOnlineService())
                {
                    return false;
                }
            }
            if (this._asyncservice != null)
            {
                IFdtService fdtService = this._asyncservice.CreateService(32u, this._uiModuleInstance, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.DiagnosisWriter), new FdtReaderCallback(this.DiagnosisReader), ServiceEndCallback);
                fdtService.FieldbusService = profibusService;
                this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
                return true;
            }
            throw new SystemException(Strings.Error_Unkown_service);
        }

        /// <summary>
        /// The master request sends only the service type.
        /// </summary>
        public void MasterWriterDPV0(IDataNodeWriter writer, IFdtService fdtservice)
        {
            ProfibusMasterServiceDPV0 profibusMasterServiceDPV = fdtservice.FieldbusService as ProfibusMasterServiceDPV0;
            if (profibusMasterServiceDPV != null)
            {
                writer.Write(profibusMasterServiceDPV.byServiceType);
                writer.AlignWithFillByte(0);
            }
        }

        /// <summary>
        /// The reply gives the service type and one state byte, stored in ProfibusMasterState.
        /// </summary>
        public bool MasterReaderDPV0(IServiceTagReader reader, IFdtService fdtservice)
        {
            ProfibusMasterServiceDPV0 profibusMasterServiceDPV = fdtservice.FieldbusService as ProfibusMasterServiceDPV0;
            try
            {
                if (profibusMasterServiceDPV != null)
                {
                    profibusMasterServiceDPV.byServiceType = reader.ReadByte();
                    profibusMasterServiceDPV.ProfibusMasterState = reader.ReadByte();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool ProfibusReadMasterRequestDPV0(Guid guidInvokeId, AsyncCallback ServiceEndCallback)
        {
            ProfibusMasterServiceDPV0 profibusMasterServiceDPV = new ProfibusMasterServiceDPV0();
            profibusMasterServiceDPV.byServiceType = 6;
            if (this._onlineDevice == null)
            {
                if (!this.GetOnlineService())
                {
                    return false;
                }
            }
            if (this._asyncservice != null)
            {
                IFdtService fdtService = this._asyncservice.CreateService(32u, this._uiModuleInstance, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.MasterWriterDPV0), new FdtReaderCallback(this.MasterReaderDPV0), ServiceEndCallback);
                fdtService.FieldbusService = profibusMasterServiceDPV;
                this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
                return true;
            }
            throw new SystemException(Strings.Error_Unkown_service);
        }

        /// <summary>
        /// Unlike the DPV0 form, this request also sends the bus address and api.
        /// </summary>
        public void MasterWriterDPV1(IDataNodeWriter writer, IFdtService fdtservice)
        {
            ProfibusMasterServiceDPV1 profibusMasterServiceDPV = fdtservice.FieldbusService as ProfibusMasterServiceDPV1;
            if (profibusMasterServiceDPV != null)
            {
                writer.Write(profibusMasterServiceDPV.byServiceType);
                writer.Write(profibusMasterServiceDPV.byBusAddress);
                writer.Write(profibusMasterServiceDPV.byApi);
                writer.AlignWithFillByte(0);
            }
        }

        /// <summary>
        /// Only the echoed header and the 4-byte error code are read from the reply.
        /// </summary>
        public bool MasterReaderDPV1(IServiceTagReader reader, IFdtService fdtservice)
        {
            ProfibusMasterServiceDPV1 profibusMasterServiceDPV = fdtservice.FieldbusService as ProfibusMasterServiceDPV1;
            try
            {
                if (profibusMasterServiceDPV != null)
                {
                    profibusMasterServiceDPV.byServiceType = reader.ReadByte();
                    profibusMasterServiceDPV.byBusAddress = reader.ReadByte();
                    profibusMasterServiceDPV.byApi = reader.ReadByte();
                    profibusMasterServiceDPV.abyErrorCode = reader.ReadBytes(4);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool ProfibusReadMasterRequestDPV1(byte byBusAddress, byte byApi, Guid guidInvokeId, AsyncCallback ServiceEndCallback)
        {
            ProfibusMasterServiceDPV1 profibusMasterServiceDPV = new ProfibusMasterServiceDPV1();
            // Type 8 goes with the DPV1 writer and reader pair below, as type 6 goes with the DPV0
            // pair.
            profibusMasterServiceDPV.byServiceType = 8;
            profibusMasterServiceDPV.byApi = byApi;
            profibusMasterServiceDPV.byBusAddress = byBusAddress;
            if (this._onlineDevice == null)
            {
                if (!this.GetOnlineService())
                {
                    return false;
                }
            }
            if (this._asyncservice != null)
            {
                IFdtService fdtService = this._asyncservice.CreateService(32u, this._uiModuleInstance, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.MasterWriterDPV1), new FdtReaderCallback(this.MasterReaderDPV1), ServiceEndCallback);
                fdtService.FieldbusService = profibusMasterServiceDPV;
                this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
                return true;
            }
            throw new SystemException(Strings.Error_Unkown_service);
        }
    }
}
