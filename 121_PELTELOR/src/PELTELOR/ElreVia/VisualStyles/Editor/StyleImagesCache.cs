/*
 * Caches small icon images for style image paths, so each file is loaded and scaled only once. The
 * indexer renders vector files directly and draws other files into a new bitmap at the system
 * small-icon size. Any failure returns a shared static error image, which is not cached. Dispose
 * releases the cached images but never the shared one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	internal class StyleImagesCache : IDisposable
	{
		private static readonly Image ERROR_IMAGE = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(StyleImagesCache), "PELTELOR.ElreVia.VisualStyles.Resources.ErrorImage.bmp");
		private Dictionary<string, Image> _dictImages = new Dictionary<string, Image>();

		public Image this[string stPath]
		{
			get
			{
				Image image;
				// Paths are matched exactly as given, so two spellings of the same file are cached
				// twice.
				if (_dictImages.TryGetValue(stPath, out image))
				{
					return image;
				}
				try
				{
					if (Utilities.IsLikelyVectorImage(stPath))
					{
						// it is saved as vectorbased file
                        image = Common.VectorbasedImageConverter.RenderVectorImage(stPath, SystemInformation.SmallIconSize, ImageScalingMode.StretchScaling);
					}
					else
					{
						// The source bitmap is copied and then disposed, so the cached image does
						// not keep the file open and the file can still be changed.
						using (Bitmap src = new Bitmap(stPath))
						{
							// create a new bitmap based on this and set it to have the right size
							image = new Bitmap(SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
							using (Graphics g = Graphics.FromImage(image))
							{
								g.DrawImage(src, 0, 0, image.Width, image.Height);
							}
						}
					}
					// Only successful loads are cached. A failing path is tried again on every
					// access.
					_dictImages.Add(stPath, image);
				}
				catch
				{
					// The catch takes every exception, so a missing file or bad image data shows
					// the error image instead of throwing.
					image = ERROR_IMAGE;
				}
				return image;
			}
		}
		#region IDisposable Members

		public void Dispose()
		{
			foreach (Image image in _dictImages.Values)
			{
				// The error image is a static shared by all caches, so disposing it would break
				// every other instance.
				if (!ReferenceEquals(image, ERROR_IMAGE))
				{
					image.Dispose();
				}
			}
			_dictImages.Clear();
		}

		#endregion
	}
}
