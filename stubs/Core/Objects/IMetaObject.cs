// Part of the stand-in for the platform: the meta object that the object manager keeps for each object
// of a project (name, parent, children, properties, the object itself), and its stub, the part of it
// that is known without loading the object.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        Type ObjectType { get; }

        Type[] EmbeddedObjectTypes { get; }

        Guid[] SubObjectGuids { get; }

        /// <summary>The position among the parent's children, -1 where they are sorted.</summary>
        int Index { get; }

        bool OrderedSubObjects { get; }

        IObjectProperty[] Properties { get; }

        IObjectProperty GetProperty(Guid propertyGuid);
    }

    /// <summary>The handle of a loaded object.</summary>
    public interface IObjectHandle
    {
        IObject Object { get; }
    }

    /// <summary>An object opened to read.</summary>
    public interface IObjectRead
    {
        IObject Object { get; }
    }

    public interface IMetaObject : IMetaObjectStub, IDisposable, IGenericObject, IObjectHandle, IObjectRead
    {
        /// <summary>The object; loaded on first access.</summary>
        IObject Object { get; }

        bool IsToModify { get; }

        Guid Namespace { get; }

        void AddProperty(IObjectProperty property);

        void RemoveProperty(Guid propertyGuid);
    }

    public interface IMetaObject2 : IMetaObject
    {
        bool IsObjectLoaded { get; }

        /// <summary>Puts the object in place of the one held (the meta object must be taken to modify).</summary>
        void ReplaceObject(IObject obj);
    }

    public interface IMetaObject3 : IMetaObject2
    {
        long TimeStamp { get; }
    }

    public interface IMetaObject4 : IMetaObject3
    {
        int ModificationCounter { get; }
    }
}
