// Part of the stand-in for the platform: the image pool searcher {9FA073FA-...} of the visualization (part 073,
// not built): the first image pool object of the project that holds the image id.
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ImagePool
{
    [TypeGuid("{9FA073FA-1519-4c3e-9695-624712FC4C88}")]
    public class ImagePoolSearcher : IImagePoolSearcher
    {
        private int _nProjectHandle = -1;

        public void Initialize(int nProjectHandle, Guid gdSearchingObject, bool bSearchingObjIsApplication)
        {
            _nProjectHandle = nProjectHandle;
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
