using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The login dialog shown when an action needs a permission: limited to the requesting project,
	/// it names the groups that hold the permission.
	/// </summary>
	public class DecoratedLoginDialog : PlainLoginDialog
	{
		public void Initialize(int nProjectHandle, string[] groupNames)
		{
			SetProjectFilter(nProjectHandle);
			Label groupsLabel = new Label();
			groupsLabel.Dock = DockStyle.Top;
			groupsLabel.Height = 20;
			groupsLabel.Text = String.Format("{0}: {1}", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Group"), String.Join(", ", groupNames));
			// The label takes its room above the dialog's controls, which move down by it.
			foreach (Control control in Controls)
				control.Top += groupsLabel.Height;
			Height += groupsLabel.Height;
			Controls.Add(groupsLabel);
		}
	}
}
