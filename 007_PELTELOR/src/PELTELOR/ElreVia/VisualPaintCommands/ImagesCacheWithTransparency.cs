/*
 * Extends the image cache with a second store of transparent raster images. They are grouped by
 * application GUID and keyed inside each group by image id and transparent color. Callers add an
 * image with AddTransparentImage and later read it back with GetTransparentImage. The stored
 * wrappers are disposed when the policy invalidates the whole cache or one application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	internal class ImagesCacheWithTransparency : ImagesCache, IImageCacheForTransparency
	{
		Dictionary<Guid, Dictionary<string, RasterImageWrapper>> _dictCacheAppGuid2ImagesByIdTransparent =
			new Dictionary<Guid, Dictionary<string, RasterImageWrapper>>();

		internal ImagesCacheWithTransparency(IImageCacheInvalidationPolicy policy) : base(policy)
		{
		}
		
		public RasterImageWrapper GetTransparentImage(int nProjectHandle, Guid gdApplication, string stImageId,
			uint uiTransparentColor)
		{
			if (stImageId == null)
				throw new ArgumentNullException("stImageId");

			Dictionary<string, RasterImageWrapper> dictImageId2Image;
			// An unknown application gets an empty group here, even on a lookup that misses.
			if (!_dictCacheAppGuid2ImagesByIdTransparent.TryGetValue(gdApplication, out dictImageId2Image))
			{
				dictImageId2Image = new Dictionary<string, RasterImageWrapper>();
				_dictCacheAppGuid2ImagesByIdTransparent.Add(gdApplication, dictImageId2Image);
			}

			Debug.Assert(dictImageId2Image != null);
			RasterImageWrapper imageWrapper;
			// The key is the id, a bar and the color in decimal, so id "logo" with color 255 gives
			// "logo|255". A hit returns a fresh wrapper with dispose false, so disposing it leaves
			// the cached image alone.
			if (dictImageId2Image.TryGetValue(stImageId + "|" + uiTransparentColor, out imageWrapper))
				return new RasterImageWrapper(imageWrapper.GetImageIntrinsicSize(), false);

			return null;
		}

		public bool AddTransparentImage(int nProjectHandle, Guid gdApplication, RasterImageWrapper image,
			string stImageId, uint uiTransparentColor)
		{
			if (stImageId == null)
				throw new ArgumentNullException("stImageId");

			if (image == null)
				throw new ArgumentNullException("image");
			
			Dictionary<string, RasterImageWrapper> dictImageId2Image;
			if (!_dictCacheAppGuid2ImagesByIdTransparent.TryGetValue(gdApplication, out dictImageId2Image))
			{
				dictImageId2Image = new Dictionary<string, RasterImageWrapper>();
				_dictCacheAppGuid2ImagesByIdTransparent.Add(gdApplication, dictImageId2Image);
			}

			Debug.Assert(dictImageId2Image != null);
			RasterImageWrapper imageWrapper;
			// An existing key is kept and false is returned; the passed image is then not stored
			// and stays the caller's to release.
			if (!dictImageId2Image.TryGetValue(stImageId + "|" + uiTransparentColor, out imageWrapper))
			{
				dictImageId2Image.Add(stImageId + "|" + uiTransparentColor, image);
				return true;
			}

			return false;
		}

		protected override void OnInvalidateCache(object sender, EventArgs e)
		{
			base.OnInvalidateCache(sender, e);
			// Keys are copied first because ClearTransparentApplicationCache removes entries, and
			// changing a dictionary while enumerating it throws.
			foreach (Guid gdApp in new List<Guid>(_dictCacheAppGuid2ImagesByIdTransparent.Keys))
				ClearTransparentApplicationCache(gdApp);
			_dictCacheAppGuid2ImagesByIdTransparent.Clear();
		}

		protected override void OnInvalidateCacheByApplication(object sender, Core.Online.OnlineEventArgs e)
		{
			base.OnInvalidateCacheByApplication(sender, e);
			ClearTransparentApplicationCache(e.GuidObject);
		}

		private void ClearTransparentApplicationCache(Guid gdApp)
		{
			Dictionary<string, RasterImageWrapper> dictImageId2Image;
			if (_dictCacheAppGuid2ImagesByIdTransparent.TryGetValue(gdApp, out dictImageId2Image))
				foreach (ImageWrapper imageWrapper in dictImageId2Image.Values)
					imageWrapper.Dispose();

			_dictCacheAppGuid2ImagesByIdTransparent.Remove(gdApp);
		}
	}
}
