/*
 * Supplies the host with the replace view. Create builds a new ReplaceView on every call and
 * caches none. Name, Description and both icons are looked up through the engine's resource
 * manager each time they are read. Name uses the same caption string key that the view itself
 * shows, and LargeIcon simply returns the small icon.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// Creates the replace view.
	/// </summary>
	[TypeGuid("{5B809D3B-AE40-4878-873F-24429800862D}")]
	public class ReplaceViewFactory : IViewFactory
	{
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReplaceView_Description");
            }
        }

        public IView Create()
        {
            return new ReplaceView();
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReplaceView_Caption");
            }
        }

        public static Guid TypeGuid
        {
            get
            {
				object[] attrs = typeof(ReplaceViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				// Reads the GUID from the TypeGuid attribute declared on this class. Indexing
				// attrs[0] requires that attribute to stay on the class; without it the array
				// would be empty and this getter would throw.
				return ((TypeGuidAttribute) attrs[0]).Guid;
			}
        }

        public System.Drawing.Icon SmallIcon
        {
            get 
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.FindReplace.Resources.ReplaceSmall.ico");
            }
        }
	}
}
