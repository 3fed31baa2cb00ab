// Part of the stand-in for the platform: the objects that the object manager stores in a project
// (IObject), and the kinds of them that the object manager treats apart (folders, unknown objects,
// objects with ordered children), with their embedded objects and unique id generators.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>A storable, cloneable object (GenericObject2 gives both).</summary>
    public interface IGenericObject : IArchivable, ICloneable
    {
    }

    public interface IObject : IGenericObject
    {
        /// <summary>The meta object (name, parent, properties) that the object manager set.</summary>
        IMetaObject MetaObject { get; set; }

        /// <summary>0 if the parent and the children fit this object; otherwise an error code.</summary>
        int CheckRelationships(IObject parentObject, IObject[] childObjects);

        bool CanRename { get; }

        bool CheckName(string stName);

        bool AcceptsParentObject(IObject parentObject);

        bool AcceptsChildObject(Type childObjectType);

        /// <summary>The namespace in which the names of the children must be unique.</summary>
        Guid Namespace { get; }

        void HandleRenamed();

        string GetPositionText(long nPosition);

        string GetContentString(ref long nPosition, ref int nLength, bool bWord);

        IEmbeddedObject[] EmbeddedObjects { get; }

        IUniqueIdGenerator UniqueIdGenerator { get; }
    }

    /// <summary>An object stored within another one (its type is listed in the meta object).</summary>
    public interface IEmbeddedObject : IGenericObject
    {
        /// <summary>The object that holds this one.</summary>
        IObject OwnerObject { get; set; }

        /// <summary>Where the position lies (e.g. "line 3"), null where it isn't in this object.</summary>
        string GetPositionText(long nPosition);

        /// <summary>The text at the position (the word there with bWord); null where it isn't in this object.</summary>
        string GetContentString(ref long nPosition, ref int nLength, bool bWord);
    }

    public interface IUniqueIdGenerator
    {
        /// <summary>Forgets all used ids.</summary>
        void Reset();

        /// <summary>An id not used yet; with bUpdateCounter it counts as used from now on.</summary>
        long GetNext(bool bUpdateCounter);

        /// <summary>Marks an id that was given out elsewhere as used.</summary>
        void Use(long nId);

        bool IsUsed(long nId);

        /// <summary>Takes back the state that StoreToString gave.</summary>
        void RestoreFromString(string stState);

        string StoreToString();
    }

    /// <summary>A folder: it groups objects in the structured view whose GUID it holds.</summary>
    public interface IFolderObject : IObject
    {
        Guid StructuredViewGuid { get; set; }
    }

    /// <summary>The placeholder of an object that couldn't be loaded.</summary>
    public interface IUnknownObject : IObject
    {
    }

    /// <summary>An object whose children keep the order in which they were added (else they are sorted).</summary>
    public interface IOrderedSubObjects
    {
        /// <summary>Puts the child at the index among the children (-1: at the end).</summary>
        void AddChild(Guid childGuid, int nIndex);

        void RemoveChild(IMetaObject childMetaObject);

        /// <summary>The child's index, or -1 where it isn't a child.</summary>
        int GetChildIndex(Guid childGuid);

        bool AcceptsChildObject(Type childObjectType, int nIndex);
    }

    /// <summary>Ordered children that the object keeps itself; the object manager clears them before
    /// the object is added.</summary>
    public interface IOrderedSubObjects2 : IOrderedSubObjects
    {
        void ClearChildren();
    }

    public interface IObject2 : IObject
    {
        /// <summary>Whether the object may be added without a parent.</summary>
        bool AcceptsTopLevel(int nProjectHandle);
    }

    /// <summary>An object that is never saved with the project.</summary>
    public interface ITransientObject : IObject
    {
    }

    /// <summary>An object whose shown name is a translated text instead of its stored name.</summary>
    public interface IHasLocalizedDisplayName
    {
        string LocalizedDisplayName { get; }
    }

    /// <summary>An object that can take another one into itself (when pasted over it).</summary>
    public interface IMergeableObject
    {
        /// <summary>A merger of obj into this object, or null where it can't be merged.</summary>
        IObjectMerger CreateMerger(IObject obj);
    }

    /// <summary>The relationship check results (IObject.CheckRelationships); 0 is valid.</summary>
    public static class RelationshipVerificationResult
    {
        public const int Valid = 0;
    }

    /// <summary>A property that a meta object holds under the TypeGuid of the property's class.</summary>
    public interface IObjectProperty : IGenericObject
    {
    }
}
