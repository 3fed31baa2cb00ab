using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	#region Command: ViewPOUsCommand
	#region Class Doc
	/// <summary>
	/// Opens a tool window, that shows a compact view of the POUs in the primary project.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Core.Commands.AbstractCommand"/>
	#endregion
	[TypeGuid("{92D4EBF6-B699-42ee-AC5E-3C533024EB69}")]
	[AssociatedOnlineHelpTopic("core.defaultNavigators.View.chm::/POUs_View.htm")]
	public class ViewPOUsCommand : AbstractViewCommand
	{
		/// <summary>
		/// FactoryGuid hands this value out to pick the navigator factory behind this view, so
		/// changing it changes which window opens.
		/// </summary>
		static readonly Guid GUID_POUSNAVIGATORFACTORY = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
		/// <summary>
		/// The same array is returned on every read of BatchCommand, so a caller that changes its
		/// elements changes them for every later caller.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "view", "pous" };

		#region Properties

		/// <summary>Gets the large icon for this command.</summary>
		/// <value>The icon.</value>
		public override Icon LargeIcon
		{
			// The name must match the embedded resource path exactly, including the namespace
			// prefix.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.POUsLarge.ico"); }
		}

		/// <summary>Gets the description for this command.</summary>
		/// <value>The description text.</value>
		public override string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POUs_Description"); }
		}

		/// <summary> Gets the name of this command.</summary>
		/// <value>The name.</value>
		public override string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POUs_Name"); }
		}

		/// <summary>Gets the small icon for this command.</summary>
		/// <value>The icon.</value>
		public override Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.POUsSmall.ico"); }
		}

		/// <summary>
		/// Returns the batch command.
		/// </summary>
		/// <value>The batch command.</value>
		public override string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		/// <summary>
		/// This is the only member that makes this command open the POU view and not some other
		/// navigator.
		/// </summary>
		protected override Guid FactoryGuid
		{
			get { return GUID_POUSNAVIGATORFACTORY; }
		}
		#endregion
	}
	#endregion
}
