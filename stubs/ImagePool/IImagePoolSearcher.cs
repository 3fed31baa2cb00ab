// Part of the stand-in for the platform: the image pool's interfaces (the ImagePool assembly is not in
// the source), as far as the paint commands of part 007 look images up with them.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.ImagePool
{
    public enum ImageScalingMode
    {
        Isotropic,
        Anisotropic,
        /// <summary>Part 121's name: stretched to the size.</summary>
        StretchScaling = Anisotropic,
        /// <summary>Part 073's names: keeping the aspect ratio, and filling the canvas exactly.</summary>
        AspectPreserveScaling = Isotropic,
        ExactCanvasFill = Anisotropic
    }

    /// <summary>Finds the image pool that holds an image id, seen from an object of a project.</summary>
    public interface IImagePoolSearcher
    {
        void Initialize(int nProjectHandle, Guid gdSearchingObject, bool bSearchingObjIsApplication);

        IImagePoolObject SearchForImagePool(string stImageId);
    }

    public interface IImagePoolObject
    {
        Image GetImageFromID(string stId);

        /// <summary>The number of items in the pool.</summary>
        int Count { get; }

        IImagePoolItem this[int nIndex] { get; }

        IImagePoolItem GetImagePoolItem(int nIndex);

        PELTELOR.ElreVia.Core.Objects.IMetaObject MetaObject { get; }

        // What the visualization (part 073) does with a pool.
        void Remove(IImagePoolItem item);

        /// <summary>Whether an item has the file id; nIndex: its index.</summary>
        bool ContainsFileID(string stFileId, ref int nIndex);
    }

    public interface IImagePoolObject4 : IImagePoolObject
    {
        IImageInfo GetImageInfoFromID(string stId);
    }

    public interface IImageInfo
    {
        Image Image { get; }

        /// <summary>Why the image could not be read; null if it was.</summary>
        Exception ImageAccessException { get; }
    }

    /// <summary>A vector image, rendered for each size.</summary>
    public interface IImageInfoVectorBased : IImageInfo, IDisposable
    {
        Size IntrinsicSize { get; }

        Image RenderImage(Size size, ImageScalingMode scalingMode);

        Image RenderIntriniscSize();
    }
}
