namespace PELTELOR.ElreVia.VisualObject
{
	#region namespaces
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Diagnostics;
	using System.Drawing;
	using System.Xml;
	using System.Text;
	using System.IO;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Core.Device;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.AlarmConfigurationObjects;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.ImagePool;
	using PELTELOR.ElreVia.TextList;
	using PELTELOR.ElreVia.VisualEditor.Hotkeys;
	using PELTELOR.ElreVia.VisualElemRepository.Profiles;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.VisualObject.Hotkeys;
	using PELTELOR.ElreVia.VisualObject.Hotkeys.Obsolete;
	using PELTELOR.ElreVia.VisualObject.VisualUserManagement;
	using PELTELOR.ElreVia.VisualStyles;
	using PELTELOR.ElreVia.VisualElem;
	using LibraryIdentifiersFactory = PELTELOR.ElreVia.VisualObject.CodeGeneration.LibraryIdentifiersFactory;
	using LanguageModelUtilities = PELTELOR.ElreVia.VisualObject.CodeGeneration.LanguageModelUtilities;
	using ILibraryIdentifiers = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;
#endregion

    /// <summary>
    /// Implements an AVisu-Manager.
    /// Supports also the generation of the Plc-Code.
    /// </summary>
	[TypeGuid("{4D3FDB8F-AB50-4c35-9D3A-D4BB9BB9A628}")]
	[StorageVersion("3.3.0.0")]
	public class VisualManagerObject : GenericObject2, IVisualManagerObject6, ILanguageModelProvider, IMergeableObject, IFindReplace, IStructuredLanguageModelProvider
	{
		#region constants
		/// <summary>
		/// Name der GVL mit Lizenzierungsverweisen
		/// </summary>
		public const string LicenseGVLName = "VisualLicenseGVL";
		/// <summary>
		/// Name der GVL mit den Nachrichtengenerierungsfunktionen für den VisuGlobalClientManager
		/// </summary>
		public const string GlobalClientManagerGVLName = "VisualGlobalClientManagerGVLGenerated";
		/// <summary>
		/// Name des Visualisierungspfades für generierten Code, der auf Dateien der Visualisierung zugreift
		/// </summary>
		public const string DEFAULT_VISU_DIR = "visu";
		/// <summary>
		/// Width of visualization area on graphic device by default.
		/// </summary>
		public const int DEFAULT_WIDTH = 1024;
		/// <summary>
		/// Height of visualization area on graphic device by default.
		/// </summary>
		public const int DEFAULT_HEIGHT = 768;
		/// <summary>	
		/// Size of visualization paintbuffer
		/// </summary>
		public const int DEFAULT_BUFFERSIZE = 50000;
		/// <summary>
		/// Size of runtime memory for visualization
		/// </summary>
		public const int DEFAULT_MEMBUFSIZE = 400000;
		/// <summary>
		/// Static, so the before-compile mode applies to all instances at once.
		/// </summary>
		internal static bool s_bInBeforeCompile = false;
		/// <summary>
		/// Static and shared by all instances, while the dialog names beside it belong to each
		/// instance.
		/// </summary>
		internal static bool _bAddWarningDefaultDialogs = false;
		internal string[] _stWarningDialogs = null;
		#endregion

		#region attributes, cons & destructors, properties

		/// <summary>
		/// Constructor.
		/// </summary>
        public VisualManagerObject()
		{
            // The hotkeys receive their own position range, so positions can later be recognised
            // as hotkey positions.
            _viewSettings = new VisualManagerViewSettings();
            _targetProperties = new VisualizationTargetProperties(this);
            _hotkeys = new HotkeyConfiguration();
            long startHotkey, endHotkey;
            VisualSourcePosition.GetHotkeysRange(out startHotkey, out endHotkey);
            _hotkeys.Initialize(startHotkey, endHotkey);
            _visuLoginService = new VisuDownloadLoginService();
            _visuLoginService.InitializeLoginService();
        }

		/// <summary>
		/// Most generation members dereference this, so it must be set before a language model is
		/// requested.
		/// </summary>
		protected IMetaObject _metaObject = null;

		/// <summary>
		/// Manager for visualization settings.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ViewSettings")]
		protected IVisualManagerViewSettings _viewSettings;

		/// <summary>
		/// Target properties
		/// This field <b>must</b> be initialized <b>before</b> an
		/// instance of this class is put into the ObjectManager!
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.1.0")]
		[DefaultSerialization("TargetProperties")]
		private VisualizationTargetProperties _targetProperties;

        /// <summary>
        /// Hotkeys-Konfiguration
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.1.0")]
        [DefaultSerialization("ConfiguredHotkeys")]
        private IHotkeysConfiguration _hotkeys;

        /// <summary>
        /// Settings for visualization client instantiation
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.0.0")]
        [DefaultSerialization("InstantiationStorage")]
        private VisualizationInstantiationStorage _instantiationStorage;

        /// <summary>
        /// Visualization User Management
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
		[StorageDefaultValue(null)]  // don't change name of default value - this member variable has to stay null as long as the feature is not used in a project
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("VisuUserManagement")]
        private IVisuUserManagement _VisuUserMgmt;

