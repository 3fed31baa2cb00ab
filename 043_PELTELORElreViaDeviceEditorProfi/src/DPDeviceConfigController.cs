/*
 * Before each compile, checks that the summed input and output byte sizes of each Profibus slave
 * under the compiled application's PLC stay within that device's limits. Any violations are handed
 * to the language model manager as a generated error program. Construction waits until the object
 * manager, language model manager, engine and device manager system instances exist. Init then
 * creates the device buffer and ConfigManager and subscribes the compile and object-added
 * handlers. When an added device is not a modular station, its IO assembly is resized to the
 * configured maximum lengths.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    [TypeGuid("{117EB207-F625-4F57-9347-26A75B31C76E}")]
    [SystemInterface("PELTELOR.ElreVia.DeviceEditorProfibusSlave.IDPDeviceConfigController")]
    internal partial class DPDeviceConfigController : IDPDeviceConfigController, ILanguageModelProvider
    {
        private IDeviceManager deviceManager;
        /// <summary>
        /// cached Profibus DP Devices (Master) guid
        /// </summary>
        private IDeviceManagerBuffer pbDeviceGuids;
        /// <summary>
        /// Application of the last compile, written into the generated model's application-id
        /// attribute.
        /// </summary>
        private Guid applicationGuid = Guid.Empty;

        /// <summary>
        /// Filled by OnCompile and read by GetLanguageModel, so the model always reflects the last
        /// compile run.
        /// </summary>
        private List<CompileError> compileErrors = new List<CompileError>();
        /// <summary>
        /// Holds the first instance constructed. GetInstance returns it, and later instances never
        /// replace it.
        /// </summary>
        private static DPDeviceConfigController systemInstance;

        private ConfigManager configManager;

        /// <summary>
        /// Only OnSystemInstanceCreated sets this flag, so the direct Init path in the constructor
        /// leaves it false.
        /// </summary>
        private bool _bInitialized = false;

        public DPDeviceConfigController()
        {
            if (systemInstance == null)
                systemInstance = this;

            // If all four system instances already exist, Init runs now. Otherwise the handler
            // re-checks each time any system instance is created.
            if (CheckForSystemInstances())
            {
                Init();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            }
        }

        internal static DPDeviceConfigController GetInstance()
        {
            return systemInstance;
        }


        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (CheckForSystemInstances())
            {
                if (!_bInitialized)
                {
                    Init();
                    _bInitialized = true;
                }
                // Unsubscribes as soon as the instances are present, so later system instance
                // creations cannot trigger Init again.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
            }
        }

        private bool CheckForSystemInstances()
        { 
            return  ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName) 
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName);
        }

        public IDeviceManager DeviceManager
        {
            get { return deviceManager; }
        }

        public IDeviceManagerBuffer PBDeviceGuids
        {
            get { return pbDeviceGuids; }
        }

        private bool CheckIsDevice(IDeviceManagerInfo deviceInfo) 
        {
            // Predicate for the device buffer: an object counts as a device when FindConnectors
            // returns at least one Device-type connector for a null role.
            return deviceInfo.FindConnectors(ModuleTypeID.Device, null).Count > 0;
        }

        #region IDPDeviceConfigController Members

        internal ConfigManager ConfigManager
        {
            get { return this.configManager; }
        }

        #endregion

        private void Init() 
        {
            IObjectManager objMgr = (IObjectManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName);

            this.deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            // Without a device manager, pbDeviceGuids and configManager stay unset, and both
            // compile checks and object updates use them.
            if (deviceManager != null)
            {
                this.pbDeviceGuids = deviceManager.CreateDeviceBuffer(CheckIsDevice);
                this.configManager = new ConfigManager(deviceManager);          
            }

            if (objMgr != null)
            {
                // Each added object goes through OnObjectCreated, which adjusts non-modular slaves
                // automatically.
                objMgr.ObjectAdded += OnObjectCreated;
            }
            // validate the device configuration before each compile
            SystemInstances.LanguageModelMgr.BeforeCompile += OnCompile;

        }

        #region ILanguageModelProvider members

        /// <summary>
        /// Validation runs against the primary project and is skipped when there is none.
        /// </summary>
        private void OnCompile(object sender, CompileEventArgs e)
        {
            try
            {
                // set the project to use
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project != null)
                {
                    applicationGuid = e.ApplicationGuid;
                    // Only buffered devices whose root object matches the application's root are
                    // checked, so devices under other PLCs are ignored.
                    Guid plcGuid = ConfigManager.GetPLCGuid(project.Handle, e.ApplicationGuid);

                    // Cleared first so that errors from an earlier compile do not carry over.
                    compileErrors.Clear();
                    foreach (Guid deviceGuid in PBDeviceGuids.DeviceGuids)
                    {
                        if ((ConfigManager.GetPLCGuid(project.Handle, deviceGuid) == plcGuid))
                        {
                            compileErrors.AddRange(CheckDeviceData(project.Handle, deviceGuid));
                        }

                    }
                    if (compileErrors.Count > 0)
                    {
                        // With errors, this provider is registered so the model can be taken from
                        // GetLanguageModel. Without errors, any earlier error program is removed
                        // by its fixed guid.
                        SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);

                    }
                    else
                    {
                        SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(project.Handle, ErrorLanguageModel.ProfibusDeviceErrorGuid);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as an error message instead of reaching the compile.
                SystemInstances.Engine.MessageService.Error("Error validating config: " + ex.Message);
            }
        }

        private IEnumerable<CompileError> CheckDeviceData(int projectHandle, Guid deviceGuid)
        {
            DPDeviceData deviceData = new DPDeviceData(DeviceManager);
            DPDevice device = deviceData.LoadDevice(projectHandle, deviceGuid, true);
            // A device without an in-use child connector loads as null and adds no errors.
            if (device == null)
                return new List<CompileError>();
            int inSize = 0;
            int outSize = 0;
            foreach (ModuleConfig module in device.modules)
            {
                // Each module's bit size is divided by 8 with integer division. A module with 12
                // input bits adds 1 byte, and one with 7 bits adds 0.
                inSize += module.inputBitSize / 8;
                outSize += module.outputBitSize / 8;
            }

            List<CompileError> errors = new List<CompileError>();
           
            // A limit outside 1..243 falls back to 244. For example, maxInputLen 0 gives 244, 300
            // gives 244, and 128 stays 128.
            ushort maxInput = device.maxInputLen > 0 && device.maxInputLen < 244 ? device.maxInputLen : (ushort)244;
            ushort maxOutput = device.maxOutputLen > 0 && device.maxOutputLen < 244 ? device.maxOutputLen : (ushort)244;
            // A sum equal to the limit passes. Only a larger sum adds an error, which reports the
            // effective limit.
            if (inSize > maxInput) 
            {
                errors.Add(new CompileError(deviceGuid, string.Format(Res.ErrorMaxInputs, maxInput)));

            }
            if (outSize > maxOutput) 
            {
                errors.Add(new CompileError(deviceGuid, string.Format(Res.ErrorMaxOutputs, maxOutput)));
            }
            
            return errors;
        }

        public string GetLanguageModel()
        {
            // Builds the model from the application guid and error list stored by the last
            // OnCompile.
            return ErrorLanguageModel.Create(applicationGuid, compileErrors);
        }
        #endregion

        #region Object Callback
        private void OnObjectCreated(object sender, ObjectEventArgs e)
        {
            // Returns null for added objects that are not devices.
            IDeviceObject device = GetDevice(e);
            if (device != null)
            {
                IDeviceManagerInfo info = DeviceManager.CreateInfo(device);
                IConnector conChild = ConfigManager.FindPBDeviceChildConnector(info);
                // Only devices with an in-use Profibus child connector are considered.
                if (conChild != null)
                {
                    DPDeviceData deviceData = new DPDeviceData(DeviceManager);
                    DPDevice loadedDevice = deviceData.LoadDevice(info, false);
                    // The device is loaded without modules because only the modular-station flag
                    // is needed here.
                    if (!loadedDevice.isModularStation)
                    {
                        UpdateSlave(e.ProjectHandle, e.ObjectGuid);
                    }
                }
            }

        }

        /// <summary>
        /// Opens the object for modification and reloads the slave settings from its child
        /// connector. It then resizes the input and output assemblies to the current maximum
        /// lengths and returns whether that happened.
        /// </summary>
        internal bool UpdateSlave(int nProjectHandle, Guid guidDevice)
        {

            IMetaObject obj = null;
            bool changed = false;
            try
            {
                obj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidDevice);
                if (obj != null && obj.IsToModify)
                {
                    IDeviceObject device = obj.Object as IDeviceObject;
                    IDeviceManagerInfo info = DeviceManager.CreateInfo(device);
                    IConnector conChild = ConfigManager.FindPBDeviceChildConnector(info);
                    if (conChild != null)
                    {
                        DPSlaveDeviceConfig slave = new DPSlaveDeviceConfig();
                        slave.LoadData(conChild);
                        slave.AdjustIOAssemblySize(conChild);
                        // Set only after both LoadData and AdjustIOAssemblySize have completed
                        // without throwing.
                        changed = true;


                    }
                }
            }
            finally
            {
                // Even when loading throws, an object opened for modification is handed back
                // through SetObject, together with the changed flag.
                if (obj != null && obj.IsToModify)
                    SystemInstances.ObjectMgr.SetObject(obj, changed, null);
            }

            return changed;
        }

        /// <summary>
        /// get IDeviceObject from ObjectEventArg
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static IDeviceObject GetDevice(ObjectEventArgs e)
        {
            // The stub's type is checked first, so non-device objects are never opened for
            // reading.
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                if (mo != null && typeof(IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                {
                    return mo.Object as IDeviceObject;
                }
            }
            return null;
        }
        #endregion
    }
}
