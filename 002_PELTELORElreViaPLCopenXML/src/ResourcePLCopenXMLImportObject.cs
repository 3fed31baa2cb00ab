/*
 * Imports a PLCopen resource as an application object and builds the import tree below it. The
 * constructor collects tasks and global variable lists in document order, then the extra-data
 * elements of each supported kind, nested applications included. Import picks the target from the
 * parent's type: under an application, PLC logic or folder a new application is added. Under any
 * other parent it goes under the parent's first PLC logic child, reusing a same-named application
 * there and removing the others, and the parent device gets it as I/O application. CompareTo keeps
 * configurations and resources in file order.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class ResourcePLCopenXMLImportObject : AbstractPLCopenXMLImportObject, IComparable<IPLCopenXMLImportObject>
    {
        /// <summary>
        /// The factory and the application component GUID are shared by all resource import
        /// objects.
        /// </summary>
        private static IObjectFactory s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{ECADC42E-716E-4ff3-A93C-0CD143F9743F}"));
        private static readonly Guid GUID_APPLICATIONOBJECT = new Guid("{639B491F-5557-464c-AF91-1471BAC9F549}");

        private string _stName;
        private IPLCopenXMLImportObject[] _children;
        #region constructor

        internal ResourcePLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            // A resource needs a name because Import matches existing applications against it.
            if (!rootElement.HasAttribute("name"))
            {
                throw new XmlSchemaException(Resources.ImportError_Resource_NameMissing);
            }
            _stName = rootElement.GetAttribute("name");
            LList<IPLCopenXMLImportObject> children = new LList<IPLCopenXMLImportObject>();
            // Only direct task and globalVars elements become children here; other element kinds
            // come from the extra-data lookups below.
            foreach (XmlNode node in rootElement.ChildNodes)
            {
                if (node is XmlElement && node.Name == "task")
                {
                    children.Add(new TaskPLCopenXMLImportObject(this, (XmlElement)node));
                }
                else if (node is XmlElement && node.Name == "globalVars")
                {
                    children.Add(new GlobalVarsPLCopenXMLImportObject(this, (XmlElement)node));
                }
            }
            // Children are grouped by kind in this fixed order, not by their position in the file,
            // so e.g. every data type comes before every POU in Children.
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/datatype"))
                children.Add(new DataTypePLCopenXMLImportObject(this, node));
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/pou"))
                children.Add(new POUPLCopenXMLImportObject(this, node));
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/interface"))
                children.Add(new InterfacePLCopenXMLImportObject(this, node));
            // A nested application becomes another resource import object with this one as parent,
            // so the tree can nest further.
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/application"))
                children.Add(new ResourcePLCopenXMLImportObject(this, node));
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/union"))
                children.Add(new UnionPLCopenXMLImportObject(this, node));
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/libraries"))
                children.Add(new LibrariesPLCopenXMLImportObject(this, node));
            foreach (XmlElement node in GetPPXDataElements(rootElement, "/customobject"))
                children.Add(new CustomerSpecificPLCopenXMLImportObject(this, node));

            _children = children.ToArray();
        }
        #endregion

        #region IPLCopenXMLImportObject Members

        /// <summary>
        /// Set once in the constructor; Import never changes it.
        /// </summary>
        public override IPLCopenXMLImportObject[] Children
        {
            get
            {
                return _children;
            }
        }

        public override PLCopenXMLObjectType Type
        {
            get
            {
                return PLCopenXMLObjectType.resource;
            }
        }

        public override string Name
        {
            get
            {
                return _stName;
            }
        }

        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            if (parentObjectGuid == Guid.Empty) return Guid.Empty; // is already done while importing configurations

            // The parent must already exist; a missing stub trips the assertion in debug builds.
            IMetaObjectStub stubParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentObjectGuid);
            Debug.Assert(!(stubParent == null));

            // The build property is read once and used by whichever branch adds or updates the
            // application.
            IBuildProperty build = GetBuildProperty(RootElement, true, reporter);
            IApplicationObject application;
            // All three parent kinds below take the same path: a new application with its extra
            // data, added under the parent.
            if (typeof(IApplicationObject).IsAssignableFrom(stubParent.ObjectType))
            { // resource to application
                application = ComponentManager.Singleton.CreateInstance(GUID_APPLICATIONOBJECT) as IApplicationObject;
                ReadCustomerAddData(RootElement["addData"], application, PLCopenXMLObjectType.resource, reporter);
                return AddObject(nProjectHandle, parentObjectGuid, Name, application, build, reporter);
            }
            else if (typeof(IPlcLogicObject).IsAssignableFrom(stubParent.ObjectType))
            { // resource to device
                application = ComponentManager.Singleton.CreateInstance(GUID_APPLICATIONOBJECT) as IApplicationObject;
                ReadCustomerAddData(RootElement["addData"], application, PLCopenXMLObjectType.resource, reporter);
                return AddObject(nProjectHandle, parentObjectGuid, Name, application, build, reporter);
            }
            else if (typeof(IFolderObject).IsAssignableFrom(stubParent.ObjectType))
            { // resource to application configuration
                application = ComponentManager.Singleton.CreateInstance(GUID_APPLICATIONOBJECT) as IApplicationObject;
                ReadCustomerAddData(RootElement["addData"], application, PLCopenXMLObjectType.resource, reporter);
                return AddObject(nProjectHandle, parentObjectGuid, Name, application, build, reporter);
            }
            else
            {
                // For any other parent, such as a device, the application goes under the first
                // child that is PLC logic; with no such child nothing is imported and Guid.Empty
                // is returned.
                Guid guidParentDevice = Guid.Empty;
                foreach (Guid guidChild in stubParent.SubObjectGuids)
                {
                    if (typeof(IPlcLogicObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild).ObjectType))
                    {
                        guidParentDevice = guidChild;
                        break;
                    }
                }
                if (guidParentDevice != Guid.Empty)
                {
                    IMetaObjectStub deviceApplicationStub;
                    Guid guidApplication = Guid.Empty;
                    IMetaObject deviceMeta2Modify = null;
                    IApplicationObject deviceApplicationObject;
                    IMetaObject device2Modify = null;
                    // Each existing application under the PLC logic is reused when its name
                    // matches this resource's name, ignoring case; applications with any other
                    // name are removed from the project.
                    foreach (Guid guidChild in SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidParentDevice).SubObjectGuids)
                    {
                        deviceApplicationStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild);
                        if (typeof(IApplicationObject).IsAssignableFrom(deviceApplicationStub.ObjectType))
                        {
                            if (string.Equals(deviceApplicationStub.Name, Name, StringComparison.OrdinalIgnoreCase))
                            {
                                guidApplication = guidChild;
                                deviceMeta2Modify = null;
                                try
                                {
                                    // A matched application keeps its identity: it receives the
                                    // build property and extra data in place rather than being
                                    // replaced.
                                    deviceMeta2Modify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidApplication);
                                    if (deviceMeta2Modify != null)
                                    {
                                        deviceMeta2Modify.AddProperty(build);
                                    }
                                    ReadCustomerAddData(RootElement["addData"], deviceMeta2Modify.Object, PLCopenXMLObjectType.resource, reporter);
                                }
                                finally
                                {
                                    // Writing back in finally stores the change even when reading
                                    // the extra data throws.
                                    if (deviceMeta2Modify != null && deviceMeta2Modify.IsToModify)
                                        SystemInstances.ObjectMgr.SetObject(deviceMeta2Modify, true, null);
                                }
                            }
                            else
                                SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, guidChild);
                        }
                    }
                    // Only when no application matched is a new one created under the PLC logic.
                    if (guidApplication == Guid.Empty)
                    {
                        deviceApplicationObject = ComponentManager.Singleton.CreateInstance(GUID_APPLICATIONOBJECT) as IApplicationObject;
                        ReadCustomerAddData(RootElement["addData"], deviceApplicationObject, PLCopenXMLObjectType.resource, reporter);
                        guidApplication = AddObject(nProjectHandle, guidParentDevice, Name, deviceApplicationObject, build, reporter);
                    }
                    try
                    {
                        // The parent itself is then opened for modification so its driver can take
                        // the application as I/O application.
                        device2Modify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, parentObjectGuid);
                        if (device2Modify.Object is IDeviceObject2)
                        {
                            IDeviceObject2 device = device2Modify.Object as IDeviceObject2;
                            IDriverInfo2 driverInfo = device.DriverInfo as IDriverInfo2;
                            // If the driver cannot take an I/O application, the application GUID
                            // is still returned but the driver keeps its previous setting.
                            if (driverInfo != null && driverInfo.CanSetIoApplication)
                            {
                                driverInfo.IoApplication = guidApplication;
                                // The download context of the newly set application is cleared and
                                // the parent's language model is removed.
                                if (driverInfo.IoApplication != Guid.Empty)
                                    SystemInstances.LanguageModelMgr.ClearDownloadContext(driverInfo.IoApplication);
                                SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nProjectHandle, device2Modify.ObjectGuid);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw (ex);
                    }
                    finally
                    {
                        if (device2Modify != null && device2Modify.IsToModify)
                            SystemInstances.ObjectMgr.SetObject(device2Modify, true, null);
                    }
                    // The returned GUID is that of the reused or new application, not of the PLC
                    // logic it sits under.
                    return guidApplication;
                }
            }
            return Guid.Empty;
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }

        #endregion

        #region IComparable<IPLCopenXMLImportObject> Members

        public override int CompareTo(IPLCopenXMLImportObject other)
        {
            // Against another configuration or resource the result is the difference of positions
            // in each object's parent's Children, e.g. index 1 against index 4 gives -3 so this
            // one sorts first; other kinds fall back to the base ordering.
            if (other is ConfigurationPLCopenXMLImportObject)
            {
                return GetIndex(this) - GetIndex(other);
            }
            else if (other is ResourcePLCopenXMLImportObject)
            {
                return GetIndex(this) - GetIndex(other);
            }

            return base.CompareTo(other);
        }

        private int GetIndex(IPLCopenXMLImportObject importObject)
        {
            // Root objects count as index 0, and an object absent from its parent's Children gives
            // -1.
            if (importObject.Parent != null)
            {
                return Array.IndexOf<IPLCopenXMLImportObject>(importObject.Parent.Children, importObject);
            }

            return 0;
        }

        #endregion
    }
}
