/*
 * Holds one application in the project tree. It persists its settings: heap size for dynamic
 * memory, download content flag, firm and product codes, boot application settings and the memory
 * settings provider. It builds the application's XML language model, adding network variable POUs
 * for each task, and it resolves the target-specific network variable library. Static handlers
 * with event signatures act for the whole project: they scan the primary project's objects and
 * forward to matching instances, or adjust applications under a device. They share static state:
 * s_bBeforeCompile is set only while OnBeforeCompile runs, and _applications and _undoMgr hold
 * applications waiting for a language model rebuild until the current undo compound action ends.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;


using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.NVLObject;


namespace PELTELOR.ElreVia.ApplicationObject
{
   [TypeGuid("{639B491F-5557-464c-AF91-1471BAC9F549}")]
   [StorageVersion("3.3.0.0")]
   public partial class ApplicationObject : PELTELOR.ElreVia.Core.Objects.GenericObject2,
      IApplicationObject5, ILanguageModelProvider, IOnlineApplicationObject7, IChildOnlineApplicationObject,
      IMemorySettingsProvider, IGenericInterfaceExtensionProvider
   {
      #region variables used to compile netvar-library

      /// <summary>
      /// Guid used to identify objects, that belong to this object
      /// </summary>
      [DefaultSerialization("GuidNetVarGVL")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      [StorageVersion("3.3.0.0")]
      private Guid           _netVarGVLGuid = Guid.NewGuid();

      /// <summary>
      /// Guid used to identify the memory settings provider
      /// </summary>
      [DefaultSerialization("GuidMemSettings")]
      [StorageVersion("3.3.0.0")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      private Guid          _memSettingsGuid = Guid.Empty;

      /// <summary>
      /// The meta object that wraps this instance, assigned through MetaObject. Most lookups
      /// (project handle, parent guid, name, sub-objects) go through it, and many members return
      /// empty values or null while it is null.
      /// </summary>
      private PELTELOR.ElreVia.Core.Objects.IMetaObject _metaObject;

      /// <summary>
      /// the intended size of the heap for dynamic variables;
      /// the default is -1 (= runtime configuration)
      /// </summary>
      [DefaultSerialization("DynamicMemory")]
      [StorageVersion("3.3.2.0")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      private int _nSizeForDynamicMemoryAllocation = -1;

      /// <summary>
      /// Shared by all instances: true only while OnBeforeCompile runs, and reset in its finally
      /// block. AddNetVarLanguageModel passes it to every NetVarLanguageModel it creates.
      /// </summary>
      private static bool s_bBeforeCompile = false;

      #endregion

      /// <summary>
      /// GUID of the POU namespace
      /// </summary>
      private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

      /// <summary>
      /// Component id used by the constructor to create the base provider that RaiseEvent,
      /// AttachToEvent and DetachFromEvent forward to.
      /// </summary>
      private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

      /// <summary>
      /// Used by InsertLibrary twice: to create the placeholder resolver, and as the id passed to
      /// LoadSystemPlaceholderLibrary and UnloadSystemPlaceholderLibrary.
      /// </summary>
      private static readonly Guid GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

      /// <summary>
      /// Component id of the library manager that InsertLibrary creates when the requested version
      /// is "*", so it can list installed libraries.
      /// </summary>
      private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

      /// <summary>
      /// Not serialized and starts true. BeforeApplicationLogout refreshes it from
      /// CheckFileConsistency, and ProjectClosing reads it to decide whether to warn, so a project
      /// closed without a logout in this session never prompts.
      /// </summary>
      private bool _bBootProjectUpToDate = true;

      /// <summary>
      /// Instance of the ApplicationObject class
      /// </summary>
      public ApplicationObject()
      {
         // Any failure to create the provider is swallowed and leaves
         // _baseGenericInterfaceExtensionProvider null; the three generic event methods then throw
         // NotImplementedException instead of forwarding.
         try
         {
            _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
         }
         catch
         { }
      }

      /// <summary>
      /// Created lazily by the BootApplicationSettings getter from the device found above this
      /// application. Because duplication resets it, a copy builds its own settings on first
      /// access.
      /// </summary>
      [DefaultSerialization("BootAppSettings")]
      [StorageVersion("3.3.0.20")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      private BootApplicationSettings _bootAppSettings;


      //PDO settings
      [DefaultSerialization("DownloadContent")]
      [StorageDefaultValue(false)]
      [StorageVersion("3.5.0.0")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      private bool                    _bDownloadApplicationContent;

      //Safety private settings
      [StorageVersion("3.5.0.0")]
      [StorageDefaultValue(0U)]
      [DefaultSerialization("FirmCode")]
      [DefaultDuplication(DuplicationMethod.Reset)]
      private uint _uiFirmCode;

      /// <summary>
      /// Stored together with the firm code and exposed only through ProductCode; nothing in this
      /// class derives a decision from it.
      /// </summary>
      [DefaultDuplication(DuplicationMethod.Reset)]
      [StorageDefaultValue(0U)]
      [StorageVersion("3.5.0.0")]
      [DefaultSerialization("ProductCode")]
      private uint _uiProductCode;

      /// <summary>
      /// Backing value of KeepApplicationOnParentOnlineChange. The version attribute lists a range
      /// plus a separate version, and the stored default is false.
      /// </summary>
      [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
      [DefaultSerialization("KeepOnParentOnlineChange")]
      [StorageDefaultValue(false)]
      private bool _bKeepOnParentOnlineChange = false;

      /// <summary>
      /// Is called from ObjectMgr if a project is closed
      /// </summary>
      private void ProjectClosing(ProjectClosingEventArgs e)
      {
         // Both conditions must hold: the reminder option is on, and the last logout check found
         // the boot project out of date. Otherwise closing continues silently.
         if (BootApplicationSettings.RemindBootApplicationOnProjectClose &&
            !_bBootProjectUpToDate)
         {
            // The resource text takes ApplicationName as its {0} argument, so in simulation mode
            // the prompt shows the mapped "Sim." name.
            string stPrompt = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), nameof(Strings.PromptCloseProject));
            stPrompt = string.Format(stPrompt, ApplicationName);
            // No is the default answer. No cancels the close through e.Cancel, and Yes lets the
            // project close even though the boot project is out of date.
            if (SystemInstances.Engine.MessageService.Prompt(stPrompt, PromptChoice.YesNo,
               PromptResult.No) == PromptResult.No)
            {
               e.Cancel(new OperationCanceledException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), nameof(Strings.ProjectClosingCancelled))));
            }
         }
      }

      /// <summary>
      /// Is called from ObjectMgr if a project is closed
      /// </summary>
      private static void ObjectMgr_ProjectClosing(object sender, ProjectClosingEventArgs e)
      {
         // Only the primary project is handled; closing events for any other project handle return
         // at once.
         if (SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
            return;
         // Scans every object in the project and checks the type on the stub first, so only
         // application objects are loaded.
         Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(e.ProjectHandle);
         foreach (Guid objectGuid in objectGuids)
         {
            PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, objectGuid);
            if (typeof(ApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
               // The same event args go to each application, so any one of them can cancel the
               // close.
               PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, objectGuid);
               (mo.Object as ApplicationObject).ProjectClosing(e);
            }
         }
      }

      /// <summary>
      /// Is called from Online Manger before a application is logged out.
      /// </summary>
      private static void ApplicationObject_BeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
      {
         // Assumes a primary project is open; unlike ObjectMgr_ProjectClosing, no null check is
         // made here.
         int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
         Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
         foreach (Guid objectGuid in objectGuids)
         {
            PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (typeof(ApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
               PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
               (mo.Object as ApplicationObject).BeforeApplicationLogout(e);
            }
         }
      }

      private void BeforeApplicationLogout(OnlineCancelEventArgs e)
      {
         // Every application in the project receives the call, but only the one whose guid equals
         // e.ObjectGuid acts, and only if its reminder option is on.
         if (ApplicationGuid == e.ObjectGuid &&
            BootApplicationSettings.RemindBootApplicationOnProjectClose)
         {
            // update _bBootProjectUpToDate flag
            IOnlineApplication8 application = SystemInstances.OnlineMgr.GetApplication(ApplicationGuid) as IOnlineApplication8;
            // Nothing changes when the online application is missing or does not implement
            // IOnlineApplication8; the flag keeps its previous value.
            if (application != null)
            {
               bool bCreationDataCanceled = false;
               try
               {
                  if (application.IsLoggedIn)
                  {
                     // CheckFileConsistency writes straight into _bBootProjectUpToDate. If the
                     // application is not logged in, the flag stays as it was.
                     application.CheckFileConsistency(out _bBootProjectUpToDate, out bCreationDataCanceled);
                  }
               }
               catch
               {
                  // On any exception the flag is set back to true, so the next ProjectClosing does
                  // not prompt.
                  _bBootProjectUpToDate = true;
               }
            }
         }
      }



      /// <summary>
      /// Is called from Online Manger if a application download is done.
      /// </summary>
      private static void ApplicationObject_AfterApplicationDownload(object sender, OnlineEventArgs e)
      {
         // A download that reports a DownloadException is ignored. Event args of any other type,
         // or without an exception, are forwarded.
         if (e is OnlineDownloadEventArgs2 && ((OnlineDownloadEventArgs2)e).DownloadException != null)
            return;

         int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
         Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
         foreach (Guid objectGuid in objectGuids)
         {
            PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (typeof(ApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
               // Each application instance in the primary project gets the download event through
               // its AfterApplicationDownload.
               PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
               (mo.Object as ApplicationObject).AfterApplicationDownload(e);
            }
         }
      }

      #region helpers

      /// <summary>
      /// Find target settings related to current application
      /// </summary>
      /// <returns></returns>
      internal ITargetSettings GetTargetSettings()
      {
         // The device comes from DeviceGuid. Null is returned when the device cannot be read or is
         // not an IDeviceObject; the plain DeviceIdentification is used, not the variant without
         // simulation.
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, DeviceGuid);
         if (mo == null) return null;

         IDeviceObject devobj = mo.Object as IDeviceObject;
         if (devobj == null)
            return null;

         return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
      }

      internal Version GetRuntimeVersion()
      {
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, DeviceGuid);
         if (mo == null) return new Version(0, 0, 0, 0);

         IDeviceObject devobj = mo.Object as IDeviceObject;
         if (devobj == null)
            return new Version(0, 0, 0, 0);

         ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
         if (ts == null)
            return new Version(0, 0, 0, 0);
         string stVersion = ts.GetStringValue("runtime_identification\\version", string.Empty);
         if (stVersion == string.Empty)
            return new Version(0, 0, 0, 0);

         try
         {
            var v = new Version(stVersion);
            return v;
         }
         catch
         {
            // nothing
         }
         return new Version(0, 0, 0, 0);
      }
      #endregion

      #region IApplicationObject Members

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

      /// <summary>
      /// Every instance reports the same POU namespace guid through the static NamespaceGuid.
      /// </summary>
      public Guid Namespace
      {
         get { return NamespaceGuid; }
      }

      public static Guid NamespaceGuid
      {
         get { return GUID_POUNAMESPACE; }
      }

      /// <summary>
      /// Read by reflection from the TypeGuid attribute on this class. Index 0 is safe because the
      /// class declaration carries that attribute.
      /// </summary>
      public static Guid TypeGuid
      {
         get
         {
            TypeGuidAttribute attr = (TypeGuidAttribute)typeof(ApplicationObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0];
            return attr.Guid;
         }
      }

      public bool CheckName(string stName)
      {
         return CheckIdentifier(stName);
      }

      /// <summary>
      /// Disables Unicode identifiers when the scanner supports IScanner3. The text counts as valid
      /// only when Match on TokenType.POUName returns a value above zero.
      /// </summary>
      public static bool CheckIdentifier(string stText)
      {
         IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
         if (scanner is IScanner3)
            ((IScanner3)scanner as IScanner3).SupportUnicodeIdentifiers = false;
         Debug.Assert(scanner != null);
         IToken token;
         return scanner.Match(TokenType.POUName, true, out token) > 0;
      }

      /// <summary>
      /// Returns null rather than an empty array, so callers must check for null.
      /// </summary>
      public IEmbeddedObject[] EmbeddedObjects
      {
         get { return null; }
      }

      public void HandleRenamed()
      {
         // do nothing
      }

      public bool CanRename
      {
         get { return true; }
      }

      /// <summary>
      /// Text position lookup and content search are not supported; both methods return null.
      /// </summary>
      public string GetPositionText(long nPosition)
      {
         return null;
      }

	  public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
	  {
		 return null;
	  }

      /// <summary>
      /// Parent and child rules are delegated to the Common helper, so all three relationship
      /// checks share one set of rules.
      /// </summary>
      public bool AcceptsChildObject(Type childObjectType)
      {
         return Common.AcceptsChildObject(childObjectType);
      }

      public bool AcceptsParentObject(PELTELOR.ElreVia.Core.Objects.IObject parentObject)
      {
         return Common.AcceptsParentObject(parentObject);
      }

      public int CheckRelationships(IObject parentObject, IObject[] childObjects)
      {
         return Common.CheckRelationships(parentObject, childObjects);
      }

      /// <summary>
      /// The application supplies no unique id generator and returns null.
      /// </summary>
      public IUniqueIdGenerator UniqueIdGenerator
      {
         get { return null; }
      }

      #endregion


      /// <summary>
      /// The default of -1 means the runtime configuration decides. GetLanguageModel writes
      /// dynamic_memory_size only for values above 0, so both 0 and -1 leave the attribute out.
      /// </summary>
      public int SizeForDynamicMemory
      {
         get { return _nSizeForDynamicMemoryAllocation; }
         set { _nSizeForDynamicMemoryAllocation = value; }
      }

      public bool DownloadApplicationContent
      {
         get { return _bDownloadApplicationContent; }
         set { _bDownloadApplicationContent = value; }
      }

      /// <summary>
      /// Any nonzero firm code counts as an encrypted download; 0 means plain.
      /// </summary>
      public bool EncryptedDownload { get { return _uiFirmCode != 0; } }
      /// <summary>
      /// SimpleEncryption implies EncryptedDownload: a nonzero firm code that equals
      /// ELREVIA_FIRMCODE.
      /// </summary>
      public bool SimpleEncryption { get { return EncryptedDownload && _uiFirmCode == ELREVIA_FIRMCODE; } }

      /// <summary>
      /// Static and shared by all instances; SimpleEncryption compares the firm code against it.
      /// While it stays 0, SimpleEncryption is always false, because EncryptedDownload already
      /// requires a nonzero firm code.
      /// </summary>
      static internal uint ELREVIA_FIRMCODE;

      /// <summary>
      /// The setter does no validation; any uint is stored and changes EncryptedDownload and
      /// SimpleEncryption at once.
      /// </summary>
      public uint FirmCode{ 
            get { return _uiFirmCode; }
            set {_uiFirmCode = value;}
      }

      public uint ProductCode
      {
         get { return _uiProductCode; }
         set { _uiProductCode = value; }
      }

      #region ILanguageModelProvider Members

      /// <summary>
      /// Throws InvalidOperationException when there is no meta object. Library projects and
      /// applications placed under a resource object get an empty string and no model at all.
      /// </summary>
      public string GetLanguageModel()
      {
         if (_metaObject == null)
            throw new InvalidOperationException("This object does not belong to a meta object.");

         IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
         Debug.Assert(project != null);

         if (project.Library)
            return string.Empty;

         Debug.Assert(_metaObject.ParentObjectGuid != Guid.Empty);
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
         Debug.Assert(mo != null);

         if (mo.Object is IResourceObject)
            return string.Empty;

         IPlcLogicObject plcLogic = null;
         IApplicationObject parent = null;
         // Climbs through nested applications to the PLC logic object, and parent keeps the first
         // application met. Example: for Device > PLCLogic > AppA > AppB with this = AppB, mo
         // starts at AppA, parent becomes AppA, and mo ends at PLCLogic.
         while (mo.Object is IApplicationObject)
         {
            if (parent == null) parent = mo.Object as IApplicationObject;
            mo = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid);
         }
         Debug.Assert(mo.Object is IPlcLogicObject);

         plcLogic = mo.Object as IPlcLogicObject;
         IDeviceObject device = null;
         // get device
         if (mo.ParentObjectGuid != Guid.Empty)
         {
            // The device must be the direct parent of the PLC logic object; if it is not an
            // IDeviceObject, the model is empty.
            IMetaObject moeDevice = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid);
            device = moeDevice.Object as IDeviceObject;
         }
         if (device == null)
            return string.Empty;

         IDeviceIdentification deviceIdentification = null;
         // When the device supports it, the identification without simulation is used, so a
         // simulated device still reports its real target in the model.
         if (device is IDeviceObject5)
         {
            deviceIdentification = (device as IDeviceObject5).DeviceIdentificationNoSimulation;
         }
         else
         {
            deviceIdentification = device.DeviceIdentification;
         }


         // Builds language-model-list, then a language-model element with an application child
         // that carries the attributes and a device-identification child. The netvar models and
         // the list's closing tag follow.
         StringWriter sw = new StringWriter();
         XmlTextWriter xmlwriter = new XmlTextWriter(sw);

         // first tag in the file
         xmlwriter.WriteStartElement("language-model-list");

         // write the language model
         xmlwriter.WriteStartElement("language-model");
         // application-id is this application's object guid, and plclogic-id is the guid of the
         // PLC logic object reached by the climb above.
         xmlwriter.WriteAttributeString("application-id", _metaObject.ObjectGuid.ToString());
         xmlwriter.WriteAttributeString("plclogic-id", mo.ObjectGuid.ToString());

         // here the application element starts
         xmlwriter.WriteStartElement("application");

         // write name of the application node under which the netvars are to be added
         xmlwriter.WriteAttributeString("application", _metaObject.Name.Replace(".", "__"));

         // Always written, even when the device is not in simulation mode; see
         // SimulationApplicationName for the mapping and the 49-character cut.
         xmlwriter.WriteAttributeString("simulation-application", SimulationApplicationName);

         // A positive heap size first has DynamicMemorySettings insert its implicit library, then
         // the size is written in XmlConvert's invariant format.
         if (_nSizeForDynamicMemoryAllocation > 0)
         {
            DynamicMemorySettings.TryToInsertImplicitLibrary(_metaObject);
            xmlwriter.WriteAttributeString("dynamic_memory_size", XmlConvert.ToString(_nSizeForDynamicMemoryAllocation));
         }

         // XmlConvert writes the flag as "true" or "false".
         xmlwriter.WriteAttributeString("generate_content", XmlConvert.ToString(_bDownloadApplicationContent));

         xmlwriter.WriteAttributeString("plclogic", plcLogic.DeviceName);
         // Only a nested application, one with an application above it, gets
         // parent-application-id.
         if (parent != null)
         {
            xmlwriter.WriteAttributeString("parent-application-id", parent.ApplicationGuid.ToString());
         }

         // When a memory settings provider guid is set, the attribute carries this application's
         // own object guid, not _memSettingsGuid; UpdateMemorySettings then forwards to the
         // component created from _memSettingsGuid.
         if (_memSettingsGuid != System.Guid.Empty)
         {
            xmlwriter.WriteAttributeString("memory-settings-provider-id", XmlConvert.ToString(_metaObject.ObjectGuid));
         }

         xmlwriter.WriteStartElement("device-identification");
         // The identification type is written as its decimal text, with id and version as strings.
         xmlwriter.WriteAttributeString("type", deviceIdentification.Type.ToString());
         xmlwriter.WriteAttributeString("target-id", deviceIdentification.Id);
         xmlwriter.WriteAttributeString("version", deviceIdentification.Version);
         xmlwriter.WriteEndElement();

         // end of the application
         xmlwriter.WriteEndElement();
         // end of the language-model
         xmlwriter.WriteEndElement();

         // If the netvar part reports failure, the whole model is dropped and an empty string is
         // returned. The skip paths inside AddNetVarLanguageModel return true, so the application
         // part is still returned.
         if (!AddNetVarLanguageModel(xmlwriter))
            return string.Empty;


         // end of language-model-list
         xmlwriter.WriteEndElement();

		 // Closing the writer flushes its buffered output into the StringWriter before the text is
		 // read.
		 xmlwriter.Close();
		 return sw.ToString();
      }

      /// <summary>
      /// The static flag makes sure a single subscription exists across all instances. It
      /// subscribes only when the manager implements ILanguageModelManager10 and the compiler
      /// version to use is at least 3.4.0.0.
      /// </summary>
      private void AttachToLMMLazyLoadEvent()
      {
         if (!s_bLazyLoadAttached)
         {
            ICompilerVersionManager compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

            if ((SystemInstances.LanguageModelMgr is ILanguageModelManager10) && (Version)compilerVersionMgr.CompilerVersionToUse() >= new Version(3, 4, 0, 0))
            {
               ((ILanguageModelManager10)SystemInstances.LanguageModelMgr).AfterLazyLibraryLoad += new EventHandler(OnAfterLazyLibraryLoad);
               s_bLazyLoadAttached = true;
            }
         }
      }

      /// <summary>
      /// Fires once: it asks the engine to update the language model of every application in the
      /// primary project. The finally block always unsubscribes and clears the flag, even after an
      /// exception, so a later AllGVLsAndLibsLoaded can subscribe again.
      /// </summary>
      private static void OnAfterLazyLibraryLoad(object sender, EventArgs e)
      {
         try
         {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project != null && SystemInstances.Engine is IEngine2)
            {
               Guid[] appGuids = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
               foreach (Guid objectGuid in appGuids)
               {
                  IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid);
                  if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                  {
                     ((IEngine2)SystemInstances.Engine).UpdateLanguageModel(project.Handle, objectGuid);
                  }
               }
            }
         }
         finally
         {
            ((ILanguageModelManager10)SystemInstances.LanguageModelMgr).AfterLazyLibraryLoad -= new EventHandler(OnAfterLazyLibraryLoad);
            s_bLazyLoadAttached = false;
         }
      }

      /// <summary>
      /// Returns false as soon as any GVL or NVL child is not yet loaded; that case does not
      /// subscribe to anything. It also returns false while libraries are queued for loading, and
      /// in that case it subscribes so the models are rebuilt once loading ends.
      /// </summary>
      private bool AllGVLsAndLibsLoaded()
      {
         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
         foreach (Guid guid in mos.SubObjectGuids)
         {
            IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guid);
            if (typeof(IGVLObject2).IsAssignableFrom(mosSub.ObjectType) ||
               typeof(INVLObject).IsAssignableFrom(mosSub.ObjectType))
            {
               if (!((IObjectManager2)SystemInstances.ObjectMgr).IsObjectLoaded(mosSub.ProjectHandle, mosSub.ObjectGuid))
               {
                  return false;
               }
            }
         }

         if (SystemInstances.LanguageModelMgr is ILanguageModelManager9 &&
            ((ILanguageModelManager9)SystemInstances.LanguageModelMgr).PendingLibrariesInLoadQueue > 0)
         {
            AttachToLMMLazyLoadEvent();
            return false;
         }
         return true;
      }
      #region AddNetVarLanguageModel
      /// <summary>
      /// Returns false only when NetVarLanguageModel.AddLanguageModel fails. With no meta object,
      /// or while children and libraries are still loading, it returns true without touching the
      /// writer.
      /// </summary>
      private bool AddNetVarLanguageModel(System.Xml.XmlWriter xmlwriter)
      {
         if (_metaObject == null)
            return true;

         if (!AllGVLsAndLibsLoaded())
            return true;

         bool bModel = false; // determines whether a netvar language model is available
         bool bError = false; // determines whether a error occured while adding some netvar

         // collect the guid's of the referenced task objects
         ArrayList alGuidPool = new ArrayList();


         // Receives s_bBeforeCompile, so the model is built differently during OnBeforeCompile
         // than at other times.
         NetVarLanguageModel nwLanguageModel = new NetVarLanguageModel(this, s_bBeforeCompile);

         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle,
            _metaObject.ObjectGuid);

         // add the netvars
         foreach (Guid guid in mos.SubObjectGuids)
         {
            // Children are visited in SubObjectGuids order, which sets the order of the guids in
            // alGuidPool.
            IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guid);

            // GVL
            if (typeof(IGVLObject2).IsAssignableFrom(mosSub.ObjectType))
            {
               IGVLObject2 gvlobject = (IGVLObject2)SystemInstances.ObjectMgr.GetObjectToRead(mosSub.ProjectHandle, mosSub.ObjectGuid).Object;

               // netvars of this GVL shall only be added to language model if they are at least enabled
               if (gvlobject.NetVarProperties != null)
               {
                  // Both slot guids of a GVL enter the pool whenever it has netvar properties,
                  // even if netvars are disabled, so the pool gets two entries per such GVL and
                  // one per NVL.
                  alGuidPool.Add(gvlobject.NetVarProperties.guidTaskStartSlot);
                  alGuidPool.Add(gvlobject.NetVarProperties.guidTaskEndSlot);
                  // Only enabled GVL netvar properties add an object to the model and set bModel.
                  if (gvlobject.NetVarProperties.Enabled)
                  {
                     NetVarObject var = new NetVarObject(gvlobject.MetaObject.ObjectGuid, gvlobject.NetVarProperties, this, true);
                     nwLanguageModel.AddObject(var);
                     bModel = true;
                  }
               }
            }

            // NVL library
            if (typeof(INVLObject).IsAssignableFrom(mosSub.ObjectType))
            {
               // The child is cast straight to INVLObject3, which assumes every INVLObject child
               // also implements INVLObject3.
               INVLObject3 nvl = (INVLObject3)SystemInstances.ObjectMgr.GetObjectToRead(mosSub.ProjectHandle, mosSub.ObjectGuid).Object;

               // The task slot guid is pooled before validation, so an NVL in error still has its
               // old slot model removed.
               alGuidPool.Add(nvl.guidTaskSlot);

               bool bImportFromFile = false;
               nvl.GetImportFromFile(out bImportFromFile);
               // It is an error when an NVL has no netvar properties, or is not imported from a
               // file and names no sender GVL. The error goes into the model, and bError alone is
               // enough to write it.
               if (nvl.NetVarProperties == null ||
                  (!bImportFromFile && nvl.SenderGVLGuid == Guid.Empty))
               {
                  string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), nameof(Strings.ReferencedGVLNotFound));
                  nwLanguageModel.AddError(nvl.MetaObject.ObjectGuid, stMessage);
                  bError = true;
               }
               else
               {
                  NetVarObject var = new NetVarObject(nvl.MetaObject.ObjectGuid, nvl.NetVarProperties, this, false);
                  nwLanguageModel.AddObject(var);
                  bModel = true;
               }
            }
         }

         // remove all task slots from language model
         RemoveTaskSlots(alGuidPool);

         // add the new task slots
         if (bModel || bError)
         {
            // RemoveTaskSlots has already cleared every pooled slot model by now, so stale task
            // POUs disappear even when nothing is added again. A failure here stops before any
            // task slot POU is written.
            if (!nwLanguageModel.AddLanguageModel(xmlwriter))
               return false;

            // Task slot POUs draw their ids from the same pool that was just cleared.
            AddTaskSlots(xmlwriter, nwLanguageModel, alGuidPool);
         }
         else
         {
            // With no model and no error, the netvar model stored under NetVarGVLGuid is removed
            // instead.
            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_metaObject.ProjectHandle, this.NetVarGVLGuid);
         }

         return true;
      }

      /// <summary>
      /// remove all guids from language model
      /// </summary>
      /// <param name="alGuidPool"></param>
      public void RemoveTaskSlots(ArrayList alGuidPool)
      {
         // An empty pool removes nothing. Each removal uses this application's project handle, so
         // _metaObject must be set.
         foreach (Guid guid in alGuidPool)
         {
            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_metaObject.ProjectHandle, guid);
         }
      }

      /// <summary>
      /// inserts a start and end code guid per task to the language model
      /// </summary>
      /// <param name="xmlwriter"></param>
      /// <param name="nwLanguageModel"></param>
      /// <param name="alGuidPool"></param>
      public void AddTaskSlots(System.Xml.XmlWriter xmlwriter, NetVarLanguageModel nwLanguageModel, ArrayList alGuidPool)
      {
         // nSlot runs across all tasks: each start POU and then each end POU takes the next pooled
         // guid as its id. Example: pool [gS1, gE1], task T1 with both codes → start id gS1, end
         // id gE1; a task with no code takes no guid.
         int nSlot = 0;

         // find the taskobject, that belongs to the current application object
         ITaskObject[] tasks = GetTasks();
         foreach (ITaskObject task in tasks)
         {
            // The code lines are looked up by task name, so two tasks with the same name would get
            // the same code.
            ArrayList alStart = nwLanguageModel.GetTaskStartCode(task.Name);
            ArrayList alEnd = nwLanguageModel.GetTaskEndCode(task.Name);

            // create header
            SignatureFlag smf = SignatureFlag.InlineImplicit;
            string stFlag = ((long)smf).ToString();
            string stHeader = "{attribute 'signature_flag' := '" + stFlag + "'}\r\n";
            // create message guid pragma
            string stMessageGuid = "{implicit on} {messageguid '" + MetaObject.ObjectGuid.ToString() + "'}\r\n";

            // book the start code as a pou
            if (alStart.Count > 0)
            {
               // take the name of the task into the pou name.
               string stStartPouName = "NetVarStartCode_" + task.Name;

               // Each generated POU gets its own language-model element, tagged with this
               // application's guid and closed by the two WriteEndElement calls below.
               xmlwriter.WriteStartElement("language-model");
               xmlwriter.WriteAttributeString("application-id", _metaObject.ObjectGuid.ToString());

               xmlwriter.WriteStartElement("pou");
               xmlwriter.WriteAttributeString("name", stStartPouName);
               // The slot is written as the integer value of the TaskSlot member, and task-id ties
               // the POU to its task object.
               xmlwriter.WriteAttributeString("slot", XmlConvert.ToString((int)TaskSlot.TASKSTARTCODE));
               xmlwriter.WriteAttributeString("task-id", XmlConvert.ToString(task.MetaObject.ObjectGuid));
               // The pool holds boxed Guids, so the item is unboxed before XmlConvert formats it.
               xmlwriter.WriteAttributeString("id", XmlConvert.ToString((Guid)alGuidPool[nSlot]));
               nSlot++;

               string stInterfaceStart = "PROGRAM " + stStartPouName + "\r\n";
               stInterfaceStart += "VAR\r\nEND_VAR\r\n";
               xmlwriter.WriteElementString("interface", stHeader + stMessageGuid + stInterfaceStart);

               // The code strings are joined with no separator, so each string must bring its own
               // line end.
               string stBodyStart = string.Empty;
               foreach (string st in alStart)
               {
                  stBodyStart += st;
               }

               stBodyStart += "{implicit off}";
               xmlwriter.WriteElementString("body", stMessageGuid + stBodyStart);

               xmlwriter.WriteEndElement();
               xmlwriter.WriteEndElement();
            }

            // book the end code as another pou
            if (alEnd.Count > 0)
            {
               // Mirrors the start code with the NetVarEndCode_ prefix and the TASKENDCODE slot.
               string stEndPouName = "NetVarEndCode_" + task.Name;

               xmlwriter.WriteStartElement("language-model");
               xmlwriter.WriteAttributeString("application-id", _metaObject.ObjectGuid.ToString());

               xmlwriter.WriteStartElement("pou");
               xmlwriter.WriteAttributeString("name", stEndPouName);
               xmlwriter.WriteAttributeString("slot", XmlConvert.ToString((int)TaskSlot.TASKENDCODE));
               xmlwriter.WriteAttributeString("task-id", XmlConvert.ToString(task.MetaObject.ObjectGuid));
               xmlwriter.WriteAttributeString("id", XmlConvert.ToString((Guid)alGuidPool[nSlot]));
               nSlot++;

               string stInterfaceEnd = "PROGRAM " + stEndPouName + "\r\n";
               stInterfaceEnd += "VAR\r\nEND_VAR\r\n";

               xmlwriter.WriteElementString("interface", stHeader + stMessageGuid + stInterfaceEnd);

               // body
               string stBodyEnd = string.Empty;
               // Joined the same way as the start code, with no separators added.
               foreach (string st in alEnd)
               {
                  stBodyEnd += st;
               }

               stBodyEnd += "{implicit off}";
               xmlwriter.WriteElementString("body", stMessageGuid + stBodyEnd);

               xmlwriter.WriteEndElement();
               xmlwriter.WriteEndElement();
            }
         }
      }
      #endregion
      #endregion

      #region ILibraryProvider Members
      /// <summary>
      /// Returns a target-specific network variable library.
      /// If there is no netvar protocol with the given name a null reference is returned. If there is no netvar protocol
      /// and an emtpy string is passed, the libary is not targer specific and can be used for all runtime versions.
      /// This occurs when running an old application (pre 3.3.0.0) on a device with a runtime version that uses the targer 
      /// specific library system.
      /// The returned value shall be inserted in the language model of this object provider.
      /// </summary>
      /// <param name="stProtocolName">The name of the network variable protocol or an emtpy string (only pre-3.3.0.0)</param>
      /// <returns>the new library or null</returns>
      public INetVarLibrary InsertLibrary(string stProtocolName)
      {
         // An empty protocol name always returns null here.
         if (stProtocolName == string.Empty)
            return null;

         // Target settings come from the nearest device above this application; without one, no
         // library can be chosen and null is returned.
         NetVarTargetSettings ntvs = this.NetVarTargetSettings as NetVarTargetSettings;
         if (ntvs == null)
            return null;

         // The loader comes from the system instance factory and is cast to ILibraryLoader9, which
         // must succeed before the try block is reached.
         ILibraryLoader9 loader = (ILibraryLoader9)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
         Debug.Assert(loader != null);

         string stDisplayName = null;
         // The returned wrapper is built from the protocol's library and display name before any
         // placeholder resolution, and that resolution does not change it.
         NetVarLibrary var = new NetVarLibrary(ntvs.GetLibrary(stProtocolName), ntvs.GetLibraryDisplayName(stProtocolName));

         // The resolver is optional: "as" leaves it null if the component does not implement
         // ILibraryPlaceholderResolution, and only the plain display name is used then.
         ILibraryPlaceholderResolution libPlaceholderResolver = ComponentManager.Singleton.CreateInstance(GUID_PLACEHOLDERRESOLUTION) as ILibraryPlaceholderResolution;

         string placeholderName = default;
         bool bTryPlaceholderResolution = false;

         if (libPlaceholderResolver != null)
         {
            // A nonempty resolved name switches loading below to the system placeholder path.
            stDisplayName =
                  libPlaceholderResolver.ResolvePlaceholder(
                     ntvs.TargetSettings,
                     ntvs.GetLibrary(stProtocolName),
                     ntvs.GetLibraryDefaultName(stProtocolName),
                     out placeholderName
                  );

            if (!string.IsNullOrEmpty(stDisplayName))
               bTryPlaceholderResolution = true;
         }


         // Falls back to the protocol's own display name when resolution gave nothing.
         if (string.IsNullOrEmpty(stDisplayName))
            stDisplayName = ntvs.GetLibraryDisplayName(stProtocolName);

         // With no display name from either source, no library can be loaded and null is returned.
         if (stDisplayName == null || stDisplayName == string.Empty)
            return null;

         string stName=null, stCompany=null, stVersion=null;
         try
         {
            // The display name is split into name, version and company; a string that cannot be
            // parsed returns null.
            if (!((ILibraryLoader3)loader).ParseDisplayName(stDisplayName, out stName, out stVersion, out stCompany))
               return null;

            // If the application already references this library, nothing is loaded and the
            // wrapper is returned without a model update.
            string[] references = ((ILibraryLoader3)loader).GetReferencedLibraries(_metaObject.ProjectHandle, _metaObject.ObjectGuid, stName, stVersion);
            if (references == null || references.Length <= 0)
            {
               if (bTryPlaceholderResolution)
               {
                  // Loads through the system placeholder named "NetVarUdp", using the resolved
                  // display name.
                  string stResolvedName = loader.LoadSystemPlaceholderLibrary(
                     "NetVarUdp",
                     stDisplayName,
                     _metaObject.ProjectHandle,
                     _metaObject.ObjectGuid,
                     GUID_PLACEHOLDERRESOLUTION,
                     false
                  );
                  // An empty result unloads that placeholder and then loads the library directly
                  // by display name.
                  if (string.IsNullOrEmpty(stResolvedName)) // try fallback if resolvedName was empty
                  {

                     ((ILibraryLoader6)loader).UnloadSystemPlaceholderLibrary("NetVarUdp", _metaObject.ProjectHandle, _metaObject.ObjectGuid, GUID_PLACEHOLDERRESOLUTION);
                     loader.LoadLibrary(stDisplayName, _metaObject.ProjectHandle, _metaObject.ObjectGuid, true); // fallback to libman settings
                  }
               }
               else if (stVersion == "*")
               {
                  // find the greatest matching library
                  IManagedLibraryManager mgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);

                  // only check system libraries
                  Version vMax = null;
                  string stMaxLibraryName = null;
                  foreach (IManagedLibrary lib in mgr.GetAllLibraries(true))
                  {
                     // Libraries from any other company are skipped here.
                     if (lib.Company != "System")
                        continue;

                     // case-insensitive match
                     if (lib.Title.ToUpper() != stName.ToUpper())
                        continue;

                     // The comparison is strict, so of two equal versions the first one listed is
                     // kept.
                     if (vMax == null || lib.Version > vMax)
                     {
                        vMax = lib.Version;
                        stMaxLibraryName = lib.DisplayName;
                     }
                  }

                  // nothing found? return null

                  if (vMax == null)
                     return null;

                  // Loads the chosen library; if nothing matched, null was already returned above.
                  loader.LoadLibrary(stMaxLibraryName, _metaObject.ProjectHandle, _metaObject.ObjectGuid, true);
               }
               else
               {
                  // An explicit version is loaded exactly as given in the display name.
                  loader.LoadLibrary(stDisplayName, _metaObject.ProjectHandle, _metaObject.ObjectGuid, true);
               }

               // After a fresh load, the wrapper must update the language model, or null is
               // returned.
               if (!var.UpdateLanguageModel(this))
                  return null;
            }
         }
         catch
         {
            // Any exception while parsing, resolving or loading returns null instead of passing
            // on.
            return null;
         }

         return var;
      }
      #endregion

      #region INetVarLanguagemodelProvider Members

      /// <summary>
      /// Returns a new wrapper on each call, built from the nearest device above the parent; it is
      /// null without a meta object or a device.
      /// </summary>
      public INetVarTargetSettings NetVarTargetSettings
      {
         get
         {
            if (_metaObject == null)
               return null;

            IDeviceObject device = FindDeviceObject(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            if (device == null)
               return null;

            return new NetVarTargetSettings(device);
         }
      }



      public static IDeviceObject FindDeviceObject(int nProjectHandle, Guid guidParent)
      {
         IMetaObject mo = FindDeviceMetaObject(nProjectHandle, guidParent);
         if (mo != null)
            return mo.Object as IDeviceObject;
         else
            return null;
      }

      /// <summary>
      /// The walk includes guidParent itself and moves up one parent at a time until it finds a
      /// device. Passing a device's own guid returns that device at once, which OnDeviceUpdated
      /// relies on; a missing object or the tree root gives null.
      /// </summary>
      public static IMetaObject FindDeviceMetaObject(int nProjectHandle, Guid guidParent)
      {
         while (guidParent != Guid.Empty)
         {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidParent);
            if (mo == null)
               return null;
            else if (mo.Object is IDeviceObject)
               return mo;
            else
               guidParent = mo.ParentObjectGuid;
         }
         return null;
      }
      #endregion

      #region notification
      /// <summary>
      /// Collects, as hashtable keys, the task slot guids of every GVL and NVL that is a sibling of
      /// the event's object under an application. It returns null when the object is missing, has
      /// no parent, or its parent is not an application.
      /// </summary>
      private static Hashtable GetUsedNetVarGuids(object sender, ObjectEventArgs e)
      {
         Hashtable htRet = new Hashtable();
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
         if (mo == null)
            return null;

         if (mo.ParentObjectGuid == Guid.Empty)
            return null;

         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ParentObjectGuid);
         if (mos == null || !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
            return null;

         // add all netvarguids of application into hashtable
         foreach (Guid guid in mos.SubObjectGuids)
         {
            // The object itself is skipped so that its own guids are not counted as taken.
            if (guid == mo.ObjectGuid)
               continue;

            IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guid);

            // GVL
            if (typeof(IGVLObject2).IsAssignableFrom(mosSub.ObjectType))
            {
               IGVLObject2 gvlobject = (IGVLObject2)SystemInstances.ObjectMgr.GetObjectToRead(mosSub.ProjectHandle, mosSub.ObjectGuid).Object;

               // A GVL without netvar properties contributes no guids.
               if (gvlobject.NetVarProperties != null)
               {
                  htRet.Add(gvlobject.NetVarProperties.guidTaskStartSlot, 0);
                  htRet.Add(gvlobject.NetVarProperties.guidTaskEndSlot, 0);
               }
            }

            // NVL library
            if (typeof(INVLObject).IsAssignableFrom(mosSub.ObjectType))
            {
               INVLObject nvl = (INVLObject)SystemInstances.ObjectMgr.GetObjectToRead(mosSub.ProjectHandle, mosSub.ObjectGuid).Object;

               // Only an NVL with netvar properties contributes its slot guid.
               if (nvl.NetVarProperties != null)
                  htRet.Add(nvl.guidTaskSlot, 0);
            }
         }
         return htRet;
      }


      /// <summary>
      /// Depth-first walk that enters only applications and PLC logic objects, so each application
      /// is added before the ones nested under it; other children are checked but not entered.
      /// </summary>
      private static void CollectAllApplications(IMetaObjectStub most, List<Guid> applicationGuids)
      {
         foreach (Guid guid in most.SubObjectGuids)
         {
            IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(most.ProjectHandle, guid);
            if (typeof(ApplicationObject).IsAssignableFrom(mosSub.ObjectType))
            {
               applicationGuids.Add(guid);
            }

            if (typeof(ApplicationObject).IsAssignableFrom(mosSub.ObjectType) ||
               typeof(PELTELOR.ElreVia.PlcLogicObject.IPlcLogicObject).IsAssignableFrom(mosSub.ObjectType)
               )
            {
               // -> search in subtree
               CollectAllApplications(mosSub, applicationGuids);
            }
         }

      }

      static void OnDeviceUpdated(object sender, DeviceEventArgs e)
      {

         // sanity check
         var mosCurrentDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
         // Ignores updates for anything that is not a device object.
         if (mosCurrentDevice == null || !typeof(IDeviceObject).IsAssignableFrom(mosCurrentDevice.ObjectType))
            return;

         // find target settings
         IDeviceObject devobj = FindDeviceObject(e.ProjectHandle, e.ObjectGuid);
         // FindDeviceObject starts at the updated object itself, so this is the updated device; a
         // device without matching target settings ends the handler.
         ITargetSettings ts = GetTargetSettingsById(devobj);
         if (ts == null)
            return;

         ITargetSettings tsOld = null;
         // Old target settings exist only when the args are DeviceEventArgs2 and carry the
         // previous identification.
         if (e is DeviceEventArgs2 e2 && e2.DeviceIdentificationOld != null)
         {
            tsOld = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(e2.DeviceIdentificationOld);
         }

         // fill runtime settings
         int igDefaultSizeForDynamicMemoryAllocation = ts.GetIntValue("runtime_features\\default_dynamic_memory_size", -1);


         // scan tree of current device
         List<Guid> allGuids = new List<Guid>();
         // Collects every application in the subtree below the device, nested ones included.
         CollectAllApplications(mosCurrentDevice, allGuids);

         // for all applications
         foreach (Guid guid in allGuids)
         {

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, guid);

            if (typeof(ApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
               // Each application is fetched for modify, changed, and written back by SetObject
               // below.
               IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid);
               ApplicationObject appobj = mo.Object as ApplicationObject;

               // Any size the user set is replaced by the new target's default, or by -1 when the
               // target gives none.
               appobj.SizeForDynamicMemory = igDefaultSizeForDynamicMemoryAllocation;

               // A target without the boot-on-download tag turns off all three boot options.
               if (!appobj.TargetSupportsBootApplicationOnDownload)
               {
                  appobj.BootApplicationSettings.CreateBootApplicationOnDownload = false;
                  appobj.BootApplicationSettings.CreateBootApplicationOnOnlineChange = false;
                  appobj.BootApplicationSettings.RemindBootApplicationOnProjectClose = false;
               }
               else if (tsOld != null)
               {
                  // If the old target lacked the tag, the new target's defaults are adopted. If
                  // the old target had it, the user's choices are kept; with no old settings,
                  // nothing changes here.
                  bool bBPOD = tsOld.GetBoolValue("runtime_features\\boot_project\\boot_project_on_download_tag", false);
                  if (!bBPOD)
                  {
                     appobj.BootApplicationSettings.CreateBootApplicationOnDownload = ts.GetBoolValue("runtime_features\\boot_project\\boot_project_on_download_default", false);
                     appobj.BootApplicationSettings.CreateBootApplicationOnOnlineChange = ts.GetBoolValue("runtime_features\\boot_project\\boot_project_on_online_change_default", false);
                     appobj.BootApplicationSettings.RemindBootApplicationOnProjectClose = ts.GetBoolValue("runtime_features\\boot_project\\remind_boot_project_default", false);
                  }
               }

               // Checked on its own: online change boot creation is switched off whenever the
               // target does not support it, whatever the branch above did.
               if (!appobj.TargetSupportsBootApplicationOnOnlineChange)
               {
                  appobj.BootApplicationSettings.CreateBootApplicationOnOnlineChange = false;
               }

               SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
         }
      }




      /// <summary>
      /// Sets a new application's dynamic memory size from its target. For a GVL or NVL added under
      /// an application, it regenerates task slot guids that are empty or already used by a
      /// sibling.
      /// </summary>
      private static void OnObjectAdded(object sender, ObjectEventArgs e)
      {
         if (e.ObjectGuid == Guid.Empty)
            return;

         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
         if (mo == null)
            return;

         // if added MetaObject is an ApplicationObject: set dynamic memory property to default value
         if (typeof(ApplicationObject).IsAssignableFrom(mo.Object.GetType()))
         {
            // The default size is written to the instance returned by GetObjectToRead. Without
            // target settings the handler ends here.
            ApplicationObject appobj = mo.Object as ApplicationObject;

            // get the target settings from Device Object
            IDeviceObject devobj = ApplicationObject.FindDeviceObject(mo.ProjectHandle, mo.ParentObjectGuid);
            ITargetSettings ts = GetTargetSettingsById(devobj);
            if (ts == null)
               return;

            // get run-time defined value
            appobj.SizeForDynamicMemory = ts.GetIntValue("runtime_features\\default_dynamic_memory_size", -1);
         }


         if (mo.ParentObjectGuid == Guid.Empty) return;

         // if the parent tree branch is not of interest, return
         IMetaObjectStub parent = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ParentObjectGuid);
         // Only objects whose direct parent is an application go on to the netvar guid checks.
         if (parent == null || !typeof(IApplicationObject).IsAssignableFrom(parent.ObjectType))
            return;

         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
         if (typeof(IGVLObject2).IsAssignableFrom(mos.ObjectType))
         {
            IGVLObject2 gvl = (IGVLObject2)mo.Object;

            // A GVL without netvar properties needs no slot guids.
            if (gvl.NetVarProperties == null) return;

            // get all alternative guids from all subobjects of the application
            Hashtable ht = GetUsedNetVarGuids(sender, e);
            if (ht == null)
               return;

            // New guids are made when either slot guid is empty or already used by a sibling, so
            // that AddTaskSlots never gives two POUs the same id.
            if (gvl.NetVarProperties.guidTaskStartSlot == Guid.Empty
               || ht.ContainsKey(gvl.NetVarProperties.guidTaskStartSlot)
               || gvl.NetVarProperties.guidTaskEndSlot == Guid.Empty
               || ht.ContainsKey(gvl.NetVarProperties.guidTaskEndSlot))
            {
               // The GVL is fetched again for modify, since the instance read above must not be
               // changed; CreateGuids and SetObject then store both new guids.
               IMetaObject moe = SystemInstances.ObjectMgr.GetObjectToModify(gvl.MetaObject.ProjectHandle, gvl.MetaObject.ObjectGuid);
               if (moe == null) return;
               gvl = (IGVLObject2)moe.Object;

               INetVarProperties2 op = gvl.NetVarProperties as INetVarProperties2;
               op.CreateGuids();
               SystemInstances.ObjectMgr.SetObject(moe, true, null);
               return;
            }
         }

         if (typeof(INVLObject2).IsAssignableFrom(mos.ObjectType))
         {
            INVLObject2 nvl = (INVLObject2)mo.Object;

            // get all alternative guids from all subobjects of the application
            Hashtable ht = GetUsedNetVarGuids(sender, e);
            if (ht == null)
               return;

            // An NVL has a single slot guid and goes through the same empty-or-taken check.
            if (nvl.guidTaskSlot == Guid.Empty || ht.ContainsKey(nvl.guidTaskSlot))
            {
               IMetaObject moe = SystemInstances.ObjectMgr.GetObjectToModify(nvl.MetaObject.ProjectHandle, nvl.MetaObject.ObjectGuid);
               if (moe == null) return;
               nvl = (INVLObject2)moe.Object;
               nvl.CreateGuids();
               SystemInstances.ObjectMgr.SetObject(moe, true, null);
            }
         }
      }

      /// <summary>
      /// For a removed GVL or NVL directly under an application, drops its task slot models right
      /// away. It then queues the application for a full model rebuild once the current undo
      /// compound action ends.
      /// </summary>
      static void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
      {
         if (e.MetaObject.Object is IGVLObject || e.MetaObject.Object is INVLObject)
         {
            if (e.MetaObject.ObjectGuid != Guid.Empty &&
               e.MetaObject.ParentObjectGuid != Guid.Empty)
            {
               bool bModified = false;
               int nHandle = e.MetaObject.ProjectHandle;
               IMetaObject moApp = null;
               IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, e.MetaObject.ParentObjectGuid);
               // Only a removal whose parent is an application changes anything.
               if (typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
               {
                  moApp = SystemInstances.ObjectMgr.GetObjectToRead(nHandle, mosParent.ObjectGuid);
                  if (e.MetaObject.Object is IGVLObject)
                  {
                     IGVLObject2 gvl = e.MetaObject.Object as IGVLObject2;
                     // A GVL's slot models are removed only if its netvars were enabled; an NVL's
                     // always are.
                     if (gvl.NetVarProperties != null && gvl.NetVarProperties.Enabled)
                     {
                        SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nHandle, gvl.NetVarProperties.guidTaskStartSlot);
                        SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nHandle, gvl.NetVarProperties.guidTaskEndSlot);
                        bModified = true;
                     }
                  }
                  else if (e.MetaObject.Object is INVLObject)
                  {
                     INVLObject nvlLibrary = e.MetaObject.Object as INVLObject;
                     SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nHandle, nvlLibrary.guidTaskSlot);
                     bModified = true;
                  }
               }

               // The first queued application subscribes to this project's undo manager. Later
               // ones are only added to _applications, and a guid already there is not added
               // again.
               if (bModified)
               {
                  // update the language model after the compound action has ended
                  if (_applications.Count == 0)
                  {
                     _undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nHandle) as IUndoManager2;
                     if (_undoMgr != null)
                     {
                        _undoMgr.AfterEndCompoundAction += new EventHandler(undoMgr_AfterEndCompoundAction);
                     }
                  }
                  if (!_applications.ContainsKey(moApp.ObjectGuid))
                  {
                     _applications.Add(moApp.ObjectGuid, moApp.ProjectHandle);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Rebuilds the model of each queued application that still exists, skipping those deleted in
      /// the same action. It then clears the queue and unsubscribes, so the next removal subscribes
      /// again.
      /// </summary>
      static void undoMgr_AfterEndCompoundAction(object sender, EventArgs e)
      {
         ICollection coll = _applications.Keys;
         foreach (Guid guid in coll)
         {
            int nHandle = (int)_applications[guid];
            IMetaObject mo = null;
            if (SystemInstances.ObjectMgr.ExistsObject(nHandle, guid))
            {
               mo = SystemInstances.ObjectMgr.GetObjectToRead(nHandle, guid);
               if (mo != null)
               {
                  SystemInstances.LanguageModelMgr.PutLanguageModel(mo.Object as IApplicationObject, true);
               }
            }
         }
         _applications.Clear();
         _undoMgr.AfterEndCompoundAction -= new EventHandler(undoMgr_AfterEndCompoundAction);
      }

      /// <summary>
      /// The application to compile is resolved in the primary project; an empty guid or an
      /// unreadable object leaves srcAppl null.
      /// </summary>
      static void OnBeforeCompile(object sender, CompileEventArgs e)
      {
         IApplicationObject2 srcAppl = null;
         if (e.ApplicationGuid != Guid.Empty)
         {
            int nHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nHandle, e.ApplicationGuid);
            if (mo != null)
            {
               srcAppl = mo.Object as IApplicationObject2;
            }
         }

         try
         {
            // Set before any work, so every NetVarLanguageModel built during this compile sees it.
            // The finally block clears it even after the early return below.
            s_bBeforeCompile = true;

            // File links are updated even without a source application; see UpdateFileLinks for
            // which lists are affected.
            UpdateFileLinks(srcAppl);

            if (srcAppl == null) return;
            SystemInstances.LanguageModelMgr.PutLanguageModel(srcAppl, true);
         }
         finally
         {
            s_bBeforeCompile = false;
         }
      }

      #region helpers
      /// <summary>
      /// Refreshes the file links of GVLs and NVLs in the primary project. With appl null, every
      /// GVL and no NVL is updated; with appl set, it updates GVLs without a parent or under appl,
      /// and NVLs under appl.
      /// </summary>
      static void UpdateFileLinks(IApplicationObject2 appl)
      {
         IProject proj = SystemInstances.Engine.Projects.PrimaryProject;

         if (proj == null) return;

         Guid[] _guids = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);

         if (_guids == null || _guids.Length == 0) return;

         foreach (Guid guid in _guids)
         {
            if (guid == Guid.Empty) continue;

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, guid);

            if (typeof(IGVLObject3).IsAssignableFrom(mos.ObjectType))
            {
               // Example: a GVL under another application is skipped when appl is given, but
               // updated when appl is null.
               if (!(mos.ParentObjectGuid != Guid.Empty && appl != null && mos.ParentObjectGuid != appl.MetaObject.ObjectGuid))
               {
                  IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(proj.Handle, guid);
                  if (mo != null)
                  {
                     IGVLObject3 gvl = mo.Object as IGVLObject3;
                     gvl.UpdateFileLink();
                  }
               }
            }
            else if (typeof(INVLObject3).IsAssignableFrom(mos.ObjectType))
            {
               if (appl != null && mos.ParentObjectGuid == appl.MetaObject.ObjectGuid)
               {
                  IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(proj.Handle, guid);
                  if (mo != null)
                  {
                     INVLObject3 nvl = mo.Object as INVLObject3;
                     nvl.UpdateFileLink();
                  }
               }
            }
         }
      }
      #endregion

      #endregion

      /// <summary>
      /// Model key that AddNetVarLanguageModel removes when the application has no netvars.
      /// </summary>
      public Guid NetVarGVLGuid { get { return _netVarGVLGuid; } set { _netVarGVLGuid = value; } }


      /// <summary>
      /// Empty until a meta object is assigned.
      /// </summary>
      public Guid ApplicationGuid
      {
         get
         {
            if (_metaObject != null)
               return _metaObject.ObjectGuid;
            return Guid.Empty;
         }
      }

      /// <summary>
      /// Follows the same path as GetLanguageModel: skip parent applications, require a PLC logic
      /// object, then require a device as its parent. Any other layout gives Guid.Empty, unlike
      /// FindDeviceObject, which accepts any ancestor.
      /// </summary>
      public Guid DeviceGuid
      {
         get
         {
            if (_metaObject == null) return Guid.Empty;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            while (mo.Object != null && mo.Object is IApplicationObject)
               mo = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid);

            if (mo == null || (!(mo.Object is IPlcLogicObject)))
               return Guid.Empty;

            mo = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid);
            if (mo == null || !(mo.Object is IDeviceObject))
               return Guid.Empty;

            return mo.ObjectGuid;

         }
      }

      /// <summary>
      /// Looks only at the direct parent: empty when the parent is not an application, even if one
      /// exists higher up.
      /// </summary>
      public Guid ParentApplicationGuid
      {
         get
         {
            if (_metaObject == null) return Guid.Empty;

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            if (mo == null || (!(mo.Object is IApplicationObject)))
               return Guid.Empty;

            return mo.ObjectGuid;
         }
      }


      [Obsolete("The name 'Name' is not specific enough, use ApplicationName instead (available in IApplicationObject4)")]
      public string Name
      {
         get { return ApplicationName; }
      }

      /// <summary>
      /// Prefers the identification without simulation so a simulated device still resolves to its
      /// real target settings.
      /// </summary>
      private static ITargetSettings GetTargetSettingsById(IDeviceObject devobj)
      {
         if (devobj is IDeviceObject5)
         {
            return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById((devobj as IDeviceObject5).DeviceIdentificationNoSimulation);
         }
         else
         {
            return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
         }
      }

      /// <summary>
      /// A missing device or missing target settings counts as supported, and so does a target that
      /// lacks the setting.
      /// </summary>
      static bool OnlineChangeSupported(int nProjectHandle, Guid guidApplication)
      {
         IDeviceObject devobj = ApplicationObject.FindDeviceObject(nProjectHandle, guidApplication);
         if (devobj == null)
            return true;

         IDeviceIdentification devid = devobj.DeviceIdentification;

         ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devid);
         if (ts == null)
            return true;

         return ts.GetBoolValue("runtime_features\\online_change_supported", true);
      }

      /// <summary>
      /// Limits renaming when the target allows only one application and names a fixed one.
      /// Example: fixed "Application" → renaming to "Application" is allowed silently, "Main" is
      /// refused; with no fixed name, any name is allowed. Any exception allows the rename.
      /// </summary>
      static bool CanRenameApplication(IMetaObjectStub mos, string stPendingName, out bool bSilentMode)
      {
         bSilentMode = false;

         // check "max_number_of_app"
         if (mos != null)
         {
            try
            {
               mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
               // Climbs to the object without a parent and treats that root as the device.
               while (mos.ParentObjectGuid != Guid.Empty)
                  mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
               IDeviceObject devobj = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object as IDeviceObject;

               if (devobj != null)
               {
                  ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
                  if (ts != null && ts.GetIntValue("runtime_features\\max_number_of_apps", -1) == 1)
                  {
                     string stFixedName = ts.GetStringValue("runtime_features\\fixed_app_name", string.Empty);
                     if (stFixedName == string.Empty)
                        return true;
                     else if (stFixedName == stPendingName)
                     {
                        bSilentMode = true;
                        return true;
                     }
                     else
                        return false;
                  }
               }
            }
            catch  { }
         }

         return true;
      }

      /// <summary>
      /// Refuses forbidden names. When the target supports online change, it asks for confirmation
      /// unless in silent mode, then forces a full rebuild and clears the download context. When
      /// online change is not supported, the rename goes through with no prompt and no rebuild.
      /// </summary>
      static void OnObjectRenaming(object sender, ObjectRenamingEventArgs e)
      {
         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
         Debug.Assert(mos != null);
         if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
         {
            bool bSilentMode = false;
            string stMsg = string.Empty;
            if (CanRenameApplication(mos, e.NewName, out bSilentMode))
            {
               if (OnlineChangeSupported(mos.ProjectHandle, mos.ObjectGuid))
               {
                  stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), nameof(Strings.PromptRenameApplication));
                  if (!bSilentMode)
                  {
                     PromptResult promptResult;
                     // The extended prompt also passes the message key, the stub and the new name,
                     // so the message service can handle the question itself.
                     if (!(SystemInstances.Engine.MessageService is IMessageService3))
                     {
                        promptResult = SystemInstances.Engine.MessageService.Prompt(stMsg, PromptChoice.YesNo, PromptResult.No);
                     }
                     else
                     {
                        IMessageService3 ms3 = (IMessageService3)SystemInstances.Engine.MessageService;
                        promptResult = ms3.Prompt(stMsg, PromptChoice.YesNo, PromptResult.No, nameof(Strings.PromptRenameApplication), mos, e.NewName);
                     }
                     // Any answer other than Yes cancels the rename with CancelledByUserException.
                     if (promptResult != PromptResult.Yes)
                     {
                        e.Cancel(new CancelledByUserException());
                        return;
                     }
                  }

                  SystemInstances.LanguageModelMgr.ForceRebuildAll(mos.ObjectGuid);
                  SystemInstances.LanguageModelMgr.ClearDownloadContext(mos.ObjectGuid);
                  return;
               }
            }
            else
            {
               stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), nameof(Strings.ErrorRenameApplicationNotAllowed));
               e.Cancel(new Exception(stMsg));
            }
         }
      }


      // find the taskobject, that belongs to the current application object
      private ITaskObject[] GetTasks()
      {
         // Looks only at direct children and returns the tasks of the first task configuration
         // found; without one, an empty array is returned, so AddTaskSlots writes nothing.
         if (_metaObject == null) return new ITaskObject[0];

         Guid[] subguids = _metaObject.SubObjectGuids;

         foreach (Guid guid in subguids)
         {
            IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, guid);

            // get guids for object to find
            if (typeof(ITaskConfigObject).IsAssignableFrom(mosSub.ObjectType))
            {
               ITaskConfigObject tco = (ITaskConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, guid).Object;

               return tco.Tasks;
            }
         }
         // nothing found
         return new ITaskObject[0];
      }

      public string TargetApplicationName
      {
         get
         {
            if (_metaObject != null)
            {
               return _metaObject.Name;
            }
            return string.Empty;
         }
      }

      /// <summary>
      /// Maps the name whenever the device implements IDeviceObject4, even outside simulation mode.
      /// Example: device "PLC", app "App" → "Sim.PLC.App", 11 characters; a longer result is cut to
      /// its first 49 characters.
      /// </summary>
      public string SimulationApplicationName
      {
         get
         {
            string appName = TargetApplicationName;

            // DeviceGuid is empty while _metaObject is null, so _metaObject is set inside this
            // branch.
            if (DeviceGuid != Guid.Empty)
            {
               IMetaObject device = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, DeviceGuid);
               if (device != null)
               {
                  IDeviceObject4 deviceInterface = device.Object as IDeviceObject4;
                  if (deviceInterface != null)
                  {
                     string mappedName = "Sim." + deviceInterface.MetaObject.Name + "." + appName;
                     if (mappedName.Length > 49)
                        mappedName = mappedName.Substring(0, 49);
                     return mappedName;
                  }
               }
            }

            return appName;
         }
      }

      /// <summary>
      /// Unlike SimulationApplicationName, the "Sim." form is used only while the device is in
      /// simulation mode; otherwise the plain name is returned.
      /// </summary>
      public string ApplicationName
      {
         get
         {
            string appName = _metaObject == null ? string.Empty : _metaObject.Name;

            if (DeviceGuid != Guid.Empty)
            {
               IMetaObject device = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, DeviceGuid);
               if (device != null)
               {
                  IDeviceObject4 deviceInterface = device.Object as IDeviceObject4;
                  if (deviceInterface != null)
                  {
                     if (deviceInterface.SimulationMode)
                     {
                        string mappedName = "Sim." + deviceInterface.MetaObject.Name + "." + appName;
                        if (mappedName.Length > 49)
                           mappedName = mappedName.Substring(0, 49);
                        return mappedName;
                     }
                  }
               }
            }

            return appName;
         }
      }

      /// <summary>
      /// Does nothing while no provider guid is set. Otherwise it creates the provider component
      /// and forwards to it; failures are written to debug output and swallowed.
      /// </summary>
      public void UpdateMemorySettings(IMemorySettings memorySettings)
      {
         if (_memSettingsGuid == Guid.Empty)
            return;

         try
         {
            IMemorySettingsProvider provider = (IMemorySettingsProvider)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(_memSettingsGuid);
            provider.UpdateMemorySettings(memorySettings);
         }
         catch (Exception e)
         {
            Debug.WriteLine("Problem during ApplicationObject.UpdateMemorySettings: " + e.Message);
         }
      }

      /// <summary>
      /// providing the memory settings provider guid
      /// </summary>
      public Guid MemorySettingsProvider { get { return _memSettingsGuid; } set { _memSettingsGuid = value; } }


      #region IGenericInterfaceExtensionProvider Members

      /// <summary>
      /// raise an event
      /// </summary>
      /// <param name="stEvent">the event </param>
      /// <param name="eventData"></param>
      public void RaiseEvent(string stEvent, XmlDocument eventData)
      {
         // Forwards to the base provider made in the constructor, or throws
         // NotImplementedException when that creation failed.
         if (_baseGenericInterfaceExtensionProvider != null)
         {
            _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            return;
         }
         throw new NotImplementedException();
      }

      /// <summary>
      /// event callbacks for generic event (observer)
      /// </summary>
      /// <param name="stEvent">the event</param>
      /// <param name="callback">a pointer to a CGenericEventDelegate implementation</param>
      public void AttachToEvent(string stEvent, GenericEventDelegate callback)
      {
         if (_baseGenericInterfaceExtensionProvider != null)
         {
            _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            return;
         }
         throw new NotImplementedException();
      }

      /// <summary>
      /// detaches a callback
      /// </summary>
      /// <param name="stEvent">the event</param>
      /// <param name="callback">a pointer to a CGenericEventDelegate implementation</param>
      public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
      {
         if (_baseGenericInterfaceExtensionProvider != null)
         {
            _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            return;
         }
         throw new NotImplementedException();
      }

      /// <summary>
      /// The two generic function names that IsFunctionAvailable and CallFunction serve, both
      /// reading or writing the memory settings provider guid.
      /// </summary>
      private static class GenericMethods
      {
         public const string MemorySettingsProviderGetter = "getMemorySettingsProvider";
         public const string MemorySettingsProviderSetter = "setMemorySettingsProvider";
      }

      /// <summary>
      /// checks if a function stFunction is available
      /// </summary>
      /// <param name="stFunction">the function name</param>
      /// <returns>true if it is available</returns>
      /// <exception cref="System.ArgumentNullException">thrown if stFunction is <c>null</c></exception>
      public bool IsFunctionAvailable(string stFunction)
      {
         if (stFunction == null)
            throw new ArgumentNullException(nameof(stFunction));

         // Matching is exact and case-sensitive, and every other name reports false.
         switch (stFunction)
         {
            case GenericMethods.MemorySettingsProviderGetter:
            case GenericMethods.MemorySettingsProviderSetter:
               return true;
         }
         return false;
      }


      /// <summary>
      /// calls a function
      /// </summary>
      /// <param name="stFunction">the function name</param>
      /// <param name="functionData">any data needed for the function call</param>
      /// <returns>a <see cref="System.Xml.XmlDocument"/> containing the return data (or <c>null</c>)</returns>
      /// <exception cref="System.ArgumentNullException">thrown if stFunction or functionData is <c>null</c></exception>
      /// <exception cref="System.NotImplementedException">thrown if callee does not implement the function</exception>
      public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
      {
         if (stFunction == null)
            throw new ArgumentNullException(nameof(stFunction));
         if (functionData == null)
            throw new ArgumentNullException(nameof(functionData));

         // Any other name throws NotImplementedException, and functionData must be non-null even
         // for the getter, which ignores it.
         switch (stFunction)
         {
            case GenericMethods.MemorySettingsProviderGetter:
               return GenericGetMemorySettingsImpl(functionData);
            case GenericMethods.MemorySettingsProviderSetter:
               return GenericSetMemorySettingsImpl(functionData);
         }
         throw new NotImplementedException();
      }


      private XmlDocument GenericGetMemorySettingsImpl(XmlDocument param)
      {
         // Returns a document whose Output root element holds the provider guid in XmlConvert's
         // text form.
         XmlDocument xmlReturn = new XmlDocument();
         xmlReturn.AppendChild(xmlReturn.CreateElement("Output"));
         xmlReturn.DocumentElement.InnerText = XmlConvert.ToString(this.MemorySettingsProvider);
         return xmlReturn;
      }

      private XmlDocument GenericSetMemorySettingsImpl(XmlDocument param)
      {
         // Expects the root element's inner text to be a guid; XmlConvert.ToGuid throws on any
         // other text, and the setter always returns null.
         string stText = param.DocumentElement.InnerText;
         Guid guid = XmlConvert.ToGuid(stText);
         this.MemorySettingsProvider = guid;
         return null;
      }

      #endregion

      #region IApplicationObject3 Members


      public IBootApplicationSettings BootApplicationSettings
      {
         get
         {
            if (_bootAppSettings == null)
            {
               // Needs _metaObject. The device found above the parent becomes part of the settings
               // on first access, and later calls reuse them.
               _bootAppSettings = new BootApplicationSettings(FindDeviceObject(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid));
            }
            return _bootAppSettings;
         }
      }

      /// <summary>
      /// Read from the current device's target settings, with false when the setting is missing.
      /// </summary>
      public bool TargetSupportsBootApplicationOnDownload
      {
         get
         {
            IDeviceObject devobj = FindDeviceObject(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
            return ts.GetBoolValue("runtime_features\\boot_project\\boot_project_on_download_tag", false);
         }
      }

      /// <summary>
      /// Defaults to true when the target does not state it.
      /// </summary>
      public bool TargetSupportsBootApplicationOnOnlineChange
      {
         get
         {
            IDeviceObject devobj = ApplicationObject.FindDeviceObject(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
            return ts.GetBoolValue("runtime_features\\boot_project\\support_boot_project_on_online_change", true);
         }
      }

      /// <summary>
      /// Always false: the boot project is never created together with the parent.
      /// </summary>
      public bool CreateBootProjectWithParent(bool bUserCommand)
      {
         return false;
      }
      #endregion

      #region IApplicationObject4 Members


      /// <summary>
      /// Always true, whatever the target.
      /// </summary>
      public bool OnlineChangePossible
      {
         get { return true; }
      }

      #endregion

      #region IApplicationObject5 Members

      public bool KeepApplicationOnParentOnlineChange
        {
         get
         {
            return _bKeepOnParentOnlineChange;
         }
         set
         {
            _bKeepOnParentOnlineChange = value;
         }
      }


      #endregion

      #region lazy load events
      /// <summary>
      /// Queue shared by all instances, mapping an application guid to its project handle.
      /// OnObjectRemoved fills it, and undoMgr_AfterEndCompoundAction empties it.
      /// </summary>
      private static Hashtable _applications = new Hashtable();
      private PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
      /// <summary>
      /// True while OnAfterLazyLibraryLoad is subscribed, so AttachToLMMLazyLoadEvent does not
      /// subscribe twice.
      /// </summary>
      private static bool s_bLazyLoadAttached = false;
      /// <summary>
      /// The undo manager that undoMgr_AfterEndCompoundAction is attached to, taken from the
      /// project of the first queued removal.
      /// </summary>
      private static PELTELOR.ElreVia.Core.Objects.IUndoManager2 _undoMgr;
      #endregion
   }

}
