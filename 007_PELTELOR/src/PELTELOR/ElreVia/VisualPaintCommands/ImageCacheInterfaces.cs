/*
 * Contracts for the image caches: lookup by project, context object and image id, a transparency
 * variant also keyed by color, and a policy whose events tell a cache when to drop entries.
 */
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	public interface IImageCache
	{
		ImageWrapper GetImage(int nProjectHandle, Guid contextObject, bool isApplication, string stImageId);
	}

	internal interface IImageCacheForTransparency : IImageCache
	{
		RasterImageWrapper GetTransparentImage(int nProjectHandle, Guid gdApplication, string stImageId, uint uiTransparentColor);
		bool AddTransparentImage(int nProjectHandle, Guid gdApplication, RasterImageWrapper image, string stImageId, uint uiTransparentColor);
	}

	internal interface IImageCacheInvalidationPolicy
	{
		event EventHandler<OnlineEventArgs> InvalidateCacheByApplication;
		event EventHandler InvalidateCache;
	}
}
