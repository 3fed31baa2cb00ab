// Part of the stand-in for the platform: the image pool searcher {9FA073FA-...} of the visualization (part 073,
// not built): the first image pool object of the project that holds the image id, and the pools that an object
// sees, in the order they are searched (IImagePoolSearcher2).
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ImagePool
{
    [TypeGuid("{9FA073FA-1519-4c3e-9695-624712FC4C88}")]
    public class ImagePoolSearcher : IImagePoolSearcher2
    {
        private int _nProjectHandle = -1;
        private Guid _gdSearchingObject;

        public void Initialize(int nProjectHandle, Guid gdSearchingObject, bool bSearchingObjIsApplication)
        {
            _nProjectHandle = nProjectHandle;
            _gdSearchingObject = gdSearchingObject;
        }

        public bool LookInGlobalImagePool { get; set; }

        public bool LookInLibraries { get; set; }

        /// <summary>The pools of the searching object's application, then (as set) those at the project's top and
        /// those of the open library projects.</summary>
        public IMetaObjectStub[] GetImagePoolStubsInSearchOrder()
        {
            IObjectManager om = SystemInstances.ObjectMgr;
            List<IMetaObjectStub> pools = new List<IMetaObjectStub>();
            if (_nProjectHandle < 0 || !om.ExistsProject(_nProjectHandle))
                return pools.ToArray();
            Guid application = om.ExistsObject(_nProjectHandle, _gdSearchingObject) ? _gdSearchingObject : Guid.Empty;
            while (application != Guid.Empty && !typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(om.GetMetaObjectStub(_nProjectHandle, application).ObjectType))
                application = om.GetMetaObjectStub(_nProjectHandle, application).ParentObjectGuid;
            if (application != Guid.Empty)
                pools.AddRange(Pools(_nProjectHandle).Where(mos => mos.ParentObjectGuid == application));
            if (LookInGlobalImagePool)
                pools.AddRange(Pools(_nProjectHandle).Where(mos => mos.ParentObjectGuid == Guid.Empty));
            if (LookInLibraries)
                foreach (IProject project in SystemInstances.Engine.Projects.Projects.Where(p => p.Library))
                    pools.AddRange(Pools(project.Handle));
            return pools.ToArray();
        }

        private static IEnumerable<IMetaObjectStub> Pools(int nProjectHandle)
        {
            return SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle).Select(guid => SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid))
                .Where(mos => typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType));
        }

        public IImagePoolObject SearchForImagePool(string stImageId)
        {
            if (_nProjectHandle < 0 || string.IsNullOrEmpty(stImageId) || !SystemInstances.ObjectMgr.ExistsProject(_nProjectHandle))
                return null;
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(_nProjectHandle))
            {
                if (!typeof(IImagePoolObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, guid).ObjectType))
                    continue;
                IImagePoolObject pool = (IImagePoolObject)SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, guid).Object;
                if (pool.GetImageFromID(stImageId) != null)
                    return pool;
            }
            return null;
        }
    }
}
