/*
 * Defines a web visualization object that sits under a visual manager, the persisted view settings
 * it owns, a factory that creates it, static checks on the parent device, and a library
 * placeholder resolver. Most decisions come from a VisualizationTargetsettings built from the
 * parent's meta object or device identification, and a fresh one is built on each query. The
 * factory creates the object through the component manager; once it has been added to a project,
 * ObjectCreated checks it out and writes the parent's start visualization and the target's default
 * update rate into its settings. The resolver resolves only "CmpTargetVisu": it forwards to a
 * device resolver component and returns an empty string when the target does not support target
 * visualization.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Resolution mechanism for the library placeholder "CmpTargetVisu".
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{26CB9457-8EDB-4537-8BD2-170C3DE77D60}")]
	public class VisuLibraryResolver : ILibraryPlaceholderResolution3
	{
		#region ILibraryPlaceholderResolution Members

		/// <summary>
		/// All three out values are set before anything else, so they are defined on every return
		/// path. A null return means no device resolver was obtained or the name is not
		/// "CmpTargetVisu". Otherwise the device result goes through CheckResolution, which can
		/// overwrite stResolutionInfo.
		/// </summary>
		public string ResolvePlaceholder(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings tarset, Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected)
		{
			stResolutionInfo = string.Empty;
			stDefaultNamespace = string.Empty;
			bHasBeenRedirected = false;

			// Null both when creating the component fails and when it only implements the base
			// interface, so a resolver lacking version 3 makes this overload return null.
			ILibraryPlaceholderResolution3 resolver = GetDeviceResolver3();

			if(resolver == null)
			{
				return null;
			}

			if(stPlaceholderName == "CmpTargetVisu")
			{
				string stResolution = resolver.ResolvePlaceholder(tarset, appObjectGuid, stPlaceholderName, stDefaultLibrary, bConsiderRedirection,
					out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected);

				// The device resolver's own outs are kept unless CheckResolution replaces
				// stResolutionInfo with the unsupported-target message.
				return CheckResolution(tarset, stResolution, ref stResolutionInfo);
			}
			else
				return null;
		}

		/// <summary>
		/// Lists the same single name that both ResolvePlaceholder overloads compare against.
		/// </summary>
		public string[] GetPlaceholderNames(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings tarset)
		{
			return new string[] { "CmpTargetVisu" };
		}

		/// <summary>
		/// Follows the same path as the version 3 overload but uses the base interface, which has
		/// no redirection or resolution info outputs.
		/// </summary>
		public string ResolvePlaceholder(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			stDefaultNamespace = string.Empty;

			ILibraryPlaceholderResolution resolver = GetDeviceResolver();

			if (resolver == null)
			{
				return null;
			}

			if (stPlaceholderName == "CmpTargetVisu")
			{
				string stResolution = resolver.ResolvePlaceholder(tarset, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace);
				// CheckResolution takes its info by ref, so a local receives any message it
				// writes, and that message is then discarded.
				string dummy = string.Empty;
				return CheckResolution(tarset, stResolution, ref dummy);
			}
			else
				return null;
		}

		/// <summary>
		/// A null resolution becomes an empty string. A non-null one is kept only if the target
		/// supports target visualization. For example, a device result "X" on a supporting target
		/// returns "X"; on other targets it returns "" and sets the info text.
		/// </summary>
		private static string CheckResolution(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings tarset, string stResolution, ref string stResolutionInfo)
		{
			if (stResolution == null)
			{
				return string.Empty;
			}

			VisualizationTargetsettings targetsettings = new VisualizationTargetsettings(tarset);

			if (targetsettings.SupportsTargetVisualization)
			{
				return stResolution;
			}
			else
			{
				stResolutionInfo = PELTELOR.ElreVia.VisualObject.Strings.ResolutionInfo_TargetvisuResolver;
				return string.Empty;
			}
		}

		/// <summary>
		/// Creates a new component instance on every call from a fixed type GUID. Any exception
		/// from creation or from the cast is swallowed and turned into null.
		/// </summary>
		private ILibraryPlaceholderResolution GetDeviceResolver()
		{
			try
			{
				return (ILibraryPlaceholderResolution)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}"));
			}
			catch
			{
				return null;
			}
		}


		private ILibraryPlaceholderResolution3 GetDeviceResolver3()
		{
			return GetDeviceResolver() as ILibraryPlaceholderResolution3;
		}

		#endregion


	}

	#region WebVisualizationObject

	/// <summary>
	/// A project object whose only persisted state is its view settings. It produces no language
	/// model of its own but can ask for its parent to be updated.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{0FDBF158-1AE0-47d9-9269-CD84BE308E9D}")]
	public class WebVisualizationObject : GenericObject2, IWebVisualizationObject, ILanguageModelProvider, ILanguageModelProviderWithDependencies
	{
		#region Fields

		/// <summary>
		/// The constructor assigns a default instance, so the field is set from construction on.
		/// Duplication copies the reference instead of cloning it.
		/// </summary>
		[DefaultSerialization("ViewSettings")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
		[StorageVersion("3.3.0.0")]
		protected IWebVisualizationViewSettings _viewSettings;

		/// <summary>
		/// Not serialized. It must be assigned through MetaObject before GetPositionText is called,
		/// because that method dereferences it directly; the target settings lookup returns null
		/// while it is unset.
		/// </summary>
		protected IMetaObject _metaObject;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public WebVisualizationObject()
		{
			_viewSettings = new WebVisualizationViewSettings();
		}

		#endregion

		#region WebVisualizationObject Members

		public IWebVisualizationViewSettings ViewSettings
		{
			get
			{
				return _viewSettings;
			}
		}

		#endregion

		#region IObject Members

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

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IGenericObject Members

		public System.Guid Namespace
		{
			get
			{
				return NamespaceGuid;
			}
		}

		public static System.Guid NamespaceGuid
		{
			get
			{
				return Guids.VisualNamespace;
			}
		}

		/// <summary>
		/// The guid of the object.
		/// </summary>
		public static System.Guid TypeGuid
		{
			get
			{
				// Reads the class's TypeGuid attribute by reflection. The factory uses this value
				// to create instances through the component manager.
				return (
					(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)
					typeof(WebVisualizationObject).GetCustomAttributes(
					typeof(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute), false)[0]).Guid;
			}
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				return null;
			}
		}

		public bool CanRename
		{
			get
			{
				return true;
			}
		}

		public void HandleRenamed()
		{
		}

		public string GetPositionText(long nPosition)
		{
			return _metaObject.Name;
		}

		/// <summary>
		/// Only position 1 yields text: the start visualization name inserted into a resource
		/// pattern. Any other position yields an empty string. Neither ref argument is changed.
		/// </summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			if (nPosition == 1)
			{
				return string.Format(Strings.StartVisuNotExistingPattern, _viewSettings.StartVisu);
			}

			return string.Empty;
		}

		public bool CheckName(string stName)
		{
			return true;
		}

		public bool AcceptsChildObject(System.Type childObjectType)
		{
			return WebVisualizationCommon.AcceptsChildObject(childObjectType);
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return WebVisualizationCommon.AcceptsParentObject(parentObject);
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return WebVisualizationCommon.CheckRelationships(parentObject, childObjects);
		}

		#endregion

		#region ILanguageModelProvider Members

		public string GetLanguageModel()
		{
			return string.Empty;
		}

		#endregion

		#region ILanguageModelProviderWithDependencies Members

		/// <summary>
		/// Returns the parent's guid only when the GE_V35 compiler flag is set and a downloaded
		/// visualization is required. Otherwise it returns an empty array, never null.
		/// </summary>
		public Guid[] ObjectsToUpdate
		{
			get
			{
				if (CompilerVersions.GE_V35 && RequiresDownloadedVisualization)
				{
					return new Guid[] { MetaObject.ParentObjectGuid };
				}

				return new Guid[0];
			}
		}

		#endregion

		/// <summary>
		/// True when no target settings can be found. Otherwise it is true when the target supports
		/// visualization in the PLC and web visualization is not on the client, unless the settings
		/// force the web client. For example, InPlc true, OnClient false and ForceWebVisuClient
		/// true gives false.
		/// </summary>
		public bool RequiresDownloadedVisualization
		{
			get
			{
				VisualizationTargetsettings targetsettings = GetTargetsettingsHelper();

				if (targetsettings == null)
					return true;

				// the diagnostics should be downloaded in the PLC in case of supportof visualiyation in the PLC
				// unless the PLC also have a an integrated webserver AND the same webserver shall be used
				bool requiresDownloadedVisualization = targetsettings.SupportsVisualizationInPlc && !targetsettings.WebVisualizationOnClient;
				if (requiresDownloadedVisualization)
				{
					// The field is typed to the base settings interface, so the force flag is read
					// only if the instance also implements the version 2 interface.
					IWebVisualizationViewSettings2 viewSettings2 = _viewSettings as IWebVisualizationViewSettings2;
					if (viewSettings2 != null && viewSettings2.ForceWebVisuClient)
					{
						return false;
					}
				}
				return requiresDownloadedVisualization;
			}
		}

		public ICommonVisualizationClientViewSettings CommonViewSettings
		{
			// Null when the view settings do not implement the common client settings interface.
			get { return _viewSettings as ICommonVisualizationClientViewSettings; }
		}

		/// <summary>
		/// Returns null when the meta object is unset, the parent object does not exist, or no
		/// parent device is found. When the device implements IDeviceObject5, its
		/// DeviceIdentificationNoSimulation is used instead of DeviceIdentification.
		/// </summary>
		private VisualizationTargetsettings GetTargetsettingsHelper()
		{
			if (_metaObject != null && SystemInstances.ObjectMgr.ExistsObject(
				_metaObject.ProjectHandle, _metaObject.ParentObjectGuid))
			{
				DeviceObject.IDeviceObject deviceObject = Utilities.GetParentDeviceObject(_metaObject.ProjectHandle,
					_metaObject.ParentObjectGuid);

				if (deviceObject != null)
				{
					IDeviceIdentification deviceIdentification = deviceObject.DeviceIdentification;
					if (deviceObject is DeviceObject.IDeviceObject5)
					{
						deviceIdentification = ((DeviceObject.IDeviceObject5)deviceObject).DeviceIdentificationNoSimulation;
					}

					return new VisualizationTargetsettings(deviceIdentification);
				}
			}

			return null;
		}
	}
	#endregion

	#region WebVisualizationCommon

	/// <summary>
	/// Abstract class containing common static methods for WebVisualization
	/// related classes.
	/// </summary>
	internal abstract class WebVisualizationCommon
	{
		public static bool AcceptsChildObject(Type childObjectType)
		{
			return true;
		}

		/// <summary>
		/// Every condition must hold. HasIntegratedWebServer and SupportsWebVisu each build their
		/// own target settings from the parent's meta object, so the parent needs one for either
		/// check to pass.
		/// </summary>
		public static bool AcceptsParentObject(IObject parentObject)
		{
			return parentObject != null && (
				parentObject is IVisualManagerObject) && HasIntegratedWebServer(
				(IVisualManagerObject)parentObject) && SupportsWebVisu(
				(IVisualManagerObject)parentObject) && PELTELOR.ElreVia.Utilities.ReflectionHelper.CheckImplementsInterface(
				parentObject, typeof(IVisualManagerObject).FullName);
		}

		/// <summary>
		/// Returns 0 when the parent passes the same checks as AcceptsParentObject and -1
		/// otherwise. childObjects is not examined.
		/// </summary>
		public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// Check parent object
			if (parentObject != null && (parentObject is IVisualManagerObject) && HasIntegratedWebServer(
				(IVisualManagerObject)parentObject) && SupportsWebVisu((IVisualManagerObject)parentObject))
			{
				if (!PELTELOR.ElreVia.Utilities.ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IVisualManagerObject).FullName))
				{
					return -1;
				}

				return 0;
			}
			else
			{
				return -1;
			}
		}

		public static bool SupportsWebVisu(IVisualManagerObject parent)
		{
			VisualizationTargetsettings targetsettings = GetTargetsettingsHelper(parent);

			if (targetsettings == null)
				return false;

			return targetsettings.SupportsWebVisualization;
		}

		/// <summary>
		/// Unlike its sibling checks, this one reports true when no target settings are available.
		/// That matches RequiresDownloadedVisualization's default.
		/// </summary>
		public static bool SupportsVisualizationInPlc(IVisualManagerObject parent)
		{
			VisualizationTargetsettings targetsettings = GetTargetsettingsHelper(parent);

			if (targetsettings == null)
				return true;

			return targetsettings.SupportsVisualizationInPlc;
		}

		public static bool HasIntegratedWebServer(IVisualManagerObject parent)
		{
			VisualizationTargetsettings targetsettings = GetTargetsettingsHelper(parent);

			if (targetsettings == null)
				return false;

			return targetsettings.HasIntegratedWebServer;
		}

		public static bool InsertByDefault(IVisualManagerObject parent)
		{
			VisualizationTargetsettings targetsettings = GetTargetsettingsHelper(parent);

			if (targetsettings == null)
				return false;

			return targetsettings.WebVisualizationInsertByDefault;
		}

		/// <summary>
		/// Null when the parent or its meta object is null. Callers treat that as "no settings" and
		/// apply their own defaults.
		/// </summary>
		private static VisualizationTargetsettings GetTargetsettingsHelper(IVisualManagerObject parent)
		{
			if (parent == null || parent.MetaObject == null)
				return null;

			return new VisualizationTargetsettings(parent.MetaObject);
		}
	}
	#endregion

	#region WebVisualizationViewSettings
	/// <summary>
	/// Persisted view settings; each field is serialized under the name in its attribute. The
	/// initializers give the defaults for a new object: update rate 200, buffer 50000, best fit on,
	/// client size 1280 by 1024, antialiasing on, touch operation.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{00207769-37AA-45a4-AE43-8435C5F1880B}")]
	public class WebVisualizationViewSettings : GenericObject2, IWebVisualizationViewSettings3, ICommonVisualizationClientViewSettings3
	{
		#region Fields
	
		/// <summary>
		/// No initializer, so it starts at the enum's zero value.
		/// </summary>
		[DefaultSerialization("ClientSizeMode")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
		private VisualClientSizeMode _dwClientSizeMode;

		[DefaultSerialization("ForceWebVisuClient")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
		[StorageVersion("3.4.0.0")]
		private bool _bForceWebvisuClient;

		#endregion

		#region Properties

		/// <summary>
		/// Each VisualizationClient object has its own GUID which identifies its
		/// parameters. 
		/// </summary>
		public static System.Guid Guid
		{
			get
			{
				return (
					(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)
					typeof(WebVisualizationViewSettings).GetCustomAttributes(
					typeof(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// Name of start visualization.
		/// </summary>
		[DefaultSerialization("StartVisu")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
		[StorageVersion("3.3.0.0")]
        private string _stStartVisu = string.Empty;

		/// <summary>
		/// File name without extension.
		/// </summary>
		[DefaultSerialization("HtmFileName")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private string _stHtmFileName = "webvisu";

        /// <summary>
        /// ObjectCreated overwrites this default with the target's default update rate when the
        /// object is created through the factory.
        /// </summary>
        [DefaultSerialization("UpdateRate")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private int _nUpdateRate = 200;

		[DefaultSerialization("CommBufferSize")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private int _nCommBufferSize = 50000;

		[DefaultSerialization("BestFit")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private bool _bBestFit = true;

		[DefaultSerialization("ClientSizeX")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private int _iClientSizeX = 1280;

		[DefaultSerialization("ClientSizeY")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageVersion("3.3.0.0")]
        private int _iClientSizeY = 1024;
		
		[DefaultSerialization("Antialiasing")]
		[DefaultDuplication(DuplicationMethod.RefCopy)]
		[StorageVersion("3.4.1.0")]
		private bool _bAntialiasing = true;


        /// <summary>
        /// The StorageDefaultValue attribute names the same value as the initializer.
        /// </summary>
        [DefaultSerialization("ClientOperationType")]
        [DefaultDuplication(DuplicationMethod.RefCopy)]
        [StorageDefaultValue(eDefaultInputSetting.eDefaultInputSetting_TouchOperation)]
        [StorageVersion("3.5.4.0")]
        private eDefaultInputSetting _ClientOperationType = eDefaultInputSetting.eDefaultInputSetting_TouchOperation;

        #endregion

        #region IWebVisualizationViewSettings Members

        public string StartVisu
		{
			get
			{
				return _stStartVisu;
			}
			set
			{
				_stStartVisu = value;
			}
		}
        
		public string HtmFileName
		{
			get
			{
				return _stHtmFileName;
			}
            set
            {
                _stHtmFileName = value;
            }
		}

		public int UpdateRate
		{
			get
			{
				return _nUpdateRate;
			}
			set
			{
				_nUpdateRate = value;
			}
		}

		public int CommBufferSize
		{
			get
			{
				return _nCommBufferSize;
			}
			set
			{
				_nCommBufferSize = value;
			}
		}

		public bool BestFit
		{
			get
			{
				return _bBestFit;
			}
			set
			{
				_bBestFit = value;
			}
		}

		#endregion

		#region IWebVisualizationViewSettings2 Members

		public VisualClientSizeMode ClientSizeMode
		{
			get
			{
				return _dwClientSizeMode;
			}
			set
			{
				_dwClientSizeMode = value;
			}
		}

		#endregion

		#region IWebVisualizationViewSettings3 Members
		/// <summary>
		/// Stored as two separate ints. Because Size is a struct, the getter returns a copy, so
		/// changing its Width alone does not update the settings; a whole Size has to be assigned.
		/// </summary>
		public System.Drawing.Size ClientSize
		{
			get
			{
				return new System.Drawing.Size(_iClientSizeX, _iClientSizeY);
			}
			set
			{
				_iClientSizeX = value.Width;
				_iClientSizeY = value.Height;
			}
		}

		public bool ForceWebVisuClient
		{
			get { return _bForceWebvisuClient; }
			set { _bForceWebvisuClient = value; }
		}

        public eDefaultInputSetting ClientOperationType
        {
            get
            {
                return _ClientOperationType;
            }
            set
            {
                _ClientOperationType = value;
            }
        }
        #endregion

        #region ICommonVisualClientViewSettings3 Members

        public bool AntiAliasing
		{
			get { return _bAntialiasing; }
			set { _bAntialiasing = value; }
		}

		#endregion
	}
	#endregion

	#region WebVisualizationObjectFactory

	/// <summary>
	/// Object factory used to create instances of the WebVisualizationObject 
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{00C1D27B-9568-43bd-A700-F52CA5155D5F}")]
	public class WebVisualizationObjectFactory : IObjectFactory
	{
		#region IObjectFactory Members
		/// <summary>
		/// Returns Guid.Empty, whereas the object itself reports the visual namespace.
		/// </summary>
		public System.Guid Namespace
		{
			get
			{
				return System.Guid.Empty;
			}
		}

		/// <summary>
		/// Gets the name of the object type represented by this factory.
		/// </summary>
		public string Name
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.VisualObject.Strings), "WebVisualizationObjectName");
			}
		}

		/// <summary>
		/// Gets the description of the object type represented by this factory.
		/// </summary>
		public string Description
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.VisualObject.Strings), "WebVisualizationObjectDescription");
			}
		}

		/// <summary>
		/// Gets the small icon associated with the object type.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualObject.Resources.WebVisualizationSmall.ico");
			}
		}

		/// <summary>
		/// Gets the large icon associated with the object type.
		/// </summary>
		public Icon LargeIcon
		{
			// Returns the small icon.
			get
			{
				return SmallIcon;
			}
		}

		/// <summary>
		/// Gets the wizard page to be added to the "New Object" dialog.
		/// </summary>
		public System.Windows.Forms.Control WizardPage
		{
			get
			{
				// Returns the one page created with this factory; ObjectNameControl reads from the
				// same instance.
				return _wizard;
			}
		}

		/// <summary>
		/// Gets the object name control.
		/// </summary>
		public System.Windows.Forms.Control ObjectNameControl
		{
			get
			{
				return _wizard.ObjectNameControl;
			}
		}

		/// <summary>
		/// Gets the base name for an instance of the object in the object organizer.
		/// </summary>
		public string ObjectBaseName
		{
			get
			{
				return "WebVisualization";
			}
		}

		/// <summary>
		/// Creates an instance of the object type represented by this factory.
		/// </summary>
		/// <returns>IObject</returns>
		public IObject Create()
		{
			// Creation goes through the component manager using the object's TypeGuid. The direct
			// cast throws if a different type comes back.
			WebVisualizationObject theObject = 
				(WebVisualizationObject)Core.Components.ComponentManager.Singleton.CreateInstance(WebVisualizationObject.TypeGuid); 
			return theObject;
		}

		/// <summary>
		/// Creates an instance of the object type represented by this factory.
		/// </summary>
		/// <returns>IObject</returns>
		public IObject Create(string[] stBatchArguments)
		{
			return this.Create();
		}

		/// <summary>
		/// Called by the system when this object has been created. Is called
		/// in the context of a generic undo/redo operation.
		/// </summary>
		/// <param name="nProjectHandle">The project in which the object has been created.</param>
		/// <param name="guidObject">The guid of the created object.</param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			// Acts only when the created object is WebVisualizationObject or a subclass. The
			// target settings are built from the stub before the object is checked out.
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(
				nProjectHandle, guidObject);

			if (typeof(WebVisualizationObject).IsAssignableFrom(metaObjectStub.ObjectType))
			{
				VisualizationTargetsettings targetsettings = new VisualizationTargetsettings(metaObjectStub);

				IMetaObject metaObject = null;
				try
				{
					// Checks the object out for modification. Any exception after this point,
					// including the cast to the concrete settings class, is swallowed.
					metaObject = SystemInstances.ObjectMgr.GetObjectToModify(
						metaObjectStub.ProjectHandle, metaObjectStub.ObjectGuid);

					WebVisualizationViewSettings viewSettings = (WebVisualizationViewSettings)
							((WebVisualizationObject)metaObject.Object).ViewSettings;

					IMetaObjectStub metaObjectStubParent = SystemInstances.ObjectMgr.GetMetaObjectStub(
						nProjectHandle, metaObjectStub.ParentObjectGuid);

					// Update start visualization
					string stStartVisu = Utilities.GetStartVisualization(metaObjectStubParent);
					viewSettings.StartVisu = stStartVisu;
					viewSettings.UpdateRate = targetsettings.WebvisuUpdaterateByDefault;
				}
				catch
				{
				}
				finally
				{
					// Commits whatever was changed, even if an exception stopped the steps above
					// partway; for example, StartVisu may be written while UpdateRate is not.
					if (metaObject != null)
						SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
				}
			}
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return WebVisualizationCommon.AcceptsParentObject(parentObject);
		}

        public Type ObjectType
        {
            get { return typeof(WebVisualizationObject); }
        }

        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

		#endregion

		/// <summary>
		/// Created together with the factory and kept for its lifetime, so WizardPage and
		/// ObjectNameControl share one instance.
		/// </summary>
		private WebVisualizationWizardPage _wizard = new WebVisualizationWizardPage();
	}
	#endregion

	#region WebVisualizationWizardPage

	/// <summary>
	/// User control used for creating new WebVisualizationObject objects.
	/// </summary>
    [PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.visualwebclienteditor.editor.chm::/core_visualwebclienteditor_editor_home.htm")]
    public class WebVisualizationWizardPage : VisualizationClientWizardPageBase
	{
	}
	#endregion
}
