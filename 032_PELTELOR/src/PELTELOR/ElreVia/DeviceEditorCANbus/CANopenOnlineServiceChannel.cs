using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Sends CANopen services (SDO upload, download and abort, NMT commands, emergency reads) to the
    /// nodes of one CAN network through the FDT communication manager and the online device of the
    /// controller that carries the bus. The CAN bus is the master module: module type CAN_TYPE, its
    /// network id as module instance (bits 6 and up may name the SDO channel).
    /// </summary>
    public class CANopenOnlineService
    {
        private IFdtAsyncService _asyncservice;

        private IDeviceObject _canBusDevice;

        private IOnlineDevice _onlineDevice;

        private uint _uiNetworkID;

        private bool _bConnected;

        public CANopenOnlineService(IDeviceObject canBusDevice, uint uiNetworkID, IOnlineDevice onlineDevice)
        {
            this._canBusDevice = canBusDevice;
            this._uiNetworkID = uiNetworkID;
            this._onlineDevice = onlineDevice;
            try
            {
                this._asyncservice = (ComponentManager.Singleton.CreateInstance(CANFDTConstants.FTD_GUID) as IFdtAsyncService);
            }
            catch
            {
                // Every request then throws SystemException.
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.Error_Plugin_Missing, CANFDTConstants.FTD_GUID));
            }
        }

        /// <summary>
        /// The online device of the top-level device above the CAN bus, where none was given.
        /// </summary>
        private IOnlineDevice OnlineDevice
        {
            get
            {
                if (this._onlineDevice == null && this._canBusDevice != null)
                {
                    IMetaObject meta = this._canBusDevice.MetaObject;
                    Guid guidRoot = meta.ObjectGuid;
                    for (Guid guidParent = meta.ParentObjectGuid; guidParent != Guid.Empty; )
                    {
                        guidRoot = guidParent;
                        guidParent = SystemInstances.ObjectMgr.GetMetaObjectStub(meta.ProjectHandle, guidParent).ParentObjectGuid;
                    }
                    this._onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(guidRoot);
                }
                return this._onlineDevice;
            }
        }

        /// <summary>
        /// Connects the online device (shared with its other users) where it is not connected.
        /// </summary>
        public void Connect()
        {
            IOnlineDevice3 onlineDevice = this.OnlineDevice as IOnlineDevice3;
            if (onlineDevice != null && !onlineDevice.IsConnected)
            {
                onlineDevice.SharedConnect(this);
                this._bConnected = true;
            }
        }

        /// <summary>
        /// Ends the services and releases the connection that Connect made.
        /// </summary>
        public void Disconnect()
        {
            if (this._asyncservice != null)
            {
                this._asyncservice.CloseService();
            }
            IOnlineDevice3 onlineDevice = this._onlineDevice as IOnlineDevice3;
            if (this._bConnected && onlineDevice != null)
            {
                onlineDevice.SharedDisconnect(this);
            }
            this._bConnected = false;
        }

        /// <summary>
        /// Returns false where there is no online device. The value arrives in byData of the
        /// CANopenSDOService, in packets of at most 255 bytes.
        /// </summary>
        public bool CANopenSdoRead(byte byNodeId, Guid guidInvokeId, ushort uiSdoTransmitId, ushort uiSdoReceiveId, ushort uiIndex, byte bySubIndex, AsyncCallback ServiceEndCallback)
        {
            CANopenSDOService sdoService = this.NewSdoService(byNodeId, uiSdoTransmitId, uiSdoReceiveId, CANopenSDOCommands.SDOREAD, uiIndex, bySubIndex);
            return this.Send(guidInvokeId, sdoService, ServiceEndCallback);
        }

        /// <summary>
        /// Empty data returns false without sending. The array is read packet by packet, so it must
        /// stay unchanged until ServiceEndCallback runs.
        /// </summary>
        public bool CANopenSdoWrite(byte byNodeId, Guid guidInvokeId, ushort uiSdoTransmitId, ushort uiSdoReceiveId, ushort uiIndex, byte bySubIndex, byte[] byData, AsyncCallback ServiceEndCallback)
        {
            if (byData == null || byData.Length == 0)
            {
                return false;
            }
            CANopenSDOService sdoService = this.NewSdoService(byNodeId, uiSdoTransmitId, uiSdoReceiveId, CANopenSDOCommands.SDOWRITE, uiIndex, bySubIndex);
            sdoService.uiCompleteDataSize = (ushort)byData.Length;
            sdoService.byPacketSize = (byte)Math.Min(byData.Length, 255);
            sdoService.byData = byData;
            return this.Send(guidInvokeId, sdoService, ServiceEndCallback);
        }

        public bool CANopenSdoAbort(byte byNodeId, Guid guidInvokeId, ushort uiSdoTransmitId, ushort uiSdoReceiveId, ushort uiIndex, byte bySubIndex, AsyncCallback ServiceEndCallback)
        {
            CANopenSDOService sdoService = this.NewSdoService(byNodeId, uiSdoTransmitId, uiSdoReceiveId, CANopenSDOCommands.SDOABORT, uiIndex, bySubIndex);
            return this.Send(guidInvokeId, sdoService, ServiceEndCallback);
        }

        public bool CANopenNMTService(byte byNodeId, Guid guidInvokeId, CANopenNMTTypes nmtType, AsyncCallback ServiceEndCallback)
        {
            CANopenNMTService nmtService = new CANopenNMTService();
            nmtService.byServiceType = (byte)CANOpenServices.CANopenNMT;
            nmtService.byNodeId = byNodeId;
            nmtService.nmtType = nmtType;
            return this.Send(guidInvokeId, nmtService, ServiceEndCallback);
        }

        /// <summary>
        /// Reads the next emergency message of the node; the service ends with a
        /// CANopenEmergencyReadService in place of the subscription.
        /// </summary>
        public bool CANopenEmergency(byte byNodeId, Guid guidInvokeId, ushort uiEmcyCANId, AsyncCallback ServiceEndCallback)
        {
            CANopenEmergencySubscribeService emcyService = new CANopenEmergencySubscribeService();
            emcyService.byNodeId = byNodeId;
            emcyService.uiEmcyCANId = uiEmcyCANId;
            return this.Send(guidInvokeId, emcyService, ServiceEndCallback);
        }

        private CANopenSDOService NewSdoService(byte byNodeId, ushort uiSdoTransmitId, ushort uiSdoReceiveId, CANopenSDOCommands sdoCommand, ushort uiIndex, byte bySubIndex)
        {
            CANopenSDOService sdoService = new CANopenSDOService();
            sdoService.byNodeId = byNodeId;
            sdoService.uiSdoTransmitId = uiSdoTransmitId;
            sdoService.uiSdoReceiveId = uiSdoReceiveId;
            sdoService.sdoCommand = sdoCommand;
            sdoService.uiIndex = uiIndex;
            sdoService.bySubIndex = bySubIndex;
            return sdoService;
        }

        private bool Send(Guid guidInvokeId, object fieldbusService, AsyncCallback ServiceEndCallback)
        {
            if (this.OnlineDevice == null)
            {
                return false;
            }
            if (this._asyncservice == null)
            {
                throw new SystemException(Strings.Error_Unkown_service);
            }
            IFdtService fdtService = this._asyncservice.CreateService((uint)CANConstants.CAN_TYPE, this._uiNetworkID, guidInvokeId, FdtServiceTypes.Fieldbus, new FdtWriterCallback(this.Writer), new FdtReaderCallback(this.Reader), ServiceEndCallback);
            fdtService.FieldbusService = fieldbusService;
            this._asyncservice.SendAsyncService(this._onlineDevice, fdtService);
            return true;
        }

        /// <summary>
        /// Request layout: service type and node id; an SDO adds transmit and receive COB-ID,
        /// command, index, subindex, total size, packet offset, packet size and the packet bytes;
        /// NMT adds its command, the emergency read the emergency COB-ID.
        /// </summary>
        public void Writer(IDataNodeWriter writer, IFdtService fdtservice)
        {
            CANopenSDOService sdoService = fdtservice.FieldbusService as CANopenSDOService;
            if (sdoService != null)
            {
                writer.Write(sdoService.byServiceType);
                writer.Write(sdoService.byNodeId);
                writer.Write(sdoService.uiSdoTransmitId);
                writer.Write(sdoService.uiSdoReceiveId);
                writer.Write((byte)sdoService.sdoCommand);
                writer.Write(sdoService.uiIndex);
                writer.Write(sdoService.bySubIndex);
                writer.Write(sdoService.uiCompleteDataSize);
                writer.Write(sdoService.uiPacketOffset);
                writer.Write(sdoService.byPacketSize);
                // Reads carry packet size 0; a write's packet is cut from byData at the offset.
                if (sdoService.byPacketSize > 0)
                {
                    writer.Write(sdoService.byData, sdoService.uiPacketOffset, sdoService.byPacketSize);
                }
            }
            CANopenNMTService nmtService = fdtservice.FieldbusService as CANopenNMTService;
            if (nmtService != null)
            {
                writer.Write(nmtService.byServiceType);
                writer.Write(nmtService.byNodeId);
                writer.Write((byte)nmtService.nmtType);
            }
            CANopenEmergencySubscribeService emcyService = fdtservice.FieldbusService as CANopenEmergencySubscribeService;
            if (emcyService != null)
            {
                writer.Write(emcyService.byServiceType);
                writer.Write(emcyService.byNodeId);
                writer.Write(emcyService.uiEmcyCANId);
            }
        }

        /// <summary>
        /// Returns false while a multi-packet transfer goes on, with the next packet already sent,
        /// and true when the service is finished. An SDO reply holds service type, node id, the
        /// response command, index, subindex, total size, packet offset, packet size and the packet
        /// (an SDOERROR's packet is the abort code); an emergency reply its error code, error
        /// register and manufacturer-specific bytes.
        /// </summary>
        public bool Reader(IServiceTagReader reader, IFdtService fdtservice)
        {
            CANopenSDOService sdoService = fdtservice.FieldbusService as CANopenSDOService;
            try
            {
                byte byServiceType = reader.ReadByte();
                byte byNodeId = reader.ReadByte();
                if (sdoService != null)
                {
                    CANopenSDOCommands sdoCommand = (CANopenSDOCommands)reader.ReadByte();
                    sdoService.uiIndex = reader.ReadUShort();
                    sdoService.bySubIndex = reader.ReadByte();
                    ushort uiCompleteDataSize = reader.ReadUShort();
                    ushort uiPacketOffset = reader.ReadUShort();
                    byte byPacketSize = reader.ReadByte();
                    byte[] packet = reader.ReadBytes(byPacketSize);
                    if (sdoCommand == CANopenSDOCommands.SDOREADRESPONSE)
                    {
                        // A packet at offset 0 starts the value, sized by the total the node gives.
                        if (uiPacketOffset == 0)
                        {
                            sdoService.byData = new byte[uiCompleteDataSize];
                        }
                        if (sdoService.byData == null || sdoService.byData.Length != uiCompleteDataSize || sdoService.byData.Length < uiPacketOffset + byPacketSize)
                        {
                            throw new InvalidOperationException();
                        }
                        Buffer.BlockCopy(packet, 0, sdoService.byData, uiPacketOffset, byPacketSize);
                        if (byPacketSize > 0 && uiCompleteDataSize > uiPacketOffset + byPacketSize)
                        {
                            sdoService.uiPacketOffset = (ushort)(uiPacketOffset + byPacketSize);
                            this._asyncservice.SendAsyncService(this._onlineDevice, fdtservice);
                            return false;
                        }
                    }
                    else if (sdoCommand == CANopenSDOCommands.SDOWRITERESPONSE && sdoService.uiPacketOffset + sdoService.byPacketSize < sdoService.uiCompleteDataSize)
                    {
                        sdoService.uiPacketOffset += sdoService.byPacketSize;
                        sdoService.byPacketSize = (byte)Math.Min(sdoService.uiCompleteDataSize - sdoService.uiPacketOffset, 255);
                        this._asyncservice.SendAsyncService(this._onlineDevice, fdtservice);
                        return false;
                    }
                    else if (sdoCommand == CANopenSDOCommands.SDOERROR)
                    {
                        sdoService.byData = packet;
                    }
                    // Callers tell the outcome by the command, which now holds the response.
                    sdoService.sdoCommand = sdoCommand;
                }
                if (fdtservice.FieldbusService is CANopenEmergencySubscribeService)
                {
                    CANopenEmergencyReadService emcyService = new CANopenEmergencyReadService();
                    emcyService.byServiceType = byServiceType;
                    emcyService.byNodeId = byNodeId;
                    emcyService.uiEmergencyErrorCode = reader.ReadUShort();
                    emcyService.byErrorRegister = reader.ReadByte();
                    emcyService.abyManufacturerSpecificErrorCode = reader.ReadBytes(5);
                    fdtservice.FieldbusService = emcyService;
                }
            }
            catch
            {
                // A malformed reply still ends the service, an SDO one as SDOERROR without code.
                if (sdoService != null)
                {
                    sdoService.sdoCommand = CANopenSDOCommands.SDOERROR;
                    sdoService.byData = new byte[0];
                }
            }
            return true;
        }
    }
}
