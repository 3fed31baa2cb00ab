// Part of the stand-in for the platform: the renderer and editor of image pool item cells (by GUID, of
// the visualization parts, not built), initialized with the image pool of an application or object.
using System;

namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolItemTreeTableViewRenderer
    {
        int MinimumWidth { set; }

        void Initialize(int nProjectHandle, Guid objectGuid, bool bUseObjectImagePool);
    }

    public interface IImagePoolItemTreeTableViewEditor
    {
        void Initialize(int nProjectHandle, Guid objectGuid, bool bUseObjectImagePool);
    }
}
