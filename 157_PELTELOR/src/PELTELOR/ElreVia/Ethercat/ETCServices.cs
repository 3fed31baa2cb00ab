/*
 * Sends EtherCAT mailbox services to one slave through the online device of the master's top-level
 * host, and routes replies back to per-service callbacks. SendETCService fills an ETCOnlineService
 * with the module instance, slave address, type and writer and reader callbacks. It then resolves
 * the online device and passes the service to SendAsyncService, which connects if needed, picks
 * the command number from the IoDrvEtherCAT library version, writes the tagged request and starts
 * it asynchronously. EtcCallback handles the reply: a busy status schedules a timed resend, and a
 * matching mailbox response goes to the reader, whose true result raises the end callback. The
 * online device and connect flags persist until CloseService.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.DeviceEditorEthercat;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.Ethercat
{
    public class ETCServices : IETCServices
    {
        /// <summary>
        /// Default command number. SendAsyncService switches to ETC_COMMAND_IEC when the project
        /// references an IoDrvEtherCAT library older than the versions it checks.
        /// </summary>
        private const ushort ETC_COMMAND = 23;
        private const ushort ETC_COMMAND_IEC = 17;

        /// <summary>
        /// Tag ids of request and reply. The complex IO mapping tag holds the instance key data
        /// tag, plus the mailbox service tag on requests, or the reference number and mailbox
        /// response tags on replies. The error status tag is a top-level data tag of the reply.
        /// </summary>
        private const int TAG_IO_MAPPING = 129;
        private const int TAG_DEVICE_INSTANCE_KEY = 1;
        private const int TAG_REFERENCE_NUMBER = 2;
        private const int TAG_MAILBOX_SERVICE = 3;
        private const int TAG_MAILBOX_RESPONSE = 4;
        private const int TAG_ERROR_STATUS = 65407;

        /// <summary>
        /// Status values read from the error status tag in EtcCallback: busy triggers a resend, and
        /// the two mailbox response values end the service with a null result.
        /// </summary>
        private const ushort STATUS_SLAVE_BUSY = 10;
        private const ushort STATUS_MAILBOX_RESPONSE_NOT_DEFINED = 769;
        private const ushort STATUS_MAILBOX_RESPONSE_FAULT = 770;

        /// <summary>
        /// GetHost walks up from this guid, so it must be set before any send.
        /// </summary>
        private Guid _masterGuid = Guid.Empty;
        private Guid _slaveGuid = Guid.Empty;
        /// <summary>
        /// Cached by GetOnlineService and reused across sends; CloseService sets it back to null so
        /// the next send resolves it again.
        /// </summary>
        private Core.Online.IOnlineDevice _onlineDevice;

        /// <summary>
        /// Passed to both SharedConnect and SharedDisconnect, so the disconnect releases the shared
        /// connection this instance took.
        /// </summary>
        private object _ConnectObject = new object();
        /// <summary>
        /// True after SendAsyncService took a shared connection; CloseService then uses
        /// SharedDisconnect instead of Disconnect.
        /// </summary>
        private bool _bSharedConnect;
        /// <summary>
        /// True only after Connect was called by this class, so that CloseService releases only a
        /// connection it opened itself.
        /// </summary>
        private bool _bConnect;

        private ushort _uiSlaveAddress;
        /// <summary>
        /// Optional; EtcCallback steps it on each busy reply.
        /// </summary>
        private System.Windows.Forms.ProgressBar _progress;

        public Guid MasterGuid
        { get { return _masterGuid; } set { _masterGuid = value;} }

        public Guid SlaveGuid
        { get { return _slaveGuid; } set { _slaveGuid = value;} }

        public ushort SlaveAddress
        { get { return _uiSlaveAddress; } set { _uiSlaveAddress = value;} }

        internal System.Windows.Forms.ProgressBar ProgressBar
        {
            get { return _progress; }
            set { _progress = value; }
        }

        /// <summary>
        /// Returns the root of the object tree containing the master, found by following
        /// ParentObjectGuid from _masterGuid until a stub has no parent, or null when there is no
        /// primary project. Each GetMetaObjectStub call must return a stub for the guid it is
        /// given.
        /// </summary>
        private Core.Objects.IMetaObjectStub GetHost()
        {
            Core.IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;

            if (project != null)
            {
                int iPHandle = project.Handle;
                Core.Objects.IMetaObjectStub mos  = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iPHandle, _masterGuid);

                while(mos.ParentObjectGuid != System.Guid.Empty)
                {
                    mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iPHandle, mos.ParentObjectGuid);
                }

                return mos;
            }

            return null;
		}

        /// <summary>
        /// Resolves _onlineDevice only when none is cached. It first tries to create an online
        /// device for the host, then falls back to an existing one, swallowing exceptions from
        /// both; without a host it reports the missing gateway. When both attempts fail the field
        /// stays null and SendAsyncService returns false.
        /// </summary>
        private void GetOnlineService()
        {
            if (_onlineDevice == null)
            {
                Core.Objects.IMetaObjectStub host = GetHost();

                if(host != null && host.ObjectGuid != System.Guid.Empty)
                {
                    try
                    {
                        _onlineDevice = Core.SystemInstances.OnlineMgr.CreateOnlineDevice(host.ObjectGuid);
                    }
                    catch(System.Exception ){}
                    if(_onlineDevice==null)
                    {
                        try
                        {
		                    _onlineDevice = Core.SystemInstances.OnlineMgr.GetOnlineDevice(host.ObjectGuid);
                        }
                        catch(System.Exception ){}
                    }
                }
                else
                {
                    Core.SystemInstances.Engine.MessageService.Error(Strings.No_Gateway);
                }
            }
        }


        /// <summary>
        /// Releases the connection the same way it was taken, shared or direct, and leaves a
        /// connection opened elsewhere untouched. The finally block clears the device and both
        /// flags even when disconnecting throws.
        /// </summary>
        public void CloseService()
        {
            try
            {
                if (_onlineDevice == null)
                    return;

                if (_bSharedConnect)
                {
                    Core.Online.IOnlineDevice3 shared3 = _onlineDevice as Core.Online.IOnlineDevice3;
                    if (shared3 != null)
                    {
                        shared3.SharedDisconnect(_ConnectObject);
                    }
                }
                else if (_bConnect)
                {
                    _onlineDevice.Disconnect();
                }
            }
            catch(System.Exception ){}
            finally
            {
                _onlineDevice = null;
                _bSharedConnect = false;
                _bConnect = false;
            }
        }

        /// <summary>
        /// The Masterguid has to be set before!!
        /// </summary>
        internal bool SendAliasAddressService(ETCAliasAddressCommand cmd, System.AsyncCallback ServiceEndCallback)
        {
            // The reader accepts any response, so ServiceEndCallback fires on the first reply
            // whose reference number matches this service.
            return SendETCService(ETCOnlineServiceType.AliasAddressCommand, cmd,
                    new EtcWriterCallback(this.AliasAddressWriter),
                    new EtcReaderCallback(this.AliasAddressReader), ServiceEndCallback);
        }

        void AliasAddressWriter(Core.Online.IDataNodeWriter writer, IETCOnlineService etcService)
        {
            ETCAliasAddressCommand cmd = etcService.Service as ETCAliasAddressCommand;

            if (cmd != null)
            {
                // Mailbox payload is the alias address followed by one byte, 1 for auto-increment
                // and 0 otherwise. Nothing is written when the service object is not an
                // ETCAliasAddressCommand.
                writer.Write(cmd.AliasAddress);
                writer.Write((byte)(cmd.AutoIncrementAddress ? 1 : 0));
            }
        }

        bool AliasAddressReader(Core.Online.IServiceTagReader reader, IETCOnlineService etcService)
        {
            return true;
        }

        /// <summary>
        /// The Masterguid has to be set before!!
        /// </summary>
        public bool SendETCService(ETCOnlineServiceType serviceType, object service, EtcWriterCallback writercallback, EtcReaderCallback readercallback, System.AsyncCallback ServiceEndCallback)
        {
            // Returns false without sending when no master is set or no host is found; otherwise
            // the result is that of SendAsyncService.
            if (_masterGuid != Guid.Empty)
            {
                ETCOnlineService etcService = new ETCOnlineService(this);

                Core.Objects.IMetaObjectStub host = GetHost();

                if(host == null)
                    return false;

                // host and master device
                Core.Objects.IMetaObject mo_host = Core.SystemInstances.ObjectMgr.GetObjectToRead(host.ProjectHandle, host.ObjectGuid);
                // Both reads must return objects whose Object is a device object, since
                // CalcInstance dereferences them.
                Core.Objects.IMetaObject mo_master = Core.SystemInstances.ObjectMgr.GetObjectToRead(host.ProjectHandle, _masterGuid);

                // calculate module instance
                etcService.ModuleInstance = CalcInstance(mo_host.Object as DeviceObject.IDeviceObject, mo_master.Object as DeviceObject.IDeviceObject);

                // slave address
                etcService.SlaveAddress = SlaveAddress;

                // type
                etcService.ServiceType = serviceType;

                // service object
                etcService.Service = service;

                // callbacks for the content
                etcService.WriterCallback = writercallback;
                etcService.ReaderCallback = readercallback;
                etcService.ServiceEndCallback = ServiceEndCallback;

                // get service
                GetOnlineService();

                // GetOnlineService has just run. If it found no device, SendAsyncService sees a
                // null device and returns false.
                return SendAsyncService(etcService);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends with no end callback and ignores the send result, so callers get no notice of
        /// completion or failure.
        /// </summary>
        internal void SendOpModeService(ETCopModeCommand opmode)
        {
            SendETCService(
                    ETCOnlineServiceType.opMode,
                    opmode, 
                    new EtcWriterCallback(this.OpModeWriter),
                    new EtcReaderCallback(this.OpModeReader), null);  //The opmode callback is not resend, because there must be always a new opMode be used
        }

        void OpModeWriter(Core.Online.IDataNodeWriter writer, IETCOnlineService etcService)
        {
            ETCopModeCommand cmd = etcService.Service as ETCopModeCommand;

            if (cmd != null)
            {
                // Payload is the op mode as a single byte.
                writer.Write((byte)cmd.opMode);
            }
        }

        bool OpModeReader(Core.Online.IServiceTagReader reader, IETCOnlineService etcService)
        {
            return true;
        }

		/// <summary>
		/// Connects when needed, trying a shared connection first and a direct Connect only if
		/// still disconnected. Connection errors are shown but do not stop the method, which then
		/// sends only if the device reports connected. It returns true once the request is started
		/// and false when there is no connected device.
		/// </summary>
		public bool SendAsyncService(IETCOnlineService etcservice)
		{
            try
            {
                if (_onlineDevice != null)
                {
                    if (_onlineDevice.IsConnected == false)
                    {
                        Core.Online.IOnlineDevice3 shared3 = _onlineDevice as Core.Online.IOnlineDevice3;
                        if (shared3 != null)
                        {
                            shared3.SharedConnect(_ConnectObject);
                            _bSharedConnect = true;
                        }
                    }
                    if (_onlineDevice.IsConnected == false)
                    {
                        _onlineDevice.Connect();
                        _bConnect = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }

            // if connected send service
			if (_onlineDevice != null && _onlineDevice.IsConnected)
			{
                // The command number is determined again on every send, including busy and packet
                // resends.
                ushort etcCommand = ETC_COMMAND; //23 for new etc, 17 for old etc in multiprocess application

                Core.IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;
                if (project != null)
                {
                    int projectHandle = project.Handle;

                    Core.Objects.IMetaObjectStub mos_host = GetHost();
                    if (mos_host != null)
                    {
                        Core.Objects.IMetaObject mo_host = Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, mos_host.ObjectGuid);
                        if (mo_host != null && mo_host.Object is DeviceObject.IDeviceObject2)
                        {
                            DeviceObject.IDriverInfo5 driverInfo = (mo_host.Object as DeviceObject.IDeviceObject2).DriverInfo as DeviceObject.IDriverInfo5;
                            if (driverInfo != null)
                            {
                                LibManObject.ILibraryLoader8 libLoader = (LibManObject.ILibraryLoader8)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(LibManObject.ILibraryLoader).FullName);
                                string[] libs = libLoader.GetReferencedLibraries(projectHandle, driverInfo.IoApplication, null, null, false, true);
                                string libName = null, libVersion = null, lic = null;
                                foreach (string lib in libs)
                                {
                                    //example: "IoDrvEtherCAT, 3.4.2.0"
                                    if (lib.ToUpperInvariant().Contains("IODRVETHERCAT,"))
                                    {
                                        libLoader.ParseDisplayName(lib, out libName, out libVersion, out lic);
                                        // The Version constructor throws on a string it cannot
                                        // parse, and nothing in this method catches it.
                                        Version libVersionNumber = new Version(libVersion);
                                        Version majorVersion3Version = new Version(3, 4, 2, 0);
                                        Version majorVersion0Version = new Version(0, 34, 2, 0);
                                        if ((libVersionNumber.Major > 0 && libVersionNumber < majorVersion3Version) || (libVersionNumber < majorVersion0Version))
                                        {
                                            etcCommand = ETC_COMMAND_IEC;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

			    Core.Online.ITaggedServiceWriter service = _onlineDevice.CreateService(etcCommand, 1);
				Core.Online.IComplexNodeWriter wcw = ((Core.Online.IComplexNodeWriter)service).AddComplexTag(TAG_IO_MAPPING);
				// The instance key tag holds the module instance, the slave address, the 16 bytes
				// of the reference number GUID and the service type byte, padded with zero bytes
				// to the tag alignment.
				Core.Online.IDataNodeWriter writer = wcw.AddDataTag(TAG_DEVICE_INSTANCE_KEY, Core.Online.ContentAlignment.Align40);

				writer.Write(etcservice.ModuleInstance);
				writer.Write(etcservice.SlaveAddress);

				writer.Write(etcservice.ReferenceNumber.ToByteArray());

				writer.Write((byte)etcservice.ServiceType);
				writer.AlignWithFillByte((byte)0);

				if (etcservice.WriterCallback != null)
				{
					// The mailbox service tag is added only when a writer callback is set. Its
					// content is whatever the callback writes, padded the same way.
					writer = wcw.AddDataTag(TAG_MAILBOX_SERVICE, Core.Online.ContentAlignment.Align40);

					etcservice.WriterCallback(writer, etcservice);
					writer.AlignWithFillByte((byte)0);
				}

				// etcservice travels as the async state and EtcCallback reads it back from
				// AsyncState. A request reported as completed synchronously is handled right here
				// by calling EtcCallback.
				IAsyncResult result = _onlineDevice.BeginExecuteService(service, new AsyncCallback(this.EtcCallback), etcservice);
				if (result.CompletedSynchronously)
				{
					this.EtcCallback(result);
				}
				return true;
            }

            return false;
		}


        /// <summary>
        /// Handles a response. Fault or undefined status raises ServiceEndCallback with null and
        /// shows an error. Busy schedules a resend and returns. The reader gets the mailbox
        /// response only when the reference tag before it in the same IO mapping tag matched.
        /// ServiceEndCallback gets the result only when the reader returned true. If
        /// EndExecuteService throws, the error is shown and ServiceEndCallback is raised with null.
        /// </summary>
        private void EtcCallback(IAsyncResult result)
        {
            Core.Online.IServiceReader response_service = null;
            ETCOnlineService etcService = result.AsyncState as ETCOnlineService;

            try
            {
                response_service = _onlineDevice.EndExecuteService(result);
            }
            catch(System.Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
                if (etcService != null && etcService.ServiceEndCallback != null)
                {
                    etcService.ServiceEndCallback(null);
                }
                return;
            }

            bool bFinished = false;

            if (response_service != null)
            {
                // Declared outside the loop, so it keeps the last reference GUID read across all
                // tags of the response. A mailbox response reaches the reader only when this
                // equals the service's ReferenceNumber, so replies for other services are ignored.
                Guid g_reference = Guid.Empty;

                foreach(Core.Online.IServiceTagReader etcresponse in response_service)
                {
                    if((etcresponse.IsDataTag && etcresponse.TagId == TAG_ERROR_STATUS))
                    {
                        ushort ustatus = etcresponse.ReadUShort();
                        // After raising the end callback with null and showing the error, parsing
                        // continues with the remaining tags.
                        if (ustatus == STATUS_MAILBOX_RESPONSE_FAULT || ustatus == STATUS_MAILBOX_RESPONSE_NOT_DEFINED)
                        {
                            if (etcService.ServiceEndCallback != null)
                            {
                                etcService.ServiceEndCallback(null);
                            }
                            Core.SystemInstances.Engine.MessageService.Error(Strings.ErrorServiceUnknown);
                        }

                        if (ustatus == STATUS_SLAVE_BUSY)
                        {
                            if (_progress != null)
                            {
                                // Steps by one per busy reply and wraps to Minimum once Maximum is
                                // reached, so the bar cycles while the slave stays busy.
                                if (_progress.Value < _progress.Maximum)
                                {
                                    _progress.Value += 1;
                                }
                                else
                                {
                                    _progress.Value = _progress.Minimum;
                                }
                            }

                            // A Windows Forms timer fires through the message loop, so the resend
                            // runs about 10 ms later in resentTimer_Tick, with the same
                            // ETCOnlineService carried in Tag. Returning here skips the end
                            // callback for this reply.
                            System.Windows.Forms.Timer resentTimer = new System.Windows.Forms.Timer();
                            resentTimer.Interval = 10;
                            resentTimer.Tick += new EventHandler(resentTimer_Tick);
                            resentTimer.Tag = etcService;
                            resentTimer.Start();
                            return;
                        }
                    }

                    if(etcresponse.IsDataTag == false && etcresponse.TagId == TAG_IO_MAPPING)
                    {
                        foreach(Core.Online.IServiceTagReader subtag in etcresponse)
                        {
                            if(subtag.IsDataTag)
                            {
                                switch(subtag.TagId)
                                {
                                    case TAG_REFERENCE_NUMBER:
                                    {
                                        // first 16Byte is GUID of service
                                        byte[] guidBytes = subtag.ReadBytes();
                                        try
                                        {
                                            // The Guid constructor needs exactly 16 bytes; any
                                            // other length throws, and the catch keeps the
                                            // previous g_reference.
                                            g_reference = new Guid(guidBytes);
                                            continue;
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                    }

                                    case TAG_MAILBOX_RESPONSE:
                                    {
                                        if(etcService.ReaderCallback != null)
                                        {
                                            if (etcService.ReferenceNumber == g_reference) //response is for this service
                                            {
                                                // A false result, for example while more packets are
                                                // pending, keeps waiting without raising the end
                                                // callback.
                                                bFinished = etcService.ReaderCallback(subtag, etcService);
                                            }
                                        }
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // Stops scanning once the reader reports completion, so later tags are not
                    // read.
                    if(bFinished)
                        break;
			    }
            }

            // The end callback gets the original IAsyncResult, whose AsyncState is the
            // ETCOnlineService.
            if(bFinished && etcService.ServiceEndCallback != null)
                etcService.ServiceEndCallback(result);
        }

        /// <summary>
        /// Stops the timer first so that it fires once per busy reply, then resends the service
        /// from Tag; SendAsyncService reconnects if needed.
        /// </summary>
        void resentTimer_Tick(object sender, EventArgs e)
        {
            System.Windows.Forms.Timer resentTimer = sender as System.Windows.Forms.Timer;
            if (resentTimer != null)
            {
                resentTimer.Stop();
                ETCOnlineService etcService = resentTimer.Tag as ETCOnlineService;
                if (etcService != null)
                {
                    SendAsyncService(etcService);
                }
            }
        }
  
        /// <summary>
        /// Calculates the ModuleInstance for the serviceobject
        /// </summary>
        private uint CalcInstance(DeviceObject.IDeviceObject host, DeviceObject.IDeviceObject masterDevice)
        {
            // The module instance is the number of providers with the master's TypeId that precede
            // it in a depth-first walk from the host, counting from 0. Example: a host with
            // children A and B of the same TypeId, where B is the master. A is stored as 0, so B
            // gets 0+1 = 1. If no provider of that type precedes the master, the lookup is null
            // and the result is 0.
            Hashtable htInstanceCounter = new Hashtable();

            CalcInstance(host as DeviceObject.IIoProvider, masterDevice.MetaObject.ObjectGuid, htInstanceCounter);

            uint uiModuleInstance = 0;

            // masterDevice is cast straight to IIoProvider, so it must implement that interface.
            object count = htInstanceCounter[((DeviceObject.IIoProvider)masterDevice).TypeId];

            if(count == null)
            {
                uiModuleInstance = 0;
            }
            else
            {
                uiModuleInstance = ((uint)count)+1;
            }

            return uiModuleInstance;
        }

        /// <summary>
        /// recursive function to verify, if masterObjectGuid is in the branch below
        /// </summary>
        private bool CalcInstance(DeviceObject.IIoProvider ioProvider, Guid masterObjectGuid, Hashtable htInstanceCounter)
        {
            // Each node is compared with the master before it is counted, so the master never
            // counts itself. A true result propagates upward and ends the walk at once.
            if (ioProvider.GetMetaObject().ObjectGuid == masterObjectGuid)
            {
                return true;
            }

            uint uiInstance;

            object count = htInstanceCounter[ioProvider.TypeId];

            if(count == null)
            {
                uiInstance = 0;
            }
            else 
            {
                uiInstance = ((uint)count)+1;
            }

            // Stores the index this provider got, so each table value is one less than the number
            // of providers of that type seen so far.
            htInstanceCounter[ioProvider.TypeId] = (object)uiInstance;

            //handle childbranch
            foreach(DeviceObject.IIoProvider child in ioProvider.Children)
            {
                if( CalcInstance(child, masterObjectGuid, htInstanceCounter ))
                {
                    return true;
                }
            }

            return false; //work down branch of master not finished -> no recursive return needed
        }
    }
}
