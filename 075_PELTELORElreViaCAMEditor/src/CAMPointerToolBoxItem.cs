using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// Tool box item for the cam pointer.
	/// </summary>
	public class CAMPointerToolBoxItem:IToolBoxItem
	{
		#region IToolBoxItem Members
		/// <summary>
		/// Returns the large icon of the CAM pointer.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				// No separate large icon exists; the small icon is reused.
				return SmallIcon;
			}
		}

		/// <summary>
		/// Returns the description of the CAM pointer.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamPointerToolBoxItem_Description");
			}
		}

		/// <summary>
		/// Returns the name of the CAM pointer.
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamPointerToolBoxItem_Name");
			}
		}

		/// <summary>
		/// Indicates that the unit is not draggable.
		/// </summary>
		public bool Draggable
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Indicates that the CAM pointer can always be used in the editor.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the small icon of the CAM pointer.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				// The icon is found by its full manifest resource name, which depends on the
				// namespace and folder. Moving or renaming the file breaks this lookup. It is
				// loaded on every access.
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.CAMEditor.Resources.PointerSmall.ico");
			}
		}
		/// <summary>
		/// Returns the category of the CAM pointer.
		/// </summary>
		public IToolBoxCategory Category
		{
			get
			{
				// Returning the shared singleton puts this item in the one cam editor category
				// instance.
				return CAMToolBoxCategory.Singleton;
			}
		}
		#endregion
	}
}
