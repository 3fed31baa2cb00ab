/*
 * Two CAM editor toolbox entries, one for points and one for tappets, differ only in their
 * resource keys and icon file. Each fetches its name, description and icon from the engine's
 * resource manager on every get, reuses the small icon as the large one, is always enabled, is
 * never draggable, and reports the shared CAM category.
 */
#region Using Directives

using System.Drawing;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.ToolBox;
#endregion Using Directives

namespace PELTELOR.ElreVia.CAMEditor
{
	public class CAMPointToolBoxItem : IToolBoxItem
	{
		#region IToolBoxItem Members

		public Icon LargeIcon
		{
			// No separate large icon is loaded, so callers asking for a large icon get the small
			// .ico.
			get { return SmallIcon; }
		}

		public string Description
		{
			// Nothing is cached, so each get repeats the lookup.
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamPointToolBoxItem_Description"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamPointToolBoxItem_Name"); }
		}

		public bool Draggable
		{
			get { return false; }
		}

		public bool Enabled
		{
			get 
			{ 
				return true; 
			}
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),"PELTELOR.ElreVia.CAMEditor.Resources.PointSmall.ico"); }
		}

		public IToolBoxCategory Category
		{
			// Both item classes return this same instance, which places them in one category.
			get { return CAMToolBoxCategory.Singleton; }
		}

		#endregion IToolBoxItem Members
	}



	public class CAMTappetToolBoxItem : IToolBoxItem
	{
		#region IToolBoxItem Members

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamTappetToolBoxItem_Description"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamTappetToolBoxItem_Name"); }
		}

		public bool Draggable
		{
			get { return false; }
		}

		public bool Enabled
		{
			get 
			{ 
				return true; 
			}
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),"PELTELOR.ElreVia.CAMEditor.Resources.TappetSmall.ico"); }
		}

		public IToolBoxCategory Category
		{
			get { return CAMToolBoxCategory.Singleton; }
		}

		#endregion IToolBoxItem Members
	}
}
