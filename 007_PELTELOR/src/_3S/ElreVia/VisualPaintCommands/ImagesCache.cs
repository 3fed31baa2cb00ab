/*
 * Caches images in two levels, first by context object Guid and then by image id, and searches
 * only on a miss. Events from the invalidation policy drop one context's entries or all of them.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.VisualPaintCommands
{
	internal class ImagesCache : IImageCache
	{
		private IImageCacheInvalidationPolicy _policy;

        private Dictionary<Guid, Dictionary<string,ImageWrapper>> _dictCacheAppGuid2ImagesById
            = new Dictionary<Guid, Dictionary<string, ImageWrapper>>();

        internal ImagesCache(IImageCacheInvalidationPolicy policy)
        {
            System.Diagnostics.Debug.Assert(policy != null, "policy != null");

            _policy = policy;

            policy.InvalidateCache += new EventHandler(OnInvalidateCache);
			policy.InvalidateCacheByApplication += new EventHandler<OnlineEventArgs>(OnInvalidateCacheByApplication);
        }

        public ImageWrapper GetImage(int nProjectHandle, Guid contextObject, bool isApplication, string stImageId)
		{
            if (stImageId == null)
                throw new ArgumentNullException("stImageId");

			Dictionary<string, ImageWrapper> dictGuid2Img;
			// The inner dictionary for a context is created the first time that context is used.
			if (!_dictCacheAppGuid2ImagesById.TryGetValue (contextObject, out dictGuid2Img))
			{
				dictGuid2Img = new Dictionary<string, ImageWrapper>();
				_dictCacheAppGuid2ImagesById.Add (contextObject, dictGuid2Img);
			}

			System.Diagnostics.Debug.Assert(dictGuid2Img != null);

			ImageWrapper ret;
			if (dictGuid2Img.TryGetValue (stImageId, out ret))
			{
				return ret;
			}

            // Only the context and the id form the key. A later call with a different project
            // handle or isApplication flag gets the stored result back.
            ret = Utilities.SearchForImage(nProjectHandle, contextObject, isApplication, stImageId);
			// Whatever the search returns is stored, so repeated misses do not search again until
			// the cache is invalidated.
			dictGuid2Img.Add (stImageId, ret);
			return ret;
		}

	    /// <summary>
	    /// Called when cache is invalidated
	    /// </summary>
	    protected virtual void OnInvalidateCacheByApplication(object sender, OnlineEventArgs e)
		{
			// Removing a context that has no entry does nothing.
			_dictCacheAppGuid2ImagesById.Remove (e.GuidObject);
		}

        protected virtual void OnInvalidateCache(object sender, EventArgs e)
        {
            _dictCacheAppGuid2ImagesById.Clear();
        }
	}
}
