// Part of the stand-in for the platform: the image pool utilities (created by GUID; not in the source), as far as
// the visualization elements (064) use them.
using System;

namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolUtilities
    {
        /// <summary>Loads the image of the item's file (seen from the requesting object) into the item.</summary>
        void SetImageInImagePoolItem(IImagePoolItem item, int nProjectHandle, Guid gdRequestingObject);
    }
}
