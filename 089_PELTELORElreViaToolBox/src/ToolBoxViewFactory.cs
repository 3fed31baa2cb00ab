/*
 * Factory that the frame finds by its TypeGuid and uses to create tool box views, sharing resource
 * names and the icon with the command.
 */
using System.Resources;
using System.Drawing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.ToolBox
{
	[TypeGuid("{1C243B97-28C7-494b-BF6C-4B158342FA86}")]
	public class ToolBoxViewFactory : IViewFactory
	{
		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "ToolBox_Description");
			}
		}

		#region Implementation: IViewFactory
		/// <summary>
		/// Returns a new view instance on each call.
		/// </summary>
		public IView Create()
		{
			return new ToolBoxView();
		}
		#endregion

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "ToolBox_Name");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ToolBox.Resources.ToolBoxSmall.ico");
			}
		}
	}
}
