/*
 * Answers queries over a project's object tree held by SystemInstances.ObjectMgr: finding objects
 * by type, by name or by dotted path, counting children, finding owning or ancestor objects, and
 * building an application's name prefixed by its device ancestors. Most methods either fetch every
 * object guid of a project or walk a chain of parent guids, load one meta object stub per guid,
 * and filter by type with ReflectionHelper.CheckImplementsInterface or Type.IsAssignableFrom.
 * Walks up the tree stop when a stub's ParentObjectGuid is Guid.Empty, which marks a root. The
 * only state kept between calls is the lazily created comparer that sorts GetAllObjects results by
 * name.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ObjectManagerUtilities
{
    [TypeGuid("{41892AE0-6612-4007-9931-DD544013765F}")]
    public class ObjectManagerUtilities : IObjectManagerUtilities3
    {
        #region IObjectManagerUtilities Members
        /// <summary>
        /// Returns the nearest owning ancestor of the given type, because FindOwningObjects lists
        /// ancestors starting with the direct parent; returns null when no ancestor matches.
        /// </summary>
        public IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
        {
            List<IMetaObjectStub> moss = FindOwningObjects(nProjectHandle, guidObjectChild, typeToFind);
            if (moss.Count == 0)
                return null;
            else
                return moss[0];
        }
        public List<IObject> GetAllObjects(int nProjectHandle, Type typeToFind)
        {
            return GetAllObjects(nProjectHandle, typeToFind, System.Guid.Empty);
        }
        /// <summary>
        /// Guid.Empty as parent means no parent filter; stubs whose object ObjectMgr cannot return
        /// for reading are skipped rather than added as null.
        /// </summary>
        public List<IObject> GetAllObjects(int nProjectHandle, Type typeToFind, System.Guid guidObjectParent)
        {
            List<IMetaObjectStub> allMetaObjectStubs = GetAllMetaObjectStubs(nProjectHandle, typeToFind, guidObjectParent);
            List<IObject> resultObjects = new List<IObject>();
            IMetaObject mo;
            foreach (IMetaObjectStub mos in allMetaObjectStubs)
            {
                mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (null != mo)
                    resultObjects.Add(mo.Object);
            }
            // Sorts the list in place, ascending by MetaObject.Name through ObjectComparer, so
            // callers get name order rather than ObjectMgr order.
            resultObjects.Sort(ObjectComparer.Instance);
            return resultObjects;
        }
        public List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type typeToFind)
        {
            return GetAllMetaObjectStubs(nProjectHandle, typeToFind, System.Guid.Empty);
        }
        /// <summary>
        /// A non-empty parent guid filters on the direct parent only, not on deeper ancestors;
        /// returns an empty list when ObjectMgr returns no guids.
        /// </summary>
        public List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type typeToFind, System.Guid guidObjectParent)
        {
            List<IMetaObjectStub> resultMOS = new List<IMetaObjectStub>();
            Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            if (null != guids)
            {
                IMetaObjectStub moTemp;
                foreach (Guid g in guids)
                {
                    moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g);
                    if (ReflectionHelper.CheckImplementsInterface(moTemp.ObjectType, typeToFind.FullName))
                    {
                        // && binds tighter than ||, so a stub is kept when a parent was given and
                        // equals its ParentObjectGuid, or when no parent was given at all; with
                        // parent P, a child of P passes and a grandchild of P does not.
                        if (!System.Guid.Empty.Equals(guidObjectParent) && guidObjectParent.Equals(moTemp.ParentObjectGuid)
                            || System.Guid.Empty.Equals(guidObjectParent))
                        {
                            resultMOS.Add(moTemp);
                        }
                    }

                }
            }
            return resultMOS;
        }
        /// <summary>
        /// Counts only the direct sub objects in SubObjectGuids whose type implements childType;
        /// returns 0 when the parent has no sub object guids.
        /// </summary>
        public int GetChildObjectCount(IObject parentObject, Type childType)
        {
            int iCount = 0;
            Guid[] guids = parentObject.MetaObject.SubObjectGuids;
            if (null != guids)
            {
                IMetaObjectStub mosTemp;
                foreach (Guid g in guids)
                {
                    mosTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, g);
                    if (ReflectionHelper.CheckImplementsInterface(mosTemp.ObjectType, childType.FullName))
                    {
                        iCount++;
                    }
                }
            }
            return iCount;
        }
        /// <summary>
        /// Name comparison uses string.Equals, so it is case-sensitive, and the first match in
        /// ObjectMgr's guid order wins; returns null when nothing matches.
        /// </summary>
        public IMetaObject FindObject(int nProjectHandle, Type typeToFind, string stObjectName)
        {
            IMetaObjectStub moTypeResult = null;
            Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            if (null != guids)
            {
                IMetaObjectStub mosTemp;
                foreach (Guid g in guids)
                {
                    mosTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g);
                    if (ReflectionHelper.CheckImplementsInterface(mosTemp.ObjectType, typeToFind.FullName)
                        && mosTemp.Name.Equals(stObjectName))
                    {
                        moTypeResult = mosTemp;
                        break;
                    }
                }
            }
            if (null == moTypeResult)
                return null;
            else
                return SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, moTypeResult.ObjectGuid);
        }

        /// <summary>
        /// True when mosParent is any ancestor of mosChild: the direct parent is checked first, a
        /// root child returns false, and otherwise the private overload walks up from the child.
        /// </summary>
        public bool HasParent(IMetaObjectStub mosChild, IMetaObjectStub mosParent)
        {
            if (mosParent.ObjectGuid.Equals(mosChild.ParentObjectGuid)) //child has parent as parent
                return true;
            else if (System.Guid.Empty.Equals(mosChild.ParentObjectGuid))
                return false;
            else //walk up the ancestors to look if one of them is the parent
                return HasParent(mosChild.ProjectHandle, mosChild.ObjectGuid, mosParent.ObjectGuid);
        }

        /// <summary>
        /// Same ancestor test as the stub overload, taking the child's project handle and guids
        /// from an IMetaObject.
        /// </summary>
        public bool HasParent(IMetaObject moChild, IMetaObjectStub mosParent)
        {
            if (mosParent.ObjectGuid.Equals(moChild.ParentObjectGuid)) //child has parent as parent
                return true;
            else if (System.Guid.Empty.Equals(moChild.ParentObjectGuid))
                return false;
            else //walk up the ancestors to look if one of them is the parent
                return HasParent(moChild.ProjectHandle, moChild.ObjectGuid, mosParent.ObjectGuid);
        }

        /// <summary>
        /// Returns the matching ancestors ordered from the direct parent up to the root; the child
        /// itself is never included, and only IsAssignableFrom decides a match.
        /// </summary>
        public List<IMetaObjectStub> FindOwningObjects(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
        {
            List<IMetaObjectStub> foundParentObjects = new List<IMetaObjectStub>();
            IMetaObjectStub moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectChild);
            while (moTemp.ParentObjectGuid != System.Guid.Empty)
            {
                moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, moTemp.ParentObjectGuid);
                if (typeToFind.IsAssignableFrom(moTemp.ObjectType))
                {
                    foundParentObjects.Add(moTemp);
                }
            }
            return foundParentObjects;
        }

        /// <summary>
        /// The last path segment must equal the candidate's own name and earlier segments name its
        /// ancestors; every candidate is checked without stopping, so the last match in
        /// GetAllMetaObjectStubs order is returned, or null.
        /// </summary>
        public IMetaObjectStub FindObject(int nProjectHandle, Type typeToFind, string stQualifiedPath, ICollection<Type> typesInPath)
        {
            IMetaObjectStub moTypeResult = null;
            List<IMetaObjectStub> lstAll = GetAllMetaObjectStubs(nProjectHandle, typeToFind);
            // For example "Rack.App" becomes ["Rack","App"], and checking starts at index 1 with
            // "App".
            string[] stPath = stQualifiedPath.Split('.');
            bool bResult = false;
            foreach (IMetaObjectStub mosLoop in lstAll)
            {
                bResult = CheckParentNodes(stPath, stPath.Length - 1, mosLoop, typesInPath);
                if (bResult == true)
                    moTypeResult = mosLoop;
            }
            return moTypeResult;
        }

        /// <summary>
        /// Returns an empty string for null or for a stub that is not an application; otherwise the
        /// application name gets prefixed by each device ancestor, for example app "App" under
        /// device "PLC" under device "Rack" gives "Rack.PLC.App".
        /// </summary>
        public string GetFullApplicationName(IMetaObjectStub mosApp)
        {
            string stFullName = string.Empty;
            if (null != mosApp)
            {
                if (typeof(IApplicationObject).IsAssignableFrom(mosApp.ObjectType))
                {
                    IMetaObjectStub mosTemp = mosApp;
                    stFullName = mosApp.Name;
                    // The loop starts with the application stub itself, so its own type is tested
                    // as a device before any parent is loaded.
                    do
                    {
                        if (typeof(IDeviceObject).IsAssignableFrom(mosTemp.ObjectType))
                        {
                            stFullName = string.Format("{0}.{1}", mosTemp.Name, stFullName);
                        }
                        // Stops at the root before asking ObjectMgr for a parent stub with an
                        // empty guid.
                        if (Guid.Empty == mosTemp.ParentObjectGuid)
                            break;
                        mosTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(mosTemp.ProjectHandle, mosTemp.ParentObjectGuid);
                    } while (true);                    
                }
            }
            return stFullName;
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Recursive path match: the stub's name must equal stPath[iIndexToCheck], then the next
        /// ancestor that is a root or of a type in typesInPath is matched against the previous
        /// segment; the match succeeds only when segment 0 is matched by a root.
        /// </summary>
        private bool CheckParentNodes(string[] stPath, int iIndexToCheck, IMetaObjectStub mos, ICollection<Type> typesInPath)
        {
            if (mos.Name.Equals(stPath[iIndexToCheck]))
            {
                // A root can only satisfy the first segment; a root reached with segments left
                // fails.
                if (Guid.Empty.Equals(mos.ParentObjectGuid))
                    return 0 == iIndexToCheck;
                else
                {
                    bool bFound = false;
                    // Index 0 matched by a non-root means the path does not reach the root, so it
                    // fails.
                    if (iIndexToCheck == 0)
                        return false;

                    // Moves up at least one level and skips ancestors until a root or a
                    // typesInPath type is found; with typesInPath null it goes straight to the
                    // root, so for "Rack.App" the root must be named "Rack".
                    do
                    {
                        mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
                        bFound = Guid.Empty.Equals(mos.ParentObjectGuid);
                        if (null != typesInPath && !bFound)
                        {
                            foreach (Type tFilterType in typesInPath)
                            {
                                if (tFilterType.IsAssignableFrom(mos.ObjectType))
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                    } while (false == bFound);

                    // Checks the ancestor found above against the previous path segment.
                    return CheckParentNodes(stPath, iIndexToCheck - 1, mos, typesInPath);
                }
            }
            return false;
        }

        /// <summary>
        /// True when both objects are in the same project and share at least one ancestor of
        /// parentType; objects in different projects always give false.
        /// </summary>
        private bool HaveSameParent(int iProjectHandle1, Guid guid1, int iProjectHandle2, Guid guid2, Type parentType)
        {
            bool bResult = false;
            if (iProjectHandle1 == iProjectHandle2)
            {
                List<IMetaObjectStub> list1 = FindOwningObjects(iProjectHandle1, guid1, parentType);
                List<IMetaObjectStub> list2 = FindOwningObjects(iProjectHandle2, guid2, parentType);
                // Find if there is any Guid that has the same parent type
                Dictionary<Guid, Object> dictHelp = new Dictionary<Guid, object>();
                if (null != list1)
                {
                    foreach (IMetaObjectStub mosTemp in list1)
                    {
                        // The dictionary serves as a set of the first object's matching ancestor
                        // guids; the stored value is never read.
                        dictHelp.Add(mosTemp.ObjectGuid, null);
                    }
                }

                if (null != list2)
                {
                    foreach (IMetaObjectStub mosTemp in list2)
                    {
                        // Any ancestor guid shared with the first list is enough, so the search
                        // stops at the first hit.
                        if (dictHelp.ContainsKey(mosTemp.ObjectGuid))
                        {
                            bResult = true;
                            break;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// A null argument gives false before any lookup in ObjectMgr.
        /// </summary>
        public bool HaveSameParent(IMetaObjectStub mos1, IMetaObjectStub mos2, Type parentType)
        {
            if (mos1 == null || mos2 == null)
                return false;
            else
                return HaveSameParent(mos1.ProjectHandle, mos1.ObjectGuid, mos2.ProjectHandle, mos2.ObjectGuid, parentType);
        }

        /// <summary>
        /// A null argument gives false before any lookup in ObjectMgr.
        /// </summary>
        public bool HaveSameParent(IMetaObject mo1, IMetaObject mo2, Type parentType)
        {
            if (mo1 == null || mo2 == null)
                return false;
            else
                return HaveSameParent(mo1.ProjectHandle, mo1.ObjectGuid, mo2.ProjectHandle, mo2.ObjectGuid, parentType);
        }

        /// <summary>
        /// A null argument gives false before any lookup in ObjectMgr.
        /// </summary>
        public bool HaveSameParent(IMetaObject mo, IMetaObjectStub mos, Type parentType)
        {
            if (mo == null || mos == null)
                return false;
            else
                return HaveSameParent(mo.ProjectHandle, mo.ObjectGuid, mos.ProjectHandle, mos.ObjectGuid, parentType);
        }

        /// <summary>
        /// Loads the child's stub and walks parent links, comparing each ParentObjectGuid with
        /// parentObjectGuid, so the child itself is never compared; true on a match, false once a
        /// root is reached.
        /// </summary>
        private bool HasParent(int iProjectHandle, Guid childObjectGuid, Guid parentObjectGuid)
        {
            bool bReturnValue = false;
            bool bReachedRoot = false;
            IMetaObjectStub tempMO = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, childObjectGuid);
            while (bReturnValue == false && bReachedRoot == false)
            {
                if (System.Guid.Empty.Equals(tempMO.ParentObjectGuid))
                {
                    bReachedRoot = true;
                }
                else
                {
                    if (tempMO.ParentObjectGuid.Equals(parentObjectGuid))
                    {
                        bReturnValue = true;
                    }
                    else
                    {
                        tempMO = SystemInstances.ObjectMgr.GetMetaObjectStub(tempMO.ProjectHandle, tempMO.ParentObjectGuid);
                    }
                }
            }
            return bReturnValue;
        }

        #endregion

        #region helper class
        /// <summary>
        /// Orders IObjects by MetaObject.Name with string.CompareTo; one instance, created on first
        /// access to Instance, is reused for every sort.
        /// </summary>
        private class ObjectComparer : IComparer<IObject>
        {
            #region singelton
            private static ObjectComparer s_Instance = null;

            internal static ObjectComparer Instance
            {
                get
                {
                    if (s_Instance == null)
                        s_Instance = new ObjectComparer();
                    return s_Instance;
                }
            }
            #endregion
            private ObjectComparer()
            { }

            #region IComparer<IObject> Members

            public int Compare(IObject x, IObject y)
            {
                return x.MetaObject.Name.CompareTo(y.MetaObject.Name);
            }

            #endregion
        }

        #endregion
    }
}
