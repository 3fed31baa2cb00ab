/*
 * Checks a Profibus master and its slaves, and sets up newly added slaves. InitSlave writes a
 * default watchdog time, a flag bit and a station address into a slave, and commits or discards
 * the change in a finally block. CheckMasterData is the entry point for the checks. It checks the
 * child links and collects the slaves through GetSlaveData, which also fills the shared address
 * hashtables. It then refreshes the GSD references and adds duplicate-address, timing and
 * I/O-length errors to the shared error list that it returns. GetUnusedNodeId uses the same
 * address collection to propose a free address, so every call overwrites the state left by the
 * previous call.
 */
#region using

using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

#endregion // using

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	public class ProfibusUtil
	{
		#region fields

		private IDeviceManager deviceManager = null;

		/// <summary>
		/// Looks up the GSD data of the master and the slaves. CheckMasterData refreshes it through
		/// UpdateGsdReferences before the timing and I/O checks read from it.
		/// </summary>
		private GsdFileBuffer _gsdBuffer = null;

		/// <summary>
		/// Maps each duplicated address to a comma-separated list of names. The list starts with
		/// the name of the first owner, taken from _htNodes.
		/// </summary>
		private Hashtable _htDoubledID = new Hashtable();
		/// <summary>
		/// Maps each address seen to the name of the first object that claimed it. The master's own
		/// address is entered before any slave.
		/// </summary>
		private Hashtable _htNodes = new Hashtable();
		/// <summary>
		/// Holds the guid of the second object found with an address, which is the first duplicate.
		/// GenerateErrors attaches the duplicate-address error to this guid.
		/// </summary>
		private Dictionary<int, Guid> _duplicateStationAddrGuids = new Dictionary<int, Guid>();

		/// <summary>
		/// Filled by AddError and cleared at the start of CheckMasterData. CheckMasterData returns
		/// this same list instance.
		/// </summary>
		private List<CompileError> compileErrors = new List<CompileError>();
	
		#endregion // fields

		#region constructors
		internal ProfibusUtil(IDeviceManager deviceManager, GsdFileBuffer gsdBuffer)
		{
			this.deviceManager = deviceManager;
			_gsdBuffer = gsdBuffer;
		}
		#endregion // constructors

		#region properties

		public IDeviceManager DeviceManager
		{
			get { return deviceManager; }
		}

		#endregion // properties

		#region methods

		/// <summary>
		/// Works on a modifiable copy of the slave's meta object. A watchdog time of 0 leaves the
		/// parameter data unchanged, and an address of 0 keeps the existing station address.
		/// </summary>
		internal void InitSlave(IDeviceObject slaveDevice, int nNewAddress, UInt32 defaultWatchdogTime, bool prmStructure)
		{
			IMetaObject metaDevice = null;			
			bool bObjectSet = false;			
			// bObjectSet becomes true only after every write has succeeded. If any step throws,
			// SetObject in the finally block receives false.
			try
			{
				metaDevice = SystemInstances.ObjectMgr.GetObjectToModify((IMetaObject)slaveDevice.MetaObject);
				IDeviceManagerInfo deviceInfo = deviceManager.CreateInfo((IObject)metaDevice.Object);

				if (defaultWatchdogTime > 0)
				{
					// Only DP-slave connectors that host slave parameter data are changed. The
					// model is loaded from the connector, edited, then saved back to it.
					foreach (IConnector conn in deviceInfo.FindConnectors(ModuleTypeIds.DpSlave, null))
					{
						if (conn.HostParameterSet.GetParameter(SlaveParams.SlavePrmData.Id) != null)
						{
							SlaveConfigModel model = new SlaveConfigModel();
							model.LoadData(conn);
							model.WatchdogTime = defaultWatchdogTime;
							byte[] dataImage =  model.DataImage;
							// Sets or clears the bit with value 8 in byte index 2 of the image.
							// For example, 0x05 becomes 0x0D when prmStructure is true, and 0x0D
							// becomes 0x05 when it is false, because 247 keeps every bit except 8.
							if (dataImage.Length >= 3)
							{
								if (prmStructure)
									dataImage[2] |= 8;
								else
									dataImage[2] &= 247;	// /8
							}
							model.SaveData(conn);
						}
					}
				}
				// The address is stored as a decimal string, so 5 becomes "5". It is written into
				// every connector of the modified object that has a station address parameter.
				if (nNewAddress != 0)
				{
					IDeviceObject master = (IDeviceObject)metaDevice.Object;
					foreach (IConnector conn in master.Connectors)
					{
						if (conn.HostParameterSet.Contains(SlaveParams.StationAddress.Id))
						{
							IParameter addrParameter = conn.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
							if (addrParameter != null)
								addrParameter.Value = nNewAddress.ToString();
						}
					}
				}
				
				// Geraete-Initialisierung markieren
				DeviceInitStatus.MarkInitialized(metaDevice);
				
				bObjectSet = true;
			}
			finally
			{
				SystemInstances.ObjectMgr.SetObject(metaDevice, bObjectSet);
			}		
		}

		/// <summary>
		/// Clears the three address tables, records the master's address, then walks the children
		/// either in stored order or in child-index order. Only child devices whose identification
		/// type is 33 are read. A slave is added to the result once for each of its connectors that
		/// hosts slave parameter data.
		/// </summary>
		private List<IDeviceObject> GetSlaveData(IDeviceObject masterdevice, bool sorted)
		{
			_htDoubledID.Clear();
			_htNodes.Clear();
			_duplicateStationAddrGuids.Clear();
							
			List<IDeviceObject> Slavedevs = new List<IDeviceObject>();
			foreach (IConnector con in masterdevice.Connectors)
			{
				if (con.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id))
				{
					IParameter prmset = con.HostParameterSet.GetParameter(MasterParams.MasterPrmSet.Id);
					if (prmset != null)
					{
						if (prmset.SubElements.Contains(MasterPrmComponents.fdlAdd.Name))
						{
							IDataElement comp = prmset.SubElements[MasterPrmComponents.fdlAdd.Name];
							if (comp != null)
							{
								long value = ParameterUtil.GetNumeric(comp.Value);
								// Only the low byte of the master's address is kept; for example,
								// 0x102 becomes 2.
								int addr = (int)(((long)(value)) & 0xFF);
								_htNodes.Add(addr, ((IObject)masterdevice).MetaObject.Name);
							}
						}
					}
				}
			}

			Guid[] subObjectGuids;
			if (!sorted)
				subObjectGuids = masterdevice.MetaObject.SubObjectGuids;
			else
				subObjectGuids = GetOrderedSubGuids(masterdevice);		//	NGDS3520

			foreach (Guid objId in subObjectGuids)
			{
				IMetaObject slavefile = null;
				slavefile = SystemInstances.ObjectMgr.GetObjectToRead(
					(int)masterdevice.MetaObject.ProjectHandle, 
					objId);

				if (slavefile != null)
				{
					if (slavefile.Object is IDeviceObject)
					{
						IDeviceObject slave = slavefile.Object as IDeviceObject;
						if (slave.DeviceIdentification.Type == 33)
						{
							foreach (IConnector sconn in slave.Connectors)
							{
								if (sconn.HostParameterSet.Contains(SlaveParams.StationAddress.Id))
								{
									IParameter saprm = sconn.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
									if (saprm != null)
									{
										int addr = (int)ParameterUtil.GetNumeric(saprm.Value);
										// Example: the master is at 1, and slaves A, B and C are
										// all at 3. Then _htNodes[3] is "A", _htDoubledID[3]
										// becomes "A, B, C", and the guid stored for address 3 is
										// B's.
										if (!_htNodes.Contains(addr))
										{
											_htNodes.Add(addr, slavefile.Name);
										}
										else
										{
											if (!_htDoubledID.ContainsKey(addr))
												_htDoubledID.Add(addr, _htNodes[addr]);
											if (!_duplicateStationAddrGuids.ContainsKey(addr))
												_duplicateStationAddrGuids[addr] = objId;
											// The value in the Hashtable is an object, so +=
											// concatenates strings and stores the longer list
											// back.
											_htDoubledID[addr] += ", " + slavefile.Name;
										}
									}
								}
								// add Slaves
								if (sconn.HostParameterSet.Contains(SlaveParams.SlavePrmData.Id))
								{
									Slavedevs.Add(slave);
								}
							}
						}
					}
				}

			}
			return Slavedevs;

		}

		/// <summary>
		/// Places each guid at the index the device reports for it, so the array follows
		/// child-index order. For example, g1 and g2 with indices 1 and 0 become [g2, g1]. A device
		/// that is not IOrderedSubObjects gets its stored array back unchanged.
		/// </summary>
		internal static Guid[] GetOrderedSubGuids(IDeviceObject device)			//	NGDS3520
		{
			Guid[] result;
			Guid[] subObjectGuids = device.MetaObject.SubObjectGuids;
			result = new Guid[subObjectGuids.Length];
			IOrderedSubObjects sorter = device as IOrderedSubObjects;
			if (sorter != null)
			{
				foreach (Guid guid in subObjectGuids)
				{
					int childIndex = sorter.GetChildIndex(guid);
					result[childIndex] = guid;
				}
				return result;
			}
			else
		
		{
				return subObjectGuids;
		}
		}
 

		// Die Slaves koennen aus dem Projekt geloescht worden sein.
		internal bool CheckSlaveLinks(IDeviceObject device)
		{
			// Only ordered devices are checked, and only children that are devices or explicit
			// connectors count. An index of -1 means the child is missing from the ordered list.
			// The first such child gets an error and the method returns false, which makes
			// CheckMasterData use the stored, unsorted order.
			Guid[] subObjectGuids = device.MetaObject.SubObjectGuids;
			IOrderedSubObjects orderedChilds = device as IOrderedSubObjects;
			if (orderedChilds != null)
			{	// Subobjekt exisistiert nicht mehr
				foreach (Guid memberGuid in subObjectGuids)
				{
					IMetaObjectStub child = SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, memberGuid);
					if (typeof(IDeviceObject).IsAssignableFrom(child.ObjectType) ||
						typeof(IExplicitConnector).IsAssignableFrom(child.ObjectType))
					{
						int nIndexFound = orderedChilds.GetChildIndex(memberGuid); 
						if (nIndexFound == -1)
						{						
							AddError(memberGuid, "Broken link to parent device, please re-attach(copy and paste)");
							return false;
						}
					}
				}
			}	
			return true;

		}

		/// <summary>
		/// The tables are filled as a side effect of GetSlaveData, and its list of slaves is
		/// discarded. If anything throws, the tables are cleared and the method returns 0.
		/// </summary>
		internal byte GetUnusedNodeId(IDeviceObject slavedevice)
		{
			_htDoubledID.Clear();
			_htNodes.Clear();
			_duplicateStationAddrGuids.Clear();
			try
			{
				IDeviceObject masterdevice = ProfibusHelper.GetMaster(slavedevice);
				if (masterdevice != null)
				{					
					GetSlaveData(masterdevice, false);
				}
			}
			catch
			{
				_htDoubledID.Clear();
				_htNodes.Clear();
				_duplicateStationAddrGuids.Clear();
			}
			// A free address is proposed only when some address is duplicated. It is the lowest
			// number from 1 to 255 that is not taken; for example, with 1, 2 and 3 taken it
			// returns 4. Without duplicates, or when all addresses are taken, it returns 0.
			if (_htDoubledID.Count > 0)
			{
				for(int i=1;i <= 255;i++)
				{
					if (!_htNodes.ContainsKey(i))
					{
						return (byte)i;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// The two branches, for a device of type 32 and for an explicit connector of module type
		/// 32, run the same sequence. GetSlaveData must run before GenerateErrors, which reads its
		/// tables. UpdateGsdReferences must run before the TSL and I/O checks, which read GSD data
		/// through _gsdBuffer.
		/// </summary>
		internal List<CompileError> CheckMasterData(int nProjectHandle, Guid deviceGuid)
		{
			compileErrors.Clear();
			IDeviceManagerInfo deviceInfo = DeviceManager.CreateInfo(nProjectHandle, deviceGuid);
			foreach (IConnector conn in deviceInfo.FindConnectors(ModuleTypeIds.DpMaster, null))
			{
				bool bEthernetConfigFound = conn.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id);
			}

			IMetaObject file = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, deviceGuid);
			if (typeof(IDeviceObject).IsAssignableFrom(file.Object.GetType()))
			{
				IDeviceObject device = (IDeviceObject)file.Object;
				if (device != null)
				{
					if (device.DeviceIdentification.Type == 32)
					{
						bool bSlavelinksOk = CheckSlaveLinks(device);
						List<IDeviceObject> slavedatalist = GetSlaveData(device, bSlavelinksOk);

						//	NGDS29364
						_gsdBuffer.UpdateGsdReferences(slavedatalist);

						GenerateErrors();
						CheckMasterTSL(device, slavedatalist);
						ICompilerVersionManager versionManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
						if ((Version)versionManager.CompilerVersionToUse() >= new Version(3,4,0,0))
							CheckIOLimits(device, slavedatalist);
					}
				}
			}
			if (file.Object is IExplicitConnector)
			{
				// Device Master
				IExplicitConnector conn = file.Object as IExplicitConnector;
				if (conn != null)
				{
					if (conn.ModuleType == 32)
					{
						IDeviceObject device = conn.GetDeviceObject();
						bool bSlavelinksOk = CheckSlaveLinks(device);
						List<IDeviceObject> slavedatalist = GetSlaveData(device, bSlavelinksOk);

						//	NGDS29364
						_gsdBuffer.UpdateGsdReferences(slavedatalist);

						GenerateErrors();
						CheckMasterTSL(device, slavedatalist);
						ICompilerVersionManager versionManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
						if ((Version)versionManager.CompilerVersionToUse() >= new Version(3,4,0,0))
							CheckIOLimits(device, slavedatalist);
					}
				}
			}
			return compileErrors;
		}

		/// <summary>
		/// Components missing from the master stay 0. The master gets an error when its maximum
		/// TSDR is not below the slot time; for example, 100 against 100 fails. Each slave then
		/// gets at most one message, and slaves without a minimum TSDR are skipped.
		/// </summary>
		private void CheckMasterTSL(IDeviceObject master, List<IDeviceObject> slaves)
		{
			IConnector masterConn = FindMasterConnector(master);
			if (masterConn != null)
			{
				// get TSDR
				UInt32 maxTSDR = 0;
				IDataElement tsdrComp = FindParameterComponent(master, MasterParams.MasterPrmSet.Id, MasterPrmComponents.maxTsdr.Name);
				if (tsdrComp != null)
				{
					long tsdr = ParameterUtil.GetNumeric(tsdrComp.Value);
					maxTSDR = (UInt32)tsdr;
				}
				// get TSL
				UInt32 tsl = 0;
				IDataElement tslComp = FindParameterComponent(master, MasterParams.MasterPrmSet.Id, MasterPrmComponents.tSlot.Name);
				if (tslComp != null)
				{
					long tslv = ParameterUtil.GetNumeric(tslComp.Value);
					tsl = (UInt32)tslv;
				}

				if (maxTSDR >= tsl)
				{
					Guid deviceGuid = ((IObject)master).MetaObject.ObjectGuid;
					AddError(deviceGuid, Strings.ErrorMasterMaxTSDR_gt_TSL);
				}

				// get baudrate
				UInt32 baudrate = 0;
				IDataElement baudComp = FindParameterComponent(master, MasterParams.MasterPrmSet.Id, MasterPrmComponents.baudrate.Name);
				if (baudComp != null)
				{
					long baud = ParameterUtil.GetNumeric(baudComp.Value);
					baudrate = (UInt32)baud;
				}

				// get slave TSDRs
				foreach (IDeviceObject slaveDevice in slaves)
				{
					IDataElement slaveMinTSDRComp = FindParameterComponent(slaveDevice, SlaveParams.SlavePrmData.Id, SlavePrmDataComponents.minTsdr.Name);
					if (slaveMinTSDRComp != null)
					{
						long slaveTsdr = ParameterUtil.GetNumeric(slaveMinTSDRComp.Value);
						UInt32 slaveMinTSDR = (UInt32)slaveTsdr;
						string errorMessage = string.Empty;
						if (slaveMinTSDR > tsl)
						{
							// slaveMinTSDR > configured Tslot Value.
							errorMessage = string.Format(Strings.ErrorSlaveMinTSDR, slaveMinTSDR, ((IObject)slaveDevice).MetaObject.Name, tsl);
						}
						else
						{
							// find responding maxTSD from GSD
							BaudrateData baudenum = (BaudrateData)Enum.ToObject(typeof(BaudrateData), baudrate);
							BaudrateType baudtype = GsdDefaultsUtility.ConvertBaudrateData(baudenum);
							long slaveMaxTSDR = GetMaxTSDR(slaveDevice, baudtype);
							// A negative result means the GSD does not list this baudrate. A slave
							// without a GSD reference gets 0 from GetMaxTSDR and so passes the
							// comparison below.
							if (slaveMaxTSDR < 0)
							{
								// unable to find Baudrate in GSD file - not supported
								errorMessage = string.Format(Strings.ErrorBaudrateNotSupported, ((IObject)slaveDevice).MetaObject.Name, ((long)baudtype).ToString());
							}
							else if (slaveMaxTSDR > maxTSDR)
							{
								// slaveMaxTSDR > maxTSDR
								errorMessage = string.Format(Strings.ErrorSlaveMaxTSDR, slaveMaxTSDR, ((IObject)slaveDevice).MetaObject.Name, maxTSDR);
							}
						}
						if (errorMessage != string.Empty)
						{
							Guid deviceGuid = ((IObject)slaveDevice).MetaObject.ObjectGuid;
							AddError(deviceGuid, errorMessage);
						}
					}
				}
			}
		}

		private void AddError(Guid objectGuid, string message)
		{
			compileErrors.Add(new CompileError(objectGuid, message));
		}

		/// <summary>
		/// Clears the GSD message category first, so the stored warnings reflect only this run. A
		/// limit from the master GSD is applied only when its HasProperty flag is set, so a missing
		/// property turns that check off instead of comparing against 0.
		/// </summary>
		private void CheckIOLimits(IDeviceObject master, List<IDeviceObject> slaves)
		{
			SystemInstances.MessageStorage.ClearMessages(GsdFileMessageCategory.Instance);

			IConnector masterConn = FindMasterConnector(master);
			if (masterConn != null)
			{
				// get master limits
				bool isMaxMasterInputSet = false;
				bool isMaxMasterOutputSet = false;
				bool isMaxMasterDataSet = false;

				UInt16 maxMasterInputLen = 0;
				UInt16 maxMasterOutputLen = 0;
				UInt16 maxMasterDataLen = 0;

				GsdFile masterGsd = _gsdBuffer.GetGsdReference(master);
				if (masterGsd != null)
				{	
					isMaxMasterInputSet = masterGsd.HasProperty("max_master_input_len");
					isMaxMasterOutputSet = masterGsd.HasProperty("max_master_output_len");
					isMaxMasterDataSet = masterGsd.HasProperty("max_master_data_len");
					maxMasterInputLen = Convert.ToUInt16(masterGsd.GetProperty("max_master_input_len", 0));
					maxMasterOutputLen = Convert.ToUInt16(masterGsd.GetProperty("max_master_output_len", 0));
					maxMasterDataLen = Convert.ToUInt16(masterGsd.GetProperty("max_master_data_len", 0));
				}

				// get slave limits
				foreach (IDeviceObject slaveDevice in slaves)
				{
					bool isMaxInputSet = false;
					bool isMaxOutputSet = false;
					bool isMaxDataSet = false;

					UInt16 maxInputLen = 0;
					UInt16 maxOutputLen = 0;
					UInt16 maxDataLen = 0;
					// This default stays in force when the slave has no GSD, or when its GSD lacks
					// the property.
					UInt16 maxUserPrmDataLen = 237;

					GsdFile slaveGsd = _gsdBuffer.GetGsdReference(slaveDevice);
					if (slaveGsd != null)
					{
						isMaxInputSet = slaveGsd.HasProperty("max_input_len");
						isMaxOutputSet = slaveGsd.HasProperty("max_output_len");
						isMaxDataSet = slaveGsd.HasProperty("max_data_len");
						maxInputLen = Convert.ToUInt16(slaveGsd.GetProperty("max_input_len", 0));
						maxOutputLen = Convert.ToUInt16(slaveGsd.GetProperty("max_output_len", 0));
						maxDataLen = Convert.ToUInt16(slaveGsd.GetProperty("max_data_len", 0));
						maxUserPrmDataLen = Convert.ToUInt16(slaveGsd.GetProperty("max_user_prm_data_len", 237));
					}

					ProfibusData profibusData = new ProfibusData();
					SlaveConfig sc = profibusData.LoadSlaveConfig(profibusData.DeviceManager.CreateInfo(slaveDevice), true);

					// calculate slave values
					bool toCheck = false;
					// A mismatch of the parameter structure bit goes to message storage as a
					// warning carrying the required value. It does not go into compileErrors.
					if (ProfibusConfigController.CheckAdjustPrmStructureBit(sc, out toCheck))
					{
						string message = "DPV1 Status3 Bit-Nr. 3 shall be set to " + toCheck.ToString() + " !";
						GsdFileMessage gsdMessage = new GsdFileMessage(message, Severity.Warning, sc.guid);
						SystemInstances.MessageStorage.AddMessage(GsdFileMessageCategory.Instance, gsdMessage);
					}
					
					uint inputlen = 0;
					uint outputlen = 0;

					foreach (ModuleDevice md in sc.modules)
					{ 
						// Module sizes are divided by 8 as integers, so each module's remainder is
						// dropped. For example, modules of 16 and 12 input bits give 2 + 1 = 3.
						inputlen = inputlen + (md.module.inputSize / 8);
						outputlen = outputlen + (md.module.outputSize / 8);
					}

					// Adds the slave's own user parameter bytes to each module's user and F
					// parameter bytes. Configuration data is the sum of the modules' I/O config
					// bytes.
					uint preparamlen = 0;

					if (sc.slavePrmData.userPrmData != null)
						preparamlen = preparamlen + ((uint)sc.slavePrmData.userPrmData.Length);

					uint confDataLen = 0;
					foreach (ModuleDevice md in sc.modules)
					{
						if (md.module.userParam != null)
							preparamlen = preparamlen + ((uint)md.module.userParam.Length);

						if (md.module.fParam != null)
							preparamlen = preparamlen + ((uint)md.module.fParam.Length);

						if (md.module.ioConfig != null)
							confDataLen = confDataLen + ((uint)md.module.ioConfig.Length);
					}
					
					Guid deviceGuid = ((IObject)slaveDevice).MetaObject.ObjectGuid;
					string message1;
					if (preparamlen > maxUserPrmDataLen)
					{
						message1 = string.Format(Strings.ErrorMaxUsrPrmData, ((IObject)slaveDevice).MetaObject.Name, preparamlen, maxUserPrmDataLen);
						AddError(deviceGuid, message1);
					}
					// These fixed limits of 244 apply whether or not the GSD defines its own
					// limits.
					if (confDataLen > 244)
					{
						message1 = string.Format(Strings.ErrorMaxCfgData, ((IObject)slaveDevice).MetaObject.Name, confDataLen);
						AddError(deviceGuid, message1);
					}
					if (inputlen > 244)
					{
						message1 = string.Format(Strings.ErrorMaxInputs, ((IObject)slaveDevice).MetaObject.Name, inputlen);
						AddError(deviceGuid, message1);
					}
					if (outputlen > 244)
					{
						message1 = string.Format(Strings.ErrorMaxOutputs, ((IObject)slaveDevice).MetaObject.Name, outputlen);
						AddError(deviceGuid, message1);
					}
					if (isMaxInputSet && (inputlen > maxInputLen))
					{
						message1 = string.Format(Strings.ErrorSlaveMaxInputs, ((IObject)slaveDevice).MetaObject.Name, inputlen, maxInputLen);
						AddError(deviceGuid, message1);
					}
					if (isMaxOutputSet && (outputlen > maxOutputLen))
					{
						message1 = string.Format(Strings.ErrorSlaveMaxOutputs, ((IObject)slaveDevice).MetaObject.Name, outputlen, maxOutputLen);
						AddError(deviceGuid, message1);
					}
					// Inputs and outputs are checked together as well as separately. For example,
					// 100 in and 150 out make 250, which fails when the limit is 244.
					if (isMaxDataSet)
					{
						uint totalio = inputlen + outputlen;
						if (totalio > maxDataLen)
						{
							message1 = string.Format(Strings.ErrorSlaveDataLen, ((IObject)slaveDevice).MetaObject.Name, totalio, maxDataLen);
							AddError(deviceGuid, message1);
						}
					}

					// check master limits
					if (isMaxMasterInputSet && (inputlen > maxMasterInputLen))
					{
						message1 = string.Format(Strings.ErrorMasterMaxInputs, ((IObject)slaveDevice).MetaObject.Name, inputlen, maxMasterInputLen);
						AddError(deviceGuid, message1);
					}
					if (isMaxMasterOutputSet && (outputlen > maxMasterOutputLen))
					{
						message1 = string.Format(Strings.ErrorMasterMaxOutputs, ((IObject)slaveDevice).MetaObject.Name, outputlen, maxMasterOutputLen);
						AddError(deviceGuid, message1);
					}
					if (isMaxMasterDataSet)
					{
						uint totalio = inputlen + outputlen;
						if (totalio > maxMasterDataLen)
						{
							message1 = string.Format(Strings.ErrorMasterDataLen, ((IObject)slaveDevice).MetaObject.Name, totalio, maxMasterDataLen);
							AddError(deviceGuid, message1);
						}
					}
				}		
			}
		}

		/// <summary>
		/// Returns the first connector that hosts the master parameter set, or null when there is
		/// none. Callers use it only to decide whether to run a check at all.
		/// </summary>
		private IConnector FindMasterConnector(IDeviceObject device)
		{
			foreach (IConnector conn in device.Connectors)
			{
				if (conn.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id))
				{
					return conn;
				}
			}
			return null;
		}

		private IConnector FindSlaveConnector(IDeviceObject device)
		{
			foreach (IConnector conn in device.Connectors)
			{
				if (conn.HostParameterSet.Contains(SlaveParams.SlavePrmSet.Id))
				{
					return conn;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the named sub-element of the first connector parameter that has it. Connectors
		/// where the parameter or the sub-element is missing are passed over, and the method
		/// returns null when none has it.
		/// </summary>
		private IDataElement FindParameterComponent(IDeviceObject device, long paramID, string componentName)
		{
			foreach (IConnector conn in device.Connectors)
			{
				if (conn.HostParameterSet.Contains(paramID))
				{
					IParameter parameter = conn.HostParameterSet.GetParameter(paramID);
					if (parameter != null)
					{
						if (parameter.SubElements.Contains(componentName))
						{
							IDataElement component = parameter.SubElements[componentName];
							return component;
						}
					}
				}
			}
			return null;
		}

		internal int GetMaxTSDR(IDeviceObject device, BaudrateType baudrate)
		{
			// Without a GSD reference the result is 0, not negative, so the baudrate is treated as
			// supported.
			GsdFile gsdFile = _gsdBuffer.GetGsdReference(device);
			if (gsdFile != null)
				return gsdFile.GetMaxTsdr(baudrate);

			return 0;
		}

		/// <summary>
		/// Creates one error for each duplicated address, formatted with the address followed by
		/// the list of names. Exceptions are swallowed for each entry separately, so one entry that
		/// fails does not stop the others.
		/// </summary>
		private void GenerateErrors()
		{
			if (_htDoubledID.Count > 0)
			{
				foreach (DictionaryEntry entry in _htDoubledID)
				{
					try
					{
						// Error message
						string message = string.Format(Strings.Error_Double_Address, (int)entry.Key);
						message += " : " + entry.Value;
						
						// Ursache: Guid des Geraets, das die doppelte Station-Adresse aufweist
						Guid guid = Guid.Empty;
						// The error goes to the first duplicate's guid, or to Guid.Empty when no
						// guid was recorded for the address.
						if (_duplicateStationAddrGuids.TryGetValue((int) entry.Key, out guid))
							AddError(guid, message);
						else
							AddError(Guid.Empty, message);
					}
					catch {}
				}
			}
		}

		#endregion // methods
	}
}
