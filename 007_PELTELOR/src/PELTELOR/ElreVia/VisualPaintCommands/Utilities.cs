/*
 * Finds an image by id through an image pool searcher and wraps it as a vector or raster wrapper
 * that does not own the image.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	internal static class Utilities
	{
		internal static ImageWrapper SearchForImage(int nProjectHandle, Guid gdSearchingObject, bool bSearchingObjIsApplication, string stImageId)
		{
			if (stImageId == null)
				throw new ArgumentNullException("stImageId");

			// A new searcher is created for each call and scoped to the given project and object
			// before searching.
			IImagePoolSearcher searcher = (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(Guids.ImagePoolSearcher);
			searcher.Initialize(nProjectHandle, gdSearchingObject, bSearchingObjIsApplication);
			
			IImagePoolObject imagePool = searcher.SearchForImagePool(stImageId);
			if (imagePool == null)
				return null;
			// The pool is found by the full id and the image by its last dot-separated part, so
			// "Pool.Logo" looks up "Logo"; an id without dots is used whole.
			return Utilities.GetImageWrapperFromId(imagePool, stImageId.Split('.')[stImageId.Split('.').Length - 1]);
		}

		private static ImageWrapper GetImageWrapperFromId(IImagePoolObject imagePool, string id)
		{
			Debug.Assert(imagePool != null, "imagePool != null");
			Debug.Assert(id != null, "id != null");

			IImagePoolObject4 imagePool4 = imagePool as IImagePoolObject4;
			// Pools without IImagePoolObject4 only give a plain image by id.
			if (imagePool4 == null) // imagePool3
				return GetRasterImageWrapper(imagePool.GetImageFromID(id), false);
			
			IImageInfo imageInfo = imagePool4.GetImageInfoFromID(id);
			// A missing entry, or one whose access failed, yields null instead of throwing.
			if (imageInfo == null || imageInfo.ImageAccessException != null)
				return null;

			IImageInfoVectorBased imageInfoVectorBased = imageInfo as IImageInfoVectorBased;
			if (imageInfoVectorBased != null)
				return new VectorBasedImageWrapper(imageInfoVectorBased, false);
			return GetRasterImageWrapper(imageInfo.Image, false);
		}

		private static ImageWrapper GetRasterImageWrapper(Image image, bool dispose)
		{
			if (image == null)
				return null;
			Bitmap bmpImg = image as Bitmap;
			if (bmpImg != null)
				return new BitmapRasterImageWrapper(bmpImg, dispose);
			return new RasterImageWrapper(image, dispose);
		}

	}
}
