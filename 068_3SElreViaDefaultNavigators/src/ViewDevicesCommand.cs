using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	#region Command: ViewDevicesCommand
	#region Class Doc
	/// <summary>
	/// Opens a tool window, that shows a compact view of the devices in the primary project.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Core.Commands.AbstractCommand"/>
	#endregion
	[TypeGuid("{954125EC-3A22-4054-84FB-10609B9F1F5C}")]
	[AssociatedOnlineHelpTopic("core.defaultNavigators.View.chm::/Devices_View.htm")]
	public class ViewDevicesCommand : AbstractViewCommand
	{
		/// <summary>
		/// FactoryGuid returns this to choose the device navigator factory; it has to stay in step
		/// with that factory.
		/// </summary>
		static readonly Guid GUID_DEVICENAVIGATORFACTORY = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
		/// <summary>
		/// One shared array is returned, so writing into it changes the batch words for every
		/// caller.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "view", "devices" };

		#region Properties

		/// <summary>Gets the large icon.</summary>
		/// <value>The icon.</value>
		public override Icon LargeIcon
		{
			// The string has to match the embedded resource name exactly.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.DevicesLarge.ico"); }
		}

		/// <summary> Gets the description for this command.</summary>
		/// <value>The description.</value>
		public override string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Device_Description"); }
		}

		/// <summary>Gets the name of this command.</summary>
		/// <value>The name.</value>
		public override string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Device_Name"); }
		}

		/// <summary>Gets the small icon.</summary>
		/// <value>The icon.</value>
		public override Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.DevicesSmall.ico"); }
		}


		/// <summary>
		/// Returns the batch command.
		/// </summary>
		/// <value>The batch command.</value>
		public override string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		protected override Guid FactoryGuid
		{
			get { return GUID_DEVICENAVIGATORFACTORY; }
		}
		#endregion
	}
	#endregion
}
