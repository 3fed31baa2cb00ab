// Part of the stand-in for the platform: relationship checks between objects (implemented by
// part 132's ObjectRelationshipChecker, extended by plug-in providers), name conflict checkers
// and object mergers.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObjectRelationshipChecker
    {
        bool AcceptsParentObject(int projectHandle, IObjectFactory objectFactory, IObject parentObject);
        bool AcceptsParentObject(int projectHandle, IObject obj, IObject parentObject);
        bool AcceptsChildObject(int projectHandle, IObject obj, Type childObjectType, Type[] embeddedChildObjectTypes);
        bool AcceptsChildObject(int projectHandle, IOrderedSubObjects obj, Type childObjectType, Type[] embeddedChildObjectTypes, int index);
        int CheckRelationships(IObject obj, IObject parentObject, IObject[] childObjects);
    }

    public interface IObjectRelationshipCheckProvider
    {
        void CheckParentObjectAcceptance(int projectHandle, Type objectType, Type[] embeddedObjectTypes, IObject parentObject, int index, out bool isHandled, out bool accept);
        void CheckParentObjectAcceptance(int projectHandle, IObject obj, IObject parentObject, out bool isHandled, out bool accept);
        void CheckRelationships(IObject obj, IObject parentObject, IObject[] childObjects, out bool isHandled, out int result);
    }

    public interface IObjectNameConflictChecker
    {
        bool CheckNameConflict(int nProjectHandle, Guid parentObjectGuid, Guid namespaceGuid, IObject obj, string stName, ref string stErrorMessage);
        void ChangeBaseName(Guid parentObjectGuid, Guid namespaceGuid, ref string stBaseName);
    }

    public interface IObjectMerger
    {
        void Merge(IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid);
    }
}
