using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Adds a group (Initialize with null) or edits one: its name, description and its members, the
	/// users and the other groups.
	/// </summary>
	public class GroupDialog : Form
	{
		private int _nProjectHandle;
		private IGroup _group;
		private TextBox _nameTextBox = new TextBox();
		private TextBox _descriptionTextBox = new TextBox();
		private CheckedListBox _membersListBox = new CheckedListBox();

		public GroupDialog()
		{
			Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddGroup");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 320);
			Label nameLabel = new Label { Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Name"), Bounds = new Rectangle(10, 14, 90, 20) };
			Label descriptionLabel = new Label { Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Description"), Bounds = new Rectangle(10, 44, 90, 20) };
			Label membersLabel = new Label { Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GroupMember"), Bounds = new Rectangle(10, 74, 340, 20) };
			_nameTextBox.Bounds = new Rectangle(100, 10, 250, 20);
			_descriptionTextBox.Bounds = new Rectangle(100, 40, 250, 20);
			_membersListBox.Bounds = new Rectangle(10, 96, 340, 180);
			_membersListBox.CheckOnClick = true;
			Button okButton = new Button { Text = "OK", Bounds = new Rectangle(190, 286, 75, 24) }; // no DialogResult: Mono would close before the checks
			Button cancelButton = new Button { Text = "Cancel", Bounds = new Rectangle(275, 286, 75, 24), DialogResult = DialogResult.Cancel };
			okButton.Click += OnOkButtonClick;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { nameLabel, _nameTextBox, descriptionLabel, _descriptionTextBox, membersLabel, _membersListBox, okButton, cancelButton });
		}

		/// <summary>
		/// Call this before showing the dialog. A null group opens it in add mode.
		/// </summary>
		public void Initialize(int nProjectHandle, IGroup group)
		{
			_nProjectHandle = nProjectHandle;
			_group = group;
			if (_group != null)
			{
				Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditGroup");
				_nameTextBox.Text = _group.Name;
				_descriptionTextBox.Text = _group.Description;
			}
			// Users first, then the groups that may be members (not the group itself, not Everyone), named as
			// groups: the user Owner and the group Owner are two entries.
			foreach (IUser user in Common.UserMgmt.GetUsers(_nProjectHandle).GetAll())
				_membersListBox.Items.Add(new Member(user.Id, user.Name), _group != null && _group.IsMember(user.Id));
			foreach (IGroup other in Common.UserMgmt.GetGroups(_nProjectHandle).GetAll())
				if (other != _group && !other.IsEveryoneGroup)
					_membersListBox.Items.Add(new Member(other.Id, string.Format("{0} ({1})", other.Name, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Group"))), _group != null && Array.IndexOf(_group.GetAllGroupMembers(), other) >= 0);
			// Every user is in Everyone: its members are not chosen.
			_membersListBox.Enabled = _group == null || !_group.IsEveryoneGroup;
		}

		/// <summary>
		/// The group added or edited; null until an add succeeded.
		/// </summary>
		public IGroup Group
		{
			get { return _group; }
		}

		private void OnOkButtonClick(object sender, EventArgs e)
		{
			string stName = _nameTextBox.Text.Trim();
			if (stName.Length == 0)
			{
				SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameRequired"));
				_nameTextBox.Focus();
				DialogResult = DialogResult.None;
				return;
			}
			try
			{
				IGroupList groups = Common.UserMgmt.GetGroups(_nProjectHandle);
				IGroup group = _group ?? groups.Create(stName);
				groups.Rename(group.Id, stName);
				group.Description = _descriptionTextBox.Text;
				if (_membersListBox.Enabled)
				{
					for (int i = 0; i < _membersListBox.Items.Count; i++)
					{
						Member member = (Member)_membersListBox.Items[i];
						bool bMember = Array.Exists(group.GetAllUserMembers(false), u => u.Id == member.Id)
							|| Array.Exists(group.GetAllGroupMembers(), g => g.Id == member.Id);
						if (_membersListBox.GetItemChecked(i) && !bMember)
							group.AddMember(member.Id);
						else if (!_membersListBox.GetItemChecked(i) && bMember)
							group.RemoveMember(member.Id);
					}
				}
				_group = group;
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
				DialogResult = DialogResult.None;
			}
		}

		private class Member
		{
			public Member(Guid id, string stName)
			{
				Id = id;
				Name = stName;
			}

			public Guid Id { get; private set; }

			public string Name { get; private set; }

			public override string ToString()
			{
				return Name;
			}
		}
	}
}
