/*
 * Declares three layered contracts for searching a project's object tree. Each interface extends
 * the one before it, so an implementation of IObjectManagerUtilities3 also provides every member
 * of the first two. A project is named by an int handle, an object by a Guid, and the kind of
 * object sought by a System.Type. The later levels add lookups that return meta object stubs
 * instead of objects, parent checks, and a lookup by path.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManagerUtilities
{
    /// <summary>
    /// Searches the object tree of a project. Created by the TypeGuid of ObjectManagerUtilities.
    /// </summary>
    public interface IObjectManagerUtilities
    {
        IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind);
        List<IObject> GetAllObjects(int nProjectHandle, Type typeToFind);
        List<IObject> GetAllObjects(int nProjectHandle, Type typeToFind, Guid guidObjectParent);
        int GetChildObjectCount(IObject parentObject, Type childType);
        IMetaObject FindObject(int nProjectHandle, Type typeToFind, string stObjectName);
    }

    public interface IObjectManagerUtilities2 : IObjectManagerUtilities
    {
        List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type typeToFind);
        List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type typeToFind, Guid guidObjectParent);
        List<IMetaObjectStub> FindOwningObjects(int nProjectHandle, Guid guidObjectChild, Type typeToFind);
        bool HasParent(IMetaObjectStub mosChild, IMetaObjectStub mosParent);
        bool HasParent(IMetaObject moChild, IMetaObjectStub mosParent);
    }

    public interface IObjectManagerUtilities3 : IObjectManagerUtilities2
    {
        IMetaObjectStub FindObject(int nProjectHandle, Type typeToFind, string stQualifiedPath, ICollection<Type> typesInPath);
        string GetFullApplicationName(IMetaObjectStub mosApp);
        bool HaveSameParent(IMetaObjectStub mos1, IMetaObjectStub mos2, Type parentType);
        bool HaveSameParent(IMetaObject mo1, IMetaObject mo2, Type parentType);
        bool HaveSameParent(IMetaObject mo, IMetaObjectStub mos, Type parentType);
    }
}
