/*
 * Sends diagnosis, record-data and reset commands to a device over a generic tagged service
 * channel of an online device, and routes the replies back. ProfinetServices finds the topmost
 * object above MasterGuid as the host, gets and connects its online device, and works out a module
 * instance for the master. SendProfinetService packs these values with the command and its Write
 * and Read callbacks into a ProfinetOnlineService. SendAsyncService writes the header tag and an
 * optional data tag and starts the call. EtcCallback parses the reply: it resends on return code
 * 10, or it passes matching data to the reader callback and then calls the end callback.
 */
namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	using System;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.ProfinetIO.Scan;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.DeviceObject;

	/// <summary>
	/// Holds one request's header values and callbacks; it travels as the AsyncState of the service
	/// call, so EtcCallback and a timed resend can reach them.
	/// </summary>
	public class ProfinetOnlineService
	{
		/// <summary>
		/// Command group and command that SendAsyncService passes to CreateService when it opens
		/// the service channel.
		/// </summary>
		internal enum CommandGroup : ushort
		{
			ETC_SG = 25,
		}
		internal enum EtcCommands : ushort
		{
			ETCCommand = 1,
		}

		/// <summary>
		/// Tag ids: 0x81 is the complex tag that wraps the exchange; inside it, 0x01 and 0x03 are
		/// written and 0x02 and 0x04 are read back.
		/// </summary>
		public const int TAG_ETC_SERVICE = 0x81;
		public const int TAG_ETC_SENDHEADER = 0x01;
		public const int TAG_ETC_RECEIVEHEADER = 0x02;
		public const int TAG_ETC_SENDDATA = 0x03;
		public const int TAG_ETC_RECEIVEDATA = 0x04;

		/// <summary>
		/// Sent as a single byte at the end of the send header; each Send*Service method picks one
		/// value.
		/// </summary>
		public enum ServicType : byte
		{
			SET_ALIASADDRESS = 0x01,
			GET_DIAG = 0x02,
			ACK_DIAG = 0x03,
			RECORD_DATA_READ = 0x04,
			RECORD_DATA_WRITE = 0x05,
			RESET_FACTORY_SETTINGS = 0x06,
		}


		private uint _uiModuleInstance;
		private uint _uiSlaveAddress;
		private ProfinetOnlineService.ServicType _serviceType;
		/// <summary>
		/// The command object; the writer and reader callbacks are bound to its methods, and it is
		/// stored here alongside them.
		/// </summary>
		private object _service;
		private ushort _usError;
		/// <summary>
		/// Set per instance, so each new request gets its own id. EtcCallback hands reply data to
		/// the reader only when the returned header carries the same GUID, and a resend reuses it.
		/// </summary>
		private Guid _guidReferenceNumber;

		/// <summary>
		/// The writer fills the send-data tag; the reader parses the receive-data tag, and a true
		/// result from it triggers the end callback.
		/// </summary>
		private PNIOWriterCallback _WriterCallback;
		private PNIOReaderCallback _ReaderCallback;

		/// <summary>
		/// Called with the IAsyncResult after reply data was read or after return code 769 or 770
		/// was seen; Error then holds 0 or that code.
		/// </summary>
		private AsyncCallback _ServiceEndCallback;

		public ProfinetOnlineService()
		{
			_guidReferenceNumber = Guid.NewGuid();
		}


		/// <summary>
		/// Gets or sets the module instance.
		/// </summary>
		/// <value>The module instance.</value>
		public uint ModuleInstance
		{
			get
			{
				return this._uiModuleInstance;
			}
			set
			{
				this._uiModuleInstance = value;
			}
		}
		/// <summary>
		/// Gets or sets the slave address.
		/// </summary>
		/// <value>The slave address.</value>
		public uint SlaveAddress
		{
			get
			{
				return this._uiSlaveAddress;
			}
			set
			{
				this._uiSlaveAddress = value;
			}
		}
		/// <summary>
		/// Gets or sets the type of the service.
		/// </summary>
		/// <value>The type of the service.</value>
		public ProfinetOnlineService.ServicType serviceType
		{
			get
			{
				return this._serviceType;
			}
			set
			{
				this._serviceType = value;
			}
		}
		/// <summary>
		/// Gets or sets the service.
		/// </summary>
		/// <value>The service.</value>
		public object service
		{
			get
			{
				return this._service;
			}
			set
			{
				this._service = value;
			}
		}
		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		/// <value>The error.</value>
		public ushort Error
		{
			get
			{
				return this._usError;
			}
			set
			{
				this._usError = value;
			}
		}

		/// <summary>
		/// Gets or sets the reference number.
		/// </summary>
		/// <value>The reference number.</value>
		public Guid ReferenceNumber
		{
			get
			{
				return this._guidReferenceNumber;
			}
			set
			{
				this._guidReferenceNumber = value;
			}
		}
		/// <summary>
		/// Gets or sets the writer callback.
		/// </summary>
		/// <value>The writer callback.</value>
		public PNIOWriterCallback WriterCallback
		{
			get
			{
				return this._WriterCallback;
			}
			set
			{
				this._WriterCallback = value;
			}
		}
		/// <summary>
		/// Gets or sets the reader callback.
		/// </summary>
		/// <value>The reader callback.</value>
		public PNIOReaderCallback ReaderCallback
		{
			get
			{
				return this._ReaderCallback;
			}
			set
			{
				this._ReaderCallback = value;
			}
		}

		/// <summary>
		/// Gets or sets the service end callback.
		/// </summary>
		/// <value>The service end callback.</value>
		public AsyncCallback ServiceEndCallback
		{
			get
			{
				return this._ServiceEndCallback;
			}
			set
			{
				this._ServiceEndCallback = value;
			}
		}
	}

	/// <summary>
	/// Keeps one online device per instance, found lazily from the host of MasterGuid. It remembers
	/// whether that device was connected shared, so CloseService can undo the connection the same
	/// way.
	/// </summary>
	public class ProfinetServices
	{
		private IOnlineDevice _onlineDevice;

		/// <summary>
		/// Set when SendAsyncService connected through SharedConnect; CloseService then calls
		/// SharedDisconnect with the same _ConnectObject instead of Disconnect.
		/// </summary>
		private bool _bSharedConnect;
		/// <summary>
		/// Closes the service.
		/// </summary>
		public void CloseService()
		{
			// Any exception from disconnecting is swallowed, and nothing happens when no online
			// device was ever obtained.
			try
			{
				if (_onlineDevice == null)
					return;
				if (_bSharedConnect)
				{
					if (_onlineDevice as IOnlineDevice3 != null)
					{
						(_onlineDevice as IOnlineDevice3).SharedDisconnect(_ConnectObject);
					}
				}
				else
				{
					_onlineDevice.Disconnect();
				}
			}
			catch { }
		}

		internal Guid MasterGuid
		{
			get
			{
				return this._masterGuid;
			}
			set
			{
				this._masterGuid = value;
			}
		}
		internal uint SlaveAddress
		{
			get
			{
				return this._uiSlaveAddress;
			}
			set
			{
				this._uiSlaveAddress = value;
			}
		}

		private uint _uiSlaveAddress;
		internal System.Windows.Forms.ProgressBar ProgressBar
		{
			get
			{
				return this._progress;
			}
			set
			{
				this._progress = value;
			}
		}
		private System.Windows.Forms.ProgressBar _progress;
		/// <summary>
		/// Starts at MasterGuid and follows ParentObjectGuid until it is empty, then returns that
		/// topmost object stub; returns null when there is no primary project.
		/// </summary>
		private IMetaObjectStub GetHost()
		{
			IProject activeProject = SystemInstances.Engine.Projects.PrimaryProject;

			if (activeProject != null)
			{
				int iProjectHandle = activeProject.Handle;

				//Get meta information for the device object
				IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, _masterGuid);

				while (metaObject.ParentObjectGuid != Guid.Empty)
				{
					metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, metaObject.ParentObjectGuid);
				}
				return metaObject;
			}
			return null;
		}
		/// <summary>
		/// Identity token passed to both SharedConnect and SharedDisconnect, so it must stay the
		/// same object for the life of this instance.
		/// </summary>
		private Object _ConnectObject = new Object();
		/// <summary>
		/// Gets the host's online device once and keeps it. If GetOnlineDevice fails, the field
		/// stays null and SendAsyncService later returns false; without a host, an error message is
		/// shown.
		/// </summary>
		private void GetOnlineService()
		{
			if (_onlineDevice == null)
			{
				IMetaObjectStub host = GetHost();
				if (host != null && host.ObjectGuid != Guid.Empty)
				{
					if (_onlineDevice == null)
						try
						{
							_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(host.ObjectGuid);
						}
						catch
						{
						}
				}
				else
					SystemInstances.Engine.MessageService.Error(Strings.No_Gateway);
			}
		}

		private Guid _masterGuid = Guid.Empty;

		/// <summary>
		/// Each Send*Service wrapper binds the command's Write and Read as the request and reply
		/// callbacks and tags the request with the matching service type.
		/// </summary>
		internal bool SendGetDiagService(GetDiagCommand cmd, AsyncCallback ServiceEndCallback)
		{
			return SendProfinetService(ProfinetOnlineService.ServicType.GET_DIAG, cmd, new PNIOWriterCallback(cmd.Write), new PNIOReaderCallback(cmd.Read), ServiceEndCallback);
		}
		internal bool SendAckDiagService(AckDiagCommand cmd, AsyncCallback ServiceEndCallback)
		{
			return SendProfinetService(ProfinetOnlineService.ServicType.ACK_DIAG, cmd, new PNIOWriterCallback(cmd.Write), new PNIOReaderCallback(cmd.Read), ServiceEndCallback);
		}

		internal bool SendRecordDataReadService(RecordDataReadCommand cmd, AsyncCallback ServiceEndCallback)
		{
			return SendProfinetService(ProfinetOnlineService.ServicType.RECORD_DATA_READ, cmd, new PNIOWriterCallback(cmd.Write), new PNIOReaderCallback(cmd.Read), ServiceEndCallback);
		}

		internal bool SendRecordDataWriteService(RecordDataWriteCommand cmd, AsyncCallback ServiceEndCallback)
		{
			return SendProfinetService(ProfinetOnlineService.ServicType.RECORD_DATA_WRITE, cmd, new PNIOWriterCallback(cmd.Write), new PNIOReaderCallback(cmd.Read), ServiceEndCallback);
		}

		internal bool SendResetFactorySettingsService(ResetFactorySettingsCommand cmd, AsyncCallback ServiceEndCallback)
		{
			return SendProfinetService(ProfinetOnlineService.ServicType.RESET_FACTORY_SETTINGS, cmd, new PNIOWriterCallback(cmd.Write), new PNIOReaderCallback(cmd.Read), ServiceEndCallback);
		}

		/// <summary>
		/// Returns false if MasterGuid was never set or no host is found. Otherwise it builds a
		/// fresh ProfinetOnlineService, and so a new reference GUID, fills the header from the
		/// master's module instance and SlaveAddress, makes sure the online device exists, and
		/// sends. A true result means only that the request was started.
		/// </summary>
		internal bool SendProfinetService(ProfinetOnlineService.ServicType serviceType, object service, PNIOWriterCallback writercallback, PNIOReaderCallback readercallback, AsyncCallback ServiceEndCallback)
		{
			if (_masterGuid != Guid.Empty)
			{
				ProfinetOnlineService onlinesvc = new ProfinetOnlineService();

				IMetaObjectStub host = GetHost();
				if (host == null)
					return false;
				IMetaObject metaObjectHost = SystemInstances.ObjectMgr.GetObjectToRead(host.ProjectHandle, host.ObjectGuid);
				IMetaObject metaMaster = SystemInstances.ObjectMgr.GetObjectToRead(host.ProjectHandle, this._masterGuid);
				onlinesvc.ModuleInstance = GetModuleInstance(metaMaster.Object as IDeviceObject);
				onlinesvc.SlaveAddress = SlaveAddress;
				onlinesvc.serviceType = serviceType;
				onlinesvc.service = service;
				onlinesvc.WriterCallback = writercallback;
				onlinesvc.ReaderCallback = readercallback;
				onlinesvc.ServiceEndCallback = ServiceEndCallback;
				GetOnlineService();
				return SendAsyncService(onlinesvc);
			}
			return false;
		}

		internal bool SendAsyncService(ProfinetOnlineService etcservice)
		{
			if (_onlineDevice == null)
				return false;
			try
			{
				// Prefers a shared connect when the device supports IOnlineDevice3, and falls back
				// to a plain Connect if that did not connect. Connection errors are only reported;
				// the IsConnected check below decides the result.
				if (!_onlineDevice.IsConnected)
				{
					if (_onlineDevice as IOnlineDevice3 != null)
					{
						(_onlineDevice as IOnlineDevice3).SharedConnect(_ConnectObject);
						_bSharedConnect = true;
					}
				}
				if (!_onlineDevice.IsConnected)
				{
					_onlineDevice.Connect();
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			if (_onlineDevice.IsConnected)
			{
				//open ETC generic service channel
				ushort usCommandGroup = (ushort)ProfinetOnlineService.CommandGroup.ETC_SG;
				// Header layout in order: module instance (4 bytes), slave address (4), reference
				// GUID (16), service type (1), then zero fill bytes.
				ITaggedServiceWriter writer = _onlineDevice.CreateService(usCommandGroup, (ushort)ProfinetOnlineService.EtcCommands.ETCCommand);
				IComplexNodeWriter svcwriter = writer.AddComplexTag(ProfinetOnlineService.TAG_ETC_SERVICE);
				var header = svcwriter.AddDataTag(ProfinetOnlineService.TAG_ETC_SENDHEADER, ContentAlignment.Align40);
				header.Write(etcservice.ModuleInstance);
				header.Write(etcservice.SlaveAddress);
				header.Write(etcservice.ReferenceNumber.ToByteArray());
				header.Write((byte)etcservice.serviceType);
				header.AlignWithFillByte(0);
				// The data tag is added only when there is a writer callback; for example,
				// GetDiagCommand.Write puts API, slot and subslot into it.
				if (etcservice.WriterCallback != null)
				{
					var data = svcwriter.AddDataTag(ProfinetOnlineService.TAG_ETC_SENDDATA, ContentAlignment.Align40);
					etcservice.WriterCallback(data, etcservice);
					data.AlignWithFillByte(0);
				}

				// The request object travels as AsyncState; when the result reports a synchronous
				// finish, EtcCallback is called here directly.
				IAsyncResult result = _onlineDevice.BeginExecuteService(writer, new AsyncCallback(EtcCallback), etcservice);
				if (result.CompletedSynchronously)
					EtcCallback(result);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Any failure in EndExecuteService leaves reader null, so nothing is parsed and no end
		/// callback runs. Error is reset to 0 on every reply, including replies to resends.
		/// </summary>
		private void EtcCallback(IAsyncResult result)
		{

			IServiceReader reader = null;
			try
			{
				reader = _onlineDevice.EndExecuteService(result);
			}
			catch
			{
			}
			ProfinetOnlineService etcservice = result.AsyncState as ProfinetOnlineService;
			etcservice.Error = 0;
			bool Called = false;
			if (reader != null)
			{
				Guid refnr = Guid.Empty;
				foreach (IServiceTagReader taggedReader in reader)
				{
					// A top-level data tag 0xFF7F carries a 16-bit return code: 769 or 770 end the
					// request with that code in Error, and 10 schedules a resend.
					if (taggedReader.IsDataTag && taggedReader.TagId == 0XFF7F)
					{
						ushort tagReturnCode = taggedReader.ReadUShort();
						if (tagReturnCode == 770 || tagReturnCode == 769)
						{
							if (etcservice.ServiceEndCallback != null)
							{
								etcservice.Error = tagReturnCode;
								etcservice.ServiceEndCallback(result);
							}
						}
						// On code 10 the progress bar steps by one and wraps to Minimum once it
						// reaches Maximum, so with a range of 0 to 100 it goes from 100 back to 0.
						// A Forms timer then resends the same request, with the same reference
						// GUID, after 10 ms, and the method returns without calling the end
						// callback.
						if (tagReturnCode == 10)
						{
							if (this._progress != null)
							{
								if (this._progress.Value < this._progress.Maximum)
									this._progress.Value += 1;
								else
									this._progress.Value = this._progress.Minimum;
							}
							Timer resentTimer = new Timer();
							resentTimer.Interval = 10;
							resentTimer.Tick += new EventHandler(resentTimer_Tick);
							resentTimer.Tag = etcservice;
							resentTimer.Start();
							return;
						}
					}
					// In the service complex tag, the receive header must come before the receive
					// data. The GUID read from the header is compared with this request's
					// ReferenceNumber, and the data goes to the reader callback only on a match. A
					// header that is not a valid GUID leaves refnr empty, so the data is skipped.
					if (!taggedReader.IsDataTag && taggedReader.TagId == ProfinetOnlineService.TAG_ETC_SERVICE)
					{
						foreach (IServiceTagReader subTaggedReader in taggedReader)
						{
							if (subTaggedReader.IsDataTag)
							{
								switch (subTaggedReader.TagId)
								{
									case ProfinetOnlineService.TAG_ETC_RECEIVEHEADER:
										byte[] brefnr = subTaggedReader.ReadBytes();
										try
										{
											refnr = new Guid(brefnr);
										}
										catch { }
										break;
									case ProfinetOnlineService.TAG_ETC_RECEIVEDATA:
										if (etcservice.ReaderCallback != null && etcservice.ReferenceNumber == refnr)
										{
											Called = etcservice.ReaderCallback(subTaggedReader, etcservice);
										}
										break;
								}
							}
						}
					}
					// Once the reader callback returns true, no further top-level tags are read.
					if (Called)
						break;
				}
			}
			// Runs only after the reader callback reported success; a reply without matching data
			// calls nothing more here.
			if (Called && etcservice.ServiceEndCallback != null)
			{
				etcservice.ServiceEndCallback(result);
			}
		}

		/// <summary>
		/// Stops the timer first so it fires only once, then resends the request stored in Tag
		/// through SendAsyncService.
		/// </summary>
		private void resentTimer_Tick(object sender, EventArgs e)
		{
			Timer resentTimer = sender as Timer;
			if (resentTimer != null)
			{
				resentTimer.Stop();
				ProfinetOnlineService etcservice = resentTimer.Tag as ProfinetOnlineService;
				if (etcservice != null)
				{
					SendAsyncService(etcservice);
				}
			}

		}

		/// <summary>
		/// Walks up from rootDevice, resolving explicit connectors to their device, until it finds
		/// a device with a non-empty Gateway in its communication settings or the parent chain
		/// ends. It then visits that device's module tree depth first and counts connectors whose
		/// ModuleType equals rootDevice's type. When it reaches the connector whose object GUID is
		/// rootDevice's, it returns the count of matches before it; a root that is the third
		/// matching connector gives 2. A non-device start gives 0.
		/// </summary>
		private uint GetModuleInstance(IDeviceObject rootDevice)
		{
			bool bFound = false;
			uint moduleInstance = 0;
			IDeviceObject3 deviceObject = null;
			Guid fromobjectGuid = ((IObject)rootDevice).MetaObject.ObjectGuid;
			IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(((IObject)rootDevice).MetaObject.ProjectHandle, fromobjectGuid);
			if (typeof(IDeviceObject).IsAssignableFrom(metaObject.ObjectType))
			{
				do
				{
					IMetaObject _fromObject = SystemInstances.ObjectMgr.GetObjectToRead(((IObject)rootDevice).MetaObject.ProjectHandle, fromobjectGuid);
					IDeviceObject currentdevice = null;
					if (_fromObject.Object is IDeviceObject)
						currentdevice = (IDeviceObject)_fromObject.Object;
					if (_fromObject.Object is IExplicitConnector)
					{
						var IModuleconnector = _fromObject.Object as IExplicitConnector;
						currentdevice = IModuleconnector.GetDeviceObject();
						if (currentdevice != null)
						{
							fromobjectGuid = ((IObject)currentdevice).MetaObject.ObjectGuid;
						}

					}
					if (currentdevice != null && currentdevice.CommunicationSettings.Gateway != Guid.Empty)
					{
						bFound = true;
						deviceObject = (IDeviceObject3)currentdevice;
					}

					else
					{
						fromobjectGuid = _fromObject.ParentObjectGuid;
						if (fromobjectGuid == Guid.Empty)
						{
							bFound = true;
							deviceObject = (IDeviceObject3)currentdevice;
						}
					}
				} while (!bFound);
			}
			if (bFound)
			{
				IIoModuleIterator iterator = deviceObject.CreateModuleIterator();

				int depth = 0;
				do
				{
					if (iterator.Current.IsConnector)
					{
						IIoModuleEditorHelper oIModEditorHelper = iterator.Current.CreateEditorHelper();
						IConnector conn = oIModEditorHelper.GetConnector(false);
						if (conn.ModuleType == rootDevice.DeviceIdentification.Type)
						{
							if (oIModEditorHelper.ObjectGuid == ((IObject)rootDevice).MetaObject.ObjectGuid)
							{
								((IDisposable)oIModEditorHelper).Dispose();
								return moduleInstance;
							}
							moduleInstance++;
						}
						((IDisposable)oIModEditorHelper).Dispose();
					}

					// Depth-first step: move to the first child if there is one; otherwise move to
					// the next sibling, climbing up while none exists. Depth counts levels below
					// the start, and the loop ends when it drops back to 0.
					if (!iterator.MoveToFirstChild())
						while (!iterator.MoveToNextSibling() && depth > 0)
						{
							iterator.MoveToParent();
							depth--;
						}
					else
						depth++;
				} while (depth > 0);
			}
			return moduleInstance;
		}

	}
}
