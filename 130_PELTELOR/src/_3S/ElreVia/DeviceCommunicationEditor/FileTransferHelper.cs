/*
 * Gets a named icon from the first plug-in registered as ICommonIconsProvider and returns it as a
 * bitmap, or an empty 16x16 bitmap when there is no provider or icon.
 */
#region Using directives

using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class FileTransferHelper
	{
		static ICommonIconsProvider s_commonIconsProvider;

		public static Image GetImageFromCommonIcon(string stName)
		{
			// The provider is cached after the first successful lookup; while none is found, each
			// call searches again.
			if (s_commonIconsProvider == null)
			{
				Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(ICommonIconsProvider).FullName, null);
				if (guids != null && guids.Length > 0)
				{
					s_commonIconsProvider = (ICommonIconsProvider)ComponentManager.Singleton.CreateInstance(guids[0]);
				}
			}
			Icon icon;
			if (s_commonIconsProvider != null)
				icon = s_commonIconsProvider.GetIcon(stName);
			else
				icon = null;
			if(icon != null)
				return Bitmap.FromHicon(icon.Handle);
			else
			{
				// The fallback means callers never get null.
				Bitmap bitmap = new Bitmap(16,16);
				bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
				return bitmap;
			}
		}
	}
}
