/*
 * Performs CoE SDO reads and writes on an EtherCAT slave as blocking calls over ETCServices. Each
 * call creates a new ETCServices for the master and slave address, adds it to _liPendingServices
 * and sends a CoE service with CoeWriter and CoeReader. It then pumps Windows Forms messages until
 * CoEServiceFinished removes that instance. Transfers longer than 255 bytes run as several
 * packets: CoeReader resends with an advanced offset and returns false until the last packet, so
 * the finish callback fires once. The outcome is read from the shared ETCCoERequestResponse, where
 * SDOERROR yields an abort code.
 */
using PELTELOR.ElreVia.DeviceEditorEthercat;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Ethercat
{
    [TypeGuid("{E46FD68B-89C8-4350-A7E7-383AC32264C5}")]
    [SystemInterface("PELTELOR.ElreVia.DeviceEditorEthercat.IEtherCATCoEServices")]
    public class EthercatService : IEtherCATCoEServices
    {
        /// <summary>
        /// Upper bound for one packet's data, so the size fits the single-byte packet size field;
        /// larger writes are split into packets of at most this many bytes.
        /// </summary>
        private const byte MAX_MODULAR_MAILBOX_MSG_SIZE = 255;

        /// <summary>
        /// ETCServices instances with a CoE service in flight; each blocking call waits until its
        /// own instance leaves this list.
        /// </summary>
        private System.Collections.Generic.List<IETCServices> _liPendingServices = new System.Collections.Generic.List<IETCServices>();
        #region CoE services


        /// <summary>
        /// Request payload is: command byte, spare byte, index, subindex, spare byte, complete data
        /// size, packet offset, then a packet size byte. A write also sends its slice of byData
        /// starting at uiPacketOffset; a read sends packet size 0 and no data.
        /// </summary>
        internal static void CoeWriter(Core.Online.IDataNodeWriter writer, IETCOnlineService etcService)
        {
            ETCCoERequestResponse coeservice = etcService.Service as ETCCoERequestResponse;

            if (coeservice != null)
            {
                writer.Write((byte)coeservice.bySDOCommand);
                writer.Write((byte)0); // spare
                writer.Write(coeservice.uiIndex);
                writer.Write(coeservice.bySubIndex);
                writer.Write((byte)0); // spare
                writer.Write(coeservice.uiCompleteDataSize);
                writer.Write(coeservice.uiPacketOffset);

                if (coeservice.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE)
                {
                    writer.Write(coeservice.byPacketSize); // transfer data size
                    if (coeservice.byPacketSize > 0)
                    {
                        byte[] buffer = new byte[coeservice.byPacketSize];
                        
                        // Copies byPacketSize bytes starting at uiPacketOffset, so offset plus
                        // packet size must not exceed byData.Length. CoeReader keeps this true by
                        // sizing each next packet from the remaining bytes.
                        System.Buffer.BlockCopy(coeservice.byData,
                                            (int)coeservice.uiPacketOffset,
                                            buffer,
                                            0,
                                            coeservice.byPacketSize);

                        writer.Write(buffer);
                    }
                }
                else
                {
                    writer.Write((byte)0); // read command - data size is 0
                }
            }
        }

        /// <summary>
        /// Parses one reply and returns true when the service is complete, or false after starting
        /// a resend for the next packet. The early returns skip the updates at the end, so resends
        /// keep the original command and total size. Any read failure turns the state into SDOERROR
        /// with empty data, which gives abort code 0.
        /// </summary>
        internal static bool CoeReader(Core.Online.IServiceTagReader reader, IETCOnlineService etcService)
        {
            ETCCoERequestResponse coeService = etcService.Service as ETCCoERequestResponse;

            try
            {
                if (coeService != null)
                {
                    ETCCoERequestResponse.ETCCoESDOCommands uiCommand = (ETCCoERequestResponse.ETCCoESDOCommands)reader.ReadByte();
                    byte spare = reader.ReadByte(); // spare

                    coeService.uiIndex = reader.ReadUShort();
                    coeService.bySubIndex = reader.ReadByte();

                    spare = reader.ReadByte(); // spare

                    // Reply header gives complete size, packet offset and packet size; the
                    // remaining bytes of the tag are the packet data.
                    uint uiCompleteSize = reader.ReadUShort();
                    ushort uiPacketOffset = reader.ReadUShort();
                    byte ucPacketSize = reader.ReadByte();
                    byte[] buffer = reader.ReadBytes();

                    if (uiCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOREADRESPONSE)
                    {
                        // The first packet (offset 0) allocates the full result buffer, and later
                        // packets copy into it at their offset. A packet that would run past the
                        // buffer is not copied.
                        if (uiPacketOffset == 0)
                        {
                            coeService.byData = new byte[uiCompleteSize];
                        }

                        // add data to buffer
                        if (coeService.byData.Length >= (uiPacketOffset + ucPacketSize))
                        {
                            System.Buffer.BlockCopy(buffer,
                                                0,
                                                coeService.byData,
                                                uiPacketOffset,
                                                ucPacketSize);
                        }

                        // Read example: a 600-byte object arrives as 255 bytes at 0, 255 at 255,
                        // then 90 at 510. After each of the first two, 600 is above offset plus
                        // size, so the request offset advances and a resend goes out. The third
                        // reply ends the read.
                        if (uiCompleteSize > (uiPacketOffset + ucPacketSize))
                        {
                            // resend with new offset if not finished
                            coeService.uiPacketOffset += ucPacketSize;
                            etcService.EtcService.SendAsyncService(etcService);
                            return false;
                        }
                    }

                    if (uiCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITERESPONSE)
                    {
                        // Write example with 600 bytes: the first packet is 255 at offset 0. Its
                        // reply moves the offset to 255 and the size to min(345, 255) = 255. The
                        // next reply moves the offset to 510 and the size to 90. After that reply
                        // 510 + 90 is not below 600, so the write is complete. Here
                        // uiNextPacketOffset holds the remaining byte count.
                        if ((coeService.uiPacketOffset + coeService.byPacketSize) < coeService.uiCompleteDataSize)
                        {
                            // data transfer is not finished

                            // resend with next size and offset
                            coeService.uiPacketOffset += coeService.byPacketSize;

                            ushort uiNextPacketOffset = (ushort)(coeService.uiCompleteDataSize - coeService.uiPacketOffset);
                            if (uiNextPacketOffset > MAX_MODULAR_MAILBOX_MSG_SIZE)
                            {
                                uiNextPacketOffset = MAX_MODULAR_MAILBOX_MSG_SIZE;
                            }

                            coeService.byPacketSize = (byte)uiNextPacketOffset;
                            etcService.EtcService.SendAsyncService(etcService);
                            return false;
                        }
                    }

                    if (uiCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR)
                    {
                        // An error reply's data goes into a fresh buffer sized by its complete
                        // size; the callers read its first four bytes as the abort code.
                        coeService.byData = new byte[uiCompleteSize];

                        // add data to buffer
                        if (coeService.byData.Length >= uiPacketOffset + ucPacketSize)
                        {
                            System.Buffer.BlockCopy(buffer,
                                                0,
                                                coeService.byData,
                                                uiPacketOffset,
                                                ucPacketSize);
                        }
                    }

                    // Reached on the final reply, an error, or a reply with any other command. The
                    // state then carries the reply's command and total size back to the waiting
                    // caller.
                    coeService.uiCompleteDataSize = (ushort)uiCompleteSize;
                    coeService.bySDOCommand = uiCommand;
                }
            }
            catch
            {
                coeService.uiCompleteDataSize = 0;
                coeService.byData = new byte[0];
                coeService.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR;
            }
            return true;
        }

        /// <summary>
        /// ETCServices raises this as the end callback. It removes etcservice.EtcService from the
        /// pending list, which ends the wait loop of the CoE call that added the same instance;
        /// only CoE services are removed.
        /// </summary>
        private void CoEServiceFinished(System.IAsyncResult result)
        {
            ETCOnlineService etcservice = result.AsyncState as ETCOnlineService;

            if (etcservice != null)
            {
                ETCCoERequestResponse coeService = etcservice.Service as ETCCoERequestResponse;
                if (coeService != null)
                {
                    _liPendingServices.Remove(etcservice.EtcService);
                }
            }
        }

        /// <summary>
        /// Gets the attribute AutoConfigAddress, if set the logicalAddress (autoconfigaddress) is used otherwise
        /// PhysicalAddress is returned
        /// </summary>
        private Core.Objects.IMetaObject GetSlaveData(IDeviceObject slaveDevice, out ushort usPhysicalSlaveAddress)
        {
            // Returns the master and sets the address when one can be determined. It returns null
            // when no master is found, no master connector has the auto config parameter, or no
            // slave connector holds a non-empty physical address.
            usPhysicalSlaveAddress = 0;

            Core.Objects.IMetaObject moMaster = ETCNotification.GetMaster(slaveDevice.MetaObject.ProjectHandle, slaveDevice.MetaObject.ObjectGuid);
            if (moMaster != null)
            {
                IDeviceObject doMaster = moMaster.Object as IDeviceObject;

                foreach (IConnector hostConnector in doMaster.Connectors)
                {
                    if (hostConnector.HostParameterSet.Contains((long)ETCConstants.ETC_AUTOCONFIG))
                    {
                        bool bUseAutoConfigAddresses = false;
                        DeviceObject.IParameter autoconfig = hostConnector.HostParameterSet.GetParameter((long)ETCConstants.ETC_AUTOCONFIG);

                        if (!string.IsNullOrEmpty(autoconfig.Value))
                        {
                            int iAutoConIndex = 0;
                            int.TryParse(autoconfig.Value, out iAutoConIndex);
                            // Bit 0 of the parameter selects auto config addresses, so "3" selects
                            // them and "2" does not. An unparsable value counts as 0, so the
                            // physical address is used.
                            bUseAutoConfigAddresses = ((iAutoConIndex & 0x01) != 0);
                        }

                        if (bUseAutoConfigAddresses)
                        {
                            // auto config is configured
                            usPhysicalSlaveAddress = (ushort)(ETCHelper.CalculateAutoAddress(slaveDevice.MetaObject.ObjectGuid, moMaster.ProjectHandle) + 1001);
                            return moMaster; // autoconfig address is configured you needed the master guid,
                        }

                        // autoconfig is not configured use physicalAddress
                        // search for physicalSlaveAddress
                        foreach (IConnector connector in slaveDevice.Connectors)
                        {
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_PHYSADRPARAADR))
                            {
                                string parameterValue = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_PHYSADRPARAADR).Value;
                                if (!string.IsNullOrEmpty(parameterValue))
                                {
                                    // The first non-empty physical address parameter wins. If it
                                    // is not a valid ushort, TryParse leaves the address at 0 and
                                    // the master is still returned.
                                    ushort.TryParse(parameterValue, out usPhysicalSlaveAddress);
                                    return moMaster;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves master and slave address from the device, then runs the address-based read. If
        /// they cannot be resolved, it returns false with null data and abort code 0.
        /// </summary>
        public bool CoE_SdoRead(IDeviceObject slaveDevice, ushort usIndex, byte bySubIndex, out byte[] byData, out uint uiAbortCode)
        {
            System.Diagnostics.Debug.Assert((slaveDevice != null));

            ushort usPhysialSlaveAddress = 0;

            Core.Objects.IMetaObject moMaster = GetSlaveData(slaveDevice, out usPhysialSlaveAddress);

            if(moMaster!=null)
                return CoE_SdoRead(moMaster.ObjectGuid, usPhysialSlaveAddress, usIndex, bySubIndex, out byData, out uiAbortCode);
            else 
            {
                byData = null;
                uiAbortCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Blocks until the reply chain ends and returns true with the read bytes, unless the final
        /// state is SDOERROR. In that case it returns false with empty data and the abort code, or
        /// 0 when the error data holds fewer than four bytes. If the send cannot start, it returns
        /// false at once.
        /// </summary>
        public bool CoE_SdoRead(System.Guid masterGuid, ushort usPhysicalSlaveAddress, ushort usIndex, byte bySubIndex, out byte[] byData, out uint uiAbortCode)
        {
            bool bSucess = false;

            uiAbortCode = 0;
            byData = new byte[0];

            ETCServices etcservice = new ETCServices();
            etcservice.MasterGuid = masterGuid;
            etcservice.SlaveAddress = usPhysicalSlaveAddress;
            ETCCoERequestResponse ETCState = new ETCCoERequestResponse();
            ETCState.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
            ETCState.uiIndex = usIndex;
            ETCState.bySubIndex = bySubIndex;

            // Added before sending because a synchronously completed reply can make
            // CoEServiceFinished remove it before SendETCService returns; a failed send removes it
            // again.
            _liPendingServices.Add(etcservice);
            if (!etcservice.SendETCService(ETCOnlineServiceType.CoEState,
                                                 ETCState,
                                                 new EtcWriterCallback(CoeWriter),
                                                 new EtcReaderCallback(CoeReader), CoEServiceFinished))
            {
                _liPendingServices.Remove(etcservice);
                return false;
            }

            // DoEvents keeps the message loop running while waiting, which the Windows Forms
            // resend timer in ETCServices needs in order to fire. Other UI events can also run
            // inside this loop.
            do
            {
                System.Windows.Forms.Application.DoEvents();
            }
            while (_liPendingServices.Contains(etcservice));

            if (ETCState.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR)
            {
                if (ETCState.byData != null && ETCState.byData.Length >= 4)
                    uiAbortCode = System.BitConverter.ToUInt32(ETCState.byData, 0);
            }
            else
            {
                byData = ETCState.byData;
                bSucess = true;
            }
            // Releases the connection this ETCServices took, after the result has been read.
            etcservice.CloseService();
            return bSucess;
        }

        /// <summary>
        /// Resolves the address the same way as the read overload; if that fails, it returns false
        /// with abort code 0.
        /// </summary>
        public bool CoE_SdoWrite(IDeviceObject slaveDevice, ushort usIndex, byte bySubIndex, byte[] byData, out uint uiAbortCode)
        {
            System.Diagnostics.Debug.Assert((slaveDevice != null));

            ushort usPhysialSlaveAddress = 0;

            Core.Objects.IMetaObject moMaster = GetSlaveData(slaveDevice, out usPhysialSlaveAddress);
            if (moMaster != null)
                return CoE_SdoWrite(moMaster.ObjectGuid, usPhysialSlaveAddress, usIndex, bySubIndex, byData, out uiAbortCode);
            else
            {
                uiAbortCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Writes byData in packets of at most 255 bytes and returns true unless the final state is
        /// SDOERROR. On SDOERROR, uiAbortCode gets the first four bytes of the error data when
        /// present. byData must be non-null and at most 65535 bytes long, since its length is
        /// stored as a ushort.
        /// </summary>
        public bool CoE_SdoWrite(System.Guid masterGuid, ushort usPhysicalSlaveAddress, ushort usIndex, byte bySubIndex, byte[] byData, out uint uiAbortCode)
        {
            bool bSucess = false;
            uiAbortCode = 0;

            ETCServices etcservice = new ETCServices();
            etcservice.MasterGuid = masterGuid;
            etcservice.SlaveAddress = usPhysicalSlaveAddress;

            ETCCoERequestResponse ETCState = new ETCCoERequestResponse();
            ETCState.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE;
            ETCState.uiIndex = usIndex;
            ETCState.bySubIndex = bySubIndex;

            ETCState.uiCompleteDataSize = (ushort)byData.Length;
            // The first packet is the whole array when it fits in 255 bytes, otherwise 255 bytes;
            // an empty array sends one packet of size 0.
            ETCState.byPacketSize = (byData.Length > MAX_MODULAR_MAILBOX_MSG_SIZE) ?
                                    MAX_MODULAR_MAILBOX_MSG_SIZE :
                                    (byte)byData.Length;
            ETCState.uiPacketOffset = 0;
            ETCState.byData = byData;

            _liPendingServices.Add(etcservice);
            if (!etcservice.SendETCService(ETCOnlineServiceType.CoEState,
                                                 ETCState,
                                                 new EtcWriterCallback(CoeWriter),
                                                 new EtcReaderCallback(CoeReader), CoEServiceFinished))
            {
                _liPendingServices.Remove(etcservice);
                return false;
            }

            do
            {
                System.Windows.Forms.Application.DoEvents();
            }
            while (_liPendingServices.Contains(etcservice));

            if (ETCState.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR)
            {
                if (ETCState.byData != null && ETCState.byData.Length >= 4)
                    uiAbortCode = System.BitConverter.ToUInt32(ETCState.byData, 0);
            }
            else
            {
                bSucess = true;
            }
            etcservice.CloseService();
            return bSucess;
        }
        #endregion CoE services
    }
}
