// Part of the stand-in for the platform: the image pool searcher with the global pool and the libraries
// (IImagePoolSearcher2), the global image pool and its searcher, as far as the visualization parts (064, 073) use them.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolSearcher2 : IImagePoolSearcher
    {
        bool LookInGlobalImagePool { get; set; }

        bool LookInLibraries { get; set; }

        /// <summary>The image pools that the search sees, in the order it searches them.</summary>
        IMetaObjectStub[] GetImagePoolStubsInSearchOrder();
    }

    /// <summary>The image pool of the project (outside any application).</summary>
    public interface IGlobalImagePoolObject : IImagePoolObject
    {
        /// <summary>Adds the file as a new item; the new item.</summary>
        IImagePoolItem AddImagePoolItem(string stFileName);
    }

    public interface IGlobalImagePoolSearcher
    {
        void Initialize(int nProjectHandle, Guid gdSearchingObject, bool bSearchingObjIsApplication);

        /// <summary>The global image pool for the file; bExists and stId tell whether it holds the file already and under which id.</summary>
        IMetaObjectStub SearchForImagePool(string stFileName, out bool bExists, out string stId);
    }
}
