// Part of the stand-in for the platform: the project objects of the application composer: a module
// instance (module, parameter values, I/O mappings, top-level data), below it one slot object a slot
// of its module, and below a slot the sub-module instances or references to other instances.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public abstract class ComposerObject : GenericObject2, IObject
    {
        public IMetaObject MetaObject { get; set; }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return AcceptsParentObject(parentObject) ? 0 : 1;
        }

        public bool CanRename { get { return true; } }

        public bool CheckName(string stName)
        {
            return !string.IsNullOrEmpty(stName) && (char.IsLetter(stName[0]) || stName[0] == '_')
                && stName.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        public abstract bool AcceptsParentObject(IObject parentObject);
        public abstract bool AcceptsChildObject(Type childObjectType);

        public Guid Namespace { get { return Guid.Empty; } }

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            return string.Empty;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return string.Empty;
        }

        public IEmbeddedObject[] EmbeddedObjects { get { return new IEmbeddedObject[0]; } }

        public IUniqueIdGenerator UniqueIdGenerator { get { return null; } }

        /// <summary>The object of the guid in this object's project, read only, or null.</summary>
        protected IObject Read(Guid guid)
        {
            if (MetaObject == null || guid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, guid))
                return null;
            return SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, guid).Object;
        }

        protected IEnumerable<IObject> Children
        {
            get { return MetaObject == null ? System.Linq.Enumerable.Empty<IObject>() : MetaObject.SubObjectGuids.Select(g => Read(g)).Where(o => o != null); }
        }
    }

    [TypeGuid("{6B0D1C0E-5A47-4E8C-9F0B-2C1E6A4D7B31}")]
    [StorageVersion("3.3.0.0")]
    public class ModuleInstanceObject : ComposerObject, IModuleInstanceObject, IModuleInstanceToplevelInfoW
    {
        private string m_stModuleName = "";
        private bool m_bToplevel;
        private string[] m_paramIds = new string[0];
        private string[] m_paramValues = new string[0];
        private string[] m_ioIds = new string[0];
        private int[] m_ioKinds = new int[0];
        private string[] m_ioTexts = new string[0];
        private string m_stHome;
        private string[] m_taskNames = new string[3];
        private string[] m_instRefIds = new string[0];
        private string[] m_instRefTexts = new string[0];

        public ModuleInstanceObject()
        {
        }

        public ModuleInstanceObject(string stModuleName, bool bToplevel)
        {
            m_stModuleName = stModuleName;
            m_bToplevel = bToplevel;
        }

        [DefaultSerialization("ModuleName")]
        [StorageVersion("3.3.0.0")]
        private string ModuleName { get { return m_stModuleName; } set { m_stModuleName = value; } }

        [DefaultSerialization("Toplevel")]
        [StorageVersion("3.3.0.0")]
        private bool Toplevel { get { return m_bToplevel; } set { m_bToplevel = value; } }

        [DefaultSerialization("ParamIds")]
        [StorageVersion("3.3.0.0")]
        private string[] ParamIds { get { return m_paramIds; } set { m_paramIds = value; } }

        [DefaultSerialization("ParamValues")]
        [StorageVersion("3.3.0.0")]
        private string[] ParamValues { get { return m_paramValues; } set { m_paramValues = value; } }

        [DefaultSerialization("IoIds")]
        [StorageVersion("3.3.0.0")]
        private string[] IoIds { get { return m_ioIds; } set { m_ioIds = value; } }

        [DefaultSerialization("IoKinds")]
        [StorageVersion("3.3.0.0")]
        private int[] IoKinds { get { return m_ioKinds; } set { m_ioKinds = value; } }

        [DefaultSerialization("IoTexts")]
        [StorageVersion("3.3.0.0")]
        private string[] IoTexts { get { return m_ioTexts; } set { m_ioTexts = value; } }

        [DefaultSerialization("Home")]
        [StorageVersion("3.3.0.0")]
        private string Home { get { return m_stHome; } set { m_stHome = value; } }

        [DefaultSerialization("TaskNames")]
        [StorageVersion("3.3.0.0")]
        private string[] TaskNames { get { return m_taskNames; } set { m_taskNames = value; } }

        [DefaultSerialization("InstRefIds")]
        [StorageVersion("3.3.0.0")]
        private string[] InstRefIds { get { return m_instRefIds; } set { m_instRefIds = value; } }

        [DefaultSerialization("InstRefInstances")]
        [StorageVersion("3.3.0.0")]
        private string[] InstRefInstances { get { return m_instRefTexts; } set { m_instRefTexts = value; } }

        private string[] m_dataKeys = new string[0];
        private string[] m_dataValues = new string[0];

        /// <summary>The items of the extensions' instance data: "prefix/dataId/key", and the value as "i:42" or "s:text".</summary>
        [DefaultSerialization("DataKeys")]
        [StorageVersion("3.3.0.0")]
        private string[] DataKeys { get { return m_dataKeys; } set { m_dataKeys = value; } }

        [DefaultSerialization("DataValues")]
        [StorageVersion("3.3.0.0")]
        private string[] DataValues { get { return m_dataValues; } set { m_dataValues = value; } }

        public IInstanceData GetInstanceData(string stPrefix, string stDataId)
        {
            IModuleInstanceDataFactory2 factory = ComposerHelper.Extensions
                .Where(e => string.Equals(e.ExtensionPrefix, stPrefix, StringComparison.OrdinalIgnoreCase))
                .SelectMany(e => e.InstanceDataFactories ?? new IModuleInstanceDataFactory[0])
                .OfType<IModuleInstanceDataFactory2>()
                .FirstOrDefault(f => f.DataId == stDataId);
            if (factory == null)
                return null;
            DataDict dict = new DataDict(this, stPrefix + "/" + stDataId + "/");
            return factory.Create(dict, dict, MetaObject != null && MetaObject.IsToModify);
        }

        /// <summary>The stored items of one extension's data, read and written through the instance's arrays.</summary>
        private class DataDict : IModuleDataDictW, IModuleDataElemFactory
        {
            private readonly ModuleInstanceObject m_owner;
            private readonly string m_stKeyPrefix;

            internal DataDict(ModuleInstanceObject owner, string stKeyPrefix)
            {
                m_owner = owner;
                m_stKeyPrefix = stKeyPrefix;
            }

            public IModuleDataElem Get(string stKey)
            {
                int i = Array.IndexOf(m_owner.m_dataKeys, m_stKeyPrefix + stKey);
                if (i < 0)
                    return null;
                string st = m_owner.m_dataValues[i];
                return new DataItem(st.StartsWith("i:") ? (object)int.Parse(st.Substring(2)) : st.Substring(2));
            }

            public void Set(string stKey, IModuleDataElem elem)
            {
                object value = elem is IModuleDataItem ? ((IModuleDataItem)elem).Value : null;
                string st = value is int ? "i:" + value : "s:" + value;
                int i = Array.IndexOf(m_owner.m_dataKeys, m_stKeyPrefix + stKey);
                if (i < 0)
                {
                    m_owner.m_dataKeys = m_owner.m_dataKeys.Concat(new[] { m_stKeyPrefix + stKey }).ToArray();
                    m_owner.m_dataValues = m_owner.m_dataValues.Concat(new[] { st }).ToArray();
                }
                else
                    m_owner.m_dataValues[i] = st;
            }

            public IModuleDataDictW CreateDict()
            {
                return this;
            }

            public IModuleDataItem CreateItem(object value)
            {
                return new DataItem(value);
            }
        }

        private class DataItem : IModuleDataItem
        {
            internal DataItem(object value)
            {
                Value = value;
            }

            public object Value { get; private set; }
        }

        public override bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject == null || parentObject is IModuleSlotObject;
        }

        public override bool AcceptsChildObject(Type childObjectType)
        {
            return typeof(IModuleSlotObject).IsAssignableFrom(childObjectType);
        }

        public Guid InstanceGuid { get { return MetaObject == null ? Guid.Empty : MetaObject.ObjectGuid; } }

        public string InstanceName { get { return MetaObject == null ? null : MetaObject.Name; } }

        public string ModulePath
        {
            get { return m_stModuleName; }
        }

        public IModule MetaData
        {
            get { return ComposerHelper.Repository.Find(m_stModuleName); }
        }

        public IModuleInstanceToplevelInfo ToplevelInfo { get { return m_bToplevel ? this : null; } }

        public IModuleInstanceToplevelInfoW ToplevelInfoW { get { return m_bToplevel ? this : null; } }

        public IModuleSlotObject ParentSlotObject
        {
            get { return MetaObject == null ? null : Read(MetaObject.ParentObjectGuid) as IModuleSlotObject; }
        }

        public IModuleInstance Parent
        {
            get
            {
                IModuleSlotObject slot = ParentSlotObject;
                return slot == null ? null : Read(slot.MetaObject.ParentObjectGuid) as IModuleInstance;
            }
        }

        public ESlotOwnership Ownership
        {
            get { return ParentSlotObject == null ? ESlotOwnership.eSO_None : ESlotOwnership.eSO_SubModule; }
        }

        public IModuleInstance Target { get { return this; } }

        public IList<ISlotInstance> Slots
        {
            get
            {
                return Children.OfType<IModuleSlotObject>()
                    .Select(s => (ISlotInstance)new SlotInstance(s.SlotId, s.MetaObject.ObjectGuid, ((ModuleSlotObject)s).Connections)).ToList();
            }
        }

        public IList<IParamValue> ParameterValues
        {
            get { return m_paramIds.Select((id, i) => (IParamValue)new StoredParamValue(id, m_paramValues[i])).ToList(); }
        }

        public void SetParamValue(IParamValue value)
        {
            RemoveParamValue(value.DeclId);
            m_paramIds = m_paramIds.Concat(new[] { value.DeclId }).ToArray();
            m_paramValues = m_paramValues.Concat(new[] { value.Value }).ToArray();
        }

        public void RemoveParamValue(string stDeclId)
        {
            int n = Array.FindIndex(m_paramIds, id => string.Equals(id, stDeclId, StringComparison.OrdinalIgnoreCase));
            if (n < 0)
                return;
            m_paramIds = m_paramIds.Where((id, i) => i != n).ToArray();
            m_paramValues = m_paramValues.Where((v, i) => i != n).ToArray();
        }

        public IList<IIoMapping> IoMapping
        {
            get { return m_ioIds.Select((id, i) => (IIoMapping)new StoredIoMapping(id, new StoredConnection((EIoConnectionType)m_ioKinds[i], m_ioTexts[i]))).ToList(); }
        }

        public void SetIoMapping(IIoMapping mapping)
        {
            RemoveIoMapping(mapping.DeclId);
            m_ioIds = m_ioIds.Concat(new[] { mapping.DeclId }).ToArray();
            m_ioKinds = m_ioKinds.Concat(new[] { (int)mapping.Connection.ConnectionType }).ToArray();
            m_ioTexts = m_ioTexts.Concat(new[] { mapping.Connection.Serialize() }).ToArray();
        }

        public void RemoveIoMapping(string stDeclId)
        {
            int n = Array.FindIndex(m_ioIds, id => string.Equals(id, stDeclId, StringComparison.OrdinalIgnoreCase));
            if (n < 0)
                return;
            m_ioIds = m_ioIds.Where((v, i) => i != n).ToArray();
            m_ioKinds = m_ioKinds.Where((v, i) => i != n).ToArray();
            m_ioTexts = m_ioTexts.Where((v, i) => i != n).ToArray();
        }

        /// <summary>The referenced instances by declaration id (stored one line an instance).</summary>
        public IList<IModuleInstRef> InstReferences
        {
            get { return m_instRefIds.Select((id, i) => (IModuleInstRef)new StoredInstRef(id, m_instRefTexts[i].Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))).ToList(); }
        }

        public void SetReferencedInstances(IModuleInstRef instRef)
        {
            int n = Array.FindIndex(m_instRefIds, id => string.Equals(id, instRef.DeclId, StringComparison.OrdinalIgnoreCase));
            if (n >= 0)
            {
                m_instRefIds = m_instRefIds.Where((v, i) => i != n).ToArray();
                m_instRefTexts = m_instRefTexts.Where((v, i) => i != n).ToArray();
            }
            m_instRefIds = m_instRefIds.Concat(new[] { instRef.DeclId }).ToArray();
            m_instRefTexts = m_instRefTexts.Concat(new[] { string.Join("\n", instRef.Instances) }).ToArray();
        }

        public string HomeLocation { get { return m_stHome; } }

        public string GetTaskName(EStandardTask task)
        {
            return m_taskNames[(int)task];
        }

        public void SetHomeLocation(string stHome)
        {
            m_stHome = stHome;
        }

        public void SetTaskName(EStandardTask task, string stTaskName)
        {
            m_taskNames = (string[])m_taskNames.Clone();
            m_taskNames[(int)task] = stTaskName;
        }

        private class SlotInstance : ISlotInstance2
        {
            internal SlotInstance(string stSlotId, Guid instanceGuid, IList<IModuleConnection> modules)
            {
                SlotId = stSlotId;
                InstanceGuid = instanceGuid;
                Modules = modules;
            }

            public string SlotId { get; private set; }
            public Guid InstanceGuid { get; private set; }
            public IList<IModuleConnection> Modules { get; private set; }
        }

        private class StoredInstRef : IModuleInstRef
        {
            internal StoredInstRef(string stDeclId, IList<string> instances)
            {
                DeclId = stDeclId;
                Instances = instances;
            }

            public string DeclId { get; private set; }
            public IList<string> Instances { get; private set; }
        }

        private class StoredParamValue : IParamValue
        {
            internal StoredParamValue(string stDeclId, string stValue)
            {
                DeclId = stDeclId;
                Value = stValue;
            }

            public string DeclId { get; private set; }
            public string Value { get; private set; }
        }

        private class StoredIoMapping : IIoMapping
        {
            internal StoredIoMapping(string stDeclId, IIoConnection connection)
            {
                DeclId = stDeclId;
                Connection = connection;
            }

            public string DeclId { get; private set; }
            public IIoConnection Connection { get; private set; }
        }

        /// <summary>A connection as stored: its kind and its serialized text, which it also displays.</summary>
        private class StoredConnection : IIoConnection
        {
            private readonly string m_stText;

            internal StoredConnection(EIoConnectionType type, string stText)
            {
                ConnectionType = type;
                m_stText = stText;
            }

            public EIoConnectionType ConnectionType { get; private set; }

            public string Display()
            {
                return m_stText;
            }

            public string Serialize()
            {
                return m_stText;
            }
        }
    }

    [TypeGuid("{6B0D1C0E-5A47-4E8C-9F0B-2C1E6A4D7B32}")]
    [StorageVersion("3.3.0.0")]
    public class ModuleSlotObject : ComposerObject, IModuleSlotObject2, IOrderedSubObjects2
    {
        private string m_stSlotId = "";

        [DefaultSerialization("Children")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private List<Guid> m_children = new List<Guid>();

        public ModuleSlotObject()
        {
        }

        public ModuleSlotObject(string stSlotId)
        {
            m_stSlotId = stSlotId;
        }

        [DefaultSerialization("SlotId")]
        [StorageVersion("3.3.0.0")]
        private string SlotIdStored { get { return m_stSlotId; } set { m_stSlotId = value; } }

        public string SlotId { get { return m_stSlotId; } }

        /// <summary>The slot of the owning instance's module that has this id, or null.</summary>
        public IModuleSlotDecl Declaration
        {
            get
            {
                IModuleInstance owner = MetaObject == null ? null : Read(MetaObject.ParentObjectGuid) as IModuleInstance;
                IModule module = owner == null ? null : owner.MetaData;
                return module == null ? null : module.Slots.FirstOrDefault(s => string.Equals(s.Id, m_stSlotId, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal IList<IModuleConnection> Connections
        {
            get { return Children.OfType<IModuleConnection>().ToList(); }
        }

        public IList<IModuleConnection> Modules
        {
            get { return Connections; }
        }

        public int NumConnections
        {
            get { return Connections.Count; }
        }

        public Guid InstanceGuid
        {
            get { return MetaObject == null ? Guid.Empty : MetaObject.ObjectGuid; }
        }

        /// <summary>The index among the connections of the slot, in their order.</summary>
        public int GetChildIndex(Guid objectGuid)
        {
            return m_children.IndexOf(objectGuid);
        }

        public void AddChild(Guid childGuid, int nIndex)
        {
            if (nIndex < 0 || nIndex > m_children.Count)
                m_children.Add(childGuid);
            else
                m_children.Insert(nIndex, childGuid);
        }

        public void RemoveChild(IMetaObject childMetaObject)
        {
            m_children.Remove(childMetaObject.ObjectGuid);
        }

        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        public void ClearChildren()
        {
            m_children.Clear();
        }

        public override bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IModuleInstanceObject;
        }

        public override bool AcceptsChildObject(Type childObjectType)
        {
            return typeof(IModuleConnection).IsAssignableFrom(childObjectType);
        }
    }

    [TypeGuid("{6B0D1C0E-5A47-4E8C-9F0B-2C1E6A4D7B33}")]
    [StorageVersion("3.3.0.0")]
    public class ModuleReferenceObject : ComposerObject, IModuleReferenceObject
    {
        private Guid m_targetGuid;

        public ModuleReferenceObject()
        {
        }

        public ModuleReferenceObject(Guid targetGuid)
        {
            m_targetGuid = targetGuid;
        }

        [DefaultSerialization("TargetGuid")]
        [StorageVersion("3.3.0.0")]
        private Guid TargetGuid { get { return m_targetGuid; } set { m_targetGuid = value; } }

        public ESlotOwnership Ownership { get { return ESlotOwnership.eSO_Reference; } }

        public IModuleInstance Target
        {
            get { return Read(m_targetGuid) as IModuleInstance; }
        }

        /// <summary>The instance path of the target ('.' separated), or null where it is gone.</summary>
        public string TargetPath
        {
            get
            {
                IModuleInstance target = Target;
                return target == null ? null : ComposerHelper.InstancePath(target).ToString(".");
            }
        }

        public override bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IModuleSlotObject;
        }

        public override bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }
    }
}
