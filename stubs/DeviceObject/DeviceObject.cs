// Part of the stand-in for the platform: the device object, a device of the project made from an
// installed description of the device repository (IDeviceRepository). It keeps the identification of
// its description, its flags, communication settings, parameter values and the order of its children;
// connectors, parameters, attributes and functional children come from the description's <Device>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{7e6b5428-8cb7-4e4e-a0b1-3261c4e6d874}")]
    [StorageVersion("3.3.0.0")]
    public partial class DeviceObject : GenericObject2, IDeviceObject12, IObject2, IOrderedSubObjects2
    {
        /// <summary>The namespace of the device names: devices under one parent (and below one PLC, see DeviceNameConflictChecker) have different names.</summary>
        internal static readonly Guid NAMESPACE = new Guid("{d3757f30-8011-4e06-997f-79ca1a7febe9}");

        static DeviceObject()
        {
            ISVInterceptionProvider provider = ComponentManager.Singleton == null ? null : SystemInstances.ObjectMgr as ISVInterceptionProvider;
            if (provider != null)
                provider.SVNodesPastingInterception += SlotDeviceObject.OnNodesPasting;
        }

        /// <summary>The stand-in updates a device in one step: it is never seen in the middle of an update.</summary>
        public bool IsInUpdate
        {
            get { return false; }
        }

        [DefaultSerialization("Type")]
        private int _nType;

        [DefaultSerialization("Id")]
        private string _stId;

        [DefaultSerialization("Version")]
        private string _stVersion;

        [DefaultSerialization("ModuleId")]
        private string _stModuleId;

        [DefaultSerialization("Disable")]
        private bool _bDisable;

        [DefaultSerialization("SimulationMode")]
        private bool _bSimulationMode;

        [DefaultSerialization("CommunicationSettings")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private CommunicationSettings _communication = new CommunicationSettings();

        /// <summary>The values and comments set on parameters ("d:&lt;id&gt;" for the device's,
        /// "c&lt;connector&gt;:&lt;id&gt;" for a connector's host parameters).</summary>
        [DefaultSerialization("ParameterValues")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Dictionary<string, string> _values = new Dictionary<string, string>();

        [DefaultSerialization("UserManagement")]
        private string _stUserManagement;

        public void UpdateScanInformation(IScanInformation scanInformation)
        {
            _communication.UpdateScanInformation(scanInformation);
        }

        [DefaultSerialization("RightsManagement")]
        private string _stRightsManagement;

        public string RightsManagement
        {
            get { return _stRightsManagement; }
            set { _stRightsManagement = value; }
        }

        private static readonly IStringTable2 s_stringTable = new DeviceStringTable();

        /// <summary>The descriptions of the stand-in repository carry no string tables: a table that resolves no
        /// string; the references that editors make from it keep their own text.</summary>
        public IStringTable2 StringTable
        {
            get { return s_stringTable; }
        }

        private class DeviceStringTable : IStringTable2
        {
        }

        public string UserManagement
        {
            get { return _stUserManagement; }
            set { _stUserManagement = value; }
        }

        [DefaultSerialization("Children")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private List<Guid> _children = new List<Guid>();

        [DefaultDuplication(DuplicationMethod.None)]
        private XmlNode _device;

        [DefaultDuplication(DuplicationMethod.None)]
        private DeviceConnectorCollection _connectors;

        [DefaultDuplication(DuplicationMethod.None)]
        private DeviceParameterList _parameters;

        private IMetaObject _metaObject;

        public DeviceObject()
        {
        }

        internal DeviceObject(IDeviceIdentification identification)
        {
            SetIdentification(identification);
        }

        internal static IDeviceRepository Repository
        {
            get { return (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>Makes the object the device of another description (null: none).</summary>
        internal void SetIdentification(IDeviceIdentification identification)
        {
            _nType = identification == null ? 0 : identification.Type;
            _stId = identification == null ? null : identification.Id;
            _stVersion = identification == null ? null : identification.Version;
            IModuleIdentification module = identification as IModuleIdentification;
            _stModuleId = module == null ? null : module.ModuleId;
            _device = null;
            _connectors = null;
            _parameters = null;
        }

        internal bool IsEmpty
        {
            get { return _stId == null; }
        }

        /// <summary>The &lt;Device&gt; element of the installed description, null where it isn't installed.</summary>
        internal XmlNode DeviceNode
        {
            get
            {
                if (_device == null && !IsEmpty && Repository != null)
                    _device = Repository.GetXmlDeviceNode(DeviceIdentification);
                return _device;
            }
        }

        internal string GetValue(string stKey)
        {
            string stValue;
            return _values.TryGetValue(stKey, out stValue) ? stValue : null;
        }

        internal void SetValue(string stKey, string stValue)
        {
            _values[stKey] = stValue;
        }

        /// <summary>The keys and values whose key starts with the prefix.</summary>
        internal List<KeyValuePair<string, string>> GetValues(string stPrefix)
        {
            return _values.Where(kv => kv.Key.StartsWith(stPrefix, StringComparison.Ordinal)).ToList();
        }

        /// <summary>Removes the value of the key and those of its sub elements and settings.</summary>
        internal void RemoveValues(string stKey)
        {
            foreach (string stOther in _values.Keys.Where(k => k == stKey || k.StartsWith(stKey + ".", StringComparison.Ordinal) || k.StartsWith(stKey + "/", StringComparison.Ordinal)).ToList())
                _values.Remove(stOther);
        }

        internal void ClearValues()
        {
            _values.Clear();
        }

        internal static XmlElement Child(XmlNode node, string stLocalName)
        {
            return node == null ? null : node.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == stLocalName);
        }

        internal static string ChildText(XmlNode node, string stLocalName)
        {
            XmlElement child = Child(node, stLocalName);
            return child == null ? "" : child.InnerText.Trim();
        }

        /// <summary>The interfaces of the connectors of the role.</summary>
        internal string[] GetInterfaces(ConnectorRole role)
        {
            return ((DeviceConnectorCollection)Connectors).Connectors.Where(c => c.ConnectorRole == role).Select(c => c.Interface).ToArray();
        }

        /// <summary>The functional children that the description lists: the GUID of each child's
        /// object factory with the child's name.</summary>
        internal KeyValuePair<Guid, string>[] FunctionalChildren
        {
            get
            {
                XmlElement functional = Child(DeviceNode, "Functional");
                if (functional == null)
                    return new KeyValuePair<Guid, string>[0];
                return functional.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "ChildObject")
                    .Select(e => new KeyValuePair<Guid, string>(new Guid(ChildText(e, "ObjectGuid")), ChildText(e, "ObjectName"))).ToArray();
            }
        }

        /// <summary>The connectors that take more devices (Var adapters) and the slots (Slot adapters).</summary>
        internal IEnumerable<DeviceConnector> ParentConnectors
        {
            get { return ((DeviceConnectorCollection)Connectors).Connectors.Where(c => c.ConnectorRole == ConnectorRole.Parent); }
        }

        #region IDeviceObject

        public virtual IDeviceInfo DeviceInfo
        {
            get
            {
                IDeviceDescription description = IsEmpty || Repository == null ? null : Repository.GetDevice(DeviceIdentification);
                return description != null ? description.DeviceInfo : new MissingDeviceInfo(IsEmpty ? "<Empty>" : _stId + " " + _stVersion + " (not installed)");
            }
        }

        public bool Disable
        {
            get { return _bDisable; }
            set { _bDisable = value; }
        }

        public bool Exclude
        {
            get { return false; }
        }

        public IDeviceIdentification DeviceIdentification
        {
            get
            {
                if (Repository == null)
                    return null;
                // An empty slot is identified as no device: type 0, no id, no version.
                if (IsEmpty)
                    return Repository.CreateDeviceIdentification(0, string.Empty, string.Empty);
                if (string.IsNullOrEmpty(_stModuleId))
                    return Repository.CreateDeviceIdentification(_nType, _stId, _stVersion);
                return Repository.CreateModuleIdentification(_nType, _stId, _stVersion, _stModuleId);
            }
        }

        public IDeviceIdentification DeviceIdentificationNoSimulation
        {
            get { return DeviceIdentification; }
        }

        /// <summary>The interfaces of the Var connectors that take another device: those with fewer child
        /// devices attached than their maximum.</summary>
        public string[] GetPossibleInterfacesForInsert(int nInsertPosition)
        {
            return ParentConnectors.Where(c => c.VarMax > GetAttachedChildren(c.Interface, false).Length).Select(c => c.Interface).Distinct().ToArray();
        }

        /// <summary>The children attached by the interface, in their order: the slots of it (bSlots) or the
        /// devices added to it.</summary>
        internal Guid[] GetAttachedChildren(string stInterface, bool bSlots)
        {
            List<Guid> attached = new List<Guid>();
            foreach (Guid guid in _metaObject == null ? new Guid[0] : _metaObject.SubObjectGuids)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, guid);
                if (!typeof(DeviceObject).IsAssignableFrom(mos.ObjectType))
                    continue;
                DeviceObject child = (DeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, guid).Object;
                SlotDeviceObject slot = child as SlotDeviceObject;
                if (bSlots ? slot != null && slot.SlotInterface == stInterface : slot == null && child.GetInterfaces(ConnectorRole.Child).Contains(stInterface))
                    attached.Add(guid);
            }
            return attached.ToArray();
        }

        public ICommunicationSettings CommunicationSettings
        {
            get { return _communication; }
        }

        public IParameterSet DeviceParameterSet
        {
            get { return _parameters ?? (_parameters = new DeviceParameterList(Child(DeviceNode, "DeviceParameterSet"), this, "d:")); }
        }

        public IConnectorCollection Connectors
        {
            get { return _connectors ?? (_connectors = AddAddedConnectors(new DeviceConnectorCollection(DeviceNode, this))); }
        }

        public IDeviceAttributesCollection Attributes
        {
            get { return new DeviceAttributes(Child(DeviceNode, "Functional")); }
        }

        public ICustomItemList CustomItems
        {
            get { return null; }
        }

        /// <summary>A device whose description sets the functional attribute StdCommunicationLink (other
        /// than "false" or "0") is reached by its own gateway connection.</summary>
        public bool AllowsDirectCommunication
        {
            get
            {
                string stLink = Attributes["StdCommunicationLink"];
                return stLink != null && stLink.ToLowerInvariant() != "false" && stLink != "0";
            }
        }

        public IDriverInfo DriverInfo
        {
            get { return new DeviceDriverInfo(Child(DeviceNode, "DriverInfo"), this); }
        }

        /// <summary>The object types of the functional children whose factories are loaded.</summary>
        public Guid[] FunctionalChildrenTypeGuids
        {
            get
            {
                return FunctionalChildren.Where(c => ComponentManager.Singleton.GetPlugInType(c.Key) != null)
                    .Select(c => TypeGuidAttribute.FromType(((IObjectFactory)ComponentManager.Singleton.CreateInstance(c.Key)).ObjectType).Guid).ToArray();
            }
        }

        public bool SimulationMode
        {
            get { return _bSimulationMode; }
            set { _bSimulationMode = value; }
        }

        public IIoModuleIterator CreateModuleIterator()
        {
            return new DeviceModuleIterator(this);
        }

        /// <summary>Empties the slot that holds the plugged device; the device's children go with it.</summary>
        public void UnplugDeviceFromSlot(Guid deviceGuid)
        {
            int nProjectHandle = _metaObject.ProjectHandle;
            foreach (Guid child in SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, deviceGuid).SubObjectGuids)
                SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, child);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, deviceGuid);
            SlotDeviceObject slot = mo.Object as SlotDeviceObject;
            if (slot != null)
                slot.Unplug();
            SlotDeviceObject.SetObjectUndoable(mo, slot != null);
            if (slot == null)
                throw new ArgumentException("The object is no slot of a device.");
            SystemInstances.ObjectMgr.RenameObject(nProjectHandle, deviceGuid, slot.SlotName);
        }

        #endregion

        #region IObject

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return 0;
        }

        public bool CanRename
        {
            get { return true; }
        }

        /// <summary>A device's name is an IEC identifier.</summary>
        public bool CheckName(string stName)
        {
            return stName != null && Regex.IsMatch(stName, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        /// <summary>A device goes under a device or an explicit connector whose parent connector has the
        /// interface of one of its child connectors (a device's, as Add Device, only while that connector takes
        /// more devices); without a child connector it stands at the top.</summary>
        public virtual bool AcceptsParentObject(IObject parentObject)
        {
            string[] interfaces = GetInterfaces(ConnectorRole.Child);
            if (parentObject == null)
                return interfaces.Length == 0;
            if (parentObject is IExplicitConnector)
                return interfaces.Contains(((IExplicitConnector)parentObject).Interface);
            DeviceObject parent = parentObject as DeviceObject;
            return parent != null && parent.GetPossibleInterfacesForInsert(-1).Intersect(interfaces).Any();
        }

        public bool AcceptsTopLevel(int nProjectHandle)
        {
            return AcceptsParentObject(null);
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return true;
        }

        public Guid Namespace
        {
            get { return NAMESPACE; }
        }

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            return null;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return null; }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return null; }
        }

        #endregion

        #region IOrderedSubObjects2

        public void AddChild(Guid childGuid, int nIndex)
        {
            if (nIndex < 0 || nIndex > _children.Count)
                _children.Add(childGuid);
            else
                _children.Insert(nIndex, childGuid);
        }

        public void RemoveChild(IMetaObject childMetaObject)
        {
            _children.Remove(childMetaObject.ObjectGuid);
        }

        public int GetChildIndex(Guid childGuid)
        {
            return _children.IndexOf(childGuid);
        }

        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        public void ClearChildren()
        {
            _children.Clear();
        }

        #endregion

        /// <summary>What is known of a device whose description isn't installed (or of an empty slot).</summary>
        private class MissingDeviceInfo : IDeviceInfo
        {
            internal MissingDeviceInfo(string stName)
            {
                Name = stName;
            }

            public string Name { get; private set; }

            public string Description
            {
                get { return ""; }
            }

            public string Vendor
            {
                get { return ""; }
            }

            public string OrderNumber
            {
                get { return ""; }
            }

            public int[] Categories
            {
                get { return new int[0]; }
            }

            public string[] Families
            {
                get { return new string[0]; }
            }

            public System.Drawing.Icon Icon
            {
                get { return null; }
            }

            public System.Drawing.Image Image
            {
                get { return null; }
            }

            public IRepositoryFileReferenceCollection AdditionalFiles
            {
                get { return null; }
            }
        }

        private class DeviceAttributes : IDeviceAttributesCollection
        {
            private readonly XmlElement _functional;

            internal DeviceAttributes(XmlElement functional)
            {
                _functional = functional;
            }

            public string this[string stName]
            {
                get
                {
                    XmlElement attribute = _functional == null ? null : _functional.ChildNodes.OfType<XmlElement>()
                        .FirstOrDefault(e => e.LocalName == "Attribute" && e.GetAttribute("name") == stName);
                    return attribute == null ? null : attribute.InnerText.Trim();
                }
            }
        }

    }
    /// <summary>A slot of a device (its description's Slot adapter): empty, or holding the device plugged
    /// into it, which then is this object itself.</summary>
    [TypeGuid("{085766fd-043e-4545-8e8d-d651d56d5d3b}")]
    [StorageVersion("3.3.0.0")]
    public class SlotDeviceObject : DeviceObject, ISlotDeviceObject
    {
        [DefaultSerialization("SlotInterface")]
        private string _stInterface;

        [DefaultSerialization("SlotName")]
        private string _stSlotName;

        public SlotDeviceObject()
        {
        }

        /// <summary>A device pasted on an empty slot that fits it is plugged into the slot (as Plug Device does,
        /// with the pasted device's values and name); its pasted children go below the slot.</summary>
        internal static void OnNodesPasting(IStructuredView sender, SVNodesPastingEventArgs e)
        {
            IMetaObjectStub mos = e.DestNodeGuid == Guid.Empty ? null : SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.DestNodeGuid);
            if (mos == null || mos.ObjectType != typeof(SlotDeviceObject) || e.ObjectsToPaste == null)
                return;
            SlotDeviceObject slot = (SlotDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.DestNodeGuid).Object;
            IPastedObject pasted = e.ObjectsToPaste.Cast<IPastedObject>().FirstOrDefault(p => p.ParentSVNodeGuid == e.DestNodeGuid && p.Object is DeviceObject
                && ((DeviceObject)p.Object).GetInterfaces(ConnectorRole.Child).Contains(slot.SlotInterface));
            if (!slot.IsEmpty || pasted == null)
                return;
            DeviceObject device = (DeviceObject)pasted.Object;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.DestNodeGuid);
            slot = (SlotDeviceObject)mo.Object;
            slot.SetIdentification(device.DeviceIdentification);
            foreach (KeyValuePair<string, string> value in device.GetValues(""))
                slot.SetValue(value.Key, value.Value);
            slot.Disable = device.Disable;
            slot.SimulationMode = device.SimulationMode;
            SetObjectUndoable(mo, true);
            Guid conflicting;
            SystemInstances.ObjectMgr.RenameObject(e.ProjectHandle, e.DestNodeGuid, SystemInstances.ObjectMgr.GetUniqueName(e.ProjectHandle, mo.ParentObjectGuid, NAMESPACE, pasted.Name, out conflicting));
            new DeviceObjectFactory().ObjectCreated(e.ProjectHandle, e.DestNodeGuid);
            e.ObjectsToPaste.Remove(pasted);
            foreach (IPastedObject child in e.ObjectsToPaste)
                if (child.ParentSVNodeGuid == pasted.ObjectGuid)
                    child.ParentSVNodeGuid = e.DestNodeGuid;
        }

        /// <summary>Sets the slot's object as a step that Undo takes back (the object manager records a set
        /// object only while it records modifications), so that Undo unplugs a device plugged, or plugs one unplugged.</summary>
        internal static void SetObjectUndoable(IMetaObject mo, bool bCommit)
        {
            SystemInstances.ObjectMgr.SetObjectModificationRecording(mo.ProjectHandle, true, null);
            try
            {
                SystemInstances.ObjectMgr.SetObject(mo, bCommit, null);
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObjectModificationRecording(mo.ProjectHandle, false, null);
            }
        }

        internal SlotDeviceObject(string stInterface, string stSlotName)
        {
            _stInterface = stInterface;
            _stSlotName = stSlotName;
        }

        /// <summary>The interface of the connector that the slot belongs to.</summary>
        internal string SlotInterface
        {
            get { return _stInterface; }
        }

        /// <summary>The name of the slot while it is empty.</summary>
        internal string SlotName
        {
            get { return _stSlotName; }
        }

        public IDeviceObject GetDeviceObject()
        {
            return IsEmpty ? null : this;
        }

        public override bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IDeviceObject;
        }

        internal void Unplug()
        {
            SetIdentification(null);
            ClearValues();
            Disable = false;
            SimulationMode = false;
            CommunicationSettings.Gateway = Guid.Empty;
            CommunicationSettings.Address = null;
        }
    }
}
