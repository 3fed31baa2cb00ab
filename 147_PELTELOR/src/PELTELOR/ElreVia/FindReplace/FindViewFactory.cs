/*
 * Creates FindView instances for the view framework and supplies their name, description and icon
 * from resources; Name uses the same resource key as FindView.Caption.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.FindReplace
{
	[TypeGuid("{A31DAABF-65D5-458e-9F12-D09E311CF17D}")]
	public class FindViewFactory : IViewFactory
	{
		public Icon LargeIcon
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
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FindView_Description");
			}
		}

		public IView Create()
		{
			return new FindView();
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FindView_Caption");
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.FindReplace.Resources.FindSmall.ico");
			}
		}

		public static System.Guid TypeGuid
		{
			get
			{
				// Reads the TypeGuid attribute declared on this class by reflection, so the value
				// always matches the attribute above.
				return ((TypeGuidAttribute)typeof(FindViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
	}
}