        /// <summary>
        /// Path to Remote User Management
        /// </summary>
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("RemoteUserMgmtPath")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageDefaultValue(null)]  // don't change name of default value - this member variable has to stay null as long as the feature is not used in a project
		private string _stRemoteUserMgmtPath;

		/// <summary>
		/// Written only through IsVisualizationUsedInInternalMode and passed into before-compile
		/// generation.
		/// </summary>
		private bool _bIsVisualizationUsedInInternalMode;

		private VisuDownloadLoginService _visuLoginService;

		/// <summary>
		/// If the property is true it indicates that the user management in the visualization is toggled on
		/// If it is false it indicates that no user management object exists.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageDefaultValue(true)]
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("UseLocalUserMgmt")]
		private bool _bUseLocalUserMgmt = true;

		/// <summary>
		/// If chceked user management in visualization is used in plc.
		/// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
		[StorageDefaultValue(true)]
        [StorageVersion("3.5.2.0")]
        [DefaultSerialization("UseUserMgmtInPlc")]
        private bool _bUseUserMgmtInPlc = true;

		#region storing of guids for idents
		
		/// <summary>
		/// the guid of the pou that contains the VisuSettings to which the simple POUs refer to, as well as the pou that contains the Init-Code
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPou")]
		protected Guid _guidVisuSettingsPou = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the initialization of the VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouInit")]
		protected Guid _guidVisuSettingsPouInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the reinit of the VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouReInit")]
		protected Guid _guidVisuSettingsPouReInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the pouMethod of GetBoolValue-method of VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouBoolMethod")]
		protected Guid _guidVisuSettingsPouBoolMethod = Guid.NewGuid();
		/// <summary>
		/// the guid of the pouMethod of GetDintValue-method of VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouDIntMethod")]
		protected Guid _guidVisuSettingsPouDIntMethod = Guid.NewGuid();
		/// <summary>
		/// the guid of the pouMethod of GetStringValue-method of VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouStringMethod")]
		protected Guid _guidVisuSettingsPouStringMethod = Guid.NewGuid();
		/// <summary>
		/// the guid of the reserved method of VisuSettings
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuSettingsPouReservedMethod")]
		protected Guid _guidVisuSettingsPouReservedMethod = Guid.NewGuid();
		/// <summary>
		/// guid of the pou that contains the VisuMemMan to which the simple POUs refer to, as well as the pou that contains the Init-Code
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidMemManInitPou")]
		protected Guid _guidMemManInitPou = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the initialization of the init of the VisuMemMan
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidMemManInitPouInit")]
		protected Guid _guidMemManInitPouInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the reinit of the init of the VisuMemMan
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidMemManInitPouReInit")]
		protected Guid _guidMemManInitPouReInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the Init-Code for visualisation control
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidStartVisuInitPou")]
		protected Guid _guidStartVisuInitPou = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the initialization of the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidStartVisuInitPouInit")]
		protected Guid _guidStartVisuInitPouInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that contains the reinit of the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidStartVisuInitPouReInit")]
		protected Guid _guidStartVisuInitPouReInit = Guid.NewGuid();

		/// <summary>
		/// the guid of the gvl that contains the Instance for the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL0")]
		protected Guid _guidVisuGVL0 = Guid.NewGuid();
		/// <summary>
		/// the guid of the gvl that contains the global MemManInstance for the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL1")]
		protected Guid _guidVisuGVL1 = Guid.NewGuid();
		/// <summary>
		/// the guid of the GVL that contains the re/Init-Code of the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL2")]
		protected Guid _guidVisuGVL2 = Guid.NewGuid();
		/// <summary>
		/// the guid of the GVL that contains the Registeruse-Declarations
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.5.2.0")]
 		[DefaultSerialization("GuidVisuGVL_3")]
		protected Guid _guidVisuGVL3 = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that is used as initialisationslot and contains initialisations of Static-Elements
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPou")]
		protected Guid _guidAfterInitSlotPou = Guid.NewGuid();
		/// <summary>
		/// the guid of the GVL that contains the call-infos for Registeruse-POU for generated-code of the VisualManager
		/// The members must be new for every call of the constructor
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL3")]
		protected Guid _guidVisuRegisterGVL = Guid.NewGuid();
		/// <summary>
		/// the guid of the pou that is used as AfterInit and contains initialisations of Video and Dynamic Elements 
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPouInit")]
		protected Guid _guidAfterInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the GVL that contains the hotkey-mapping-table of the VisualManager
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL4")]
		protected Guid _guidVisuKeymappingGVL = Guid.NewGuid();
		/// <summary>
		/// the guid of the GVL that contains the indexmap for the named styles
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL5")]
		protected Guid _guidNamedStyles = Guid.NewGuid();
		
		/// <summary>
		/// the guid of the GVL that contains the license variable
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.5.0.0")]
		[DefaultSerialization("GuidLicenseGVL")]
		protected Guid _guidLicenseGVL = Guid.NewGuid();
		
		/// <summary>
		/// the guid of the GVL that contains the VisuGlobalClientManager instance
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.5.0.0")]
		[DefaultSerialization("GuidGlobalClientManagerGVL")]
		protected Guid _guidGlobalClientManagerGVL = Guid.NewGuid();
		/// <summary>
		/// the guid of the POU that contains Init-Code of Visu user management 
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("GuidVisuUserMgmtInitPou")]
		protected Guid _guidVisuUserMgmt = Guid.NewGuid();
		/// <summary>
		/// the guid of the FB method that contains initialization of user management object
		/// </summary>
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("GuidVisuUserMgmtInitPouInit")]
		protected Guid _guidVisuUserMgmtInit = Guid.NewGuid();
		
		/// <summary>
		/// the guid of the GVL that contains the configured password of the visualization
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidVisuGVL6")]
		protected Guid _guidVisuGVL6 = Guid.NewGuid();
		/// <summary>
		/// the guid of the POU that is used as ReInitSlot and contains initialisations of Video 
		/// and Dynamic Elements 
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPouReInit")]
		protected Guid _guidReservedPouReInit = Guid.NewGuid();
		/// <summary>
		/// the guid of the POU that has to be called in the after init slot to change the call counter of the HardwareKey validation,
		/// for static elements after the after init code has been executed
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPouMethod0")]
		protected Guid _guidReservedPouMethod0 = Guid.NewGuid();
		/// <summary>
		/// the guid of the methode used to adjust the virtual stack of the vis element elem to the actual virtual stack of the elem
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPouMethod1")]
		protected Guid _guidReservedPouMethod1 = Guid.NewGuid();
		/// <summary>
		/// the guid of the methode used to check if the configuration at the target is ok...
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GuidReservedPouMethod2")]
		protected Guid _guidReservedPouMethod2 = Guid.NewGuid();
		#endregion storing of guids for idents

		/// <summary>
		/// Descriptions of code generation constructs for register use fb.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("RegisterDesc")]
		private GenericFbDescription _fbDescRegistration = GenericFbDescription.CreateVisuRegisterDescription();

		/// <summary>
		/// Descriptions of code generation constructs for default input handler
		/// </summary>
		[DefaultSerialization("DefInpHandlerGuids")]
 		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.1.0")]
		private GenericFbDescription _fbDescDefaultInputHandler = GenericFbDescription.CreateVisuInputsDescription(true, "Init");

		/// <summary>
		/// Returns whether the visualization files are transferred to the plc.
		/// </summary>
		internal bool TransferFilesToPlc
		{
			// When the target has no setting for local files, files always go to the PLC.
			get
			{
				if (!_ViewSettings.SupportsLocalVisualizationFilesTargetSetting)
				{
					return true;
				}
				return _ViewSettings.TransferFilesToPlc;
			}
		}

		/// <summary>
		/// Sets whether the visualization is used in internal mode.
		/// </summary>
		public bool IsVisualizationUsedInInternalMode
		{
			set
			{
				_bIsVisualizationUsedInInternalMode = value;
			}
		}

		/// <summary>
		/// Downloads the visualization files during the download of the application.
		/// </summary>
		public void OnDuringDownload(OnlineEventArgs e)
		{
			// Target-visu-light downloads no visualization files here.
			TargetVisuLight tvLight = new TargetVisuLight(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
			if (tvLight.IsTargetVisuLight())
			{
				return;
			}
			OnlineDownloadEventArgs downloadArgs = e as OnlineDownloadEventArgs;
			if (downloadArgs != null)
			{
				// During an online change started while the login service is logging in, no files
				// are downloaded.
				if (downloadArgs.KindOf == KindOfDownloadCommand.OnlineChange && _visuLoginService.DuringLogin)
				{
					return;
				}
			}
			// Files are downloaded only for the download of this manager's own application.
			if (e.GuidObject == ApplicationGuid)
			{
				TimeMeasurement timer = null;
				if (DoTimeMeasurement())
				{
					timer = new TimeMeasurement("FileDownload");
				}
				using (VisuDownload download = new VisuDownload(this))
				{
					download.Download();
				}
				if (timer != null)
				{
					timer.MeasureStep("");
				}
			}
		}

		/// <summary>
		/// The view settings of the visual manager.
		/// </summary>
		public IVisualManagerViewSettings ViewSettings
		{
			get
			{
				return _viewSettings;
			}
		}

		/// <summary>
		/// The constraint checker cache depends on target properties, so it is cleared with every
		/// refresh.
		/// </summary>
		internal void RefreshTargetProperties()
		{
			_targetProperties.Refresh();
			VisualObjectEventWatcher.ClearVisualConstraintCheckerCache();
		}

		internal void ResetTargetPropertiesIfNecessary(int projectHandle, Guid parentObjectGuid)
		{
			IDeviceIdentification deviceIdentification = Utilities.GetParentDeviceIdentification(projectHandle, parentObjectGuid);
			_targetProperties.ResetIfNecessary(deviceIdentification);
		}

		/// <summary>
		/// The target properties of the visual manager.
		/// </summary>
		public IVisualizationTargetProperties TargetProperties
		{
			get
			{
				return _targetProperties;
			}
		}

		/// <summary>
		/// The hotkeys configuration.
		/// </summary>
		public IHotkeysConfiguration Hotkeys
		{
			get
			{
				return _hotkeys;
			}
		}

		internal VisualManagerViewSettings _ViewSettings
		{
			get
			{
				return (VisualManagerViewSettings)_viewSettings;
			}
		}

		#endregion attributes, cons & destructors, properties

		#region metaobject stuff
		
		/// <summary>
		/// Returns the FileName of the POU, that contains the FB for the Visualisation-Manager(without Path)
		/// </summary>
		/// <returns></returns>
		private string GetPOUName()
		{
			return "VisualManager" + Common.VISU_FB_EXTENSION;
		}

		/// <summary>
		/// Returns the Name of the application, that contains the VisualManager-Object if it is a child of an Application-Object.
		/// Throws <see cref="InvalidOperationException"/> in other cases.
		/// </summary>
		internal string ApplicationName
		{
			get
			{
				// Any failure, including a missing parent, is asserted in debug builds and
				// rethrown unchanged.
				try
				{
					if (_metaObject.ParentObjectGuid == Guid.Empty)
					{
						throw new InvalidOperationException("Property ApplicationName may only be called if the Objects is a Child of an ApplicationObject");
					}
					IMetaObjectStub application = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					if (!(typeof(IApplicationObject).IsAssignableFrom(application.ObjectType)))
					{
						throw new InvalidOperationException("Property ApplicationName may only be called if the Objects is a Child of an ApplicationObject");
					}
					return application.Name;
				}
				catch (Exception e)
				{
					e.ToString();  // suppress FxCop message
					Debug.Assert(false, "Should not occur, Code calling this method has to be changed!");
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the Guid of the application object if it is a child of an application object,
		/// otherwise <see cref="Guid.Empty"/>.
		/// </summary>
		public System.Guid ApplicationGuid
		{
			get
			{
				Guid guidApplication = Guid.Empty;
				// Empty when there is no parent, or when the parent is not an application.
				if (_metaObject.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						guidApplication = mos.ObjectGuid;
					}
				}
				return guidApplication;
			}
		}

		#region IVisualManagerObject Members

		/// <summary>
		/// see <see cref="IVisualManagerObject.MetaObject"/>
		/// </summary>
		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			set
			{
				_metaObject = value;
			}
		}

		#endregion IVisualManagerObject Members

		#region IObject Members

		/// <summary>
		/// see <see cref="IObject.UniqueIdGenerator"/>
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// see <see cref="IObject.Namespace"/>
		/// </summary>
		public Guid Namespace
		{
			get
			{
				return NamespaceGuid;
			}
		}

		/// <summary>
		/// The namespace guid of the visualization objects.
		/// </summary>
		public static Guid NamespaceGuid
		{
			get
			{
				return Guids.VisualNamespace;
			}
		}

		/// <summary>
		/// The type guid of this class.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				// Read by reflection from the class attribute, so it always matches the TypeGuid
				// declared on the class.
				return ((TypeGuidAttribute)typeof(VisualManagerObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// see <see cref="IObject.EmbeddedObjects"/>
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// see <see cref="IObject.CanRename"/>
		/// </summary>
		public bool CanRename
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// see <see cref="IObject.HandleRenamed"/>
		/// </summary>
		public void HandleRenamed()
		{
		}

		/// <summary>
		/// see <see cref="IObject.GetPositionText"/>
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			VisualSourcePosition vsp = new VisualSourcePosition(nPosition);
			// Hotkey positions are resolved by the hotkey configuration. Every other position
			// shows the object name.
			if (vsp.HotkeyPosition)
			{
				return _hotkeys.GetPositionText(nPosition);
			}
			return _metaObject.Name;
		}

		/// <summary>
		/// see <see cref="IObject.GetContentString"/>
		/// </summary>
		/// <param name="nPosition">start position to view the content, afterwards position of the string in the content</param>
		/// <param name="nLength">length of the source string, afterwards length of delimiter</param>
		/// <param name="bWord">only complete words (true) or part inside a word (false)?</param>
		/// <returns>requested string</returns>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			// Position 1 is reserved for the message that the start visualization does not exist.
			if (nPosition == 1)
			{
				return String.Format(CultureInfo.CurrentCulture, Strings.StartVisuNotExistingPattern, _viewSettings.StartVisu);
			}
			else
			{
				VisualSourcePosition vsp = new VisualSourcePosition(nPosition);

				if (vsp.HotkeyPosition)
				{
					return _hotkeys.GetContentString(ref nPosition, ref nLength, bWord);
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// see <see cref="IObject.CheckName"/>
		/// </summary>
		/// <remarks>
		/// always return true
		/// </remarks>
		public bool CheckName(string stName)
		{
			return true;
		}

		/// <summary>
		/// see <see cref="IObject.AcceptsChildObject"/>
		/// </summary>
		public bool AcceptsChildObject(Type childObjectType)
		{
			return ManagerCommon.AcceptsChildObject(childObjectType);
		}

		/// <summary>
		/// see <see cref="IObject.AcceptsParentObject"/>
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject)
		{
			return ManagerCommon.AcceptsParentObject(parentObject);
		}

		/// <summary>
		/// see <see cref="IObject.CheckRelationships"/>
		/// </summary>
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
            return ManagerCommon.CheckRelationships(parentObject, childObjects);
		}

		#endregion IObject Members

		#region serialize/deserialize

		/// <summary>
		/// see <see cref="GenericObject2.AfterDeserialize"/>
		/// </summary>
		public override void AfterDeserialize()
		{
            base.AfterDeserialize();
            AfterDuplication();
		}
        
		/// <summary>
		/// see <see cref="GenericObject2.AfterClone"/>
		/// </summary>
        public override void AfterClone()
		{
			base.AfterClone();
            AfterDuplication();
		}

        private void AfterDuplication()
        {
            ((PELTELOR.ElreVia.VisualObject.VisualManagerViewSettings)_viewSettings).ParentVisualManagerObject = this;
            _targetProperties.ParentObject = this;
            // Instantiation storage exists only after CreateVisualizationInstantiationStorage, so
            // it may be null.
            if (_instantiationStorage != null)
            {
                _instantiationStorage.ParentObject = this;
            }
        }

		#endregion serialize/deserialize

		#endregion metaobject stuff

		#region members for simple generation methods

		/// <summary>
		/// returns the description of the fb MemManInitPou
		/// </summary>
		internal GenericFbDescription CreateMemManInitPou()
		{
			GenericFbDescription desc = new GenericFbDescription();
			desc.FbGuid = _guidMemManInitPou;
			// Only the GUIDs identify the FB. The name is replaced when the snippet is generated.
			desc.FbName = "NotImportant";
			desc.AddMethod("FB_Init", _guidMemManInitPouInit);
			desc.AddMethod("FB_Reinit", _guidMemManInitPouReInit);
			return desc;
		}

		/// <summary>
		/// returns the description of the fb StartVisuInitPou
		/// </summary>
		internal GenericFbDescription CreateStartVisuInitPou()
		{
			GenericFbDescription desc = new GenericFbDescription();
			desc.FbGuid = _guidStartVisuInitPou;
			desc.FbName = "NotImportant";
			desc.AddMethod("FB_Init", _guidStartVisuInitPouInit);
			desc.AddMethod("FB_Reinit", _guidStartVisuInitPouReInit);
			return desc;
		}

		/// <summary>
		/// returns the description of the fb VisuSettingsPou
		/// </summary>
		internal GenericFbDescription CreateVisuSettingsPou()
		{
			GenericFbDescription desc = new GenericFbDescription();
			desc.FbGuid = _guidVisuSettingsPou;
			desc.FbName = "NotImportant";
			desc.AddMethod("FB_Init", _guidVisuSettingsPouInit);
			desc.AddMethod("FB_Reinit", _guidVisuSettingsPouReInit);
			desc.AddMethod("GetBoolValue", _guidVisuSettingsPouBoolMethod);
			desc.AddMethod("GetDintValue", _guidVisuSettingsPouDIntMethod);
			desc.AddMethod("GetStringValue", _guidVisuSettingsPouStringMethod);
			return desc;
		}

		/// <summary>
		/// returns the description of the fb VisuUserMgmtPou
		/// </summary>
		internal GenericFbDescription CreateVisuUserMgmtPou()
		{
			GenericFbDescription desc = new GenericFbDescription();
			desc.FbGuid = _guidVisuUserMgmt;
			desc.FbName = "NotImportant";
			desc.AddMethod("FB_Init", _guidVisuUserMgmtInit);
			return desc;
		}

		internal string MessageGuidPragma
		{
			get
			{
				Guid guidMessageRoot = Guid.Empty;
				// Without a meta object, messages are attributed to Guid.Empty.
				if (_metaObject != null)
				{
					guidMessageRoot = _metaObject.ObjectGuid;
				}
				return Utilities.GetMessageGuidPragma(guidMessageRoot);
			}
		}

		#region IBuildable Members

        /// <summary>
        /// See <see cref="IStructuredLanguageModelProvider.GetStructuredLanguageModel"/>.
        /// </summary>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			if (_metaObject == null)
			{
				throw new InvalidOperationException("This object does not belong to a meta object.");
			}
			if (lmbuilder == null)
			{
				throw new ArgumentNullException("lmbuilder");
			}
			using (new CompilerVersion35360NamespaceSearchOptimizer())
			{
				// Ziel: Es wird generell auf das structured-text-Format umgestellt:
				// Alle Texte, die für die Codegenerierung gebraucht werden, kommen als TEXT in das LanguageModel.

				ILanguageModelBuilder3 lmb3 = lmbuilder as ILanguageModelBuilder3;
				// The structured path is taken from V35_1 when the builder implements
				// ILanguageModelBuilder3. Otherwise null is returned.
				if (CompilerVersions.GE_V35_1 && lmb3 != null)

					// for v35 use structured text by default, for this we need structured text support in the language model (ILanguageModelBuilder3)
				{
					LanguageModelHelper lmhLibs=new LanguageModelHelper(lmb3,ApplicationGuid,_metaObject.ObjectGuid,_metaObject.ProjectHandle);

					LanguageModelMixture lmMixture=null;
					ILibraryIdentifiers idents = null;

					// Outside before-compile, an internal-mode visualization gets no generated
					// visualization code. It gets only user management for the PLC when groups
					// exist, and otherwise just the library part.
					if (VisualModeUtilities.IsVisualizationUsedInInternalMode( MetaObject) && ! s_bInBeforeCompile)
					{
						// The Visualisation is NOT generated!
						if (UseUserMgmtInPlc && CompilerVersions.GE_V35_2 && VisuUserMgmt != null && VisuUserMgmt.GetNumberofGroups() > 0)
						{
							// user management for plc
							lmMixture = new LanguageModelMixture(lmhLibs);
							idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject);
							DeclarationHelper declNormalVars = new DeclarationHelper(true);
							DeclarationHelper declSuperGlobalVars = new DeclarationHelper(true);
							CreateVisuUserManagementCode(lmMixture, idents, declNormalVars, declSuperGlobalVars, true);
							// GVL 2 is written with the same name, GUID and slot "55000" as in
							// FillStandardLanguageModel, so both paths address the same list.
							TextualLanguageModelUtils.WriteGlobalVarList(lmMixture.XmlWriter, _guidVisuGVL2, "Visu__VisualManager__GVL__2", declNormalVars, MessageGuidPragma, "55000", VisuSignatureFlag.LinkAlways);
							TextualLanguageModelUtils.WriteGlobalVarList(lmMixture.XmlWriter, _guidVisuGVL3, "Visu__VisualManager__GVL__3", declSuperGlobalVars, MessageGuidPragma, string.Empty, VisuSignatureFlag.LinkAlways | VisuSignatureFlag.SuperGlobal | VisuSignatureFlag.CheckEvenIfSuperGlobal);

							return lmMixture.GetResultingLanguageModel();
						}
						else
						{
							return lmhLibs.LanguageModel;
						}
					}
				
					lmMixture = new LanguageModelMixture(lmhLibs);
					idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject);

					// s_bInBeforeCompile is static, so it selects before-compile content for every
					// instance while it is set.
					if (s_bInBeforeCompile)
					{
						// Can not use GlobalErrorChecks because it is initialized too late
						if (GlobalErrorChecks.CheckProfileAvailable() == null)
						{
							IVisualizationProfile profile = Utilities.GetActiveVisualizationProfile();
							Debug.Assert(profile != null);
							FillBeforeCompileLanguageModel(lmMixture, idents, profile.CalculateCompatibilityId(), _bIsVisualizationUsedInInternalMode);
						}
					}
					else
					{
						FillStandardLanguageModel(lmMixture, idents);
					}

					return lmMixture.GetResultingLanguageModel();
				}
				return null;
			} // using (new CompilerVersion35360NamespaceSearchOptimizer())
		}

        private sealed class LanguageModelMixture
        {
            private StringWriter	                _sw		    = null;
            private XmlWriter		                _xmlWriter	= null;
            private LanguageModelHelper _lmHelp = null;

            private bool _resultCalled = false;

            /// <summary>
            /// String-backed mode: the mixture owns the root element and GetResultingLanguageModel
            /// parses the text and merges it into the helper's model.
            /// </summary>
            internal LanguageModelMixture(LanguageModelHelper lmHelp)
            {
                this._sw = new StringWriter();
                this._xmlWriter = new XmlTextWriter(this._sw);
                this._xmlWriter.WriteStartElement("language-model");
                this._lmHelp = lmHelp;
            }

            /// <summary>
            /// Writer-backed mode for GetLanguageModel: the caller writes and closes the root
            /// element, and GetResultingLanguageModel throws because no helper is set.
            /// </summary>
            internal LanguageModelMixture(XmlWriter xmlWriter)
            {
                this._sw = null;
                this._xmlWriter = xmlWriter;
                this._lmHelp = null;
            }

            internal LanguageModelHelper LMHelp
            {
                get
                {
                    return this._lmHelp;
                }
            }

            internal ILanguageModelBuilder3 LMBuilder
            {
                get
                {
                    return this._lmHelp.Builder;
                }
            }

            internal XmlWriter XmlWriter
            {
                get
                {
                    return this._xmlWriter;
                }
            }

            internal ILanguageModel GetResultingLanguageModel()
            {
                if (this._resultCalled)
                {
                    Debug.Fail("LanguageModelMixture.GetResultingLanguageModel must be called only once");
                    throw new InvalidOperationException("LanguageModelMixture.GetResultingLanguageModel must be called only once");
                }
                if (this._lmHelp == null)
                {
                    Debug.Fail("LanguageModelMixture.GetResultingLanguageModel must be called only when generating structured languagemodel");
                    throw new InvalidOperationException("LanguageModelMixture.GetResultingLanguageModel must be called only when generating structured languagemodel");
                }
                // The root element must be closed and the writer flushed before the buffered text
                // is parsed, or the XML would be incomplete.
                this._xmlWriter.WriteEndElement();
                this._xmlWriter.Close();
                ILanguageModel oldFashioned = this.LMBuilder.CreateLanguageModelOfXml(this._sw.ToString(), null);
                Debug.Assert(oldFashioned != null, "lmOldFashioned != null");
                // POUs, global variable lists and data types of the parsed text are copied into
                // the helper's model, so the caller receives one combined model.
                foreach (ILMPOU pou in oldFashioned.Pous)
                {
                    this.LMHelp.LanguageModel.AddPou(pou);
                }
                foreach (ILMGlobVarlist gvl in oldFashioned.GlobalVariableLists)
                {
                    this.LMHelp.LanguageModel.AddGlobalVariableList(gvl);
                }
                foreach (ILMDataType dut in oldFashioned.DataTypes)
                {
                    this.LMHelp.LanguageModel.AddDataType(dut);
                }
                // The flag is set only after a complete merge. A second call would add every POU
                // and list again, so it is rejected.
                this._resultCalled = true;
                return this.LMHelp.LanguageModel;
            }
        }

        #region Time measurement

        /// <summary>
        /// For measure the times during the VisualManager.
        /// </summary>
        private class TimeMeasurement
        {
            DateTime _dtStart;
            DateTime _dtLastStep;
            string _stHeader;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="stHeader">Header which is shown in the Messages</param>
            public TimeMeasurement(string stHeader)
            {
                Debug.Assert(stHeader != null);
                _stHeader = stHeader;
                _dtLastStep = _dtStart = DateTime.UtcNow;
            }

            /// <summary>
            /// Supplies the current Time
            /// </summary>
            /// <param name="stText">Additional text for the message</param>
            public void MeasureStep(string stText)
            {
                DateTime dtNow = DateTime.UtcNow;
                // DateTime ticks are 100 ns units, so dividing by 10000 gives milliseconds. For
                // example, 25,000,000 ticks are 2500 ms.
                string stMessage = String.Format("Time for {0}.{1}: {2}ms; Total time since start: {3}ms",
                 _stHeader, stText, (dtNow.Ticks - _dtLastStep.Ticks) / 10000, (dtNow.Ticks - _dtStart.Ticks) / 10000);
                IMessageCategory mc = (IMessageCategory)(ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory));
                SystemInstances.MessageStorage.AddMessage(mc, new VisualMessage(Guid.Empty, -1, stMessage, Severity.Information));
                _dtLastStep = dtNow;
            }
        }

        #endregion

        #region ILanguageModelProvider Members

        /// <summary>
        /// See <see cref="ILanguageModelProvider.GetLanguageModel"/>.
        /// </summary>
		public string GetLanguageModel()
		{
			if (_metaObject == null)
			{
				throw new InvalidOperationException("This object does not belong to a meta object.");
			}
            // Outside before-compile, an internal-mode visualization produces an empty language
            // model.
            if (VisualModeUtilities.IsVisualizationUsedInInternalMode(MetaObject) && ! s_bInBeforeCompile)
            {
                // The Visualisation is NOT generated!
                return string.Empty;
            }

			StringWriter sw = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(sw);

			// open language-model element
			xmlWriter.WriteStartElement("language-model"); // <language-model
			xmlWriter.WriteAttributeString("application-id", ApplicationGuid.ToString());
			xmlWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
			IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(proj != null);
			// The library-id attribute is written only for library projects.
			if (proj.Library)
			{
				xmlWriter.WriteAttributeString("library-id", proj.Id);
			}

			ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject);
			LanguageModelMixture lmmixture = new LanguageModelMixture(xmlWriter as XmlWriter);

			if (s_bInBeforeCompile)
			{
				// Can not use GlobalErrorChecks because it is initialized too late
				if (GlobalErrorChecks.CheckProfileAvailable() == null)
				{
					IVisualizationProfile profile = Utilities.GetActiveVisualizationProfile();
					Debug.Assert(profile != null);
					FillBeforeCompileLanguageModel(lmmixture, idents, profile.CalculateCompatibilityId(), _bIsVisualizationUsedInInternalMode);
				}
			}
			else
			{
				FillStandardLanguageModel(lmmixture, idents);
			}

			// close language-model element
			xmlWriter.WriteEndElement();						//</language-model>
			xmlWriter.Close();

			return sw.ToString();
		}

        #endregion ILanguageModelProvider Members

        private VisuSettingsHelper CreateSettingsHelper()
        {
            // Compilers before V35_1 get the older settings generator, which writes the settings
            // POU in the earlier form.
            return CompilerVersions.GE_V35_1 ? new VisuSettingsHelper() : new VisuSettingsHelper_Before351() as VisuSettingsHelper;
        }

        private void GenerateTargetAndWebVisuPous(LanguageModelMixture lmmixture, ICollection<TargetVisuClientInfo> targetClients, bool containsWebVisu, ILibraryIdentifiers idents, bool bChangeToStartVisuAtLogout)
        {
			System.Diagnostics.Debug.Assert(targetClients != null, "targetClients != null");

            VisuSettingsHelper helper = CreateSettingsHelper();
            string pouInitName = String.Format(CultureInfo.InvariantCulture, "__StartVisu_Init_{0}", GetPOUName());
            string startVisu = string.Empty;
            // The old start visualization is used only by compilers before V33 and only when it is
            // set. Otherwise the current StartVisu applies.
            if(CompilerVersions.GE_V33 || !(_viewSettings is VisualManagerViewSettings) || String.IsNullOrEmpty(((VisualManagerViewSettings)_viewSettings).OldStartVisu))
            {
                startVisu = _viewSettings.StartVisu;
            }
            else
            {
                startVisu = ((VisualManagerViewSettings)_viewSettings).OldStartVisu;
            }
			// With exactly one target client, the target settings come from that client. Otherwise
			// the manager's own view settings are used.
			if (targetClients.Count == 1)
			{
				ITargetVisualizationViewSettings viewSettingsClient = Fun.Nth(0, targetClients).ViewSettings;
				Size displaySize = new VisualizationTargetsettings(_metaObject).TargetDisplaySize;

				helper.AddBooleanSetting("TargetVisu.Start", true);
				helper.AddBooleanSetting("TargetVisu.BestFit", viewSettingsClient.BestFit);
				// A display size fixed by the device overrides the client's size mode. AutoDetect
				// is then off and the device size is written.
				if (displaySize == Size.Empty)
				{
					helper.AddBooleanSetting("TargetVisu.AutoDetect", viewSettingsClient.ClientSizeMode == VisualClientSizeMode.BestFit);
					if (viewSettingsClient.ClientSizeMode == VisualClientSizeMode.Fixed)
					{
						helper.AddDintSetting("TargetVisu.ClientWidth", viewSettingsClient.ClientSize.Width);
						helper.AddDintSetting("TargetVisu.ClientHeight", viewSettingsClient.ClientSize.Height);
					}
				}
				else
				{
					helper.AddBooleanSetting("TargetVisu.AutoDetect", false);
					helper.AddDintSetting("TargetVisu.ClientWidth", displaySize.Width);
					helper.AddDintSetting("TargetVisu.ClientHeight", displaySize.Height);
				}
				if (CompilerVersions.GE_V33)
				{
					// From V33 the single client's start visualization replaces the manager's.
					startVisu = viewSettingsClient.StartVisu;
				}
                if (CompilerVersions.GE_V341)
                {
                    ICommonVisualizationClientViewSettings2 viewSettingsClient2 = viewSettingsClient as ICommonVisualizationClientViewSettings2;
                    VisualManagerViewSettings viewSettingsOfVisuMgr = this._viewSettings as VisualManagerViewSettings;
                    if (viewSettingsClient2 != null && viewSettingsOfVisuMgr != null && viewSettingsOfVisuMgr.SupportsTargetVisualizationAntialiasing)
                    {
                        // Antialiasing is written as 2 when on and 0 when off.
                        helper.AddDintSetting("TargetVisu.AntiAliasing", viewSettingsClient2.AntiAliasing ? 2 : 0);
                    }
                }
                if (CompilerVersions.GE_V35_3_40)
                {
                    helper.AddDintSetting("TargetVisu.UpdateRateMs", viewSettingsClient.UpdateRate);
                }

                if (CompilerVersions.GE_V35_4)
                {
                    // The cast throws if the client does not implement
                    // ITargetVisualizationViewSettings3, so the null check after it only guards a
                    // null reference.
                    ITargetVisualizationViewSettings3 viewSettingsClient3 = (ITargetVisualizationViewSettings3)viewSettingsClient;

                    if (viewSettingsClient3 != null)
                    {
                        // have to keep this code here to prevent issues for older protected targets...
                        if (viewSettingsClient3.ClientOperationType == eDefaultInputSetting.Touch)
                        {
                            helper.AddBooleanSetting("TargetVisu.HasKeyboard", true);
                        }
                        else
                        {
                            helper.AddBooleanSetting("TargetVisu.HasKeyboard", false);
                        }
                    }
                }
            }
			else
			{
				helper.AddBooleanSetting("TargetVisu.Start", this._viewSettings.OpenTargetvisu);
				helper.AddBooleanSetting("TargetVisu.BestFit", this._viewSettings.BestFit);
				helper.AddBooleanSetting("TargetVisu.AutoDetect", _viewSettings.ClientSizeMode == VisualClientSizeMode.BestFit);
				if (_viewSettings.ClientSizeMode == VisualClientSizeMode.Fixed)
				{
					helper.AddDintSetting("TargetVisu.ClientWidth", _viewSettings.ClientSize.Width);
					helper.AddDintSetting("TargetVisu.ClientHeight", _viewSettings.ClientSize.Height);
				}
			}

			if (CompilerVersions.GE_V31_3_2)
			{
				// From V31_3_2 the application name is taken from an expression at runtime. Older
				// compilers embed the name read here, which throws if the parent is not an
				// application.
				helper.AddStringExpressionSetting("General.VisuAppname", "__ApplicationName.__ApplicationName", true);
                if (CompilerVersions.GE_V32 && this._viewSettings is IVisualManagerViewSettings3)
                {
                    helper.AddBooleanSetting("General.UseCurrentVisuGlobally", ((IVisualManagerViewSettings3)this._viewSettings).UseCurrentVisuGlobally);
                }
			}
			else
			{
				string application = ApplicationName;
				Debug.Assert((application != null) && application.Length > 0, "What happened here, an application should be at least one character long!");
				helper.AddStringSetting("General.VisuAppname", application);
			}

			helper.AddDintSetting("Memory.PaintbufferSize", this._viewSettings.PaintBufferSize);
			
			if (CompilerVersions.GE_V34_4)
			{
				long nameChecksum = 0;
				if (this._ViewSettings.VisualizationStyle != null)
				{
					Compression.Checksums.Crc32 checksum = new Compression.Checksums.Crc32();
					checksum.Update(System.Text.Encoding.Unicode.GetBytes(_ViewSettings.VisualizationStyle));
					nameChecksum = checksum.Value;
				}
				// The CRC32 is taken over the UTF-16LE bytes of the style name and is 0 when no
				// style is set. The cast keeps the low 32 bits, so a checksum of 4294967295 is
				// written as -1.
				helper.AddDintSetting("General.StyleNameChecksum", (int)nameChecksum);
			}

			if( CompilerVersions.GE_V35_2 && !String.IsNullOrEmpty( this._ViewSettings.Language ) )
			{
				helper.AddStringSetting( "General.VisuStartupLanguage", _ViewSettings.Language );
			}

			if( CompilerVersions.GE_V35_3 )
			{
				if(containsWebVisu)
				{
					helper.AddBooleanSetting( "WebVisu.Active", true );
				}

                if (bChangeToStartVisuAtLogout)
                {
                    helper.AddBooleanSetting("General.ChangeToStartVisuAtLogout", true);
                }
			}

            if (CompilerVersions.GE_V35_4)
            {
                if (!String.IsNullOrEmpty(this._ViewSettings.NumpadDialog))
                {
                    helper.AddStringSetting("General.NumpadDialog", _ViewSettings.NumpadDialog);
                }
                else 
                {
                    // The default dialog names must match those used in
                    // TargetVisualizationInstantiation. Otherwise the missing-dialog check would
                    // look for different POUs.
                    helper.AddStringSetting("General.NumpadDialog", "VisuDialogs.Numpad");
                }

                if (!String.IsNullOrEmpty(this._ViewSettings.KeypadDialog))
                {
                    helper.AddStringSetting("General.KeypadDialog", _ViewSettings.KeypadDialog);
                }
                else 
                {
                    helper.AddStringSetting("General.KeypadDialog", "VisuDialogs.Keypad");
                }

                if (!String.IsNullOrEmpty(this._ViewSettings.InputWithLimitsDialog))
                {
                    helper.AddStringSetting("General.InputWithLimitsDialog", _ViewSettings.InputWithLimitsDialog);
                }
                else
                {
                    helper.AddStringSetting("General.InputWithLimitsDialog", "VisuDialogs.TextinputWithLimits");
                }

                helper.AddBooleanSetting("General.UseInputWithLimits", _ViewSettings.UseInputWithLimits);

                if (LanguageModelUtilities.NoPoolObjects)
                {
                    helper.AddBooleanSetting("General.NoPoolObjects", true);
                }
            }
            
            string settingsPouName = String.Format(CultureInfo.InvariantCulture, "__VisuSettings_{0}", GetPOUName());
            lmmixture.XmlWriter.WriteRaw(helper.GenerateLanguageModelSnippet(CreateVisuSettingsPou(), settingsPouName, idents));

            // This condition must stay identical to the one guarding the g_VisuManagerStartVisu2
            // declaration in FillStandardLanguageModel. If they differ, the variable is declared
            // with a type that was never generated, or the POU is left without an instance.
            if (targetClients.Count == 1 || CompilerVersions.LT_V33)
            {
                string guid = MessageGuidPragma;
                if (CompilerVersions.GE_V35)
                {
                    // From V35, messages for the start visualization are attributed to the first
                    // target client rather than to the manager.
                    guid = Utilities.GetMessageGuidPragma(Fun.First(targetClients).ClientObjectGuid);
                } 
                string textVisuStartVisu = VisuStartVisuHelper.GenerateLanguageModelSnippet(CreateStartVisuInitPou(), pouInitName, startVisu, guid, idents, _metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                lmmixture.XmlWriter.WriteRaw(textVisuStartVisu);
            }
        }

        private void CreateVisuUserManagementCode(LanguageModelMixture lmmixture, ILibraryIdentifiers idents, DeclarationHelper normalVars, DeclarationHelper superGlobalVars, bool bIsVisualizationUsedInInternalMode)
        {
            // User management code is emitted only from V35_2.
            if (CompilerVersions.GE_V35_2 == false)
            {
                // no usermanagement before this version,
                // do nothing
                return;
            }
            IVisuUserManagement userMgmt = GetLocalOrRemoteVisuUserManagement();

            if (userMgmt != null)
            {
                // Without groups, only __VisuUserMgmt_Exist is declared, so PLC code can still
                // tell that a user management object exists.
                if (userMgmt.GetNumberofGroups() > 0)
                {
                    string pouUserMgmtInit = "__VisuUserMgmt_Init";
                    lmmixture.XmlWriter.WriteRaw(VisuUserMgmtHelper.GenerateLanguageModelSnippet(CreateVisuUserMgmtPou(),
                                                                                                 pouUserMgmtInit,
                                                                                                 userMgmt.GetNumberofGroups(),
                                                                                                 userMgmt.GetGroups(),
                                                                                                 UseLocalUserMgmt,
                                                                                                 RemoteUserMgmtPath,
                                                                                                 bIsVisualizationUsedInInternalMode));
                    // The cyclic call FB is omitted in internal mode.
                    if (!bIsVisualizationUsedInInternalMode)
                    {
                        normalVars.AddVariable(Operator.Declaration,
                                                "VisuUserManagement.VisuUserMgmtCyclicCall", "g_VisuUserMgmtCyclicCall");
                    }
                    
                    // Local management gets a full instance, remote management a proxy, both under
                    // the same variable name so other code need not distinguish them.
                    if (UseLocalUserMgmt)
                    {
                        normalVars.AddVariable(Operator.Declaration,
                                               "VisuUserManagement.VisuUserMgmt", "g_VisuUserMgmt_Inst");
                    }
                    else
                    {
                        normalVars.AddVariable(Operator.Declaration,
                                               "VisuUserManagement.VisuUserMgmtProxy", "g_VisuUserMgmt_Inst");
                    }

                    normalVars.AddVariable(Operator.Declaration, pouUserMgmtInit, "g_VisuUserMgmt_Init");

                    // add variables for all language groups
                    foreach (var group in userMgmt.GetGroups().GetAll())
                    {
                        // Leading and trailing blanks are trimmed before normalising, so " Admin "
                        // and "Admin" produce the same variable.
                        string name = group.Name.Trim(); 
                        
                        // create normalized name: umlauts will be transformed so that we have normalized variable identifiers
                        string normalized;
                        StringBuilder normalizedBuilder = new StringBuilder();
                        foreach (char digit in name)
                        {
                            if ((digit >= '0' && digit <= '9') ||
                                (digit >= 'A' && digit <= 'Z') ||
                                (digit >= 'a' && digit <= 'z') ||
                                                '_' == digit)
                            {
                                normalizedBuilder.Append(digit);
                            }
                            else
                            {
                                // Any character outside ASCII letters, digits and underscore is
                                // replaced by its decimal UTF-16 code, so the identifier is valid
                                // for any group name. For example "Größe" becomes "Gr246223e",
                                // because 'ö' is 246 and 'ß' is 223.
                                normalizedBuilder.Append(Convert.ToUInt16(digit));
                            }
                        }
                        normalized = normalizedBuilder.ToString();

                        // The identifier is lowercased, so the group name's casing does not change
                        // it. "Größe" yields the super-global BOOL "__VisuUserMgmt_gr246223e",
                        // initialised to TRUE.
                        superGlobalVars.AddVariable(Operator.Declaration, "BOOL", "__VisuUserMgmt_" + normalized.ToLowerInvariant(), "TRUE", true);
                    }

                    if (!bIsVisualizationUsedInInternalMode)
                    {
                        superGlobalVars.AddVariable(Operator.Declaration, "BOOL", "__VisuUserMgmt_FillLanguageGroupNames");
                    }
                }
                superGlobalVars.AddVariable(Operator.Declaration, "BOOL", "__VisuUserMgmt_Exist", "TRUE", true);
            }
        }

        /// <summary>
        /// Returns the Visualmanager based VisuUserManagement which is requested in the device object if UseLocalUserMgmt is set to False. 
        /// Returns null, when nothing was found.
        /// _VisuUserMgmt is returned, when UseLocalUserMgmt is set to true. 
        /// </summary>
        /// <returns>Instance of IVisuUserManagement</returns>
        private IVisuUserManagement GetLocalOrRemoteVisuUserManagement()
        {
            if (CompilerVersions.GE_V35_2 == true)
            {
                // Returns null when local management is chosen but none exists. Remote lookup runs
                // even when this object has no user management of its own.
                if (_VisuUserMgmt != null || UseLocalUserMgmt == false)
                {
                    IVisuUserManagement retVal = null;

                    if (UseLocalUserMgmt == false && !String.IsNullOrEmpty(RemoteUserMgmtPath))
                    {
                        // The path is read as "<device>.<application>". The first segment names
                        // the device and the second the application, so "PLC1.App" looks in
                        // application "App" of device "PLC1". Further segments are ignored.
                        string[] pathStr = RemoteUserMgmtPath.Split('.');
                        // The device is searched in the primary project, whatever project this
                        // object belongs to.
                        int nCurrentProjectHandle = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                        IMetaObjectStub device = Utilities.FindDeviceObject(pathStr[0], nCurrentProjectHandle);
                        if (device != null && pathStr.Length > 1)
                        {
                            IMetaObjectStub app = Utilities.FindApplicationObject(device, pathStr[1]);
                            if (app != null)
                            {
                                IVisualManagerObject target = Utilities.FindAccordingVisualManager(app.ProjectHandle, app.ObjectGuid);
                                // A visual manager that does not implement IVisualManagerObject5
                                // cannot provide user management, so the result stays null.
                                if (target is IVisualManagerObject5)
                                {
                                    retVal = ((IVisualManagerObject5)target).VisuUserMgmt;
                                }
                            }
                        }
                    }
                    else
                    {
                        retVal = _VisuUserMgmt;
                    }
                    return retVal;
                }
            }
            return null;
        }
        
        private void FillStandardLanguageModel(LanguageModelMixture lmmixture, ILibraryIdentifiers idents)
        {
            Debug.Assert(idents != null, "idents != null");

			TargetVisuLight tvLight = new TargetVisuLight(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
			bool bTargetVisuLight = tvLight.IsTargetVisuLight();

			if (bTargetVisuLight)
			{
				// bei Target-Visu-Light werden nur noch die benötigten POOL-Objekte in der VisuManager.PRG deklariert.
				IEnumerable<IMetaObjectStub> alImagePoolsAndTextLists = GetAllImagePoolsAndTextLists();
				TargetVisuLightHelper.GenerateVisuPrgForTargetVisuLight(lmmixture.LMHelp, this._metaObject, alImagePoolsAndTextLists);
				return;
			}

			// Target clients are determined once. The same collection drives settings, start visu,
			// image helpers and the after-init POU, so they agree.
			ClientsCollection clientsCollection = new ClientsCollection(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
            ICollection<TargetVisuClientInfo> alTargetClients = clientsCollection.GetTargetVisus();

            bool bChangeToStartVisuAtLogout = false;
            IVisuUserManagement userMgmt = GetLocalOrRemoteVisuUserManagement();
            // The start visualization is reset at logout only when user management exists with at
            // least one group and has that option set.
            if (userMgmt != null && userMgmt.GetNumberofGroups() > 0 && userMgmt != null && ((IVisuUserManagement2)userMgmt).ChangeToStartVisuAtLogout)
            {
                bChangeToStartVisuAtLogout = true;
            }

			GenerateTargetAndWebVisuPous(lmmixture, alTargetClients, clientsCollection.ContainsWebvisu, idents, bChangeToStartVisuAtLogout);

            string memManPouName = String.Format(CultureInfo.InvariantCulture, "__VisuMemory_Init_{0}", GetPOUName());
            lmmixture.XmlWriter.WriteRaw(VisuMemManHelper.GenerateLanguageModelSnippet(CreateMemManInitPou(), memManPouName, _viewSettings.MemoryBufferSize, idents));

			// FillAllways writes GVL 0 with the settings instance and the pool declarations; it
			// runs after the settings POU has been written.
			FillAllways(lmmixture, idents);

			DeclarationHelper declAlways = new DeclarationHelper(true);
			declAlways.AddVariable(Operator.Declaration, idents.VisuGlobalDynamicTextTranslator, idents.DynamicTextTranslatorInstDecl);
			declAlways.AddVariable(Operator.Declaration, idents.LinearMemoryManager, "g_LinearMemMan");
			declAlways.AddVariable(Operator.Declaration, memManPouName, "g_LinMemManInit");
            TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter, this._guidVisuGVL1, "Visu__VisualManager__GVL__1", declAlways, MessageGuidPragma, string.Empty, VisuSignatureFlag.LinkAlways);

			string startVisuPouName = String.Format(CultureInfo.InvariantCulture, "__StartVisu_Init_{0}", GetPOUName());
			const string MANAGER_PRAGMA_INPHANDLER_NAME = "VisualManager__DefInp";

			DeclarationHelper declVisuManagerStartVisu = new DeclarationHelper(true);
			// Must match the condition under which GenerateTargetAndWebVisuPous emits the
			// __StartVisu_Init_ POU. With several target clients on V33 or later, no start-visu
			// instance exists.
			if (alTargetClients.Count == 1 || CompilerVersions.LT_V33)
			{
				declVisuManagerStartVisu.AddVariable(Operator.Declaration, startVisuPouName, "g_VisuManagerStartVisu2");	// g_VisuManagerStartVisu2 : __StartVisu_Init_ ...;
			}
			if (CompilerVersions.GE_V33_1_0)
			{
                // The default key handler instance is declared only when hotkeys are configured.
                // This mirrors the branch below that either writes the handler POU or removes it.
                if (this._hotkeys.ConfiguredHotkeys.Count > 0)
                {
                    declVisuManagerStartVisu.AddVariable(Operator.Declaration, Common.GetVisuInputFbName(MANAGER_PRAGMA_INPHANDLER_NAME), "g_VisuManagerDefaultKeyHandler");
                }
			}

			if (CompilerVersions.GE_V34 && this._instantiationStorage != null)
			{
                // The storage checksum is written as an initial value, so a change of
                // instantiation settings changes the generated code.
                declVisuManagerStartVisu.AddVariable(Operator.Declaration, "LINT", "__VisualManagerInstantiationStorageChecksum", this._instantiationStorage.CalculateChecksum().ToString(), true);
			}

            // Variable for user management
            DeclarationHelper superGlobalVars = new DeclarationHelper(true);
            CreateVisuUserManagementCode(lmmixture, idents, declVisuManagerStartVisu, superGlobalVars, false);

            // The image helper variables go into the super-global list, which is written only from
            // V35_2.
            DeclareImageHelpVars( superGlobalVars, clientsCollection.ContainsTargetvisu );

            // Before V35_2 the super-global list would stay empty, because both user management
            // and image helpers start at later versions.
            if (CompilerVersions.GE_V35_2)
            {
                TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter, this._guidVisuGVL3, "Visu__VisualManager__GVL__3", superGlobalVars, MessageGuidPragma, string.Empty, VisuSignatureFlag.LinkAlways | VisuSignatureFlag.SuperGlobal | VisuSignatureFlag.CheckEvenIfSuperGlobal);
            }
			TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter, this._guidVisuGVL2, "Visu__VisualManager__GVL__2", declVisuManagerStartVisu, MessageGuidPragma, "55000", VisuSignatureFlag.LinkAlways);
			WriteCallCountVisuelementsPOU(lmmixture.XmlWriter, "Visu__VisualManager__InitializationProgram", _guidAfterInitSlotPou, idents);
			// This POU uses the same GUID as the one written in the before-compile path, so both
			// builds address the same program.
			WriteAfterInitPou(lmmixture.XmlWriter, "Visu__VisualManager__AfterInitProgram", _guidAfterInit, clientsCollection, idents);

            if (CompilerVersions.GE_V33_1_0)
            {
                IAvailableHotkeysProvider availProvider = TargetProperties.AvailableHotkeys;

                TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter,
                                                             this._guidVisuKeymappingGVL,
                                                             "KEYMAP52CCF8F172854",
                                                             HotkeysMappingTable.GetMappingTableDeclaration(availProvider),
                                                             MessageGuidPragma,
                                                             String.Empty,
                                                             VisuSignatureFlag.None);
                
                if (this._hotkeys.ConfiguredHotkeys.Count > 0)
                {
    				WriteDefaultHotkeysPou(lmmixture.XmlWriter, MANAGER_PRAGMA_INPHANDLER_NAME, _fbDescDefaultInputHandler, idents);
                }
                else
                {
                    // remove previous default input handler
                    LanguageModelUtilities.RemoveLanguageModelOfFbDesc(_fbDescDefaultInputHandler, _metaObject.ProjectHandle);
                }
            }
        }

		#region global var code

        private void DeclareImageHelpVars(DeclarationHelper superGlobalVars, bool containsTargetVisu)
        {
			if (CompilerVersions.GE_V35_3)
			{
                Debug.Assert(superGlobalVars != null, "superGlobalVars != null");

				// determine svg file extension for the image helper functions
				string normalSVGFileExtension = "svg";
				string tinySVGFileExtension = "svg";
				// Only target visualizations can change the SVG extension. Without full SVG
				// support normal SVGs use the replacement extension, and without native support
				// tiny SVGs use it too.
				if (containsTargetVisu)
				{
					TargetVisualizationImageFormats imageFormats = new TargetVisualizationImageFormats(this.MetaObject);
					if (imageFormats.NativeSVGSupport)
					{
						if (!imageFormats.FullSVGSupport)
						{
							normalSVGFileExtension = imageFormats.SVGReplacementExtension;
						}
					}
					else
					{
						tinySVGFileExtension = normalSVGFileExtension = imageFormats.SVGReplacementExtension;
					}
				}
				superGlobalVars.AddVariable(Operator.Declaration, "STRING", "__VISU_SVGFILE_EXTENSION", string.Format(CultureInfo.InvariantCulture, "'{0}'", normalSVGFileExtension), true);
				superGlobalVars.AddVariable(Operator.Declaration, "STRING", "__VISU_SVGFILE_EXTENSION_TINY", string.Format(CultureInfo.InvariantCulture, "'{0}'", tinySVGFileExtension), true);
			}

            // From V35_4, when files stay on the development system, the project and style
            // repository paths are published so the runtime can read images from there.
            if (CompilerVersions.GE_V35_4 && !this.TransferFilesToPlc)
            {
                string projectRoot = Path.GetDirectoryName(SystemInstances.Engine.Projects.GetProjectByHandle(this._metaObject.ProjectHandle).Path);
                superGlobalVars.AddVariable(Operator.Declaration, "STRING", "__VISU_PROJECTPATH", CanonicalizeAndQuotePath(projectRoot), true);
                if (this._ViewSettings.VisualizationStyle == null)
                {
                    // The default style image path is declared only when no explicit style is
                    // selected.
                    superGlobalVars.AddVariable(Operator.Declaration, "STRING", "__VISU_DEFAULTSTYLEIMAGEPATH", CanonicalizeAndQuotePath(StylesInitialization.Singleton.TemporaryDirectory), true);
                }

                for (int i = 0; i < Common.VisualStylesRepository.Sources.Count; ++i)
                {
                    IRepositorySource source = Common.VisualStylesRepository.Sources[i];
                    // One variable per repository source, numbered from 0 in source order, for
                    // example __VISU_STYLEREPOSPATH_0 and __VISU_STYLEREPOSPATH_1.
                    superGlobalVars.AddVariable(Operator.Declaration, "STRING", string.Format("__VISU_STYLEREPOSPATH_{0}", i), CanonicalizeAndQuotePath(source.RootFolder), true);
                }
            }
        }

        private string CanonicalizeAndQuotePath(string path)
        {
            // The path is lowercased, uses forward slashes, ends with a slash and is wrapped in
            // IEC single quotes. For example "C:\Proj\Visu" becomes "'c:/proj/visu/'".
            path = path.ToLowerInvariant().Replace('\\', '/');
            if (!path.EndsWith("/"))
            {
                path = path + '/';
            }
            return string.Format("'{0}'", path);
        }

		/// <summary>
		/// for backward compatibility. method may be removed on demand.
		/// create language model snippet for default hotkey handler that sets register values and register hotkey requests
		/// </summary>
		private void WriteDefaultHotkeysPou(XmlWriter xmlwriter, string stTypeName, GenericFbDescription fbDesc, ILibraryIdentifiers idents)
		{
			Debug.Assert(xmlwriter != null);
			Debug.Assert(stTypeName != null);
			Debug.Assert(fbDesc != null);
			Debug.Assert(idents != null);

			#region check hotkeys for necessity of including accessrights code
			// In order not to produce code depending on the libraryversion we hide the access right stuff if no hotkeys are returned
			bool bShowAccessRightsStuff = CheckHotkeysForAccessRights();
			#endregion

			#region create input handler for hotkeys
			InputsFbUtil fbInputs = new InputsFbUtil(bShowAccessRightsStuff);
			InputsMethodContent initialize = fbInputs["Initialize"];
			// The generated Initialize first calls the base implementation with the parent
			// visualization.
			initialize.AddMethodCode(-1, String.Format(CultureInfo.InvariantCulture, "SUPER^.Initialize({0});", InputsFbUtil.ParentVisuParameterVariable));

			List<string> lstHotkeyNames = new List<string>();

			STHotkeysCodeGeneration cgHotkeys = new STHotkeysCodeGeneration(this._hotkeys, this._metaObject, fbInputs, null,
								new VarInfo[0], lstHotkeyNames, 1, idents);

			cgHotkeys.GenerateCode();

			string messageGuidPragma = MessageGuidPragma;
			fbInputs.CreateLanguageModel(xmlwriter, this._metaObject.ProjectHandle, stTypeName, idents.ICallOnInitialize, this._fbDescDefaultInputHandler, messageGuidPragma, null);
			#endregion

			#region create system instance function block
			FbHelper fh = new FbHelper("Dummy");
			MethodHelper fb_init = new MethodHelper("FB_Init", "BOOL");
			fb_init.Declaration.AddVariable(Operator.InOut, "BOOL", "bInitRetains");
			fb_init.Declaration.AddVariable(Operator.InOut, "BOOL", "bInCopyCode");

			// keep old code to avoid errors when using old libraries
			string st = string.Format(CultureInfo.InvariantCulture, "{{IF defined(variable:{0})}}\r\n" +
																	"\t{0} := THIS^;\r\n" +
																	"\t{1}.Register(THIS^);\r\n" +
																	"{{ELSE}}\r\n" +
																	"\t{{error '{2}' show_compile}}\r\n" +
																	"{{END_IF}}",
																   idents.DefaultKeyhandlerItf, idents.InitOnStartupInstance, Strings.Error_LibVersion_NoHotkeySupport);
			fb_init.Statements = new PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Statement(st);
			fh.AddMethod(fb_init);

			MethodHelper init = new MethodHelper("Init", "BOOL");
			string activateDataServerStatements = BuildDataserverActivationCode(lstHotkeyNames, idents);
			init.Statements = new PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Statement(activateDataServerStatements);
			fh.AddMethod(init);

			// The FB's methods get the GUIDs stored in the default input handler description, so
			// regenerated code keeps the same identities.
			GenericFbGenerator.AdaptFbToDescription(fh, this._fbDescDefaultInputHandler);

			LanguageModelGenerator gen = new LanguageModelGenerator(xmlwriter);
			gen.MessageGuidPragma = messageGuidPragma;
			foreach (MethodHelper item in fh.Methods)
			{
				item.Generate(gen);
			}
			#endregion
		}

		/// <summary>
		/// Check all hotkeys for containing access rights. Necessity for calling
		/// the respective library functions later.
		/// </summary>
		private bool CheckHotkeysForAccessRights()
		{
			foreach (IHotkeyInput hki in this._hotkeys.ConfiguredHotkeys)
			{
				if (hki is IHotkeyInput2)
				{
					IHotkeyInput2 hki2 = hki as IHotkeyInput2;
					if (hki2.AccessRights != null && hki2.AccessRights.Count > 0)
					{
						return true;
					}
				}
				else
				{
					// The first hotkey that does not implement IHotkeyInput2 ends the scan with
					// false, whatever follows it.
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Build activation code for all dataserver objects which can be activated at program startup
		/// without side effects (those are not in the lstVariablesToUse parameter).
		/// </summary>
		/// <param name="lstVariablesToUse">list of data variables</param>
		/// <param name="idents">Library identifiers instance</param>
		/// <returns>Dataserver activation code for the given variables</returns>
		private string BuildDataserverActivationCode(List<string> lstVariablesToUse, ILibraryIdentifiers idents)
		{
			Debug.Assert(lstVariablesToUse != null);
			Debug.Assert(idents != null);

			if (lstVariablesToUse.Count == 0)
			{
				return string.Empty;
			}

			// Erst alle verwendeten Variablen einsammeln, ohne doppelte zu analysieren
			// Ist wesentlich schneller
			VariableExpressionCollector collector = new VariableExpressionCollector(lstVariablesToUse);
			collector.Collect();

			// hier wird nur initial die DataServer-Objekte aktiviert, die vom Object-Typ her verwendet werden
			// können (I/O-Verwendung ist im Direct-Mode nicht sinnvoll)
			StringBuilder sbCode = new StringBuilder(250 + collector.CollectedExpressions.Length * 200);	// for error messages and so on
			string normalDataServer = Common.GVL_DATASERVERINTERN + ".g_DataServer";
			// The whole block compiles only when the data server variable exists and carries the
			// DataServerInstance attribute, so projects without it still build.
			sbCode.AppendLine("{IF defined(variable:" + normalDataServer + ") AND hasattribute(variable:" + normalDataServer + ", 'DataServerInstance')}");
            sbCode.AppendLine(normalDataServer+ ".BeginDataConfiguration(TRUE);");
			foreach (string variable in collector.CollectedExpressions)
			{
				// remove leerstellen!
				string stVariable = variable.Replace(" ", "");
				sbCode.AppendLine(idents.Visu_FctActivateDataServerVar + "(ADR('" + stVariable + "'), TRUE);");
			}
			sbCode.AppendLine(normalDataServer + ".EndDataConfiguration();");
			sbCode.AppendLine("{END_IF}");

			return sbCode.ToString();
		}

		private void FillAllways(LanguageModelMixture lmmixture, ILibraryIdentifiers idents)
		{
			Debug.Assert(lmmixture != null, "lmmixture != null");
			Debug.Assert(idents != null, "idents != null");

			string settingsPouName = String.Format(CultureInfo.InvariantCulture, "__VisuSettings_{0}", GetPOUName());

			DeclarationHelper declAlways = new DeclarationHelper(true);
			declAlways.AddVariable(Operator.Declaration, settingsPouName, String.Format(CultureInfo.InvariantCulture, "__Inst_{0}", settingsPouName));

			//anything to declare inside the visuManager
			InstantiateImagePoolsAndTextlists(declAlways, null, null, null, false, null, null);

			if (CompilerVersions.GE_V33_0_20 && this._viewSettings is IVisualManagerViewSettings4 && this.TransferFilesToPlc)
			{
				declAlways.AddVariable(Operator.Declaration, "BOOL", "g_bTransferFilesToPlc");
			}

			// From V34_4 the named style objects get a separate super-global list and the style
			// FBs are declared in GVL 0.
			if (CompilerVersions.GE_V34_4)
			{
				CodeGenerationStyles styleCodeGeneration = new CodeGenerationStyles(this, idents);
				styleCodeGeneration.DeclareStyleFBVariables(declAlways);
				DeclarationHelper declNamedObjects = new DeclarationHelper(true);
				styleCodeGeneration.DeclareNamedObjects(declNamedObjects);
				TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter, this._guidNamedStyles, "Visu__NamedStyles", declNamedObjects, this.MessageGuidPragma, string.Empty, VisuSignatureFlag.LinkAlways | VisuSignatureFlag.SuperGlobal | VisuSignatureFlag.CheckEvenIfSuperGlobal);
			}
            
			TextualLanguageModelUtils.WriteGlobalVarList(lmmixture.XmlWriter, this._guidVisuGVL0, "Visu__VisualManager__GVL__0", declAlways, MessageGuidPragma, string.Empty, VisuSignatureFlag.LinkAlways);
		}

		private void CreateLicenseGVL(System.Xml.XmlWriter xmlwriter, string stMessageGuidPragma)
		{
			StringBuilder sb = new StringBuilder(2000);

			sb.AppendLine("{attribute 'qualified_only'}");
			sb.AppendLine("{attribute 'hide'}");
			sb.AppendLine("VAR_GLOBAL");
			sb.AppendLine("\tVisual_OLM : OLM_OnlineLicenseManager;");
			sb.AppendLine("END_VAR");

			VisuSignatureFlag flags = VisuSignatureFlag.LinkAlways;
			flags |= VisuSignatureFlag.Generated;

			TextualLanguageModelUtils.WriteGlobalVarList(xmlwriter, this._guidLicenseGVL, LicenseGVLName, sb.ToString(), stMessageGuidPragma, string.Empty, flags);
		}

        private void CreateGlobalClientManagerGVL(System.Xml.XmlWriter xmlwriter, string stMessageGuidPragma, bool bAddInitCodeForTargetClients, List<string> alInitCodes, ILibraryIdentifiers idents)
        {
            StringBuilder sb = new StringBuilder(2000);

            sb.AppendLine("{attribute 'qualified_only'}");
            sb.AppendLine("{attribute 'hide'}");
            sb.AppendLine("VAR_GLOBAL");

            // The upper bound is the client count minus one, because the array is zero-based. A
            // MaxNumOfClients of 100 gives ARRAY[0..99].
            sb.AppendLine("\tavci : ARRAY[0.." + ((this._viewSettings as IVisualManagerViewSettings6).MaxNumOfClients - 1) + "] OF VisualClientInfo;");
            // The same MaxNumOfClients must be passed to iMaxNumOfClients as was used for the
            // array bound; otherwise the client manager would index outside avci.
            sb.AppendLine("\tg_GlobalClientManager_Inst : VisuFbGlobalClientManager := (pavciVisualClients := ADR(avci), iMaxNumOfClients := " + (this._viewSettings as IVisualManagerViewSettings6).MaxNumOfClients + ");");
            sb.AppendLine("END_VAR");

            VisuSignatureFlag flags = VisuSignatureFlag.LinkAlways;
            flags |= VisuSignatureFlag.Generated;

            TextualLanguageModelUtils.WriteGlobalVarList(xmlwriter, this._guidGlobalClientManagerGVL, GlobalClientManagerGVLName, sb.ToString(), stMessageGuidPragma, string.Empty, flags);
        }

        private bool HasVisuGlobalClientManagerLib()
        {
            ILibraryLoader vifLibLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
            ILibraryLoader8 vifLibLoader8 = vifLibLoader as ILibraryLoader8;
            if (vifLibLoader8 != null)
            {
                int projHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                // Referenced libraries are searched under this object's parent application in the
                // primary project.
                string[] referencedLibraries = vifLibLoader8.GetReferencedLibraries(projHandle, this._metaObject.ParentObjectGuid, null, null, false, true);
                // The library identifier is matched by FindCorrelatingLibIf.
                string expectedLibIdent = "VisuGlobalClientManager, 3.5.0.0 (System)";
                bool unused;
                string libIdent = VisualModeHelperUtilities.FindCorrelatingLibIf(vifLibLoader8, expectedLibIdent, referencedLibraries, out unused);
                return (libIdent != null);
            }
            else
            {
                // Without ILibraryLoader8 the library cannot be detected and no global client
                // manager list is written.
                return false;
            }
        }
		
		#endregion global var code
        
        private void FillBeforeCompileLanguageModel(LanguageModelMixture lmmixture, ILibraryIdentifiers idents, long lNecessaryProfileId, bool bForIntegratedVisu)
		{
            Debug.Assert(idents != null);
            TimeMeasurement timer = null;

            if (DoTimeMeasurement())
            {
                timer = new TimeMeasurement("VisualManagerObject.FillBeforeCompileLanguageModel");
            }

			List<VisuRegistrationObject> lstVisusToRegister = new List<VisuRegistrationObject>();
			List<VisuRegistrationObject> lstAllUsedVisus = new List<VisuRegistrationObject>();

			IAvailableTargetConstraintsProvider2 provider;
			VisualConstraintCheckerCache cache;
            // Instantiation must run first; it fills the register list and the cache that later
            // steps read.
            VisuInstantiationAndConstraintChecking(bForIntegratedVisu, lstVisusToRegister, lstAllUsedVisus, out provider, out cache, timer);

			TargetVisuLight tvLight = new TargetVisuLight(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
			bool bTargetVisuLight = tvLight.IsTargetVisuLight();

			// GVL 0 is written here only for a generated target visualization. Integrated and
			// light variants skip it.
			if (!bForIntegratedVisu && !bTargetVisuLight)
			{
				FillAllways(lmmixture, idents);
			}

			if (bTargetVisuLight)
			{
				// bei Target-Visu-Light gibt es nur die benötigten POOL-Objekte, die in FillStandardLanguageModel(...) bereits deklariert werden.
				// Die Pools und Texlisten der Anwendung und alle Dialoge sind auch DOWNLOAD_FORBIDDEN.
				// Aus Konsistenzgründen gibt es daher auch keine anderen POOL-Objekte (außer nach FillStandardLanguageModel (bei Target-Visu-Light))!
				IEnumerable<IMetaObjectStub> alImagePoolsAndTextLists = GetAllImagePoolsAndTextLists();
				TargetVisuLightHelper.GenerateVisuPrgForTargetVisuLight(lmmixture.LMHelp, this._metaObject, alImagePoolsAndTextLists);
			}

			List<string> alInitCodes, alExitCodes, alTypes;
			alInitCodes = new List<string>();
			alExitCodes = new List<string>();
			alTypes = new List<string>();

			if (!bTargetVisuLight)
			{
				// Before-compile mode collects types, init and exit code for the registration code
				// instead of declaring.
				InstantiateImagePoolsAndTextlists(null, alTypes, alInitCodes, alExitCodes, true, cache, provider);
			}

			if (CompilerVersions.GE_V34 && provider != null && cache != null)
			{
				cache.GetVisualConstraintErrorsGVL(lmmixture.XmlWriter, MessageGuidPragma, _bIsVisualizationUsedInInternalMode);
			}

			if (!bTargetVisuLight)
			{
                ClientsCollection clientsCollection = new ClientsCollection(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);

                // The license list is written only for integrated visualizations that have web
                // clients, from V35.
                if(CompilerVersions.GE_V35 && clientsCollection.GetWebVisus().Count > 0)
                {
                    // create license variable for new webvisus
                    if (bForIntegratedVisu)
                    {
                        CreateLicenseGVL(lmmixture.XmlWriter, MessageGuidPragma);
                    }
                }
                if (CompilerVersions.GE_V35 && HasVisuGlobalClientManagerLib())
                {
                    // create GlobalClientManager Instance Variable
                    CreateGlobalClientManagerGVL(lmmixture.XmlWriter, MessageGuidPragma, !bForIntegratedVisu && (lstVisusToRegister.Count > 0 || alTypes.Count > 0), alInitCodes, idents);
                }
				// Integrated visualizations stop after the license and client manager lists and
				// get no registration code.
				if (bForIntegratedVisu)
				{
					return;
				}

				if (CompilerVersions.GE_V35_1 && cache != null)
				{
					cache.GetStaticElementDrawingCommandsGVL(lmmixture.LMHelp, MessageGuidPragma, _bIsVisualizationUsedInInternalMode, lstAllUsedVisus);
				}
                if (CompilerVersions.GE_V35_4)
                {
                    WriteAfterInitPou(lmmixture.XmlWriter, "Visu__VisualManager__AfterInitProgram", _guidAfterInit, clientsCollection, idents);
                }

				if (lstVisusToRegister.Count > 0 || alTypes.Count > 0)
				{
                    VisuRegistrationCodeGeneration VRCG;
					VRCG = new VisuRegistrationCodeGeneration(_fbDescRegistration, _guidVisuRegisterGVL, lstVisusToRegister,
															MessageGuidPragma, false, alTypes.ToArray(), alInitCodes.ToArray(), alExitCodes.ToArray(), true, idents, lNecessaryProfileId);

                    lmmixture.XmlWriter.WriteRaw( VRCG.LanguageModelEntry );
				}
				else
				{
					// When nothing needs registering, both the registration FB and its GVL are
					// removed, so a previous build's registration code does not survive.
					LanguageModelUtilities.RemoveLanguageModelOfFbDesc(_fbDescRegistration, this.MetaObject.ProjectHandle);
					LanguageModelUtilities.RemoveLanguageModelOfObject(this.MetaObject.ProjectHandle, _guidVisuRegisterGVL);
				}
			}

            if (timer != null)
            {
                timer.MeasureStep("Finished");
            }
        }

        /// <summary>
        /// Instantiates the visualizations and checks the constraints.
        /// </summary>
        /// <param name="bForIntegratedVisu">Using Integrate visu.</param>
        /// <param name="lstVisusToRegister">List of Visus which are needed to implemente</param>
        /// <param name="lstAllUsedVisus">Collection of visus which are used.</param>
        /// <param name="provider">Availble Targetconstraints</param>
        /// <param name="constraintCheckerCache"></param>
        /// <param name="optTimer">null if no time measurement is needed.</param>
        private void VisuInstantiationAndConstraintChecking(bool bForIntegratedVisu, List<VisuRegistrationObject> lstVisusToRegister, List<VisuRegistrationObject> lstAllUsedVisus, out IAvailableTargetConstraintsProvider2 provider, out VisualConstraintCheckerCache constraintCheckerCache, TimeMeasurement optTimer)
        {
            Debug.Assert(lstVisusToRegister != null);
            Debug.Assert(lstAllUsedVisus != null);
            provider = null;
            constraintCheckerCache = null;

            if (CompilerVersions.GE_V34)
            {
                if (bForIntegratedVisu)
                {
                    IntegratedVisuInstantiation(lstVisusToRegister);
                }
                else
                {
                    TargetVisualizationInstantiation(lstVisusToRegister);
                }
                if (optTimer != null)
                {
                    optTimer.MeasureStep("Instantiation of Visualizations");
                }
                // Target visualizations are always constraint-checked. Integrated ones are checked
                // only before V35_1_20; from then on the cached results are cleared instead.
                if (CompilerVersions.LT_V35_1_20 || ! bForIntegratedVisu)
                {
                    CheckConstraints(lstVisusToRegister, lstAllUsedVisus, out provider, out constraintCheckerCache);
                }
                else
                {
                    VisualObjectEventWatcher.ClearVisualConstraintCheckerCache();
                }
                if (optTimer != null)
                {
                    optTimer.MeasureStep("Checking Constraints");
                }
            }
            else
            {
                // Before V34 only pool or library visualizations that are not yet instantiated are
                // registered.
                CompatibilityInstantiation(lstVisusToRegister);
            }
        }

        /// <summary>
        /// Time measurement is enabled by the compiler define VISUMANAGER_MEASURETIME in any build
        /// property of this object.
        /// </summary>
        private bool DoTimeMeasurement()
        {
            // Test if time should be measured. Reason: time measurement is only useful for testing.
            foreach (IObjectProperty prop in _metaObject.Properties)
            {
                IBuildProperty buildProperty = prop as IBuildProperty;
                if (buildProperty != null)
                {
                    if (buildProperty.CompilerDefines != null)
                    {
                        if (buildProperty.CompilerDefines.Contains("VISUMANAGER_MEASURETIME"))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void CheckConstraints(List<VisuRegistrationObject> lstVisusToCheck, List<VisuRegistrationObject> lstAllUsedVisus, out IAvailableTargetConstraintsProvider2 provider, out VisualConstraintCheckerCache constraintCheckerCache)
        {
            Debug.Assert(lstVisusToCheck != null);
            provider = null;

            constraintCheckerCache = VisualObjectEventWatcher.GetVisualConstraintCheckerCache(_metaObject.ObjectGuid);
            // The cache is shared per manager GUID and must carry the current byte order,
            // application and project before any check.
            constraintCheckerCache.ByteOrder = ((VisualManagerViewSettings)_viewSettings).ByteOrderDevice;
            constraintCheckerCache.ApplicationGuid = this.ApplicationGuid;
            constraintCheckerCache.ProjectHandle = this._metaObject.ProjectHandle;

            if (this.TargetProperties is IVisualizationTargetProperties2)
            {
                provider = (IAvailableTargetConstraintsProvider2)((IVisualizationTargetProperties2)this.TargetProperties).AvailableTargetConstraints;
            }
            if (provider != null)
            {
                // General errors from an earlier run are cleared before new ones are added.
                constraintCheckerCache.ClearGeneralErrors();

                IVisualizationStyle activeStyle = null;
                if (this._ViewSettings.VisualizationStyle != null)
                {
                    activeStyle = Common.VisualStylesRepository.FindStyle(this._ViewSettings.VisualizationStyle);
                }
				constraintCheckerCache.SetActiveStyle(activeStyle);

				// The dictionary serves as a set, so a visualization referenced by several frames
				// is counted and checked once.
				Dictionary<ProjectObjectKey, object> alfVisualizationsToCheck = new Dictionary<ProjectObjectKey, object>();
				IEnumerable<IMetaObjectStub> alFrameVisusToCheck = lstVisusToCheck.ConvertAll<IMetaObjectStub>(
					delegate(VisuRegistrationObject vro)
				{
					return SystemInstances.ObjectMgr.GetMetaObjectStub(vro.ProjectHandle, vro.ObjectGuid);
				});
				foreach (VisuRegistrationObject vro in lstVisusToCheck)
				{
					alfVisualizationsToCheck[new ProjectObjectKey(vro.ProjectHandle, vro.ObjectGuid)] = null;
					lstAllUsedVisus.Add(vro);
				}

				VisualizationCollector visCollectFrameVisus = new VisualizationCollector(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid, alFrameVisusToCheck);
				foreach (IVisualObjectId voFrameReferenced in visCollectFrameVisus.AllFrameReferencedVisualizations)
				{
					alfVisualizationsToCheck[new ProjectObjectKey(voFrameReferenced.ProjectHandle, voFrameReferenced.VisualObject)] = null;
					lstAllUsedVisus.Add(new VisuRegistrationObject(voFrameReferenced, this.ApplicationGuid));
				}

				int maxAllowedVisuCalculation = provider.MaxNumOfVisualizations;
				// A limit of 0 or less means unlimited. With a limit of 50, the 51st distinct
				// visualization adds one fatal error.
				if (maxAllowedVisuCalculation > 0 && alfVisualizationsToCheck.Count > maxAllowedVisuCalculation)
				{
					constraintCheckerCache.AddError(new VisualError(VisualErrorSeverity.FatalError, Strings.MaxNumOfVisualizations_Error, 0, this.MessageGuidPragma,this._metaObject.ProjectHandle,this._metaObject.ObjectGuid));
				}

				foreach (ProjectObjectKey visualObject in alfVisualizationsToCheck.Keys)
				{
					IMetaObject metaVO = SystemInstances.ObjectMgr.GetObjectToRead(visualObject.ProjectHandle, visualObject.ObjectGuid);
					int maxAllowedElements = provider.MaxNumOfElementsPerVisualization;
					// The element limit follows the same rule: 0 or less disables the check.
					if (maxAllowedElements > 0)
					{
						int elementCount = ObsoleteUtilities.CalculateMaximalElementCountInObject((IVisualObject)metaVO.Object, metaVO.ProjectHandle, null, true);
						if (elementCount > maxAllowedElements)
						{
							string stError = string.Format(CultureInfo.CurrentCulture, Strings.MaxNumOfElements_Error, metaVO.Name);
							constraintCheckerCache.AddError(new VisualError(VisualErrorSeverity.FatalError, stError, 0, ((VisualObject)metaVO.Object).MessageGuidPragma, this._metaObject.ProjectHandle, this._metaObject.ObjectGuid));
						}
					}
                    if (metaVO != null && metaVO.Object is IVisualObject)
					{
						constraintCheckerCache.Check(metaVO, new IAvailableTargetProvider[] { provider });
                    }
				}
			}
		}

		private void TargetVisualizationInstantiation(List<VisuRegistrationObject> lstVisusToRegister)
		{
            VisualizationInstantiation visualizationInstantiation = new VisualizationInstantiation(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
			IVisualizationClientInstantiationInformation instantiationInformation = visualizationInstantiation.GetInstantiationInformation(_instantiationStorage);
            IMetaObjectStub targetVisuClient = FindFirstTargetClient();
            Debug.Assert(targetVisuClient != null);
			// The register objects use the parent GUID as application GUID.
			Guid applicationGuid = _metaObject.ParentObjectGuid;

			ICollection<IVisualObjectId> visualizationsInstantiated = instantiationInformation.GetActiveVisualizationsForClient(targetVisuClient.ProjectHandle, targetVisuClient.ObjectGuid);
			foreach (IVisualObjectId visualization in visualizationsInstantiated)
			{
				lstVisusToRegister.Add(new VisuRegistrationObject(visualization, applicationGuid));
			}

			IVisualizationClientInstantiationInformation2 instantiationInformation2 = instantiationInformation as IVisualizationClientInstantiationInformation2;
			if (instantiationInformation2.StandardInputDialogsReferenced(targetVisuClient.ProjectHandle, targetVisuClient.ObjectGuid))
			{
				IVisualManagerViewSettings8 viewSettings = this.ViewSettings as IVisualManagerViewSettings8;

				// user has not explicitly configured all three standard input dialogs, thus we will append all three of them
				string stInputWithLimitsDialog = string.IsNullOrEmpty(viewSettings.InputWithLimitsDialog) ? "VisuDialogs.TextinputWithLimits" : viewSettings.InputWithLimitsDialog;
				string stKeypadDialog = string.IsNullOrEmpty(viewSettings.KeypadDialog) ? "VisuDialogs.Keypad" : viewSettings.KeypadDialog;
				string stNumpadDialog = string.IsNullOrEmpty(viewSettings.NumpadDialog) ? "VisuDialogs.Numpad" : viewSettings.NumpadDialog;

				bool foundInput = false;
				bool foundKeypad = false;
				bool foundNumpad = false;
				foreach (VisuRegistrationObject vro in lstVisusToRegister)
				{
					// Only frame-referenced visualizations count as a present dialog.
					if (vro.Usage == VisualUsageType.FrameReferenced)
					{
						// darf DeviceVisu-Dialog-Referenz sein, muss aber nicht
						if (vro.PouName.Equals(stInputWithLimitsDialog + Common.VISU_FB_EXTENSION))
						{
							foundInput = true;
						}
						else if (vro.PouName.Equals(stKeypadDialog + Common.VISU_FB_EXTENSION))
						{
							foundKeypad = true;
						}
						else if (vro.PouName.Equals(stNumpadDialog + Common.VISU_FB_EXTENSION))
						{
							foundNumpad = true;
						}

						if (foundInput && foundKeypad && foundNumpad)
						{
							break;
						}
					}
				}

				// Slot 0 is the input-with-limits dialog, slot 1 the keypad and slot 2 the numpad.
				// A null slot means that dialog was found.
				_stWarningDialogs = new string[3];
				if (!foundInput)
				{
					// The per-instance dialog names are consumed and reset by WriteAfterInitPou
					// from V35_4, which then emits one warning per missing dialog.
					_bAddWarningDefaultDialogs = true;
					_stWarningDialogs[0] = stInputWithLimitsDialog;
				}
				if (!foundKeypad)
				{
					_bAddWarningDefaultDialogs = true;
					_stWarningDialogs[1] = stKeypadDialog;
				}
				if (!foundNumpad)
				{
					_bAddWarningDefaultDialogs = true;
					_stWarningDialogs[2] = stNumpadDialog;
				}
			}

			// The list is sorted by POU name, case-insensitively, so the registration code does
			// not depend on the order in which clients report their visualizations.
			lstVisusToRegister.Sort(delegate(VisuRegistrationObject vro1, VisuRegistrationObject vro2)
				{ return String.Compare(vro1.PouName, vro2.PouName, true); });
		}
		
		private IMetaObjectStub FindFirstTargetClient()
		{
			foreach (Guid subObjectGuid in this._metaObject.SubObjectGuids)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, subObjectGuid);
				// Returns the first sub-object client that needs a downloaded visualization, or
				// null if there is none.
				if (typeof(IVisualizationClientObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					IVisualizationClientObject visualizationClientObject = (IVisualizationClientObject)SystemInstances.ObjectMgr.GetObjectToRead(metaObjectStub.ProjectHandle, metaObjectStub.ObjectGuid).Object;
					if (visualizationClientObject.RequiresDownloadedVisualization)
					{
						return metaObjectStub;
					}
				}
			}
			return null;
		}

		private void CompatibilityInstantiation(List<VisuRegistrationObject> lVisusToRegister)
		{
			Guid guidApplication = ApplicationGuid;
			VisualizationCollector collector = new VisualizationCollector(_metaObject.ProjectHandle, guidApplication, true);
			VisualizationReference[] refs = collector.UninstantiatedPoolOrLibVisualizations;
			foreach (VisualizationReference vr in refs)
			{
				Debug.Assert(!vr.DirectlyReferenced);
				Debug.Assert(!vr.ReferencedByInstance);
				lVisusToRegister.Add(new VisuRegistrationObject(vr, guidApplication));
			}
		}

		private void IntegratedVisuInstantiation(List<VisuRegistrationObject> lVisusToRegister)
		{
			Debug.Assert(lVisusToRegister != null);

			Guid guidApplication = ApplicationGuid;
			VisualizationCollector collector = new VisualizationCollector(_metaObject.ProjectHandle, ApplicationGuid, true);

			foreach (IVisualObjectId voToInstantiate in collector.VisualizationsToInstantiate)
			{
				lVisusToRegister.Add(new VisuRegistrationObject(voToInstantiate, guidApplication));
			}
			foreach (IVisualObjectId voDialogToInstantiate in collector.DialogsToInstantiate)
			{
				lVisusToRegister.Add(new VisuRegistrationObject(voDialogToInstantiate, guidApplication));
			}
		}

		#region helper for referenced libraries

		/// <summary>
		/// callback
		/// </summary>
		private ILibManObject GetAppLibManIf(int nProjectHandle, Guid gdApp)
		{
			IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApp);
			foreach (System.Guid guid in app.SubObjectGuids)
			{
				// find libman subobject
				IMetaObjectStub so = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				// Returns the first library manager found directly under the application.
				if (typeof(ILibManObject).IsAssignableFrom(so.ObjectType))
				{
                    return (ILibManObject)(SystemInstances.ObjectMgr.GetObjectToRead(so.ProjectHandle, guid).Object);
				}
			}
			return null;
		}

		/// <summary>
		/// callback
		/// </summary>
		private ILibManObject GetPoolLibManIf(int nProjectHandle)
		{
			foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				IMetaObjectStub pool = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
				// The pool library manager is the first one at project root.
				if ((pool.ParentObjectGuid == System.Guid.Empty) && typeof(ILibManObject).IsAssignableFrom(pool.ObjectType))
				{
					return (ILibManObject)(SystemInstances.ObjectMgr.GetObjectToRead(pool.ProjectHandle, gdObj).Object);
				}

			}
			return null;
		}

		/// <summary>
		/// Extracts all Managed Libraries from LibMans-Object
		/// </summary>
		/// <param name="lmo">LibManObject</param>
		/// <returns>List of ManagedLib-TreeNodes</returns>
		private ICollection<IManagedLibManItem> GetAllManagedLibraries(ILibManObject lmo)
		{
			List<IManagedLibManItem> allLibs = new List<IManagedLibManItem>();
			// find all libraries in libmanobject
			foreach (ILibManItem obj in lmo.GetAllLibraries(true))
			{
				IManagedLibManItem managedLib = obj as IManagedLibManItem;
				if (managedLib != null && managedLib.ManagedLibrary != null)
				{
					allLibs.Add(managedLib);
				}
			}
			return allLibs;
		}

		/// <summary>
		/// returns the list of the libraries referenced in the LibraryManagers.
		/// </summary>
		private Dictionary<string, object> GetReferencedLibraries(int nProjectHandle, Guid gdApp)
		{
			// gets all referenced libraries

			Dictionary<string, object> alsReferencedLibs = new Dictionary<string, object>();

			// get pool libman if (global libs from library manager view)
			ILibManObject poolLibman = GetPoolLibManIf(nProjectHandle);
			// get app libman if (local libs from library manager view)
			ILibManObject appLibman = GetAppLibManIf(nProjectHandle, gdApp);

			if (poolLibman != null)
			{
				// get all managedlibs of poolView
				ICollection<IManagedLibManItem> allManagedLibs = GetAllManagedLibraries(poolLibman);
				foreach (IManagedLibManItem item in allManagedLibs)
				{
					// Keys are lowercased display names and values are always null, so only
					// membership matters. Global and application libraries are merged.
					alsReferencedLibs[item.ManagedLibrary.DisplayName.ToLowerInvariant()] = null;
				}
			}

			if (appLibman != null)
			{
				// get all managedlibs of appView
				ICollection<IManagedLibManItem> allManagedLibs = GetAllManagedLibraries(appLibman);

				foreach (IManagedLibManItem item in allManagedLibs)
				{
					alsReferencedLibs[item.ManagedLibrary.DisplayName.ToLowerInvariant()] = null;
				}
			}
			return alsReferencedLibs;
		}
		#endregion helper for referenced libraries

		/// <summary>
		/// Findet das Gerät, in dessen Kommunikationseinstellungen die Komponente hängt.
		/// </summary>
		internal IMetaObjectStub GetOwningDevice()
		{
            // The owning device is searched in the primary project.
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			return Utilities.GetParentDeviceObjectStub(nProjectHandle, this._metaObject.ObjectGuid);
		}

		/// <summary>
		/// Returns whether the given meta object is a textlist that is not marked as DOWNLOAD_FORBIDDEN
		/// </summary>
		/// <param name="mos">textlist</param>
		private bool IsInstantiatableTextList(IMetaObjectStub mos)
		{
			if (typeof(ITextListObject).IsAssignableFrom(mos.ObjectType))
			{
				ITextListObjectProperty tloProperty = mos.GetProperty(Guids.TextListObjectProperty) as ITextListObjectProperty;
				// A text list without the property counts as downloadable. Otherwise the
				// DownloadForVisu flag decides.
				return (tloProperty == null) ? true : tloProperty.DownloadForVisu;
			}
			return false;
		}

		/// <summary>
		/// Collects all image pools plus all text lists used in this project.
		/// </summary>
		internal IEnumerable<IMetaObjectStub> GetAllImagePoolsAndTextLists()
		{
			List<IMetaObjectStub> alMetaObjects = new List<IMetaObjectStub>();

			// Pools des aktuellen Projekts kommen sowieso immer, brauchen auf Namespaces nicht geachtet werden
			IObjectManager om = SystemInstances.ObjectMgr;
			foreach (Guid subObjectGuid in om.GetAllObjects(this._metaObject.ProjectHandle))
			{
				IMetaObjectStub mos = om.GetMetaObjectStub(this._metaObject.ProjectHandle, subObjectGuid);
				// Pools and text lists are taken from the project root or directly under this
				// application. Objects under other applications are skipped.
				if (mos.ParentObjectGuid == Guid.Empty || mos.ParentObjectGuid == ApplicationGuid)
				{
					if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType) || IsInstantiatableTextList(mos))
					{
						alMetaObjects.Add(mos);
					}
				}
				else if (IsInstantiatableTextList(mos))
				{
					IMetaObjectStub mosParent = om.GetMetaObjectStub(this._metaObject.ProjectHandle, mos.ParentObjectGuid);
					if (typeof(IAlarmConfigurationObject).IsAssignableFrom(mosParent.ObjectType)
						&& mosParent.ParentObjectGuid == ApplicationGuid)
					{
						alMetaObjects.Add(mos);
					}
				}
			}

			// hier wird die Libraries-Projekte durchiteriert, damit die benötigten Typen bekannt werden
			IProject[] referencedLibraryProjects = null;
			Dictionary<string, object> referencedLibrariesIndex = null;
		
            // must use this if we compile against older libs, do not know the old language version number for the lib dependencies
            // but anyway this should work
            if (CompilerVersions.GE_V33_2_0)
            {
                // need to use this to prevent no module found in project
                ReferencedLibrariesHelper referencesHelper = new ReferencedLibrariesHelper();
                referencesHelper.Initialize(_metaObject.ProjectHandle, ApplicationGuid);
                referencedLibraryProjects = referencesHelper.AllLibraryProjects;
            }
            else
            {
                referencedLibrariesIndex = GetReferencedLibraries(_metaObject.ProjectHandle, ApplicationGuid);
                referencedLibraryProjects = SystemInstances.Engine.Projects.Projects;
            }

			foreach (IProject libraryProject in referencedLibraryProjects)
			{
				bool useLibraryObject = true;
				if (referencedLibrariesIndex != null)
				{
					 // Project ids are lowercased to match the keys built by
					 // GetReferencedLibraries, which lowercases display names.
					 useLibraryObject = referencedLibrariesIndex.ContainsKey(libraryProject.Id.ToLowerInvariant());
				}

				if (useLibraryObject)
				{
					Guid[] alObjects = SystemInstances.ObjectMgr.GetAllObjects(libraryProject.Handle);
					List<IMetaObjectStub> alpoolObjects = new List<IMetaObjectStub>();
					foreach (Guid subLibObjectGuid in alObjects)
					{
						IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(libraryProject.Handle, subLibObjectGuid);
						if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType) || IsInstantiatableTextList(mos))
						{
							alpoolObjects.Add(mos);
						}
					}
                    // Sorting makes VisualTemplates compile more robust
					if (CompilerVersions.GE_V34)
					{
						// Sorting by GUID string gives pool objects a fixed order, independent of
						// how the object manager enumerates them.
						alpoolObjects.Sort(delegate(IMetaObjectStub mos1, IMetaObjectStub mos2) { return string.Compare(mos1.ObjectGuid.ToString(), mos2.ObjectGuid.ToString()); });
					}
					alMetaObjects.AddRange(alpoolObjects);
				}
			}

			return alMetaObjects;
		}

		/// <summary>
		/// add image pools / text lists to inst decl block
		/// either "returns" declarations to be added in declDest (declDest != null)
		/// or fills given lists (declDest == null, alTypes != null, initCodes != null, exitCodes != null)
		/// in case bBeforCompile is false, parameters initCodes, exitCodes are ignored/unused
		/// </summary>
		private void InstantiateImagePoolsAndTextlists(DeclarationHelper declDest, List<string> alTypes, List<string> initCodes, List<string> exitCodes
																, bool bBeforCompile, VisualConstraintCheckerCache cache, IAvailableTargetConstraintsProvider2 provider)
		{
			InstantiationHelperTable alObjects2Instantiate = new InstantiationHelperTable();

			// The array always has one slot. It holds the provider only when a cache is present,
			// which is also the only case in which it is used.
			IAvailableTargetProvider[] alProvider = new IAvailableTargetProvider[1];
			if (cache != null && provider != null)
			{
				alProvider[0] = provider;
			}

			bool bForIntegratedVisu;
			if (CompilerVersions.GE_V341)
			{
				bForIntegratedVisu = VisualModeUtilities.IsVisualizationUsedInInternalMode(this._metaObject);
			}
			else
			{
				bForIntegratedVisu = _ViewSettings.InternalVisualization;
			}

			Guid guidAppWeAreIn = this.ApplicationGuid;
			// In a library project the application GUID is cleared, so the namespace of pools and
			// text lists is looked up without an application and the prefix stays.
			if(CompilerVersions.GE_V35_1 && SystemInstances.Engine.Projects.PrimaryProject != null && this._metaObject.ProjectHandle!=SystemInstances.Engine.Projects.PrimaryProject.Handle)
			{
				// we are in library project, do not remove namespace prefix
				guidAppWeAreIn=Guid.Empty;
			}

			foreach (IMetaObjectStub mos in GetAllImagePoolsAndTextLists())
			{
				if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType))
				{
					if (IsRelevantImagePool(mos))
					{
						if (cache != null && provider != null)
						{
							IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
							cache.Check(mo, alProvider);
						}
						// In integrated mode image pools are still constraint-checked but not
						// instantiated. Text lists are added in both modes.
						if (!bForIntegratedVisu)
						{
							alObjects2Instantiate.Add(guidAppWeAreIn, mos, true, this._ViewSettings);
						}
					}
				}
				if (typeof(ITextListObject).IsAssignableFrom(mos.ObjectType))
				{
					alObjects2Instantiate.Add(guidAppWeAreIn, mos, false, this._ViewSettings);
				}
			}

            foreach (InstantiationObject imagePool in alObjects2Instantiate.ImagePoolsToInstantiate)
            {
                // In declaration mode only image pools are declared. Text lists reach the output
                // only through the type, init and exit lists of the before-compile path.
                if (declDest != null)
                {
                    declDest.AddVariable(Operator.Declaration, imagePool.TypeForDeclaration, string.Format(CultureInfo.InvariantCulture, "g__{0}", imagePool.DecoratedName));
                }
                else if (alTypes != null)
                {
                    alTypes.Add(imagePool.TypeForDeclaration);
                }
            }
            // Text list types, init code and exit code are appended together, so the three lists
            // stay index-aligned for the registration code generator.
            if (bBeforCompile && alTypes != null && initCodes != null && exitCodes != null)
            {
                foreach (InstantiationObject textlist in alObjects2Instantiate.TextListsToInstantiate)
                {
                    alTypes.Add(textlist.TypeForDeclaration);
                    initCodes.Add(textlist.InitCode);
                    exitCodes.Add(textlist.ExitCode);
                }
            }
		}

		private bool IsRelevantImagePool(IMetaObjectStub mos)
		{
            // Pools from other projects are filtered from V35_1 on and in the range from V34_5 up
            // to V35. Elsewhere every pool counts as relevant.
            if (! CompilerVersions.LT_V35_1
	            || (CompilerVersions.GE_V34_5 && ! CompilerVersions.GE_V35))
			{
				if (mos.ProjectHandle != _metaObject.ProjectHandle)
				{
					// only visu dialogs may be referenced, and even those text lists are not downloaded to the target
					return (mos.Name != "__VisualizationStyle");
				}
			}
			return true;
		}


		private void WriteCallCountVisuelementsPOU(XmlWriter writer, string stName, Guid gdPou, ILibraryIdentifiers idents)
		{
			Debug.Assert(writer != null && gdPou != Guid.Empty && stName != null);

			// The program gets a fixed online change slot of its own, apart from the after-init
			// program's.
			writer.WriteStartElement("pou");								// <pou
			writer.WriteAttributeString("id", gdPou.ToString());			// id=
			writer.WriteAttributeString("name", stName);					// name=
			writer.WriteAttributeString("online_change_slot", "60000");	// online_change_slot=

			string stInterface = string.Format(CultureInfo.InvariantCulture, "\r\n{{implicit on}}\r\nPROGRAM {0}\r\nVAR\r\nEND_VAR\r\n", stName);
            writer.WriteElementString("interface", stInterface);

			// The element count function is called only when the library defines the version
			// variable, so older libraries still compile.
			string stBody = string.Format(CultureInfo.InvariantCulture, "\r\n{{IF defined(variable:{1})}}\r\n\t{0}();\r\n{{END_IF}}\r\n",
				idents.Visu_FctDeriveMaximalElementCountInAllVisus, idents.VersionIdentifiers.VisuElemBase_3_1_2_0);

			writer.WriteElementString("body", stBody);

			writer.WriteEndElement();
		}


		private void WriteAfterInitPou(XmlWriter writer, string stName, Guid gdPou, ClientsCollection clients, ILibraryIdentifiers idents)
		{
			Debug.Assert(writer != null, "writer != null");
			Debug.Assert(gdPou != Guid.Empty, "gdPou != Guid.Empty");
			Debug.Assert(stName != null, "stName != null");
			Debug.Assert(clients != null, "clients != null");
			Debug.Assert(idents != null, "idents != null");

            writer.WriteStartElement("pou");								// <pou
			writer.WriteAttributeString("id", gdPou.ToString());			// id=
			writer.WriteAttributeString("name", stName);					// name=
			writer.WriteAttributeString("online_change_slot", "61000");	// online_change_slot=

            // The program is hidden and runs after global initialisation, so the settings and pool
            // instances exist when it executes.
            string stInterface = string.Format(CultureInfo.InvariantCulture, "\r\n{{attribute 'hide'}}\r\n{{attribute 'call_after_global_init_slot':='500'}}\r\n{{implicit on}}\r\nPROGRAM {0}\r\nVAR\r\nEND_VAR\r\n", stName);
            writer.WriteElementString("interface", stInterface);

			StringBuilder filesCode = new StringBuilder(300);

            if (CompilerVersions.GE_V32_1_1)
			{
				filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture,
					"\r\n{{IF defined(variable:g_DataServer) AND defined(variable:{0}.OptionalDataServer)}}\r\n\t{0}.OptionalDataServer := g_DataServer;\r\n{{END_IF}}", idents.Visu_OtherComponents));
			}

			// we cannot give error message when CmpVisuHandler is not found, because it is located in a library which may or may not be included
			if (CompilerVersions.GE_V33 && CompilerVersions.LT_V35)
			{
				filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture,
					"\r\n{{IF defined(pou:VishSetClientData)}}\r\n\t{{warning '{0}' show_compile}}\r\n{{END_IF}}", Strings.DoNotIncludeCmpVisuHandler));
			}

			if (CompilerVersions.GE_V34_2)
			{
				filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture,
					"\r\n{{IF NOT defined(variable:{0})}}\r\n\t{{error '{1}' show_compile}}\r\n{{END_IF}}", idents.VersionIdentifiers.VisuElemBase_3_4_2_0, Strings.VisuProfileTooOldOrCompilerTooNew));
			}

			if (CompilerVersions.GE_V34_4 && this._ViewSettings.VisualizationStyle != null)
			{
				VisualSourcePosition position = new VisualSourcePosition();
				position.IsVisuManagerGeneralPosition = true;
				position.VisuManagerGeneralPosition = 1;
				filesCode.AppendLine(position.PositionPragma);
				filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture,
					"{{IF NOT defined(variable:{0})}}\r\n\t{{error '{1}' show_compile}}\r\n{{END_IF}}", idents.VersionIdentifiers.VisuElemBase_3_4_4_0, Strings.VisualStylesNotSupportedByLibs));

			}

			if (CompilerVersions.GE_V35)
			{
				foreach (WebVisuClientInfo webClientInfo in clients.GetWebVisus())
				{
					// Start visualization errors are checked only for web clients that are not
					// client web visualizations. Each error is attributed to that client.
					if (!webClientInfo.ClientWebVisu)
					{
						filesCode.AppendLine(VisuStartVisuHelper.GenerateLanguageModelForErrorMessages(webClientInfo.StartVisu, Utilities.GetMessageGuidPragma(webClientInfo.ClientObjectGuid), idents, this._metaObject.ProjectHandle, ApplicationGuid));
					}
				}
			}

            if(CompilerVersions.GE_V35_4)
            {
				filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture,
					"\r\n{{IF NOT defined(variable:{0})}}\r\n\t{{error '{1}' show_compile}}\r\n{{END_IF}}", idents.VersionIdentifiers.VisuElemBase_3_5_4_0, Strings.VisuProfileTooOldOrCompilerTooNew));
            }

			if (this._stWarningDialogs != null && CompilerVersions.GE_V35_4)
			{
				// The flag and the dialog names are reset, so the warnings appear in one build only.
				_bAddWarningDefaultDialogs = false;

				if (this._stWarningDialogs != null)
				{
					for (int n = 0; n < 3;++n)
					{
						if (this._stWarningDialogs[n] != null)
						{
							string stWarningMessage = string.Format(CultureInfo.InvariantCulture, Strings.Warning_MissingDialog, this._stWarningDialogs[n]);
							filesCode.AppendLine(string.Format(CultureInfo.InvariantCulture, 
								"{{warning '{0}' show_compile}}", stWarningMessage));
						}
					}
					this._stWarningDialogs = null;
				}
			}

			writer.WriteElementString("body", filesCode.ToString());
			writer.WriteEndElement();
		}

		#endregion IBuildable Members

		#endregion members for simple generation methods

		#region IObjectMerger Members

		/// <summary>
		/// see <see cref="IMergeableObject.CreateMerger"/>
		/// </summary>
		public IObjectMerger CreateMerger(IObject obj)
		{
			// Mergers exist only between visual manager objects; any other object yields null.
			if ((obj != null) && (obj is VisualManagerObject))
			{
				return new VisualManagerMerger();
			}
			else
			{
				return null;
			}
		}
		#endregion

		#region IFindReplace Members

		/// <summary>
		/// see <see cref="IFindReplace.GetSearchableTextBlocks"/>
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Only hotkeys take part in find and replace.
			IFindReplace ifr = this._hotkeys as IFindReplace;
			if (ifr != null)
			{
				return ifr.GetSearchableTextBlocks();
			}
			return new SearchableTextBlock[0];
		}

		/// <summary>
		/// see <see cref="IFindReplace.Replace"/>
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			VisualSourcePosition vsp = new VisualSourcePosition(nPosition);
			if (vsp.HotkeyPosition)
			{
				IFindReplace ifr = this._hotkeys as IFindReplace;
				if (ifr != null)
				{
					ifr.Replace(nPosition, nLength, stReplacement);
				}
			}
		}
		#endregion

		#region instantiation storage and user management

		/// <summary>
		/// The storage of the visualization client instantiation settings.
		/// </summary>
		public IVisualizationClientInstantiationStorage VisualizationInstantiationStorage
		{
			get
			{
				return _instantiationStorage;
			}
		}

		/// <summary>
		/// Creates the storage of the visualization client instantiation settings if it does not exist yet.
		/// </summary>
		public IVisualizationClientInstantiationStorage CreateVisualizationInstantiationStorage()
		{
			if (_instantiationStorage == null)
			{
				long startPosition, endPosition;
				// Instantiation positions get a range of their own, distinct from the hotkey
				// range.
				VisualSourcePosition.GetVisuInstantiationRange(out startPosition, out endPosition);
				_instantiationStorage = new VisualizationInstantiationStorage(startPosition, endPosition, this);
			}
			return _instantiationStorage;
		}

		/// <summary>
		/// Creates the visualization files in the given path.
		/// </summary>
		public bool CreateVisualizationFiles(string stPath, bool bWithSubDirectory)
		{
			using (VisuDownload download = new VisuDownload(this))
			{
				return download.CreateVisualizationFiles(stPath, bWithSubDirectory);
			}
		}

		/// <summary>
		/// The visualization user management.
		/// </summary>
		public IVisuUserManagement VisuUserMgmt
		{
			get
			{
				return _VisuUserMgmt;
			}
			set
			{
				_VisuUserMgmt = value;
			}
		}

		/// <summary>
		/// Creates the visualization user management if it does not exist yet.
		/// </summary>
		public IVisuUserManagement CreateVisuUserManagement()
		{
			if (_VisuUserMgmt == null)
			{
				_VisuUserMgmt = new VisuUserManagement();
			}
			return _VisuUserMgmt;
		}

		/// <summary>
		/// Removes the visualization user management.
		/// </summary>
		public void RemoveVisuUserManagement()
		{
			// Setting null means no user management. Generation then declares no user management
			// variables.
			_VisuUserMgmt = null;
		}

		/// <summary>
		/// Whether the local user management is used.
		/// </summary>
		public bool UseLocalUserMgmt
		{
			get
			{
				return _bUseLocalUserMgmt;
			}
			set
			{
				_bUseLocalUserMgmt = value;
			}
		}

		/// <summary>
		/// Whether the user management is used in the plc.
		/// </summary>
		public bool UseUserMgmtInPlc
		{
			get
			{
				return _bUseUserMgmtInPlc;
			}
			set
			{
				_bUseUserMgmtInPlc = value;
			}
		}

		/// <summary>
		/// Path to the remote user management (device.application).
		/// </summary>
		public string RemoteUserMgmtPath
		{
			get
			{
				return _stRemoteUserMgmtPath;
			}
			set
			{
				_stRemoteUserMgmtPath = value;
			}
		}

		/// <summary>
		/// Inserts the given visualization user management.
		/// </summary>
		public void InsertVisuUserManagement(IVisuUserManagement insertUserMgmt)
		{
			_VisuUserMgmt = insertUserMgmt;
		}

		#endregion instantiation storage and user management

		#region instantiation helpers

		/// <summary>
		/// Table of image pools and text lists to instantiate, unique by name.
		/// </summary>
		private class InstantiationHelperTable
		{
			private IDictionary<string, InstantiationObject> _table;

			internal InstantiationHelperTable()
			{
				if (CompilerVersions.GE_V35_1)
				{
					// From V35_1 a sorted table makes the declaration order follow the name, so
					// repeated builds produce the same output. Before that, the order is whatever
					// the dictionary yields.
					_table = new SortedDictionary<string, InstantiationObject>(StringComparer.OrdinalIgnoreCase);
					return;
				}
				_table = new Dictionary<string, InstantiationObject>(StringComparer.OrdinalIgnoreCase);
			}

			public void Add(Guid appGuid, IMetaObjectStub mos, bool bImagePool, VisualManagerViewSettings viewSettings)
			{
				InstantiationObject newObject = new InstantiationObject(appGuid, mos, string.Empty, bImagePool, viewSettings);
				// Names compare case-insensitively. The first entry under a name is kept, except
				// that an object with a parent replaces one at project root. For example, an
				// application pool "Images" wins over a global "Images".
				if (_table.ContainsKey(newObject.Name))
				{
					InstantiationObject existingObject = _table[newObject.Name];
					if (existingObject.MetaObjectStub.ParentObjectGuid == Guid.Empty && mos.ParentObjectGuid != Guid.Empty)
					{
						_table[newObject.Name] = newObject;
					}
				}
				else
				{
					_table.Add(newObject.Name, newObject);
				}
			}

			internal IEnumerable<InstantiationObject> ImagePoolsToInstantiate
			{
				get
				{
					foreach (InstantiationObject obj in _table.Values)
					{
						if (obj.ImagePool)
						{
							yield return obj;
						}
					}
				}
			}

			internal IEnumerable<InstantiationObject> TextListsToInstantiate
			{
				get
				{
					foreach (InstantiationObject obj in _table.Values)
					{
						if (!obj.ImagePool)
						{
							yield return obj;
						}
					}
				}
			}
		}

		/// <summary>
		/// An image pool or text list to instantiate.
		/// </summary>
		private class InstantiationObject
		{
			protected const string DYNTEXT_REGISTER_FUNCTION = "DynamicTextRegisterFile";
			protected const string DYNTEXT_UNREGISTER_FUNCTION = "DynamicTextUnRegisterFile";
			protected const string BMPPOOL_REGISTER_FUNCTION = "BmpPoolRegister";
			protected const string BMPPOOL_UNREGISTER_FUNCTION = "BmpPoolUnRegister";

			private IMetaObjectStub _mos;
			private string _stNamespace;
			private bool _bImagePool;
			private VisualManagerViewSettings _viewSettings;

			public InstantiationObject(Guid appGuid, IMetaObjectStub mos, string stNamespace, bool bImagePool, VisualManagerViewSettings viewSettings)
			{
				if (mos == null)
				{
					throw new ArgumentNullException("mos");
				}
				if (stNamespace == null)
				{
					throw new ArgumentNullException("stNamespace");
				}
				if (viewSettings == null)
				{
					throw new ArgumentNullException("viewSettings");
				}
				_mos = mos;
				_stNamespace = stNamespace;
				if (string.IsNullOrEmpty(stNamespace))
				{
					// The empty namespace passed in always triggers this lookup.
					_stNamespace = ProjectHandleToNamespaceMapping.Singleton.GetProjectNamespace(mos.ProjectHandle, appGuid);
				}
				// A missing namespace is normalised to empty. TypeForDeclaration calls Trim on it,
				// and Name tests it for emptiness.
				if (string.IsNullOrEmpty(_stNamespace))
				{
					_stNamespace = string.Empty;
				}
				_bImagePool = bImagePool;
				_viewSettings = viewSettings;
			}

			public string Name
			{
				get
				{
					if (CompilerVersions.GE_V341)
					{
						if (!string.IsNullOrEmpty(_stNamespace))
						{
							// From V341 the key includes the namespace, so equally named pools
							// from different libraries stay separate entries. Earlier compilers
							// key by the bare name.
							return _stNamespace + "." + _mos.Name;
						}
						return _mos.Name;
					}
					return _mos.Name;
				}
			}

			public bool ImagePool
			{
				get
				{
					return _bImagePool;
				}
			}

			public IMetaObjectStub MetaObjectStub
			{
				get
				{
					return _mos;
				}
			}

			public string Namespace
			{
				get
				{
					return _stNamespace;
				}
			}

			public string DecoratedName
			{
				get
				{
					// Dots are not allowed in the variable name, so they become underscores.
					// "Lib.Images" is declared as "g__Lib_Images".
					return TypeForDeclaration.Replace('.', '_');
				}
			}

			public string TypeForDeclaration
			{
				get
				{
					if (_stNamespace.Trim().Length > 0)
					{
						return _stNamespace + "." + _mos.Name;
					}
					// A root-level global image pool without a namespace gets the "__POOL_" prefix
					// from V34 on. For example, pool "Icons" is typed as "__POOL_Icons".
					if (CompilerVersions.GE_V34 && _mos.ParentObjectGuid == Guid.Empty && typeof(IGlobalImagePoolObject).IsAssignableFrom(_mos.ObjectType))
					{
						return "__POOL_" + _mos.Name;
					}
					return _mos.Name;
				}
			}

			public string InitCode
			{
				get
				{
					if (typeof(ITextListObject).IsAssignableFrom(_mos.ObjectType))
					{
						return CreateTextListBody(true);
					}
					return string.Empty;
				}
			}

			public string ExitCode
			{
				get
				{
					if (typeof(ITextListObject).IsAssignableFrom(_mos.ObjectType))
					{
						return CreateTextListBody(false);
					}
					return string.Empty;
				}
			}

			private string CreateTextListBody(bool bRegister)
			{
				if (CompilerVersions.GE_V33_0_20)
				{
					StringWriter sw = new StringWriter();
					string stTextListPath, stTextListPathRelative;
					DetermineTextListPaths(out stTextListPath, out stTextListPathRelative);
					sw.WriteLine("{implicit on}");
					if (bRegister)
					{
						sw.WriteLine("{{IF defined(variable:Visu__VisualManager__GVL__0.g_bTransferFilesToPlc)}}\r\n\t{0}('{1}');\r\n{{ELSE}}\r\n\t{0}('{2}');\r\n{{END_IF}}\r\n", DYNTEXT_REGISTER_FUNCTION, stTextListPathRelative, stTextListPath);
					}
					else
					{
						sw.WriteLine("{{IF defined(variable:Visu__VisualManager__GVL__0.g_bTransferFilesToPlc)}}\r\n\t{0}('{1}');\r\n{{ELSE}}\r\n\t{0}('{2}');\r\n{{END_IF}}\r\n", DYNTEXT_UNREGISTER_FUNCTION, stTextListPathRelative, stTextListPath);
					}
					sw.WriteLine("{implicit off}");
					return sw.ToString();
				}
				return CreateTextListBodyOld(bRegister);
			}

			private string CreateTextListBodyOld(bool bRegister)
			{
				StringWriter sw = new StringWriter();
				string stFileName = string.Format("{0}.txt", _mos.Name);
				bool bInternalVisualization = _viewSettings.InternalVisualization;
				// The full global path is used unless the option for files without path is on and
				// the visualization is not internal.
				if (!VisualOptionsWatcher.Singleton.TextListFilesWithoutPath || bInternalVisualization)
				{
					stFileName = Utilities.GetGlobalTextListFilePath(stFileName, true, true);
				}
				else
				{
					// This yields "visu/<name>.txt" lowercased; text list "Alarms" becomes
					// "visu/alarms.txt". The full global path is used instead when the option is
					// off or the visualization is internal.
					stFileName = Path.Combine(DEFAULT_VISU_DIR, Path.GetFileName(stFileName)).Replace("\\", "/").ToLowerInvariant();
				}
				if (bRegister)
				{
					sw.WriteLine("{0}('{1}');", DYNTEXT_REGISTER_FUNCTION, stFileName);
				}
				else
				{
					sw.WriteLine("{0}('{1}');", DYNTEXT_UNREGISTER_FUNCTION, stFileName);
				}
				return sw.ToString();
			}

			private void DetermineTextListPaths(out string stTextListPath, out string stTextListPathRelative)
			{
				// A namespace-qualified file name is used only from V35 on. Older compilers always
				// use "<name>.txt".
				if (string.IsNullOrEmpty(_stNamespace) || CompilerVersions.LT_V35)
				{
					stTextListPath = string.Format("{0}.txt", _mos.Name);
					if (LanguageModelUtilities.NoPoolObjects && _mos.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
					{
						Guid guidApplication = Utilities.GetApplicationGuid(SystemInstances.ObjectMgr.GetMetaObjectStub(_mos.ProjectHandle, _mos.ObjectGuid));
						if (guidApplication != Guid.Empty)
						{
							IMetaObjectStub application = SystemInstances.ObjectMgr.GetMetaObjectStub(_mos.ProjectHandle, guidApplication);
							// With NoPoolObjects, a text list of the primary project is prefixed
							// with its application name, for example "App.Alarms.txt", so lists of
							// different applications do not share a file.
							stTextListPath = string.Format("{0}.{1}.txt", application.Name, _mos.Name);
						}
					}
				}
				else
				{
					stTextListPath = string.Format("{0}.{1}.txt", _stNamespace, _mos.Name);
				}
				stTextListPath = Utilities.GetGlobalTextListFilePath(stTextListPath, true, true);
				// The relative path keeps only the file name under the "visu" directory,
				// lowercased with forward slashes. For example "Lib.Texts.txt" becomes
				// "visu/lib.texts.txt".
				stTextListPathRelative = Path.Combine(DEFAULT_VISU_DIR, Path.GetFileName(stTextListPath)).Replace("\\", "/").ToLowerInvariant();
				if (CompilerVersions.V33_1_40_ACTIVE)
				{
					// Both paths are masked for IEC string literals only when V33_1_40 is active.
					stTextListPathRelative = Utilities.MaskIecEscapeCharacters(stTextListPathRelative);
					stTextListPath = Utilities.MaskIecEscapeCharacters(stTextListPath);
				}
			}
		}

		#endregion instantiation helpers
    }
}
