/*
 * Keeps Profibus master and slave configuration consistent in the primary project, and asks for
 * bus initialization around online operations, as a system-wide instance created at package start.
 * Setup waits until the object, language-model, engine, device and online managers all exist, then
 * hooks compile, project-switch, project-change, device-plug and online events. Project changes
 * give new slaves a free station address, raise the master's highest station address and realign
 * the parameter structure bit. Compiles gather master check errors into a language model. After a
 * download or reset, masters with bus-init confirmation set prompt the user. An MD5 checksum kept
 * per master guid shows whether the configuration changed since the last confirmed prompt.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice;
#endregion

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
	[TypeGuid("{46414195-C234-49e9-A9F1-5E3221A8B810}")]
	[SystemInterface("PELTELOR.ElreVia.DeviceEditorProfibus.Config.IProfibusConfigController")]
	public partial class ProfibusConfigController : IProfibusConfigController, ILanguageModelProvider
	{
		/// <summary>
		/// Parameter id on a DP master connector's host parameter set, read as a bool; when true,
		/// the user is prompted before bus initialization.
		/// </summary>
		private const long BusInitConfirmParamId = 2147483650L;
		/// <summary>
		/// Parameter id of the data element on the same host parameter set that receives the user's
		/// answer online, through a watch in ConfirmOnline.
		/// </summary>
		private const long InitBusParamId = 2147483651L;
		/// <summary>
		/// Device identification type that marks a device as a Profibus slave in ProcessChanges;
		/// module identifications of this type are handled separately there.
		/// </summary>
		private const int ProfibusSlaveTypeId = 33;

		private bool _bInitialized;		//ensure to register only once to component events
		private IDeviceManager deviceManager;
		/// <summary>
		/// Shared with every ProfibusUtil created in ProcessChanges and OnCompile, and cleared at
		/// the start of each compile.
		/// </summary>
		private GsdFileBuffer gsdBuffer = new GsdFileBuffer();
		private ConfigManager configManager;
		private IDeviceManagerBuffer masterGuids; // buffered version of the profibus master guids in current project
		private Dictionary<Guid, String> _onlineConfigChecksums = new Dictionary<Guid, string>();		//buffer checksums of current master node configurations for each device
		private IOnlineApplication9 _onlineApp; // online app used in AfterApplicationReset event
		private static ProfibusConfigController systemInstance;			//holds the system-wide singleton instance
		/// <summary>
		/// Project structure of the current primary project; its Changed event drives
		/// ProjectChanged and is moved to the new structure on every project switch.
		/// </summary>
		private IProjectStructure ps;
		/// <summary>
		/// Application guid of the latest compile; GetLanguageModel passes it to
		/// ErrorLanguageModel.Create.
		/// </summary>
		private Guid applicationGuid = Guid.Empty;
		/// <summary>
		/// Rebuilt on each compile from the master checks of the compiled application's PLC, and
		/// read later by GetLanguageModel.
		/// </summary>
		private List<CompileError> compileErrors = new List<CompileError>();

		/// <summary>
		/// Public constructor of system instance. Call only during package initialization.
		/// </summary>
		public ProfibusConfigController()
		{
			//ensure this instance is singleton: The first created instance remains
			if (systemInstance == null) {
				// Only the first instance is stored and handed out by GetInstance; the rest of the
				// constructor still runs for any instance.
				systemInstance = this;
			}
			
			//Check if required system instances are already available
			//else subscribe to creation event of system instances			
			if (CheckForSystemInstances()) {
				// All required managers already exist, so event wiring happens at once; otherwise
				// it waits for OnSystemInstanceCreated.
				Init();				
			} else {
				// Each creation of a system instance re-runs the availability check until all five
				// managers are present.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
			}
		}
		
		internal static ProfibusConfigController GetInstance()
		{
			return systemInstance;
		}
		
		/// <summary>
		/// Event handler for system instance creation
		/// </summary>
		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			// Runs on every system instance creation; does nothing until the last required manager
			// appears.
			if (CheckForSystemInstances()) {
				if (!_bInitialized) {
					// The flag keeps Init from running twice if the event is raised again before
					// the handler is removed.
					Init();
					_bInitialized = true;
				}
				// Removing a newly built delegate works because delegate equality compares target
				// and method, so the handler stops after the first successful check.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
			}			
		}
		
		/// <summary>
		/// Ensures required system instances are created.
		/// </summary>
		/// <returns>true if all instances created</returns>
		private bool CheckForSystemInstances()
		{
			// Requires all five managers; the && chain stops at the first one that is missing.
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName) &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager).FullName) &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName) &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName);
		}		
		
		/// <summary>
		/// Gets the reference to IDeviceManager instance.
		/// </summary>
		public IDeviceManager DeviceManager
		{
			get { return deviceManager; }
		}

		/// <summary>
		/// Gets the buffer containing all master GUIDs in current project. 
		/// </summary>
		public IDeviceManagerBuffer MasterGuids
		{
			get { return masterGuids; }
			set { masterGuids = value; }
		}
		
		/// <summary>
		/// Predicate for the master buffer: a device counts as a master when it has at least one
		/// DpMaster connector.
		/// </summary>
		private bool CheckIsMaster(IDeviceManagerInfo deviceInfo) {
			return deviceInfo.FindConnectors(ModuleTypeIds.DpMaster, null).Count > 0;
		}

		/// <summary>
		/// Gets the reference to the ConfigManager instance.
		/// </summary>
		internal ConfigManager ConfigManager
		{
			get { return configManager; }
		}		

		internal GsdFileBuffer GsdBuffer
		{
			get { return gsdBuffer; }
		}		

		/// <summary>
		/// Initializes the instance. Called by PackageFactory when all required system instances are created.
		/// </summary>
		private void Init()
		{
			// Order of wiring: compile hook, device manager and master buffer, project switch,
			// plug events, then online events, which are skipped when the online manager lacks
			// IOnlineManager8.
			IObjectManager objMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName) as IObjectManager;
			
			//register to compile event
			Core.SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnCompile);

			// initialize device manager
			deviceManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
			// The buffer lists the guids of devices in the project that pass CheckIsMaster; the
			// compile, online and change handlers skip their work when it is empty.
			masterGuids = deviceManager.CreateDeviceBuffer(CheckIsMaster);

			// Project switches move the project-structure subscription and reset the stored
			// checksums.
			Core.SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched += OnPrimaryProjectSwitched;
			if (deviceManager != null)
			{
				// ConfigManager supplies the PLC-guid lookups used to match masters to
				// applications.
				configManager = new ConfigManager(deviceManager);
				deviceManager.DevicePlugged +=new DeviceEventHandler(OnDevicePlugged);
				deviceManager.DevicePlugging +=new DeviceCancelEventHandler(OnDevicePlugging);
			}
			
			//register online eventhandlers
			IOnlineManager8 olMgr = Core.SystemInstances.OnlineMgr as IOnlineManager8;
			if (olMgr != null)
			{
				// Downloads compare checksums; login arms the reset handler; logout disarms it.
				olMgr.AfterApplicationDownload2 += new AfterApplicationDownload2EventHandler(AfterApplicationDownload);
				olMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(AfterApplicationLogin);
				olMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(AfterApplicationLogout);
			}			
		}
		
		//unregister AfterApplicationReset handler on logout
		private void AfterApplicationLogout(object sender, OnlineEventArgs e)
		{			
			// Detaches from the application that login registered, so reset prompts stop after
			// logout.
			if (_onlineApp != null) {
				_onlineApp.AfterApplicationReset -= new AfterApplicationResetEventHandler(AfterApplicationReset);
				_onlineApp = null;
			}
		}
		
		//register AfterApplicationReset handler if Bus-Init confirmation is on
		private void AfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			// Stops at the first DP master connector whose confirmation flag is true and whose
			// application is found; only one application is watched for resets at a time.
			foreach (IDeviceManagerInfo info in FindAffectedProfibusMaster(e.GuidObject)) {	//there should be only one master per application
				if (info != null) {
					foreach (IConnector connector in info.FindConnectors(ModuleTypeIds.DpMaster, null)) {
						ParameterSetAdapter dpParamSet = new ParameterSetAdapter(connector.HostParameterSet as IParameterSet2);
						bool busInitConfirm = (bool)dpParamSet.ReadBool(BusInitConfirmParamId);
						if (busInitConfirm) {
							if (_onlineApp != null) {
								// Drops the handler from a previously watched application before
								// watching the new one, so no application keeps a stale handler.
								_onlineApp.AfterApplicationReset -= new AfterApplicationResetEventHandler(AfterApplicationReset);
							}
							_onlineApp = Core.SystemInstances.OnlineMgr.GetApplication(e.GuidObject) as IOnlineApplication9;
							if(_onlineApp != null) {
								_onlineApp.AfterApplicationReset += AfterApplicationReset;
								return;
							}
						}
					}
				}
			}			
		}

		private void AfterApplicationReset(object sender, OnlineResetEventArgs e)
		{
			// Origin resets are ignored; other resets prompt without comparing checksums, because
			// the last argument is false.
			if (e.Option != ResetOption.Origin) {
				foreach (IDeviceManagerInfo info in FindAffectedProfibusMaster(e.ObjectGuid)) {	//there should be only one master per application
					if (info != null) {
						GetBusConfigConfirmation(info, e.ObjectGuid, false);
					}
				}
			}
		}
		
		private IEnumerable<IDeviceManagerInfo> FindAffectedProfibusMaster(Guid applicationGuid)
		{
			// Lazy iterator: yields each buffered master whose PLC guid equals the PLC guid of the
			// given application, so a master is matched through its controller, not through the
			// application directly.
			if (masterGuids.DeviceGuids.Length > 0) {
				IProject activeProject = Core.SystemInstances.Engine.Projects.PrimaryProject;
				if (activeProject != null) {
					Guid plcGuid = ConfigManager.GetPLCGuid(activeProject.Handle, applicationGuid);
					foreach (Guid deviceGuid in masterGuids.DeviceGuids) {
						if (ConfigManager.GetPLCGuid(activeProject.Handle, deviceGuid) == plcGuid) {
							IDeviceManagerInfo deviceInfo = DeviceManager.CreateInfo(activeProject.Handle, deviceGuid);
							yield return deviceInfo;
						}
					}
				}
			}
		}

		private void AfterApplicationDownload(object sender, OnlineEventArgs e)
		{
			// Only full application downloads lead to a prompt; the checksum is compared against
			// the last confirmed one.
			OnlineDownloadEventArgs dlArgs = e as OnlineDownloadEventArgs;
			if (dlArgs != null && dlArgs.KindOf ==  KindOfDownloadCommand.DownloadApplication) {
				foreach (IDeviceManagerInfo info in FindAffectedProfibusMaster(e.GuidObject)) {	//there should be only one master per application
					if (info != null) {
						GetBusConfigConfirmation(info, e.GuidObject, true);
					}
				}
			}
		}			

		/// <summary>Asks the user to confirm the bus initialization for each master connector and writes the answer to the device. Returns the application guid.</summary>
		private Guid GetBusConfigConfirmation(IDeviceManagerInfo masterInfo, Guid applicationGuid, bool checkBusConfig)
		{
			// Each DP master connector with confirmation enabled gets its own prompt and its own
			// write of the answer.
			foreach (IConnector masterConnector in masterInfo.FindConnectors(ModuleTypeIds.DpMaster, null)) {
				ParameterSetAdapter dpParamSet = new ParameterSetAdapter(masterConnector.HostParameterSet as IParameterSet2);
				bool busInitConfirm = (bool)dpParamSet.ReadBool(BusInitConfirmParamId);
				if (busInitConfirm) {
					bool busConfigChanged = false;
					string currentChecksum = string.Empty;
					// The checksum is compared only after a download; a master with no stored
					// checksum counts as unchanged. For example, on the first download the plain
					// prompt appears, and on a later download after a slave edit the hashes differ
					// and the changed-configuration prompt appears.
					if (checkBusConfig) {
						byte[] checksum = CreateConfigChecksum(masterInfo);
						StringBuilder sb = new StringBuilder();
						foreach (byte b in checksum) {
							// Hex formatting turns the 16-byte MD5 hash into a 32-character
							// uppercase string, the form kept in _onlineConfigChecksums.
							sb.AppendFormat("{0:X2}", b);
						}
						currentChecksum = sb.ToString();
						if (_onlineConfigChecksums.ContainsKey(masterInfo.ObjectGuid)) {
							busConfigChanged = _onlineConfigChecksums[masterInfo.ObjectGuid] != currentChecksum;
						}						
					}

					String deviceName = masterInfo.Object.MetaObject.Name;
					bool userAcknows = GetUserConfirmation(busConfigChanged, deviceName);
					if (userAcknows) {
						// After a reset no checksum was built, so it is computed here; a "Yes"
						// always stores the current configuration hash as the new reference.
						if (String.IsNullOrEmpty(currentChecksum)) {
							byte[] checksum = CreateConfigChecksum(masterInfo);
							StringBuilder sb = new StringBuilder();
							foreach (byte b in checksum) {
								sb.AppendFormat("{0:X2}", b);
							}
							currentChecksum = sb.ToString();
						}
						// A "No" leaves the old reference in place, so the next download still
						// compares against the last accepted configuration.
						_onlineConfigChecksums[masterInfo.ObjectGuid] = currentChecksum;	//enter last updated config checksum
					}
					IDataElement2 deInitBus = masterConnector.HostParameterSet.GetParameter(InitBusParamId) as IDataElement2;
					
					if (deInitBus != null) {
						// The answer is written even when it is "No", so the device receives false
						// in that case.
						ConfirmOnline(applicationGuid, deInitBus, userAcknows);
					}
				}
			}
			// Returns the guid that was passed in, unchanged.
			return applicationGuid;
		}
		
		/// <summary>
		/// Picks one of two texts depending on whether the configuration changed; the default
		/// answer is No, and only an explicit Yes returns true.
		/// </summary>
		private static bool GetUserConfirmation(bool busConfigChanged, String deviceName)
		{
			PromptResult reslt = PromptResult.No;
			if (busConfigChanged) {
				string txt = String.Format(Strings.ConfirmBusInit_ConfigChanged, deviceName);
				reslt = Core.SystemInstances.Engine.MessageService.Prompt(txt, PromptChoice.YesNo, PromptResult.No);
			} else {
				string txt = String.Format(Strings.ComfirmBusInit, deviceName);
				reslt = Core.SystemInstances.Engine.MessageService.Prompt(txt, PromptChoice.YesNo, PromptResult.No);
			}
			return (reslt == PromptResult.Yes);
		}

		/// <summary>
		/// Writes initBus to the watched parameter on the application's online device, reports
		/// connection or other errors as messages, and always tries to disconnect that device
		/// afterwards.
		/// </summary>
		private void ConfirmOnline(Guid appGuid, IDataElement2 param, bool initBus)
		{
			IOnlineDevice2 olDevice = null;

			try {
				IOnlineApplication app = Core.SystemInstances.OnlineMgr.GetApplication(appGuid);
				olDevice = app.OnlineDevice as IOnlineDevice2;
				
				if (param != null && param.CanWatch) {
					// The watch is released in the inner finally even when the write fails.
					IOnlineVarRef varRef = param.CreateWatch();
					try {
						varRef.PreparedValue = initBus;
						
						// Writes every prepared variable reference of the device, which includes
						// the value just prepared on the watch.
						olDevice.WriteVariables(olDevice.PreparedVarRefs);
					} finally {
						varRef.Release();
					}
				}
			} catch (OnlineManagerException ex) {
				// OnlineManagerException is caught before the general Exception, so connection
				// problems get their own message text.
				Core.SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorDeviceConnection, ex.Message));
			} catch (Exception ex) {
				Core.SystemInstances.Engine.MessageService.Error(string.Format(Strings.UnexpectedError, ex.Message));
			} finally {
				//release resources
				try {
					// Errors during disconnect are ignored so that they do not hide the message
					// already shown.
					if (olDevice != null && olDevice.IsConnected) {
						olDevice.Disconnect();
					}
				} catch (Exception) {
				}
			}
		}
		
		/// <summary>
		/// Both plug handlers compare event project handles with this so that only the primary
		/// project is handled.
		/// </summary>
		private static int PrimaryProjectHandle
		{
			get { return Core.SystemInstances.Engine.Projects.PrimaryProject.Handle; }
		}

		#region Event Handlers
		/// <summary>
		/// Event handler for before plugging a device.
		/// </summary>
		private void OnDevicePlugging(object sender, DeviceCancelEventArgs e)
		{
			if (PrimaryProjectHandle == e.ProjectHandle) {
				object deviceId = e.DeviceIdentification;
			}
		}

		/// <summary>
		/// Event handler for after plugging a device
		/// </summary>
		private void OnDevicePlugged(object sender, DeviceEventArgs e)
		{
			// Applies only to the primary project when masters exist: for a plugged device with a
			// module child connector, the parent's slave configuration is reloaded and its
			// parameter structure bit realigned. Any exception ends the handler silently.
			try {
				if (PrimaryProjectHandle == e.ProjectHandle && masterGuids.DeviceGuids.Length > 0)
				{
					IDeviceManagerInfo info = DeviceManager.CreateInfo(e.ProjectHandle, e.ObjectGuid);
					IConnector connector = this.ConfigManager.GetModuleChildConnector(info);
					if (connector != null)
					{
						ProfibusData data = new ProfibusData();
						// The plugged object's parent guid is used as the slave whose
						// configuration is loaded and updated.
						Guid masterGuid = info.Object.MetaObject.ParentObjectGuid;
						IDeviceManagerInfo masterInfo = DeviceManager.CreateInfo(e.ProjectHandle, masterGuid);
						SlaveConfig slaveConfig = data.LoadSlaveConfig(masterInfo, true);
						if (slaveConfig != null)
						{
							bool adjust = false;
							if (CheckAdjustPrmStructureBit(slaveConfig, out adjust)) {
								data.UpdateSlavePrmStruct(e.ProjectHandle, masterGuid, adjust);
							}
						}
					}
				}
			}
			catch (Exception) //shouldn't happen
			{
				return;
			}
		}

		/// <summary>
		/// Moves the Changed subscription to the new primary project's structure; a null new
		/// project leaves everything as it was.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (newProject != null)
			{
				if (ps != null) {
					//unregister from old project structure
					ps.Changed -= new EventHandler<PSChangedEventArgs>(ProjectChanged);
				}
				
				IObjectManager8 om = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName) as IObjectManager8;
				if (om != null)
				{
					ps = om.GetProjectStructure(PrimaryProjectHandle);	//register to new project structure

					ps.Changed +=new EventHandler<PSChangedEventArgs>(ProjectChanged);
				}
				
				// Stored checksums are keyed by master guids of the previous project, so they are
				// dropped on switch and the next download counts as unchanged.
				_onlineConfigChecksums.Clear();
			}
		}

		/// <summary>
		/// ProcessChanges modifies objects, which raises Changed again; the flag makes those nested
		/// events return at once, and the finally block clears it even after an error.
		/// </summary>
		private bool inConfigUpdate;	//recursive call protection on project changes
		private void ProjectChanged(object sender, PSChangedEventArgs e)
		{
			if (!inConfigUpdate) {
				inConfigUpdate = true;
				try {
					if (MasterGuids != null && MasterGuids.DeviceGuids.Length > 0) {
					    // First filter: keeps new, modified or exchanged nodes whose object type
					    // is a device object or an explicit connector.
					    IPSChange[] changesIec = Array.FindAll(e.Changes, delegate(IPSChange match) {
					                                                       return ((match.Action == PSChangeAction.New || match.Action == PSChangeAction.Modified || match.Action == PSChangeAction.Exchanged)
					                                                               && (typeof(IDeviceObject).IsAssignableFrom(match.AffectedNode.ObjectType) || typeof(IExplicitConnector).IsAssignableFrom(match.AffectedNode.ObjectType)));
					                                                   });
						
					    // Second filter: drops a change when FindChanges reports a matching change
					    // higher up, so only the outermost changed object of a tree is handled.
					    IPSChange[] changes = Array.FindAll(changesIec,
				                                            delegate(IPSChange match) {
				                                                int[] parentChanges = e.FindChanges(match.AffectedNode, FindChangesFlags.CheckObjectChanges | FindChangesFlags.IncludeAfterChange, match.Action);
				                                                return parentChanges.Length == 0;		//ignore sub-objects (i.e. if parent object also present in changes)
				                                            }
				                                           );
						// The processing time goes to debug output only.
						Stopwatch watch = new Stopwatch();
						watch.Start();
				        ProcessChanges(changes);
						watch.Stop();
						Debug.WriteLine("update-config-time: " + watch.ElapsedMilliseconds);
					}
				} catch (Exception ex) {
					// Errors are shown as a message instead of propagating into the project
					// structure's event raising.
					Core.SystemInstances.Engine.MessageService.Error("Error adjusting config: " + ex.Message);
				} finally {
					inConfigUpdate = false;
				}
			}
		}
		
		// Processes slave adding changes by setting the station address if not set
		private void ProcessChanges(IPSChange[] changes)
		{
			// New slaves go to insertedObject and exchanged slaves to newObject, both keyed by
			// object guid so repeated changes of one node count once; supportedModules holds the
			// parent guids of changed modules, each listed once.
			Dictionary<Guid, IDeviceObject> insertedObject = new Dictionary<Guid, IDeviceObject>();
			Dictionary<Guid, IDeviceObject> newObject = new Dictionary<Guid, IDeviceObject>();
			List<Guid> supportedModules = new List<Guid>();
			IProject activeProject = Core.SystemInstances.Engine.Projects.PrimaryProject;
			// The master and its default watchdog value come from the first slave found with a
			// station address; later slaves in the same batch reuse them.
			IDeviceManagerInfo masterInfo = null;
			uint wd_Fact1 = 0;

			foreach (IPSChange change in changes) {
				if (change.AffectedNode != null && activeProject != null && change.AffectedNode.ProjectHandle == activeProject.Handle) {
					// filter out all new slaves added to a master
					IObject obj = change.AffectedNode.GetObject(false);
					
					if (obj is IDeviceObject) {
						IDeviceObject deviceObj = (IDeviceObject)obj;
						
						if (deviceObj.DeviceIdentification.Type == ProfibusSlaveTypeId)
						{
							// Module identifications of the slave type go to the else branch;
							// other slave devices count only for New or Exchanged actions.
							if (!(deviceObj.DeviceIdentification is IModuleIdentification) &&
							    (change.Action == PSChangeAction.New || change.Action == PSChangeAction.Exchanged)) {
								// collect new and exchanged slaves and determine their master
								foreach (IConnector dpConnector in deviceObj.Connectors) {
									IParameter stationAddress = dpConnector.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
									if (stationAddress != null) {
										// The first connector that has a station address parameter
										// decides the slave's class, and the break stops the
										// connector scan there.
										long iStationAddress = ParameterUtil.GetNumeric(stationAddress.Value);
										if (masterInfo == null)
										{
											masterInfo = DeviceManager.GetParent(dpConnector);
											if (masterInfo.IsDevice)
											{
												ProfibusData data = new ProfibusData();
												wd_Fact1 = data.GetDefaultWatchdogTime(masterInfo.Object as IDeviceObject);
											}
										}
										
										if (change.Action == PSChangeAction.New) {
											insertedObject[change.AffectedNode.ObjectGuid] = deviceObj;
										} else if (change.Action == PSChangeAction.Exchanged) {
											newObject[change.AffectedNode.ObjectGuid] = deviceObj;
										}
										break;
									}
								}
							} else if (deviceObj.DeviceIdentification is IModuleIdentification) {
								// remember the parent of each changed module to update its prm structure
								Guid masterGuid = obj.MetaObject.ParentObjectGuid;
								if (!supportedModules.Contains(masterGuid)) {
									supportedModules.Add(masterGuid);
								}
							}
						}
					}
				}
			}
			
			// Holds station addresses already taken: the master's own address plus those of
			// existing slaves, leaving out the slaves just inserted because they are given
			// addresses below.
			List<int> lstStationAddresses = new List<int>();
			// collect the station addresses in use
			if (insertedObject.Count > 0) {
				ProfibusData dataProc = new ProfibusData();
				if (masterInfo != null) {
					foreach (IConnector dpConnector in masterInfo.FindConnectors(ModuleTypeIds.DpMaster, null)) {
						if (dpConnector.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id)) {
							DPBusParameterSet masterParams = new DPBusParameterSet();
							masterParams.Load(dpConnector);
							lstStationAddresses.Add((int)masterParams.stationAddress);
						}
					}
				}
				// Slaves being inserted are excluded by guid so that their own addresses do not
				// block themselves.
				List<SlaveConfig> deviceSlaveConfigs = dataProc.LoadSlaves(masterInfo.Object as IDeviceObject, false);
				foreach (SlaveConfig slvConfig in deviceSlaveConfigs) {
					if (!insertedObject.ContainsKey(slvConfig.guid)) {
						lstStationAddresses.Add((int)slvConfig.comParameters.stationAddress);
					}
				}
			}
			
			// update all new inserted slaves
			foreach (IDeviceObject deviceObj in insertedObject.Values) {
				try {
					// Slaves that already passed device initialization keep their settings; only
					// uninitialized ones are given an address and initialized.
					if (!DeviceInitStatus.CheckInitialized(((IObject)deviceObj).MetaObject)) {
						// read the current station address of the slave
						int iStationAddr = 0;
						foreach (IConnector dpConnector in deviceObj.Connectors) {
							IParameter stationAddress = dpConnector.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
							if (stationAddress != null) {
								// When several connectors carry a station address, the last one
								// read wins.
								iStationAddr = (int)ParameterUtil.GetNumeric(stationAddress.Value);
							}
						}

						// set the station address to the next free station address if station address already in use
						int masterStationaddress = 0;
						// An address already in use is replaced by the lowest free one from 1 to
						// 255 and reserved at once, so later slaves in this batch skip it. For
						// example, with 1, 2 and 3 taken and a new slave on 2, the scan picks 4. A
						// free address is only reserved, and 0 is passed on; 0 is also passed if
						// the scan finds no free address.
						if (lstStationAddresses.Contains(iStationAddr)) {
							for (int i = 1; i <= 255; i++) {
								if (!lstStationAddresses.Contains(i)) {
									masterStationaddress = i;
									lstStationAddresses.Add(masterStationaddress);
									break;
								}
							}
						} else {
							lstStationAddresses.Add(iStationAddr);
						}

						// The information wheter the parameter structure bit is set or not is stored during device initialization 
						// in the userdata prmstruct. When the value changes from false to true, the structure bit of the default
						// user parameter data must also be changed to 1
						ProfibusData data = new ProfibusData();
						IDeviceManagerInfo slaveInfo = DeviceManager.CreateInfo(deviceObj);
						// Reads the slave's saved configuration to learn the parameter structure
						// bit it should carry; the bool return value is not needed here, only the
						// out value.
						SlaveConfig deviceSlaveConfig = data.LoadSlaveConfig(slaveInfo, true);
						bool prmStructureBit = false;
						CheckAdjustPrmStructureBit(deviceSlaveConfig, out prmStructureBit);

						ProfibusUtil p = new ProfibusUtil(DeviceManager, gsdBuffer);
						// Initializes the slave with the chosen address (or 0), the master's
						// default watchdog value and the structure bit computed above.
						p.InitSlave(deviceObj, masterStationaddress, wd_Fact1, prmStructureBit);
					}
				} catch {
					// A failure on one slave is reported, and the loop goes on with the next one.
					Core.SystemInstances.Engine.MessageService.Error("Error when initializing slave !");
				}
			}
			
			// exchanged devices have to update the station address list
			foreach (IDeviceObject deviceObj in newObject.Values) {
				// Exchanged slaves keep their address, but it still counts toward the highest
				// station address below.
				int iStationAddr = 0;
				foreach (IConnector dpConnector in deviceObj.Connectors) {
					IParameter stationAddress = dpConnector.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
					if (stationAddress != null) {
						iStationAddr = (int)ParameterUtil.GetNumeric(stationAddress.Value);
						if (!lstStationAddresses.Contains(iStationAddr)) {
							lstStationAddresses.Add(iStationAddr);
						}
					}
				}
			}
			
			// the highest station address is stored in the master param set
			int iHighestStationAddress = 0;
			// The maximum of all collected addresses; 0 when the list is empty.
			foreach (int iAddress in lstStationAddresses) {
				if (iAddress > iHighestStationAddress) {
					iHighestStationAddress = iAddress;
				}
			}
			if (masterInfo != null) {
				IDeviceObject masterDevice = masterInfo.Object as IDeviceObject;
				if (masterDevice != null) {
					int iFormerHighest = GetHighestStationAddress(masterDevice);
					// The master is written only when the new maximum is greater. For example, a
					// stored 5 and a maximum of 4 leave 5 in place, while a maximum of 7 writes 7.
					if (iHighestStationAddress > iFormerHighest)	//update highest StationAddress only if SA of added slaves are higher than existing ones (=ignore always setting default SA=0)
					{
						UpdateHighestStationAddress(iHighestStationAddress, masterDevice);
					}
				}
			}

			// update supported modules if a module was changed
			foreach (Guid masterGuid in supportedModules) {
				// Each parent of a changed module reloads its configuration and updates its user
				// parameter structure only when CheckAdjustPrmStructureBit reports a mismatch.
				ProfibusData dataSup = new ProfibusData();
				IDeviceManagerInfo deviceManagerInfoSup = DeviceManager.CreateInfo(activeProject.Handle, masterGuid);
				SlaveConfig slaveConfigSup = dataSup.LoadSlaveConfig(deviceManagerInfoSup, true);
				bool adjust = false;
				if (CheckAdjustPrmStructureBit(slaveConfigSup, out adjust)) {
					dataSup.UpdateSlavePrmStruct(activeProject.Handle, masterGuid, adjust);
				}
			}
		}

		/// <summary>
		/// Check whether parameter structure bit in default prm data and slave is identical
		/// </summary>
		internal static bool CheckAdjustPrmStructureBit(SlaveConfig slaveConfig, out bool prmStructure)
		{
			// Prm User data must be at least 3 bytes
			if ((slaveConfig.comParameters.slFlag & 0x08) > 0 && slaveConfig.slavePrmData.userPrmData.Length >= 3) {
				// Applies only when bit 0x08 of slFlag is set and the user parameter data has at
				// least three bytes; the default data's third byte must also carry the structure
				// bit for any adjustment.
				bool initPrmStructure = (slaveConfig.slavePrmData.defaultUserPrmData[2] & 0x8) > 0;
				if (initPrmStructure)
				{
					bool prmStructureOld = (slaveConfig.slavePrmData.userPrmData[2] & 0x8) > 0;
					// if one module contains a prm_user_data, the structure bit is set to 1
					bool prmStructureNew = (slaveConfig.slavePrmData.userPrmData.Length > 3);
					foreach (ModuleDevice moduleDevice in slaveConfig.modules) {
						if (moduleDevice.module.userParam != null) {
							prmStructureNew = true;
						}
						if (moduleDevice.module.fParam != null) {
							prmStructureNew = true;
						}
					}
					prmStructure = prmStructureNew;
					return (prmStructureOld != prmStructureNew);
				}
			}
			// In every case where no adjustment applies, the result is false and the out value is
			// false.
			prmStructure = false;
			return false;

		}
		
		/// <summary>
		/// Changes go to a modifiable copy from the object manager; the hsa sub-element of each
		/// master parameter set connector gets the new value as a string.
		/// </summary>
		private static void UpdateHighestStationAddress(int nStationAddress, IDeviceObject masterDevice)
		{
			IMetaObject objectToModify = null;
			try {
				objectToModify = Core.SystemInstances.ObjectMgr.GetObjectToModify(masterDevice.MetaObject);
				if (objectToModify != null && objectToModify.Object is IDeviceObject) {
					IDeviceObject deviceObj = objectToModify.Object as IDeviceObject;

					foreach (IConnector connector in deviceObj.Connectors) {
						if (connector.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id)) {
							IParameter prmSet = connector.HostParameterSet.GetParameter(MasterParams.MasterPrmSet.Id);
							if (prmSet != null && prmSet.SubElements.Contains(MasterPrmComponents.hsa.Name)) {
								IDataElement subPrm = prmSet.SubElements[MasterPrmComponents.hsa.Name];
								if (subPrm != null)
									subPrm.Value = nStationAddress.ToString();
							}
						}
					}
				}
			} catch {
			} finally {
				// The commit runs in the finally block, so a copy marked for modification is saved
				// even when an exception was swallowed during the edit.
				if (objectToModify != null && objectToModify.IsToModify) {
					Core.SystemInstances.ObjectMgr.SetObject(objectToModify, true, null);
				}
			}
		}

		/// <summary>
		/// Reads the highest station address stored in the master parameter set
		/// </summary>
		private int GetHighestStationAddress(IDeviceObject masterDevice)
		{
			// Returns 0 when no connector has the master parameter set or an hsa element; if
			// several do, the last one read wins.
			int iHighest = 0;
			foreach (IConnector connector in masterDevice.Connectors) {
				if (connector.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id)) {
					IParameter prmSetMaster = connector.HostParameterSet.GetParameter(MasterParams.MasterPrmSet.Id);
					if (prmSetMaster != null && prmSetMaster.SubElements.Contains(MasterPrmComponents.hsa.Name)) {
						IDataElement prmSub = prmSetMaster.SubElements[MasterPrmComponents.hsa.Name];
						if (prmSub != null) {
							long iHighestStationAddress = ParameterUtil.GetNumeric(prmSub.Value);
							// Only the low byte is kept; for example, a stored value of 300 reads
							// as 44.
							iHighest = (((int)iHighestStationAddress) & 0xFF);
						}
					}
				}
			}
			return iHighest;

		}
		
		private void OnDevicePlugged(int projectHandle, Guid objectGuid)
		{
			int iDataUsed = PrimaryProjectHandle;
		}
		#endregion
		
		#region ILanguageModelProvider Members
		/// <summary>
		/// Rebuilds the error list for the application being compiled from every master on the same
		/// PLC, then publishes this provider's language model if errors exist or removes the
		/// earlier Profibus error model if none do. Any exception becomes an error message and does
		/// not propagate.
		/// </summary>
		private void OnCompile(object sender, CompileEventArgs e)
		{
			try {
				gsdBuffer.Clear();
				IProject activeProject = Core.SystemInstances.Engine.Projects.PrimaryProject;
				if (activeProject != null) {
					Guid plcGuid = ConfigManager.GetPLCGuid(activeProject.Handle, e.ApplicationGuid);
					// Stored so that GetLanguageModel, called later on the compile thread, can tag
					// the errors with the right application.
					applicationGuid = e.ApplicationGuid;

					ProfibusUtil p = new ProfibusUtil(deviceManager, gsdBuffer);
					compileErrors.Clear();
					foreach (Guid guid in masterGuids.DeviceGuids) {
						if (ConfigManager.GetPLCGuid(activeProject.Handle, guid) == plcGuid) {
							compileErrors.AddRange(p.CheckMasterData(activeProject.Handle, guid));
						}
					}
					if (compileErrors.Count > 0) {
						// PutLanguageModel takes this instance as provider, so the model text
						// comes from GetLanguageModel.
						Core.SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
					} else {
						Core.SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(activeProject.Handle, ErrorLanguageModel.ProfibusErrorGuid);
					}
				}
			} catch (Exception ex) {
				Core.SystemInstances.Engine.MessageService.Error("Error validating config: " + ex.Message);
			}
		}

		/// <summary>
		/// Gets the current device configurations as checksum
		/// </summary>
		private byte[] CreateConfigChecksum(IDeviceManagerInfo masterInfo)
		{
			// Writes the master bus parameters as SDO data, then for each slave its communication
			// parameters, user parameter data and, per module, its user parameters, F parameters
			// and I/O configuration, and hashes the whole byte sequence with MD5. The order of
			// connectors, slaves and modules is part of the hash, so a different order alone
			// produces a different checksum.
			MemoryStream configData = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(configData);

			foreach (IConnector connector in masterInfo.FindConnectors(ModuleTypeIds.DpMaster, null)) {
				if (connector.HostParameterSet.Contains(MasterParams.MasterPrmSet.Id)) {
					DPBusParameterSet paramSet = new DPBusParameterSet();
					paramSet.Load(connector);
					byte[] paramData = SDOBuilder.CreateSdoData(paramSet);
					bw.Write(paramData);
				}
			}
			
			ProfibusData dataProc = new ProfibusData();
			List<SlaveConfig> deviceSlaveConfigs = dataProc.LoadSlaves(masterInfo.Object as IDeviceObject, true);
			
			foreach (SlaveConfig config in deviceSlaveConfigs) {
				byte[] slvParamData = SDOBuilder.CreateSdoData(config.comParameters);
				bw.Write(slvParamData);
				bw.Write(config.slavePrmData.userPrmData);
				foreach (ModuleDevice module in config.modules) {
					ModuleConfig modCfg = module.module;
					// Missing user or F parameters add no bytes, while I/O configuration is always
					// written.
					if (modCfg.userParam != null) {
						bw.Write(modCfg.userParam);
					}
					if (modCfg.fParam != null) {
						bw.Write(modCfg.fParam);
					}
					bw.Write(modCfg.ioConfig);
				}
			}
			// Flushing before ToArray makes sure all buffered bytes are in the stream that gets
			// hashed.
			bw.Flush();
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(configData.ToArray());
			return hash;
		}

		/// <summary>
		/// Gets the language model provided by this instance (see ILanguageModelProvider).
		/// </summary>
		/// <returns>An xml string containing the language model</returns>
		public string GetLanguageModel()
		{
			//Note: This method is called from the thread executing compilation, therefore the provided
			//      information should not depend on current objects (such as 'ActivePou').
			return ErrorLanguageModel.Create(applicationGuid, compileErrors);
		}
		#endregion
	}
}
