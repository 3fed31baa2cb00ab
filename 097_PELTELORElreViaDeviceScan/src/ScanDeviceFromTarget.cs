/*
 * Scans the modules below a project device in one of two ways. The first is a scanner gateway
 * component whose GUID comes from a device attribute or from target settings. The second is an
 * online service sent to the device that carries the gateway. ScanDevices resolves the gateway
 * device with GetGatewayGuid and hands off to GetDevices, which sends the scan request and pumps
 * the message loop until ScanCallback or the watchdog timer sets the shared finish flag. Results
 * accumulate in Devices. IdentifyNominateDevice reuses the same lookup to send identify or
 * nominate commands that carry a device's scanned parameters, and UploadDeviceDescription imports
 * device descriptions into the device repository through a converter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.DeviceScan
{
	/// <summary>
	/// Per-scan state lives in fields shared by GetDevices, SendService, ScanCallback and
	/// watchdog_Tick, so Devices is only complete once GetDevices has left its wait loop.
	/// </summary>
	public class ScanDeviceFromTarget
	{
		/// <summary>
		/// Service group number passed to CreateService for every online command sent here.
		/// </summary>
		internal enum CommandGroup : ushort
		{
			DEVICESCAN = 11
		}

		/// <summary>
		/// Command numbers within the DEVICESCAN group; GetDevices sends the scan command and
		/// IdentifyNominateDevice sends either identify or nominate.
		/// </summary>
		internal enum IOMgrCommands : ushort
		{
			// Scannen nach allen Submodulen anstoßen
			IOMGRSCANMODULES = 1,
			// LEDs der Geräte ansteueren            
			IOMGRIDENTIFY = 2,
			// Ziel diese Gerätes setzen
			IOMGRNOMINATE = 3,
			//Übertragt die Description des angewählten Submoduls
			IOMGRUPLOADDESCRIPTION = 4
		}
		/// <summary>
		/// Complex tag id used both for the request's tag list and, in the reply, for each non-data
		/// tag that describes one found device.
		/// </summary>
		public const uint TAG_DEVICESCAN_LIST = 0x81; 
		/// <summary>
		/// Reply data tag holding a 16-bit result; the value 10 makes ScanCallback resend the same
		/// service for another round.
		/// </summary>
		public const uint TAG_SERVICE_RESULT = 1; 
		/// <summary>
		/// Device sub tag: the first ushort is the device type, the second ushort is read and
		/// discarded.
		/// </summary>
		public const uint TAG_DEVICESCAN_CONNECTOR  = 2; 
		/// <summary>
		/// Parameter sub tag laid out as Int32 parameter id, UInt16 length in bits, UInt16 type,
		/// then the typed value padded with fill bytes.
		/// </summary>
		public const uint TAG_DEVICESCAN_PARAMETER = 3; 
		/// <summary>
		/// Request tag laid out as UInt16 module type, UInt32 module instance, then
		/// command-specific fields.
		/// </summary>
		public const uint TAG_DEVICESCAN_ROOTDEVICE = 4; 

		/// <summary>
		/// Set by GetGatewayGuid from the active application's code generator: Motorola when that
		/// generator reports Motorola byte order, otherwise Intel.
		/// </summary>
		private ByteOrder		_byteorder;
		/// <summary>
		/// Timeout for a scan round: GetDevices sets it to 20 s, SendService starts it before each
		/// send, ScanCallback stops it, and its tick ends the wait loop.
		/// </summary>
		private Timer			_watchdogTimer = new Timer();
		/// <summary>
		/// Optional family factory; it stays null with the default constructor, and every use below
		/// checks for that.
		/// </summary>
		private IDeviceScannerFactory _factory;
		/// <summary>
		/// Identification of the device that carries the gateway; GetGatewayGuid resets and fills
		/// it, and callers prefer it over a host lookup.
		/// </summary>
		private IDeviceIdentification _plcidentification;
		/// <summary>
		/// Online device of the running scan, kept so that SendService and ScanCallback, which get
		/// no parameter for it, can reach it.
		/// </summary>
		private IOnlineDevice _dev;
		/// <summary>
		/// Exit flag for the wait loop in GetDevices; set by ScanCallback when a round needs no
		/// resend, or by watchdog_Tick.
		/// </summary>
		private bool _bFinished;
		/// <summary>
		/// Connectors gathered over all resend rounds when the factory is an IScanResultProvider;
		/// cleared at the start of each scan.
		/// </summary>
		private List<IScanConnector> _scanConnectors = new List<IScanConnector>();

		// Liste der gescannten Devices
		public LList<ScannedDevice> Devices = new LList<ScannedDevice>();
		/// <summary>
		/// Standard-Konstruktor
		/// </summary>
		public ScanDeviceFromTarget()
		{
		}

		/// <summary>
		/// Konstruktor mit Schnittstelle zur Kartenfamilie
		/// </summary>
		/// <param name="factory"></param>
		public ScanDeviceFromTarget(IDeviceScannerFactory factory)
		{
			// A null factory is accepted; the type-name fallback and the parameter conversion are
			// then skipped.
			_factory = factory;
		}

		/// <summary>
		/// Liefert die GUID des Busgateways                         
		/// </summary>
		/// <param name="rootDevice">Root-Device</param>
		/// <returns>Gateway GUID</returns>
		internal Guid GetGatewayGuid(IDeviceObject rootDevice)
		{
			// Cleared first so that a value left from an earlier call cannot be reused when no
			// gateway device is found this time.
			_plcidentification = null;
			// compiler context des eingeloggten applications ermitteln um aktuelle byteorder zu holen
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// Without a primary project the byte order keeps whatever value it had before.
			if (project != null)
			{
				Guid activeApplication = project.ActiveApplication;
				ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(activeApplication);
				if (compileContext != null && compileContext.Codegenerator != null)
				{
					_byteorder = (compileContext.Codegenerator.MotorolaByteOrder) ? ByteOrder.Motorola :  ByteOrder.Intel;
				}
			}
			// The walk starts at the given device and only runs when its meta object is a device
			// type; otherwise the result is Guid.Empty.
			Guid deviceGuid = ((IObject)rootDevice).MetaObject.ObjectGuid;
			IMetaObjectStub metaobject = SystemInstances.ObjectMgr.GetMetaObjectStub(((IObject)rootDevice).MetaObject.ProjectHandle, deviceGuid);
			if (typeof(IDeviceObject).IsAssignableFrom(metaobject.ObjectType))
			{
				bool bFound = false;
				// Climbs the object tree until it finds a device with a gateway. For example, a
				// module under a coupler under a PLC with a gateway goes module, coupler, PLC and
				// returns the PLC's GUID. Reaching the top leaves deviceGuid empty, so the method
				// returns Guid.Empty.
				do
				{
					// Metaobjekt lesen
					IMetaObject childmeta = SystemInstances.ObjectMgr.GetObjectToRead(((IObject)rootDevice).MetaObject.ProjectHandle, deviceGuid);

					IDeviceObject device = null;
					// den connector suchen an welchem das zielobjekt angehängt ist
					if (childmeta.Object is IDeviceObject)
					{
						device = (IDeviceObject)childmeta.Object;
					}
					if (childmeta.Object is IExplicitConnector)
					{
						// den connector auf eine mögliche verbindung untersuchen
						IExplicitConnector connector = childmeta.Object as IExplicitConnector;
						// An explicit connector is replaced by the device plugged into it, and the
						// walk continues from that device's GUID.
						device = connector.GetDeviceObject();
						if (device != null) deviceGuid = ((IObject)device).MetaObject.ObjectGuid;
					}
					if (device != null && device.CommunicationSettings.Gateway != Guid.Empty)
					{
						// zielobjekt gefunden --> Gateway suchen
						_plcidentification = device.DeviceIdentification;
						bFound = true;
					}
					else
					{
						// am parent suchen, eine stufe höher gehen
						deviceGuid = childmeta.ParentObjectGuid;
						// The top of the tree ends the loop with an empty GUID, which callers read
						// as "no gateway".
						if (deviceGuid == Guid.Empty) bFound = true;
					}
				} while (!bFound);
				if (bFound == true) return deviceGuid;
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Scannen der Knoten
		/// </summary>
		/// <param name="rootDevice">Device auf dem angefragt werden soll</param>
		/// <param name="iType">Modul-Typ des zu suchenden Submoduls</param>
		/// <returns>Device-Liste</returns>
		public LList<ScannedDevice> ScanDevices(IDeviceObject rootDevice, ref IOnlineDevice onlinedevice, int iType)
		{            
			// Must run before the branch below, because it fills _plcidentification, which decides
			// which identification selects the target settings.
			Guid deviceGuid = GetGatewayGuid(rootDevice);
			IDeviceIdentification rootDeviceIdentification = null;
			string stScanFactory = string.Empty;

			// Priority: the gateway device's identification, then the root's "scan-factory-guid"
			// attribute, then the host of the first IConnector3 that has one, then the root device
			// itself.
			if (_plcidentification != null)
			{
				rootDeviceIdentification = _plcidentification;
			}
			else if ((rootDevice.Attributes != null) && (rootDevice.Attributes["scan-factory-guid"] != null))
			{
				string guid = rootDevice.Attributes["scan-factory-guid"];
				if (guid != null)
				{
					stScanFactory = guid;
				}
			}
			else
			{
				//PLC-Knoten (Host-Knoten) suchen und ID feststellen. Wird für die FAMILIES-Auswahl benutzt
				IDeviceObject hostDevice = null;
				foreach (IConnector connector in rootDevice.Connectors)
				{
					IConnector3 connector3 = connector as IConnector3;

					if (connector3 != null)
					{
						hostDevice = connector3.GetHost();
						if (hostDevice != null) break;
					}
				}

				if (hostDevice != null)
				{
					rootDeviceIdentification = hostDevice.DeviceIdentification;
				}
				else
				{
					rootDeviceIdentification = rootDevice.DeviceIdentification;
				}
			}
			// Target settings of the chosen identification supply the scanner component GUID when
			// the attribute gave none.
			if (stScanFactory == string.Empty)
			{
				ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(rootDeviceIdentification);
				if (settings != null)
				{
					stScanFactory = settings.GetStringValue("deviceconfiguration\\scan-factory-guid", string.Empty);
				}
			}

			// Gateway route: when the created component is an IScannerGateway, its list replaces
			// Devices. When it is not, control falls through to the online route.
			if (stScanFactory != string.Empty)
			{
				// in plugin.config Konstante abgelegt, neue IO-Master Karte
				Guid g = new Guid(stScanFactory);
				IScannerGateway gateway = null;
				try
				{
					gateway = ComponentManager.Singleton.CreateInstance(g)
						as IScannerGateway;
					if (gateway != null)
					{
						List<ScannerDeviceItem> list = gateway.ScanForDevices(rootDevice);
						Devices.Clear();
						foreach (ScannerDeviceItem item in list)
						{
							ScannedDevice dev = new ScannedDevice();
							dev.iVendorId   = item.iVendorId;
							dev.iProductID  = item.iProductID;
							dev.iRevision   = item.iRevision;
							dev.iSlotnumber = item.iSlotnumber;
							dev.DeviceType  = item.DeviceType;
							dev.DeviceID    = item.DeviceType;
							dev.ConverterType = item.ConverterType;
							dev.AdditionalParams = item.AdditionalParams;
							dev.iDeviceType = item.iDeviceType;
							// A missing type name is asked from the factory; entries that still
							// have no name are dropped and never reach Devices.
							if ((dev.DeviceType == string.Empty) && (_factory != null))
							{
								dev.DeviceType = _factory.GetDeviceType(dev.iDeviceType, dev.iVendorId, dev.iProductID, dev.iRevision, dev.AdditionalParams);
								dev.DeviceID = dev.DeviceType;
							}
							if (dev.DeviceType != string.Empty) Devices.Add(dev);
						}
						return Devices;
					}
				}
				catch
				{
					// Any failure in the gateway route is reported, and Devices is returned as it
					// stands.
					SystemInstances.Engine.MessageService.Error(strings.ErrorScanFactory);
					return Devices;
				}
			}

			// Online route. Devices is not cleared on this path, so ScanCallback appends to
			// whatever the list already holds.
			try
			{
				// Cursor anzeigen für lange Dauer
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				// The online device is created only when the caller passes null and is handed back
				// through ref so that later calls can reuse it.
				if (deviceGuid != Guid.Empty)
				{
					// create onlinedevice, vorher muss dies einmal übergeben werden.
					// dies kann dann aus einer ersten elrevia-funktion durchgeführt werden
					if (onlinedevice == null) 
						onlinedevice = SystemInstances.OnlineMgr.CreateOnlineDevice(deviceGuid);
					if (onlinedevice != null)
						GetDevices(onlinedevice,rootDevice, iType);
				}
				else SystemInstances.Engine.MessageService.Error(strings.No_Gateway);
			}
			catch (DeviceNotConnectedException ex){ SystemInstances.Engine.MessageService.Error(ex.Message);}
			catch (Exception ex) { SystemInstances.Engine.MessageService.Error(ex.Message); }
			finally 
			{
				// Cursor wieder zurücksetzen
				SystemInstances.FrameForm.Cursor = Cursors.Default;
			}
			return Devices;
		}

		//Auslesen des Modulbustes und bestimmen der neuen Moduleinsatznummer
		internal UInt64 GetModuleInstance(IDeviceObject rootDevice, int iModuleType)
		{
			// Returns the zero-based position of rootDevice among the connectors of module type
			// iModuleType in the board's module tree, in depth-first order. For example, with
			// matching connectors A, B and C in tree order and rootDevice at C, the result is 2.
			bool bFound = false;
			UInt64 i64Instance = 0;

			IDeviceObject3 _board = null;

			Guid deviceGuid = ((IObject)rootDevice).MetaObject.ObjectGuid;
			IMetaObjectStub metaobject = SystemInstances.ObjectMgr.GetMetaObjectStub(((IObject)rootDevice).MetaObject.ProjectHandle, deviceGuid);
			if (typeof(IDeviceObject).IsAssignableFrom(metaobject.ObjectType))
			{				
				// Same upward walk as GetGatewayGuid, but it keeps the device found: the one with
				// a gateway, or at the top the last device seen.
				do
				{
					// Metaobjekt lesen
					IMetaObject childmeta = SystemInstances.ObjectMgr.GetObjectToRead(((IObject)rootDevice).MetaObject.ProjectHandle, deviceGuid);

					IDeviceObject device = null;
					// den connector suchen an welchem das zielobjekt angehängt ist
					if (childmeta.Object is IDeviceObject)
					{
						device = (IDeviceObject)childmeta.Object;
					}
					if (childmeta.Object is IExplicitConnector)
					{
						// den connector auf eine mögliche verbindung untersuchen
						IExplicitConnector connector = childmeta.Object as IExplicitConnector;
						device = connector.GetDeviceObject();
						if (device != null) deviceGuid = ((IObject)device).MetaObject.ObjectGuid;
					}
					if (device != null && device.CommunicationSettings.Gateway != Guid.Empty)
					{
						// zielobjekt gefunden --> Gateway suchen
						bFound = true;
						_board = (IDeviceObject3)device;
					}
					else
					{
						// am parent suchen, eine stufe höher gehen
						deviceGuid = childmeta.ParentObjectGuid;
						if (deviceGuid == Guid.Empty) 
						{
							bFound = true;
							// At the top of the tree the last inspected device becomes the board
							// whose modules are counted.
							_board = (IDeviceObject3)device;
						}
					}
				} while (!bFound);
			}
			if (bFound == true)
			{
				// Baum durchlaufen und ermitteln, wie viele Steckplätze dieses Modul belegt:
				IIoModuleIterator moduleIterator = _board.CreateModuleIterator();
				int idepth = 0;
				do
				{
					if (moduleIterator.Current.IsConnector)
					{
						IIoModuleEditorHelper helper = moduleIterator.Current.CreateEditorHelper();                                                
						// ModuleType festlegen
						IConnector connector = helper.GetConnector(false);

						if (connector.ModuleType == iModuleType)
						{
							// Matching connectors before rootDevice raise the count; rootDevice's
							// own connector returns the count reached so far.
							if (helper.ObjectGuid == ((IObject)rootDevice).MetaObject.ObjectGuid)
							{
								// The helper is disposed on both the early-return path and the
								// normal path.
								helper.Dispose();
								return i64Instance;
							}
							i64Instance++;
						}
						helper.Dispose();
					}
					if (moduleIterator.MoveToFirstChild()) idepth++;
					else
					{
						// keine Kinder, zum nächsten
						while (!moduleIterator.MoveToNextSibling() && idepth > 0)
						{
							// keine Geschwister mehr, zum Vater
							moduleIterator.MoveToParent();
							idepth--;
						}
					}                    
				} while (idepth > 0);
			}
			// Without a match for rootDevice this is the total number of matching connectors; it
			// is 0 when the walk never ran.
			return i64Instance;
		}

		/// <summary>
		/// Liefert anhand der übergebenen Typkonstanten den Wert von String
		/// </summary>
		/// <param name="tagReader">Taggedservice</param>
		/// <param name="type">TypeClass</param>
		/// <param name="item">ScannedDevice</param>
		/// <returns></returns>
		private string GetStringFromService(IServiceTagReader tagReader, TypeClass type, long lParameterID, ScannedDevice item)
		{
			// When the factory claims the device type, it may convert the value itself; if it
			// clears bReadDefault, its string is returned without a default read.
			string stValueString = string.Empty;
			bool bReadDefault = true;
			if (_factory != null && item != null &&_factory.GetMatch(item.iDeviceType))
			{
				stValueString = _factory.ConvertStringFromParameter(item.iDeviceType, lParameterID, tagReader, ref bReadDefault);
			}
			if (bReadDefault == false) return stValueString;
			try
			{
				// Reads the value by type and formats it in decimal, for example an INT holding -5
				// gives "-5". A BOOL is "TRUE" for any nonzero byte, and a CHAR is a single byte
				// cast to char.
				switch (type)
				{
					case TypeClass.STRING:   // String
						stValueString = tagReader.ReadString(Encoding.ASCII);
						break;
					case TypeClass.WSTRING:   // String
						stValueString = tagReader.ReadString(Encoding.Unicode);
						break;
					case TypeClass.BOOL:     // Boolean
						{
							byte val = tagReader.ReadByte();
							stValueString = (val > 0) ? "TRUE" : "FALSE";
							break;
						}
					case TypeClass.BIT:      // Byte
					case TypeClass.BYTE:     // UByte
					case TypeClass.USINT:    // USInt
						stValueString = tagReader.ReadByte().ToString();
						break;
					case TypeClass.CHAR:     // Char
						stValueString = ((char)tagReader.ReadByte()).ToString();
						break;
					case TypeClass.WORD:     // UWord
					case TypeClass.UINT:     // UInt
						stValueString = tagReader.ReadUShort().ToString();
						break;
					case TypeClass.DWORD:    // UDWord
					case TypeClass.UDINT:    // UDInt
						stValueString = tagReader.ReadUInt().ToString();
						break;
					case TypeClass.DINT:    // DInt
						stValueString = tagReader.ReadInt().ToString();
						break;
					case TypeClass.INT:     // Int
						stValueString = tagReader.ReadShort().ToString();
						break;
					case TypeClass.LINT:     // LInt
						stValueString = tagReader.ReadLong().ToString();
						break;
					case TypeClass.LWORD:    // ULInt
					case TypeClass.ULINT:    // ULInt
						stValueString = tagReader.ReadULong().ToString();
						break;
				}
			}
			catch
			{
			}
			// Types not listed, and reads that throw, leave the string as it was, which is empty
			// unless the factory produced one.
			return stValueString;
		}
		

		/// <summary>
		/// Schreiben der Einstellungen in den Service des geräts
		/// </summary>
		/// <param name="tagParameter">Servicenode mit write Zugriff</param>
		/// <param name="param">DeviceScanAdditionalParameters mit Wert, Typ und Länge</param>
		private void WriteParameterToService(IDataNodeWriter tagParameter, DeviceScanAdditionalParameters param, ScannerDeviceItem item)
		{
			// A null value writes nothing at all, not even the parameter id.
			if (param.stValue == null) return;
			try
			{
				// Parameter layout: Int32 id, UInt16 length in bits, UInt16 type, value; the
				// finally block pads with zero bytes even if a write throws.
				tagParameter.Write((Int32)param.lParameterID);
				if (_factory != null && item != null && _factory.GetMatch(item.iDeviceType))
				{
					bool bDefault = true;
					byte[] buffer = _factory.ConvertParameterToData(item.iDeviceType, param, ref bDefault);
					if (!bDefault && buffer != null)
					{
						// Lengths are in bits, so a 4-byte buffer from the factory is sent as 32.
						param.wLen = (UInt16)(buffer.Length * 8);
						tagParameter.Write(param.wLen);
						tagParameter.Write(param.wType);
						tagParameter.Write(buffer);
						return;
					}
				}
				if (param.wType == (UInt16)TypeClass.STRING)
				{
					// For STRING the length counts one extra character, for example "ABC" gives (3
					// + 1) * 8 = 32 bits. Other types keep the wLen they arrived with.
					param.wLen = (UInt16)((param.stValue.Length + 1) * 8);
				}
				tagParameter.Write(param.wLen);
				tagParameter.Write(param.wType);
				switch (param.wType)
				{
					case (UInt16)TypeClass.STRING:
						tagParameter.Write(param.stValue, Encoding.ASCII);
						break;
					case (UInt16)TypeClass.WSTRING:
						tagParameter.Write(param.stValue, Encoding.Unicode);
						break;
					case (UInt16)TypeClass.BOOL:     // Boolean                         
						{
							bool val;
							// Accepts "true" or "false" in any case; otherwise only "1" counts as
							// true.
							if (bool.TryParse(param.stValue, out val) == false)
							{
								val = (param.stValue == "1") ? true : false;
							}
							byte valByte = (val) ? (byte)1 : (byte)0;
							tagParameter.Write(valByte);
							break;
						}
					case (UInt16)TypeClass.BIT:      // Byte
					case (UInt16)TypeClass.BYTE:     // UByte
					case (UInt16)TypeClass.USINT:    // USInt
						{
							byte valByte;
							// A value that fails TryParse is written as 0, the default out value;
							// the same holds for every numeric case below.
							byte.TryParse(param.stValue, out valByte);
							tagParameter.Write(valByte);
						}
						break;
					case (UInt16)TypeClass.CHAR:     // Char
						{
							char val;
							// char.TryParse only accepts a one-character string, and the cast to
							// byte keeps only the low byte.
							char.TryParse(param.stValue, out val);
							tagParameter.Write((byte)val);
						}
						break;
					case (UInt16)TypeClass.WORD:     // UWord
					case (UInt16)TypeClass.UINT:     // UInt
						{
							UInt16 val;
							UInt16.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
					case (UInt16)TypeClass.DWORD:    // UDWord
					case (UInt16)TypeClass.UDINT:    // UDInt
						{
							UInt32 val;
							UInt32.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
					case (UInt16)TypeClass.DINT:     // DInt
						{
							Int32 val;
							Int32.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
					case (UInt16)TypeClass.INT:      // Int
						{
							Int16 val;
							Int16.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
					case (UInt16)TypeClass.LINT:     // LInt
						{
							Int64 val;
							Int64.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
					case (UInt16)TypeClass.LWORD:    // ULInt
					case (UInt16)TypeClass.ULINT:    // ULInt
						{
							UInt64 val;
							UInt64.TryParse(param.stValue, out val);
							tagParameter.Write(val);
						}
						break;
				}
			}
			finally { tagParameter.AlignWithFillByte(0); }
		}


		/// <summary>
		/// Getriggerter Scan-Vorgang an einer Busnode
		/// </summary>
		/// <param name="dev">target-device des Ansprechpunkts für den Scan</param>
		/// <param name="rootDevice">DeviceObject des PLCs (Mastercard)</param>
		/// <param name="iType">Der Modultyp nach dem gescannt werden soll</param>
		private void GetDevices(IOnlineDevice dev, IDeviceObject rootDevice, int iType)
		{
			// Converter holen, um eigene Busse nach dem letzten Aufruf ohne byteorderumschaltung zu bekommen
			SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

			// The instance number is worked out before connecting, since it only reads the project
			// tree.
			UInt64 i64Instance = GetModuleInstance(rootDevice, iType);
			
			// dev zuerst connecten für den RequestParameter-Vorgang
			try
			{
				// Connection errors are swallowed here; the IsConnected check below decides, and
				// it throws DeviceNotConnectedException, which ScanDevices reports.
				if (!dev.IsConnected) dev.Connect();
			}
			catch {}

			// now online
			if (dev.IsConnected)
			{
				ITaggedServiceWriter service = dev.CreateService((int)CommandGroup.DEVICESCAN, (int)IOMgrCommands.IOMGRSCANMODULES);
				// TAG schreiben, der die Typen der zu scannenden Submodule enthält, TAG-ID zu TAGLIST
				IComplexNodeWriter tagList = service.AddComplexTag((int)TAG_DEVICESCAN_LIST);
				IDataNodeWriter tagPLC = tagList.AddDataTag((int)TAG_DEVICESCAN_ROOTDEVICE, ContentAlignment.Align40);
				tagPLC.Write((UInt16)iType);
				// The 64-bit instance count is sent as a UInt32.
				tagPLC.Write((UInt32)i64Instance);                
				tagPLC.Write((UInt32)1);
				tagPLC.Write((UInt16)1);
				tagPLC.AlignWithFillByte(0); 
				// State is reset before the first send, because ScanCallback may run during
				// SendService when the call completes synchronously.
				_dev = dev;
				_bFinished = false;
				_watchdogTimer.Interval = 20000; // bei USB piept das Gerät extrem, min. 20s..
				// The handler is attached on every scan and detached after the wait loop, so
				// repeated scans do not stack tick handlers.
				_watchdogTimer.Tick += new EventHandler(watchdog_Tick);
				_scanConnectors.Clear();
				SendService(service);

				// Warten auf das Ende des Aufrufs
				System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
				// DoEvents lets the async callback and the timer tick run, while WaitOne on a
				// handle that is never signalled just sleeps 10 ms per round.
				while (!_bFinished)
				{
					// messageloop aufrufen, das Async callback wird im selben Thread aufgerufen
					System.Windows.Forms.Application.DoEvents();
					waitHandle.WaitOne(10, false);
				}
				_watchdogTimer.Stop();
				_watchdogTimer.Tick -= new EventHandler(watchdog_Tick);
				return;
			}
			throw new DeviceNotConnectedException("Not logged in to device");
		}

		private void watchdog_Tick(object sender, EventArgs e)
		{
			// On timeout the wait ends, and whatever ScanCallback had already added to Devices is
			// kept.
			_bFinished = true;
		}

		private void SendService(ITaggedServiceWriter service)
		{
			// Started before every send, including resends, so each round gets its own timeout.
			_watchdogTimer.Start();

			IAsyncResult res = _dev.BeginExecuteService(service, new AsyncCallback(ScanCallback), service);
			// A synchronous completion is handled at once by calling the callback directly.
			if (res.CompletedSynchronously)
			{
				ScanCallback(res);
			}
		}
		
		/// <summary>
		/// Scanvorgang zyklisch fortsetzen
		/// Alle Daten auslesen und Tags verwerfen, die nicht gebraucht werden
		/// </summary>
		/// <param name="result"></param> 
		private void ScanCallback(IAsyncResult result)
		{
			// The round has answered, so the timeout is stopped; a resend below restarts it.
			_watchdogTimer.Stop();
			IServiceReader reader = null;
			ITaggedServiceWriter service = (result.AsyncState as ITaggedServiceWriter);
			try
			{
				// A failed service is reported, and the reader stays null, which skips parsing and
				// only sets the finish flag.
				reader = _dev.EndExecuteService(result);
			}
			catch (Exception ex) { SystemInstances.Engine.MessageService.Error(ex.Message); }
			if (reader != null)
			{
				try
				{
					// Provider route: the parser turns the reply into connectors, and the factory
					// builds the device list from all rounds.
					if (_factory is IScanResultProvider)
					{
						// ist eine factory für ein Scanergebnis gegeben ist alles viel einfacher
						IScanResultProvider provider = _factory as IScanResultProvider;
						// Ergebnisdaten an Factory übergeben und diese interpretiert das Ergebnis
						ScanResultParser parser = new ScanResultParser(reader);
						ushort errorState = 0;
						List<IScanConnector> connectors = parser.ReadData(out errorState);
						
						// fehlerausgabe bei Scanfehlern                    
						if (errorState == 10)
						{
							// State 10 means more data follows: this round's connectors are kept,
							// and the same service is sent again without finishing.
							_scanConnectors.AddRange(connectors);
							SendService(service);
							return;
						}

						// weitere Fehler werden ignoriert
						if (errorState != 0)
						{
							// Any other nonzero state is shown, and this round's connectors are
							// discarded, but results from earlier rounds still go to the provider.
							ShowErrors(errorState, strings.FunctionScan);
						}
						else
						{
							_scanConnectors.AddRange(connectors);
						}

						// Ergebnis auslesen
						List<ScannerDeviceItem> list = provider.ReadResult(_scanConnectors);
						// On this route every item is added, with no check for an empty type name.
						foreach (ScannerDeviceItem item in list)
						{
							ScannedDevice dev = new ScannedDevice();
							dev.iVendorId = item.iVendorId;
							dev.iProductID = item.iProductID;
							dev.iRevision = item.iRevision;
							dev.iSlotnumber = item.iSlotnumber;
							dev.DeviceType = item.DeviceType;
							dev.DeviceID = item.DeviceType;
							dev.ConverterType = item.ConverterType;
							dev.AdditionalParams = item.AdditionalParams;
							dev.iDeviceType = item.iDeviceType;
							Devices.Add(dev);
						}
						_bFinished = true;
					}
					else
					{

						// Raw tag route: top-level tags are the result, an error code tag, and one
						// device list tag per found device.
						foreach (IServiceTagReader tag in reader)
						{
							// Fehler nicht zu Ende gescannt?
							if (tag.IsDataTag)
							{
								// Tag 1 carries the service result.
								if (tag.TagId == TAG_SERVICE_RESULT)
								{
									UInt16 errorState = tag.ReadUShort();
									if (errorState == 10) 
									{
										// With result 10 the reply is not finished: devices
										// already added from earlier tags stay, and the next round
										// appends more.
										SendService(service);
										return;
									}
								}
								// Tag 0xFF7F carries an error code for ShowErrors.
								if (tag.TagId == 0XFF7F)
								{
									ShowErrors(tag.ReadUShort(), strings.FunctionScan);
								}
							}
							if (!tag.IsDataTag && (tag.TagId == TAG_DEVICESCAN_LIST))
							{
								// einzelne Geräte holen
								ScannedDevice dev = new ScannedDevice();
								foreach (IServiceTagReader subTag in tag)
								{
									if (subTag.IsDataTag)
									{
										switch ((uint)subTag.TagId)
										{
											case TAG_DEVICESCAN_CONNECTOR:
												{
													dev.iDeviceType = subTag.ReadUShort();
													// The name is cleared here so that, unless a name
													// parameter follows, the factory lookup below fills
													// it.
													dev.DeviceType = string.Empty;
													subTag.ReadUShort();
													break;

												}
											case TAG_DEVICESCAN_PARAMETER:
												{
													string stValueString = string.Empty;
													// The header is read here, and GetStringFromService
													// then reads the value that follows it in the same
													// sub tag.
													long lParameterID = subTag.ReadInt();
													ushort wLen = subTag.ReadUShort();
													ushort wType = subTag.ReadUShort();
													// Typabhängiges Auslesen
													stValueString = GetStringFromService(subTag, (TypeClass)wType, lParameterID, dev);
													// VendorID, ModuletypID, RevisionNr und German Name stehen in der TAG-Liste
													try
													{
														// Empty values are skipped entirely, so they are
														// neither stored in a field nor kept as additional
														// parameters.
														if (stValueString != null && stValueString != string.Empty)
														{
															switch (lParameterID)
															{
																case 1: // VendorID
																	int.TryParse(stValueString, out dev.iVendorId);
																	break;
																case 2: // DeviceType
																	int.TryParse(stValueString, out dev.iProductID);
																	break;
																case 3: // RevisionNr
																	int.TryParse(stValueString, out dev.iRevision);
																	break;
																case (int)ScanParameterId.DeviceTypeName: // Modulname
																	dev.DeviceType = stValueString;
																	dev.DeviceID   = stValueString;
																	break;
																case (int)ScanParameterId.Slotnumber: // Slotnumber
																	int.TryParse(stValueString, out dev.iSlotnumber);
																	break;
																case (int)ScanParameterId.ElreViaConverterType:  // Name des Converter-Plugins
																	dev.ConverterType = stValueString;
																	break;
																case (int)ScanParameterId.RevisionNummern: // RevisionNr
																	// Revision "n" umwandeln
																	UInt32.TryParse(stValueString, out dev.uiModuleType);
																	break;
																// Unrecognised ids are kept with their original
																// length and type, so WriteParameterToService can
																// send them back during identify or nominate.
																default:
																	DeviceScanAdditionalParameters add = new DeviceScanAdditionalParameters();
																	add.lParameterID = lParameterID;
																	add.wLen = wLen;
																	add.wType = wType;
																	add.stValue = stValueString;
																	dev.AdditionalParams.Add(add);
																	break;
															}
														}
													}
													catch { }
												}
												break;
										}
									}
								}
								// A device whose name is still empty is given one by the factory,
								// and it is dropped if the factory also returns empty.
								if (dev.DeviceType == string.Empty && _factory != null)
								{
									dev.DeviceType = _factory.GetDeviceType(dev.iDeviceType, dev.iVendorId, dev.iProductID, dev.iRevision, dev.AdditionalParams);
									dev.DeviceID = dev.DeviceType;
								}
								if (dev.DeviceType != string.Empty) Devices.Add(dev);
							}
						}
					}
				}
				catch {}
			}
			// Reached on every path except a resend, which ends the wait loop in GetDevices.
			_bFinished = true;             
		}

		public void IdentifyNominateDevice(bool bIdentify, IDeviceObject Device, ScannedDevice scandevice, bool bChecked, ref IOnlineDevice onlinedevice, Int32 iModuletype)
		{            
			// Converts the list entry into the item type that the gateway components and the
			// parameter writer take, then delegates.
			ScannerDeviceItem convScan = new ScannerDeviceItem();
			convScan.iVendorId   = scandevice.iVendorId;
			convScan.iProductID  = scandevice.iProductID;
			convScan.iRevision   = scandevice.iRevision;
			convScan.iSlotnumber = scandevice.iSlotnumber;
			convScan.DeviceType  = scandevice.DeviceType;
			convScan.ConverterType = scandevice.ConverterType;
			convScan.AdditionalParams = scandevice.AdditionalParams;
			convScan.iDeviceType = scandevice.iDeviceType;

			IdentifyNominateDevice(bIdentify, Device, convScan, bChecked, ref onlinedevice, iModuletype);
		}


		public void IdentifyNominateDevice(bool bIdentify, IDeviceObject Device, ScannerDeviceItem scandevice, bool bChecked, ref IOnlineDevice onlinedevice, Int32 iModuletype)
		{
			// Same identification priority as ScanDevices, except the root attribute is not
			// consulted, and target settings are always read.
			Guid deviceGuid = GetGatewayGuid(Device);
			IDeviceIdentification rootDeviceIdentification = null;
			string stScanFactory = string.Empty;
			if (_plcidentification != null)
			{
				rootDeviceIdentification = _plcidentification;
			}
			else
			{
				//PLC-Knoten (Host-Knoten) suchen und ID feststellen. Wird für die FAMILIES-Auswahl benutzt
				IDeviceObject hostDevice = null;
				foreach (IConnector connector in Device.Connectors)
				{
					IConnector3 connector3 = connector as IConnector3;

					if (connector3 != null)
					{
						hostDevice = connector3.GetHost();
						if (hostDevice != null) break;
					}
				}
				if (hostDevice != null)
				{
					rootDeviceIdentification = hostDevice.DeviceIdentification;
				}
				else
				{
					rootDeviceIdentification = Device.DeviceIdentification;
				}
			}
			ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(rootDeviceIdentification);
			if (settings != null)
			{
				stScanFactory = settings.GetStringValue("deviceconfiguration\\scan-factory-guid", string.Empty);
				if (stScanFactory != string.Empty)
				{
					// in plugin.config Konstante abgelegt, neue IO-Master Karte
					Guid g = new Guid(stScanFactory);
					IScannerGateway gateway = null;
					try
					{
						gateway = ComponentManager.Singleton.CreateInstance(g)
							as IScannerGateway;
						// When a gateway component exists, it handles identify or nominate itself.
						// If creation fails or yields no gateway, the online route runs instead.
						if (gateway != null)
						{
							if (bIdentify)
							{
								gateway.IdentifyDevice(Device, scandevice, bChecked);
							}
							else
							{
								gateway.NominateDevice(Device, scandevice);
							}
							return;
						}
					}
					catch {}
				}
			}
			
			
			// in plugin.config Konstante abgelegt
			try
			{
				if (deviceGuid != Guid.Empty)
				{
					// create onlinedevice, vorher muss dies einmal übergeben werden.
					// dies kann dann aus einer ersten elrevia-funktion durchgeführt werden
					if (onlinedevice == null) onlinedevice = SystemInstances.OnlineMgr.CreateOnlineDevice(deviceGuid);
					if (onlinedevice != null)
					{
						// Instance and connection are handled as in GetDevices, but Connect errors
						// are not swallowed, and only DeviceNotConnectedException is caught below.
						UInt64 i64Instance = GetModuleInstance(Device, iModuletype);
						
						if (!onlinedevice.IsConnected) onlinedevice.Connect();

						// now online
						if (onlinedevice.IsConnected)
						{
							UInt16 iCommand;
							if (bIdentify) iCommand = (int)IOMgrCommands.IOMGRIDENTIFY;
							else iCommand = (int)IOMgrCommands.IOMGRNOMINATE;
							ITaggedServiceWriter service = onlinedevice.CreateService((int)CommandGroup.DEVICESCAN, iCommand);

							// TAG schreiben, der die Typen der zu scannenden Submodule enthält, TAG-ID zu TAGLIST
							IComplexNodeWriter tagList = service.AddComplexTag((int)TAG_DEVICESCAN_LIST);
							IDataNodeWriter tagPLC = tagList.AddDataTag((int)TAG_DEVICESCAN_ROOTDEVICE, ContentAlignment.Align40);
							tagPLC.Write((UInt16)iModuletype);
							tagPLC.Write((UInt32)i64Instance);                            
							// The parameter count covers the additional parameters plus one for
							// the blink parameter added when identifying.
							UInt32 uiUsedParams = (UInt32)scandevice.AdditionalParams.Count;
							if (bIdentify) uiUsedParams++;
							tagPLC.Write(uiUsedParams);
							tagPLC.AlignWithFillByte(0); 

							// Einstellungen schreiben
							foreach(DeviceScanAdditionalParameters param in scandevice.AdditionalParams)
							{
								// Entries with a null value or id 0 get no tag.
								if ((param.stValue != null) && (param.lParameterID != 0))
								{
									// TAG schreiben, der die Typen der gesetzten Parameter enthält, TAG-ID zu TAGLIST
									tagPLC = tagList.AddDataTag((int)TAG_DEVICESCAN_PARAMETER, ContentAlignment.Align40);

									WriteParameterToService(tagPLC, param, scandevice);
								}
							}
							if (bIdentify)
							{
								// Identify/Using: Auf Blinken/ An schalten
								tagPLC = tagList.AddDataTag((int)TAG_DEVICESCAN_PARAMETER, ContentAlignment.Align40);
								// Blink parameter: id BlinkOn, type BIT, length 0, value 1 when
								// bChecked is set and 0 otherwise.
								tagPLC.Write((int)ScanParameterId.BlinkOn);
								tagPLC.Write((UInt16)TypeClass.BIT);
								tagPLC.Write((UInt16)0);
								byte valByte = (bChecked) ? (byte)1 : (byte)0;
								tagPLC.Write(valByte);
								tagPLC.AlignWithFillByte(0);
							}
							// jetzt wird der Befehl ausgeführt und auf die Rückmeldung gewartet
							IServiceReader result = onlinedevice.ExecuteService(service);
							try
							{
								// Fehler auch bei Ausgabe oder Nominierung prüfen
								foreach (IServiceTagReader tag in result)
								{
									if (tag.IsDataTag)
									{
										if (tag.TagId == 0XFF7F)
										{
											ShowErrors(tag.ReadUShort(), bIdentify ? strings.FunctionIdentify : strings.FunctionNominate);
										}
									}
								}
							}
							catch { }
							return;
						}
						throw new DeviceNotConnectedException("Not logged in to device");
					}
				}
				else SystemInstances.Engine.MessageService.Error(strings.No_Gateway);
			}
			catch (DeviceNotConnectedException ex) { SystemInstances.Engine.MessageService.Error(ex.Message); }
		}

		/// <summary>
		/// doppelklick: Description übertragen
		/// </summary>
		/// <param name="rootDevice">PLC</param>
		/// <param name="scandevice">gefundenes Device in der Liste</param>
		public void UploadDeviceDescription(IDeviceObject rootDevice, ScannedDevice scandevice)
		{
			// A temporary file is written from the buffer, imported through a converter, then
			// deleted.
			ChunkedMemoryStream buffer = new ChunkedMemoryStream();

			//Ertellung des temporären Files
			string filename = Path.GetTempFileName();

			FileStream file = File.OpenWrite(filename);
			if (file != null)
			{
				file.Write(buffer.ToArray(), 0, (int)buffer.Position);
				file.Close();
			}
			if (buffer != null) buffer.Close();
			//GSD/EDS-File ins Devicerepository importieren
			IDeviceRepository repro = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
			if (repro != null)
			{
				IDeviceDescriptionConverterFactory factory = null;
				bool bFound = false;
				// The factory's converter is used only when ConverterType is an empty string.
				// Otherwise the first converter factory whose Name contains ConverterType is
				// chosen, and a null ConverterType matches none.
				if (_factory != null && scandevice.ConverterType != null && scandevice.ConverterType == string.Empty)
				{
					factory = _factory.GetConverter();
					bFound = true;
				}
				else
				{
					foreach (Guid g in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceDescriptionConverterFactory).FullName, null))
					{
						try
						{
							factory = (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(g);
							if (factory != null
								&& scandevice.ConverterType != null 
								&& factory.Name.Contains(scandevice.ConverterType))
							{
								bFound = true;
								break;
							}
						}
						catch { }
					}
				}
				if (factory != null)
				{
					// Without a match the loop leaves the last created factory in place but bFound
					// false, so nothing is imported.
					if (bFound == true)
					{
						IDeviceDescriptionConverter converter = factory.Create();
						//	Laden der Entsprechenden Gerätebeschreibung
						if (converter != null)
						{
							FileStream fs = null;
							try
							{
								fs = File.OpenRead(filename);
								converter.Import(fs, filename);

								// Each description found in the file is copied into its own stream
								// and imported, with the temp file's directory as the base path.
								for (int i = 0; i < converter.DeviceDescriptionCount; i++)
								{
									ChunkedMemoryStream tempBuffer = new ChunkedMemoryStream();

									converter.GetDeviceDescription(i, tempBuffer);

									ChunkedMemoryStream buffer1 = new ChunkedMemoryStream(tempBuffer.ToArray(), 0, (int)tempBuffer.Position);
									repro.ImportDevice(buffer1, null, Path.GetDirectoryName(filename));

									tempBuffer.Close();
								}
							}
							catch (Exception ex) { SystemInstances.Engine.MessageService.Error(ex.Message); }
							finally
							{
								if (fs != null) fs.Close();
							}
						}
					}
				}
			}
			// The temporary file is deleted whether or not anything was imported.
			File.Delete(filename);
		}

		/// <summary>
		/// Anzeige des Serviceresult
		/// </summary>
		/// <param name="usError">Serviceresult</param>
		/// <param name="stFunction">Funktion die diesen Fehler geliefert hat</param>
		private void ShowErrors(UInt16 usError, string stFunction)
		{
			// Only login-required and unknown-command codes produce a message, and every other
			// error code stays silent.
			if (usError == (UInt16)E_ServiceResult._ERR_LOGIN_REQUIRED)
			{
				SystemInstances.Engine.MessageService.Error(String.Format(strings.ErrorFunctionLogin, stFunction));
			}
			if (usError == (UInt16)E_ServiceResult._ERR_UNKNOWN_COMMAND_ELEMENT ||
				usError == (UInt16)E_ServiceResult._ERR_UNKNOWN_COMMAND_GROUP)
			{
				SystemInstances.Engine.MessageService.Error(String.Format(strings.ErrorCommmandNotSupported,stFunction));
			}
		}
	}
}
