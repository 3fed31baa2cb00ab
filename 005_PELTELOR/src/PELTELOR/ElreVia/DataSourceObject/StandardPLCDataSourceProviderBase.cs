/*
 * Base for data sources that read from a standard PLC. It persists the device name, the chosen
 * application guid, language model guids, communication settings and flags. It offers a source
 * tree of devices and applications, and assigning a node through ProviderSource stores the
 * application guid and rebuilds the communication settings from the owning device's address.
 * ObjectCreated inserts the driver library and sets the default address derivation, and
 * DriverInitVersion picks the driver init type variant from the compiler version and communication
 * settings. Subclasses supply type names, protocol, items and language model helpers, and
 * extension events go to an optional component created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public abstract class StandardPLCDataSourceProviderBase :
        GenericObject2,
        IDataSourceObjectWithFlags
    {
        /// <summary>
        /// Component id passed to ComponentManager in the constructor to create the event
        /// forwarder.
        /// </summary>
        private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
        /// <summary>
        /// Stays null when creation failed; RaiseEvent, AttachToEvent and DetachFromEvent then
        /// throw NotImplementedException.
        /// </summary>
        private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

        internal static class Names
        {
            public const string InitFb = "InitProvider";
            public const string InitFbMyInit = "Initialize";
            public const string InitFbMyInitDataSource = "InitializeDataSource";

            /// <summary>
            /// Also the first of the entry names listed by DataSourceProviderLMMEntryProvider.
            /// </summary>
            public const string InitFbGuidKey = "{78DA3743-18E7-4359-AB12-9B9F67022146}";
        }

        #region ILanguageModelGuidEntryProvider-Implementation

        /// <summary>
        /// Tells _lmGuids which entries to keep guids for: InitFbGuidKey, InitFbMyInit and
        /// InitFbMyInitDataSource, but not InitFb.
        /// </summary>
        private class DataSourceProviderLMMEntryProvider : ILanguageModelGuidEntryProvider
        {
            #region ILanguageModelGUIDEntryProvider Members

            public string[] EntryNames
            {
                get
                {
                    return new string[] { Names.InitFbGuidKey,
                                          Names.InitFbMyInit,
                                          Names.InitFbMyInitDataSource
                    };
                }
            }

            #endregion
        }

        #endregion

        #region persistent variables

        #region Obsolete Properties

        /// <summary>
        /// Persists _flags under "Flags". Both directions go through an int cast, so only the low
        /// 32 bits round-trip; for example, flags with the value 5 are stored as 5 and read back as
        /// 5.
        /// </summary>
        [StorageVersion("3.3.1.10")]
        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.None)]
        protected long FlagsForSerialization
        {
            get { return (int)_flags; }
            set { _flags = (DataSourceObjectFlags)(int)value; }
        }
        #endregion

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DeviceName")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        protected string _stDeviceName = string.Empty;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("LMGuids")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        protected LanguageModelGuidHelper _lmGuids = new LanguageModelGuidHelper(new DataSourceProviderLMMEntryProvider());

        /// <summary>
        /// Empty when no source is assigned. AssignProviderSource and ApplicationGuid set it, and
        /// ProviderSource = null clears it.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("AppGuid")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        protected Guid _gdApplication = Guid.Empty;

        /// <summary>
        /// Replaced as a whole by SetDefaultCommunication whenever a source is assigned, so earlier
        /// edits to it are lost.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Communication")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        protected StandardPLCDataSourceCommunication _communication = new StandardPLCDataSourceCommunication();

        #endregion

        #region Construction

        public StandardPLCDataSourceProviderBase()
        {
            try
            {
                // Any creation failure is swallowed and leaves the field null.
                _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// LibraryDisplayName and LibraryPlaceholderName are passed to LibraryUtility in
        /// TryAddDriverLibrary; subclasses override them to insert a different library.
        /// </summary>
        protected virtual string LibraryDisplayName
        {
            get { return Common.DriverLibraryToUse; }
        }

        protected virtual string LibraryPlaceholderName
        {
            get { return "StandardMonitoringDataServer"; }
        }

        #region IDataSourceObject Member

        /// <summary>
        /// Backed by _stDeviceName, which is persisted as "DeviceName".
        /// </summary>
        public virtual string QualifiedName
        {
            get { return _stDeviceName; }

            set { _stDeviceName = value; }
        }

        public virtual Icon Icon { get { return DeviceProviderSourceNode.DEVICE_SOURCE_ICON; } }

        public virtual DataSourceStructuredProvider StructuredView
        {
            get { return DataSourceStructuredProvider.SupportsBoth; }
        }

        

        public virtual IDataSourceEditorPage CreateCommunicationPage(IEditor editor)
        {
            return new StandardPLCDataSourceCommunicationEditor(editor);
        }

        /// <summary>
        /// MetaObject is expected to be set before this is called; only a debug build checks it.
        /// </summary>
        public virtual bool AddLanguageModelSnippet(XmlWriter xmlwriter)
        {
            Debug.Assert(_metaObject != null, "_metaObject != null");

            Obsolete.ProviderLanguageModel_Textual helpGeneration = CreateTextualLanguageModelHelper(xmlwriter);

            return helpGeneration.CreateSnippet();
        }

        public virtual void AddLanguageModelContent(ILanguageModel languageModel, ILanguageModelBuilder3 lmBuilder)
        {
            if (languageModel == null)
                throw new ArgumentNullException("languageModel");
            if (lmBuilder == null)
                throw new ArgumentNullException("lmBuilder");

            // Wraps the language model and builder into a container, and the subclass helper
            // produces the content in Generate.
            ProviderLanguageModel helpGeneration = CreateLanguageModelHelper(new LanguageModelContainer(languageModel, new LanguageModelHelper(lmBuilder)));
            Debug.Assert(helpGeneration != null, "helpGeneration != null");
            helpGeneration.Generate();
        }

        internal LanguageModelGuidHelper LMGuids
        {
            get { return _lmGuids; }
        }

        /// <summary>
        /// Lists the PLC logic devices reachable from this object's own device and keeps only those
        /// whose target settings support ProtocolIdentifier. Each kept device comes back as a node
        /// with its full application subtree.
        /// </summary>
        public virtual IDataSourceProviderSourceNode[] GetPossibleProviderSources(int nProjectHandle, Guid guidObject)
        {
            List<IDataSourceProviderSourceNode> allsources = new List<IDataSourceProviderSourceNode>();
            foreach (IMetaObjectStub logicdevice in Utilities.GetAllPlcLogicDevices(nProjectHandle,
                GetOwnDevice(nProjectHandle, guidObject), true))
            {
                Targetsettings targetsettings = new Targetsettings(logicdevice);
                if (targetsettings.IsProtocolSupported(ProtocolIdentifier))
                    allsources.Add(new DeviceProviderSourceNode(logicdevice, true));
            }

            return allsources.ToArray();
        }

        public virtual IDataSourceProviderSourceNode ProviderSource
        {
            set
            {
                // Null clears only the application guid; _communication keeps its current
                // settings.
                if (value == null)
                {
                    _gdApplication = Guid.Empty;
                    return;
                }

                // Only selectable application nodes are accepted, so a device node throws
                // ArgumentException.
                if ((value.Selectable == false) || (value is ApplicationProviderSourceNode == false))
                    throw new ArgumentException("ProviderSource");

                ApplicationProviderSourceNode appnode = (ApplicationProviderSourceNode)value;
                AssignProviderSource(appnode.ProjectHandle, appnode.ApplicationGuid);
            }
        }

        /// <summary>
        /// Needed by AddLanguageModelSnippet, GetMissingDependencies and
        /// GetOwningAppGuidOfDataserver.
        /// </summary>
        private IMetaObject _metaObject;
        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        #endregion

        public StandardPLCDataSourceCommunication _Communication
        {
            get { return _communication; }
        }

        #region Object overrides

        public override string ToString()
        {
            return TypeName;
        }

        #endregion

        #region Application guid

        public Guid ApplicationGuid
        {
            get { return _gdApplication; }
            // Unlike ProviderSource, this setter changes the guid without rebuilding the
            // communication settings.
            set { _gdApplication = value; }
        }


        /// <summary>
        /// Looks up the device that owns the application and reads its communication address. A
        /// missing device or any exception leaves the address empty. Either way, a new
        /// communication object replaces the old one, discarding settings such as the login type.
        /// </summary>
        private void SetDefaultCommunication(int nProjectHandle, Guid gdApp)
        {
            string stProject = String.Empty;
            try
            {
                IMetaObjectStub deviceStub = Utilities.GetOwningDevice(nProjectHandle, gdApp);

                if (deviceStub != null)
                {
                    stProject = Utilities.GetDeviceCommAddress(deviceStub);
                }
            }
            catch
            {
            }

            _communication = new StandardPLCDataSourceCommunication(stProject);
        }

        #endregion

        #region Extensibility

        /// <summary>
        /// Returns a single message when the connected application no longer exists in MetaObject's
        /// project, and null otherwise.
        /// </summary>
        public virtual string[] GetMissingDependencies()
        {
            if (SystemInstances.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, ApplicationGuid) == false)
                return new string[] { Strings.ConnectedApplicationNotExistingWithoutResult };

            return null;
        }

        #endregion

        #region IObjectExtensibility
        /// <summary>
        /// These three event methods forward to the optional component and throw
        /// NotImplementedException when it could not be created.
        /// </summary>
        public virtual void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            else
                throw new NotImplementedException();
        }

        public virtual void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            else
                throw new NotImplementedException();
        }

        public virtual void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            else
                throw new NotImplementedException();
        }

        static class GenericMethods
        {
            public const string GetMissingDependencies = "GetMissingDependencies";
        }

        /// <summary>
        /// The match is exact and case-sensitive, and GetMissingDependencies is the only name
        /// answered with true.
        /// </summary>
        public virtual bool IsFunctionAvailable(string stFunction)
        {
            switch (stFunction)
            {
                case GenericMethods.GetMissingDependencies:
                    return true;

                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Any other name throws, so callers should check IsFunctionAvailable first.
        /// </summary>
        public virtual XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            switch (stFunction)
            {
                case GenericMethods.GetMissingDependencies:
                    return GenericCallGetMissingDependencies(functionData);

                default:
                    break;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// The parameter is ignored, and the result is null when nothing is missing. One missing
        /// item gives a document of the form
        /// &lt;result&gt;&lt;missingdependency&gt;message&lt;/missingdependency&gt;&lt;/result&gt;,
        /// with one element per message.
        /// </summary>
        private XmlDocument GenericCallGetMissingDependencies(XmlDocument param)
        {
            string[] missingDependencies = GetMissingDependencies();
            if (missingDependencies == null)
                return null;

            XmlDocument retVal = new XmlDocument();
            retVal.AppendChild(retVal.CreateElement("result"));
            foreach (string missingDependency in missingDependencies)
            {
                XmlElement retElem = retVal.CreateElement("missingdependency");
                retElem.InnerText = missingDependency;
                retVal.DocumentElement.AppendChild(retElem);
            }

            return retVal;
        }
        #endregion



        #region IGenericObjectEvents
        public virtual void ObjectCreated(int nProjectHandle, Guid gdObject)
        {
            // First inserts the driver library into the application that contains the new object,
            // then takes the default address derivation from the owning device's target settings.
            TryAddDriverLibrary(nProjectHandle, Common.GetApplicationGuid(nProjectHandle, gdObject));

            // set CommType to suitable default value
            Targetsettings targetsettings = new Targetsettings(Utilities.GetOwningDevice(nProjectHandle, gdObject));
            _communication.AddressDerivationType = targetsettings.DefaultStdPlcCommunicationType;
        }
        #endregion

        protected void TryAddDriverLibrary(int nProjectHandle, Guid gdApplication)
        {
            LibraryUtility.TryToInsertDriverLibrary(nProjectHandle, gdApplication, LibraryPlaceholderName, LibraryDisplayName);
        }

        /// <summary>
        /// Climbs the parent chain from the application, collecting names of application and device
        /// objects only, then reverses the list so the root comes first. For example,
        /// sub-application "Sub" under application "App" under device "PLC" yields "PLC.App.Sub";
        /// other objects in the chain add nothing.
        /// </summary>
        internal string GetApplicationPath(int nProjectHandle, Guid gdApplication)
        {
            IMetaObjectStub moApp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApplication);
            Debug.Assert(moApp != null);

            List<string> lstPath = new List<string>();
            while (moApp != null)
            {
                if (typeof(IApplicationObject).IsAssignableFrom(moApp.ObjectType) || typeof(IDeviceObject).IsAssignableFrom(moApp.ObjectType))
                    lstPath.Add(moApp.Name);
                if (moApp.ParentObjectGuid != Guid.Empty)
                    moApp = SystemInstances.ObjectMgr.GetMetaObjectStub(moApp.ProjectHandle, moApp.ParentObjectGuid);
                else
                    moApp = null;
            }

            lstPath.Reverse();
            return String.Join(".", lstPath.ToArray());
        }

        /// <summary>
        /// Only handles an object whose direct parent is a non-hidden application. From there it
        /// climbs to the first non-hidden device ancestor and returns its guid. In every other
        /// case, including when no such device exists, it returns Guid.Empty.
        /// </summary>
        protected Guid GetOwnDevice(int nProjectHandle, Guid guidObject)
        {
            IMetaObjectStub soObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
            Debug.Assert(soObject != null);
            Debug.Assert(soObject.ParentObjectGuid != Guid.Empty);

            soObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, soObject.ParentObjectGuid);
            Debug.Assert(soObject != null);
            if (typeof(IApplicationObject).IsAssignableFrom(soObject.ObjectType) &&
                typeof(IHiddenObject).IsAssignableFrom(soObject.ObjectType) == false)
            {
                // we are in the root Application

                IMetaObjectStub foundDeviceObject = null;
                while (soObject.ParentObjectGuid != Guid.Empty)
                {
                    soObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, soObject.ParentObjectGuid);
                    Debug.Assert(soObject != null);
                    if (typeof(IDeviceObject).IsAssignableFrom(soObject.ObjectType) &&
                        typeof(IHiddenObject).IsAssignableFrom(soObject.ObjectType) == false)
                    {
                        foundDeviceObject = soObject;
                        break;
                    }
                }
                if (foundDeviceObject != null)
                    return foundDeviceObject.ObjectGuid;
            }

            return Guid.Empty;
        }

        #region IDataSourceObjectFlags

        private DataSourceObjectFlags _flags;

        #endregion

        /// <summary>
        /// True when any bit of flag is set, so for a combined mask a single matching bit is
        /// enough.
        /// </summary>
        public bool HasFlag(DataSourceObjectFlags flag)
        {
            return (_flags & flag) != 0;
        }

        /// <summary>
        /// Sets or clears every bit in flag at once.
        /// </summary>
        public void SetFlag(DataSourceObjectFlags flag, bool value)
        {
            if (value)
                _flags |= flag;
            else
                _flags &= ~flag;
        }

        /// <summary>
        /// Looks only in the primary project, not in MetaObject's project, and returns
        /// "&lt;unknown&gt;" when the application isn't there.
        /// </summary>
        internal string ApplicationName
        {
            get
            {
                if (SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, _gdApplication))
                {
                    IMetaObjectStub pou = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, _gdApplication);

                    return pou.Name;
                }
                else
                    return "<unknown>";
            }
        }

        public abstract string TypeName
        {
            get;
        }

        public abstract IDataSourceItem[] GetItems(bool bStructuredView);

        internal abstract ProviderLanguageModel CreateLanguageModelHelper(LanguageModelContainer lmContainer);
        internal abstract PELTELOR.ElreVia.DataSourceObject.Obsolete.ProviderLanguageModel_Textual CreateTextualLanguageModelHelper(XmlWriter xmlwriter);

        public abstract string ProtocolIdentifier
        {
            get;
        }

        /// <summary>
        /// Appends the version only when it is greater than 1: version 1 gives the base name alone,
        /// and version 3 gives the base name followed by "3".
        /// </summary>
        internal virtual string DriverInitTypeName
        {
            get
            {
                int usedVersion = DriverInitVersion;

                return string.Format(DriverInitTypeNameBase + "{0}", (usedVersion > 1) ? usedVersion.ToString() : string.Empty);
            }
        }

        internal virtual int DriverInitVersion
        {
            get
            {
                if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
                {
                    if (_communication.UpdateWhileInStop)
                        return 4;
                }

                if (CompilerVersions.GE_V35_2)
                {
                    return 3;
                }
                else if (_communication.LoginType != LoginType.Anonymous)
                {
                    return 3;
                }

                if (_communication.AddressDerivationType == PlcCommAddressDerivation.InterruptChannel)
                    return 2;
                else
                    return 1;
            }
        }

        internal abstract string DriverTypeName
        {
            get;
        }

        internal abstract string DriverInitTypeNameBase
        {
            get;
        }

        /// <summary>
        /// Walks up from the dataserver's parent to the first application ancestor, hidden or not,
        /// unlike GetOwnDevice. It returns Guid.Empty at the root and throws when MetaObject is not
        /// set.
        /// </summary>
        protected Guid GetOwningAppGuidOfDataserver()
        {
            if (_metaObject == null)
                throw new InvalidOperationException("No Metaobject");
            int nProjectHandle = _metaObject.ProjectHandle;
            Guid gdObj = _metaObject.ParentObjectGuid;
            while (gdObj != Guid.Empty)
            {
                IMetaObjectStub moParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
                if (typeof(IApplicationObject).IsAssignableFrom(moParent.ObjectType))
                {
                    return moParent.ObjectGuid;
                }
                gdObj = moParent.ParentObjectGuid;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Stores the guid first, then rebuilds the communication settings from it on every call.
        /// </summary>
        protected void AssignProviderSource(int nProjectHandle, Guid gdApplication)
        {
            _gdApplication = gdApplication;

            SetDefaultCommunication(nProjectHandle, gdApplication);
        }

        internal abstract string DriverInitTypeConstantName
        {
            get;
        }
    }
}
