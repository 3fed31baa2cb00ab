/*
 * Gives DrawImageCommand one interface for raster and vector images. It reports intrinsic size and
 * resolution, hands out a drawable Image for a requested size and scaling mode, and frees what it
 * owns on Dispose. Raster wrappers return their single image unchanged and leave scaling to
 * Graphics. The vector wrapper renders on demand and keeps the last few renderings in a small LRU
 * cache keyed by size and mode. The dispose flag on each wrapper decides whether the wrapper or
 * someone else, such as an image cache, owns the underlying resource.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Represents a wrapper for an image (raster or vector based). It includes the knowledge which source an image
    /// has, raster or vector, and implements the functionality of rendering an image in a fitting representation.
    /// Each different image source (IImageSource) derives the actual wrapper class itself.
    /// </summary>
    public abstract class ImageWrapper : IDisposable
    {
        internal abstract Size IntrinsicSize { get; }
        internal Image GetImage(SizeF requiredSize, ImageScalingMode scalingMode)
        {
            // SizeF.ToSize truncates, so a requested size of 299.7 x 150.2 becomes 299 x 150.
            return GetImage(requiredSize.ToSize(), scalingMode);
        }
        internal abstract Image GetImage(Size requiredSize, ImageScalingMode scalingMode);
        internal virtual Image GetImageIntrinsicSize()
        {
            // Returns the image at its intrinsic size in isotropic mode. VectorBasedImageWrapper
            // overrides this to render directly.
            return GetImage(this.IntrinsicSize, ImageScalingMode.Isotropic); /* reasonable default for the base */
        }

        internal abstract float HorizontalResolution { get; }
        internal abstract float VerticalResolution { get; }
        public abstract void Dispose();
    }

    /// <summary>
    /// Wrapper which represent ordinary bitmaps and hence may have to be scaled up to render a larger source rectangle.
    /// </summary>
    class RasterImageWrapper : ImageWrapper
    {
        protected readonly Image _img;
        private readonly bool _disposeImg;

        internal RasterImageWrapper(Image img, bool dispose)
        {
            Debug.Assert(img != null, "img != null");
            if (img == null)
                throw new ArgumentNullException("img");
            _img = img;
            _disposeImg = dispose;
        }

        /// <summary>
        /// The requested size and mode are ignored. The same image is returned every time, and
        /// Graphics.DrawImage does any scaling.
        /// </summary>
        internal override Image GetImage(Size requiredSize, ImageScalingMode scalingMode)
        {
            return _img;
        }

        internal override Size IntrinsicSize
        {
            get { return _img.Size; }
        }

        internal override float HorizontalResolution
        {
            get { return _img.HorizontalResolution; }
        }
        internal override float VerticalResolution
        {
            get { return _img.VerticalResolution; }
        }

        /// <summary>
        /// The image is disposed only when this wrapper was created as its owner.
        /// </summary>
        public override void Dispose()
        {
            if (_disposeImg)
                _img.Dispose();
        }
    }

    class BitmapRasterImageWrapper : RasterImageWrapper
    {
        internal BitmapRasterImageWrapper(Bitmap bmp, bool dispose)
            : base(bmp, dispose)
        {
        }
        internal Bitmap Bitmap
        {
            // The constructor accepts only a Bitmap, so this cast cannot fail.
            get { return (Bitmap)_img; }
        }
    }

    class VectorBasedImageWrapper : ImageWrapper
    {
        private readonly IImageInfoVectorBased _vectorImg;
        private readonly bool _disposeImgInfo;
        /// <summary>
        /// The cache holds at most 3 renderings at a time, each keyed by size and scaling mode.
        /// </summary>
        private ElreVia.Utilities.LRUCache<Key, Image> _cache = new ElreVia.Utilities.LRUCache<Key, Image>(3); /* limited to keep the memory 
                                                                                                 * consumption low */
        private readonly HashSet<Key> _renderedKeys = new HashSet<Key>();

        class Key
        {
            private readonly Size _size;
            private readonly ImageScalingMode _scaleMode;
            internal Key(Size sz, ImageScalingMode scaleMode)
            {
                _size = sz;
                _scaleMode = scaleMode;
            }

            public override bool Equals(object obj)
            {
                Key key = obj as Key;
                if (key == null)
                    return false;
                return _size.Equals(key._size) && _scaleMode == key._scaleMode;
            }

            public override int GetHashCode()
            {
                // The hash is the XOR of width, height and mode. It agrees with Equals because
                // equal keys have equal parts.
                return _size.Width.GetHashCode() ^ _size.Height.GetHashCode() ^ _scaleMode.GetHashCode();
            }
        }

        internal VectorBasedImageWrapper(IImageInfoVectorBased vectorImgInfo, bool disposeImgInfo)
        {
            Debug.Assert(vectorImgInfo != null, "vectorImgInfo != null");
            if (vectorImgInfo == null)
                throw new ArgumentOutOfRangeException("vectorImgInfo");
            _vectorImg = vectorImgInfo;
            _disposeImgInfo = disposeImgInfo;
        }

        internal override Size IntrinsicSize
        {
            get { return _vectorImg.IntrinsicSize; }
        }

        internal override Image GetImage(Size requiredSize, ImageScalingMode scalingMode)
        {
            Key key = new Key(requiredSize, scalingMode);
            Image res;
            // A cache miss renders a new image and records its key. A hit returns the same Image
            // instance, so callers must not dispose it.
            if (_cache.TryGetValue(key, out res) == false)
            {
                res = _vectorImg.RenderImage(requiredSize, scalingMode);
                _cache.Add(key, res);
                _renderedKeys.Add(key);
            }
            return res;
        }
        internal override Image GetImageIntrinsicSize()
        {
            // Renders a fresh image on each call. It bypasses the cache and _renderedKeys, so
            // Dispose does not track this image.
            return _vectorImg.RenderIntriniscSize();
        }

        internal override float HorizontalResolution
        {
            // A resolution of 1 makes the isotropic path in DrawImageCommand treat the intrinsic
            // size directly as the unit size.
            get { return 1f; }
        }
        internal override float VerticalResolution
        {
            get { return 1f; }
        }

        public override void Dispose()
        {
            // Renderings already evicted from the LRU cache are not found by TryGetValue, so only
            // those still cached are disposed here.
            foreach (Key renderedKey in _renderedKeys)
            {
                Image cached;
                if (_cache.TryGetValue(renderedKey, out cached) && cached != null)
                    cached.Dispose();
            }
            _renderedKeys.Clear();
            // A fresh cache replaces the old one, so later GetImage calls render again instead of
            // returning disposed images.
            _cache = new ElreVia.Utilities.LRUCache<Key, Image>(3);
            if (_disposeImgInfo)
                ((IDisposable)_vectorImg).Dispose();
        }
    }
}
