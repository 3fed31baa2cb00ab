/*
 * Decides where a visualization manager may sit in the object tree, and holds the manager's
 * persisted view settings, its target-dependent hotkey and constraint lookups, and the factory
 * that creates it. The parent checks count the parent's sub-objects whose type implements
 * IVisualManagerObject. The view settings store user choices in serialized fields, but several
 * getters combine them with capabilities read from the owning device's target settings. Those
 * lookups go from ParentVisualManagerObject to the owning device, so they fall back to fixed
 * defaults until that parent is assigned. The factory creates the manager through the component
 * manager and then writes a default visualization style into the checked-out object.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
    #region ManagerCommon Class

    /// <summary>
    /// Static-only rules shared by the manager's factory and relationship checks; the class is
    /// never instantiated.
    /// </summary>
    abstract class ManagerCommon
    {
        #region public methods

        /// <summary>
        /// Places no restriction on child types.
        /// </summary>
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return true;
        }

        /// <summary>
        /// Accepts only an application object that has no visual manager yet, so each application
        /// gets at most one; a null parent is refused before any lookup.
        /// </summary>
        public static bool AcceptsParentObject(IObject parentObject)
        {
            return (parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName) &&
                GetVisualManagerCount(parentObject) < 1);
        }

        /// <summary>
        /// Returns 0 only when the parent is an application object with exactly one visual manager
        /// among its sub-objects, which is the normal state once this manager has been added; a
        /// null parent, a wrong parent type or a count of 0 or 2 gives -1.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
            {
                if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName) || 
                    GetVisualManagerCount(parentObject) != 1)
                    return -1;
                else return 0;
            }

            return -1;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Example: a parent whose sub-objects are a task, a library and one visual manager yields
        /// 1, so AcceptsParentObject refuses it and CheckRelationships returns 0.
        /// </summary>
        private static int GetVisualManagerCount(IObject parentObject)
        {
            System.Diagnostics.Debug.Assert(parentObject != null);
            System.Diagnostics.Debug.Assert(parentObject.MetaObject != null);
            // A null array counts as zero children.
            Guid[] subObjects = parentObject.MetaObject.SubObjectGuids;
            int count = 0;
            if (subObjects != null)
            {
                foreach (Guid objGuid in subObjects)
                {
                    // Each child stub is fetched from the object manager by the parent's project
                    // handle, and its type is checked against IVisualManagerObject.
                    IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, objGuid);
                    System.Diagnostics.Debug.Assert(meta != null);
                    if (ReflectionHelper.CheckImplementsInterface(meta.ObjectType, typeof(IVisualManagerObject).FullName))
                        count++;

                }
            }
            return count;
        }

        #endregion
    }
    #endregion

    #region VisualManagerViewSettings

    /// <summary>
    /// Each field is serialized under the name given in its DefaultSerialization attribute and
    /// copied as a value when the object is duplicated.
    /// </summary>
    [TypeGuid("{EC9B2EC6-92A2-4856-BE72-7866FB274C64}")]
    [StorageVersion("3.3.0.0")]
    public class VisualManagerViewSettings : GenericObject2, IVisualManagerViewSettings8
    {
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("OpenTargetvisu")]
        [StorageVersion("3.3.0.0")]
        bool _bOpenTargetvisu;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("BestFit")]
        [StorageVersion("3.3.0.0")]
        bool _bBestFit;

        [DefaultSerialization("ClientSizeMode")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        VisualClientSizeMode _dwClientSizeMode;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("ExtendedSettings")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        bool _bExtendedSettings;

        /// <summary>
        /// Holds the start visualization name in the current format; StartVisu reads and writes
        /// only this field.
        /// </summary>
        [DefaultSerialization("StartVisu33")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        string _stRecentStartVisu = string.Empty;

        /// <summary>
        /// Older stored start name, which AfterDeserialize may convert into the current field.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("StartVisu")]
        string _stOldStartVisu = string.Empty;

        /// <summary>
        /// Client width and height default to 2000 each and are exposed together as ClientSize.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ClientSizeX")]
        [StorageVersion("3.3.0.0")]
        int _iClientSizeX = 2000;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ClientSizeY")]
        [StorageVersion("3.3.0.0")]
        int _iClientSizeY = 2000;

        [DefaultSerialization("PaintBufferSize")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        int _iPaintBufferSize = DefaultBufferSize;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("MemorybufferSize")]
        [StorageVersion("3.3.0.0")]
        int _iMemBufSize = DefaultVisuMemorySize;

        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("VisuInternal")]
        bool _bUseInternalVisualization;

        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("CurrentVisuGlobal")]
        bool _bUseCurrentVisuGlobally;

        /// <summary>
        /// Its starting value is assigned in the constructor from the target setting and not from
        /// this initializer.
        /// </summary>
        [StorageVersion("3.3.0.20")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("FileTransferMode")]
        bool _bTransferFilesToPlc;

        /// <summary>
        /// Defaults to 100 both here and when the stored data has no value for it.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("MaxNumOfClients")]
        [StorageVersion("3.5.0.0")]
        [StorageDefaultValue(100)]
        int _iMaxNumOfClients = 100;

        /// <summary>
        /// Link to the owning manager; every target-setting lookup and the visu task update in
        /// InternalVisualization go through it.
        /// </summary>
        IVisualManagerObject _parent;

        /// <summary>
        /// No parent is assigned during construction, so TranferFilesToPlcTargetSetting falls back
        /// to true and file transfer starts enabled.
        /// </summary>
        public VisualManagerViewSettings() 
            : base()
        {
            _bTransferFilesToPlc = TranferFilesToPlcTargetSetting;
        }

        /// <summary>
        /// Reads the TypeGuid attribute by reflection on each access.
        /// </summary>
        public static Guid Guid
        {
            get 
            { 
                return ((TypeGuidAttribute)typeof(VisualManagerViewSettings).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid; 
            }
        }

        #region IVisualManagerViewSettings Members

        public string StartVisu
        {
            get {return _stRecentStartVisu;}
            set
            {
                // Clearing the older name makes OldStartVisu report null and stops
                // AfterDeserialize, which tests it for null, from converting it again.
                _stOldStartVisu = null;
                _stRecentStartVisu = value;
            }
        }

        internal string OldStartVisu
        {
            get { return _stOldStartVisu; }
        }

        /// <summary>
        /// Reads back as false when the target lacks target visualization, even though the stored
        /// flag stays unchanged.
        /// </summary>
        public bool OpenTargetvisu
        {
            get { return _bOpenTargetvisu && SupportsTargetvisualization; }
            set { _bOpenTargetvisu = value; }
        }

        /// <summary>
        /// Returns the raw stored flag, for callers that must keep it regardless of the current
        /// target.
        /// </summary>
        internal bool OpenTargetVisuWithoutTargetCheck
        {
            get { return _bOpenTargetvisu; }
        }

        public bool BestFit
        {
            get {return _bBestFit;}
            set {_bBestFit = value;}
        }

        public VisualClientSizeMode ClientSizeMode
        {
            get {return _dwClientSizeMode;}
            set {_dwClientSizeMode = value;}
        }

        /// <summary>
        /// Builds a new Size from the two stored integers on each read; the setter splits it back
        /// into width and height.
        /// </summary>
        public System.Drawing.Size ClientSize
        {
            get { return new System.Drawing.Size(_iClientSizeX, _iClientSizeY); }
            set { _iClientSizeX = value.Width; _iClientSizeY = value.Height; }
        }

        public bool ExtendedSettings
        {
            get
            {
                return _bExtendedSettings;
            }
            set
            {
                _bExtendedSettings = value;
            }
        }

        public int PaintBufferSize
        {
            get { return _iPaintBufferSize; }
            set { _iPaintBufferSize = value; }
        }

        public int MemoryBufferSize
        {
            get { return _iMemBufSize; }
            set { _iMemBufSize = value; }
        }

        public bool TransferFilesToPlc
        {
            get { return _bTransferFilesToPlc; }
            set { _bTransferFilesToPlc = value; }
        }

        /// <summary>
        /// Default paint buffer size, also the field initializer for PaintBufferSize.
        /// </summary>
        public static int DefaultBufferSize
        {
            get
            {
                return 50000;
            }
        }

        /// <summary>
        /// Default Memory-Buffer-Size for used for Online-Visu
        /// </summary>
        public static int DefaultVisuMemorySize
        {
            get { return 400000; }
        }

        public static bool DefaultOpenTargetvisu
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Raw stored flag, without the PLC support check that InternalVisualization applies.
        /// </summary>
        internal bool InternalVisualizationWithoutTargetCheck
        {
            get { return _bUseInternalVisualization; }
        }

        [Obsolete("This property is obsolete. Call only for compilerversions before 3.3.2 or for compatibility reasons")]
        public bool InternalVisualization
        {
            get
            {
                // When the target cannot host the visualization in the PLC, reads as true no
                // matter what is stored.
                return (SupportsVisualizationInPlc == false) ? true :
                    _bUseInternalVisualization;
            }
            set
            {
                // Writes are ignored when the target lacks PLC visualization support or the value
                // is unchanged.
                if (SupportsVisualizationInPlc
                    && value != _bUseInternalVisualization)
                {
                    _bUseInternalVisualization = value;
                    // Only when this compiler-version flag is set is the visu task adjusted; this
                    // path dereferences _parent, so the parent must be assigned first.
                    if (CodeGeneration.CompilerVersions.LT_V33_2_0)
                    {
                        //create visu task if visu configuration was turned off
                        VisuTaskUpdater updater = new VisuTaskUpdater(
                            _parent.MetaObject.ProjectHandle, _parent.MetaObject.ObjectGuid);
                        // Turning internal visualization on removes the visu task; turning it off
                        // adds one if needed.
                        if (_bUseInternalVisualization)
                        {
                            updater.RemoveVisuTask(true);
                        }
                        else
                            updater.AddVisuTaskIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the enum's default value when no target settings are reachable.
        /// </summary>
        public ElreVia.Core.LanguageModel.ByteOrder ByteOrderDevice
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.ByteOrderDevice;
                return default(Core.LanguageModel.ByteOrder);
            }
        }

        /// <summary>
        /// The capability getters below build fresh target settings on each read; without a parent
        /// or device this one answers true.
        /// </summary>
        public bool SupportsVisualizationInPlc
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.SupportsVisualizationInPlc;
                return true;
            }
        }

        /// <summary>
        /// Defaults to true when no target settings are reachable, which keeps OpenTargetvisu at
        /// its stored value.
        /// </summary>
        public bool SupportsTargetvisualization
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.SupportsTargetVisualization;
                return true;
            }
        }

        /// <summary>
        /// Defaults to false when no target settings are reachable.
        /// </summary>
        public bool SupportsLocalVisualizationFilesTargetSetting
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.SupportsLocalVisualizationFiles;
                return false;
            }
        }

        /// <summary>
        /// Defaults to true when no target settings are reachable; the constructor relies on this
        /// fallback.
        /// </summary>
        public bool TranferFilesToPlcTargetSetting
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.TranferFilesToPlc;
                return true;
            }
        }

        /// <summary>
        /// Defaults to false when no target settings are reachable.
        /// </summary>
        public bool SupportsTargetVisualizationAntialiasing
        {
            get
            {
                VisualizationTargetsettings settings = GetTargetsettingsHelper();
                if (settings != null)
                    return settings.SupportsTargetVisualizationAntialiasing;
                return false;
            }
        }

        #region internal properties

        /// <summary>
        /// Must be set before the target-based properties can reflect the real device.
        /// </summary>
        internal IVisualManagerObject ParentVisualManagerObject
        {
            get { return _parent; }
            set { _parent = value; }
        }
        
        #endregion

        #region AfterDeserialize

        /// <summary>
        /// Moves an older stored start name into the current field after loading.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // Runs only when the current name is null or empty and an older value exists.
            if (String.IsNullOrEmpty(_stRecentStartVisu) && _stOldStartVisu != null)
            {
                // Example: "App.Visus.Main" splits into three parts and becomes "Main"; "Main" or
                // "A.B" is copied unchanged, and an empty older value leaves the current name
                // empty.
                string[] arr = _stOldStartVisu.Split('.');
                if (arr.Length == 3)
                    _stRecentStartVisu = arr[2];
                else
                    _stRecentStartVisu = _stOldStartVisu;
            }
        }
        #endregion

        #region GetTargetsettingsHelper

        /// <summary>
        /// Returns null when there is no parent, no meta object or no owning device; callers treat
        /// null as "use the fallback".
        /// </summary>
        VisualizationTargetsettings GetTargetsettingsHelper()
        {
            if (_parent == null || _parent.MetaObject == null)
            {
                return null;
            }
            Core.Device.IDeviceIdentification ident;
            var owningDeviceMeta = Utilities.GetParentDeviceObject(_parent.MetaObject.ProjectHandle, _parent.MetaObject.ObjectGuid);
            if (owningDeviceMeta == null)
            {
                return null;
            }
            ident = owningDeviceMeta.DeviceIdentification;
            // Devices that implement IDeviceObject5 provide the identification with simulation
            // removed, and that value replaces the plain identification.
            var owningDevice = owningDeviceMeta as ElreVia.DeviceObject.IDeviceObject5;
            if (owningDevice != null)
            {
                ident = owningDevice.DeviceIdentificationNoSimulation;
            }
            return new VisualizationTargetsettings(ident);
        }
        #endregion

        public bool UseCurrentVisuGlobally
        {
            get
            {
                return _bUseCurrentVisuGlobally;
            }
            set
            {
                _bUseCurrentVisuGlobally = value;
            }
        }

        /// <summary>
        /// Starts as null; ObjectCreated in the factory fills in a target-dependent default for new
        /// managers.
        /// </summary>
        [DefaultSerialization("VisuStyle")]
        [StorageVersion("3.4.4.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        string _stVisualizationStyle = null;

        public string VisualizationStyle
        {
            get { return _stVisualizationStyle; }
            set { _stVisualizationStyle = value; }
        }

        public int MaxNumOfClients
        {
            get
            {
                return _iMaxNumOfClients;
            }
            set
            {
                _iMaxNumOfClients = value;
            }
        }

        [DefaultSerialization("Language")]
        [StorageVersion("3.5.2.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        string _stLanguage = null;
        public string Language
        {
            get { return _stLanguage; }
            set { _stLanguage = value; }
        }

        /// <summary>
        /// The three dialog names default to fixed dialog identifiers, applied both at construction
        /// and when the stored data lacks them.
        /// </summary>
        [DefaultSerialization("NumpadDialog")]
        [StorageVersion("3.5.4.0")]
        [StorageDefaultValue("VisuDialogs.Numpad")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        string _stNumpadDialog = "VisuDialogs.Numpad";
        public string NumpadDialog
        {
            get { return _stNumpadDialog; }
            set { _stNumpadDialog = value; }
        }

        [DefaultSerialization("KeypadDialog")]
        [StorageVersion("3.5.4.0")]
        [StorageDefaultValue("VisuDialogs.Keypad")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        string _stKeypadDialog = "VisuDialogs.Keypad";
        public string KeypadDialog
        {
            get { return _stKeypadDialog; }
            set { _stKeypadDialog = value; }
        }

        [DefaultSerialization("InputWithLimitsDialog")]
        [StorageVersion("3.5.4.0")]
        [StorageDefaultValue("VisuDialogs.TextinputWithLimits")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        string _stInputWithLimitsDialog = "VisuDialogs.TextinputWithLimits";
        public string InputWithLimitsDialog
        {
            get { return _stInputWithLimitsDialog; }
            set { _stInputWithLimitsDialog = value; }
        }

        [DefaultSerialization("UseInputWithLimits")]
        [StorageVersion("3.5.4.0")]
        [StorageDefaultValue(false)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        bool _bUseInputWithLimits = false;
        public bool UseInputWithLimits
        {
            get { return _bUseInputWithLimits; }
            set { _bUseInputWithLimits = value; }
        }
    }
#endregion

    #region VisualizationTargetProperties 
    /// <summary>
    /// Lazily computes and caches the hotkeys a manager's target device offers, and builds target
    /// constraints on demand.
    /// </summary>
    [TypeGuid("{997FEDBB-1888-4256-B61C-2933D8056BFD}")]
    [StorageVersion("3.3.1.0")]
    public class VisualizationTargetProperties : GenericObject2, IVisualizationTargetProperties2
    {
        /// <summary>
        /// Cached provider, serialized and deep-copied with the object; null means it has to be
        /// determined again.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageVersion("3.3.1.0")]
        [DefaultSerialization("AvailableKeys")]
        Hotkeys.DeviceBasedHotkeysProvider _deviceHotkeysProvider;

        /// <summary>
        /// Needed by DetermineHotkeys and AvailableTargetConstraints to find the owning device.
        /// </summary>
        VisualManagerObject _parentObject;

        /// <summary>
        /// Leaves the parent unset; ParentObject must be assigned before hotkeys or constraints can
        /// be resolved.
        /// </summary>
        public VisualizationTargetProperties() : base()
        {
        }

	    public VisualizationTargetProperties( VisualManagerObject vmoParent)
        {
            if (vmoParent == null)
            {
                throw new ArgumentNullException("vmoParent");
            }
            _parentObject = vmoParent;
        }
	
        public VisualManagerObject ParentObject
        {
            get { return _parentObject; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ParentObject");
                }
                _parentObject = value;
            }
        }

        /// <summary>
        /// Drops the cache when the device changes to one the cached provider does not fit, or to
        /// none; without a cache there is nothing to check.
        /// </summary>
        internal void ResetIfNecessary(Core.Device.IDeviceIdentification devIdentNew)
        {
            if (_deviceHotkeysProvider != null)
            {
                if (devIdentNew == null || (!_deviceHotkeysProvider.IsValidForDeviceIdentification(devIdentNew)))
                {
                    Reset();
                }
            }
        }

        void Reset()
        {
            _deviceHotkeysProvider = null;
        }

        void Rebuild()
        {
            DetermineHotkeys();
        }

        /// <summary>
        /// Clears the cache and determines the hotkeys again at once, so errors from
        /// DetermineHotkeys reach the caller here.
        /// </summary>
        public void Refresh()
        {
            Reset();
            Rebuild();
        }

        /// <summary>
        /// Throws InvalidOperationException when the parent has no meta object or no owning device.
        /// </summary>
        void DetermineHotkeys()
        {
            if (_parentObject.MetaObject == null)
                throw new InvalidOperationException("Cannot determine AvailableHotkeys without a MetaObject");
            var deviceMeta = _parentObject.GetOwningDevice();
            if (deviceMeta == null)
                throw new InvalidOperationException("Cannot determine AvailableHotkeys without a parent device");
            var deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(deviceMeta.ProjectHandle, deviceMeta.ObjectGuid);
            // The cast assumes the owning device object implements IDeviceObject.
            var device = (ElreVia.DeviceObject.IDeviceObject)deviceMetaObject.Object;
            var ident = device.DeviceIdentification;
            // Looks up the device's target settings by its identification and parses the hotkey
            // list out of them.
            Hotkeys.TargetsettingsHotkeysParser parser = new Hotkeys.TargetsettingsHotkeysParser(SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(ident), ident);
            _deviceHotkeysProvider = parser.ParseTargetSettings();
        }
        #region IVisualizationTargetProperties Members
        /// <summary>
        /// Computes the provider on first access; on failure it returns a provider of all standard
        /// keys without caching it, so the next access tries again.
        /// </summary>
        public IAvailableHotkeysProvider AvailableHotkeys
        {
            get 
            {
                if (_deviceHotkeysProvider == null)
                {
                    try
                    {
                        DetermineHotkeys();
                    }
                    catch (Exception exc)
                    {
                        // Logs the failure only to the debug output.
                        System.Diagnostics.Debug.WriteLine("Problems during determination of the AvailableHotkeys: " + exc.Message);
                        // return all standardkeys as default
                        return new Hotkeys.AllStandardKeysHotkeyProvider();
                    }
                }
                return _deviceHotkeysProvider;
            }
        }
	
        /// <summary>
        /// Builds a new constraints provider on every read with no caching, and throws, rather than
        /// falling back, when the meta object or device is missing.
        /// </summary>
        public IAvailableTargetConstraintsProvider AvailableTargetConstraints
        {
            get
            {
                if (_parentObject.MetaObject == null)
                    throw new InvalidOperationException("Cannot determine AvailableTargetConstraints without a MetaObject");
                var deviceMeta = _parentObject.GetOwningDevice();
                if (deviceMeta== null)
                    throw new InvalidOperationException("Cannot determine AvailableTargetConstraints without a parent device");
                var deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(deviceMeta.ProjectHandle, deviceMeta.ObjectGuid);
                var device = (ElreVia.DeviceObject.IDeviceObject)deviceMetaObject.Object;
                var ident = device.DeviceIdentification;
                // Prefers the identification without simulation, as GetTargetsettingsHelper does.
                var owningDevice = device as ElreVia.DeviceObject.IDeviceObject5;
                if (owningDevice != null)
                {
                    ident = owningDevice.DeviceIdentificationNoSimulation;
                }
                // use hardcoded implementation provider
                return new VisualizationTargetsettings(ident);
            }
        }
        #endregion

    }
    #endregion

    #region VisualManagerObjectFactory
    /// <summary>
    /// Supplies the name, icons, wizard page and creation logic for the visualization manager
    /// object type.
    /// </summary>
    [TypeGuid("{03E744DB-FA4E-4651-A932-0696D74D306E}")]
    public class VisualManagerObjectFactory : IObjectFactory
    {
        public VisualManagerObjectFactory()
            : base()
        {
        }

        /// <summary>
        /// One wizard page instance per factory, returned by every WizardPage read.
        /// </summary>
        VisualManagerWizardPage _wizard = new VisualManagerWizardPage();

        #region IObjectFactory Members

        /// <summary>
        /// Returns an empty GUID namespace.
        /// </summary>
        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(
                    typeof(Strings), "VisualManagerObjectName");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(
                    typeof(Strings), "VisualManagerObjectDescription");
            }
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.VisualManagerSmall.ico");
            }
        }

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.VisualManagerLarge.ico");
            }
        }

        public System.Windows.Forms.Control WizardPage
        {
            get { return _wizard; }
        }

        public System.Windows.Forms.Control ObjectNameControl
        {
            get { return _wizard.ObjectNameControl; }
        }

        public string ObjectBaseName
        {
            get { return "VisualizationManager"; }
        }

        /// <summary>
        /// Creates the object through the component manager by the manager's type GUID; the cast
        /// throws if another type comes back.
        /// </summary>
        public IObject Create()
        {
            VisualManagerObject vmoRet =
                (VisualManagerObject)ComponentManager.Singleton.CreateInstance(VisualManagerObject.TypeGuid);

            return vmoRet;
        }

        /// <summary>
        /// Batch arguments are ignored.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        /// <summary>
        /// Runs after the new object is stored; it checks it out for modification to set the
        /// default visualization style.
        /// </summary>
        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
            Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
            try
            {
                IVisualManagerObject vmo = mo.Object as IVisualManagerObject;
                System.Diagnostics.Debug.Assert(vmo != null, "vmo != null");
                // Only settings that implement IVisualManagerViewSettings5 receive a style
                // default; others are left as they are.
                var vs = vmo.ViewSettings as IVisualManagerViewSettings5;
                if (vs != null)
                {
                    var targetSettings = new VisualizationTargetsettings(
                        SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject));
                    vs.VisualizationStyle = Utilities.GetStyleDefaultValue(targetSettings);
                }
            }
            finally
            {
                // Hands the checked-out object back even if setting the style fails.
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }

        /// <summary>
        /// Same rule as ManagerCommon: an application object without a visual manager.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return ManagerCommon.AcceptsParentObject(parentObject);
        }

        public Type ObjectType
        {
            get { return typeof(VisualManagerObject); }
        }

        public Type[] EmbeddedObjectTypes
        {
            // Returns null rather than an empty array.
            get { return null; }
        }

        #endregion
    }
    #endregion

}
