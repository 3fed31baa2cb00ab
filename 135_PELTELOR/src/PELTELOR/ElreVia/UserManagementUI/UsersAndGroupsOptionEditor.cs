/*
 * Plugs a users-and-groups page into the options framework under the device root. It supplies a
 * localized name and description and large and small icons from resources, creates a
 * UsersAndGroupsOptionControl as the page, and passes saving on to that control.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.UserManagementUI
{
	[TypeGuid("{419EF170-BFE9-4bdc-8C53-8449F969598B}")]
	public class UsersAndGroupsOptionEditor : IOptionEditor
	{
		#region IOptionEditor Members

		public OptionRoot OptionRoot
		{
			get
			{
				return OptionRoot.Device;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				// Loaded from resources on each access; nothing is cached here.
				return Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsLarge.ico");
			}
		}

		public string Description
		{
			get
			{
				return Engine.ResourceManager.GetString(typeof(Strings), "UsersAndGroupsOptionEditorDescription");
			}
		}

		public string Name
		{
			get
			{
                return Engine.ResourceManager.GetString(typeof(Strings), "UsersAndGroupsOptionEditorName");
			}
		}

		public Control CreateControl()
		{
			return new UsersAndGroupsOptionControl();
		}
		
		public Icon SmallIcon
		{
			get
			{
				return Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsSmall.ico" );
			}
		}

		/// <summary>
		/// The control must be the one returned by CreateControl; any other type throws
		/// InvalidCastException. Both ref arguments and the result pass straight through to the
		/// control's Save.
		/// </summary>
		public bool Save( Control control, 
						  ref string stMessage,
						  ref Control failedControl )
		{
			return ( (UsersAndGroupsOptionControl) control ).Save( ref stMessage, 
																   ref failedControl );
		}

		#endregion
	}
}
