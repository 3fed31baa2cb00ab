/*
 * Provides the online tab of an EtherCAT slave connector editor. It shows the slave's current and
 * requested state, sends state-change commands, and moves firmware files and EEPROM images between
 * disk and the slave. Reload puts the master GUID and slave address into the shared services
 * object. A parameter change only marks the page, and the next Paint repeats Reload. Each transfer
 * goes through services.SendETCService: FileWriter encodes each packet, FileReader decodes each
 * reply and asks for the next packet, and a finished callback saves, verifies or reports errors.
 * One ETCUpDownload object carries the transfer's state across all packets.
 */
using PELTELOR.ElreVia.Core.Online;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceEditorEthercat;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;


namespace PELTELOR.ElreVia.Ethercat
{
    [AssociatedOnlineHelpTopicAttribute("core_EtherCAT_Configuration_Editor.chm::/Ethercat_Online.htm")]
	public partial class EtherCATOnlinePage : System.Windows.Forms.UserControl, PELTELOR.ElreVia.DeviceEditor.IEditorPage, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance2, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance
	{
	
		public EtherCATOnlinePage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public Control Control
		{
			get 
			{
				return this;
			}
		}

		public System.Drawing.Icon Icon
		{
			get 
			{
				return null;
			}
		}

		public string PageName
		{
			get 
			{
				return Strings.EtherCATOnlinePageName;
			}
		}

		public string PageIdentifier
		{
			get
			{
				return "EthercatOnlinePage";
			}
		}

		/// <summary>
		/// Shared transport for every command and transfer on this page; Reload fills in its
		/// progress bar, master GUID and slave address before any button can use it.
		/// </summary>
		private ETCServices services = new ETCServices();
		#region IEditorPage Members

		/// <summary>
		/// Needed by Reload, EnableGroups and CreateWatchParameter. Reload and CreateWatchParameter
		/// dereference it without a null check, so it must be assigned before the first Reload.
		/// </summary>
		private EthercatSlaveConnectorEditor _editor;

		internal EthercatSlaveConnectorEditor Editor
		{
			get
			{
				return _editor; 
			}
			set
			{
				_editor = value;
			}
		}
		/// <summary>
		/// Frame that raises ParameterChanged and supplies the slave device object and connectors
		/// used by Reload, PrepareWatchParameter and the EEPROM handlers.
		/// </summary>
		private IConnectorEditorFrame _ParentFrame = null;
		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get
			{
				return _ParentFrame;
			}
			set
			{ 
				// Assigning null detaches the handler from the stored frame. A non-null value is
				// stored and gets the handler attached.
				if (value == null && _ParentFrame != null)
				{
					_ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
				}
				else if (value != null)
				{
					_ParentFrame = value;
					_ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
				}
			}
		}

