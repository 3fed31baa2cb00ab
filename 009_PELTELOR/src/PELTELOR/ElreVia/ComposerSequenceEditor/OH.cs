using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// Object helpers: reading, opening for modification and committing project objects, and
    /// walking the objects of a project.
    /// </summary>
    static class OH
    {
        public static IObjectManager OM
        {
            get { return SystemInstances.ObjectMgr; }
        }

        public static bool Exists(int nProj, Guid gd)
        {
            return OM.ExistsObject(nProj, gd);
        }

        public static IMetaObjectStub GetStub(int nProj, Guid gd)
        {
            return OM.GetMetaObjectStub(nProj, gd);
        }

        /// <summary>
        /// The object to read, or null where there is none of the type.
        /// </summary>
        public static T Resolve<T>(int nProj, Guid gd) where T : class
        {
            if (gd == Guid.Empty || !OM.ExistsObject(nProj, gd))
                return null;
            return OM.GetObjectToRead(nProj, gd).Object as T;
        }

        public static T Resolve<T>(IObject o) where T : class
        {
            return o as T;
        }

        /// <summary>
        /// The object opened for modification; commit it with Commit.
        /// </summary>
        public static T ResolveW<T>(int nProj, Guid gd)
        {
            return (T)(object)OM.GetObjectToModify(nProj, gd).Object;
        }

        public static T ResolveW<T>(IObject o)
        {
            return ResolveW<T>(o.MetaObject.ProjectHandle, o.MetaObject.ObjectGuid);
        }

        public static bool IsToModify(IObject o)
        {
            return o != null && o.MetaObject != null && o.MetaObject.IsToModify;
        }

        public static void Commit(IObject o, bool bCommit)
        {
            OM.SetObject(o.MetaObject, bCommit, null);
        }

        public static bool HasParent(IObject o)
        {
            return o.MetaObject.ParentObjectGuid != Guid.Empty;
        }

        /// <summary>
        /// The slot the instance lies in, or null.
        /// </summary>
        public static IModuleSlotObject GetSlot(IObject o)
        {
            return Resolve<IModuleSlotObject>(o.MetaObject.ProjectHandle, o.MetaObject.ParentObjectGuid);
        }

        /// <summary>
        /// Every object of the project of the type.
        /// </summary>
        public static IEnumerable<T> EnumAllT<T>(int nProj) where T : class
        {
            return OM.GetAllObjects(nProj).Select(gd => Resolve<T>(nProj, gd)).Where(t => t != null).ToList();
        }

        /// <summary>
        /// The objects of the type without a parent.
        /// </summary>
        public static IEnumerable<T> EnumRoots<T>(int nProj) where T : class
        {
            return OM.GetAllObjects(nProj).Where(gd => GetStub(nProj, gd).ParentObjectGuid == Guid.Empty)
                .Select(gd => Resolve<T>(nProj, gd)).Where(t => t != null).ToList();
        }

        /// <summary>
        /// The name, or the name with the first free number appended, so that no module instance
        /// below the parent instance's slots has it.
        /// </summary>
        public static string GetUniqueMIName(int nProj, Guid gdParent, string stName)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            if (Exists(nProj, gdParent))
                foreach (Guid gdSlot in GetStub(nProj, gdParent).SubObjectGuids)
                    foreach (Guid gdInst in GetStub(nProj, gdSlot).SubObjectGuids)
                        names.Add(GetStub(nProj, gdInst).Name);
            names.Remove(GetStub(nProj, gdParent).Name);
            string stUnique = stName;
            for (int i = 1; names.Contains(stUnique); i++)
                stUnique = stName + i;
            return stUnique;
        }
    }
}
