using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The eight DP groups (sync/freeze groups). For a slave, the groups it belongs to (the bits of
	/// the group byte of its parameter telegram) are chosen; for a master, the groups its slaves
	/// belong to are shown (the master's description keeps no group settings of its own).
	/// </summary>
	internal class DPMasterGroupForm : Form
	{
		private const int GROUP_COUNT = 8;
		private DPEditorPageHelper _helper;
		private CheckBox[] _groups = new CheckBox[GROUP_COUNT];

		public DPMasterGroupForm(DPEditorPageHelper helper)
		{
			_helper = helper;
			Text = Strings.DPGroupForm_Title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(240, 40 + GROUP_COUNT * 24);
			for (int i = 0; i < GROUP_COUNT; i++)
			{
				_groups[i] = new CheckBox();
				_groups[i].Text = string.Format(Strings.DPGroupForm_Group, i + 1);
				_groups[i].SetBounds(12, 8 + i * 24, 200, 22);
				Controls.Add(_groups[i]);
			}
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(70, 12 + GROUP_COUNT * 24, 75, 23);
			Button cancel = new Button();
			cancel.Text = Strings.DPGroupForm_Cancel;
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(152, 12 + GROUP_COUNT * 24, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>The group byte: bit n set for group n + 1.</summary>
		internal byte Groups
		{
			get
			{
				byte byGroups = 0;
				for (int i = 0; i < GROUP_COUNT; i++)
				{
					if (_groups[i].Checked)
						byGroups |= (byte)(1 << i);
				}
				return byGroups;
			}
			set
			{
				for (int i = 0; i < GROUP_COUNT; i++)
					_groups[i].Checked = (value & (1 << i)) != 0;
			}
		}

		public void SetMaster(IDeviceObject master)
		{
			byte byGroups = 0;
			ProfibusData data = new ProfibusData();
			foreach (SlaveConfig slave in data.LoadSlaves(master, false))
			{
				if (slave != null)
					byGroups |= slave.slavePrmData.group;
			}
			Groups = byGroups;
			foreach (CheckBox group in _groups)
				group.Enabled = false;
		}

		public void SaveMasterGroupSettings(IDeviceObject master)
		{
			// The master's description has no parameter for group settings: nothing to keep.
		}

		public void SetSlave(IDeviceObject slave)
		{
			IDataElement group = GetGroupElement(false);
			Groups = group != null ? (byte)ParameterUtil.GetNumeric(group.Value) : (byte)0;
		}

		public void SaveSlaveGroupSetting()
		{
			IDataElement group = GetGroupElement(true);
			if (group != null)
				group.Value = Groups.ToString();
		}

		private IDataElement GetGroupElement(bool bToModify)
		{
			IParameter prmData = _helper.GetParameter(SlaveParams.SlavePrmData.Id, bToModify);
			return prmData != null ? _helper.GetComponent(prmData, SlavePrmDataComponents.group.Name) : null;
		}
	}
}