		/// <summary>
		/// Identifies which connector of the frame holds the slave address and identity parameters;
		/// -1 until the host sets it.
		/// </summary>
		int _ConnectorId = -1;
		public int ConnectorId
		{
			get
			{
				return _ConnectorId;
			}
			set
			{
				_ConnectorId = value;
			}
		}

		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			// Only marks the page; the reload is deferred to the next Paint, so several parameter
			// changes in a row lead to a single Reload.
			_bReload = true;
		}

		public void Reload()
		{
			try 
			{
				// Watch setup may fail, for example when no frame or compile context is ready;
				// that must not stop the address setup below.
				PrepareWatchParameter();
			}
			catch{}
			EnableGroups();
			services.ProgressBar = _progress;
			IConnector master = _editor.GetConnectorMaster();
			if (master != null)
			{
				IMetaObject hostMeta = master.GetDeviceObject().MetaObject;
				if (hostMeta != null)
				{
					services.MasterGuid = hostMeta.ObjectGuid;
				}

				//here I need autoaddress of slave
				bool isAutoconfig = false;
				// Without an autoconfig parameter on the master, SlaveAddress keeps its previous
				// value.
				if (master.HostParameterSet.Contains(ETCConstants.ETC_AUTOCONFIG))
				{
					IParameter autoconfig = master.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG);
					if(!string.IsNullOrEmpty(autoconfig.Value))
					{
						int tmp;
						int.TryParse(autoconfig.Value, out tmp);
						// Only bit 0 of the parsed value counts: "3" selects auto addressing, "2"
						// does not, and an unparsable string leaves tmp at 0, which means manual.
						isAutoconfig = (tmp & 1) != 0;
					}
					if (isAutoconfig)
					{
						IMetaObject slaveMeta = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject;
						if (slaveMeta != null)
						{
							// The auto address is offset by 1001; if CalculateAutoAddress returned
							// 4, the slave is addressed as 1005. The ushort cast wraps values
							// above 65535.
							services.SlaveAddress = (ushort)(ETCHelper.CalculateAutoAddress
							                                 (slaveMeta.ObjectGuid, slaveMeta.ProjectHandle) + 1001);
						}
					}
					else
					{
						IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
						if (connector.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
						{
							string adress = connector.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR).Value;
							if (!string.IsNullOrEmpty(adress))
							{
								ushort u = 0;
								// An unparsable address leaves u at 0 because TryParse writes 0 on
								// failure.
								ushort.TryParse(adress, out u);
								services.SlaveAddress = u;
							}
						}
					}
				}
			}
		}

		public void Save(bool bCommit)
		{
		}
		
		#endregion

		
		private void EnableGroups()
		{
			// Treated as offline unless an online application is attached and in Login state; any
			// exception while querying also leaves the page offline.
			bool bOnline = false;
			System.Guid guid =  System.Guid.Empty;
			try 
			{
				if (_editor != null)
				{
					guid = _editor.OnlineState.OnlineApplication;
				}
				if (guid != System.Guid.Empty)
				{
					IOnlineApplication iOnlineApp = SystemInstances.OnlineMgr.GetApplication(guid);
					if (iOnlineApp.ApplicationState == ApplicationState.Login)
					{
						bOnline = true;
					}
				}
			}
			catch{}
			
			_grpEeprom.Enabled = bOnline;
			if (_editor != null && _editor.XmlHelper !=null)
			{
				// FoE needs both a logged-in application and a device description that declares
				// FoE support.
				_grpFoE.Enabled = _editor.XmlHelper.HasFoE() && bOnline;
				// Enabled from the config data alone, but it sits inside the EEPROM group, so it
				// is only usable while that group is enabled.
				_btWriteEEpromXML.Enabled = _editor.XmlHelper.ConfigData.Length > 0;
			}
			
			_grpStateMachine.Enabled = bOnline;
		}

		private void OnOffButtons(bool bOn)
		{
			// false starts a transfer: progress is reset and shown, and all transfer buttons are
			// disabled so a second transfer cannot start. true ends it, hides the bar and
			// re-enables the buttons.
			if (!bOn)
			{
				_progress.Value = 0;
			}
			_progress.Visible = !bOn;

			_btDownload.Enabled = bOn;	
			_btUpload.Enabled = bOn; 
			_btWriteEeprom.Enabled = bOn;
			_btReadEeprom.Enabled = bOn;
			_btWriteEEpromXML.Enabled = bOn;
		}
				
		private void _btInit_Click(object sender, System.EventArgs e)
		{
			ETCopModeCommand opModeCommand = new ETCopModeCommand(ETCopModeCommand.OpModes.Init);
			services.SendOpModeService(opModeCommand);
		}

		private void _btBootstrap_Click(object sender, System.EventArgs e)
		{
			// The EEPROM group is disabled at once rather than waiting for OnOvrChanged to report
			// the bootstrap state.
			_grpEeprom.Enabled = false;
			ETCopModeCommand opModeCommand = new ETCopModeCommand(ETCopModeCommand.OpModes.Bootstrap);
			services.SendOpModeService(opModeCommand);
		}

		private void _btSaveOp_Click(object sender, System.EventArgs e)
		{
			ETCopModeCommand opModeCommand = new ETCopModeCommand(ETCopModeCommand.OpModes.SafeOp);
			services.SendOpModeService(opModeCommand);		
		}

		private void _btPreOp_Click(object sender, System.EventArgs e)
		{
			ETCopModeCommand opModeCommand = new ETCopModeCommand(ETCopModeCommand.OpModes.Preop);
			services.SendOpModeService(opModeCommand);
		}

		private void _btOp_Click(object sender, System.EventArgs e)
		{
			ETCopModeCommand opModeCommand = new ETCopModeCommand(ETCopModeCommand.OpModes.Operational);
			services.SendOpModeService(opModeCommand);		
		}

		#region File Up- and Download
		/// <summary>
		/// Serializes one request packet. Its layout must match what FileReader skips: an 81-byte
		/// zero-padded ASCII name, padding to the next boundary (3 bytes, giving 84), the password,
		/// the opcode byte, 3 more padding bytes, the complete size and the offset.
		/// </summary>
		private void FileWriter(IDataNodeWriter writer, IETCOnlineService etcService)
		{
			ETCUpDownload request = etcService.Service as ETCUpDownload;
			if (request != null)
			{
				byte[] filename = new byte[81];
				System.Text.ASCIIEncoding temp = new System.Text.ASCIIEncoding();
				// A name longer than 81 ASCII bytes makes CopyTo throw; shorter names stay
				// zero-terminated by the array's default bytes.
				temp.GetBytes(request.stFoeFileName).CopyTo(filename, 0);
				writer.Write(filename, 0, 81);
				writer.AlignWithFillByte(0x00);
				writer.Write(request.uiPassword);

				writer.Write((byte)request.byResponse);
				writer.AlignWithFillByte(0x00);

				writer.Write(request.uiCompleteDataSize);

				writer.Write(request.uiPacketOffset);
				// Only write-direction requests carry a payload: the packet size followed by that
				// many bytes taken from byData at the current offset. Read requests send a single
				// zero byte instead.
				if (etcService.ServiceType == ETCOnlineServiceType.DOWNLOAD_REQUEST ||
				    etcService.ServiceType == ETCOnlineServiceType.EEPROM_WRITE_REQUEST)
				{
					writer.Write(request.uiPacketSize);
					if (request.uiPacketSize > 0)
					{
						byte[] data = new byte[request.uiPacketSize];
						Buffer.BlockCopy(request.byData, (int)request.uiPacketOffset, data, 0, request.uiPacketSize);
						writer.Write(data);
					}
				}
				else
				{
					writer.Write((byte)0);
				}
			}
		}

		/// <summary>
		/// Completion callback for firmware downloads and EEPROM writes, and also for the EEPROM
		/// read-back it starts itself. The read-back returns here with ReadResponse and is checked
		/// against the bytes that were written.
		/// </summary>
		public void DownloadServiceFinished(IAsyncResult result)
		{
			ETCOnlineService etcService = result.AsyncState as ETCOnlineService;
			if (etcService != null)
			{
				ETCUpDownload request = etcService.Service as ETCUpDownload;
				if (request != null)
				{
					if (request.byResponse == ETCUpDownload.Response.ReadResponse)
					{
						bool bError = false;
						// A length mismatch counts as a failed verify, just like any differing
						// byte; the loop does not stop at the first difference.
						if (request.byCompareData.Length == request.byData.Length)
						{
							for (int i = 0; i < request.byData.Length; i++)
							{
								if (request.byData[i] != request.byCompareData[i])
								{
									bError = true;
								}
							}
						}
						else
						{
							bError = true;
						}
						if (bError)
						{
							EtherCATMessage message = new EtherCATMessage(Strings.VerifyEepromFailed, 
							                                              Severity.Warning, Guid.Empty, 0);
							SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
						}
					}
					// After a successful EEPROM write, the same data is read back. byCompareData
					// keeps the written bytes, and this method is passed as the callback again, so
					// the read's result reaches the ReadResponse branch above.
					if (request.byResponse == ETCUpDownload.Response.WriteResponse && 
					    etcService.ServiceType == ETCOnlineServiceType.EEPROM_WRITE_REQUEST)
					{
						ETCUpDownload request2 = new ETCUpDownload();						
						request2.stFilename = string.Empty;
						request2.uiCompleteDataSize = request.uiCompleteDataSize;
						request2.uiPacketOffset = 0;
						request2.byData = new byte[0];
						request2.byCompareData = request.byData;
						request2.uiPacketSize = 0;
						// always read one byte too.
						if (request2.uiPacketSize == request2.uiCompleteDataSize)
						{
							request2.uiPacketSize--;
						}

						OnOffButtons(false);
						_progress.Maximum = 512;
						services.SendETCService(ETCOnlineServiceType.EEPROM_READ_REQUEST, 
						                        request2, 
						                        new EtcWriterCallback(FileWriter), 
						                        new EtcReaderCallback(FileReader), 
						                        new AsyncCallback(DownloadServiceFinished));					
						// Returns early so the buttons stay disabled while the verify read runs.
						return;
					}
					if (request.byResponse == ETCUpDownload.Response.ErrorResponse)
					{
						ShowUpDownloadError(request);
					}
				}
			}

			OnOffButtons(true);
		}

		/// <summary>
		/// Completion callback for FoE uploads and EEPROM reads: on ReadResponse it writes the
		/// first uiCompleteDataSize bytes to the local path chosen in the save dialog.
		/// </summary>
		public void UploadServiceFinished(IAsyncResult result)
		{
			ETCOnlineService etcService = result.AsyncState as ETCOnlineService;
			if (etcService != null)
			{
				ETCUpDownload request = etcService.Service as ETCUpDownload;
				if (request != null)
				{
					if (request.byResponse == ETCUpDownload.Response.ReadResponse)
					{
						try
						{
							using (Stream writer = File.Create(request.stFilename))
							{
								writer.Write(request.byData, 0, (int)request.uiCompleteDataSize);
								writer.Close();
							}
						}
						catch{}

					}
					if (request.byResponse == ETCUpDownload.Response.ErrorResponse)
					{
						ShowUpDownloadError(request);
					}
				}
			}
			OnOffButtons(true);
		}

		internal void ShowUpDownloadError(ETCUpDownload fileservice)
		{
			// 4 Byte FoEErrorCode + ErrorText
			uint uiErrorCode = fileservice.byData[0] + fileservice.byData[1] * 256U + fileservice.byData[2] * 65536U + fileservice.byData[3] * 16777216U;
			string stText = string.Empty;
			// The bytes after the code are read as text, one char per byte, up to the complete
			// data size.
			for (int i = 4; i < fileservice.uiCompleteDataSize; i++)
			{
				stText += (char)fileservice.byData[i];
			}                            

			string errorText = string.Empty;
			switch (uiErrorCode)
			{
				case 0: 
					errorText = Strings.ErrorECATFoE_0;
					break;
				case 1:
					errorText = Strings.ErrorECATFoE_1;
					break;
				case 2:
					errorText = Strings.ErrorECATFoE_2;
					break;
				case 3:
					errorText = Strings.ErrorECATFoE_3;
					break;
				case 4:
					errorText = Strings.ErrorECATFoE_4;
					break;
				case 5:
					errorText = Strings.ErrorECATFoE_5;
					break;
				case 6:
					errorText = Strings.ErrorECATFoE_6;
					break;
				case 7:
					errorText = Strings.ErrorECATFoE_7;
					break;
				case 8:
					errorText = Strings.ErrorECATFoE_8;
					break;
				case 9:
					errorText = Strings.ErrorECATFoE_9;
					break;
				case 10:
					errorText = Strings.ErrorECATFoE_10;
					break;
				case 200:
					errorText = Strings.ErrorECATFoE_200;
					break;
				case 201:
					errorText = Strings.ErrorECATFoE_201;
					break;
				case 202:
					errorText = Strings.ErrorECATFoE_202;
					break;
				default:
					// Unlisted codes show the numeric code and the text sent by the slave; the
					// listed codes use fixed localized texts and ignore that text.
					errorText = String.Format(Strings.ErrorECATFoE_GeneralError, uiErrorCode, stText);
					break;
				
			}


			EtherCATMessage message = new EtherCATMessage(errorText, Severity.Warning, System.Guid.Empty, 0);
			SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
		}

		/// <summary>
		/// Decodes one reply into the same ETCUpDownload object that the request came from.
		/// Returning false means a follow-up packet has been sent and the transfer continues.
		/// Returning true ends it and the finished callback runs.
		/// </summary>
		private bool FileReader(IServiceTagReader reader, IETCOnlineService etcService)
		{
			ETCUpDownload response = etcService.Service as ETCUpDownload;
			try
			{
				if (response != null)
				{
				 	reader.ReadBytes(84);	// 81 Byte Filename + 3 Byte Padding
					reader.ReadUInt();		// Password
					response.byResponse = (ETCUpDownload.Response)reader.ReadByte();	// OpCode
					reader.ReadBytes(3);	// 3 Byte Padding
					uint uiFileSize = reader.ReadUInt();		// complete file size
					uint uiFileOffset = reader.ReadUInt();		// Offset
					ushort uiDataSize = reader.ReadUShort();	// Data Size
					byte[] filepart = reader.ReadBytes();		// Read remaining equals data
					if (response.byResponse == ETCUpDownload.Response.ReadResponse)
					{
						// The first read reply (offset 0) allocates the whole buffer from the
						// announced size; later replies copy into it.
						if (uiFileOffset == 0)
						{
							// 1st message ->prealloc 
							response.byData = new byte[uiFileSize];
						}
						response.uiPacketSize = uiDataSize;
						response.uiCompleteDataSize = uiFileSize;
						// A part that would run past the buffer is dropped rather than copied.
						if (response.byData.Length >= uiFileOffset + uiDataSize)
						{
							Buffer.BlockCopy(filepart, 0, response.byData, (int)uiFileOffset, uiDataSize);
						}

						// Example: a 2000-byte file read in 1000-byte parts ends after the reply
						// at offset 1000, because 2000 is not greater than 1000 + 1000.
						if (uiFileSize > uiFileOffset + uiDataSize)
						{
							// get next Data-Packet
							response.uiPacketOffset += uiDataSize;
							services.SendAsyncService(etcService);
							return false;
						}
					}
					// Write chunking: after the first packet, later packets hold up to 1000 bytes.
					// A 2500-byte file starting with 255 bytes goes out as 255, 1000, 1000 and 245
					// bytes. A 100-byte file starts with 99 bytes and then sends 1.
					if (response.byResponse == ETCUpDownload.Response.WriteResponse &&
					    response.uiPacketOffset + response.uiPacketSize < response.uiCompleteDataSize)
					{
						// write request and next pkg available
						response.uiPacketOffset += response.uiPacketSize;
						uint nextRest = response.uiCompleteDataSize - response.uiPacketOffset;
						if (nextRest > 1000)
						{
							nextRest = 1000;
						}
						response.uiPacketSize = (ushort)nextRest;
						services.SendAsyncService(etcService);
						return false;
					}
					if (response.byResponse == ETCUpDownload.Response.ErrorResponse)
					{
						// An error reply replaces byData with the slave's error payload, which
						// ShowUpDownloadError later decodes from byte 0.
						response.byData = new byte[uiFileSize];
						if (response.byData.Length >= uiFileOffset + uiDataSize)
						{
							Buffer.BlockCopy(filepart, 0, response.byData, (int)uiFileOffset, uiDataSize);
						}

					}
					response.uiCompleteDataSize = uiFileSize;
				}
				return true;
			}
			catch
			{
				// A decode failure ends the transfer with a size of 0, which also skips the
				// progress update below.
				response.uiCompleteDataSize = 0;
				return true;
			}
			finally
			{
				if (response != null && response.uiCompleteDataSize > 0)
				{
					// Example: with Maximum 1024, a 4096-byte total and a packet ending at byte
					// 2000, the bar shows 2000 * 1024 / 4096 = 500. The long multiplication avoids
					// uint overflow, and Math.Min caps the value.
					int percentage =
						(int)((response.uiPacketOffset + response.uiPacketSize) * (long)_progress.Maximum / response.uiCompleteDataSize);
					percentage = Math.Min(percentage, _progress.Maximum );
					_progress.Value = percentage;
				}
			}
		}
		
		private void _btDownload_Click(object sender, System.EventArgs e)
		{
		
			openFileDialog1.Filter = Strings.EtherCATFirmwareFiles_Filter;
			openFileDialog1.DefaultExt = "efw";
			if( DialogResult.OK == openFileDialog1.ShowDialog() )
			{
				FileUpDownloadForm updownDlg = new FileUpDownloadForm();
				// The FoE name sent to the slave defaults to the local file name without extension
				// and can be changed in the dialog, together with the password.
				updownDlg.FileName = Path.GetFileNameWithoutExtension(openFileDialog1.FileName);
				if( DialogResult.OK == updownDlg.ShowDialog() )
				{
					Stream filereader = null;
					if( File.Exists(openFileDialog1.FileName) )
					{
						filereader = File.Open(openFileDialog1.FileName, FileMode.Open, FileAccess.Read);
						if (filereader != null)
						{
							ETCUpDownload request = new ETCUpDownload();
							request.uiPassword = updownDlg.Password;
							request.stFoeFileName = updownDlg.FileName;
							request.uiCompleteDataSize = (uint)filereader.Length;
							request.uiPacketOffset = 0;
							// The whole file is loaded into memory up front; FileWriter then
							// slices packets out of byData.
							request.byData = new byte[request.uiCompleteDataSize];
							request.uiPacketSize = (ushort)Math.Min(255, request.uiCompleteDataSize);
							// always read one byte too.
							if (request.uiPacketSize == request.uiCompleteDataSize)
							{
								request.uiPacketSize--;
							}

							filereader.Read(request.byData, 0, (int)request.uiCompleteDataSize);
							filereader.Close();

							OnOffButtons(false);

							_progress.Maximum = 1024;

							services.SendETCService(ETCOnlineServiceType.DOWNLOAD_REQUEST, 
							                        request, 
							                        new EtcWriterCallback(FileWriter), 
							                        new EtcReaderCallback(FileReader), 
							                        new AsyncCallback(DownloadServiceFinished));
						}
					}		
				}
			}		
		}

		/// <summary>
		/// The size is unknown before the transfer starts, so it goes out as 0 and FileReader
		/// allocates the buffer when the first reply at offset 0 arrives.
		/// </summary>
		private void _btUpload_Click(object sender, System.EventArgs e)
		{
		
			saveFileDialog1.Filter = Strings.EtherCATFirmwareFiles_Filter;
			saveFileDialog1.DefaultExt = "efw";
			if( DialogResult.OK == saveFileDialog1.ShowDialog() )
			{
				FileUpDownloadForm updownDlg = new FileUpDownloadForm();
				updownDlg.FileName = Path.GetFileNameWithoutExtension(saveFileDialog1.FileName);
				if( DialogResult.OK == updownDlg.ShowDialog() )
				{
					ETCUpDownload request = new ETCUpDownload();
					// stFilename is the local target for UploadServiceFinished; stFoeFileName is
					// the name requested from the slave.
					request.stFilename = saveFileDialog1.FileName;
					request.uiPassword = updownDlg.Password;
					request.stFoeFileName = updownDlg.FileName;
					request.uiCompleteDataSize = 0;
					request.uiPacketOffset = 0;
					request.byData = new byte[0];
					request.uiPacketSize = 0;
					OnOffButtons(false);
					
					_progress.Maximum = 1024;
					
					services.SendETCService(ETCOnlineServiceType.UPLOAD_REQUEST, 
					                        request, 
					                        new EtcWriterCallback(FileWriter), 
					                        new EtcReaderCallback(FileReader), 
					                        new AsyncCallback(UploadServiceFinished));
				}
			}
		}

		private void _btWriteEeprom_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.Filter = Strings.EtherCATTerminalConfiguration_Filter;
			openFileDialog1.DefaultExt = "bin";
			if( DialogResult.OK == openFileDialog1.ShowDialog() )
			{
				Stream filereader = null;
				if( File.Exists(openFileDialog1.FileName) )
				{
					filereader = File.Open(openFileDialog1.FileName, FileMode.Open, FileAccess.Read);
					if (filereader != null)
					{
						ETCUpDownload request = new ETCUpDownload();
						request.uiCompleteDataSize = (uint)filereader.Length;
						request.uiPacketOffset = 0;
						request.byData = new byte[request.uiCompleteDataSize];
						// The first EEPROM packet is at most 255 bytes; FileReader picks the size
						// of later packets.
						request.uiPacketSize = (ushort)Math.Min(255, request.uiCompleteDataSize);
						filereader.Read(request.byData, 0, (int)request.uiCompleteDataSize);
						filereader.Close();
						OnOffButtons(false);

						_progress.Maximum = 1024;
						services.SendETCService(ETCOnlineServiceType.EEPROM_WRITE_REQUEST, 
						                        request, 
						                        new EtcWriterCallback(FileWriter), 
						                        new EtcReaderCallback(FileReader), 
						                        new AsyncCallback(DownloadServiceFinished));
					}
				}		
			}
		}

		private void _btReadEeprom_Click(object sender, System.EventArgs e)
		{
			IDeviceObject slave  = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
			// Suggests the slave's name only the first time; a name chosen earlier in the same
			// dialog is kept.
			if (slave.MetaObject != null && saveFileDialog1.FileName == string.Empty)
			{
				saveFileDialog1.FileName = slave.MetaObject.Name;
			}
			saveFileDialog1.Filter = Strings.EtherCATTerminalConfiguration_Filter;
			saveFileDialog1.DefaultExt = "bin";
			if( DialogResult.OK == saveFileDialog1.ShowDialog() )
			{
				ETCUpDownload request = new ETCUpDownload();
				request.stFilename = saveFileDialog1.FileName;
				if (_editor != null)
				{
					// The read length comes from the device description's EEPROM size, or 2048
					// bytes when no editor is attached.
					request.uiCompleteDataSize = _editor.XmlHelper.EEpromSize;
				}
				else
				{
					request.uiCompleteDataSize = 2048;
				}
				request.uiPacketOffset = 0;
				request.byData = new byte[0];
				request.uiPacketSize = 0;
				OnOffButtons(false);
				
				_progress.Maximum = 512;
					
				services.SendETCService(ETCOnlineServiceType.EEPROM_READ_REQUEST, 
				                        request, 
				                        new EtcWriterCallback(FileWriter), 
				                        new EtcReaderCallback(FileReader), 
				                        new AsyncCallback(UploadServiceFinished));
			}		
		}
		#endregion
		#region StateMachine Watch
		/// <summary>
		/// Sets up watches on the state variables of the slave's function-block instance. Index 0
		/// of _varname is empty, so slots start at 1: slot 1 feeds the current state and slot 2 the
		/// requested state.
		/// </summary>
		public void PrepareWatchParameter()
		{
			string fbname = String.Empty;
			_numVars = _varname.Length;
			if (_ovr == null || _ovr.Length != _numVars)
			{
				_ovr = new IOnlineVarRef[_numVars];
			}

			IDeviceObject doSlave = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
			if (doSlave != null)
			{
				foreach(IConnector2 conn in doSlave.Connectors)
				{
					foreach(IRequiredLib lib in conn.DriverInfo.RequiredLibs)
					{
						foreach(IFbInstance fbInstance in lib.FbInstances)
						{
							// Matches instances whose block name starts with "etcslave", ignoring
							// case. If several match, the last one found wins.
							if (fbInstance.FbName.ToLowerInvariant().StartsWith("etcslave"))
							{
								fbname = fbInstance.Instance.Variable + ".";
							}
						}
					}
				}
				if (string.IsNullOrEmpty(fbname))
				{
					// Without a matching instance, the device object's own name is used as the
					// instance prefix.
					fbname = doSlave.MetaObject.Name + ".";
				}
			}
			// Without a slave device there is no prefix, and existing watches stay as they are.
			if (fbname != string.Empty)
			{
				for (int i = 1; i < _numVars; ++i)
				{
					CreateWatchParameter(fbname, i);
				}
			}
			
		}

		private void CreateWatchParameter(string stFBName, int nIndex)
		{
			Guid projGuid = Guid.Empty;
			IMetaObject metaObject = _editor.GetHost();
			if (metaObject != null)
			{
				IDeviceObject2 devObj = metaObject.Object as IDeviceObject2;
				if (devObj != null)
				{
					// Watches are created in the IO application of the host device; if none is
					// found, nothing changes for this slot.
					projGuid = (devObj.DriverInfo as IDriverInfo2).IoApplication;
				}
			}

			if (projGuid != System.Guid.Empty)
			{						
				// The old watch is released and unhooked first, so repeated calls from Reload or
				// OnOperatingChange never leave two handlers on one slot.
				if (_ovr[nIndex] != null)
				{
					_ovr[nIndex].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);								
					_ovr[nIndex].Release();
					_ovr[nIndex] = null;
				}				
				IVarRef varRef = null;
				try
				{
					if (SystemInstances.LanguageModelMgr.GetCompileContext(projGuid) != null)
					{
						varRef = SystemInstances.LanguageModelMgr.GetVarReference(projGuid, stFBName + _varname[nIndex]);
						_ovr[nIndex] = SystemInstances.OnlineMgr.CreateWatch(varRef);
						_ovr[nIndex].Changed += new OnlineVarRefEventHandler(OnOvrChanged);
						// Called once directly so the text boxes show the current value without
						// waiting for the first change event.
						OnOvrChanged(_ovr[nIndex]);
					}
				}
				catch
				{
					// Any failure leaves the slot empty instead of holding a half-set-up watch.
					if (_ovr[nIndex] != null)
					{
						_ovr[nIndex].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);								
						_ovr[nIndex].Release();
						_ovr[nIndex] = null;
					}
				}	
			}
		}
		
		void OnOvrChanged(IOnlineVarRef varRef)
		{
			for (int i = 1; i < _numVars; ++i)
			{
				if (varRef == _ovr[i])
				{
					string stPrint = string.Empty;
					if (varRef.State != VarRefState.OK)
					{   
						// Watch problems are shown as the state name in angle brackets instead of
						// a mode.
						stPrint = "< " + varRef.State.ToString() + " >";
					}
					else
					{
						int nValue = 0;
						
						// Any value that is not a ushort is treated as 0 and shows an empty text.
						if (varRef.Value.GetType() == typeof(ushort))
						{
							ushort shValue = (ushort)varRef.Value;
							nValue = shValue;
						}

						// Only the low four bits select the mode: 0x0012 becomes 2, which is
						// preoperational; values other than 1, 2, 3, 4 and 8 show an empty text.
						nValue &= 0x0f;
						switch (nValue)
						{
							case 1 :
								stPrint = Strings.OperationMode_Init;
								break;
							case 2 :
								stPrint = Strings.OperationMode_Preoperational;
								break;
							case 3:
								stPrint = Strings.OperationMode_BootStrap;
								// While the slave reports bootstrap, the EEPROM group is disabled;
								// EnableGroups turns it back on at the next login or state change.
								_grpEeprom.Enabled = false;
								break;
							case 4 :
								stPrint = Strings.OperationMode_SafeOperational;
								break;
							case 8 :
								stPrint = Strings.OperationMode_Operational;
								break;
							default:
								stPrint = "";
								break;
						}
					}

					switch (i)
					{
						case 1:
							_tbCurrentState.Text = stPrint;
							break;
						case 2:
							_tbRequestedState.Text = stPrint;
							break;
					}
				}
			}
		}
		/// <summary>
		/// One slot per entry of _varname; slot 0 is never filled. Released on handle destruction.
		/// </summary>
		private IOnlineVarRef[] _ovr;
		private int _numVars = 0;
		/// <summary>
		/// Variable names appended to the instance prefix, in the slot order used by OnOvrChanged.
		/// </summary>
		private string[] _varname = new string[] {"","m_wSlaveStateAct", "m_wSlaveStateRequest"};
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Online manager events are attached for the lifetime of the window handle, so a page
		/// whose handle is destroyed stops reacting to logins and state changes.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			SystemInstances.OnlineMgr.ApplicationStateChanged += new PELTELOR.ElreVia.Core.Online.ApplicationStateChangedEventHandler(OnApplicationStateChanged);
			SystemInstances.OnlineMgr.OperatingStateChanged += new PELTELOR.ElreVia.Core.Online.OperatingStateChangedEventHandler(OnOperatingChange);
			SystemInstances.OnlineMgr.AfterApplicationLogin += new PELTELOR.ElreVia.Core.Online.AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
			SystemInstances.OnlineMgr.AfterApplicationLogout += new PELTELOR.ElreVia.Core.Online.AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
			base.OnHandleCreated (e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);
			// Closes the transport and releases every watch, so no callbacks reach a control
			// without a handle. Removing with a new delegate works because delegates compare by
			// target and method.
			services.CloseService();
			SystemInstances.OnlineMgr.ApplicationStateChanged -= new PELTELOR.ElreVia.Core.Online.ApplicationStateChangedEventHandler(OnApplicationStateChanged);
			SystemInstances.OnlineMgr.OperatingStateChanged -= new PELTELOR.ElreVia.Core.Online.OperatingStateChangedEventHandler(OnOperatingChange);
			SystemInstances.OnlineMgr.AfterApplicationLogin -= new PELTELOR.ElreVia.Core.Online.AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
			SystemInstances.OnlineMgr.AfterApplicationLogout -= new PELTELOR.ElreVia.Core.Online.AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
			
			if (_ovr != null)
			{
				for (int i = 0; i < _ovr.Length; ++i)
				{
					if (_ovr[i] != null)
					{
						_ovr[i].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
						_ovr[i].Release();
						_ovr[i] = null;
					}
				}
			}
		}
		
		private void OnOperatingChange(object sender, OnlineEventArgs e)
		{
			// Watches are rebuilt because the compile context that CreateWatchParameter needs may
			// only exist after such a change.
			PrepareWatchParameter();
		}
		
		private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
		{
			IOnlineApplication iOnlineApp = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);
			if (iOnlineApp == null)
			{
				return;
			}

			// After a logout the old states would be stale, so both boxes are cleared.
			if (iOnlineApp.ApplicationState == ApplicationState.NotLoggedIn)
			{
				_tbCurrentState.Text = string.Empty;
				_tbRequestedState.Text = string.Empty;
			}
			EnableGroups();
		}

		private void OnlineMgr_AfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			EnableGroups();
		}

		private void OnlineMgr_AfterApplicationLogout(object sender, OnlineEventArgs e)
		{	
			EnableGroups();
		}
		#endregion

		private void EtherCATOnlinePage_Paint(object sender, PaintEventArgs e)
		{
			// The flag is cleared before Reload, so an exception thrown by Reload is not retried
			// on every repaint.
			if (_bReload)
			{
				_bReload = false;
				Reload();
			}
		}

		bool _bReload = false;

		public bool HasOnlineMode
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// CRC-8 with polynomial 0x07, seeded with 0xFF, most significant bit first, with no final
		/// XOR. For a single 0x00 byte it returns 0xF3: 0xFF goes through eight shift steps, giving
		/// F9, F5, ED, DD, BD, 7D, FA, F3.
		/// </summary>
		private byte CalcEEpromCRC(byte[] byData, uint uiSize)
		{
			byte byCRC = 0xff;
			const byte bytePolynom = 0x07;
			
			for (uint i = 0; i < uiSize; i++)
			{
				byCRC ^= byData[i];
				for (uint j = 0; j < 8; j++) 
				{
					if ((byCRC & 0x80) != 0)
					{
						// The byte cast drops the bit shifted out of position 7, keeping the
						// register at eight bits.
						byCRC = (byte)((byCRC << 1) ^ bytePolynom);
					}
					else
					{
						byCRC <<= 1;
					}
				}
			}
			return byCRC;
		}

		private void _btWriteEEpromXML_Click(object sender, System.EventArgs e)
		{
			// Builds a 28-byte image: config data from the device description at the start, a CRC
			// in byte 14, and three 32-bit identity values at offsets 16, 20 and 24. Config data
			// longer than 28 bytes makes Array.Copy throw.
			byte[] byCategory = new byte[28];
			Array.Copy(_editor.XmlHelper.ConfigData, byCategory, _editor.XmlHelper.ConfigData.Length);
			// The CRC covers bytes 0 to 13 and is computed before the identity fields are written;
			// those fields lie after byte 14, so they are outside the checked range.
			byCategory[14] = CalcEEpromCRC(byCategory, 14);
			IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
			if (connector.HostParameterSet.Contains(ETCConstants.ETC_VENDORIDSLAVE))
			{
				string parameter = connector.HostParameterSet.GetParameter(ETCConstants.ETC_VENDORIDSLAVE).Value;
				uint result;
				// The vendor ID goes through the IEC converter, while product code and revision
				// use plain decimal parsing, where anything unparsable becomes 0.
				ConvertHelper.ConvertToUInt32(conv, parameter, out result);
				// BitConverter uses the platform byte order, which is little-endian on x86 and
				// x64.
				BitConverter.GetBytes(result).CopyTo(byCategory, 16);
			}

			if (connector.HostParameterSet.Contains(ETCConstants.ETC_PRODUCTCODESLAVE))
			{
				string parameter = connector.HostParameterSet.GetParameter(ETCConstants.ETC_PRODUCTCODESLAVE).Value;
				uint result;
				uint.TryParse(parameter, out result);
				BitConverter.GetBytes(result).CopyTo(byCategory, 20);
			}

			if (connector.HostParameterSet.Contains(ETCConstants.ETC_REVNUMBEROFSLAVE))
			{
				string parameter = connector.HostParameterSet.GetParameter(ETCConstants.ETC_REVNUMBEROFSLAVE).Value;
				uint result;
				uint.TryParse(parameter, out result);
				BitConverter.GetBytes(result).CopyTo(byCategory, 24);
			}

			ETCUpDownload request = new ETCUpDownload();
			request.uiCompleteDataSize = (uint)byCategory.Length;
			request.uiPacketOffset = 0;
			request.byData = byCategory;
			request.uiPacketSize = (ushort)Math.Min(255, request.uiCompleteDataSize);
			// always read one byte too.
			if (request.uiPacketSize == request.uiCompleteDataSize)
			{
				request.uiPacketSize--;
			}
			OnOffButtons(false);
			
			// The maximum equals the image size, so the bar advances one step per byte: after the
			// first 27-byte packet it shows 27 of 28.
			_progress.Maximum = byCategory.Length;
			
			services.SendETCService(ETCOnlineServiceType.EEPROM_WRITE_REQUEST, 
			                        request, 
			                        new EtcWriterCallback(FileWriter), 
			                        new EtcReaderCallback(FileReader), 
			                        new AsyncCallback(DownloadServiceFinished));								

		}
	}
}
