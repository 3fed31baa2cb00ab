// Part of the stand-in for the platform: the interface IImagePoolItem3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolItem3 : IImagePoolItem
    {
        /// <summary>The image of the item with what is known of it (a vector image renders itself).</summary>
        IImageInfo ImageInfo { get; }

        /// <summary>A new image info of the item, which the caller disposes.</summary>
        IImageInfo CreateImageInfo();
    }
}
