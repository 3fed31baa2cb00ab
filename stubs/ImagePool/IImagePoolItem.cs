// Part of the stand-in for the platform: an item of an image pool (IImagePoolItem; the image pool objects
// are not in the source), as far as the visualization parts (064, 073) read it.
using System.Drawing;

namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolItem
    {
        /// <summary>The id by which the visualization names the image.</summary>
        string ID { get; }

        /// <summary>The file of the image ('|'-separated where the item names several).</summary>
        string FileID { get; set; }

        /// <summary>The image, null while it is not loaded.</summary>
        Image Image { get; }
    }
}
