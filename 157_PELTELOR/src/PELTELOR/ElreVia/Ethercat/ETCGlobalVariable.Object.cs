using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// The service hands itself to the language model manager as the provider of the EtherCAT
    /// global variables' language model; it is no object of a project: it has no meta object, no
    /// name of its own, no children and no stored values.
    /// </summary>
    public partial class ETCGlobalVariable
    {
        IMetaObject IObject.MetaObject { get { return null; } set { } }

        int IObject.CheckRelationships(IObject parentObject, IObject[] childObjects) { return 0; }

        bool IObject.CanRename { get { return false; } }

        bool IObject.CheckName(string stName) { return false; }

        bool IObject.AcceptsParentObject(IObject parentObject) { return false; }

        bool IObject.AcceptsChildObject(Type childObjectType) { return false; }

        Guid IObject.Namespace { get { return Guid.Empty; } }

        void IObject.HandleRenamed() { }

        string IObject.GetPositionText(long nPosition) { return null; }

        string IObject.GetContentString(ref long nPosition, ref int nLength, bool bWord) { return null; }

        IEmbeddedObject[] IObject.EmbeddedObjects { get { return new IEmbeddedObject[0]; } }

        IUniqueIdGenerator IObject.UniqueIdGenerator { get { return null; } }

        object ICloneable.Clone() { return this; }

        string[] IArchivable.SerializableValueNames { get { return new string[0]; } }

        object IArchivable.GetSerializableValue(string stValueName) { return null; }

        void IArchivable.SetSerializableValue(string stValueName, object value) { }

        void IArchivable.BeforeSerialize() { }

        void IArchivable.AfterDeserialize() { }
    }
}
