/*
 * Runs read and write requests against a safety slave device through an IETCServices channel, to
 * download and start a generated safety project, delete it, upload its object data and maintain
 * its user list. Two Windows Forms timers tick every 50 ms and drive step-based state machines,
 * DownloadProcess and UploadProcess, which send one request per sending step through the shared
 * coeCommand object. CoeWriter serialises each request, CoeReader parses each response and resends
 * for further segments, and CoEServiceFinished advances _uiStep or flags an error. When a machine
 * ends, FinishDownload or FinishUpload stops its timer and FinishProcess calls the current
 * _FinishedCallback, which lets flows chain login, dialog, download and reread stages. The host
 * control stays disabled while a flow runs and is re-enabled when the caller's own callback is
 * reached or an error occurs.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;
using PELTELOR.ElreVia.DeviceEditorEthercat;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EL6900Project
    {
        /// <summary>
        /// Carries every request of both state machines; each finish method closes it again.
        /// </summary>
        IETCServices _services;
        /// <summary>
        /// Disabled by Control(false) while a flow runs so the user cannot start a second one.
        /// </summary>
        System.Windows.Forms.Control _control;

        /// <summary>
        /// Called by FinishProcess when a state machine ends at step 100 without error; flows
        /// reassign it to chain their next stage, so its value at the end decides what runs next.
        /// </summary>
        AsyncCallback _FinishedCallback;
        /// <summary>
        /// Position in whichever state machine is running. Most sending steps move to the following
        /// odd step, where the machine waits until CoEServiceFinished advances it. 100 means
        /// finished, 12 is entered after an SDO error, and 200 marks a cancelled project start,
        /// which no case handles.
        /// </summary>
        uint _uiStep;
        /// <summary>
        /// Counts timer ticks since the last request was sent; above 100 ticks, about five seconds
        /// at the 50 ms interval, the running machine fails.
        /// </summary>
        uint _uiTimeout;
        /// <summary>
        /// Index into _liDownData of the record written at step 14; StartProject does not reset it,
        /// so the second pass resumes at the record where the first pass stopped.
        /// </summary>
        uint _uiTransmitCount;

        /// <summary>
        /// Written into the login data at offset 36 by FillLoginData.
        /// </summary>
        byte _byUserIndex;
        /// <summary>
        /// Read from bytes 58 and 59 of the index 0x2000 subindex 0 response and written back
        /// increased by one.
        /// </summary>
        ushort _usVersionControl;
        /// <summary>
        /// Written into byte 1 of the index 0x2000 subindex 0 record when a project is started.
        /// </summary>
        byte _byNumberOfCRCRestore;
        /// <summary>
        /// False during the first download pass, which stops at the index 0x2000 subindex 0 record;
        /// StartProject sets it so the second pass writes that record with login data, version,
        /// timestamp and CRC.
        /// </summary>
        bool _bStart;
        
        /// <summary>
        /// Both timers raise Tick on the UI thread, so ticks never run while a method on that
        /// thread is still executing.
        /// </summary>
        System.Windows.Forms.Timer _DownloadTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer _UploadTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Single request object shared by both machines and every step; CoeReader stores the
        /// response in it, so after completion its byData, bySDOCommand and uiCompleteDataSize
        /// describe the last answer.
        /// </summary>
        ETCCoERequestResponse coeCommand = new ETCCoERequestResponse();
        /// <summary>
        /// Records written one after another at step 14, in list order.
        /// </summary>
        List<TwinCATSafetyData> _liDownData = new List<TwinCATSafetyData>();
        /// <summary>
        /// Decides where the download machine stops: after the status check, after the close
        /// command, or after all records are written.
        /// </summary>
        LoginEnum _LoginAction;
        /// <summary>
        /// Records collected by the upload machine; FinishProcess passes them to the finished
        /// callback wrapped in a HistoryAsyncHandler.
        /// </summary>
        List<TwinCATSafetyData> _liUpData = new List<TwinCATSafetyData>();
        /// <summary>
        /// Once set, the next tick finishes the running machine, and FinishProcess then skips
        /// _FinishedCallback and re-enables the control.
        /// </summary>
        bool _bError;
        /// <summary>
        /// Highest subindex of the current index, taken from byte 0 of its subindex 0 response.
        /// </summary>
        byte _byMaxSubIndex;
        byte _bySubIndex;
        /// <summary>
        /// Position in _liIndexToRead of the index currently being uploaded.
        /// </summary>
        byte _byReadIndex;
        /// <summary>
        /// Used as the login user until a caller or a login dialog supplies another one.
        /// </summary>
        string _stUser = EtherCATSafetyParameterPage.stAdmin;
        /// <summary>
        /// Parses to serial number 0 in FillLoginData until a login dialog supplies another value.
        /// </summary>
        string _stSerialNumber = "0";
        string _stPassword = String.Empty;
        PELTELOR.ElreVia.DeviceObject.IDeviceObject _device;
        PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame _frame;
        int _nConnectorID;
        /// <summary>
        /// Passed to Crc16Ccitt for every checksum; stays 1 until a caller supplies an address.
        /// </summary>
        ushort _usEL6900FSoEAddress = 1;
        /// <summary>
        /// Written into bytes 10 and 11 of the project record when a project is started.
        /// </summary>
        ushort _usUserVersion = 1;
        /// <summary>
        /// The caller's own callback; FinishProcess re-enables the control only when
        /// _FinishedCallback equals it or when an error occurred.
        /// </summary>
        AsyncCallback _UserCallback;
        /// <summary>
        /// Holds one less than the caller's value; the record removed is the one at subindex
        /// _byIndexToDelete + 2.
        /// </summary>
        byte _byIndexToDelete;
        /// <summary>
        /// The record rewritten by ChangePasswordLoginFinished is at subindex
        /// _byIndexPasswordToChange + 1.
        /// </summary>
        byte _byIndexPasswordToChange;
        /// <summary>
        /// Indices uploaded in list order; the upload machine expects at least one entry.
        /// </summary>
        List<uint> _liIndexToRead = new List<uint>();

        /// <summary>
        /// Picks the request channel before anything else, because every later flow sends through
        /// _services.
        /// </summary>
        public EL6900Project(System.Windows.Forms.Control control, Guid guidEL69xx, PELTELOR.ElreVia.DeviceObject.IDeviceObject hostDevice)
        {
            _control = control;
            try
            {
                // A custom service class named in the online settings of the host device takes
                // precedence; a null result falls back to the standard ETCServices.
                object customClass = OnlineSettings.CreateCustomClassInstance(OnlineSettings.ETC_SERVICE, hostDevice);
                if (customClass != null)
                {
                    _services = customClass as IETCServices;
                }
                else
                {
                    // no custom service specified --> use standard service
                    _services = new ETCServices();
                }
            }
            catch (OnlineSettingsException ex)
            {
                // there was an error --> use standard service
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error("Created standard etc service because of error in device description '" + ex.m_dev.DeviceInfo.Name + "':\n" + ex.Message);
                _services = new ETCServices();
            }

            // Set after the choice so that either kind of service receives the GUID passed in.
            _services.SlaveGuid = guidEL69xx;
        }

        public IETCServices Services
        {
            get { return _services; }
        }

        /// <summary>
        /// Serialises a request in the order command, a zero byte, index, subindex, a zero byte,
        /// complete size and 16-bit packet offset, followed by the packet size and packet bytes for
        /// writes, or by a single zero byte for every other command. Field widths follow the types
        /// of the service fields.
        /// </summary>
        private void CoeWriter(PELTELOR.ElreVia.Core.Online.IDataNodeWriter writer, PELTELOR.ElreVia.DeviceEditorEthercat.IETCOnlineService etcService)
        {
            ETCCoERequestResponse service = etcService.Service as ETCCoERequestResponse;
            if (service != null && writer != null)
            {
                writer.Write((byte)service.bySDOCommand);
                writer.Write((byte)0);
                writer.Write(service.uiIndex);
                writer.Write(service.bySubIndex);
                writer.Write((byte)0);
                writer.Write(service.uiCompleteDataSize);
                writer.Write((ushort)service.uiPacketOffset);
                // Only writes carry payload, and the slice starts at uiPacketOffset, so each
                // segment sends the next part; a 300-byte buffer with offset 255 and packet size
                // 45 sends bytes 255 to 299.
                if (service.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE)
                {
                    writer.Write(service.byPacketSize);
                    if (service.byPacketSize > 0)
                    {
                        Byte[] byTemp = new Byte[service.byPacketSize];
                        Buffer.BlockCopy(service.byData, (int)service.uiPacketOffset, byTemp, 0, service.byPacketSize);
                        writer.Write(byTemp);
                    }
                }
                else
                {
                    // Requests other than writes announce an empty payload.
                    writer.Write((byte)0);
                }
            }
        }

        /// <summary>
        /// Returns false after it has resent the service to move a segmented transfer on, and true
        /// once the exchange is complete. On completion it stores the final size and command in the
        /// service, so CoEServiceFinished and the upload machine can tell success from error.
        /// </summary>
        private bool CoeReader(PELTELOR.ElreVia.Core.Online.IServiceTagReader reader, PELTELOR.ElreVia.DeviceEditorEthercat.IETCOnlineService etcService)
        {
            ETCCoERequestResponse service = etcService.Service as ETCCoERequestResponse;
            try
            {
                if (service != null)
                {
                    // The response header has the same positions as the request written by
                    // CoeWriter, with the abort index in the second zero slot.
                    ETCCoERequestResponse.ETCCoESDOCommands mbxType = (ETCCoERequestResponse.ETCCoESDOCommands)reader.ReadByte();
                    reader.ReadByte();//Reserved
                    service.uiIndex = reader.ReadUShort();
                    service.bySubIndex = reader.ReadByte();
                    reader.ReadByte();//AbortIndex
                    ushort usCompleteDataSize = reader.ReadUShort();
                    ushort usPacketOffset = reader.ReadUShort();
                    byte bySinglePacketSize = reader.ReadByte();
                    byte[] byData = reader.ReadBytes();
                    if (mbxType == ETCCoERequestResponse.ETCCoESDOCommands.SDOREADRESPONSE)
                    {
                        // A segment at offset 0 allocates a fresh buffer sized to the complete
                        // length, so every new read gets its own array and later segments fill it.
                        if (usPacketOffset == 0)
                            service.byData = new Byte[usCompleteDataSize];
                        // A segment that would run past the buffer is not copied.
                        if (service.byData.Length >= (usPacketOffset + bySinglePacketSize))
                            Buffer.BlockCopy(byData, 0, service.byData, usPacketOffset, bySinglePacketSize);
                        // With a complete size of 300 and a first segment of 255 bytes at offset
                        // 0, 300 > 255, so the offset becomes 255 and the request goes out again;
                        // the next 45-byte segment reaches 300 and ends the read.
                        if (usCompleteDataSize > (usPacketOffset + bySinglePacketSize))
                        {
                            service.uiPacketOffset += bySinglePacketSize;
                            _services.SendAsyncService(etcService);
                            return false;
                        }
                    }
                    // A segmented write continues while data remains: for 300 bytes sent in a
                    // first packet of 255, 255 < 300, so the offset becomes 255 and the next
                    // packet is 45 bytes; after that response 300 is not below 300 and the write
                    // is complete.
                    if (mbxType == ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITERESPONSE &&
                        (service.uiPacketOffset + service.byPacketSize) < service.uiCompleteDataSize)
                    {
                        service.uiPacketOffset += service.byPacketSize;
                        ushort us = (ushort)(service.uiCompleteDataSize - service.uiPacketOffset);
                        // The packet size is a single byte, so each segment is capped at 255
                        // bytes.
                        if (us > 255)us= 255;
                        service.byPacketSize =(byte)us;
                        _services.SendAsyncService(etcService);
                        return false;
                    }
                    if (mbxType == ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR)
                    {
                        // Error responses replace byData with the error payload carried in the
                        // response.
                        service.byData = new Byte[usCompleteDataSize];
                        if (service.byData.Length >= (usPacketOffset + bySinglePacketSize))
                            Buffer.BlockCopy(byData, 0, service.byData, usPacketOffset, bySinglePacketSize);
                    }
                    // These two values are what later code checks to tell a completed exchange
                    // from an error.
                    service.uiCompleteDataSize = usCompleteDataSize;
                    service.bySDOCommand = mbxType;
                }
            }
            catch
            {
                // Any failure while parsing is reported as an SDO error without data.
                service.uiCompleteDataSize = 0;
                service.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR;
            }
            return true;
        }

        /// <summary>
        /// Completion handler for every request of both machines. A read or write response moves
        /// the waiting odd step on to the next step, and the status read at index 0xFA00 subindex 3
        /// is evaluated for the login result.
        /// </summary>
        private void CoEServiceFinished(System.IAsyncResult result)
        {
            IETCOnlineService etcService = (result != null) ? result.AsyncState as IETCOnlineService : null;
            bool bCommErr = false;
            // No result or no service state counts as a communication failure, which finishes the
            // download with an error.
            if (etcService == null)
                bCommErr = true;
            if (etcService != null)
            {
                ETCCoERequestResponse service = etcService.Service as ETCCoERequestResponse;
                if (service != null)
                {
                    if (service.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOREADRESPONSE)
                    {
                        // A read response moves, for example, step 1 on to step 2.
                        _uiStep++;
                        // The version counter sits at bytes 58 and 59 of this record, read in the
                        // machine byte order used by BitConverter.
                        if ((service.uiIndex == 0x2000) && (service.bySubIndex == 0))
                            _usVersionControl = BitConverter.ToUInt16(service.byData, 58);
                        // Byte 44 of the status record is a result code. Zero means the login was
                        // accepted; any other value sets the error flag and step 100 so the
                        // machine finishes, and the known codes each log their own message.
                        if ((service.uiIndex == 0xFA00) && (service.bySubIndex == 3))
                        {
                            if (service.byData[44] != 0)
                            {
                                _bError = true;
                                _uiStep = 100;
                            }
                            switch (service.byData[44])
                            {
                                case 0:
                                    // A LoginOnly flow ends right after a successful status check.
                                    if (_LoginAction == LoginEnum.LoginOnly)
                                        _uiStep = 100;
                                    break;
                                // The message key is built from byte 0 of the record being sent
                                // and byte 46 in hexadecimal; values 3 and 0x1A give
                                // "ErrorFB_3_0x1A". A key without a resource logs the generic
                                // message.
                                case 18:
                                    Byte by1 = _liDownData[(int)_uiTransmitCount].byData[0];
                                    Byte by2 = service.byData[46];
                                    string strError = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Safety.SafetyStrings), "ErrorFB_" + by1.ToString() + "_0x" + by2.ToString("X"));
                                    if (strError != null)
                                        PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(String.Format(Safety.SafetyStrings.ErrorDownload, strError));
                                    else
                                        PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorFBUnknown);
                                    break;
                                case 1:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorWrongPassword);
                                    break;
                                case 2:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorWrongUser);
                                    break;
                                case 3:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorCRC);
                                    break;
                                case 5:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorWrongSerialNumber);
                                    break;
                                case 6:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorLoginWatchdog);
                                    break;
                                case 7:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorNoAccess);
                                    break;
                                case 8:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorVersionControl);
                                    break;
                                case 20:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorEnableData);
                                    break;
                                case 16:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorOutputMapping);
                                    break;
                                case 17:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorGroupData);
                                    break;
                                case 19:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorConnectionData);
                                    break;
                                case 22:
                                    // Code 22 selects one of three messages by byte 45; other
                                    // values of that byte log nothing.
                                    switch (service.byData[45])
                                    {
                                        case 1:
                                            PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorProcessDataInput);
                                            break;
                                        case 2:
                                            PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorProcessDataOutput);
                                            break;
                                        case 3:
                                            PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorProcessDataLength);
                                            break;
                                    }
                                    break;
                                case 21:
                                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorInconsistentData);
                                    break;
                                // These codes log no message, but the error flag and step 100 are
                                // already set above.
                                case 4:
                                case 9:
                                case 10:
                                case 11:
                                case 12:
                                case 13:
                                case 14:
                                case 15:
                                case 255:
                                default:
                                    break; ;
                            }
                        }
                    }
                    // A write response moves the waiting odd step on to the next step, for example
                    // 5 to 6.
                    if (service.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITERESPONSE)
                        _uiStep++;
                    if (service.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOERROR)
                    {
                        // An error on any request other than the status read jumps to step 12,
                        // which reads the status in the download machine and skips the failed
                        // subindex in the upload machine. An error on the status read leaves the
                        // step unchanged, so the machine waits until the timeout.
                        if ((service.uiIndex != 0xFA00) || (service.bySubIndex != 3))
                            _uiStep = 12;
                    }
                }
            }
            // The step is reset to 0 only after FinishDownload has run FinishProcess with the
            // error flag set.
            if (bCommErr)
            {
                _bError = true;
                FinishDownload();
                _uiStep = 0;
            }
        }

        /// <summary>
        /// Writes the login fields from byStartIndex: the user name in bytes +0 to +15, the
        /// password digest in +16 to +31, the serial number in +32 to +35 and the user index in
        /// +36. The buffer must reach byStartIndex + 36; it is called with 4 for login commands and
        /// 20 for project records.
        /// </summary>
        void FillLoginData(Byte[] byData, Byte byStartIndex)
        {
            //Username to 16 Byte
            Char[] cData = _stUser.Substring(0, (_stUser.Length < 16 ? _stUser.Length : 16)).ToCharArray();
            for (int i = 0; i < cData.Length; i++)
            {
                // Each character is cast to a byte, keeping only its low 8 bits; longer names are
                // cut at 16 characters, and shorter ones leave the remaining bytes untouched.
                byData[byStartIndex + i] = (byte)cData[i];
            }
            //Encode password 
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            // The 16-byte MD5 digest of the password is sent, not the password itself.
            Byte[] encodedData = System.Text.Encoding.Default.GetBytes(_stPassword);
            Byte[] encrypted = md5Hasher.ComputeHash(encodedData);
            for (int i = 0; i < encrypted.Length; i++)
            {
                byData[byStartIndex + 16 + i] = encrypted[i];
            }
            //Serialnumber to 4 Byte
            uint uiSerial;
            // The serial number goes low byte first, so 305419896 (0x12345678) becomes 78 56 34
            // 12. A value that does not parse leaves these bytes as they were, which is zero in a
            // new buffer.
            if (UInt32.TryParse(_stSerialNumber, out uiSerial))
            {
                byData[byStartIndex + 32] = (byte)(uiSerial & 0x000000ff);
                byData[byStartIndex + 33] = (byte)((uiSerial & 0x0000ff00) >> 8);
                byData[byStartIndex + 34] = (byte)((uiSerial & 0x00ff0000) >> 16);
                byData[byStartIndex + 35] = (byte)((uiSerial & 0xff000000) >> 24);

            }
            byData[byStartIndex + 36] = _byUserIndex;
        }

        /// <summary>
        /// Computes the checksum over all bytes except the last two and stores it in them, with the
        /// first returned byte in the last position. It must run after every other field is set,
        /// because any later change makes the stored checksum stale.
        /// </summary>
        void FillCRC(Byte[] byData)
        {
            Crc16Ccitt crc16ccitt = new Crc16Ccitt(_usEL6900FSoEAddress);
            byte[] crc = crc16ccitt.ComputeChecksumBytes(byData, (ushort)(byData.Length - 2));
            byData[byData.Length - 1] = crc[0];
            byData[byData.Length - 2] = crc[1];
        }

        /// <summary>
        /// Runs one step of the download per tick. Step 0 reads index 0x100A, step 2 reads 0x2000
        /// for the version counter, step 4 writes the login command to 0xFA00 subindex 1, and step
        /// 6 reads the status at 0xFA00 subindex 3. Step 8 writes the project record with an
        /// increased version, step 10 repeats the login or sends the close command, step 12 reads
        /// the status again, step 14 writes the next record and step 16 loops or finishes.
        /// </summary>
        private void DownloadProcess(object sender, EventArgs e)
        {
            // Every tick counts towards the timeout, and every sending step resets the count.
            _uiTimeout++;
            try
            {
                switch (_uiStep)
                {
                    case 0:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                        coeCommand.uiIndex = (ushort)0x100A;
                        coeCommand.bySubIndex = 0;
                        // A refused send sets the error flag, and the checks after the switch
                        // finish the download in the same tick.
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    // CoEServiceFinished takes the version counter from this reply.
                    case 2:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                        coeCommand.uiIndex = (ushort)0x2000;
                        coeCommand.bySubIndex = 0;
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    case 4:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE;
                        coeCommand.uiIndex = (ushort)0xFA00;
                        coeCommand.bySubIndex = 1;
                        coeCommand.uiCompleteDataSize = 64;
                        coeCommand.byPacketSize = 64;
                        coeCommand.uiPacketOffset = 0;
                        // A fresh buffer keeps the previous response from being sent back as
                        // payload.
                        Byte[] byData = new Byte[64];
                        coeCommand.byData = byData;
                        //Command to 1Byte
                        byData[0] = (byte)1;
                        // The login fields occupy bytes 4 to 40 after the command byte.
                        FillLoginData(byData, 4);
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    case 6:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                        coeCommand.uiIndex = (ushort)0xFA00;
                        coeCommand.bySubIndex = 3;
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    // Reached only when the status check at step 7 returned zero and the action is
                    // not LoginOnly.
                    case 8:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE;
                        coeCommand.uiIndex = (ushort)0x2000;
                        coeCommand.bySubIndex = 0;
                        coeCommand.uiCompleteDataSize = 64;
                        coeCommand.byPacketSize = 64;
                        coeCommand.uiPacketOffset = 0;
                        byData = new Byte[64];
                        coeCommand.byData = byData;

                        // In this record the login data fills bytes 20 to 56, the version bytes 58
                        // and 59, and the checksum bytes 62 and 63.
                        FillLoginData(byData, 20);
                        // The counter plus one is truncated to 16 bits: 41 becomes 42 (bytes 2A
                        // 00), and 0xFFFF wraps to 0.
                        byte[] newVersionControl = BitConverter.GetBytes((Int16)(_usVersionControl + 1));
                        newVersionControl.CopyTo(byData, 58);
                        FillCRC(byData);
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    case 10:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE;
                        coeCommand.uiIndex = (ushort)0xFA00;
                        coeCommand.bySubIndex = 1;
                        coeCommand.uiCompleteDataSize = 64;
                        coeCommand.byPacketSize = 64;
                        coeCommand.uiPacketOffset = 0;
                        byData = new Byte[64];
                        coeCommand.byData = byData;
                        // The command is repeated after the project record has been written, so
                        // the device gets a fresh login or close before the status read at step
                        // 12.
                        if (_LoginAction == LoginEnum.DeleteProject)
                            byData[0] = (byte)2; //Close Nachricht
                        else
                            byData[0] = (byte)1; //Login Nachricht
                        FillLoginData(byData, 4);
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    case 12:
                        _uiTimeout = 0;
                        _uiStep++;
                        coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                        coeCommand.uiIndex = (ushort)0xFA00;
                        coeCommand.bySubIndex = 3;
                        if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                            _bError = true;
                        break;
                    case 14:
                        // A project deletion ends after the status read; no records from
                        // _liDownData are written.
                        if (_LoginAction == LoginEnum.DeleteProject)
                        {
                            FinishDownload();
                            _uiStep = 100;
                        }
                        else
                        {
                            _uiTimeout = 0;
                            _uiStep++;
                            coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOWRITE;
                            coeCommand.uiIndex = (ushort)_liDownData[(int)_uiTransmitCount].usIndex;
                            coeCommand.bySubIndex = _liDownData[(int)_uiTransmitCount].bySubIndex;
                            coeCommand.byData = _liDownData[(int)_uiTransmitCount].byData;
                            coeCommand.uiCompleteDataSize = (ushort)coeCommand.byData.Length;
                            // The first segment is at most 255 bytes, and CoeReader sends the
                            // rest; the 128-byte and 64-byte records loaded by StartDownload each
                            // fit in one packet.
                            coeCommand.byPacketSize = (coeCommand.byData.Length < 255) ? (byte)coeCommand.byData.Length : (byte)255;
                            coeCommand.uiPacketOffset = 0;

                            // The index 0x2000 subindex 0 record is handled apart from the others.
                            if (coeCommand.uiIndex == 0x2000 && coeCommand.bySubIndex == 0)
                            {
                                // The first pass ends here at step 100, so FinishProcess calls
                                // ProjectDownloaded, which asks to start the project;
                                // _uiTransmitCount still points at this record.
                                if (!_bStart)
                                {
                                    _uiStep = 100;
                                    FinishDownload();
                                    break;
                                }
                                FillLoginData(coeCommand.byData, 20);

                                // In the second pass the record receives the restore count in byte
                                // 1, the user version in bytes 10 and 11, the timestamp in bytes
                                // 12 to 15, the login data from byte 20 and the increased version
                                // in bytes 58 and 59, with the checksum computed last.
                                coeCommand.byData[1] = _byNumberOfCRCRestore;
                                newVersionControl = BitConverter.GetBytes((Int16)(_usVersionControl + 1));
                                newVersionControl.CopyTo(coeCommand.byData, 58);
                                byte[] userVersion = BitConverter.GetBytes(_usUserVersion);
                                userVersion.CopyTo(coeCommand.byData, 10);
                                //unix timestamp - convert it to seconds
                                System.DateTime dtBase = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
                                // Seconds since 1970 are taken from the local clock and truncated;
                                // a span of 1000.7 s is written as 1000 in four bytes.
                                System.TimeSpan ts = System.DateTime.Now - dtBase;

                                byte[] bargs = BitConverter.GetBytes((uint)(Math.Floor(ts.TotalSeconds)));
                                
                                bargs.CopyTo(coeCommand.byData, 12);
                                FillCRC(coeCommand.byData);
                            }
                            if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                                _bError = true;
                        }
                        break;
                    case 16:
                        // Runs after the write response: with three records, the count goes 0 to 1
                        // and then 1 to 2, each time sending the machine back to step 14, and at
                        // count 2 (Count - 1) the download finishes.
                        if (_uiTransmitCount < _liDownData.Count - 1)
                        {
                            _uiStep -= 2;
                            _uiTransmitCount++;
                        }
                        else
                        {
                            _uiStep = 100;
                            FinishDownload();
                        }
                        break;
                    // Also reached when CoEServiceFinished sets step 100 after the status check.
                    case 100:
                        FinishDownload();
                        break;
                }
            }
            catch
            { }

            // A timeout while waiting for the login write response at step 5 is not fatal: the
            // machine moves on to the status read with a fresh count, which also avoids the
            // general timeout below.
            if ((_uiTimeout > 100) && (_uiStep == 5))
            {
                _uiStep++;
                _uiTimeout = 0;
            }
            // Any other wait longer than 100 ticks fails the download.
            if (_uiTimeout > 100)
                _bError = true;
            if (_bError)
                FinishDownload();

            // The timeout message is logged after the machine has been finished.
            if (_uiTimeout > 100)
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorTimeout);
        }

        /// <summary>
        /// Ends a flow or a stage of a chain; called by both finish methods and after cancelled
        /// dialogs.
        /// </summary>
        private void FinishProcess()
        {
            // Intermediate callbacks of a chain keep the control disabled for their next stage, so
            // it is re-enabled only when the caller's own callback is the one to run or the flow
            // failed.
            if (_FinishedCallback == _UserCallback || _bError == true)
                Control(true);
            // The callback runs only on a clean finish at step 100 and receives the uploaded
            // records.
            if ((_uiStep == 100)&& !_bError &&(_FinishedCallback != null))
            {
                HistoryAsyncHandler New = new HistoryAsyncHandler(_liUpData);
                _FinishedCallback(New);
            }
        }

        /// <summary>
        /// Clearing the callback first keeps FinishProcess from starting a next stage; afterwards
        /// both timers are stopped.
        /// </summary>
        public void CloseService()
        {
            _FinishedCallback = null;
            FinishDownload();
            FinishUpload();
            _services.CloseService();
        }

        /// <summary>
        /// The timer is stopped and its handler removed before FinishProcess, because the finished
        /// callback may call StartDownloadProcess again; removing the handler afterwards would
        /// remove the new subscription.
        /// </summary>
        private void FinishDownload()
        {
            _DownloadTimer.Stop();
            _DownloadTimer.Tick -= new EventHandler(DownloadProcess);
            _services.CloseService();
            FinishProcess();
        }

        /// <summary>
        /// Starts the second download pass after asking for the login data again.
        /// </summary>
        private void StartProject()
        {
            Safety.LoginForm form = new Safety.LoginForm(Safety.SafetyStrings.FormStartProject);
            form.SetFormData(_stUser, string.Empty, _stSerialNumber, true);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {  
                form.GetFormData(out _stUser, out _stPassword, out _stSerialNumber);
                _bStart = true;
                // Resumes at the login step with _uiTransmitCount unchanged, so step 14 writes the
                // project record and then the remaining records.
                _uiStep = 4;
                _uiTimeout = 0;

                // Setting both callbacks to the same method makes FinishProcess re-enable the
                // control and call ProjectStarted.
                _FinishedCallback = ProjectStarted;
                _UserCallback = ProjectStarted;
                
                StartDownloadProcess();
            }
            else
            {
                _bError = true;
                FinishProcess();
                // Step 200 matches no case in either state machine.
                _uiStep = 200;
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Information(Safety.SafetyStrings.DownloadCanceled);
            }
        }

        /// <summary>
        /// Searches depth first, children before the object itself, and returns the first
        /// application object found in the subtree, or null when there is none. A device whose
        /// child is an application returns that child before the device itself is checked.
        /// </summary>
        internal static PELTELOR.ElreVia.Core.Objects.IMetaObject FindSafetyApplication(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos)
        {
            foreach (Guid g in mos.SubObjectGuids)
            {
                PELTELOR.ElreVia.Core.Objects.IMetaObjectStub SubReadOnlyObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, g);
                PELTELOR.ElreVia.Core.Objects.IMetaObject returnObject = FindSafetyApplication(SubReadOnlyObject);
                if (returnObject != null)
                    return returnObject;
            }

            if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
                return PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);

            return null;
        }

        /// <summary>
        /// Uploads every subindex of each index in _liIndexToRead. Step 0 reads subindex 0, step 2
        /// takes the subindex count from its byte 0, step 3 reads the next subindex, step 5 stores
        /// it and step 6 moves to the next index.
        /// </summary>
        private void UploadProcess(object sender, EventArgs e)
        {
            _uiTimeout++;
            switch (_uiStep)
            {
                case 0:
                    _byMaxSubIndex = 0;
                    _bySubIndex = 0;
                    _uiTimeout = 0;
                    _uiStep++;
                    coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                    coeCommand.uiIndex = (ushort)_liIndexToRead[_byReadIndex];
                    coeCommand.bySubIndex = 0;
                    if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                        _bError = true;
                    break;
                case 2:
                    // Step 2 is reached when CoEServiceFinished accepts the read response at step
                    // 1; a response of any other kind leaves the machine waiting here until the
                    // timeout.
                    if (coeCommand.bySDOCommand == ETCCoERequestResponse.ETCCoESDOCommands.SDOREADRESPONSE)
                    {
                        _byMaxSubIndex = coeCommand.byData[0];
                        // A count of zero skips straight to the next index.
                        if (_byMaxSubIndex > 0)
                            _uiStep++;
                        else
                            _uiStep = 6;
                    }
                    break;
                case 3:
                    _uiTimeout = 0;
                    _uiStep++;
                    _bySubIndex++;
                    coeCommand.bySDOCommand = ETCCoERequestResponse.ETCCoESDOCommands.SDOREAD;
                    coeCommand.uiIndex = (ushort)_liIndexToRead[_byReadIndex];
                    coeCommand.bySubIndex = _bySubIndex;
                    // Read requests carry no size.
                    coeCommand.uiCompleteDataSize = 0;
                    if (!_services.SendETCService(ETCOnlineServiceType.ETC_CoERequestResponse, coeCommand, CoeWriter, CoeReader, CoEServiceFinished))
                        _bError = true;
                    break;
                case 5:
                    // Each stored array stays distinct, because CoeReader allocates a fresh buffer
                    // for every response starting at offset 0.
                    TwinCATSafetyData tcSafetyData = new TwinCATSafetyData();
                    tcSafetyData.usIndex = coeCommand.uiIndex;
                    tcSafetyData.bySubIndex = coeCommand.bySubIndex;
                    tcSafetyData.byData = coeCommand.byData;
                    _liUpData.Add(tcSafetyData);
                    // With a maximum of 3, subindices 1, 2 and 3 are read and stored, and after
                    // storing 3 the machine moves to step 6.
                    if (_bySubIndex >= _byMaxSubIndex)
                        _uiStep++;
                    else _uiStep -= 2;
                    break;
                case 6:
                    _uiTimeout = 0;
                    _byReadIndex++;
                    if (_byReadIndex < _liIndexToRead.Count)
                        _uiStep -=6;
                    else
                    {
                        _uiStep = 100;
                        FinishUpload();
                    }
                    break;
                // Step 12 is set by CoEServiceFinished after an SDO error, so the failed subindex
                // is skipped without storing a record.
                case 12:
                    _uiTimeout = 0;
                    if (_bySubIndex < _byMaxSubIndex)
                        _uiStep = 3;
                    else
                        _uiStep = 6;
                    break;
            }
            // The same rule as in the download: more than 100 ticks without a request fails the
            // upload.
            if (_uiTimeout > 100)
                _bError = true;
            if (_bError)
                FinishUpload();

            if (_uiTimeout > 100)
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Safety.SafetyStrings.ErrorTimeout);
        }

        /// <summary>
        /// Stops and unhooks in the same order as FinishDownload, before FinishProcess can start a
        /// next stage.
        /// </summary>
        private void FinishUpload()
        {
            _UploadTimer.Stop();
            _UploadTimer.Tick -= new EventHandler(UploadProcess);
            _services.CloseService();
            FinishProcess();
        }

        /// <summary>
        /// A cancelled run of the compare command marks the running flow as failed.
        /// </summary>
        void EL6900Project_CommandExecuted(object sender, PELTELOR.ElreVia.Core.CommandExecutedEventArgs e)
        {
            if (e.CommandGuid == GUIDCOMPAREEL6900 && e.ExcecutionCancelled)
            {
                _bError = true;
            }
        }

        /// <summary>
        /// Identifier passed to the command manager to generate the project file read by
        /// StartDownload.
        /// </summary>
        public Guid GUIDGENERATEEL6900 = new Guid("{A690A303-A94A-46a5-B961-BBFA648D1CFA}");
        public Guid GUIDCOMPAREEL6900 = new Guid("{D4FFCFA7-4D64-42EB-BC4D-1B57265BE9A2}");

        /// <summary>
        /// Generates the project records into a temporary file, loads them into _liDownData and
        /// starts the login for the download. Nothing happens when no application is found,
        /// generation fails or the file holds no records.
        /// </summary>
        public void StartDownload(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, string stUser, byte byUserIndex,
            ushort usEL6900FSoEAddress, ushort usUserVersion, byte byNumberOfCRCRestore)
        {
            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = frame.GetAssociatedDeviceObject(false);
            _device = device;
            _byUserIndex = byUserIndex;
            String stFile = String.Empty;
            if (device != null && device.MetaObject != null)
            {
                PELTELOR.ElreVia.Core.Objects.IMetaObjectStub SubReadOnlyObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(
                    device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);

                PELTELOR.ElreVia.Core.Objects.IMetaObject returnObject = FindSafetyApplication(SubReadOnlyObject);

                if (returnObject != null)
                {
                    try
                    {
                        String[] arguments = new String[3];
                        arguments[0] = SubReadOnlyObject.ProjectHandle.ToString();
                        arguments[1] = returnObject.ObjectGuid.ToString();
                        // GetTempFileName creates an empty file; it is deleted before the command
                        // runs, so only the command's output exists at that path.
                        arguments[2] = stFile = System.IO.Path.GetTempFileName();

                        if (System.IO.File.Exists(stFile))
                            System.IO.File.Delete(stFile);

                        ((Core.Commands.ICommandManager2)Core.SystemInstances.Engine.CommandManager).ExecuteCommand(GUIDGENERATEEL6900, arguments);
                    }
                    catch
                    {
                        // A failure while generating ends the download before any login.
                        return;
                    }
                }
            }

            _liDownData.Clear();
            _bStart = false;
            _LoginAction = LoginEnum.Download;
            // The path stays empty when no application was found, which skips the download.
            if (!String.IsNullOrEmpty(stFile))
            {
                FileStream myFile = null;
                try
                {
                    myFile = new FileStream(stFile, FileMode.Open);
                    if (myFile != null)
                    {
                        BinaryReader reader = new BinaryReader(myFile);

                        // Each record is a subindex byte, one skipped byte and a 16-bit index,
                        // followed by 128 data bytes for index 0x2040 and 64 for every other
                        // index; reading stops at the end of the file.
                        while (reader.PeekChar() != -1)
                        {
                            TwinCATSafetyData tcSafetyData = new TwinCATSafetyData();
                            tcSafetyData.bySubIndex = reader.ReadByte();
                            reader.ReadByte();
                            tcSafetyData.usIndex = reader.ReadUInt16();
                            int nSize = 0;
                            switch (tcSafetyData.usIndex)
                            {
                                case 0x2040:
                                    nSize = 128;
                                    break;
                                default:
                                    nSize = 64;
                                    break;
                            }
                            tcSafetyData.byData = reader.ReadBytes(nSize);

                            _liDownData.Add(tcSafetyData);
                        }
                        reader.Close();
                    }
                }
                catch
                { }
                finally
                {
                    if (myFile != null)
                        myFile.Close();
                }
                // The temporary file is removed whether or not it could be read.
                if (System.IO.File.Exists(stFile))
                    System.IO.File.Delete(stFile);

                // The address, versions and restore count are stored only when there is something
                // to send.
                if (_liDownData.Count > 0)
                {                    
                    _usEL6900FSoEAddress = usEL6900FSoEAddress;
                    _usUserVersion = usUserVersion;
                    _byNumberOfCRCRestore = byNumberOfCRCRestore;
                    _LoginAction = LoginEnum.Download;
                    Login(frame, nConnectorID, stUser, true);
                }
            }
        }

        /// <summary>
        /// Shows the login dialog prefilled with the user and the serial number stored on the
        /// connector, then starts the download machine according to _LoginAction; cancelling marks
        /// the flow as failed.
        /// </summary>
        internal void Login(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, string stUser, bool bUserReadOnly)
        {
            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = frame.GetAssociatedDeviceObject(false);
            _device = device;
            String stCurrentSerialNumber = string.Empty;
            PELTELOR.ElreVia.DeviceObject.IConnector host = frame.GetConnector(nConnectorID, false);
            if (host.HostParameterSet.Contains(ETCConstants.ETC_SERIALOFSLAVE))
            {
                stCurrentSerialNumber = host.HostParameterSet.GetParameter(ETCConstants.ETC_SERIALOFSLAVE).Value;
            }
            _stUser = stUser;
            Safety.LoginForm form = new Safety.LoginForm(Safety.SafetyStrings.FormLogin);
            form.SetFormData(stUser, string.Empty, stCurrentSerialNumber, bUserReadOnly);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
            {
                form.GetFormData(out _stUser, out _stPassword, out _stSerialNumber);
                // A changed serial number is written back to the connector parameter, using the
                // connector fetched with true.
                if(stCurrentSerialNumber != _stSerialNumber)
                {
                    host=frame.GetConnector(nConnectorID,true);
                    if(host!=null)
                    {
                        if (host.HostParameterSet.Contains(ETCConstants.ETC_SERIALOFSLAVE))
                        {
                            host.HostParameterSet.GetParameter(ETCConstants.ETC_SERIALOFSLAVE).Value =_stSerialNumber;
                        }
                    }
                }

                StartLogin();
            }
            else
            {
                // With the error flag set, FinishProcess re-enables the control and skips the
                // callbacks.
                _bError = true;
                FinishProcess();
            }
        }

        /// <summary>
        /// Each call adds one handler, matched by one removal in FinishDownload; a second start
        /// without a finish would run DownloadProcess twice per tick.
        /// </summary>
        internal void StartDownloadProcess()
        {
            _DownloadTimer.Interval = 50;
            _DownloadTimer.Tick += new EventHandler(DownloadProcess);
            _DownloadTimer.Enabled = true;
        }

        internal void StartUploadProcess()
        {
            _UploadTimer.Interval = 50;
            _UploadTimer.Tick += new EventHandler(UploadProcess);
            _UploadTimer.Enabled = true;
        }

        internal void StartLogin()
        {
            Control(false);
            if (_LoginAction == LoginEnum.LoginOnly)
            {
                // A LoginOnly flow skips the reads of 0x100A and 0x2000 and starts at the login
                // write.
                _uiStep = 4;
                _uiTransmitCount = 0;
                StartDownloadProcess();
            }
            else
            {
                // normale Anmeldung oder Projekt löschen
                _uiStep = 0;
                _uiTransmitCount = 0;
                StartDownloadProcess();
                // Setting the callback after the timer has started still takes effect in time,
                // because the first tick runs on the UI thread only after this method returns.
                if (_LoginAction == LoginEnum.Download)
                    _FinishedCallback = ProjectDownloaded;
            }
            
            // Cleared last, for the same reason the callback can be set after starting the timer.
            _bError = false;
        }
        /// <summary>
        /// Runs after the login started by StartDownload() and writes _liDownData from step 14,
        /// then rereads the user list through RereadUserList.
        /// </summary>
        private void UserLoginFinished(System.IAsyncResult result)
        {
            Control(false);
            _uiStep = 14;
            _uiTransmitCount = 0;
            _bError = false;
            _FinishedCallback = RereadUserList;
            StartDownloadProcess();
        }

        /// <summary>
        /// Copies the downloaded records into _liUpData and passes null to ShowUploadData, then
        /// asks to start the project unless the error flag is set.
        /// </summary>
        private void ProjectDownloaded(System.IAsyncResult result)
        {
            _liUpData.Clear();
            _liUpData.AddRange(_liDownData);
            _uiStep = 0;
            ShowUploadData(null);
            if (!_bError) 
                StartProject();
        }

        /// <summary>
        /// Reports success only when the second pass reached step 100.
        /// </summary>
        private void ProjectStarted(System.IAsyncResult result)
        {
            if (_uiStep == 100)
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Information(Safety.SafetyStrings.DownloadSuccessfull);
        }

        /// <summary>
        /// Logs in from step 4 and then lets UserLoginFinished write _liDownData; the user add,
        /// delete and password flows use it.
        /// </summary>
        internal void StartDownload()
        {
            _bError = false;
            _uiStep = 4;
            _uiTransmitCount = 0;
            _FinishedCallback = UserLoginFinished;
            StartDownloadProcess();
            Control(false);
        }

        /// <summary>
        /// Reads the five indices in the order listed; because the same method is both the final
        /// and the user callback, the control is re-enabled at the end.
        /// </summary>
        public void StartUpload(PELTELOR.ElreVia.DeviceObject.IDeviceObject device)
        {
            Control(false);
            _liUpData.Clear();
            _liIndexToRead.Clear();
            _liIndexToRead.Add(0x2040);
            _liIndexToRead.Add(0x2020);
            _liIndexToRead.Add(0x2010);
            _liIndexToRead.Add(0x2030);
            _liIndexToRead.Add(0x2000);
            _byReadIndex = 0;
            _uiStep = 0;
            StartUploadProcess();
            _bError = false;
            _device = device;
            _FinishedCallback = _UserCallback = ShowUploadData;
        }

        /// <summary>
        /// Runs the full sequence from step 0 with the DeleteProject action: step 8 writes an
        /// otherwise empty project record holding only login data, version and checksum, step 10
        /// sends the close command and step 14 stops.
        /// </summary>
        public void StartDeleteProject(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, string stUser, byte byUserIndex,
            ushort usEL6900FSoEAddress)
        {
            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = frame.GetAssociatedDeviceObject(false);
            _device = device;
            _byUserIndex = byUserIndex;
            _usEL6900FSoEAddress = usEL6900FSoEAddress;
            _LoginAction = LoginEnum.DeleteProject;

            Login(frame, nConnectorID, stUser, true);
        }

        /// <summary>
        /// Making UserCallback the user callback as well ensures the control is re-enabled when the
        /// read ends.
        /// </summary>
        public void StartReadCompleteIndex(PELTELOR.ElreVia.DeviceObject.IDeviceObject device, AsyncCallback UserCallback, List<uint> liIndexToRead)
        {
            _UserCallback = UserCallback;
            ReadCompleteIndex(device, UserCallback, liIndexToRead);
        }

        /// <summary>
        /// The caller's list is kept by reference, not copied, so changes the caller makes during
        /// the upload affect which indices are read.
        /// </summary>
        internal void ReadCompleteIndex(PELTELOR.ElreVia.DeviceObject.IDeviceObject device,
            AsyncCallback FinishedCallback, List<uint> liIndexToRead)
        {
            _device = device;
            _FinishedCallback = FinishedCallback;
            _bError = false;
            _liUpData.Clear();
            _liIndexToRead = liIndexToRead;
            _byReadIndex = 0;
            _uiStep = 0;
            StartUploadProcess();
            Control(false);
        }

        internal void Control(bool bEnable)
        {
            _control.Enabled = bEnable;
        }

        /// <summary>
        /// Reads index 0x2008 for the device of _frame, which AddUser, DeleteUser or ChangePassword
        /// must have set.
        /// </summary>
        internal void ReadUserList(System.AsyncCallback callback)
        {
            List<uint> liIndexToRead = new List<uint>();
            liIndexToRead.Add(0x2008);

            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = _frame.GetAssociatedDeviceObject(false);

            ReadCompleteIndex(device, callback, liIndexToRead);
        }

        /// <summary>
        /// Writes the user name into bytes 0 to 15 and the password digest into bytes 16 to 31,
        /// then the checksum; all other bytes keep their values.
        /// </summary>
        internal void FillIndex2008(TwinCATSafetyData data, string stUser, string stPassword)
        {
            //Username to 16 Byte
            Char[] cData = stUser.Substring(0, (stUser.Length < 16 ? stUser.Length : 16)).ToCharArray();
            for (int i = 0; i < cData.Length; i++)
            {
                data.byData[i] = (byte)cData[i];
            }
            //Encode password
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            Byte[] encodedData = System.Text.Encoding.Default.GetBytes(stPassword);
            Byte[] encrypted = md5Hasher.ComputeHash(encodedData);
            for (int i = 0; i < encrypted.Length; i++)
            {
                data.byData[16 + i] = encrypted[i];
            }
            FillCRC(data.byData);
        }

        /// <summary>
        /// After user records were written, rereads the list for the caller's callback; without
        /// one, clearing _FinishedCallback makes it equal the null user callback, so FinishProcess
        /// only re-enables the control.
        /// </summary>
        private void RereadUserList(System.IAsyncResult result)
        {
            if(_UserCallback!=null)ReadUserList(_UserCallback);
            else
            {
            _FinishedCallback =null;
            FinishProcess();
            }
        }


        /// <summary>
        /// Chains reading the user list, an admin login, the new user dialog, writing the updated
        /// records and rereading the list for UserChangedCallback.
        /// </summary>
        public void AddUser(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, AsyncCallback UserChangedCallback,
            ushort usEL6900FSoEAddress)
        {
            _frame = frame;
            _nConnectorID = nConnectorID;
            _UserCallback = UserChangedCallback;
            _usEL6900FSoEAddress = usEL6900FSoEAddress;
            // The admin login uses user index 0.
            _byUserIndex = 0;
            ReadUserList(AddUserUploadFinished);
        }

        private void AddUserUploadFinished(IAsyncResult result)
        {
            // The chain continues only when the upload result carries a state.
            if (result.AsyncState != null)
            {
                _FinishedCallback = AddUserLoginFinished;
                _LoginAction = LoginEnum.LoginOnly;
                Login(_frame, _nConnectorID, EtherCATSafetyParameterPage.stAdmin, true);
            }
        }

        private void AddUserLoginFinished(IAsyncResult result)
        {
            Control(false);
            Safety.ChangePassword form = new Safety.ChangePassword(String.Empty, false);

            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The array holds the same record objects as _liUpData, so the changes below are
                // made to the uploaded records themselves.
                TwinCATSafetyData[] arrData = new TwinCATSafetyData[_liUpData.Count];
                _liUpData.CopyTo(arrData);
                _liDownData.Clear();
                // The starting value 0xff only matters until subindex 1 is seen, and the upload
                // stores subindex 1 first.
                byte byCount = 0xff;
                TwinCATSafetyData tcSafetyDataLast = null;
                foreach (TwinCATSafetyData tcSafetyData in arrData)
                {
                    if (tcSafetyData.usIndex == 0x2008)
                    {
                        if (tcSafetyData.bySubIndex == 1)
                        {
                            // Byte 32 of subindex 1 holds the user count: with 2 users it becomes
                            // 3, subindices 2 to 4 are kept, and subindex 4 (count + 2) receives
                            // the new user.
                            byCount = tcSafetyData.byData[32];
                            tcSafetyData.byData[32] = (byte)(byCount + 1);
                            FillCRC(tcSafetyData.byData);
                            _liDownData.Add(tcSafetyData);
                        }
                        else if (tcSafetyData.bySubIndex <= byCount + 2)
                            _liDownData.Add(tcSafetyData);
                        if (tcSafetyData.bySubIndex == byCount + 2)
                            tcSafetyDataLast = tcSafetyData;
                    }
                }
                if(tcSafetyDataLast != null)
                FillIndex2008(tcSafetyDataLast, form.GetUser, form.GetPassword);
                StartDownload();
            }
            else
            {
                _bError = true;
                FinishProcess();
            }

        }

        /// <summary>
        /// Chains reading the user list, an admin login and rewriting the list without the chosen
        /// user, then rereads it for UserChangedCallback.
        /// </summary>
        public void DeleteUser(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, AsyncCallback UserChangedCallback,
            ushort usEL6900FSoEAddress, byte byIndexToDelete)
        {
            _frame = frame;
            _nConnectorID = nConnectorID;
            _UserCallback = UserChangedCallback;
            _usEL6900FSoEAddress = usEL6900FSoEAddress;
            // A caller value of 2 is stored as 1, so the record at subindex 3 is removed.
            _byIndexToDelete = (byte)(byIndexToDelete - 1);
            _byUserIndex = 0;
            ReadUserList(DeleteUserUploadFinished);
        }

        private void DeleteUserUploadFinished(IAsyncResult result)
        {
            if (result.AsyncState != null)
            {
                _FinishedCallback = DeleteUserLoginFinished;
                _LoginAction = LoginEnum.LoginOnly;
                Login(_frame, _nConnectorID, EtherCATSafetyParameterPage.stAdmin, true);
            }
        }

        private void DeleteUserLoginFinished(IAsyncResult result)
        {
            TwinCATSafetyData[] arrData = new TwinCATSafetyData[_liUpData.Count];
            _liUpData.CopyTo(arrData);
            _liDownData.Clear();
            // Remaining user records are renumbered from subindex 2 upwards.
            byte byIndex = 2;
            foreach (TwinCATSafetyData tcSafetyData in arrData)
            {
                if (tcSafetyData.usIndex == 0x2008)
                {
                    if (tcSafetyData.bySubIndex == 1)
                    {
                        // The user count in byte 32 of subindex 1 goes down by one.
                        tcSafetyData.byData[32] = (byte)(tcSafetyData.byData[32] - 1);
                        FillCRC(tcSafetyData.byData);
                        _liDownData.Add(tcSafetyData);
                    }
                    else if (tcSafetyData.bySubIndex != _byIndexToDelete + 2)
                    {
                        // Removing subindex 3 from records 2 to 5 keeps 2 as 2 and turns 4 into 3
                        // and 5 into 4, which leaves 5 for the blank record.
                        tcSafetyData.bySubIndex = byIndex++;
                        FillCRC(tcSafetyData.byData);
                        _liDownData.Add(tcSafetyData);
                    }
                }
            }
            // A zeroed record carrying only a checksum overwrites the slot freed at the end of the
            // list.
            TwinCATSafetyData tcSafetyData2 = new TwinCATSafetyData();
            tcSafetyData2.bySubIndex = byIndex;
            tcSafetyData2.usIndex = 0x2008;
            tcSafetyData2.byData = new byte[64];
            FillCRC(tcSafetyData2.byData);
            _liDownData.Add(tcSafetyData2);
            StartDownload();
        }

        /// <summary>
        /// Chains a login as the given user, the password dialog and a single record write; with no
        /// user callback the chain ends after the write.
        /// </summary>
        public void ChangePassword(PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame frame, int nConnectorID, ushort usEL6900FSoEAddress,
            string stUser, byte byIndex)
        {
            _frame = frame;
            _nConnectorID = nConnectorID;
            // A null callback makes RereadUserList end without a reread, and FinishProcess then
            // re-enables the control.
            _UserCallback = null;
            _usEL6900FSoEAddress = usEL6900FSoEAddress;
            _stUser = stUser;
            _byIndexPasswordToChange = byIndex;

            _FinishedCallback = ChangePasswordLoginFinished;
            _LoginAction = LoginEnum.LoginOnly;
            _byUserIndex = byIndex;

            Login(_frame, _nConnectorID, _stUser, true);
        }

        private void ChangePasswordLoginFinished(IAsyncResult result)
        {
            Safety.ChangePassword form = new Safety.ChangePassword(_stUser, true);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TwinCATSafetyData tcSafetyData = new TwinCATSafetyData();
                tcSafetyData.usIndex = 0x2008;
                // The record for index 1 is written to subindex 2.
                tcSafetyData.bySubIndex = (byte)(_byIndexPasswordToChange + 1);
                tcSafetyData.byData = new byte[64];
                FillIndex2008(tcSafetyData, form.GetUser, form.GetPassword);
                _liDownData.Clear();
                _liDownData.Add(tcSafetyData);
                StartDownload();
            }
            else
            {
                _bError = true;
                FinishProcess();
            }

        }

        /// <summary>
        /// Selects where the download machine stops: Download writes all records, LoginOnly stops
        /// after the status check, and DeleteProject sends the close command and stops at step 14.
        /// </summary>
        private enum LoginEnum : int
        {
            Download=0,
            LoginOnly,
            DeleteProject
        }
    }
}
